// The endings as play builds them: the way into FinalTower (Evelius's heart in the limbo behind her lair, the towerverse),
// the final Evelius there (her last lines, then the exit door destroys the tower, saves the final cut scene and backs the
// village up), the golden ending in the village after it, the funeral after the player dies before her, the monster
// cave's end screen and the ruin's Evelius who restores the backup.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using LuckyTower.Items;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// The base is built with freshProfile: true, and each test here writes the GameData and
    /// VillageData files itself before it loads a scene, then reads them back from disk to check
    /// what the game saved.
    /// </summary>
    public class EndingTests : SceneTest
    {
        public EndingTests() : base(freshProfile: true)
        {
        }

        /// <summary>FinalTower loaded on the profile (as the heart's pickup loads it), the player standing at its spawn.</summary>
        Player EnterFinalTower()
        {
            // BootToMainMenu comes first because DataManager.Instance, whose data is saved just
            // below, is used only after it.
            BootToMainMenu();
            PlayerPrefs.SetInt("deletedata", 1);   // not the first launch: the saves below stay
            DataManager.Instance.GameData.Save();
            DataManager.Instance.VillageData.Save();   // FinalEvelius reads the profile's village file
            // The scene is loaded directly rather than through the heart's crumbling, which the
            // last test here plays through in full.
            SceneManager.LoadScene("FinalTower");
            // All four conditions must hold before the helper returns: the manager exists and is
            // initialized, a player has spawned, and control has been handed to him, so the
            // callers never send input into a scene that is still starting.
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.Initialized && Player.CurrentPlayer != null
                && Player.CurrentPlayer.Stats.InputAllowed, 240, "the player stands in the final room");
            // Callers keep this reference; Player.CurrentPlayer is the same object for the rest of
            // the test.
            return Player.CurrentPlayer;
        }

        /// <summary>The player walks up to the final Evelius, who speaks her last lines and vanishes.</summary>
        void HearTheFinalEvelius(Player player)
        {
            // The dialogue manager is fetched once so that both waits below can poll it.
            DialogueManager dialogue = player.Components.DialogueManager;
            // No interact key is pressed: walking right toward her is what starts her lines.
            Type("hold MoveRight 100");
            RunUntil(() => dialogue.CurrentlyTalking != null, 60, "Evelius speaks");
            // Both conditions are needed, because the dialogue can be over while input is still
            // withheld, and a key sent then would be lost.
            RunUntil(() => dialogue.CurrentlyTalking == null && player.Stats.InputAllowed, 600, "her lines end and the player may move");
        }

        /// <summary>Up at the final room's exit door.</summary>
        void EnterTheExitDoor(Player player)
        {
            // The door is found by the scene object's name, so a renamed ExitDoor fails here
            // before any assertion.
            Door exit = GameObject.Find("ExitDoor").GetComponent<Door>();
            // The player is placed 0.1 above the door instead of walking there, which keeps the
            // step independent of the room's layout.
            player.transform.position = exit.transform.position + Vector3.up * 0.1f;
            // Twenty engine frames let him land and stand in the door's reach before Up is
            // pressed.
            EngineLoop.Run(20);
            Type("Up");
        }

        /// <summary>
        /// The order matters: her lines come first, and only then the exit door, whose effects are
        /// read back from the saved files.
        /// </summary>
        [Fact]
        public void TheFinalEveliusSpeaksHerLastLinesAndHerExitDoorDestroysTheTowerAndBacksUpTheVillage()
        {
            Player player = EnterFinalTower();
            HearTheFinalEvelius(player);
            // Her vanishing is checked as the disabled SpriteRenderer under FinalEvelius, which is
            // why the object can still be found after her lines.
            Assert.False(Object.FindObjectOfType<FinalEvelius>().GetComponentInChildren<SpriteRenderer>().enabled);

            EnterTheExitDoor(player);
            // The file on disk is polled rather than the in-memory data, because the door saves
            // some frames after Up, and only what was written counts.
            RunUntil(() => FileReadWrite.ReadBinaryFile<GameData>(FilePaths.GameData).DestroyedTower, 120, "the door saves the destroyed tower");
            // FinalCutScene is read from the backup file, not the live village file, and only
            // after the destroyed tower has been saved.
            Assert.True(FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageDataBackup).FinalCutScene);
            AssertNoExceptions();
            // The village is entered only after the saves, so the checks above run while
            // FinalTower is still the active scene.
            RunUntil(() => SceneManager.GetActiveScene().name == "VillageScene", 600, "the door leads into the village");
        }

        /// <summary>The end screen shows its main menu button.</summary>
        static bool EndScreenShown() => ((GameObject)Kit.Get(UIManager.Instance, "m_quitButton")).activeInHierarchy;

        /// <summary>
        /// The same three steps as the previous test bring the player into the village, where the
        /// cut scene that the door saved is played.
        /// </summary>
        [Fact]
        public void BackInTheVillageFromTheFinalRoomTheCompanionsCheerAndTheGoldenEndingEndsInTheThroneRoom()
        {
            Player player = EnterFinalTower();
            HearTheFinalEvelius(player);
            EnterTheExitDoor(player);
            // VillageManager.Instance exists only once VillageScene is up, so it marks the new
            // scene rather than the old GameManager.
            RunUntil(() => VillageManager.Instance != null && GameManager.Instance.Initialized, 600, "the village loads");
            Assert.False(player.Stats.InputAllowed);   // the final cut scene: the player listens

            // The long limit of 6000 covers the whole cut scene, which ends with the player moved
            // into the throne room.
            RunUntil(() => GameManager.Instance.CurrentRoom == VillageManager.Instance.SpawnThroneRoom, 6000, "the cut scene moves the player into the throne room");
            // The end screen type is read from the live village file, so the golden ending must
            // already be saved when the throne room is reached.
            Assert.Equal(VillageManager.EndScreenType.GoldenEnding, FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).EndScreen);
            RunUntil(EndScreenShown, 6000, "the throne room's end screen");
            AssertNoExceptions();
        }

        /// <summary>The village loaded for a player who stays a monster (as the last run left him): he stands in the cave.</summary>
        Player ComeHomeAsAMonster()
        {
            // Only the scene is loaded here; the profile saved by the caller, with SpawnMonster
            // set, decides that the player comes home as a monster in the cave.
            SceneManager.LoadScene("VillageScene");
            // IsGrounded is waited for as well, so the position checks below run after he has
            // landed.
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.Initialized && Player.CurrentPlayer != null
                && Player.CurrentPlayer.Stats.InputAllowed && Player.CurrentPlayer.Utilities.IsGrounded(), 240, "the monster stands in the cave");
            Assert.Equal(LocaDatabase.Characters.Monster, Player.CurrentPlayer.CharacterName);
            Assert.Equal(VillageManager.Instance.SpawnCaveRoom, GameManager.Instance.CurrentRoom);
            // A point one unit above his transform must lie inside the cave room's collider, so he
            // stands in the cave and is not merely counted as its room.
            Assert.True(VillageManager.Instance.SpawnCaveRoom.RoomCollider.OverlapPoint(Player.CurrentPlayer.transform.position + Vector3.up));
            return Player.CurrentPlayer;
        }

        /// <summary>The monster walks from the cave's door up to its fire, is asked to stay and stays: the cave's end screen.</summary>
        void StayInTheCave(Player monster)
        {
            InteractionWindow window = monster.Components.InteractionWindow;
            // Rewired's player 0 is held directly instead of through Type, because the walk must
            // last until the prompt opens, which takes an unknown number of frames.
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            RunUntil(() => window.IsOpen, 300, "walking up to the fire opens the cave's prompt");
            // The hold is released as soon as the window opens, so he stops by the fire instead of
            // walking past it.
            input.Release(RewiredConsts.InputActions.MoveRight);
            // Being open is not enough: the prompt must be visible and in the MonsterEndscreen
            // state before an option is chosen.
            RunUntil(() => window.IsVisible && window.State == TalkState.MonsterEndscreen, 60, "the cave asks the monster to stay");
            // The second option is the one the test takes as staying.
            Type("hold SecondOption 3");
            RunUntil(EndScreenShown, 600, "the cave's end screen");
        }

        [Fact]
        public void TheMonsterWhoCameHomeSitsDownByTheCavesFireAndTheNextMonsterSitsThereWithHim()
        {
            // The test boots first so the village data can be changed in memory and saved before
            // VillageScene is loaded.
            BootToMainMenu();
            PlayerPrefs.SetInt("deletedata", 1);
            DataManager.Instance.VillageData.SpawnMonster = true;   // the last run ended with the player a monster for good
            DataManager.Instance.VillageData.Save();
            DataManager.Instance.GameData.Save();
            StayInTheCave(ComeHomeAsAMonster());
            // The cave's end screen type must be saved in the live village file once the end
            // screen shows.
            Assert.Equal(VillageManager.EndScreenType.Cave, FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).EndScreen);
            // The lit fire is checked by the active FireOn object.
            Assert.True(GameObject.Find("FireOn").activeInHierarchy);

            // A new run: the monster is saved in the cave, and sits by the fire when the next monster comes home.
            OnTheEndScreen("Down", "Submit");   // new run
            // Reaching the TutorialEnd scene is taken as the start of a new run.
            RunUntil(() => SceneManager.GetActiveScene().name == "TutorialEnd", 300, "a new run");
            // Exactly one entry in MonsterData: the monster of the first pass, saved in the cave.
            Assert.Single(FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).MonsterData);
            // The second pass repeats the same walk, and it passes only if the saved profile still
            // brings the player home as a monster.
            StayInTheCave(ComeHomeAsAMonster());
            // The first monster is found again as an Animator under MonsterSpot1.
            Assert.NotNull(GameObject.Find("MonsterSpot1").GetComponentInChildren<Animator>());
            // The end screen's text is compared in full, so the test also checks which sentence is
            // chosen when a monster is already in the cave.
            Assert.Equal("The monster sleeps in its cave beside an old friend.", ((TMPro.TMP_Text)Kit.Get(UIManager.Instance, "m_endframeText")).text);
            AssertNoExceptions();
        }

        /// <summary>
        /// Here the player never reaches the final Evelius: he dies in FinalTower, and the village
        /// shows the funeral instead.
        /// </summary>
        [Fact]
        public void DeadBeforeTheFinalEveliusThePlayerIsMournedByHisCompanionsAtTheFuneral()
        {
            Player player = EnterFinalTower();
            // The death potion kills him right at FinalTower's spawn.
            DrinkTheDeathPotion(player);

            // The limit of 900 is longer than the door's 600, leaving time for the death before
            // the village loads.
            RunUntil(() => VillageManager.Instance != null && GameManager.Instance.Initialized, 900, "the village loads");
            // The funeral's room must be the current room as soon as the village is initialized.
            Assert.Equal(VillageManager.Instance.SpawnFuneralRoom, GameManager.Instance.CurrentRoom);
            RunUntil(EndScreenShown, 6000, "the funeral's end screen");
            VillageData village = FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData);
            Assert.Equal(VillageManager.EndScreenType.Funeral, village.EndScreen);
            // The funeral cut scene flag is saved next to the end screen type.
            Assert.True(village.FuneralCutScene);
            // What the game's code throws on the way: the dead player's OnDestroy handler (GameManager.Initialize) reads
            // GameManager.Instance after the final tower's GameManager went with its scene.
            Assert.Single(m_exceptions);
            // The recorded exceptions are kept as text, so the single one is identified by the
            // method name it contains.
            Assert.Contains("Player.OnDestroy", m_exceptions[0]);

            OnTheEndScreen("Submit");   // the main menu
            // InMainMenu is polled because the end screen's button leads straight to the main
            // menu.
            RunUntil(InMainMenu, 300, "the funeral's end screen leads to the main menu");
            // Still one: the way back to the main menu records no further exception.
            Assert.Single(m_exceptions);
        }

        [Fact]
        public void EveliusPotionThrownAtTheRuinsEveliusRestoresTheVillagesBackupAndStartsTheTowerAgain()
        {
            // The profile after the destroyed tower: the village backed up as it was then (7 monsters killed), changed since.
            BootToMainMenu();
            PlayerPrefs.SetInt("deletedata", 1);
            // The flag is set in memory and saved next, so the saved game data shows the destroyed
            // tower and the village has its ruin.
            DataManager.Instance.GameData.DestroyedTower = true;
            DataManager.Instance.GameData.Save();
            // The backup is written straight to its file with MonstersKilled = 7 and every other
            // field at its default, and the value 7 is what the restore must bring back.
            FileReadWrite.WriteBinaryFile(new VillageData { MonstersKilled = 7 }, FilePaths.VillageDataBackup);
            // The live village file is saved after the backup, so it differs from the backup until
            // the restore.
            DataManager.Instance.VillageData.Save();
            SceneManager.LoadScene("VillageScene");
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.Initialized && Player.CurrentPlayer != null
                && Player.CurrentPlayer.Stats.InputAllowed && Player.CurrentPlayer.Utilities.IsGrounded(), 240, "the player stands in the village");
            Player player = Player.CurrentPlayer;

            // Into the tower's ruin with Evelius's potion in his hand.
            player.transform.position = GameObject.Find("TowerRuinDoor").transform.position + Vector3.up * 0.5f;
            // Twenty frames let him land at the ruin's door before Up.
            EngineLoop.Run(20);
            Type("Up");
            // The ruin is reached only when the door's transition has ended (InEnterDoor false)
            // and he may move again, not merely when the current room changes.
            RunUntil(() => GameManager.Instance.CurrentRoom.name == "TowerRuinRoom" && player.Stats.InputAllowed && !GameManager.Instance.InEnterDoor, 700, "into the ruin");
            // The potion is made from the ItemLibrary entry, 0.1 above the player and parented to
            // the ruin's room, so PickUp finds it where he stands.
            PickupItem potion = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem("EveliusPotion"), player.transform.position + Vector3.up * 0.1f, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
            EngineLoop.Run(10);
            Type("PickUp");
            // Holding the potion means his current weapon is the potion's own ItemWeapon.
            RunUntil(() => player.Stats.CurrentWeapon == potion.ItemWeapon, 60, "the player holds Evelius's potion");

            // She speaks to him as he walks up; then he throws her potion at her.
            DialogueManager dialogue = player.Components.DialogueManager;
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            RunUntil(() => dialogue.CurrentlyTalking != null, 300, "Evelius speaks");
            // The hold is released once she speaks, so he waits near her through her lines.
            input.Release(RewiredConsts.InputActions.MoveRight);
            RunUntil(() => dialogue.CurrentlyTalking == null, 900, "her lines end");
            // The throw is sent only after her lines end, while he still holds the potion.
            Type("Throw");
            // Reaching MasterScene, the tower, is taken as the reset, and the files are read only
            // after it.
            RunUntil(() => SceneManager.GetActiveScene().name == "MasterScene", 1200, "she resets the game: the tower again");

            // After the reset the saved game data no longer marks the tower destroyed.
            Assert.False(FileReadWrite.ReadBinaryFile<GameData>(FilePaths.GameData).DestroyedTower);
            VillageData village = FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData);
            // 7 comes only from the backup, so the live village file has been replaced by the
            // backup.
            Assert.Equal(7, village.MonstersKilled);
            // No end screen is left in the restored village data.
            Assert.Equal(VillageManager.EndScreenType.None, village.EndScreen);
            AssertNoExceptions();
        }

        /// <summary>Out of the bubble in a room of the endgame tower other than the one he left (the tower built anew), free to move.</summary>
        bool OutOfTheBubble(Room left)
        {
            // A changed room alone is not enough: his transform must have no parent, his input
            // must be allowed and no door may be in progress; left is compared by reference, so a
            // room built anew always differs from it.
            return GameManager.Instance.CurrentRoom != left && m_player.transform.parent == null && m_player.Stats.InputAllowed && !GameManager.Instance.InEnterDoor;
        }

        /// <summary>
        /// A single long run goes from the tower's balcony to FinalTower, with the heart's minute
        /// as its clock.
        /// </summary>
        [Fact]
        public void EveliusHeartFromTheLimboLeadsThroughTheTowerverseAndCrumblesAfterItsMinuteIntoFinalTower()
        {
            // Up the tower to the balcony, through the lair tower's door and Evelius's lair's second door into the limbo.
            LoadMasterScene();
            // EnterRoomWith here is SceneTest's, which takes a room predicate, not this file's
            // enemy search in the other test class.
            Room entrance = EnterRoomWith<Room>(r => r.RoomType.HasFlag(RoomType.BalconyEntrance));
            Room balcony = EnterRoomBehind(entrance.EndElement.GetComponentInChildren<Door>());
            // Of the balcony's doors, the first that has a target door and leads into the Lair
            // segment is taken.
            Room deathTrap = EnterRoomBehind(balcony.GetComponentsInChildren<Door>().First(d => d.TargetDoor != null && d.TargetRoom.SegmentType == SegmentManager.SegmentType.Lair));
            // Index 0 of the death trap leads on, and the next room's door at index 1 is the one
            // into the limbo.
            Room limbo = EnterRoomBehind(EnterRoomBehind(deathTrap.ExitDoors[0]).ExitDoors[1]);

            // The heart lies there: taken up, it starts the endgame, and the hunters come.
            PickupItem heart = limbo.GetComponentInChildren<EveliusHeartSpecialItem>().ParentItem;
            // He is set 0.8 to the left of the heart and 0.1 up, within its reach.
            m_player.transform.position = heart.transform.position + new Vector3(-0.8f, 0.1f, 0f);
            EngineLoop.Run(10);
            Type("PickUp");
            RunUntil(() => m_player.Stats.CurrentWeapon == heart.ItemWeapon, 60, "the player takes up Evelius's heart");
            // The frame of the pickup starts the heart's clock, which the loop below counts
            // against.
            int taken = Time.frameCount;
            // Taking the heart switches the player into EndgameMode at once.
            Assert.True(m_player.Stats.EndgameMode);
            // The limit of 10 means the hunter appears right after the pickup.
            RunUntil(() => EveliusHunter.Instance != null, 10, "a hunter comes");

            // The limbo's door: into a bubble, through the towerverse into the tower built anew, out at its EndGameSpawn element.
            m_player.transform.position = limbo.ExitDoors[0].transform.position + Vector3.up * 0.1f;
            EngineLoop.Run(10);
            Type("Up");
            // The limbo is the room he leaves, so any endgame room passes the first check.
            RunUntil(() => OutOfTheBubble(limbo), 900, "the player comes out of the bubble in the endgame tower");
            // He comes out in a room flagged EndGameSpawn.
            Assert.True(GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.EndGameSpawn));

            // Used, the heart opens a bubble door before him into another part of the tower, built anew; the hunters stay behind
            // (in one room they catch him within some ten seconds). He goes on so for 50 of its 60 seconds, then waits in the
            // room until it crumbles and loads FinalTower with him (DontDestroyOnLoad keeps no one hanging in the towerverse's holder).
            Player player = m_player;
            // With 60 frames to the second, 50 * 60 = 3000 frames after the pickup is 50 seconds;
            // a pass that starts before then may run past it, up to its limit of 600.
            while (Time.frameCount < taken + 50 * 60)
            {
                // The room is captured on each pass, so the next wait needs a room other than the
                // one this pass leaves.
                Room left = GameManager.Instance.CurrentRoom;
                Type("Use");
                // Held for 28, MoveRight walks him into the bubble door that Use opened, where Up
                // enters it.
                Type("hold MoveRight 28");
                Type("Up");
                RunUntil(() => OutOfTheBubble(left), 600, "through the bubble door into the tower built anew");
            }
            // After the loop he only waits, and the limit of 900 covers the rest of the minute.
            RunUntil(() => SceneManager.GetActiveScene().name == "FinalTower" && GameManager.Instance.Initialized && player.Stats.InputAllowed, 900, "the heart crumbles and loads FinalTower");
            // The same Player object must have been carried into FinalTower.
            Assert.Same(player, Player.CurrentPlayer);
            // Unity's overloaded == makes a destroyed object equal null, which Assert.Null, a
            // plain reference check, would not see.
            Assert.True(heart == null);   // crumbled
            // What the game's code throws on the way: the hunters left in the tower go with its scene, and the first one's
            // OnDestroy (OnTheHunt = false) asks AudioManager.Instance for the music after the tower's GameManager took it along.
            Assert.Single(m_exceptions);
            // The single exception must come from the hunter's OnDestroy.
            Assert.Contains("EveliusHunter.OnDestroy", m_exceptions[0]);
        }
    }
}

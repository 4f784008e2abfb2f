// Evelius in the tower, as play builds it: the generator puts the segment's Evelius stairs into the hubs it builds from
// Dungeon 2's second floor; at her first stairs she gives her gift, at the next her EveliusController picks a behaviour by
// the mood that SegmentManager drew for the run (the towers of the seeds that draw each mood are restarted through the
// cheat console) and appears when the player walks into her trigger; the monster she turns the player into; the hunter
// she turns into; her chests and her hourglass; Evelius in the tutorial scene.
using System.Collections.Generic;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using LuckyTower.Items;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Every test here starts from a fresh scene and drives the game only through typed inputs and
    /// waits. m_room is filled by EnterEveliusHub, and the hunter helpers rely on it, so those
    /// helpers must run after it.
    /// </summary>
    public class EveliusTests : SceneTest
    {
        /// <summary>The seed whose run draws Evelius's worst mood (0).</summary>
        const int c_worstMoodSeed = 81;

        /// <summary>
        /// Holds the hub where Evelius meets the player in her mood. It stays null until
        /// EnterEveliusHub sets it, and it keeps pointing to that hub after the player leaves,
        /// which lets later waits check for his return.
        /// </summary>
        Room m_room;

        /// <summary>
        /// This is evaluated on every use rather than cached, so each assert sees the settings as
        /// they are at that moment.
        /// </summary>
        static EveliusSettings Settings => SegmentManager.Instance.DungeonConfigurations[0].EveliusSettings;

        /// <summary>
        /// MasterScene, the run restarted with the seed of her worst mood; the player goes through Dungeon 1's exit room, down
        /// its gap into Dungeon 2, into the hub of its second floor, where the generator put her first stairs (her first
        /// meeting is her gift), and through the exit room of that floor into the next hub (m_room), where she meets him in
        /// her mood.
        /// </summary>
        EveliusController EnterEveliusHub()
        {
            LoadMasterScene();
            Type("hold MoveRight 20");   // the move hint is done
            // The seed fixes what the run draws: with c_worstMoodSeed the controller in the hub
            // reports mood 0, which the first test asserts.
            RestartWithSeed(c_worstMoodSeed);
            WalkIntoDungeonTwosSecondHub();
            LetThePlayerLand(120);
            // The exit room's first exit door is taken as the way on to the next hub, the one with
            // her second stairs.
            EnterRoomBehind(EnterTheFloorsExitRoom().ExitDoors[0]);
            // Read right after the door walk, so it names the new hub rather than the exit room.
            m_room = GameManager.Instance.CurrentRoom;
            // If the room reached is not a hub, the test fails here with the room's name and type,
            // instead of later on a null controller.
            Assert.True(m_room.RoomType.HasFlag(RoomType.HUB), m_room.name + " " + m_room.RoomType);
            // This returns null when the hub holds no EveliusController, and callers use the
            // result at once.
            return m_room.GetComponentInChildren<EveliusController>();
        }

        /// <summary>The player walks towards Evelius until she has appeared (her appear trigger takes the player).</summary>
        void WalkIntoEvelius(EveliusController evelius)
        {
            // The walk stops as soon as the dialogue manager's current dialogue becomes Evelius's,
            // which is how her appearing is detected.
            WalkTowards(evelius.transform.position.x, () => m_player.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.Evelius, "Evelius appears");
        }

        [Fact]
        public void InABadMoodEveliusAppearsWhenThePlayerWalksInAndOffersToTransformThePlayer()
        {
            EveliusController evelius = EnterEveliusHub();
            // Mood 0 is the worst mood; the test only gets it because of the seed restarted in
            // EnterEveliusHub.
            Assert.Equal(0, evelius.CurrentMood);
            // Checking that the collider exists before the meeting lets the Null assert after the
            // walk show that the meeting removed it, rather than it having been missing from the
            // start.
            Assert.False(evelius.GetComponent<Collider2D>() == null);

            WalkIntoEvelius(evelius);
            Assert.Null(evelius.GetComponent<Collider2D>());   // the appear trigger is spent
            // TransformedPlayer turning true within the wait shows that the monster-transformation
            // behaviour was the one chosen.
            RunUntil(() => evelius.TransformedPlayer, 120, "the bad-mood behaviour (monster transformation) starts");
            // Her offer spoken, the player is asked: yes, no or shrug.
            RunUntil(() => m_player.Components.InteractionWindow.IsOpen, 900, "Evelius asks whether to transform the player");
            // Every test ends this way, so an exception during the run fails the test even when
            // all of its waits succeeded.
            AssertNoExceptions();
        }

        /// <summary>Said yes to, Evelius snaps and the player turns into the monster for good (Status.Transform without a
        /// duration); the monster walks.</summary>
        [Fact]
        public void SaidYesToEveliusThePlayerBecomesAMonsterWhoWalks()
        {
            EveliusController evelius = EnterEveliusHub();
            WalkIntoEvelius(evelius);
            RunUntil(() => m_player.Components.InteractionWindow.IsOpen, 900, "Evelius asks whether to transform the player");
            Type("hold ThirdOption 3");   // yes
            // The check goes through Player.CurrentPlayer, not m_player, because it is about
            // whichever player is current after the snap.
            RunUntil(() => Player.CurrentPlayer.CharacterName == LocaDatabase.Characters.Monster, 900, "Evelius snaps and the player turns into the monster");
            Player monster = Player.CurrentPlayer;
            // This is an exact compare with 0: any set duration fails it.
            Assert.Equal(0f, monster.StatusEffects.TransformStatus.duration);
            // x is taken before 60 steps of MoveRight, and the monster must end more than 1 past
            // it; for example, from x = 10 it must pass 11.
            float x = monster.transform.position.x;
            Type("hold MoveRight 60");
            Assert.True(monster.transform.position.x > x + 1f, "the monster walks");
            AssertNoExceptions();
        }

        /// <summary>
        /// The player does not answer her offer: she takes the shrug as a no and attacks; he flees back through the hub's
        /// entrance, and Evelius turns into the hunter behind it. The player in the room behind the door, the hunter.
        /// </summary>
        EveliusHunter FleeFromTheHunter()
        {
            EveliusController evelius = EnterEveliusHub();
            WalkIntoEvelius(evelius);
            // No answer is typed while she waits, so the silence is the shrug. Up to 3000 is
            // allowed for her animator's layer 0 to reach ev_transformhunter.
            RunUntil(() => evelius.Animator.GetCurrentAnimatorStateInfo(0).IsName("ev_transformhunter"), 3000, "Evelius turns into the hunter");
            // The hunter does not exist yet at her transformation, so the wait after Up proves
            // that going through the door is what spawns it.
            Assert.True(EveliusHunter.Instance == null);

            // The hub's entrance is the door he flees back through.
            Door door = m_room.EntranceDoor;
            // He walks until he is within 0.2 of the door's x, so the Up below is pressed at the
            // door.
            WalkTowards(door.transform.position.x, () => Mathf.Abs(m_player.transform.position.x - door.transform.position.x) < 0.2f, "the player runs to the door");
            EngineLoop.Run(20);
            Type("Up");
            RunUntil(() => EveliusHunter.Instance != null, 600, "the hunter is spawned when the player goes through the door");
            // Both conditions must hold: the room has switched to the door's target, and the door
            // walk (InEnterDoor) is over. Only then is he free to move when the helper returns.
            RunUntil(() => GameManager.Instance.CurrentRoom == door.TargetRoom && !GameManager.Instance.InEnterDoor, 900, "the player is in the next room");
            return EveliusHunter.Instance;
        }

        [Fact]
        public void ShruggedOffEveliusAttacksAndTheHunterComesAfterThePlayerThroughTheNextDoorAndFollows()
        {
            EveliusHunter hunter = FleeFromTheHunter();
            // OnTheHunt is read from EveliusHunter itself, and HuntPlayer from the first dungeon
            // configuration; both must be set once the hunter is out.
            Assert.True(EveliusHunter.OnTheHunt);
            Assert.True(Settings.HuntPlayer);

            // It flies after the player ...
            float start = Vector2.Distance(hunter.transform.position, m_player.transform.position);
            // Measured against the starting distance, the hunter must close in by more than 0.5
            // within these 60 steps; for example, from 6 it must get under 5.5.
            EngineLoop.Run(60);
            // Follow is the FlyingBehaviour state the hunter must be in after those steps.
            Assert.Equal(FlyingBehaviour.FlyingState.Follow, hunter.State);
            Assert.True(Vector2.Distance(hunter.transform.position, m_player.transform.position) < start - 0.5f);

            // ... and through the next door the player takes: out of a cloud beside the player.
            Type("Up");
            RunUntil(() => GameManager.Instance.CurrentRoom == m_room && !GameManager.Instance.InEnterDoor, 900, "the player goes back into the hub");
            // Coming within 3 of him inside the wait shows that the hunter followed through the
            // door.
            RunUntil(() => Vector2.Distance(hunter.transform.position, m_player.transform.position) < 3f, 300, "the hunter comes through the door after the player");
            AssertNoExceptions();
        }

        /// <summary>Back into the hub, where the hunter comes out of a cloud beside him, the player keeps running (one who stands
        /// beside the hunter he scratches) until an attack of the hunter's lets out a T.</summary>
        T RunFromTheHunterInTheHubUntil<T>() where T : Component
        {
            Type("Up");
            RunUntil(() => GameManager.Instance.CurrentRoom == m_room && !GameManager.Instance.InEnterDoor, 900, "the player goes back into the hub");
            // FindObjectOfType searches all loaded scenes, not only m_room, so any T anywhere ends
            // the search.
            T found = null;
            // This runs up to 60 rounds of 60-step holds, right on even rounds and left on odd
            // ones, so he paces instead of standing beside the hunter. The assignment in the
            // condition keeps the T found and ends the loop that round.
            for (int i = 0; i < 60 && (found = Object.FindObjectOfType<T>()) == null; i++) Type(i % 2 == 0 ? "hold MoveRight 60" : "hold MoveLeft 60");
            // After 60 rounds without a T, the test fails here, naming the type.
            Assert.True(found != null, "the hunter lets out a " + typeof(T).Name);
            return found;
        }

        /// <summary>
        /// The hunter's puke attack (its clip's PukeAttack) blows a cloud out of his mouth that poisons the player it meets; the
        /// poison (the player's lasts 120 s) does not wear off: run out, it kills him. Meanwhile he keeps going through the hub's
        /// entrance and back, ahead of the hunter.
        /// </summary>
        [Fact]
        public void TheHuntersPukeCloudPoisonsThePlayerItMeetsAndThePoisonKillsHimWhenItRunsOut()
        {
            FleeFromTheHunter();
            // The BurpFX appearing is the sign of the puke attack.
            RunFromTheHunterInTheHubUntil<BurpFX>();
            // Within 120 of the cloud appearing, Poisoned must be among his current statuses.
            RunUntil(() => m_player.StatusEffects.CurrentStatus.Contains(Status.Poisoned), 120, "the cloud poisons the player");

            Door door = m_room.EntranceDoor;
            // Each round trip through the entrance and back keeps him ahead of the hunter while
            // remainingTime counts down. The loop stops once 3 or less is left, for example at
            // 2.8, so that the poison runs out in the wait below.
            while (m_player.StatusEffects.PoisonStatus.remainingTime > 3f)
            {
                EnterRoomBehind(door);
                EnterRoomBehind(door.TargetDoor);
                // He must still be alive after every round; dying early fails the test here, not
                // at the end.
                Assert.False(m_player.Stats.Dead);
            }
            // The budget of 240 covers the last 3 s. Dead turning true shows that the poison kills
            // when it runs out instead of wearing off.
            RunUntil(() => m_player.Stats.Dead, 240, "the poison runs out and kills him");
            AssertNoExceptions();
        }

        /// <summary>The hunter's bat attack (its clip's SpawnBatAttack) lets a bat out of a cloud beside him, which follows the
        /// player for good and dashes at him.</summary>
        [Fact]
        public void TheHuntersBatAttackLetsOutABatThatFollowsThePlayerAndDashesAtHim()
        {
            FleeFromTheHunter();
            BatBehaviour bat = RunFromTheHunterInTheHubUntil<BatBehaviour>();
            // Both flags must be set: the bat follows the player and never gives up.
            Assert.True(bat.FollowForever && bat.FollowPlayer);
            // The bat belongs to the hub itself, since its parent is m_room's transform rather
            // than the hunter's.
            Assert.Same(m_room.transform, bat.transform.parent);
            // 60 * 10 gives ten seconds at 60 per second for the bat to switch to Dash.
            RunUntil(() => bat.State == FlyingBehaviour.FlyingState.Dash, 60 * 10, "the bat dashes at the player");
            AssertNoExceptions();
        }

        [Fact]
        public void InTheTutorialEveliusAppearsAndSpeaksTheTutorialLinesInOrder()
        {
            // Loads the Tutorial scene on its own, without the MasterScene set-up the other tests
            // use.
            SceneManager.LoadScene("Tutorial");
            // The load completes on a later step rather than inside LoadScene, so the wait polls
            // until the TutorialEvelius exists.
            RunUntil(() => Object.FindObjectOfType<TutorialEvelius>() != null, 10, "the tutorial scene is loaded");
            var tutor = Object.FindObjectOfType<TutorialEvelius>();
            // The textbox is taken from TutorialEvelius's m_textbox and cast to TMP_Text, which
            // gives the box her lines appear in.
            var textbox = (TMPro.TMP_Text)Kit.Get(tutor, "m_textbox");
            // Collects each distinct line in the order it shows.
            var spoken = new List<string>();
            RunUntil(() =>
            {
                // A text is recorded only while the box is shown and only when it differs from the
                // last one recorded, so a line shown across many steps counts once.
                if (textbox.gameObject.activeInHierarchy && (spoken.Count == 0 || spoken[spoken.Count - 1] != textbox.text)) spoken.Add(textbox.text);
                // The wait is done when as many lines as Scenes.TutorialLines holds have been seen
                // and the box is hidden again, that is, when the last line has closed.
                return spoken.Count == Scenes.TutorialLines.Length && !textbox.gameObject.activeInHierarchy;
            }, 1200, "Evelius appears and speaks the four tutorial lines");
            // Each line as "name: text", from the shipped texts (the key itself would mean a text is missing).
            string name = DataManager.Instance.GlobalSettings.UILocaDictionary["evelius_name"].GetText();
            // Comparing index by index makes the order binding: the first line that differs from
            // TutorialLines' order fails. The wait above guarantees spoken has the full count.
            for (int i = 0; i < Scenes.TutorialLines.Length; i++)
                Assert.Equal(name + ": " + GameManager.Instance.LocaDatabase.KeyValuePairs[Scenes.TutorialLines[i]].Text, spoken[i]);
            AssertNoExceptions();
        }
    }

    /// <summary>Evelius in a good mood, in the towers of the seeds that draw it, at her second stairs (the hub after Dungeon 2's
    /// second, where her first meeting is her gift): she hides in one of two chests, hands over her hourglass, or hands down a potion to drink.</summary>
    public class EveliusChestTests : SceneTest
    {
        /// <summary>The seeds whose runs have her put out her two chests, give her hourglass task, and her drink task, at her second stairs.</summary>
        const int c_twoChestsSeed = 149, c_hourglassSeed = 84, c_drinkSeed = 281;

        /// <summary>
        /// This is read live, so the hourglass test sees ReturnType go from Hourglass before her
        /// next stairs to None after them.
        /// </summary>
        static EveliusSettings Settings => SegmentManager.Instance.DungeonConfigurations[0].EveliusSettings;

        /// <summary>MasterScene, the run restarted with the seed, and up through Dungeon 2's second hub into the next hub, with her second stairs.</summary>
        Room EnterHerSecondStairs(int seed)
        {
            LoadMasterScene();
            Type("hold MoveRight 20");   // the move hint is done
            // The seed decides which good-mood task she gives at her second stairs; each test
            // passes the seed of its task.
            RestartWithSeed(seed);
            WalkIntoDungeonTwosSecondHub();
            LetThePlayerLand(120);
            // Unlike EnterEveliusHub, this keeps no field and checks no room type; the caller
            // works with the room it returns.
            return EnterRoomBehind(EnterTheFloorsExitRoom().ExitDoors[0]);
        }

        /// <summary>Into the hub where Evelius puts out her two chests; the player strikes hers, she comes out and the plain one
        /// goes. Her speech line.</summary>
        TMPro.TMP_Text StrikeHerChest()
        {
            Room room = EnterHerSecondStairs(c_twoChestsSeed);
            // The wait needs exactly two chests in the room; any other count keeps it waiting
            // until it times out.
            RunUntil(() => room.GetComponentsInChildren<TreasureChest>().Length == 2, 600, "Evelius puts out her two chests");
            // Her chest is told apart by its object name starting with EveliusChest; First throws
            // if no chest matches.
            TreasureChest hers = room.GetComponentsInChildren<TreasureChest>().First(c => c.name.StartsWith("EveliusChest"));
            // The plain chest is the other one of the two.
            TreasureChest plain = room.GetComponentsInChildren<TreasureChest>().First(c => c != hers);

            // side is +1 when he stands right of her chest and -1 when left. He is put 1 unit on
            // that side and 0.1 up; for example, with the chest at x = 5 and him at 8, side is 1
            // and he is placed at 6.
            float side = Mathf.Sign(m_player.transform.position.x - hers.transform.position.x);
            m_player.transform.position = hers.transform.position + new Vector3(side * 1f, 0.1f, 0f);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands beside her chest");
            // A 3-step hold toward the chest (left when he is on its right) makes him face it for
            // the attack.
            Type("hold " + (side > 0 ? "MoveLeft" : "MoveRight") + " 3");
            EngineLoop.Run(40);
            Type("Attack");
            // Unity's equality makes a destroyed chest compare equal to null, so this waits for
            // the plain chest to be destroyed.
            RunUntil(() => plain == null, 300, "struck, her chest lets her out and the plain one goes");
            // Returns her text box from the room's EveliusController, so the caller can check what
            // she says.
            return Line(room.GetComponentInChildren<EveliusController>());
        }

        /// <summary>
        /// Her speech text box is reached through her m_audioComponents, a
        /// CharacterAudioComponents; every Says check reads this box.
        /// </summary>
        static TMPro.TMP_Text Line(EveliusController evelius) => ((CharacterAudioComponents)Kit.Get(evelius, "m_audioComponents")).TextBox;

        /// <summary>Her drink task: her line, and she hands down a potion; he takes it up and drinks it, and she cheers. The fast
        /// potion's status runs out after its duration (10 s), and he walks at his own speed again.</summary>
        [Fact]
        public void HerDrinkTaskHandsDownAPotionAndSheCheersWhenThePlayerDrinksIt()
        {
            Room room = EnterHerSecondStairs(c_drinkSeed);
            EveliusController evelius = room.GetComponentInChildren<EveliusController>();
            WalkTowards(evelius.transform.position.x, () => m_player.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.Evelius, "the player walks up to Evelius");
            Says(Line(evelius), "Drink this, little hero. Trust me.");
            PickupItem potion = null;
            // It polls every PickupItem for one named FastPotion. A potion that exists while
            // EnablePickup is still false keeps the wait going.
            RunUntil(() => (potion = Object.FindObjectsOfType<PickupItem>().FirstOrDefault(i => i.ItemName == "FastPotion")) != null && potion.EnablePickup, 600, "she hands down the potion");
            // He is placed 0.1 above the potion, and the wait below makes sure it is the item
            // PickUp acts on.
            m_player.transform.position = potion.transform.position + new Vector3(0f, 0.1f, 0f);
            RunUntil(() => m_player.Stats.ItemToPickUp == potion, 120, "the player stands at the potion");
            Type("PickUp");
            // The picked-up potion must sit in WeaponItem, the item that Use acts on.
            RunUntil(() => m_player.Stats.WeaponItem == potion, 60, "the player takes the potion");
            EngineLoop.Run(20);
            // walking is the multiplier before drinking. It is the baseline both for the speed-up
            // and for the return once the status ends.
            float walking = m_player.Stats.MovementSpeedMultiplier;
            Type("Use");
            Says(Line(evelius), "Cheers! Bottoms up.");
            Assert.Contains(Status.Fast, m_player.StatusEffects.CurrentStatus);
            Assert.True(m_player.Stats.MovementSpeedMultiplier > walking);
            // 60 * 11 leaves a second beyond the potion's 10 s at 60 per second.
            RunUntil(() => !m_player.StatusEffects.CurrentStatus.Contains(Status.Fast), 60 * 11, "the fast status runs out");
            // This is an exact equality: the multiplier must come back to the very value it had
            // before drinking.
            Assert.Equal(walking, m_player.Stats.MovementSpeedMultiplier);
            AssertNoExceptions();
        }

        void Says(TMPro.TMP_Text line, string text)
        {
            // The line must be active itself (activeSelf, not activeInHierarchy) and show exactly
            // the given text. Any change to the shipped wording fails these tests.
            RunUntil(() => line.gameObject.activeSelf && line.text == text, 600, "she says: " + text);
        }

        [Fact]
        public void EveliusHidesInOneOfTwoChestsStruckSheComesOutSpeaksAndThePlainOneGoes()
        {
            Says(StrikeHerChest(), "Surprise! You picked the right one, little hero.");
            AssertNoExceptions();
        }

        /// <summary>
        /// Her task: she hands over her hourglass; at her next stairs she rewards the player who brings it, and punishes the one
        /// who left it behind.
        /// </summary>
        [Theory]
        [InlineData(true, "My hourglass, safe and sound. You may be good for something after all.", "Well done. I am almost proud of you.")]
        [InlineData(false, "Where is my hourglass? You had one job, Von Wanst.", "And I thought we were friends.")]
        public void SheHandsOverHerHourglassAndAsksForItAtHerNextStairs(bool takesIt, string asked, string then)
        {
            Room room = EnterHerSecondStairs(c_hourglassSeed);
            EveliusController evelius = room.GetComponentInChildren<EveliusController>();
            TMPro.TMP_Text line = Line(evelius);
            WalkTowards(evelius.transform.position.x, () => m_player.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.Evelius, "the player walks up to Evelius");
            Says(line, "Hold on to my hourglass, little hero. Bring it back to me, and don't you dare lose it.");
            // Once she has given the task, ReturnType must be Hourglass; the final assert sees it
            // back at None.
            Assert.Equal(EveliusSettings.ReturnTypes.Hourglass, Settings.ReturnType);
            // The hourglass is looked up in this hub; its ParentItem is the pickup he stands at.
            HourglassSpecialitem hourglass = room.GetComponentInChildren<HourglassSpecialitem>();
            // He moves only once InDialogue turns false.
            RunUntil(() => !m_player.Components.DialogueManager.InDialogue, 600, "her talk ends");
            // Only when takesIt is true does he pick the hourglass up; otherwise it is left in
            // this hub.
            if (takesIt)
            {
                m_player.transform.position = hourglass.ParentItem.transform.position + new Vector3(0f, 0.1f, 0f);
                RunUntil(() => m_player.Stats.ItemToPickUp == hourglass.ParentItem, 120, "the player stands at the hourglass");
                Type("PickUp");
                // HasItem with the settings' hourglass ItemID confirms that he holds it, not
                // merely that he stands at it.
                RunUntil(() => m_player.Stats.HasItem(Settings.Hourglass.ItemID), 60, "the player takes the hourglass");
            }

            // The filter skips this hub's own controller, so the climb stops at a room with
            // another EveliusController.
            EnterRoomWith<EveliusController>(e => e != evelius);   // the hub of her next stairs
            // evelius now refers to the controller of the new hub.
            evelius = GameManager.Instance.CurrentRoom.GetComponentInChildren<EveliusController>();
            WalkTowards(evelius.transform.position.x, () => m_player.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.Evelius, "the player walks up to Evelius");
            // The two lines must come in this order: her question about the hourglass first, then
            // the reward or the punishment.
            Says(Line(evelius), asked);
            Says(Line(evelius), then);
            // ReturnType back at None shows that the task is settled whichever way it went.
            Assert.Equal(EveliusSettings.ReturnTypes.None, Settings.ReturnType);
            AssertNoExceptions();
        }
    }
}

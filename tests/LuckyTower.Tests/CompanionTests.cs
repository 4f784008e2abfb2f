// Companions of the further dungeons as play's tower holds them (CompanionSettings, Prefabs.Companions): a companion
// that the generator cages in a companion room talks to the player through its CompanionDialogueTrigger, joins him once
// he has freed it and answered, uses its ability when he asks for it (Alva's potions), and in a hub asks for gold
// (Grosso, through the hub's HubRoomChecks), and puts on better armour that falls near it (PickupCheck). The player brings
// five coins in his sack from the village (the saved game).
using System.Diagnostics;
using System.IO;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Runs companion checks in the master scene, on a saved game with a gold sack of five coins.
    /// Recruit searches up the tower and across further seeds for a named companion caged without
    /// monsters, frees it and takes it along. Answer, Says and WalkTo drive the talk window, wait
    /// for lines and move the player. One check instead runs the game as a separate process fed
    /// with typed commands and reads its printed output. The others recruit Alva for a potion,
    /// Grosso for his hub gold request, his stay and follow orders and his purse, and test a
    /// companion putting on dropped armour.
    /// </summary>
    public class CompanionTests : SceneTest
    {
        /// <summary>The player comes into the tower with his gold sack from the village, five coins in it (the saved game's inventory).</summary>
        const float c_halfRoom = 4f;   // a HubRoomCheck's centre above the floor

        /// <summary>
        /// Gives the base a step that saves a game whose inventory holds the gold sack and five
        /// coins.
        /// </summary>
        public CompanionTests() : base(prepare: () => new GameData { Inventory = new PlayerInventory { GoldSack = true, Gold = 5 } }.Save())
        {
            LoadMasterScene("the player lands");
            CombatManager.ClearEnemies();
            // The combat roster is static, so it is emptied before each check.
            CombatManager.RemoveAllCompanions();
        }

        /// <summary>The player holds the option (FirstOption, SecondOption, ThirdOption) once the window asks it.</summary>
        void Answer(string option, TalkState state, string what)
        {
            InteractionWindow window = m_player.Components.InteractionWindow;
            // Waits up to 900 frames until the window is open, visible and in the expected state,
            // with no dialogue line still running, so the held option reaches the right question.
            RunUntil(() => window.IsOpen && window.IsVisible && window.State == state && !m_player.Components.DialogueManager.InDialogue, 900, what);
            // Held three frames, so the press is read.
            Type("hold " + option + " 3");
        }

        /// <summary>Holds MoveRight or MoveLeft until the player stands within 0.3 of x.</summary>
        void WalkTo(float x)
        {
            var input = Rewired.ReInput.players.GetPlayer(0);
            int action = x > m_player.transform.position.x ? RewiredConsts.InputActions.MoveRight : RewiredConsts.InputActions.MoveLeft;
            input.Hold(action);
            RunUntil(() => Mathf.Abs(m_player.transform.position.x - x) < 0.3f, 600, "the player walks to " + x);
            input.Release(action);
            EngineLoop.Run(10);
        }

        /// <summary>The line the companion says next.</summary>
        void Says(Character companion, string text)
        {
            TMPro.TMP_Text line = companion.Components.AudioComponents.TextBox;
            // The text box must be active and show exactly this text; an earlier or later line
            // doesn't count.
            RunUntil(() => line.gameObject.activeInHierarchy && line.text == text, 900, "the companion says: " + text);
        }

        /// <summary>
        /// The companion caged in a companion room without a monster (which would come at the player while they talk; where the
        /// tower holds none, a tower of the next seeds): the player goes up the tower to the hub of its room and into it; beside
        /// the cage it calls him and he promises to free it (FirstOption); he strikes the cage's lever (Attack) and, back
        /// beside it, takes it along (ThirdOption).
        /// </summary>
        NPC Recruit(LocaDatabase.Characters name)
        {
            NPC companion = null;
            // Each pass climbs one segment, or on reaching Dungeon 4's hub restarts with the next
            // seed and empties the static roster again; then it searches. The loop ends only when
            // a match is found.
            while (companion == null)
            {
                if (InDungeonFoursHub())
                {
                    RestartWithTheNextSeed("no room up to Dungeon 4 holds " + name + " caged without a monster");
                    CombatManager.ClearEnemies();
                    CombatManager.RemoveAllCompanions();
                }
                else ClimbIntoTheNextSegment();
                // Inactive objects count both for the companion and for the monsters in its room,
                // so a room not yet entered is judged in full.
                companion = Object.FindObjectsOfType<NPC>(true).FirstOrDefault(n => n.CharacterName == name && n.GetComponentInParent<Room>(true).GetComponentInChildren<Enemy>(true) == null);
            }
            Assert.True(companion.Stats.Captive);
            // The generator's room whose level elements hold this companion.
            Room room = RoomGenerator.Instance.m_rooms.First(r => r.LevelElements.Any(e => e.GetComponentsInChildren<NPC>(true).Contains(companion)));
            while (!GameManager.Instance.CurrentRoom.ExitDoors.Any(d => d.TargetRoom == room)) EnterRoomBehind(EnterTheFloorsExitRoom().ExitDoors[0]);
            EnterRoomBehind(GameManager.Instance.CurrentRoom.ExitDoors.First(d => d.TargetRoom == room));

            Lever lever = room.GetComponentInChildren<CompanionSpawnSpot>().GetComponentInParent<LevelElement>().GetComponentInChildren<Lever>();
            // The sign points from the lever to the companion: with the companion at 10 and the
            // lever at 4 it is +1, and the player is put at 9.1, on the lever's side.
            float side = Mathf.Sign(companion.transform.position.x - lever.transform.position.x);
            m_player.transform.position = companion.transform.position + new Vector3(-side * 0.9f, 0.1f, 0f);
            // In the AddParty talk, FirstOption is the promise to free it.
            Answer("FirstOption", TalkState.AddParty, "it asks to be freed");
            TMPro.TMP_Text line = companion.Components.AudioComponents.TextBox;
            RunUntil(() => line.gameObject.activeInHierarchy, 300, "it answers");
            // Both the text box and the dialogue must be done before he is moved, so the answer
            // isn't cut off.
            RunUntil(() => !line.gameObject.activeInHierarchy && !m_player.Components.DialogueManager.InDialogue, 900, "its answer ends");

            // With the numbers above he is dropped at 2, two units short of the lever, then walks
            // to 3.2, 0.8 short of it and facing it.
            m_player.transform.position = lever.transform.position + new Vector3(-side * 2f, 0.1f, 0f);
            RunUntil(() => m_player.Utilities.IsGrounded() && !m_player.Components.DialogueManager.InDialogue, 600, "the player stands before the lever");
            WalkTo(lever.transform.position.x - side * 0.8f);
            Type("Attack");
            RunUntil(() => !companion.Stats.Captive, 120, "the lever opens the cage");
            // Back beside the freed companion, 0.9 on the lever's side, where it asks to come
            // along.
            m_player.transform.position = companion.transform.position + new Vector3(-side * 0.9f, 0.1f, 0f);
            Answer("ThirdOption", TalkState.YesNo, "it asks to come along");
            // In the player's group, with its answer over.
            RunUntil(() => companion.Stats.InPlayerGroup && !m_player.Components.DialogueManager.InDialogue, 900, "it joins the player");
            return companion;
        }

        /// <summary>
        /// Hubert recruited in play itself, on fresh data, as README's typed way does it: into Dungeon 1's companion room, its
        /// two monsters struck down, its lever struck and its spikes jumped, up to his cage, where he calls the player
        /// (talk AddParty); the promise (FirstOption), the cage's lever, and back beside him he asks to come along (talk
        /// YesNo) and joins (ThirdOption). Told to follow (SecondOption, FirstOption), walked up to again and told to stay,
        /// then asked for small talk (ThirdOption): each of his lines shows in his text box, as play prints it.
        /// </summary>
        [Fact]
        public void HubertCalledFromHisCageJoinsFollowsStaysAndMakesSmallTalk()
        {
            // A new uniquely named temporary directory for the child run's data, removed at the
            // end.
            string data = Directory.CreateTempSubdirectory("luckytower-hubert-").FullName;
            // Starts the game assembly through dotnet, its path quoted so spaces in it survive,
            // with input and output redirected.
            var start = new ProcessStartInfo("dotnet", "\"" + typeof(LuckyTower.Play.Scenes).Assembly.Location + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // The child's LUCKYTOWER_DATA points at the empty directory, so it starts on fresh
            // data.
            start.Environment["LUCKYTOWER_DATA"] = data;
            using Process play = Process.Start(start);
            // The commands go in as newline-separated lines: the fifty repeats of Attack and a
            // wait flatten to a hundred lines, and the closing empty string makes the text end in
            // a newline after quit.
            play.StandardInput.Write(string.Join("\n", new[] { "wait 60", "Submit", "Submit", "Submit", "wait 300", "Jump", "wait 10", "wait 50", "hold MoveRight 52", "hold Up 10", "wait 400", "wait 10" }
                .Concat(Enumerable.Repeat(new[] { "Attack", "wait 8" }, 50).SelectMany(c => c)).Append("wait 30").Concat(Enumerable.Repeat("hold MoveLeft 30", 7))
                .Concat(new[] { "hold MoveLeft 8", "Attack", "wait 60", "hold MoveLeft 30", "hold MoveLeft 12", "Jump", "hold MoveLeft 40" }).Concat(Enumerable.Repeat("hold MoveLeft 30", 7))
                .Concat(new[] { "hold MoveLeft 10", "wait 300", "hold FirstOption 3", "wait 200", "hold MoveRight 40", "hold MoveLeft 10", "Attack", "wait 120", "hold MoveLeft 25",
                    "wait 200", "hold ThirdOption 3", "wait 150", "hold SecondOption 3", "wait 10", "hold FirstOption 3", "wait 150", "hold MoveLeft 20", "wait 10",
                    "hold SecondOption 3", "wait 10", "hold FirstOption 3", "wait 200", "hold SecondOption 3", "wait 10", "hold ThirdOption 3", "wait 300", "quit", "" })));
            // Closing input ends the script for the child.
            play.StandardInput.Close();
            // All output is read before waiting for exit, so a full output pipe can't stall the
            // child.
            string output = play.StandardOutput.ReadToEnd();
            play.WaitForExit();
            Directory.Delete(data, true);

            int at = 0;
            foreach (string step in new[] { "Hubert: Excuse me, sir! Could you let me out? I'd walk out myself, but, well, the leg.", "| talk AddParty",
                "Hubert: Thank you, thank you! The lever's just over there.", "| talk YesNo", "Hubert: Lead the way.", "| talk Interact", "Hubert: Right behind you.",
                "Hubert: I'll wait here. Don't forget about me, please.", "Hubert: My mother makes the best turnip soup. I hope she's well enough to cook." })
            {
                // Each line is searched only after the end of the one before: if the first match
                // ends at 90, the second search starts at 90, so lines out of order fail.
                int found = output.IndexOf(step, at, System.StringComparison.Ordinal);
                // On failure the message shows the output still unsearched.
                Assert.True(found >= 0, "play shows next: " + step + "\n" + output.Substring(at));
                at = found + step.Length;
            }
            Assert.DoesNotContain("Exception", output);
            // Neither text may appear anywhere in the child's output.
            Assert.DoesNotContain("No keys found", output);
        }

        /// <summary>
        /// Alva, caged in a companion room of Dungeon 3, calls the player, asks to be freed and to come along; asked for her
        /// ability (SecondOption twice) she offers her potions, and ordered (FirstOption: the anti potion, FirstOption: the
        /// order) she hands one out.
        /// </summary>
        [Fact]
        public void AlvaJoinsThePlayerAndHandsOutAPotion()
        {
            NPC alva = Recruit(LocaDatabase.Characters.Alva);

            // Beside her, SecondOption opens the talk prompt and then, in the prompt, her menu.
            Answer("SecondOption", TalkState.TalkPrompt, "the talk prompt opens beside her");
            Answer("SecondOption", TalkState.Potion, "her menu offers potions");
            Answer("FirstOption", TalkState.Potion, "she shows her potions");
            Says(alva, "And what do I get for it?");
            Answer("FirstOption", TalkState.Dialogue, "she wants more than a please");
            Says(alva, "Fine. Here. Don't drink it all at once.");
            // The name is matched by prefix, so a suffix on the held object's name still counts.
            RunUntil(() => alva.Stats.HasWeapon && alva.Stats.CurrentWeapon.name.StartsWith("AntiPotion"), 300, "she holds out the anti potion");
            Assert.Equal(1, alva.Stats.Loyality);   // 4, one less for the order, two for the potion
            AssertNoExceptions();
        }

        /// <summary>
        /// Grosso, caged in Dungeon 2, joins the player and follows him (SecondOption, FirstOption), into the hub's hideout
        /// with him and out again, and up to the next generated hub. Walking up to its doors (down its stairs to their layer) the player passes its HubRoomChecks: at the first
        /// Grosso offers to go in first, in the words of his mood (it rises with each new floor; declined: FirstOption), at the
        /// second he asks for the gold in the player's sack, and the player throws him coins from it (ThirdOption).
        /// </summary>
        [Fact]
        public void GrossoAsksForGoldAndIsPaid()
        {
            NPC grosso = Recruit(LocaDatabase.Characters.Grosso);
            Answer("SecondOption", TalkState.TalkPrompt, "the talk prompt opens beside him");
            Answer("FirstOption", TalkState.Interact, "his menu opens");
            RunUntil(() => grosso.Stats.Following && !m_player.Components.DialogueManager.InDialogue, 900, "he follows");

            // Back through the entrance door into the hub, with Grosso following.
            EnterRoomBehind(GameManager.Instance.CurrentRoom.EntranceDoor);
            // In the hub's hideout he hides with the player (out of sight), and comes out with him.
            WalkTo(GameManager.Instance.CurrentRoom.GetComponentInChildren<HideOut>().transform.position.x);
            Type("Up");
            // Hidden, he is switched off as well as marked hidden.
            RunUntil(() => grosso.Stats.HiddenInHideout && !grosso.gameObject.activeSelf, 60, "he hides with the player");
            Type("Up");
            // A second Up brings both of them out.
            Assert.True(grosso.gameObject.activeSelf && !grosso.Stats.HiddenInHideout && !m_player.Stats.HiddenInHideout);
            // Up to the next generated hub (a segment's first hub has none of the HubRoomChecks at its doors).
            do
            {
                // The same climb as in ChestTests: a segment exit where the hub has one, else the
                // floor's exit room; the loop runs at least once and stops at a hub that holds
                // HubRoomChecks.
                if (GameManager.Instance.CurrentRoom.ExitDoors.Any(d => d.TargetRoom.RoomType.HasFlag(RoomType.SegmentEnd))) ClimbIntoTheNextSegment();
                else EnterRoomBehind(EnterTheFloorsExitRoom().ExitDoors[0]);
            }
            while (GameManager.Instance.CurrentRoom.GetComponentInChildren<HubRoomCheck>() == null);
            Room hub = GameManager.Instance.CurrentRoom;
            // Checks nearest the entrance come first, so the first one reached is checks[0].
            HubRoomCheck[] checks = hub.GetComponentsInChildren<HubRoomCheck>().OrderBy(c => Mathf.Abs(c.transform.position.x - hub.EntranceDoor.transform.position.x)).ToArray();
            // The sign points from the player towards the doors.
            float towardsDoors = Mathf.Sign(checks[0].transform.position.x - m_player.transform.position.x);
            // Down the hub's stairs to the doors' depth layer: past the lower switch of each.
            foreach (LevelElement stairs in hub.LevelElements.Where(e => e.ElementType.HasFlag(LevelElementType.BigStairs)))
            {
                // Ordered by layer, the first switch is the one taken first going down and the
                // second the one to walk past.
                LevelLayers.LayerSwitch[] switches = stairs.GetComponentsInChildren<LevelLayers.LayerSwitch>().OrderBy(l => l.OnLayer).ToArray();
                // He is dropped one unit before the first switch, on the side away from the doors,
                // at the stairs' height.
                m_player.transform.position = new Vector3(switches[0].transform.position.x - towardsDoors * 1f, stairs.transform.position.y + 0.1f, m_player.transform.position.z);
                RunUntil(() => m_player.Utilities.IsGrounded(), 120, "the player stands at the stairs");
                // Walking to one unit past the second switch takes him down to the doors' layer.
                WalkTo(switches[1].transform.position.x + towardsDoors * 1f);
            }
            // A check's centre lies c_halfRoom above the floor: a check at y 12 puts him at 8.1,
            // two units before it.
            m_player.transform.position = new Vector3(checks[0].transform.position.x - towardsDoors * 2f, checks[0].transform.position.y - c_halfRoom + 0.1f, m_player.transform.position.z);
            RunUntil(() => m_player.Utilities.IsGrounded(), 120, "the player stands before the doors");
            WalkTo(checks[0].transform.position.x);
            // The expected offer depends on his loyalty: Medium gives the first wording, any other
            // level the second.
            Says(grosso, grosso.Stats.GetLoyalityLevel() == CharacterStats.LoyalityLevel.Medium ? "Want me to check one of these doors?" : "I could go in first, if you like.");
            Answer("FirstOption", TalkState.YesNoShrug, "he offers to go in first");
            // Declined only once no dialogue type is active, so the next check starts a new talk.
            RunUntil(() => !m_player.Components.DialogueManager.InDialogue && m_player.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.None, 900, "the player declines");
            WalkTo(checks[1].transform.position.x);
            int gold = m_player.Stats.CurrentGoldSack.CurrentGold;
            Says(grosso, "That sack of yours jingles. Time I got paid.");
            Answer("ThirdOption", TalkState.YesNoShrug, "he asks for gold");
            // Any coin leaving the sack counts as the throw.
            RunUntil(() => m_player.Stats.CurrentGoldSack.CurrentGold < gold, 600, "the player throws him coins from his sack");
            Assert.True(grosso.Stats.TakeGold);   // he catches what comes flying
            AssertNoExceptions();
        }

        /// <summary>
        /// Grosso, joined beside his cage at the room's end, told to follow, walked up to again and told to stay (SecondOption,
        /// FirstOption each time), keeps his place while the player walks away. Walked up to where he stands beside the end
        /// wall, he steps aside from the wall, not into it, and told to follow again he walks after the player.
        /// </summary>
        [Fact]
        public void ACompanionToldToStayKeepsHisPlaceAndToldToFollowAgainComesAlong()
        {
            NPC grosso = Recruit(LocaDatabase.Characters.Grosso);
            // The sign points from the player towards Grosso, his cage and the end wall.
            float side = Mathf.Sign(grosso.transform.position.x - m_player.transform.position.x);   // towards his cage and the wall
            Answer("SecondOption", TalkState.TalkPrompt, "the talk prompt opens beside him");
            Answer("FirstOption", TalkState.Interact, "his menu opens");
            RunUntil(() => grosso.Stats.Following && !m_player.Components.DialogueManager.InDialogue, 900, "he follows");
            WalkTo(grosso.transform.position.x - side * 0.9f);
            Answer("SecondOption", TalkState.TalkPrompt, "walked up to, the talk prompt opens again");
            Answer("FirstOption", TalkState.Interact, "his menu opens");
            RunUntil(() => !grosso.Stats.Following && !m_player.Components.DialogueManager.InDialogue, 900, "he stays");

            // With Grosso at 20 and side +1, the player walks to 14 and Grosso must stay between
            // 19.8 and 20.2 for 120 frames.
            float stays = grosso.transform.position.x;
            WalkTo(stays - side * 6f);
            EngineLoop.Run(120);
            Assert.InRange(grosso.transform.position.x, stays - 0.2f, stays + 0.2f);

            // Half a unit short of him, so reaching the player means stepping away from the wall.
            WalkTo(stays - side * 0.5f);
            Answer("SecondOption", TalkState.TalkPrompt, "walked up to beside the wall, the talk prompt opens");
            Answer("FirstOption", TalkState.Interact, "his menu opens");
            RunUntil(() => grosso.Stats.Following && !m_player.Components.DialogueManager.InDialogue, 900, "he follows again");
            WalkTo(stays - side * 6f);
            // Over 3 from where he stood within 300 frames shows he walked after the player.
            RunUntil(() => Mathf.Abs(grosso.transform.position.x - stays) > 3f, 300, "he walks after the player");
            AssertNoExceptions();
        }

        /// <summary>
        /// Grosso, joined, takes the coins that the player throws him facing him (a library coin at the player's feet, taken
        /// up and thrown): his purse fills, and at the tenth coin the area where coins are thrown to him goes off.
        /// </summary>
        [Fact]
        public void GrossoTakesTheCoinsThrownAtHimUntilHisPurseHoldsTen()
        {
            NPC grosso = Recruit(LocaDatabase.Characters.Grosso);
            Assert.Equal(10, grosso.Stats.MaxGold);
            float side = Mathf.Sign(grosso.transform.position.x - m_player.transform.position.x);   // where the player stands, the cage's floor
            // Each pass must add exactly one coin until the purse holds MaxGold: starting at 3,
            // seven passes reach 10.
            while (grosso.Stats.StartGold < grosso.Stats.MaxGold)
            {
                int gold = grosso.Stats.StartGold;
                // He is put two units before Grosso, on the cage floor's side, and left to land
                // first.
                m_player.transform.position = grosso.transform.position + new Vector3(-side * 2f, 0.1f, 0f);
                RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands before Grosso");
                PickupItem coin = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem("GoldCoin"), m_player.transform.position + new Vector3(0f, 0.1f, 0f), Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                // The spawned coin may be offered as an item or as a coin; either one lets PickUp
                // take it.
                RunUntil(() => m_player.Stats.ItemToPickUp == coin || m_player.Stats.CoinToPickup == coin, 60, "the player stands at the coin");
                Type("PickUp");
                RunUntil(() => m_player.Stats.WeaponItem == coin, 60, "the player takes the coin");
                // A two-frame step towards Grosso turns him to face him before the throw.
                Type(side > 0 ? "hold MoveRight 2" : "hold MoveLeft 2");
                EngineLoop.Run(20);
                Type("Throw");
                RunUntil(() => grosso.Stats.StartGold == gold + 1, 120, "Grosso takes coin " + (gold + 1));
                // Grosso's word on each coin must end before the next one is spawned.
                RunUntil(() => !m_player.Components.DialogueManager.InDialogue, 600, "his word on it ends");
            }
            // At the tenth coin, the area where coins are thrown to him is switched off.
            Assert.False(grosso.Components.GiveGoldArea.gameObject.activeSelf);
            AssertNoExceptions();
        }

        /// <summary>Armour that falls near a companion who wears none (the library's peasant armour, over Dungeon 1's caged
        /// companion) comes into its PickupCheck, and it puts the armour on.</summary>
        [Fact]
        public void ACompanionPutsOnBetterArmourThatFallsNearIt()
        {
            // First throws if no door of the start hub leads to a companion room.
            Room room = EnterRoomBehind(GameManager.Instance.CurrentRoom.ExitDoors.First(d => d.TargetRoom.RoomType.HasFlag(RoomType.Companion)));
            NPC companion = room.GetComponentInChildren<NPC>();
            Assert.False(companion.Stats.HasArmor);
            // Spawned 1.5 above the companion, so it falls into its PickupCheck.
            PickupItem armour = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem("PeasantArmor"), companion.transform.position + Vector3.up * 1.5f, Quaternion.identity, room.transform);
            // Put on means the companion's current armour instance is this item's Armor.
            RunUntil(() => companion.Stats.CurrentArmorInstance == armour.GetComponent<Armor>(), 120, "the companion puts the armour on");
            // The worn armour hangs under the companion's armour inventory.
            Assert.Same(companion.Components.ArmorInventory, armour.transform.parent);
            AssertNoExceptions();
        }
    }
}

// Evelius in the tower, as play builds it: the segment's Evelius stairs element put into a room the way RoomGenerator
// puts it (instantiated under the room's level elements, its floor number set), its EveliusController picking a
// behaviour by the mood on GameManager and appearing when the player walks into its trigger; the hunter she turns into;
// Evelius in the tutorial scene.
using System.Collections.Generic;
using LuckyTower.Evelius;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LuckyTower.Tests
{
    public class EveliusTests : SceneTest
    {
        Room m_room;

        /// <summary>MasterScene: the tower for play's seed, the player landed in the start hub.</summary>
        void EnterTower()
        {
            LoadMasterScene("the player lands in the tower");
            m_room = GameManager.Instance.CurrentRoom;
        }

        static EveliusSettings Settings => SegmentManager.Instance.DungeonConfigurations[0].EveliusSettings;

        /// <summary>
        /// The segment's Evelius stairs element in the player's room, 4 units right of the player, as RoomGenerator
        /// places it (RoomGenerator.GenerateRoom: Instantiate under the level elements, FloorNumber set); her Start
        /// picks the behaviour for the mood that GameManager holds then (the player has met her before).
        /// </summary>
        EveliusController PlaceEvelius(int mood)
        {
            EnterTower();
            Settings.FirstEncounter = false;   // met before: the first meeting always gives an item, whatever the mood
            GameManager.Instance.EveliusMood = mood;
            var stairs = (LevelElement)Kit.Get(RoomGenerator.Instance, "m_eveliusStairs");
            LevelElement element = Object.Instantiate(stairs, (Transform)Kit.Get(m_room, "m_levelElementParent"));
            element.transform.position = new Vector3(m_player.transform.position.x + 4f, m_room.transform.position.y, 0f);
            EveliusController evelius = element.GetComponentInChildren<EveliusController>();
            evelius.FloorNumber = m_room.FloorID;
            EngineLoop.Run(2);
            return evelius;
        }

        /// <summary>The player walks right until Evelius has appeared (her appear trigger takes the player).</summary>
        void WalkIntoEvelius(EveliusController evelius)
        {
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            RunUntil(() => m_player.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.Evelius, 240, "Evelius appears");
            input.Release(RewiredConsts.InputActions.MoveRight);
        }

        [Fact]
        public void InABadMoodEveliusAppearsWhenThePlayerWalksInAndOffersToTransformThePlayer()
        {
            EveliusController evelius = PlaceEvelius(0);
            Assert.Equal(0, evelius.CurrentMood);
            Assert.False(evelius.GetComponent<Collider2D>() == null);

            WalkIntoEvelius(evelius);
            Assert.Null(evelius.GetComponent<Collider2D>());   // the appear trigger is spent
            RunUntil(() => evelius.TransformedPlayer, 120, "the bad-mood behaviour (monster transformation) starts");
            // Her offer spoken, the player is asked: yes, no or shrug.
            RunUntil(() => m_player.Components.InteractionWindow.IsOpen, 900, "Evelius asks whether to transform the player");
            AssertNoExceptions();
        }

        [Fact]
        public void ShruggedOffEveliusAttacksAndTheHunterComesAfterThePlayerThroughTheNextDoorAndFollows()
        {
            EveliusController evelius = PlaceEvelius(0);
            WalkIntoEvelius(evelius);
            // The player does not answer her offer: she takes the shrug as a no and attacks.
            RunUntil(() => evelius.Animator.GetCurrentAnimatorStateInfo(0).IsName("ev_transformhunter"), 3000, "Evelius turns into the hunter");
            Assert.True(EveliusHunter.Instance == null);

            // The player flees through the hub's right door: Evelius turns into the hunter behind it.
            Door door = RightmostDoor(m_room);
            WalkRightToDoor(m_player, door);
            Type("Up");
            RunUntil(() => EveliusHunter.Instance != null, 600, "the hunter is spawned when the player goes through the door");
            EveliusHunter hunter = EveliusHunter.Instance;
            Assert.True(EveliusHunter.OnTheHunt);
            Assert.True(Settings.HuntPlayer);

            RunUntil(() => GameManager.Instance.CurrentRoom == door.TargetRoom && !GameManager.Instance.InEnterDoor, 600, "the player is in the next room");

            // It flies after the player ...
            float start = Vector2.Distance(hunter.transform.position, m_player.transform.position);
            EngineLoop.Run(60);
            Assert.Equal(FlyingBehaviour.FlyingState.Follow, hunter.State);
            Assert.True(Vector2.Distance(hunter.transform.position, m_player.transform.position) < start - 0.5f);

            // ... and through the next door the player takes: out of a cloud beside the player.
            Type("Up");
            RunUntil(() => GameManager.Instance.CurrentRoom == m_room && !GameManager.Instance.InEnterDoor, 600, "the player goes back into the hub");
            RunUntil(() => Vector2.Distance(hunter.transform.position, m_player.transform.position) < 3f, 300, "the hunter comes through the door after the player");
            AssertNoExceptions();
        }

        [Fact]
        public void InTheTutorialEveliusAppearsAndSpeaksTheTutorialLinesInOrder()
        {
            SceneManager.LoadScene("Tutorial");
            RunUntil(() => Object.FindObjectOfType<TutorialEvelius>() != null, 10, "the tutorial scene is loaded");
            var tutor = Object.FindObjectOfType<TutorialEvelius>();
            var textbox = (TMPro.TMP_Text)Kit.Get(tutor, "m_textbox");
            var spoken = new List<string>();
            RunUntil(() =>
            {
                if (textbox.gameObject.activeInHierarchy && (spoken.Count == 0 || spoken[spoken.Count - 1] != textbox.text)) spoken.Add(textbox.text);
                return spoken.Count == Scenes.TutorialLines.Length && !textbox.gameObject.activeInHierarchy;
            }, 1200, "Evelius appears and speaks the four tutorial lines");
            // Each line as "name: text", from the shipped texts (the key itself would mean a text is missing).
            string name = DataManager.Instance.GlobalSettings.UILocaDictionary["evelius_name"].GetText();
            for (int i = 0; i < Scenes.TutorialLines.Length; i++)
                Assert.Equal(name + ": " + GameManager.Instance.LocaDatabase.KeyValuePairs[Scenes.TutorialLines[i]].Text, spoken[i]);
            AssertNoExceptions();
        }
    }
}

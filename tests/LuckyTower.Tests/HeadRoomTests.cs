// The pillar walk inside Von Wanst's head, as the tower reaches it: Evelius in a good mood (in the tower of the seed whose
// run has her make small talk about his head at her second stairs) sends him in; the monkey runs off the ledge and jumps,
// and the pillar he lands on is the answer she hears back (the farther, the better the monkey).
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using LuckyTower.UI;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class HeadRoomTests : SceneTest
    {
        /// <summary>The seed whose run has Evelius, in a good mood, make her small talk about his head at her second stairs.</summary>
        const int c_headSmalltalkSeed = 102;

        /// <summary>Evelius's small talk at her second stairs sends the player on the pillar walk; Evelius, the head room.</summary>
        HeadRoom EnterThePillarWalk(out EveliusController evelius)
        {
            LoadMasterScene();
            Type("hold MoveRight 20");   // the move hint is done
            // The seeded restart fixes the tower and Evelius's small talk for the run, so the hub
            // reached below is the one where her small talk happens.
            RestartWithSeed(c_headSmalltalkSeed);
            WalkIntoDungeonTwosSecondHub();
            LetThePlayerLand(120);
            Room hub = EnterRoomBehind(EnterTheFloorsExitRoom().ExitDoors[0]);   // her second stairs (at her first she gives her gift)
            evelius = hub.GetComponentInChildren<EveliusController>();
            // On the way to her stairs a gap (the jump hint shows at its edge): he jumps it.
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            // This is at most ten rounds of waiting up to 60 steps for her dialogue and jumping
            // when it has not started, about 600 steps in all. A jump is typed after each round,
            // so a gap met at any point on the walk gets jumped.
            for (int i = 0; i < 10 && m_player.Components.DialogueManager.CurrentDialogue != DialogueManager.DialogueTypes.Evelius; i++)
            {
                EngineLoop.RunUntil(() => m_player.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.Evelius, 60);
                Type("Jump");
            }
            input.Release(RewiredConsts.InputActions.MoveRight);
            Assert.True(m_player.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.Evelius, "Evelius appears");
            // The limit of 1200 leaves room for her whole small talk to play before the head room
            // is entered.
            RunUntil(() => VonWanstHeadManager.Instance.InHead, 1200, "her small talk sends the player into his head");
            HeadRoom walk = VonWanstHeadManager.Instance.InstantiatedRoom;
            // The rest of the tests rely on the pillar walk's layout, a ledge and Pillar0 to
            // Pillar3 under LevelElements, so the head room type is checked first.
            Assert.Equal(HeadroomType.PillarWalk, walk.HeadroomType);
            return walk;
        }

        [Fact]
        public void EveliusSmallTalkSendsThePlayerOnThePillarWalkAndWhereTheMonkeyLandsIsHerAnswer()
        {
            HeadRoom walk = EnterThePillarWalk(out EveliusController evelius);
            // The headroom hint shows on the pillar walk, for as long as the head room lasts.
            RunUntil(() => HintManager.Instance.CurrentHint is HeadroomHint, 60, "the headroom hint shows");
            // The hint's disappear time equals the room's TimeInRoom, which is how "as long as the
            // head room lasts" is checked.
            Assert.Equal(walk.TimeInRoom, HintManager.Instance.HintDisappearTime);

            // The monkey runs off the ledge and jumps at its edge; the pillar he lands on is the answer she hears back.
            Player monkey = Player.CurrentPlayer;
            var input = Rewired.ReInput.players.GetPlayer(0);
            Transform ledge = walk.transform.Find("LevelElements/Ledge");
            input.Hold(RewiredConsts.InputActions.MoveRight);
            // The jump is typed once the monkey is within 0.3 of the ledge collider's right bound,
            // so he leaves from its edge and not from the middle.
            RunUntil(() => monkey.transform.position.x >= ledge.GetComponent<Collider2D>().bounds.max.x - 0.3f, 300, "the monkey runs to the ledge's edge");
            Type("Jump");
            float landed = monkey.transform.position.x;   // where the monkey is last seen in the head
            // The lambda records the x position each step while the monkey still exists. After
            // leaving the head he may be gone, so the last position seen is kept. The wait ends
            // when the head is left and the current player is the hero again.
            RunUntil(() => { if (monkey != null) landed = monkey.transform.position.x; return !VonWanstHeadManager.Instance.InHead && Player.CurrentPlayer == m_player; }, 600, "landed, back with Evelius");
            input.Release(RewiredConsts.InputActions.MoveRight);
            // Single needs exactly one pillar within 2 of where the monkey landed, and it throws
            // when there are none or two. For example, landing at x 13.1 with Pillar2 at 12 gives
            // index 2 and the answer "Oh! There is something in there after all."
            int pillar = Enumerable.Range(0, 4).Single(i => Mathf.Abs(walk.transform.Find("LevelElements/Pillar" + i).position.x - landed) <= 2f);
            // The answers are indexed by pillar number, from the nearest pillar (0) to the
            // farthest (3).
            string[] answers = { "Not far at all. As I thought: empty.", "Well, it's a start.", "Oh! There is something in there after all.", "The best monkey I ever saw. I'm impressed." };
            Assert.True(evelius.EveliusSettings.HeadroomSmalltalkKeys.Count == 2);   // the small talk is spent for the run
            // Kit.Get is handed the name of Evelius's m_audioComponents field, and the result is
            // cast so her text box can be read.
            TMPro.TMP_Text line = ((CharacterAudioComponents)Kit.Get(evelius, "m_audioComponents")).TextBox;
            // Her text box must be shown and hold exactly the pillar's answer, so a different
            // answer fails the test after 300 steps.
            RunUntil(() => line.gameObject.activeSelf && line.text == answers[pillar], 300, "Evelius hears the answer of pillar " + pillar);
            AssertNoExceptions();
        }

        /// <summary>The monkey who walks off the ledge into the room's left edge comes out at its right edge.</summary>
        [Fact]
        public void TheMonkeyWhoWalksIntoTheHeadRoomsEdgeComesOutAtTheOtherEdge()
        {
            HeadRoom walk = EnterThePillarWalk(out _);
            Player monkey = Player.CurrentPlayer;
            // The monkey walks left for 30 steps, into the room's left edge.
            Type("hold MoveLeft 30");
            // Coming out at the other edge is checked as an x more than 8 to the right of the head
            // room's own position.
            Assert.True(monkey.transform.position.x > walk.transform.position.x + 8f, "the monkey is at the right edge: " + monkey.transform.position);
            AssertNoExceptions();
        }
    }
}

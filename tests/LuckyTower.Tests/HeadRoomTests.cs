// The pillar walk inside Von Wanst's head, as the tower reaches it: Evelius in a good mood (her settings asset lets the
// run draw only the best mood) makes small talk about his head and sends him in; where the monkey lands below the
// ledge is the answer she hears back (the farthest pillar: the best monkey).
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using LuckyTower.UI;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class HeadRoomTests : EveliusMoodTest
    {
        public HeadRoomTests() : base(new Vector2Int(10, 10)) { }

        /// <summary>Evelius's small talk in Dungeon 2's second hub sends the player on the pillar walk; Evelius, the head room.</summary>
        HeadRoom EnterThePillarWalk(out EveliusController evelius)
        {
            LoadMasterScene();
            // Her debug settings leave her only small talk: no gift, no task, no whim of any mood.
            foreach (string behaviour in new[] { "m_giveItem", "m_uniqueTask", "m_dynamicTask", "m_anyMood" })
                Kit.Set(SegmentManager.Instance.DungeonConfigurations[0].EveliusSettings.DebugSettings, behaviour, false);
            Kit.Set(SegmentManager.Instance.DungeonConfigurations[0].EveliusSettings, "m_smalltalkDynamicChance", 1f);   // and her small talk the head room's, whatever the seed draws
            WalkIntoDungeonTwosSecondHub();
            LetThePlayerLand(120);
            evelius = GameManager.Instance.CurrentRoom.GetComponentInChildren<EveliusController>();
            var input = Rewired.ReInput.players.GetPlayer(0);
            int towards = evelius.transform.position.x < m_player.transform.position.x ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            input.Hold(towards);
            RunUntil(() => m_player.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.Evelius, 600, "Evelius appears");
            input.Release(towards);
            RunUntil(() => VonWanstHeadManager.Instance.InHead, 1200, "her small talk sends the player into his head");
            HeadRoom walk = VonWanstHeadManager.Instance.InstantiatedRoom;
            Assert.Equal(HeadroomType.PillarWalk, walk.HeadroomType);
            return walk;
        }

        [Fact]
        public void EveliusSmallTalkSendsThePlayerOnThePillarWalkAndTheFarthestPillarIsTheBestMonkey()
        {
            HeadRoom walk = EnterThePillarWalk(out EveliusController evelius);
            // The headroom hint shows on the pillar walk, for as long as the head room lasts.
            RunUntil(() => HintManager.Instance.CurrentHint is HeadroomHint, 60, "the headroom hint shows");
            Assert.Equal(walk.TimeInRoom, HintManager.Instance.HintDisappearTime);

            // From the ledge the monkey jumps out as far as the last pillar.
            Player monkey = Player.CurrentPlayer;
            Transform last = walk.transform.Find("LevelElements/Pillar3");
            monkey.transform.position = last.position + new Vector3(0f, 3f, 0f);
            RunUntil(() => !VonWanstHeadManager.Instance.InHead && Player.CurrentPlayer == m_player, 300, "landed on the last pillar, back with Evelius");
            Assert.True(evelius.EveliusSettings.HeadroomSmalltalkKeys.Count == 2);   // the small talk is spent for the run
            TMPro.TMP_Text line = ((CharacterAudioComponents)Kit.Get(evelius, "m_audioComponents")).TextBox;
            RunUntil(() => line.gameObject.activeSelf && line.text == "The best monkey I ever saw. I'm impressed.", 300, "Evelius hears the great answer");
            AssertNoExceptions();
        }

        /// <summary>The monkey who walks off the ledge into the room's left edge comes out at its right edge.</summary>
        [Fact]
        public void TheMonkeyWhoWalksIntoTheHeadRoomsEdgeComesOutAtTheOtherEdge()
        {
            HeadRoom walk = EnterThePillarWalk(out _);
            Player monkey = Player.CurrentPlayer;
            Type("hold MoveLeft 30");
            Assert.True(monkey.transform.position.x > walk.transform.position.x + 8f, "the monkey is at the right edge: " + monkey.transform.position);
            AssertNoExceptions();
        }
    }
}

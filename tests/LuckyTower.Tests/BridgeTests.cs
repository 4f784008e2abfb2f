// Bridges, platforms and the lever puzzle of Dungeon 2 to 4, as RoomGenerator places them from play's configuration
// (Prefabs.Bridges): the player climbs the tower until a hub's door leads to a room that holds one, goes in and meets
// it — the lever before a gap opens the bridge over it (its event's persistent call, TriggerOpenBridge); the moving
// platform carries on when he steps onto it; the puzzle's levers struck in the order their pitch tells open the
// portcullis linked to it, struck out of order they lower the ceiling spikes a step.
using System.Linq;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class BridgeTests : SceneTest
    {
        public BridgeTests()
        {
            LoadMasterScene("the player lands");
        }

        /// <summary>Up the tower from hub to hub until a hub's door leads to a room that holds a T, and through that door.</summary>
        Room EnterRoomWith<T>() where T : Component
        {
            for (int floors = 0; ; floors++)
            {
                Door door = GameManager.Instance.CurrentRoom.ExitDoors.FirstOrDefault(d => d.TargetRoom.GetComponentInChildren<T>(true) != null);
                if (door != null) return EnterRoomBehind(door);
                Assert.True(floors < 6, "no hub up to Dungeon 4 leads to a room with a " + typeof(T).Name);
                if (GameManager.Instance.CurrentRoom.ExitDoors.Any(d => d.TargetRoom.RoomType.HasFlag(RoomType.SegmentEnd))) ClimbIntoTheNextSegment();
                else EnterRoomBehind(EnterTheFloorsExitRoom().ExitDoors[0]);
            }
        }

        /// <summary>The player walks up to the lever from the room's entrance side and strikes it.</summary>
        void Strike(Room room, Lever lever)
        {
            float x = lever.transform.position.x;
            string move = StandBefore(room, x, 1.5f);
            int action = move == "MoveLeft" ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(action);
            RunUntil(() => Mathf.Abs(x - m_player.transform.position.x) < 0.8f, 120, "the hero walks up to the lever");
            input.Release(action);
            Type("Attack");
            RunUntil(() => lever.m_active, 60, "the blow pulls the lever");
        }

        [Fact]
        public void TheLeverBeforeTheGapExtendsTheBridgeAndTheHeroWalksOverIt()
        {
            Room room = EnterRoomWith<BridgePlatform>();
            BridgePlatform bridge = room.GetComponentInChildren<BridgePlatform>();
            BoxCollider2D deck = bridge.GetComponent<BoxCollider2D>();
            float gapX = bridge.transform.position.x;
            Assert.True(deck.size.x < 0.01f, "the bridge is drawn in");

            Strike(room, bridge.transform.parent.GetComponentInChildren<Lever>());
            RunUntil(() => deck.size.x > 2.9f, 180, "the bridge extends over the gap");

            float side = Mathf.Sign(m_player.transform.position.x - gapX);
            Type("hold " + (side > 0 ? "MoveLeft" : "MoveRight") + " 120");
            Assert.True(side * (m_player.transform.position.x - gapX) < -2f, "the hero walks over the bridge");
            Assert.False(m_player.Stats.Dead);
            Assert.True(m_player.transform.position.y > bridge.transform.position.y - 0.5f);
            AssertNoExceptions();
        }

        [Fact]
        public void TheMovingPlatformCarriesOnWhenTheHeroStepsOntoIt()
        {
            Room room = EnterRoomWith<MovingPlatform>();
            MovingPlatform platform = room.GetComponentInChildren<MovingPlatform>();
            float start = platform.transform.position.x;
            EngineLoop.Run(60);
            Assert.Equal(start, platform.transform.position.x);

            m_player.transform.position = platform.transform.position + Vector3.up * 0.5f;
            RunUntil(() => Mathf.Abs(platform.transform.position.x - start) > 1.5f, 240, "the platform moves over the gap");
            AssertNoExceptions();
        }

        /// <summary>The puzzle's room entered, its levers spawned: the levers from the lowest pitch to the highest (the order), the gate linked to it.</summary>
        PuzzleLever[] LeverPuzzle(out Room room, out PuzzlePortculis gate, out PuzzleCeilingSpikes[] spikes)
        {
            room = EnterRoomWith<PuzzleLeverManager>();
            PuzzleLeverManager manager = room.GetComponentInChildren<PuzzleLeverManager>();
            gate = room.GetComponentsInChildren<PuzzlePortculis>().OrderBy(g => Mathf.Abs(g.transform.position.x - manager.transform.position.x)).First();
            spikes = manager.GetComponentsInChildren<PuzzleCeilingSpikes>();
            PuzzleLever[] levers = manager.GetComponentsInChildren<PuzzleLever>().OrderBy(l => l.GetComponent<AudioSource>().pitch).ToArray();
            Assert.InRange(levers.Length, 3, 4);
            return levers;
        }

        [Fact]
        public void TheLeversStruckInTheOrderOfTheirPitchOpenThePortcullis()
        {
            PuzzleLever[] levers = LeverPuzzle(out Room room, out PuzzlePortculis gate, out PuzzleCeilingSpikes[] spikes);
            float[] heights = spikes.Select(s => s.transform.position.y).ToArray();
            Assert.False(gate.Open);
            foreach (PuzzleLever lever in levers) Strike(room, lever);
            RunUntil(() => gate.Open, 120, "the portcullis opens");
            Assert.Equal(heights, spikes.Select(s => s.transform.position.y).ToArray());
            AssertNoExceptions();
        }

        [Fact]
        public void ALeverStruckOutOfOrderLowersTheCeilingSpikes()
        {
            PuzzleLever[] levers = LeverPuzzle(out Room room, out PuzzlePortculis gate, out PuzzleCeilingSpikes[] spikes);
            float height = spikes[0].transform.position.y;
            Strike(room, levers.Last());
            RunUntil(() => spikes.All(s => s.transform.position.y < height - 0.5f), 120, "the ceiling spikes come down a step");
            RunUntil(() => levers.All(l => !l.m_active), 60, "the levers are reset");
            Assert.False(gate.Open);
            Assert.False(m_player.Stats.Dead);
            AssertNoExceptions();
        }
    }
}

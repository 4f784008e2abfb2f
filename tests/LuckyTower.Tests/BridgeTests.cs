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
    /// <summary>Tests that climb the tower to the room of what the generator placed in Dungeon 2 to 4.</summary>
    public abstract class TowerClimbTest : SceneTest
    {
        protected TowerClimbTest()
        {
            // Each test instance loads the master scene in its constructor, so every test starts
            // from a fresh run with the player landed.
            LoadMasterScene("the player lands");
        }

        /// <summary>The player, put down 1.5 before x on the room's entrance side (or on the side given), walks up to it (within the distance).</summary>
        protected void WalkUpTo(Room room, float x, float within, float side = 0f)
        {
            // StandBefore answers with the move that leads towards x, and that name picks the
            // Rewired action held below; any answer but "MoveLeft" means moving right.
            string move = StandBefore(room, x, 1.5f, side);
            int action = move == "MoveLeft" ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(action);
            // Example: lever at x = 10 and player set down at 8.5, so MoveRight is held until the
            // gap is under 0.8, that is until x passes 9.2, or for at most 120 steps.
            RunUntil(() => Mathf.Abs(x - m_player.transform.position.x) < within, 120, "the hero walks up to it");
            input.Release(action);
        }

        /// <summary>The player walks up to the lever from the room's entrance side and strikes it.</summary>
        protected void Strike(Room room, Lever lever)
        {
            WalkUpTo(room, lever.transform.position.x, 0.8f);
            Type("Attack");
            // The lever counts as struck only when m_active turns true, so an attack that falls
            // short of it fails here and not later.
            RunUntil(() => lever.m_active, 60, "the blow pulls the lever");
        }
    }

    public class BridgeTests : TowerClimbTest
    {
        [Fact]
        public void TheLeverBeforeTheGapExtendsTheBridgeAndTheHeroWalksOverIt()
        {
            Room room = EnterRoomWith<BridgePlatform>();
            BridgePlatform bridge = room.GetComponentInChildren<BridgePlatform>();
            BoxCollider2D deck = bridge.GetComponent<BoxCollider2D>();
            float gapX = bridge.transform.position.x;
            // A deck width near zero is the drawn-in start; the wait below expects it to reach
            // about 3.
            Assert.True(deck.size.x < 0.01f, "the bridge is drawn in");

            // The lever is looked up among the bridge parent's children, so only the lever that
            // belongs with this bridge is struck.
            Strike(room, bridge.transform.parent.GetComponentInChildren<Lever>());
            RunUntil(() => deck.size.x > 2.9f, 180, "the bridge extends over the gap");

            // side is +1 when the player is right of the gap, so the held move always points
            // across it.
            float side = Mathf.Sign(m_player.transform.position.x - gapX);
            Type("hold " + (side > 0 ? "MoveLeft" : "MoveRight") + " 120");
            // Example: the player starts at gapX + 3, so side is +1, and the product is below -2
            // only once he stands left of gapX - 2, on the far bank.
            Assert.True(side * (m_player.transform.position.x - gapX) < -2f, "the hero walks over the bridge");
            Assert.False(m_player.Stats.Dead);
            // Staying above the deck's height minus 0.5 shows he crossed on it and did not drop
            // into the gap.
            Assert.True(m_player.transform.position.y > bridge.transform.position.y - 0.5f);
            AssertNoExceptions();
        }

        [Fact]
        public void TheSemiBridgeComesOutAStepForEachLeverStruckFromItAndTheHeroCrosses()
        {
            Room room = EnterRoomWith<BridgePlatformSemi>();
            BridgePlatformSemi bridge = room.GetComponentInChildren<BridgePlatformSemi>();
            BoxCollider2D deck = bridge.GetComponent<BoxCollider2D>();
            // Sorting by distance from the player makes the strike order follow how near each
            // lever is, so levers[0] is the one before the gap.
            Lever[] levers = bridge.transform.parent.GetComponentsInChildren<Lever>().OrderBy(l => Mathf.Abs(l.transform.position.x - m_player.transform.position.x)).ToArray();
            float gapX = bridge.transform.position.x;

            // The start lever before the gap, then the one over the bridge's end, twice: each sends it on by a third.
            for (int i = 0; i < 3; i++)
            {
                Strike(room, levers[i]);
                // The loop variable is read inside the condition while RunUntil runs, so the
                // widths required are 1.9, 3.9 and 5.9 after strikes 0, 1 and 2.
                RunUntil(() => deck.size.x > 2f * (i + 1) - 0.1f, 180, "the bridge comes out another step");
            }
            float side = Mathf.Sign(m_player.transform.position.x - gapX);
            Type("hold " + (side > 0 ? "MoveLeft" : "MoveRight") + " 120");
            // The far-side margin is 3.5 here, against 2 for the full bridge.
            Assert.True(side * (m_player.transform.position.x - gapX) < -3.5f, "the hero crosses the bridge");
            Assert.False(m_player.Stats.Dead);

            // In the end it draws back, and its levers are reset.
            RunUntil(() => deck.size.x < 0.01f, 600, "the bridge draws back");
            Assert.All(levers, l => Assert.False(l.m_active));
            AssertNoExceptions();
        }

        [Fact]
        public void TheMovingPlatformCarriesOnWhenTheHeroStepsOntoIt()
        {
            Room room = EnterRoomWith<MovingPlatform>();
            MovingPlatform platform = room.GetComponentInChildren<MovingPlatform>();
            float start = platform.transform.position.x;
            EngineLoop.Run(60);
            // Exact float equality: with no one on it, the platform may not move at all in 60
            // steps.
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
            // A room can hold several portcullises; the one nearest the manager on x is taken as
            // the puzzle's gate.
            gate = room.GetComponentsInChildren<PuzzlePortculis>().OrderBy(g => Mathf.Abs(g.transform.position.x - manager.transform.position.x)).First();
            spikes = manager.GetComponentsInChildren<PuzzleCeilingSpikes>();
            // Ascending AudioSource pitch is the order that solves the puzzle, so levers[0] has
            // the lowest pitch.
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
            // Each Strike walks up to its lever from the entrance side, so the levers are struck
            // strictly in pitch order.
            foreach (PuzzleLever lever in levers) Strike(room, lever);
            RunUntil(() => gate.Open, 120, "the portcullis opens");
            // Unchanged spike heights show that a correct order never lowers them.
            Assert.Equal(heights, spikes.Select(s => s.transform.position.y).ToArray());
            AssertNoExceptions();
        }

        [Fact]
        public void ALeverStruckOutOfOrderLowersTheCeilingSpikes()
        {
            PuzzleLever[] levers = LeverPuzzle(out Room room, out PuzzlePortculis gate, out PuzzleCeilingSpikes[] spikes);
            float height = spikes[0].transform.position.y;
            // With three or four levers, the highest-pitched lever struck first is always out of
            // order.
            Strike(room, levers.Last());
            // Every spike must fall more than 0.5 below the first spike's starting height.
            RunUntil(() => spikes.All(s => s.transform.position.y < height - 0.5f), 120, "the ceiling spikes come down a step");
            EngineLoop.Run(60);
            Assert.All(spikes, s => Assert.True(s.transform.position.y < height - 0.5f, "the spikes stay down after their step"));
            // After the wrong strike the levers fall back to inactive, so the puzzle can be tried
            // again.
            RunUntil(() => levers.All(l => !l.m_active), 60, "the levers are reset");
            Assert.False(gate.Open);
            Assert.False(m_player.Stats.Dead);
            AssertNoExceptions();
        }
    }
}

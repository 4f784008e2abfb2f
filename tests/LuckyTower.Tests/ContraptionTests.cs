// The contraptions and the sleeper of Dungeon 3, as RoomGenerator places them from play's configuration
// (Prefabs.Contraptions, Prefabs.Sleeper): the player climbs the tower until a hub's door leads to a room that holds one,
// goes in and meets it — the anvil he stands under rips and falls on him; the punch wall's fist knocks him; the lever
// under the suction pipe sets it off and it pulls him up; the manned wind vent blows him back; the sleeper, woken by his
// blow, pulls him in and eats him.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class ContraptionTests : TowerClimbTest
    {
        [Fact]
        public void TheAnvilRipsAndFallsOnTheHeroUnderIt()
        {
            Room room = EnterRoomWith<Anvil>(Alone);
            Anvil anvil = room.GetComponentInChildren<Anvil>();
            // The true argument finds the damage component even while its object is inactive, as
            // it may be before the anvil falls.
            DamageOnTouch damage = anvil.GetComponentInChildren<DamageOnTouch>(true);
            // the hero comes from the side farther from the room's other traps (a trap inlet's pendulum beyond Alone's reach
            // swings its blade far over one side of the anvil)
            float x = anvil.transform.position.x;
            // Only traps other than the anvil count, inactive ones too. Their x offsets from the
            // anvil are ordered by absolute distance, and the sign of the nearest one is negated.
            // For example, a trap at +2.5 and one at -6 give a nearest sign of 1, so side is -1
            // and the hero comes from the left. With no other trap, DefaultIfEmpty yields 1, so he
            // comes from -1 as well.
            float side = room.GetComponentsInChildren<Trap>(true).Where(t => t != anvil).Select(t => t.transform.position.x - x).OrderBy(Mathf.Abs).Select(Mathf.Sign).DefaultIfEmpty(1f).First() * -1f;
            // The hero stops 0.3 short of the anvil's x on the chosen side, so he stands close
            // enough under it to set it off.
            WalkUpTo(room, x, 0.3f, side);
            // The limit is written as 60 times a count, here 900, the same way as in every other
            // wait in these tests.
            RunUntil(() => damage.LastCharacterHit == m_player, 60 * 15, "the anvil falls on the hero");
            // Cleared is awaited apart from the hit, since the anvil may still be falling or
            // settling after it touches the hero.
            RunUntil(() => anvil.Cleared, 60, "the anvil lies on the floor");
            // The anvil on the floor must carry a PickupItem among its children.
            Assert.NotNull(anvil.GetComponentInChildren<PickupItem>());
            // The run must also have raised no exception along the way.
            AssertNoExceptions();
        }

        [Fact]
        public void ThePunchWallsFistKnocksTheHeroBeforeIt()
        {
            Room room = EnterRoomWith<PunchWall>(Alone);
            PunchWall wall = room.GetComponentInChildren<PunchWall>();
            DamageOnTouch fist = wall.GetComponentInChildren<DamageOnTouch>(true);
            // A distance of 1.6 puts the hero within the fist's reach before the wall, not against
            // it.
            WalkUpTo(room, wall.transform.position.x, 1.6f);
            RunUntil(() => fist.LastCharacterHit == m_player, 60 * 4, "the fist knocks the hero");
            AssertNoExceptions();
        }

        [Fact]
        public void TheLeverUnderTheSuctionPipeSetsItOffAndItPullsTheHeroUp()
        {
            Room room = EnterRoomWith<SuctionPipe>(Alone);
            SuctionPipe pipe = room.GetComponentInChildren<SuctionPipe>();
            // The first level element's y serves as the floor height that the pull is measured
            // from.
            float floor = room.LevelElements[0].transform.position.y;
            // The hero strikes the lever under the pipe rather than walking into the pipe itself.
            Strike(room, pipe.GetComponentInChildren<Lever>());
            // A rise of more than 1.5 above the floor counts as being pulled up and not as a jump
            // or a stumble.
            RunUntil(() => m_player.transform.position.y > floor + 1.5f, 60 * 4, "the pipe pulls the hero up");
            // While the pipe holds him, his movement is taken away.
            Assert.False(m_player.Stats.AllowMovement);
            // Bitten at the top, he keeps his life (a tooth less) and the pipe lets him go when it stops.
            RunUntil(() => m_player.Stats.AllowMovement && m_player.Utilities.IsGrounded(), 60 * 4, "the pipe lets the hero go");
            // He must come out of the bite alive.
            Assert.False(m_player.Stats.Dead);
            AssertNoExceptions();
        }

        [Fact]
        public void TheMannedWindVentBlowsTheHeroBack()
        {
            // No filter is passed here, so any room with a wind vent serves, other traps included.
            Room room = EnterRoomWith<TrapWindArea>();
            TrapWindArea wind = room.GetComponentInChildren<TrapWindArea>();
            // The vent blows only when it is manned, so the test checks that the monster is at its
            // spot before going on.
            Assert.True(wind.GetComponentInChildren<UseTrapSpot>().SpotManned, "the monster mans the vent");
            // He comes from the side it blows to (away from its flipped element's x scale), walking at the vent.
            float away = -Mathf.Sign(wind.transform.parent.lossyScale.x);
            // He is placed 0.1 above the floor element so that he lands within the 60 allowed.
            m_player.transform.position = new Vector3(wind.transform.position.x + away * 4f, room.LevelElements[0].transform.position.y + 0.1f, m_player.transform.position.z);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player lands before the vent");
            var input = Rewired.ReInput.players.GetPlayer(0);
            // With away positive he stands right of the vent, so he walks left into it, and the
            // other way round.
            int action = away > 0 ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            input.Hold(action);
            RunUntil(() => m_player.Stats.AreaTrapVelocity != Vector2.zero, 60 * 3, "the wind catches the hero");
            // The input is let go before the drift is measured, so any further movement comes from
            // the wind alone.
            input.Release(action);
            // The wind's velocity must point along away, from the vent out toward the hero's side.
            Assert.Equal(away, Mathf.Sign(m_player.Stats.AreaTrapVelocity.x));
            float x = m_player.transform.position.x;
            EngineLoop.Run(30);
            // With no input held, 30 steps must carry him more than 0.3 farther from the vent.
            Assert.True(away * (m_player.transform.position.x - x) > 0.3f, "the wind blows the hero away from the vent");
            AssertNoExceptions();
        }

        [Fact]
        public void ABlowWakesTheSleeperWhoPullsTheHeroInAndEatsHim()
        {
            // The filter keeps the spot where the hero waits free of other traps, so nothing but
            // the sleeper can hurt him.
            Room room = EnterRoomWith<Sleeper>(NoOtherTrapReachesWhereTheHeroWaits);
            Sleeper sleeper = room.GetComponentInChildren<Sleeper>();
            Assert.NotEmpty(room.GetComponentsInChildren<TrapItemHonk>());   // the horns he laid around him
            // A horn he laid, stepped on, would wake him: the hero comes up from the entrance's side and stops short of the horns there.
            float x = sleeper.transform.position.x;
            // This is +1 when the entrance lies right of the sleeper and -1 when it lies left.
            float side = Mathf.Sign(room.LevelElements[0].transform.position.x - x);
            // This is the farthest horn on the entrance side, measured from the sleeper. For
            // example, horns at 0.8 and 1.4 give 1.4, and the hero stops at max(1, 2.3) = 2.3.
            // With no horn on that side it is 0, giving 1.
            float horns = room.GetComponentsInChildren<TrapItemHonk>().Select(h => side * (h.transform.position.x - x)).Where(d => d > 0f).DefaultIfEmpty(0f).Max();
            WalkUpTo(room, x, Mathf.Max(1f, horns + 0.9f));
            EngineLoop.Run(30);
            // Thirty quiet steps near the sleeper must leave the hero unhurt.
            Assert.True(m_player.Stats.Health > 0, "asleep, he lets the hero come near");
            Type("Attack");
            RunUntil(() => m_player.Stats.Health == 0, 60 * 3, "the sleeper wakes and eats the hero");
            // The death must come from the sleeper itself and not from another trap.
            Assert.Same(sleeper, m_player.Stats.LastDamageSource);
            RunUntil(() => sleeper.Cleared, 120, "the sleeper, fed, sleeps for good");
            AssertNoExceptions();
        }

        /// <summary>
        /// The sleeper is alone, and no other trap is within 4 (Alone's reach of a trap) of where the hero waits before him,
        /// 1.5 from him on the entrance's side (a trap inlet's pendulum on the next element swings its blade over that spot).
        /// </summary>
        static bool NoOtherTrapReachesWhereTheHeroWaits(Sleeper sleeper)
        {
            // The true argument finds the room even when it is inactive, as it may be while the
            // filter runs over candidate rooms.
            Room room = sleeper.GetComponentInParent<Room>(true);
            float x = sleeper.transform.position.x;
            // This is 1.5 from the sleeper toward the entrance, the spot the summary names.
            float spot = x + Mathf.Sign(room.LevelElements[0].transform.position.x - x) * 1.5f;
            // Flying traps are left out, as is anything held inside a PickupItem. Any other trap
            // within 4 of the spot rejects the room.
            return Alone(sleeper) && !room.GetComponentsInChildren<Trap>(true).Any(t => t != sleeper && !(t is FlyingBehaviour)
                && t.GetComponentInParent<PickupItem>(true) == null && Mathf.Abs(t.transform.position.x - spot) < 4f);
        }
    }
}

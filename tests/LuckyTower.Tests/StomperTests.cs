// The stomper family of traps in Dungeon 2 to 4, as RoomGenerator places them from play's configuration (Prefabs.Stompers):
// the player climbs the tower until a hub's door leads into a room that holds one, goes in and meets it: the stomper comes
// down on him, the hook grabs him and hangs him, the pendulum's swing kills him; the special stompers: an aiming one
// follows him, a moving triple roams and comes down;
// the parkour gap's platforms (Prefabs.Parkour) shake and drop by their clip, and the hero on one falls into the pit; the
// trap inlets of Dungeon 3's and 4's rooms (Prefabs.Decorations) place stompers, hooks and pendulums.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Each test enters a generated room holding a given trap type, places the hero near it with
    /// StandBefore, and waits frame by frame with RunUntil for visible effects such as positions,
    /// animator states, flags and damage records. It ends by asserting that no exceptions occurred.
    /// xUnit builds a new instance for every fact, so the constructor loads the master scene again
    /// for each test. Where EnterRoomWith takes a filter, the same filter picks the trap within the
    /// room, so the trap tested is one the room was chosen for. Plain and NoTrapItemLyingInIt
    /// exclude traps set off by other behaviours or disturbed by nearby items, and HitBy reads
    /// DamageOnTouch.LastCharacterHit across one element.
    /// </summary>
    public class StomperTests : SceneTest
    {
        public StomperTests()
        {
            LoadMasterScene("the player lands");
        }

        [Fact]
        public void TheStomperRisesAndComesDownOnTheHeroStandingBelowIt()
        {
            Room room = EnterRoomWith<Stomper>(s => Plain(s) && OnTheEntranceFloorAlone(s));
            // The predicate is repeated so that the stomper picked is one that made the room
            // qualify.
            Stomper stomper = room.GetComponentsInChildren<Stomper>().First(s => Plain(s) && OnTheEntranceFloorAlone(s));
            DamageOnTouch damage = stomper.GetComponentInChildren<DamageOnTouch>(true);
            Animator dust = stomper.transform.Find("Dust").GetComponent<Animator>();
            // The start position is the floor baseline for the rise check below.
            float floor = stomper.ForcedStartPos.position.y;   // its start place, on the floor
            // The teeth count is read before contact so that the damage check can compare against
            // it.
            int teeth = m_player.Stats.TeethCount;

            StandBefore(room, stomper.transform.position.x, 0f);
            float top = floor;
            // top keeps the highest y seen, so the rise counts even if the stomper is already
            // falling when checked: with the floor at 1, some frame must pass 3.
            RunUntil(() => (top = Mathf.Max(top, stomper.transform.position.y)) > floor + 2f, 300, "the stomper rises");
            RunUntil(() => damage.LastCharacterHit == m_player, 300, "the stomper comes down on the hero");
            // Either lost teeth or death counts as hurt.
            Assert.True(m_player.Stats.TeethCount < teeth || m_player.Stats.Dead, "the stomper hurts the hero");
            RunUntil(() => dust.GetCurrentAnimatorStateInfo(0).IsName("dust"), 120, "the stomp raises dust");
            AssertNoExceptions();
        }

        [Fact]
        public void TheHookGrabsTheUnarmouredHeroBelowItAndHangsHimDead()
        {
            Room room = EnterRoomWith<Hook>();
            Hook hook = room.GetComponentInChildren<Hook>();
            HookOnTouch tip = hook.GetComponentInChildren<HookOnTouch>();
            StandBefore(room, hook.transform.position.x, 0f);
            // The hook has 600 frames to grab the hero.
            RunUntil(() => tip.HookedPlayer, 600, "the hook grabs the hero");
            Assert.Same(m_player, tip.Character);
            RunUntil(() => m_player.Stats.Dead, 120, "the hook kills the unarmoured hero");
            Assert.True(hook.KilledCharacter);
            // The hero's grandparent is the hook, so he hangs under one of the hook's children.
            Assert.Same(hook.transform, m_player.transform.parent.parent);   // he hangs from the hook
            AssertNoExceptions();
        }

        [Fact]
        public void ThePendulumSwingsByItsClipAndKillsTheHeroInItsWay()
        {
            Room room = EnterRoomWith<TrapPendulum>(Alone);
            TrapPendulum pendulum = room.GetComponentsInChildren<TrapPendulum>().First(Alone);
            float left = 0f, right = 0f;
            // Both extremes start at 0. Because of the &&, right only starts tracking once left
            // has gone below -50, so the swing must pass -50 first and then later pass 50.
            RunUntil(() => (left = Mathf.Min(left, pendulum.Rotation)) < -50f && (right = Mathf.Max(right, pendulum.Rotation)) > 50f, 300, "the pendulum swings from side to side");

            StandBefore(room, pendulum.transform.position.x, 0f);
            RunUntil(() => m_player.Stats.Dead, 300, "the pendulum's blade kills the hero");
            // The damage trigger sits on the pendulum's own GameObject.
            Assert.Same(m_player, pendulum.GetComponent<DamageOnTouch>().LastCharacterHit);
            AssertNoExceptions();
        }

        [Fact]
        public void TheAimingStomperFollowsTheHeroAndStompsOnHim()
        {
            Room room = EnterRoomWith<AimingTrapBehaviour>();
            AimingTrapBehaviour trap = room.GetComponentInChildren<AimingTrapBehaviour>();
            Transform stomper = trap.TrapTransform;
            StandBefore(room, trap.transform.position.x, 2.5f);
            // The hero's x is taken after he stands, and the stomper must come within 0.2 of it.
            float x = m_player.transform.position.x;
            RunUntil(() => Mathf.Abs(stomper.position.x - x) < 0.2f, 600, "the stomper comes over the hero");
            // The parent is the element holding the trap, so any of its damage triggers counts.
            RunUntil(() => HitBy(trap.transform.parent), 300, "the stomper stomps on the hero");
            AssertNoExceptions();
        }

        [Fact]
        public void TheMovingTripleStompersRoamAndComeDownOnTheHero()
        {
            Room room = EnterRoomWith<MovingTripleTrapsBehaviour>(t => OnTheEntranceFloorAlone(t) && NoTrapItemLyingInIt(t));
            // The element is the behaviour's parent, and its stompers are the ones watched.
            Transform element = room.GetComponentsInChildren<MovingTripleTrapsBehaviour>().First(t => OnTheEntranceFloorAlone(t) && NoTrapItemLyingInIt(t)).transform.parent;
            Stomper[] stompers = element.GetComponentsInChildren<Stomper>();
            float start = stompers[0].transform.position.x;
            // Roaming means the first stomper has moved more than 0.5 from where it started.
            RunUntil(() => Mathf.Abs(stompers[0].transform.position.x - start) > 0.5f, 300, "the stompers roam");

            StandBefore(room, element.position.x, 0f);
            // The wait is long, 60 × 40 = 2400 frames, since the roaming stompers must line up
            // over the hero.
            RunUntil(() => HitBy(element), 60 * 40, "a stomper comes down on the hero");
            AssertNoExceptions();
        }

        [Fact]
        public void TheParkourGapsPlatformsShakeAndDropByTheirClipAndTheHeroOnOneFallsIntoThePit()
        {
            Room room = EnterRoomWith<ParkourGapInFloorTrap>(Alone);
            // The second ShakeObject found under the gap is the one watched.
            ShakeObject platform = room.GetComponentsInChildren<ParkourGapInFloorTrap>().First(Alone).GetComponentsInChildren<ShakeObject>()[1];
            // Its cycle runs in order: standing, shaking, dropped more than 5 below rest, then
            // back within 0.01 of rest, each stage with its own frame limit.
            RunUntil(() => platform.JumpSave && platform.Safe && !platform.Active, 300, "the platform stands");
            // The rest height is read only after the platform is seen standing.
            float rest = platform.transform.localPosition.y;
            RunUntil(() => platform.Active && !platform.JumpSave, 300, "the platform shakes and is no more to be jumped on");
            RunUntil(() => platform.transform.localPosition.y < rest - 5f && !platform.Safe, 120, "the platform drops");
            RunUntil(() => platform.JumpSave && Mathf.Abs(platform.transform.localPosition.y - rest) < 0.01f, 120, "the platform comes back");

            // The hero is placed 0.1 above the platform rather than walked there.
            m_player.transform.position = platform.transform.position + Vector3.up * 0.1f;
            RunUntil(() => m_player.Stats.Dead, 600, "the platform drops the hero into the pit");
            // He must end more than one unit below the first element's height.
            Assert.True(m_player.transform.position.y < room.LevelElements[0].transform.position.y - 1f);
            AssertNoExceptions();
        }

        [Fact]
        public void TheTrapInletsOfTheUpperDungeonsPlaceTheirStompersHooksAndPendulumsThatMeetTheHero()
        {
            Room room = EnterRoomWith<TrapsInletProbaility>();
            Transform elements = room.GetComponentInChildren<TrapsInletProbaility>().transform.Find("Elements");
            // Stompers come first in the array, so traps[0] is a stomper whenever the inlet placed
            // one.
            Component[] traps = elements.GetComponentsInChildren<Stomper>().Cast<Component>().Concat(elements.GetComponentsInChildren<Hook>()).Concat(elements.GetComponentsInChildren<TrapPendulum>()).ToArray();
            Assert.NotEmpty(traps);

            StandBefore(room, traps[0].transform.position.x, 0f);
            // Death or a hit from any trigger in the inlet's elements ends the wait.
            RunUntil(() => m_player.Stats.Dead || HitBy(elements), 900, "the inlet's trap meets the hero below it");
            AssertNoExceptions();
        }

        /// <summary>A stomper on its own, that no rhythm, aiming or triple trap of its element sets off.</summary>
        static bool Plain(Stomper stomper)
        {
            // Inactive components under the parent count too, so a rhythm, aiming or triple trap
            // that is not yet active still disqualifies the stomper.
            return stomper.transform.parent.GetComponentInChildren<RythmTrap>(true) == null && stomper.transform.parent.GetComponentInChildren<AimingTrapBehaviour>(true) == null
                && stomper.transform.parent.GetComponentInChildren<MovingTripleTrapsBehaviour>(true) == null;
        }

        /// <summary>No slippery, snapping, striking or exploding trap item lies within the triple's element (3 to each side of it):
        /// its roaming stompers knock what lies there about, and a banana peel knocked under the hero slides him out from under them.</summary>
        static bool NoTrapItemLyingInIt(Component triple)
        {
            Room room = triple.GetComponentInParent<Room>(true);
            // The whole room is searched, inactive items included, but only within 3 units of x
            // from the triple: with the triple at 10, a peel at 12.5 rules the room out. Honk
            // items are not in the list.
            return !room.GetComponentsInChildren<SpecialItem>(true).Any(i => (i is TrapItemMouseTrap || i is TrapItemRake || i is TrapItemExplosivePlant || i is TrapItemBananaPeel)
                && Mathf.Abs(i.transform.position.x - triple.transform.position.x) < 3f);
        }

        /// <summary>Whether one of the element's damage triggers hit the hero.</summary>
        bool HitBy(Transform element)
        {
            // Inactive triggers count, since a trigger may record its hit and then be disabled.
            return element.GetComponentsInChildren<DamageOnTouch>(true).Any(d => d.LastCharacterHit == m_player);
        }
    }
}

// The nuisances of Dungeon 3's rooms, as RoomGenerator places them from play's configuration (Prefabs.Goo):
// the player climbs the tower until a hub's door leads to a room that holds one, goes in and meets it — trash thrown from
// the window hits him, the conveyor belt speeds him up or holds him back, the goo on a floor slows or speeds him, the
// monster in the gap wakes under his feet and takes him down into the pit.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Each test climbs with EnterRoomWith to a room holding the nuisance, then places or walks the
    /// hero and waits on what the nuisance does to him.
    /// </summary>
    public class GooTests : TowerClimbTest
    {
        /// <summary>
        /// Half of this plus 0.5, that is 3.5, is how far from the belt's middle the hero must be
        /// to count as off it.
        /// </summary>
        const float c_elementWidth = 6f;   // a level element's width (the belt's floor)

        [Fact]
        public void TrashThrownFromTheWindowHitsTheHeroBelowIt()
        {
            Room room = EnterRoomWith<TrapTrashWindow>();
            TrapTrashWindow window = room.GetComponentInChildren<TrapTrashWindow>();
            DamageOnTouch trash = null;
            // Passing true includes inactive children, so the trash is found as soon as it exists
            // under the window.
            RunUntil(() => (trash = window.GetComponentInChildren<DamageOnTouch>(true)) != null, 1800, "trash comes out of the window");
            // With a distance of 0 he stands at the window's x plus 0.1, right below it.
            StandBefore(room, window.transform.position.x + 0.1f, 0f);
            RunUntil(() => trash.LastCharacterHit == m_player, 120, "the trash falls on the hero");
            AssertNoExceptions();
        }

        /// <summary>On the belt the hero walks 1.7 times as fast along it, 0.7 times against it; off it, as before.</summary>
        [Fact]
        public void TheConveyorBeltSpeedsTheHeroUpOrHoldsHimBack()
        {
            // ClearAndAlone chooses the room here, and the belt inside it below.
            Room room = EnterRoomWith<ConveyorBeltManager>(ClearAndAlone);
            // The room may hold other belts that fail the filter, so the same predicate picks the
            // belt here too.
            ConveyorBeltMovement belt = room.GetComponentsInChildren<ConveyorBeltManager>().First(ClearAndAlone).GetComponent<ConveyorBeltMovement>();
            float before = m_player.Stats.MovementSpeedMultiplier;
            float x = belt.transform.position.x;
            // StandBefore puts him 4 from the belt's middle and returns the move that walks toward
            // it, MoveRight or MoveLeft.
            string move = StandBefore(room, x, 4f);
            // along is true when he walks the belt's way: MoveRight with a positive Speed, or
            // MoveLeft with a negative one. For example, MoveLeft with Speed -2 counts as along.
            bool along = (move == "MoveRight") == (belt.Speed > 0f);
            var input = Rewired.ReInput.players.GetPlayer(0);
            int action = move == "MoveRight" ? RewiredConsts.InputActions.MoveRight : RewiredConsts.InputActions.MoveLeft;
            // The action is held on the Rewired player directly, so it stays down across both
            // waits until the Release below.
            input.Hold(action);
            // Coming within 1 of the belt's middle counts as being on it.
            RunUntil(() => Mathf.Abs(m_player.transform.position.x - x) < 1f, 120, "the hero walks onto the belt");
            // The expected multiplier is before × the belt's drag factor for his direction; for
            // example, 1 × 1.7 along or 1 × 0.7 against. It is compared to 3 decimal places.
            Assert.Equal(before * (along ? belt.CharacterDragAlong : belt.CharacterDragAgainst), m_player.Stats.MovementSpeedMultiplier, 3);
            // Off the belt means more than 6 / 2 + 0.5 = 3.5 from its middle.
            RunUntil(() => Mathf.Abs(m_player.transform.position.x - x) > c_elementWidth / 2f + 0.5f, 120, "the hero walks off the belt");
            input.Release(action);
            Assert.Equal(before, m_player.Stats.MovementSpeedMultiplier, 3);
            AssertNoExceptions();
        }

        /// <summary>A belt on the floor of the room's entrance (not up its stairs) with no item lying on it (the hero walking along it
        /// would step on a trap item that the room holds).</summary>
        static bool Clear(ConveyorBeltManager belt)
        {
            // A belt whose LevelElement layer is not 0 is refused at once.
            if (belt.GetComponent<LevelElement>().Layer != 0) return false;
            // The detection collider, found even when it is inactive, gives the bounds of the
            // belt's floor.
            Bounds floor = belt.GetComponentInChildren<ConveyorBeltDetection>(true).GetComponent<Collider2D>().bounds;
            // The belt is refused if any PickupItem in the room, inactive ones included, lies
            // within the floor's half width plus 1 of its centre. For example, with centre 20 and
            // extents 3, an item at 23.5 blocks it and one at 24.5 does not.
            return !belt.GetComponentInParent<Room>(true).GetComponentsInChildren<PickupItem>(true).Any(i => Mathf.Abs(i.transform.position.x - floor.center.x) < floor.extents.x + 1f);
        }

        /// <summary>
        /// A clear belt (Clear) that the hero meets alone on his way from 4 before its middle to past its far end: no monster in
        /// the wall watches that way (the wall monster decoration a belt's element may hold hits him there and he never walks
        /// off), no other trap within 6 of the belt's middle (the trap inlets' stompers, pendulums and hooks over the belt and
        /// its neighbours strike the walk's 4.5 to either side), no monster within 8 and no bat or bee within 7 (as Alone).
        /// </summary>
        static bool ClearAndAlone(ConveyorBeltManager belt)
        {
            if (!Clear(belt)) return false;
            Room room = belt.GetComponentInParent<Room>(true);
            float x = belt.transform.position.x;
            // from gives the horizontal distance of a component from the belt's middle.
            System.Func<Component, float> from = c => Mathf.Abs(c.transform.position.x - x);
            // A wall trigger blocks when its collider's centre is within 4 + its half width + 0.5;
            // for example, a half width of 1 blocks anything closer than 5.5. Traps other than
            // FlyingBehaviours and outside pickups block within 6, enemies within 8, and
            // FlyingBehaviours within 7.
            return !room.GetComponentsInChildren<MonsterInWallTrigger>(true)
                    .Any(m => Mathf.Abs(m.GetComponent<Collider2D>().bounds.center.x - x) < 4f + m.GetComponent<Collider2D>().bounds.extents.x + 0.5f)
                && !room.GetComponentsInChildren<Trap>(true).Any(t => !(t is FlyingBehaviour) && t.GetComponentInParent<PickupItem>(true) == null && from(t) < 6f)
                && !room.GetComponentsInChildren<Enemy>(true).Any(e => from(e) < 8f)
                && !room.GetComponentsInChildren<FlyingBehaviour>(true).Any(f => from(f) < 7f);
        }

        /// <summary>On the goo the hero takes its speed and jump, and his own back when he leaves it.</summary>
        [Fact]
        public void TheGooOnTheFloorSetsTheHerosSpeedAndJump()
        {
            Room room = EnterRoomWith<GooOnFloorTrigger>();
            GooOnFloorTrigger goo = room.GetComponentInChildren<GooOnFloorTrigger>();
            // He is walked onto the goo, stopping 0.5 from its x.
            WalkUpTo(room, goo.transform.position.x, 0.5f);
            // The goo's own values are read by name from m_gooSlowMovementSpeed and
            // m_gooSlowJumpForce, and the player must carry them exactly.
            Assert.Equal((float)Kit.Get(goo, "m_gooSlowMovementSpeed"), m_player.Stats.MovementSpeed);
            Assert.Equal((float)Kit.Get(goo, "m_gooSlowJumpForce"), m_player.Stats.JumpForce);
            // Three from the goo and 5 steps later, both stats must equal his Original values
            // again.
            StandBefore(room, goo.transform.position.x, 3f);
            EngineLoop.Run(5);
            Assert.Equal(m_player.Stats.OriginalMovementSpeed, m_player.Stats.MovementSpeed);
            Assert.Equal(m_player.Stats.OriginalJumpForce, m_player.Stats.JumpForce);
            AssertNoExceptions();
        }

        [Fact]
        public void TheMonsterInTheGapWakesUnderTheHeroAndTakesHimDown()
        {
            Room room = EnterRoomWith<MonsterInGap>();
            MonsterInGap monster = room.GetComponentInChildren<MonsterInGap>();
            Animator animator = monster.GetComponent<Animator>();
            // The pit is the DamageOnTouch on the Gap child of the monster's parent, a sibling of
            // the monster.
            DamageOnTouch pit = monster.transform.parent.Find("Gap").GetComponent<DamageOnTouch>();
            // A distance of 0 puts him right over the monster.
            StandBefore(room, monster.transform.position.x, 0f);
            // The wake-up must show on its animator's layer 0 within 30 steps.
            RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("monsterInGap_wakeup"), 30, "the monster wakes up");
            RunUntil(() => pit.LastCharacterHit == m_player, 300, "the monster goes down and the hero falls into the pit");
            AssertNoExceptions();
        }
    }
}

// The nuisances of Dungeon 3's rooms, as RoomGenerator places them from play's configuration (Prefabs.Goo):
// the player climbs the tower until a hub's door leads to a room that holds one, goes in and meets it — trash thrown from
// the window hits him, the conveyor belt speeds him up or holds him back, the goo on a floor slows or speeds him, the
// monster in the gap wakes under his feet and takes him down into the pit.
using LuckyTower.CharacterSystem;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class GooTests : TowerClimbTest
    {
        [Fact]
        public void TrashThrownFromTheWindowHitsTheHeroBelowIt()
        {
            Room room = EnterRoomWith<TrapTrashWindow>();
            TrapTrashWindow window = room.GetComponentInChildren<TrapTrashWindow>();
            DamageOnTouch trash = null;
            RunUntil(() => (trash = window.GetComponentInChildren<DamageOnTouch>(true)) != null, 1800, "trash comes out of the window");
            StandBefore(room, window.transform.position.x + 0.1f, 0f);
            RunUntil(() => trash.LastCharacterHit == m_player, 120, "the trash falls on the hero");
            AssertNoExceptions();
        }

        /// <summary>On the belt the hero walks 1.7 times as fast along it, 0.7 times against it; off it, as before.</summary>
        [Fact]
        public void TheConveyorBeltSpeedsTheHeroUpOrHoldsHimBack()
        {
            Room room = EnterRoomWith<ConveyorBeltManager>();
            ConveyorBeltMovement belt = room.GetComponentInChildren<ConveyorBeltMovement>();
            float before = m_player.Stats.MovementSpeedMultiplier;
            string move = StandBefore(room, belt.transform.position.x, 4f);
            bool along = (move == "MoveRight") == (belt.Speed > 0f);
            Type("hold " + move + " 60");
            Assert.Equal(before * (along ? belt.CharacterDragAlong : belt.CharacterDragAgainst), m_player.Stats.MovementSpeedMultiplier, 3);
            Type("hold " + move + " 120");
            Assert.Equal(before, m_player.Stats.MovementSpeedMultiplier, 3);
            AssertNoExceptions();
        }

        /// <summary>On the goo the hero takes its speed and jump, and his own back when he leaves it.</summary>
        [Fact]
        public void TheGooOnTheFloorSetsTheHerosSpeedAndJump()
        {
            Room room = EnterRoomWith<GooOnFloorTrigger>();
            GooOnFloorTrigger goo = room.GetComponentInChildren<GooOnFloorTrigger>();
            WalkUpTo(room, goo.transform.position.x, 0.5f);
            Assert.Equal((float)Kit.Get(goo, "m_gooSlowMovementSpeed"), m_player.Stats.MovementSpeed);
            Assert.Equal((float)Kit.Get(goo, "m_gooSlowJumpForce"), m_player.Stats.JumpForce);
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
            DamageOnTouch pit = monster.transform.parent.Find("Gap").GetComponent<DamageOnTouch>();
            StandBefore(room, monster.transform.position.x, 0f);
            RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("monsterInGap_wakeup"), 30, "the monster wakes up");
            RunUntil(() => pit.LastCharacterHit == m_player, 300, "the monster goes down and the hero falls into the pit");
            AssertNoExceptions();
        }
    }
}

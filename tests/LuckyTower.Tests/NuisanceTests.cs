// The nuisances of Dungeon 4, as RoomGenerator places them from play's configuration (Prefabs.Nuisances): the player
// climbs the tower until a hub's door leads to a room that holds one, goes in and meets it — trash thrown from the window
// hits him, the conveyor belt speeds him up or holds him back, the goo on a floor slows or speeds him, the monster in the
// gap wakes under his feet and takes him down into the pit.
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class NuisanceTests : TowerClimbTest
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

        [Fact]
        public void TheConveyorBeltSpeedsTheHeroUpOrHoldsHimBack()
        {
            Room room = EnterRoomWith<ConveyorBeltManager>();
            ConveyorBeltMovement belt = room.GetComponentInChildren<ConveyorBeltMovement>();
            WalkUpTo(room, belt.transform.position.x, 1f);
            float multiplier = m_player.Stats.MovementSpeedMultiplier;
            Assert.True(multiplier == belt.CharacterDragAlong || multiplier == belt.CharacterDragAgainst, "the belt drags the hero: " + multiplier);
            AssertNoExceptions();
        }

        [Fact]
        public void TheGooOnTheLedgeChangesTheHerosSpeed()
        {
            Room room = EnterRoomWith<GooOnFloorTrigger>(g => g.gameObject.activeSelf);
            GooOnFloorTrigger goo = room.GetComponentInChildren<GooOnFloorTrigger>();
            float speed = m_player.Stats.MovementSpeed;
            WalkUpTo(room, goo.transform.position.x, 0.5f);
            RunUntil(() => m_player.Stats.MovementSpeed != speed, 30, "the goo changes the hero's speed");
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

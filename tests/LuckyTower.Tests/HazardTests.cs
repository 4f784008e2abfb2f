// Environmental hazards of Dungeon 2 to 4, as RoomGenerator places them from play's configuration (Prefabs.Hazards):
// the player climbs the tower until a hub's door leads to a room that holds one, goes in and meets it — the oven shuts
// on him and its fire burns him; the goo that the segment's goo chance kept on a ledge slows him down.
using LuckyTower.RoomGeneration;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class HazardTests : TowerClimbTest
    {
        [Fact]
        public void TheOvenShutsOnTheHeroAndItsFireBurnsHim()
        {
            Room room = EnterRoomWith<Oven>();
            Oven oven = room.GetComponentInChildren<Oven>();
            DamageOnTouch fire = oven.GetComponentInChildren<DamageOnTouch>();
            int teeth = m_player.Stats.TeethCount;
            WalkUpTo(room, oven.transform.position.x, 0.3f);
            RunUntil(() => fire.LastCharacterHit == m_player, 120, "the oven's fire burns the hero");
            Assert.True(m_player.Stats.TeethCount < teeth || m_player.Stats.Dead);
            AssertNoExceptions();
        }

        [Fact]
        public void TheGooOnTheFloorSlowsTheHeroDown()
        {
            Room room = EnterRoomWith<GooOnFloorTrigger>();
            GooOnFloorTrigger goo = room.GetComponentInChildren<GooOnFloorTrigger>();
            float speed = m_player.Stats.MovementSpeed;
            WalkUpTo(room, goo.transform.position.x, 0.5f);
            Assert.True(m_player.Stats.MovementSpeed < speed, "the goo slows the hero");
            AssertNoExceptions();
        }
    }
}

// Environmental hazards of Dungeon 2 to 4, as RoomGenerator places them from play's configuration (Prefabs.Hazards):
// the player climbs the tower until a hub's door leads to a room that holds one, goes in and meets it — the oven shuts
// on him and its fire burns him. (Play's seed draws no clothesline since Dungeon 2 and 3 have three floors.)
using LuckyTower.RoomGeneration;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Each fact drives the climb through m_player and the room-walking helpers it inherits from
    /// TowerClimbTest.
    /// </summary>
    public class HazardTests : TowerClimbTest
    {
        [Fact]
        public void TheOvenShutsOnTheHeroAndItsFireBurnsHim()
        {
            Room room = EnterRoomWith<Oven>();
            Oven oven = room.GetComponentInChildren<Oven>();
            DamageOnTouch fire = oven.GetComponentInChildren<DamageOnTouch>();
            // The tooth count is read before the hero walks up to the oven, so the comparison
            // below measures only what happens at the oven.
            int teeth = m_player.Stats.TeethCount;
            WalkUpTo(room, oven.transform.position.x, 0.3f);
            // The wait is on the fire's own record of whom it last hit, so the burn is tied to
            // this oven's DamageOnTouch and not to any other hit.
            RunUntil(() => fire.LastCharacterHit == m_player, 120, "the oven's fire burns the hero");
            // Either outcome counts as burnt: fewer teeth than before the walk, or the hero is
            // dead.
            Assert.True(m_player.Stats.TeethCount < teeth || m_player.Stats.Dead);
            AssertNoExceptions();
        }
    }
}

// The hammer guy of Dungeon 3 and 4 (Prefabs.HammerGuy): the player climbs the tower to the first hub with a door into a
// room that RoomGenerator closed with the hammer guy's wall, stands before the wall and waits. The wall breaks (its
// clip's event "HammerGuyBreaksOut" lets him out), he runs at the player, grabs him and smashes him ("KillPlayer": no health left, his body hidden).
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class HammerGuyTests : SceneTest
    {
        public HammerGuyTests()
        {
            LoadMasterScene("the player lands");
        }

        /// <summary>Up the tower from Dungeon 2's second hub to the first hub with a door into a room that holds a T.</summary>
        Room EnterTheFirstRoomWith<T>() where T : Component
        {
            WalkIntoDungeonTwosSecondHub();
            for (int floor = 0; ; floor++)
            {
                Door door = GameManager.Instance.CurrentRoom.ExitDoors.FirstOrDefault(d => d.TargetRoom.GetComponentInChildren<T>(true) != null);
                if (door != null) return EnterRoomBehind(door);
                Assert.True(floor < 4, "no room with a " + typeof(T).Name + " up to Dungeon 4");
                if (GameManager.Instance.CurrentRoom.ExitDoors.Any(d => d.TargetRoom.RoomType.HasFlag(RoomType.SegmentEnd))) ClimbIntoTheNextSegment();
                else EnterRoomBehind(EnterTheFloorsExitRoom().ExitDoors[0]);
            }
        }

        [Fact]
        public void TheHammerGuyBreaksOutOfHisWallCatchesTheHeroAndSmashesHim()
        {
            Room room = EnterTheFirstRoomWith<HammerGuyWall>();
            HammerGuyWall wall = room.GetComponentInChildren<HammerGuyWall>(true);
            float inward = wall.transform.lossyScale.x > 0 ? -1f : 1f;   // the room lies on the side the wall's x scale turns to
            m_player.transform.position = new Vector3(wall.transform.position.x + inward * 6f, room.LevelElements[0].transform.position.y + 0.1f, m_player.transform.position.z);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands before the wall");

            RunUntil(() => room.GetComponentInChildren<TrapHammerGuy>() != null, 60 * 6, "the hammer guy breaks out of the wall");
            TrapHammerGuy guy = room.GetComponentInChildren<TrapHammerGuy>();
            RunUntil(() => m_player.Stats.CarriedByHammerguy, 60 * 3, "the hammer guy catches the hero");
            Assert.Same(guy.transform, m_player.transform.parent);
            // His "hit" clip's event "KillPlayer" smashes the hero: no health left, his body hidden (a copy lies there).
            RunUntil(() => guy.KilledPlayer, 60 * 3, "the hammer guy smashes the hero");
            Assert.Equal(0, m_player.Stats.Health);
            Assert.Same(guy, m_player.Stats.LastDamageSource);
            Assert.False(m_player.Components.Animator.gameObject.activeSelf);
            AssertNoExceptions();
        }
    }
}

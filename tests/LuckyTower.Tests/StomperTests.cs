// The stomper family of traps in Dungeon 2 to 4, as RoomGenerator places them from play's configuration (Prefabs.Stompers):
// the player climbs the tower until a hub's door leads into a room that holds one, goes in and meets it.
using System.Linq;
using LuckyTower.RoomGeneration;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class StomperTests : SceneTest
    {
        public StomperTests()
        {
            LoadMasterScene("the player lands");
        }

        [Fact]
        public void TheStomperRisesAndComesDownOnTheHeroStandingBelowIt()
        {
            Room room = EnterARoomWith<Stomper>();
            Stomper stomper = room.GetComponentInChildren<Stomper>();
            DamageOnTouch damage = stomper.GetComponentInChildren<DamageOnTouch>(true);
            Animator dust = stomper.transform.Find("Dust").GetComponent<Animator>();
            float floor = stomper.ForcedStartPos.position.y;   // its start place, on the floor
            int teeth = m_player.Stats.TeethCount;

            StandBefore(room, stomper.transform.position.x, 0f);
            float top = floor;
            RunUntil(() => (top = Mathf.Max(top, stomper.transform.position.y)) > floor + 2f, 300, "the stomper rises");
            RunUntil(() => damage.LastCharacterHit == m_player, 300, "the stomper comes down on the hero");
            Assert.True(m_player.Stats.TeethCount < teeth || m_player.Stats.Dead, "the stomper hurts the hero");
            RunUntil(() => dust.GetCurrentAnimatorStateInfo(0).IsName("dust"), 120, "the stomp raises dust");
            AssertNoExceptions();
        }

        /// <summary>
        /// From Dungeon 1's hub up the tower, floor by floor, until the player's hub has a door into a room (not the floor's
        /// exit) that holds a T; the player goes through it.
        /// </summary>
        Room EnterARoomWith<T>() where T : Component
        {
            ClimbIntoTheNextSegment();   // Dungeon 1 holds none
            while (true)
            {
                Door door = GameManager.Instance.CurrentRoom.ExitDoors.FirstOrDefault(d => (d.TargetRoom.RoomType & (RoomType.Exit | RoomType.SegmentEnd)) == 0 && d.TargetRoom.GetComponentInChildren<T>(true) != null);
                if (door != null) return EnterRoomBehind(door);
                if (!EnterTheFloorsExitRoom().RoomType.HasFlag(RoomType.SegmentEnd)) EnterRoomBehind(GameManager.Instance.CurrentRoom.ExitDoors[0]);
                else FallIntoTheNextSegment();
            }
        }

        /// <summary>From a segment's exit room down its gap into the next segment's hub.</summary>
        void FallIntoTheNextSegment()
        {
            int next = m_player.Stats.SegmentID + 1;
            var segments = SegmentManager.Instance.SegmentList;
            RunUntil(() => segments[next].Created, 10, "the next segment is built");
            m_player.transform.position = segments[next - 1].ExitRoom.EndElement.GetComponentInChildren<StartNewSegmentTrigger>().transform.position + Vector3.up * 4f;
            RunUntil(() => GameManager.Instance.CurrentRoom == segments[next].StartRoom && !GameManager.Instance.InEnterDoor, 600, "the player falls into the next segment");
            LetThePlayerLand(120);
        }
    }
}

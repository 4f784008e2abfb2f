// The floor sign of Dungeon 3's generated hubs (Prefabs.FloorSign): the player climbs to the first hub that has one; its
// number shows the hub's floor, and the pillar behind it stands against the camera.
using System.Linq;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Both tests climb with EnterRoomWith until they enter a room that holds the wanted component.
    /// </summary>
    public class FloorSignTests : TowerClimbTest
    {
        /// <summary>The sign shows the number of its floor (counted down to the top of the tower), from either side.</summary>
        [Fact]
        public void TheHubsFloorSignShowsItsFloor()
        {
            Room hub = EnterRoomWith<SpriteRandomizer>(s => s.name == "FloorNumber");
            // The same name filter that chose the room picks the sign's number inside it.
            SpriteRenderer sign = hub.GetComponentsInChildren<SpriteRandomizer>().First(s => s.name == "FloorNumber").GetComponent<SpriteRenderer>();
            // Floors are counted down: the expected number is TotalFloorCount - FloorID. For
            // example, 30 floors and FloorID 4 give "Floor 26".
            Assert.StartsWith("Floor " + (RoomGenerator.Instance.TotalFloorCount - hub.FloorID), sign.sprite.name);
            AssertNoExceptions();
        }

        /// <summary>The pillar behind the sign stands off its pivot by a fifth of the camera's distance from it, the other way,
        /// where the camera comes to rest in the hub.</summary>
        [Fact]
        public void ThePillarBehindTheSignStandsAgainstTheCamera()
        {
            Room hub = EnterRoomWith<PivotParallaxElement>();
            EngineLoop.Run(150);   // the camera's blend into the hub ends
            PivotParallaxElement pillar = hub.GetComponentInChildren<PivotParallaxElement>();
            // pivot is the x of the pillar's m_pivot transform, and camera is the main camera's x
            // once it has come to rest.
            float pivot = ((Transform)Kit.Get(pillar, "m_pivot")).position.x, camera = CameraManager.Instance.MainCamera.transform.position.x;
            // If the camera stood exactly over the pivot, the range check below would pass with no
            // offset at all; this assert rules that out.
            Assert.NotEqual(pivot, pillar.transform.position.x);
            // The expected position is pillar = pivot - 0.2 × (camera - pivot). For example, with
            // pivot 10 and camera 15 the pillar sits at 9, and 9 - 10 + 0.2 × 5 = 0 falls within
            // ±0.01.
            Assert.InRange(pillar.transform.position.x - pivot + 0.2f * (camera - pivot), -0.01f, 0.01f);
            AssertNoExceptions();
        }
    }
}

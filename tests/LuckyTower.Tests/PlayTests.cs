// The tower run as play joins it: from the splash scene through new game and the tavern intro into MasterScene, where
// SegmentManager and RoomGenerator have built the first segment for the seed and the player stands in its start room;
// then the player walks (MoveRight), jumps (Jump) and goes through a door (Up) into the room behind it.
using LuckyTower.CharacterSystem;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// These tests start from a deleted profile one, so booting through the menu plays a new game.
    /// The second test instead loads MasterScene directly, without the menu.
    /// </summary>
    public class PlayTests : SceneTest
    {
        /// <summary>The shipped data as it ships, and a fresh profile: a new game.</summary>
        public PlayTests() : base(freshProfile: true)
        {
        }

        /// <summary>Whether the point lies in the room's bounds (its trigger collider).</summary>
        static bool Inside(Room room, Vector3 point)
        {
            // x must lie within the collider's bounds, but y may sit up to 0.5 below its bottom
            // edge. For example, with bounds.min.y at 0, a player at y -0.4 counts as inside and
            // one at -0.6 does not.
            Bounds bounds = room.RoomCollider.bounds;
            return point.x >= bounds.min.x && point.x <= bounds.max.x && point.y >= bounds.min.y - 0.5f && point.y <= bounds.max.y;
        }

        [Fact]
        public void NewGamePlaysTheIntroReachesTheGeneratedTowerAndMoveRightMovesThePlayer()
        {
            BootToMainMenu();
            Type("Submit");   // Play
            Type("Submit");   // Profile 1
            Type("Submit");   // Start
            // After Start, the menu must have recorded profile one as the last profile in the
            // global settings.
            Assert.Equal(FilePaths.Profiles.PROFILE_ONE, DataManager.Instance.GlobalSettings.LastProfile);
            RunUntil(() => SceneManager.GetActiveScene().name == "TavernIntro", 120, "new game plays the tavern intro");
            // The budget is the intro film's length at 60 frames per second plus 240 frames; a
            // 10-second film, for example, gives 840 frames. EngineLoop.RunUntil only returns
            // false, so exceptions are asserted first and their text appears before the timeout
            // does.
            bool inTower = EngineLoop.RunUntil(InTower, (int)(Scenes.FilmSeconds * 60) + 240);
            AssertNoExceptions();
            Assert.True(inTower);

            // The tower: the first segment generated for the seed, the player's first room is its start hub.
            Assert.NotNull(SegmentManager.Instance);
            Assert.Equal(Scenes.MasterSeed, GameManager.Instance.Seed);
            Room hub = GameManager.Instance.SegmentStartHub;
            Assert.NotNull(hub);
            // The start hub must be SegmentList[1]'s start room, which these tests treat as the
            // first segment of the tower.
            Assert.Same(hub, SegmentManager.Instance.SegmentList[1].StartRoom);
            // This seed's start hub has exactly three exit doors, and every one must already be
            // linked to a target door.
            Assert.Equal(3, hub.ExitDoors.Count);
            Assert.All(hub.ExitDoors, door => Assert.NotNull(door.TargetDoor));
            Assert.True(RoomGenerator.Instance.m_rooms.Count >= 3);
            Assert.Same(hub, GameManager.Instance.CurrentRoom);

            // Up to 180 frames are allowed for the spawn freeze and the landing, followed by
            // LetThePlayerLand's 30 settle frames.
            LetThePlayerLand(180);
            Player player = Player.CurrentPlayer;
            Assert.Same(player, GameManager.Instance.Player);
            Assert.True(Inside(hub, player.transform.position));

            Vector3 start = player.transform.position;
            // 30 frames of MoveRight must carry him more than one unit right while the current
            // room stays the hub.
            Type("hold MoveRight 30");
            Assert.True(player.transform.position.x > start.x + 1f);
            Assert.Same(hub, GameManager.Instance.CurrentRoom);
            AssertNoExceptions();
        }

        [Fact]
        public void InTheTowerThePlayerJumpsAndGoesThroughADoorIntoTheNextRoom()
        {
            // This loads MasterScene with no menu boot, and the tower must be initialized within
            // 10 frames.
            SceneManager.LoadScene("MasterScene");
            bool inTower = EngineLoop.RunUntil(InTower, 10);
            AssertNoExceptions();
            Assert.True(inTower);
            LetThePlayerLand(180);
            Player player = Player.CurrentPlayer;
            Room hub = GameManager.Instance.CurrentRoom;
            Assert.Same(GameManager.Instance.SegmentStartHub, hub);

            // Jump: up, then back on the floor.
            float floor = player.transform.position.y;
            Type("Jump");
            Type("wait 10");
            // 10 frames after Jump he must be more than 0.5 above the floor height sampled before
            // the jump.
            Assert.True(player.transform.position.y > floor + 0.5f);
            RunUntil(() => player.Utilities.IsGrounded(), 120, "the player lands");
            // After landing he must be back within 0.05 of the same floor height.
            Assert.InRange(player.transform.position.y, floor - 0.05f, floor + 0.05f);

            // Walk to the rightmost door of the hub and go through it (Up), into the room that door leads to.
            Door door = RightmostDoor(hub);
            Room target = door.TargetRoom;
            Assert.NotNull(target);
            Assert.NotSame(hub, target);
            WalkRightToDoor(player, door);

            Type("Up");
            // The failure message is built when RunUntil is called, so it reports the room,
            // position and door state from before the wait, not from the timeout.
            RunUntil(() => GameManager.Instance.CurrentRoom == target && !GameManager.Instance.InEnterDoor, 600, "the player goes through the door into " + target.name
                + " (now in " + GameManager.Instance.CurrentRoom.name + " at " + player.transform.position + ", entering a door: " + GameManager.Instance.InEnterDoor + ")");
            EngineLoop.Run(10);
            Assert.True(target.gameObject.activeInHierarchy);
            Assert.True(Inside(target, player.transform.position));
            // The target must be active, hold the player within its bounds, and have given input
            // back to the player.
            Assert.True(player.Stats.InputAllowed);

            // And walks on in the new room.
            Vector3 start = player.transform.position;
            Type("hold MoveRight 20");
            // Any change in x passes; the direction is not checked in the new room.
            Assert.NotEqual(start.x, player.transform.position.x);
            AssertNoExceptions();
        }
    }
}

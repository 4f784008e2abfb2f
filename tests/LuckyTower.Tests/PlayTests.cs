// The tower run as play joins it: from the splash scene through new game into MasterScene, where SegmentManager and
// RoomGenerator have built the first segment for the seed and the player stands in its start room; then the player
// walks (MoveRight), jumps (Jump) and goes through a door (Up) into the room behind it.
using System.IO;
using LuckyTower.CharacterSystem;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using LuckyTower.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LuckyTower.Tests
{
    public class PlayTests : GameTest
    {
        readonly System.Collections.Generic.List<string> m_exceptions = new System.Collections.Generic.List<string>();

        public PlayTests()
        {
            // The shipped data as it ships (other tests write their own LocaDatabase into the shared data folder),
            // and a fresh profile: a new game.
            ShippedData.Seed();
            string profile = Path.Combine(Application.streamingAssetsPath, "SaveFiles", "CloudFiles", "PROFILE_ONE");
            if (Directory.Exists(profile)) Directory.Delete(profile, true);
            Scenes.RegisterAll();
            Application.logMessageReceived += OnLog;
        }

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        void OnLog(string text, string stack, LogType type)
        {
            if (type == LogType.Exception) m_exceptions.Add(text + "\n" + stack);
        }

        /// <summary>Runs frames until the condition holds (at most maxFrames); on failure says what the game's code threw.</summary>
        void RunUntil(System.Func<bool> condition, int maxFrames, string what)
        {
            Assert.True(EngineLoop.RunUntil(condition, maxFrames), what + (m_exceptions.Count > 0 ? "\n" + string.Join("\n", m_exceptions) : ""));
        }

        /// <summary>The game's code threw nothing on the way.</summary>
        void AssertNoExceptions()
        {
            Assert.True(m_exceptions.Count == 0, string.Join("\n", m_exceptions));
        }

        static void Type(string command)
        {
            EngineLoop.Run(Commands.Apply(command));
            Commands.ReleaseHeld();
        }

        static bool InMainMenu()
        {
            var menu = Object.FindObjectOfType<MainMenuHandler>();
            return SceneManager.GetActiveScene().name == "MainMenu" && menu != null && (bool)Kit.Get(menu, "m_initialized");
        }

        static bool InTower()
        {
            return SceneManager.GetActiveScene().name == "MasterScene" && GameManager.Instance != null && GameManager.Instance.Initialized;
        }

        /// <summary>Whether the point lies in the room's bounds (its trigger collider).</summary>
        static bool Inside(Room room, Vector3 point)
        {
            Bounds bounds = room.RoomCollider.bounds;
            return point.x >= bounds.min.x && point.x <= bounds.max.x && point.y >= bounds.min.y - 0.5f && point.y <= bounds.max.y;
        }

        /// <summary>Waits out the spawn (the player is frozen for its first second) and lets the player land.</summary>
        static void LetThePlayerLand()
        {
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentPlayer != null && Player.CurrentPlayer.Stats.InputAllowed
                && Player.CurrentPlayer.Components.Rigidbody.bodyType == RigidbodyType2D.Dynamic && Player.CurrentPlayer.Utilities.IsGrounded(), 180));
            EngineLoop.Run(30);
        }

        [Fact]
        public void NewGameReachesTheGeneratedTowerAndMoveRightMovesThePlayer()
        {
            Scenes.Start();
            Assert.True(EngineLoop.RunUntil(InMainMenu, 10));
            EngineLoop.Run(10);
            Type("Submit");   // Play
            Type("Submit");   // Profile 1
            Type("Submit");   // Start
            bool inTower = EngineLoop.RunUntil(InTower, (int)(Scenes.FilmSeconds * 60) + 240);
            AssertNoExceptions();
            Assert.True(inTower);

            // The tower: the first segment generated for the seed, the player's first room is its start hub.
            Assert.NotNull(SegmentManager.Instance);
            Assert.Equal(Scenes.MasterSeed, GameManager.Instance.Seed);
            Room hub = GameManager.Instance.SegmentStartHub;
            Assert.NotNull(hub);
            Assert.Same(hub, SegmentManager.Instance.SegmentList[1].StartRoom);
            Assert.Equal(3, hub.ExitDoors.Count);
            Assert.All(hub.ExitDoors, door => Assert.NotNull(door.TargetDoor));
            Assert.True(RoomGenerator.Instance.m_rooms.Count >= 3);
            Assert.Same(hub, GameManager.Instance.CurrentRoom);

            LetThePlayerLand();
            Player player = Player.CurrentPlayer;
            Assert.Same(player, GameManager.Instance.Player);
            Assert.True(Inside(hub, player.transform.position));

            Vector3 start = player.transform.position;
            Type("hold MoveRight 30");
            Assert.True(player.transform.position.x > start.x + 1f);
            Assert.Same(hub, GameManager.Instance.CurrentRoom);
            AssertNoExceptions();
        }

        [Fact]
        public void InTheTowerThePlayerJumpsAndGoesThroughADoorIntoTheNextRoom()
        {
            SceneManager.LoadScene("MasterScene");
            bool inTower = EngineLoop.RunUntil(InTower, 10);
            AssertNoExceptions();
            Assert.True(inTower);
            LetThePlayerLand();
            Player player = Player.CurrentPlayer;
            Room hub = GameManager.Instance.CurrentRoom;
            Assert.Same(GameManager.Instance.SegmentStartHub, hub);

            // Jump: up, then back on the floor.
            float floor = player.transform.position.y;
            Type("Jump");
            Type("wait 10");
            Assert.True(player.transform.position.y > floor + 0.5f);
            RunUntil(() => player.Utilities.IsGrounded(), 120, "the player lands");
            Assert.InRange(player.transform.position.y, floor - 0.05f, floor + 0.05f);

            // Walk to the rightmost door of the hub and go through it (Up), into the room that door leads to.
            Door door = hub.ExitDoors[0];
            foreach (Door d in hub.ExitDoors) if (d.transform.position.x > door.transform.position.x) door = d;
            Room target = door.TargetRoom;
            Assert.NotNull(target);
            Assert.NotSame(hub, target);
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            RunUntil(() => player.transform.position.x >= door.transform.position.x - 0.1f, 300, "the player walks to the door");
            input.Release(RewiredConsts.InputActions.MoveRight);
            EngineLoop.Run(20);

            Type("Up");
            RunUntil(() => GameManager.Instance.CurrentRoom == target && !GameManager.Instance.InEnterDoor, 600, "the player goes through the door into " + target.name
                + " (now in " + GameManager.Instance.CurrentRoom.name + " at " + player.transform.position + ", entering a door: " + GameManager.Instance.InEnterDoor + ")");
            EngineLoop.Run(10);
            Assert.True(target.gameObject.activeInHierarchy);
            Assert.True(Inside(target, player.transform.position));
            Assert.True(player.Stats.InputAllowed);

            // And walks on in the new room.
            Vector3 start = player.transform.position;
            Type("hold MoveRight 20");
            Assert.NotEqual(start.x, player.transform.position.x);
            AssertNoExceptions();
        }
    }
}

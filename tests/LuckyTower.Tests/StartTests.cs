// The jobs that play runs, through its own scene methods and typed commands: the boot from the splash scene to the
// main menu (and the Steam build's splash without Steam), and the menu's tutorial and new game in the village.
using LuckyTower.Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Boots the game from its first scene on a fresh profile 1 and drives the menus with typed
    /// Commands lines, one menu step per "Down" or "Submit". Each test then waits through
    /// EngineLoop until the expected scene is active with an initialised GameManager and checks
    /// where the player is. The village test runs two sessions, with EngineLoop.Reset between them,
    /// so the second session depends on what the first left in profile 1. Dispose removes that
    /// profile after the base teardown.
    /// </summary>
    public class StartTests : SceneTest
    {
        /// <summary>The tests play on profile 1 from a fresh start and leave no save behind (other tests share the folder).</summary>
        public StartTests() : base(freshProfile: true, seedShippedData: false)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
            ForgetProfileOne();
        }

        /// <summary>Runs the typed line as play's loop does (Commands.Run: the held action let go before its last frame).</summary>
        static new void Type(string command)
        {
            // The new modifier hides the inherited Type, so calls in this class go straight to
            // Commands.Run.
            Commands.Run(command);
        }

        /// <summary>The scene is active and its GameManager has initialised.</summary>
        static bool InGame(string scene)
        {
            var game = Object.FindObjectOfType<GameManager>();
            // All three must hold: a scene can be active while its GameManager is missing or not
            // yet initialised.
            return SceneManager.GetActiveScene().name == scene && game != null && game.Initialized;
        }

        /// <summary>The scene loads (within 120 frames) with the player in the room, and MoveRight held for 30 frames moves him.</summary>
        static void AssertThePlayerStartsInAndWalksRight(string scene, string room)
        {
            // The scene has 120 frames to become active and initialise.
            Assert.True(EngineLoop.RunUntil(() => InGame(scene), 120));
            Assert.Equal(room, GameManager.Instance.CurrentRoom.name);
            Vector3 start = GameManager.Instance.Player.transform.position;
            Type("hold MoveRight 30");
            // Thirty frames of MoveRight must carry the player more than one unit, e.g. from x 0
            // to beyond x 1.
            Assert.True(GameManager.Instance.Player.transform.position.x > start.x + 1f);
        }

        [Fact]
        public void SplashLoadsTheMainMenu()
        {
            Scenes.Start();

            // The main menu must come up within 10 frames of the start.
            Assert.True(EngineLoop.RunUntil(InMainMenu, 10));
            // The menu must be the active scene at build index 1.
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
            Assert.NotNull(UIManager.Instance);
            Assert.True(UIManager.Instance.MenuOpen);
            Assert.NotNull(PlatformManager.Instance);
            Assert.True(PlatformManager.Instance.IsStandaloneBuild);
        }

        [Fact]
        public void WithoutSteamRunningTheSteamBuildsSplashSaysSoAndNeverLoadsTheMainMenu()
        {
            // Registers the first scene again, this time with a splash that checks for Steam,
            // before the boot begins.
            SceneManager.RegisterScene(Scenes.First, () => Scenes.Splash(checkForSteam: true));   // PlatformManager's own default
            Scenes.Start();
            // A fixed 120 frames run with no exit condition, because the expected outcome is that
            // the scene never changes.
            EngineLoop.Run(120);

            Assert.Equal(Scenes.First, SceneManager.GetActiveScene().name);
            Assert.Equal("Failed connecting to Steam.", GameObject.Find("InfoText").GetComponent<TMPro.TMP_Text>().text);
            Assert.Equal(PlatformManager.PlatformType.None, PlatformManager.Instance.Platform);
            Assert.False(PlatformManager.Instance.IsStandaloneBuild);
        }

        [Fact]
        public void TutorialFromTheMainMenuPutsThePlayerInTheTutorialRoom()
        {
            BootToMainMenu();

            Type("Down");     // Tutorial
            Type("Submit");   // the question
            Type("Submit");   // yes

            AssertThePlayerStartsInAndWalksRight("Tutorial", "TutorialRoom");
        }

        [Fact]
        public void NewGameOnAProfileThatLastLeftInTheVillageLoadsTheVillage()
        {
            // The last session on profile 1: the player came into the village (in the game the tower's exit door loads
            // it), whose GameManager saves the village as the profile's start scene; then the game was quit.
            BootToMainMenu();
            Type("Submit");   // Play
            Type("Submit");   // Profile 1
            // The village is loaded directly, standing in for the walk through the tower's exit
            // door.
            SceneManager.LoadScene("VillageScene");
            Assert.True(EngineLoop.RunUntil(() => InGame("VillageScene"), 120));
            EngineLoop.Reset();   // quit; play starts again

            BootToMainMenu();
            Type("Submit");   // Play
            Type("Submit");   // Profile 1
            // With the village stored as the profile's start scene, Start loads the village rather
            // than the tower.
            Type("Submit");   // Start

            // The room must be the village's "Overworld".
            AssertThePlayerStartsInAndWalksRight("VillageScene", "Overworld");
        }
    }
}

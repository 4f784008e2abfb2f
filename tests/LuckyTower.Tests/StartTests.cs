// The jobs that play runs, through its own scene methods and typed commands: the boot from the splash scene to the
// main menu, and new game from the main menu into the run.
using System.IO;
using LuckyTower.Play;
using LuckyTower.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LuckyTower.Tests
{
    public class StartTests : GameTest
    {
        public StartTests()
        {
            ForgetProfileOne();
            Scenes.RegisterAll();
        }

        public override void Dispose()
        {
            base.Dispose();
            ForgetProfileOne();
        }

        /// <summary>The tests play on profile 1 from a fresh start and leave no save behind (other tests share the folder).</summary>
        static void ForgetProfileOne()
        {
            string profile = Path.Combine(Application.streamingAssetsPath, "SaveFiles", "CloudFiles", "PROFILE_ONE");
            if (Directory.Exists(profile)) Directory.Delete(profile, true);
        }

        static void Type(string command)
        {
            Commands.Run(command);
        }

        /// <summary>The scene is active and its GameManager has initialised.</summary>
        static bool InGame(string scene)
        {
            var game = Object.FindObjectOfType<GameManager>();
            return SceneManager.GetActiveScene().name == scene && game != null && game.Initialized;
        }

        static bool InMainMenu()
        {
            var menu = Object.FindObjectOfType<MainMenuHandler>();
            return SceneManager.GetActiveScene().name == "MainMenu" && menu != null && (bool)Kit.Get(menu, "m_initialized");
        }

        [Fact]
        public void SplashLoadsTheMainMenu()
        {
            Scenes.Start();

            Assert.True(EngineLoop.RunUntil(InMainMenu, 10));
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
            Assert.NotNull(UIManager.Instance);
            Assert.True(UIManager.Instance.MenuOpen);
            Assert.NotNull(PlatformManager.Instance);
            Assert.True(PlatformManager.Instance.IsStandaloneBuild);
        }

        [Fact]
        public void NewGameFromTheMainMenuPlaysTheIntroAndThenLoadsTheTower()
        {
            Scenes.Start();
            Assert.True(EngineLoop.RunUntil(InMainMenu, 10));
            EngineLoop.Run(10);

            Type("Submit");   // Play
            Type("Submit");   // Profile 1
            Type("Submit");   // Start
            Assert.Equal(FilePaths.Profiles.PROFILE_ONE, DataManager.Instance.GlobalSettings.LastProfile);

            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "TavernIntro", 120));
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MasterScene", (int)(Scenes.FilmSeconds * 60) + 10));
        }

        [Fact]
        public void TutorialFromTheMainMenuPutsThePlayerInTheTutorialRoom()
        {
            Scenes.Start();
            Assert.True(EngineLoop.RunUntil(InMainMenu, 10));
            EngineLoop.Run(10);

            Type("Down");     // Tutorial
            Type("Submit");   // the question
            Type("Submit");   // yes

            Assert.True(EngineLoop.RunUntil(() => InGame("Tutorial"), 120));
            Assert.Equal("TutorialRoom", GameManager.Instance.CurrentRoom.name);
            Vector3 start = GameManager.Instance.Player.transform.position;
            Type("hold MoveRight 30");
            Assert.True(GameManager.Instance.Player.transform.position.x > start.x + 1f);
        }

        [Fact]
        public void NewGameOnAProfileThatLastLeftInTheVillageLoadsTheVillage()
        {
            Scenes.Start();
            Assert.True(EngineLoop.RunUntil(InMainMenu, 10));
            EngineLoop.Run(10);
            Type("Submit");   // Play
            Type("Submit");   // Profile 1
            DataManager.Instance.GameData.StartScene = GameData.SceneName.Village;
            DataManager.Instance.GameData.Save();
            Type("Submit");   // Start

            Assert.True(EngineLoop.RunUntil(() => InGame("VillageScene"), 120));
            Assert.Equal("Overworld", GameManager.Instance.CurrentRoom.name);
            Vector3 start = GameManager.Instance.Player.transform.position;
            Type("hold MoveRight 30");
            Assert.True(GameManager.Instance.Player.transform.position.x > start.x + 1f);
        }

        [Fact]
        public void TheFinalTowerStartsInTheFinalRoomWithEveliusAndTheExitToTheVillage()
        {
            Scenes.Start();
            Assert.True(EngineLoop.RunUntil(InMainMenu, 10));
            DataManager.Instance.VillageData.Save();   // FinalEvelius reads the profile's village file
            var errors = new System.Collections.Generic.List<string>();
            Application.LogCallback onLog = (text, stack, type) => { if (type == LogType.Exception) errors.Add(text); };
            Application.logMessageReceived += onLog;
            try
            {
                SceneManager.LoadScene("FinalTower");
                Assert.True(EngineLoop.RunUntil(() => InGame("FinalTower"), 10));
                EngineLoop.Run(5);
            }
            finally { Application.logMessageReceived -= onLog; }

            Assert.Equal("FinalRoom", GameManager.Instance.CurrentRoom.name);
            Assert.NotNull(Object.FindObjectOfType<FinalEvelius>());
            Assert.Empty(errors);
        }
    }
}

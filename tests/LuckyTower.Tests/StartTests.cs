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
            ShippedData.Seed();
            Scenes.RegisterAll();
        }

        static void Type(string command)
        {
            int frames = Commands.Apply(command);
            EngineLoop.Run(frames);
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
            string profile = Path.Combine(Application.streamingAssetsPath, "SaveFiles", "CloudFiles", "PROFILE_ONE");
            if (Directory.Exists(profile)) Directory.Delete(profile, true);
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

            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Tutorial" && GameManager.Instance.Initialized, 120));
            Assert.Equal("TutorialRoom", GameManager.Instance.CurrentRoom.name);
            Vector3 start = GameManager.Instance.Player.transform.position;
            Type("hold MoveRight 30");
            Assert.True(GameManager.Instance.Player.transform.position.x > start.x + 1f);
        }
    }
}

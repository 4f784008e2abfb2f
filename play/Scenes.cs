// The scene registry: for each scene name the game loads, the method that creates that scene's objects.
// The order is the build order: the game compares build indexes (MainMenu 1, MasterScene 2, Tutorial 3, VillageScene 5).
using UnityEngine.SceneManagement;

namespace LuckyTower.Play
{
    public static partial class Scenes
    {
        /// <summary>
        /// Start loads this name, so it must stay registered; it matches the first entry of
        /// s_buildOrder.
        /// </summary>
        public const string First = "Splash";

        /// <summary>
        /// Each name here is registered by RegisterAll and must also have a case in Build; a name
        /// missing there registers a scene that creates nothing.
        /// </summary>
        static readonly string[] s_buildOrder =
        {
            "Splash", "MainMenu", "MasterScene", "Tutorial", "TutorialEnd", "VillageScene",
            "LoadingScene", "FinalTower", "BubbleTransition", "TavernIntro", "YouDidIt"
        };

        public static void RegisterAll()
        {
            foreach (string name in s_buildOrder)
            {
                // A per-iteration local, so each lambda captures its own name rather than a shared
                // loop variable.
                string scene = name;
                // Every scene goes through the same Build switch, which maps the captured name to
                // its builder.
                SceneManager.RegisterScene(scene, () => Build(scene));
            }
        }

        public static void Start()
        {
            // Call after RegisterAll, which registers the builder behind this name.
            SceneManager.LoadScene(First);
        }

        static void Build(string scene)
        {
            // An unknown name falls through every case and builds nothing.
            switch (scene)
            {
                case "Splash": BuildSplash(); break;
                case "MainMenu": BuildMainMenu(); break;
                case "MasterScene": BuildMasterScene(); break;
                case "Tutorial": BuildTutorial(); break;
                case "TutorialEnd": BuildTutorialEnd(); break;
                case "VillageScene": BuildVillageScene(); break;
                case "LoadingScene": BuildLoadingScene(); break;
                case "FinalTower": BuildFinalTower(); break;
                case "BubbleTransition": BuildBubbleTransition(); break;
                case "TavernIntro": BuildTavernIntro(); break;
                case "YouDidIt": BuildYouDidIt(); break;
            }
        }

        /// <summary>The scene's fade (SceneFadeManager and its image): the scene fades in, and fades out before the code loads the next.</summary>
        static void SceneFade()
        {
            UnityEngine.GameObject fade = Kit.Object("Fade");
            Kit.Set(fade.AddComponent<SceneFadeManager>(), "m_image", fade.AddComponent<UnityEngine.UI.Image>());
            // Both components are added before the object is switched on, so the image is already
            // assigned to the manager when the object becomes active.
            fade.SetActive(true);
        }

        /// <summary>
        /// A partial method that no file implements is dropped along with its call in Build, so
        /// that scene gets no objects from here.
        /// </summary>
        static partial void BuildSplash();
        static partial void BuildMainMenu();
        static partial void BuildMasterScene();
        static partial void BuildTutorial();
        static partial void BuildTutorialEnd();
        static partial void BuildVillageScene();
        static partial void BuildLoadingScene();
        static partial void BuildFinalTower();
        static partial void BuildBubbleTransition();
        static partial void BuildTavernIntro();
        static partial void BuildYouDidIt();
    }
}

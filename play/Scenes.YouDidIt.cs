// YouDidIt: the demo's end film (GameManager.YouDidItRoutine); its end goes back to the main menu.
namespace LuckyTower.Play
{
    public static partial class Scenes
    {
        /// <summary>Play as the demo build (`--demo`): MasterScene's GameManager is the demo's.</summary>
        public static bool Demo;

        static partial void BuildYouDidIt()
        {
            // The film's end callback ignores its loader argument and always returns to the main
            // menu through SceneLoader, whether or not Demo is set.
            Film("YouDidIt", loader => SceneLoader.LoadMainMenuScene());
        }
    }
}

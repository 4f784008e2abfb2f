// YouDidIt: the demo's end film (GameManager.YouDidItRoutine); its end goes back to the main menu.
namespace LuckyTower.Play
{
    public static partial class Scenes
    {
        static partial void BuildYouDidIt()
        {
            Film("YouDidIt", loader => SceneLoader.LoadMainMenuScene());
        }
    }
}

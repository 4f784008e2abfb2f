// LoadingScene: a loading film reached through a door whose LoadSceneName is LoadingScene; its end loads the tower.
namespace LuckyTower.Play
{
    public static partial class Scenes
    {
        static partial void BuildLoadingScene()
        {
            Film("LoadingScene", loader => loader.LoadMasterSceneInstant());
        }
    }
}

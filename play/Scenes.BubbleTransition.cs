// BubbleTransition: the bubble film into the tower. SceneLoader's additive LoadTest has no caller in the code, so the
// film's end loads the tower as the loading film does.
namespace LuckyTower.Play
{
    public static partial class Scenes
    {
        static partial void BuildBubbleTransition()
        {
            Film("BubbleTransition", loader => loader.LoadMasterSceneInstant());
        }
    }
}

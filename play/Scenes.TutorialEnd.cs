// TutorialEnd: the film after the tutorial (or the cave end screen's new run); its end starts a run in the tower.
namespace LuckyTower.Play
{
    public static partial class Scenes
    {
        static partial void BuildTutorialEnd()
        {
            // Film pairs the scene name with the step run on the loader, and
            // LoadMasterSceneInstant is its only call.
            Film("TutorialEnd", loader => loader.LoadMasterSceneInstant());
        }
    }
}

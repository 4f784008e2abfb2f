/*
 * Restarts the run by loading the master scene, optionally setting the seed first, or loads the
 * main menu instead.
 */
using LuckyTower;
using UnityEngine;

[CreateAssetMenu(
    fileName = "New Restart Cheat",
    menuName = "Lucky Tower/Cheat Commands/Restart Cheat"
)]
public class RestartCheat : CheatCommand
{
    public override bool Process(string[] args)
    {
        // A numeric last argument takes priority, so "same 42" seeds with 42; other words are
        // ignored and Process always returns true.
        if (args.Length > 0 && int.TryParse(args[args.Length - 1], out int seed))
            SegmentManager.Instance.SetSeed(seed);
        else if (args.Length > 0 && args[0] == "same")
            SegmentManager.Instance.SetSeed(SegmentManager.Instance.UsedSeed);
        else if (args.Length > 0 && args[0] == "menu")
        {
            SceneLoader.LoadMainMenuScene();
            return true;
        }

        SceneLoader.LoadMasterScene();
        return true;
    }
}

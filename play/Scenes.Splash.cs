// Splash (build index 0): the standalone build's first scene. PlatformManager (Steam and Epic checks off) loads the
// main menu from its Start; the Steam build's splash keeps the Steam check on. BuildDateRestriction keeps its check as
// the component has it. The persistent managers that a Unity project keeps from its first scene (DataManager,
// with the prophecy library it draws a new village's prophecy from, AchievementManager, RunTimeTracker) start here.
using TMPro;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Scenes
    {
        /// <summary>
        /// The standalone build passes false. Splash stays public so another build can call it with
        /// the Steam check on.
        /// </summary>
        static partial void BuildSplash()
        {
            Splash(checkForSteam: false);
        }

        /// <summary>The splash scene's objects; checkForSteam: PlatformManager's Steam check as the scene sets it.</summary>
        public static void Splash(bool checkForSteam)
        {
            GameObject platform = Kit.Object("PlatformManager");
            var platformManager = platform.AddComponent<PlatformManager>();
            // Kit.Set writes the component's private field by its exact name, so renaming
            // m_checkForSteam in PlatformManager would break this silently.
            Kit.Set(platformManager, "m_checkForSteam", checkForSteam);
            Kit.Set(platformManager, "m_checkForEpic", false);
            // InfoText is a child of the PlatformManager object, and its TextMeshProUGUI is handed
            // to m_infoText.
            GameObject info = KitArt.Child("InfoText", platform.transform).gameObject;
            Kit.Set(platformManager, "m_infoText", info.AddComponent<TextMeshProUGUI>());
            platform.AddComponent<BuildDateRestriction>();
            // The object is activated only after every field is set, so the components' Awake and
            // OnEnable see filled fields.
            platform.SetActive(true);

            GameObject data = Kit.Object("DataManager");
            // The prophecy library is built from the same item library asset, so prophecies draw
            // on the items the tower uses.
            Kit.Set(data.AddComponent<DataManager>(), "m_prophecyLibrary", Prefabs.ProphecyLibraryAsset(Prefabs.ItemLibraryAsset()));   // Prefabs.Prophecy.cs
            data.SetActive(true);

            // Each persistent manager gets its own object and is activated straight away, with no
            // fields to fill in.
            GameObject achievements = Kit.Object("AchievementManager");
            achievements.AddComponent<AchievementManager>();
            achievements.SetActive(true);

            GameObject runTime = Kit.Object("RunTimeTracker");
            runTime.AddComponent<RunTimeTracker>();
            runTime.SetActive(true);
        }
    }
}

// MasterScene, the tower run: the GameManager with its managers (GameManager.Awake → Initialize spawns the player
// and has SegmentManager/RoomGenerator build the first segment of the tower for the seed), the player prefab and
// the spawn point in the start hub; the fog of view (UberFogSystem).
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Scenes
    {
        /// <summary>The tower's seed (the same tower each run).</summary>
        public const int MasterSeed = 60;

        /// <summary>
        /// The order matters: layers are named before anything is built, and the spawn point exists
        /// before the GameManager setup takes a reference to it.
        /// </summary>
        static partial void BuildMasterScene()
        {
            Prefabs.Layers.Name();
            Transform spawnPoint = Kit.Object("SpawnPoint").transform;
            // The player spawns at x 2 in the start hub, and the object is activated here so it is
            // live before the GameManager reads it.
            spawnPoint.position = new Vector3(2f, 0f, 0f);
            spawnPoint.gameObject.SetActive(true);

            SceneFade();   // Scenes.cs: Evelius's heart fades out before it loads FinalTower
            Prefabs.RunServices();
            // One library instance goes to both the SegmentManager prefab and the GameManager
            // setup, so the riddle room's item and the manager's item library are the same object.
            ItemLibrary items = Prefabs.ItemLibraryAsset();   // the riddle master's room holds one of its items
            Prefabs.GameManager(new Prefabs.GameManagerSetup
            {
                SceneName = GameData.SceneName.Master,
                PlayerPrefab = Prefabs.PlayerPrefab(),
                SpawnPoint = spawnPoint,
                SegmentManager = Prefabs.SegmentManagerPrefab(MasterSeed, Demo, items),
                ItemLibrary = items,
                IsDemo = Demo,   // Scenes.YouDidIt.cs
            });
            // The fog object is built last, after the GameManager and its player setup exist.
            Prefabs.UberFogSystemObject();   // Prefabs.Fog.cs
        }
    }
}

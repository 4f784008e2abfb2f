// FinalTower: the last room of the tower, reached through Evelius's heart with the player kept from the tower (who is
// moved to the GameManager's position). The GameManager with its managers (the shared builder, scene name
// FinalTower, no tower generator) starts in the final room; FinalEvelius waits there, and the exit door leads to
// the village (it saves the destroyed tower and the final cut scene). A fade overlay for the funeral hand-on.
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Play
{
    public static partial class Scenes
    {
        static partial void BuildFinalTower()
        {
            Prefabs.Layers.Name();
            Room room = Prefabs.VillageRoom("FinalRoom", Vector3.zero, 20f);
            Transform elements = (Transform)Kit.Get(room, "m_levelElementParent");
            Door exit = Prefabs.VillageDoor("ExitDoor", elements, new Vector3(7f, 0f, 0f));
            exit.Type = Door.DoorType.Exit;
            exit.Room = room;
            exit.LoadSceneName = VillageManager.LoadScene.VillageRegular;
            exit.OnEnterDoor = new UnityEvent();

            GameObject evelius = KitArt.Child("FinalEvelius", elements, new Vector3(2f, 0f, 0f)).gameObject;
            var trigger = evelius.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(4f, 3f);
            KitArt.SpriteChild("EveliusArt", evelius.transform, new Vector2(1.5f, 3f), new Vector3(0f, 1.5f, 0f));
            FinalEvelius final = evelius.AddComponent<FinalEvelius>();
            Kit.Set(final, "m_exitDoor", exit);
            Kit.Set(final, "m_dialogueOptions", new DialoguePriorityOptions());
            Kit.Set(final, "m_audioComponents", Prefabs.NpcVoice(evelius.transform));   // her voice, the lines' text box

            SceneFade();   // Scenes.cs

            Transform spawnPoint = KitArt.Child("SpawnPoint", elements, new Vector3(-7f, 0f, 0f));
            Prefabs.RunServices();
            GameManager manager = Prefabs.GameManager(new Prefabs.GameManagerSetup
            {
                SceneName = GameData.SceneName.FinalTower,
                PlayerPrefab = Prefabs.PlayerPrefab(),
                SpawnPoint = spawnPoint,
                SegmentManager = null,
            });
            // The scene wakes once it is built: the start room and the kept player's place can be set now.
            manager.transform.position = spawnPoint.position;
            Kit.Set(manager, "m_overrideStartRoom", room);
        }
    }
}

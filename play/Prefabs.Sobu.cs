// Sobu in the village (SobuVillage): he sits on the throne in the throne room; the first visit he speaks up by himself
// (FirstThrone), later his talk prompt gives hints (Alva, her potion). The teleporter beside the throne (a door that
// loads MasterScene for a run that starts in Evelius' lair), and Hubert's family (shown once the tower has fallen and
// Hubert is healed). Blank art.
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>Sobu on his throne in the throne room, the teleporter at its left, Hubert's family hidden.</summary>
        public static SobuVillage SobuIn(Room throneRoom)
        {
            // The throne room's element parent is read by field name; if Kit.Get returns something
            // other than a Transform, the cast throws.
            Transform inside = (Transform)Kit.Get(throneRoom, "m_levelElementParent");
            GameObject sobuObject = VillagerObject("SobuVillage", inside, new Vector3(2f, 0f, 0f));
            SobuVillage sobu = sobuObject.AddComponent<SobuVillage>();
            Kit.Set(sobu, "m_dialogueOptions", new DialoguePriorityOptions());
            Kit.Set(sobu, "m_audioComponents", NpcVoice(sobuObject.transform));

            Door teleporter = VillageDoor("Teleporter", inside, new Vector3(-3f, 0f, 0f));
            // The teleporter is a village door whose scene is MasterScene.
            teleporter.LoadSceneName = VillageManager.LoadScene.MasterScene;
            Kit.Set(sobu, "m_teleporter", teleporter);
            GameObject family = KitArt.Child("HubertsFamily", inside, new Vector3(-1f, 0f, 0f)).gameObject;
            // Hubert's family starts hidden; SobuVillage receives the object so it can show it
            // later.
            family.SetActive(false);
            Kit.Set(sobu, "m_hubertsFamily", family);
            return sobu;
        }
    }
}

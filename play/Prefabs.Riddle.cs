// The riddle master and his room: Dungeon 2's unique room (RoomGenerator places it behind a door of the second floor's
// hub), entered through its entrance element, with a cup, the magic lamp and the magic wand lying on its floor and the
// riddle master at its far end. He is an Enemy of the type RiddleMaster (Character.Init gives him RiddleMasterAction
// and RiddleMasterUtilities) that stands still until hurt; his RiddleMaster dialogue asks a riddle from the
// RiddleDatabase, and an item thrown into his drop area answers it. Blank placeholder art.
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using LuckyTower.RoomGeneration;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The riddles, each named as its lines in the shipped LocaDatabase, with their solutions from the item library.</summary>
        static RiddleDatabase RiddleDatabaseAsset(ItemLibrary items)
        {
            // Builds the riddle master's room: a hub shell whose entrance element is also its only
            // override element, three library items laid on the floor, and an instanced riddle
            // master. RiddleMasterPrefab links his dialogue to a drop area and to a riddle
            // database made by RiddleDatabaseAsset. The database holds a single riddle, cup, whose
            // solution is the library's Cup, the same item that is laid in the room.
            RiddleDatabase database = Kit.Asset<RiddleDatabase>("RiddleDatabase");
            var cup = new RiddleMaster.Riddle { Name = "cup" };
            Kit.Set(cup, "m_solutions", new List<PickupItem> { items.GetItem("Cup") });
            Kit.Set(database, "m_riddles", new List<RiddleMaster.Riddle> { cup });
            return database;
        }

        /// <summary>
        /// The riddle master's room: a floor 20 units wide between walls, its entrance element (with the door the generator
        /// connects to the hub) at the left, a cup from the item library on the floor and the riddle master at the right.
        /// </summary>
        static Room RiddleRoom(ItemLibrary items)
        {
            using (EngineLoop.BuildingAssets())
            {
                Room room = HubShell("RiddleRoom", out Transform elements);
                LevelElement entrance = Element("Entrance", true);
                entrance.transform.SetParent(elements, false);
                entrance.transform.localPosition = new Vector3(-7f, 0f, 0f);
                Kit.Set(room, "m_entrance", entrance);
                // The entrance fills m_entrance and is also the single entry of the override list.
                Kit.Set(room, "m_overrideElements", new List<LevelElement> { entrance });

                // This Instantiate overload takes a world position, so x -3 equals local -3 only
                // while the shell sits at the world origin; the riddle master below is instead
                // placed with localPosition after instancing.
                Object.Instantiate(items.GetItem("Cup"), new Vector3(-3f, 0.1f, 0f), Quaternion.identity, elements);
                // The magic lamp and the magic wand lie on its floor too (Prefabs.Magic.cs).
                Object.Instantiate(items.GetItem("MagicLamp"), new Vector3(-1f, 0.1f, 0f), Quaternion.identity, elements);
                Object.Instantiate(items.GetItem("MagicWand"), new Vector3(1f, 0.1f, 0f), Quaternion.identity, elements);
                // A new riddle database asset is built each time this room is built.
                Character riddleMaster = Object.Instantiate(RiddleMasterPrefab(RiddleDatabaseAsset(items)), elements);
                // Local x 7 mirrors the entrance at -7, and y 0.05 sets him just above the floor.
                riddleMaster.transform.localPosition = new Vector3(7f, 0.05f, 0f);
                return room;
            }
        }

        /// <summary>
        /// The riddle master: an Enemy of the type RiddleMaster that starts inactive (he fights only once hurt), with his
        /// dialogue trigger around him and, before his feet, the drop area where items thrown at him land (on the item layer).
        /// </summary>
        static Character RiddleMasterPrefab(RiddleDatabase riddles)
        {
            Enemy riddleMaster = CharacterPrefab<Enemy>("RiddleMaster", CharacterTypes.Enemy, CharacterLayers.Enemy);
            CharacterStats stats = riddleMaster.Stats;
            Kit.Set(stats, "m_enemyType", CharacterStats.EnemyTypes.RiddleMaster);
            // With health 2, one point of damage, which is the activation value set below, still
            // leaves him at 1.
            Kit.Set(stats, "m_health", 2);
            Kit.Set(stats, "m_startInactive", true);
            Kit.Set(stats, "m_damageToActivate", 1);
            Kit.Set(stats, "m_movementSpeed", 1.5f);
            Kit.Set(stats, "m_attackDistance", 1f);
            // The stop distance of 0.9 sits just under the attack distance of 1.
            Kit.Set(stats, "m_stopDistance", 0.9f);
            // The staff's mask ORs the Player and NPCs layer bits, so other enemies fall outside
            // it.
            Kit.Set(stats, "m_standardWeapon", WeaponPrefab("RiddleMasterStaff", (1 << Layers.Player) | (1 << CharacterLayers.NPCs)));
            CharacterRagdoll(riddleMaster);

            // At x -2.5 the 2.5-wide box spans -3.75 to -1.25 from him; with him at room x 7 that
            // is 3.25 to 5.75, on the entrance side, and y 1 with height 2 runs it from the floor
            // to 2.
            GameObject dropObject = KitArt.Child("DropArea", riddleMaster.transform, new Vector3(-2.5f, 1f, 0f)).gameObject;
            var dropCollider = dropObject.AddComponent<BoxCollider2D>();
            dropCollider.isTrigger = true;
            dropCollider.size = new Vector2(2.5f, 2f);
            EveliusDropArea dropArea = dropObject.AddComponent<EveliusDropArea>();
            // Only objects on the Items layer count as drops.
            Kit.Set(dropArea, "m_dropLayerMask", (LayerMask)(1 << Layers.Items));
            // All three events are given empty instances rather than left null.
            dropArea.OnCorrectItemDropped = new UnityEngine.Events.UnityEvent();
            dropArea.OnWrongItemDropped = new UnityEngine.Events.UnityEvent();
            dropArea.OnPlayerEntered = new UnityEngine.Events.UnityEvent();

            GameObject talkObject = KitArt.Child("DialogueTrigger", riddleMaster.transform).gameObject;
            var talkArea = talkObject.AddComponent<BoxCollider2D>();
            talkArea.isTrigger = true;
            talkArea.size = new Vector2(3f, 2f);
            // At 3 by 2 with an offset of 1, the talk area runs from his feet up to y 2, reaching
            // 1.5 to either side.
            talkArea.offset = new Vector2(0f, 1f);
            RiddleMaster dialogue = talkObject.AddComponent<RiddleMaster>();
            // Kit.Set returns the options object it was handed, so the RiddleMaster trigger type
            // is set inline before the field is filled.
            Kit.Set(dialogue, "m_dialogueOptions", Kit.Set(new DialoguePriorityOptions(), "m_type", DialoguePriorityOptions.TriggerTypes.RiddleMaster));
            // The dialogue shares the character's own audio components instead of getting separate
            // ones.
            Kit.Set(dialogue, "m_audioComponents", riddleMaster.Components.AudioComponents);
            Kit.Set(dialogue, "m_offset", new Vector2(0f, 2.4f));
            Kit.Set(dialogue, "m_riddleDatabase", riddles);
            // This is the same drop area built above, which ties items thrown at him to this
            // dialogue.
            Kit.Set(dialogue, "m_dropArea", dropArea);
            return riddleMaster;
        }
    }
}

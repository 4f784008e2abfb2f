// The companions of Dungeon 2 to 4, which CompanionSettings hands out per segment and the generator cages in a companion
// room of the segment (the companion element of Prefabs.Characters): Grosso in Dungeon 2 (he asks for gold, and goes into
// a room of a hub he is sent into), Alva in Dungeon 3 (her ability: a potion from her pool), Sobu in Dungeon 4 (he shows
// the correct door). Each
// is a variant of the companion prefab (Prefabs.Characters.CompanionPrefab) with its own name. One candidate per segment:
// CompanionSettings.RollIndices draws nothing for a pool of one, so Dungeon 1's draws stay as they were.
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>Dungeon 2 to 4's companions in the CompanionSettings (the potions of Alva's pool are the library's).</summary>
        static void AddFurtherCompanions(CompanionSettings settings, ItemLibrary items)
        {
            // The order of this list sets the segments. The loop below pairs Grosso with
            // DungeonTwo, Alva with DungeonThree and Sobu with DungeonFour.
            var companions = new List<Character>
            {
                GrossoPrefab(),
                AlvaPrefab(items),
                CompanionVariant("Sobu", LocaDatabase.Characters.Sobu),
            };
            SegmentManager.TowerSegment segment = SegmentManager.TowerSegment.DungeonTwo;
            foreach (Character companion in companions)
            {
                // Because the increment is postfix, the current segment is assigned first and then
                // advanced. Each segment gets a single candidate, so no draw is needed.
                settings.Segments.Add(new CompanionSettings.SegmentCompanions { Segment = segment++, Candidates = new List<LocaDatabase.Characters> { companion.CharacterName } });
            }
            ((List<Character>)Kit.Get(settings, "m_characters")).AddRange(companions);
        }

        /// <summary>A further dungeon's companion rooms end in the companion's cage, as Dungeon 1's do.</summary>
        static void AddCompanionRooms(SegmentConfiguration config)
        {
            // A single weighted entry, so every companion room ends in this cage element.
            Kit.Set(config, "m_companionElements", Weighted(CompanionElement()));
        }

        /// <summary>
        /// The HubRoomChecks of a generated hub's doors, one before the outer doors on either side: as the player walks up
        /// to the doors, the first one he passes lets a companion following him speak up (its ability, at a mood it has
        /// not yet talked at), the second one a companion that still has something to say (a demand for gold). The
        /// player comes into the hub through its entrance, away from them.
        /// </summary>
        static void HubRoomChecks(Transform doors)
        {
            // There are two checks, one element width to the left of the doors and one to the
            // right.
            foreach (float x in new[] { -c_elementWidth, c_elementWidth })
            {
                // The check is centred at half the room height and is a full room height tall, so
                // it spans from floor to ceiling. It is 2 units wide.
                Transform check = KitArt.Child("HubRoomCheck", doors, new Vector3(x, c_roomHeight / 2f, 0f));
                var area = check.gameObject.AddComponent<BoxCollider2D>();
                area.isTrigger = true;
                area.size = new Vector2(2f, c_roomHeight);
                check.gameObject.AddComponent<HubRoomCheck>();
            }
        }

        /// <summary>Alva: she hands the player a potion (an anti potion or one of the two drawn from her pool).</summary>
        static Character AlvaPrefab(ItemLibrary items)
        {
            Character alva = CompanionVariant("Alva", LocaDatabase.Characters.Alva);
            // Passing true finds the trigger even when it sits on an inactive child.
            CompanionDialogueTrigger dialogue = alva.GetComponentInChildren<CompanionDialogueTrigger>(true);
            Kit.Set(dialogue, "m_potionPool", new List<WeightedElement<PickupItem>>
            {
                new WeightedElement<PickupItem>(items.GetItem("FastPotion")),
                new WeightedElement<PickupItem>(items.GetItem("TransformationPotion")),
            });
            // Where her eyes are: the potion she hands out appears there.
            using (EngineLoop.BuildingAssets())
            {
                Kit.Set(alva.Components.AudioComponents, "m_eyeTarget", KitArt.Child("EyeTarget", alva.transform, new Vector3(0.2f, 1.6f, 0f)).gameObject);
            }
            return alva;
        }

        /// <summary>Grosso, a sword for hire: he comes out of his cage sulking (Bummed) and wants gold.</summary>
        static Character GrossoPrefab()
        {
            Character grosso = CompanionVariant("Grosso", LocaDatabase.Characters.Grosso);
            // Grosso's loyalty is set to 3. The other companions keep the base prefab's value.
            Kit.Set(grosso.Stats, "m_loyality", 3);
            Kit.Set(grosso.Stats, "m_maxGold", 10);   // the coins his purse holds
            return grosso;
        }

        /// <summary>The companion prefab under another name.</summary>
        static Character CompanionVariant(string name, LocaDatabase.Characters character)
        {
            using (EngineLoop.BuildingAssets())
            {
                // Each variant is a separate clone, so renaming it and setting m_character change
                // only that clone.
                Character companion = Object.Instantiate(CompanionPrefab());
                companion.name = name;
                Kit.Set(companion, "m_character", character);
                // Returning inside the using block still disposes the BuildingAssets scope.
                return companion;
            }
        }
    }
}

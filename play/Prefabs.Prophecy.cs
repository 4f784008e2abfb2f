// The prophecy: the ProphecyLibrary asset (the helmets, armours and weapons a prophecy is drawn from; the DataManager
// draws one for a new village, the VillageManager when its debug settings reset it) and the throne guard in the castle,
// before the throne room's door: his Start (and every talk) asks VillageManager.ProphecyCheck whether the player wears
// the prophecy (helmet, armour and the weapons in his hands), which makes him king (TrackProphecy); he blocks the way
// to the throne for any other. His blocker's wall, his animator (Block, Unblock, Monster), his two lip-sync sides and
// voice pitches. Blank art.
using System.Collections.Generic;
using CrazyMinnow.SALSA;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;
using UnityEngine.Audio;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The prophecy library: its items taken from the item library (their IDs are the saved prophecy).</summary>
        public static ProphecyLibrary ProphecyLibraryAsset(ItemLibrary items)
        {
            // Builds the prophecy library from named entries in the item library, points the
            // GameManager's four prophecy fields at the same items, and places the castle's throne
            // guard. The library and the manager are filled from the same names (PeasantCap,
            // PeasantArmor, Stick and Bone). A change to the prophecy must therefore be made in
            // both methods, or the two will no longer agree.
            ProphecyLibrary library = Kit.Asset<ProphecyLibrary>("Prophecy");
            Kit.Set(library, "m_helmets", new List<PickupItem> { items.GetItem("PeasantCap") });
            Kit.Set(library, "m_armors", new List<PickupItem> { items.GetItem("PeasantArmor") });
            // Both weapons share one list here, while the manager gets them as two separate fields
            // below.
            Kit.Set(library, "m_weapons", new List<PickupItem> { items.GetItem("Stick"), items.GetItem("Bone") });
            return library;
        }

        /// <summary>What the demo's end (GameManager, at the YouDidIt door) checks the player's hands and armour against: the
        /// prophecy's helmet, armour and two weapons, from the item library.</summary>
        static void ProphecyItems(GameManager manager, ItemLibrary items)
        {
            Kit.Set(manager, "m_prophecyHelmet", items.GetItem("PeasantCap"));
            Kit.Set(manager, "m_prophecyArmor", items.GetItem("PeasantArmor"));
            Kit.Set(manager, "m_prophecyItem1", items.GetItem("Stick"));
            Kit.Set(manager, "m_prophecyItem2", items.GetItem("Bone"));
        }

        /// <summary>The throne guard standing in the castle room, right of the throne room's door (Prefabs.Guards.cs).</summary>
        public static VillageGuards ThroneGuardIn(Room castle, Vector3 localPosition)
        {
            // The guard is parented under the transform read from the castle's
            // m_levelElementParent field, so localPosition is measured from that parent and not
            // from the room itself.
            return GuardIn((Transform)Kit.Get(castle, "m_levelElementParent"), "ThroneGuard", VillageGuards.GuardTypes.ThroneGuard, localPosition, new Vector3(1f, 1f, 0f));
        }
    }
}

/*
 * Sets out what every lootable source exposes: a label, the items it must or always yields, a
 * weighted pool for the rest, and flags for how required items drop. The loot code reads these to
 * roll and check drops.
 */
using System.Collections.Generic;
using LuckyTower.Utilities;

namespace LuckyTower.Items
{
    /// <summary>
    /// Something in the tower that can be looted (a character's DropItem, the gambler, a blob, the Indiana Jones step).
    /// The LootLog keeps track of these locations to make sure that required items can still be found.
    /// </summary>
    public interface ILootLocation
    {
        /// <summary> Where this location is, for the loot log (e.g. "Gambler", "Chest in F03R02"). </summary>
        string LocationInTower { get; set; }

        /// <summary> Items that must come out of this location (one of them, or all if DropMultipleRequired). </summary>
        List<PickupItem> RequiredObjects { get; set; }

        /// <summary> Items that always come out of this location. </summary>
        List<PickupItem> AlwaysDropObjects { get; set; }

        /// <summary> The weighted pool that the loot is rolled from. </summary>
        List<WeightedElement<PickupItem>> PotentialLootObjects { get; }

        bool DropMultipleRequired { get; }

        bool ForceRequiredDrop { get; }

        /// <summary>
        /// Writable through the interface, unlike DropMultipleRequired and ForceRequiredDrop.
        /// </summary>
        bool DroppedRequired { get; set; }
    }
}

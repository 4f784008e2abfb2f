/*
 * Copies a weighted item list, keeping only entries that have an item and that the head manager,
 * if present, does not lock.
 */
using System.Collections.Generic;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;

namespace LuckyTower
{
    /// <summary>
    /// Prepares a configured weighted item list (automat stock, gambler prizes) for use in a run: drops the empty
    /// entries and the items that are still locked in Von Wanst's head (VonWanstHeadManager.IsItemLocked).
    /// The configured list (an asset) is left as it is: the result is a new list of new elements, so that callers
    /// may change weights or remove elements freely.
    /// </summary>
    public static class ItemListCurator
    {
        public static List<WeightedElement<PickupItem>> CurateItemWeightedList(List<WeightedElement<PickupItem>> items)
        {
            List<WeightedElement<PickupItem>> result = new List<WeightedElement<PickupItem>>();
            // A null list gives an empty list, not null.
            if (items == null)
            {
                return result;
            }

            // VonWanstHeadManager.Instance throws when there is no head manager (e.g. in the village), so look it up here.
            VonWanstHeadManager headManager = UnityEngine.Object.FindObjectOfType<VonWanstHeadManager>();

            foreach (WeightedElement<PickupItem> element in items)
            {
                if (element == null || element.Element == null)
                {
                    continue;
                }

                // With no head manager in the scene, nothing is treated as locked and every
                // non-empty entry is kept.
                if (headManager != null && headManager.IsItemLocked(element.Element.ItemID))
                {
                    continue;
                }

                // Only the wrapper is new; the PickupItem itself is shared with the configured
                // list, and the weight is carried over.
                result.Add(new WeightedElement<PickupItem>(element.Element, element.Weight));
            }

            return result;
        }
    }
}

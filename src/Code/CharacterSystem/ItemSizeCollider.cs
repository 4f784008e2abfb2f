/*
 * Decides per item whether this wall lets it through. A listed item always passes, and any other
 * item passes by size alone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.Items
{
    /// <summary>
    /// A wall collider that small items do not collide with (bars, grates, holes in a wall). When a character drops
    /// an item in front of such a wall, the item is only pushed back out of the wall if the wall does not ignore it.
    /// </summary>
    public class ItemSizeCollider : MonoBehaviour
    {
        #region Serialized Fields
        [SerializeField, Tooltip("Items up to this size (PickupItem.SizeSteps) pass through this wall")]
        private PickupItem.SizeSteps m_maximumIgnoredSize;

        [SerializeField, Tooltip("Items that pass through this wall whatever their size")]
        private List<PickupItem> m_ignoredItems = new List<PickupItem>();
        #endregion

        #region Methods
        /// <summary> True if the item passes through this wall (the wall is to be ignored for it). </summary>
        public bool CheckItemIgnore(PickupItem item)
        {
            // A missing item counts as blocked, so the wall is never skipped for it.
            if (item == null)
            {
                return false;
            }

            foreach (PickupItem ignored in m_ignoredItems)
            {
                // An entry matches by the same object, the same ItemID or the same ItemName, so
                // another copy of a listed item passes too. Null entries in the list are skipped.
                if (ignored != null && (ignored == item || ignored.ItemID == item.ItemID || ignored.ItemName == item.ItemName))
                {
                    return true;
                }
            }

            // The comparison is inclusive and uses the enum's underlying number. With a maximum
            // whose value is 2, an item of Size 2 passes and one of Size 3 is blocked.
            return item.Size <= (int)m_maximumIgnoredSize;
        }
        #endregion
    }
}

/*
 * The designer list of item and amount pairs stays as authored, duplicates included; only
 * ItemDictionary merges and filters it, into a new dictionary keyed by each item's ItemID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.Village
{
    /// <summary>
    /// The default stock of the pawnshop: which items it holds at the start, and how many of each.
    /// </summary>
    [CreateAssetMenu(fileName = "Pawnshop Base Items", menuName = "Lucky Tower/Village/Pawnshop Base Items", order = 0)]
    public class PawnshopBaseItems : ScriptableObject
    {
        #region Nested Types
        [Serializable]
        public class StockEntry
        {
            [SerializeField] private PickupItem m_item;
            /// <summary>
            /// New entries start at 1; an amount of 0 or less drops the entry from ItemDictionary.
            /// </summary>
            [SerializeField] private int m_amount = 1;

            public PickupItem Item { get => m_item; set => m_item = value; }
            public int Amount { get => m_amount; set => m_amount = value; }
        }
        #endregion

        #region Fields
        [SerializeField] private List<StockEntry> m_items = new List<StockEntry>();
        #endregion

        #region Properties
        /// <summary>
        /// The setter swaps the whole list; ItemDictionary reads whichever list is set at call
        /// time.
        /// </summary>
        public List<StockEntry> Items { get => m_items; set => m_items = value; }
        #endregion

        #region Public Methods
        /// <summary>
        /// A new dictionary ItemID -> amount with the base stock (a fresh copy each call, so the save data never shares it).
        /// Entries of the same item add up; entries without item or with no amount are left out.
        /// </summary>
        public Dictionary<int, int> ItemDictionary()
        {
            Dictionary<int, int> l_items = new Dictionary<int, int>();

            foreach (StockEntry entry in m_items)
            {
                // A null entry, an empty item slot or a non-positive amount is skipped, so every
                // value in the result is at least 1.
                if (entry == null || entry.Item == null || entry.Amount <= 0)
                {
                    continue;
                }

                // Two entries for an item with ItemID 7 and amounts 2 and 3 give 7 -> 5.
                if (l_items.ContainsKey(entry.Item.ItemID))
                {
                    l_items[entry.Item.ItemID] += entry.Amount;
                }
                else
                {
                    l_items.Add(entry.Item.ItemID, entry.Amount);
                }
            }

            return l_items;
        }
        #endregion
    }
}

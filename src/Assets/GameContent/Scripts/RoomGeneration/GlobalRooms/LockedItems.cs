/*
 * Holds a MessagePack-serializable list of item IDs. Add and Remove treat it as a set, so each ID
 * is stored at most once.
 */
namespace LuckyTower.RoomGeneration
{
    using MessagePack;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class used to store which items are disabled.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public class LockedItems
    {
        /// <summary>
        /// Key 0 fixes this field's slot in the MessagePack layout.
        /// </summary>
        [Key(0)]
        public List<int> GloballyLockedItems = new List<int>();

        /// <summary>
        /// Does Global List contain a specific value.
        /// </summary>
        /// <param name="value">Value to look for.</param>
        public bool Contains(int value)
        {
            if (GloballyLockedItems.Contains(value))
            {
                return true;
            }
            return false;
        }

        public void Add(int value)
        {
            if (!GloballyLockedItems.Contains(value))
            {
                GloballyLockedItems.Add(value);
            }
        }

        public void Remove(int value)
        {
            if (GloballyLockedItems.Contains(value))
            {
                GloballyLockedItems.Remove(value);
            }
        }

        /// <summary>
        /// Replaces the list reference with the caller's list. Later Add and Remove calls edit that
        /// same list, and any duplicates it already holds are kept.
        /// </summary>
        public void SetValues(List<int> values)
        {
            GloballyLockedItems = values;
        }
    }
}

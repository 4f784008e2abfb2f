/*
 * Keeps per-run loot odds for every library item. ResetLoot rebuilds the Loot list from the item
 * library, copies each item's tuning into its Loot through Reset, and collects items with a
 * positive LatestLootAfter into ItemsToFind. Probability and the three category LatestFind values
 * are stored as offsets from their configured bases, so callers read and write totals while a
 * reset only has to zero the offset. A Loot's segment is rolled on first read and then cached.
 */
using LuckyTower.CharacterSystem;
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.Items
{
    [System.Serializable]
    public class Loot
    {
        [SerializeField]
        private string m_name;

        [SerializeField]
        private PickupItem m_item;

        [SerializeField]
        private float m_probabilityIncrement;

        [SerializeField]
        private float m_startProbability;

        [SerializeField]
        private int m_maximumAmountInGame;

        [SerializeField]
        private int m_latestLootAfter;

        [SerializeField]
        [Range(0, 5)]
        private Vector2 m_segmentToLootFromRange;

        /// <summary>
        /// Offset added to m_startProbability; zero means Probability equals the start value.
        /// </summary>
        private float m_probability;

        /// <summary>
        /// Zero means not rolled yet, and SegmentToLootFrom rolls and caches a segment on its first
        /// read.
        /// </summary>
        private int m_segmentToLootFrom;

        public string Name { get => m_name; set => m_name = value; }
        public PickupItem Item => m_item;
        public float ProbabilityIncrement => m_probabilityIncrement;
        public float StartProbability { get => m_startProbability; set => m_startProbability = value; }
        /// <summary>
        /// The setter stores the difference from the start: with a start of 0.2, setting 0.5 keeps
        /// 0.3, so reads give 0.5 until StartProbability changes.
        /// </summary>
        public float Probability { get => m_startProbability + m_probability; set => m_probability = value - m_startProbability; }
        public int MaximumAmountInGame => m_maximumAmountInGame;
        public int LatestLootAfter { get => m_latestLootAfter; set => m_latestLootAfter = value; }
        /// <summary>
        /// A stored 0 triggers a roll, so the first read fixes the segment for later reads until it
        /// is set again.
        /// </summary>
        public int SegmentToLootFrom { get => (m_segmentToLootFrom == 0) ? GetRandomSegment() : m_segmentToLootFrom; set => m_segmentToLootFrom = value; }
        public ILootLocation IgnoredLootLocation { get; set; }
        public int PotentialDropLocations { get; set; } = 0;

        public bool GuaranteedThisSegment { get; set; }



        /// <summary>
        /// Reset later overwrites the name and the latest-loot value set here with the item's own
        /// settings.
        /// </summary>
        public Loot(string itemName, PickupItem item, int latestLoot)
        {
            m_name = itemName;
            m_item = item;
            m_latestLootAfter = latestLoot;
        }

        /// <summary>
        /// Reads every tuning value from m_item, so the item must be set; clearing the offset makes
        /// Probability equal the item's start probability.
        /// </summary>
        public void Reset()
        {
            m_name = m_item.ItemName;
            m_startProbability = m_item.StartPorbability;
            m_probabilityIncrement = m_item.ProbabilityIncrement;
            m_maximumAmountInGame = m_item.MaximumAmountLooted;
            m_latestLootAfter = m_item.LatestLootAfter;
            m_probability = 0;
        }

        private int GetRandomSegment()
        {
            int castleSegment = 0;
            // With both range ends at or below zero the roll covers the whole tower: the int
            // Random.Range excludes its upper bound, so the result is 1 to DungeonConfigCount + 5.
            if (m_segmentToLootFromRange.x <= 0 && m_segmentToLootFromRange.y <= 0)
            {
                castleSegment = Random.Range(1, SegmentManager.Instance.DungeonConfigCount + 6); //castle has 5 segments
            }
            else
            {
                // A range with equal ends can only give that one segment, so the loot is flagged
                // as guaranteed there.
                if (m_segmentToLootFromRange.x == m_segmentToLootFromRange.y)
                {
                    GuaranteedThisSegment = true;
                }
                // Adding 1 makes the upper end inclusive, so a range of (2,4) rolls 2, 3 or 4; the
                // clamp then keeps the result within 1 to DungeonConfigCount.
                castleSegment = Mathf.Clamp(Random.Range((int)m_segmentToLootFromRange.x, (int)m_segmentToLootFromRange.y + 1), 1, SegmentManager.Instance.DungeonConfigCount);
            }
            m_segmentToLootFrom = castleSegment;
            return castleSegment;
        }
    }

    [CreateAssetMenu(fileName = "Loot Settings", menuName = "Lucky Tower/Items/LootSettings", order = 2)]
    public class LootSettings : ScriptableObject
    {
        [HideInInspector]
        public List<Loot> LootItems = new();

        [SerializeField]
        private float m_weaponIncrement;

        [SerializeField]
        private float m_armorIncrement;

        [SerializeField]
        private float m_helmetIncrement;

        [Header("If latest find is 0 or below, the category isn't taken into consideration")]
        [SerializeField]
        private int m_weaponLatestFind;

        [SerializeField]
        private int m_armorLatestFind;

        [SerializeField]
        private int m_helmetLatestFind;

        private int m_weaponLatestFindCurrent;

        private bool m_useWeaponLatestFind;

        private int m_armorLatestFindCurrent;

        private bool m_useArmorLatestFind;

        private int m_helmetLatestFindCurrent;

        private bool m_useHelmetLatestFind;

        public float WeaponIncrement => m_weaponIncrement;

        public float ArmorIncrement => m_armorIncrement;

        public float HelmetIncrement => m_helmetIncrement;

        /// <summary>
        /// Same offset scheme as Loot.Probability: the setter stores the value minus the configured
        /// base, and ResetLoot zeroing the offset restores the base.
        /// </summary>
        public int WeaponLatestFind { get => m_weaponLatestFind + m_weaponLatestFindCurrent; set => m_weaponLatestFindCurrent = value - m_weaponLatestFind; }

        public bool UseWeaponLatestFind { get => m_useWeaponLatestFind; set => m_useWeaponLatestFind = value; }

        public int ArmorLatestFind { get => m_armorLatestFind + m_armorLatestFindCurrent; set => m_armorLatestFindCurrent = value - m_armorLatestFind; }

        public bool UseArmorLatestFind { get => m_useArmorLatestFind; set => m_useArmorLatestFind = value; }

        public int HelmetLatestFind { get => m_helmetLatestFind + m_helmetLatestFindCurrent; set => m_helmetLatestFindCurrent = value - m_helmetLatestFind; }

        public bool UseHelmetLatestFind { get => m_useHelmetLatestFind; set => m_useHelmetLatestFind = value; }

        /// <summary>
        /// The subset of LootItems whose LatestLootAfter is positive, refilled by ResetLoot.
        /// </summary>
        [HideInInspector]
        public List<Loot> ItemsToFind = new();

        public void ResetLoot()
        {
            LootItems.Clear();
            ItemsToFind.Clear();
            foreach (var item in GameManager.Instance.ItemLibrary.ItemList)
            {
                LootItems.Add(new Loot(item.ItemName, item, item.LatestLootAfter));
            }

            foreach (Loot item in LootItems)
            {
                // Reset runs before the filter, so the check sees the settings just reloaded from
                // the item.
                item.Reset();
                if (item.LatestLootAfter > 0)
                    ItemsToFind.Add(item);
            }

            // The offset is cleared before the flag is computed, so the flag reflects the
            // configured value alone; per the header, 0 or below turns the category off.
            m_weaponLatestFindCurrent = 0;
            m_useWeaponLatestFind = WeaponLatestFind > 0;

            m_armorLatestFindCurrent = 0;
            m_useArmorLatestFind = ArmorLatestFind > 0;

            m_helmetLatestFindCurrent = 0;
            m_useHelmetLatestFind = HelmetLatestFind > 0;

            Debug.Log($"Set use weapon category: {UseWeaponLatestFind}/{WeaponLatestFind}, armor category: {UseArmorLatestFind}/{ArmorLatestFind}, helmet category: {UseHelmetLatestFind}/{HelmetLatestFind}");
            // Cleared here so it starts false again after every loot reset.
            DropItem.DroppedExtraGoldSack = false;
        }
    }
}

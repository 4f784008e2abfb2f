/*
 * Holds a player's equipped items, hair style, gold sack flag, gold and teeth as plain data for
 * MessagePack. With string keys enabled, each public property is written under its own name.
 * Nothing here checks its values; callers read and write the fields directly through the
 * properties.
 */
using MessagePack;
using System.Collections.Generic;
using UnityEngine;
using LuckyTower.Village;

namespace LuckyTower.CharacterSystem
{
    [MessagePackObject(true)]
    public class PlayerInventory
    {
        ItemData m_mainData;
        ItemData m_secondData;
        ItemData m_armorData;
        ItemData m_helmetData;

        /// <summary>
        /// Starts at -1 instead of 0 until a style is assigned.
        /// </summary>
        int m_hairStyle = -1;
        bool m_goldSack;
        int m_gold;

        /// <summary>
        /// Both lists start empty so a new inventory never hands out null lists, but the setters
        /// can still replace them with null.
        /// </summary>
        List<WanstTooth> m_teeth = new List<WanstTooth>();
        List<int> m_status = new List<int>();

        public ItemData MainData { get => m_mainData; set => m_mainData = value; }
        public ItemData SecondData { get => m_secondData; set => m_secondData = value; }
        public ItemData ArmorData { get => m_armorData; set => m_armorData = value; }
        public ItemData HelmetData { get => m_helmetData; set => m_helmetData = value; }
        public int HairStyle { get => m_hairStyle; set => m_hairStyle = value; }
        public bool GoldSack { get => m_goldSack; set => m_goldSack = value; }
        public int Gold { get => m_gold; set => m_gold = value; }
        public List<WanstTooth> Teeth { get => m_teeth; set => m_teeth = value; }
        public List<int> Status { get => m_status; set => m_status = value; }
    }
}

/*
 * Plain serializable data with no behaviour, edited inline wherever it is listed: LowerLayer is
 * the only number stored, both ends are Transforms, and OneWay is just a flag kept here.
 */
using System;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    /// <summary>
    /// A stair of the lab HUB between two layers: the waypoint at its upper end, the waypoint at its lower end and the
    /// layer of the lower end. A one-way stair can only be walked down.
    /// </summary>
    [Serializable]
    public class LabStair
    {
        #region Fields
        [SerializeField] private int m_lowerLayer;
        [SerializeField] private Transform m_lowerTarget;
        [SerializeField] private Transform m_upperTarget;
        /// <summary>
        /// Stored only; nothing here stops the stair being walked up.
        /// </summary>
        [SerializeField] private bool m_oneWay;
        #endregion

        #region Properties
        public int LowerLayer { get => m_lowerLayer; set => m_lowerLayer = value; }
        public Transform LowerTarget { get => m_lowerTarget; set => m_lowerTarget = value; }
        public Transform UpperTarget { get => m_upperTarget; set => m_upperTarget = value; }
        public bool OneWay { get => m_oneWay; set => m_oneWay = value; }
        #endregion
    }
}

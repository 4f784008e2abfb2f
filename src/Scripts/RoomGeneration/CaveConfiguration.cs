/*
 * Unity asset, made from the editor menu, that holds the inputs for cave generation: a segment
 * configuration, room and cluster counts, per-cluster quotas and weighted transit rooms, each
 * behind a get/set property.
 */
using System.Collections.Generic;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    [CreateAssetMenu(fileName = "Cave Configuration", menuName = "Lucky Tower/Cave Configuration")]
    public class CaveConfiguration : ScriptableObject
    {
        [Header("Base Settings")]
        [SerializeField] private SegmentConfiguration m_caveConfig;
        /// <summary>
        /// The inspector clamps rooms to 7 or more and clusters to 1 or more, and the defaults are
        /// 7 and 3.
        /// </summary>
        [SerializeField, Min(7)] private int m_roomCount = 7;
        [SerializeField, Min(1)] private int m_clusterCount = 3;
        [SerializeField] List<WeightedElement<Room>> m_transitRooms = new List<WeightedElement<Room>>();
        /// <summary>
        /// These quotas have no Min attribute, so zero or negative values can be entered.
        /// </summary>
        [SerializeField] private int m_totalUniqueRooms = 4;
        [SerializeField] private int m_minUniquePerCluster = 1;
        [SerializeField] private int m_deadEndPerCluster = 1;

        /// <summary>
        /// Setters write the fields directly, which bypasses the inspector minimums.
        /// </summary>
        public SegmentConfiguration CaveConfig { get => m_caveConfig; set => m_caveConfig = value; }
        public int RoomCount { get => m_roomCount; set => m_roomCount = value; }
        public int ClusterCount { get => m_clusterCount; set => m_clusterCount = value; }
        public int TotalUniqueRooms { get => m_totalUniqueRooms; set => m_totalUniqueRooms = value; }
        public int MinUniquePerCluster { get => m_minUniquePerCluster; set => m_minUniquePerCluster = value; }
        public int DeadEndPerCluster { get => m_deadEndPerCluster; set => m_deadEndPerCluster = value; }
        public List<WeightedElement<Room>> TransitRooms { get => m_transitRooms; set => m_transitRooms = value; }
    }
}

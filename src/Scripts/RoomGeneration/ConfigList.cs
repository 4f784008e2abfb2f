/*
 * Unity asset that wraps a single serialized list of weighted segment configurations.
 */
using System.Collections.Generic;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    [CreateAssetMenu(fileName = "Segment Config List", menuName = "Lucky Tower/Segment Config List")]
    public class ConfigList : ScriptableObject
    {
        [SerializeField] private List<WeightedElement<SegmentConfiguration>> m_configs;

        /// <summary>
        /// The property is read-only but returns the list itself, so editing its contents changes
        /// the asset.
        /// </summary>
        public List<WeightedElement<SegmentConfiguration>> Configs => m_configs;
    }
}

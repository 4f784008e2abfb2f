/*
 * Asset holding the weighted pickup items an automat can offer; Items returns the list itself, so
 * edits through it change the asset.
 */
using System.Collections.Generic;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    [CreateAssetMenu(fileName = "AutomatLibrary", menuName = "Lucky Tower/Libraries/Automat Library")]
    public class AutomatLibrary : ScriptableObject
    {
        [SerializeField] private List<WeightedElement<PickupItem>> m_items;

        public List<WeightedElement<PickupItem>> Items { get => m_items; }
    }
}

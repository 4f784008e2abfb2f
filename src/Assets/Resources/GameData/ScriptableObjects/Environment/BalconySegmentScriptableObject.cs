/*
 * A configuration asset for balcony segments: a floor range that the slider limits to 1 through 5,
 * and weighted lists of spots for windows and for doors.
 */
using System.Collections.Generic;
using LuckyTower.Utilities;
using UnityEngine;

[CreateAssetMenu(fileName = "Balcony Segment Configuration", menuName = "Lucky Tower/Balcony Configuration", order = 0)]
public class BalconySegmentConfiguration : ScriptableObject
{
    [SerializeField, MinMaxSlider(1, 5)] private Vector2Int m_floorRange;
    [SerializeField] private List<WeightedElement<BalconySpot>> m_windowSlots;
    [SerializeField] private List<WeightedElement<BalconySpot>> m_doorSlots;
    
    /// <summary>
    /// Has no SerializeField, so Unity does not save it with the asset; it only holds a value
    /// assigned at run time.
    /// </summary>
    private int m_floorCount;

    public Vector2Int FloorRange { get => m_floorRange;
        set => m_floorRange = value;
    }

    public int FloorCount { get => m_floorCount;
        set => m_floorCount = value;
    }

    public List<WeightedElement<BalconySpot>> WindowSlots { get => m_windowSlots;
        set => m_windowSlots = value;
    }

    public List<WeightedElement<BalconySpot>> DoorSlots { get => m_doorSlots;
        set => m_doorSlots = value;
    }
    
    
    
    
}

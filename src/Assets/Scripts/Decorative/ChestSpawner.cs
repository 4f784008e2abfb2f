/*
 * Acts as a one-shot placeholder that replaces itself with a chest on Start. It reads the segment
 * of its room from the level element, picks that segment's weighted chest list, and takes either
 * the entry with the highest gold value or a weighted random entry. The chosen prefab is created
 * at the spawner's position, rotation and parent, registered as room loot, and the spawner then
 * destroys itself.
 */
using LuckyTower;
using LuckyTower.Utilities;
using System.Collections.Generic;
using UnityEngine;

public class ChestSpawner : MonoBehaviour
{
    public List<WeightedElement<GameObject>> TopOfTowerChests { get => m_topOfTowerChests; set => m_topOfTowerChests = value; }
    public List<WeightedElement<GameObject>> SegmentOneChests { get => m_segmentOneChests; set => m_segmentOneChests = value; }
    public List<WeightedElement<GameObject>> SegmentTwoChests { get => m_segmentTwoChests; set => m_segmentTwoChests = value; }
    public List<WeightedElement<GameObject>> SegmentThreeChests { get => m_segmentThreeChests; set => m_segmentThreeChests = value; }
    public List<WeightedElement<GameObject>> SegmentFourChests { get => m_segmentFourChests; set => m_segmentFourChests = value; }

    /// <summary>
    /// When left empty, the segment falls back to 1 and the spawned chest is not added to any loot
    /// list.
    /// </summary>
    [SerializeField] private LuckyTower.RoomGeneration.LevelElement m_levelElement;

    /// <summary>
    /// True picks the entry with the highest GoldValue; false draws a weighted random entry from
    /// the same list.
    /// </summary>
    [SerializeField] private bool m_bestAvailableChest;

    [SerializeField] private List<WeightedElement<GameObject>> m_topOfTowerChests = new();
    [SerializeField] private List<WeightedElement<GameObject>> m_segmentOneChests = new();
    [SerializeField] private List<WeightedElement<GameObject>> m_segmentTwoChests = new();
    [SerializeField] private List<WeightedElement<GameObject>> m_segmentThreeChests = new();
    [SerializeField] private List<WeightedElement<GameObject>> m_segmentFourChests = new();

    /// <summary>
    /// The public properties hand out these same list instances, so clearing here also empties any
    /// list read through them.
    /// </summary>
    public void ClearChestLists()
    {
        m_topOfTowerChests.Clear();
        m_segmentOneChests.Clear();
        m_segmentTwoChests.Clear();
        m_segmentThreeChests.Clear();
        m_segmentFourChests.Clear();
    }

    public void Initialize()
    {
        // Default of 1 matches the fallback arm of DetermineCorrectChests, so a spawner with no
        // level element uses the segment-one list.
        var segment = 1;
        if (m_levelElement != null)
        {
            segment = m_levelElement.Room.SegmentID;
        }

        GameObject chest;
        if (m_bestAvailableChest)
        {
            chest = DetermineBestChest(DetermineCorrectChests(segment));
        }
        else
        {
            chest = WeightedElement<GameObject>.GetRandomElement(DetermineCorrectChests(segment), false);
        }

        var chestInstance = Instantiate(chest, transform.position, transform.rotation);
        // SetParent keeps the world position, and because the chest now shares the spawner's
        // parent, copying the local scale gives both the same size.
        chestInstance.transform.SetParent(transform.parent);
        chestInstance.transform.localScale = transform.localScale;

        if (m_levelElement != null)
        {
            m_levelElement.Loot.Add(chestInstance.GetComponent<PickupItem>());
        }

        // Destroy takes effect at the end of the frame, so the placeholder is gone after its one
        // spawn.
        Destroy(gameObject);
    }

    private void Start()
    {
        Initialize();
    }

    /// <summary>
    /// 0 is the top of the tower and 1 to 4 are the segments; any other value, for example 7 or -1,
    /// uses the segment-one list.
    /// </summary>
    private List<WeightedElement<GameObject>> DetermineCorrectChests(int segment) => segment switch
    {
        0 => m_topOfTowerChests,
        1 => m_segmentOneChests,
        2 => m_segmentTwoChests,
        3 => m_segmentThreeChests,
        4 => m_segmentFourChests,
        _ => m_segmentOneChests
    };

    /// <summary>
    /// Search for the highest gold value item in a chest list and return it
    /// </summary>
    private GameObject DetermineBestChest(List<WeightedElement<GameObject>> chests)
    {
        // For entries with gold 5 at weight 0, 3 at weight 2 and 8 at weight 1, the first is
        // skipped, 3 is taken, then 8 replaces it; on a tie the earlier entry stays.
        GameObject goldItem = null;

        foreach (var possibleItem in chests)
        {
            if (possibleItem.Element != null)
            {
                if (possibleItem.Weight > 0 && possibleItem.Element.TryGetComponent(out PickupItem item))
                {
                    if (goldItem == null || item.GoldValue > goldItem.GetComponent<PickupItem>().GoldValue)
                    {
                        goldItem = possibleItem.Element;
                    }
                }
            }
        }

        return goldItem;
    }
}

/*
 * Fills a treasure room once at Start. Coin piles with random values and non-repeating gold items
 * are scattered along the line between the two coin markers, and chests along the line between the
 * two item markers. All spawns go under m_parent, and m_isInstantiated stops a second call from
 * spawning again.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using LuckyTower.Items;
using LuckyTower.Utilities;

/// <summary>
/// This script is attached to the treasure chest in the special room. It spawns a variable amount of the 
/// prefabs assigned to it at the spawnpoints that are attributed to it.
/// </summary>
public class SpawnTreasure : MonoBehaviour
{
    [SerializeField]
    private PickupItem m_coin;
    [SerializeField]
    private List<WeightedElement<PickupItem>> m_goldItems;
    [SerializeField]
    private List<WeightedElement<PickupItem>> m_goldChests;

    [SerializeField]
    private Transform m_coinPosition1;
    [SerializeField]
    private Transform m_coinPosition2;
    [SerializeField]
    private Transform m_itemPosition1;
    [SerializeField]
    private Transform m_itemPosition2;


    [Tooltip("Determines a minimum and maximum amount of stacks of gold that is spawned.")]
    [SerializeField, MinMaxSlider(0,50)]
    Vector2Int m_goldPileRange = new Vector2Int(20,30);
    [Tooltip("Determines a minimum and maximum amount of gold in each pile.")]
    [SerializeField, MinMaxSlider(0, 100)]
    Vector2Int m_goldPerPileRange = new Vector2Int(20, 80);
    [Tooltip("Determines a minimum and maximum amount of gold prizes spawned.")]
    [SerializeField, MinMaxSlider(0, 3)]
    Vector2Int m_goldItemRange = new Vector2Int(1,1);
    [Tooltip("Determines a minimum and maximum amount of chests spawned.")]
    [SerializeField, MinMaxSlider(0, 10)]
    Vector2Int m_goldChestRange = new Vector2Int(1, 1);

    [SerializeField]
    private Transform m_parent;

    private bool m_isInstantiated = false;

    private List<string> m_usedGoldItems = new List<string>();

    void Start()
    {
        InstantiatePrefabsRandomly();
    }

    /// <summary>
    /// Handles all the random placement of the treasure. Only runs once.
    /// </summary>
    private void InstantiatePrefabsRandomly()
    {
        if (m_isInstantiated)
        {
            return;
        }
        // Both ends are inclusive, so the defaults give 20 to 30 piles.
        int numCoinPiles = Random.Range(m_goldPileRange.x, m_goldPileRange.y + 1);
        for (int i = 0; i < numCoinPiles; i++)
        {
            // Only x is random; y and z come from the first marker, so the markers set the span,
            // not the height.
            float spawnPosX = Random.Range(m_coinPosition1.position.x, m_coinPosition2.position.x);
            Vector3 spawnPosition = new Vector3(spawnPosX, m_coinPosition1.position.y, m_coinPosition1.position.z);
            CoinSpecialItem coinObj = Instantiate(m_coin, spawnPosition, Quaternion.identity, m_parent).GetComponentInChildren<CoinSpecialItem>();
            coinObj.InitializeSpecialItem();
            // The value is assigned after InitializeSpecialItem; the integer Random.Range excludes
            // its maximum, so the defaults give 20 to 79.
            coinObj.CurrentValue = Random.Range(m_goldPerPileRange.x, m_goldPerPileRange.y);
        }

        int numGoldItems = Random.Range(m_goldItemRange.x, m_goldItemRange.y + 1);
        for (int i = 0; i < numGoldItems; i++)
        {
            // Gold items share the coin line rather than using the item markers.
            float spawnPosX = Random.Range(m_coinPosition1.position.x, m_coinPosition2.position.x);
            Vector3 spawnPosition = new Vector3(spawnPosX, m_coinPosition1.position.y, m_coinPosition1.position.z);
            Instantiate(GetRandomUnusedGoldItem(), spawnPosition, Quaternion.identity, m_parent);
        }

        int numChest = Random.Range(m_goldChestRange.x, m_goldChestRange.y + 1);
        for (int i = 0; i < numChest; i++)
        {
            float spawnPosX = Random.Range(m_itemPosition1.position.x, m_itemPosition2.position.x);
            Vector3 spawnPosition = new Vector3(spawnPosX, m_itemPosition1.position.y, m_itemPosition1.position.z);
            // Chests are drawn independently of each other and may repeat.
            Instantiate(WeightedElement<PickupItem>.GetRandomElement(m_goldChests), spawnPosition, Quaternion.identity, m_parent);
        }

        m_isInstantiated = true;
    }

    /// <summary>
    /// Rerolls by recursion while the drawn name is already used and fewer names are recorded than
    /// there are list entries; once that count is reached, repeats are allowed. For example, with
    /// two gold items and three requests, the third draw is returned whatever it is.
    /// </summary>
    PickupItem GetRandomUnusedGoldItem()
    {
        PickupItem returnValue = WeightedElement<PickupItem>.GetRandomElement(m_goldItems);
        if (m_usedGoldItems.Contains(returnValue.ItemName) && m_usedGoldItems.Count < m_goldItems.Count)
        {
            return GetRandomUnusedGoldItem();
        }
        m_usedGoldItems.Add(returnValue.ItemName);
        return returnValue;
    }
}

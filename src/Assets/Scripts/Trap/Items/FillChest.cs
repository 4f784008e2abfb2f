/*
 * Tracks how full a chest is against limits on item count, total size and total weight.
 * FillChestWith accepts an item only if ChestHasSpace allows it, then raises ItemFill and hides
 * the item. Once any limit is reached exactly, it raises ChestFull and starts the counts over.
 * Disabling the object also clears the counts.
 */
using UnityEngine;
using UnityEngine.Events;
using LuckyTower;

public class FillChest : MonoBehaviour
{
    [SerializeField] private int m_maximumItems = 3;
    [SerializeField] private int m_maximumSize = 5;
    [SerializeField] private int m_maximumWeight = 9;

    private int m_currentItemCount; 
    private int m_currentItemSize; 
    private int m_currentItemWeight; 
    private int m_currentGoldCount;

    public UnityEvent<GameObject> ItemFill;
    public UnityEvent ChestFull;

    private void OnDisable()
    {
        ResetCurrentCounters();
    }

    public void FillChestWith(PickupItem item)
    {
        if (ChestHasSpace(item))
        {
            // Items with neither weight nor size do not count toward the item limit.
            if (item.Weight > 0 || item.Size > 0)
                m_currentItemCount++;

            m_currentItemWeight += item.Weight;
            m_currentItemSize += item.Size;
            ItemFill?.Invoke(item.gameObject);
            item.gameObject.SetActive(false);

            // Limits can only be reached by equality, since ChestHasSpace rejects anything that
            // would exceed them.
            bool maxWeight = m_currentItemWeight == m_maximumWeight;

            bool maxSize = m_currentItemSize == m_maximumSize;

            bool maxItems = m_currentItemCount == m_maximumItems;

            if (maxItems || maxWeight || maxSize)
            {
                m_currentItemCount = 0;
                m_currentItemSize = 0; 
                m_currentItemWeight = 0;
                m_currentGoldCount = 0;
                ChestFull?.Invoke();
            }
        }
    }

    private bool ChestHasSpace(PickupItem pickupItem)
    {
        // one point of weight added for every 5 gold
        if (pickupItem.tag == "Coin")
            m_currentItemWeight += ++m_currentGoldCount % 5 == 0 ? 1 : 0;

        return m_currentItemCount < m_maximumItems
            && pickupItem.Weight + m_currentItemWeight <= m_maximumWeight
            && pickupItem.Size + m_currentItemSize <= m_maximumSize;
    }

    private bool ChestHasSpace(GameObject objectToAdd)
    {
        PickupItem pickupItem = objectToAdd.GetComponent<PickupItem>();

        if (pickupItem == null)
            return false;

        return ChestHasSpace(pickupItem);
    }

    private void ResetCurrentCounters()
    {
        m_currentItemCount = 0;
        m_currentItemSize = 0;
        m_currentItemWeight = 0;
        m_currentGoldCount = 0;
    }
}

/*
 * Shows which pawnshop items are unlocked. Every display slot is first reset to its placeholder.
 * Then each pawnshop entry with a value above zero switches on the slot whose unlockable object's
 * name equals the item's library name. The display is rebuilt at Start and again each time the
 * player leaves the room.
 */
using LuckyTower;
using LuckyTower.RoomGeneration;
using System.Collections.Generic;
using UnityEngine;

public class PawnshopDisplayItems : MonoBehaviour
{
    [SerializeField] private List<ItemSpot> m_displayItems;
    [SerializeField] private Room m_room;

    private void Start()
    {
        UpdateDisplayItems();

        m_room.OnPlayerExits += () => 
        { 
            UpdateDisplayItems();
        };
    }

    private void UpdateDisplayItems()
    {
        foreach (var item in m_displayItems)
        {
            // Resetting first means an item whose value dropped to zero is hidden again on the
            // next refresh.
            item.UnlockableItem.SetActive(false);

            if (item.PlaceholderItem != null)
            {
                item.PlaceholderItem.SetActive(true);
            }
        }

        foreach (var item in DataManager.Instance.VillageData.PawnshopItems)
        {
            if (item.Value > 0)
            {
                foreach (var slot in m_displayItems)
                {
                    // Matching is by exact GameObject name, so every slot named like the item is
                    // shown and a renamed object never matches.
                    if (slot.UnlockableItem.name == GameManager.Instance.ItemLibrary.GetItem(item.Key).ItemName)
                    {
                        slot.UnlockableItem.SetActive(true);

                        if (slot.PlaceholderItem != null)
                        {
                            slot.PlaceholderItem.SetActive(false);
                        }
                    }
                }
            }
        }
    }

    [System.Serializable]
    private struct ItemSpot
    {
        [SerializeField] private GameObject m_unlockableItem;
        [SerializeField] private GameObject m_placeholderItem;

        public GameObject UnlockableItem => m_unlockableItem;

        public GameObject PlaceholderItem => m_placeholderItem;
    }
}

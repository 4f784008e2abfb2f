/*
 * Tracks the colliders of pickup items touching this object. On first contact it moves each item's
 * sorting group according to m_renderItems. Behind moves BeforePlayer items to Interactables,
 * Before moves NPC or Interactables items to BeforePlayer, and Standard leaves them unchanged. The
 * sorting order is kept.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower.CharacterSystem;

namespace LuckyTower.Items
{
    public class ItemDetector : MonoBehaviour
    {
        public enum ItemRenderSwitch { Standard, Before, Behind }
        [SerializeField]
        private ItemRenderSwitch m_renderItems;

        [HideInInspector]
        public List<Collider2D> ItemsDetected = new List<Collider2D>();
        private PickupItem item;

        private void OnCollisionEnter2D(Collision2D collision)
        {
            item = collision.gameObject.GetComponent<PickupItem>();

            // The Contains check keeps each collider in the list once and stops a repeated contact
            // from re-sorting the item.
            if (item != null && !ItemsDetected.Contains(collision.collider))
            {
                if (m_renderItems == ItemRenderSwitch.Behind)
                {
                    if (item.SortingGroup.sortingLayerName == "BeforePlayer")
                    {
                        Player.CurrentPlayer.Utilities.AssignSortingLayer(item.SortingGroup, "Interactables", item.SortingGroup.sortingOrder);
                    }
                }
                else if (m_renderItems == ItemRenderSwitch.Before)
                {
                    if (item.SortingGroup.sortingLayerName == "NPC" || item.SortingGroup.sortingLayerName == "Interactables")
                    {
                        Player.CurrentPlayer.Utilities.AssignSortingLayer(item.SortingGroup, "BeforePlayer", item.SortingGroup.sortingOrder);
                    }
                }

                ItemsDetected.Add(collision.collider);
            }
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            // Exit only stops tracking; the sorting layer chosen on entry is not restored.
            item = collision.gameObject.GetComponent<PickupItem>();

            if (item != null && ItemsDetected.Contains(collision.collider))
            {
                ItemsDetected.Remove(collision.collider);
            }
        }
    }
}

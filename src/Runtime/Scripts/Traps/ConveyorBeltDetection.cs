/*
 * Watches a trigger beside a conveyor belt. Items that enter it keep their velocity when made
 * kinematic. Characters that enter or leave are registered with, or removed from, the belt's
 * ConveyorBeltManager by instance ID.
 */
using UnityEngine;
using LuckyTower.CharacterSystem;
using LuckyTower;

public class ConveyorBeltDetection : MonoBehaviour
{
    private ConveyorBeltManager m_conveyorBeltManager;

    private ConveyorBeltMovement m_conveyorBelt;
    private LayerMask m_characterMask;
    private LayerMask m_itemLayerMask;

    /// <summary>
    /// The belt is found among the parent's children, and it supplies both layer masks.
    /// </summary>
    private void Start()
    {
        m_conveyorBelt = transform.parent.GetComponentInChildren<ConveyorBeltMovement>();
        m_itemLayerMask = m_conveyorBelt.ItemMask;
        m_characterMask = m_conveyorBelt.CharacterMask;
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        //items
        if (UtilityFunctions.LayerInMask(m_itemLayerMask, collider.gameObject.layer))
        {
            collider.GetComponent<PickupItem>().IgnoreVelocityResetOnKinematic = true;
        }

        //characters
        if (UtilityFunctions.LayerInMask(m_characterMask, collider.gameObject.layer) && collider.TryGetComponent<Character>(out Character inputCharacter))
        {
            // The manager is fetched on first use, because ConveyorBeltMovement assigns it in its
            // own Start. Belts without a manager skip registration.
            if (!m_conveyorBeltManager)
            {
                m_conveyorBeltManager = m_conveyorBelt.ConveyorBeltManager;
            }
            if (m_conveyorBeltManager)
            {
                m_conveyorBeltManager.AddCharacterToList(inputCharacter, collider.gameObject.GetInstanceID());
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        if (UtilityFunctions.LayerInMask(m_itemLayerMask, collider.gameObject.layer))
        {
            PickupItem item = collider.gameObject.GetComponent<PickupItem>();
            Collider2D itemCollider = item.GetCurrentGround();
            // The flag is cleared only when the item has moved onto ground not tagged
            // ConveyorBelt. An item passing onto another belt keeps it, and so does an item with
            // no ground.
            if (itemCollider != null && itemCollider.gameObject.tag != "ConveyorBelt")
            {
                item.IgnoreVelocityResetOnKinematic = false;
                return;
            }
        }
        else if (UtilityFunctions.LayerInMask(m_characterMask, collider.gameObject.layer) && m_conveyorBeltManager && collider.TryGetComponent<Character>(out Character inputCharacter))
        {
            m_conveyorBeltManager.DeleteCharacterFromList(collider.gameObject.GetInstanceID());
        }
    }
}

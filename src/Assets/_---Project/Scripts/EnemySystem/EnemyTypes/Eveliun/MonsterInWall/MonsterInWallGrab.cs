/*
 * Keeps the list of objects inside the monster's grab zone and fires the inspector event when a
 * new one enters. An object counts if its layer is in m_itemMask and it is on the "Items" layer or
 * is a dead character that isn't the player. Each PickupItem also gets a one-shot handler that
 * stops the monster's grab when that same item is picked up. Objects leave the list when they
 * exit; MonsterInWall reads the list and removes items it destroys.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MonsterInWallGrab : MonoBehaviour
{
    [SerializeField] LayerMask m_itemMask;
    [SerializeField] BoxCollider2D m_boxCollider2D;

    [SerializeField] UnityEvent m_onTriggerEnter2D;

    [SerializeField] private MonsterInWall m_monsterInWall;

    private bool m_isItemInCollider;
    private Character m_character;
    /// <summary>
    /// Order matters: MonsterInWall always targets index 0, the earliest entry still present.
    /// </summary>
    private List<GameObject> m_itemsToGrab = new List<GameObject>();

    public bool IsItemInCollider { get => m_isItemInCollider; set => m_isItemInCollider = value; }
    public List<GameObject> ItemsToGrab { get => m_itemsToGrab; set => m_itemsToGrab = value; }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (UtilityFunctions.LayerInMask(m_itemMask, collision.gameObject.layer))
        {
            m_character = collision.GetComponent<Character>();
            
            // Dead characters and items qualify; living characters on the mask are ignored.
            if ((m_character != null && m_character.Stats.Dead) || collision.gameObject.layer == LayerMask.NameToLayer("Items"))
            {
                if (m_character != null && m_character.Stats.CharacterType == LuckyTower.CharacterSystem.CharacterTypes.Player)
                {
                    return;
                }
                
                var pickupItem = collision.gameObject.GetComponent<PickupItem>();
                
                if (pickupItem != null)
                {
                    System.Action<Character> onPickupAction = null;
                    // The handler unsubscribes itself on its first call, whoever picks the item
                    // up, so it runs at most once per subscription.
                    onPickupAction = (characterToPickupItem) =>
                    {
                        // Instance ids are compared so that only picking up the exact item being
                        // grabbed cancels the grab.
                        if (!m_monsterInWall.MonsterDestroyed && m_monsterInWall.CurrentGrabingItem.GetInstanceID() == pickupItem.gameObject.GetInstanceID())
                        {
                            m_monsterInWall.StopGrab();
                        }

                        pickupItem.OnPickupEvent -= onPickupAction;
                    };

                    pickupItem.OnPickupEvent += onPickupAction;
                }
                
                // Items named "GlassMarble" still get the pickup handler but are never listed and
                // never fire the event.
                if (pickupItem != null &&
                    pickupItem.ItemName == "GlassMarble")
                {
                    return;
                }
                
                m_itemsToGrab.Add(collision.gameObject);
                m_onTriggerEnter2D.Invoke();
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (UtilityFunctions.LayerInMask(m_itemMask, collision.gameObject.layer))
        {
            m_character = collision.GetComponent<Character>();
            
            if ((m_character != null && m_character.Stats.Dead) || collision.gameObject.layer == LayerMask.NameToLayer("Items"))
            {
                // Find returns null when the object was never listed, and removing null then
                // simply returns false.
                var item = m_itemsToGrab.Find(item => item.gameObject.GetInstanceID() == collision.gameObject.GetInstanceID());
                m_itemsToGrab.Remove(item);
            }
        }
    }
}

/*
 * Switches the player and pickup items into a separate depth and rendering group while they are
 * inside this object's trigger zone, and switches them back when they leave. ChangePlayerStatus
 * handles the player side: collisions, protection, parenting under the sorting group, and whether
 * stored items can be picked up. ChangeItemStatus handles each item, keeping m_currentStoredItems
 * as the record of what is inside. The player's pickup and drop events feed items in and out of
 * that list through RemovePlayerItem and AddDroppedPlayerItem. OnDisable restores every saved
 * character sorting state and clears the bookkeeping.
 */
using UnityEngine;
using System.Collections.Generic;
using LuckyTower;
using LuckyTower.CharacterSystem;
using System.Collections;

/// <summary>
/// Responsible for switching the items and the player depth when one of them are inside
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class DepthSwitch : MonoBehaviour
{
    /// <summary>
    /// Data perposed storage for sorting group values
    /// </summary>
    public struct SortingGroupValues
    {
        private int m_sortingOrder;
        private bool m_enabled;
        private string m_sortingName;

        /// <summary>
        /// Snapshot of a character's SortingGroup taken before ChangeItemStatus overwrites it, so
        /// the exact previous layer, order and enabled flag can be written back later.
        /// </summary>
        public SortingGroupValues(string layerName, int order, bool enabled)
        {
            m_sortingName = layerName;
            m_sortingOrder = order;
            m_enabled = enabled;
        }

        public int SortingOrder => m_sortingOrder;

        public bool Enabled => m_enabled;

        public string SortingName => m_sortingName;
    }

    [Tooltip("Layer(s) that will be able to switch its depth (items excluded)")]
    [SerializeField] protected LayerMask m_initiatorCollisionLayer;

    [SerializeField] protected LayerMask m_objectsToStore;

    [Header("References")]
    [SerializeField] private Collider2D[] m_objectColliders;
    /// <summary>
    /// Activated briefly after an item is dropped inside the zone; see EnableThrowSafetyCollider.
    /// </summary>
    [SerializeField] private Collider2D m_throwSafetyCollider;
    /// <summary>
    /// Sorting group that the player and stored non-character items are parented under while
    /// inside. It is detached from this object while the player is inside and re-attached on leave.
    /// </summary>
    [SerializeField] private UnityEngine.Rendering.SortingGroup m_sortingGroup;
    /// <summary>
    /// Guards ChangePlayerStatus so that repeated enter or leave requests do nothing.
    /// </summary>
    protected bool m_isPlayerInside;
    protected float m_safetyThrowColliderEnableDuration = 0.25f;
    /// <summary>
    /// World-space corners of the trigger zone. They are computed once in Start, so
    /// AddDroppedPlayerItem tests against where the zone was at that moment.
    /// </summary>
    protected Vector2 m_colliderBoundsTopLeft;

    protected UnityEngine.Rendering.SortingGroup PlayerSortingGroup => m_sortingGroup;

    private Vector2 m_colliderBoundsBottomRight;
    private Collider2D m_playerCollider;
    private Collider2D m_triggerZone;
    /// <summary>
    /// Items currently treated as inside. ChangeItemStatus is the only place that adds to this
    /// list; it removes entries, and so does OnDisable.
    /// </summary>
    private List<PickupItem> m_currentStoredItems = new List<PickupItem>();
    /// <summary>
    /// Items held in each hand while the player is inside. They are cleared when the player leaves
    /// or when the item is dropped back into the zone.
    /// </summary>
    private PickupItem m_playerWeaponFront;
    private PickupItem m_playerWeaponBack;
    /// <summary>
    /// Original sorting values of living characters that entered as items. Keys are added and
    /// removed in ChangeItemStatus and restored in bulk by OnDisable.
    /// </summary>
    protected Dictionary<Character, SortingGroupValues> m_sortingGroupValues = new Dictionary<Character, SortingGroupValues>();
    protected UnityEngine.Events.UnityAction OnEnableLayer;
    protected UnityEngine.Events.UnityAction OnDisableLayer;
    private UnityEngine.Events.UnityAction CheckItem;
    private System.Action<Player> m_playerUpdateAction;

    protected virtual void Awake()
    {
        m_triggerZone = GetComponent<Collider2D>();
        // These wrappers let enter and leave handling be attached as UnityActions.
        OnEnableLayer = () => { ChangePlayerStatus(true); };
        OnDisableLayer = () => { ChangePlayerStatus(false); };
        CheckItem = () => { RemovePlayerItem(); };
    }

    protected virtual void Start()
    {
        m_playerCollider = GameManager.Instance.Player.GetComponent<Collider2D>();
        // Corners are derived from the bounds center and half-size. For example, center (0,0) and
        // size (4,2) give a top-left of (-2,1) and a bottom-right of (2,-1).
        m_colliderBoundsTopLeft = new Vector2(m_triggerZone.bounds.center.x - (m_triggerZone.bounds.size.x / 2), m_triggerZone.bounds.center.y + (m_triggerZone.bounds.size.y / 2));
        m_colliderBoundsBottomRight = new Vector2(m_triggerZone.bounds.center.x + (m_triggerZone.bounds.size.x / 2), m_triggerZone.bounds.center.y - (m_triggerZone.bounds.size.y / 2));
        // Items that start as children of this object are registered as already inside.
        PickupItem[] allItems = GetComponentsInChildren<PickupItem>();
        if (allItems.Length != 0)
        {
            foreach (PickupItem item in allItems)
            {
                ChangeItemStatus(item, true);
            }
        }
        // OnEnable has already subscribed by the time Start runs, so removing before adding leaves
        // exactly one subscription of each handler.
        GameManager.Instance.Player.Actions.OnPickup -= RemovePlayerItem;
        GameManager.Instance.Player.Actions.OnDrop -= AddDroppedPlayerItem;
        GameManager.Instance.Player.Actions.OnPickup += RemovePlayerItem;
        GameManager.Instance.Player.Actions.OnDrop += AddDroppedPlayerItem;
        // One-shot handler: it detaches itself first, so it runs once per subscription. It then
        // requests the entered state, which ChangePlayerStatus ignores while m_isPlayerInside is
        // already true.
        m_playerUpdateAction = (_) => { GameManager.Instance.PlayerUpdateAction -= m_playerUpdateAction; ChangePlayerStatus(true); };
    }

    protected virtual void OnEnable()
    {
        // This only has an effect if m_isPlayerInside was set to true elsewhere, because
        // ChangePlayerStatus(false) returns immediately while it is false.
        if (!m_isPlayerInside)
        {
            ChangePlayerStatus(false);
        }
        GameManager.Instance.Player.Actions.OnPickup += RemovePlayerItem;
        GameManager.Instance.Player.Actions.OnDrop += AddDroppedPlayerItem;
    }

    protected virtual void OnDisable()
    {
        // The manager may already be gone when this object is disabled, so nothing is unsubscribed
        // or restored in that case.
        if (GameManager.Instance == null) return;
        GameManager.Instance.Player.Actions.OnPickup -= RemovePlayerItem;
        GameManager.Instance.Player.Actions.OnDrop -= AddDroppedPlayerItem;
        GameManager.Instance.PlayerUpdateAction -= m_playerUpdateAction;
        // Every character still recorded gets its original sorting layer, order and enabled flag
        // back, and its item flags reset as if it had left.
        foreach (Character currentCharacter in m_sortingGroupValues.Keys)
        {
            currentCharacter.Components.SortingGroup.sortingLayerName = m_sortingGroupValues[currentCharacter].SortingName;
            currentCharacter.Components.SortingGroup.sortingOrder = m_sortingGroupValues[currentCharacter].SortingOrder;
            currentCharacter.Components.SortingGroup.enabled = m_sortingGroupValues[currentCharacter].Enabled;
            // Stored characters entered through ChangeItemStatus as PickupItems, so the same
            // object carries both components.
            PickupItem cachedItem = currentCharacter.GetComponent<PickupItem>();
            cachedItem.InBalcony = false;
            cachedItem.GravityCollider.usedByEffector = true;
            m_currentStoredItems.Remove(cachedItem);
            cachedItem.EnablePickup = true;
        }
        m_sortingGroupValues.Clear();
    }

    protected virtual void ChangePlayerStatus(bool isInitiatorEnter)
    {
        // No-op when the requested state matches the current one, so enter and leave can be
        // signalled repeatedly.
        if (m_isPlayerInside == isInitiatorEnter)
        {
            return;
        }

        // The player collider is fetched lazily. If there is none, the method returns before
        // changing state, so a later call retries the whole switch.
        if (!m_playerCollider)
        {
            if (GameManager.Instance.Player.TryGetComponent(out Collider2D collider))
            {
                m_playerCollider = collider;
            }
            else
            {
                return;
            }
        }

        m_isPlayerInside = isInitiatorEnter;

        GameManager.Instance.Player.Stats.TogglePlayerProtectionStatus(isInitiatorEnter);
        // Passing !isInitiatorEnter ignores collisions while the player is outside and enables
        // them while the player is inside.
        foreach (Collider2D currentCollider in m_objectColliders)
        {
            Physics2D.IgnoreCollision(m_playerCollider, currentCollider, !isInitiatorEnter);
        }

        if (isInitiatorEnter)
        {
            DebugX.Log("player enters");
            // The sorting group is moved to the scene root and the player is nested under it, so
            // the player renders with that group's depth.
            m_sortingGroup.transform.SetParent(null);
            GameManager.Instance.Player.transform.SetParent(m_sortingGroup.transform);
            if (GameManager.Instance.Player.Stats.HasArmor)
            {
                GameManager.Instance.Player.Components.Animator.ResetBodySkinSprite(GameManager.Instance.Player.Stats.CurrentArmor);
            }
            GameManager.Instance.PlayerUpdateAction += m_playerUpdateAction;
        }
        else
        {
            DebugX.Log("player leaves");
            // The player is only unparented while its GameObject is active; the sorting group
            // always returns under this object.
            if (GameManager.Instance.Player.gameObject.activeSelf)
            {
                GameManager.Instance.Player.transform.SetParent(null);
            }
            m_sortingGroup.transform.SetParent(transform);
            // The armor body sprite is reset on both enter and leave, after the hierarchy change.
            if (GameManager.Instance.Player.Stats.HasArmor)
            {
                GameManager.Instance.Player.Components.Animator.ResetBodySkinSprite(GameManager.Instance.Player.Stats.CurrentArmor);
            }
            GameManager.Instance.PlayerUpdateAction -= m_playerUpdateAction;
        }

        // Stored items can only be picked up or pushed while the player is inside.
        foreach (PickupItem item in m_currentStoredItems)
        {
            item.EnablePickup = isInitiatorEnter;
            item.EnableItemPush = isInitiatorEnter;
        }

        // Each hand slot is updated only if it currently holds an item: set to that item on enter,
        // cleared on leave.
        if (GameManager.Instance.Player.Stats.WeaponItem)
        {
            m_playerWeaponFront = isInitiatorEnter ? GameManager.Instance.Player.Stats.WeaponItem : null;
        }

        if (GameManager.Instance.Player.Stats.ItemInSecondHand)
        {
            m_playerWeaponBack = isInitiatorEnter ? GameManager.Instance.Player.Stats.ItemInSecondHand : null;
        }
    }

    /// <summary>
    /// This toggles current items depth if they are entering or leaving the balcony
    /// </summary>
    protected virtual void ChangeItemStatus(PickupItem item, bool isItemEnter, bool ignorePlayerEquipment = false)
    {
        if (!item)
        {
            return;
        }

        // Leaving requires the item to be stored, and entering requires it not to be, so each item
        // is added and removed at most once.
        if (!isItemEnter && !m_currentStoredItems.Contains(item))
        {
            return;
        }

        if (isItemEnter && m_currentStoredItems.Contains(item))
        {
            return;
        }

        // Items in the player's hands are not stored unless the caller explicitly bypasses this
        // check, as AddDroppedPlayerItem does.
        if (isItemEnter && HasPlayerEquipped(item) && !ignorePlayerEquipment)
        {
            return;
        }

        if (isItemEnter)
        {
            // Living characters keep their own transform and are re-sorted instead of reparented.
            // Their original values are saved only on the first entry.
            if (item.TryGetComponent(out Character comp) && comp.Stats.Dead == false)
            {
                if (!m_sortingGroupValues.ContainsKey(comp))
                {
                    m_sortingGroupValues.Add(comp, new SortingGroupValues(comp.Components.SortingGroup.sortingLayerName, comp.Components.SortingGroup.sortingOrder, comp.Components.SortingGroup.enabled));
                    comp.Components.SortingGroup.sortingLayerName = "Decoration";
                    comp.Components.SortingGroup.sortingOrder = 1;
                    comp.Components.SortingGroup.enabled = true;
                }
            }
            else
            {
                // Ordinary items and dead characters are reparented so they render inside the
                // sorting group.
                item.transform.SetParent(m_sortingGroup.transform);
            }
        }
        else
        {
            // Restores the saved sorting values and forgets them. This assumes the character was
            // recorded on entry.
            if (item.TryGetComponent(out Character keyItemComp) && keyItemComp.Stats.Dead == false)
            {
                keyItemComp.Components.SortingGroup.sortingLayerName = m_sortingGroupValues[keyItemComp].SortingName;
                keyItemComp.Components.SortingGroup.sortingOrder = m_sortingGroupValues[keyItemComp].SortingOrder;
                keyItemComp.Components.SortingGroup.enabled = m_sortingGroupValues[keyItemComp].Enabled;
                m_sortingGroupValues.Remove(keyItemComp);
            }
            else
            {
                // Held items stay parented where they are; only loose items are moved to the scene
                // root.
                if (!HasPlayerEquipped(item))
                {
                    item.transform.SetParent(null);
                }
            }
        }

        item.InBalcony = isItemEnter;
        // While stored, the item's gravity collider is excluded from effectors; it is included
        // again on leave.
        item.GravityCollider.usedByEffector = !isItemEnter;

        if (isItemEnter)
        {
            m_currentStoredItems.Add(item);
        }
        else
        {
            m_currentStoredItems.Remove(item);
        }

        // An item that enters while the player is outside cannot be picked up; ChangePlayerStatus
        // re-enables pickup when the player enters. Leaving always re-enables pickup.
        if (!m_isPlayerInside & isItemEnter)
        {
            item.EnablePickup = false;
        }

        if (!isItemEnter)
        {
            item.EnablePickup = true;
        }
    }

    private bool HasPlayerEquipped(PickupItem pickupItem)
    {
        // True when the item is in either hand slot.
        if (pickupItem == GameManager.Instance.Player.Stats.WeaponItem)
        {
            return true;
        }
        else if (pickupItem == GameManager.Instance.Player.Stats.ItemInSecondHand)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Called when player equips an item
    /// </summary>
    private void RemovePlayerItem()
    {
        // Runs only while the player is inside and the current room is a balcony.
        if (!m_isPlayerInside || GameManager.Instance.CurrentRoom.RoomType != LuckyTower.RoomGeneration.RoomType.Balcony)
        {
            return;
        }
        // An equipped item that was stored is released from the zone and then recorded as held in
        // that hand.
        if (m_currentStoredItems.Contains(GameManager.Instance.Player.Stats.WeaponItem))
        {
            ChangeItemStatus(GameManager.Instance.Player.Stats.WeaponItem, false);
            m_playerWeaponFront = GameManager.Instance.Player.Stats.WeaponItem;
        }
        if (m_currentStoredItems.Contains(GameManager.Instance.Player.Stats.ItemInSecondHand))
        {
            ChangeItemStatus(GameManager.Instance.Player.Stats.ItemInSecondHand, false);
            m_playerWeaponBack = GameManager.Instance.Player.Stats.ItemInSecondHand;
        }
    }

    /// <summary>
    /// Called when player drops an item
    /// </summary>
    private void AddDroppedPlayerItem(PickupItem item)
    {
        if (!m_isPlayerInside || GameManager.Instance.CurrentRoom.RoomType != LuckyTower.RoomGeneration.RoomType.Balcony)
        {
            return;
        }
        // Inclusive bounds test against the corners cached in Start. With corners (-2,1) and
        // (2,-1), a drop at (2,0.5) is accepted and one at (2.1,0) is ignored.
        Vector2 itemPos = new Vector2(item.transform.position.x, item.transform.position.y);
        if (m_colliderBoundsTopLeft.x > itemPos.x || itemPos.x > m_colliderBoundsBottomRight.x)
        {
            return;
        }
        if (m_colliderBoundsBottomRight.y > itemPos.y || m_colliderBoundsTopLeft.y < itemPos.y)
        {
            return;
        }
        // A dropped item no longer counts as held in either hand.
        if (m_playerWeaponFront == item)
        {
            m_playerWeaponFront = null;
        }
        if (m_playerWeaponBack == item)
        {
            m_playerWeaponBack = null;
        }

        // The equipment check is bypassed, since hand slots may still reference the item at this
        // point.
        ChangeItemStatus(item, true, true);
        StartCoroutine(EnableThrowSafetyCollider());
    }

    private IEnumerator EnableThrowSafetyCollider()
    {
        // The collider stays active for m_safetyThrowColliderEnableDuration seconds (0.25 by
        // default). With overlapping drops, the earlier coroutine switches it off first.
        m_throwSafetyCollider.gameObject.SetActive(true);
        yield return new WaitForSeconds(m_safetyThrowColliderEnableDuration);
        m_throwSafetyCollider.gameObject.SetActive(false);
    }
}

/*
 * Extends DepthSwitch so the player and pickup items are moved onto or off the upper layer as they
 * pass through a 2D trigger. On entry, the player counts only if its lowest point is above a line
 * half a unit below the top of the switch collider, or if it is falling fast. Items are checked by
 * height only. Child doors drive the base layer callbacks: entering a door disables the layer and
 * leaving it enables the layer again. Listeners are attached when the object is enabled and
 * detached when it is disabled. Leaving the trigger always reverts the player or item.
 */
using System;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using UnityEngine;

/// <summary>
/// Works like a normal depthSwitch but also checks the player's position and movement speed when it enters the switch.
/// If the player's y position is below the switch and their velocity is too high, the player will not be set to the upper layer.
/// This prevents the player from awkwardly going from one layer to another when they hit the switch too hard.
/// </summary>
public class BalconyDepthSwitch : DepthSwitch
{
    private LuckyTower.RoomGeneration.Door[] m_doors;

    private float m_colliderLowestPoint;
    private float m_triggerZoneHighestPoint;
    private bool m_enableOnEnable = false;       // normally, OnEnableLayer is not run in OnEnable, but there are instances when you want the layer active when enabled, e.g. in the upper balcony in Smucklerium

    /// <summary>
    /// Only has an effect if it is set before OnEnable runs, because that is the only place it is
    /// read.
    /// </summary>
    public bool EnableOnEnable { set => m_enableOnEnable = value; }
    public Action OnPlayerEnter, OnPlayerExit;

    protected override void Awake()
    {
        base.Awake();

        m_doors = GetComponentsInChildren<LuckyTower.RoomGeneration.Door>();
        // The balcony starts with its layer off, and the invoke is skipped if no callback is
        // assigned.
        OnDisableLayer?.Invoke();

        if (m_doors.Length > 0)
        {
            foreach (LuckyTower.RoomGeneration.Door door in m_doors)
            {
                door.OnEnterDoor.AddListener(OnDisableLayer);
                door.OnExitDoor.AddListener(OnEnableLayer);
            }
        }
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (m_enableOnEnable)
            OnEnableLayer?.Invoke();

        if (m_doors.Length > 0)
        {
            foreach (LuckyTower.RoomGeneration.Door door in m_doors)
            {
                door.OnEnterDoor.AddListener(OnDisableLayer);
                door.OnExitDoor.AddListener(OnEnableLayer);
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (m_doors.Length == 0)
            return;

        foreach (LuckyTower.RoomGeneration.Door door in m_doors)
        {
            door.OnEnterDoor.RemoveListener(OnDisableLayer);
            door.OnExitDoor.RemoveListener(OnEnableLayer);
        }
    }

    /// <summary>
    /// The first call for a character saves its original sorting layer, order and enabled state,
    /// then forces it onto the "Decoration" layer with order 1. The ContainsKey check stops a
    /// second call from overwriting the saved originals with the forced values.
    /// </summary>
    public void SetCharacterToBalcony(Character comp)
    {
        DebugX.Log("set companion to balcony", DebugX.Team.Braretra);

        if (!m_sortingGroupValues.ContainsKey(comp))
        {
            m_sortingGroupValues.Add(comp, new SortingGroupValues(comp.Components.SortingGroup.sortingLayerName, comp.Components.SortingGroup.sortingOrder, comp.Components.SortingGroup.enabled));
            comp.Components.SortingGroup.sortingLayerName = "Decoration";
            comp.Components.SortingGroup.sortingOrder = 1;
            comp.Components.SortingGroup.enabled = true;
        }
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Trigger callbacks can still arrive while the object is inactive, so they are ignored in
        // that state.
        if (!gameObject.activeSelf) return;

        if (UtilityFunctions.LayerInMask(m_initiatorCollisionLayer, collider.gameObject.layer))
        {
            // This is the bottom edge of the entering collider. For example, a centre y of 3 and a
            // height of 2 give 2.
            m_colliderLowestPoint = collider.bounds.center.y - (collider.bounds.size.y / 2);
            // For example, a switch top at y 4 gives a threshold of 3.5. A player whose bottom is
            // at 2 is then below it and is only moved up by the velocity check.
            m_triggerZoneHighestPoint = m_colliderBoundsTopLeft.y - 0.5f; //distance of y collider to the point where the trigger zone begins

            if (m_colliderLowestPoint > m_triggerZoneHighestPoint)
            {
                ChangePlayerStatus(true);
            }
            //if the player falls into the trigger faster than 25, adjust player layer
            else if (LuckyTower.GameManager.Instance.Player.Components.Rigidbody.velocity.y < -25)
            {
                ChangePlayerStatus(true);
            }

            // Fires on every initiator entry, even when the height and speed checks left the
            // player's status unchanged.
            OnPlayerEnter?.Invoke();
        }
        else if (UtilityFunctions.LayerInMask(m_objectsToStore, collider.gameObject.layer))
        {
            m_triggerZoneHighestPoint = m_colliderBoundsTopLeft.y - 0.5f; //distance of y collider to the point where the trigger zone begins
            m_colliderLowestPoint = collider.bounds.center.y - (collider.bounds.size.y / 2);

            if (m_colliderLowestPoint > m_triggerZoneHighestPoint)
            {
                // Items have no speed fallback, so only items entering above the threshold are
                // moved up.
                ChangeItemStatus(collider.GetComponent<LuckyTower.PickupItem>(), true, false);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        if (!gameObject.activeSelf)
            return;

        if (UtilityFunctions.LayerInMask(m_initiatorCollisionLayer, collider.gameObject.layer))
        {
            // Exit always reverts the player, whichever way it entered.
            ChangePlayerStatus(false);
            OnPlayerExit?.Invoke();
        }
        else if (UtilityFunctions.LayerInMask(m_objectsToStore, collider.gameObject.layer))
        {
            ChangeItemStatus(collider.GetComponent<LuckyTower.PickupItem>(), false, false);
        }
    }
}

/*
 * Tracks what sits on a stool-like surface and raises ItemsChanged on every change. Pickup items
 * entering its trigger from above are kept in ItemsOnStool, and player collisions toggle
 * PlayerInArea. When the surface belongs to a pickup item, its colliders are switched on or off
 * each time that item lands, depending on how upright it lies. Setting Detect to false freezes all
 * tracking.
 */
using LuckyTower;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ItemsInArea : MonoBehaviour
{
    [SerializeField] private Transform m_itemPosition;
    [SerializeField] private EdgeCollider2D m_oneWayCollider;
    [SerializeField] private BoxCollider2D m_areaCollider;
    /// <summary>
    /// Set only when a parent PickupItem exists. ActivateCollider is subscribed only in that case,
    /// so it never runs with this field null.
    /// </summary>
    private PickupItem m_pickupItem = null;

    public List<PickupItem> ItemsOnStool { get; private set; } = new();
    public UnityEvent ItemsChanged = new UnityEvent();
    public bool PlayerInArea { get; private set; }
    public bool Detect { get; set; } = true;
    /// <summary>
    /// Falls back to colliders on this object when none are assigned in the inspector.
    /// </summary>
    private void Start()
    {
        if (GetComponentInParent<PickupItem>() != null)
        {
            m_pickupItem = GetComponentInParent<PickupItem>();
            m_pickupItem.OnGroundEvent += ActivateCollider;
        }
        if (!m_oneWayCollider)
        {
            m_oneWayCollider = GetComponent<EdgeCollider2D>();
        }
        if (!m_areaCollider)
        {
            m_areaCollider = GetComponent<BoxCollider2D>();
        }
    }
    /// <summary>
    /// Resets state without raising ItemsChanged, so listeners are not told that the list was
    /// cleared.
    /// </summary>
    public void ClearItems()
    {
        PlayerInArea = false;
        ItemsOnStool.Clear();
    }
    private void ActivateCollider()
    {
        // DeltaAngle maps the z angle into -180..180. So 350 degrees counts as -10 and keeps the
        // colliders on, while 15 degrees turns them off; only tilts over 10 degrees either way
        // disable the surface.
        if (Mathf.Abs(Mathf.DeltaAngle(0f, m_pickupItem.transform.rotation.eulerAngles.z)) > 10)
        {
            m_oneWayCollider.enabled = false;
            m_areaCollider.enabled = false;
        }
        else
        {
            m_oneWayCollider.enabled = true;
            m_areaCollider.enabled = true;
        }
    }
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (!Detect)
        {
            return;
        }
        if (collision.collider.CompareTag("Player"))
        {
            Debug.Log("Player in area");
            PlayerInArea = true;
            ItemsChanged.Invoke();
        }
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!Detect)
        {
            return;
        }
        // Ignores objects whose position lies more than 0.2 units below this transform. With the
        // area at y 1.0, an item at 0.7 is skipped (0.9 < 1.0), while one at 0.85 counts (1.05).
        if (collision.transform.position.y + 0.2f < transform.position.y)
        {
            return;
        }
        else
        {
            if (collision.GetComponent<PickupItem>() != null)
            {
                // List.Add keeps duplicates, so an item entering twice is listed twice; each exit
                // removes only one entry.
                ItemsOnStool.Add(collision.GetComponent<PickupItem>());
                ItemsChanged.Invoke();
            }
        }
    }
    private void OnCollisionExit2D(Collision2D collision)
    {
        if (!Detect)
        {
            return;
        }
        // player does not enter from below
        if (collision.collider.transform.position.y + 0.2f < transform.position.y)
        {
            return;
        }
        if (collision.collider.CompareTag("Player"))
        {
            Debug.Log("Player left area");
            PlayerInArea = false;
            ItemsChanged.Invoke();
        }
    }
    private void OnTriggerExit2D(Collider2D collision)
    {
        if (!Detect)
        {
            return;
        }
        // player does not exit from below
        if (collision.transform.position.y + 0.2f < transform.position.y)
        {
            return;
        }
        else
        {
            if (collision.GetComponent<PickupItem>() != null)
            {
                ItemsOnStool.Remove(collision.GetComponent<PickupItem>());
                ItemsChanged.Invoke();
            }
        }
    }
}

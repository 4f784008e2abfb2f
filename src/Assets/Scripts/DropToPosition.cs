/*
 * Turns a trigger area into a drop target that can steer a dropped item onto a fixed point. While
 * the player stands inside, the area subscribes to the player's drop, pickup and switch-hands
 * events. It registers itself as the player's ItemDropArea only while the held item passes its
 * filters and, if enabled, while the player faces the target. A qualifying drop gets a launch
 * velocity from the player's utilities. Update then tracks the item and cuts its horizontal speed
 * once it has passed the target, so it falls onto the point. An optional LineRenderer shows a
 * simulated arc.
 */
using System.Collections.Generic;
using System.Linq;
using LuckyTower;
using LuckyTower.CharacterSystem;
using UnityEngine;

public class DropToPosition : MonoBehaviour
{
    public bool OnlyWhenFacingTarget { get => m_onlyWhenFacingTarget; set => m_onlyWhenFacingTarget = value; }
    public float MinThrowAngle { get => m_minThrowAngle; set => m_minThrowAngle = value; }
    public Transform ItemPosition { get => m_itemPosition; set => m_itemPosition = value; }
    public PickupItem ThisItem { get => m_thisItem; set => m_thisItem = value; }

    [SerializeField] private Transform m_itemPosition;
    [SerializeField] private float m_minThrowAngle = 45f;
    /// <summary>
    /// When false, drops that are throws (Actions.ThrowItem) are left alone.
    /// </summary>
    [SerializeField] private bool m_usePositionOnThrow;
    /// <summary>
    /// Matched by ItemID when the drop happens; an empty list accepts any item. Start also merges
    /// it into the activation list.
    /// </summary>
    [SerializeField] private List<PickupItem> m_onlyUseWithTheseItems = new();
    /// <summary>
    /// The held item must match one of these for the area to register itself; an empty list accepts
    /// any item.
    /// </summary>
    [SerializeField] private List<PickupItem> m_onlyActivateWithTheseAdditionalItems = new();
    /// <summary>
    /// When false, only drops with AddRandomDropVector set are redirected.
    /// </summary>
    [SerializeField] private bool m_usePostionWithoutForce = true;
    [SerializeField] private bool m_onlyWhenFacingTarget;
    /// <summary>
    /// Offsets from the target's x that the player must stay beyond while facing it; see
    /// CheckLookDirection.
    /// </summary>
    [SerializeField] private float m_facingDistanceLeft;
    [SerializeField] private float m_facingDistanceRight;
    [SerializeField] private LineRenderer m_debugLine;

    /// <summary>
    /// Delegates are created once and cached, so the -= calls remove the exact instance added on
    /// enter; a fresh lambda would not match and would stay subscribed.
    /// </summary>
    private System.Action<PickupItem> dropToPosition;
    private System.Action pickupAction;
    private Player m_playerInArea;
    private bool m_thrownLeft;
    /// <summary>
    /// The item currently in flight toward the target; it is cleared once the horizontal stop has
    /// been applied.
    /// </summary>
    private PickupItem m_thrownItem;
    private PickupItem m_currentItem;
    private PickupItem m_thisItem;
    private Vector2 m_velocityAtTarget;

    void Start()
    {
        if (m_itemPosition == null)
        {
            m_itemPosition = transform;
        }

        if (GetComponentInParent<PickupItem>() != null)
        {
            m_thisItem = GetComponentInParent<PickupItem>();
        }

        // A null entry in the merged list stands for the parent PickupItem. If that parent is also
        // null, RemoveAll drops the added entry as well.
        m_onlyActivateWithTheseAdditionalItems.AddRange(m_onlyUseWithTheseItems);
        if (m_onlyActivateWithTheseAdditionalItems.Any(a => a == null))
        {
            m_onlyActivateWithTheseAdditionalItems.Add(m_thisItem);
            m_onlyActivateWithTheseAdditionalItems.RemoveAll(a => a == null);
        }

        dropToPosition = new(x => DropItemToPosition(x));
        pickupAction = new(() => PickupItem());
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // TryGetComponent writes null into m_playerInArea on failure, so OnTriggerExit2D then has
        // nothing to unsubscribe.
        if (collision.CompareTag("Player") && collision.TryGetComponent(out m_playerInArea))
        {
            m_playerInArea.Actions.OnDrop += dropToPosition;
            m_playerInArea.Actions.OnPickup += pickupAction;
            m_playerInArea.Actions.OnSwitchHands += pickupAction;
            // The area never registers for its own parent item. Otherwise the held item must match
            // the activation list by ItemID, or the area clears itself from the player.
            if (m_playerInArea.Stats.CurrentWeapon.TryGetComponent(out m_currentItem) && m_currentItem != m_thisItem)
            {
                if ((m_onlyActivateWithTheseAdditionalItems.Count > 0 && m_onlyActivateWithTheseAdditionalItems.Any(i => i.ItemID == m_currentItem.ItemID)) || m_onlyActivateWithTheseAdditionalItems.Count == 0)
                {
                    m_playerInArea.Stats.ItemDropArea = this;
                    return;
                }
            }

            m_playerInArea.Stats.ItemDropArea = null;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player") && m_playerInArea != null)
        {
            m_playerInArea.Actions.OnDrop -= dropToPosition;
            m_playerInArea.Actions.OnPickup -= pickupAction;
            m_playerInArea.Actions.OnSwitchHands -= pickupAction;
            m_playerInArea.Stats.ItemDropArea = null;
            m_playerInArea = null;
            if (m_debugLine != null)
            {
                m_debugLine.positionCount = 0;
            }
        }
    }

    /// <summary>
    /// Mirrors the exit cleanup, so a disabled area leaves no handlers on the player and is not
    /// left as the player's drop area.
    /// </summary>
    private void OnDisable()
    {
        if (m_playerInArea != null)
        {
            m_playerInArea.Actions.OnDrop -= dropToPosition;
            m_playerInArea.Actions.OnPickup -= pickupAction;
            m_playerInArea.Actions.OnSwitchHands -= pickupAction;
            m_playerInArea.Stats.ItemDropArea = null;
            m_playerInArea = null;
            if (m_debugLine != null)
            {
                m_debugLine.positionCount = 0;
            }
        }
    }

    private void Update()
    {
        if (m_playerInArea != null && m_debugLine != null)
        {
            PlotDebugLine(m_playerInArea);
        }

        if (m_thrownItem != null)
        {
            // && binds tighter than ||, so this reads: past the target on the throw side. Example:
            // thrown left toward target x=2, the check passes once the item is left of x=2 and
            // below the target's y; its vx is then zeroed so it drops straight down.
            if (m_thrownLeft && m_thrownItem.transform.position.x < m_itemPosition.position.x || !m_thrownLeft && m_thrownItem.transform.position.x > m_itemPosition.position.x)
            {
                if (m_thrownItem.transform.position.y < m_itemPosition.position.y)
                {
                    m_velocityAtTarget = m_thrownItem.Rigidbody.velocity;
                    m_velocityAtTarget.x = 0;
                    m_thrownItem.Rigidbody.velocity = m_velocityAtTarget;
                    m_thrownItem = null;
                }
            }
        }

        // In facing mode the registration is re-evaluated every frame. It is set when the player
        // turns toward the target and cleared on turning away. This only runs while m_currentItem
        // is set.
        if (m_onlyWhenFacingTarget && m_playerInArea != null && m_currentItem != null)
        {
            if ((m_onlyActivateWithTheseAdditionalItems.Count > 0 && m_onlyActivateWithTheseAdditionalItems.Any(i => i.ItemID == m_currentItem.ItemID)) || m_onlyActivateWithTheseAdditionalItems.Count == 0)
            {
                if (m_playerInArea.Stats.ItemDropArea != this && CheckLookDirection())
                {
                    m_playerInArea.Stats.ItemDropArea = this;
                    return;
                }
                else if (m_playerInArea.Stats.ItemDropArea == this && !CheckLookDirection())
                {
                    m_playerInArea.Stats.ItemDropArea = null;
                }
            }
        }
    }

    public void DropItemToPosition(PickupItem item)
    {
        if (!UseDropToPositionWithItem(item))
        {
            return;
        }

        // The throw goes left when the target lies left of the item; Update uses this to know
        // which side counts as passed.
        m_thrownLeft = m_itemPosition.position.x < item.transform.position.x;

        item.Rigidbody.velocity = m_playerInArea.Utilities.CheckVelocityToPosition(item.transform.position, m_itemPosition.position, m_minThrowAngle, false);
        m_thrownItem = item;
        item.Collider.enabled = true;
        // Clearing the held item stops the per-frame facing check until a pickup or hand switch
        // sets it again.
        m_currentItem = null;
    }

    /// <summary>
    /// Checks run in order: no item, a throw that is not allowed, a missing random drop vector that
    /// is required, not facing the target, and an item not on the ItemID list. Any of these rejects
    /// the drop.
    /// </summary>
    public bool UseDropToPositionWithItem(PickupItem item)
    {
        if (item == null)
        {
            return false;
        }

        if (!m_usePositionOnThrow && m_playerInArea.Actions.ThrowItem)
        {
            return false;
        }

        if (!m_usePostionWithoutForce && !m_playerInArea.Actions.AddRandomDropVector)
        {
            return false;
        }

        if (m_onlyWhenFacingTarget && !CheckLookDirection())
        {
            return false;
        }

        if (m_onlyUseWithTheseItems.Count > 0 && !m_onlyUseWithTheseItems.Any(a => a.ItemID == item.ItemID))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Runs on pickup and on hand switch to re-check the newly held weapon. Unlike the enter check,
    /// the activation list is matched here by ItemName.
    /// </summary>
    private void PickupItem()
    {
        if (m_playerInArea == null)
        {
            return;
        }

        if (m_playerInArea.Stats.CurrentWeapon.TryGetComponent(out m_currentItem) && m_currentItem != m_thisItem)
        {
            if ((m_onlyActivateWithTheseAdditionalItems.Count > 0 && m_onlyActivateWithTheseAdditionalItems.Any(i => i.ItemName == m_currentItem.ItemName)) || m_onlyActivateWithTheseAdditionalItems.Count == 0)
            {
                m_playerInArea.Stats.ItemDropArea = this;
                return;
            }
        }

        m_playerInArea.Stats.ItemDropArea = null;
    }

    private bool CheckLookDirection()
    {
        // Example: target x=10 and right distance 2; facing right passes at x=7 and fails at x=9.
        // A LastDirection.x of 0 always fails.
        return (m_playerInArea.Utilities.LastDirection.x > 0 && m_playerInArea.transform.position.x < (m_itemPosition.position.x - m_facingDistanceRight)) || (m_playerInArea.Utilities.LastDirection.x < 0 && m_playerInArea.transform.position.x > (m_itemPosition.position.x + m_facingDistanceLeft));
    }

    private void PlotDebugLine(Player player)
    {
        if (m_debugLine == null)
        {
            return;
        }

        var playerWeapon = player.Stats.CurrentWeapon.GetComponent<PickupItem>();
        if (playerWeapon == null)
        {
            m_debugLine.startColor = Color.white;
            m_debugLine.endColor = Color.red;
            // A held weapon without a PickupItem turns the line white to red and clears it after
            // one second.
            Invoke(nameof(ClearLine), 1f);
            return;
        }

        m_debugLine.endColor = Color.green;

        var xt = Mathf.Abs(playerWeapon.transform.position.x - m_itemPosition.position.x);
        var theta2 = m_minThrowAngle * Mathf.Deg2Rad;
        var yt = Physics.gravity.magnitude;
        var yd = playerWeapon.transform.position.y - m_itemPosition.position.y;
        // The launch angle is at least m_minThrowAngle and is raised to atan(|2·yd| / (xt/2)) when
        // that is steeper. Example: xt=4 and yd=1 give atan(2/2)=45°.
        var someAngle = Mathf.Atan(Mathf.Abs(yd * 2) / (xt / 2)) * Mathf.Rad2Deg;
        if (someAngle > m_minThrowAngle)
        {
            theta2 = someAngle * Mathf.Deg2Rad;
        }

        // The launch speed is computed here from 3D gravity magnitude and scaled by
        // ThrowToPositionStrength. It is separate from the CheckVelocityToPosition call used for
        // the real drop.
        var vt2 = xt * (Mathf.Sqrt(yt * yd + yt * xt * Mathf.Tan(theta2)) / (((-1 * Mathf.Sqrt(2) * yd) - (Mathf.Sqrt(2) * xt * Mathf.Tan(theta2))) * Mathf.Cos(theta2))) * -1 * player.Utilities.ThrowToPositionStrength;

        var targetVelocity = new Vector2(vt2 * Mathf.Cos(theta2), vt2 * Mathf.Sin(theta2));

        // Points the arc toward the target: positive x when the weapon is left of it.
        targetVelocity.x *= playerWeapon.transform.position.x < m_itemPosition.position.x ? 1 : -1;
        PlotDebugLine(playerWeapon.Rigidbody, playerWeapon.transform.position, targetVelocity, 300, playerWeapon.transform.position.x, playerWeapon.transform.position.y);
    }

    /// <summary>
    /// Steps the motion like Physics2D does: gravity is added per step as g·gravityScale·dt², the
    /// step is then scaled by (1 − dt·drag), and the position accumulates. The line is cut at the
    /// first point that crosses the target.
    /// </summary>
    private void PlotDebugLine(Rigidbody2D r, Vector2 pos, Vector2 velocity, int steps, float x, float y)
    {
        bool CheckTargetPoint(Vector2 p)
        {
            var result = false;
            // True only when p lies on the opposite side of the target from the start point (x, y)
            // on both axes.
            if ((p.x < m_itemPosition.position.x && x > m_itemPosition.position.x) || (p.x > m_itemPosition.position.x && x < m_itemPosition.position.x))
            {
                if ((p.y < m_itemPosition.position.y && y > m_itemPosition.position.y) || (p.y > m_itemPosition.position.y && y < m_itemPosition.position.y))
                {
                    result = true;
                }
            }
            return result;
        }

        var position_ = 0;
        var lineArray = new Vector2[steps];
        var dt = Time.fixedDeltaTime / Physics2D.velocityIterations; // Scale all velocity for each iteration
        var gravityAccel = Physics2D.gravity * r.gravityScale * dt * dt;
        var drag = 1f - dt * r.drag;
        var moveStep = velocity * dt;
        for (var i = 0; i < steps; i++)
        {
            moveStep += gravityAccel;
            moveStep *= drag;
            pos += moveStep;
            lineArray[i] = pos;


            if (position_ == 0 && CheckTargetPoint(pos))
            {
                position_ = i + 1;
            }
        }

        // When no point crossed the target, all steps are shown.
        if (position_ == 0)
        {
            position_ = steps;
        }

        m_debugLine.positionCount = position_;
        // SetPositions takes Vector3, so each Vector2 converts implicitly with z = 0.
        var debugArray = new Vector3[position_];

        for (int i = 0; i < position_; i++)
        {
            debugArray[i] = lineArray[i];
        }

        m_debugLine.SetPositions(debugArray);
    }

    private void ClearLine()
    {
        if (m_debugLine != null)
        {
            m_debugLine.positionCount = 0;
        }
    }
}

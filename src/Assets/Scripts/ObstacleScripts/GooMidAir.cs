/*
 * Moves a falling goo blob until it turns into floor goo. Each Update casts rays around the blob
 * and picks one response. If the edge probes report a hit, horizontal speed grows each frame. A
 * stair below or beside the blob pushes it sideways. Otherwise, once transformation is allowed and
 * the blob is no longer rising, it turns into the floor prefab if ground lies close enough below.
 * Start launches two timers: one allows transformation after a short minimum, and the other forces
 * it after the maximum wherever the blob is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GooMidAir : MonoBehaviour
{
    /// <summary>
    /// The blob counts as not rising when its vertical speed is below this value, so any falling
    /// (negative) speed also passes.
    /// </summary>
    [SerializeField] private float m_speedStandStillThreshold = 0.05f;
    [SerializeField] private LayerMask m_stairLayer;
    [SerializeField] private LayerMask m_groundLayer;
    [SerializeField] private GameObject m_gooOnFloorPrefab;

    /// <summary>
    /// Until this delay passes, Update never transforms the blob, even if it is resting on ground.
    /// </summary>
    [SerializeField] private float m_minTimeBeforeTransformation = 0.02f;
    /// <summary>
    /// After this many seconds the blob is converted wherever it is, even mid-air or beside stairs.
    /// </summary>
    [SerializeField] private float m_maxTimeUntilTransformation = 2f;
    
    private bool m_canTransform;
    private Rigidbody2D m_rigidbody;
    
    /// <summary>
    /// Sinks the spawned floor goo slightly below the ground hit point.
    /// </summary>
    private float c_onFloorOffsetY = -0.05f;
    private float c_stairPushSpeed = 2f;
    private float c_stairDownCheckDistance = .5f;
    private float c_stairSideCheckDistance = 1.5f;
    
    /// <summary>
    /// Results of UtilityFunctions.TagCast; Update reads only the two flags, never the hit.
    /// </summary>
    private Tuple<bool, bool, RaycastHit2D> m_leftEdge;
    private Tuple<bool, bool, RaycastHit2D> m_rightEdge;
    private RaycastHit2D m_hitDown;
    private RaycastHit2D m_hitLeft;
    private RaycastHit2D m_hitRight;
    
    /// <summary>
    /// Start
    /// </summary>
    private void Start()
    {
        m_rigidbody = GetComponent<Rigidbody2D>();
        StartCoroutine(AllowTransformation(m_minTimeBeforeTransformation));
        StartCoroutine(ForceTransformation(m_maxTimeUntilTransformation));
    }

    /// <summary>
    /// Update
    /// </summary>
    private void Update()
    {
        // Each probe starts 1.5 units to one side of the blob and casts 0.5 units down against the
        // stair and ground layers, passing the tags Bridge, ConveyorBelt and IgnoreHammerGuy.
        m_leftEdge = UtilityFunctions.TagCast(transform.position + Vector3.right * c_stairSideCheckDistance, Vector2.down, c_stairDownCheckDistance, m_stairLayer, m_groundLayer, "Bridge", "ConveyorBelt", "IgnoreHammerGuy");
        m_rightEdge = UtilityFunctions.TagCast(transform.position + Vector3.left * c_stairSideCheckDistance, Vector2.down, c_stairDownCheckDistance, m_stairLayer, m_groundLayer, "Bridge", "ConveyorBelt", "IgnoreHammerGuy");
        m_hitDown = Physics2D.Raycast(transform.position, Vector2.down, c_stairDownCheckDistance, m_stairLayer);
        m_hitLeft = Physics2D.Raycast(transform.position, Vector2.left, c_stairSideCheckDistance, m_stairLayer);
        m_hitRight = Physics2D.Raycast(transform.position, Vector2.right, c_stairSideCheckDistance, m_stairLayer);

        // Multiplying x by 1.05 every frame compounds: after 10 frames the horizontal speed is
        // about 1.63 times its start value.
        if ((m_leftEdge.Item1 && m_leftEdge.Item2) || (m_rightEdge.Item1 && m_rightEdge.Item2))
        {
            m_rigidbody.velocity = Vector2.up * m_rigidbody.velocity.y + Vector2.right * m_rigidbody.velocity.x * 1.05f;
        }
        else if (m_hitDown)
        {
            DebugX.DrawRay(transform.position, Vector2.down, c_stairDownCheckDistance, Color.yellow);
            // A stair on the left pushes the blob right at c_stairPushSpeed (2) and keeps the
            // vertical speed so gravity still acts. Left is checked first, so stairs on both sides
            // push right.
            if (m_hitLeft)
            {
                DebugX.DrawRay(transform.position, Vector2.left, c_stairSideCheckDistance, Color.red);
                m_rigidbody.velocity = c_stairPushSpeed * Vector2.right + Vector2.up * m_rigidbody.velocity.y;
            }
            else if (m_hitRight)
            {
                DebugX.DrawRay(transform.position, Vector2.right, c_stairSideCheckDistance, Color.red);
                m_rigidbody.velocity = c_stairPushSpeed * Vector2.left + Vector2.up * m_rigidbody.velocity.y;
            }
            else
            {
                DebugX.DrawRay(transform.position, Vector2.right, c_stairSideCheckDistance, Color.green);
                DebugX.DrawRay(transform.position, Vector2.left, c_stairSideCheckDistance, Color.green);
                // With stairs only below, horizontal motion is cancelled and the blob drops
                // straight down.
                m_rigidbody.velocity = Vector2.up * m_rigidbody.velocity.y;
            }
        }
        else if (m_hitLeft)
        {
            DebugX.DrawRay(transform.position, Vector2.left, c_stairSideCheckDistance, Color.red);
            m_rigidbody.velocity = c_stairPushSpeed * Vector2.right + Vector2.up * m_rigidbody.velocity.y;
        }
        else if (m_hitRight)
        {
            DebugX.DrawRay(transform.position, Vector2.right, c_stairSideCheckDistance, Color.red);
            m_rigidbody.velocity = c_stairPushSpeed * Vector2.left + Vector2.up * m_rigidbody.velocity.y;
        }
        else if (m_canTransform && m_rigidbody.velocity.y < m_speedStandStillThreshold)
        {
            // Converts only when ground is less than 0.5 units below. For example, a blob at y 3.2
            // over ground hit at 2.9 gives a distance of 0.3 and transforms.
            if (Mathf.Abs(Physics2D.Raycast(transform.position, Vector2.down, Mathf.Infinity, m_groundLayer).point.y - transform.position.y)
                < c_stairDownCheckDistance)
            {
                TransformIntoGooOnFloor();
            }
        }
    }
    

    /// <summary>
    /// Transform into goo on floor
    /// </summary>
    private void TransformIntoGooOnFloor()
    {
        // Casts again so the new goo sits on the surface beneath the blob. It is parented to this
        // blob's parent, so it stays in the same hierarchy.
        Vector2 newGooPosition = Physics2D.Raycast(transform.position, Vector2.down, Mathf.Infinity, m_groundLayer).point;
        Instantiate(m_gooOnFloorPrefab, newGooPosition + Vector2.up * c_onFloorOffsetY, Quaternion.identity, transform.parent);
        // Destroying the object stops its coroutines, so ForceTransformation does not convert it a
        // second time after a normal landing.
        Destroy(gameObject);
    }

    /// <summary>
    /// Delay until can transform
    /// </summary>
    /// <param name="delay">The seconds</param>
    IEnumerator AllowTransformation(float delay)
    {
        yield return new WaitForSeconds(delay);
        m_canTransform = true;
    }
    
    /// <summary>
    /// Force transform after amount of seconds
    /// </summary>
    /// <param name="delay"></param>
    IEnumerator ForceTransformation(float delay)
    {
        yield return new WaitForSeconds(delay);
        TransformIntoGooOnFloor();
    }
}

/*
 * Gives a 2D rigidbody a one-off impulse and torque, usually when the object is enabled, and
 * settles it after it lands. OnEnable runs AddForce once, or on every enable when
 * m_activateOnEachEnable is set. It can also reparent the object into the current room or under
 * m_newParent, and can schedule self-destruction. On touching a ground or one-way layer, an object
 * without a PickupItem starts WaitForDisable. That coroutine turns physics simulation off once the
 * body rests on something tagged Ground.
 */
using LuckyTower;
using LuckyTower.RoomGeneration;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grand change to add force to objects in both X and Y axis
/// Considering using this on anything that may get added force
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class AddForceOnEnable : MonoBehaviour
{
    private Rigidbody2D m_rigidbody;

    [SerializeField]
    private bool m_activateOnEnable = true;

    [SerializeField]
    private bool m_activateOnEachEnable = false;//used when we want force to be applied when the object is re-enabled

    private bool m_activated;

    [SerializeField]
    private bool m_reparentToRoom;

    [SerializeField]
    private GameObject m_newParent;

    [SerializeField]
    private bool m_randomGravity;

    [SerializeField]
    private float m_destroyTime;

    [SerializeField]
    private Vector2 m_force;

    /// <summary>
    /// Inspector X force captured in Awake. AddForce overwrites m_force.x on every call, so it
    /// rebuilds from this value instead of compounding the previous scaled one.
    /// </summary>
    private float m_originalX;

    /// <summary>
    /// The Range attribute only limits the inspector. AddForce picks its scale factor between min
    /// and max, so with both at 1 the impulse is exactly m_force.
    /// </summary>
    [SerializeField]
    [Range(1, 10)]
    private float m_randomMin = 1;

    [SerializeField]
    [Range(1, 10)]
    private float m_randomMax = 1;

    [SerializeField]
    private float m_rotation;

    [SerializeField]
    private SpriteRenderer m_sprite;

    [SerializeField]
    private bool m_changeLayerToGroundOnHit;

    private PickupItem m_item;

    public enum ForceDirection
    {
        random,
        right,
        left
    }

    [SerializeField]
    private ForceDirection m_currentForceDirection;

    public ForceDirection CurrentForceDirection
    {
        get { return m_currentForceDirection; }
        set { m_currentForceDirection = value; }
    }
    private Collider2D m_lastGround;

    private const int GROUND_LAYER = 8;
    private const int ONEWAY_LAYER = 11;
    private const string c_debris = "Debris";

    /// <summary>
    /// Non-null while WaitForDisable is pending, so repeated ground contacts start only one wait.
    /// It is cleared on enable and when the wait ends.
    /// </summary>
    private Coroutine m_disableRoutine;

    private void Awake()
    {
        m_rigidbody = GetComponent<Rigidbody2D>();
        m_sprite = GetComponent<SpriteRenderer>();
        m_activated = false;
        m_originalX = m_force.x;
        m_item = GetComponent<PickupItem>();
        if(m_randomGravity)
        {
            // Gravity scale ends up between 1 and 2.
            m_rigidbody.gravityScale = 1 + UnityEngine.Random.Range(0f, 1f);
        }
    }

    private void OnEnable()
    {
        // Once activated, later enables also skip the reparenting and the destroy timer, not just
        // the force.
        if (m_activated && !m_activateOnEachEnable) return;

        m_disableRoutine = null;

        if (m_activateOnEnable) AddForce();

        if (m_reparentToRoom)
        {
            transform.SetParent(GameManager.Instance.CurrentRoom.transform);
        }
        if (m_newParent != null)
        {
            transform.SetParent(m_newParent.transform);
            // The new parent itself is moved under the current room, so this object ends up two
            // levels below the room.
            m_newParent.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
        }
        if (m_destroyTime > 0)
        {
            StartCoroutine(Destroy());
        }
    }
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if(m_item == null)//Only works with objects without PickupItem
        {
            if (collision.collider.gameObject.layer == GROUND_LAYER || collision.collider.gameObject.layer == ONEWAY_LAYER)
            {
                if (m_changeLayerToGroundOnHit)
                {
                    m_sprite.sortingLayerName = "Interactables";
                }
                if (gameObject.CompareTag(c_debris) && transform.childCount > 0)
                {
                    transform.GetChild(0).gameObject.transform.rotation = transform.rotation;
                    GetComponent<SpriteRenderer>().enabled = false;
                    foreach (ParticleSystem particle in gameObject.GetComponentsInChildren<ParticleSystem>())
                        particle.Play();
                }

                m_lastGround = collision.collider;
                if (m_disableRoutine == null)
                {
                    // Only the first landing starts the wait. Later hits just update m_lastGround,
                    // which the coroutine reads when it finishes.
                    m_disableRoutine = StartCoroutine(WaitForDisable());
                }               
            }
        }
    }

    /// <summary>
    /// Split from the OnEnable to be run on re-enable.
    /// Use with: m_activateOnEnable = false and m_activateOnEachEnable = true
    /// </summary>
    public void AddForce()
    {
        m_activated = true;
        // Turns simulation back on in case WaitForDisable switched it off after an earlier
        // landing.
        m_rigidbody.simulated = true;
        // Example: m_originalX 4 with direction left gives a multiplier in [-1, -0.5], so x lands
        // between -4 and -2. A zero multiplier, possible only from random, falls back to the
        // unscaled 4. The whole vector is then scaled by one random factor, so (-3, 6) times 2
        // becomes an impulse of (-6, 12).
        m_force.x = m_originalX;

        m_force.x *= EvaluateDirectionForce();
        if (m_force.x == 0)
        {
            m_force.x = m_originalX;
        }
        m_rigidbody.AddForce(m_force * UnityEngine.Random.Range(m_randomMin, m_randomMax), ForceMode2D.Impulse);
        m_rigidbody.AddTorque(m_rotation);
    }

    /// <summary>
    /// Returns a multiplier between -1.0f and 1.0f to adjust the force initiated horizontally
    /// </summary>
    public float EvaluateDirectionForce()
    {
        float xMult = 0f;

        switch (m_currentForceDirection)
        {
            case ForceDirection.random:
                xMult = UnityEngine.Random.Range(-1.0f, 1.0f); break;
            case ForceDirection.left:
                xMult = UnityEngine.Random.Range(-1.0f, -0.5f); break;
            case ForceDirection.right:
                xMult = UnityEngine.Random.Range(0.5f, 1.0f); break;
        }
        return xMult;
    }
    
    private IEnumerator Destroy()
    {
        yield return new WaitForSeconds(m_destroyTime); 
        Destroy(gameObject);
    }

    private IEnumerator WaitForDisable()
    {
        yield return new WaitForSeconds(2);
        // Waits at least two seconds, then until the speed is near zero. Only a body resting on a
        // collider tagged Ground has simulation turned off; otherwise the routine just clears
        // itself so the next ground hit can start a new wait.
        yield return new WaitUntil(() => m_rigidbody.velocity.magnitude < 0.001f);
        if (m_lastGround.CompareTag("Ground"))
        {
            m_rigidbody.simulated = false;
            m_disableRoutine = null;
        }
        else
        {
            m_disableRoutine = null;
        }
    }
}

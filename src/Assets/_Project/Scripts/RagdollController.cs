/*
 * Ties a character's ragdoll physics to the character's death and to being picked up, dropped or
 * thrown. Initialize subscribes Die, PickedUp and Dropped to the character and its PickupItem.
 * Picking up hooks SwitchHands into the player's hand-switch event through the OnSwitchHands
 * delegate field, and dropping or destroying unhooks it. Dead bodies get heavier arms and active
 * effectors while carried. After death or a throw, the bodies and colliders come back on only once
 * WaitForGrounded sees the item land or stop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;

/// <summary>
/// every ragdoll needs this its part of the character prefab and pickable items
/// </summary>
public class RagdollController : MonoBehaviour
{
    [SerializeField] private Rigidbody2D[] m_rigidbodies;
    [SerializeField] private PlatformEffector2D[] m_platformEffectors;
    /// <summary>
    /// Effectors switched on only while a dead body is carried, and off again when it is dropped.
    /// </summary>
    [SerializeField] private PlatformEffector2D[] m_NoCollision;
    [SerializeField] private Collider2D[] m_colliders;
    [SerializeField] private Character m_character;
    [SerializeField] private CircleCollider2D m_colliderHandFront = null;
    [SerializeField] private Rigidbody2D m_rigidbodyArmFront1 = null;
    [SerializeField] private Rigidbody2D m_rigidbodyArmFront2 = null;
    [SerializeField] private Rigidbody2D m_rigidbodyArmBack1 = null;
    [SerializeField] private Rigidbody2D m_rigidbodyArmBack2 = null;
    [SerializeField] private BoxCollider2D m_colHead = null;
    PickupItem m_item;
    bool m_isPickedUp;
    readonly string c_nearInteractable = "nearInteractable";
    readonly string c_fogStairs = "fogStairs";

    /// <summary>
    /// The same delegate instance is used for adding and removing, so the unsubscribe in Dropped
    /// and OnDestroy matches the earlier subscribe.
    /// </summary>
    System.Action OnSwitchHands;

    /// <summary>
    /// this is a property to describe if the ragdoll is picked up or not (false is base);
    /// </summary>
    public bool IsPickedUp
    {
        get { return m_isPickedUp; }
        set { m_isPickedUp = value; }
    }


    // Start is called before the first frame update
    void Start()
    {
        // Subscriptions are added on each call, so running Initialize again would make every
        // handler fire twice.
        Initialize();

        if (m_colliders != null)
        {
            foreach (var col in m_colliders)
            {
                col.usedByEffector = false;
            }
        }

        //Collider für den Kopf soll im Gegensatz zu den anderen mit platformen kollidieren
        if (m_colHead != null)
        {
            // Set after the loop, so the head keeps its effector flag even if it is also listed in
            // m_colliders.
            m_colHead.usedByEffector = true;
        }

    }
    private void OnDestroy()
    {
        // Unhooks in case the ragdoll is destroyed while still held.
        if (Player.CurrentPlayer != null)
        {
            Player.CurrentPlayer.Actions.OnSwitchHands -= OnSwitchHands;
        }
    }

    /// <summary>
    /// teakes the player input of the scene and fills the item and character variables and adjusts the picked up and dropped methods to the picked up jobj
    /// </summary>
    public void Initialize()
    {
        // Both links are required; if either is missing, an error is logged and no handlers are
        // attached, so death and pickup change nothing.
        if (m_character == null)
        {
            DebugX.LogError("RagdollController on " + this.gameObject.name + " has no Character linked in the inspector");
            return;
        }

        m_item = m_character.GetComponent<PickupItem>();

        if (m_item == null)
        {
            DebugX.LogError("RagdollController on " + m_character.Stats.CharacterName + " has no Item linked in the inspector");
            return;
        }

        m_character.Actions.OnDeath += () => Die();
        m_item.OnPickupEvent += (x) => PickedUp();
        m_item.OnDropEvent += (x) => Dropped();
        OnSwitchHands += () => SwitchHands();
    }

    /// <summary>
    /// sets the ispickedup bool to true and loading deactivates collider and rigidbodys
    /// </summary>
    private void PickedUp()
    {
        // Subscribed before the death check, so living characters that are picked up still react
        // to hand switches.
        Player.CurrentPlayer.Actions.OnSwitchHands += OnSwitchHands;
        m_isPickedUp = true;

        // Everything below applies to dead bodies only.
        if (!m_character.Stats.Dead)
            return;

        if (m_NoCollision != null)
        {
            foreach (var platform in m_NoCollision)
            {
                platform.enabled = true;
            }
        }

        if (m_rigidbodyArmFront1 != null)
        {
            // The upper arm segment gets five times normal gravity and the lower one normal
            // gravity; the second segments must be assigned whenever the first ones are, since
            // only the first is checked.
            m_rigidbodyArmFront1.gravityScale = 5f;
            m_rigidbodyArmFront2.gravityScale = 1f;
            if (m_rigidbodyArmBack1 != null)
            {
                m_rigidbodyArmBack1.gravityScale = 5;
                m_rigidbodyArmBack2.gravityScale = 1;
            }
        }
    }

    /// <summary>
    /// sets if pickedup loading back to reactivates colliders and rigidbodys (simulated)
    /// </summary>
    private void Dropped()
    {
        Player.CurrentPlayer.Actions.OnSwitchHands -= OnSwitchHands;

        if (m_colliderHandFront != null)
        {
            // Reset on every drop, whether the character is dead or alive.
            m_colliderHandFront.radius = 0.07f;
        }

        m_isPickedUp = false;

        if (!m_character.Stats.Dead)
            return;

        if (m_NoCollision != null)
        {
            foreach (var platform in m_NoCollision)
            {
                platform.enabled = false;
            }
        }

        // A throw keeps the bodies unsimulated and the colliders off until WaitForGrounded reports
        // landing; a plain drop restores them at once.
        if (Player.CurrentPlayer.Actions.ThrowItem)
        {
            if (m_rigidbodies != null && m_colliders != null)
            {
                foreach (var r in m_rigidbodies)
                {
                    r.bodyType = RigidbodyType2D.Kinematic;
                    r.simulated = false;
                }

                foreach (var c in m_colliders)
                {
                    c.enabled = false;
                }

                StartCoroutine(WaitForGrounded(() =>
                {
                    foreach (var r in m_rigidbodies)
                    {
                        r.bodyType = RigidbodyType2D.Dynamic;
                        r.simulated = true;
                    }

                    foreach (var c in m_colliders)
                    {
                        c.enabled = true;
                    }
                }));
            }
        }
        else
        {
            if (m_rigidbodies != null && m_colliders != null)
            {
                foreach (var r in m_rigidbodies)
                {
                    r.bodyType = RigidbodyType2D.Dynamic;
                    r.simulated = true;
                }

                foreach (var c in m_colliders)
                {
                    c.enabled = true;
                }
            }
        }


    }

    /// <summary>
    /// sets the offsfet of the weapon collider when the player holds the ragdoll in his weapon hand
    /// </summary>
    private void SwitchHands()
    {
        // The second-hand offset is set first; if the ragdoll is also the current weapon, the
        // weapon-hand offset assigned after it wins.
        if (Player.CurrentPlayer.Stats.ItemInSecondHand != null && Player.CurrentPlayer.Stats.ItemInSecondHand.Renderer != null && Player.CurrentPlayer.Stats.ItemInSecondHand.gameObject == this.gameObject)
        {
            if (m_colliderHandFront != null)
            {
                m_colliderHandFront.offset = new Vector2(0.54f, -0.11f);
            }
        }
        if (Player.CurrentPlayer.Stats.HasWeapon && Player.CurrentPlayer.Stats.WeaponItem.Renderer != null && Player.CurrentPlayer.Stats.CurrentWeapon.gameObject == this.gameObject && m_colliderHandFront != null)
        {
            m_colliderHandFront.offset = new Vector2(0.54f, 0.05f);
        }
    }

    /// <summary>
    /// enables refdoll mode after the characters death depending on CurrentDamageType
    /// </summary>
    private void Die()
    {
        // A DamageType animator value of 1 leaves the ragdoll physics untouched on death.
        if (m_character.Components.Animator.GetAnimatorFloat("DamageType") == 1f)
            return;

        System.Action doSomething = () =>
        {
            if (m_rigidbodies != null && m_colliders != null)
            {
                foreach (var r in m_rigidbodies)
                {
                    r.bodyType = RigidbodyType2D.Dynamic;
                    r.simulated = true;
                }

                foreach (var c in m_colliders)
                {
                    c.enabled = true;
                }

                if (m_rigidbodyArmFront1 != null)
                {
                    m_rigidbodyArmFront1.gravityScale = 1f;
                    // Dying resets every arm segment to normal gravity, undoing the heavier upper
                    // arms set while carried.
                    m_rigidbodyArmFront2.gravityScale = 1f;
                    if (m_rigidbodyArmBack1 != null)
                    {
                        m_rigidbodyArmBack1.gravityScale = 1f;
                        m_rigidbodyArmBack2.gravityScale = 1f;
                    }
                }
            }
        };

        // Coroutines cannot start on an inactive object, so an inactive body gets its physics back
        // immediately instead of waiting to land.
        if (gameObject.activeInHierarchy)
            StartCoroutine(WaitForGrounded(doSomething));
        else
            doSomething?.Invoke();
    }

    /// <summary>
    /// checks if the thrown ragdoll is grounded to prevent it from phasing through the floor
    /// </summary>
    private IEnumerator WaitForGrounded(System.Action a)
    {
        // The first check happens one frame later, so even a body already at rest waits one frame.
        yield return null;

        yield return new WaitUntil(() =>
        {
            // Ends the wait on landing or at a speed of 0.01 units per second or less; it checks
            // the item's rigidbody, not the bone bodies.
            return m_item.Grounded || m_item.Rigidbody.velocity.magnitude <= 0.01f;
        });

        a?.Invoke();
    }
}

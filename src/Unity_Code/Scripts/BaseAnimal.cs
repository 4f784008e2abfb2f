/*
 * Shared life cycle for throwable animals. It links PickupItem pickup, drop and ground events to
 * animator parameters and to held, just-dropped, immortal and dead flags. Start wires those
 * events, puts the animal into the dropped state, and hooks the Weapon so the first hit of each
 * kind zeroes Damagable health. Die is the single path into the dead state: it fires OnDeathEvent
 * and removes the Damagable. Movement scripts read Dead and HeldByPlayer and call the moving and
 * staying animation helpers.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using System;
using UnityEngine;

public class BaseAnimal : MonoBehaviour
{
    [SerializeField]
    protected bool m_startAsDead;

    protected bool m_dead;
    public bool Dead
    {
        get { return m_dead; }
        set { m_dead = value; }
    }
    protected bool m_heldByPlayer;
    public bool HeldByPlayer
    {
        get { return m_heldByPlayer; }
        set { m_heldByPlayer = value; }
    }
    protected bool m_wasJustDropped;
    /// <summary>
    /// Die ignores calls while this is set. GetSetDown sets it, and LandOnGround always clears it,
    /// even when it returns early.
    /// </summary>
    protected bool m_immortal;

    protected Animator m_animator;
    protected Rigidbody2D m_rigidbody;
    protected PickupItem m_pickupItem;
    protected Damagable m_damagable;
    protected Weapon m_weapon;

    protected const float c_epsilon = 0.01f;

    //Animations
    protected const string c_deadBool = "Dead_Bool";
    protected const string c_deadTrigger = "Dead";
    protected const string c_heldByPlayerBool = "HeldByPlayer";
    protected const string c_droppedByPlayerTrigger = "drop";
    protected const string c_groundTrigger = "ground";
    protected const string c_moveTrigger = "Jump";
    protected const string c_stayTrigger = "Sit";

    public System.Action OnDeathEvent;

    protected virtual void Start()
    {
        //Get Components
        GetComponentReferences();

        //Add events
        m_pickupItem.OnPickupEvent += c => { GetPickedUp(); };
        m_pickupItem.OnDropEvent += x => { GetSetDown(); };
        m_pickupItem.OnGroundEvent += () => { LandOnGround(); };

        // Treats the animal as freshly dropped at start, so it stays immortal and just-dropped
        // until its first ground event.
        GetSetDown();

        // some weapons seem to destroy components of hit objects instead of the objects themselves,
        // if any of the hit objects is the animal, this will cause error spam, add a handler to each weapon
        // to ensure the animal is deleted only once
        HandleDamageableEvents();

        //Kill the object if it starts the level as dead
        //This is on the base class level so as to account for animals with children objects
        if(m_startAsDead)
        {
            m_animator.SetBool(c_deadBool, true);
            m_animator.SetTrigger(c_deadTrigger);
            // GetSetDown above made the animal immortal; clearing the flag here lets this Die call
            // go through.
            m_immortal = false;
            Die();
        }
    } 

    protected virtual void OnEnable()
    {
        // OnEnable runs before Start on the first enable, so references are fetched here as well,
        // before the animator is touched. On a re-enable, the held and dead bools are pushed back
        // into the animator.
        GetComponentReferences();
        m_animator.SetBool(c_heldByPlayerBool, m_heldByPlayer);
        m_animator.SetBool(c_deadBool, m_dead);
    }

    /// <summary>
    /// Set references to any components needed on this object or its children
    /// </summary>
    protected virtual void GetComponentReferences()
    {
        m_animator = GetComponent<Animator>();
        m_rigidbody = GetComponent<Rigidbody2D>();
        m_pickupItem = GetComponent<PickupItem>();
        m_damagable = GetComponent<Damagable>();
        m_weapon = GetComponent<Weapon>();
    }

    protected void HandleDamageableEvents()
    {
        // Each handler unsubscribes itself on its first call, so health is zeroed at most once per
        // hit type. The Damagable null check covers the case where Die has already destroyed that
        // component.
        Action<Damagable> removeOmDamageableHitHandler = null;
        removeOmDamageableHitHandler = x =>
        {
            // Decoration hits leave health alone but still unsubscribe the handler.
            if (x.DamagableType != Damagable.DamagableTypes.Decoration && m_damagable != null)
            {
                m_damagable.Health = 0;
            }
            m_weapon.OnDamagableHit -= removeOmDamageableHitHandler;
        };
        m_weapon.OnDamagableHit += removeOmDamageableHitHandler;

        Action<PickupItem> removeItemHandler = null;
        removeItemHandler = x =>
        {
            if (m_damagable != null)
            {
                m_damagable.Health = 0;
            }
                        
            m_weapon.OnItemHit -= removeItemHandler;
        };
        m_weapon.OnItemHit += removeItemHandler;

        Action<Character> removeEnemyHandler = null;
        removeEnemyHandler = x =>
        {
            if (m_damagable != null)
            {
                m_damagable.Health = 0;
            }
            m_weapon.OnEnemyHit -= removeEnemyHandler;
        };
        m_weapon.OnEnemyHit += removeEnemyHandler;
    }

    /// <summary>
    /// Check if the object has been thrown at the ground
    /// </summary>
    protected virtual void OnTriggerEnter2D(Collider2D collision)
    {
        if (m_dead) return;


        // A just-dropped animal dies on touching a collider whose parent chain holds a
        // LevelElement tagged Wall. Die still refuses while m_immortal is set.
        if (collision.gameObject.transform.parent?.GetComponentInParent<LevelElement>() is LevelElement wall 
            && wall.tag == "Wall" && m_wasJustDropped)
        {
            Die();
        }

        //Kill if hit by stomper
        Transform stomperTf = collision.gameObject.transform.parent;
        // The Stomper sits on the collider's parent. The kill only counts when the stomping
        // collider is above the animal's pivot.
        if(stomperTf?.GetComponent<Stomper>() != null && collision.gameObject.transform.position.y > gameObject.transform.position.y)
        {
            Die();
        }
    }

    /// <summary>
    /// Begin the animal's death sequence
    /// </summary>
    public virtual void Die()
    {
        if(m_dead || m_immortal) return;

        // localEulerAngles.z runs from 0 to 360, so any tilt, including angles near 360, is
        // snapped upright.
        if(Mathf.Abs(transform.localEulerAngles.z) >= c_epsilon) transform.localRotation = Quaternion.identity;
        m_dead = true;
        m_animator.SetBool(c_deadBool, true);
        m_animator.SetTrigger(c_deadTrigger);
        OnDeathEvent?.Invoke();
        m_rigidbody.gravityScale = 1;
        m_rigidbody.velocity = Vector2.zero;
        m_pickupItem.DisablePickupIndicator = false;
        // Removing the Damagable ends health handling; later Weapon handlers then see it as null.
        Destroy(m_damagable);
    }

    /// <summary>
    /// Hide the enemy from the level and make it unable to interact with anything until placed.
    /// </summary>
    protected virtual void GetPickedUp()
    {
        m_heldByPlayer = true;
        m_animator.SetBool(c_heldByPlayerBool, true);
        m_rigidbody.gravityScale = 1;
    }

    protected virtual void GetSetDown()
    {
        m_heldByPlayer = false;
        m_wasJustDropped = true;
        m_immortal = true;

        //Begin fly through the air
        m_animator.SetTrigger(c_droppedByPlayerTrigger);
        m_animator.SetBool(c_heldByPlayerBool, false);

        if (Mathf.Abs(transform.localEulerAngles.z) >= c_epsilon) transform.localRotation = Quaternion.identity;
    }

    protected virtual void LandOnGround()
    {
        m_immortal = false;
        // Immortality ends on every ground event, but the landing effects run only once per drop
        // and not while moving upward. For example, a bounce with velocity.y 0.5 leaves
        // m_wasJustDropped true until a later ground event.
        if (!m_wasJustDropped || m_rigidbody.velocity.y > 0) return;
        
        m_wasJustDropped = false;
        m_animator.SetTrigger(c_groundTrigger);
        m_rigidbody.velocity = Vector2.zero;
        m_rigidbody.freezeRotation = true;
        transform.rotation = Quaternion.identity;
    }

    public void InvokeMovingAnimation()
    {
        m_animator.SetTrigger(c_moveTrigger);
        m_animator.ResetTrigger(c_stayTrigger);

    }

    public void InvokeStayingAnimation()
    {
        m_animator.SetTrigger(c_stayTrigger);
        m_animator.ResetTrigger(c_moveTrigger);
    }
}

/*
 * Adds reactive behaviour to an item that lives under a pickup, weapon or loot-drop object.
 * InitializeSpecialItem looks up those parent components and subscribes to their events. Each
 * event routes to a virtual hook (Pickup, Drop, HitGround, Attack, EnemyHit and others), and the
 * hooks drive animator parameters and raise the matching UnityEvents. The 2D trigger callbacks
 * decide when a character or object entering the collider calls one of the Trigger overloads,
 * which subclasses fill in. The flags m_onGround, m_inHand, m_justDropped, m_triggered and
 * m_justHit are shared between the event hooks and the trigger callbacks, so these hooks must keep
 * them current.
 */
using System.Collections;
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Items
{
  /// <summary>
  /// Special item: meant to be used with a Trap
  /// </summary>
  public class SpecialItem : Trap
  {
    [SerializeField] private LayerMask m_targetMask;
    [SerializeField] private bool m_reparent;
    [SerializeField] private bool m_triggerOnMonster;
    [SerializeField] private float m_justDroppedTime = 2.0f;
    [SerializeField] private int m_npcSpeedModifier = 18;
    [SerializeField] private bool m_playGroundAnimationAfterHover = true;
    [SerializeField] public UnityEvent PickUpEvent;
    [SerializeField] public UnityEvent AttackEvent;
    [SerializeField] public UnityEvent EnemyHitEvent;
    [SerializeField] public UnityEvent DropEvent;
    [SerializeField] public UnityEvent HitGroundEvent;
    protected Weapon m_parentWeapon;
    protected PickupItem m_parentItem;
    protected Animator m_animator;
    protected DropItem m_dropItem;
    protected Collider2D m_collider;
    private float m_startTime;
    protected bool m_initialized;
    [SerializeField] protected bool m_onGround;
    protected bool m_inHand;
    protected bool m_justDropped;
    protected bool m_triggered;

    [Header("Debug")]
    [SerializeField] private bool m_restartAvoidAnimation = true;

    /// <summary>
    /// Hashes are computed once per instance. Every animator call first checks
    /// m_animationParameters, so an animator that lacks a parameter is simply left alone.
    /// </summary>
    private int m_groundBoolParam = Animator.StringToHash("groundBool");
    private int m_groundParam = Animator.StringToHash("ground");
    private int m_pickupParam = Animator.StringToHash("pickup");
    private int m_dropParam = Animator.StringToHash("drop");
    private int m_attackParam = Animator.StringToHash("attack");
    /// <summary>
    /// Filled from the parent animator's parameter list during initialization. It stays empty when
    /// there is no Animator, so every Contains check fails and no animator call is made.
    /// </summary>
    protected List<int> m_animationParameters = new List<int>();
    /// <summary>
    /// Only the player branch of OnTriggerEnter2D reads this flag; NPCs and plain objects ignore
    /// it.
    /// </summary>
    protected bool m_allowTrigger = true;
    /// <summary>
    /// Set by the parent's hit event and cleared at the end of the next HitGroundRoutine. Only
    /// ShouldPlayGroundAnimation reads it.
    /// </summary>
    protected bool m_justHit;

    public LayerMask TargetMask
    {
      get { return m_targetMask; }
      set { m_targetMask = value; }
    }

    public bool OnGround
    {
      get { return m_onGround; }
      set { m_onGround = value; }
    }

    public PickupItem ParentItem
    {
      get { return m_parentItem; }
      set { m_parentItem = value; }
    }

    public bool AllowTrigger { get => m_allowTrigger; set => m_allowTrigger = value; }

    protected virtual void Start()
    {
      InitializeSpecialItem();
    }

    public virtual void InitializeSpecialItem()
    {
      // The method is public and may run before Start. The guard keeps the anonymous listeners
      // below from being subscribed twice, since they can't be removed afterwards.
      if (m_initialized)
      {
        return;
      }

      m_parentWeapon = GetComponentInParent<Weapon>();
      m_parentItem = GetComponentInParent<PickupItem>();
      m_dropItem = GetComponentInParent<DropItem>();
      m_collider = GetComponent<Collider2D>();
      m_animator = GetComponentInParent<Animator>();
      if (m_animator)
      {
        // The animator's state is kept while disabled because Attack and DisableAnimator switch it
        // on and off.
        m_animator.keepAnimatorStateOnDisable = true;
        foreach (var param in m_animator.parameters)
        {
          m_animationParameters.Add(param.nameHash);
        }
      }

      if (m_parentWeapon)
      {
        m_parentWeapon.OnWeaponUse.AddListener(() => { Attack(); });
        m_parentWeapon.OnEnemyHit += (Character x) => { EnemyHit(x); };
        m_parentWeapon.OnDamagableHit += (Damagable x) => { DamagableHit(x); };
        m_parentWeapon.OnItemHit += (PickupItem x) => { ItemHit(x); };
      }

      if (m_dropItem)
      {
        m_dropItem.OnLootDropped.AddListener(() => { Loot(); });
      }

      if (m_parentItem)
      {
        m_parentItem.OnPickupEvent += (Character c) => { Pickup(); };
        m_parentItem.OnDropEvent += (bool x) => { Drop(x); };
        m_parentItem.OnGroundEvent += () => { HitGround(); };
        m_parentItem.OnGetHitEvent += (PickupItem x) => { GetHit(x); };
        // Delegates run in subscription order, so GetHit sees m_justHit as it was before this hit,
        // and the flag is set afterwards.
        m_parentItem.OnGetHitEvent += (PickupItem x) => { m_justHit = true; };
      }

      // HitGroundRoutine compares against this time. With m_justDroppedTime 2.0, a landing 1.5 s
      // after initialization starts no just-dropped window; a landing at 3 s does.
      m_startTime = Time.time;
      m_justDropped = false;
      m_initialized = true;
    }

    public void Reparent()
    {
      if (m_reparent)
      {
        // This needs m_parentItem, which must be non-null whenever m_reparent is set.
        m_parentItem.transform.parent = GameManager.Instance.CurrentRoom.transform;
      }
    }

    /// <summary>
    /// By default nothing is consumed and false is returned; subclasses that act on use return
    /// true.
    /// </summary>
    public virtual bool Use(Character character)
    {
      return false;
    }

    protected void OnTriggerEnter2D(Collider2D collision)
    {
      // OR-ing the layer bit leaves the mask unchanged only if that bit is already set. For
      // example, mask 0b0100 with layer 2 gives 1<<2 = 0b0100, which matches. The character must
      // also be on the same level layer as the item.
      if (
        m_targetMask == (m_targetMask | (1 << collision.gameObject.layer))
        && collision.GetComponentInParent<Character>() != null
        && LevelLayer == collision.GetComponentInParent<Character>().Stats.CurrentLayer
      )
      {
        Character character = collision.GetComponentInParent<Character>();
        if (character.Stats.CharacterType == CharacterTypes.Player)
        {
          // A Monkey player never sets off the item.
          if (character.CharacterName == LocaDatabase.Characters.Monkey)
          {
            return;
          }

          // Only the collider tagged Player counts, so other child colliders of the player don't
          // trigger twice.
          if (collision.gameObject.CompareTag("Player") && m_allowTrigger)
          {
            Trigger(character);
          }
        }
        else
        {
          // && binds tighter than ||, so an untriggered NPC fires the trap in three cases: an area
          // trap pushes it against its facing, its movement input is off, or the item is still in
          // its just-dropped window.
          if (
            (character.Stats.AreaTrapVelocity != Vector2.zero
            && Mathf.Sign(character.Stats.AreaTrapVelocity.x) != Mathf.Sign(character.Stats.Direction.x)
            || !character.Actions.AllowMovementInput || m_justDropped)
            && !m_triggered
          )
          {
            // A Gambler in its push-back state is skipped entirely.
            if (character.GetType() == typeof(Gambler) && (character.Actions as GamblerAction).IsGamblerInPushBack())
            {
              return;
            }

            Trigger(character);
          }
          else if (!m_triggered && character.Stats.Health > 0)
          {
            if (m_triggerOnMonster && !m_onGround)
            {
              Trigger(character);
            }
            else if (character.Stats.Waypoints.Count == 0)
            {
              // The multiplier is keyed by this gameObject so OnTriggerExit2D can remove exactly
              // this slowdown. Characters following waypoints are not slowed.
              character.Stats.AddMultiplier(gameObject, m_npcSpeedModifier);
            }

            character.Components.Animator.SetAnimatorParameter("WalkCareful", 1.0f);

            // With m_restartAvoidAnimation true (the default), walk restarts on every entry.
            // Otherwise it restarts only once "walk careful" is at least 70% through.
            if (
              m_restartAvoidAnimation
              || (character.Components.Animator.IsAnimationState("walk careful", 0)
              && character.Components.Animator.GetAnimationStateProgress("walk careful", 0) >= 0.7f)
            )
            {
              character.Components.Animator.PlayAnimationState("walk", 0, 0.0f);
            }
          }
          else
          {
            // This case covers an NPC that is dead, or that meets an already triggered item. It is
            // passed on as a plain GameObject.
            Trigger(collision.gameObject);
          }
        }
      }
      else if (
        UtilityFunctions.LayerInMask(TargetMask, collision.gameObject.layer)
        && collision.GetComponentInParent<Character>() == null
      )
      {
        Trigger(collision.gameObject);
      }
    }

    protected void OnTriggerExit2D(Collider2D collision)
    {
      // The same filter as on entry, so the slowdown and the WalkCareful flag are undone for the
      // same characters that received them.
      if (
        m_targetMask == (m_targetMask | (1 << collision.gameObject.layer))
        && collision.GetComponentInParent<Character>() != null
        && LevelLayer == collision.GetComponentInParent<Character>().Stats.CurrentLayer
        )
      {
        Character character = collision.GetComponentInParent<Character>();
        if (character.Stats.CharacterType != CharacterTypes.Player)
        {
          if (character.Stats.Waypoints.Count == 0)
          {
            character.Stats.RemoveMultiplier(gameObject);
          }

          character.Components.Animator.SetAnimatorParameter("WalkCareful", 0.0f);
        }

        // ExitTrigger is called only after a trigger has actually happened.
        if (m_triggered)
        {
          ExitTrigger();
        }
      }
    }

    protected virtual void HitGround()
    {
      // Ground events that arrive while the item is held are ignored.
      if (m_inHand)
      {
        return;
      }

      // StartCoroutine can't run on an inactive object, so landing is skipped in that case.
      if (gameObject.activeSelf)
      {
        StartCoroutine(HitGroundRoutine());
      }
    }

    private IEnumerator HitGroundRoutine()
    {
      if (m_collider)
      {
        m_collider.enabled = true;
      }

      // The level layer is re-derived from the landing position, so layer checks in
      // OnTriggerEnter2D use where the item ended up.
      LevelLayer = LevelLayers.LayerManager.GetOwnLayerWithPosition(gameObject);
      LevelLayers.LayerManager.MoveToLayer(gameObject, LevelLayer);

      if (m_animationParameters.Contains(m_groundParam) && ShouldPlayGroundAnimation())
      {
        // Clearing a pending drop trigger stops the drop animation from playing again after the
        // ground animation.
        m_animator.ResetTrigger(m_dropParam);
        m_animator.SetTrigger(m_groundParam);
      }

      if (m_animationParameters.Contains(m_groundBoolParam) && ShouldPlayGroundAnimation())
      {
        m_animator.SetBool(m_groundBoolParam, true);
      }
      HitGroundEvent?.Invoke();
      // The wait uses real time, so it ignores timeScale. During these 0.1 s m_onGround is still
      // false, so thrown-item rules in OnTriggerEnter2D still apply.
      yield return new WaitForSecondsRealtime(0.1f);
      m_onGround = true;

      m_justHit = false;
      // The just-dropped window only opens once m_justDroppedTime has passed since initialization.
      if (m_startTime + m_justDroppedTime < Time.time)
      {
        StartCoroutine(JustDroppedTime());
      }
    }

    private IEnumerator JustDroppedTime()
    {
      // While this flag is true, any untriggered NPC entering the collider sets off the item.
      m_justDropped = true;
      yield return new WaitForSeconds(m_justDroppedTime);
      m_justDropped = false;
    }

    protected virtual void Pickup()
    {
      m_inHand = true;
      m_onGround = false;
      if (m_collider)
      {
        // Turning the collider off stops trigger callbacks while the item is held.
        // HitGroundRoutine turns it back on.
        m_collider.enabled = false;
      }
      if (m_animationParameters.Contains(m_pickupParam))
      {
        m_animator.SetTrigger(m_pickupParam);
      }

      if (m_animationParameters.Contains(m_groundBoolParam))
      {
        m_animator.SetBool(m_groundBoolParam, false);
      }
      PickUpEvent?.Invoke();
    }

    protected virtual void Drop(bool addRandomVector)
    {
      m_inHand = false;
      if (m_animationParameters.Contains(m_pickupParam))
      {
        m_animator.ResetTrigger(m_pickupParam);
      }

      if (m_animationParameters.Contains(m_dropParam))
      {
        m_animator.SetTrigger(m_dropParam);
      }
      DropEvent?.Invoke();
    }

    protected virtual void Attack()
    {
      if (m_animationParameters.Contains(m_attackParam))
      {
        // The animator is switched on just for the attack, and DisableAnimator turns it off again
        // after 0.3 s. The coroutine is started by name, so the method name must stay as it is.
        m_animator.enabled = true;
        m_animator.SetTrigger(m_attackParam);
        StartCoroutine("DisableAnimator");
      }
      AttackEvent?.Invoke();
    }

    protected virtual void EnemyHit(Character c)
    {
      EnemyHitEvent?.Invoke();
    }

    protected virtual void DamagableHit(Damagable d)
    { }

    protected virtual void ItemHit(PickupItem i)
    { }

    protected virtual void GetHit(PickupItem gotHitFrom)
    { }

    protected virtual void Loot()
    { }

    /// <summary>
    /// Empty hooks for subclasses; the base class only decides when they are called.
    /// </summary>
    protected virtual void Trigger(Character character)
    { }

    protected virtual void Trigger(GameObject collisionObject)
    { }

    protected virtual void ExitTrigger()
    { }

    private IEnumerator DisableAnimator()
    {
      yield return new WaitForSeconds(0.3f);
      m_animator.enabled = false;
    }

    private bool ShouldPlayGroundAnimation()
    {
      // Items that were neither dropped by the player nor dropped as loot, and items landing after
      // a hit, follow m_playGroundAnimationAfterHover. Player drops and loot always play the
      // animation. This needs m_parentItem to be set.
      if ((!m_parentItem.DroppedByPlayer && !m_parentItem.DroppedAsLoot) || m_justHit)
      {
        return m_playGroundAnimationAfterHover;
      }
      else
      {
        return true;
      }
    }
  }
}

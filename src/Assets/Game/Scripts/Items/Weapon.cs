/*
 * A weapon moves through a small state machine: WeaponInputStart sets Start, StartDamage switches
 * hit detection on (and Use when swung), StopDamage or Interrupt switch it off, and the
 * WeaponState getter turns Stop or Interrupted back into Idle once CooldownTime has passed. While
 * damage is on, FixedUpdate calls DetectHits every physics step; it gathers colliders from a box
 * in front of the holder or from the weapon's own bounds and sends each through HitCollider.
 * m_hitObjects allows one hit per object for each StartDamage. Statuses from AddEffect live in
 * m_currentStatus and pass to characters on hit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Sits beside a PickupItem (and on characters and corpses that can be carried): it is what a character swings or
/// throws. While its damage is on, everything on the target layers within its reach (held) or touching it (thrown or
/// pushed) is hit once: characters through CharacterAction.GetDamaged, damagables through Damagable.GetDamaged,
/// other items get pushed.
/// </summary>
public class Weapon : MonoBehaviour, IDamageSource, IAffectedByPotion
{
    #region Enums
    /// <summary>
    /// Always changed through WeaponState, so each change stamps its time; Stop and Interrupted
    /// fall back to Idle when read after the cooldown.
    /// </summary>
    public enum WeaponStates
    {
        WeaponIdle,
        WeaponStart,
        WeaponUse,
        WeaponStop,
        WeaponInterrupted,
    }

    /// <summary>Ordered; the value is the damage dealt (cast to int).</summary>
    public enum DamageSteps
    {
        None = 0,
        Light = 1,
        Medium = 2,
        Heavy = 3,
        /// <summary>
        /// Kill deals 99 through the plain cast in DamageAmount; None deals 0, which skips
        /// GetDamaged in HitCharacter yet still lets a status through.
        /// </summary>
        Kill = 99,
    }

    /// <summary>
    /// Taken from the item's Knockback in GetKnockback; anything but Medium or Heavy uses the light
    /// force.
    /// </summary>
    public enum KnockbackStrength
    {
        Light,
        Medium,
        Heavy,
    }

    public enum WeaponType
    {
        None,
        Sharp,
        Blunt,
    }
    #endregion

    #region Serialized Fields
    [Header("Weapon")]
    [SerializeField] private WeaponType m_weaponType = WeaponType.None;
    [SerializeField, Tooltip("The weapon is a living being (a carried character)")]
    private bool m_isAlive;
    [SerializeField, Tooltip("Hurts the one who holds it: it wiggles free after the hold time and deals the damage on release")]
    private bool m_canHurt;
    [SerializeField] private bool m_rangedWeapon;
    [SerializeField] private bool m_preventAllMovementWhileInUse;
    [SerializeField, Tooltip("Seconds after a stopped or interrupted attack before the weapon is idle again")]
    private float m_cooldownTime = 0.2f;
    [SerializeField, Tooltip("Seconds a hurting weapon can be held")]
    private float m_holdTime = 2f;
    [SerializeField] private List<int> m_attackIndices = new List<int>();

    [Header("Damage")]
    [SerializeField] private DamageSteps m_damageCaused = DamageSteps.Light;
    [SerializeField] private DamageSteps m_throwDamage = DamageSteps.Light;
    [SerializeField] private DamageOnTouch.DamageTypes m_damageType = DamageOnTouch.DamageTypes.Regular;
    [SerializeField] private DamageOnTouch.DamageAnimationTypes m_damageAnimationType = DamageOnTouch.DamageAnimationTypes.Regular;
    [SerializeField] private int m_damageOnRelease = 1;
    /// <summary>
    /// Handed unchanged to GetDamaged for characters and damagables alike.
    /// </summary>
    [SerializeField] private float m_invincibleDuration = 0.5f;
    [SerializeField, Tooltip("Status a hit character gets; None takes the first status the weapon carries")]
    private Status m_statusDamage = Status.None;
    [SerializeField] private float m_statusDuration = 10f;
    /// <summary>
    /// AddEffect adds without duplicates, Anti empties the list, and RemoveEffectAfter takes timed
    /// statuses out again.
    /// </summary>
    [SerializeField] private List<Status> m_currentStatus = new List<Status>();
    [SerializeField] private PotionEffectBools m_potionEffects;

    [Header("Targeting")]
    [SerializeField] private LayerMask m_targetLayerMask;
    [SerializeField] private float m_weaponLength = 1f;
    /// <summary>
    /// Height of the fallback hit box above its start point; the box size uses at least 0.01, so a
    /// height of 0 still detects a thin strip.
    /// </summary>
    [SerializeField] private float m_weaponRangeHight = 0.5f;
    [SerializeField, Tooltip("Where the reach of the weapon starts; the owner's WeaponRangeStart or this transform if empty")]
    private Transform m_weaponRangeStart;
    [SerializeField] private WeaponTrailValues m_fxTrail;
    [SerializeField] private float m_permanentMovementMultiplier;
    [SerializeField] private List<Collider2D> m_ignoreColliders = new List<Collider2D>();

    [Header("Attachment")]
    [SerializeField] private Vector3 m_weaponAttachmentOffset;
    [SerializeField] private float m_weaponRotation;
    [SerializeField] private Vector3 m_weaponBackhandAttachmentOffset;
    [SerializeField] private float m_weaponBackhandRotation;
    [SerializeField] private Vector3 m_monsterWeaponAttachmentOffset;
    [SerializeField] private float m_monsterWeaponRotation;
    [SerializeField] private Vector3 m_monsterWeaponBackhandAttachmentOffset;
    [SerializeField] private float m_monsterWeaponBackhandRotation;
    [SerializeField] private Vector3 m_corpseWeaponAttachmentOffset;
    [SerializeField] private float m_corpseWeaponRotation;
    [SerializeField] private Vector3 m_corpseWeaponBackhandAttachmentOffset;
    [SerializeField] private float m_corpseWeaponBackhandRotation;
    [SerializeField] private Vector3 m_corpseWeaponMonsterAttachmentOffset;
    [SerializeField] private float m_corpseWeaponMonsterRotation;
    [SerializeField] private Vector3 m_corpseWeaponMonsterBackhandAttachmentOffset;
    [SerializeField] private float m_corpseWeaponMonsterBackhandRotation;
    [SerializeField] private Vector3 m_eveliusDropOffset;
    [SerializeField] private float m_eveliusDropRotation;
    [SerializeField] private Vector3 m_eveliusThrowOffset;
    [SerializeField] private float m_eveliusThrowRotation;
    #endregion

    #region Private Fields
    /// <summary>
    /// Kept after the weapon leaves the hands, so DamagingCharacter still names the thrower; Owner
    /// adds the hierarchy check.
    /// </summary>
    private Character m_owner;
    private PickupItem m_item;
    private WeaponStates m_weaponState = WeaponStates.WeaponIdle;
    /// <summary>
    /// Time.time of the last WeaponState assignment; the cooldown is counted from it.
    /// </summary>
    private float m_stateTime;
    private bool m_damageActive;
    private bool m_weaponWasThrown;
    /// <summary>
    /// True for thrown or pushed damage: hits come from the weapon's own bounds, and FixedUpdate
    /// does not end it by state.
    /// </summary>
    private bool m_contactDamage;
    /// <summary>
    /// Makes the next held StartDamage do nothing; cleared by that call or by a change of owner.
    /// </summary>
    private bool m_dontDoDamageNextHit;
    private float m_lastHitLength;
    private Vector2 m_lastHitStartPoint;
    private bool m_initialized;
    /// <summary>
    /// Objects hit since the last StartDamage, keyed by the hit Character's, Damagable's or
    /// PickupItem's GameObject rather than the collider, so a body with several colliders is hit
    /// once per attack.
    /// </summary>
    private readonly HashSet<GameObject> m_hitObjects = new HashSet<GameObject>();
    /// <summary>
    /// One removal routine per timed status, so renewing a status stops the old timer instead of
    /// running two.
    /// </summary>
    private readonly Dictionary<Status, Coroutine> m_effectRoutines = new Dictionary<Status, Coroutine>();
    #endregion

    #region Events
    /// <summary>
    /// Invoked by WeaponInputStart when a swing begins, not when damage starts.
    /// </summary>
    public UnityEvent OnWeaponUse = new UnityEvent();
    public Action<Character> OnEnemyHit;
    public Action<Damagable> OnDamagableHit;
    public Action<PickupItem> OnItemHit;
    public Action<Status> OnAddPotionEffect;
    public Action OnAttackAction;
    #endregion

    #region Properties
    public PickupItem Item
    {
        get
        {
            // Looked up lazily; stays null without a PickupItem, which is why the code below
            // checks Item for null.
            if (m_item == null)
                m_item = GetComponent<PickupItem>();
            return m_item;
        }
        set => m_item = value;
    }

    /// <summary>The character holding this weapon; null once it left the owner's hands (dropped or thrown).</summary>
    public Character Owner => m_owner != null && IsSelfOrChildOf(transform, m_owner.transform) ? m_owner : null;

    /// <summary>
    /// Idle, start, use, stop or interrupted. A stopped or interrupted weapon turns idle again after CooldownTime.
    /// </summary>
    public WeaponStates WeaponState
    {
        get
        {
            // Decay happens on read and leaves m_stateTime alone: stopped at t=3.0 with cooldown
            // 0.2, a read at 3.1 gives Stop and a read at 3.2 gives Idle.
            if ((m_weaponState == WeaponStates.WeaponStop || m_weaponState == WeaponStates.WeaponInterrupted)
                && Time.time - m_stateTime >= m_cooldownTime)
            {
                m_weaponState = WeaponStates.WeaponIdle;
            }
            return m_weaponState;
        }
        set
        {
            m_weaponState = value;
            // Every assignment stamps the time, even one that sets the same state again.
            m_stateTime = Time.time;
        }
    }

    public WeaponType Weapontype { get => m_weaponType; set => m_weaponType = value; }
    public bool IsAlive { get => m_isAlive; set => m_isAlive = value; }
    public bool CanHurt { get => m_canHurt; set => m_canHurt = value; }
    public bool RangedWeapon { get => m_rangedWeapon; set => m_rangedWeapon = value; }
    public bool WeaponWasThrown { get => m_weaponWasThrown; set => m_weaponWasThrown = value; }
    public bool DontDoDamageNextHit { get => m_dontDoDamageNextHit; set => m_dontDoDamageNextHit = value; }
    public bool PreventAllMovementWhileInUse { get => m_preventAllMovementWhileInUse; set => m_preventAllMovementWhileInUse = value; }
    public float CooldownTime { get => m_cooldownTime; set => m_cooldownTime = value; }
    public float HoldTime { get => m_holdTime; set => m_holdTime = value; }
    public List<int> AttackIndices { get => m_attackIndices; set => m_attackIndices = value; }

    public DamageSteps DamageCaused { get => m_damageCaused; set => m_damageCaused = value; }
    public DamageSteps ThrowDamage { get => m_throwDamage; set => m_throwDamage = value; }
    public int DamageOnRelease { get => m_damageOnRelease; set => m_damageOnRelease = value; }
    public List<Status> CurrentStatus { get => m_currentStatus; set => m_currentStatus = value; }

    /// <summary>The status a hit character gets: the one set, else the first one the weapon carries that passes on.</summary>
    public Status StatusDamage
    {
        get
        {
            // An explicit status wins; otherwise a weapon carrying [Gold, Evelius] gives None,
            // since neither passes on by hit.
            if (m_statusDamage != Status.None)
                return m_statusDamage;
            foreach (Status status in m_currentStatus)
            {
                if (PassesOnByHit(status))
                    return status;
            }
            return Status.None;
        }
        set => m_statusDamage = value;
    }
    public float StatusDuration { get => m_statusDuration; set => m_statusDuration = value; }

    public LayerMask TargetLayerMask { get => m_targetLayerMask; set => m_targetLayerMask = value; }
    public float WeaponLength { get => m_weaponLength; set => m_weaponLength = value; }
    public float WeaponRangeHight { get => m_weaponRangeHight; set => m_weaponRangeHight = value; }
    public Transform WeaponRangeStart
    {
        // Falls back to the weapon's transform; UpdateHitArea reads the raw field instead, so that
        // it can prefer the holder's start point.
        get => m_weaponRangeStart != null ? m_weaponRangeStart : transform;
        set => m_weaponRangeStart = value;
    }
    public float LastHitLength => m_lastHitLength;
    public Vector2 LastHitStartPoint => m_lastHitStartPoint;
    public WeaponTrailValues FxTrail { get => m_fxTrail; set => m_fxTrail = value; }
    public float PermanentMovementMultiplier { get => m_permanentMovementMultiplier; set => m_permanentMovementMultiplier = value; }

    public Vector3 WeaponAttachmentOffset => m_weaponAttachmentOffset;
    public float WeaponRotation => m_weaponRotation;
    public Vector3 WeaponBackhandAttachmentOffset => m_weaponBackhandAttachmentOffset;
    public float WeaponBackhandRotation => m_weaponBackhandRotation;
    public Vector3 MonsterWeaponAttachmentOffset => m_monsterWeaponAttachmentOffset;
    public float MonsterWeaponRotation => m_monsterWeaponRotation;
    public Vector3 MonsterWeaponBackhandAttachmentOffset => m_monsterWeaponBackhandAttachmentOffset;
    public float MonsterWeaponBackhandRotation => m_monsterWeaponBackhandRotation;
    public Vector3 CorpseWeaponAttachmentOffset => m_corpseWeaponAttachmentOffset;
    public float CorpseWeaponRotation => m_corpseWeaponRotation;
    public Vector3 CorpseWeaponBackhandAttachmentOffset => m_corpseWeaponBackhandAttachmentOffset;
    public float CorpseWeaponBackhandRotation => m_corpseWeaponBackhandRotation;
    public Vector3 CorpseWeaponMonsterAttachmentOffset => m_corpseWeaponMonsterAttachmentOffset;
    public float CorpseWeaponMonsterRotation => m_corpseWeaponMonsterRotation;
    public Vector3 CorpseWeaponMonsterBackhandAttachmentOffset => m_corpseWeaponMonsterBackhandAttachmentOffset;
    public float CorpseWeaponMonsterBackhandRotation => m_corpseWeaponMonsterBackhandRotation;
    public Vector3 EveliusDropOffset => m_eveliusDropOffset;
    public float EveliusDropRotation => m_eveliusDropRotation;
    public Vector3 EveliusThrowOffset => m_eveliusThrowOffset;
    public float EveliusThrowRotation => m_eveliusThrowRotation;

    //-- IDamageSource
    public GameObject GameObject => gameObject;
    public IDamageSource.DamageInstigators DamageInstigator => IDamageSource.DamageInstigators.Character;
    /// <summary>The one who holds or last held (threw) the weapon.</summary>
    public Character DamagingCharacter => m_owner;
    public DamageOnTouch.DamageTypes DamageType { get => m_damageType; set => m_damageType = value; }
    public DamageOnTouch.DamageAnimationTypes DamageAnimationType { get => m_damageAnimationType; set => m_damageAnimationType = value; }
    /// <summary>
    /// Counted up for each character and damagable hit; nothing in this class resets it.
    /// </summary>
    public int NumberOfHitTargets { get; set; }

    //-- IAffectedByPotion
    public PotionEffectBools PotionEffects { get => m_potionEffects; set => m_potionEffects = value; }
    public GameObject ObjectToAffect => gameObject;
    #endregion

    #region Unity Functions
    private void Awake()
    {
        Initialization();
    }

    private void FixedUpdate()
    {
        // With damage off nothing is checked; the state-based end below applies to swings only.
        if (!m_damageActive)
            return;

        // A swing ends with its attack, even if no animation event stopped the damage
        if (!m_contactDamage && m_weaponState != WeaponStates.WeaponUse && m_weaponState != WeaponStates.WeaponStart)
        {
            m_damageActive = false;
            return;
        }

        // Runs every physics step, so targets that move into reach mid-attack are hit too, while
        // m_hitObjects prevents repeats.
        DetectHits();
    }

    private void OnDisable()
    {
        // Drops the timer handles, so a later AddEffect starts a fresh timer instead of stopping
        // one from before the disable.
        m_effectRoutines.Clear();
    }
    #endregion

    #region Setup
    /// <summary>Resets the weapon to idle and collects its own colliders, so that it never hits itself.</summary>
    public void Initialization()
    {
        if (m_item == null)
            m_item = GetComponent<PickupItem>();

        // Passing true includes inactive children, so colliders switched on later are already
        // ignored.
        foreach (Collider2D ownCollider in GetComponentsInChildren<Collider2D>(true))
        {
            SetIgnoreCollider(ownCollider);
        }

        m_damageActive = false;
        m_hitObjects.Clear();
        // Assigned only when needed, so an idle weapon keeps its old timestamp.
        if (m_weaponState != WeaponStates.WeaponIdle)
            WeaponState = WeaponStates.WeaponIdle;

        // Lets WeaponInputStart and StartDamage run this themselves on a weapon whose Awake has
        // not run yet.
        m_initialized = true;
    }

    public void SetOwner(Character owner)
    {
        // A new holder clears a pending skip, so a flag meant for the old holder cannot swallow
        // the new holder's first swing.
        if (owner != m_owner)
            m_dontDoDamageNextHit = false;
        m_owner = owner;
        if (owner != null)
            m_weaponWasThrown = false;
    }

    public void SetTargetLayer(LayerMask layerMask) => m_targetLayerMask = layerMask;

    public void SetTargetLayer(int layerMask)
    {
        LayerMask mask = new LayerMask();
        // A raw bit mask, not a layer index: layer 8 alone is 256.
        mask.value = layerMask;
        m_targetLayerMask = mask;
    }

    public List<Collider2D> GetIgnoreColliders() => m_ignoreColliders;

    public void SetIgnoreCollider(Collider2D ignoreCollider)
    {
        // Null and duplicates are ignored, so Initialization can run again without growing the
        // list.
        if (ignoreCollider != null && !m_ignoreColliders.Contains(ignoreCollider))
            m_ignoreColliders.Add(ignoreCollider);
    }

    /// <summary>
    /// The weight of the weapon slows its carrier: kept as the permanent multiplier and handed to the owner at once.
    /// </summary>
    public void SetMovementMultiplier(int weight, bool removeImmediately = false)
    {
        // Stored even without a holder; only a current holder gets the multiplier now.
        m_permanentMovementMultiplier = weight;

        Character owner = Owner;
        if (owner == null)
            return;

        // Removed first, so repeated calls replace this weapon's multiplier (keyed by its
        // GameObject) instead of stacking it.
        owner.Stats.RemoveMultiplier(gameObject, removeImmediately);
        owner.Stats.AddMultiplier(gameObject, weight);
    }
    #endregion

    #region Attack
    /// <summary>The attack button was pressed: the swing starts (the damage itself starts with StartDamage).</summary>
    public void WeaponInputStart()
    {
        if (!m_initialized)
            Initialization();

        // The read applies the cooldown decay, yet Stop is accepted at once, while Interrupted
        // blocks until its cooldown has passed.
        WeaponStates state = WeaponState;
        if (state != WeaponStates.WeaponIdle && state != WeaponStates.WeaponStop)
            return;

        WeaponState = WeaponStates.WeaponStart;
        // Records the start point now, so LastHitStartPoint is current before any damage begins.
        UpdateHitArea();
        OnWeaponUse?.Invoke();
    }

    /// <summary>
    /// Turns the damage on. Held (thrown false): what is within WeaponLength in front of the owner gets hit.
    /// Thrown or pushed: what the weapon touches gets hit, until StopDamage.
    /// </summary>
    public void StartDamage(bool thrown, bool pushed)
    {
        if (!m_initialized)
            Initialization();

        // Only a held call uses up the flag; a thrown call leaves it set.
        if (!thrown && m_dontDoDamageNextHit)
        {
            // This swing belongs to a throw: it hurts nobody
            m_dontDoDamageNextHit = false;
            return;
        }

        m_hitObjects.Clear();
        // Pushed counts as contact damage but not as thrown, so damagables with IgnoreThrown are
        // still hit and StopWeaponThrownAtThis does not halt the item.
        m_weaponWasThrown = thrown && !pushed;
        m_contactDamage = thrown;
        m_damageActive = true;

        // A thrown call leaves the state as it is; contact damage lasts until StopDamage whatever
        // the state.
        if (!thrown)
            WeaponState = WeaponStates.WeaponUse;

        // Checks at once, so anything already in reach is hit now rather than at the next physics
        // step.
        DetectHits();
    }

    /// <summary>Turns the damage off; a running attack is stopped (and idle again after CooldownTime).</summary>
    public void StopDamage()
    {
        m_damageActive = false;
        m_weaponWasThrown = false;
        // Clearing the hit set lets the next attack hit the same targets again.
        m_hitObjects.Clear();

        // Idle and Interrupted are kept, so a StopDamage after Interrupt does not turn Interrupted
        // into Stop, which WeaponInputStart would accept at once.
        if (m_weaponState == WeaponStates.WeaponStart || m_weaponState == WeaponStates.WeaponUse)
            WeaponState = WeaponStates.WeaponStop;
    }

    /// <summary>The holder got hit during the attack: no damage, and the weapon rests for CooldownTime.</summary>
    public void Interrupt()
    {
        m_damageActive = false;
        m_hitObjects.Clear();
        // Stamps the time even when the weapon is already interrupted, so each further hit
        // restarts the rest.
        WeaponState = WeaponStates.WeaponInterrupted;
    }
    #endregion

    #region Potion Effects
    /// <summary>
    /// The weapon carries a status from now on (a potion hit it, or it was created so). Anti cleanses it;
    /// a duration above 0 takes the status away again after that many seconds.
    /// </summary>
    public void AddEffect(Status status, float duration = 0f)
    {
        if (status == Status.None || status == Status.Kill || status == Status.Damage)
            return;

        if (status == Status.Anti)
        {
            // Anti leaves running timers in place; their later removals find nothing to take.
            m_currentStatus.Clear();
            OnAddPotionEffect?.Invoke(status);
            return;
        }

        if (!m_currentStatus.Contains(status))
            m_currentStatus.Add(status);

        // On an inactive component no timer starts, so the status stays until Anti or a later
        // timed add.
        if (duration > 0f && isActiveAndEnabled)
        {
            // Renewing restarts the timer: a status added for 10 s and again for 10 s after 4 s
            // goes at 14 s, not at 10.
            if (m_effectRoutines.TryGetValue(status, out Coroutine running) && running != null)
                StopCoroutine(running);
            m_effectRoutines[status] = StartCoroutine(RemoveEffectAfter(status, duration));
        }

        OnAddPotionEffect?.Invoke(status);
    }

    public void AddEffect(Status status, int duration) => AddEffect(status, (float)duration);

    private IEnumerator RemoveEffectAfter(Status status, float duration)
    {
        yield return new WaitForSeconds(duration);
        // Status and handle are removed together, so a later AddEffect finds no stale routine.
        m_currentStatus.Remove(status);
        m_effectRoutines.Remove(status);
    }

    /// <summary>Statuses a hit passes on to the one hit; gold only colours the weapon.</summary>
    private static bool PassesOnByHit(Status status)
    {
        switch (status)
        {
            case Status.None:
            case Status.Gold:
            case Status.Kill:
            case Status.Anti:
            case Status.Damage:
            case Status.Evelius:
            case Status.BatHungry:
            case Status.BlobHungry:
                return false;
            default:
                return true;
        }
    }
    #endregion

    #region Hit Detection
    /// <summary>Where the reach of a held weapon starts and how long it is, seen from its owner.</summary>
    private void UpdateHitArea()
    {
        Character owner = Owner;
        // The holder's WeaponRangeStart is used only when the weapon has no start of its own;
        // otherwise the weapon's field, or its transform.
        Transform rangeStart = owner != null && owner.Components.WeaponRangeStart != null && m_weaponRangeStart == null
            ? owner.Components.WeaponRangeStart
            : WeaponRangeStart;

        m_lastHitStartPoint = rangeStart.position;
        m_lastHitLength = m_weaponLength;
    }

    private float FacingSign()
    {
        Character owner = Owner;
        if (owner != null)
        {
            float facing = owner.Stats.FacingDirection == FacingDirections.right ? 1f : -1f;
            // Flips combine: facing left (-1) on a body with negative x scale (-1) gives +1.
            // Without a holder the sign of the weapon's world scale decides.
            return Mathf.Sign(owner.transform.localScale.x) * facing;
        }
        return Mathf.Sign(transform.lossyScale.x);
    }

    private void DetectHits()
    {
        Character owner = Owner;
        List<Collider2D> candidates = new List<Collider2D>();

        if (!m_contactDamage)
        {
            // Swung: the reach in front of the owner (or of the weapon itself when nobody holds it)
            UpdateHitArea();
            // The holder's own damage check is used only when this is its CurrentWeapon and it has
            // a range start; a second-hand or loose weapon uses the box instead.
            if (owner != null && owner.Stats.CurrentWeapon == this && owner.Components.WeaponRangeStart != null)
            {
                candidates.AddRange(owner.Utilities.CheckForNextDamageObject());
            }
            else
            {
                Vector2 size = new Vector2(m_weaponLength, Mathf.Max(m_weaponRangeHight, 0.01f));
                // The box reaches forwards by the length and up by the height: length 1, height
                // 0.5, start (2, 0) and facing right give centre (2.5, 0.25) and size (1, 0.5).
                Vector2 center = m_lastHitStartPoint + new Vector2(FacingSign() * m_weaponLength / 2f, m_weaponRangeHight / 2f);
                candidates.AddRange(Physics2D.OverlapBoxAll(center, size, 0f, m_targetLayerMask));
            }
        }
        else
        {
            // Thrown or pushed: what touches the weapon's own collider
            Collider2D ownCollider = Item != null && Item.Collider != null ? Item.Collider : GetComponent<Collider2D>();
            // A weapon without any collider hits nothing while thrown.
            if (ownCollider == null)
                return;

            Bounds bounds = ownCollider.bounds;
            m_lastHitStartPoint = bounds.center;
            // The contact reach is the bounds centre and width, reported through LastHitStartPoint
            // and LastHitLength.
            m_lastHitLength = bounds.size.x;
            candidates.AddRange(Physics2D.OverlapBoxAll(bounds.center, bounds.size, 0f, m_targetLayerMask));
        }

        foreach (Collider2D candidate in candidates)
        {
            // A hit can switch damage off, as a wall does to a thrown weapon; the remaining
            // candidates are then skipped.
            if (!m_damageActive)
                break;
            HitCollider(candidate);
        }
    }

    private void HitCollider(Collider2D other)
    {
        if (other == null || m_ignoreColliders.Contains(other))
            return;
        // Colliders on the weapon or its children are skipped even when they are missing from the
        // ignore list.
        if (IsSelfOrChildOf(other.transform, transform))
            return;
        // Every candidate must be on a target layer, whichever search found it.
        if (!UtilityFunctions.LayerInMask(m_targetLayerMask, other.gameObject.layer))
            return;

        // Character, then Damagable, then PickupItem: the first one found decides, so a character
        // that also has a Damagable is only hit as a character.
        Character character = other.GetComponentInParent<Character>();
        if (character != null)
        {
            // A character is hit through its body, not through the trigger ranges it senses with (talk, pickup, detection)
            if (other.isTrigger && other.gameObject != character.gameObject)
                return;
            // Skips the holder, the weapon's own object and anyone already hit in this attack.
            if (character == m_owner || character.gameObject == gameObject || m_hitObjects.Contains(character.gameObject))
                return;
            m_hitObjects.Add(character.gameObject);
            HitCharacter(character);
            return;
        }

        Damagable damagable = other.GetComponentInParent<Damagable>();
        if (damagable != null)
        {
            // A disabled Damagable is skipped without being recorded, so it can still be hit if it
            // is enabled during the same attack.
            if (!damagable.enabled || m_hitObjects.Contains(damagable.gameObject))
                return;
            if (damagable.IgnoreThrown && m_weaponWasThrown)
                return;
            m_hitObjects.Add(damagable.gameObject);
            HitDamagable(damagable);
            return;
        }

        PickupItem item = other.GetComponentInParent<PickupItem>();
        if (item != null && item != Item && !m_hitObjects.Contains(item.gameObject))
        {
            m_hitObjects.Add(item.gameObject);
            HitItem(item);
        }
    }

    private int DamageAmount => (int)m_damageCaused;

    private static bool IsSelfOrChildOf(Transform child, Transform parent)
    {
        // Walks up to the root; a transform counts as its own child.
        for (Transform current = child; current != null; current = current.parent)
        {
            if (current == parent)
                return true;
        }
        return false;
    }

    private void HitCharacter(Character character)
    {
        // Already dead: no knockback, damage, status or event, though HitCollider has already
        // recorded it for this attack.
        if (character.Stats.Health <= 0)
            return;

        character.Stats.LastDamageSource = this;
        NumberOfHitTargets++;

        Vector2 knockback = GetKnockback(character.transform.position);
        // Invulnerable targets are not pushed, but the damage call below still runs.
        if (knockback != Vector2.zero && !character.Stats.IsInvulnerable)
            character.Actions.AddForce(knockback, true, true);

        // None skips the damage call; otherwise hit is whatever GetDamaged returns.
        bool hit = DamageAmount > 0
            && character.Actions.GetDamaged(DamageAmount, m_invincibleDuration, m_damageType, m_damageAnimationType, gameObject, true);

        Status status = StatusDamage;
        // The status lands when the damage hit or when the weapon deals none: a refused Light hit
        // passes no status, while a None weapon passes it every time.
        if (status != Status.None && character.StatusEffects != null && (hit || DamageAmount == 0))
            character.StatusEffects.AddStatusEffect(status, m_statusDuration);

        // Fired for every living character reached, whether the damage landed or not.
        OnEnemyHit?.Invoke(character);
    }

    private void HitDamagable(Damagable damagable)
    {
        // Unlike characters, damagables are not checked for health first.
        damagable.LastDamageSource = this;
        NumberOfHitTargets++;

        damagable.GetDamaged(Mathf.Max(DamageAmount, 0), m_invincibleDuration);
        OnDamagableHit?.Invoke(damagable);

        // A thrown weapon stops at walls, doors and the like
        if (m_weaponWasThrown && damagable.StopWeaponThrownAtThis && Item != null && Item.Rigidbody != null)
        {
            // Only the horizontal speed is zeroed, so the item drops where it is; damage ends,
            // which skips the remaining candidates.
            Vector2 velocity = Item.Rigidbody.velocity;
            velocity.x = 0f;
            Item.Rigidbody.velocity = velocity;
            m_damageActive = false;
        }
    }

    private void HitItem(PickupItem item)
    {
        CombatSettings settings = GameManager.Instance != null ? GameManager.Instance.CombatSettings : null;
        // Without a GameManager or settings, items are still hit, but with a push force of zero.
        if (settings != null && !settings.HitItems)
            return;

        if (item.EnableItemPush && item.Rigidbody != null)
        {
            item.OnGetHitEvent?.Invoke(Item);
            // Made Dynamic so that the force can move it whatever body type it had.
            item.Rigidbody.bodyType = RigidbodyType2D.Dynamic;

            Vector2 push = settings != null ? settings.ItemPushForce : Vector2.zero;
            // The push points away from the weapon, with the facing sign deciding at equal x: an
            // item at x 3 and a weapon at 5 turn (4, 2) into (-4, 2).
            push.x *= Mathf.Sign(item.transform.position.x - transform.position.x == 0f ? FacingSign() : item.transform.position.x - transform.position.x);
            item.Rigidbody.AddForce(push);
        }

        // Fired whether or not the item could be pushed; only HitItems switched off skips it.
        OnItemHit?.Invoke(item);
    }

    /// <summary>Knockback of the item's strength (CombatSettings), pointing from the weapon to the target.</summary>
    private Vector2 GetKnockback(Vector3 targetPosition)
    {
        CombatSettings settings = GameManager.Instance != null ? GameManager.Instance.CombatSettings : null;
        if (settings == null)
            return Vector2.zero;

        // A weapon without a PickupItem gets light knockback.
        KnockbackStrength strength = Item != null ? Item.Knockback : KnockbackStrength.Light;
        Vector2 force;
        switch (strength)
        {
            case KnockbackStrength.Heavy:
                force = settings.HeavyKnockbackStrength;
                break;
            case KnockbackStrength.Medium:
                force = settings.MediumKnockbackStrength;
                break;
            default:
                force = settings.LightKnockbackStrength;
                break;
        }

        // Measured from the weapon while it flies or has no holder, otherwise from the holder, so
        // a swing pushes away from the holder even when the weapon reaches past the target.
        float direction = targetPosition.x - (m_contactDamage || Owner == null ? transform.position.x : Owner.transform.position.x);
        if (Mathf.Approximately(direction, 0f))
            direction = FacingSign();

        // Only the horizontal sign is set and the vertical part stays as configured: a medium
        // force of (3, 2) on a target left of the holder gives (-3, 2).
        force.x = Mathf.Abs(force.x) * Mathf.Sign(direction);
        return force;
    }
    #endregion
}

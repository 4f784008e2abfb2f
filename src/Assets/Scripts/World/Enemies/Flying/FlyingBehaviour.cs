/*
 * Base for flying enemies: a per-frame state machine whose Update sends the current FlyingState to
 * an overridable behaviour hook, and every hook is empty here, so subclasses supply the movement.
 * Initialize runs once, guarded by m_initialized. It caches the player from GameManager,
 * subscribes to the player's protection event and to player-replacement notifications, and wires
 * optional child components. It also jitters the wobble frequencies and magnitudes for each
 * instance. OnDestroy undoes both subscriptions, but only if Initialize ran. Subclasses use the
 * protected fields directly, and assigning through State also records the old value in m_previous.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;

public class FlyingBehaviour : Trap
{

    /// <summary>
    /// States handled by HandleFlyingState; None and Dead have no case and fall into the default
    /// branch, which logs every frame.
    /// </summary>
    public enum FlyingState
    {
        None, 
        Idle,
        Follow,
        Turn,
        Attack,
        Dash,
        Dizzy,
        Knockback,
        Dead
    }

    [SerializeField]
    protected Transform m_returnTarget;
    [SerializeField]
    protected Collider2D m_damageCollider;
    [SerializeField]
    protected Collider2D m_detectionCollider;

    [SerializeField]
    protected float m_attackDistance = 1f;
    [SerializeField]
    protected float m_returnDistance = 0.1f;

    [SerializeField]
    protected float m_speed = 1f;
    [SerializeField]
    protected float m_idleSpeed = 1f;
    [SerializeField]
    protected float m_followSpeed = 2f;
    [SerializeField]
    protected float m_attackSpeed = 3f;
    
    [SerializeField]
    protected LayerMask m_targetLayer;
    /// <summary>
    /// Serialized starting state, but Initialize always overwrites it with Follow.
    /// </summary>
    [SerializeField]
    protected FlyingState m_state = FlyingState.Follow;

    /// <summary>
    /// Wobble parameters for subclass sine offsets; Initialize adds one random offset within
    /// ±variance to each, so a frequencyY of 3 with variance 0.5 ends up somewhere in [2.5, 3.5].
    /// </summary>
    [Header("Movement")]
    [SerializeField]
    protected float m_frequencyY = 3f;
    [SerializeField]
    protected float m_frequencyX = 3f;
    [SerializeField]
    protected float m_frequencyVariance = 0.5f;
    [SerializeField]
    protected float m_magnitudeY = 2f;
    [SerializeField]
    protected float m_magnitudeX = 2f;
    [SerializeField]
    protected float m_magnitudeVariance = 0.2f;


    protected bool m_initialized;
    protected bool m_followPlayer;
    protected bool m_playerProtected;
    /// <summary>
    /// localScale.x captured by Initialize; subclasses use it and its negation as the two facing
    /// scales.
    /// </summary>
    protected float m_startDir;
    protected Vector3 m_target;

    protected Player m_player;

    protected Animator m_animator;
    protected DamageOnTouch m_damageOnTouch;
    protected Damagable m_damagable;
    protected Rigidbody2D m_rigidbody;

    protected FlyingState m_previous;

    /// <summary>
    /// Kept in a field so the same delegate instance can be passed to RemoveListener in OnDestroy;
    /// a new lambda would not match the registered one.
    /// </summary>
    private UnityAction<bool> OnProtectionChanged;

    public float StartDir => m_startDir;
    public bool FollowPlayer
    {
        get => m_followPlayer;
        set => m_followPlayer = value;
    }
    public Vector3 Target
    {
        get => m_target;
        set => m_target = value;
    }

    public Transform ReturnTarget
    {
        get => m_returnTarget;
        set => m_returnTarget = value;
    }

    public FlyingState State
    {
        get => m_state;
        // Setting through the property records the outgoing state in m_previous; writing m_state
        // directly, as Initialize does, skips that.
        set
        {
            m_previous = m_state;
            m_state = value;
        }
    }
    public DamageOnTouch DamageOnTouch { get => m_damageOnTouch; set => m_damageOnTouch = value; }
    public float FrequencyY { get => m_frequencyY; set => m_frequencyY = value; }
    public float FrequencyX { get => m_frequencyX; set => m_frequencyX = value; }
    public float MagnitudeY { get => m_magnitudeY; set => m_magnitudeY = value; }
    public float MagnitudeX { get => m_magnitudeX; set => m_magnitudeX = value; }

    protected virtual void Start()
    {
        Initialize();
    }

    /// <summary>
    /// Idempotent, so it may run before Start and the later call returns early;
    /// GameManager.Instance and its Player must already be set, since both are dereferenced here.
    /// </summary>
    public void Initialize()
    {
        if (m_initialized)
            return;
        m_startDir = transform.localScale.x;
        OnProtectionChanged = (bool x) => { UpdatePlayerProtection(x); };
        m_player = GameManager.Instance.Player;
        m_player.Stats.OnPlayerProtectedChanged.AddListener(OnProtectionChanged);
        GameManager.Instance.PlayerUpdateAction += UpdatePlayer;

        m_animator = GetComponentInChildren<Animator>();
        m_damageOnTouch = GetComponentInChildren<DamageOnTouch>();
        // DamageOnTouch is optional; when present it is retargeted to this enemy's m_targetLayer.
        if (m_damageOnTouch)
        {
            m_damageOnTouch.TargetLayerMask = m_targetLayer;
        }

        m_damagable = GetComponentInChildren<Damagable>();

        if (m_damagable)
        {
            // Damage events are routed to the virtual GetHit, so subclasses decide the reaction.
            m_damagable.DamageEvent.AddListener(() => GetHit());
        }

        m_rigidbody = GetComponentInChildren<Rigidbody2D>();

        // Initial aim is the player's position at initialization time.
        m_target = m_player.transform.position;
        m_frequencyY += Random.Range(-m_frequencyVariance, m_frequencyVariance);
        m_frequencyX += Random.Range(-m_frequencyVariance, m_frequencyVariance);
        m_magnitudeY += Random.Range(-m_magnitudeVariance, m_magnitudeVariance);
        m_magnitudeX += Random.Range(-m_magnitudeVariance, m_magnitudeVariance);
        m_state = FlyingState.Follow;
        m_initialized = true;
    }

    protected virtual void Update()
    {
        HandleFlyingState();
    }

    protected virtual void OnDestroy()
    {
        // Without initialization, OnProtectionChanged and m_player were never set, so there is
        // nothing to unsubscribe.
        if (!m_initialized)
            return;
        // The null checks let destruction proceed when the GameManager or player is already gone.
        if (GameManager.Instance != null)
            GameManager.Instance.PlayerUpdateAction -= UpdatePlayer;
        if (m_player != null)
            m_player.Stats.OnPlayerProtectedChanged.RemoveListener(OnProtectionChanged);
    }

    /// <summary>
    /// Invoked through GameManager.PlayerUpdateAction with a new player; rebinds m_player and
    /// subscribes the protection listener on that player.
    /// </summary>
    protected virtual void UpdatePlayer(Player p)
    {
        m_player = p;
        m_player.Stats.OnPlayerProtectedChanged.AddListener(OnProtectionChanged);
    }

    protected virtual void UpdatePlayerProtection(bool protect)
    {
        m_playerProtected = !protect;
    }


    #region State Behaviours

    /// <summary>
    /// Called every frame from Update; exactly one hook runs per frame, and a state change made
    /// inside a hook is acted on the following frame.
    /// </summary>
    private void HandleFlyingState()
    {
        switch (m_state)
        {
            case FlyingState.Idle:
                IdleBehaviour();
                break;
            case FlyingState.Follow:
                FollowBehaviour();
                break;
            case FlyingState.Turn:
                TurningBehaviour();
                break;
            case FlyingState.Attack:
                AttackBehaviour();
                break;
            case FlyingState.Dash:
                DashBehaviour();
                break;
            case FlyingState.Dizzy:

                DizzyBehaviour();
                break;
            case FlyingState.Knockback:
                KnockbackBehaviour();
                break;
            default:
                Debug.Log("Bzzz, I'm broken!");
                break;
        }
    }

    #region Virtual Methods
    /// <summary>
    /// Hooks are empty in the base class, so a plain FlyingBehaviour never moves or reacts in any
    /// state.
    /// </summary>
    protected virtual void GetHit()
    {

    }

    protected virtual void FollowBehaviour()
    {

    }

    protected virtual void AttackBehaviour()
    {


    }

    protected virtual void IdleBehaviour()
    {

    }

    protected virtual void TurningBehaviour()
    {

    }

    protected virtual void DashBehaviour()
    {

    }

    protected virtual void DizzyBehaviour()
    {

    }

    protected virtual void KnockbackBehaviour()
    {

    }
    #endregion

    #endregion
}

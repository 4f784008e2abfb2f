/*
 * Runs a flying bat enemy as a state machine on top of FlyingBehaviour. It hangs idle, then wakes
 * and follows the player when TriggerEnterExit reports entry. It dashes in a straight line,
 * recoils from hits or honks, and otherwise flies back to its return point. m_elapsed serves three
 * roles: the follow acceleration clock, the attack cooldown and the knockback clock, so every
 * reset of it matters. Poison counts down in a coroutine that carries over across disable and
 * re-enable, and it ends in the same OnDeath path as lethal damage.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;

public class BatBehaviour : FlyingBehaviour, IHonkHandler
{
    [SerializeField]
    private AnimationCurve m_accCurve = default;
    [SerializeField]
    private AnimationCurve m_knockCurve = default;
    [SerializeField]
    private AnimationCurve m_dashCurve = default;

    /// <summary>
    /// Copied into the damagable in Start; GetHit also lowers it here so TriggerEnterExit can
    /// ignore a bat at zero or below.
    /// </summary>
    [SerializeField]
    private int m_health = 3;
    [SerializeField]
    private GameObject[] m_destroyOnDeath = default;
    [SerializeField]
    private GameObject m_dashFX = default;

    private readonly int m_wakeUpParam = Animator.StringToHash("WakeUp");
    private readonly int m_attackParam = Animator.StringToHash("Attack");
    private readonly int m_idleParam = Animator.StringToHash("Idle");
    private readonly int m_forceIdleParam = Animator.StringToHash("ForceIdle");
    private readonly int m_deadParam = Animator.StringToHash("Dead");
    private readonly int m_hitParam = Animator.StringToHash("Hit");
    private readonly int m_turnParam = Animator.StringToHash("Turn");
    private readonly int m_hangingParam = Animator.StringToHash("Hanging");
    private readonly int m_resetParam = Animator.StringToHash("Reset");

    private bool m_attacking = false;
    private float m_idleDistance = 2.0f;
    /// <summary>
    /// Fixed length of every dash; it is also the divisor that turns the remaining distance into
    /// dash progress.
    /// </summary>
    private float m_dashDistance = 5.0f;
    /// <summary>
    /// m_elapsed must reach this many seconds before a new attack starts and before a re-entry in
    /// TriggerEnterExit is accepted.
    /// </summary>
    private float m_cooldown = 1.0f;
    private bool m_followForever;
    private float m_elapsed;
    private float m_prevDist = 999;
    private Vector3 m_dashTarget;
    private float m_knockbackStrength = 10f;
    private ReplaceColor m_colorReplacer = default;
    private PickupItem m_pickupItem;

    private Coroutine m_poisonTimer;
    private float m_totalPoisonDuration = 60f;
    /// <summary>
    /// Remaining poison time; it falls every frame and drops further with each extra dose.
    /// </summary>
    private float m_curretPoisonDuration;
    /// <summary>
    /// Time.time at the last disable; on re-enable, the time spent inactive is charged to the
    /// poison countdown.
    /// </summary>
    private float m_leaveTime;
    /// <summary>
    /// Whether this bat is currently counted in the player's NonCharacterEnemies, so each enter or
    /// exit changes that count by one at most.
    /// </summary>
    private bool m_countedAsEnemy;

    [System.NonSerialized] public bool m_facingRight = true;

    private System.Collections.Generic.List<Status> m_activeStati = new System.Collections.Generic.List<Status>();

    public bool FollowForever
    {
        get => m_followForever;
        set => m_followForever = value;
    }

    protected override void Start()
    {
        base.Start();

        m_damagable.Health = m_health;
        m_damagable.DeadEvent.AddListener(() => OnDeath());
        m_damageOnTouch.OnEnemyHitEvent += () => OnHitPlayer();
        m_pickupItem = GetComponent<PickupItem>();
        m_pickupItem.EnablePickup = false;
        m_colorReplacer = GetComponentInChildren<ReplaceColor>();
        // Starting at the cooldown lets the first entry through and allows an attack without
        // waiting.
        m_elapsed = m_cooldown;
        m_speed = m_followSpeed;
        // Parents the bat to whichever room is current at Start.
        transform.SetParent(GameManager.Instance.CurrentRoom.transform);
    }

    private void OnEnable()
    {
        // A normal bat resets its animator when re-enabled; a follow-forever bat instead resumes
        // following straight away.
        if (m_animator != null && !m_followForever)
        {
            m_animator.SetTrigger(m_resetParam);
        }
        else if (m_followForever)
        {
            m_followPlayer = true;
            State = FlyingState.Follow;
        }

        m_damageCollider.enabled = false;
        // Poison keeps counting across a disable; for example, with 30 s left and 10 s away, the
        // countdown and color routine restart with 20 s.
        if (m_activeStati.Contains(Status.Poisoned))
        {
            m_curretPoisonDuration -= Time.time - m_leaveTime;
            m_poisonTimer = StartCoroutine(PoisonTime());
            m_colorReplacer.PoisonRoutine = StartCoroutine(m_colorReplacer.PoisonProgressNew(m_totalPoisonDuration));
            m_colorReplacer.UpdatePoisonRoutine(m_curretPoisonDuration);
        }
    }

    private void OnDisable()
    {
        // A dead bat keeps its position and state while disabled.
        if (State == FlyingState.Dead)
            return;

        m_attacking = false;
        m_damageCollider.enabled = false;
        m_followPlayer = false;
        m_speed = m_followSpeed;
        State = FlyingState.Idle;
        // Only bats that do not follow forever snap back to their return point.
        if (!m_followForever)
            transform.position = m_returnTarget.position;
        m_leaveTime = Time.time;

        if (m_animator != null)
            UtilityFunctions.ResetAllAnimatorTriggers(m_animator);
    }

    public void TriggerEnterExit(bool enter)
    {
        // The call is ignored before initialization, once local health is zero or below, and for
        // entries during the cooldown; exits are not subject to the cooldown check.
        if (!m_initialized || m_health <= 0 || (enter && m_elapsed < m_cooldown))
            return;

        // This reads as (enter and the player is Wanst) or m_followForever: on entry only that
        // character is chased, and a follow-forever bat always follows.
        m_followPlayer = enter && m_player.CharacterName == LocaDatabase.Characters.Wanst || m_followForever;
        // Waking is skipped during a dash, dizzy spell or attack, so those animations are not cut
        // off.
        if (enter && State != FlyingState.Dash && State != FlyingState.Dizzy && State != FlyingState.Attack)
            m_animator.SetTrigger(m_wakeUpParam);

        if (enter != m_countedAsEnemy)
        {
            m_player.Stats.NonCharacterEnemies += enter ? 1 : -1;
            m_countedAsEnemy = enter;
        }
    }

    protected override void IdleBehaviour()
    {
    }

    protected override void FollowBehaviour()
    {
        // Entering Follow resets m_elapsed to zero, so speed ramps along m_accCurve during the
        // first second and attacks wait out the cooldown.
        m_elapsed += Time.deltaTime;
        float speed = m_speed;
        if (m_elapsed < 1f)
            speed = m_speed * m_accCurve.Evaluate(m_elapsed);

        // A protected or dead player is dropped as a target, which sends the bat back to its
        // return point.
        if (m_playerProtected || m_player.Stats.Dead)
            m_followPlayer = false;

        if (m_followPlayer)
            m_target = m_player.transform.position + Vector3.up * 1.5f;
        else if (m_returnTarget != null)
        {
            m_target = m_returnTarget.position;
        }
        else
        {
            DebugX.Log("Idle around?");
            m_target = transform.position;
        }

        float dist = Vector2.Distance(transform.position, m_target);
        // Inside the idle distance the target becomes the bat's own position, so it hovers instead
        // of pushing into the player.
        if (m_followPlayer && dist < m_idleDistance)
        {
            m_target = transform.position;
        }

        if (m_followPlayer)
            m_target += Vector3.up * m_magnitudeY * Mathf.Sin(Time.time * m_frequencyY);

        transform.position = Vector2.MoveTowards(transform.position, m_target, speed * Time.deltaTime);
        // dist was measured before this frame's move, so arrival is noticed on the frame after the
        // bat comes within 0.1 of the return point.
        if (dist <= 0.1f && !m_followPlayer)
        {
            State = FlyingState.Idle;
            m_animator.SetTrigger(m_hangingParam);
        }
        else if ((transform.position.x < m_target.x && transform.localScale.x == 1f) ||
            (transform.position.x > m_target.x && transform.localScale.x == -1f))
        {
            // AttackBehaviour and SetState use a localScale.x of 1 when the target lies to the
            // left, so a target on the other side starts a turn and flips m_facingRight.
            State = FlyingState.Turn;
            m_animator.SetTrigger(m_turnParam);
            m_facingRight = !m_facingRight;
        }
        else if (m_followPlayer && dist <= m_attackDistance && m_elapsed >= m_cooldown)
        {
            State = FlyingState.Attack;
        }
    }

    protected override void AttackBehaviour()
    {
        // Setup runs once per attack; m_attacking stays set until the end of the dash, a hit, a
        // honk or death clears it.
        if (m_attacking)
            return;

        m_animator.SetTrigger(m_attackParam);
        m_attacking = true;
        transform.localScale = new Vector3(transform.position.x > m_player.transform.position.x ? 1 : -1, 1f, 1f);
        m_speed = m_attackSpeed;
        m_target = m_player.transform.position + Vector3.up * 1.5f;
        Vector3 dir = (m_target - transform.position).normalized;
        // The dash aims at a fixed point m_dashDistance along the line toward 1.5 above the
        // player, so later player movement does not steer it.
        m_dashTarget = transform.position + dir * m_dashDistance; // move in one direction
    }

    protected override void DashBehaviour()
    {
        float dist = Vector2.Distance(transform.position, m_dashTarget);
        // Progress runs from 0 to 1; for example, with a 5 unit dash and 2 units left, f is 0.6,
        // and m_dashCurve at 0.6 scales the speed.
        float f = 1f - dist / m_dashDistance;
        if (dist > 0.1f)
        {
            if (!m_dashFX.activeSelf)
                m_dashFX.SetActive(true);

            transform.position = Vector3.MoveTowards(transform.position, m_dashTarget, m_speed * Time.deltaTime * m_dashCurve.Evaluate(f));
        }
        else
        {
            // Arrival ends the attack, turns off contact damage and returns to Follow with
            // m_elapsed at zero, which restarts the cooldown.
            m_dashFX.SetActive(false);

            m_attacking = false;
            m_damageCollider.enabled = false;
            State = FlyingState.Follow;
            m_elapsed = 0;
            m_speed = m_followSpeed;
            m_animator.SetTrigger(m_idleParam);
            transform.rotation = Quaternion.identity;
        }

        m_prevDist = dist;
    }

    protected override void DizzyBehaviour()
    {
        // nothing happens
    }

    protected override void KnockbackBehaviour()
    {
        // m_elapsed, zeroed when knockback starts, is the time axis for m_knockCurve.
        m_elapsed += Time.deltaTime;
        float knockM = m_knockCurve.Evaluate(m_elapsed);

        transform.position = Vector2.MoveTowards(transform.position, m_target, m_knockbackStrength * knockM * Time.deltaTime);
    }

    protected override void TurningBehaviour()
    {
        float speed = m_speed;
        if (m_elapsed < 1f)
            speed = m_speed * m_accCurve.Evaluate(m_elapsed);

        transform.position = Vector2.MoveTowards(transform.position, m_target, speed * Time.deltaTime);
    }

    protected override void GetHit()
    {
        base.GetHit();

        // A hit during knockback neither restarts the recoil nor lowers m_health.
        if (m_state == FlyingState.Knockback)
            return;

        m_followPlayer = true;
        m_attacking = false;
        m_damageCollider.enabled = false;
        m_elapsed = 0f;
        State = FlyingState.Knockback;
        transform.rotation = Quaternion.identity;
        m_speed = m_followSpeed;
        m_animator.SetTrigger(m_hitParam);
        // The recoil pushes 2.5 units away from the damage source, with a random vertical offset
        // between -0.2 and 0.4.
        Vector3 dir = transform.position.x > m_damagable.LastDamageSource.GameObject.transform.position.x ? Vector3.right : Vector3.left;
        m_target = transform.position + dir * 2.5f + Vector3.up * Random.Range(-0.2f, 0.4f);
        m_health -= m_damagable.LastDamageAmount;
    }

    private void OnHitPlayer()
    {
        // Contact damage stops after one hit on the player; SetState(Dash) turns it back on for
        // the next dash.
        m_damageCollider.enabled = false;
    }

    private void OnDeath()
    {
        // Turns the bat into loot: the behaviour is destroyed, and the body becomes a pickable
        // dynamic physics object thrown away from the side of the last damage source.
        UtilityFunctions.ResetAllAnimatorTriggers(m_animator);
        GetComponentInChildren<SpriteRenderer>().sortingLayerID = SortingLayer.NameToID("Interactables");
        var trans = transform.position;
        State = FlyingState.Dead;
        m_attacking = false;
        m_damageCollider.enabled = false;
        m_damagable.enabled = false;
        m_damagable.SetHealthWithoutEvent(0);
        m_pickupItem.EnablePickup = true;
        m_pickupItem.DroppedAsLoot = true;
        m_pickupItem.SetStartsKinematic(false);
        m_animator.SetTrigger(m_deadParam);
        int dropDir = transform.position.x > m_damagable.LastDamageSource.GameObject.transform.position.x ? 1 : -1;
        float forceMult = 5f;

        foreach (GameObject obj in m_destroyOnDeath)
        {
            Destroy(obj);
        }
        // Unity defers Destroy until the end of the frame, so the rest of this method still runs.
        Destroy(this);

        var rb = GetComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Dynamic;
        rb.AddForce((Vector2.right * dropDir + Vector2.up) * forceMult, ForceMode2D.Impulse);

        transform.position = trans;
        transform.rotation = Quaternion.identity;

        Ragdoll ragdoll = GetComponentInChildren<Ragdoll>(true);
        if (ragdoll != null)
        {
            ragdoll.TryAndFindPickupItem();
            ragdoll.EnableRagdoll();
            ragdoll.DeathKnockBack();
            ragdoll.TurnToDirection(m_facingRight);
        }
    }

    public void ForceIdle()
    {
        UtilityFunctions.ResetAllAnimatorTriggers(m_animator);

        m_animator.SetTrigger(m_forceIdleParam);
    }

    /// <summary>
    /// Sets a state together with its side effects; pending animator triggers are cleared first, so
    /// a stale trigger cannot fire afterward.
    /// </summary>
    public void SetState(FlyingState state)
    {
        UtilityFunctions.ResetAllAnimatorTriggers(m_animator);
        var oldState = State;
        State = state;
        if (state == FlyingState.Idle)
        {
            m_animator.SetTrigger(m_idleParam);
        }

        if (state == FlyingState.Follow)
        {
            m_elapsed = 0;
            // After knockback the bat keeps its facing; otherwise it turns toward m_target when
            // entering Follow.
            if (oldState != FlyingState.Knockback)
                transform.localScale = new Vector3(transform.position.x > m_target.x ? 1 : -1, 1f, 1f);
        }

        if (state == FlyingState.Dash)
        {
            m_damageCollider.enabled = true;
        }
    }

    /// <summary>
    /// Pushes the bat 3 units straight away from the honk position plus 0.5 up; unlike GetHit, it
    /// leaves m_followPlayer and m_health unchanged.
    /// </summary>
    public void HonkReaction(Vector3 pos)
    {
        if (State == FlyingState.Dead)
            return;

        m_attacking = false;
        m_damageCollider.enabled = false;
        m_elapsed = 0f;
        State = FlyingState.Knockback;
        transform.rotation = Quaternion.identity;
        m_speed = m_followSpeed;
        m_animator.SetTrigger(m_hitParam);
        Vector3 dir = (transform.position - pos).normalized;

        m_target = transform.position + dir * 3f + Vector3.up * 0.5f;
    }

    /// <summary>
    /// Only poison has an effect here; whether this is the first application of a status decides
    /// how the poison is applied.
    /// </summary>
    public override void AddPotionEffect(Status effect, float effectTime)
    {
        bool first = false;
        if (!m_activeStati.Contains(effect))
        {
            first = true;
            m_activeStati.Add(effect);
        }

        if (effect == Status.Poisoned)
            PoisonAction(effectTime, first);
    }

    private void PoisonAction(float time, bool first)
    {
        // The first dose starts the full 60 s countdown and the color routine; later doses shorten
        // what is left, so 40 s left and a dose of 15 leaves 25.
        if (first)
        {
            m_curretPoisonDuration = m_totalPoisonDuration;
            m_poisonTimer = StartCoroutine(PoisonTime());
            m_colorReplacer.PoisonRoutine = StartCoroutine(m_colorReplacer.PoisonProgressNew(m_totalPoisonDuration));
            return;
        }

        m_curretPoisonDuration -= time;
        m_colorReplacer.UpdatePoisonRoutine(m_curretPoisonDuration);
    }

    private System.Collections.IEnumerator PoisonTime()
    {
        // Waits one frame, then counts down by Time.deltaTime; at zero the color is set to fully
        // poisoned and the bat dies through OnDeath.
        yield return null;

        while (m_curretPoisonDuration > 0.0f)
        {
            m_curretPoisonDuration -= Time.deltaTime;
            yield return null;
        }

        m_colorReplacer.UpdatePoison(1.0f);
        OnDeath();
    }

    private void OnDrawGizmos()
    {
        // Editor gizmos: blue marks m_target, red marks the dash target.
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(m_target, .5f);
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(m_dashTarget, .5f);
    }
}

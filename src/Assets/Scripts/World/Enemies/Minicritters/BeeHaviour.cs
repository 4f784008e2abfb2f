/*
 * Bee enemy built on FlyingBehaviour: it wobbles toward the player or a return point, plays a turn
 * animation when its facing flips, and sometimes attacks with a dash. Follow eases its speed in
 * and rolls for an attack once per m_attackFrequency seconds. Attack picks a dash end point and
 * triggers an animation, and DashAttack then switches to Dash. Reaching the dash end, hitting the
 * player (which makes it Dizzy), or ResetTurn after a turn all lead back to Follow. Damage and
 * honks push the rigidbody for a fixed number of frames. TriggerEnterExit toggles following and
 * adjusts the player's NonCharacterEnemies count.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using UnityEngine;

public class BeeHaviour : FlyingBehaviour, IHonkHandler
{
    [SerializeField]
    private bool m_poisonBee;
    [SerializeField]
    private AnimationCurve m_dashCurve;
    [SerializeField] 
    private AnimationCurve m_easeCurve;
    [SerializeField]
    private float m_poisonDuration = 30f;
    /// <summary>
    /// Seconds spent in Dizzy before returning to Follow.
    /// </summary>
    private float m_dizzyTime = 2f;

    /// <summary>
    /// Seconds over which Follow ramps speed up to m_followSpeed along m_easeCurve; m_elapsed is
    /// reset on re-entry from Dash and Dizzy, so each return eases in again.
    /// </summary>
    private float m_easeTime = 2;


    /// <summary>
    /// Dash length used when SetDashTarget receives distance 0.
    /// </summary>
    private float m_dashDistance = 3f;

    /// <summary>
    /// An attack fires when Random.value is below this, so about 70% of attack rolls succeed.
    /// </summary>
    private float m_aggression = 0.7f;

    private readonly int m_attackParam = Animator.StringToHash("Attack");
    private readonly int m_dashParam = Animator.StringToHash("Dash");
    private readonly int m_turnParam = Animator.StringToHash("Turn");
    private readonly int m_dizzyParam = Animator.StringToHash("Dizzy");
    private readonly int m_hitParam = Animator.StringToHash("Hit");
    private readonly int m_idleParam = Animator.StringToHash("Idle");
    
    private float m_knockbackStrength = 10f;
    /// <summary>
    /// Counted in frames, not seconds, by the knockback coroutines.
    /// </summary>
    private int m_knockbackDuration = 3;

    private bool m_attacking;
    private bool m_ignorePlayer;
    /// <summary>
    /// Bee-local ignore flag; while set, Follow and Dizzy stop targeting the player and no attack
    /// is rolled.
    /// </summary>
    private bool m_beeGnoreArea;

    /// <summary>
    /// Seconds between attack rolls in Follow; m_waited accumulates toward it.
    /// </summary>
    private float m_attackFrequency = 1f;

    /// <summary>
    /// Set through BeeWasShot; while true, dashes use m_shotDistance, the scale is left alone in
    /// Start and TriggerEnterExit is ignored, until the dash ends or the bee goes dizzy.
    /// </summary>
    private bool m_beeWasShot;
    private float m_shotDistance;
    private Vector3 m_dashTarget;

    /// <summary>
    /// Facing signs compared by the Idle and Follow behaviours; a change while not already turning
    /// starts a Turn.
    /// </summary>
    private float m_prevDir = 1f;
    private float m_curDir = 1f;

    private float m_elapsed;
    private bool m_turning;
    /// <summary>
    /// State held before the latest Turn, read by ResetTurn; separate from the base class's
    /// m_previous.
    /// </summary>
    private FlyingState m_prevState;

    public bool BeeWasShot { get => m_beeWasShot; set => m_beeWasShot = value; }
    public bool BeeGnoreArea { get => m_beeGnoreArea; set => m_beeGnoreArea = value; }
    public bool PoisonBee { get => m_poisonBee; set => m_poisonBee = value; }

    float m_waited;

    protected override void Start()
    {
        base.Start();
        // Every player hit makes the bee dizzy; poison bees add a second handler that poisons the
        // character that was hit for m_poisonDuration seconds.
        m_damageOnTouch.OnEnemyHitEvent += () => HitPlayer();
        if (PoisonBee)
        {
            m_damageOnTouch.OnEnemyHitEvent += () =>
            {
                if (m_damageOnTouch.LastCharacterHit != null)
                {
                    m_damageOnTouch.LastCharacterHit.StatusEffects.AddStatusEffect(Status.Poisoned, m_poisonDuration);
                }
            };
        }

        // Replaces the player position set by Initialize with a point half a unit right of
        // ReturnTarget, so ReturnTarget must be assigned.
        m_target = ReturnTarget.position + Vector3.right * 0.5f;

        // Shot bees keep their current scale; all others start with scale x of 1.
        if (!m_beeWasShot)
            transform.localScale = new Vector3(1,1, 1);
    }
    private void Update()
    {
        base.Update();
        m_prevDir = m_curDir;
        // Facing is m_startDir when the target lies to the left and -m_startDir otherwise; with
        // m_startDir 1, the bee at x 5 and the target at x 2, m_curDir becomes 1.
        m_curDir = transform.position.x > m_target.x ? m_startDir : -m_startDir;
    }

    private void OnDisable()
    {
       m_followPlayer = false;
       m_attacking = false;
       State = FlyingState.Follow; 
    }

    #region State Behaviours
    protected override void IdleBehaviour()
    {
        m_speed = m_idleSpeed;
        Vector3 prevTarget = m_target;
        // The target is a sine offset from the bee's own position, so it hovers in place within
        // about m_magnitudeX by m_magnitudeY units.
        m_target = transform.position + Vector3.up * Mathf.Sin(Time.time * m_frequencyY) * m_magnitudeY + Vector3.right * Mathf.Sin(Time.time * m_frequencyX) * m_magnitudeX;

        // On a facing flip, restore the previous target and hand over to Turn, remembering which
        // state to resume.
        if (m_curDir != m_prevDir && !m_turning)
        {
            m_prevState = State;
            m_target = prevTarget;
            State = FlyingState.Turn;
            m_prevDir = m_curDir;


            return;
        }
        transform.position = Vector2.MoveTowards(transform.position, m_target, m_speed * Time.deltaTime);
    }

    protected override void FollowBehaviour()
    {
        m_elapsed += Time.deltaTime;
        if (m_elapsed <= m_easeTime)
        {
            // Example: with m_easeTime 2 and m_elapsed 1, t is 0.5 and speed is m_followSpeed
            // times the curve value at 0.5.
            float t = Mathf.Clamp01(1f / m_easeTime * m_elapsed);
            m_speed = m_followSpeed * m_easeCurve.Evaluate(t);
        }
        else
        {
            m_speed = m_followSpeed;
        }

        Vector3 prevTarget = m_target;

        // The player is ignored without hair, with hair covered, or when dead.
        m_ignorePlayer = !m_player.Stats.HasHair || m_player.Stats.HairCovered || m_player.Stats.Dead;
        // Target priority: 1.5 units above the player when following and not ignored, hidden or in
        // either ignore area; otherwise an active return target; otherwise the bee's own position.
        m_target = m_followPlayer && !m_ignorePlayer && !m_beeGnoreArea && !m_player.Stats.BeeGnoreArea && !m_player.Stats.Hidden ? m_player.transform.position + Vector3.up * 1.5f : m_returnTarget != null && m_returnTarget.gameObject.activeInHierarchy ? m_returnTarget.position : transform.position;
        

        if (m_curDir != m_prevDir && !m_turning)
        {
            m_prevState = State;
            m_target = prevTarget;
            State = FlyingState.Turn;
            m_prevDir = m_curDir;
            return;
        }

        // Distance is measured before the wobble is added; vertical wobble always applies,
        // horizontal wobble only within m_attackDistance.
        float px = Vector2.Distance(transform.position, m_target);
        m_target += Vector3.up * Mathf.Sin(Time.time * m_frequencyY) * m_magnitudeY + 
                   (px <= m_attackDistance ? Vector3.right * Mathf.Sin(Time.time * m_frequencyX) * m_magnitudeX : Vector3.zero);

        transform.position = Vector2.MoveTowards(transform.position, m_target, m_speed * Time.deltaTime);

        m_waited += Time.deltaTime;
        bool readyToAttack = m_waited >= m_attackFrequency;
        // The timer resets at every roll, successful or not, so rolls happen once per
        // m_attackFrequency seconds.
        m_waited = readyToAttack ? 0 : m_waited;
        if (m_followPlayer && !m_ignorePlayer && !m_beeGnoreArea && px <= m_attackDistance && !m_player.Stats.Hidden
            && readyToAttack && m_aggression > Random.value)
        {
            State = FlyingState.Attack;
        }
    }

    protected override void AttackBehaviour()
    {
        // The state stays Attack until DashAttack changes it; m_attacking makes the setup run only
        // once.
        if (m_attacking)
            return;
        m_attacking = true;
        SetDashTarget(m_player.transform.position + Vector3.up * 1f);
        m_animator.SetTrigger(m_attackParam);
    }

    protected override void DashBehaviour()
    {
        float distance = Vector2.Distance(transform.position, m_dashTarget);
        if (distance > 0.1f)
        {
            // Ease Into speed
            var dashDistance = m_beeWasShot ? m_shotDistance : m_dashDistance;
            // t is the fraction of the dash already covered: with a dash distance of 3 and 1.5
            // remaining, t is 0.5 and the step uses m_dashCurve at 0.5.
            float t = 1f / dashDistance * (dashDistance - distance);
            transform.position = Vector3.MoveTowards(transform.position, m_dashTarget, m_speed * Time.deltaTime * m_dashCurve.Evaluate(t));
        }
        else
        {
            // Within 0.1 units the dash ends: reset the animation, face the player, clear the
            // rotation, restore the damage mask and colliders, and restart Follow's ease-in.
            m_animator.ResetTrigger(m_dashParam);
            m_animator.SetTrigger(m_idleParam);
            m_target = m_player.transform.position + Vector3.up * 1.5f;
            
            transform.localScale = new Vector3(transform.position.x > m_target.x ? m_startDir : -m_startDir, 1, 1);
            transform.rotation = Quaternion.identity;
            if (m_damageOnTouch)
            {
                m_damageOnTouch.TargetLayerMask = m_targetLayer;
            }

            
            m_beeWasShot = false;
            m_attacking = false;
            m_detectionCollider.enabled = true;
            m_damageCollider.enabled = false;
            State = FlyingState.Follow;
            m_elapsed = 0f;
        }
    }

    protected override void DizzyBehaviour()
    {
        m_speed = m_idleSpeed;
        m_target = transform.position + Vector3.up * Mathf.Sin(Time.time * m_frequencyY) * m_magnitudeY + Vector3.right * Mathf.Sin(Time.time * m_frequencyX) * m_magnitudeX;

        transform.position = Vector2.MoveTowards(transform.position, m_target, m_speed * Time.deltaTime);

        m_elapsed += Time.deltaTime;
        if (m_elapsed >= m_dizzyTime)
        {
            m_animator.ResetTrigger(m_dizzyParam);
            m_animator.SetTrigger(m_idleParam);
            m_attacking = false;
            m_detectionCollider.enabled = true;
            m_damageCollider.enabled = false;

            // Same target choice as Follow, except that the player's BeeGnoreArea is not checked.
            m_target = m_followPlayer && !m_ignorePlayer && !m_beeGnoreArea && !m_player.Stats.Hidden ? m_player.transform.position + Vector3.up * 1.5f : m_returnTarget != null && m_returnTarget.gameObject.activeInHierarchy ? m_returnTarget.position : transform.position;
            transform.localScale = new Vector3(transform.position.x > m_target.x ? m_startDir : -m_startDir, 1, 1);


            State = FlyingState.Follow;
            m_elapsed = 0f;
        }
    }

    protected override void KnockbackBehaviour()
    {
        // Moves the transform toward the wobbling target while the velocity set by GetHit or
        // HonkReaction also pushes the rigidbody.
        m_target = m_followPlayer && !m_ignorePlayer && !m_player.Stats.Hidden ? m_player.transform.position + Vector3.up * 1.5f : m_returnTarget != null && m_returnTarget.gameObject.activeInHierarchy ? m_returnTarget.position : transform.position;

        float dist = Vector2.Distance(transform.position, m_target);
        m_target += Vector3.up * Mathf.Sin(Time.time * m_frequencyY) * m_magnitudeY +
                   (dist <= m_attackDistance ? Vector3.right * Mathf.Sin(Time.time * m_frequencyX) * m_magnitudeX : Vector3.zero);
        transform.position = Vector2.MoveTowards(transform.position, m_target, m_speed * Time.deltaTime);
    }

    protected override void TurningBehaviour()
    {
        // Keeps drifting toward the target saved before the Turn; the turn trigger fires only once
        // per turn because of m_turning.
        transform.position = Vector2.MoveTowards(transform.position, m_target, m_speed * Time.deltaTime);

        if (m_turning)
            return;

        m_animator.SetTrigger(m_turnParam);
        m_turning = true;
    }
    #endregion

    /// <summary>
    /// The dash end lies along the direction to newTarget; with the bee at the origin, newTarget
    /// (6,8) and distance 0, it becomes (1.8,2.4) using m_dashDistance 3.
    /// </summary>
    public void SetDashTarget(Vector3 newTarget, float distance = 0f)
    {
        m_shotDistance = distance;

        m_target = newTarget;
        Vector3 dir = (m_target - transform.position).normalized;
        m_dashTarget = transform.position + dir * (distance == 0f ? m_dashDistance : distance);
    }


    /// <summary>
    /// Flips scale x to the opposite sign and rotates the bee to point at the dash end; the flip
    /// side decides the sign of dir, so the angle matches the new facing.
    /// </summary>
    public void DashAttack()
    {
        m_animator.SetTrigger(m_dashParam);
        // Determine the direction to flip
        bool right = transform.localScale.x > 0;
        transform.localScale = new Vector3(right ? -1 : 1, 1, 1);
        m_curDir = right ? 1 : -1;
        // Calculate the angle between the fly's right vector and the dash target
        Vector3 dir = right ? transform.position - m_dashTarget : m_dashTarget - transform.position;
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

        m_attacking = true;
        m_speed = m_attackSpeed;
        m_damageCollider.enabled = true;
        State = FlyingState.Dash;
    }

    /// <summary>
    /// Recomputes the wobbling target the way Knockback does, for use during a turn.
    /// </summary>
    public void ChangeTurnTarget()
    {
        m_target = m_followPlayer && !m_ignorePlayer && !m_player.Stats.Hidden ? m_player.transform.position + Vector3.up * 1.5f : m_returnTarget != null && m_returnTarget.gameObject.activeInHierarchy ? m_returnTarget.position : transform.position;

        float dist = Vector2.Distance(transform.position, m_target);
        m_target += Vector3.up * Mathf.Sin(Time.time * m_frequencyY) * m_magnitudeY +
                   (dist <= m_attackDistance ? Vector3.right * Mathf.Sin(Time.time * m_frequencyX) * m_magnitudeX : Vector3.zero);
    }

    public void ResetTurn()
    {
        // When we are dizzy were not supposed to turn
        if (State == FlyingState.Dizzy)
            return;

        // m_prevDir was set to the new facing when the turn began, so this applies the turned
        // scale.
        transform.localScale = new Vector3(m_prevDir, 1f, 1f);
        m_turning = false;
        State = FlyingState.Follow;
        if (m_prevState == FlyingState.Idle)
        {
            // After an Idle turn, aim half a unit beside ReturnTarget on the current side.
            m_target = ReturnTarget.position + Vector3.right * 0.5f * m_curDir;
        }
    }

    private void HitPlayer()
    {
        m_animator.ResetTrigger(m_dashParam);
        m_animator.SetTrigger(m_hitParam);
        Dizzy();
    }

    private void Dizzy()
    {
        m_animator.ResetTrigger(m_turnParam);
        transform.rotation = Quaternion.identity;
        if (m_damageOnTouch)
        {
            m_damageOnTouch.TargetLayerMask = m_targetLayer;
        }

        m_elapsed = 0f;
        State = FlyingState.Dizzy;
        m_damageCollider.enabled = false;
        m_beeWasShot = false;
        m_turning = false;
    }

    /// <summary>
    /// Enter makes the bee follow unless it is dashing, dizzy or attacking, in which case its state
    /// is kept; each call adds or removes one from the player's enemy count.
    /// </summary>
    public void TriggerEnterExit(bool enter)
    {
        if (m_beeWasShot || !m_initialized)
            return;
        m_followPlayer = enter;
        if (enter && (State != FlyingState.Dash && State != FlyingState.Dizzy && State != FlyingState.Attack))
            State = FlyingState.Follow;
        m_player.Stats.NonCharacterEnemies += enter ? 1 : -1;
    }

    protected override void GetHit()
    {
        base.GetHit();
        // Ignored while already in knockback, so overlapping hits do not restart the push.
        if (State == FlyingState.Knockback)
            return;
        State = FlyingState.Knockback;
        m_animator.ResetTrigger(m_dashParam);
        m_animator.ResetTrigger(m_dizzyParam);
        m_damageCollider.enabled = false;
        m_animator.Play(m_idleParam);
        // Pushes away from the player at m_knockbackStrength units per second.
        m_rigidbody.velocity = (transform.position - m_player.transform.position).normalized * m_knockbackStrength;
        // After m_knockbackDuration frames the bee returns to Follow, stops, and re-enables its
        // Damagable.
        StartCoroutine(UtilityFunctions.WaitFrames(m_knockbackDuration, () =>
        {
            State = FlyingState.Follow;
            m_rigidbody.velocity = Vector2.zero;
            m_damagable.ReenableDamagable(999);

        }));
    }

    public void HonkReaction(Vector3 pos)
    {
        if (State == FlyingState.Knockback)
            return;

        FlyingState state = State;
        State = FlyingState.Knockback;
        m_animator.ResetTrigger(m_turnParam);
        m_animator.ResetTrigger(m_dashParam);
        m_animator.ResetTrigger(m_dizzyParam);
        m_damageCollider.enabled = false;
        // Pushes away from the honk position; when the frames pass, Dizzy overrides the Follow
        // state set just before it.
        m_rigidbody.velocity = (transform.position - pos).normalized * m_knockbackStrength;
        StartCoroutine(UtilityFunctions.WaitFrames(m_knockbackDuration, () =>
        {
            State = FlyingState.Follow;
            m_rigidbody.velocity = Vector2.zero;

            m_animator.SetTrigger(m_dizzyParam);
            Dizzy();

        }));
    }

    private void OnDrawGizmos()
    {
        // The dash end is drawn in the current gizmo colour and the current target in red.
        Gizmos.DrawSphere(m_dashTarget, 0.5f);
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(m_target, 0.5f);
    }

}

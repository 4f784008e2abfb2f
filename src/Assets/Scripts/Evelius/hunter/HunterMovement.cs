/*
 * Moves a flying enemy through a set of per-state handlers for follow, turn, attack, dash,
 * knockback and stun, and plays the matching animations on the owner's Animator. Each handler
 * finds out that its state has just begun by comparing m_prevState with its own state, then runs
 * ResetValuesOnStateStart once and writes m_prevState at its end. Handlers pass control to each
 * other by assigning m_hunter.State and share m_target, m_speed and m_elapsed. SetupMovement must
 * run before any other member, because every method reads m_hunter. UpdateValues must fill the
 * attack list before a random attack is rolled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.CharacterSystem;
using LuckyTower.Utilities;
using System;

namespace LuckyTower.Evelius
{
    // new system: hunter flies and animation acts accordingly
    // movement keeps track of state and sets animator accordingly
    [Serializable]
    public class HunterMovement
    {
        /// <summary>
        /// Owner whose transform, Rigidbody, Animator, Actions and player references every method
        /// below uses; it stays null until SetupMovement assigns it.
        /// </summary>
        private EveliusHunter m_hunter;

        /// <summary>
        /// Base values behind the MaxTargetDistance and FollowSpeed properties, which report these
        /// minus an adjustable offset.
        /// </summary>
        [Header("Flying stats")]
        [SerializeField] private float m_maxTargetDistance = 2f;
        /// <summary>
        /// Follow speed in units per second before ease-in and weight slowdown; HandleFollow reads
        /// it only through FollowSpeed.
        /// </summary>
        [SerializeField] private float m_followSpeed = 2f;

        [Header("Attack")]
        [SerializeField] private float m_dashSpeed = 5f;
        /// <summary>
        /// Reused as a length in several places: the bite dash length, twice this for the pinch
        /// overshoot and the bite return point, half of it for the turn offset, the rise height
        /// after stun and the range in which follow adds its sideways sine wobble.
        /// </summary>
        [SerializeField] private float m_dashDistance = 5f;
        /// <summary>
        /// HandleFollow forces a Scratch once the distance to the follow target is within this.
        /// </summary>
        [SerializeField] private float m_scratchDistance = 2f;
        /// <summary>
        /// Top speed of the nose pinch, scaled each frame by m_dashCurve.
        /// </summary>
        [SerializeField] private float m_pinchSpeed = 15f;
        [SerializeField] private float m_maxPinchAngle = 60f;
        /// <summary>
        /// Seconds HandleFollow must spend in follow before it may start a dash-range attack; a
        /// scratch after a non-scratch attack needs only half of this.
        /// </summary>
        [SerializeField] private float m_attackFrequency = 1f;

        [Space]
        [SerializeField] private AnimationCurve m_magnitudeYChangeStage1;
        [SerializeField] private AnimationCurve m_magnitudeYChangeStage2, m_magnitudeYChangeStage3;
        /// <summary>
        /// The stage curve UpdateMagnitude picked; it stays null until UpdateValues runs, and
        /// HandleFollow evaluates it every frame.
        /// </summary>
        [SerializeField, ReadOnly] private AnimationCurve m_currentMagnitudeYChange;

        [Header("Knockback")]
        [SerializeField] private float m_fallDownWaitTime = 0.5f;
        [SerializeField] private float m_knockbackDistance = 10f;
        /// <summary>
        /// Speed that each knockback starts from before the ease curves shrink it.
        /// </summary>
        [SerializeField] private float m_knockbackStartSpeed = 20;

        [Header("Stun")]
        [SerializeField] private float m_stunDuration = 5f;
        /// <summary>
        /// A retreat is only possible while Damagable.Health is at or below ShieldValue times this
        /// factor.
        /// </summary>
        [SerializeField] private float m_percentOfMaxShieldToRetreat = 0.75f;

        [Header("Ease curves")]
        [SerializeField] private AnimationCurve m_knockbackEaseCurve;
        [SerializeField] private AnimationCurve m_retreatCurve;
        [SerializeField] private AnimationCurve m_easeCurve, m_dashCurve, m_getUpEaseCurve;
        /// <summary>
        /// Ease-in window for HandleFollow: m_elapsed divided by this gives the 0..1 input of
        /// m_easeCurve.
        /// </summary>
        private float m_easeTime = 2f;

        [Header("Components")]
        [SerializeField] private Collider2D m_nosePinchCollider;
        [SerializeField] private Collider2D m_scratchCollider;

        /// <summary>
        /// FSM setup.
        /// </summary>
        /// <param name="hunter"></param>
        public void SetupMovement(EveliusHunter hunter) => m_hunter = hunter;

        // public stats
        public bool Stunned { get; set; } = false;
        /// <summary>
        /// Exposes the remaining stun time that WaitForStunEnd counts down, so setting it while
        /// that coroutine runs lengthens or shortens the current stun.
        /// </summary>
        public float CurrentStunDuration
        {
            get => m_currentStun;
            set => m_currentStun = value;
        }  // change the current stun duration
        /// <summary>
        /// While set, contact with a wall counts: HandleStun stops the knockback when m_wallHit is
        /// also set, and HandleBiteDash only eats armor while it is set, clearing it so the eating
        /// happens once.
        /// </summary>
        public bool CheckForWall
        {
            get => m_checkForWall;
            set => m_checkForWall = value;
        }
        /// <summary>
        /// Read in HandleStun, where it freezes the knockback movement and starts the fall, and in
        /// HandleBiteDash for armor eating; both clear it afterwards.
        /// </summary>
        public bool WallHit
        {
            get => m_wallHit;
            set => m_wallHit = value;
        }
        /// <summary>
        /// Whether the hunter is currently biting the player.
        /// </summary>
        public bool Biting
        {
            // Set elsewhere and cleared by ResetBite; while true, each arrival in HandleBiteDash
            // chains another dash leg instead of returning to follow.
            get => m_biting;
            set => m_biting = value;
        }
        /// <summary>
        /// Stored as an offset from the serialized base, so the getter returns what was last set:
        /// with a base of 2, setting 1.5 stores 0.5 and reading gives 1.5. With no set, it reads
        /// the base value.
        /// </summary>
        public float MaxTargetDistance
        {
            get => m_maxTargetDistance - m_currentMaxTargetDist;
            set => m_currentMaxTargetDist = m_maxTargetDistance - value;
        }
        /// <summary>
        /// Uses the same offset scheme as MaxTargetDistance: with base 2, setting 3 stores -1 and
        /// the getter returns 3.
        /// </summary>
        public float FollowSpeed
        {
            get => m_followSpeed - m_currentFollowSpeed;
            set => m_currentFollowSpeed = m_followSpeed - value;
        }
        /// <summary>
        /// Normalized direction from the owner to a point 0.7 above the player, recorded when a
        /// Bite or NosePinch attack starts; it keeps its last value for other attack types.
        /// </summary>
        public Vector2 LastAttackDir => m_attackDir;
        /// <summary>
        /// The reroll loop in HandleAttack refuses to pick this type again, so the starting value
        /// Bite cannot be the first random attack.
        /// </summary>
        public EveliusAttackTypes CurrentAttackType { get; set; } = EveliusAttackTypes.Bite;
        public bool Drunk { get; set; } = false;
        /// <summary>
        /// When set, HandleFollow skips the closing bite animation on return from a bite dash and
        /// then clears the flag; HandleBiteDash uses it to pick armor eating and a straight return.
        /// </summary>
        public bool AteArmor { get; set; } = false;
        public Collider2D ScratchCollider => m_scratchCollider;
        public Collider2D NosePinchCollider => m_nosePinchCollider;

        // private fields
        private bool m_canAttack;
        private Vector2 m_oldPosition;
        /// <summary>
        /// m_currentStun is the stun countdown in seconds; m_currentDistance is this frame's
        /// distance to m_target; m_currentTargetDistance is the straight distance at the start of
        /// the pinch, used for the pinch progress.
        /// </summary>
        private float m_currentStun, m_currentDistance, m_currentTargetDistance;
        /// <summary>
        /// Offsets subtracted from the serialized bases by the MaxTargetDistance and FollowSpeed
        /// properties; both start at 0.
        /// </summary>
        private float m_currentMaxTargetDist, m_currentFollowSpeed;
        /// <summary>
        /// True from the start of a Bite or NosePinch anticipation until AnticipationEnd clears it;
        /// HandleAttack holds the owner in Attack until then.
        /// </summary>
        private bool m_anticipating;
        /// <summary>
        /// m_currentKnockback has two uses: in HandleStun it counts seconds, and -1 stops both the
        /// count and the movement; in HandleKnockback it counts frames. m_waited counts seconds
        /// spent in follow, for attack timing.
        /// </summary>
        private float m_currentKnockback, m_waited;
        /// <summary>
        /// Restartable timer: ResetValuesOnStateStart zeroes it, each handler adds delta time to it
        /// and feeds it to its curves.
        /// </summary>
        [SerializeField, ReadOnly] private float m_elapsed;
        /// <summary>
        /// Side of the player the owner was on this frame and the frame before, as plus or minus
        /// StartDir; a mismatch in HandleFollow starts a turn.
        /// </summary>
        private float m_curDir = 1, m_prevDir = 1;
        /// <summary>
        /// Set when a turn starts and cleared by ResetTurning; while it is set, follow neither
        /// starts another turn nor attacks.
        /// </summary>
        private bool m_turning;
        /// <summary>
        /// When true, follow aims at ReturnTarget or stays in place instead of chasing the player,
        /// and no attacks start.
        /// </summary>
        private bool m_ignoreArea;
        private bool m_wallHit;
        private bool m_checkForWall;
        /// <summary>
        /// When true, HandleFollow returns at once, so the owner neither moves nor updates
        /// m_prevState.
        /// </summary>
        [SerializeField] private bool m_brainDead;

        /// <summary>
        /// Plays an animation.
        /// </summary>
        /// <param name="animation">animation name to play</param>
        /// <param name="startPoint">normalized point where the animation should start</param>
        public void PlayAnimation(string animation, float startPoint = 0f) => m_hunter.Animator.Play(animation, 0, startPoint);

        #region STUN

        /// <summary>
        /// Stuns the hunter.
        /// </summary>
        public void Stun()
        {
            // Sets Dizzy before anything else so that ResetValuesOnStateStart, called at the start
            // of HandleStun, leaves the body dynamic and keeps the impulse below.
            Stunned = true;
            m_hunter.State = FlyingBehaviour.FlyingState.Dizzy;
            // Ends any running turn, restoring scale and rotation without switching state.
            ResetTurning(false);
            // Pushes away from the last damage source: 1 when the owner is to its right, giving an
            // impulse of (5, 5) with force 5, and (-5, 5) otherwise.
            int dir = m_hunter.transform.position.x > m_hunter.Actions.Damagable.LastDamageSource.GameObject.transform.position.x ? 1 : -1;
            float force = 5;
            m_hunter.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
            m_hunter.Rigidbody.AddForce((Vector2.right * dir + Vector2.up) * force, ForceMode2D.Impulse);
            // With no health left the countdown never starts, so this path never calls EndStun.
            if (m_hunter.Actions.Health > 0)
            {
                m_hunter.StartCoroutine(WaitForStunEnd());
            }
        }

        /// <summary>
        /// Returns the owner to kinematic flight after a stun: clears velocity and rotation,
        /// detaches from the player and plays the get-up animation. The state stays as it is until
        /// ResetGetUp sets Follow.
        /// </summary>
        public void EndStun()
        {
            m_hunter.CurrentPlayer.Actions.HunterIsActive(m_hunter);
            m_hunter.Rigidbody.velocity = Vector2.zero;
            m_hunter.Rigidbody.bodyType = RigidbodyType2D.Kinematic;
            m_hunter.transform.rotation = Quaternion.identity;
            m_hunter.Rigidbody.freezeRotation = true;
            m_hunter.Rigidbody.freezeRotation = false;
            // Syncing both side values to the current facing keeps the next follow frame from
            // seeing a side change and starting a turn.
            m_curDir = m_hunter.transform.localScale.x;
            m_prevDir = m_curDir;
            m_hunter.Actions.Falling = false;
            m_hunter.transform.SetParent(null); // unparent from player
            m_hunter.Actions.SetDamagableToState(false);
            PlayAnimation(EveliusAnimations.ev_flying_stunned_getup.ToString());
        }

        /// <summary>
        /// Starts the follow state after getting up.
        /// </summary>
        public void ResetGetUp()
        {
            // Switches to Follow, whose entry branch then resets the timers.
            Debug.Log("resetting get up");
            m_hunter.State = FlyingBehaviour.FlyingState.Follow;
        }
        #endregion STUN

        /// <summary>
        /// Top of the gravity collider when the fall began, or -1 when no fall is under way;
        /// CheckStairs reports landing only once the collider center is below it.
        /// </summary>
        private float m_stunY = -1;
        private Vector2 m_size = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private LayerMask m_stairLayer;
        [SerializeField]
        private LayerMask m_platformLayer;
        /// <summary>
        /// Impulse and torque applied when a falling owner lands on stairs; the x value and the
        /// torque change sign with the stair orientation.
        /// </summary>
        private float m_stairBounceX = 3;
        private float m_stairBounceY = 10;
        private float m_stairTorque = 2;
        /// <summary>
        /// The stair check is kept as a single delegate instance because removing a lambda from
        /// OnFixedUpdate needs the same instance that was added, which HitGround relies on.
        /// </summary>
        private Action CheckStairAction;

        /// <summary>
        /// Handles the stun state. Pushes the hunter back, plays dizzy animation.
        /// </summary>
        public void HandleStun()
        {
            // Entry is detected only while Stunned is true; the knockback target is
            // knockbackDistance along the player's facing for a weapon hit, otherwise directly
            // away from the damage source.
            if(m_prevState != FlyingBehaviour.FlyingState.Dizzy && Stunned)
            {
                ResetValuesOnStateStart();
                m_currentKnockback = 0;
                PlayAnimation(EveliusAnimations.ev_flying_hurt.ToString());
                m_target = m_hunter.transform.position;
                if (m_hunter.Actions.Damagable.LastDamageSource.GameObject == m_hunter.CurrentPlayer.Stats.CurrentWeapon.gameObject)
                {
                    // Sign of the player's x scale times plus or minus one for facing: a player
                    // with x scale -1 who faces right sends the owner left.
                    m_target += Mathf.Sign(m_hunter.CurrentPlayer.transform.localScale.x) 
                        * ((m_hunter.CurrentPlayer.Stats.FacingDirection == FacingDirections.right ? 1 : -1) > 0 ? Vector2.right : Vector2.left) 
                        * m_knockbackDistance;
                }
                else
                {
                    m_target += UnityEngine.Vector2.right * (m_hunter.Actions.Damagable.LastDamageSource.GameObject.transform.position.x < m_hunter.transform.position.x ? 1 : -1) * m_knockbackDistance;
                }
                m_speed = m_knockbackStartSpeed;
                // Clears the knockback count so that a later HandleKnockback starts counting from
                // one.
                m_stunHits = 0;
                // Allows a wall hit to end this knockback early at the check below.
                m_checkForWall = true;
            }
            // Once Stunned is cleared the owner rises: the target is m_dashDistance above the
            // current position, and m_speed is recomputed from m_dashSpeed every frame so the
            // get-up curve scales a fixed base.
            if (!Stunned)
            {
                m_elapsed += UnityEngine.Time.deltaTime;
                m_hunter.Actions.DoGetUpPushback();
                m_target = m_hunter.transform.position;
                m_target += UnityEngine.Vector2.up * m_dashDistance;
                m_speed = m_dashSpeed;
                m_speed *= m_getUpEaseCurve.Evaluate(m_elapsed);
            }
            else
            {
                // The -1 marker set at fall start stops this timer.
                if (m_currentKnockback >= 0)
                    m_currentKnockback += Time.deltaTime; // do normal knockback
                // Multiplies the previous frame's speed, so the curve compounds: from 20 at a
                // curve value of 0.9 the speed is 18 after one frame and 16.2 after two.
                m_speed *= m_knockbackEaseCurve.Evaluate(m_currentKnockback);
            }
            // Moves only while the body is kinematic, no wall was hit and the fall has not
            // started; while the Stun impulse keeps the body dynamic, physics moves it instead.
            if (m_hunter.Rigidbody.bodyType == RigidbodyType2D.Kinematic &&!m_wallHit && m_currentKnockback >= 0)
                m_hunter.transform.position = Vector2.MoveTowards(m_hunter.transform.position, m_target, m_speed * Time.deltaTime);
            // After m_fallDownWaitTime seconds of knockback (0.5 by default) or on a wall hit, the
            // owner falls under physics; setting -1 makes this block run once, because the timer
            // stops and the wall flag is cleared.
            if (m_currentKnockback > m_fallDownWaitTime || m_wallHit)
            {
                m_wallHit = false;
                m_checkForWall = false;
                m_currentKnockback = -1;
                DebugX.Log($"{Time.frameCount}: set rigidbody from {m_hunter.Rigidbody.bodyType} to dynamic");
                m_hunter.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
                PlayAnimation("ev_flying_stunned fall");
                m_hunter.Actions.Falling = true;
                // disable collider
                m_hunter.GetComponent<PickupItem>().GravityCollider.enabled = false;
                m_hunter.GetComponent<Collider2D>().enabled = false;
                m_stunY = (m_hunter.GetComponent<PickupItem>().GravityCollider as BoxCollider2D).bounds.max.y;
                // Clearing the field first keeps the delegate to the single stair check that
                // HitGround later removes.
                CheckStairAction = null;
                CheckStairAction += () => { CheckStairs(); };
                m_hunter.OnFixedUpdate += CheckStairAction;
            }
            m_prevState = FlyingBehaviour.FlyingState.Dizzy;
        }

        /// <summary>
        /// Runs on every fixed update while falling: an overlap test at the gravity collider
        /// bounces the owner off stairs and ends the fall on a platform below the starting height.
        /// </summary>
        private void CheckStairs()
        {
            if (!m_hunter.Actions.Falling)
                return;
            Vector3 pos = m_hunter.transform.position;
            BoxCollider2D gravityCollider = m_hunter.GetComponent<PickupItem>().GravityCollider as BoxCollider2D;
            // Zero-distance box casts act as overlap tests, 0.1 larger than the collider and
            // rotated with the owner.
            Vector2 boxCastSize = gravityCollider.size + Vector2.one * 0.1f;
            pos = gravityCollider.bounds.center;
            DebugX.DrawBox(pos, boxCastSize, m_hunter.transform.eulerAngles.z, Vector2.zero, 0, DebugX.Team.All);
            var hitStair = Physics2D.BoxCast(pos, boxCastSize, m_hunter.transform.eulerAngles.z, Vector2.zero, 0f, m_stairLayer);
            var hitPlatform = Physics2D.BoxCast(pos, boxCastSize, m_hunter.transform.eulerAngles.z, Vector2.zero, 0f, m_platformLayer);
            // Bounces only while not rising, so the bounce that was just applied cannot trigger
            // again on the next physics steps.
            if (hitStair.collider && m_hunter.Rigidbody.velocity.y <= 0)
            {
                Vector3 bounceForce = Vector3.zero;
                float torqueForce = 0;
                LevelElement hitElement = hitStair.collider.GetComponentInParent<LevelElement>();
                // Mirrored big stairs and unmirrored small stairs bounce right, with impulse (3,
                // 10) and torque -2; the other two cases bounce left, with (-3, 10) and torque +2.
                if (hitElement.gameObject.transform.localScale.x < 0 && hitElement.ElementType.HasFlag(LevelElementType.BigStairs) ||
                    hitElement.gameObject.transform.localScale.x > 0 && !hitElement.ElementType.HasFlag(LevelElementType.BigStairs))
                {
                    bounceForce = new Vector3(m_stairBounceX, m_stairBounceY);
                    torqueForce = -m_stairTorque;
                }
                else
                {
                    bounceForce = new Vector3(-m_stairBounceX, m_stairBounceY);
                    torqueForce = m_stairTorque;
                }
                DebugX.DrawRay(pos, bounceForce.normalized, 1, Color.yellow, 0, DebugX.Team.All);
                // Zeroing velocity first makes every bounce the same size whatever the fall speed;
                // zero angular drag lets the spin last.
                m_hunter.Rigidbody.velocity = Vector2.zero;
                m_hunter.Rigidbody.angularDrag = 0f;
                m_hunter.Rigidbody.AddForce(bounceForce, ForceMode2D.Impulse);
                m_hunter.Rigidbody.AddTorque(torqueForce, ForceMode2D.Impulse);
            }
            // Landing needs a platform and the collider center below the top it had at fall start,
            // so the platform the owner started over does not end the fall at once.
            if (hitPlatform.collider && pos.y < m_stunY)
            {
                HitGround();
            }
        }

        /// <summary>
        /// Ends a stun fall: tells the player, stops all motion and rotation, turns the colliders
        /// back on and unsubscribes the stair check. The body stays dynamic until EndStun.
        /// </summary>
        public void HitGround()
        {
            m_hunter.CurrentPlayer.Actions.HunterIsStunned(m_hunter);
            m_hunter.Actions.Falling = false;
            m_stunY = -1;
            m_hunter.Movement.PlayAnimation(EveliusAnimations.ev_flying_hitground.ToString());
            m_hunter.Rigidbody.velocity = Vector2.zero;
            m_hunter.Rigidbody.angularVelocity = 0;
            m_hunter.transform.rotation = Quaternion.identity;
            m_hunter.GetComponent<PickupItem>().GravityCollider.enabled = true;
            m_hunter.GetComponent<Collider2D>().enabled = true;
            m_hunter.OnFixedUpdate -= CheckStairAction;
        }

        /// <summary>
        /// Knockbacks taken since the last stun or retreat; 0 during HandleKnockback marks a
        /// retreat.
        /// </summary>
        private int m_stunHits;
        /// <summary>
        /// Speed shared by all handlers; curves scale it and MoveTowards uses it each frame.
        /// </summary>
        private float m_speed;

        /// <summary>
        /// Handles the knockback state. Pushes the hunter back.
        /// </summary>
        public void HandleKnockback()
        {
            // On entry the target is knockbackDistance away, along the player's facing for a
            // weapon hit and away from the source otherwise, and m_knockbackDir keeps that sign
            // for a possible retreat.
            if (m_prevState != FlyingBehaviour.FlyingState.Knockback)
            {
                ResetValuesOnStateStart();
                PlayAnimation(EveliusAnimations.ev_flying_hurt.ToString());
                m_currentKnockback = 0;
                m_target = m_hunter.transform.position;
                bool knockbackDirection;
                // Any exception raised while reading the damage source or the weapon falls back to
                // the player-facing direction.
                try
                {
                    knockbackDirection = m_hunter.Actions.Damagable.LastDamageSource.GameObject == m_hunter.CurrentPlayer.Stats.CurrentWeapon.gameObject;
                }
                catch (Exception e)
                {
                    DebugX.LogError("An error occurred in HunterMovement: " + e.Message);
                    knockbackDirection = true;
                }
                if (knockbackDirection)
                {
                    m_target += Mathf.Sign(m_hunter.CurrentPlayer.transform.localScale.x)
                        * ((m_hunter.CurrentPlayer.Stats.FacingDirection == FacingDirections.right ? 1 : -1) > 0 ? Vector2.right : Vector2.left)
                        * m_knockbackDistance;
                    m_knockbackDir = Mathf.Sign(m_hunter.CurrentPlayer.transform.localScale.x)
                        * ((m_hunter.CurrentPlayer.Stats.FacingDirection == FacingDirections.right ? 1 : -1) > 0 ? Vector2.right : Vector2.left).x;
                }
                else
                {
                    m_target += Vector2.right * (m_hunter.Actions.Damagable.LastDamageSource.GameObject.transform.position.x < m_hunter.transform.position.x ? 1 : -1) * m_knockbackDistance;
                    m_knockbackDir = m_hunter.Actions.Damagable.LastDamageSource.GameObject.transform.position.x < m_hunter.transform.position.x ? 1 : -1;
                }
                m_speed = m_knockbackStartSpeed;
                // Counts this hit; being above 0 is what later lets the owner return to follow.
                m_stunHits++;
                ResetTurning(false);
                DebugX.Log($"get hit the {m_stunHits}. time from {m_hunter.transform.position} to {m_target}", DebugX.Team.Braretra);
            }
            m_elapsed += UnityEngine.Time.deltaTime;
            // Speed shrinks by a compounding curve factor each frame: the knockback curve for
            // hits, the retreat curve once a retreat has reset m_stunHits.
            if (m_stunHits > 0)
                m_speed *= m_knockbackEaseCurve.Evaluate(m_elapsed);
            else
                m_speed *= m_retreatCurve.Evaluate(m_elapsed);
            // Counts frames in this state, so the entry frame gives 1.
            m_currentKnockback++;

            float randomValue = UnityEngine.Random.value;
            // Rolled only on the entry frame: a retreat needs low health against the shield and a
            // roll above the health fraction, so at 30 of 100 health it happens 70% of the time.
            if (m_currentKnockback <= 1 && m_stunHits >= 1 && m_hunter.Actions.Damagable.Health <= m_hunter.Actions.ShieldValue * m_percentOfMaxShieldToRetreat
                && randomValue > (float)m_hunter.Actions.Health / m_hunter.Actions.MaxHealth) // retreat
            {
                PlayAnimation(EveliusAnimations.ev_flying_retreat.ToString());
                m_stunHits = 0;
                // A retreat pushes another knockbackDistance the same way and 4 units up, at full
                // start speed again.
                m_target += UnityEngine.Vector2.right * m_knockbackDir * m_knockbackDistance;
                m_target += UnityEngine.Vector2.up * 4;
                m_speed = m_knockbackStartSpeed;
            }

            // After the first two frames, a hit returns to follow once the hurt animation is no
            // longer playing; a retreat never does.
            if (m_currentKnockback > 2)
            {
                var stateInfo = m_hunter.Animator.GetCurrentAnimatorStateInfo(0);
                if (!stateInfo.IsName(EveliusAnimations.ev_flying_hurt.ToString()) && m_stunHits > 0)
                {
                    m_hunter.State = FlyingBehaviour.FlyingState.Follow;
                }
            }
            // After 0.6 seconds of retreat the owner is made to do a nose pinch.
            if (m_stunHits == 0 && m_elapsed > 0.6)
            {
                m_forceAttack = EveliusAttackTypes.NosePinch;
                m_hunter.State = FlyingBehaviour.FlyingState.Attack;
            }
            m_hunter.transform.position = Vector2.MoveTowards(m_hunter.transform.position, m_target, m_speed * Time.deltaTime);
            m_prevState = FlyingBehaviour.FlyingState.Knockback;
        }

        #region MOVEMENT
        /// <summary>
        /// Jitter defaults, replaced by UpdateJitter for each stage; m_jitterLast is the time the
        /// last jitter ended, and the cooldown counts from it.
        /// </summary>
        private int m_jitterProbability = 100;
        private float m_jitterCooldown = 5;
        private float m_jitterRange = 0.15f;
        private bool m_jittering = false;
        private float m_jitterLast;
        private Vector2 m_jitterOffset;

        private Coroutine m_jitterRoutine;

        /// <summary>
        /// Zeroes the shared timer, which drives the follow ease-in and the vertical curve.
        /// </summary>
        public void ResetElapsedFlyingTime()
        {
            m_elapsed = 0;
        }

        /// <summary>
        /// Handles the follow state.
        /// </summary>
        public void HandleFollow()
        {
            if (m_brainDead)
                return;
            // After a turn, restores scale and rotation and switches back to the state saved
            // before the turn, which is Follow when HandleFollow started the turn.
            if (m_prevState == FlyingBehaviour.FlyingState.Turn)
            {
                ResetTurning(true);
            }
            if (m_prevState != FlyingBehaviour.FlyingState.Follow)
            {
                ResetValuesOnStateStart();
                m_waited = 0;
                // Coming back from a bite dash without eaten armor plays the bite animation; from
                // any state but Idle the idle animation plays, so an Idle to Follow change does
                // not restart it.
                if (!AteArmor && m_prevState == FlyingBehaviour.FlyingState.Dash && CurrentAttackType == EveliusAttackTypes.Bite)
                    PlayAnimation(EveliusAnimations.ev_flying_attack_bite.ToString());
                else if (m_prevState != FlyingBehaviour.FlyingState.Idle)
                    PlayAnimation(EveliusAnimations.ev_flying_idle.ToString());
                AteArmor = false;
                // Resets per-attack flags so the next attack starts clean.
                m_hunter.Actions.HitPlayer = false;
            }
            m_elapsed += UnityEngine.Time.deltaTime;

            if (m_elapsed <= m_easeTime)
            {
                // Ease-in progress: with m_easeTime 2, being in follow for 0.5 seconds gives 0.25.
                float easeProgress = Mathf.Clamp01((1 / m_easeTime) * m_elapsed);
                m_speed = FollowSpeed * m_easeCurve.Evaluate(easeProgress);
            }
            else
            {
                m_speed = FollowSpeed;
            }

            // Slow down with higher weight
            m_speed *= 1 - (m_hunter.Actions.Weight / m_hunter.Actions.MaxWeight);

            // Tries to start a jitter only when none is running and the cooldown since the last
            // one has passed.
            if (!m_jittering && Time.time - m_jitterLast > m_jitterCooldown && UtilityFunctions.RollChance(m_jitterProbability))
                StartJitter();

            Vector2 oldTarget = m_target;
            // Aims 1 unit above the player; with m_ignoreArea set or no player it aims at
            // ReturnTarget while that object is active, otherwise at its own position.
            m_target = !m_ignoreArea && m_hunter.CurrentPlayer != 
                null ? m_hunter.CurrentPlayer.transform.position + Vector3.up : m_hunter.ReturnTarget != null && m_hunter.ReturnTarget.gameObject.activeInHierarchy ? m_hunter.ReturnTarget.position : m_hunter.transform.position;

            // player switches the sides
            if (m_curDir != m_prevDir && !m_turning && !Stunned)
            {
                m_turning = true;
                m_prevState = m_hunter.State;
                m_target = oldTarget;
                m_hunter.State = FlyingBehaviour.FlyingState.Turn;
                m_prevDir = m_curDir;
                return;
            }

            m_currentDistance = Vector2.Distance(m_hunter.transform.position, m_target);

            // Far targets are pulled in horizontally only: with the owner at x 0, the player at x
            // 6 and a max of 2, the target x becomes 2 and its height is kept.
            if (m_currentDistance > MaxTargetDistance)
            {
                m_target.x = m_hunter.transform.position.x + (m_target.x > m_hunter.transform.position.x ?
                    MaxTargetDistance : -MaxTargetDistance);
            }

            // Adds the stage curve's vertical offset, plus a sideways sine wobble only while
            // within dash distance.
            m_target += UnityEngine.Vector2.up * m_currentMagnitudeYChange.Evaluate(m_elapsed) * m_hunter.MagnitudeY +
                (m_currentDistance <= m_dashDistance ? UnityEngine.Vector2.right * UnityEngine.Mathf.Sin(Time.time * m_hunter.FrequencyX) * m_hunter.MagnitudeX : UnityEngine.Vector2.zero);

            // The jitter offset is added on top of each frame's step.
            m_hunter.transform.position = (Vector2)Vector2.MoveTowards(m_hunter.transform.position, m_target, m_speed * Time.deltaTime) + m_jitterOffset;

            m_waited += Time.deltaTime;
            // Attacks start only when not jittering, not turning, not ignoring the area and facing
            // a live player.
            if (!m_jittering && !m_ignoreArea && !m_turning && m_hunter.CurrentPlayer != null && !m_hunter.CurrentPlayer.Stats.Dead)
            {
                // With an attack frequency of 1, a scratch may follow another attack type after
                // 0.5 seconds but needs 1 second after a scratch.
                if (m_currentDistance <= m_scratchDistance && (
                    // attack frequency is >= so that the scrath doesn't trigger first at start
                    m_waited >= m_attackFrequency || (CurrentAttackType != EveliusAttackTypes.Scratch && m_waited >= m_attackFrequency / 2)))
                {
                    m_forceAttack = EveliusAttackTypes.Scratch;
                    m_hunter.State = FlyingBehaviour.FlyingState.Attack;
                }
                else if (m_currentDistance <= m_dashDistance && m_waited >= m_attackFrequency)
                {
                    m_hunter.State = FlyingBehaviour.FlyingState.Attack;
                }
            }
            m_prevState = FlyingBehaviour.FlyingState.Follow;
            if(m_hunter.CurrentPlayer != null)
            {
                m_prevDir = m_curDir;
                // Measured after the move so that a side change shows up as a mismatch on the next
                // follow frame.
                m_curDir = m_hunter.transform.position.x > m_hunter.CurrentPlayer.transform.position.x ? m_hunter.StartDir : -m_hunter.StartDir;
            }
        }

        /// <summary>
        /// Restarts the jitter from a zero offset and spawns its effect under the current room.
        /// </summary>
        private void StartJitter()
        {
            if (m_jitterRoutine != null)
                m_hunter.StopCoroutine(m_jitterRoutine);
            m_jitterOffset = Vector2.zero;
            m_jittering = true;
            m_jitterRoutine = m_hunter.StartCoroutine(JitterRoutine());
            GameObject.Instantiate(m_hunter.JitterFX, m_hunter.transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
        }

        /// <summary>
        /// Cancels a running jitter and clears the offset; m_jitterLast is not updated here, so the
        /// cooldown still counts from the last completed jitter.
        /// </summary>
        private void StopJitter()
        {
            if (m_jitterRoutine != null)
                m_hunter.StopCoroutine(m_jitterRoutine);
            m_jitterOffset = Vector3.zero;
            m_jittering = false;
        }

        /// <summary>
        /// Shakes for one second: each frame draws a random offset inside a circle and blends it
        /// toward zero by the elapsed fraction, so the shake fades out completely by the end.
        /// </summary>
        private IEnumerator JitterRoutine()
        {
            float duration = 1.0f;
            float timer = 0f;
            Vector3 startPosition = m_jitterOffset;
            Vector3 endPosition = Vector3.zero;

            while (timer < duration)
            {
                timer += Time.deltaTime;
                float t = timer / duration;

                // Add a random circular movement
                Vector3 randomOffset = (Vector3)UnityEngine.Random.insideUnitCircle * m_jitterRange * Time.deltaTime * 60f;
                m_jitterOffset = startPosition + randomOffset;

                // Lerp to the center
                m_jitterOffset = Vector3.Lerp(m_jitterOffset, endPosition, t);

                yield return null;
            }

            m_jitterOffset = endPosition;
            // Recording the end time starts the cooldown for the next jitter.
            m_jitterLast = Time.time;

            // Ensure the final position is exactly at the center
            m_jitterOffset = Vector3.zero;

            m_jittering = false;
        }

        #region MOVEMENT_VALUES

        /// <summary>
        /// Resets the turning state. Set switchState to true to swith the state when turn is not active.
        /// </summary>
        /// <param name="switchState"></param>
        public void ResetTurning(bool switchState)
        {
            // Acts only while turning: sets the x scale to m_prevDir, which already holds the new
            // side, so the sprite faces the new side.
            if (m_turning)
            {
                m_turning = false;
                m_hunter.transform.localScale = new Vector3(m_prevDir, 1f, 1f);
                m_hunter.transform.rotation = Quaternion.identity;
                if (switchState)
                    m_hunter.State = m_lastState;
            }
        }

        /// <summary>
        /// Handles the turn state.
        /// </summary>
        public void HandleTurn()
        {
            // Moves half the dash distance away from the player: with m_dashDistance 5 and the
            // player to the right, the target is 2.5 to the left.
            if (m_prevState != FlyingBehaviour.FlyingState.Turn)
            {
                ResetValuesOnStateStart();
                PlayAnimation(EveliusAnimations.ev_flying_turn.ToString());
                m_target = m_hunter.transform.position.x < m_hunter.CurrentPlayer.transform.position.x ?
                    m_hunter.transform.position + UnityEngine.Vector3.left * m_dashDistance / 2f : m_hunter.transform.position + UnityEngine.Vector3.right * m_dashDistance / 2f;
            }

            // ease in
            if (m_speed < m_dashSpeed)
                m_speed += 5 * Time.deltaTime;
            else
                m_speed = m_dashSpeed;

            m_hunter.transform.position = Vector2.MoveTowards(m_hunter.transform.position, m_target, m_speed * Time.deltaTime);
            m_prevState = FlyingBehaviour.FlyingState.Turn;
        }

        #endregion
        #endregion MOVEMENT

        #region ATTACK

        /// <summary>
        /// reset variable after the bat anticipation
        /// </summary>
        public void AnticipationEnd()
        {
            // Clearing this lets HandleAttack hand over to Dash on its next frame.
            m_anticipating = false;
        }

        private Vector3 m_attackDir;

        /// <summary>
        /// sets both cooldowns to zero
        /// </summary>
        public void ResetBatCooldowns()
        {
            // With both at 0, the cooldown test Time.time < 0 always fails, so SpawnBats can be
            // picked again at once.
            m_lastBats = 0;
            m_batCooldown = 0; // no need to wait
        }

        /// <summary>
        /// Main attacking function.
        /// </summary>
        public void HandleAttack()
        {
            // A forced attack (Scratch from follow, NosePinch after a retreat) is used once and
            // cleared; otherwise the type is rolled from the stage weights.
            if (m_prevState != FlyingBehaviour.FlyingState.Attack)
            {
                ResetValuesOnStateStart();
                if (m_forceAttack != EveliusAttackTypes.None)
                {
                    CurrentAttackType = m_forceAttack;
                    m_forceAttack = EveliusAttackTypes.None;
                }
                else
                {
                    var attackType = WeightedElement<EveliusAttackTypes>.GetRandomElement(m_possibleAttacks);
                    // leave loop when the new attack is not the same as the previous one and he can bats OR he can pinch the nose
                    while (attackType == CurrentAttackType || (attackType == EveliusAttackTypes.SpawnBats && UnityEngine.Time.time < (m_lastBats + m_batCooldown)
                        || (attackType == EveliusAttackTypes.NosePinch && UnityEngine.Mathf.Abs(m_hunter.transform.position.x - (m_hunter.CurrentPlayer.transform.position.x + 0.7f)) < 2f)))
                    {
                        attackType = WeightedElement<EveliusAttackTypes>.GetRandomElement(m_possibleAttacks);
                    }
                    CurrentAttackType = attackType;
                }
                // Bats lock themselves out for 60 seconds from now.
                if (CurrentAttackType == EveliusAttackTypes.SpawnBats)
                {
                    m_batCooldown = 60;
                    m_lastBats = Time.time;
                }
                switch (CurrentAttackType)
                {
                    case EveliusAttackTypes.NosePinch:
                        PlayAnimation(EveliusAnimations.ev_flying_retreat_end.ToString());
                        m_anticipating = true;
                        // The pinch aims at a point 0.7 above the player; the bite aims
                        // m_dashDistance along the direction to that point.
                        m_attackDir = (m_hunter.CurrentPlayer.transform.position + UnityEngine.Vector3.up * 0.7f - m_hunter.transform.position).normalized;
                        m_dashTarget = m_hunter.CurrentPlayer.transform.position + UnityEngine.Vector3.up * 0.7f;
                        break;
                    case EveliusAttackTypes.Bite:
                        PlayAnimation(EveliusAnimations.ev_attack_anticipate.ToString());
                        m_anticipating = true;
                        m_attackDir = (m_hunter.CurrentPlayer.transform.position + UnityEngine.Vector3.up * 0.7f - m_hunter.transform.position).normalized;
                        m_dashTarget = m_hunter.transform.position + m_attackDir * m_dashDistance;
                        break;
                    case EveliusAttackTypes.Scratch:
                        HandleScratchAttack();
                        break;
                    case EveliusAttackTypes.SpawnBats:
                        HandleSpawnBats();
                        break;
                    case EveliusAttackTypes.Puke:
                        HandlePukeAttack();
                        break;
                }
                // Both dash handlers overwrite this target on entry.
                m_target = m_hunter.transform.position + m_hunter.CurrentPlayer.transform.position - (Vector3)m_dashTarget;
            }
            // Bite and NosePinch wait here until AnticipationEnd; other types leave m_anticipating
            // false and go to Dash on the same frame.
            if (!m_anticipating)
            {
                m_hunter.State = FlyingBehaviour.FlyingState.Dash;
            }
            else
            {
                m_speed = FollowSpeed;
            }
            m_prevState = FlyingBehaviour.FlyingState.Attack;
        }

        /// <summary>
        /// Idle function.
        /// </summary>
        public void HandleIdle()
        {
        }

        /// <summary>
        /// Time of the last bats attack and the cooldown after it, checked by the reroll loop in
        /// HandleAttack.
        /// </summary>
        private float m_lastBats;
        private float m_batCooldown;

        /// <summary>
        /// The cooldown for Bite states.
        /// </summary>
        public void ResetBite()
        {
            // Clearing it lets the next arrival in HandleBiteDash end the dash.
            m_biting = false;
        }

        /// <summary>
        /// Main dashing function.
        /// </summary>
        public void HandleDash()
        {
            // Only Bite and NosePinch move here; any other attack type only records Dash as the
            // previous state.
            switch (CurrentAttackType)
            {
                case EveliusAttackTypes.Bite:
                    HandleBiteDash();
                    break;
                case EveliusAttackTypes.NosePinch:
                    HandleNosePinch();
                    break;
            }
            m_prevState = FlyingBehaviour.FlyingState.Dash;
        }
        /// <summary>
        /// Arc data for the pinch: the start height, the vertical and horizontal distance to the
        /// current aim point, and the extra start height of the arc.
        /// </summary>
        float m_startY;
        float m_deltaY;
        float m_deltaX;
        float m_currentX;
        float m_startDeltaY;
        float m_currentAngle;
        /// <summary>
        /// m_prevState is the state handled on the last frame and drives entry detection;
        /// m_lastState is the state before the most recent entry, used by ResetTurning.
        /// </summary>
        FlyingBehaviour.FlyingState m_prevState;
        FlyingBehaviour.FlyingState m_lastState;
        Vector2 m_dashTarget;
        Vector2 m_target;
        /// <summary>
        /// None means the next attack is rolled at random.
        /// </summary>
        EveliusAttackTypes m_forceAttack;
        private Quaternion m_startRotation;
        private Quaternion m_endRotation;

        /// <summary>
        /// Nose Pinch dash.
        /// </summary>
        private void HandleNosePinch()
        {
            // On entry the owner faces the pinch point, with x scale 1 when the point is to the
            // left, and both side values are synced so that follow does not start a turn
            // afterwards.
            if (m_prevState != FlyingBehaviour.FlyingState.Dash)
            {
                ResetValuesOnStateStart();
                m_nosePinchCollider.enabled = true;
                PlayAnimation(EveliusAnimations.ev_flying_nose_pinch.ToString());
                // flip dir
                m_hunter.transform.localScale = new Vector3(m_hunter.transform.position.x > m_dashTarget.x ? 1 : -1, 1, 1);
                m_curDir = m_hunter.transform.localScale.x;
                m_prevDir = m_curDir;

                // hit and go back (go further than the hit target, then back to the target)
                m_target = m_dashTarget;
                // The overshoot point lies twice the dash distance along the attack's horizontal
                // sign, at the starting height.
                m_dashTarget = m_hunter.transform.position + Vector3.right * Mathf.Sign(m_attackDir.x) * m_dashDistance * 2;

                // first phase
                m_startY = m_hunter.transform.position.y;  // save startpos
                // Calculate the change in height from the start point to the end point
                m_deltaY = m_target.y - m_hunter.transform.position.y;
                m_deltaX = Mathf.Abs(m_target.x - m_hunter.transform.position.x);
                m_currentTargetDistance = Vector2.Distance(m_hunter.transform.position, m_target);

                // Doubles the height change for the initial aim: from a start y of 0 toward a
                // pinch y of -2, the aim begins at -4.
                m_target.y = m_deltaY + m_target.y;
                m_startDeltaY = m_target.y - m_hunter.transform.position.y;

                // Calculate the hunter's facing angle. The default hunter's head is facing right
                m_currentAngle = Mathf.Atan((m_target.y - m_hunter.transform.position.y) / (m_target.x - m_hunter.transform.position.x)) * Mathf.Rad2Deg;
                m_startRotation = Quaternion.AngleAxis(m_currentAngle, Vector3.forward);
                m_hunter.transform.rotation = m_startRotation;
                m_endRotation = Quaternion.Euler(Vector3.zero); // rotation of the pinch start position
            }
            m_currentDistance = Vector2.Distance(m_hunter.transform.position, m_target);

            m_currentX = Mathf.Abs(m_hunter.transform.position.x - m_target.x);
            // Slides the aim height with the remaining horizontal distance: with startY 0, deltaY
            // -2 and deltaX 4, the aim is -4 at the start, -3 halfway and -2 on arrival, which
            // curves the path.
            m_target.y = m_startY + m_deltaY + ((m_startDeltaY - m_deltaY) * m_currentX / m_deltaX);
            m_speed = m_pinchSpeed;
            if (m_currentX > 0.5f)
            {
                // Progress is the fraction of the first straight distance covered; the second
                // phase reuses that same distance.
                float progress = (1 / m_currentTargetDistance) * (m_currentTargetDistance - m_currentDistance);
                m_speed *= m_dashCurve.Evaluate(progress);
                // Calculate the hunter's facing angle. The default hunter's head is facing right
                m_currentAngle = Mathf.Atan((m_target.y - m_hunter.transform.position.y) / (m_target.x - m_hunter.transform.position.x)) * Mathf.Rad2Deg;
                m_hunter.transform.rotation = Quaternion.Euler(0f, 0f, m_currentAngle);
                m_hunter.transform.position = Vector3.MoveTowards(m_hunter.transform.position, m_target, m_speed * Time.deltaTime);
            }
            else
            {
                // m_target.x equals m_dashTarget.x only in the second phase, so this tells arrival
                // at the pinch point apart from arrival at the overshoot point.
                if (m_target.x != m_dashTarget.x)
                {
                    // reset target
                    m_target = m_dashTarget;
                    m_startY = m_hunter.transform.position.y;  // save startpos
                    m_deltaY = m_target.y - m_hunter.transform.position.y;
                    m_deltaX = Mathf.Abs(m_target.x - m_hunter.transform.position.x);
                    // With no extra start height, the arc formula keeps the aim level at first and
                    // raises it to the overshoot height as the owner gets closer.
                    m_startDeltaY = 0;
                    m_startRotation = Quaternion.Euler(Vector3.zero);  // Start rotation
                    float angle = Mathf.Atan((m_target.y - m_hunter.transform.position.y) / (m_target.x - m_hunter.transform.position.x)) * Mathf.Rad2Deg;
                    m_endRotation = Quaternion.Euler(0f, 0f, angle);  // Rotation pointing downward to the target
                    m_target.y = m_hunter.transform.position.y; // clip target point to the current height
                }
                else
                {
                    // The overshoot point is reached: the hitbox is turned off and the owner
                    // returns to follow upright with a fresh timer.
                    m_nosePinchCollider.enabled = false;
                    m_hunter.State = FlyingBehaviour.FlyingState.Follow;
                    m_hunter.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
                    m_elapsed = 0f;
                }
            }
        }

        private bool m_biting = false;
        /// <summary>
        /// Normalized time at which the armor-eating animation starts.
        /// </summary>
        private const float c_armorEatAnimationEvent = 0.75f;

        /// <summary>
        /// Function to handle the bite attack (the hunter rushes through the player).
        /// </summary>
        private void HandleBiteDash()
        {
            if (m_prevState != FlyingBehaviour.FlyingState.Dash)
            {
                ResetValuesOnStateStart();
                // if he just bit the player without eating the armor, the second phase keeps the mouth closed while he flies to him
                if (m_biting)
                    PlayAnimation(EveliusAnimations.ev_flying_attack_bite.ToString());
                else
                    PlayAnimation(EveliusAnimations.ev_flying_attack.ToString());
                // The return point lies two dash lengths horizontally in the attack's direction;
                // the rotation faces the dash target.
                m_target = m_hunter.transform.position + ((Mathf.Sign(m_attackDir.x) > 0f ? UnityEngine.Vector3.right : UnityEngine.Vector3.left) * m_dashDistance * 2f);
                var targetRotation = Quaternion.AngleAxis(Mathf.Atan((m_dashTarget.y - m_hunter.transform.position.y) / (m_dashTarget.x - m_hunter.transform.position.x)) * Mathf.Rad2Deg, Vector3.forward);
                m_hunter.transform.rotation = targetRotation;
                m_checkForWall = true;
            }
            float distance = Vector2.Distance(m_hunter.transform.position, m_dashTarget);
            m_speed = m_dashSpeed;
            // On a wall hit after eating armor, the eating animation and Eat run once, because
            // m_checkForWall is cleared; the owner does not move on that frame.
            if (m_wallHit && AteArmor && m_checkForWall)
            {
                PlayAnimation(EveliusAnimations.ev_flying_attack_bite_armor.ToString(), c_armorEatAnimationEvent);
                m_hunter.Actions.Eat();
                m_checkForWall = false;
            }
            else if (distance > 0.1f)
            {
                // Progress is the fraction of m_dashDistance covered: with 5 total and 4 left it
                // is 0.2, and a half-length follow-up leg starts at 0.5.
                float progress = (1 / m_dashDistance) * (m_dashDistance - distance);
                m_speed *= m_dashCurve.Evaluate(progress);
                m_hunter.transform.position = Vector3.MoveTowards(m_hunter.transform.position, m_dashTarget, m_speed * Time.deltaTime);
            }
            else
            {
                // While biting, each arrival sets a new leg: straight to the return point after
                // eating armor, otherwise another half dash along the attack direction.
                if (m_biting)
                {
                    if (AteArmor)
                    {
                        // if the armor was eaten, the return is straight
                        m_dashTarget = m_target;
                        m_hunter.transform.rotation = Quaternion.Euler(0f, 0, 0);
                    }
                    else
                        m_dashTarget = m_hunter.transform.position + m_attackDir * m_dashDistance / 2f;
                }
                else
                {
                    m_hunter.State = FlyingBehaviour.FlyingState.Follow;
                    m_hunter.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
                    m_elapsed = 0f;
                    m_checkForWall = false;
                    m_wallHit = false;
                }
            }
        }

        /// <summary>
        /// Sign of the last knockback's horizontal direction, reused by a retreat.
        /// </summary>
        private float m_knockbackDir = 1;

        /// <summary>
        /// Plays the scratch animation.
        /// </summary>
        public void HandleScratchAttack()
        {
            PlayAnimation(EveliusAnimations.ev_flying_attack_scratch.ToString());
        }

        /// <summary>
        /// Plays the puke animation.
        /// </summary>
        public void HandlePukeAttack()
        {
            PlayAnimation(EveliusAnimations.ev_flying_attack_puke.ToString());
        }

        /// <summary>
        /// Plays the SpawnBats animation.
        /// </summary>
        public void HandleSpawnBats()
        {
            PlayAnimation(EveliusAnimations.ev_flying_attack_bats.ToString());
        }
        #endregion ATTACK

        #region

        /// <summary>
        /// Resets all important movement values when a new state starts.
        /// </summary>
        private void ResetValuesOnStateStart()
        {
            // A state entered while Dizzy keeps its dynamic body and velocity; any other state is
            // made kinematic and still.
            if (m_hunter.State != FlyingBehaviour.FlyingState.Dizzy)
            {
                m_hunter.Rigidbody.bodyType = RigidbodyType2D.Kinematic;
                m_hunter.Rigidbody.velocity = Vector2.zero;
                m_hunter.Actions.ResetGetUpPushback();
            }
            // acts as a restartable timer
            m_elapsed = 0;
            // Called before the handler writes m_prevState, so this saves the state that was
            // active before the new one began.
            m_lastState = m_prevState;
        }

        #endregion

        private IEnumerator WaitForStunEnd()
        {
            // Counts down in seconds; CurrentStunDuration can change the remaining time while this
            // runs.
            m_currentStun = m_stunDuration;
            while (m_currentStun > 0f)
            {
                m_currentStun -= Time.deltaTime;
                yield return null;
            }
            // Waits for the owner component to be enabled, then ends the stun only if the player
            // holds the owner neither as an Evelius weapon nor in the second hand; otherwise it
            // ends without calling EndStun.
            yield return new WaitUntil(()=>m_hunter.enabled == true);
            if (m_hunter.CurrentPlayer.Stats.CurrentWeaponType != WeaponType.Evelius)
            {
                if (m_hunter.CurrentPlayer.Stats.ItemInSecondHand == null || !m_hunter.CurrentPlayer.Stats.ItemInSecondHand.CompareTag("EveliusHunter"))
                {
                    EndStun();
                }
            }
        }

        #region UPDATING VALUES
        /// <summary>
        /// Based on the EveliusHunter stage, updates the behaviour of the hunter.
        /// </summary>
        /// <param name="stage"></param>
        public void UpdateValues(EveliusHunter.HunterStage stage)
        {
            UpdateJitter(stage);
            UpdateMagnitude(stage);
            UpdateAttacks(stage);
        }

        private void UpdateJitter(EveliusHunter.HunterStage stage)
        {
            switch (stage)
            {
                case EveliusHunter.HunterStage.StageTwo:
                    m_jitterProbability = 50;
                    m_jitterCooldown = 10;
                    m_jitterRange = 0.1f;
                    break;
                case EveliusHunter.HunterStage.StageThree:
                    m_jitterProbability = 75;
                    m_jitterCooldown = 5;
                    m_jitterRange = 0.2f;
                    break;
                case EveliusHunter.HunterStage.StageOne:
                default:
                    // Stage one turns jitter off: 0 probability and a 999-second cooldown.
                    m_jitterProbability = 0;
                    m_jitterCooldown = 999;
                    m_jitterRange = 0;
                    break;
            }
        }

        private void UpdateMagnitude(EveliusHunter.HunterStage stage)
        {
            switch (stage)
            {
                case EveliusHunter.HunterStage.StageTwo:
                    m_currentMagnitudeYChange = m_magnitudeYChangeStage2;
                    break;
                case EveliusHunter.HunterStage.StageThree:
                    m_currentMagnitudeYChange = m_magnitudeYChangeStage3;
                    break;
                case EveliusHunter.HunterStage.StageOne:
                default:
                    m_currentMagnitudeYChange = m_magnitudeYChangeStage1;
                    break;
            }
        }

        /// <summary>
        /// Weighted choices for random attacks; it stays empty until UpdateValues runs. Scratch is
        /// never listed, so it happens only when forced from follow.
        /// </summary>
        private List<WeightedElement<EveliusAttackTypes>> m_possibleAttacks = new List<WeightedElement<EveliusAttackTypes>>();

        private void UpdateAttacks(EveliusHunter.HunterStage stage)
        {
            // Cleared first so that repeated stage updates do not pile up entries.
            m_possibleAttacks.Clear();
            switch (stage)
            {
                case EveliusHunter.HunterStage.StageTwo:
                    m_possibleAttacks.Add(new WeightedElement<EveliusAttackTypes>(EveliusAttackTypes.Bite, .75f));
                    m_possibleAttacks.Add(new WeightedElement<EveliusAttackTypes>(EveliusAttackTypes.NosePinch, 1f));
                    m_possibleAttacks.Add(new WeightedElement<EveliusAttackTypes>(EveliusAttackTypes.Puke, .5f));
                    m_possibleAttacks.Add(new WeightedElement<EveliusAttackTypes>(EveliusAttackTypes.SpawnBats, .75f));
                    break;
                case EveliusHunter.HunterStage.StageThree:
                    m_possibleAttacks.Add(new WeightedElement<EveliusAttackTypes>(EveliusAttackTypes.Bite, 1f));
                    m_possibleAttacks.Add(new WeightedElement<EveliusAttackTypes>(EveliusAttackTypes.NosePinch, .5f));
                    m_possibleAttacks.Add(new WeightedElement<EveliusAttackTypes>(EveliusAttackTypes.Puke, 1f));
                    m_possibleAttacks.Add(new WeightedElement<EveliusAttackTypes>(EveliusAttackTypes.SpawnBats, .75f));
                    break;
                case EveliusHunter.HunterStage.StageOne:
                default:
                    m_possibleAttacks.Add(new WeightedElement<EveliusAttackTypes>(EveliusAttackTypes.Bite, .5f));
                    m_possibleAttacks.Add(new WeightedElement<EveliusAttackTypes>(EveliusAttackTypes.NosePinch, 1f));
                    m_possibleAttacks.Add(new WeightedElement<EveliusAttackTypes>(EveliusAttackTypes.Puke, .25f));
                    m_possibleAttacks.Add(new WeightedElement<EveliusAttackTypes>(EveliusAttackTypes.SpawnBats, .5f));
                    break;
            }
        }
        #endregion UDATING VALUES
    }
}

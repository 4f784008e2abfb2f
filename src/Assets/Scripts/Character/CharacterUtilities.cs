/*
 * Holds one character's movement, grounding, stair, eye and companion state, and the helpers that
 * read and update it through the owning Character's Stats, Components and Actions. The constructor
 * sizes the ground and wall probe boxes from the collider, shares the command list, builds the
 * pickup filter and hooks the jump event. Each frame HandleCollision fills AheadLayer and
 * BelowLayer, which CheckStairs and WallAhead then read, while HandleAirTime uses IsGrounded to
 * drive the airborne, falling and landing animator flags, coyote time and fall damage. IsGrounded
 * caches its result per fixed time step, so repeated calls in one step reuse one box cast.
 * StopInputImmediately, StopInputUntilGrounded, Freeze and UnFreeze switch input and physics off
 * and on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LuckyTower.RoomGeneration;
using static LuckyTower.RoomGeneration.VonWanstHeadManager;
using LuckyTower.LevelLayers;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterUtilities
    {
        /// <summary>
        /// Owning character; set once in the constructor, and every member reads and writes its
        /// Stats, Components and Actions.
        /// </summary>
        protected Character m_character;
        protected RaycastHit2D[] m_hit;
        protected Vector2 m_attackOffset;
        protected float m_attackCooldown;
        protected float m_rangeCooldown;
        protected float m_hitDamagableCooldown;
        /// <summary>
        /// Probe box 0.2 wide and 0.001 shorter than the collider, used by LayerAhead and
        /// LayerAheadCollider at the front edge.
        /// </summary>
        protected Vector2 m_wallCheckBoxSize;

        private Vector2 m_xDirection;
        private Vector2 m_lastDirection;
        private List<Command> m_commands = new List<Command>();
        /// <summary>
        /// Probe box as wide as the collider and 0.1 tall, shared by IsGrounded, LayerBelow,
        /// LayerAbove, LayerBelowHit and the falling check in HandleAirTime.
        /// </summary>
        private Vector2 m_groundCheckBoxSize;
        private Vector2 m_currentPos;
        private bool m_allowFalling;
        /// <summary>
        /// Starts true; the only shown access is the AllowDeathLine property.
        /// </summary>
        private bool m_allowDeathLine = true;
        /// <summary>
        /// Despite the name this adds up seconds (Time.deltaTime) while a stair jump is active, and
        /// is reset once it passes 0.16 with stairs below.
        /// </summary>
        private float m_jumpingOnStairsFrameCount;
        private Vector2 m_normalizedVelocity;
        /// <summary>
        /// Fixed time of the last full ground probe; together with the next field it keys the
        /// IsGrounded cache.
        /// </summary>
        private float m_currentFrame;
        /// <summary>
        /// Walk behaviour at the last full probe; a change within the same fixed step forces a new
        /// probe.
        /// </summary>
        private WalkBehaviours m_currentFrameStartWalkBehaviour;
        /// <summary>
        /// Last IsGrounded result; also read by IsGrounded itself to detect the landing moment and
        /// play the landing sound once.
        /// </summary>
        private bool m_groundedThisFrame;
        private Vector2 m_colliderBottom;
        /// <summary>
        /// Checked for null before WaitUntilNotBlocked is started, so only one such coroutine is
        /// launched from HandleAirTime.
        /// </summary>
        private Coroutine m_unblockCoroutine;
        private bool m_stairUp;
        private bool m_stairDown;
        /// <summary>
        /// CheckStairs result from the previous call; it keeps m_stairDown true while airborne
        /// right after walking down stairs.
        /// </summary>
        private bool m_wasStairsDown;
        private bool m_wasStairsUp;
        /// <summary>
        /// Set by the OnJump subscription and cleared by the next grounded pass in HandleAirTime;
        /// while set, that pass does not stop JumpToCoroutine.
        /// </summary>
        private bool m_justJumped;
        /// <summary>
        /// Player seconds spent off the ground, grown in HandleAirTime only up to about
        /// KoyoteTimeMax and reset to 0 on landing.
        /// </summary>
        private float m_koyoteTime;
        /// <summary>
        /// Companion seconds in the air outside the head area; reset to 0 whenever the companion is
        /// grounded.
        /// </summary>
        private float m_airTime;
        private int m_keysDown;
        private bool m_inEyeDelay;
        private GameObject m_eyeTarget;
        private GameObject m_oneLinerObject;
        private GameObject m_objectNearPlayer;
        private GameObject m_objectNearCharacter;
        private Coroutine setEyeTargetCorotine;
        private Coroutine lookAtThrownItem;
        private Vector3 m_startPositionLeft;
        private Vector3 m_startPositionRight;
        private Vector2 m_eyeRight;
        private Vector2 m_eyeLeft;
        private float m_delay = 0.1f;
        private float m_standartDelay = 0.1f;
        private float m_coolDownBlink = 2f;
        private bool m_hasTarget;
        private bool itemThrown;
        private bool m_isBlinking;
        /// <summary>
        /// Mirrors the Falling animator flag: set together with it and cleared when Airborne and
        /// Falling are cleared.
        /// </summary>
        private bool m_boolFallingEyes;
        private PickupItem m_pickupCompanion;
        private bool m_inDialogueWithPlayer;
        private bool m_talkingToEvelius;
        private GameObject m_eveliusTarget;
        private bool m_forceStandardEyeTarget;
        
        private const string m_enemyCompare = "AudioTriggerEnemy";
        private const string m_companionCompare = "AudioTriggerCompanion";
        private const string m_companionTag = "Companion";
        private float m_curVelocity;
        /// <summary>
        /// Compared with Stats.FalldamageThreshold on landing; a value below the threshold costs 1
        /// health, e.g. threshold -20 and -25 here deals damage, -15 does not.
        /// </summary>
        private float m_prevVelocity;
        /// <summary>
        /// Magnitude of the 3D Physics.gravity read once in the constructor, so later changes to
        /// gravity are not picked up.
        /// </summary>
        private float c_gravity;

        /// <summary>
        /// Raised by the LastDirection setter with true when the new x is positive, plus the
        /// character's instance ID.
        /// </summary>
        public Action<bool, int> OnDirectionChange;

        private int m_lastStateChange;
        private DebugMovementStates m_lastState;
        
        /// <summary>
        /// Layer index found ahead, or -1 when the character has no horizontal input; set by
        /// HandleCollision.
        /// </summary>
        public int AheadLayer { get; protected set; }

        public int BelowLayer { get; protected set; }

        public Collider2D BelowCollider { get; protected set; }

        public Vector2 LastDirection
        {
            get { return m_lastDirection; }
            set
            {
                // Mathf.Sign returns 1 for 0, so only a change between negative and non-negative x
                // fires the event: (-1,0) to (1,0) fires, (0,0) to (1,0) does not.
                if (Mathf.Sign(m_lastDirection.x) != Mathf.Sign(value.x))
                    OnDirectionChange?.Invoke(value.x > 0, m_character.gameObject.GetInstanceID());
                m_lastDirection = value;
            }
        }

        public bool WasGroundedLastFrame { get; protected set; }

        /// <summary>
        /// True while the coyote timer is below its maximum, e.g. max 0.1 and 0.05 elapsed gives
        /// true; after landing the timer is 0, so it is also true on the ground.
        /// </summary>
        public bool KoyoteTime => m_koyoteTime < m_character.Stats.KoyoteTimeMax;

        public float CurrentKoyoteTime { get { return m_koyoteTime; } set { m_koyoteTime = value; } }

        public Vector2 StairEdgePoint { get; protected set; }

        public bool AllowFalling { get { return m_allowFalling; } set { m_allowFalling = value; } }

        public bool AllowDeathLine { get { return m_allowDeathLine; } set { m_allowDeathLine = value; } }

        public Vector2 CurrentGroundNormal { get; protected set; }

        public bool OnStairsUp => m_stairUp;
        /// <summary>
        /// Downward stair only when no upward stair is found ahead in the same CheckStairs pass.
        /// </summary>
        public bool OnStairsDownNotUp => m_stairDown && !m_stairUp;
        public bool OnStairsDown => m_stairDown;
        public bool WasStairsUp => m_wasStairsUp;
        public bool WasStairsDown => m_wasStairsDown;

        //Eyes
        public Vector3 StartPositionLeft { get { return m_startPositionLeft; } set { m_startPositionLeft = value; } }
        public Vector3 StartPositionRight { get { return m_startPositionRight; } set { m_startPositionRight = value; } }

        public Vector2 EyeRight { get { return m_eyeRight; } set { m_eyeRight = value; } }
        public Vector2 EyeLeft { get { return m_eyeLeft; } set { m_eyeLeft = value; } }

        public float Delay { get { return m_delay; } set { m_delay = value; } }

        public GameObject EyeTarget {  get { return m_eyeTarget; } set { m_eyeTarget = value; } }
        public GameObject OneLinerObject { get { return m_oneLinerObject; } set { m_oneLinerObject = value; } }
        public GameObject ObjectNearPlayer { get { return m_objectNearPlayer; } set { m_objectNearPlayer = value; } }
        public GameObject ObjectNearCharacter { get { return m_objectNearCharacter; } set { m_objectNearCharacter = value; } }

        //Companion
        public PickupItem PickupCompanion { get { return m_pickupCompanion; } set { m_pickupCompanion = value; } }
        public bool InDialogueWithPlayer { get { return m_inDialogueWithPlayer; } set { m_inDialogueWithPlayer = value; } }

        //Attack Cooldown
        public float CurrentAttackCooldown { get { return m_attackCooldown; } set { m_attackCooldown = value; } }

        //Range Attack Cooldown
        public float CurrentRangeCooldown { get { return m_rangeCooldown; } set { m_rangeCooldown = value; } }
        /// <summary>
        /// Fixed strength value; it has no setter.
        /// </summary>
        public float ThrowToPositionStrength { get; } = 1.75f;

        public CharacterUtilities(Character character)
        {
            m_character = character;
            m_xDirection = new Vector2();
            m_attackOffset = new Vector2();
            // Width matches the collider so the ground probe covers the whole foot; the height of
            // 0.1 keeps it thin.
            m_groundCheckBoxSize = new Vector2(character.Components.Collider.bounds.size.x, .1f);
            m_wallCheckBoxSize = new Vector2(.2f, character.Components.Collider.bounds.size.y - .001f);
            Vector3 gravity = Physics.gravity;
            c_gravity = gravity.magnitude;
            // With a command pattern the Stats.Commands list is shared by reference, not copied;
            // without one the field keeps its own empty list.
            if (m_character.Stats.CommandPattern != null)
            {
                m_commands = m_character.Stats.Commands;
            }

            // Pickup probe filter: only the PickUpLayer, triggers included.
            filter = new ContactFilter2D() { useLayerMask = true, useTriggers = true };
            filter.SetLayerMask(character.Components.PickUpLayer);
            // Weight at construction time, kept so the starting weight stays known after
            // Stats.Weight changes.
            initialWeight = character.Stats.Weight;
            
            // Subscribed for the lifetime of this object; every jump marks m_justJumped so the
            // grounded pass in HandleAirTime skips stopping JumpToCoroutine on that frame.
            m_character.Actions.OnJump += () =>
            {
                m_justJumped = true;
            };
        }

        public void UpdateInput()
        {
            // Only players refresh commands; any other character type logs an error and keeps its
            // current list.
            if (m_character.Stats.CharacterType != CharacterTypes.Player)
            {
                DebugX.LogError($"update input should probably NOT be called for {m_character.Stats.CharacterName}, if the call is correct nevertheless shout out loud: Terrible! What miserable code I witness!");
                return;
            }
            // Clear acts on whatever list m_commands points to at that moment, which can be the
            // shared Stats.Commands list from an earlier assignment.
            if (m_character.Stats.CommandPattern != null)
                m_commands = m_character.Stats.Commands;
            else
                m_commands.Clear();
        }

        /// <summary>
        /// Blocks input and zeroes direction; for a player with an item in reach it also releases
        /// that item and clears all pickup tracking.
        /// </summary>
        public void StopInputImmediately()
        {
            m_character.Stats.InputAllowed = false;
            m_character.Stats.Direction = Vector2.zero;

            if (m_character.Stats.CharacterType == CharacterTypes.Player && m_character.Stats.ItemToPickUp != null)
            {
                // Stops the pending pickup indicator wait so it cannot act on the item being
                // released.
                if (waitForPickupIndicator != null)
                {
                    m_character.StopCoroutine(waitForPickupIndicator);
                    waitForPickupIndicator = null;
                }
                // Items that start kinematic or are static keep their body type; the rest may be
                // returned to Dynamic.
                if (!m_character.Stats.ItemToPickUp.StartsKinematic && m_character.Stats.ItemToPickUp.Rigidbody.bodyType != RigidbodyType2D.Static)
                {
                    // Short-circuit keeps CurrentWeapon from being dereferenced when no weapon is
                    // held; in effect the item goes Dynamic unless it is the held weapon's own
                    // item.
                    if (m_character.Stats.CurrentWeaponType == WeaponType.None || (m_character.Stats.ItemToPickUp != m_character.Stats.CurrentWeapon.Item || m_character.Stats.CurrentWeaponType == WeaponType.None))
                        m_character.Stats.ItemToPickUp.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
                }
                if (m_character.Stats.ItemToPickUp.OutlineObject != null)
                    m_character.Stats.ItemToPickUp.OutlineObject.SetActive(false);
                if (m_character.Stats.ItemToPickUp.OutlineAnimation != string.Empty) m_character.Stats.ItemToPickUp.Animator.SetBool(m_character.Stats.ItemToPickUp.OutlineAnimation, false);
                // Clears every pickup reference and the counter so the next pickup search starts
                // empty.
                m_character.Stats.ItemToPickUp = null;
                m_character.Stats.CoinToPickup = null;
                m_character.Stats.LastDroppedItem = null;
                lastItem = null;
                m_character.Stats.PotentialItemsToPickUp = 0;
            }
        }

        /// <summary>
        /// Players lose input and regain it through WaitUntilGrounded; other characters only lose
        /// direction and velocity and switch to the PickedUp walk behaviour, with InputAllowed left
        /// as it is.
        /// </summary>
        public void StopInputUntilGrounded()
        {
            if (m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                StopInputImmediately();
                m_character.StartCoroutine(WaitUntilGrounded());
            }
            else
            {
                m_character.Stats.Direction = Vector2.zero;
                m_character.Components.Rigidbody.velocity = Vector2.zero;
                m_character.Stats.WalkBehaviour = WalkBehaviours.PickedUp;
            }
        }
        
        /// <summary>
        /// Makes the character invulnerable, takes its body out of the physics simulation, forces
        /// the idle animator state, reapplies its current layer and stops input; UnFreeze reverses
        /// the physics and input parts.
        /// </summary>
        public void Freeze()
        {
            m_character.Stats.IsInvulnerable = true;
            m_character.Components.Rigidbody.bodyType = RigidbodyType2D.Kinematic;
            m_character.Components.Rigidbody.simulated = false;
            m_character.Components.Animator.SetAnimatorParameter("Jumping", false);
            m_character.Components.Animator.SetAnimatorParameter("Airborne", false);
            m_character.Components.Animator.SetAnimatorParameter("Walking", false);
            m_character.Components.Animator.SetAnimatorParameter("Idle", true);
            m_character.Components.LayerSetter.Layer = m_character.Stats.CurrentLayer;
            StopInputImmediately();
        }

        /// <summary>
        /// Invulnerability is kept while hidden in a hideout; with setDynamic false the body is
        /// simulated again but keeps its current body type.
        /// </summary>
        public void UnFreeze(bool setDynamic = true)
        {
            if (m_character.Stats.CharacterType != CharacterTypes.Player)
                Debug.Log(m_character.name + " unfreezes");
            if (!m_character.Stats.HiddenInHideout)
                m_character.Stats.IsInvulnerable = false;
            if (setDynamic)
                m_character.Components.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
            m_character.Components.Rigidbody.simulated = true;
            m_character.Stats.InputAllowed = true;
        }
        
        /// <summary>
        /// Runs once per frame; skipped for characters with no health or while the enterDoor
        /// animation plays.
        /// </summary>
        public void HandleAirTime()
        {
            if (m_character.Stats.Health <= 0 || m_character.Components.Animator.IsAnimationState("enterDoor"))
                return;

            //Companion/Player too far away
            if (m_character.Stats.CharacterType == CharacterTypes.Companion)
            {
                // Companion air time only grows while outside the head area (Instance comes from
                // the static VonWanstHeadManager import).
                if (IsGrounded())
                    m_airTime = 0;
                else if (!Instance.InHead)
                {
                    m_airTime += Time.deltaTime;

                    // Teleport only when both limits are passed, e.g. 4.5 s airborne with
                    // companion y -5 and player y 18 gives a gap of 23 > 20.
                    if (m_airTime > 4 && Mathf.Abs(m_character.transform.position.y -
                                                   Player.CurrentPlayer.transform.position.y) > 20)
                    {
                        m_character.transform.position = Player.CurrentPlayer.transform.position;
                        // Locks vertical movement for two frames after the teleport, then restores
                        // rotation-only constraints.
                        m_character.Components.Rigidbody.constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;

                        m_character.StartCoroutine(UtilityFunctions.WaitFrames(2,
                            () => { m_character.Components.Rigidbody.constraints = RigidbodyConstraints2D.FreezeRotation; }));
                    }
                }
            }

            if (m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                // Coyote time grows only while the player was airborne last frame and is still
                // below the maximum.
                if (!WasGroundedLastFrame && m_koyoteTime < m_character.Stats.KoyoteTimeMax)
                {
                    m_koyoteTime += Time.deltaTime;
                }
            }

            // Landing edge: grounded now but not last frame; plays the ground-hit effect when the
            // colour replacer has one.
            if (IsGrounded() && !WasGroundedLastFrame &&
                m_character.Components.ColorReplacer != null &&
                m_character.Components.ColorReplacer.m_hitGroundFX != null)
            {
                m_character.Components.ColorReplacer.HitGroundFXPlay();
            }

            if (IsGrounded() && !WasGroundedLastFrame && m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                m_character.Actions.OnGrounded?.Invoke();
                // m_prevVelocity is compared here, so fall damage depends on whatever value it
                // holds at the landing frame.
                if (m_prevVelocity < m_character.Stats.FalldamageThreshold)
                {
                    m_character.Actions.GetDamaged(1, 0f, DamageOnTouch.DamageTypes.Regular, DamageOnTouch.DamageAnimationTypes.Normal, null, true);
                }
                // Landing resets coyote time and resumes dialogue paused by the jump pause.
                m_koyoteTime = 0f;
                m_character.Components.DialogueManager.UnPause(DialogueManager.PauseTypes.Jump);
            }

            // Airborne branch: off the ground, not hidden and not on stairs, or on stairs while a
            // stair jump is active.
            if ((!m_character.Stats.HiddenInHideout && !IsGrounded() && !OnStairsDownNotUp && !OnStairsUp) ||
                ((OnStairsDownNotUp || OnStairsUp) && m_character.Actions.JumpOnStairs))
            {
                if (m_character.Actions.JumpOnStairs)
                {
                    m_jumpingOnStairsFrameCount += Time.deltaTime;
                }
                // A stair jump ends after more than 0.16 s with stairs below and not grounded last
                // frame; the early return leaves WasGroundedLastFrame and the animator untouched
                // this frame.
                if (m_character.Actions.JumpOnStairs && LayerBelow(m_character.Components.StairLayer | m_character.Components.LabStairLayer) && !WasGroundedLastFrame && m_jumpingOnStairsFrameCount > .16f)
                {
                    m_jumpingOnStairsFrameCount = 0;
                    m_character.Actions.JumpOnStairs = false;
                    return;
                }
                WasGroundedLastFrame = false;
                // Non-evil enemies never get the Airborne or Falling animator flags.
                if (m_character.Stats.CharacterType != CharacterTypes.Enemy || m_character.Stats.Evil)
                {
                    m_character.Components.Animator.SetAnimatorParameter("Airborne", true);
                }
                // Falling starts only when no ground lies within 2 units under the transform
                // position and falling is allowed.
                if (Physics2D.BoxCast(m_character.transform.position, m_groundCheckBoxSize,
                        0, Vector2.down, 2, m_character.Components.GroundLayer).collider == null)
                {
                    if (m_allowFalling)
                    {
                        if (m_character.Stats.CharacterType != CharacterTypes.Enemy || m_character.Stats.Evil)
                        {
                            m_boolFallingEyes = true;
                            m_character.Components.Animator.SetAnimatorParameter("Falling", true);
                        }
                        if (m_character.Stats.CharacterType == CharacterTypes.Player)
                        {
                            m_character.Components.DialogueManager.Pause(DialogueManager.PauseTypes.Jump);
                        }
                    }
                }
                // A jump-to that is stuck in the air with zero vertical speed and almost no
                // horizontal speed is cancelled, input returns and WaitUntilNotBlocked is started.
                if (m_character.Stats.JumpToCoroutine != null && m_character.Components.Rigidbody.velocity.y == 0 && Mathf.Abs(m_character.Components.Rigidbody.velocity.x) < 0.01f && m_unblockCoroutine == null)
                {
                    DebugX.LogError($"jump to target reset {m_character.Components.Rigidbody.velocity}", DebugX.Team.Josua, null);

                    m_unblockCoroutine = m_character.StartCoroutine(WaitUntilNotBlocked());
                    m_character.Stats.InputAllowed = true;
                    m_character.StopCoroutine(m_character.Stats.JumpToCoroutine);
                    m_character.Stats.JumpToCoroutine = null;
                }
            }
            else if(!WasGroundedLastFrame && m_character.Components.Animator.GetAnimationBool("Walking"))
            {
                WasGroundedLastFrame = true;
                if (!m_character.Components.Animator.GetAnimationBool("Damaged"))
                    m_character.Components.Animator.PlayAnimationState("walk");
                if (m_character.Stats.CharacterType != CharacterTypes.Enemy || m_character.Stats.Evil)
                {
                    m_character.Components.Animator.SetAnimatorParameter("Airborne", false);
                    m_character.Components.Animator.SetAnimatorParameter("Falling", false);
                    m_boolFallingEyes = false;
                }
            }
            else
            {
                // Grounded idle branch; also reached while on stairs without a stair jump.
                WasGroundedLastFrame = true;
                if (m_character.Stats.CharacterType != CharacterTypes.Enemy || m_character.Stats.Evil)
                {
                    m_character.Components.Animator.SetAnimatorParameter("Airborne", false);
                    m_character.Components.Animator.SetAnimatorParameter("Falling", false);
                    m_character.Components.Animator.SetAnimatorParameter("Jumping", false);
                    m_boolFallingEyes = false;
                }
                m_character.Components.Animator.SetAnimatorParameter("Idle", true);
                // Landing ends a jump-to, except on the frame of the jump itself where
                // m_justJumped is only cleared.
                if (m_character.Stats.JumpToCoroutine != null && m_character.Components.Rigidbody.velocity.y == 0 && !m_justJumped)
                {
                    m_character.StopCoroutine(m_character.Stats.JumpToCoroutine);
                    
                    // If the target is still farther than the collider width plus 0.25, e.g. width
                    // 1 and 1.5 away (more than 1.25), WaitUntilNotBlocked is started; otherwise
                    // the target is cleared.
                    if (Mathf.Abs(m_character.Stats.JumpToTarget.x - m_character.transform.position.x) > m_character.Components.Collider.bounds.size.x + 0.25f && m_unblockCoroutine == null)
                    {
                        m_unblockCoroutine = m_character.StartCoroutine(WaitUntilNotBlocked());
                    }
                    else
                    {
                        m_character.Stats.JumpToTarget = new Vector2();
                    }
                    
                    m_character.Stats.InputAllowed = true;
                    m_character.Stats.JumpToCoroutine = null;
                }
                else if (m_justJumped)
                {
                    m_justJumped = false;
                }
            }
        }

        /// <summary>
        /// Returns whether the character stands on ground, caching the result for the current fixed
        /// step and walk behaviour; it also plays landing sounds and animations and adjusts
        /// velocity on slopes.
        /// </summary>
        public bool IsGrounded()
        {
            // Cache hit; the early true or false returns below do not update the cache key, so
            // they are evaluated again on each call.
            if (Time.fixedTime == m_currentFrame && m_character.Stats.WalkBehaviour == m_currentFrameStartWalkBehaviour)
                return m_groundedThisFrame;
            if (m_character.Stats.Dead && m_character.Stats.CharacterType != CharacterTypes.Player)
                DebugX.Log(string.Format("{0} Is Grounded was called on {1}", m_character.CharacterName, m_character.name), DebugX.Team.Josua, m_character.gameObject);
            // A companion counts as grounded when no player exists or it is on a lower layer than
            // the player, as long as its vertical speed is within ±0.1.
            if (m_character.Stats.CharacterType == CharacterTypes.Companion && (Player.CurrentPlayer == null || m_character.Stats.CurrentLayer < Player.CurrentPlayer.Stats.CurrentLayer) && (m_character.Components.Rigidbody.velocity.y > -0.1f && m_character.Components.Rigidbody.velocity.y < 0.1f))
            {
                m_groundedThisFrame = true;
                return true;
            }
            if (m_character.Stats.HiddenInLevel)
            {
                m_groundedThisFrame = true;
                return true;
            }
            if (m_character.Stats.CharacterType == CharacterTypes.Companion && m_character.Stats.IsPickedUp)
            {
                m_groundedThisFrame = false;
                return false;
            }
            m_currentFrame = Time.fixedTime;
            m_currentFrameStartWalkBehaviour = m_character.Stats.WalkBehaviour;
            // Collider min is the bottom-left corner; adding half the width gives the bottom
            // centre as the probe origin.
            m_colliderBottom = m_character.Components.Collider.bounds.min;
            m_colliderBottom.x += m_character.Components.Collider.bounds.size.x / 2f;
            RaycastHit2D[] allHits = Physics2D.BoxCastAll(m_colliderBottom, m_groundCheckBoxSize, 0f, Vector2.down, m_character.Components.GroundCheckDistance, (int)m_character.Components.GroundLayer);
            ExtDebug.DrawBoxCast2D(m_colliderBottom, m_groundCheckBoxSize, 0.0f, Vector2.down, m_character.Components.GroundCheckDistance, Color.red);
            // FindValidHit reports whether a usable hit exists and its index in allHits.
            Tuple<int, bool> tuple = FindValidHit(allHits, 0);
            if (tuple.Item2)
            {
                // Not grounded when the hit object's transform is more than 0.2 above the probe
                // origin on a non-slope layer while alive, or when a one-way platform is hit while
                // moving up faster than 0.001; the OR with SlopeLayer differs from SlopeLayer only
                // if the hit layer is not in it.
                if ((allHits[tuple.Item1].collider != null && allHits[tuple.Item1].collider.gameObject.transform.position.y - 0.2f > m_colliderBottom.y && ((1 << allHits[tuple.Item1].collider.gameObject.layer | (int)m_character.Components.SlopeLayer) | (int)m_character.Components.SlopeLayer) != (int)m_character.Components.SlopeLayer && m_character.Stats.Health > 0 || (UtilityFunctions.LayerInMask(m_character.Components.OneWayLayer, allHits[tuple.Item1].collider.gameObject.layer) && m_character.Components.Rigidbody.velocity.y > 0.001f)))
                {
                    m_groundedThisFrame = false;
                    return false;
                }
                // The previous result being false marks the landing moment, so the landing sound
                // and animation play once.
                if (!this.m_groundedThisFrame)
                {
                    m_character.Sounds.PlaySound(SoundEffects.Landing);
                    if (m_character.Stats.Direction != Vector2.zero && m_character.Stats.CharacterType == CharacterTypes.Player)
                    {
                        m_character.Components.Animator.PlayAnimationState("jump walk", 6);
                    }
                    else if (m_character.Stats.CharacterType == CharacterTypes.Player)
                    {
                        m_character.Components.Animator.PlayAnimationState("jump land", 6);
                    }
                }
                CurrentGroundNormal = allHits[tuple.Item1].normal;
                // Subtracts the ground normal's x from horizontal speed, e.g. velocity x 3 on a
                // normal of (0.2, 0.98) gives 2.8.
                m_normalizedVelocity.x = m_character.Components.Rigidbody.velocity.x - CurrentGroundNormal.x;
                m_normalizedVelocity.y = m_character.Components.Rigidbody.velocity.y;
                m_character.Components.Rigidbody.velocity = m_normalizedVelocity;
                m_groundedThisFrame = allHits[tuple.Item1].collider != null;
                if (m_groundedThisFrame)
                    m_character.Stats.JustJumped = false;
                return m_groundedThisFrame;
            }
            m_groundedThisFrame = false;
            return false;
        }
        
        /// <summary>
        /// Sets AheadLayer and BelowLayer for this frame; with no horizontal input nothing ahead is
        /// checked and LastDirection falls back to the facing direction.
        /// </summary>
        public void HandleCollision()
        {
            if (m_character.Stats.Direction.x == 0f)
            {
                AheadLayer = -1;
                if (this.LastDirection.x == 0f)
                    LastDirection = m_character.Stats.FacingDirection == FacingDirections.Left ? Vector2.left : Vector2.right;
                // Kinematic bodies without input get no below check, so BelowLayer reads -1.
                if (m_character.Components.Rigidbody.bodyType == RigidbodyType2D.Kinematic)
                {
                    BelowLayer = -1;
                }
                else
                {
                    CheckBelow();
                }
            }
            else
            {
                CheckAhead();
                CheckBelow();
            }
        }

        /// <summary>
        /// Reads AheadLayer and BelowLayer, so it needs HandleCollision to have run first in the
        /// frame; it also updates Stats.CloseToStairs and the previous-frame stair flags.
        /// </summary>
        public void CheckStairs()
        {
            m_stairDown = false;
            m_stairUp = false;
            // Masks are combined with +, which matches a bitwise OR only while the layer masks
            // share no bits.
            if (UtilityFunctions.LayerInMask(m_character.Components.StairLayer + m_character.Components.LabStairLayer, AheadLayer))
            {
                // Passing false uses FindValidHit instead of the touching test; the collider must
                // also be tagged Stairs.
                if (LayerAheadCollider(m_character.Components.StairLayer + m_character.Components.LabStairLayer, false)?.CompareTag("Stairs") ?? false)
                {
                    m_stairUp = true;
                }
            }
            // The slope layer widens the first test, but the hit itself is searched only on stair
            // layers and must carry the Stairs tag.
            if (UtilityFunctions.LayerInMask(m_character.Components.LabStairLayer + m_character.Components.StairLayer + m_character.Components.SlopeLayer, BelowLayer))
            {
                if (LayerBelowHit(m_character.Components.StairLayer + m_character.Components.LabStairLayer).collider?.CompareTag("Stairs") ?? false)
                {
                    m_stairDown = true;
                }
            }

            // Keeps the downward stair state while airborne right after leaving stairs downward.
            if (!IsGrounded() && !m_stairDown && m_wasStairsDown)
            {
                m_stairDown = true;
            }

            if (m_stairUp || m_stairDown)
                m_character.Stats.CloseToStairs = true;
            else
                m_character.Stats.CloseToStairs = false;
            m_wasStairsDown = m_stairDown;
            m_wasStairsUp = m_stairUp;
        }

        /// <summary>
        /// True when the ahead layer is a wall and the layer below is not a stair; C# masks shift
        /// counts to 5 bits, so a layer of -1 tests bit 31.
        /// </summary>
        public bool WallAhead()
        {
            return m_character.Components.WallLayer == (m_character.Components.WallLayer | (1 << AheadLayer))
                   && m_character.Components.StairLayer != (m_character.Components.StairLayer | (1 << BelowLayer));
        }

        /// <summary>
        /// Zero-distance box cast, acting as an overlap test at the front edge half a collider
        /// height up, e.g. width 1 moving right puts the box 0.5 to the right.
        /// </summary>
        public bool LayerAhead(LayerMask layer)
        {
            if (m_character.Stats.Direction.x == 0f)
                return false;
            var boxPos = (Vector2)m_character.transform.position;
            boxPos.x += Mathf.Sign(m_character.Stats.Direction.x) * m_character.Components.Collider.bounds.size.x / 2;
            boxPos.y += m_character.Components.Collider.bounds.size.y / 2;
            var raycastHit2D = Physics2D.BoxCast(boxPos, m_wallCheckBoxSize, 0, m_character.Stats.Direction.x > 0 ? Vector2.right : Vector2.left, 0, layer);
            return raycastHit2D.collider != null;
        }

        /// <summary>
        /// Zero-distance overlap test with the ground box centred on the transform position.
        /// </summary>
        public bool LayerBelow(LayerMask layer)
        {
            var raycastHit2D = Physics2D.BoxCast((Vector2) m_character.transform.position, m_groundCheckBoxSize, 0, Vector2.down, 0, layer);
            return raycastHit2D.collider != null;
        }

        /// <summary>
        /// Overlap test one collider height above the transform position, using the ground box
        /// size.
        /// </summary>
        public bool LayerAbove(LayerMask layer)
        {
            var raycastHit2D = Physics2D.BoxCast(m_character.transform.position + Vector3.up * m_character.Components.Collider.bounds.size.y, m_groundCheckBoxSize, 0, Vector2.up, 0, layer);
            return raycastHit2D.collider != null;
        }

        /// <summary>
        /// Casts 0.05 forward from the front edge and returns the first qualifying collider, or
        /// null without horizontal input or a qualifying hit.
        /// </summary>
        public Collider2D LayerAheadCollider(LayerMask layer, bool checkForIsTouching = true)
        {
            if (m_character.Stats.Direction.x == 0f)
                return null;
            var boxPos = (Vector2) m_character.transform.position;
            boxPos.x += Mathf.Sign(m_character.Stats.Direction.x) * m_character.Components.Collider.bounds.size.x / 2;
            boxPos.y += m_character.Components.Collider.bounds.size.y / 2;
            var rayCast = Physics2D.BoxCastAll(boxPos, m_wallCheckBoxSize, 0, m_character.Stats.Direction.x > 0 ? Vector2.right : Vector2.left, .05f, layer);
            
            Tuple< int, bool> tuplehit = null;
            if (checkForIsTouching)
            {
                // FindNonCollidingHit is used by default; false switches to FindValidHit as
                // CheckStairs does.
                tuplehit = FindNonCollidingHit(rayCast, layer);
            }
            else
            {
                tuplehit = FindValidHit(rayCast);
            }
            if (!tuplehit.Item2)
                return null;
            return rayCast[tuplehit.Item1].collider;
        }

        /// <summary>
        /// Unlike LayerBelow this casts down by GroundCheckDistance and returns the full hit.
        /// </summary>
        public RaycastHit2D LayerBelowHit(LayerMask layer)
        {
            return Physics2D.BoxCast(m_character.transform.position, m_groundCheckBoxSize, 0, Vector2.down, m_character.Components.GroundCheckDistance, layer);
        }

        #region Stand Behind
        /// <summary>
        /// Finds overlapping colliders on the Player and NPCs layers, triggers included.
        /// </summary>
        ContactFilter2D standBehindFilter = new ContactFilter2D
        {
            useTriggers = true,
            useLayerMask = true,
            layerMask = LayerMask.GetMask("Player", "NPCs")
        };

        List<Collider2D> standBehindResults = new List<Collider2D>();
        /// <summary>
        /// Seconds-based counters paired with the standBehind search results.
        /// </summary>
        float timeBehindPlayer = 0;
        float timeBehindCompanion = 0;
        #endregion

        #region Go to Position

        private float m_startWalkingCounter;
        private float m_stoppedAt;
        private bool m_stepBack;
        private bool m_reachedStop;
        private bool m_givingAntipotion;
        private int jitterCounter = 0;
        private int m_lastCompanionWalkAsideFrame;
        private Vector2 m_smooth;

        #endregion

        #region Companion Things

        Character m_npcInFront;
        Coroutine m_hammerguyEnterDoor;
        Action<Door> m_enterDoorAction;

        #endregion

        #region New go to position

        LayerMask m_targetMask;

        Coroutine distanceRoutine;

        public Action DistanceReached;

        /// <summary>
        /// Distance limit of 8 units.
        /// </summary>
        private float maxTalkDist = 8f;

        #endregion

        public Action OnTargetReached;

        int m_debugCounter = 0;
        Color m_debugColor1 = new Color(1f, 0.7f, 0.2f);
        Color m_debugColor2 = new Color(0.2f, 0.7f, 1f);

        private float m_timeSinceLastCheck;
        protected Vector2 direction;
        protected Vector2 startPosition;
        protected Vector2 targetPosition;
        protected Waypoint nextWaypoint;
        protected List<LayerSwitch> _nextSwitch = new List<LayerSwitch>();
        protected bool patrolRight;
        protected bool patrolSetup;
        protected bool m_attackDash;
        protected Vector2 _nextLayerDirection;
        protected int _lastLayerCheckFrame;
        protected LabStair m_nextStair;
        protected int m_finalTargetLayer;

        #region Follow Final Target Layer
        private Coroutine m_turnAroundRoutine;

        private bool m_turn;

        #endregion

        /// <summary>
        /// Built in the constructor with the pickup layer mask and triggers enabled.
        /// </summary>
        protected ContactFilter2D filter;
        private Coroutine lastRefill;
        private float inputStart;
        private List<Collider2D> results = new List<Collider2D>();
        private List<PickupItem> filteredResults = new List<PickupItem>();
        private PickupItem item;
        private PickupItem lastItem;
        /// <summary>
        /// Stats.Weight copied once when the object is built.
        /// </summary>
        private int initialWeight;
        private Coroutine lookAtCharacterTimer;
        private float lookAtCharacterTime;

        public Action TrackCompanionAction;

        Coroutine waitForPickupIndicator;

        /// <summary>
        /// Starts at 1.
        /// </summary>
        private int mod = 1;
        private Vector2 m_weaponRange;
        private Vector2 m_hitDirection;
        private Vector2 m_weaponStartPointOffset;
        private float m_weaponStartOffset;
        private List<Collider2D> m_filteredHits = new List<Collider2D>();

        /// <summary>
        /// Wait time in seconds for the pickup indicator.
        /// </summary>
        const float m_waitForPickupIndicatorTime = 0.15f;

        private PickupItem m_weaponFrontTemp;
        private PickupItem m_weaponBackTemp;
    }
}

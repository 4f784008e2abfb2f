/*
 * Moves and turns a character each physics step, and handles knockback and jumping. Move builds a
 * velocity from Stats.Direction, applies stair speed limits, trap velocity and a speed clamp, and
 * then calls Look to flip the model by the sign of localScale.x. Move also makes slope, lab stair
 * and per-layer colliders solid or passable through Physics2D.IgnoreCollision. AddForce applies an
 * impulse and starts the AllowMovementAgain coroutine, which keeps Move from steering until the
 * knockback eases out; both share m_allowMovement and m_easeOutRoutine. Jump either adds one
 * impulse or starts a timed jump, which then needs UpdateJumpForce called every frame while
 * isJumping is true.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using LuckyTower.LevelLayers;
using LuckyTower.Items;
using LuckyTower.Potions;
using System.Linq;
using LuckyTower.RoomGeneration;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterAction
    {
        /// <summary>
        /// The character whose Stats, Components, Utilities and Animator every method here reads
        /// and writes. The constructor sets it once.
        /// </summary>
        protected Character m_character;

        /// <summary>
        /// AddForce clears this when blockMovement is true, and AllowMovementAgain sets it again.
        /// While it is false, Move only updates facing, unless the character is sliding.
        /// </summary>
        private bool m_allowMovement = true;
        private bool m_useKnockbackEase = true;

        /// <summary>
        /// Holds the velocity from Move's previous call until Move overwrites it. That lets the
        /// reversal check near the top of Move compare the last horizontal speed with the new
        /// direction.
        /// </summary>
        private Vector2 m_movement;
        private Vector2 m_jumpForce;
        private Vector3 m_modelFlipValue;

        /// <summary>
        /// Copy of the ground check distance taken in the constructor, before WalkStairsDown can
        /// overwrite it with 2.
        /// </summary>
        private float m_initialGroundCheckDistance;
        /// <summary>
        /// Sign of the last applied horizontal scale, +1 or -1. It is 0 before Look first runs, and
        /// 0 turns off Look's flip detection.
        /// </summary>
        private float m_lastFlipDirection;
        private float m_startDrag;
        /// <summary>
        /// Holds a frame number, not a time. Look sets it to Time.frameCount + 30 on a flip, and
        /// enemies and companions cannot flip back before that frame.
        /// </summary>
        private float m_noTurnBuffer;

        private bool m_walkLastFrame;
        private bool m_slidingUp;
        /// <summary>
        /// Jump sets this when it leaves from downward stairs. While it is true, the stairs clause
        /// in Jump's condition no longer allows another jump.
        /// </summary>
        private bool m_jumpOnStairs;

        private Character m_damagingCharacter;

        protected Coroutine m_invicibilityRoutine;
        private Coroutine m_attackCoroutine;
        /// <summary>
        /// Non-null while AllowMovementAgain runs. Both AddForce overloads check it, so only one
        /// ease-out routine runs at a time.
        /// </summary>
        private Coroutine m_easeOutRoutine;
        public Action OnTurnAround;
        public Action<PickupItem> OnDestroyArmor;
        public Action<bool> OnCloseToStairChange;
        private MaterialPropertyBlock m_PropertyBlock;
        private float dmgTextureLength ;
        private float m_lastDebugDirection;
        private FacingDirections m_lastDebugFacing;
        public float LastFlipDirection { get { return m_lastFlipDirection; } set { m_lastFlipDirection = value; } }
        public bool AllowMovementInput { get { return m_allowMovement; } set { m_allowMovement = value; } }
        public bool JumpOnStairs { get { return m_jumpOnStairs; } set { m_jumpOnStairs = value; } }

        [Header("Jump")]

        private float jumpStartTime;
        /// <summary>
        /// Vertical speed set at takeoff when UseNewJump is on. UpdateJumpForce lerps from this
        /// value down to forceOverTime over holdDuration seconds.
        /// </summary>
        private float instantJumpForce = 10f;
        private float forceOverTime = 5.6f;
        public bool isJumping = false;
        private float holdDuration = 0.1f;

        public Action RespawnAction;
        public Action PostRespawnAction;
        private int lastFrame;
        private bool respawnBool;
        private Coroutine m_safetyRoutine;

        [SerializeField] private bool respawned = false;
        [SerializeField] private float m_deathSafetyTime = 10f;

        private Vector2 m_dropForceDirection;

        //Coin
        private int m_addCoinCount;
        private bool m_rejectGold;
        private bool m_witchKitchenComment;
        private Rigidbody2D m_coin;

        //Lonely
        private int m_lonelyDropCount;
        private int m_maxLonelyDrop = 3;
        private int m_deepestLonelyDrop = 3;
        private float m_lonelyDuration;
        private Coroutine m_lonelyTimer;
        private int m_lonelyTimeThreshold = 180;

        public UnityEvent OnReceiveGold = new UnityEvent();

        public bool AddRandomDropVector = true;
        private bool m_dropInPlayerRoom=true;

        private UnityAction m_hammerGuyLayerChange;

        public Character DamagingCharacter
        {
            get
            {
                return m_damagingCharacter;
            }

            set
            {
                m_damagingCharacter = value;
            }
        }

        private Vector3 m_rotationVector = Vector3.zero;
        private const int c_stairTargetOffset = 4;

        public Action AfterJoinDialogue;
        public Action OnPlayerPassingBy;
        public Action OnTalkedTo;
        private Action m_commentPotionAction;
        private Action<Door> m_commentKitchenAction;
        public bool ThrowItem;
        public bool EquipOther;

        //Goldsack
        private bool m_waitWithAddCoin;
        private GoldSack m_sackToFill;
        private GameObject m_coinToDestroy;

        public Action OnAttack;
        public Action OnPickup;
        public Action<PickupItem> OnDrop;
        public Action OnLoot;
        public Action OnEquip;
        public Action OnToothEquip;
        public Action OnUnequip;
        public Action OnUnequipGoldsack;
        public Action OnDrink;
        public Action OnDeath;
        public Action OnTransform;
        public Action OnSwitchHands;
        public Action OnEat;
        public Action OnJump;
        public Action OnDialogue;

        public Action OnAddCompanion;
        public Action OnAddGold;
        public Action OnDestroy;
        public Action OnHide;
        public Action OnUnHide;
        public Action OnGrounded;

        private Weapon m_lastWeapon;
        private int m_itemLayer;
        private GameObject m_objectToEat;
        private TransformTo m_currentTransformTarget;

        public Action<Door> OnEnterDoor;
        public Action<string , GameObject> OnEnterWaypoint;

        private Coroutine m_wiggleFree;
        private Coroutine m_resetItems;

        private Weapon m_fist;

        private int m_initialWeight;

        private PickupItem m_itemToUse;
        private PuzzlePotion m_potionToDrink;



        /// <summary>
        /// Reads the jump force, ground check distance and weight from the character once. Jump
        /// still reloads Stats.JumpForce on every jump, so later stat changes reach it.
        /// </summary>
        public CharacterAction(Character character)
        {
            m_character = character;
            m_movement = new Vector2();
            m_jumpForce = new Vector2(0 , character.Stats.JumpForce);
            m_modelFlipValue = new Vector3(1f, 1f, 1f);
            m_initialGroundCheckDistance = character.Components.GroundCheckDistance;
            m_initialWeight = character.Stats.Weight;
        }

        /// <summary>
        /// Runs one movement step. It uses Time.fixedDeltaTime, and keeps writing the rigidbody
        /// velocity from Stats.Direction unless an early return applies.
        /// </summary>
        public void Move(Transform transform)
        {
            // Enemies in an attack, land or shield state, or in the middle of a turn, get the
            // standing material and stay in place. Companions attacking on animator layer 2 do the
            // same.
            if (m_character.Stats.CharacterType == CharacterTypes.Enemy)
            {
                if ((m_character.Components.Animator.IsAnimationState("attack",0) || m_character.Components.Animator.IsAnimationState("attack_01", 0) ||
               m_character.Components.Animator.IsAnimationState("land", 0)) || m_character.Components.Animator.IsAnimationState("shield", 0)
               || m_character.Stats.Turning)
                {
                    m_character.Components.Collider.sharedMaterial = m_character.Components.StandingMaterial;
                    return;
                }
            }
            if (m_character.Stats.CharacterType == CharacterTypes.Companion
                && m_character.Components.Animator.IsAnimationState("attack", 2))
            {
                m_character.Components.Collider.sharedMaterial = m_character.Components.StandingMaterial;
                return;
            }


            // While movement is blocked by a knockback, only facing is updated, and the velocity
            // from AddForce is left alone. Sliding overrides the block, so a slide keeps going.
            if (!m_allowMovement && !m_character.Components.Animator.GetAnimationBool(m_character.Components.Animator.Sliding))
            {
                Look(m_character.transform);
                return;
            }

            // m_movement.x still holds the previous call's value here. A sign mismatch with the
            // new direction therefore means the character reversed between two calls. The zero
            // checks skip the first call and a character standing still.
            if (m_character.Stats.CharacterType == CharacterTypes.Companion || m_character.Stats.CharacterType == CharacterTypes.Enemy)
            {
                if (Mathf.Sign(m_movement.x) != Mathf.Sign(m_character.Stats.Direction.x)
                    && m_movement.x != 0f && m_character.Stats.Direction.x != 0)
                {
                    if (m_character.Stats.CharacterType == CharacterTypes.Companion)
                    {
                        m_character.Utilities.HandleCompanionJitterFallback();
                    }

                    else if (m_character.Stats.CharacterType == CharacterTypes.Enemy)
                    {
                        m_character.Utilities.HandleEnemyJitterFallback();
                    }
                }
            }

            // Stair detection is skipped in balcony rooms and when GameManager has no current
            // room.
            if (GameManager.Instance.CurrentRoom && GameManager.Instance.CurrentRoom.RoomType != RoomType.Balcony)
            {
                m_character.Utilities.CheckStairs();
            }

            // Horizontal speed is direction × speed × fixedDeltaTime × multiplier × 100. For
            // example, direction 1, speed 3, step 0.02 and multiplier 1 give 1 × 3 × 0.02 × 1 ×
            // 100 = 6. Vertical speed is copied from the rigidbody, so gravity keeps acting.
            m_movement.x = m_character.Stats.Direction.x * m_character.Stats.MovementSpeed * Time.fixedDeltaTime * m_character.Stats.MovementSpeedMultiplier * 100f;

            //Gravity
            m_movement.y = m_character.Components.Rigidbody.velocity.y;

            // A trap pushing the character counts as moving, so the character gets the walking
            // material even with no input.
            if (Mathf.Abs(m_movement.x) > 0
                || m_character.Stats.AreaTrapVelocity != Vector2.zero)
            {
                m_character.Components.Collider.sharedMaterial = m_character.Components.WalingMaterial;
            }
            else
            {
                m_character.Components.Collider.sharedMaterial = m_character.Components.StandingMaterial;
            }

            // m_slidingUp only lasts while the player's Sliding animator bool stays on.
            if (m_character.Stats.CharacterType == CharacterTypes.Player && !m_character.Components.Animator.GetAnimationBool(m_character.Components.Animator.Sliding))
            {
                m_slidingUp = false;
            }

            // On upward stairs, horizontal speed is capped at StairsUpwardsMaxSpeed for everyone
            // except a player who is not sliding. A sliding player is also marked as sliding up,
            // which changes the downward-stairs case below.
            if (Mathf.Abs(m_movement.x) > m_character.Components.StairsUpwardsMaxSpeed * Time.fixedDeltaTime * 100f && m_character.Utilities.OnStairsUp)
            {
                if (m_character.Stats.CharacterType != CharacterTypes.Player
                    || m_character.Components.Animator.GetAnimationBool(m_character.Components.Animator.Sliding))
                {
                    m_movement.x = (m_character.Components.StairsUpwardsMaxSpeed * m_character.Stats.Direction.x * Time.fixedDeltaTime) * 100f;

                    if (m_character.Stats.CharacterType == CharacterTypes.Player && m_character.Components.Animator.GetAnimationBool(m_character.Components.Animator.Sliding))
                    {
                        m_slidingUp = true;
                    }
                }
            }

            // The floor is multiplied by Direction.x, so with a direction of 0 it still gives 0,
            // and a character standing on the stairs is not pushed.
            if (Mathf.Abs(m_movement.x) < m_character.Components.StairsUpwardsMinSpeed * Time.fixedDeltaTime * 100f && m_character.Utilities.OnStairsUp)
            {
                m_movement.x = m_character.Components.StairsUpwardsMinSpeed * m_character.Stats.Direction.x * Time.fixedDeltaTime * 100f;
            }

            // Downward stairs scale the speed by MultiplierOnStairsDown. A player who is still
            // sliding after sliding up instead gets StairsUpwardsMaxSpeed in the direction of
            // travel.
            if (m_character.Utilities.OnStairsDownNotUp)
            {
                m_movement.x *= m_character.Components.MultiplierOnStairsDown;

                if (m_character.Stats.CharacterType == CharacterTypes.Player && m_character.Components.Animator.GetAnimationBool(m_character.Components.Animator.Sliding) && m_slidingUp)
                {
                    m_movement.x = m_character.Components.StairsUpwardsMaxSpeed * m_character.Stats.Direction.x;
                }
            }

            // Each call takes 0.1 off any upward speed above 0.1, so a rise of 5 becomes 4.9 in
            // one step.
            if (m_movement.y > 0.1f)
            {
                m_movement.y -= 0.1f;
            }

            // The clamp happens before trap velocity is added, so a trap can push the character
            // past ClampSpeed.
            m_character.Components.Rigidbody.velocity = Vector3.ClampMagnitude(m_movement, m_character.Stats.ClampSpeed);
            m_character.Components.Rigidbody.velocity += m_character.Stats.AreaTrapVelocity;

            // Horizontal motion turns the character, ends the player's hiding and sets the walking
            // animation.
            if (m_movement.x != 0)
            {
                if (!m_character.Components.Animator.GetAnimationBool(m_character.Components.Animator.Sliding))
                {
                    Look(transform);
                }

                // A moving player leaves hiding. The item and hideout cases call their own UnHide.
                // The level case is undone here by turning detection back on, making the body
                // dynamic and setting the tint to 0.
                if (m_character.Stats.CharacterType == CharacterTypes.Player
                    && m_character.Stats.Hidden)
                {
                    if (m_character.Stats.HiddenBehindItem)
                    {
                        m_character.Stats.CurrentWeapon.GetComponentInChildren<HideoutSpecialItem>().UnHide(m_character);
                    }

                    else if (m_character.Stats.HiddenInHideout)
                    {
                        m_character.Stats.CurrentHideOut.UnHide();
                    }

                    else if (m_character.Stats.HiddenInLevel)
                    {
                        m_character.Components.DetectionRange.DetectionRangeEnabled(true);
                        m_character.Stats.HiddenInLevel = false;
                        m_character.Components.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
                        m_character.Components.Animator.TintPlayer(0);
                    }
                }

                m_character.Components.Animator.SetAnimatorParameter( m_character.Components.Animator.Walking , true);

                // Enemies that are not evil get the Walking bool but not the walk cycle.
                if (m_character.Stats.CharacterType != CharacterTypes.Enemy || m_character.Stats.Evil)
                {
                    m_character.Components.Animator.ActivateWalkCycle();
                }

                // A grounded companion keeps its Jumping bool while walking; every other character
                // has it cleared.
                if (m_character.Stats.CharacterType != CharacterTypes.Companion
                    || !m_character.Utilities.IsGrounded())
                {
                    m_character.Components.Animator.SetAnimatorParameter( m_character.Components.Animator.Jumping , false);
                }
            }
            else if (m_character.Components.Rigidbody.velocity == Vector2.zero || m_character.Stats.AreaTrapVelocity != Vector2.zero)
            {
                // Walking and Jumping are cleared only when the body is at rest or pushed by a
                // trap. They stay untouched during a transition on layer 0, so the bool change
                // does not cut into that transition.
                if (!m_character.Components.Animator.IsInAnimatorTransition(0))
                {
                    m_character.Components.Animator.SetAnimatorParameter( m_character.Components.Animator.Walking , false);
                    m_character.Components.Animator.SetAnimatorParameter( m_character.Components.Animator.Jumping , false);

                    if (m_character.Stats.CharacterType == CharacterTypes.Companion)
                    {
                        m_walkLastFrame = false;
                    }
                }
            }

            // Slopes ahead or below are handled on every step. Lab stairs are handled the same way
            // except in balcony rooms. Single-room-layer colliders are checked when they are ahead
            // or above.
            if ( m_character.Utilities.LayerAhead(m_character.Components.SlopeLayer) || m_character.Utilities.LayerBelow(m_character.Components.SlopeLayer))
            {
                WalkStairSlope();
            }

            //Hammer guy:
            if (m_character.Utilities.LayerAhead(m_character.Components.LabStairLayer) || m_character.Utilities.LayerBelow(m_character.Components.LabStairLayer))
            {
                if (GameManager.Instance.CurrentRoom.RoomType != RoomType.Balcony)
                {
                    WalkLabStair();
                }
            }
            if (m_character.Utilities.LayerAhead(m_character.Components.SingleRoomLayerCollision) || m_character.Utilities.LayerAbove(m_character.Components.SingleRoomLayerCollision))
            {
                CheckSingleLayerCollider();
            }
        }


        /// <summary>
        /// Zeroes the velocity, then applies force × mass as an impulse, so the change in velocity
        /// equals force whatever the mass: force (6, 4) leaves the body moving at (6, 4). A second
        /// hit during a running ease-out keeps the first routine and its flight-time estimate. With
        /// Health at 0 and blockMovement true, nothing here turns movement back on.
        /// </summary>
        public void AddForce(Vector2 force, bool useEaseOut = true, bool blockMovement = true)
        {
            m_allowMovement = !blockMovement;
            m_character.Stats.LastKnockback = force;

            m_character.Components.Animator.DeactivatePickupBool();

            m_character.Components.Collider.sharedMaterial = m_character.Components.WalingMaterial;
            m_character.Components.Rigidbody.velocity = Vector2.zero;
            m_character.Components.Rigidbody.AddForce(force * m_character.Components.Rigidbody.mass , ForceMode2D.Impulse);
            m_useKnockbackEase = useEaseOut;

            if (m_character.Stats.Health > 0 && m_easeOutRoutine == null)
            {
                m_easeOutRoutine = m_character.StartCoroutine(AllowMovementAgain());
            }
        }

        /// <summary>
        /// Works like the other overload but starts from startVelocity instead of rest, so the body
        /// ends up moving at startVelocity + force.
        /// </summary>
        public void AddForce(Vector2 force, Vector2 startVelocity, bool useEaseOut = true, bool blockMovement = true)
        {
            m_allowMovement = !blockMovement;
            m_character.Stats.LastKnockback = force;
            m_character.Components.Animator.DeactivatePickupBool();
            m_character.Components.Collider.sharedMaterial = m_character.Components.WalingMaterial;
            m_character.Components.Rigidbody.velocity = startVelocity;
            m_character.Components.Rigidbody.AddForce(force * m_character.Components.Rigidbody.mass, ForceMode2D.Impulse);
            m_useKnockbackEase = useEaseOut;

            if (m_character.Stats.Health > 0 && m_easeOutRoutine == null)
            {
                m_easeOutRoutine = m_character.StartCoroutine(AllowMovementAgain());
            }
        }

        /// <summary>
        /// Returns the time for a body launched upward at velocity.y to fall back to its launch
        /// height, 2·vy/g. With vy 10, gravity −9.81 and gravityScale 2, g is 19.62 and the result
        /// is about 1.02 s. A downward or zero vy gives 0, and so does zero gravity.
        /// </summary>
        private float DetermineTimeToGrounded(Vector2 velocity)
        {
            float gravity = Mathf.Abs(Physics2D.gravity.y * m_character.Components.Rigidbody.gravityScale);
            return gravity > 0f ? Mathf.Max(0f, 2f * velocity.y / gravity) : 0f;
        }

        /// <summary>
        /// Gives control back after a knockback in two phases. The flight time is estimated once,
        /// from the velocity right after the impulse.
        /// </summary>
        private IEnumerator AllowMovementAgain()
        {
            m_startDrag = m_character.Components.Rigidbody.drag;
            float timeIndex = 0f;
            Vector2 startVelocity = Vector2.zero;
            float timeTillGrounded = DetermineTimeToGrounded(m_character.Components.Rigidbody.velocity);

            // Phase one waits while the character is airborne and within the estimated flight
            // time. When the flight time is longer than MinKnockbackTime, it also waits at least
            // MinKnockbackTime. It ends early as soon as horizontal speed falls to
            // KnockbackStopVelocity or below.
            while ((!m_character.Utilities.IsGrounded() && timeIndex < timeTillGrounded) || (timeIndex < GameManager.Instance.CombatSettings.MinKnockbackTime && timeTillGrounded > GameManager.Instance.CombatSettings.MinKnockbackTime))
            {
                if (Mathf.Abs(m_character.Components.Rigidbody.velocity.x) > GameManager.Instance.CombatSettings.KnockbackStopVelocity)
                {
                    timeIndex += Time.deltaTime;
                    yield return null;
                }
                else
                {
                    break;
                }
            }

            // Phase two runs only while the character is grounded with no horizontal input. It
            // multiplies horizontal velocity by EaseModifier every frame, so 8 with a modifier of
            // 0.8 becomes 6.4, then 5.12. It stops at the stop velocity or when the flight time
            // runs out, and any horizontal input ends it at once.
            while (m_character.Stats.CommandPattern.GetHorizontalAxis() == 0f && m_character.Utilities.IsGrounded() && timeIndex < timeTillGrounded && Mathf.Abs(m_character.Components.Rigidbody.velocity.x) > GameManager.Instance.CombatSettings.KnockbackStopVelocity)
            {
                timeIndex += Time.deltaTime;
                startVelocity = m_character.Components.Rigidbody.velocity;
                startVelocity.x *= GameManager.Instance.CombatSettings.EaseModifier;
                m_character.Components.Rigidbody.velocity = startVelocity;
                yield return null;
             }

            // Restores the drag saved at the start, the standing material and control. Clearing
            // the handle lets the next AddForce start a new routine.
            m_character.Components.Rigidbody.drag = m_startDrag;
            m_character.Components.Collider.sharedMaterial = m_character.Components.StandingMaterial;
            m_allowMovement = true;
            m_easeOutRoutine = null;
        }

        /// <summary>
        /// Clears both the intended direction and the actual velocity, because Move would otherwise
        /// rebuild velocity from Direction on its next call.
        /// </summary>
        public void StopMoving()
        {
            m_character.Stats.Direction = Vector2.zero;
            m_character.Components.Rigidbody.velocity = Vector2.zero;
        }

        public void ResetMovement() => CancelMovementTarget();

        public void ResetPath() => m_character.Stats.ClearWaypoints();

        /// <summary>
        /// Turns the model toward Stats.Direction.x by setting the sign of localScale.x. It returns
        /// without turning while an attack is running. Per GameManager attack timing, that is
        /// judged by an animator bool for Long and Medium, and by the weapon state for Short.
        /// </summary>
        public void Look(Transform transform = null)
        {
            switch (GameManager.Instance.m_attackTiming)
            {
                case GameManager.AttackTiming.Long:
                    if (m_character.Components.Animator.GetAnimationBool(m_character.Components.Animator.AttackPhase))
                    {
                        return;
                    }
                    break;
                case GameManager.AttackTiming.Medium:
                    if (m_character.Components.Animator.GetAnimationBool(m_character.Components.Animator.MeleeAttack))
                    {
                        return;
                    }
                    break;
                case GameManager.AttackTiming.Short:
                    if (m_character.Stats.CurrentWeapon.WeaponState == Weapon.WeaponStates.WeaponStart ||
                        m_character.Stats.CurrentWeapon.WeaponState == Weapon.WeaponStates.WeaponUse ||
                        m_character.Stats.CurrentWeapon.WeaponState == Weapon.WeaponStates.WeaponStop)
                    {
                        return;
                    }
                    break;
                default:
                    break;
            }

            if (m_character.Stats.CharacterType == CharacterTypes.Companion && m_character.Components.Animator.IsAnimationState("attack",2))
            {
                return;
            }

            if (m_character.Stats.CharacterType == CharacterTypes.Enemy)
            {
                if ((m_character.Components.Animator.IsAnimationState("attack", 0) || m_character.Components.Animator.IsAnimationState("attack_01", 0)))
                {
                    return;
                }

            }

            // How direction maps to scale depends on CurrentFacingDirection, and the mapping
            // inverts under a parent mirrored with localScale.x −1. With no mirrored parent and
            // facing right, Direction.x −0.5 gives −1; facing left, the same direction gives +1. A
            // direction of 0 keeps the previous value.
            if (m_character.Stats.Direction.x != 0)
            {
                if (m_character.transform.parent != null && m_character.transform.parent.localScale.x == -1)
                {
                    if (m_character.Stats.CurrentFacingDirection == FacingDirections.left)
                    {
                        m_modelFlipValue.x = (m_character.Stats.Direction.x < 0) ? -1 : 1;
                    }
                    else
                    {
                        m_modelFlipValue.x = (m_character.Stats.Direction.x < 0) ? 1 : -1;
                    }
                }
                else
                {
                    if (m_character.Stats.CurrentFacingDirection == FacingDirections.right)
                    {
                        m_modelFlipValue.x = (m_character.Stats.Direction.x < 0) ? -1 : 1;
                    }
                    else
                    {
                        m_modelFlipValue.x = (m_character.Stats.Direction.x < 0) ? 1 : -1;
                    }
                }
            }

            // Enemies and companions that flipped less than 30 frames ago cannot flip back, which
            // stops rapid turning back and forth. Players have no such limit.
            if ((m_character.Stats.CharacterType == CharacterTypes.Enemy || m_character.Stats.CharacterType == CharacterTypes.Companion) && Time.frameCount < m_noTurnBuffer && LastFlipDirection != 0 && Mathf.Sign(LastFlipDirection) != Mathf.Sign(m_modelFlipValue.x))
            {
                return;
            }

            bool flippedThisFrame = false;

            // A flip is a sign change from LastFlipDirection. Blob enemies play "turn" on layer 0,
            // keep their old facing scaled by ScaleValue and set Turning, which makes Move hold
            // them still. They return before OnTurnAround fires, and SetFlipDirectionAfterTurn
            // later applies the stored m_modelFlipValue.
            if (LastFlipDirection != 0 && Mathf.Sign(LastFlipDirection) != Mathf.Sign(m_modelFlipValue.x))
            {
                flippedThisFrame = true;
                m_noTurnBuffer = Time.frameCount + 30;

                if (m_character.Stats.CharacterType == CharacterTypes.Enemy && m_character.Stats.EnemyType == CharacterStats.EnemyTypes.Blob)
                {
                    m_character.Components.Animator.PlayAnimationState("turn", 0);
                    m_character.transform.localScale = (Vector3.up + Vector3.forward + (Vector3.right * LastFlipDirection));
                    if(m_character.Stats.CharacterType == CharacterTypes.Enemy && m_character.Stats.EnemyType == CharacterStats.EnemyTypes.Blob)
                    {
                        m_character.transform.localScale *= m_character.Stats.ScaleValue;
                    }
                    LastFlipDirection = m_modelFlipValue.x;
                    m_character.Stats.Turning = true;

                    return;
                }
            }
            else if (m_character.Stats.CharacterType != CharacterTypes.Player)
            {
                // For non-players without a flip, records the direction whenever the facing or the
                // direction's sign changes.
                if (m_lastDebugFacing != m_character.Stats.CurrentFacingDirection ||
                    Mathf.Sign(m_lastDebugDirection) != Mathf.Sign(m_character.Stats.Direction.x))
                {
                    m_lastDebugDirection = m_character.Stats.Direction.x;
                }
            }

            m_lastDebugFacing = m_character.Stats.CurrentFacingDirection;

            // An enemy scale change is logged with the frame number before it is applied.
            if(Mathf.Sign(m_character.transform.localScale.x) != Mathf.Sign(m_modelFlipValue.x) && m_character.Stats.CharacterType == CharacterTypes.Enemy)
            {
                DebugX.Log(Time.frameCount + ": flipping " + m_character.Stats.CharacterName + " from " + m_character.transform.localScale.x + " to " + m_modelFlipValue.x, DebugX.Team.Braretra);
            }

            // Scale is written only for a nonzero direction, so standing still keeps the current
            // facing. Blobs are rewritten with ScaleValue on every call that gets this far.
            LastFlipDirection = m_modelFlipValue.x;
            if (m_character.Stats.Direction.x != 0)
            {
                m_character.transform.localScale = m_modelFlipValue;
            }
            if (m_character.Stats.CharacterType == CharacterTypes.Enemy && m_character.Stats.EnemyType == CharacterStats.EnemyTypes.Blob)
            {
                m_character.transform.localScale = m_modelFlipValue * m_character.Stats.ScaleValue;
            }

            if (flippedThisFrame)
            {
                OnTurnAround?.Invoke();
            }
        }

        /// <summary>
        /// Applies the m_modelFlipValue computed by the last Look, scaled by ScaleValue for Blobs.
        /// It completes the Blob branch in Look, which leaves the old facing in place during the
        /// turn animation.
        /// </summary>
        public void SetFlipDirectionAfterTurn()
        {
            m_character.transform.localScale = m_modelFlipValue;
            if (m_character.Stats.CharacterType == CharacterTypes.Enemy && m_character.Stats.EnemyType == CharacterStats.EnemyTypes.Blob)
            {
                m_character.transform.localScale = m_modelFlipValue * m_character.Stats.ScaleValue;
            }
        }

        /// <summary>
        /// The OR test is true exactly when BelowLayer's bit is already in the SlopeLayer mask,
        /// meaning the character stands on a slope. It then subtracts the hit normal's x times
        /// SlopeFriction from horizontal velocity, which counters sliding downhill.
        /// </summary>
        private void NormalizeSlope() //new force to stick player to slope
        {
            if (m_character.Components.SlopeLayer == (m_character.Components.SlopeLayer |( 1 << m_character.Utilities.BelowLayer)))
            {
                m_character.Components.Rigidbody.velocity = new Vector2(m_character.Components.Rigidbody.velocity.x - m_character.Utilities.LayerBelowHit(m_character.Components.SlopeLayer).normal.x * m_character.Stats.SlopeFriction, m_character.Components.Rigidbody.velocity.y);
            }
        }

        /// <summary>
        /// Raises the ground check distance to 2 and clears CloseToStairs. The constructor keeps a
        /// copy of the original distance.
        /// </summary>
        public void WalkStairsDown()
        {
            m_character.Components.GroundCheckDistance = 2f;
            m_character.Stats.CloseToStairs = false;
        }

        /// <summary>
        /// Moves the body up by StairsUpwardsMaxSpeed × deltaTime by setting its position directly,
        /// bypassing velocity, and sets CloseToStairs.
        /// </summary>
        public void WalkStairsUp()
        {
            m_character.Components.Rigidbody.position += new Vector2(0, m_character.Components.StairsUpwardsMaxSpeed * Time.deltaTime);
            m_character.Stats.CloseToStairs = true;
        }

        /// <summary>
        /// Slope colliders are solid only while the character moves horizontally with Direction.y
        /// above 0.5; otherwise it passes through. The collider below is skipped when it is the
        /// same as the one ahead, so one collider is not toggled twice.
        /// </summary>
        public void WalkStairSlope()
        {
            Collider2D aheadCollider = m_character.Utilities.LayerAheadCollider(m_character.Components.SlopeLayer,true);
            Collider2D belowCollider = m_character.Utilities.LayerBelowHit(m_character.Components.SlopeLayer).collider;
            if (aheadCollider)
            {
                if (m_character.Stats.Direction.x != 0 && m_character.Stats.Direction.y > 0.5f)
                {
                    Physics2D.IgnoreCollision(m_character.Components.Collider, aheadCollider, false);
                }
                else
                {
                    Physics2D.IgnoreCollision(m_character.Components.Collider, aheadCollider);
                }
            }
            if (belowCollider && belowCollider != aheadCollider)
            {
                if (m_character.Stats.Direction.x != 0 && m_character.Stats.Direction.y > 0.5f)
                {
                    Physics2D.IgnoreCollision(m_character.Components.Collider, belowCollider, false);
                }
                else
                {
                    Physics2D.IgnoreCollision(m_character.Components.Collider, belowCollider);
                }
            }
        }

        /// <summary>
        /// A non-player with no lab stair below passes through a lab stair ahead and stops here.
        /// </summary>
        public void WalkLabStair()
        {
            Collider2D aheadCollider = m_character.Utilities.LayerAheadCollider(m_character.Components.LabStairLayer, true);

            if (m_character.Stats.CharacterType != CharacterTypes.Player)
            {
                if (!m_character.Utilities.LayerBelowHit(m_character.Components.LabStairLayer).collider && aheadCollider)
                {
                    Physics2D.IgnoreCollision(m_character.Components.Collider, aheadCollider);
                    return;
                }
            }

            // A lab stair ahead becomes solid when the character already stands on a lab stair or
            // regular stair, so it climbs on from stairs. Approaching from other ground, it walks
            // through.
            if (aheadCollider)
            {
                if (UtilityFunctions.LayerInMask(m_character.Components.LabStairLayer, m_character.Utilities.BelowLayer) ||
                    UtilityFunctions.LayerInMask(m_character.Components.StairLayer, m_character.Utilities.BelowLayer))
                {
                    Physics2D.IgnoreCollision(m_character.Components.Collider, aheadCollider, false);
                    return;
                }
            }

            if (aheadCollider)
            {
                Physics2D.IgnoreCollision(m_character.Components.Collider, aheadCollider);
            }
        }

        /// <summary>
        /// Ignores single-room-layer colliders that belong to a layer other than
        /// Stats.CurrentLayer. A collider ahead with a LevelElement is ignored only if both the
        /// element's Layer and the layer from its position differ. A collider above with a
        /// LevelElement checks only the element's Layer. Without a LevelElement, only the
        /// position-based layer counts.
        /// </summary>
        public void CheckSingleLayerCollider()
        {
            Collider2D aheadCollider = m_character.Utilities.LayerAheadCollider(m_character.Components.SingleRoomLayerCollision, true);
            Collider2D aboveCollider = m_character.Utilities.LayerAboveHit(m_character.Components.SingleRoomLayerCollision).collider;

            if (aheadCollider == null && aboveCollider == null) return;

            if(aheadCollider != null)
            {
                if(UtilityFunctions.TryGetComponentInParent<LevelElement>(aheadCollider.gameObject, out LevelElement level))
                {
                    if(level.Layer != m_character.Stats.CurrentLayer && LayerManager.GetOwnLayerWithPosition(aheadCollider.gameObject) != m_character.Stats.CurrentLayer)
                    {
                        Physics2D.IgnoreCollision(aheadCollider, m_character.Components.Collider, true);
                    }
                    else
                    {
                        Physics2D.IgnoreCollision(aheadCollider, m_character.Components.Collider, false);
                    }
                }
                else
                if (LayerManager.GetOwnLayerWithPosition(aheadCollider.gameObject) != m_character.Stats.CurrentLayer)
                {
                    Physics2D.IgnoreCollision(aheadCollider, m_character.Components.Collider, true);
                }
                else
                {
                    Physics2D.IgnoreCollision(aheadCollider, m_character.Components.Collider, false);
                }
            }

            if (aboveCollider != null)
            {
                if (UtilityFunctions.TryGetComponentInParent<LevelElement>(aboveCollider.gameObject, out LevelElement level))
                {
                    if (level.Layer != m_character.Stats.CurrentLayer)
                    {
                        Physics2D.IgnoreCollision(aboveCollider, m_character.Components.Collider, true);
                    }
                    else
                    {
                        Physics2D.IgnoreCollision(aboveCollider, m_character.Components.Collider, false);
                    }
                }
                else
                if (LayerManager.GetOwnLayerWithPosition(aboveCollider.gameObject) != m_character.Stats.CurrentLayer)
                {
                    Physics2D.IgnoreCollision(aboveCollider, m_character.Components.Collider, true);
                }
                else
                {
                    Physics2D.IgnoreCollision(aboveCollider, m_character.Components.Collider, false);
                }
            }
        }

        /// <summary>
        /// Returns true only when a jump started. The condition reads as: grounded this frame and
        /// last frame, or coyote time for a player, or on downward stairs before a stairs jump.
        /// Sliding blocks all three cases.
        /// </summary>
        public bool Jump()
        {
            if (!m_character.Stats.CommandPattern.CanJump)
            {
                return false;
            }

            if ((m_character.Utilities.IsGrounded() && m_character.Utilities.WasGroundedLastFrame|| m_character.Utilities.KoyoteTime && m_character.Stats.CharacterType == CharacterTypes.Player) || (m_character.Utilities.OnStairsDown && !m_jumpOnStairs))
            {
                if (!m_character.Components.Animator.GetAnimationBool(m_character.Components.Animator.Sliding))
                {
                    if (m_character.Utilities.OnStairsDown)
                    {
                        m_jumpOnStairs = true;
                    }
                    // Subtracting the current vertical velocity makes the impulse relative. For a
                    // body of mass 1 with JumpForce 8, a jump while falling at −3 applies 11,
                    // leaving a vertical speed of 8, the same as a jump from rest.
                    m_jumpForce.y = m_character.Stats.JumpForce;
                    m_jumpForce.y -= m_character.Components.Rigidbody.velocity.y;
                    m_character.Stats.JustJumped = true;
                    // The new jump sets vertical speed to instantJumpForce directly and leaves the
                    // rest of the rise to UpdateJumpForce; the old jump uses the single impulse.
                    if (m_character.UseNewJump)
                    {
                        isJumping = true;
                        jumpStartTime = 0f;
                        m_character.Components.Rigidbody.velocity = new Vector2(m_character.Components.Rigidbody.velocity.x, instantJumpForce);
                    }
                    else
                    {
                        m_character.Components.Rigidbody.AddForce(m_jumpForce, ForceMode2D.Impulse);
                    }
                    
                    m_character.Components.Animator.SetAnimatorParameter( m_character.Components.Animator.Walking , false);
                    m_character.Components.Animator.SetAnimatorParameter( m_character.Components.Animator.Jumping , true);
                    m_character.Components.Animator.SetAnimatorParameter( m_character.Components.Animator.Idle , false);
                    if (m_character.Stats.CharacterType == CharacterTypes.Player)
                    {
                        m_character.Sounds.PlaySound(SoundEffects.Jump);
                        m_character.Utilities.CurrentKoyoteTime = 100;
                        m_character.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Jump, m_character.Stats.CurrentWeapon.gameObject,30);
                        m_character.Components.Animator.PlayAnimationState("jump", 0);
                        // The layer 2 jump plays only when layer 2 is not in an attack, ranged,
                        // grab, drop or transform-end state, so those animations are not
                        // interrupted.
                        if(!m_character.Components.Animator.IsAnimationState("attack",2) && 
                            !m_character.Components.Animator.IsAnimationState("RangedAttackStart", 2) && 
                            !m_character.Components.Animator.IsAnimationState("RangedAttackWait", 2) && 
                            !m_character.Components.Animator.IsAnimationState("Grab", 2) && 
                            !m_character.Components.Animator.IsAnimationState("Drop", 2) &&
                            !m_character.Components.Animator.IsAnimationState("transform TO end", 2))
                        {
                            m_character.Components.Animator.PlayAnimationState("jump", 2);
                        }
                    }
                    else if(m_character.Stats.CharacterType == CharacterTypes.Companion)
                    {
                        // Companions speak a random line picked from keys built from their name
                        // plus "_jump".
                        m_character.Components.AudioComponents.TalkOver = true;
                        string[] dialogue = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(m_character.CharacterName + "_jump", int.MaxValue);
                        m_character.StartCoroutine(m_character.GetComponentInChildren<CompanionDialogueTrigger>().DialogueManager.PlayDialogueRoutine(null, m_character.Components.AudioComponents, dialogue));
                    }

                    OnJump?.Invoke();

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds deltaTime to the timer and sets vertical speed to a lerp from 10 to 5.6 by elapsed
        /// / holdDuration, so at 0.05 s of 0.1 s the speed is 7.8. Once the timer passes 0.1 s, it
        /// clears isJumping, resets the timer and leaves velocity to gravity. It never checks
        /// isJumping itself, so every call advances the timer.
        /// </summary>
        public void UpdateJumpForce()
        {
            jumpStartTime += Time.deltaTime;

            if (jumpStartTime > holdDuration)
            {
                // Release the jump
                jumpStartTime = 0f; // Reset the timer for the next jump
                isJumping = false;
                return;
            }

            // Interpolate the velocity based on the progress
            float currentForce = Mathf.Lerp(instantJumpForce, forceOverTime, jumpStartTime / holdDuration);

            // Set the player's velocity
            m_character.Components.Rigidbody.velocity = new Vector2(m_character.Components.Rigidbody.velocity.x, currentForce);
        }
    }
}

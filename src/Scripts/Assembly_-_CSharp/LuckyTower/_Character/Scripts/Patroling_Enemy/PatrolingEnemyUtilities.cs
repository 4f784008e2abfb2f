/*
 * Runs the per-frame brain of a lab enemy, choosing movement, sight checks and attacks from the
 * flags in its PatrolEnemyType (Guard, Patrol, Inspector, Wizard). HandleAI calls
 * HandleAIDirection, which first runs HandleDetectPlayer and then tries a fixed chain of movement
 * handlers until one claims the frame; HandleAIAttack then fires melee, dash or spell attacks.
 * Detection raises m_currentState one step at a time from Idle to Aware to Rage, through
 * coroutines that share the m_detectRoutine handle and the found flags. Patrol enemies may walk to
 * a lab alarm and pull other enemies in. Outside the lab hub, everything after the first frame
 * uses the base class behaviour.
 */
using LuckyTower.LevelLayers;
using LuckyTower.Combat;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// One instance belongs to one Character, which must be a PatrolingEnemy because every method
    /// casts m_character to it. Coroutines are started and stopped on that character, so their
    /// lifetime follows the character's MonoBehaviour.
    /// </summary>
    public class PatrolingEnemyUtilities : CharacterUtilities
    {
        #region FIELDS
        /// <summary>
        /// True means bouncing between the walls of the current layer, and false means travelling
        /// between layers by stairs. It is changed by the constructor, by the guard wander cycle,
        /// by alarm handling and by stair search failures.
        /// </summary>
        private bool                                m_patrolOnSingleLayer;
        /// <summary>
        /// Sets the stair travel direction. Layer 0 is the top floor here: going up from layer L
        /// uses a stair whose LowerLayer is L, and going down uses one whose LowerLayer is L + 1.
        /// </summary>
        private bool                                m_patrolUp;
        /// <summary>
        /// Stairs already used while going up. They are reused on later visits to the same layer,
        /// and their count is checked against PatrolLayerRange to decide when to turn around.
        /// </summary>
        private List<LabStair>                      m_stairsUp = new();
        private List<LabStair>                      m_stairsDown = new();
        /// <summary>
        /// Scratch exclusion list for GetClosestStair. It is cleared and refilled with the current
        /// stair right before each call so that the search returns a different stair.
        /// </summary>
        private List<LabStair>                      m_ignored = new();
        /// <summary>
        /// Set when a new stair target is chosen. It lets the patrol code turn
        /// IgnoreLayerEvaluateWaypoints back on exactly once after the enemy has passed that stair.
        /// </summary>
        private bool                                m_setNewTarget = true;
        /// <summary>
        /// Counts alarms this enemy has headed for. HandleWalkToPlayer only looks for a new alarm
        /// while it is zero, and other enemies read it through AlarmsActivated so they don't
        /// recruit an enemy already on alarm duty.
        /// </summary>
        private int                                 m_alarmsActivated = 0;
        private LabAlarm                            m_alarmToActivate;
        /// <summary>
        /// Last place the player (or a dead body) was seen. It is handed to TurnOnAlarm, to
        /// recruited enemies, and to the alarm's guard when this enemy starts raging.
        /// </summary>
        private Vector3                             m_playerSpottedPosition;
        private LabEnemyStates                      m_currentState;
        /// <summary>
        /// Guard post, recorded only for Guard enemies. Step 3 of the guard wander cycle walks back
        /// to it.
        /// </summary>
        private Vector3                             m_initialPosition = Vector3.zero;
        /// <summary>
        /// Door or cycle target that the wizard and guard movement code passes to
        /// FindNextLayerDirection while it is on another layer.
        /// </summary>
        private Transform                           m_nextTarget = null;
        /// <summary>
        /// Step counter for the pure guard wander cycle: 1 and 2 walk to the walls, 3 returns to
        /// the post, and 4 or more switches to single-layer patrol. FollowPlayerBehaviour resets it
        /// to 0 when the enemy joins combat.
        /// </summary>
        private int                                 m_targetCount = 0;
        /// <summary>
        /// The three found flags mark which kind of clue is being examined. Together with a running
        /// m_detectRoutine they make FoundSomething true, which freezes the enemy in place.
        /// </summary>
        private bool                                m_foundBody = false;
        private bool                                m_foundPlayer = false;
        private bool                                m_foundHideout = false;
        private Color                               m_prevColor;
        /// <summary>
        /// Stops the same hideout from being inspected again on every frame while the player stays
        /// inside it.
        /// </summary>
        private HideOut                             m_lastCheckedHideout;
        /// <summary>
        /// Exact player position at the last behind-item check. A new inspection starts only after
        /// the player has moved.
        /// </summary>
        private Vector3                             m_lastCheckdedPosition;
        /// <summary>
        /// Set once the player is inside the sight cast. Later frames then skip the sight cast
        /// until an early return in HandleDetectPlayer (player gone, out of range or hidden) clears
        /// it.
        /// </summary>
        private bool                                m_deactivatePlayerCheck = false;
        /// <summary>
        /// Inspector phase lengths in seconds, picked once in the constructor from the
        /// LookAwayStats ranges. m_currentTime counts up within the current phase.
        /// </summary>
        private float                               m_lookDownTime;
        private float                               m_lookUpTime;
        private bool                                m_lookingUp = true;
        private float                               m_currentTime = 0;
        private Color                               m_lookUpColor = new Color(0.7f, 1f, 0);
        private Color                               m_lookDownColor = new Color(0f, 0.4f, 0.2f);
        private Color                               m_awareColor = new Color(0.59f, 0.35f, 0.92f);
        private Color                               m_suspiciousColor = new Color(1f, 0.74f, 0f);
        /// <summary>
        /// Result of the short box check just ahead of the enemy. It finds both dead bodies and
        /// other live enemies on the enemy layer.
        /// </summary>
        private RaycastHit2D                        m_deadBodiesHit;
        /// <summary>
        /// Stuck detection for multi-layer patrol. m_jitterCount counts consecutive frames where
        /// the chosen direction flipped, and m_walkAwayCount sets how many frames the last
        /// direction is then kept.
        /// </summary>
        private int                                 m_jitterCount = 0;
        private int                                 m_walkAwayCount = 0;
        /// <summary>
        /// True while a wizard is hidden in a room, or until the player enters the wizard's room.
        /// While true, player detection is skipped and the wizard stands still.
        /// </summary>
        private bool                                m_patrolingInRoom = false;
        /// <summary>
        /// Most recent doors chosen by SetNextTargetInRoom, passed as an exclusion list. It never
        /// holds more than two entries.
        /// </summary>
        private List<Door>                          m_lastDoors = new List<Door>();
        /// <summary>
        /// Coroutine handles. Non-null means the coroutine is still running, and the code checks
        /// this before starting another one.
        /// </summary>
        private Coroutine                           m_dropChestRoutine = null;
        private Coroutine                           m_changeRoomRoutine = null;
        private Coroutine                           m_detectRoutine = null;
        /// <summary>
        /// Post-incremented on every HandleAIDirection call, so only the very first call sees 0 and
        /// checks the room type.
        /// </summary>
        private int                                 m_uglyCounter = 0;
        /// <summary>
        /// Set on the first frame when the enemy is not in the lab hub. From then on the base class
        /// handles all movement.
        /// </summary>
        private bool                                m_normalEnemy;
        #endregion

        #region PROPERTIES
        public bool                         PatrolOnSingleLayer { get => m_patrolOnSingleLayer; set => m_patrolOnSingleLayer = value; }
        public LabEnemyStates               CurrentState { get => m_currentState; set => m_currentState = value; }
        public Vector3                      PlayerSpottedPosition { get => m_playerSpottedPosition; set => m_playerSpottedPosition = value; }
        public int                          AlarmsActivated { get => m_alarmsActivated; set => m_alarmsActivated = value; }
        /// <summary>
        /// True only while at least one clue flag is set and its detection timer is still running.
        /// Once the timer ends and clears m_detectRoutine, the enemy may move again even if a flag
        /// stays set.
        /// </summary>
        public bool                         FoundSomething => (m_foundBody || m_foundPlayer || m_foundHideout) && m_detectRoutine != null;
        public LabAlarm                     AlarmToActivate => m_alarmToActivate;
        public bool                         LookingUp => m_lookingUp;
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// The flag blocks run in order and later ones overwrite earlier ones. For Guard|Patrol the
        /// state becomes Aware and the post is stored, then the Patrol block coin-flips
        /// m_patrolOnSingleLayer again and turns layer-evaluation skipping back on. Inspector and
        /// Wizard always end up on multi-layer patrol.
        /// </summary>
        public PatrolingEnemyUtilities(Character character) : base(character)
        {
            m_currentState = LabEnemyStates.Idle;

            m_lookingUp = true;

            // GUARD
            if ((character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Guard))
            {
                m_currentState = LabEnemyStates.Aware;
                m_initialPosition = m_character.transform.position;
                // Guards leave layer waypoint evaluation on, while patrols turn it off here and
                // switch it per stair in the patrol handlers.
                m_character.Stats.IgnoreLayerEvaluateWaypoints = false;
                m_patrolOnSingleLayer = false;
            }

            // PATROL
            if ((character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Patrol))
            {
                m_patrolOnSingleLayer = UtilityFunctions.CoinFlip();
                m_patrolUp = UtilityFunctions.CoinFlip();
                m_character.Stats.IgnoreLayerEvaluateWaypoints = true;
                m_character.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Normal);
                // Every layer change of a Patrol enemy runs SetNextPatrolTarget, so a new stair is
                // picked as soon as the enemy arrives on a floor.
                m_character.Stats.LayerChangedEvent.AddListener(SetNextPatrolTarget);

                // INSPECTOR
                if ((character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Inspector))
                {
                    // Inspectors always travel between layers, whatever the coin flip gave.
                    if(m_patrolOnSingleLayer)
                    {
                        m_patrolOnSingleLayer = false;
                    }

                    m_lookDownTime = UnityEngine.Random.Range(m_character.Stats.LookAwayStats.LookDownTime.x, m_character.Stats.LookAwayStats.LookDownTime.y);
                    m_lookUpTime = UnityEngine.Random.Range(m_character.Stats.LookAwayStats.LookUpTime.x, m_character.Stats.LookAwayStats.LookUpTime.y);
                    m_lookingUp = UtilityFunctions.CoinFlip();
                    // Turns facing into a view vector, with a negative x scale flipping it. For
                    // example, facing left with scale x = -1 gives left * -1, which is a
                    // right-pointing view.
                    m_character.Stats.ViewDirection = ((m_character.Stats.FacingDirection == FacingDirections.left ? Vector3.left : Vector3.right) * Mathf.Sign(m_character.transform.localScale.x));
                    // The starting eyes match the random starting phase, so a patrol that begins
                    // looking away shows LookAway at once.
                    m_character.Components.Animator.EnemyAnimator.SetEyes(m_lookingUp ? EnemyAnimator.EyeTypes.Normal : EnemyAnimator.EyeTypes.LookAway);
                }
            }

            // WIZARD
            if ((character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Wizard))
            {
                m_patrolOnSingleLayer = false;
                m_patrolUp = UtilityFunctions.CoinFlip();
            }
        }

        #endregion

        #region METHODS
        /// <summary>
        /// Runs once per frame. It sets up the patrol, picks a direction, copies the movement into
        /// the view direction, and tries an attack unless an attack animation is already playing.
        /// </summary>
        public override void HandleAI()
        {
            // Initialize for the first time
            if (!patrolSetup)
            {
                startPosition = m_character.transform.position;
                // The starting patrol side is right when the facing direction and the sign of the
                // scale agree. Facing left with scale x = -2 gives true, because the sprite is
                // mirrored.
                patrolRight = m_character.Stats.FacingDirection == FacingDirections.right && m_character.transform.localScale.x > 0 ||
                              m_character.Stats.FacingDirection == FacingDirections.left && m_character.transform.localScale.x < 0;
                patrolSetup = true;
            }

            HandleAIDirection();

            if (m_character.Stats.Direction != Vector2.zero)
            {
                direction = m_character.Stats.Direction;

                // While retreating backwards the movement points away from the player, so x is
                // flipped to keep the view, and with it the sight and attack casts, aimed at the
                // player.
                if (m_character.Components.Animator.GetAnimationBool("WalkingBackwards"))
                {
                    direction.x *= -1f;
                }

                m_character.Stats.ViewDirection = direction;
            }

            // Skipping attack logic during the "attack" state stops cooldowns and dash changes
            // from starting a new attack over a running one.
            if (!m_character.Components.Animator.IsAnimationState("attack"))
            {
                HandleAIAttack();
            }
        }
        /// <summary>
        /// Movement has a fixed priority: using an object, trap evaluation, queued waypoints,
        /// patrol, and only when none of these claims the frame, chasing the player. Each check
        /// returns true when it has set the direction.
        /// </summary>
        public override void HandleAIDirection()
        {
            // Checked only on the first call. An enemy that starts outside the lab hub stays on
            // base behaviour for its whole life, even if the room type changes later.
            if ((m_uglyCounter++) == 0 && GameManager.Instance.CurrentRoom.RoomType != RoomType.LabHUB)
            {
                m_normalEnemy = true;
                m_patrolOnSingleLayer = true;
            }

            if (m_normalEnemy)
            {
                base.HandleAIDirection();
                return;
            }
            // Detection runs before movement so that a clue found this frame can stop the enemy in
            // place.
            HandleDetectPlayer();

            if (FoundSomething)
            {
                // The enemy stands still while a detection timer runs, which shows the suspicious
                // pause before it reacts.
                m_character.Stats.Direction = Vector2.zero;
            }
            else if (!CheckUsingSomething() && !CheckEveluateWalkBehaviour() && !CheckWaypointBehaviour() && !HandlePatrolBehaviour())
            {
                HandleWalkToPlayer();
            }
        }
        /// <summary>
        /// Only the first matching type branch runs, in the order Guard, Patrol, Wizard. Each
        /// branch ticks its cooldowns every frame, even when it then returns early.
        /// </summary>
        public override void HandleAIAttack()
        {
            // GUARD
            if ((m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Guard))
            {
                m_attackCooldown -= Time.deltaTime;
                // Guards attack only in combat, not with a TrapAhead waypoint next, not while
                // Aware with the player hidden, and not during cooldown.
                if (!CombatManager.ContainsEnemy(m_character) ||
                    (m_character.Stats.Waypoints.Count > 0 && m_character.Stats.Waypoints.Peek().WaypointType == Waypoint.WaypointTypes.TrapAhead)
                    || m_currentState == LabEnemyStates.Aware && Player.CurrentPlayer.Stats.Hidden || m_attackCooldown > 0)
                {
                    return;
                }

                m_attackOffset = m_character.transform.position;
                // The cast starts at half the collider height so the 1x1 box sweeps through the
                // middle of the body and not along the feet.
                m_attackOffset.y += (m_character.Components.Collider.bounds.size.y / 2);

                // Sweeps a 1x1 box horizontally over AttackDistance in the sign of the view x,
                // hitting only the player layer.
                m_hit = Physics2D.BoxCastAll(m_attackOffset, Vector2.one, 0f, m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left, m_character.Stats.AttackDistance, m_character.Components.PlayerLayer);
                {
                    if (m_hit.Length != 0)
                    {
                        ExtDebug.DrawBoxCast2D(m_attackOffset, Vector2.one, 0f, m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left, m_character.Stats.AttackDistance, Color.cyan, m_character.Stats.MinimumAttackCooldown);
                        if (m_attackCooldown <= 0)
                        {
                            // The cooldown is the base minimum plus the weapon's own time. For
                            // example, 0.5 + 1.0 makes the next attack possible 1.5 seconds later.
                            m_attackCooldown = m_character.Stats.MinimumAttackCooldown + m_character.Stats.CurrentWeapon.CooldownTime;
                            m_character.Actions.Attack();
                        }
                    }
                }
            }
            // PATROL
            else if ((m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Patrol))
            {
                m_attackCooldown -= Time.deltaTime;
                // Patrols also need to be on the player's layer and must not be holding a weapon.
                // A held weapon goes to the drop routine, not into an attack.
                if (!CombatManager.ContainsEnemy(m_character) ||
                    (m_character.Stats.Waypoints.Count > 0 && m_character.Stats.Waypoints.Peek().WaypointType == Waypoint.WaypointTypes.TrapAhead)
                    || m_currentState == LabEnemyStates.Aware && Player.CurrentPlayer.Stats.Hidden || m_attackCooldown > 0 || m_character.Stats.CurrentLayer != LayerManager.CurrentPlayerLayer || m_character.Stats.HasWeapon)
                {
                    return;
                }

                // Dash window: the player is beyond melee reach but within StopDistance + 2
                // horizontally, and closer vertically than one collider height. With
                // AttackDistance 1 and StopDistance 3, a dash happens for horizontal gaps between
                // 1 and 5.
                if (Mathf.Abs(Player.CurrentPlayer.transform.position.x - m_character.transform.position.x) > m_character.Stats.AttackDistance && Mathf.Abs(Player.CurrentPlayer.transform.position.x - m_character.transform.position.x) < m_character.Stats.StopDistance + 2 &&
                    Mathf.Abs(Player.CurrentPlayer.transform.position.y - m_character.transform.position.y) < m_character.Components.Collider.bounds.size.y)
                {
                    if (!m_attackDash)
                    {
                        // On entering the dash, backward walking is cancelled and the enemy faces
                        // forward, so the doubled speed that follows isn't applied in reverse.
                        m_attackDash = true;
                        m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", false);
                        m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;
                    }

                    // The dash heads for the player, or for the next queued waypoint if there is
                    // one, so queued routes still win.
                    m_character.Components.EndOfLayerTargetPoint.position = Player.CurrentPlayer.transform.position;
                    if (m_character.Stats.Waypoints.Count > 0)
                    {
                        m_character.Components.EndOfLayerTargetPoint.position = m_character.Stats.Waypoints.Peek().transform.position;
                    }

                    if (m_character.Components.EndOfLayerTargetPoint.position.x < m_character.transform.position.x)
                    {
                        // Dash speed is twice normal. An upward component of 1 is added only when
                        // the target is higher than the enemy.
                        m_character.Stats.Direction = Vector2.left * 2f;
                    }
                    else
                    {
                        m_character.Stats.Direction = Vector2.right * 2f;
                    }
                    m_character.Stats.Direction += Vector2.up * (m_character.Components.EndOfLayerTargetPoint.position.y > m_character.transform.position.y ? 1f : 0f);

                    // No attack cast happens during a dash frame; the melee check resumes once the
                    // player is inside the dash window's lower bound.
                    return;
                }

                if (m_attackDash)
                {
                    m_attackDash = false;
                }

                m_attackOffset = m_character.transform.position;
                m_attackOffset.y += (m_character.Components.Collider.bounds.size.y / 2);

                m_hit = Physics2D.BoxCastAll(m_attackOffset, Vector2.one, 0f, m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left, m_character.Stats.AttackDistance, m_character.Components.PlayerLayer);
                if (m_hit.Length != 0)
                {
                    ExtDebug.DrawBoxCast2D(m_attackOffset, Vector2.one, 0f, m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left, m_character.Stats.AttackDistance, Color.cyan, m_character.Stats.MinimumAttackCooldown);
                    if (m_attackCooldown <= 0)
                    {
                        m_attackCooldown = m_character.Stats.MinimumAttackCooldown + m_character.Stats.CurrentWeapon.CooldownTime;
                        m_character.Actions.Attack();
                        // The hit ends the dash so that FollowPlayerBehaviour can steer again on
                        // the next frame.
                        m_attackDash = false;
                    }
                }
            }
            // WIZARD
            else if((m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Wizard))
            {
                m_attackCooldown -= Time.deltaTime;
                // Wizards keep separate melee and ranged cooldowns and go on to the checks while
                // either one is ready.
                m_rangeCooldown -= Time.deltaTime;

                if (!CombatManager.ContainsEnemy(m_character) ||
                    (m_character.Stats.Waypoints.Count > 0 && m_character.Stats.Waypoints.Peek().WaypointType == Waypoint.WaypointTypes.TrapAhead)
                    || m_currentState == LabEnemyStates.Aware && Player.CurrentPlayer.Stats.Hidden || (m_rangeCooldown > 0 && m_attackCooldown > 0))
                {
                    return;
                }

                m_attackOffset = m_character.transform.position;
                m_attackOffset.y += (m_character.Components.Collider.bounds.size.y / 2);

                m_hit = Physics2D.BoxCastAll(m_attackOffset, Vector2.one, 0f, m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left, m_character.Stats.AttackDistance, m_character.Components.PlayerLayer);

                // Melee is preferred when its cooldown is ready and the player is in reach;
                // otherwise a ready ranged cooldown lets the wizard cast a spell at longer range.
                if (m_attackCooldown <= 0 && m_hit.Length != 0)
                {
                    ExtDebug.DrawBoxCast2D(m_attackOffset, Vector2.one, 0f, m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left, m_character.Stats.AttackDistance, Color.cyan, m_character.Stats.MinimumAttackCooldown);
                    if (m_attackCooldown <= 0)
                    {
                        m_character.Actions.Look();

                        m_attackCooldown = m_character.Stats.MinimumAttackCooldown + m_character.Stats.CurrentWeapon.CooldownTime;
                        m_character.Actions.Attack();
                    }
                }
                else if(m_rangeCooldown <= 0)
                {
                    // Reuses the body-middle offset but sweeps over the full detection range for
                    // the ranged attack.
                    m_hit = Physics2D.BoxCastAll(m_attackOffset, Vector2.one, 0f, m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left, m_character.Stats.PlayerDetectionRangeLength, m_character.Components.PlayerLayer);

                    if (m_hit.Length != 0)
                    {
                        m_character.Actions.Look();

                        // The spell is picked by weight from SpellItemList for each cast.
                        m_character.Stats.SpellItem = WeightedElement<PickupItem>.GetRandomElement(m_character.Stats.SpellItemList);

                        // m_attackDash here blocks FollowPlayerBehaviour, so the wizard stands
                        // still while casting. The ranged cooldown is a fixed 3 seconds.
                        m_attackDash = true;
                        m_character.Stats.Direction = Vector2.zero;
                        m_rangeCooldown = 3f;
                        // Aims at the first hit collider's position raised by 0.9, roughly at body
                        // height and not the feet.
                        m_character.Stats.RangeTargetPosition = m_hit[0].collider.transform.position + Vector3.up * .9f;

                        m_character.Components.Animator.SetAnimatorParameter("RangedAttack", true);
                    }
                }
                else if(!m_character.Components.Animator.IsAnimationState("attack_01") && !m_character.Components.Animator.GetAnimationBool("RangedAttack"))
                {
                    m_attackDash = false;
                }
            }
        }
        /// <summary>
        /// Returns the carryable item just in front of the enemy, or null. The box sits at the
        /// collider edge on the side of Stats.Direction.x; because Mathf.Sign(0) is 1, a standing
        /// enemy checks its right side. A cast distance of 0 makes it an overlap test at that spot.
        /// </summary>
        public PickupItem CheckForItem()
        {
            PickupItem item = null;

            Vector2 origin = m_character.transform.position;
            origin.x += Mathf.Sign(m_character.Stats.Direction.x) * m_character.Components.Collider.bounds.size.x / 2f;
            origin.y += (m_character.Components.Collider.bounds.size.y / 2);
            RaycastHit2D ray = Physics2D.BoxCast(origin, m_wallCheckBoxSize, 0f, direction, 0f, m_character.Components.PickUpLayer);

            if (ray)
            {
                // The PickupItem is read from the hit collider's rigidbody object, not from the
                // collider itself.
                item = ray.collider.attachedRigidbody.GetComponent<PickupItem>();
            }

            return item;
        }
        /// <summary>
        /// Called on the player's room changes; the three checks are independent. A non-scene door
        /// back into this enemy's room cancels a pending follow, a raging enemy starts following
        /// the player into another lab room, and a hidden wizard is released when the player enters
        /// its room.
        /// </summary>
        public void OnPlayerChangeRoom(Door door)
        {
            // Player switched rooms while enemy watned to follow, don't wait use the door now
            if(m_changeRoomRoutine != null && door.LoadSceneName == Village.VillageManager.LoadScene.None && door.TargetRoom == m_character.Components.CurrentRoom)
            {
                // The follow coroutine froze all rigidbody axes, so stopping it early must restore
                // rotation-only freezing or the enemy would stay fixed in place.
                m_character.StopCoroutine(m_changeRoomRoutine);
             m_character.Components.Rigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;
            }

            // Wait for the player till he leaves the room
            if(m_currentState == LabEnemyStates.Rage && door.LoadSceneName == Village.VillageManager.LoadScene.None && door.TargetRoom != m_character.Components.CurrentRoom && IsLabRoom(door.TargetRoom.RoomType))
            {
                // Only raging enemies follow, and only through doors that don't load a scene and
                // that lead to a lab room type.
                m_changeRoomRoutine = m_character.StartCoroutine(WaitForRoomChange(door));
            }

            if (door.LoadSceneName == Village.VillageManager.LoadScene.None && door.TargetRoom == m_character.Components.CurrentRoom && m_patrolingInRoom)
            {
                // Clearing the flag lets detection run again at once. The wizard's hide coroutine
                // still restores its visuals and physics when its own timer ends.
                m_patrolingInRoom = false;
            }
        }
        /// <summary>
        /// Runs every frame before movement. It checks in turn for dead bodies or other enemies
        /// just ahead, the player's layer and range, hiding spots, and finally the sight cast.
        /// Early returns clear m_deactivatePlayerCheck so the sight cast can resume later.
        /// </summary>
        private void HandleDetectPlayer()
        {
            // If the player doesn't exist his detection is not needed
            if (Player.CurrentPlayer == null || (m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Inspector) && !m_lookingUp || m_patrolingInRoom)
            {
                m_deactivatePlayerCheck = false;
                return;
            }

            // Detected player by enemy view range
            RaycastHit2D detectPlayerHit;

            // Dead body detection
            m_deadBodiesHit = Physics2D.BoxCast((Vector2)m_character.Components.PickupCollider.bounds.center + Vector2.right * m_character.Components.PickupCollider.bounds.size.x * 0.8f * Mathf.Sign(m_character.Stats.ViewDirection.x), m_character.Components.PickupCollider.bounds.size - (Vector3.right * m_character.Components.PickupCollider.bounds.size.x / 2),
                                                    0f, Mathf.Sign(m_character.Stats.ViewDirection.x) > 0 ? Vector2.right : Vector2.left, 0, m_character.Components.EnemyLayer);
            ExtDebug.DrawBoxCast2D((Vector2)m_character.Components.PickupCollider.bounds.center + Vector2.right * m_character.Components.PickupCollider.bounds.size.x * 0.8f * Mathf.Sign(m_character.Stats.ViewDirection.x), m_character.Components.PickupCollider.bounds.size - (Vector3.right * m_character.Components.PickupCollider.bounds.size.x / 2),
                                  0f, Mathf.Sign(m_character.Stats.ViewDirection.x) > 0 ? Vector2.right : Vector2.left, 0f, Color.grey, 1 / 100f);

            // A collider left "Untagged" on the enemy layer counts as a dead body. Only Patrol
            // enemies react to one.
            if (m_deadBodiesHit && m_deadBodiesHit.collider.CompareTag("Untagged") && (m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Patrol))
            {
                // If an alarm got activated while a patrol enemy is checking do nothing and walk to player
                if (m_alarmToActivate == null || m_alarmToActivate.LabAlarmState != LabAlarm.LabAlarmStates.TurnOn)
                {
                    if (m_currentState != LabEnemyStates.Rage)
                    {
                        DebugX.Log($"hit on dead body found something already {m_foundBody}", DebugX.Team.Braretra);
                        // Only the first body sighting counts until m_foundBody is cleared.
                        if (!m_foundBody)
                        {
                            m_foundBody = true;

                            // If a player or hideout check is already running, the body confirms
                            // it: the state escalates at once and the running timer is cancelled
                            // so its action doesn't fire again.
                            if(m_foundPlayer || m_foundHideout)
                            {
                                // Order matters in this if when changing anything please test if the dead body detection and player detection still works parallel
                                if (m_currentState == LabEnemyStates.Idle)
                                {
                                    m_character.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
                                    m_currentState = LabEnemyStates.Aware;
                                }
                                else if (m_currentState == LabEnemyStates.Aware && m_character.Stats.WalkBehaviour != WalkBehaviours.MoveToPlayer)
                                {
                                    m_currentState = LabEnemyStates.Rage;
                                }

                                m_character.Components.Animator.ActivateAlertBool();
                                m_character.StopCoroutine(m_detectRoutine);
                                m_detectRoutine = null;
                            }
                            else
                            {
                                // With no other clue, the enemy looks at the body's position for 1
                                // second before escalating.
                                m_playerSpottedPosition = m_deadBodiesHit.collider.transform.position;
                                m_detectRoutine = m_character.StartCoroutine(WaitForDetection(() =>
                                {
                                    if (m_currentState == LabEnemyStates.Idle)
                                    {
                                        m_character.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
                                        m_currentState = LabEnemyStates.Aware;
                                    }
                                    else if (m_currentState == LabEnemyStates.Aware && m_character.Stats.WalkBehaviour != WalkBehaviours.MoveToPlayer)
                                    {
                                        m_currentState = LabEnemyStates.Rage;
                                    }

                                    m_character.Components.Animator.ActivateAlertBool();
                                }, 1f));
                            }
                        }
                    }
                }
            }
            // Monter found another enemy (Wanst or Monster)
            else if (m_currentState != LabEnemyStates.Idle && m_character.Stats.WalkBehaviour == WalkBehaviours.MoveToPlayer && m_deadBodiesHit && m_character.Components.PickupCollider != m_deadBodiesHit.collider
                     && m_deadBodiesHit.collider.CompareTag("Enemy") && m_deadBodiesHit.collider.TryGetComponent<PatrolingEnemy>(out PatrolingEnemy enemy))
            {
                // Enemy found doesn't need to follow player or has been on alarm duty too long or is a guard or doesn't look up or already has a target alert state
                if ((enemy.Utilities as PatrolingEnemyUtilities).AlarmsActivated > 0 || enemy.Stats.WalkBehaviour == WalkBehaviours.MoveToPlayer || enemy.PatrolEnemyType.HasFlag(PatrolEnemyTypes.Guard)
                    || !(enemy.Utilities as PatrolingEnemyUtilities).LookingUp)
                {
                    return;
                }

                DebugX.Log($"{m_character}({m_character.transform.position}) found {enemy}({enemy.transform.position}) with collider {m_deadBodiesHit.collider}", DebugX.Team.Braretra);
                // The recruit gets this enemy's spotted position and becomes Aware and chasing,
                // while the recruiter shows scared eyes.
                enemy.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
                (enemy.Utilities as PatrolingEnemyUtilities).PlayerSpottedPosition = m_playerSpottedPosition;
                (enemy.Utilities as PatrolingEnemyUtilities).CurrentState = LabEnemyStates.Aware;
                m_character.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Scared);
            }

            // Player is not in the same layer
            if (LayerManager.CurrentPlayerLayer != m_character.Stats.CurrentLayer || Mathf.Abs(Player.CurrentPlayer.transform.position.x - m_character.transform.position.x) > m_character.Stats.PlayerDetectionRangeLength)
            {
                if (m_foundPlayer)
                {
                    ExtDebug.DrawBoxCast2D((Vector2)m_character.Components.Collider.bounds.center, m_character.Components.Collider.bounds.size, 0f, Mathf.Sign(m_character.Stats.ViewDirection.x) > 0 ? Vector2.right : Vector2.left, m_character.Stats.PlayerDetectionRangeLength, Color.green, 1f);

                    m_foundPlayer = false;
                    m_character.Components.Animator.EnemyAnimator.SetEyes(m_character.Components.Animator.EnemyAnimator.PreviousEyes);
                    m_character.StopCoroutine(m_detectRoutine);
                    m_detectRoutine = null;
                }
                m_deactivatePlayerCheck = false;
                return;
            }

            // Player hid so disable player check
            if (Player.CurrentPlayer.Stats.Hidden && m_character.Stats.WalkBehaviour != WalkBehaviours.MoveToPlayer)
            {
                detectPlayerHit = Physics2D.BoxCast((Vector2)m_character.Components.PickupCollider.bounds.center + Vector2.right * m_character.Components.PickupCollider.bounds.size.x * 0.9f * Mathf.Sign(m_character.Stats.ViewDirection.x), m_character.Components.PickupCollider.bounds.size / 2,
                                         0f, Mathf.Sign(m_character.Stats.ViewDirection.x) > 0 ? Vector2.right : Vector2.left, 0.1f, m_character.Components.HideOutLayer | m_character.Components.PlayerLayer);

                HideOut hideOut;
                if (detectPlayerHit && detectPlayerHit.collider.CompareTag("HideOut") && detectPlayerHit.collider.TryGetComponent<HideOut>(out hideOut))
                {
                    // Inside hideout check if player is even inside
                    if (hideOut.PlayerHiddenHere && m_detectRoutine == null && m_lastCheckedHideout != hideOut)
                    {
                        m_foundHideout = true;
                        m_lastCheckedHideout = hideOut;

                        m_detectRoutine = m_character.StartCoroutine(WaitForDetection(() =>
                        {
                            m_foundHideout = false;
                            m_character.Components.Animator.EnemyAnimator.SetEyes(m_character.Components.Animator.EnemyAnimator.PreviousEyes);
                        }, 3f));
                    }
                }
                // Outside hideout check if player is behind a non player item the hid behind (like a box)
                else if(detectPlayerHit && detectPlayerHit.collider.CompareTag("Player") && Player.CurrentPlayer.Stats.HiddenBehindItem && Player.CurrentPlayer.transform.position != m_lastCheckdedPosition)
                {
                    m_foundHideout = true;
                    m_lastCheckdedPosition = Player.CurrentPlayer.transform.position;

                    m_detectRoutine = m_character.StartCoroutine(WaitForDetection(() =>
                    {
                        m_foundHideout = false;
                        m_character.Components.Animator.EnemyAnimator.SetEyes(m_character.Components.Animator.EnemyAnimator.PreviousEyes);
                    }, 3f));
                }
            }

            // Stop detecting the player while the player hides
            if (Player.CurrentPlayer.Stats.Hidden || m_foundPlayer && m_detectRoutine == null)
            {
                if (m_foundPlayer)
                {
                    ExtDebug.DrawBoxCast2D((Vector2)m_character.Components.Collider.bounds.center, m_character.Components.Collider.bounds.size, 0f, Mathf.Sign(m_character.Stats.ViewDirection.x) > 0 ? Vector2.right : Vector2.left, m_character.Stats.PlayerDetectionRangeLength, Color.green, 1f);

                    m_foundPlayer = false;
                    m_character.Components.Animator.EnemyAnimator.SetEyes(m_character.Components.Animator.EnemyAnimator.PreviousEyes);
                    m_character.StopCoroutine(m_detectRoutine);
                    m_detectRoutine = null;
                }
                m_deactivatePlayerCheck = false;
                return;
            }

            // Stop checking if player is unimportant because found (if sees other enemy or dead body), already raging or is monster
            if (m_deactivatePlayerCheck || m_currentState == LabEnemyStates.Rage || Player.CurrentPlayer.CharacterName == LocaDatabase.Characters.Monster)
            {
                return;
            }

            // Detect the player
            ExtDebug.DrawBoxCast2D((Vector2)m_character.Components.Collider.bounds.center, m_character.Components.Collider.bounds.size, 0f, Mathf.Sign(m_character.Stats.ViewDirection.x) > 0 ? Vector2.right : Vector2.left, m_character.Stats.PlayerDetectionRangeLength, Color.white, 1 / 100f);
            // Only the first collider along the full-body sweep counts, on DetectionMask. A sight
            // blocker or any non-player layer in front means the player isn't seen.
            detectPlayerHit = Physics2D.BoxCast((Vector2)m_character.Components.Collider.bounds.center, m_character.Components.Collider.bounds.size, 0f, Mathf.Sign(m_character.Stats.ViewDirection.x) > 0 ? Vector2.right : Vector2.left, m_character.Stats.PlayerDetectionRangeLength, m_character.Components.DetectionMask);
            
            // Found something hides view
            if (detectPlayerHit && !detectPlayerHit.collider.CompareTag("SightBlocker") && UtilityFunctions.LayerInMask(m_character.Components.PlayerLayer, detectPlayerHit.collider.gameObject.layer))
            {
                ExtDebug.DrawBoxCast2D((Vector2)m_character.Components.Collider.bounds.center, m_character.Components.Collider.bounds.size, 0f, Mathf.Sign(m_character.Stats.ViewDirection.x) > 0 ? Vector2.right : Vector2.left, m_character.Stats.PlayerDetectionRangeLength, Color.red, 1f);
                // Blocks further sight casts until an early return clears the flag. This keeps one
                // sighting from restarting the timer on every frame.
                m_deactivatePlayerCheck = true;

                if (!m_foundPlayer)
                {
                    // If an alarm got activated while a patrol enemy is checking do nothing and walk to player
                    if (m_alarmToActivate == null || m_alarmToActivate.LabAlarmState != LabAlarm.LabAlarmStates.TurnOn)
                    {
                        DebugX.LogError($"found player {m_alarmToActivate != null} && {m_alarmToActivate?.LabAlarmState}", DebugX.Team.Braretra);
                        m_foundPlayer = true;
                        m_playerSpottedPosition = Player.CurrentPlayer.transform.position;

                        // A player seen during a body or hideout check is escalated at once, and
                        // the older timer is stopped.
                        if (m_foundBody || m_foundHideout)
                        {
                            OnPlayerDetected();

                            if (m_detectRoutine != null)
                            {
                                m_character.StopCoroutine(m_detectRoutine);
                                m_detectRoutine = null;
                            }
                        }
                        else
                        {
                            // A fresh sighting escalates after a 0.5 second suspicious pause,
                            // unless the player leaves the sight cast first.
                            m_detectRoutine = m_character.StartCoroutine(WaitForDetection(() => OnPlayerDetected(), .5f));
                        }
                    }
                }

                // If an enemy found the player do not start the detection process to turn on the alarm while he is already crawling towards the alarm
                if (m_alarmToActivate != null && m_alarmToActivate.LabAlarmState == LabAlarm.LabAlarmStates.TurnOn)
                {
                    DebugX.LogError($"detected player again (while going to alarm) {(m_character.Stats.WalkBehaviour == WalkBehaviours.MoveToPlayer)} && {!CombatManager.ContainsEnemy(m_character)} && {m_alarmToActivate != null && m_alarmToActivate.LabAlarmState == LabAlarm.LabAlarmStates.TurnOn}, layer {m_character.Stats.CurrentLayer}/{m_alarmToActivate.LayerInLab}", DebugX.Team.Braretra);
                    return;
                }
            }
            // Lost player
            else if (m_foundPlayer)
            {
                // Leaving the sight cast before the timer ends cancels it, so the escalation never
                // happens.
                ExtDebug.DrawBoxCast2D((Vector2)m_character.Components.Collider.bounds.center, m_character.Components.Collider.bounds.size, 0f, Mathf.Sign(m_character.Stats.ViewDirection.x) > 0 ? Vector2.right : Vector2.left, m_character.Stats.PlayerDetectionRangeLength, Color.green, 1f);

                m_foundPlayer = false;
                m_character.Components.Animator.EnemyAnimator.SetEyes(m_character.Components.Animator.EnemyAnimator.PreviousEyes);
                m_character.StopCoroutine(m_detectRoutine);
                m_detectRoutine = null;
            }
        }
        /// <summary>
        /// Raises alertness by one step per call: Idle becomes Aware and Aware becomes Rage, while
        /// Rage stays. It also sets the enemy to chase and refreshes the spotted position.
        /// </summary>
        private void OnPlayerDetected()
        {
            #region OREDER_MATTERS
            // Order matters in this if when changing anything please test if the dead body and enemy detection detection and player detection still works parallel
            m_character.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
            m_playerSpottedPosition = Player.CurrentPlayer.transform.position;
            // Clearing m_foundPlayer after escalation lets a later sighting start a new timer and
            // raise the state again.
            m_foundPlayer = false;
            if (m_currentState == LabEnemyStates.Idle)
            {
                m_currentState = LabEnemyStates.Aware;
            }
            else if (m_currentState == LabEnemyStates.Aware)
            {
                m_currentState = LabEnemyStates.Rage;

                // If this enemy is on alarm duty remove it from alarm duty
                if ((m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Patrol))
                {
                    // A patrol that starts raging while its alarm is on redirects that alarm's
                    // guard to the spotted position. Clearing HasMovementTarget makes the guard
                    // plan a new route.
                    if (m_alarmToActivate != null && m_alarmToActivate.LabAlarmState == LabAlarm.LabAlarmStates.TurnOn)
                    {
                        (m_alarmToActivate.GuardInstance.Utilities as PatrolingEnemyUtilities).PatrolOnSingleLayer = false;
                        m_alarmToActivate.GuardInstance.Components.EndOfLayerTargetPoint.position = m_playerSpottedPosition;
                        m_alarmToActivate.GuardInstance.Stats.CurrentTarget = m_alarmToActivate.GuardInstance.Components.EndOfLayerTargetPoint;
                        m_alarmToActivate.GuardInstance.Stats.HasMovementTarget = false;
                    }
                }
            }
            #endregion

            // Only a patrol enemy without an alarm, in the lab hub, shows the scared alert.
            if ((m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Patrol) && m_alarmToActivate == null && GameManager.Instance.CurrentRoom.RoomType == RoomType.LabHUB)
            {
                m_character.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Scared);
                m_character.Components.Animator.ActivateAlertBool();
            }
        }
        /// <summary>
        /// While an object is in use the enemy keeps using it, unless its trap exists and is
        /// inactive, in which case the object is marked exhausted. It returns true so nothing else
        /// moves the enemy that frame.
        /// </summary>
        private bool CheckUsingSomething()
        {
            // Start lever event
            if (m_character.Stats.WalkBehaviour == WalkBehaviours.UsingSomething)
            {
                if (m_character.Stats.UsingSomething.Trap == null)
                {
                    m_character.Stats.UsingSomething.Using();
                }
                else if (m_character.Stats.UsingSomething.Trap.Active)
                {
                    m_character.Stats.UsingSomething.Using();
                }
                else
                {
                    m_character.Stats.UsingSomething.Exhausted();
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// Handles standing on a trap. If the enemy isn't facing the player and is inside the Wanst
        /// character's detection range, it drops its waypoints and joins combat. A trap with
        /// WalkNow releases it, an unfinished trap keeps it still, and a missing trap reverts it to
        /// patrol.
        /// </summary>
        private bool CheckEveluateWalkBehaviour()
        {
            // End standing on trap or facing the player
            if (m_character.Stats.WalkBehaviour == WalkBehaviours.Evaluate)
            {
                // Trap event
                if (Player.VonWansts[0] != null && !IsFacingPlayer(true)
                    && Player.VonWansts[0].CharacterName == LocaDatabase.Characters.Wanst && Player.VonWansts[0].Components.DetectionRange.IsObjectInRange(m_character.gameObject))
                {
                    // stop
                    m_character.Stats.ClearWaypoints();
                    // Add to combat phase
                    CombatManager.AddEnemy(m_character, false);
                }
                // Idle chatting event
                else if (m_character.Components.CurrentTrap != null && m_character.Components.CurrentTrap.WalkNow)
                {
                    // Released enemies join combat if they are in range and not already fighting;
                    // otherwise they return to their previous behaviour. In both cases the trap's
                    // enter waypoint command then runs.
                    if (Player.VonWansts[0].CharacterName == LocaDatabase.Characters.Wanst && Player.VonWansts[0].Components.DetectionRange.IsObjectInRange(m_character.gameObject)
                        && !CombatManager.ContainsEnemy(m_character))
                    {
                        CombatManager.AddEnemy(m_character, false);
                    }
                    else
                    {
                        m_character.Stats.WalkBehaviour = m_character.Stats.LastBehaviour;
                    }
                    m_character.Stats.TrapEnterWaypoint.DoWaypointCommand(m_character);
                }
                else if (m_character.Components.CurrentTrap != null)
                {
                    m_character.Stats.Direction = Vector2.zero;
                }
                else
                {
                    DebugX.LogError("The trap you are trying to access is not set in the editor", DebugX.Team.All);
                    m_character.Stats.WalkBehaviour = WalkBehaviours.Patrol;
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// Follows the queued waypoints whenever any exist, ahead of patrol. It faces forward,
        /// handles items on the way, and steers toward the front waypoint.
        /// </summary>
        private bool CheckWaypointBehaviour()
        {
            if(m_character.Stats.Waypoints.Count > 0)
            {
                m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", false);
                m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;
                // Pickup items
                if (!m_character.Stats.HasWeapon && LayerAhead(m_character.Components.PickUpLayer))
                {
                    PickupItem item = CheckForItem();

                    // Guards smash carryable items with an attack and keep running, while other
                    // types pick them up.
                    if (item != null && item.CompareTag("MonsterCanCarry"))
                    {
                        if ((m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Guard))
                        {
                            // DONT STOP RUNNING PICKUP these items
                            m_character.Actions.Attack();
                        }
                        else
                        {
                            m_character.Actions.PickUp(item);
                        }
                    }
                }

                // targetPosition is refreshed only when the front waypoint changes, so the 2 unit
                // overshoot below is applied just once per waypoint.
                if (nextWaypoint != m_character.Stats.Waypoints.Peek())
                {
                    nextWaypoint = m_character.Stats.Waypoints.Peek();
                    targetPosition = nextWaypoint.transform.position;
                }

                // Specific layer is wanted to do walking commands
                if (!nextWaypoint.IgnoreLayer && nextWaypoint.Layer != m_character.Stats.CurrentLayer)
                {
                    // Next waypoint is one layer upper
                    if (nextWaypoint.Layer < m_character.Stats.CurrentLayer)
                    {
                        FindNextLayerDirection(true);
                    }
                    // Next waypoint is one layer lower
                    else
                    {
                        FindNextLayerDirection(false);
                    }

                }
                // Walking to the same layer
                else
                {
                    // Walk a few steps further special command right at the door
                    if (nextWaypoint.ActivateOnExit && targetPosition.x == nextWaypoint.transform.position.x)
                    {
                        if (targetPosition.x < m_character.transform.position.x)
                        {
                            targetPosition.x -= 2f;
                        }
                        else
                        {
                            targetPosition.x += 2f;
                        }
                    }

                    direction = targetPosition.x < m_character.transform.position.x ? Vector2.left : Vector2.right;
                    // Adds an upward component of 1 only when the target is above the enemy.
                    direction.y = (m_character.transform.position.y >= targetPosition.y ? 0 : 1);

                    m_character.Stats.Direction = direction;
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// Handles the Patrol walk behaviour and always claims the frame while it is active. Guard
        /// and Wizard handlers come first; the rest is either stair-to-stair travel or wall-to-wall
        /// bouncing, followed by the inspector gaze pause.
        /// </summary>
        private bool HandlePatrolBehaviour()
        {
            if (m_character.Stats.WalkBehaviour == WalkBehaviours.Patrol)
            {
                m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", false);
                m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;

                // Guard walks all the time so this is first priority
                if(HandleGuardPatrol())
                {
                    return true;
                }

                if(HandleWizardPatrol())
                {
                    return true;
                }
                
                // Patrol walks in and out of rooms randomly so this comes before walking in the same layer
                if (!m_patrolOnSingleLayer)
                {
                    // Guarantee that a target exists
                    if (m_nextStair.UpperTarget == null)
                    {
                        SetNextPatrolTarget();
                    }

                    // No need to pick up items if the monster has one or is part of alarm fun
                    if (!m_character.Stats.HasWeapon && LayerAhead(m_character.Components.PickUpLayer))
                    {
                        PickupItem item = CheckForItem();

                        if (item != null && item.CompareTag("MonsterCanCarry"))
                        {
                            m_character.Actions.PickUp(item);
                        }
                    }

                    // Drop the chest
                    if (m_character.Stats.HasWeapon)
                    {
                        // While holding a weapon the enemy does nothing else until the drop
                        // routine finishes. The handle check keeps more drops from being queued.
                        if (m_dropChestRoutine == null)
                        {
                            m_dropChestRoutine = m_character.StartCoroutine(WaitForDrop());
                        }

                        return true;
                    }

                    // allows the enemy to pass the stairs not to get stuck
                    if (Mathf.Abs((m_patrolUp ? m_nextStair.LowerTarget.position.x : m_nextStair.UpperTarget.position.x) - m_character.transform.position.x) < 2.7f
                        && m_character.Stats.IgnoreLayerEvaluateWaypoints)
                    {
                        m_character.Stats.CurrentTarget = m_patrolUp ? m_nextStair.UpperTarget : m_nextStair.LowerTarget;
                        m_character.Stats.IgnoreLayerEvaluateWaypoints = false;
                    }
                    // After the stop to pass the stair, the door behaviour will be resetted
                    else if (m_setNewTarget && !m_character.Stats.IgnoreLayerEvaluateWaypoints)
                    {
                        m_character.Stats.IgnoreLayerEvaluateWaypoints = true;
                        m_setNewTarget = false;
                    }

                    // sensing when the monster is stuck between two walls
                    if (m_jitterCount <= 10 || m_walkAwayCount-- <= 0)
                    {
                        if ((m_patrolUp ? m_nextStair.LowerTarget.position.x : m_nextStair.UpperTarget.position.x) < m_character.transform.position.x)
                        {
                            m_character.Stats.Direction = Vector2.left;
                        }
                        else
                        {
                            m_character.Stats.Direction = Vector2.right;
                        }

                        if (LastDirection != m_character.Stats.Direction)
                        {
                            // A flip is found by comparing with LastDirection; both counters rise
                            // together, so the walk-away length equals the flip streak.
                            m_jitterCount++;
                            m_walkAwayCount++;
                        }
                        else
                        {
                            m_jitterCount = 0;
                            m_walkAwayCount = 0;
                        }
                    }
                }
                // Patrol only in one layer
                else
                {
                    // catch undone stuff from other patrol behaviour (guard behaviour)
                    if (m_character.Stats.IgnoreLayerEvaluateWaypoints)
                    {
                        m_character.Stats.IgnoreLayerEvaluateWaypoints = false;
                        SetNextEndOfLayerTargetPoint();
                    }

                    // Drop the chest
                    if(m_character.Stats.HasWeapon)
                    {
                        if(m_dropChestRoutine == null)
                        {
                            m_dropChestRoutine = m_character.StartCoroutine(WaitForDrop());
                        }

                        return true;
                    }
                    
                    // Guard cannot leave layer, but enemy can, like the first example
                    if (patrolRight)
                    {
                        // initial
                        if(m_character.transform.position.x > m_character.Components.EndOfLayerTargetPoint.position.x)
                        {
                            SetNextEndOfLayerTargetPoint();
                        }

                        // Hitting a wall reverses the side and looks up the opposite wall as the
                        // new target.
                        if (!WallAhead())
                        {
                            m_character.Stats.Direction = Vector2.right;
                        }
                        else
                        {
                            patrolRight = false;
                            m_character.Stats.Direction = Vector2.left;
                            SetNextEndOfLayerTargetPoint();
                        }
                    }
                    else
                    {
                        // initial
                        if (m_character.transform.position.x < m_character.Components.EndOfLayerTargetPoint.position.x)
                        {
                            SetNextEndOfLayerTargetPoint();
                        }

                        if (!WallAhead())
                        {
                            m_character.Stats.Direction = Vector2.left;
                        }
                        else
                        {
                            patrolRight = true;
                            m_character.Stats.Direction = Vector2.right;
                            SetNextEndOfLayerTargetPoint();
                        }
                    }
                }

                // The result is ignored; when the inspector is in a non-walking phase it sets
                // Direction to zero, which overrides the direction chosen above for this frame.
                HandleInspectorPatrol();
                
                return true;
            }

            return false;
        }
        /// <summary>
        /// Casts from 1 unit above the enemy's feet toward the patrol side on the wall layer with
        /// no length limit, and places EndOfLayerTargetPoint at the hit. Unparenting keeps that
        /// point fixed in the world while the enemy moves.
        /// </summary>
        private void SetNextEndOfLayerTargetPoint()
        {
            RaycastHit2D hit = Physics2D.Raycast(m_character.transform.position + Vector3.up, patrolRight ? Vector2.right : Vector2.left, float.MaxValue, m_character.Components.WallLayer);
            m_character.Components.EndOfLayerTargetPoint.position = hit.point;
            m_character.Components.EndOfLayerTargetPoint.SetParent(null);
            m_character.Stats.CurrentTarget = m_character.Components.EndOfLayerTargetPoint;
        }
        /// <summary>
        /// Claims the frame for every wizard. In multi-layer mode it walks from door to door and
        /// hides for a while at each one; while hidden it stands still; in single-layer mode it
        /// bounces between walls like the other types.
        /// </summary>
        private bool HandleWizardPatrol()
        {
            // WIZARD WALKING
            if ((m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Wizard))
            {
                if (!m_patrolOnSingleLayer && !m_patrolingInRoom)
                {
                    if (!m_character.Stats.HasWeapon && LayerAhead(m_character.Components.PickUpLayer))
                    {
                        PickupItem item = CheckForItem();

                        if (item != null && item.CompareTag("MonsterCanCarry"))
                        {
                            m_character.Actions.PickUp(item);
                        }
                    }

                    // Drop the chest
                    if (m_character.Stats.HasWeapon)
                    {
                        if (m_dropChestRoutine == null)
                        {
                            m_dropChestRoutine = m_character.StartCoroutine(WaitForDrop());
                        }

                        return true;
                    }

                    // First time walking to a position or new position needs to be set
                    if (m_character.Stats.HasMovementTarget)
                    {
                        if (m_character.Stats.TargetLayer != m_character.Stats.CurrentLayer)
                        {
                            // Walking to the upper layer
                            if (m_character.Stats.TargetLayer > m_character.Stats.CurrentLayer)
                            {
                                FindNextLayerDirection(false, m_nextTarget);
                            }
                            // Walking to the lower layer
                            else
                            {
                                FindNextLayerDirection(true, m_nextTarget);
                            }
                        }
                        else
                        {
                            if (m_character.transform.position.x < m_character.Stats.TargetPosition)
                            {
                                m_character.Stats.Direction = Vector2.right;
                            }
                            else
                            {
                                m_character.Stats.Direction = Vector2.left;
                            }
                        }


                        // Arrival needs a 0.1 unit match on the target layer. Clearing
                        // HasMovementTarget means the hide coroutine starts only once per door.
                        if (Mathf.Abs(m_character.transform.position.x - m_character.Stats.TargetPosition) <= .1f && m_character.Stats.TargetLayer == m_character.Stats.CurrentLayer)
                        {
                            m_character.Stats.CurrentTarget = null;
                            m_character.Stats.HasMovementTarget = false;
                            m_character.Stats.Direction = Vector2.zero;

                            // Walk in the direction for a bit then hide
                            m_character.StartCoroutine(WizardInRoomBehaviour());
                        }
                    }
                    else
                    {
                        // Get a random room target
                        SetNextTargetInRoom();
                        // SetNextTargetInRoom has just added the chosen door, so Last() is that
                        // door and its OwnLayer is the layer to reach.
                        m_character.Stats.CurrentTarget = m_nextTarget;
                        m_character.Actions.MoveTo(m_character.Stats.CurrentTarget.position.x, m_lastDoors.Last().OwnLayer, WalkBehaviours.Patrol);
                    }
                }
                // Walk back into a room
                else if(m_patrolingInRoom)
                {
                    m_character.Stats.Direction = Vector2.zero;
                }
                // Patrol only in one layer
                else
                {
                    // catch undone stuff from other patrol behaviour (guard behaviour)
                    if (m_character.Stats.IgnoreLayerEvaluateWaypoints)
                    {
                        m_character.Stats.IgnoreLayerEvaluateWaypoints = false;
                        SetNextEndOfLayerTargetPoint();
                    }

                    // Drop the chest
                    if (m_character.Stats.HasWeapon)
                    {
                        if (m_dropChestRoutine == null)
                        {
                            m_dropChestRoutine = m_character.StartCoroutine(WaitForDrop());
                        }

                        return true;
                    }

                    // Guard cannot leave layer, but enemy can, like the first example
                    if (patrolRight)
                    {
                        // initial

                        if (m_character.transform.position.x > m_character.Components.EndOfLayerTargetPoint.position.x)
                        {
                            SetNextEndOfLayerTargetPoint();
                        }

                        if (!WallAhead())
                        {
                            m_character.Stats.Direction = Vector2.right;
                        }
                        else
                        {
                            patrolRight = false;
                            m_character.Stats.Direction = Vector2.left;
                            SetNextEndOfLayerTargetPoint();
                        }
                    }
                    else
                    {
                        // initial
                        if (m_character.transform.position.x < m_character.Components.EndOfLayerTargetPoint.position.x)
                        {
                            SetNextEndOfLayerTargetPoint();
                        }

                        if (!WallAhead())
                        {
                            m_character.Stats.Direction = Vector2.left;
                        }
                        else
                        {
                            patrolRight = true;
                            m_character.Stats.Direction = Vector2.right;
                            SetNextEndOfLayerTargetPoint();
                        }
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Claims the frame for every guard. It smashes carryable items in the way, then bounces on
        /// one layer, patrols stairs when also flagged Patrol, or runs the wander cycle around its
        /// post.
        /// </summary>
        private bool HandleGuardPatrol()
        {
            if ((m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Guard))
            {
                // Pickup items while patroling
                if (LayerAhead(m_character.Components.PickUpLayer))
                {
                    PickupItem item = CheckForItem();

                    // Smashing an item uses the attack cooldown, so item hits and player hits
                    // share one timer.
                    if (item != null && item.CompareTag("MonsterCanCarry") && m_attackCooldown <= 0)
                    {
                        m_attackCooldown = m_character.Stats.MinimumAttackCooldown + m_character.Stats.CurrentWeapon.CooldownTime;
                        m_character.Actions.Attack();
                    }
                }

                if(m_patrolOnSingleLayer)
                {
                    // catch undone stuff from other patrol behaviour (guard behaviour)
                    if (m_character.Stats.IgnoreLayerEvaluateWaypoints)
                    {
                        m_character.Stats.IgnoreLayerEvaluateWaypoints = false;
                        SetNextEndOfLayerTargetPoint();
                    }

                    // Guard cannot leave layer, but enemy can, like the first example
                    if (patrolRight)
                    {
                        // initial
                        if (m_character.transform.position.x > m_character.Components.EndOfLayerTargetPoint.position.x)
                        {
                            SetNextEndOfLayerTargetPoint();
                        }

                        if (!WallAhead())
                        {
                            m_character.Stats.Direction = Vector2.right;
                        }
                        else
                        {
                            patrolRight = false;
                            m_character.Stats.Direction = Vector2.left;
                            SetNextEndOfLayerTargetPoint();
                        }
                    }
                    else
                    {
                        // initial
                        if (m_character.transform.position.x < m_character.Components.EndOfLayerTargetPoint.position.x)
                        {
                            SetNextEndOfLayerTargetPoint();
                        }

                        if (!WallAhead())
                        {
                            m_character.Stats.Direction = Vector2.left;
                        }
                        else
                        {
                            patrolRight = true;
                            m_character.Stats.Direction = Vector2.right;
                            SetNextEndOfLayerTargetPoint();
                        }
                    }

                    return true;
                }
                // Walking no one layer patrol
                else if((m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Patrol))
                {
                    if (m_nextStair.UpperTarget == null)
                    {
                        SetNextPatrolTarget();
                    }

                    // allows the enemy to pass the stairs not to get stuck
                    if (Mathf.Abs((m_patrolUp ? m_nextStair.LowerTarget.position.x : m_nextStair.UpperTarget.position.x) - m_character.transform.position.x) < 4f
                        && m_character.Stats.IgnoreLayerEvaluateWaypoints)
                    {
                        m_character.Stats.CurrentTarget = m_patrolUp ? m_nextStair.UpperTarget : m_nextStair.LowerTarget;
                        m_character.Stats.IgnoreLayerEvaluateWaypoints = false;
                    }
                    // After the stop to pass the stair, the door behaviour will be resetted
                    else if (m_setNewTarget && !m_character.Stats.IgnoreLayerEvaluateWaypoints)
                    {
                        m_character.Stats.IgnoreLayerEvaluateWaypoints = true;
                        m_setNewTarget = false;
                    }

                    if ((m_patrolUp ? m_nextStair.LowerTarget.position.x : m_nextStair.UpperTarget.position.x) < m_character.transform.position.x)
                    {
                        m_character.Stats.Direction = Vector2.left;
                    }
                    else
                    {
                        m_character.Stats.Direction = Vector2.right;
                    }
                }

                // Guard|Patrol enemies never use the wander cycle below.
                if ((m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Patrol))
                {
                    return true;
                }

                // First time walking to a position or new position needs to be set
                if (m_character.Stats.HasMovementTarget)
                {
                    if (m_character.Stats.TargetLayer != m_character.Stats.CurrentLayer)
                    {
                        // Walking to the upper layer
                        if (m_character.Stats.TargetLayer > m_character.Stats.CurrentLayer)
                        {
                            FindNextLayerDirection(false, m_nextTarget);
                        }
                        // Walking to the lower layer
                        else
                        {
                            FindNextLayerDirection(true, m_nextTarget);
                        }
                    }
                    else
                    {
                        if (m_character.transform.position.x < m_character.Stats.TargetPosition)
                        {
                            m_character.Stats.Direction = Vector2.right;
                        }
                        else
                        {
                            m_character.Stats.Direction = Vector2.left;
                        }
                    }


                    // Arrival within StopDistance on the target layer clears the target, which
                    // makes the cycle choose its next step on the following frame.
                    if (Mathf.Abs(m_character.transform.position.x - m_character.Stats.TargetPosition) <= m_character.Stats.StopDistance && m_character.Stats.TargetLayer == m_character.Stats.CurrentLayer)
                    {
                        m_character.Stats.CurrentTarget = null;
                        m_character.Stats.HasMovementTarget = false;
                        m_character.Stats.Direction = Vector2.zero;
                    }
                }
                // Move to a random position
                else
                {
                    if (m_character.Stats.CurrentTarget == null)
                    {
                        // Runs only when there is no target. For example, after combat resets the
                        // count to 0: step 1 picks a wall, step 2 the opposite wall, step 3 the
                        // post, and step 4 switches to single-layer patrol.
                        switch (++m_targetCount)
                        {
                            // go and check your post
                            case 1:
                                // Sign(0) is 1, so a guard with no horizontal direction goes left
                                // first; otherwise it goes to the wall opposite its last movement.
                                patrolRight = Mathf.Sign(direction.x) < 0;
                                SetNextEndOfLayerTargetPoint();
                                break;
                            // go round a bit
                            case 2:
                                // get from left to right or otherwise
                                patrolRight = !patrolRight;
                                m_character.Stats.Direction = patrolRight ? Vector2.right : Vector2.left;
                                SetNextEndOfLayerTargetPoint();
                                break;
                            // go back to your post and do guard things
                            case 3:
                                // This will place the enemy status back to guard
                                m_character.Components.EndOfLayerTargetPoint.position = m_initialPosition;
                                m_character.Stats.CurrentTarget = m_character.Components.EndOfLayerTargetPoint;
                                break;
                            default:
                                m_patrolOnSingleLayer = true;
                                m_character.Stats.IgnoreLayerEvaluateWaypoints = true;
                                break;
                        }
                    }

                    // From step 4 on no MoveTo is issued, and the single-layer branch takes over
                    // on the next frame.
                    if (m_targetCount < 4)
                    {
                        m_nextTarget = m_character.Stats.CurrentTarget;
                        m_character.Actions.MoveTo(m_character.Stats.CurrentTarget.position.x, LayerManager.GetOwnLayerWithPosition(m_character.Stats.CurrentTarget.gameObject), WalkBehaviours.Patrol);
                    }
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// Switches between looking up and looking away on the two timers. It returns true and
        /// stops the enemy during the phase in which walking isn't allowed: with LookUpWhileWalk
        /// set and times of 3 and 2, it walks for 3 seconds and stands for 2.
        /// </summary>
        private bool HandleInspectorPatrol()
        {
            if ((m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Inspector))
            {
                if (m_lookingUp)
                {
                    m_currentTime += Time.deltaTime;

                    if (m_currentTime >= m_lookUpTime)
                    {
                        m_character.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.LookAway);
                        m_lookingUp = false;
                        m_currentTime = 0;
                    }
                }
                else
                {
                    m_currentTime += Time.deltaTime;

                    if (m_currentTime >= m_lookDownTime)
                    {
                        m_character.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Normal);
                        m_lookingUp = true;
                        m_currentTime = 0;
                    }
                }

                if ((m_character.Stats.LookAwayStats.LookUpWhileWalk && m_lookingUp) || (!m_character.Stats.LookAwayStats.LookUpWhileWalk && !m_lookingUp))
                {
                    return false;
                }

                m_character.Stats.Direction = Vector2.zero;

                return true;
            }

            return false;
        }
        /// <summary>
        /// Runs when nothing else claimed the frame. Guards and wizards chase directly, while
        /// patrols in the lab hub first try to reach and switch on an alarm, and otherwise chase.
        /// </summary>
        private void HandleWalkToPlayer()
        {
            // GUARD WALKING TO PLAYER
            if (HandleGuardMoveToPlayer())
            {
                return;
            }
            // WIZARD WALKING TO PLAYER
            else if (HandleWizardMoveToPlayer())
            {
                return;
            }
            else
            {
                // PATROL changing layers on the fly
                if (GameManager.Instance.CurrentRoom.RoomType == RoomType.LabHUB && m_currentState != LabEnemyStates.Rage && m_alarmsActivated == 0 && RoomGenerator.Instance.GetCurrentLabManager().GetClosestOffAlarm(m_character.transform.position, out m_alarmToActivate))
                {
                    m_alarmsActivated++;
                    m_character.Stats.CurrentTarget = m_alarmToActivate.transform;
                    m_character.Stats.IgnoreLayerEvaluateWaypoints = false;
                    CombatManager.RemoveEnemy(m_character);
                    m_character.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Scared);
                }


                if (!m_character.Stats.HasWeapon && LayerAhead(m_character.Components.PickUpLayer))
                {
                    PickupItem item = CheckForItem();

                    if (item != null && item.CompareTag("MonsterCanCarry"))
                    {
                        m_character.Actions.PickUp(item);
                    }
                }

                // Drop the chest
                if (m_character.Stats.HasWeapon)
                {
                    if (m_dropChestRoutine == null)
                    {
                        m_dropChestRoutine = m_character.StartCoroutine(WaitForDrop());
                    }

                    return;
                }

                // Walking to alarm
                if (m_alarmToActivate != null && !CombatManager.ContainsEnemy(m_character))
                {
                    #region LAB_ALARM_WALK
                    if (m_alarmToActivate.LabAlarmState != LabAlarm.LabAlarmStates.TurnOn)
                    {
                        // Need to use stairs
                        if (m_alarmToActivate.LayerInLab != m_character.Stats.CurrentLayer)
                        {
                            // Walking upstairs needed, will increase stairs every time if not valid anymore, BUG could happen if stair valid check doesn't work the layer switcher
                            if (m_alarmToActivate.LayerInLab < m_character.Stats.CurrentLayer)
                            {
                                // On the way, the current stair is checked again and replaced by
                                // the closest other stair when it is no longer better placed than
                                // the player's. If none is found the old stair is kept.
                                if (!IsNextStairViable(true))
                                {
                                    LabStair temp = m_nextStair;
                                    m_ignored.Clear();
                                    m_ignored.Add(m_nextStair);
                                    if (!RoomGenerator.Instance.GetCurrentLabManager().GetClosestStair(m_character.transform.position, m_character.Stats.CurrentLayer, true, out m_nextStair, m_ignored))
                                    {
                                        m_nextStair = temp;
                                    }
                                    else
                                    {
                                        m_character.Stats.CurrentTarget = m_nextStair.LowerTarget;
                                        _nextLayerDirection = m_nextStair.LowerTarget.position.x < m_character.transform.position.x ? Vector2.left : Vector2.right;
                                    }
                                }


                                FindNextLayerDirection(true, m_alarmToActivate.transform);
                            }
                            // Walking downstairs needed, will increase stairs every time if not valid anymore, BUG could happen if stair valid check doesn't work the layer switcher
                            else
                            {
                                if (!IsNextStairViable(false))
                                {
                                    LabStair temp = m_nextStair;
                                    m_ignored.Clear();
                                    m_ignored.Add(m_nextStair);
                                    if (!RoomGenerator.Instance.GetCurrentLabManager().GetClosestStair(m_character.transform.position, m_character.Stats.CurrentLayer, false, out m_nextStair, m_ignored))
                                    {
                                        m_nextStair = temp;
                                    }
                                    else
                                    {
                                        m_character.Stats.CurrentTarget = m_nextStair.UpperTarget;
                                        _nextLayerDirection = m_nextStair.UpperTarget.position.x < m_character.transform.position.x ? Vector2.left : Vector2.right;
                                    }
                                }

                                FindNextLayerDirection(false, m_alarmToActivate.transform);
                            }

                            direction = m_character.Stats.Direction;
                            // Adds an upward component only when the alarm is above the enemy.
                            direction.y = (m_character.transform.position.y >= m_alarmToActivate.transform.position.y ? 0 : 1);

                            m_character.Stats.Direction = direction;
                        }
                        // Walking to alarm in same layer
                        else
                        { 
                            if (m_character.Stats.CurrentTarget != m_alarmToActivate.transform)
                            {
                                m_character.Stats.CurrentTarget = m_alarmToActivate.transform;
                            }


                            if (m_alarmToActivate.transform.position.x < m_character.transform.position.x)
                            {
                                m_character.Stats.Direction = Vector2.left;
                            }
                            else
                            {
                                m_character.Stats.Direction = Vector2.right;
                            }

                            // Within StopDistance of the alarm on its layer the enemy stops and
                            // switches the alarm on at the spotted position, then drops its
                            // target.
                            if (Mathf.Abs(m_alarmToActivate.transform.position.x - m_character.transform.position.x) <= m_character.Stats.StopDistance)
                            {
                                m_character.Stats.Direction = Vector2.zero;
                                m_alarmToActivate.TurnOnAlarm(m_playerSpottedPosition);
                                m_character.Stats.CurrentTarget = null;
                            }
                        }

                        return;
                    }
                    else
                    {
                        // If the player can't be detected anymore but the alarm is already on, go back to Patroling and on alarm fun.
                        if (!m_alarmToActivate.PlayerInRange() && m_currentState != LabEnemyStates.Rage)
                        {
                            m_patrolOnSingleLayer = true;
                            m_character.Stats.WalkBehaviour = WalkBehaviours.Patrol;
                            m_character.Stats.IgnoreLayerEvaluateWaypoints = true;
                            m_character.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Big);

                            return;
                        }
                        // If the alarm is on and the player is in range, raege.
                        else
                        {
                            CombatManager.AddEnemy(m_character, false, false);
                            m_character.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Angry);
                            m_character.Stats.CurrentTarget = null;
                            m_currentState = LabEnemyStates.Rage;
                        }
                    }
                    #endregion

                    return;
                }
                else if (m_alarmsActivated == 0 && m_alarmToActivate == null && !CombatManager.ContainsEnemy(m_character) && GameManager.Instance.CurrentRoom.RoomType == RoomType.LabHUB && m_character.Stats.CurrentLayer != LayerManager.CurrentPlayerLayer)
                {
                    m_alarmToActivate = RoomGenerator.Instance.GetCurrentLabManager().GetClosestAlarm(m_character.transform.position);
                    m_patrolOnSingleLayer = true;
                    m_character.Stats.WalkBehaviour = WalkBehaviours.Patrol;
                    m_character.Stats.IgnoreLayerEvaluateWaypoints = true;
                    m_character.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Big);

                    return;
                }
                // PATROL normal walk to player
                else
                {
                    FollowPlayerBehaviour();
                }
            }
        }
        /// <summary>
        /// Wizards chase directly and smash carryable items in the way, sharing the attack
        /// cooldown.
        /// </summary>
        private bool HandleWizardMoveToPlayer()
        {
            if ((m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Wizard))
            {
                // Pickup items while patroling
                if (LayerAhead(m_character.Components.PickUpLayer))
                {
                    PickupItem item = CheckForItem();

                    if (item != null && item.CompareTag("MonsterCanCarry") && m_attackCooldown <= 0)
                    {
                        m_attackCooldown = m_character.Stats.MinimumAttackCooldown + m_character.Stats.CurrentWeapon.CooldownTime;
                        m_character.Actions.Attack();
                    }
                }

                FollowPlayerBehaviour();
            }
            else
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Guards chase directly and smash carryable items in the way, sharing the attack cooldown.
        /// </summary>
        private bool HandleGuardMoveToPlayer()
        {
            if ((m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Guard))
            {
                // Pickup while attacking
                if (LayerAhead(m_character.Components.PickUpLayer))
                {
                    PickupItem item = CheckForItem();

                    if (item != null && item.CompareTag("MonsterCanCarry") && m_attackCooldown <= 0)
                    {
                        m_attackCooldown = m_character.Stats.MinimumAttackCooldown + m_character.Stats.CurrentWeapon.CooldownTime;
                        m_character.Actions.Attack();
                    }
                }

                FollowPlayerBehaviour();
            }
            else
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Chases the player: on first use it joins combat and starts raging, on another layer it
        /// steers through stairs, and on the same layer it keeps a distance band. With StopDistance
        /// 3 and RetreatDistance 1 it approaches past 3 units, holds between 2 and 3, and backs
        /// away under 2.
        /// </summary>
        private void FollowPlayerBehaviour()
        {
            // Do not walk while doing a dash attack, because setting the direction and walking backwards will swap next frame
            if (m_attackDash)
            {
                return;
            }

            if (!CombatManager.ContainsEnemy(m_character))
            {
                // Resetting the wander counter means a guard restarts its cycle from step 1 once
                // it leaves combat.
                m_targetCount = 0;
                CombatManager.AddEnemy(m_character, false);
                m_currentState = LabEnemyStates.Rage;
                m_character.Stats.CurrentTarget = null;
                m_character.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Angry);
            }

            m_character.Stats.IgnoreLayerEvaluateWaypoints = false;

            if (LayerManager.LayersReady && LayerManager.CurrentPlayerLayer != m_character.Stats.CurrentLayer)
            {
                m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", false);
                m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;
                // A smaller player layer index means the player is on a higher floor.
                if (LayerManager.CurrentPlayerLayer < m_character.Stats.CurrentLayer)
                {
                    FindNextLayerDirection(true, Player.CurrentPlayer.transform);
                }
                else
                {
                    FindNextLayerDirection(false, Player.CurrentPlayer.transform);
                }

                direction = m_character.Stats.Direction;
                direction.y = (m_character.transform.position.y >= Player.VonWansts[0].transform.position.y ? 0 : 1);

                m_character.Stats.Direction = direction;
            }
            else
            {
                if (Player.VonWansts[0] != null)
                {
                    m_character.Stats.CurrentTarget = null;

                    if (Player.VonWansts[0].transform.position.x < m_character.transform.position.x)
                    {
                        m_character.Stats.Direction = Vector2.left;
                    }
                    else
                    {
                        m_character.Stats.Direction = Vector2.right;
                    }

                    if (Mathf.Abs(Player.VonWansts[0].transform.position.x - m_character.transform.position.x) <= m_character.Stats.StopDistance && IsGrounded())
                    {
                        m_character.Stats.Direction = Vector2.zero;

                        // Inside the hold band the enemy only nudges toward the player while it is
                        // not facing them, which turns it around without closing the gap.
                        if (Mathf.Abs(Player.VonWansts[0].transform.position.x - m_character.transform.position.x) >= (m_character.Stats.StopDistance - m_character.Stats.RetreatDistance) && !IsFacingPlayer(true))
                        {
                            if (Player.VonWansts[0].transform.position.x < m_character.transform.position.x)
                            {
                                m_character.Stats.Direction = Vector2.left;
                            }
                            else
                            {
                                m_character.Stats.Direction = Vector2.right;
                            }
                        }
                    }

                    if (Mathf.Abs(Player.VonWansts[0].transform.position.x - m_character.transform.position.x) < (m_character.Stats.StopDistance - m_character.Stats.RetreatDistance) && IsGrounded())
                    {
                        // Backing away keeps the face toward the player: the walking-backwards
                        // flag and the reversed facing make the sprite and view point at the
                        // player while the movement points away.
                        m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", true);
                        m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection == FacingDirections.right ? FacingDirections.left : FacingDirections.right;

                        if (Player.VonWansts[0].transform.position.x < m_character.transform.position.x)
                        {
                            m_character.Stats.Direction = Vector2.right;
                        }
                        else
                        {
                            m_character.Stats.Direction = Vector2.left;
                        }
                    }
                    else
                    {
                        if (m_character.Stats.Direction != Vector2.zero)
                        {
                            m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", false);
                            m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// For alarm runners after the player is seen again: keeps the current stair if it still
        /// beats the player to it, otherwise searches for another, and starts raging when no stair
        /// is better placed. Enemies in combat or without a switched-on alarm are skipped.
        /// </summary>
        public void DetectedPlayerWhileAlarmTarget()
        {
            // Need to change only alamg fun enemies not enemies that saw the player
            if (m_character.Stats.WalkBehaviour == WalkBehaviours.MoveToPlayer && !CombatManager.ContainsEnemy(m_character) && m_alarmToActivate != null && m_alarmToActivate.LabAlarmState == LabAlarm.LabAlarmStates.TurnOn)
            {
                if (m_alarmToActivate.LayerInLab != m_character.Stats.CurrentLayer)
                {
                    // Got to a layer where it is checked if the next stair is viable (close to the player)
                    bool up = m_alarmToActivate.LayerInLab < m_character.Stats.CurrentLayer;

                    // Future viable stair exists return
                    if (IsNextStairViable(up))
                    {
                        return;
                    }

                    m_ignored.Clear();
                    m_ignored.Add(m_nextStair);
                    if (!RoomGenerator.Instance.GetCurrentLabManager().GetClosestStair(m_character.transform.position, m_character.Stats.CurrentLayer, up, out m_nextStair, m_ignored))
                    {
                        // If no stair exists in the first direction, viability is tested in the
                        // other direction.
                        up = !up;
                    }

                    if (!IsNextStairViable(up))
                    {
                        m_currentState = LabEnemyStates.Rage;
                        CombatManager.AddEnemy(m_character, false, false);
                        m_character.Stats.CurrentTarget = null;
                        m_character.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Angry);
                    }
                }
                // Remaining on the same layer and checking for next best stair close to the player
                else
                {
                    // On the alarm's layer the stair direction comes from the current stair: if
                    // its LowerLayer is this layer, it leads up.
                    bool up = m_nextStair.LowerLayer == m_character.Stats.CurrentLayer;


                    m_ignored.Clear();
                    m_ignored.Add(m_nextStair);
                    if (!IsNextStairViable(up))
                    {
                        if (!RoomGenerator.Instance.GetCurrentLabManager().GetClosestStair(m_character.transform.position, m_character.Stats.CurrentLayer, up, out m_nextStair, m_ignored))
                        {
                            up = !up;
                        }

                        if (!IsNextStairViable(up))
                        {
                            m_currentState = LabEnemyStates.Rage;
                            CombatManager.AddEnemy(m_character, false, false);
                            m_character.Stats.CurrentTarget = null;
                            m_character.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Angry);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// True when the enemy should keep using m_nextStair. On another layer, a stair that
        /// doesn't land on the player's layer is always viable; otherwise the enemy must be closer
        /// to its entrance than the player. Example: enemy at x = 2, player at x = 8, entrance at x
        /// = 4 gives 2 &lt; 4, so it is viable.
        /// </summary>
        private bool IsNextStairViable(bool up)
        {
            if (m_character.Stats.CurrentLayer != LayerManager.CurrentPlayerLayer)
            {
                // Is going up
                if (m_character.Stats.CurrentLayer < LayerManager.CurrentPlayerLayer)
                {
                    // First part is if the next stair lower layer is the same layer as the player, second is yes, but is in a better position
                    return (LayerManager.CurrentPlayerLayer != m_nextStair.LowerLayer || Mathf.Abs(m_character.transform.position.x - m_nextStair.LowerTarget.position.x) < Mathf.Abs(Player.CurrentPlayer.transform.position.x - m_nextStair.LowerTarget.position.x));
                }
                // Is going down
                else
                {
                    // First part is if the next stair lower position is a layer before the layer of the player, second is yes is in a better position
                    return (LayerManager.CurrentPlayerLayer != m_nextStair.LowerLayer - 1 || Mathf.Abs(m_character.transform.position.x - m_nextStair.UpperTarget.position.x) < Mathf.Abs(Player.CurrentPlayer.transform.position.x - m_nextStair.UpperTarget.position.x));
                }
            }

            // Both character and player are on the same level
            return (Mathf.Abs(m_character.transform.position.x - (up ? m_nextStair.LowerTarget.position.x : m_nextStair.UpperTarget.position.x)) < Mathf.Abs(Player.CurrentPlayer.transform.position.x - (up ? m_nextStair.LowerTarget.position.x : m_nextStair.UpperTarget.position.x)));
        }
        /// <summary>
        /// Chooses the next stair for multi-layer patrol, run on every layer change and when no
        /// stair is set. Alarm runners and non-patrol behaviours are left untouched.
        /// </summary>
        private void SetNextPatrolTarget()
        {
            // Walking to alarm does not pick a patrol target
            if (m_character.Stats.WalkBehaviour == WalkBehaviours.MoveToPlayer && !CombatManager.ContainsEnemy(m_character) && (m_character as PatrolingEnemy).PatrolEnemyType.HasFlag(PatrolEnemyTypes.Patrol))
            {
                return;
            }
            // Normal patroling
            else if (m_character.Stats.WalkBehaviour == WalkBehaviours.Patrol)
            {
                // With a PatrolLayerRange of, say, 2, once two up-stairs are remembered and none
                // starts here, the patrol turns downward; the same rule applies going down.
                if (m_character.Stats.PatrolLayerRange != 0)
                {
                    // Found enough stairs for traversing on your level change the direction
                    if (m_patrolUp && m_stairsUp.Count >= m_character.Stats.PatrolLayerRange && !m_stairsUp.Any(a => a.LowerLayer == m_character.Stats.CurrentLayer))
                    {
                        m_patrolUp = false;
                    }
                    else if (!m_patrolUp && m_stairsDown.Count >= m_character.Stats.PatrolLayerRange && !m_stairsDown.Any(a => a.LowerLayer == m_character.Stats.CurrentLayer + 1))
                    {
                        m_patrolUp = true;
                    }
                }

                // Ad hoc fix if player stops at stairs and monster is two floors above the current layer set the direction by default upwards
                if (m_character.Stats.CurrentLayer == 0 && m_patrolUp)
                {
                    m_patrolUp = false;
                }
                else if (m_character.Stats.CurrentLayer == RoomGenerator.Instance.GetCurrentLabManager().NumberOfFloors - 1 && !m_patrolUp)
                {
                    m_patrolUp = true;
                }

                // A new stair is needed when nothing is remembered in this direction, or when no
                // remembered stair starts from this floor (unless the floor is the end in that
                // direction).
                if ((m_patrolUp && m_stairsUp.Count == 0) || (!m_patrolUp && m_stairsDown.Count == 0) || ((!m_stairsUp.Any(s => s.LowerLayer == m_character.Stats.CurrentLayer) && m_patrolUp && m_character.Stats.CurrentLayer > 0)
                            || (!m_stairsDown.Any(s => s.LowerLayer == m_character.Stats.CurrentLayer + 1) && !m_patrolUp && m_character.Stats.CurrentLayer < RoomGenerator.Instance.GetCurrentLabManager().NumberOfFloors - 1)))
                {
                    // The opposite direction's memory is passed as the exclusion list. When the
                    // search fails, the returned stair is still used if it is at most one layer
                    // away; otherwise the enemy falls back to single-layer patrol.
                    if (!RoomGenerator.Instance.GetCurrentLabManager().GetRandomStair(m_character.Stats.CurrentLayer, m_patrolUp, out m_nextStair, m_patrolUp ? m_stairsDown : m_stairsUp))
                    {
                        DebugX.LogError($"No stair found in up {m_patrolUp} direction, going to {(Mathf.Abs(m_nextStair.LowerLayer - m_character.Stats.CurrentLayer) > 1 ? "do a single layer patrol" : m_nextStair.UpperTarget.GetComponentInParent<LevelElement>().gameObject.name)} instead", DebugX.Team.All);
                        // No stair found in this direction walk to the one stair instead
                        if (Mathf.Abs(m_nextStair.LowerLayer - m_character.Stats.CurrentLayer) <= 1)
                        {
                            m_character.Stats.CurrentTarget = m_patrolUp ? m_nextStair.UpperTarget : m_nextStair.LowerTarget;
                            m_character.Stats.IgnoreLayerEvaluateWaypoints = true;
                        }
                        // Last option found no stair, stay in layer (shouldn't happen if the rest of the stair generation works well)
                        else
                        {
                            m_patrolOnSingleLayer = true;
                            SetNextEndOfLayerTargetPoint();
                        }
                    }

                    // Newly found stairs are remembered so later visits to this floor reuse them.
                    if (m_patrolUp && !m_stairsUp.Contains(m_nextStair))
                    {
                        m_stairsUp.Add(m_nextStair);
                    }
                    else if (!m_patrolUp && !m_stairsDown.Contains(m_nextStair))
                    {
                        m_stairsDown.Add(m_nextStair);
                    }
                }
                else
                {
                    if (m_patrolUp)
                    {
                        // The remembered stair leaving this floor in the current direction is
                        // reused.
                        m_nextStair = m_stairsUp.First(s => s.LowerLayer == m_character.Stats.CurrentLayer);
                    }
                    else
                    {
                        m_nextStair = m_stairsDown.First(s => s.LowerLayer == m_character.Stats.CurrentLayer + 1);
                    }
                }

                // Going up targets the bottom entrance (LowerTarget) and going down the top one
                // (UpperTarget); the opposite end becomes the target once the enemy reaches the
                // stair.
                m_character.Stats.CurrentTarget = m_patrolUp ? m_nextStair.LowerTarget : m_nextStair.UpperTarget;

                // tried to go to single layer patrol but didn't work set back to multilayer
                if (!m_patrolOnSingleLayer)
                {
                    m_character.Stats.IgnoreLayerEvaluateWaypoints = false;
                }

                // Arms the one-time re-enabling of layer-evaluation skipping after this stair is
                // passed.
                m_setNewTarget = true;
            }
        }
        /// <summary>
        /// Picks a door on the current layer in the patrol direction, skipping recent doors. When
        /// the search fails the direction flips for later, but the returned door is still used. The
        /// history is trimmed after a third entry, so it always ends with the last two doors.
        /// </summary>
        private void SetNextTargetInRoom()
        {
            Door door;

            if(!RoomGenerator.Instance.GetCurrentLabManager().GetDoorInDirection(m_character.Stats.CurrentLayer, m_patrolUp, out door, m_lastDoors))
            {
                m_patrolUp = !m_patrolUp;
            }

            m_nextTarget = door.transform;
            m_lastDoors.Add(door);

            if(m_lastDoors.Count == 3)
            {
                m_lastDoors.RemoveAt(0);
            }
        }
        /// <summary>
        /// Hides the wizard for 10 seconds by disabling its animator object, collider and physics
        /// simulation, then restores all three. m_patrolingInRoom stays true in between.
        /// </summary>
        private IEnumerator WizardInRoomBehaviour()
        {
            m_patrolingInRoom = true;

            m_character.Components.Animator.gameObject.SetActive(false);
            m_character.Components.Collider.enabled = false;
            m_character.Components.Rigidbody.simulated = false;

            yield return new WaitForSeconds(10f);

            m_character.Components.Animator.gameObject.SetActive(true);
            m_character.Components.Collider.enabled = true;
            m_character.Components.Rigidbody.simulated = true;

            m_patrolingInRoom = false;
        }
        /// <summary>
        /// Simulates following the player through a door without walking there. The enemy is
        /// unparented and frozen, waits a delay, then is teleported into the target room at the
        /// target door's layer.
        /// </summary>
        private IEnumerator WaitForRoomChange(Door door)
        {
            // Unparent
            m_character.transform.SetParent(null);
            // Adjust physics
            m_character.Components.Rigidbody.constraints = RigidbodyConstraints2D.FreezeAll;

            // Delay = walking time to the door plus 20 seconds per layer between them. A distance
            // of 12 at speed 4, going from layer 2 to a door on layer 0, gives 3 + 40 = 43
            // seconds.
            float time = Vector2.Distance(m_character.transform.position, door.transform.position) / m_character.Stats.MovementSpeed + 20 * Mathf.Abs((float)m_character.Stats.CurrentLayer - (float)door.OwnLayer);
            DebugX.LogError($"{m_character.name} will follow the player to {door.TargetRoom} in {time} seconds", DebugX.Team.Braretra);
            // Wait for this time
            yield return new WaitForSeconds(time);
            // Teleport to destination
            m_character.transform.position = door.TargetPosition;
            // Set in room
            m_character.transform.SetParent(door.TargetRoom.transform);
            m_character.Components.CurrentRoom = door.TargetRoom;
            // Adjust physics
            m_character.Components.Rigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;
            // Reset layer
            m_character.Stats.CurrentLayer = door.TargetDoor.OwnLayer;

            // If player didn't just come into the mansion through the main door leave patrol again
            if(Player.CurrentPlayer.Stats.HiddenInHideout || Player.CurrentPlayer.Stats.HiddenBehindItem)
            {
                m_patrolOnSingleLayer = true;
                CombatManager.RemoveEnemy(m_character);
                m_character.Stats.WalkBehaviour = WalkBehaviours.Patrol;
                m_currentState = LabEnemyStates.Aware;
                m_character.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Normal);
                SetNextEndOfLayerTargetPoint();

            }

            m_changeRoomRoutine = null;
        }
        /// <summary>
        /// Drops the held item in about half a second: a 0.25 s stop, one frame stepping opposite
        /// to the last direction, another 0.25 s stop, then unequipping. Clearing the handle at the
        /// end allows the next drop.
        /// </summary>
        private IEnumerator WaitForDrop()
        {
            m_character.Stats.Direction = Vector2.zero;
            yield return new WaitForSeconds(0.25f);
            m_character.Stats.Direction = m_character.Utilities.LastDirection.x < 0 ? Vector2.right : Vector2.left;
            yield return null;
            m_character.Stats.Direction = Vector2.zero;
            yield return new WaitForSeconds(0.25f);
            m_character.Actions.EquipWeapon(null);
            m_dropChestRoutine = null;
        }
        /// <summary>
        /// Shows suspicious eyes and waits until more than detectTime seconds have passed, then
        /// runs the action and clears m_detectRoutine, which also ends FoundSomething. A stopped
        /// routine runs neither step, so callers null the handle themselves.
        /// </summary>
        private IEnumerator WaitForDetection(Action detectAction, float detectTime)
        {
            m_character.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Suspicious);
            float elapsed = 0;
            while(elapsed <= detectTime)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }

            detectAction?.Invoke();
            m_detectRoutine = null;
        }
        /// <summary>
        /// True when the type has any of the four lab flags set; used to limit room following to
        /// lab rooms.
        /// </summary>
        internal static bool IsLabRoom(RoomType type)
        {
            return type.HasFlag(RoomType.LabHUB) || type.HasFlag(RoomType.LabKey) || type.HasFlag(RoomType.LabRegular) || type.HasFlag(RoomType.LabExit);
        }
        #endregion
    }
}

/*
 * Marks a spot in a level where an enemy, a companion or the player reacts by stopping, turning,
 * jumping, attacking, teleporting, waiting or choosing a route around a trap. Start must run
 * first, because it fills the tag list and layer mask that both trigger handlers use to filter
 * colliders. For a non-player character, OnTriggerEnter2D pushes waypoints onto the character's
 * waypoint stack through AddWaypoints and then runs WaypointAction or DoWaypointCommand directly.
 * WaypointAction branches on WaypointType and pops this waypoint when it is on top;
 * DoWaypointCommand performs the jump, attack or teleport. Every handler overwrites the shared
 * field ai, and all helpers act on that last character.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LuckyTower;
using LuckyTower.LevelLayers;
using LuckyTower.CharacterSystem;
using LuckyTower.Traps;
using LuckyTower.RoomGeneration;
using LuckyTower.Combat;

/// <summary>
/// Needs a Collider2D on the same object, which Awake caches. Trigger callbacks only arrive when
/// the collider is set as a trigger.
/// </summary>
public class Waypoint : MonoBehaviour
{
    /// <summary>
    /// Chooses the branch in WaypointAction. Start also reads it once to set actionWithoutStack, so
    /// changing it at runtime only affects WaypointAction.
    /// </summary>
    public WaypointTypes WaypointType = WaypointTypes.KeepMoving;
    /// <summary>
    /// TrapAhead and WaitForLeaveArea put the character into Evaluate walk behaviour and set its
    /// TrapEnterWaypoint. Evaluate chooses the next waypoint from EvaluateWaypoints.
    /// </summary>
    public enum WaypointTypes
    {
        StopHere,
        TrapAhead,
        KeepMoving,
        Evaluate,
        TurnAround,
        WaitForLeaveArea,
    }
    /// <summary>
    /// Left passes when the waypoint lies to the right of the character, which means the character
    /// comes from the left. Right is the mirror case, and Both always passes.
    /// </summary>
    public enum EnterDirections
    {
        Left,
        Right,
        Both
    }
    /// <summary>
    /// Start turns this into tags. PlayerOnly adds no tag of its own, because "Player" is added for
    /// every value.
    /// </summary>
    public enum WaypointTargets 
    {
        EnemyOnly,
        CompanionOnly,
        Both,
        PlayerOnly,
    }

    /// <summary>
    /// Start may mirror this, and player contact may toggle it. OriginalEnterDirection keeps the
    /// value from before the mirroring.
    /// </summary>
    public EnterDirections EnterDirection = EnterDirections.Both;
    public WaypointTargets WaypointTarget;

    /// <summary>
    /// Filled once in Start. A collider whose tag is not listed is ignored on both enter and exit.
    /// </summary>
    private List<string> m_targetTags = new List<string>();
    /// <summary>
    /// Holds the WaypointTrigger and Player layers. Colliders on any other layer are rejected
    /// before the tag test.
    /// </summary>
    private LayerMask m_targetLayers;

    /// <summary>
    /// A negative x scale on this platform makes Start swap Left and Right in EnterDirection. Its
    /// GameObject is also passed with the player's waypoint event.
    /// </summary>
    public LevelElement TrapPlatform;
    /// <summary>
    /// Read by WaypointAction, by the player exit voicelines and by the enter logic. That logic
    /// runs the command for KeepMoving waypoints while the trap's WalkNow is false.
    /// </summary>
    public Trap AheadTrap;

    /// <summary>
    /// ClearOnEnter empties a non-player character's stack before anything is pushed. ClearOnAction
    /// calls ClearWaypoints at the end of the StopHere, TrapAhead and KeepMoving actions; for
    /// Evaluate it replaces the pop loop.
    /// </summary>
    public bool ClearOnEnter;
    public bool ClearOnAction;
    public bool NeverCancel;
    /// <summary>
    /// When false, a companion stops in place with zero velocity. When true, it subscribes a wait
    /// for the player to OnPlayerPassingBy, unless a door is being entered.
    /// </summary>
    [Tooltip("Only relevant for StopHere Waypoints. Makes the companion wait until the player is back on the other side of the companion.")]
    public bool WaitForPlayerReturn = true;
    /// <summary>
    /// When this waypoint is on top of the stack, entering does nothing and leaving runs
    /// WaypointAction. AddWaypoints also pops a top waypoint that has this flag before it pushes
    /// new ones.
    /// </summary>
    [Tooltip("Only for target waypoints. If this is true and it is not on the stack, it will do something regardless")]
    public bool ActivateOnExit;
    /// <summary>
    /// Skips only the enter-time layer comparison. The exit handler never compares layers.
    /// </summary>
    public bool IgnoreLayer;
    public bool DeactivateOnPlayerTouch;
    public bool ChangeEnterDirectionOnPlayerTouch;
    /// <summary>
    /// When the player, or the first ActivateAfter waypoint's player, is in the area on entry, the
    /// character records this as its TrapEnterWaypoint and switches to Evaluate.
    /// </summary>
    public bool WaitForPlayerLeaveTarget;
    /// <summary>
    /// Both combat flags test CombatManager.ContainsEnemy for the character. With both set, the
    /// waypoint never reacts.
    /// </summary>
    public bool IgnoreWhileInCombat;
    public bool OnlyWhenInCombat;
    /// <summary>
    /// A picked-up character is exempt from the grounded test. IgnoreWhileThrown covers the
    /// picked-up case instead.
    /// </summary>
    public bool IgnoreWhileNotGrounded;
    public bool IgnoreWhileThrown;
    public bool IgnoreWalkingBackwards;
    /// <summary>
    /// Switches Evaluate between closest-by-position and a layer-aware search. See the test before
    /// AddWaypoint in the Evaluate case.
    /// </summary>
    public bool UseLayerForEvaluate;
    
    /// <summary>
    /// Enforced on enter and exit: a character that lists this waypoint as ignored and does not
    /// have it on its stack is returned early.
    /// </summary>
    [Tooltip("Puts this waypoint in the character's ignore list and is ignored while staying in this room. Is removed from the ignore list on Room change")]
    public bool ActivateOnce;
    
    /// <summary>
    /// Read from the character's LastWaypoint. While that waypoint has this flag and a jump
    /// coroutine is still running, any following DoWaypointCommand does nothing.
    /// </summary>
    public bool ForceCommandBeforeNextWaypoint;
    public bool DoWaypointCommandOnWalkUnsafe;
    public bool PlayObstacleVoiceline = true;
    /// <summary>
    /// Zero leaves movement speed alone. A nonzero value is applied on entry only if ActivateAfter
    /// is non-empty or the stack already holds waypoints. A zero value restores
    /// OriginalMovementSpeed when an ActivateOnExit action fires.
    /// </summary>
    public float MovementSpeedToTarget;
    /// <summary>
    /// Multiplied into movement speed when a TrapAhead waypoint is first hit, and divided out when
    /// it is popped. It must therefore stay nonzero; with 0.5, a speed of 4 becomes 2 and then
    /// returns to 4.
    /// </summary>
    public float TrapMovementModifier = 1f;

    public WaypointCommands WaypointCommand = WaypointCommands.Nothing;
    /// <summary>
    /// Lets a KeepMoving waypoint run its command on entry even when the trap ahead can be walked
    /// now.
    /// </summary>
    public bool AlwaysDoKeepMovingCommand = true;
    /// <summary>
    /// Used only when TargetPoints is non-empty; a plain Jump ignores it.
    /// </summary>
    public float JumpAngle = 60f;
    public Transform[] TargetPoints;
    /// <summary>
    /// On entry the named animator parameter is set true. A wait then sets it false once the
    /// character is dead or was grounded last frame.
    /// </summary>
    public string WaypointAnimationTrigger;
    /// <summary>
    /// After the action fires, the trap speed modifier is divided out and input is stopped until
    /// the character lands.
    /// </summary>
    public bool StopVelocity;

    /// <summary>
    /// If set, the player's OnEnterWaypoint event fires with this name when the player enters
    /// heading the allowed way.
    /// </summary>
    public string PlayerEventName;

    /// <summary>
    /// AddWaypoints pushes these around this waypoint. ActivateAfter[0] is also treated as the
    /// partner for player-area and trap checks.
    /// </summary>
    public Waypoint[] ActivateAfter;
    public Waypoint[] ActivateBefore;
    public Waypoint[] ActivateInstead;
    /// <summary>
    /// In the Evaluate type these are the candidates for the next waypoint. In WaitForLeaveArea,
    /// index 0 serves characters left of this waypoint and index 1 those right of it.
    /// </summary>
    public Waypoint[] EvaluateWaypoints;

    /// <summary>
    /// Scratch list reassigned on every search, so no result carries over between calls.
    /// </summary>
    List<Waypoint> waypointsToCheck = new List<Waypoint>();

    /// <summary>
    /// Set when the player entered moving toward the waypoint in the allowed direction. On exit it
    /// decides whether the flipped EnterDirection flips back.
    /// </summary>
    private bool sameDirectionEnter;
    /// <summary>
    /// Set by the StopHere action when the player and the waypoint are on the same side of the
    /// companion. Reset after every non-player exit.
    /// </summary>
    private bool activatedAction;

    /// <summary>
    /// Written only by the WaitForLeaveArea action.
    /// </summary>
    public bool EnteredFromRight { get; set; }
    public Collider2D Collider { get; set; }
    /// <summary>
    /// True between the player's enter and exit. Other waypoints read it through ActivateAfter[0],
    /// and the hideout wait reads it.
    /// </summary>
    public bool PlayerInArea {get;set;}
    /// <summary>
    /// Only ever set to true in the shown code, once DoWaypointCommand gets past its early return.
    /// </summary>
    public bool DidCommand { get; private set; }
    public EnterDirections OriginalEnterDirection { get; private set; }

    public enum WaypointCommands
    {
        Jump,
        Attack,
        Pickup,
        Nothing,
        Teleport,
    }

    /// <summary>
    /// Computed from position in Start. Compared with the player's current layer or the character's
    /// CurrentLayer on entry, and with target layers in the Evaluate searches.
    /// </summary>
    public int Layer
    {
        get;
        set;
    }

    /// <summary>
    /// The character that last touched the trigger.
    /// </summary>
    private Character ai;
    /// <summary>
    /// True for every type except KeepMoving. Decides whether entering calls WaypointAction at once
    /// or only runs the command.
    /// </summary>
    private bool actionWithoutStack;

    private void Awake()
    {
        // Cached in Awake, so other objects can read it even before this object's Start has run.
        Collider = GetComponent<Collider2D>();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Set once, so later changes to WaypointType do not change enter behaviour.
        actionWithoutStack = !(WaypointType == WaypointTypes.KeepMoving);
        Layer = LayerManager.GetOwnLayerWithPosition(gameObject);
        // Stored before the platform mirroring below, so the authored direction is preserved.
        OriginalEnterDirection = EnterDirection;

        if (TrapPlatform != null)
        {
            // A flipped platform mirrors the level art, so Left and Right swap. Both stays as it
            // is.
            if (TrapPlatform.transform.localScale.x < 0)
            {
                if (EnterDirection == EnterDirections.Left)
                {
                    EnterDirection = EnterDirections.Right;
                }
                else if (EnterDirection == EnterDirections.Right)
                {
                    EnterDirection = EnterDirections.Left;
                }
            }
        }

        // The exact type test means a subclass of TrapSpike skips this block. A cleared spike
        // disables the waypoint; otherwise the waypoint registers itself in the spike's
        // TrapWaypoint list.
        if (AheadTrap != null && AheadTrap.GetType() == typeof(TrapSpike))
        {
            if (AheadTrap.Cleared)
            {
                gameObject.SetActive(false);
            }
            else
            {
                (AheadTrap as TrapSpike).TrapWaypoint.Add(this);
            }
        }

        m_targetLayers = LayerMask.GetMask("WaypointTrigger", "Player");

        // Only the character tags come from the target setting; the player tag is appended for
        // every case below.
        switch (WaypointTarget)
        {
            case WaypointTargets.EnemyOnly:
                m_targetTags.Add("Enemy");
                break;

            case WaypointTargets.CompanionOnly:
                m_targetTags.Add("Companion");
                break;

            case WaypointTargets.Both:
                m_targetTags.Add("Companion");
                m_targetTags.Add("Enemy");
                break;
        }
        m_targetTags.Add("Player");
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // ORing the collider's layer bit into the mask changes the mask only when that bit is
        // missing. With a mask of layers 8 and 9, a collider on layer 3 adds bit 3, the values
        // differ, and the method returns.
        if ((m_targetLayers | (1 << collision.gameObject.layer)) != m_targetLayers)
        {
            return;
        }
        if (!m_targetTags.Contains(collision.tag))
        {
            return;
        }

        if (collision.CompareTag("Player"))
        {
            // The player only reacts on the waypoint's own layer unless IgnoreLayer is set.
            if (!IgnoreLayer && Layer != LayerManager.CurrentPlayerLayer)
            {
                return;
            }

            var playerCharacter = collision.GetComponent<Character>();
            if (playerCharacter == null)
            {
                return;
            }
            PlayerInArea = true;
            // ai becomes the Player component. Later character-side calls through ai therefore act
            // on the player.
            ai = collision.GetComponent<Player>();

            // The check runs before the flip so it measures the authored direction. The flip turns
            // Both into Left, because anything other than Left becomes Left.
            if (ChangeEnterDirectionOnPlayerTouch)
            {
                if (ai != null && CheckEnterDirection(false))
                {
                    sameDirectionEnter = true;
                }
                EnterDirection = EnterDirection == EnterDirections.Left ? EnterDirections.Right : EnterDirections.Left;
            }

            if (DeactivateOnPlayerTouch)
            {
                GetComponent<Collider2D>().enabled = false;
            }
            
            // When the player carries a living weapon and is bound to this trap waypoint, or to a
            // waypoint whose first ActivateAfter is this one, the player's whole stack is cleared.
            if (playerCharacter.Stats.CurrentWeaponType != WeaponType.None && playerCharacter.Stats.CurrentWeapon.IsAlive && ai.Stats.TrapEnterWaypoint != null)
            {
                if (ai.Stats.TrapEnterWaypoint == this || (ai.Stats.TrapEnterWaypoint.ActivateAfter.Length > 0 && ai.Stats.TrapEnterWaypoint.ActivateAfter[0] == this))
                {
                    ai.Stats.ClearWaypoints();
                }
            }

            // The view check also requires the player to move toward the waypoint: a positive x
            // direction with the waypoint to the right, or otherwise the waypoint to the left.
            if (CheckEnterDirection(true) && !string.IsNullOrEmpty(PlayerEventName))
            {
                playerCharacter.Actions.OnEnterWaypoint?.Invoke(PlayerEventName, TrapPlatform.gameObject);
            }
            // The player's own action only runs while it walks toward a movement target.
            if (playerCharacter.Stats.HasMovementTarget)
            {
                WaypointAction();
            }
        }
        else
        {
            // Searches parents because the trigger collider may sit on a child of the character.
            ai = collision.GetComponentInParent<Character>();
            if (ai == null || ai.Stats.Health == 0)
            {
                return;
            }

            if (ActivateOnce && ai.Stats.IgnoreWaypoints.Contains(this) && !ai.Stats.Waypoints.Contains(this))
            {
                return;
            }

            // A picked-up character counts as thrown. The grounded test is waived while it is
            // carried.
            if ((!IgnoreLayer && Layer != ai.Stats.CurrentLayer) ||
                (IgnoreWhileNotGrounded && !ai.Utilities.IsGrounded() && ai.Stats.WalkBehaviour != WalkBehaviours.PickedUp) ||
                (IgnoreWhileThrown && ai.Stats.WalkBehaviour == WalkBehaviours.PickedUp))
            {
                return;
            }

            if (CombatManager.ContainsEnemy(ai))
            {
                if (IgnoreWhileInCombat)
                {
                    return;
                }
            }
            else if (OnlyWhenInCombat)
            {
                return;
            }

            if (IgnoreWalkingBackwards && CombatManager.ContainsEnemy(ai) && ai.Components.Animator.GetAnimationBool("WalkingBackwards") )             
            {
                return;
            }

            // Reaching the waypoint on top of the stack means the character arrived at its current
            // target. The action then runs now, or on exit if ActivateOnExit is set, and the
            // method returns so the waypoint is not pushed again.
            if (ai.Stats.Waypoints.Count > 0 && ai.Stats.Waypoints.Peek() == this)
            {
                if (!ActivateOnExit)
                {
                    WaypointAction();
                    if (StopVelocity)
                    {
                        // Dividing undoes the multiplication applied when the TrapAhead action
                        // first ran.
                        ai.Stats.MovementSpeed /= TrapMovementModifier;
                        ai.Utilities.StopInputUntilGrounded();
                    }
                }
                return;
            }

            if (ClearOnEnter)
            {
                    ai.Stats.Waypoints.Clear();
            }

            if (WaypointAnimationTrigger != string.Empty)
            {
                // A companion not dropped by the player keeps its jump: it restarts toward the
                // current jump target, or toward the top waypoint at a 70-degree angle. It returns
                // before any waypoints are pushed.
                if (ai.Stats.CharacterType == CharacterTypes.Companion && !ai.GetComponent<PickupItem>().DroppedByPlayer)
                {
                    //If already jumping ( so jumptoroutine != null) but wasnt picked up, still call this so that jump changes to this 
                    //assuming the new waypoint is placed further in the air than the previous
                    if (ai.Stats.JumpToCoroutine != null)
                    {
                        ai.Actions.JumpToPoint(ai.Stats.JumpToTarget, ai.Stats.JumpToAngle, true);
                    }
                    else if (ai.Stats.Waypoints.Count > 0)
                    {
                        ai.Actions.JumpToPoint(ai.Stats.Waypoints.Peek().transform.position, 70, true);
                    }
                    else
                    {
                        DebugX.Log("well no, we f'd up", DebugX.Team.All);
                    }
                    return;
                }

                // A local copy goes into the lambdas so a later overwrite of ai cannot redirect
                // the parameter reset.
                Character animatedCharacter = ai;
                animatedCharacter.Components.Animator.SetAnimatorParameter(WaypointAnimationTrigger, true);
                UtilityFunctions.WaitUntil(() => animatedCharacter.Stats.Dead || animatedCharacter.Utilities.WasGroundedLastFrame, () => animatedCharacter.Components.Animator.SetAnimatorParameter(WaypointAnimationTrigger, false), null, 5f);
            }

            // Prevents pushing this waypoint and its related waypoints a second time.
            if (ai.Stats.Waypoints.Contains(this))
            {
                return;
            }

            if (CheckEnterDirection())
            {
                if (MovementSpeedToTarget != 0)
                {
                    if (ActivateAfter.Length != 0 || ai.Stats.Waypoints.Count > 0)
                    {
                        ai.Stats.MovementSpeed = MovementSpeedToTarget;
                    }
                }

                if (WaitForPlayerLeaveTarget)
                {
                    // && binds tighter than ||, so the test is (ActivateAfter non-empty and its
                    // first waypoint has the player in its area) or the player is in this
                    // waypoint's area.
                    if (ActivateAfter.Length != 0 && ActivateAfter[0].PlayerInArea || PlayerInArea)
                    {

                        ai.Stats.TrapEnterWaypoint = this;
                        ai.Stats.WalkBehaviour = WalkBehaviours.Evaluate;
                    }
                }

                AddWaypoints();
                // Non-KeepMoving waypoints without ActivateBefore act at once. A KeepMoving
                // waypoint outside Evaluate runs its command if the trap ahead is not walkable yet
                // or AlwaysDoKeepMovingCommand is set. In any remaining case only ActivateOnce is
                // recorded.
                if (ActivateBefore.Length == 0 && actionWithoutStack)
                {
                    WaypointAction();
                }
                else if(!actionWithoutStack && ai.Stats.WalkBehaviour != WalkBehaviours.Evaluate) 
                {
                    if (ActivateOnce && !ai.Stats.IgnoreWaypoints.Contains(this))
                    {
                        ai.Stats.IgnoreWaypoints.Add(this);
                    }
                    if ((AheadTrap != null && !AheadTrap.WalkNow) || AlwaysDoKeepMovingCommand)
                    {
                        DoWaypointCommand(ai);
                    }
                }
                else if(ActivateOnce && !ai.Stats.IgnoreWaypoints.Contains(this))
                {
                    ai.Stats.IgnoreWaypoints.Add(this);
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        // Same layer and tag filters as on enter. Character exits below skip the layer comparison.
        if ((m_targetLayers | (1 << collision.gameObject.layer)) != m_targetLayers)
        {
            return;
        }
        if (!m_targetTags.Contains(collision.tag))
        {
            return;
        }

        if (!collision.CompareTag("Player"))
        {
            ai = collision.GetComponentInParent<Character>();
            if (ai == null)
            {
                return;
            }

            if (ActivateOnce && ai.Stats.IgnoreWaypoints.Contains(this) && !ai.Stats.Waypoints.Contains(this))
            {
                return;
            }
            if ((IgnoreWhileNotGrounded && !ai.Utilities.IsGrounded() && ai.Stats.WalkBehaviour != WalkBehaviours.PickedUp) ||
                (IgnoreWhileThrown && ai.Stats.WalkBehaviour == WalkBehaviours.PickedUp))
            {
                return;
            }

            if (CombatManager.ContainsEnemy(ai))
            {
                if (IgnoreWhileInCombat)
                {
                    return;
                }
            }
            else if (OnlyWhenInCombat)
            {
                   return;
            }

            // Completes ActivateOnExit waypoints: the action fires once the character leaves the
            // trigger with this waypoint still on top.
            if (ai.Stats.Waypoints.Count > 0 && ai.Stats.Waypoints.Peek() == this && ActivateOnExit)
            {
                WaypointAction();
                if (StopVelocity)
                {
                    ai.Stats.MovementSpeed /= TrapMovementModifier;
                    ai.Utilities.StopInputUntilGrounded();
                }

                if (MovementSpeedToTarget == 0)
                {
                    ai.Stats.MovementSpeed = ai.Stats.OriginalMovementSpeed;
                }
            }
           // A companion stopped here while the player was on its far side gets its command again
           // as it leaves. If it now stands outside the allowed direction, it also reruns the
           // StopHere action.
           if (WaypointType == WaypointTypes.StopHere && ai.Stats.CharacterType == CharacterTypes.Companion && activatedAction
                && AheadTrap == null)
           {
                    DoWaypointCommand(ai);
                    if (!CheckEnterDirection())
                    {
                        WaypointAction();
                    }
           }
           activatedAction = false;
        }
        else
        {
            ai = collision.GetComponent<Player>();
            if (ai == null)
            {
                return;
            }

            // Cleared before the flip logic so other waypoints see the player gone.
            PlayerInArea = false;
            
            if (ChangeEnterDirectionOnPlayerTouch)
            {
                // Trace: a Left waypoint at x=10, player entering from x=8 moving right, so
                // sameDirectionEnter is true and the direction flips to Right. Leaving at x=12
                // passes Right, the test is false, and Right stays. Backing out to x=8 fails
                // Right, so it flips back to Left.
                if ((CheckEnterDirection() && !sameDirectionEnter) || (!CheckEnterDirection() && sameDirectionEnter))
                {
                    EnterDirection = EnterDirection == EnterDirections.Left ? EnterDirections.Right : EnterDirections.Left;
                }
            }

            // Plays a line for the player after getting past the trap ahead in the allowed
            // direction. Hammer pendulums and wooden spikes play nothing.
            if (WaypointType == WaypointTypes.TrapAhead && CheckEnterDirection())
            {
                if (AheadTrap.GetType() == typeof(TrapPendulum))
                {
                    if ((AheadTrap as TrapPendulum).PendulumType == TrapPendulum.PendulumTypes.Hammer)
                    {
                        return;
                    }
                    // Treats the pendulum as dangerous when it is past 10 degrees on the way up,
                    // or under 60 degrees on the way down.
                    if (Mathf.Abs((AheadTrap as TrapPendulum).Rotation) > 10 && !(AheadTrap as TrapPendulum).OnWayDown ||
                        Mathf.Abs((AheadTrap as TrapPendulum).Rotation) < 60 && (AheadTrap as TrapPendulum).OnWayDown)
                    {
                        // Checks whether the swing points toward the waypoint's side of the
                        // pendulum, with the sign reversed when the trap's x scale is negative.
                        // That case picks the close-escape line.
                        if (AheadTrap.transform.localScale.x > 0 && ((AheadTrap as TrapPendulum).Rotation > 0 && AheadTrap.transform.position.x < transform.position.x ||
                            (AheadTrap as TrapPendulum).Rotation < 0 && AheadTrap.transform.position.x > transform.position.x) ||
                            (AheadTrap.transform.localScale.x < 0 && ((AheadTrap as TrapPendulum).Rotation < 0 && AheadTrap.transform.position.x > transform.position.x ||
                            (AheadTrap as TrapPendulum).Rotation > 0 && AheadTrap.transform.position.x < transform.position.x)))
                        {
                            // The dialogue key starts with the pendulum type's enum name.
                            Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner($"{(AheadTrap as TrapPendulum).PendulumType}pendulum_almostkilled");
                            DebugX.LogWarning("Von Wanst says something about just cloesly escaping a pendulum", DebugX.Team.Braretra);
                        }
                        else
                        {
                            DebugX.LogWarning("Von Wanst says something about easily escaping a pendulum", DebugX.Team.Braretra);                            
                        }
                    }
                    else
                    {
                        DebugX.LogWarning("Von Wanst says something about easily escaping a pendulum", DebugX.Team.Braretra);
                    }
                }
                else if (AheadTrap.GetType() == typeof(TrapSpike))
                {
                    if ((AheadTrap as TrapSpike).SpikeType == TrapSpike.SpikeTypes.Wooden)
                    {
                        return;
                    }
                    // The key starts with the spike type's enum name; the 5 is passed straight to
                    // PlayActionOneliner.
                    Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner($"{(AheadTrap as TrapSpike).SpikeType}spikes_beat", 5);
                    DebugX.LogWarning("Von Wanst says something since he just overcame a spike trap", DebugX.Team.Braretra); 
                }
            }
        }
    }

    /// <summary>
    /// A non-null c replaces ai, so this can be driven for any character from outside. Otherwise it
    /// acts on whoever last touched the trigger.
    /// </summary>
    public void WaypointAction(Character c = null)
    {
        if (c != null)
        {
            ai = c;
        }

        if (ActivateOnce && !ai.Stats.IgnoreWaypoints.Contains(this))
        {
            ai.Stats.IgnoreWaypoints.Add(this);
        }
        // KeepMoving, Evaluate and TurnAround run their command first. TrapAhead records itself as
        // the trap waypoint instead, and StopHere and WaitForLeaveArea run no command here.
        if (WaypointType != WaypointTypes.TrapAhead && WaypointType != WaypointTypes.StopHere && WaypointType != WaypointTypes.WaitForLeaveArea)
        {
            DoWaypointCommand(ai);
        }
        else if (WaypointType == WaypointTypes.TrapAhead)
        {
            ai.Stats.TrapEnterWaypoint = this;
        }

        if (WaypointType == WaypointTypes.TrapAhead)
        {
            DebugX.LogWarning($"The trap is safe to go {AheadTrap.WalkNow}", DebugX.Team.Braretra);
        }

        switch (WaypointType)
        {
            // An enemy pops this waypoint if it is on top and turns back. Companions either halt
            // or wait for the player to pass.
            case WaypointTypes.StopHere:
                if (ai.Stats.CharacterType == CharacterTypes.Enemy)
                {
                    if (ai.Stats.Waypoints.Count > 0 && ai.Stats.Waypoints.Peek() == this)
                    {
                        ai.Stats.RemoveWaypoint();
                    }
                    ai.Utilities.TurnAround();
                }
                else if (!WaitForPlayerReturn)
                {
                    ai.Actions.Stay();
                    ai.Components.Rigidbody.velocity = Vector2.zero;
                }
                else if (!GameManager.Instance.InEnterDoor)
                {
            
                    // Subscribes the delegate returned by WaitForPlayerUntil to OnPlayerPassingBy.
                    ai.Actions.OnPlayerPassingBy += ai.Actions.WaitForPlayerUntil();
                    if (PlayObstacleVoiceline && !GameManager.Instance.Player.Components.DialogueManager.InDialogue)
                    {
                        // The key combines the character name with its loyalty level. A line plays
                        // only when no dialogue is already running.
                        var keys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{ai.CharacterName}_door_obstacle_{ai.Stats.GetLoyalityLevel()}");
                        GameManager.Instance.Player.Components.DialogueManager.PlayDialogue((() => GameManager.Instance.Player.Components.DialogueManager.ResetCurrentDialogue()), ai.Components.AudioComponents, keys);
                    }

                }
                if (ClearOnAction)
                {
                    ai.Stats.ClearWaypoints();
                }
                // Equal signs mean the waypoint and the player lie on the same side of the
                // character. Example: character at 0, waypoint at 3, player at 7 gives +1 and +1,
                // so activatedAction is set.
                if ((Mathf.Sign(transform.position.x - ai.transform.position.x) == Mathf.Sign(Player.CurrentPlayer.transform.position.x - ai.transform.position.x)))
                {
                    activatedAction = true;
                }
                break;
            // A first hit puts the character into Evaluate, records the trap and scales its speed.
            // A hit while on top pops it, restores the previous behaviour and divides the speed
            // back; an empty stack also drops the trap references.
            case WaypointTypes.TrapAhead:
                if (ai.Stats.Waypoints.Count > 0 && ai.Stats.Waypoints.Peek() == this)
                {
                     ai.Stats.RemoveWaypoint();
                     if (ai.Stats.Waypoints.Count == 0)
                     {
                         ai.Components.CurrentTrap = null;
                         ai.Stats.TrapEnterWaypoint = null;
                     }
                    if (ai.Stats.WalkBehaviour == WalkBehaviours.Evaluate)
                    {
                        ai.Stats.WalkBehaviour = ai.Stats.LastBehaviour;
                    }

                     ai.Stats.MovementSpeed /= TrapMovementModifier;
                }
                else
                {
                    if (ai.Stats.WalkBehaviour != WalkBehaviours.Evaluate)
                    {
                        ai.Stats.WalkBehaviour = WalkBehaviours.Evaluate;
                    }

                    ai.Components.CurrentTrap = AheadTrap;
                    ai.Stats.MovementSpeed *= TrapMovementModifier;
                    if (AheadTrap != null)
                    {
                        // The bool tells the pendulum whether this waypoint lies left of it.
                        if (AheadTrap.GetType() == typeof(TrapPendulum))
                        {
                            (AheadTrap as TrapPendulum).AddAIToWaypoint(ai, transform.position.x < AheadTrap.transform.position.x);
                        }

                        if (AheadTrap.GetType() == typeof(ParkourGapInFloorTrap))
                        {
                            // A waypoint open to both directions is passed as the next platform of
                            // the gap. A one-sided waypoint is passed as the first.
                            if (EnterDirection == EnterDirections.Both)
                            {
                                (AheadTrap as ParkourGapInFloorTrap).SetNextPlatform(transform, ai, this);
                            }
                            else
                            {
                                (AheadTrap as ParkourGapInFloorTrap).SetFirstPlatform(transform, ai, this);
                            }
                        }
                    }
                }

                if (ClearOnAction)
                {
                    ai.Stats.ClearWaypoints();
                }
                break;
            case WaypointTypes.KeepMoving:
                if (ai.Stats.Waypoints.Count > 0 && ai.Stats.Waypoints.Peek() == this)
                {
                    ai.Stats.RemoveWaypoint();
                    ai.Stats.TrapEnterWaypoint = null;
                    ai.Components.CurrentTrap = null;
                }
                // Resets the patrol route so the character continues from here.
                if (ai.Stats.WalkBehaviour == WalkBehaviours.Patrol)
                {
                    ai.Utilities.ResetPatrol(false);
                }

                if (AheadTrap != null)
                {
                    // Passing the trap restores the behaviour the character had before Evaluate.
                    // The command only runs while the trap is not safe to walk.
                    if (ai.Stats.WalkBehaviour == WalkBehaviours.Evaluate)
                    {
                        ai.Stats.WalkBehaviour = ai.Stats.LastBehaviour;
                    }
                    if (!AheadTrap.WalkNow)
                    {
                        DebugX.Log($"{Time.frameCount}: {gameObject.name} calls waypoint command on {ai.Stats.CharacterName}", Color.red, DebugX.Team.Braretra, gameObject);
                        DoWaypointCommand(ai);
                    }
                    else
                    {
                        DebugX.Log($"{Time.frameCount}: {ai.Stats.CharacterName} passed through {gameObject.name} with a safe trap in front", Color.red, DebugX.Team.Braretra, gameObject);

                    }
                }

                if (ClearOnAction)
                {
                    ai.Stats.ClearWaypoints();
                }
                break;

            case WaypointTypes.Evaluate:
                if (ai.Stats.Waypoints.Count > 0 && ai.Stats.Waypoints.Peek() == this)
                {
                    ai.Stats.RemoveWaypoint();
                }

                // EvaluateWaypoints must be non-empty, because both searches read element 0.
                if (EvaluateWaypoints.Length != 0)
                {
                    if (ClearOnAction)
                    {
                        ai.Stats.ClearWaypoints();
                    }
                    else
                    {
                        // Setting i to -1 restarts the scan at 0 after each pop. Candidates are
                        // therefore removed from the top in any order until the top matches none
                        // of them or the stack is empty.
                        for (int i = 0; i < EvaluateWaypoints.Length; i++)
                        {
                            if (ai.Stats.Waypoints.Count > 0)
                            {
                                if (ai.Stats.Waypoints.Peek() == EvaluateWaypoints[i])
                                {
                                    ai.Stats.RemoveWaypoint();
                                    i = -1;
                                }
                            }
                        }
                    }
                    // The direction search is used only when both the character flag and
                    // UseLayerForEvaluate are set.
                    if (!ai.Stats.IgnoreLayerEvaluateWaypoints || !UseLayerForEvaluate)
                    {
                        ai.Stats.AddWaypoint(FindClosestWaypoint());
                    }
                    else
                    {
                        ai.Stats.AddWaypoint(FindNextWaypointInDirection());
                    }

                    if (ai.Stats.Waypoints.Count > 1)
                    {
                        DebugX.Log("added stair waypoint with another waypoint already in there!", Color.red, DebugX.Team.Braretra);
                    }
                }
                break;
            case WaypointTypes.TurnAround:
                if (ai.Stats.Waypoints.Count > 0 && ai.Stats.Waypoints.Peek() == this)
                {
                    ai.Stats.RemoveWaypoint();
                }

                ai.Utilities.TurnAround();
                break;

            // A character already bound to this waypoint only has its Evaluate mode reasserted;
            // nothing is pushed again.
            case WaypointTypes.WaitForLeaveArea:
                if (ai.Stats.TrapEnterWaypoint == this)
                {
                    if (ai.Stats.WalkBehaviour != WalkBehaviours.Evaluate)
                    {
                        ai.Stats.WalkBehaviour = WalkBehaviours.Evaluate;
                    }
                    return;
                }

                ai.Stats.WalkBehaviour = WalkBehaviours.Evaluate;
                ai.Stats.TrapEnterWaypoint = this;
                // Stores the routine so a hidden character gets only one unhide wait. The wait
                // ends when the player leaves this area.
                if (ai.Stats.HiddenInHideout && ai.Stats.CurrentHideOut != null)
                {
                    HideOut hideout = ai.Stats.CurrentHideOut; 
                    Character companiono = ai;
                    if (companiono.Stats.HideoutLeaveRoutine == null)
                    {
                        companiono.Stats.HideoutLeaveRoutine = UtilityFunctions.WaitUntil(() => !PlayerInArea, () => { hideout.UnHideCharacter(companiono); }, null, 0f);
                    }
                }
                // Needs at least two EvaluateWaypoints. With the character exactly level in x, no
                // waypoint is chosen and EnteredFromRight keeps its value.
                Waypoint eval = null;
                if (transform.position.x > ai.transform.position.x)
                {
                    EnteredFromRight = false;
                    if (EvaluateWaypoints.Length > 1)
                    {
                        eval = EvaluateWaypoints[0];
                    }
                }
                if (transform.position.x < ai.transform.position.x)
                {
                    EnteredFromRight = true;
                    if (EvaluateWaypoints.Length > 1)
                    {
                        eval = EvaluateWaypoints[1];
                    }
                }
                if (eval != null)
                {
                    ai.Stats.AddWaypoint(eval);
                }


                // Skips companions already bound here or bound to a different waypoint that is not
                // WaitForLeaveArea. The others get the same state once they stop moving or hide.
                foreach (var companion in Player.CurrentPlayer.Stats.GetFollowingCompanions())
                {
                    if (companion.Stats.TrapEnterWaypoint == this || (companion.Stats.TrapEnterWaypoint != null && companion.Stats.TrapEnterWaypoint.WaypointType != WaypointTypes.WaitForLeaveArea))
                    {
                        continue;
                    }

                    
                    UtilityFunctions.WaitUntil(() => companion.Stats.Direction == Vector2.zero || companion.Stats.HiddenInHideout,
                                () =>
                                {
                                    companion.Stats.WalkBehaviour = WalkBehaviours.Evaluate;
                                    companion.Stats.TrapEnterWaypoint = this;
                                    if (eval != null)
                                    {
                                        companion.Stats.AddWaypoint(eval);

                                    }
                                }, null, 0f); 
                    
                }
                break;
        }
    }

    public void DoWaypointCommand(Character character)
    {
        // Keeps a jump from a waypoint with ForceCommandBeforeNextWaypoint from being cut off by
        // this command. LastWaypoint is also left unchanged.
        if (character.Stats.LastWaypoint != null && character.Stats.LastWaypoint.ForceCommandBeforeNextWaypoint && character.Stats.JumpToCoroutine != null)
        {
            return;
        }
        DidCommand = true;
        switch (WaypointCommand)
        {
            case WaypointCommands.Jump:
                if (TargetPoints.Length != 0)
                {
                    // Converts the targets to 2D positions, so their z is dropped.
                    character.Actions.JumpToPoints(TargetPoints.Select(a=> (Vector2)a.position).ToArray(), JumpAngle);
                }
                else
                {
                    character.Actions.Jump();
                }

                break;

            case WaypointCommands.Attack:
                character.Actions.Attack();
                break;

            case WaypointCommands.Teleport:
                // Places the character on the player, then spawns the disappear effect at the new
                // spot.
                character.transform.position = Player.CurrentPlayer.transform.position;
                if (character.Components.DisappearParticles != null)
                {
                    Instantiate(character.Components.DisappearParticles, character.transform.position, Quaternion.identity);
                }
                if (character.Components.SpeedLinesInstance != null)
                {
                    character.Components.SpeedLinesInstance.transform.position = character.transform.position + Vector3.up;
                    // Moves the speed lines to one unit above the character and destroys them
                    // after a wait of 1.
                    StartCoroutine(UtilityFunctions.Wait(1, () => Destroy(character.Components.SpeedLinesInstance)));
                }

                break;
        }

        // Recorded even for the Pickup and Nothing commands, so the force check above applies to
        // any next waypoint.
        character.Stats.LastWaypoint = this;
    }

    /// <summary>
    /// Compares x positions of ai and this waypoint only; heights are ignored.
    /// </summary>
    private bool CheckEnterDirection(bool checkViewDirection = false)
    {
        if (checkViewDirection)
        {
            // Example: Direction.x of 1 with the waypoint at x=5 and the character at x=2 passes
            // the facing test. The plain direction check still has to pass too.
            return (ai.Stats.Direction.x > 0 ? transform.position.x > ai.transform.position.x : transform.position.x < ai.transform.position.x) && CheckEnterDirection();
        }

        return (EnterDirection == EnterDirections.Left && transform.position.x > ai.transform.position.x) ||
               (EnterDirection == EnterDirections.Right && transform.position.x < ai.transform.position.x) ||
               EnterDirection == EnterDirections.Both;
    }

    /// <summary>
    /// Adds waypoints relative to the current one as well as before and after.
    /// </summary>
    private void  AddWaypoints()
    {
        // Pops a top waypoint that waits for exit, or that is ActivateAfter[0], and divides out
        // its speed modifier. Otherwise it would sit above the newly pushed set.
        Waypoint removedWaypoint = null;
        if (ai.Stats.Waypoints.Count > 0 && ai.Stats.Waypoints.Peek() != null && (ai.Stats.Waypoints.Peek().ActivateOnExit || (ActivateAfter.Length != 0 && ai.Stats.Waypoints.Peek() == ActivateAfter[0])))
        {
            removedWaypoint = ai.Stats.Waypoints.Peek();
            ai.Stats.RemoveWaypoint();
            ai.Stats.MovementSpeed /= removedWaypoint.TrapMovementModifier;
        }

        // Each array is added from its last element to its first, so its element 0 comes up first.
        // With Before [B0,B1], Instead [I0] and After [A0], Peek order is B0, B1, this, I0, A0.
        for (int i = ActivateAfter.Length - 1; i >= 0; i--)
        {
            ai.Stats.AddWaypoint(ActivateAfter[i]);
        }

        for (int i = ActivateInstead.Length - 1; i >= 0; i--)
        {
            ai.Stats.AddWaypoint(ActivateInstead[i]);
        }

        for (int i = ActivateBefore.Length -1; i >= 0; i--)
        {
            if (i == ActivateBefore.Length -1)
            {
                // This waypoint is added only when ActivateBefore has entries, just under the
                // first of them.
                ai.Stats.AddWaypoint(this);
            }

            ai.Stats.AddWaypoint(ActivateBefore[i]);
        }

        // A KeepMoving exit waypoint without ActivateBefore pushes itself, so the exit handler can
        // find it on top.
        if (ActivateOnExit && ActivateBefore.Length == 0 && WaypointType == WaypointTypes.KeepMoving)
        {
            ai.Stats.AddWaypoint(this);
        }
    }

    private Waypoint FindClosestWaypoint()
    {
        // All candidates are the default; UseLayerForEvaluate may narrow them below.
        waypointsToCheck = EvaluateWaypoints.ToList();
        Waypoint closestWaypoint;
        int layer = LayerManager.CurrentPlayerLayer;
        // Defaults to the player's layer and the position of the first entry in Player.VonWansts.
        // An enemy's target or a movement target overrides both.
        Vector3 pos = Player.VonWansts[0].transform.position;



        if (ai.Stats.CharacterType == CharacterTypes.Enemy && ai.Stats.CurrentTarget != null)
        {
            layer = LayerManager.GetOwnLayerWithPosition(ai.Stats.CurrentTarget.gameObject);
            pos = ai.Stats.CurrentTarget.position;
        }
        else if (ai.Stats.HasMovementTarget)
        {
            layer = ai.Stats.TargetLayer;
            float yPos = LayerManager.GetOwnPositionWithLayer(layer);
            // When the layer gives a y of 0, the character's own y is used instead.
            pos = new Vector2(ai.Stats.TargetPosition, yPos == 0 ? ai.transform.position.y : yPos);
        }


        if (UseLayerForEvaluate)
        {
            // Keeps the first candidate layer nearest the target's. Layers 1, 3, 3 against target
            // layer 2 tie at distance 1, so layer 1 wins.
            int closestLayer = EvaluateWaypoints[0].Layer;

            foreach (Waypoint a in EvaluateWaypoints)
            {
                if (Mathf.Abs(a.Layer - layer) < Mathf.Abs(closestLayer - layer))
                {
                    closestLayer = a.Layer;
                }
            }

            waypointsToCheck = EvaluateWaypoints.Where(a => a.Layer == closestLayer).ToList();
        }

        // Linear minimum search; on equal distances the earlier candidate wins.
        closestWaypoint = waypointsToCheck[0];
        float closestDistance = Vector2.Distance(pos, waypointsToCheck[0].transform.position);
        foreach (var w in waypointsToCheck)
        {
            float dis = Vector2.Distance(pos, w.transform.position);
            if (dis < closestDistance)
            {
                closestWaypoint = w;
                closestDistance = dis;
            }                    
        }

        return closestWaypoint;
    }

    /// <summary>
    /// Prefers candidates on the character's current layer and falls back to the nearest layer. It
    /// then picks the candidate closest to the character's CurrentTarget.
    /// </summary>
    private Waypoint FindNextWaypointInDirection()
    {
        Waypoint closestWaypoint = null;

        if (EvaluateWaypoints.Any(a => a.Layer == ai.Stats.CurrentLayer))
        {
            waypointsToCheck = EvaluateWaypoints.Where(b => b.Layer == ai.Stats.CurrentLayer).ToList();
        }
        else
        {
            int closestLayer = EvaluateWaypoints[0].Layer;

            foreach (Waypoint a in EvaluateWaypoints)
            {
                if (Mathf.Abs(a.Layer - ai.Stats.CurrentLayer) < Mathf.Abs(closestLayer - ai.Stats.CurrentLayer))
                {
                    closestLayer = a.Layer;
                }
            }

            waypointsToCheck = EvaluateWaypoints.Where(a => a.Layer == closestLayer).ToList();
        }

        closestWaypoint = waypointsToCheck[0];
        // CurrentTarget must be set here, since its position is the reference point for every
        // distance.
        float closestDistance = Vector2.Distance(ai.Stats.CurrentTarget.position, waypointsToCheck[0].transform.position);
        foreach (var w in waypointsToCheck)
        {
            float dis = Vector2.Distance(ai.Stats.CurrentTarget.position, w.transform.position);
            if (dis < closestDistance)
            {
                closestWaypoint = w;
                closestDistance = dis;
            }                    
        }

        return closestWaypoint;
    }
}

/*
 * Lets a player hide inside a scene object by snapping them to a target point, freezing their
 * physics and making them invulnerable, while nearby following companions are queued to snap in
 * after staggered delays. Hide records the hidden character in m_characterHidden. For companions
 * that stay visible, it also keeps their original SortingGroup settings in m_sortingGroupValues,
 * which UnHide, UnHideCharacter and HideWithoutAnimation read back and restore. Companions are
 * moved in by WaitForSnap, which fires their OnTargetReached callback, and are released by
 * one-shot delegates on the player's OnHide, OnUnHide and OnEnterDoor events. While someone is
 * hidden, the child Damagable is switched on, and HandleDamage forwards qualifying hits to the
 * hidden character. UnHide expects Hide or HideWithoutAnimation to have set m_characterHidden
 * first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using LuckyTower.CharacterSystem;
using System.Linq;
using LuckyTower.Combat;
using LuckyTower.LevelLayers;

namespace LuckyTower.RoomGeneration
{
    public class HideOut : MonoBehaviour
    {
        /// <summary>
        /// Bit flags, so one hideout can be vulnerable to several damage types at once; for
        /// example, Regular | TwoHit lets both kinds through, and CanBeDamagedBy tests the single
        /// bit that matches the incoming DamageOnTouch type.
        /// </summary>
        [System.Flags]
        public enum HideoutDamageTypes
        {
            Hammerguy = 1 << 0,
            NudeOnly = 1 << 1,
            Regular = 1 << 2,
            TwoHit = 1 << 3,
            TwoHitSolid = 1 << 4,
            TwoHitDrop = 1 << 5,
            HatsOff = 1 << 6,
            Instakill = 1 << 7,
            TeethOnly = 1 << 8,
            Sleeper = 1 << 9
        }

        /// <summary>
        /// Snapshot of a companion's SortingGroup layer name, order and enabled state, taken before
        /// it is moved to the Decoration layer so the original values can be written back when it
        /// leaves.
        /// </summary>
        public struct SortingGroupValues
        {
            private int m_sortingOrder;
            private bool m_enabled;
            private string m_sortingName;

            public SortingGroupValues(string layerName, int order, bool enabled)
            {
                m_sortingName = layerName;
                m_sortingOrder = order;
                m_enabled = enabled;
            }

            public int SortingOrder { get { return m_sortingOrder; } }
            public bool Enabled { get { return m_enabled; } }
            public string SortingName { get { return m_sortingName; } }
        }

        /// <summary>
        /// When true, the hidden player's animator object and each companion's whole GameObject are
        /// deactivated; when false they stay visible through their SortingGroup and are later
        /// restored from the saved sorting values.
        /// </summary>
        [SerializeField]
        private bool m_turnCharacterOff = true;
        [SerializeField]
        private Animator m_animator;
        [SerializeField]
        private string m_hideAnimationName;
        [SerializeField]
        private string m_leaveAnimationName;
        /// <summary>
        /// Switched on by Hide and HideWithoutAnimation and off again by UnHide.
        /// </summary>
        [SerializeField]
        private List<GameObject> m_objectsToActivate;
        /// <summary>
        /// Point every hiding character is snapped to; companions are then pushed a random distance
        /// sideways from it.
        /// </summary>
        [SerializeField]
        private Transform m_targetPosition;

        [SerializeField]
        private float m_companionEnterSpeedModifier = 2f;
        /// <summary>
        /// Halved once in Start, so the default of 1 becomes 0.5 and companions land between 0.2
        /// and 0.5 units to the left or right of the target.
        /// </summary>
        [SerializeField]
        private float m_companionPositionRange = 1f;
        [SerializeField]
        private float m_minDistanceToPlayer = 0.2f;
        /// <summary>
        /// Companions farther than this horizontally from the player are told to wait outside
        /// instead of hiding.
        /// </summary>
        [SerializeField]
        private float m_maxCompanionDistance = 4;

        /// <summary>
        /// Stagger between companions: the first snaps in after 0.2 s, the second after 0.4 s, and
        /// so on.
        /// </summary>
        private const float c_companionMoveInterval = 0.2f;

        [Header("Handle damage on player")]
        [SerializeField]
        private Damagable m_damagable;
        /// <summary>
        /// Damage types that reach the hidden character; HandleDamage ignores any type not flagged
        /// here.
        /// </summary>
        [SerializeField]
        private HideoutDamageTypes m_damagedBy;
        [SerializeField]
        // means that it can be damaged by throwing a drag item or a thrown weapon like a hammer or a fish
        private bool m_damagedByThrow;

        [Header("Handle damage on hideout")]
        [SerializeField]
        private bool m_destroyOnDamage;

        /// <summary>
        /// Exit lock: while false, UnHide returns immediately and the hidden character's input
        /// stays off.
        /// </summary>
        [SerializeField, ReadOnly]
        private bool m_canExit = true;

        public bool PlayerHiddenHere { get; private set; }
        public bool TurnCharacterOff { get; private set; }
        /// <summary>
        /// Returns the live map rather than a copy, so changes made by callers affect what is later
        /// restored.
        /// </summary>
        public Dictionary<Character, SortingGroupValues> SortingGroupValue => m_sortingGroupValues;

        public HideoutDamageTypes DamagedBy { get { return m_damagedBy; } set { m_damagedBy = value; } }
        /// <summary>
        /// Setting the lock also mirrors it into the hidden character's InputAllowed, so locking
        /// blocks input and unlocking gives it back.
        /// </summary>
        public bool CanExit {  
            get => m_canExit;
            set { 
                if(m_characterHidden != null)
                {
                    m_characterHidden.Stats.InputAllowed = value;
                }
                m_canExit = value;
            } 
        }

        /// <summary>
        /// Character registered by the last Hide or by a player HideWithoutAnimation; UnHide clears
        /// it, and HandleDamage and AllowMovementAgain read it.
        /// </summary>
        private Character m_characterHidden;
        private Dictionary<Character, SortingGroupValues> m_sortingGroupValues = new();

        /// <summary>
        /// Set when a hit is forwarded to the hidden character; UnHide then launches the released
        /// companions upward and resets the flag.
        /// </summary>
        private bool m_damaged;
        /// <summary>
        /// First WaitForLeaveArea waypoint found under a snapped companion; it is cached and reused
        /// for later companions of this hideout.
        /// </summary>
        private Waypoint m_leaveAreaWaypoint;

        /// <summary>
        /// Fills in missing references from this object or its children and subscribes
        /// HandleDamage; OnDestroy removes the same listener.
        /// </summary>
        private void Start()
        {
            if (m_animator == null)
            {
                m_animator = GetComponent<Animator>();
            }
            if (m_damagable == null)
            {
                m_damagable = GetComponentInChildren<Damagable>();
            }
            if (m_damagable != null)
            {
                m_damagable.DamageEvent.AddListener(HandleDamage);
            }

            // Halves the range, for example 1 becomes 0.5; this runs only once because Start runs
            // once per component.
            m_companionPositionRange -= m_companionPositionRange / 2;
        }

        private void OnDestroy()
        {
            if (m_damagable != null)
            {
                m_damagable.DamageEvent.RemoveListener(HandleDamage);
            }
        }

        /// <summary>
        /// Makes the character diappear into the hideout (setting the character to inactive and thus making him disappear)
        /// </summary>
        /// <param name="c"></param>
        public void Hide(Character c)
        {
            // Only the player takes the full path with companions; any other character gets only
            // the movement freeze and registration at the end of the method.
            if (c.Stats.CharacterType == CharacterTypes.Player)
            {
                // If the exit is already locked, input is cut here, because the CanExit setter
                // only affects a character that is already stored.
                if (!CanExit)
                {
                    c.Stats.InputAllowed = false;
                }

                // The hideout's hit receiver is put on the Player layer while occupied, so hits on
                // the hideout count as hits on the player.
                m_damagable.gameObject.SetActive(true);
                m_damagable.gameObject.layer = LayerMask.NameToLayer("Player");
                m_damagable.InitialLayer = LayerMask.NameToLayer("Player");

                if (m_turnCharacterOff)
                {
                    c.Components.Animator.DeactivateWalkCycle();
                    c.Components.Animator.gameObject.SetActive(false);
                }
                else
                {
                    c.Components.SortingGroup.enabled = true;
                }

                if (c.Components.DisappearParticles != null)
                {
                    Instantiate(c.Components.DisappearParticles, c.transform.position, Quaternion.identity);
                }

                c.Components.Shadow.gameObject.SetActive(false);
                c.Components.Rigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
                c.Components.Collider.isTrigger = true;
                // With a trigger collider and all constraints frozen, the player stays parked at
                // the target point.
                c.transform.position = m_targetPosition.position;
                foreach (GameObject go in m_objectsToActivate)
                {
                    go.SetActive(true);
                }
                // A hideout-specific hide animation takes priority; without one, the player's own
                // animator shows the Hiding state.
                if (m_animator != null && !string.IsNullOrEmpty(m_hideAnimationName))
                {
                    m_animator.Play(m_hideAnimationName);
                }
                else
                {
                    c.Components.Animator.SetAnimatorParameter("Hiding", true);
                }
                PlayerHiddenHere = true;
                c.Components.DetectionRange.gameObject.SetActive(false);
                c.Stats.IsInvulnerable = true;

                // Two-handed weapons are unequipped, with the random drop vector turned off,
                // before the player hides.
                if(c.Stats.HasWeapon && c.Stats.CurrentWeapon.Item.TwoHanded)
                {
                    c.Actions.AddRandomDropVector = false;
                    c.Actions.EquipWeapon(null, false, true);
                }

                // OnHide is one-shot: it is invoked once and then cleared, so subscribers must
                // register again for the next hide.
                c.Actions.OnHide?.Invoke();
                c.Actions.OnHide = null;

                // Writes back any sorting values left from an earlier hide and empties the map, so
                // the Add calls in FinishSort start from an empty map.
                foreach (var comp in m_sortingGroupValues.Keys)
                {
                    comp.Components.SortingGroup.sortingLayerName = m_sortingGroupValues[comp].SortingName;
                    comp.Components.SortingGroup.sortingOrder = m_sortingGroupValues[comp].SortingOrder;
                    comp.Components.SortingGroup.enabled = m_sortingGroupValues[comp].Enabled;
                }
                m_sortingGroupValues.Clear();

                // Counts the companions actually sent in, giving each one a longer snap delay than
                // the last.
                var index = 0;

                // Companions are ordered by horizontal distance, so the closest ones snap in
                // earliest.
                foreach (var comp in c.Stats.GetFollowingCompanions().OrderBy(x => Mathf.Abs(x.transform.position.x - c.transform.position.x)))
                {
                    // A companion that an enemy is targeting stays out; once combat ends, its
                    // wait-for-player delegate is queued on the player's OnUnHide.
                    if (CombatManager.InCombat && CombatManager.GetEnemies().Any(e => e.Stats.TargetCharacter == comp))
                    {
                        System.Action combatEnd = () =>
                        {
                            c.Actions.OnUnHide += comp.Actions.WaitForPlayerUntil(null);
                        };

                        // The second handler unsubscribes the combined delegate, so the callback
                        // runs only on the first combat end.
                        combatEnd += () =>
                        {
                            CombatManager.OnCombatEnd -= combatEnd;
                        };

                        CombatManager.OnCombatEnd += combatEnd;
                        continue;
                    }

                    // Companions on a WaitForLeaveArea trap waypoint skip this check. Others on a
                    // different layer more than 1 unit apart vertically, or too far apart
                    // horizontally, are told to wait; with the default max of 4, a companion 5
                    // units away stays out.
                    if (comp.Stats.TrapEnterWaypoint == null || comp.Stats.TrapEnterWaypoint.WaypointType != Waypoint.WaypointTypes.WaitForLeaveArea)
                    {
                        // Prevents companions from hiding with a player if there's a level layer difference
                        if ((comp.Stats.CurrentLayer != LayerManager.CurrentPlayerLayer && Mathf.Abs(comp.transform.position.y - c.transform.position.y) > 1f) || Mathf.Abs(comp.transform.position.x - c.transform.position.x) > m_maxCompanionDistance)
                        {
                            c.Actions.OnUnHide += comp.Actions.WaitForPlayerUntil(null);
                            continue;
                        }
                    }

                    // Makes a visible companion part of the hideout: it saves the companion's
                    // sorting state, draws it on Decoration order 1, freezes it, disables its
                    // colliders and pickup, and places it beside the target.
                    void FinishSort()
                    {
                        // Dictionary.Add throws if the companion is already a key, so this depends
                        // on the map having been cleared or the entry removed beforehand.
                        m_sortingGroupValues.Add(comp, new SortingGroupValues(comp.Components.SortingGroup.sortingLayerName, comp.Components.SortingGroup.sortingOrder, comp.Components.SortingGroup.enabled));
                        comp.Components.SortingGroup.sortingLayerName = "Decoration";
                        comp.Components.SortingGroup.sortingOrder = 1;
                        comp.Components.SortingGroup.enabled = true;
                        comp.Components.Shadow.gameObject.SetActive(false);
                        comp.Components.Rigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
                        comp.Components.Rigidbody.velocity = Vector2.zero;
                        comp.Components.Collider.enabled = false;
                        comp.Components.WaypointCollider.enabled = false;
                        comp.transform.position = m_targetPosition.position;
                        if (comp.TryGetComponent(out PickupItem pickup))
                        {
                            pickup.EnablePickup = false;
                        }

                        // A companion with no trap waypoint that stands on a WaitForLeaveArea
                        // waypoint triggers that waypoint's action; First cannot fail here because
                        // Any or the cache has already matched.
                        if (comp.Stats.TrapEnterWaypoint == null)
                        {
                            if (m_leaveAreaWaypoint != null || Physics2D.OverlapPointAll(comp.transform.position).Any(col => { return col.TryGetComponent(out Waypoint wp) && wp.WaypointType == Waypoint.WaypointTypes.WaitForLeaveArea; }))
                            {
                                if (m_leaveAreaWaypoint == null)
                                {
                                    m_leaveAreaWaypoint = Physics2D.OverlapPointAll(comp.transform.position).First(col => { return col.TryGetComponent(out Waypoint wp) && wp.WaypointType == Waypoint.WaypointTypes.WaitForLeaveArea; }).GetComponent<Waypoint>();
                                }

                                m_leaveAreaWaypoint.WaypointAction(comp);
                            }
                        }

                        // Picks a side at random: left offsets range from minus the range to minus
                        // the minimum distance, right offsets from the minimum distance to the
                        // range.
                        if (UtilityFunctions.CoinFlip())
                        {
                            comp.transform.position += Vector3.right * Random.Range(m_companionPositionRange * -1, -m_minDistanceToPlayer);
                        }
                        else
                        {
                            comp.transform.position += Vector3.right * Random.Range(m_companionPositionRange, m_minDistanceToPlayer);
                        }

                        comp.Stats.HasMovementTarget = false;

                        // A two-handed weapon is dropped first, and the hide animation is delayed
                        // by one frame.
                        if (comp.Stats.HasWeapon && comp.Stats.CurrentWeapon.Item.TwoHanded)
                        {
                            comp.Actions.EquipWeapon(null, false, true);
                            StartCoroutine(UtilityFunctions.WaitFrames(1, () => StartHiding()));
                            return;
                        }

                        StartHiding();
                    }

                    // Puts the companion in its Hiding animation and hooks the player's next door
                    // entry, so a companion still hidden is released if the player leaves through
                    // a door.
                    void StartHiding()
                    {
                        comp.Components.Animator.SetAnimatorParameter("Hiding", true);
                        comp.Components.Animator.SetAnimatorParameter("Walking", false);
                        comp.Components.Animator.DeactivateWalkCycle();

                        if (comp.Components.SpeedLinesInstance != null)
                        {
                            comp.Components.SpeedLinesInstance.transform.position = comp.transform.position + Vector3.up;
                        }

                        // Declared before assignment so the lambda can unsubscribe itself after
                        // its single run.
                        System.Action<Door> enterDoorFallback = null;
                        enterDoorFallback = (x) =>
                        {
                            if (comp.Stats.HiddenInHideout)
                            {
                                UnHideCharacter(comp);
                                comp.Stats.HiddenInHideout = false;
                                if (comp.Stats.HideoutLeaveRoutine != null)
                                {
                                    // Any pending leave routine is stopped through
                                    // GameManager.Instance before its reference is cleared.
                                    GameManager.Instance.StopCoroutine(comp.Stats.HideoutLeaveRoutine);
                                }
                                comp.Stats.HideoutLeaveRoutine = null;
                                comp.Stats.ClearWaypoints(false);
                            }

                            c.Actions.OnEnterDoor -= enterDoorFallback;
                        };

                        c.Actions.OnEnterDoor += enterDoorFallback;
                    }

                    // Runs when WaitForSnap fires OnTargetReached: it hides or sorts the
                    // companion, marks it as in this hideout, and clears the callback so it runs
                    // only once.
                    System.Action a = () =>
                    {
                        if (m_turnCharacterOff)
                        {
                            comp.gameObject.SetActive(false);
                            comp.Stats.HasMovementTarget = false;
                        }
                        else if (comp.Stats.IsPickedUp)
                        {
                            // A carried companion is only sorted after it is put down, and only if
                            // the player is still hidden by then.
                            UtilityFunctions.WaitUntil(() => { return !comp.Stats.IsPickedUp; }, () =>
                            {
                                if (c.Stats.HiddenInHideout)
                                {
                                    FinishSort();
                                }
                            });
                        }
                        else
                        {
                            FinishSort();
                        }

                        comp.Utilities.OnTargetReached = null;
                        comp.Stats.CurrentHideOut = this;
                        comp.Stats.HiddenInHideout = true;

                        // Companions that entered from a WaitForLeaveArea waypoint get a routine
                        // that releases them once that waypoint is gone or the player has left its
                        // area; the null check limits this to one routine per companion.
                        if (comp.Components.CurrentTrap == null && comp.Stats.TrapEnterWaypoint != null && comp.Stats.TrapEnterWaypoint.WaypointType == Waypoint.WaypointTypes.WaitForLeaveArea && comp.Stats.HideoutLeaveRoutine == null)
                        {
                            comp.Stats.HideoutLeaveRoutine = UtilityFunctions.WaitUntil(() => { return comp.Stats.TrapEnterWaypoint == null || !comp.Stats.TrapEnterWaypoint.PlayerInArea;  }, () =>
                            {
                                UnHideCharacter(comp);
                            });
                        }
                    };

                    // Play teleport effect
                    if(comp.Components.TeleportSpeedLines != null && comp.Components.SpeedLinesInstance == null)
                    {
                        // Only one speed-lines instance exists per companion; StartHiding moves it
                        // and UnHide destroys it.
                        comp.Components.SpeedLinesInstance = Instantiate(comp.Components.TeleportSpeedLines, comp.transform.position + Vector3.up, Quaternion.identity).gameObject;
                    }

                    // Freezes the companion before it moves: it becomes invulnerable and loses
                    // combat membership, input and waypoints.
                    comp.Stats.IsInvulnerable = true;

                    comp.Stats.JustEnteredDoor = true;

                    CombatManager.RemoveCompanion(comp);
                    comp.Stats.InputAllowed = false;
                    comp.Components.Rigidbody.velocity = Vector2.zero;
                    comp.Stats.Waypoints.Clear();
                    // HasMovementTarget stays true until the snap callback runs; if the player
                    // unhides first, UnHide only clears this flag and skips restoring the
                    // companion.
                    comp.Stats.HasMovementTarget = true;

                    // An idle dialogue with this companion is cancelled; a conversation in
                    // progress is left alone.
                    if (c.Components.DialogueManager.CurrentDialogueTrigger == comp.Components.DialogueTrigger && !(comp.Components.DialogueTrigger as CompanionDialogueTrigger).DialogueOptions.Talking)
                    {
                        comp.Components.DialogueTrigger.CancelThis(true);
                    }

                    // Added with +=, so the snap also fires any other OnTargetReached handlers;
                    // the callback then clears them all.
                    comp.Utilities.OnTargetReached += a;

                    // Because index is incremented before use, the delays are 0.2 s, 0.4 s and 0.6
                    // s for the first three companions.
                    StartCoroutine(WaitForSnap(comp, ++index * c_companionMoveInterval));
                }
            }

            // Runs for every character: movement stops now, and AllowMovementAgain re-enables it
            // after half a second if someone is still hidden here.
            c.Stats.AllowMovement = false;
            c.Stats.Direction = Vector2.zero;
            m_characterHidden = c;
            StartCoroutine(AllowMovementAgain());
        }

        /// <summary>
        /// Makes the character back appear
        /// </summary>
        public void UnHide()
        {
            // Precondition: a character must be hidden here, because m_characterHidden is read
            // below without a null check.
            if (!CanExit)
            {
                return;
            }

            if (m_characterHidden.Stats.CharacterType == CharacterTypes.Player)
            {
                // Reverses Hide for the player: the hit receiver is switched off and moved to the
                // Background layer, and physics, visuals and detection come back.
                m_damagable.gameObject.SetActive(false);
                m_damagable.gameObject.layer = LayerMask.NameToLayer("Background");

                if (m_turnCharacterOff)
                {
                    m_characterHidden.Components.Animator.gameObject.SetActive(true);
                }
                else
                {
                    m_characterHidden.Components.SortingGroup.enabled = false;
                }
                m_characterHidden.Components.Shadow.gameObject.SetActive(true);
                m_characterHidden.Components.Rigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;
                m_characterHidden.Components.Collider.isTrigger = false;
                foreach (GameObject go in m_objectsToActivate)
                {
                    go.SetActive(false);
                }
                if (m_animator != null && !string.IsNullOrEmpty(m_leaveAnimationName))
                {
                    m_animator.Play(m_leaveAnimationName);
                }
                else
                {
                    m_characterHidden.Components.Animator.SetAnimatorParameter("Hiding", false);
                }
                PlayerHiddenHere = false;
                m_characterHidden.Components.DetectionRange.gameObject.SetActive(true);
                m_characterHidden.Stats.IsInvulnerable = false;

                // Delivers and then discards delegates queued during Hide, such as the
                // wait-for-player callbacks for companions left outside.
                m_characterHidden.Actions.OnUnHide?.Invoke();
                m_characterHidden.Actions.OnUnHide = null;

                foreach (var comp in m_characterHidden.Stats.GetFollowingCompanions())
                {
                    // Companions tied to a WaitForLeaveArea waypoint are skipped here; their own
                    // leave routine releases them.
                    if (comp.Stats.TrapEnterWaypoint != null && comp.Stats.TrapEnterWaypoint.WaypointType == Waypoint.WaypointTypes.WaitForLeaveArea)
                    {
                        continue;
                    }

                    comp.Utilities.OnTargetReached = null;
                    comp.Stats.IsInvulnerable = false;
                    comp.Stats.HiddenInHideout = false;
                    comp.Stats.InputAllowed = true;
                    comp.Stats.CurrentHideOut = null;
                    if (comp.TryGetComponent(out PickupItem pickup))
                    {
                        pickup.EnablePickup = true;
                    }
                    // Destroy teleport effect
                    if (comp.Components.SpeedLinesInstance != null)
                    {
                        Destroy(comp.Components.SpeedLinesInstance);
                    }
                    // Companions rejoin combat only if a fight is running at this moment.
                    if(CombatManager.InCombat)
                    {
                        CombatManager.AddCompanion(comp);
                    }
                    // A companion still on its way in was never sorted or deactivated, so clearing
                    // the flag is all it needs.
                    if (comp.Stats.HasMovementTarget)
                    {
                        comp.Stats.HasMovementTarget = false;
                        continue;
                    }

                    if (m_turnCharacterOff)
                    {
                        comp.gameObject.SetActive(true);
                    }
                    else
                    {
                        // Sorting values are written back only if FinishSort saved them; a
                        // companion still waiting to be put down has none.
                        if (m_sortingGroupValues.ContainsKey(comp))
                        {
                            comp.Components.SortingGroup.sortingLayerName = m_sortingGroupValues[comp].SortingName;
                            comp.Components.SortingGroup.sortingOrder = m_sortingGroupValues[comp].SortingOrder;
                            comp.Components.SortingGroup.enabled = m_sortingGroupValues[comp].Enabled;

                            m_sortingGroupValues.Remove(comp);
                        }

                        comp.Components.Shadow.gameObject.SetActive(true);
                        comp.Components.Rigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;
                        comp.Components.Collider.enabled = true;
                        comp.Components.WaypointCollider.enabled = true;
                        comp.Components.Animator.SetAnimatorParameter("Hiding", false);
                    }

                    // After a hit while hidden, each released companion is launched upward by its
                    // JumpForce with a small random sideways push.
                    if (m_damaged)
                    {
                        comp.Actions.AddForce((Vector2.up * comp.Stats.JumpForce) + (Vector2.right * Random.Range(-1, 1)), true, true);
                    }
                }
            }

            // Shared reset for any hidden character; after this the hideout is empty and
            // HandleDamage ignores hits.
            m_characterHidden.Stats.AllowMovement = true;
            m_characterHidden.Stats.CurrentHideOut = null;
            m_characterHidden.Stats.HiddenInHideout = false;
            m_characterHidden = null;
            m_damaged = false;
        }

        /// <summary>
        /// Releases one companion without touching the player; the door fallback and the
        /// WaitForLeaveArea routine use it. It does not clear HiddenInHideout, which the door
        /// fallback sets separately.
        /// </summary>
        public void UnHideCharacter(Character c)
        {
            c.Utilities.OnTargetReached = null;
            c.Stats.IsInvulnerable = false;
            c.Stats.InputAllowed = true;
            c.Stats.CurrentHideOut = null;
            c.Stats.HideoutLeaveRoutine = null;
            if (c.TryGetComponent(out PickupItem pickup))
            {
                pickup.EnablePickup = true;
            }
            if (CombatManager.InCombat)
            {
                CombatManager.AddCompanion(c);
            }
            // Same early exit as in UnHide, for a companion that never finished snapping in.
            if (c.Stats.HasMovementTarget)
            {
                c.Stats.HasMovementTarget = false;
                return;
            }

            if (m_turnCharacterOff)
            {
                c.gameObject.SetActive(true);
            }
            else
            {
                if (m_sortingGroupValues.ContainsKey(c))
                {
                    c.Components.SortingGroup.sortingLayerName = m_sortingGroupValues[c].SortingName;
                    c.Components.SortingGroup.sortingOrder = m_sortingGroupValues[c].SortingOrder;
                    c.Components.SortingGroup.enabled = m_sortingGroupValues[c].Enabled;

                    m_sortingGroupValues.Remove(c);
                }

                c.Components.Shadow.gameObject.SetActive(true);
                c.Components.Rigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;
                c.Components.Collider.enabled = true;
                c.Components.WaypointCollider.enabled = true;
                c.Components.Animator.SetAnimatorParameter("Hiding", false);
            }
        }

        /// <summary>
        /// Instantly parks the player or a companion in the hideout, with no staggered move,
        /// particles or hide animation, leaving it frozen, invulnerable and marked as hidden here.
        /// </summary>
        public void HideWithoutAnimation(Character c)
        {
            if (!CanExit)
            {
                c.Stats.InputAllowed = false;
            }

            m_damagable.gameObject.SetActive(true);
            m_damagable.gameObject.layer = LayerMask.NameToLayer("Player");
            m_damagable.InitialLayer = LayerMask.NameToLayer("Player");
            foreach (GameObject go in m_objectsToActivate)
            {
                go.SetActive(true);
            }

            // Restores sorting for stored companions that are no longer in this hideout; those
            // still hidden here keep their Decoration sorting.
            foreach (var comp in m_sortingGroupValues.Keys)
            {
                if(comp.Stats.CurrentHideOut == this)
                {
                    continue;
                }

                if(m_sortingGroupValues.TryGetValue(comp, out SortingGroupValues groupValue))
                {
                    comp.Components.SortingGroup.sortingLayerName = groupValue.SortingName;
                    comp.Components.SortingGroup.sortingOrder = groupValue.SortingOrder;
                    comp.Components.SortingGroup.enabled = groupValue.Enabled;
                }
            }

            // ToList copies the keys so entries can be removed while looping; c's own entry is
            // dropped too, so the Add below cannot hit a duplicate key.
            foreach (var comp in m_sortingGroupValues.Keys.Where(x => x.Stats.CurrentHideOut != this || x == c).ToList())
            {
                m_sortingGroupValues.Remove(comp);
            }

            // A companion is drawn behind decoration, removed from combat, input, waypoints and
            // pickup, and offset sideways as in FinishSort.
            if (c.Stats.CharacterType == CharacterTypes.Companion)
            {
                m_sortingGroupValues.Add(c, new SortingGroupValues(c.Components.SortingGroup.sortingLayerName, c.Components.SortingGroup.sortingOrder, c.Components.SortingGroup.enabled));
                c.Components.SortingGroup.sortingLayerName = "Decoration";
                c.Components.SortingGroup.sortingOrder = 1;
                c.Stats.JustEnteredDoor = true;

                CombatManager.RemoveCompanion(c);
                c.Stats.InputAllowed = false;
                c.Stats.Waypoints.Clear();
                c.Components.WaypointCollider.enabled = false;
                c.Components.Collider.enabled = false;
                if (c.TryGetComponent(out PickupItem pickup))
                {
                    pickup.EnablePickup = false;
                }
                if (UtilityFunctions.CoinFlip())
                {
                    c.transform.position += Vector3.right * Random.Range(m_companionPositionRange * -1, -m_minDistanceToPlayer);
                }
                else
                {
                    c.transform.position += Vector3.right * Random.Range(m_companionPositionRange, m_minDistanceToPlayer);
                }

                // Uses the current player's dialogue manager, because no player is passed in here.
                if (Player.CurrentPlayer.Components.DialogueManager.CurrentDialogueTrigger == c.Components.DialogueTrigger && !(c.Components.DialogueTrigger as CompanionDialogueTrigger).DialogueOptions.Talking)
                {
                    c.Components.DialogueTrigger.CancelThis(true);
                }
            }
            else if (c.Stats.CharacterType == CharacterTypes.Player)
            {
                // Only the player becomes m_characterHidden, so only the player receives forwarded
                // damage and is released by UnHide.
                m_characterHidden = c;
                PlayerHiddenHere = true;
                c.Components.DetectionRange.gameObject.SetActive(false);
                c.Components.Collider.isTrigger = true;
            }

            // Common to both kinds: the SortingGroup stays enabled and the character is frozen at
            // the target point.
            c.Components.SortingGroup.enabled = true;
            c.Components.Shadow.gameObject.SetActive(false);
            c.Components.Rigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
            c.Components.Rigidbody.velocity = Vector2.zero;
            c.transform.position = m_targetPosition.position;
            c.Stats.IsInvulnerable = true;

            c.Stats.HasMovementTarget = false;

            c.Components.Animator.SetAnimatorParameter("Walking", false);
            c.Components.Animator.DeactivateWalkCycle();
            // Clearing OnTargetReached drops any snap callback still pending from an earlier Hide.
            c.Utilities.OnTargetReached = null;

            c.Stats.CurrentHideOut = this;
            c.Stats.HiddenInHideout = true;
        }

        /// <summary>
        /// Runs on every hit to the hideout's Damagable: it handles the spike puzzle lock, then
        /// forwards the hit to the hidden character if the hit's type and source qualify.
        /// </summary>
        private void HandleDamage()
        {
            m_damagable.ReenableDamagable(10_000);

            // This is exclusively for the puzzle to reset spikes after some time
            if (m_damagable.LastDamageSource.GameObject.TryGetComponent(out PuzzleCeilingSpikes puzzleSpikes))
            {
                CanExit = false;

                if(m_characterHidden != null)
                {
                    m_characterHidden.Stats.InputAllowed = false;
                }

                // Each spike hit adds another handler; the first movement end reported with false
                // unlocks the exit and clears every handler on OnMovementEnd.
                puzzleSpikes.OnMovementEnd += (x) =>
                {
                    if(!x)
                    {
                        CanExit = true;

                        if (m_characterHidden != null)
                        {
                            m_characterHidden.Stats.InputAllowed = true;
                        }

                        puzzleSpikes.OnMovementEnd = null;
                    }
                };
            }

            // Hits are dropped when nobody is hidden or when the damage type is not flagged in
            // m_damagedBy.
            if (m_characterHidden == null || !CanBeDamagedBy(m_damagable.LastDamageSource.DamageType))
            {
                return;
            }

            // A weapon with no owner counts as thrown; such hits are ignored unless
            // m_damagedByThrow is set.
            if (!m_damagedByThrow && m_damagable.LastDamageSource.GameObject.TryGetComponent(out Weapon weapon) && weapon.Owner == null)
            {
                return;
            }

            m_damaged = true;
            // Forwards the amount, type, animation type and source of the last hit to the hidden
            // character.
            m_characterHidden.Actions.GetDamaged(m_damagable.LastDamageAmount, 0.5f, m_damagable.LastDamageSource.DamageType, m_damagable.LastDamageSource.DamageAnimationType, m_damagable.LastDamageSource.GameObject, true);
        }
        private void DestroyHideout()
        {

        }

        /// <summary>
        /// Maps each DamageOnTouch type to its matching flag; None and any type without a case
        /// return false.
        /// </summary>
        private bool CanBeDamagedBy(DamageOnTouch.DamageTypes dt)
        {
            switch (dt)
            {
                case DamageOnTouch.DamageTypes.None:
                    return false;
                case DamageOnTouch.DamageTypes.NudeOnly:
                    return m_damagedBy.HasFlag(HideoutDamageTypes.NudeOnly);
                case DamageOnTouch.DamageTypes.Regular:
                    return m_damagedBy.HasFlag(HideoutDamageTypes.Regular);
                case DamageOnTouch.DamageTypes.TwoHit:
                    return m_damagedBy.HasFlag(HideoutDamageTypes.TwoHit);
                case DamageOnTouch.DamageTypes.TwoHitSolid:
                    return m_damagedBy.HasFlag(HideoutDamageTypes.TwoHitSolid);
                case DamageOnTouch.DamageTypes.TwoHitDrop:
                    return m_damagedBy.HasFlag(HideoutDamageTypes.TwoHitDrop);
                case DamageOnTouch.DamageTypes.HatsOff:
                    return m_damagedBy.HasFlag(HideoutDamageTypes.HatsOff);
                case DamageOnTouch.DamageTypes.Instakill:
                    return m_damagedBy.HasFlag(HideoutDamageTypes.Instakill);
                case DamageOnTouch.DamageTypes.TeethOnly:
                    return m_damagedBy.HasFlag(HideoutDamageTypes.TeethOnly);
                default:
                    return false;
            }
        }


        /// <summary>
        /// Started by Hide; movement returns after half a second, and nothing happens if the
        /// character has unhidden in the meantime.
        /// </summary>
        private System.Collections.IEnumerator AllowMovementAgain()
        {
            yield return new WaitForSeconds(.5f);
            if (m_characterHidden != null)
            {
                m_characterHidden.Stats.AllowMovement = true;
            }
        }

        /// <summary>
        /// Waits the staggered delay, spawns disappear particles, snaps the companion to the target
        /// and fires OnTargetReached, which runs the callback Hide registered.
        /// </summary>
        private System.Collections.IEnumerator WaitForSnap(Character c, float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            if (c.Components.DisappearParticles != null)
            {
                Instantiate(c.Components.DisappearParticles, c.transform.position, Quaternion.identity);
            }

            c.transform.position = m_targetPosition.position;

            c.Utilities.OnTargetReached?.Invoke();
        }
    }
}

/*
 * A trap hook that drops and rises along y in repeated legs, grabs a character through its
 * HookOnTouch child, and either kills it or strips its armor. Awake rolls random timings and
 * distance from the inspector ranges. OnEnable places the hook and starts the loop for a plain
 * hook, while aiming, triple and rhythm hooks wait for StartSpecialHook. HookCoroutine moves one
 * leg, pauses and starts the opposite leg. HookOnTouch calls GrabPlayerAction mid-drop, which
 * restarts the loop with a short rise. Items spawned at Start or taken from armored characters
 * hang from m_hookedObjectParent until they are hit or picked up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.LevelLayers;
using LuckyTower.Sound;
using LuckyTower.Items;
using UnityEngine;

public class Hook : Trap
{
    #region FIELDS
    [Tooltip("Between going up and down, pause for X seconds.")]
    [SerializeField, MinMaxSlider(0, 5)] private Vector2 m_pauseDuration;
    [Tooltip("Ensures that multiple hook in one room start at a different time.")]
    [SerializeField, MinMaxSlider(0, 5)] private Vector2 m_delayTime;
    [Tooltip("Before going down, how long should the anticipation play?")]
    [SerializeField] private float m_anticipationDuration;
    [Space]
    [Tooltip("Travel distance moving downwards.")]
    [SerializeField, MinMaxSlider(2f, 6f)] private Vector2 m_travelWidthRange;
    [Tooltip("Speed when moving up.")]
    [SerializeField, MinMaxSlider(0f, 5f)] private Vector2 m_timeUntilUp;
    [Tooltip("Speed when moving down.")]
    [SerializeField, MinMaxSlider(0f, 5f)] private Vector2 m_timeUntilDown;
    /// <summary>
    /// Evaluated with the leg's normalized time and multiplied by m_travelWidth, so a curve that
    /// ends at 1 moves the hook exactly m_travelWidth per leg.
    /// </summary>
    [SerializeField] private AnimationCurve m_movementCurve; 
    [Space]
    [Tooltip("if Hook is used in a prefab, add a start position to ensure it will stick to the given position.")]
    [SerializeField] private Transform m_forcedStartPos;
    /// <summary>
    /// When both range transforms are set, OnEnable picks the forced start x uniformly between
    /// their x positions and keeps the forced start's y and z.
    /// </summary>
    [SerializeField] private Transform m_startPosRange1;
    [SerializeField] private Transform m_startPosRange2;
    [Space]
    [SerializeField] private HookOnTouch m_hookOnTouch;
    [SerializeField] private int m_damage = 1;
    [SerializeField] private BoxCollider2D m_hookOnTouchCollider;
    [SerializeField] private float m_enableHookOnTouchDuration = .5f;
    /// <summary>
    /// Local position the grabbed character is put at under m_hookedObjectParent.
    /// </summary>
    [SerializeField] private Vector3 m_playerHookPosition;
    /// <summary>
    /// Only this transform's local position and scale are copied onto a hooked item; the item is
    /// parented to m_hookedObjectParent, not to this transform.
    /// </summary>
    [SerializeField] private Transform m_itemHookedTransform;
    [SerializeField] private GameObject m_hookWound;
    [SerializeField] private GameObject m_hookedObjectParent;
    [Space]
    [Header("Special Hook")]
    [SerializeField] private bool m_isAimingHook;
    [SerializeField] private bool m_isTripleHook;
    [SerializeField] private bool m_isRythmHook;
    /// <summary>
    /// Passed to the triple-trap behaviour when this hook finishes rising.
    /// </summary>
    [SerializeField] private int m_index;
    [SerializeField] private AimingTrapBehaviour m_aimingTrap;
    [SerializeField] private MovingTripleTrapsBehaviour m_tripleTrap;
    [SerializeField] private Animator m_jiggleAnimator;
    [Space]
    [Header("Spawn with Hooked Item")]
    [SerializeField, Range(0f, 1f)] private float m_hookedItemProbability;
    [SerializeField] private List<LuckyTower.Utilities.WeightedElement<PickupItem>> m_hookedItemOptions;
    [Header("SFX")]
    [SerializeField] private AdjustableAudioClip[] m_hitClips;

    private Collider2D m_damageOnTouch;
    private Animator m_hookAnimator;
    /// <summary>
    /// Recorded only on the first enable; later enables reuse it.
    /// </summary>
    private Vector3 m_startPos;
    
    private bool m_isStartPosSet;
    /// <summary>
    /// Set when the grabbed character wore armor; the next completed rise then releases the
    /// character.
    /// </summary>
    private bool m_hookedPlayerWithArmor;
    /// <summary>
    /// Set true only at the end of a special hook's rise. It stops HookCoroutine from scheduling
    /// another leg, so the hook rests at the top until StartSpecialHook runs again.
    /// </summary>
    private bool m_isHookTopPos;
    private bool m_isHookMovingUp;
    /// <summary>
    /// Set once a grabbed character is kept rather than released; OnEnable and StartSpecialHook
    /// then no longer start the loop.
    /// </summary>
    private bool m_disableHook;
    /// <summary>
    /// Once true, every new leg exits immediately and StartSpecialHook does nothing.
    /// </summary>
    private bool m_killedCharacter;
    private PickupItem m_hookedItem;
    private float m_finalPauseDuration;
    private float m_finalTimeUntilUp;
    private float m_finalTimeUntilDown;
    private float m_finalDelayTime;
    /// <summary>
    /// State of the current leg, shared inside HookCoroutine: elapsed time, leg length, starting y,
    /// direction sign and distance.
    /// </summary>
    private float m_currentTime;
    private float m_duration;
    private float m_currentYPosition;
    private float m_multiplier;
    private float m_travelWidth;
    /// <summary>
    /// Y of the HookOnTouch trigger when it fired; HookOnTouch writes it before invoking
    /// GrabPlayerAction.
    /// </summary>
    private float m_playerPosAtTrigger;
    
    private const string c_anticipationBool = "isAnticipation";
    private const string c_jiggleAnim = "hook_jiggle_anim";
    private const string c_specialItemDropTrigger = "drop";
    
    /// <summary>
    /// Assigned in Start, and HookOnTouch invokes it with a null check, so a grab before Start does
    /// nothing.
    /// </summary>
    public Action GrabPlayerAction;
    public Action ReleasePlayerAction;
    public bool KilledCharacter { get => m_killedCharacter; set => m_killedCharacter = value; }
    public float PlayerPosAtTrigger { get => m_playerPosAtTrigger; set => m_playerPosAtTrigger = value; }
    public Transform ForcedStartPos { get => m_forcedStartPos; set => m_forcedStartPos = value; }
    
    
    #endregion
    #region UNITY METHODS
    private void Awake()
    {
        // there will be numerous collider types using this script - damage on touch or hook
        m_hookAnimator = GetComponentInChildren<Animator>();
        // Each value is drawn once per instance, so hooks in one room get different pauses,
        // speeds, delays and distances; rise time and distance are drawn again after every rise.
        m_finalPauseDuration = UnityEngine.Random.Range(m_pauseDuration.x, m_pauseDuration.y);
        m_finalTimeUntilUp = UnityEngine.Random.Range(m_timeUntilUp.x, m_timeUntilUp.y);
        m_finalTimeUntilDown = UnityEngine.Random.Range(m_timeUntilDown.x, m_timeUntilDown.y);
        m_finalDelayTime = UnityEngine.Random.Range(m_delayTime.x, m_delayTime.y);
        m_travelWidth = UnityEngine.Random.Range(m_travelWidthRange.x, m_travelWidthRange.y);
    }

    private void Start()
    {
        GrabPlayerAction = () => GrabCharacter();
        ReleasePlayerAction = () => ReleaseCharacter();

        // get hooked item
        if (UnityEngine.Random.Range(0f, 1f) < m_hookedItemProbability)
        {
            // The item is spawned at the hanging point and hooked while no character is attached,
            // so HookItem skips the sorting-layer step for it.
            var pickupItem = Instantiate(LuckyTower.Utilities.WeightedElement<PickupItem>.GetRandomElement(m_hookedItemOptions), m_hookedObjectParent.transform.position, Quaternion.identity);

            var armor = pickupItem.GetComponentInChildren<Armor>();
            if (armor != null)
            {
                // Spawned armor is pre-damaged by m_damage but never below 1. Armor value 3 with
                // damage 1 becomes 2; value 1 stays 1, because Min(0, 1) is 0.
                int armorReduction = Math.Min(armor.CurrentArmorValue - 1, m_damage);
                armor.CurrentArmorValue -= armorReduction;
            }

            HookItem(pickupItem);
        }
    }

    private void OnEnable()
    {
        // A hook that has already caught and kept a character stays where it is. Rhythm hooks pass
        // this return, but the check further down still keeps them from starting their loop here.
        if ((m_disableHook || m_killedCharacter) && !m_isRythmHook)
        {
            return;
        }

        // A plain hook records its position on its first enable only.
        if (!m_isStartPosSet && !m_isTripleHook && !m_isAimingHook && !m_isRythmHook)
        {
            m_isStartPosSet = true;
            m_startPos = new Vector3(transform.position.x, transform.position.y, transform.position.z);
        }

        // The else branch runs on every plain-hook enable, because the block above has already set
        // the flag, and on later special-hook enables. It rerolls the forced start x whenever both
        // range transforms exist.
        if (!m_isStartPosSet && (m_isTripleHook || m_isAimingHook || m_isRythmHook))
        {
            m_isStartPosSet = true;
            m_startPos = new Vector3(transform.position.x, transform.position.y, transform.position.z);
        }
        else if (m_startPosRange1 != null && m_startPosRange2 != null)
        {
            float forcedStartPosX = UnityEngine.Random.Range(m_startPosRange1.position.x, m_startPosRange2.position.x);
            m_forcedStartPos.position = new Vector3(forcedStartPosX, m_forcedStartPos.position.y, m_forcedStartPos.position.z);
        }

        // The grab collider starts off; only EnableHookOnTouch switches it on, partway into a
        // drop.
        m_hookOnTouchCollider.enabled = false;

        // set start position
        transform.position = m_forcedStartPos ? m_forcedStartPos.position : m_startPos;

        // Only plain hooks start moving on their own; special hooks wait for StartSpecialHook.
        if (!m_isTripleHook && !m_isAimingHook && !m_isRythmHook && !m_disableHook)
            StartCoroutine(InitiateHook());
    }
    #endregion
    #region METHODS
    /// <summary>
    /// Entry point for aiming, triple and rhythm hooks. It marks the aiming trap as triggered and
    /// starts a drop without the initial random delay.
    /// </summary>
    public void StartSpecialHook()
    {
        if (m_killedCharacter)
        {
            return;
        }
        
        if (m_aimingTrap != null)
        {
            m_aimingTrap.TrapTriggered = true;
        }

        if (!m_disableHook)
        {
            StartCoroutine(InitiateHook());
        }
    }
    
    private IEnumerator InitiateHook()
    {
        // Plain hooks wait their random delay once before the first drop, so hooks in one room
        // fall out of step.
        if (!m_isTripleHook && !m_isAimingHook && !m_isRythmHook)
        {
            yield return new WaitForSeconds(m_finalDelayTime);
        }
        
        StartCoroutine(HookCoroutine(true));
    }
    
    /// <summary>
    /// Runs one leg of movement. A drop first plays the anticipation for m_anticipationDuration,
    /// then the hook moves from its current y by m_travelWidth along m_movementCurve. After the leg
    /// it handles release, stopping and the special-hook hand-offs. It then waits
    /// m_finalPauseDuration and, unless the hook rests at the top, starts the opposite leg, so the
    /// legs chain by each coroutine starting the next.
    /// </summary>
    private IEnumerator HookCoroutine(bool isGoingDown)
    {
        if (m_killedCharacter)
        {
            yield break;
        }

        m_isHookMovingUp = !isGoingDown;
    
        m_currentTime = 0f;
        m_duration = isGoingDown ? m_finalTimeUntilDown : m_finalTimeUntilUp;
        // Each leg starts from the current y. A drop and the rise after it use the same
        // m_travelWidth, because the width is rerolled only after a rise, so an ungrabbed hook
        // returns to its height.
        m_currentYPosition = transform.position.y;
        m_multiplier = isGoingDown ? -1f : 1f;
    
        if (isGoingDown)
        {
            m_isHookTopPos = false;

            if (m_hookAnimator != null)
            {
                m_hookAnimator.SetBool(c_anticipationBool, true);
            }
            
            yield return new WaitForSeconds(m_anticipationDuration);
            
            if (m_hookAnimator != null)
            {
                m_hookAnimator.SetBool(c_anticipationBool, false);
            }
        }
        
        if (!m_isHookMovingUp)
        {
            // Because the collider is switched on after a delay, the first
            // m_enableHookOnTouchDuration seconds of a drop cannot catch anyone.
            StartCoroutine(EnableHookOnTouch());
        }
    
        // With m_duration of 0 the loop body never runs, and the hook does not move during that
        // leg.
        while (m_currentTime < m_duration)
        {
            m_currentTime += Time.deltaTime;

            // On a rise, the grab collider is switched off once 0.43 s have passed.
            if (m_currentTime >= 0.43f && m_isHookMovingUp)
            {
                m_hookOnTouchCollider.enabled = false;
            }

            // Example: starting y 10, width 4, dropping, and a curve value of 0.5 at half time
            // give y = 10 + 4 * -1 * 0.5 = 8.
            transform.position = new Vector3(transform.position.x, m_currentYPosition + m_travelWidth * m_multiplier * m_movementCurve.Evaluate(m_currentTime / m_duration), transform.position.z);
            yield return null;
        }

        // An armored catch is let go only after the hook has fully risen with the character.
        if (m_hookedPlayerWithArmor && !isGoingDown)
        {
            ReleaseCharacter();
        }

        // A kept character makes the hook stop all of its coroutines and disable itself; triple
        // hooks are excluded and continue to their hand-off below.
        if (m_hookOnTouch.HookedPlayer && !m_hookedPlayerWithArmor && !m_isTripleHook)
        {
            StopAllCoroutines();
            m_disableHook = true;
        }
        
        // Special hooks wait the rolled delay at the top before handing control back.
        if (!isGoingDown && (m_isAimingHook || m_isTripleHook || m_isRythmHook))
        {
            yield return new WaitForSeconds(m_finalDelayTime);
        }

        // The aiming hook stops its coroutines and returns the aiming behaviour to its untriggered
        // idle state.
        if (!isGoingDown && m_isAimingHook)
        {
            m_isHookTopPos = !isGoingDown;
            StopAllCoroutines();

            if (m_killedCharacter)
            {
                yield break;
            }
            
            m_aimingTrap.TrapTriggered = false;
            m_aimingTrap.TrapReachedPlayerProp = false;
            m_aimingTrap.CurrentState = AimingTrapBehaviour.AimingTrapStates.idle;
        }

        if (!isGoingDown && m_isTripleHook)
        {
            m_isHookTopPos = !isGoingDown;
            StopAllCoroutines();

            // Range with int arguments excludes its upper bound, so this yields 0 or 1, and left
            // is chosen half the time.
            bool isLeft = UnityEngine.Random.Range(0, 2) == 0;

            if (!m_killedCharacter)
            {
                m_tripleTrap.StartCoroutines(isLeft, transform, m_index);
            }
        }

        if (!isGoingDown && m_isRythmHook)
        {
            m_isHookTopPos = !isGoingDown;
        }
        
        // Rise time and distance are rerolled after each rise, which also replaces the 0.4 s rise
        // and the distance set by a grab.
        if (!isGoingDown)
        {
            m_finalTimeUntilUp = UnityEngine.Random.Range(m_timeUntilUp.x, m_timeUntilUp.y);
            m_travelWidth = UnityEngine.Random.Range(m_travelWidthRange.x, m_travelWidthRange.y);
        }
    
        yield return new WaitForSeconds(m_finalPauseDuration);
        
        // Plain hooks never set m_isHookTopPos, so they keep alternating legs.
        if (!m_isHookTopPos)
        {
            StartCoroutine(HookCoroutine(!isGoingDown));
        }
    }

    private IEnumerator EnableHookOnTouch()
    {
        yield return new WaitForSeconds(m_enableHookOnTouchDuration);
        m_hookOnTouchCollider.enabled = true;
    }

    #region TRANSFORM TO HOOK WHEN HOOKED PLAYER
    /// <summary>
    /// Called through GrabPlayerAction from HookOnTouch during a drop. It cancels the running leg
    /// and starts a 0.4 s rise, then attaches the character under m_hookedObjectParent. Armored
    /// characters are kept for a later release; all others die.
    /// </summary>
    private void GrabCharacter()
    {
        // cam shake
        CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeSuperHeavyDamage, 0, 0, 0, m_hookOnTouch.gameObject);

        // play hook jiggle
        m_jiggleAnimator.Play(c_jiggleAnim);
        
        // adjustment coroutine - every new grabbed character has a different hooking position (start position)
        if (m_forcedStartPos != null)
        {
            // Because the rise starts at the current y, this width carries the hook back to the
            // forced start height. Example: forced start y 12 and trigger y 7 give 5.
            m_travelWidth = Mathf.Abs(m_forcedStartPos.position.y - m_playerPosAtTrigger);
        }

        m_finalTimeUntilUp = .4f; // remove float up duration for hooked chara

        // This also halts a pending EnableHookOnTouch and the current leg, so the new rise is the
        // only movement running.
        StopAllCoroutines();
        StartCoroutine(HookCoroutine(false));
        
        if (m_hookOnTouch.Character != null)
        {
            var malus = m_hookOnTouch.Character.gameObject;

            // play hit sfx
            AudioManager.Instance.PlayOneShot(m_hitClips);

            // play hook wound sprite
            m_hookWound.SetActive(true);

            // switch off collider when hooked
            m_hookOnTouchCollider.enabled = false;
                
            // Armor saves the character: it stays alive and is released after the rise, when
            // HandleArmor strips the armor or hangs it on the hook.
            if (m_hookOnTouch.Character.Stats.HasArmor)
            {
                // PartyMembers: armor - remove item
                m_hookedPlayerWithArmor = true;
            }
            else
            {
                //Regular Members: no armor - kill
                m_killedCharacter = true;
                if (m_hookOnTouch.Character.Stats.HasHelmet)
                {
                    m_hookOnTouch.Character.Actions.UnequipHelmet();
                }
                m_hookOnTouch.Character.Actions.Die();
            }

            // Pushing and pickup are switched off on a dead non-player character's own PickupItem,
            // so the hanging body cannot be moved or taken.
            if (m_hookOnTouch.Character.Stats.Dead && m_hookOnTouch.Character.Stats.CharacterType != CharacterTypes.Player)
            {
                m_hookOnTouch.Character.GetComponent<PickupItem>().EnableItemPush = false;
                m_hookOnTouch.Character.GetComponent<PickupItem>().EnablePickup = false;
            }

            if (m_hookOnTouch.Character.Stats.CharacterType == CharacterTypes.Player)
            {
                if (GameManager.Instance.RespawnSettings.Respawn)
                {
                    GameManager.Instance.ReparentRespawn = false;
                }
            }
                
            // immobilize
            m_hookOnTouch.Character.Utilities.StopInputImmediately();
            // A static body is not moved by physics, so the parented character follows the hook.
            m_hookOnTouch.Character.Components.Rigidbody.bodyType = RigidbodyType2D.Static;
            
            malus.transform.SetParent(m_hookedObjectParent.transform);
            malus.transform.localPosition = m_playerHookPosition;

            // For a killed character that has a PickupItem, picking it up hides the wound unless
            // an item still hangs on the hook. Survivors get their local rotation reset; killed
            // bodies keep theirs.
            if (m_killedCharacter)
            {
                var pickupItem = malus.GetComponent<PickupItem>();
                if (pickupItem != null)
                {
                    pickupItem.OnPickupEvent += (c) =>
                    {
                        if (m_hookedItem == null)
                        {
                            m_hookWound.SetActive(false);
                        }
                    };
                }
            }
            else
            {
                malus.transform.localRotation = Quaternion.identity;
            }
        }
    }

    /// <summary>
    /// Undoes a grab for an armored character at the end of a rise. It makes the character
    /// invulnerable until it is grounded, handles the armor, restores a dynamic body, upright
    /// rotation and input, and unparents it. It then clears the armored flag and HookOnTouch's
    /// latch, so a new grab can happen.
    /// </summary>
    private void ReleaseCharacter()
    {
        if (m_hookOnTouch.Character == null)
            return;
        
        // cam shake
        CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeHeavyDamage, 0, 0, 0, m_hookOnTouch.gameObject);

        // set invulnerable 
        m_hookOnTouch.Character.Stats.IsInvulnerable = true;
        // A local copy is needed because m_hookOnTouch.Character is cleared below, before the
        // grounded check completes.
        var character = m_hookOnTouch.Character;
        UtilityFunctions.WaitUntil(
            () => character.Utilities.IsGrounded(),
            () =>
            {
                character.Stats.IsInvulnerable = false;
            });

        // The wound stays visible while an item still hangs on the hook.
        if (m_hookedItem == null)
        {
            m_hookWound.SetActive(false);
        }

        // Must run while Character is still set, since HandleArmor reads that character's armor.
        HandleArmor();

        // release
        m_hookOnTouch.Character.Components.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
        m_hookOnTouch.Character.transform.rotation = Quaternion.identity;

        m_hookOnTouch.Character.Stats.InputAllowed = true;
        m_hookOnTouch.Character.transform.SetParent(null);
        m_hookedPlayerWithArmor = false;
        m_hookOnTouch.Character = null;
        m_hookOnTouch.HookedPlayer = false;
    }

    /// <summary>
    /// Armor loses m_damage. Non-solid armor, or solid armor that drops to 0 or below, is destroyed
    /// together with the item just dropped. Solid armor with value left, such as 3 minus 1 leaving
    /// 2, is unequipped and hung on the hook instead; if an item already hangs there, HookItem
    /// leaves it alone.
    /// </summary>
    private void HandleArmor()
    {
        m_hookOnTouch.Character.Stats.CurrentArmorInstance.CurrentArmorValue -= m_damage;

        if (m_hookOnTouch.Character.Stats.CurrentArmor.ArmorType != ArmorItem.ArmorTypes.Solid ||
            m_hookOnTouch.Character.Stats.CurrentArmorInstance.CurrentArmorValue <= 0)
        {
            m_hookOnTouch.Character.Stats.CurrentArmorInstance.OnDestroyEvent?.Invoke(true);
            m_hookOnTouch.Character.Actions.UnequipArmor();
            // Expects UnequipArmor to have set LastDroppedItem to the armor that was just removed.
            Destroy(m_hookOnTouch.Character.Stats.LastDroppedItem.gameObject);
        }
        else
        {
            var pickup = m_hookOnTouch.Character.Stats.ArmorItem;
            m_hookOnTouch.Character.Actions.UnequipArmor();
            HookItem(pickup);
        }
    }

    /// <summary>
    /// Only one item hangs at a time; a second call while m_hookedItem is set does nothing. When a
    /// character is on the hook, the character's layer is refreshed from its position, and its
    /// utilities assign sorting to the item's sorting group, or to its renderer when it has no
    /// sorting group.
    /// </summary>
    private void HookItem(PickupItem item)
    {
        if (m_hookedItem != null) 
        {
            return;
        }

        m_hookedItem = item;
        m_hookWound.SetActive(true);

        if (m_hookOnTouch.Character != null)
        {
            m_hookOnTouch.Character.Stats.CurrentLayer = LayerManager.GetOwnLayerWithPosition(m_hookOnTouch.Character.gameObject);

            if (item.SortingGroup != null)
            {
                m_hookOnTouch.Character.Utilities.AssignSortingLayer(item.SortingGroup, item.RenderLayer, item.RenderOrder);
            }
            else
            {
                m_hookOnTouch.Character.Utilities.AssignSortingLayer(item.Renderer, item.RenderLayer, item.RenderOrder);
            }
        }

        // play drop animation if an item is a special item and has an animator
        var specialItem = item.GetComponentInChildren<SpecialItem>();
        var animator = item.GetComponentInChildren<Animator>();
        
        if (specialItem != null && animator != null)
        {
            animator.SetTrigger(c_specialItemDropTrigger);
        }
            
        // The item is frozen at the hanging point and its pickup indicator is hidden until it is
        // picked up.
        item.Rigidbody.bodyType = RigidbodyType2D.Static;
        item.Rigidbody.velocity = Vector3.zero;
        item.DisablePickupIndicator = true;

        item.transform.SetParent(m_hookedObjectParent.transform);
        // Local values are copied from the marker, so they line up with it only if the marker sits
        // in m_hookedObjectParent's local space.
        item.transform.localPosition = m_itemHookedTransform.localPosition;
        item.transform.localScale = m_itemHookedTransform.localScale;
        item.transform.localRotation = Quaternion.identity;

        // Two self-removing handlers free the hook: a hit unparents the item, and a pickup
        // restores its indicator. Either one clears m_hookedItem when it still points at this
        // item, and hides the wound unless a character was killed here. The variable is declared
        // null first so the lambda can unsubscribe itself.
        Action<PickupItem> removeGetHitHandler = null;
        removeGetHitHandler = (p) =>
        {
            if (m_hookedItem == item)
            {
                m_hookedItem = null;
            }
            if (m_hookedItem == null && !m_killedCharacter)
            {
                m_hookWound.SetActive(false);
            }
            item.transform.SetParent(null);
            item.OnGetHitEvent -= removeGetHitHandler;
        };
        item.OnGetHitEvent += removeGetHitHandler;
        
        Action<Character> removePickupHandler = null;
        removePickupHandler = (c) =>
        {
            if (m_hookedItem == item)
            {
                m_hookedItem = null;
            }
            if (m_hookedItem == null && !m_killedCharacter)
            {
                m_hookWound.SetActive(false);
            }
            item.DisablePickupIndicator = false;
            item.OnPickupEvent -= removePickupHandler;
        };
        item.OnPickupEvent += removePickupHandler;
    }
    #endregion
    #endregion
}

/*
 * Switches a character between its animated graphics and a physics ragdoll, and keeps the ragdoll
 * posed correctly while it is carried. EnableRagdoll and DisableRagdoll flip the configured object
 * lists, CopyTransform and UberHingeJoint components, leg clothing and, for GamblerAnimator
 * characters, the animator's sprite; both return early when already in the requested state.
 * Assigning currPickupItem hooks the item's pickup and drop events to Pickup and Dropped, which in
 * turn attach the carrier's turn-around event to TurnToDirection, so joint angle offsets follow
 * the carrier's facing. DeathKnockBack throws the body on death and, if it is inactive, holds the
 * impulse until Update sees it active.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Component needed to enable Ragdolls.
/// References all required objects to produce a Ragdoll which can then interact with the PickupSystem
/// Disable his GameObject and enable One of his children to activate the ragdoll
/// </summary>
public class Ragdoll : MonoBehaviour
{
    /// <summary>
    /// Can set the ragdolls associated character. Certain logic will not work if it's not set! Is filled in automatically if spawned in by tower generation.
    /// Use the other variable for Ragdoll types without a Character GameObject
    /// </summary>
    [Header("One of both must be set!")]
    [SerializeField]
    public Character m_character;

    /// <summary>
    /// Handed to the pickup item as its GravityCollider when the ragdoll is enabled.
    /// </summary>
    [SerializeField]
    public Collider2D m_ragdollGravityCollider;

    #region Ragdoll logic

    /// <summary>
    /// Alternative search root for CopyTransform and UberHingeJoint components when there is no
    /// Character.
    /// </summary>
    [SerializeField]
    GameObject m_rootObject;

    /// <summary>
    /// If the currPickupItem is not assigned, the Ragdoll will throw a error. This might be intended as the Player gets the value assigned from outside later on!
    /// </summary>
    public PickupItem currPickupItem
    {
        get
        {
            return m_pickupItem;
        }
        set
        {
            // A null value is logged and ignored, so the current item and its subscriptions stay
            // in place.
            if (value == null)
            {
                DebugX.LogWarning("Ragdoll " + this.name + " of " + transform.parent.name + " couldn't find a PickupItem on it's own yet. This might be normal for Player, as there it gets set later", DebugX.Team.All, null);
                return;
            }

            // Only a different item is unsubscribed before the new one is hooked up.
            if (m_pickupItem != null && !m_pickupItem.Equals(value))
            {
                UnSubscribeFromPickupEvents(m_pickupItem);
            }

            m_pickupItem = value;
            SubscribeToPickupEvents(m_pickupItem);
        }
    } // Which item the Ragdoll is searching for, to subscribe to some events
    PickupItem m_pickupItem;
    #endregion

    #region other references
    [Tooltip("If the Ragdoll in it's Prefab is initally facing right")]
    public bool facingRight; // Used to calculate offset rotations.



    [Space(10)]
    [Header("Ragdoll Components")]
    [Header("All GameObjects and Components referenced here, turn on when enabling the Ragdoll!")]
    public GameObject[] objetsToTurnOn;

    /// <summary>
    /// When true, TurnToDirection inverts every requested direction before applying it.
    /// </summary>
    public bool Threesome
    {
        get
        {
            return _threesome;
        }
        set
        {
            _threesome = value;
        }
    }
    bool _threesome=false;

    #region clothes
    [Space(5)]
    [Header("Leg Components - Ragdoll")]
    public GameObject[] legsNude;
    public GameObject[] legsClothed;
    public GameObject[] underpants;

    [Header("Leg Components - Non-Ragdoll")]
    public GameObject[] legsNude_Graphics;
    public GameObject[] legsClothed_Graphics;
    public GameObject[] underpants_Graphics;
    #endregion

    #region components with caching
    /// <summary>
    /// The caches start as empty arrays, and an empty array is treated as not yet searched, so a
    /// hierarchy without the component is searched again on every access.
    /// </summary>
    Joint2D[] m_joints = new Joint2D[0];
    /// <summary>
    /// Automatically searches for and returns Joint2D's in itself and its children.
    /// </summary>
    public Joint2D[] joints
    {
        get
        {
            if (m_joints.Count() == 0)
            {
                m_joints = GetComponentsInChildren<Joint2D>(true);
            }
            return m_joints;
        }
    }

    CopyTransform[] m_copyTransforms = new CopyTransform[0];
    public CopyTransform[] copyTransforms
    {
        get
        {
            // The character hierarchy is searched first and the root object second, so when both
            // are set, the root object's components replace the character's.
            if (m_copyTransforms.Count() == 0)
            {
                if (m_character != null)
                {
                    m_copyTransforms = m_character.gameObject.GetComponentsInChildren<CopyTransform>(true);
                }

                if (m_rootObject != null)
                {
                    m_copyTransforms = m_rootObject.GetComponentsInChildren<CopyTransform>(true);
                }
            }
            return m_copyTransforms;
        }
    }

    UberHingeJoint[] m_uberHingeJoints = new UberHingeJoint[0];
    public UberHingeJoint[] uberHingeJoints
    {
        get
        {
            if (m_uberHingeJoints.Count() == 0)
            {
                if (m_character != null)
                {
                    m_uberHingeJoints = m_character.gameObject.GetComponentsInChildren<UberHingeJoint>(true);
                }

                if (m_rootObject != null)
                {
                    m_uberHingeJoints = m_rootObject.GetComponentsInChildren<UberHingeJoint>(true);
                }
            }
            return m_uberHingeJoints;
        }

    }

    AngleLimiter[] m_angleLimiter = new AngleLimiter[0];
    public AngleLimiter[] angleLimiter
    {
        get
        {
            // The first successful search also records each limiter's original angularOffset at
            // the same index; TurnToDirection mirrors from this snapshot, so repeated turns never
            // compound the offset.
            if (m_angleLimiter.Count() == 0)
            {
                m_angleLimiter = GetComponentsInChildren<AngleLimiter>(true);
                m_angleOffsets = new float[m_angleLimiter.Length];
                int c = 0;
                foreach (AngleLimiter angle in m_angleLimiter)
                {
                    m_angleOffsets[c] = angle.rela.angularOffset;
                    c++;
                }
            }
            return m_angleLimiter;
        }
    }
    #endregion

    bool m_initialized;
    bool m_isPickedUp;
    bool m_ragdollEnabled;
    /// <summary>
    /// Set by EnableTrousers and DisableTrousers so that DisableRagdoll can show the matching
    /// non-ragdoll leg graphics.
    /// </summary>
    private bool m_trousersActive;

    private Character m_pickingUpCharacter;
    private ReplaceColor m_replaceColor;
    #endregion
    #region Events and Delegates
    Action m_turnAroundAction;
    Action<Character> m_pickupAction;
    Action<bool> m_dropAction;
    #endregion
    void OnEnable()
    {
    }
    void Awake()
    {
        // The delegates are built once and stored so the same instances are added to and removed
        // from events; a fresh lambda at removal would not match and would leave the handler
        // attached.
        m_turnAroundAction = () => CarryingCharacterTurnsAround();
        m_pickupAction = (x) => Pickup(x);
        m_dropAction = (x) => Dropped(x);
    }


    private void OnDestroy()
    {
        // Detaches from the carrier and the pickup item, whose events would otherwise still hold
        // these delegates.
        if (m_pickingUpCharacter != null)
        {
            m_pickingUpCharacter.Actions.OnTurnAround -= m_turnAroundAction;
        }

        if (m_pickupItem != null)
        {
            m_pickupItem.OnPickupEvent -= m_pickupAction;
            m_pickupItem.OnDropEvent -= m_dropAction;
        }
    }


    #region Updates
    // Update is called once per frame
    void Update()
    {
        // Applies knockback that DeathKnockBack stored while the ragdoll was inactive, as soon as
        // it becomes active; the flag is cleared first so the impulse is added on one frame only.
        if (forceCached && gameObject.activeInHierarchy)
        {
            forceCached = false;
            m_character.Components.Rigidbody.AddForce(m_cachedKnockback, ForceMode2D.Impulse);
            m_character.Components.Rigidbody.AddTorque(m_cachedKnockbackTorque);
        }
    }
    #endregion
    #region Specific logic Handling
    public void TryAndFindPickupItem()
    {
        // With a Character, the PickupItem is looked up on the character object; otherwise the
        // nearest one upward in this hierarchy is used. A null result only logs a warning through
        // the setter.
        if (m_character)
        {
            currPickupItem = m_character.gameObject.GetComponent<PickupItem>();
        }
        else
        {
            currPickupItem = GetComponentInParent<PickupItem>();
        }
    }

    public void SubscribeToPickupEvents(PickupItem pickupItem)
    {
        if (pickupItem != null)
        {
            // Relies on the delegates created in Awake; before Awake they are null and nothing is
            // subscribed.
            pickupItem.OnPickupEvent += m_pickupAction;
            pickupItem.OnDropEvent += m_dropAction;
        }
    }

    public void UnSubscribeFromPickupEvents(PickupItem pickupItem)
    {
        if (pickupItem != null)
        {
            pickupItem.OnPickupEvent -= m_pickupAction;
            pickupItem.OnDropEvent -= m_dropAction;
        }
    }

    /// <summary>
    /// Turns of the character and turns on the ragdoll. This is the main function of the script.
    /// It assigns the associated character and turns on all game objects connected to the ragdoll.
    /// </summary>
    public void EnableRagdoll()
    {
        if (m_ragdollEnabled) // No need to call this if it's already enabled.
        {
            return;
        }

        m_ragdollEnabled = true;

        // The character's facing is passed to TurnToDirection inverted; without a character, a
        // positive world x scale counts as facing right.
        if (m_character != null)
        {
            TurnToDirection(!m_character.Stats.FacingRight());
            m_replaceColor = m_character.GetComponentInChildren<ReplaceColor>();
        }
        else
        {
            TurnToDirection(transform.lossyScale.x > 0);
        }

        // Ragdoll objects are switched on before the character's objects are switched off, and
        // then the bone-copying components are activated.
        foreach (GameObject obj in objetsToTurnOn)
        {
            obj.SetActive(true);
        }

        foreach (GameObject obj in objectsToTurnOff)
        {
            obj.SetActive(false);
        }
        foreach (CopyTransform copy in copyTransforms)
        {
            copy.Activate();
        }
        foreach (UberHingeJoint joint in uberHingeJoints)
        {
            joint.Activate();
        }

        // For GamblerAnimator characters the animator object's SpriteRenderer is hidden;
        // DisableRagdoll shows it again.
        if(m_character != null && m_character.Components.Animator is GamblerAnimator)
        {
            DebugX.Log("Gambler's Ragdoll has been activated", DebugX.Team.Zalsavel);
            if (m_character.Components.Animator.gameObject.TryGetComponent<SpriteRenderer>(out var animatorSpriteRenderer))
            {
                animatorSpriteRenderer.enabled = false;
            }
        }

        if (m_character != null)
        {
            // Only companions, companion types and the named character get trousers and underpants
            // matched to their current armor; other ragdolls keep their leg objects as configured.
            if (m_character.Stats.IsRandoCompanion || m_character.Stats.CharacterType == CharacterTypes.Companion || m_character.CharacterName == LocaDatabase.Characters.EvilWanst)
            {
                if (m_character.Stats.CurrentArmor.WearTrousers)
                {
                    EnableTrousers();
                }
                else
                {
                    DisableTrousers();
                }

                SetUnderpants();
            }
        }

        // From here on, the pickup item uses the ragdoll's collider as its GravityCollider.
        if (currPickupItem != null && m_ragdollGravityCollider != null)
        {
            currPickupItem.GravityCollider = m_ragdollGravityCollider;
        }
    }

    /// <summary>
    /// Disables the ragdoll and restores function of the associated Character.
    /// </summary>
    public void DisableRagdoll()
    {
        if (!m_ragdollEnabled) // No need to call this if it's already disabled.
        {
            return;
        }
        m_ragdollEnabled = false;

        // Reverses EnableRagdoll in the same order, then hides all ragdoll leg clothing regardless
        // of what was shown.
        foreach (GameObject obj in objetsToTurnOn)
        {
            obj.SetActive(false);
        }

        foreach (GameObject obj in objectsToTurnOff)
        {
            obj.SetActive(true);
        }

        foreach (CopyTransform copy in copyTransforms)
        {
            copy.DeActivate();
        }
        foreach (UberHingeJoint joint in uberHingeJoints)
        {
            joint.DeActivate();
        }

        #region Leg Graphics
        foreach (GameObject obj in legsClothed)
        {
            obj.SetActive(false);
        }

        foreach (GameObject obj in legsNude)
        {
            obj.SetActive(false);
        }
        foreach (GameObject obj in underpants)
        {
            obj.SetActive(false);
        }
        #endregion

        // Without a Character, the animator sprite and the non-ragdoll leg graphics are left
        // untouched.
        if (m_character == null)
        {
            return;
        }

        if (m_character.Components.Animator is GamblerAnimator)
        {
            DebugX.Log("Gambler's Ragdoll has been deactivated", DebugX.Team.Zalsavel);
            if (m_character.Components.Animator.gameObject.TryGetComponent<SpriteRenderer>(out var animatorSpriteRenderer))
            {
                animatorSpriteRenderer.enabled = true;
            }
        }

        #region Leg Graphics
        // The non-ragdoll legs follow the last trouser state recorded on the ragdoll: when
        // m_trousersActive is true, clothed legs show and nude legs are hidden.
        foreach (GameObject obj in legsNude_Graphics)
        {
            obj.SetActive(!m_trousersActive);
        }

        foreach (GameObject obj in legsClothed_Graphics)
        {
            obj.SetActive(m_trousersActive);
        }

        // Underpants graphics are only switched on, and only when the global setting allows it;
        // with the setting off they keep their current state.
        if (DataManager.Instance.GlobalSettings.Underpants)
        {
            foreach (GameObject obj in underpants_Graphics)
            {
                obj.SetActive(true);
            }
        }
        #endregion
    }


    private void CacheForceUntilActive(Vector2 linearForce, float torque)
    {
        // Force and torque accumulate across calls, so two hits taken while inactive are applied
        // as one summed impulse in Update.
        forceCached = true;
        m_cachedKnockback += linearForce;
        m_cachedKnockbackTorque += torque;
    }
    bool forceCached = false;
    Vector2 m_cachedKnockback = new Vector2();
    float m_cachedKnockbackTorque = 0f;

    /// <summary>
    /// Replicates the damage code of character so the Ragdoll gets flung away when it has been hurt, just like the normal character.
    /// </summary>
    public void DeathKnockBack()
    {
        if (m_character == null)
        {
            return;
        }

        // Non-companions always lose their rigidbody constraints, and fall back to the light
        // knockback when none was recorded.
        if (m_character.Stats.CharacterType != CharacterTypes.Companion)
        {
            m_character.Components.Rigidbody.constraints = RigidbodyConstraints2D.None;

            if (m_character.Stats.LastKnockback == Vector2.zero)
            {
                m_character.Stats.LastKnockback = GameManager.Instance.CombatSettings.LightKnockbackStrength;
            }
        }
        else if (m_character.Components.Animator.GetAnimatorFloat("DamageType") == 0 || m_character.Components.Animator.GetAnimatorFloat("DamageType") == 2)
        {
            // Companions are only freed when the animator's DamageType is 0 or 2 and the last
            // damage source is missing or not of the Gap type; any knockback weaker than medium is
            // then raised to light. Otherwise constraints and knockback stay as they were before
            // the death modifier is added.
            if (m_character.Stats.LastDamageSource == null || m_character.Stats.LastDamageSource.DamageAnimationType != DamageOnTouch.DamageAnimationTypes.Gap)
            {
                m_character.Components.Rigidbody.constraints = RigidbodyConstraints2D.None;

                if (m_character.Stats.LastKnockback.magnitude < GameManager.Instance.CombatSettings.MediumKnockbackStrength.magnitude)
                {
                    m_character.Stats.LastKnockback = GameManager.Instance.CombatSettings.LightKnockbackStrength;
                }
            }
        }

        // The death modifier is added in every case and velocity is cleared, so the impulse alone
        // sets the new motion.
        m_character.Stats.LastKnockback += GameManager.Instance.CombatSettings.DeathKnockbackMod;
        m_character.Components.Rigidbody.velocity = Vector2.zero;

        if (gameObject.activeInHierarchy)
        {
            // The impulse is the knockback scaled by mass, which gives a velocity change equal to
            // LastKnockback. Torque is 5 times the sign of the x scale times the facing sign: an x
            // scale of -1 while facing right gives -5.
            m_character.Components.Rigidbody.AddForce(m_character.Stats.LastKnockback * m_character.Components.Rigidbody.mass, ForceMode2D.Impulse);
            m_character.Components.Rigidbody.AddTorque(5 * Mathf.Sign(m_character.transform.localScale.x) * (m_character.Stats.FacingDirection == FacingDirections.right ? 1 : -1));
        }
        else
        {
            // If the ragdoll object is inactive, the same force and torque are stored for Update
            // instead.
            CacheForceUntilActive(m_character.Stats.LastKnockback * m_character.Components.Rigidbody.mass, 5 * Mathf.Sign(m_character.transform.localScale.x) * (m_character.Stats.FacingDirection == FacingDirections.right ? 1 : -1));
        }
    }

    #region ClothesState
    /// <summary>
    /// Disables the Trousers through the appropriate toggles
    /// </summary>
    public void DisableTrousers()
    {
        foreach (GameObject obj in legsClothed)
        {
            obj.SetActive(false);
        }

        foreach (GameObject obj in legsNude)
        {
            obj.SetActive(true);
        }

        // Underpants are re-evaluated only when the trousers come off, not when they go on.
        SetUnderpants();

        m_trousersActive = false;
    }

    /// <summary>
    /// Enables the Ragdoll Trousers and disables the NakedRagdoll.
    /// </summary>
    public void EnableTrousers()
    {
        foreach (GameObject obj in legsNude)
        {
            obj.SetActive(false);
        }

        foreach (GameObject obj in legsClothed)
        {
            obj.SetActive(true);
        }

        m_trousersActive = true;
    }

    /// <summary>
    /// Sets Underpants Visibility based on the Global Settings
    /// </summary>
    public void SetUnderpants()
    {
        // Underpants show only when the global setting is on and the armor type is Nude;
        // m_character is read without a null check, so this needs a Character.
        if (DataManager.Instance.GlobalSettings.Underpants && m_character.Stats.CurrentArmor.ArmorType == ArmorItem.ArmorTypes.Nude)
        {
            EnableRagdollUnderpants();
        }
        else
        {
            DisableRagdollUnderpants();
        }
    }

    /// <summary>
    /// Enables the Ragdoll Underpants
    /// </summary>
    public void EnableRagdollUnderpants()
    {
        foreach (GameObject obj in underpants)
        {
            obj.SetActive(true);
        }
    }

    /// <summary>
    /// Disables the Ragdoll Underpants
    /// </summary>
    public void DisableRagdollUnderpants()
    {
        foreach (GameObject obj in underpants)
        {
            obj.SetActive(false);
        }
    }
    /// <summary>
    /// Handles the Reactiong of the Ragdoll when the Pickup Target turned around
    /// </summary>
    public void SubscribeToCharacterTurnAround(Character newCharacter)
    {
        // The previous carrier is unsubscribed when it is replaced or cleared.
        if (m_pickingUpCharacter != null && (newCharacter == null || newCharacter != m_pickingUpCharacter))
        {
            m_pickingUpCharacter.Actions.OnTurnAround -= m_turnAroundAction;
        }

        if (newCharacter != null)
        {
            newCharacter.Actions.OnTurnAround += m_turnAroundAction;
            m_pickingUpCharacter = newCharacter;

            // Applies the new carrier's facing at once instead of waiting for its next turn.
            CarryingCharacterTurnsAround();
        }
    }

    #endregion

    float[] m_angleOffsets;

    public void TurnToDirection(bool toRight)
    {
        // Threesome flips the request before anything is applied.
        toRight = Threesome ? (!toRight) : (toRight);

        int c = 0;
        foreach (AngleLimiter angle in angleLimiter)
        {
            // Offsets come from the snapshot taken in angleLimiter, in the same order. Example: a
            // snapshot of 30 on a prefab facing right gives -30 when turning right and 30 when
            // turning left; a prefab facing left gives the opposite.
            float oa = m_angleOffsets[c];
            if (facingRight)
            {
                angle.rela.angularOffset = toRight ? -1 * oa : oa;
            }
            else
            {
                angle.rela.angularOffset = toRight ? oa : -1 * oa;
            }
            c++;
        }

        // Every limiter is marked mirrored exactly when the ragdoll turns right after any
        // Threesome flip.
        foreach (AngleLimiter angle in angleLimiter)
        {
            angle.isMirrored = toRight;
        }
    }
    #endregion


    public void CarryingCharacterTurnsAround()
    {
        if (m_pickingUpCharacter != null)
        {
            // The ragdoll takes the carrier's direction as is, whereas EnableRagdoll passes the
            // character's own facing inverted.
            bool toRight = m_pickingUpCharacter.Stats.FacingRight();
            TurnToDirection(toRight);
        }
    }

    #region PickupItem Handling

    public void Pickup(Character pickupChar)
    {
        // Stores the carrier and follows its turns until Dropped; a null carrier is stored but
        // nothing is subscribed.
        m_pickingUpCharacter = pickupChar;

        if (m_pickingUpCharacter != null)
        {
            m_pickingUpCharacter.Actions.OnTurnAround += m_turnAroundAction;
            TurnToDirection(m_pickingUpCharacter.Stats.FacingRight());
        }
    }

    public void Dropped(bool randomDropForce)
    {
        // Only unsubscribes; m_pickingUpCharacter still holds the last carrier afterwards.
        if (m_pickingUpCharacter != null)
        {
            m_pickingUpCharacter.Actions.OnTurnAround -= m_turnAroundAction;
        }
    }
    #endregion

    /// <summary>
    /// Switched off by EnableRagdoll after objetsToTurnOn is switched on, and switched back on by
    /// DisableRagdoll.
    /// </summary>
    [Header("If any Objects need to be turned off enabling the Ragdoll!")]
    public GameObject[] objectsToTurnOff;
}

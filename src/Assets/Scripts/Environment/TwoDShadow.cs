/*
 * Keeps a 2D shadow object under a live character, under its corpse or dropped item, or under a
 * hook, moving it every physics step and setting its own Animator flags to match what it follows.
 * Start decides where the shadow is parented and subscribes to the item's pickup and drop events.
 * FixedUpdate then runs several independent branches in a fixed order: an optional ground raycast
 * snap, the dead-player corpse follow, the corpse-only follow once FogTarget is gone, the
 * live-character follow, and the hook follow. The flags isPickedUp and isStatic, changed through
 * PickedUp, Dropped, SetStatic and ResetStatic, choose which positioning rule the corpse branches
 * use. Trigger callbacks set a blend value and switch platform effectors on held items named
 * "Morgenstern".
 */
using System;
using LuckyTower;
using LuckyTower.CharacterSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TwoDShadow : MonoBehaviour
{
    [SerializeField]
    private Transform m_fogTarget;

    [SerializeField]
    private Transform m_fogTargetCorpse;

    [SerializeField]
    private GameObject m_shadowSprite;

    [SerializeField]
    private SpriteRenderer m_shadowSpriteAnimated;

    [SerializeField]
    private Character m_character;

    [SerializeField]
    private float m_size;

    [SerializeField]
    private float m_ScaleFactor;

    [SerializeField]
    private Animator m_shadowAnimator;

    [SerializeField]
    private bool m_useRaycastStuff;

    [SerializeField]
    private bool m_isHook;

    private bool isLerping;
    private float elapsedTime = 0;

    /// <summary>
    /// scaleByDistance is the vertical gap from the shadow down to FogTarget, and newScale is
    /// ShadowSize plus that gap times ScaleFactor. For example, with ShadowSize 1, ScaleFactor 0.5
    /// and the shadow 2 units below the target, the gap is -2 and the scale is 1 + (-2 × 0.5) = 0.
    /// SetSize is the only method that writes newScale onto ShadowSprite.
    /// </summary>
    private float scaleByDistance;
    private Vector3 newScale;

    private float startFrame, GroundLevel;

    /// <summary>
    /// This is either the character's own PickupItem or one found later in a parent of
    /// FogTargetCorpse. Its Grounded and Selected flags pick the corpse positioning rule, and the
    /// enemy/companion branch reads it without a null check.
    /// </summary>
    public PickupItem m_Item;
    /// <summary>
    /// Set and cleared only by the PickedUp and Dropped handlers, which are wired to m_Item's
    /// pickup and drop events.
    /// </summary>
    private bool isPickedUp;

    private RaycastHit2D m_hit;
    private const string c_Monster = "Monster";
    /// <summary>
    /// Both values are compared in FixedUpdate: the first against the layer of the raycast hit, the
    /// second against the active scene's build index.
    /// </summary>
    private const int c_lobsterLayer = 3;
    private const int c_villageSceneIndex = 5;

    /// <summary>
    /// The first two strings are trigger tags checked in the collision callbacks. The rest are
    /// Animator parameter names, read on the character's animator and written on the shadow's.
    /// c_EnterDoor is hashed once and used for both.
    /// </summary>
    private readonly string c_nearInteractable = "nearInteractable";
    private readonly string c_fogStairs = "fogStairs";
    private readonly int c_EnterDoor = Animator.StringToHash("EnterDoor");
    private readonly string c_Jump = "Jump";
    private readonly string c_Walk = "Walking";
    private readonly string c_WalkCycle = "WalkCycle";
    private readonly string c_attack = "MeleeAttack";
    private readonly string c_Jumping = "Jumping";
    private readonly string c_Knockback = "Knockback";
    private readonly string c_Damaged = "Damaged";
    private readonly string c_Blend = "Blend";
    private readonly string c_BlendEnterDoor = "Blend EnterDoor";

    private Action m_deathAction;
    /// <summary>
    /// When true, the corpse branches place the shadow at the corpse's x while keeping its current
    /// y. SetStatic sets it, and ResetStatic and PickedUp clear it.
    /// </summary>
    private bool isStatic;

    /// <summary>
    /// m_hookPos holds the last x the hook shadow was seen at, so FixedUpdate can tell whether it
    /// moved since the previous step.
    /// </summary>
    private Vector3 m_hookPos;
    private Vector3 m_hookPosY;
    
    #region Properties

    /// <summary>
    /// These properties expose the serialized fields so other components can assign them at
    /// runtime. FixedUpdate treats a null FogTarget as the signal to switch to corpse-following.
    /// </summary>
    public Transform FogTarget
    {
        get => m_fogTarget;
        set => m_fogTarget = value;
    }

    public Transform FogTargetCorpse
    {
        get => m_fogTargetCorpse;
        set => m_fogTargetCorpse = value;
    }

    public GameObject ShadowSprite
    {
        get => m_shadowSprite;
        set => m_shadowSprite = value;
    }

    public SpriteRenderer ShadowSpriteAnimated
    {
        get => m_shadowSpriteAnimated;
        set => m_shadowSpriteAnimated = value;
    }

    public Character Character
    {
        get => m_character;
        set => m_character = value;
    }

    public float ShadowSize
    {
        get => m_size;
        set => m_size = value;
    }

    public float ScaleFactor
    {
        get => m_ScaleFactor;
        set => m_ScaleFactor = value;
    }

    public Animator AnimShadow
    {
        get => m_shadowAnimator;
        set => m_shadowAnimator = value;
    }
    
    #endregion

    /// <summary>
    /// Hook shadows only join the current room and record their start positions. Other shadows need
    /// Character assigned before Start runs. Non-enemies are detached and marked DontDestroyOnLoad
    /// so they survive scene loads. Enemies are parented to the current room instead, so they go
    /// away with it.
    /// </summary>
    void Start()
    {
        if (!m_isHook)
        {
            m_Item = Character.GetComponent<PickupItem>();
            if (Character.Stats.CharacterType != CharacterTypes.Enemy)
            {
                gameObject.transform.SetParent(null);
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                gameObject.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
            }

            // Snapping to FogTarget here keeps the first FixedUpdate from starting at the prefab's
            // position.
            gameObject.transform.position = FogTarget.transform.position;
            Character.Actions.OnDeath += m_deathAction;
            if (m_Item != null)
            {
                // The subscriptions are anonymous lambdas that call PickedUp and Dropped, so
                // carrying state follows the item's events.
                m_Item.OnPickupEvent += c => { PickedUp(); };
                m_Item.OnDropEvent += x => { Dropped(); };
            }

            if (Character.Stats.CharacterType == CharacterTypes.Companion)
            {
                AnimShadow.SetFloat(c_BlendEnterDoor, 1);
            }
        }
        else
        {
            gameObject.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
            m_hookPos = transform.position;
            m_hookPosY = FogTarget.transform.position;
        }
    }
    /// <summary>
    /// The branches below are not exclusive. A later branch can overwrite the position or animator
    /// flags set by an earlier one in the same step, so their order matters.
    /// </summary>
    private void FixedUpdate()
    {
        if (m_useRaycastStuff)
        {
            // Casts straight down with unlimited distance, filtered by the character's GroundLayer
            // mask.
            if (SceneManager.GetActiveScene().buildIndex == c_villageSceneIndex && Character != null)
            {
                // only required for Silver Fang, as the villages have no defined ground layer
                m_hit = Physics2D.Raycast(m_character.transform.position, Vector2.down, float.PositiveInfinity,
                    (int)m_character.Components.GroundLayer);


                if (m_hit)
                {
                    // A hit on this layer while the character's direction is zero returns at once.
                    // That skips every later branch for this step, so the shadow neither moves nor
                    // updates its animation.
                    if (m_hit.collider.gameObject.layer == c_lobsterLayer &&
                        m_character.Stats.Direction == Vector2.zero)
                    {
                        DebugX.Log("returning, as the character is not moving");
                        return;
                    }

                    var pos = transform.position;
                    // Places the shadow 0.1 units above the hit point.
                    pos.y = m_hit.point.y + 0.1f;
                    transform.position = pos;
                }
            }
        }

        // A dead player whose FogTarget was destroyed but whose corpse remains has the shadow
        // placed at the corpse's full x and y, with walking stopped.
        if (Character != null && Character.Stats.Dead && FogTarget == null && FogTargetCorpse != null &&
            Character.Stats.CharacterType == CharacterTypes.Player && gameObject != null)
        {
            AnimShadow.SetBool(c_Walk, false);
            gameObject.transform.position =
                new Vector2(FogTargetCorpse.position.x, FogTargetCorpse.position.y);
        }

        if (FogTarget == null && !m_isHook)
        {
            // The m_Item == null check makes this lookup, and its event subscription, run only
            // once instead of adding handlers every step.
            if (FogTargetCorpse != null && m_Item == null && FogTargetCorpse.gameObject.TryGetComponentInParent(out m_Item))
            {
                m_Item.OnPickupEvent += c => { PickedUp(); };
                m_Item.OnDropEvent += x => { Dropped(); };
            }

            // With neither a target nor a corpse left, there is nothing to follow, so the shadow
            // destroys itself.
            if (FogTargetCorpse == null)
            {
                Destroy(gameObject);
            }
        }

        // This branch covers a corpse or item with no Character left, so m_Item's state alone
        // drives the shadow.
        if (FogTarget == null && FogTargetCorpse != null && m_Item != null && Character == null && !m_isHook)
        {
            // An airborne item that is not carried or selected shows the jump animation and
            // follows only in x. The shadow's y stays put, so it stays on the ground below the
            // item.
            if (!m_Item.Grounded && !isPickedUp && !m_Item.Selected)
            {
                AnimShadow.SetBool(c_Walk, false);
                AnimShadow.SetBool(c_Jump, true);
                gameObject.transform.position =
                    new Vector2(FogTargetCorpse.position.x, gameObject.transform.position.y);
            }

            if (!isStatic && !isPickedUp && m_Item.Grounded)
            {
                AnimShadow.SetBool(c_Jump, false);
                AnimShadow.SetBool(c_Walk, false);
                gameObject.transform.position =
                    new Vector2(FogTargetCorpse.position.x, gameObject.transform.position.y);
            }

            // && binds tighter than ||, so this reads as isStatic || (not carried && airborne).
            if (isStatic || !isPickedUp && !m_Item.Grounded)
            {
                AnimShadow.SetBool(c_Jump, false);
                AnimShadow.SetBool(c_Walk, false);
                gameObject.transform.position =
                    new Vector2(FogTargetCorpse.position.x, gameObject.transform.position.y);
            }

            // While the player carries the item, the shadow takes the player's FogTargetStairs
            // height. During a melee attack its x follows the corpse; otherwise it sits 0.2 units
            // to the right of FogTargetStairs.
            if (!m_Item.Grounded && isPickedUp)
            {
                if (Player.CurrentPlayer.Components.Animator.GetAnimationBool(c_attack))
                {
                    AnimShadow.SetBool(c_Jump, false);
                    gameObject.transform.position = new Vector2(FogTargetCorpse.position.x,
                        Player.CurrentPlayer.Components.FogTargetStairs.position.y);
                }
                else
                {
                    AnimShadow.SetBool(c_Jump, false);
                    gameObject.transform.position = new Vector2(
                        Player.CurrentPlayer.Components.FogTargetStairs.position.x + 0.2f,
                        Player.CurrentPlayer.Components.FogTargetStairs.position.y);
                }
            }
        }


        // This is the live-character branch. It only runs while FogTarget exists and its object is
        // active.
        if (FogTarget != null && FogTarget.gameObject.activeSelf && Character != null && !m_isHook)
        {
            //  HIDE IMAGE WHEEN ENTERING DOOR
            if (Character.Stats.CharacterType != CharacterTypes.Enemy &&
                Character.Components.Animator.GetAnimationBool(c_EnterDoor))
            {
                ShadowSpriteAnimated.enabled = false;
            }
            else
            {
                ShadowSpriteAnimated.enabled = true;
                AnimShadow.SetBool(c_EnterDoor, false);
            }


            if (gameObject.transform != null && FogTarget != null && Character != null)
            {
                scaleByDistance = gameObject.transform.position.y - FogTarget.transform.position.y;
                newScale = new Vector3(
                    ShadowSize + scaleByDistance * ScaleFactor,
                    ShadowSize + scaleByDistance * ScaleFactor, 0);

                // While the living character is airborne, only x follows, so the shadow stays at
                // its last ground height. Once grounded it snaps fully onto FogTarget, except in
                // scene index 5, where y is left to the raycast snap at the top.
                if (!Character.Stats.Dead && !Character.Utilities.IsGrounded())
                {
                    AnimShadow.SetBool(c_Walk, false);
                    AnimShadow.SetBool(c_Jump, true);
                    gameObject.transform.position =
                        new Vector2(FogTarget.position.x, gameObject.transform.position.y);
                }
                else if (!Character.Stats.Dead)
                {
                    AnimShadow.SetBool(c_Jump, false);
                    if (SceneManager.GetActiveScene().buildIndex != 5)
                        gameObject.transform.position = FogTarget.position;
                    else
                        transform.position =
                            new Vector2(FogTarget.position.x, transform.position.y);
                }


                // For non-enemies, the shadow's Walking flag copies the character's walk state,
                // and only while grounded and not jumping.
                if (Character != null && Character.Stats.CharacterType != CharacterTypes.Enemy)
                {
                    if (Character.Stats.Dead)
                    {
                        AnimShadow.SetBool(c_Walk, false);
                    }
                    else
                    {
                        if (Character.Utilities.IsGrounded() &&
                            !Character.Components.Animator.GetAnimationBool(c_Jumping) &&
                            !Character.Components.Animator.GetAnimationBool(c_EnterDoor) &&
                            !Character.Components.Animator.GetAnimationBool(c_WalkCycle) &&
                            !Character.Components.Animator.GetAnimationBool(c_Walk))
                            AnimShadow.SetBool(c_Walk, false);
                        if (!Character.Components.Animator.GetAnimationBool(c_Jumping) &&
                            Character.Utilities.IsGrounded() &&
                            Character.Components.Animator.GetAnimationBool(c_Walk))
                            AnimShadow.SetBool(c_Walk, true);

                        // Knockback fires only when the character's transform changed while
                        // Damaged is set. Clearing hasChanged means the next step needs fresh
                        // movement to trigger it again.
                        if (Character.transform.hasChanged && Character.Utilities.IsGrounded() &&
                            !Character.Components.Animator.GetAnimationBool(c_Jumping)
                            && Character.Components.Animator.GetAnimationBool(c_Damaged) &&
                            !Character.Components.Animator.GetAnimationBool(c_EnterDoor))
                        {
                            AnimShadow.SetBool(c_Knockback, true);
                            Character.transform.hasChanged = false;
                        }
                        else
                        {
                            AnimShadow.SetBool(c_Knockback, false);
                        }
                    }
                }


                // Enemies and companions use m_Item's Grounded flag instead of IsGrounded, because
                // once dead their corpse is an item.
                if ((Character != null && Character.Stats.CharacterType == CharacterTypes.Enemy) ||
                    (Character != null && Character.Stats.CharacterType == CharacterTypes.Companion))

                {
                    if (!m_Item.Grounded && Character.Stats.Dead && !isPickedUp && !m_Item.Selected)
                    {
                        AnimShadow.SetBool(c_Walk, false);
                        AnimShadow.SetBool(c_Jump, true);
                        gameObject.transform.position =
                            new Vector2(FogTargetCorpse.position.x, gameObject.transform.position.y);
                    }

                    // A DamageType value of 1 on the character's animator destroys the shadow
                    // outright.
                    if (Character.Components.Animator.GetAnimatorFloat("DamageType") == 1)
                    {
                        Destroy(gameObject);
                    }

                    if (!isStatic && Character.Stats.Dead && !isPickedUp && m_Item.Grounded)
                    {
                        AnimShadow.SetBool(c_Jump, false);
                        AnimShadow.SetBool(c_Walk, false);
                        gameObject.transform.position =
                            new Vector2(FogTargetCorpse.position.x, FogTargetCorpse.position.y);
                    }

                    if (isStatic || Character.Stats.Dead && !isPickedUp &&
                        !m_Item.Grounded)
                    {
                        AnimShadow.SetBool(c_Jump, false);
                        AnimShadow.SetBool(c_Walk, false);
                        gameObject.transform.position =
                            new Vector2(FogTargetCorpse.position.x, gameObject.transform.position.y);
                    }

                    if (!m_Item.Grounded && Character.Stats.Dead && isPickedUp)
                    {
                        if (Player.CurrentPlayer.Components.Animator.GetAnimationBool(c_attack))
                        {
                            AnimShadow.SetBool(c_Jump, false);
                            gameObject.transform.position = new Vector2(FogTargetCorpse.position.x,
                                Player.CurrentPlayer.Components.FogTargetStairs.position.y);
                        }
                        else
                        {
                            AnimShadow.SetBool(c_Jump, false);
                            gameObject.transform.position = new Vector2(
                                Player.CurrentPlayer.Components.FogTargetStairs.position.x + 0.2f,
                                Player.CurrentPlayer.Components.FogTargetStairs.position.y);
                        }
                    }

                    // Walking is turned off when the character isn't walking or is attacking. It
                    // is turned on only when the character is walking, not attacking, and
                    // grounded.
                    if (m_Item.Grounded && !Character.Components.Animator.GetAnimationBool(c_Jumping))
                        if (!Character.Components.Animator.GetAnimationBool(c_Walk) ||
                            Character.Components.Animator.GetAnimationBool(c_attack))
                            AnimShadow.SetBool(c_Walk, false);
                    if (!Character.Components.Animator.GetAnimationBool(c_Jumping) && m_Item.Grounded &&
                        Character.Components.Animator.GetAnimationBool(c_Walk) &&
                        !Character.Components.Animator.GetAnimationBool(c_attack))
                        AnimShadow.SetBool(c_Walk, true);
                    if (Character.transform.hasChanged && m_Item.Grounded &&
                        !Character.Components.Animator.GetAnimationBool(c_Jumping)
                        && Character.Components.Animator.GetAnimationBool(c_Damaged))
                    {
                        AnimShadow.SetBool(c_Knockback, true);
                        Character.transform.hasChanged = false;
                    }
                    else
                    {
                        AnimShadow.SetBool(c_Knockback, false);
                    }
                }
            }
        }

        // The hook shadow follows x only. Walking is true in any step where x changed since the
        // last step and false once it stops.
        if (m_isHook && FogTarget != null)
        {
            transform.position =
                new Vector2(FogTarget.position.x, transform.position.y);

            if (transform.position.x != m_hookPos.x)
            {
                m_shadowAnimator.SetBool("Walking", true);
                m_hookPos = transform.position;
            }
            else
            {
                m_shadowAnimator.SetBool("Walking", false);
            }
        }
    }

    #region CollsionChecksForPlatformEffectorOnMorgen
    /// <summary>
    /// Entering a nearInteractable trigger sets Blend to 1. Either tag enables the platform
    /// effector on any held item named "Morgenstern" that has a renderer, in the second hand or the
    /// weapon slot. OnTriggerExit2D mirrors this.
    /// </summary>
    public void OnTriggerEnter2D(Collider2D col)
    {
        if (col.CompareTag(c_nearInteractable) || col.CompareTag(c_fogStairs))
        {
            if (col.CompareTag(c_nearInteractable))
            {
                AnimShadow.SetFloat(c_Blend, 1);
            }

            if (Character.Stats.ItemInSecondHand != null &&
                Character.Stats.ItemInSecondHand.Renderer != null &&
                Character.Stats.ItemInSecondHand.ItemName == "Morgenstern")
            {
                Character.Stats.ItemInSecondHand.gameObject.GetComponent<MorgensternRagdoll>()
                    .EnablePlatformEffector();
            }

            if (Character.Stats.HasWeapon && Character.Stats.WeaponItem.Renderer != null &&
                Character.Stats.WeaponItem.ItemName == "Morgenstern")
            {
                Character.Stats.WeaponItem.gameObject.GetComponent<MorgensternRagdoll>()
                    .EnablePlatformEffector();
            }
        }
    }

    public void OnTriggerExit2D(Collider2D col)
    {
        // This undoes OnTriggerEnter2D for the same tags: Blend goes back to 0 and the held items'
        // platform effectors are disabled.
        if (col.CompareTag(c_nearInteractable) || col.CompareTag(c_fogStairs))
        {
            if (col.CompareTag(c_nearInteractable))
            {
                AnimShadow.SetFloat(c_Blend, 0);
            }

            if (Character.Stats.ItemInSecondHand != null &&
                Character.Stats.ItemInSecondHand.Renderer != null &&
                Character.Stats.ItemInSecondHand.ItemName == "Morgenstern")
            {
                Character.Stats.ItemInSecondHand.gameObject.GetComponent<MorgensternRagdoll>()
                    .DisablePlatformEffector();
            }

            if (Character.Stats.HasWeapon && Character.Stats.WeaponItem.Renderer != null &&
                Character.Stats.WeaponItem.ItemName == "Morgenstern")
            {
                Character.Stats.WeaponItem.gameObject.GetComponent<MorgensternRagdoll>()
                    .DisablePlatformEffector();
            }
        }
    }

    #endregion

    /// <summary>
    /// Resets the gap to zero and applies a flat ShadowSize scale on x and y, with z set to 0.
    /// </summary>
    public void SetSize()
    {
        scaleByDistance = 0;
        newScale = new Vector3(
            ShadowSize,
            ShadowSize, 0);
        ShadowSprite.transform.localScale = newScale;
    }

    public void ReParent()
    {
    }


    /// <summary>
    /// None draws the shadow regardless of sprite masks. Reset2DShadowVillage restores
    /// VisibleInsideMask, which shows it only inside masks.
    /// </summary>
    public void Set2DShadowVillage()
    {
        ShadowSpriteAnimated.maskInteraction = SpriteMaskInteraction.None;
    }

    public void Reset2DShadowVillage()
    {
        ShadowSpriteAnimated.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
    }

    /// <summary>
    /// Picking up the item also clears isStatic, so a carried corpse follows the carrier instead of
    /// staying fixed.
    /// </summary>
    public void PickedUp()
    {
        isPickedUp = true;
        ResetStatic();
    }

    public void Dropped()
    {
        isPickedUp = false;
    }

    /// <summary>
    /// Only enemy shadows move to the current room. Other shadows stay at the root where Start put
    /// them, so they persist across loads.
    /// </summary>
    public void SetRoomParent()
    {
        if (Character.Stats.CharacterType == CharacterTypes.Enemy)
        {
            gameObject.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
        }
    }

    public void SetStatic()
    {
        isStatic = true;
    }

    public void ResetStatic()
    {
        isStatic = false;
    }
}

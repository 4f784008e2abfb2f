/*
 * Drives a 2D shadow that follows a character's fog target each frame and copies the character's
 * animator state (jump, walk, knockback, enter-door) onto a separate shadow animator. Start
 * detaches non-enemy shadows so they survive scene loads, parents enemy shadows to the current
 * room, and hooks the pickup item's events. Update switches between an airborne mode (unparented,
 * jump pose) and a grounded mode (parented to the character, snapped to the target). For enemies,
 * Update also places the shadow on the corpse target, or near the player's stairs target while the
 * corpse is carried.
 */
using System.Linq;
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;


public class TwoDShadow_outdoor : MonoBehaviour
{
    [SerializeField] Transform m_fogTarget = default;
    [SerializeField] Transform m_fogTargetCorpse = default;
    [SerializeField] GameObject m_shadowSprite = default;
    [SerializeField] GameObject m_shadowSpriteAnimated = default;
    [SerializeField] Character m_character = default;
    [SerializeField] float m_size = 0;
    /// <summary>
    /// Multiplies the vertical gap between shadow and target when the height-based scale is
    /// computed, on top of m_size.
    /// </summary>
    [SerializeField] float m_ScaleFactor = 0;
    [SerializeField] Animator m_shadowAnimator = default;

    bool isLerping = false;
    float elapsedTime = 0;
    float scaleByDistance = 0;
    Vector3 newScale;
    float startFrame = 0;
    float GroundLevel;
    readonly string c_nearInteractable = "nearInteractable";
    readonly string c_fogStairs = "fogStairs";
    /// <summary>
    /// Kept as a hash so Update can check whether the character's animator defines this parameter
    /// before reading it; the other names stay strings.
    /// </summary>
    readonly int c_EnterDoor = Animator.StringToHash("EnterDoor");
    readonly string c_Jump = "Jump";
    readonly string c_Walk = "Walking";
    readonly string c_WalkCycle = "WalkCycle";
    readonly string c_attack = "MeleeAttack";
    readonly string c_Jumping = "Jumping";
    readonly string c_Knockback = "Knockback";
    readonly string c_Damaged = "Damaged";
    readonly string c_Blend = "Blend";
    readonly string c_BlendEnterDoor = "Blend EnterDoor";
    public PickupItem m_Item;
    /// <summary>
    /// Set and cleared by the pickup item's events wired in Start, and used by Update to pick the
    /// corpse-placement branch.
    /// </summary>
    bool isPickedUp;
    const string c_Monster = "Monster";


    public Transform FogTarget { get => m_fogTarget; set => m_fogTarget = value; }
    public Transform FogTargetCorpse { get => m_fogTargetCorpse; set => m_fogTargetCorpse = value; }
    public GameObject ShadowSprite { get => m_shadowSprite; set => m_shadowSprite = value; }
    public GameObject ShadowSpriteAnimated { get => m_shadowSpriteAnimated; set => m_shadowSpriteAnimated = value; }
    public Character Character { get => m_character; set => m_character = value; }
    public float ShadowSize { get => m_size; set => m_size = value; }
    public float ScaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = value; }
    public Animator AnimShadow { get => m_shadowAnimator; set => m_shadowAnimator = value; }

    System.Action m_deathAction;

    private void Start()
    {
        // Null when the character has no PickupItem, in which case no pickup events are hooked
        // below.
        m_Item = Character.GetComponent<PickupItem>();

        // Non-enemy shadows move to the scene root and are kept across scene loads; enemy shadows
        // live under the current room and are destroyed along with it.
        if (Character.Stats.CharacterType != CharacterTypes.Enemy)
        {
            gameObject.transform.SetParent(null);
            DontDestroyOnLoad(gameObject);
        }
        else gameObject.transform.SetParent(GameManager.Instance.CurrentRoom.transform);

        gameObject.transform.position = FogTarget.transform.position;

        Character.Actions.OnDeath += m_deathAction;

        if (m_Item != null)
        {
            m_Item.OnPickupEvent += (Character c) => PickedUp();
            m_Item.OnDropEvent += (bool x) => Dropped();
        }

        if (Character.Stats.CharacterType == CharacterTypes.Companion)
        {
            AnimShadow.SetFloat(c_BlendEnterDoor, 1f);
        }
    }

    void Update()
    {
        // Once the fog target is destroyed, the shadow removes itself; Unity's overloaded equality
        // treats a destroyed Transform as null.
        if (FogTarget == null)
        {
            Destroy(gameObject);
            return;
        }
        if (FogTarget != null && FogTarget.gameObject.activeSelf && Character != null)
        {
            // Follows the target on x only here; the vertical position stays unless a grounded
            // branch below overrides it.
            gameObject.transform.position = new Vector2(FogTarget.position.x, gameObject.transform.position.y);

            // Checks that the parameter exists before reading it, because not every character's
            // animator defines EnterDoor; while the character goes through a door, the animated
            // shadow sprite is hidden.
            if (Character.Components.Animator.AnimatorComponent.parameters.Any(p => p.nameHash == c_EnterDoor)
                && Character.Components.Animator.GetAnimationBool(c_EnterDoor) == true)
            {
                ShadowSpriteAnimated.GetComponent<SpriteRenderer>().enabled = false;
            }
            else
            {
                ShadowSpriteAnimated.GetComponent<SpriteRenderer>().enabled = true;
                // When the sprite is shown again, the shadow's own EnterDoor flag is cleared, but
                // only for animators that have the parameter.
                if (Character.Components.Animator.AnimatorComponent.parameters.Any(p => p.nameHash == c_EnterDoor))
                {
                    AnimShadow.SetBool(c_EnterDoor, false);
                }
            }

            if (gameObject.transform != null && FogTarget != null)
            {
                // Gap on y between shadow and target, giving scale = size + gap * factor. For
                // example, a shadow at y 0, a target at 1.5, size 1 and factor 0.2 give 1 + (-1.5
                // * 0.2) = 0.7.
                scaleByDistance = gameObject.transform.position.y - FogTarget.transform.position.y;
                newScale = new Vector3(ShadowSize + scaleByDistance * ScaleFactor, ShadowSize + scaleByDistance * ScaleFactor, 0);
            }

            // General shadow handling
            if (!Character.Utilities.IsGrounded() && !Character.Stats.Dead)
            {
                // Character happens to be flying
                transform.parent = null;

                // Unparented while airborne so the shadow does not rise with the character, and
                // only its x keeps following the target.
                AnimShadow.SetBool(c_Walk, false);
                AnimShadow.SetBool(c_Jump, true);

                gameObject.transform.rotation = Quaternion.Euler(FogTarget.transform.rotation.x, gameObject.transform.rotation.y, 0);
            }
            else if (!Character.Stats.Dead)
            {
                // Character is on the ground
                transform.parent = Character.transform;

                // Dead characters match neither branch, so the shadow keeps its last parent and
                // pose.
                AnimShadow.SetBool(c_Jump, false);

                // Update the Transform to ensure synchronicity
                gameObject.transform.position = FogTarget.position;
            }

            // Players and companions copy walk and knockback from the character's animator;
            // enemies take the else branch, which also handles the corpse after death.
            if (Character.Stats.CharacterType != CharacterTypes.Enemy)
            {
                // Clearing and setting walk are separate checks, so when neither matches (for
                // example mid-jump) the shadow keeps its previous walk flag.
                if (Character.Utilities.IsGrounded() 
                    && !Character.Components.Animator.GetAnimationBool(c_Jumping)
                    && !Character.Components.Animator.GetAnimationBool(c_EnterDoor)
                    && !Character.Components.Animator.GetAnimationBool(c_WalkCycle)
                    && !Character.Components.Animator.GetAnimationBool(c_Walk)
                )
                {
                    AnimShadow.SetBool(c_Walk, false);
                }

                if (!Character.Components.Animator.GetAnimationBool(c_Jumping) && Character.Utilities.IsGrounded() && Character.Components.Animator.GetAnimationBool(c_Walk))
                {
                    AnimShadow.SetBool(c_Walk, true);
                }

                // Unity sets hasChanged on any transform change and never resets it, so clearing
                // it here makes knockback show only while the character is damaged and has moved
                // since the last knockback frame.
                if (Character.transform.hasChanged && Character.Utilities.IsGrounded() && !Character.Components.Animator.GetAnimationBool(c_Jumping) && Character.Components.Animator.GetAnimationBool(c_Damaged) && !Character.Components.Animator.GetAnimationBool(c_EnterDoor))
                {
                    AnimShadow.SetBool(c_Knockback, true);
                    Character.transform.hasChanged = false;
                }
                else
                {
                    AnimShadow.SetBool(c_Knockback, false);
                }
            }
            else
            {
                //Enemy pickup
                if (!m_Item.Grounded && Character.Stats.Dead && !isPickedUp && !m_Item.Selected)
                {
                    // Character happens to be flying
                    AnimShadow.SetBool(c_Walk, false);
                    AnimShadow.SetBool(c_Jump, true);
                    // Update the Transform to ensure synchronicity
                    gameObject.transform.position = new Vector2(FogTargetCorpse.position.x, gameObject.transform.position.y);
                }

                // Once the thrown corpse lands and is not carried, the shadow drops the jump and
                // walk poses and sits fully on the corpse target.
                if (m_Item.Grounded && Character.Stats.Dead && !isPickedUp)
                {
                    // Character is on the ground
                    AnimShadow.SetBool(c_Jump, false);
                    AnimShadow.SetBool(c_Walk, false);
                    // Update the Transform to ensure synchronicity
                    gameObject.transform.position = FogTargetCorpse.position;
                }

                // While the player carries the corpse, the shadow sits at the height of the
                // player's stairs fog target; during a melee attack its x follows the corpse
                // target, otherwise it sits 0.2 units right of the stairs target.
                if (!m_Item.Grounded && Character.Stats.Dead && isPickedUp)
                {
                    if (Player.CurrentPlayer.Components.Animator.GetAnimationBool(c_attack))
                    {
                        AnimShadow.SetBool(c_Jump, false);
                        gameObject.transform.position = new Vector2(FogTargetCorpse.position.x, Player.CurrentPlayer.Components.FogTargetStairs.position.y);
                    }
                    else
                    {
                        AnimShadow.SetBool(c_Jump, false);
                        gameObject.transform.position = new Vector2(Player.CurrentPlayer.Components.FogTargetStairs.position.x + 0.2f, Player.CurrentPlayer.Components.FogTargetStairs.position.y);
                    }
                }

                // Walk is cleared for grounded enemies that stop walking or start attacking, and
                // set only when they walk without attacking, so an attack always turns the
                // shadow's walk off.
                if (Character.Utilities.IsGrounded() && !Character.Components.Animator.GetAnimationBool(c_Jumping))
                {
                    if (!Character.Components.Animator.GetAnimationBool(c_Walk) || Character.Components.Animator.GetAnimationBool(c_attack))
                    {
                        AnimShadow.SetBool(c_Walk, false);
                    }
                }

                if (!Character.Components.Animator.GetAnimationBool(c_Jumping) && Character.Utilities.IsGrounded() && Character.Components.Animator.GetAnimationBool(c_Walk) && !Character.Components.Animator.GetAnimationBool(c_attack))
                {
                    AnimShadow.SetBool(c_Walk, true);
                }

                // Same knockback rule as for other characters, but without the enter-door check.
                if (Character.transform.hasChanged && Character.Utilities.IsGrounded() && !Character.Components.Animator.GetAnimationBool(c_Jumping) && Character.Components.Animator.GetAnimationBool(c_Damaged))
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

    /// <summary>
    /// Resets the static sprite to its base size with no height adjustment; for example, ShadowSize
    /// 0.8 gives a local scale of (0.8, 0.8, 0).
    /// </summary>
    public void SetSize()
    {
        scaleByDistance = 0;
        newScale = new Vector3(ShadowSize, ShadowSize, 0);
        ShadowSprite.transform.localScale = newScale;
    }

    public void ReParent()
    {
    }

    public void Set2DShadowVillage()
    {
        ShadowSpriteAnimated.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.None;

    }

    /// <summary>
    /// Pairs with Set2DShadowVillage, which ignores sprite masks: this makes the animated shadow
    /// visible only inside a mask again.
    /// </summary>
    public void Reset2DShadowVillage()
    {
        ShadowSpriteAnimated.GetComponent<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.VisibleInsideMask;

    }

    public void PickedUp()
    {
        isPickedUp = true;
    }

    public void Dropped()
    {
        isPickedUp = false;
    }

    /// <summary>
    /// Only enemy shadows are moved under the current room; calls for other character types do
    /// nothing.
    /// </summary>
    public void SetRoomParent()
    {
        if (Character.Stats.CharacterType == CharacterTypes.Enemy)
            gameObject.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
    }

}

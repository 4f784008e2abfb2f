/*
 * Drives a character's visuals from one component. Gameplay code and animation events call in to
 * set Animator parameters, while equipment arrives as sprite-resolver labels and as per-clip
 * overrides kept in one lazily built AnimatorOverrideController. Every parameter setter tolerates
 * a missing Animator and looks up the parameter's declared type, so int and float calls reach the
 * matching setter. Most animation-event handlers forward to the Character's Actions and Stats,
 * which are reached only after the Character property has been set. Colours go through a cached
 * list of child sprite renderers, and two coroutine handles keep the timed colour fade and the
 * fade to black stoppable apart.
 */
using LuckyTower.CharacterSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.U2D.Animation;

namespace LuckyTower
{
    /// <summary>
    /// Sits on a character's graphics: drives its Animator (parameters, states, clip overrides), the sprite
    /// resolvers of items, helmet, armour, hair and gold sack, the face, and the colour of its sprite renderers.
    /// </summary>
    public class CharacterAnimator : MonoBehaviour
    {
        #region Constants
        /// <summary>
        /// Label every resolver gets for an empty slot, so each category used below needs an entry
        /// with this exact name.
        /// </summary>
        private const string c_nothingLabel = "Nothing";
        /// <summary>
        /// Category names passed to SetCategoryAndLabel; they have to match the categories of the
        /// sprite library the resolvers point at.
        /// </summary>
        private const string c_itemCategory = "Item";
        private const string c_twoHandedItemCategory = "Item Two Handed";
        private const string c_backItemCategory = "Item Back";
        private const string c_handCategory = "Hand";
        private const string c_hatCategory = "Hat";
        private const string c_bodyCategory = "Body";
        private const string c_shoulderCategory = "Shoulder";
        private const string c_hairCategory = "Hair";
        private const string c_goldSackCategory = "Gold Sack";
        /// <summary>
        /// Brightness taken away per step in TintPlayer: tint 1 keeps 75% of each colour channel,
        /// and tint 4 or more reaches black.
        /// </summary>
        private const float c_tintStep = 0.25f;

        /// <summary>
        /// Hashed once per instance; the id overloads of SetAnimatorParameter take these, so no
        /// name is hashed on the per-frame calls.
        /// </summary>
        private readonly int m_walking = Animator.StringToHash("Walking");
        private readonly int m_jumping = Animator.StringToHash("Jumping");
        private readonly int m_sliding = Animator.StringToHash("Sliding");
        private readonly int m_idle = Animator.StringToHash("Idle");
        private readonly int m_attackPhase = Animator.StringToHash("AttackPhase");
        private readonly int m_meleeAttack = Animator.StringToHash("MeleeAttack");
        #endregion

        #region Serialized fields
        /// <summary>
        /// When left empty, Initialize looks for an Animator on this object and then in its
        /// children.
        /// </summary>
        [Header("References")]
        [SerializeField] private Animator m_animator;
        /// <summary>
        /// Used here only for the scared eyes in SetFaceEmotion; it may stay empty.
        /// </summary>
        [SerializeField] private EnemyAnimator m_enemyAnimator;
        [SerializeField] private Ragdoll m_ragdoll;
        /// <summary>
        /// Only switched off here, by DeactivateSalsa.
        /// </summary>
        [SerializeField] private CrazyMinnow.SALSA.Salsa m_salsa;

        /// <summary>
        /// Every resolver is optional: each setter below checks for null and then leaves that slot
        /// alone.
        /// </summary>
        [Header("Sprite resolvers")]
        [SerializeField] private SpriteResolver m_hatSpriteResolver;
        [SerializeField] private SpriteResolver m_itemSpriteResolver;
        [SerializeField] private SpriteResolver m_twoHandedItemSpriteResolver;
        [SerializeField] private SpriteResolver m_backItemSpriteResolver;
        [SerializeField] private SpriteResolver m_handSpriteResolver;
        [SerializeField] private SpriteResolver m_bodySpriteResolver;
        [SerializeField] private SpriteResolver m_shoulderSpriteResolver;
        [SerializeField] private SpriteResolver m_hairSpriteResolver;
        [SerializeField] private SpriteResolver m_goldSackSpriteResolver;

        [Header("Body parts")]
        [SerializeField] private SpriteRenderer m_bodySkinRenderer;
        [SerializeField] private SpriteRenderer m_neckRenderer;
        /// <summary>
        /// Coloured like the skin by ColorInStomach; null entries are skipped.
        /// </summary>
        [SerializeField] private List<SpriteRenderer> m_stomachRenderers = new List<SpriteRenderer>();
        [SerializeField] private SpriteRenderer m_shieldBackHandRenderer;
        [SerializeField] private GameObject m_goldsackGraphicsObject;
        /// <summary>
        /// Toggled together with Stats.HasHair by the monster hair methods.
        /// </summary>
        [SerializeField] private GameObject m_monsterHair;
        /// <summary>
        /// Number of hair labels, named "0" up to this count minus one, that a random style in
        /// SetHairStyle picks from.
        /// </summary>
        [SerializeField] private int m_hairStyleCount = 7;
        /// <summary>
        /// Ordered from the emptiest: index 0 shows for no gold, each further label for
        /// m_goldPerSackStep more coins, and the last for anything beyond.
        /// </summary>
        [SerializeField] private List<string> m_goldSackLabels = new List<string>();
        /// <summary>
        /// Coins per label step; values below 1 are treated as 1.
        /// </summary>
        [SerializeField] private int m_goldPerSackStep = 5;

        [Header("Face")]
        [SerializeField] private List<GameObject> m_eyesEmotion = new List<GameObject>();
        [SerializeField] private List<GameObject> m_pupilsEmotion = new List<GameObject>();
        [SerializeField] private List<GameObject> m_mouthEmotion = new List<GameObject>();

        [Header("Colour and FX")]
        [SerializeField] private Color m_originalColor = Color.white;
        /// <summary>
        /// Starting colour of StartTransformColorFade, which fades from it back to m_originalColor.
        /// </summary>
        [SerializeField] private Color m_transformToColor = Color.white;
        /// <summary>
        /// Seconds the fade to black takes in CallFadeToBlackCoroutine.
        /// </summary>
        [SerializeField] private float m_fadeToBlackDuration = 0.5f;
        [SerializeField] private GameObject m_speedFX;
        [SerializeField] private GameObject m_foreverPotionFX;
        #endregion

        #region Private fields
        /// <summary>
        /// Not serialized: it is only set through the Character property, and while it is null the
        /// ?.-guarded event handlers do nothing.
        /// </summary>
        private Character m_character;
        /// <summary>
        /// One-shot switch: when set, the next ActivateWalkCycle call is swallowed and clears it
        /// again.
        /// </summary>
        private bool m_stopDelayedMovementAnimations;
        /// <summary>
        /// Created on the first clip switch and installed on the Animator; null while the base
        /// controller is in use.
        /// </summary>
        private AnimatorOverrideController m_overrideController;
        /// <summary>
        /// Controller recorded before any override; EnsureOverrideController builds on it and
        /// ClearStandardAnimationClips puts it back.
        /// </summary>
        private RuntimeAnimatorController m_baseController;
        /// <summary>
        /// Names overridden so far, each listed once, so ResetAnimationClips can clear exactly
        /// those slots.
        /// </summary>
        private readonly List<string> m_switchedClips = new List<string>();
        /// <summary>
        /// Cache of child sprite renderers, filled on first use by Renderers and emptied by
        /// Initialize.
        /// </summary>
        private SpriteRenderer[] m_renderers;
        /// <summary>
        /// Two handles, so the timed colour fade and the fade to black can each be stopped without
        /// touching the other.
        /// </summary>
        private Coroutine m_colorFade;
        private Coroutine m_fadeToBlack;
        #endregion

        #region Properties
        public Animator AnimatorComponent { get => m_animator; set => m_animator = value; }
        public Character Character { get => m_character; set => m_character = value; }
        public EnemyAnimator EnemyAnimator { get => m_enemyAnimator; set => m_enemyAnimator = value; }
        public Ragdoll ragdoll { get => m_ragdoll; set => m_ragdoll = value; }
        public SpriteResolver HatSpriteResolver { get => m_hatSpriteResolver; set => m_hatSpriteResolver = value; }
        public CrazyMinnow.SALSA.Salsa Salsa { get => m_salsa; set => m_salsa = value; }
        public GameObject GoldsackGraphicsObject { get => m_goldsackGraphicsObject; set => m_goldsackGraphicsObject = value; }
        public List<GameObject> EyesEmotion { get => m_eyesEmotion; set => m_eyesEmotion = value; }
        public List<GameObject> PupilsEmotion { get => m_pupilsEmotion; set => m_pupilsEmotion = value; }
        public List<GameObject> MouthEmotion { get => m_mouthEmotion; set => m_mouthEmotion = value; }
        public Color TransformToColor { get => m_transformToColor; set => m_transformToColor = value; }
        public Color OriginalColor { get => m_originalColor; set => m_originalColor = value; }
        public bool StopDelayedMovementAnimations { get => m_stopDelayedMovementAnimations; set => m_stopDelayedMovementAnimations = value; }

        // Hashes of the parameters that the movement code sets every frame.
        public int Walking => m_walking;
        public int Jumping => m_jumping;
        public int Sliding => m_sliding;
        public int Idle => m_idle;
        public int AttackPhase => m_attackPhase;
        public int MeleeAttack => m_meleeAttack;

        /// <summary>
        /// Raised by ActivateEnterDoorBool right after "EnterDoor" is set.
        /// </summary>
        public Action OnEnteredDoor;
        /// <summary>
        /// Raised after the hat or body sprite changes, both by equipment switches and by damage
        /// sprites.
        /// </summary>
        public Action OnHatSpriteChange;
        public Action OnBodySpriteChange;
        #endregion

        #region Initialisation
        private void Awake()
        {
            // Runs when the object first becomes active; Duplicate calls Initialize on its copy
            // again, which changes no base controller that is already recorded.
            Initialize();
        }

        /// <summary>
        /// Finds the Animator when none is set and remembers its controller, so clip overrides can be undone.
        /// </summary>
        public void Initialize()
        {
            // GetComponent first, then children including inactive ones, so the Animator on this
            // object wins over one further down.
            if (m_animator == null)
            {
                m_animator = GetComponent<Animator>();
                if (m_animator == null)
                {
                    m_animator = GetComponentInChildren<Animator>(true);
                }
            }

            // Taken only once, so a later call, made after an override controller may have been
            // installed, keeps the controller that was there first.
            if (m_animator != null && m_baseController == null)
            {
                m_baseController = m_animator.runtimeAnimatorController;
            }

            // Clears the renderer cache so the next colour change scans the children again.
            m_renderers = null;
        }
        #endregion

        #region Animator access
        public void SetAnimatorParameter(string name, bool value)
        {
            // Every setter does nothing without an Animator, so this component also works on
            // graphics that have none.
            if (m_animator != null) m_animator.SetBool(name, value);
        }

        /// <summary>
        /// Sets a number parameter; an Int parameter gets the value rounded.
        /// </summary>
        public void SetAnimatorParameter(string name, float value)
        {
            if (m_animator == null) return;

            // A float sent to an Int parameter is rounded with Mathf.RoundToInt, e.g. 2.7 gives 3
            // and 2.5 gives 2, since ties go to the even number; an unknown name falls through to
            // SetFloat.
            if (ParameterType(name) == AnimatorControllerParameterType.Int) m_animator.SetInteger(name, Mathf.RoundToInt(value));
            else m_animator.SetFloat(name, value);
        }

        /// <summary>
        /// Sets a number parameter; callers pass whole numbers for Float parameters too (e.g. "DamageType", 0).
        /// </summary>
        public void SetAnimatorParameter(string name, int value)
        {
            if (m_animator == null) return;

            // The mirror case: an int sent to a Float parameter is set as a float, so DamageType 0
            // becomes 0.0; Int parameters and unknown names go to SetInteger.
            if (ParameterType(name) == AnimatorControllerParameterType.Float) m_animator.SetFloat(name, value);
            else m_animator.SetInteger(name, value);
        }

        /// <summary>
        /// The id overloads take the hashes from the properties above and behave like the name
        /// overloads.
        /// </summary>
        public void SetAnimatorParameter(int id, bool value)
        {
            if (m_animator != null) m_animator.SetBool(id, value);
        }

        public void SetAnimatorParameter(int id, float value)
        {
            if (m_animator == null) return;

            if (ParameterType(id) == AnimatorControllerParameterType.Int) m_animator.SetInteger(id, Mathf.RoundToInt(value));
            else m_animator.SetFloat(id, value);
        }

        public void SetAnimatorParameter(int id, int value)
        {
            if (m_animator == null) return;

            if (ParameterType(id) == AnimatorControllerParameterType.Float) m_animator.SetFloat(id, value);
            else m_animator.SetInteger(id, value);
        }

        public void SetAnimatorTrigger(string name)
        {
            if (m_animator != null) m_animator.SetTrigger(name);
        }

        public void ResetTriggerWithName(string name)
        {
            if (m_animator != null) m_animator.ResetTrigger(name);
        }

        /// <summary>
        /// Without an Animator the getters report false or 0 instead of failing.
        /// </summary>
        public bool GetAnimationBool(string name) => m_animator != null && m_animator.GetBool(name);

        public bool GetAnimationBool(int id) => m_animator != null && m_animator.GetBool(id);

        public float GetAnimatorFloat(string name) => m_animator != null ? m_animator.GetFloat(name) : 0f;

        /// <summary>
        /// Whether the state with that name plays on the layer.
        /// </summary>
        public bool IsAnimationState(string stateName, int layer = 0)
        {
            // Only the current state is read, so during a transition the state being entered does
            // not count yet.
            return m_animator != null && m_animator.GetCurrentAnimatorStateInfo(layer).IsName(stateName);
        }

        public bool IsInAnimatorTransition(int layer) => m_animator != null && m_animator.IsInTransition(layer);

        public void PlayAnimationState(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // The defaults are those of Animator.Play, to which layer and time are passed
            // unchanged.
            if (m_animator != null) m_animator.Play(stateName, layer, normalizedTime);
        }

        /// <summary>
        /// Playing while the named state plays on any layer, Idle otherwise.
        /// </summary>
        public CharacterSystem.AnimationState GetAnimationState(string stateName)
        {
            if (m_animator == null)
            {
                return CharacterSystem.AnimationState.Idle;
            }

            // Every layer is checked and the first one playing the state gives Playing; Playing
            // and Idle are the only results.
            for (int layer = 0; layer < m_animator.layerCount; layer++)
            {
                if (m_animator.GetCurrentAnimatorStateInfo(layer).IsName(stateName))
                {
                    return CharacterSystem.AnimationState.Playing;
                }
            }

            return CharacterSystem.AnimationState.Idle;
        }

        /// <summary>
        /// How far the named state has played on the layer (0..1; a looping state counts its current loop), 0 when it does not play.
        /// </summary>
        public float GetAnimationStateProgress(string stateName, int layer = 0)
        {
            // IsAnimationState also covers a missing Animator, so m_animator is known to be set
            // below.
            if (!IsAnimationState(stateName, layer))
            {
                return 0f;
            }

            AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo(layer);
            // A looping state's normalizedTime counts whole loops, so 2.3 gives 0.3; a one-shot
            // state is clamped instead, so 1.4 gives 1.
            return info.loop ? info.normalizedTime % 1f : Mathf.Clamp01(info.normalizedTime);
        }

        public void SetLayerWeight(int layer, float weight)
        {
            if (m_animator != null) m_animator.SetLayerWeight(layer, weight);
        }

        private AnimatorControllerParameterType? ParameterType(string name) => ParameterType(Animator.StringToHash(name));

        /// <summary>
        /// Searches the controller's parameter list for the hash on every call; no parameters or no
        /// match gives null, which callers treat as neither Int nor Float.
        /// </summary>
        private AnimatorControllerParameterType? ParameterType(int id)
        {
            AnimatorControllerParameter parameter = m_animator.parameters?.FirstOrDefault(p => p.nameHash == id);
            return parameter != null ? parameter.type : (AnimatorControllerParameterType?)null;
        }
        #endregion

        #region Animation events (sent by the clips of the character's states)
        /// <summary>The hand closes on the item of the grab animation (CharacterAction.PickUpAnimation chose it).</summary>
        public void PickUp() => m_character?.Actions.PickUp();

        /// <summary>The hand lets go of the item of the drop animation.</summary>
        public void DropItem() => m_character?.Actions.DropItem();

        /// <summary>The hands have crossed in the swap animation: the items change hands.</summary>
        public void SwapItems() => m_character?.Actions.SwapItemsInHand();

        /// <summary>The bite of the eat animation.</summary>
        public void Eat() => m_character?.Actions.Eat();

        /// <summary>The sip of the drink animation.</summary>
        public void DrinkPotion() => m_character?.Actions.DrinkPotion();

        /// <summary>The coin of the coin animation reaches the sack.</summary>
        public void PickupGoldCoin() => m_character?.Actions.PickupGoldCoin();

        /// <summary>
        /// The shake of the loot animation (CharacterAction.Loot): what the hands hold gives up its loot, a sack some
        /// coins, a corpse its armour and helmet, a monster or a container one item of its DropItem.
        /// </summary>
        public void Loot()
        {
            // The held object is tested in this order: a gold sack, then a corpse, then the first
            // DropItem on it or its children, which may be missing.
            Weapon held = m_character.Stats.CurrentWeapon;
            if (held.TryGetComponent(out Items.GoldSack sack)) sack.Loot();
            else if (held.TryGetComponent(out CorpseGraphicsHandler corpse)) corpse.Loot(m_character);
            else held.GetComponentInChildren<DropItem>()?.DropLoot();
        }

        /// <summary>The moment of the tooth animation (CharacterAction.EquipToothAnimation) at which the held tooth goes into the mouth.</summary>
        public void EquipTooth() => m_character?.Actions.EquipTooth();

        /// <summary>The moment of the transform animation at which the character becomes its transform target (CharacterAction.Transform chose it).</summary>
        public void TransformAction() => m_character?.Actions.TransformAction();

        /// <summary>The end of the death animation: a player with a respawn bottle comes back (CharacterAction.SetRespawnEvents).</summary>
        public void Respawn() => m_character?.Actions.RespawnAction?.Invoke();

        /// <summary>
        /// The end of a blob's turn animation ("turn", which CharacterAction.Move plays keeping the old facing while it turns):
        /// it faces its new way and moves again.
        /// </summary>
        public void SetFlipDirectionAfterTurn()
        {
            if (m_character == null) return;
            // Turning is cleared before the action runs, so the action already sees the character
            // as no longer turning.
            m_character.Stats.Turning = false;
            m_character.Actions.SetFlipDirectionAfterTurn();
        }

        /// <summary>
        /// The witch's reach for a new potion ("GetPotion", CharacterAction.RangeAttack) once the last one has flown: one of
        /// her items to throw comes into her potion hand.
        /// </summary>
        public void GetPotion()
        {
            // Only an empty hand is refilled, so a potion that is still held is not replaced.
            if (!m_character.Stats.HasWeapon) m_character.Actions.EquipThrowItem(true);
        }

        /// <summary>
        /// The moment of the throw animation of a character that throws by itself (the ranged witch, CharacterAction.RangeAttack):
        /// the held item leaves the hand as a throw (as ThrowCommand lets go of the player's), and the thrower, who stood
        /// still for it (CharacterUtilities.HandleAIAttack), acts again.
        /// </summary>
        public void ThrowWeapon()
        {
            // The throw flag comes before the hand is emptied, the same order CastSpell uses.
            m_character.Actions.ThrowItem = true;
            m_character.Actions.EquipWeapon(null, false, false);
            // Input comes back at the moment of release, not at the end of the throw animation.
            m_character.Stats.InputAllowed = true;
        }

        /// <summary>
        /// The cast of a ranged attack, the wizard's ("RangedAttack", WizardUtilities.HandleAIAttack) and the magic wand's
        /// ("RangedAttackWait", MagicWandSpecialItem.RangedAttack): the spell the caster chose (Stats.SpellItem) leaves his
        /// hand as a throw, at the spot he aimed at (Stats.RangeTargetPosition) or, with none, straight ahead. A monster's
        /// spell hits the players; the wand's keeps its own targets, and the wand stays in the hand that cast it.
        /// </summary>
        public void CastSpell()
        {
            // Remembered so it can be equipped again once the spell has been thrown.
            Weapon wand = m_character.Stats.HasWeapon ? m_character.Stats.CurrentWeapon : null;
            // A fresh instance of the spell prefab for every cast, marked and bound to its caster
            // before it is equipped.
            PickupItem spell = Instantiate(m_character.Stats.SpellItem);
            spell.IsSpellItem = true;
            spell.ItemCharacter = m_character;
            m_character.Actions.EquipWeapon(spell.ItemWeapon, false, false);
            // Only non-player casters retarget the spell at the player layer; a player's spell
            // keeps the targets its prefab has.
            if (m_character.Stats.CharacterType != CharacterTypes.Player) spell.ItemWeapon.SetTargetLayer(m_character.Components.PlayerLayer);
            // Same order as ThrowWeapon: the throw flag first, then the empty hand.
            m_character.Actions.ThrowItem = true;
            m_character.Actions.EquipWeapon(null, false, false);
            // Without a wand the hand stays empty after the cast.
            if (wand != null) m_character.Actions.EquipWeapon(wand, false, false);
        }

        /// <summary>The end of a one-shot animation switches its bool off (e.g. "Grab", "Drop", "Swapping", "Throw").</summary>
        public void ResetBool(string name) => SetAnimatorParameter(name, false);
        #endregion

        #region Animator bools (also called from animation events)
        /// <summary>
        /// Switched on here and off again by DeactivateAlertBool at the end of the alert animation.
        /// </summary>
        public void ActivateAlertBool() => SetAnimatorParameter("Alert", true);

        /// <summary>
        /// The end of the alert animation (an animation event): the character that noticed the player acts again
        /// (CombatManager.AddEnemy stopped its input for the animation).
        /// </summary>
        public void DeactivateAlertBool()
        {
            SetAnimatorParameter("Alert", false);
            // A character that died during the animation keeps its input blocked.
            if (m_character != null && m_character.Stats.Health > 0)
            {
                m_character.Stats.InputAllowed = true;
            }
        }

        /// <summary>
        /// The end of the hurt animation (an animation event): "Damaged" and the damage animation's type are off again
        /// and the character that survived the hit acts again (CharacterAction.GetDamaged stopped its input).
        /// </summary>
        public void DeactivateDamagedBool()
        {
            SetAnimatorParameter("Damaged", false);
            // Float overload: when DamageType is an Int parameter the 0 is set as an integer.
            SetAnimatorParameter("DamageType", 0f);
            if (m_character != null && m_character.Stats.Health > 0)
            {
                m_character.Stats.InputAllowed = true;
            }
        }

        public void ActivateSwapBool() => SetAnimatorParameter("Swapping", true);

        public void ActivateEnterDoorBool()
        {
            // The parameter is set before OnEnteredDoor listeners run, so they find the door
            // animation already requested.
            SetAnimatorParameter("EnterDoor", true);
            OnEnteredDoor?.Invoke();
        }

        /// <summary>
        /// EnterBubble is one bool, switched on here and off by ExitBubble.
        /// </summary>
        public void ActivateEnterBubbleBool() => SetAnimatorParameter("EnterBubble", true);

        public void ExitBubble() => SetAnimatorParameter("EnterBubble", false);

        public void ActivateWalkCycle()
        {
            // The flag swallows exactly one call and is cleared, so the call after it starts the
            // walk again.
            if (m_stopDelayedMovementAnimations)
            {
                m_stopDelayedMovementAnimations = false;
                return;
            }

            SetAnimatorParameter(Walking, true);
        }

        public void DeactivateWalkCycle()
        {
            // Backwards walking is cleared too, so no walk bool stays on.
            SetAnimatorParameter(Walking, false);
            SetAnimatorParameter("WalkingBackwards", false);
        }

        /// <summary>
        /// Shows the weapon the character holds (e.g. the witch's potion taken from her body).
        /// </summary>
        public void ActivateWeapon()
        {
            if (m_character != null && m_character.Stats.CurrentWeapon != null)
            {
                m_character.Stats.CurrentWeapon.gameObject.SetActive(true);
            }
        }

        public void DeactivateAttackBool() => SetAnimatorParameter(MeleeAttack, false);

        public void DeactivateAttackPhase() => SetAnimatorParameter(AttackPhase, false);

        public void DeactivateCoinPickupPhase() => SetAnimatorParameter("UseCoinPhase", false);

        /// <summary>
        /// The hit of the attack animation (an animation event): the held weapon's damage starts.
        /// </summary>
        public void ActivateDamageArea()
        {
            if (m_character != null && m_character.Stats.CurrentWeapon != null)
            {
                // The hit starts on the held weapon; DeactivateDamageArea ends it.
                m_character.Stats.CurrentWeapon.StartDamage(false, false);
            }
        }

        /// <summary>
        /// Switches the damage of the held weapon and of the jump attack off.
        /// </summary>
        public void DeactivateDamageArea()
        {
            if (m_character == null)
            {
                return;
            }

            if (m_character.Stats.CurrentWeapon != null)
            {
                // Besides StopDamage, the first DamageOnTouch on the weapon or its children is
                // disabled directly.
                m_character.Stats.CurrentWeapon.StopDamage();
                DamageOnTouch damage = m_character.Stats.CurrentWeapon.GetComponentInChildren<DamageOnTouch>();
                if (damage != null)
                {
                    damage.DisableDamage();
                }
            }

            // The jump attack's collider is switched off even when the hand is empty.
            if (m_character.Components.JumpAttackDamageArea != null)
            {
                m_character.Components.JumpAttackDamageArea.enabled = false;
            }
        }

        /// <summary>
        /// "Loot" is set right before this is called, so it is switched off one frame later, once the Animator has seen it.
        /// </summary>
        public void DeactivateLootBool() => StartCoroutine(ResetBoolNextFrame("Loot"));

        public void DeactivatePickupBool() => SetAnimatorParameter("GetItem", false);

        public void DeativateBlinkBool() => SetAnimatorParameter("blink", false);

        public void SetParametersToDeath()
        {
            // Alive goes off and Damaged goes on, and every movement and attack bool is cleared so
            // none of them stays requested; Duplicate applies this to the body it leaves behind.
            SetAnimatorParameter("Alive", false);
            SetAnimatorParameter(Walking, false);
            SetAnimatorParameter("WalkingBackwards", false);
            SetAnimatorParameter(Jumping, false);
            SetAnimatorParameter(Sliding, false);
            SetAnimatorParameter(Idle, false);
            SetAnimatorParameter(MeleeAttack, false);
            SetAnimatorParameter(AttackPhase, false);
            SetAnimatorParameter("Damaged", true);
        }

        private IEnumerator ResetBoolNextFrame(string name)
        {
            // Waiting one frame gives the Animator an update in which Loot is still on.
            yield return null;
            SetAnimatorParameter(name, false);
        }
        #endregion

        #region Clips
        /// <summary>
        /// Plays the item's own animations (walk, jump, attack...) instead of the standard ones.
        /// </summary>
        public void SetAnimationClips(PickupItem item)
        {
            if (item == null)
            {
                // A null item changes nothing, and clips switched earlier stay.
                return;
            }

            ItemAnimationSheet sheet = item.AnimationSheet;
            if (m_character != null)
            {
                // The first character-specific sheet that the item has wins: Monster, then Monkey,
                // then any companion; otherwise the default sheet stays.
                if (m_character.CharacterName == LocaDatabase.Characters.Monster && item.MonsterAnimation != null) sheet = item.MonsterAnimation;
                else if (m_character.CharacterName == LocaDatabase.Characters.Monkey && item.MonkeyAnimation != null) sheet = item.MonkeyAnimation;
                else if (m_character.Stats.CharacterType == CharacterTypes.Companion && item.CompanionAnimationSheet != null) sheet = item.CompanionAnimationSheet;
            }

            if (sheet == null)
            {
                return;
            }

            // Alternative clips are asked for when the character has an OverrideAnimator; without
            // a character the player clips are used.
            bool useAlternative = m_character != null && m_character.Stats.OverrideAnimator != null;
            CharacterTypes type = m_character != null ? m_character.Stats.CharacterType : CharacterTypes.Player;
            // Only the names in the sheet are switched, so overrides of other clips made earlier
            // remain.
            foreach (AnimationHelper helper in sheet.GetItemAnimationClips(useAlternative, type))
            {
                SwitchAnimationClip(helper);
            }
        }

        /// <summary>
        /// Replaces the clip named helper.Name by helper.Clip through an AnimatorOverrideController.
        /// </summary>
        public void SwitchAnimationClip(AnimationHelper helper)
        {
            // Entries without a clip are skipped rather than clearing an override.
            if (helper == null || helper.Clip == null || m_animator == null)
            {
                return;
            }

            EnsureOverrideController();
            // The indexer matches by the original clip's name, so helper.Name has to equal a clip
            // that the base controller uses.
            m_overrideController[helper.Name] = helper.Clip;
            // A name is listed only once, even when it is switched again.
            if (!m_switchedClips.Contains(helper.Name))
            {
                m_switchedClips.Add(helper.Name);
            }
        }

        /// <summary>
        /// Gives back the standard clips. With keepStates the states playing now go on where they were.
        /// </summary>
        public void ResetAnimationClips(bool keepStates = false)
        {
            // Nothing to undo, so the Animator keeps its states untouched.
            if (m_overrideController == null || m_switchedClips.Count == 0)
            {
                return;
            }

            // With keepStates, each layer's state and normalised time are recorded before the
            // clips change and replayed afterwards; without it the list stays empty and the replay
            // loop does nothing.
            var playing = new List<(int hash, float time)>();
            if (keepStates)
            {
                for (int layer = 0; layer < m_animator.layerCount; layer++)
                {
                    AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo(layer);
                    playing.Add((info.fullPathHash, info.normalizedTime));
                }
            }

            foreach (string clipName in m_switchedClips)
            {
                // A null override gives that slot its original clip back.
                m_overrideController[clipName] = null;
            }
            m_switchedClips.Clear();

            // Entry i was recorded for layer i, so a layer at 1.4 in a looping state plays the
            // same state again at 1.4 with the standard clip.
            for (int layer = 0; layer < playing.Count; layer++)
            {
                m_animator.Play(playing[layer].hash, layer, playing[layer].time);
            }
        }

        /// <summary>
        /// Drops every clip override and goes back to the Animator's own controller.
        /// </summary>
        public void ClearStandardAnimationClips()
        {
            // Unlike ResetAnimationClips, this drops the override controller itself, and the next
            // SwitchAnimationClip builds a fresh one from the base controller.
            m_switchedClips.Clear();
            // The base controller is put back only when an override had been installed.
            if (m_animator != null && m_overrideController != null && m_baseController != null)
            {
                m_animator.runtimeAnimatorController = m_baseController;
            }
            m_overrideController = null;
        }

        /// <summary>
        /// Builds the override once from the base controller and installs it; its slots hold the
        /// base clips until SwitchAnimationClip fills them.
        /// </summary>
        private void EnsureOverrideController()
        {
            if (m_overrideController != null)
            {
                return;
            }

            // Covers an Animator that was assigned through AnimatorComponent after Initialize, so
            // its controller was never recorded.
            if (m_baseController == null)
            {
                m_baseController = m_animator.runtimeAnimatorController;
            }

            m_overrideController = new AnimatorOverrideController(m_baseController);
            m_animator.runtimeAnimatorController = m_overrideController;
        }
        #endregion

        #region Items and equipment
        /// <summary>
        /// Shows the item in the front hand ("Nothing" for an empty hand).
        /// </summary>
        public void SwitchItem(string itemName, bool twoHanded = false)
        {
            // A null or empty name means an empty hand.
            string label = string.IsNullOrEmpty(itemName) ? c_nothingLabel : itemName;

            if (m_twoHandedItemSpriteResolver != null)
            {
                // The two-handed slot shows the item only for a two-handed item and is emptied
                // otherwise.
                m_twoHandedItemSpriteResolver.SetCategoryAndLabel(c_twoHandedItemCategory, twoHanded ? label : c_nothingLabel);
            }

            if (m_itemSpriteResolver != null)
            {
                // The one-handed slot shows the item unless it is two-handed and a two-handed slot
                // exists, so a two-handed item on graphics without that resolver falls back to the
                // one-handed slot.
                bool oneHanded = !twoHanded || m_twoHandedItemSpriteResolver == null;
                m_itemSpriteResolver.SetCategoryAndLabel(c_itemCategory, oneHanded ? label : c_nothingLabel);
            }
        }

        /// <summary>
        /// Shows the item in the back hand ("Nothing" for an empty hand).
        /// </summary>
        public void SwitchBackItem(string itemName)
        {
            if (m_backItemSpriteResolver != null)
            {
                m_backItemSpriteResolver.SetCategoryAndLabel(c_backItemCategory, string.IsNullOrEmpty(itemName) ? c_nothingLabel : itemName);
            }
        }

        public void SetHandSprite(string handName)
        {
            if (m_handSpriteResolver != null)
            {
                m_handSpriteResolver.SetCategoryAndLabel(c_handCategory, string.IsNullOrEmpty(handName) ? c_nothingLabel : handName);
            }
        }

        /// <summary>
        /// The enum's number goes to the int overload, which sets a float when SwoshType is a Float
        /// parameter.
        /// </summary>
        public void SetSwoshAnimation(PickupItem.SwoshAnimationType type) => SetAnimatorParameter("SwoshType", (int)type);

        public void SwitchHelmetAnimation(HelmetItem helmet)
        {
            if (m_hatSpriteResolver != null)
            {
                // No helmet, or a helmet without a hat sprite, shows the empty label.
                m_hatSpriteResolver.SetCategoryAndLabel(c_hatCategory, helmet != null && !string.IsNullOrEmpty(helmet.HatSprite) ? helmet.HatSprite : c_nothingLabel);
            }

            // Listeners are told even when there is no hat resolver.
            OnHatSpriteChange?.Invoke();
        }

        public void SwitchArmorAnimation(ArmorItem armor)
        {
            if (m_bodySpriteResolver != null)
            {
                // Body and shoulder are decided apart, so an armour without a shoulder piece shows
                // the empty label there.
                m_bodySpriteResolver.SetCategoryAndLabel(c_bodyCategory, armor != null && !string.IsNullOrEmpty(armor.BodySprite) ? armor.BodySprite : c_nothingLabel);
            }

            if (m_shoulderSpriteResolver != null)
            {
                m_shoulderSpriteResolver.SetCategoryAndLabel(c_shoulderCategory, armor != null && !string.IsNullOrEmpty(armor.ShoulderPiece) ? armor.ShoulderPiece : c_nothingLabel);
            }

            // Skin and neck only change for an armour; unequipping with null leaves the previous
            // skin sprites.
            ResetBodySkinSprite(armor);
            OnBodySpriteChange?.Invoke();
        }

        /// <summary>
        /// Shows the helmet as damaged as its armour value says.
        /// </summary>
        public void ChangeHelmetDamage(HelmetItem helmet, int armorValue)
        {
            // The renderer's sprite is set directly, past the resolver's category and label.
            Sprite sprite = helmet != null ? helmet.GetCurrentDamageSprite(armorValue) : null;
            SpriteRenderer renderer = m_hatSpriteResolver != null ? m_hatSpriteResolver.GetComponent<SpriteRenderer>() : null;
            // Listeners hear of it only when a damage sprite was actually set.
            if (sprite != null && renderer != null)
            {
                renderer.sprite = sprite;
                OnHatSpriteChange?.Invoke();
            }
        }

        /// <summary>
        /// Shows the armour as damaged as its armour value says.
        /// </summary>
        public void ChangeArmorDamage(ArmorItem armor, int armorValue)
        {
            // Same as ChangeHelmetDamage, on the body resolver's renderer.
            Sprite sprite = armor != null ? armor.GetCurrentDamageSprite(armorValue) : null;
            SpriteRenderer renderer = m_bodySpriteResolver != null ? m_bodySpriteResolver.GetComponent<SpriteRenderer>() : null;
            if (sprite != null && renderer != null)
            {
                renderer.sprite = sprite;
                OnBodySpriteChange?.Invoke();
            }
        }

        /// <summary>
        /// Puts the skin and neck sprites that go with the armour back on.
        /// </summary>
        public void ResetBodySkinSprite(ArmorItem armor)
        {
            if (armor == null)
            {
                return;
            }

            // Each sprite is set only when the armour has one, so an armour may change the skin
            // but keep the neck.
            if (m_bodySkinRenderer != null && armor.BodySkinSprite != null)
            {
                m_bodySkinRenderer.sprite = armor.BodySkinSprite;
            }

            if (m_neckRenderer != null && armor.NeckSprite != null)
            {
                m_neckRenderer.sprite = armor.NeckSprite;
            }
        }

        /// <summary>
        /// Gives the stomach (seen through damaged armour) the colour of the skin.
        /// </summary>
        public void ColorInStomach()
        {
            // The first skin renderer of the character gives the colour; without one, the original
            // colour is used.
            Color skin = m_originalColor;
            if (m_character != null && m_character.Components.SkinSpriteRenderers.Count > 0 && m_character.Components.SkinSpriteRenderers[0] != null)
            {
                skin = m_character.Components.SkinSpriteRenderers[0].color;
            }

            foreach (SpriteRenderer stomach in m_stomachRenderers.Where(r => r != null))
            {
                stomach.color = skin;
            }
        }

        /// <summary>
        /// Shows the gold sack the fuller, the more gold it holds: one label per m_goldPerSackStep coins.
        /// </summary>
        public void ChangeGoldSackSprite(int gold)
        {
            // With no resolver or no labels the sack keeps its sprite.
            if (m_goldSackSpriteResolver == null || m_goldSackLabels.Count == 0)
            {
                return;
            }

            int step = Mathf.Max(1, m_goldPerSackStep);
            // Coins are divided by the step and rounded up, then clamped to the list: with a step
            // of 5, 0 gold gives label 0, 5 gives 1 and 7 gives 2; counts past the last label land
            // on the last, and negative counts on the first.
            int index = Mathf.Clamp(Mathf.CeilToInt((float)gold / step), 0, m_goldSackLabels.Count - 1);
            m_goldSackSpriteResolver.SetCategoryAndLabel(c_goldSackCategory, m_goldSackLabels[index]);
        }

        public void ActivateGoldSack()
        {
            if (m_goldsackGraphicsObject != null) m_goldsackGraphicsObject.SetActive(true);
        }

        public void DeactivateGoldSack()
        {
            if (m_goldsackGraphicsObject != null) m_goldsackGraphicsObject.SetActive(false);
        }

        public void ActivateShieldBackHandRender()
        {
            if (m_shieldBackHandRenderer != null) m_shieldBackHandRenderer.enabled = true;
        }

        public void DeactivateShieldBackHandRender()
        {
            if (m_shieldBackHandRenderer != null) m_shieldBackHandRenderer.enabled = false;
        }

        /// <summary>
        /// Lets go of everything the character holds and wears.
        /// </summary>
        public void DropAllEquipment()
        {
            if (m_character == null)
            {
                return;
            }

            CharacterStats stats = m_character.Stats;
            // Back hand, weapon, armour and helmet are let go in this order, each only when the
            // stats report it present.
            if (stats.HasSecondItem) m_character.Actions.DropItemInBackHand(false);
            if (stats.HasWeapon) m_character.Actions.DropItem(stats.WeaponItem, false);
            if (stats.HasArmor) m_character.Actions.UnequipArmor();
            if (stats.HasHelmet) m_character.Actions.UnequipHelmet();
        }

        /// <summary>
        /// Shows a hair style; -1 picks one at random. With savePreference it becomes the preferred style.
        /// </summary>
        public void SetHairStyle(int style, bool savePreference = true)
        {
            if (style < 0)
            {
                // Any negative style, not just -1, picks one from 0 to m_hairStyleCount - 1; a
                // count of 0 or less always gives 0.
                style = UnityEngine.Random.Range(0, Mathf.Max(1, m_hairStyleCount));
            }

            if (m_hairSpriteResolver != null)
            {
                // The style number itself is the label, e.g. style 3 selects "3".
                m_hairSpriteResolver.SetCategoryAndLabel(c_hairCategory, style.ToString());
            }

            if (m_character != null)
            {
                // HasHair is set even without a hair resolver.
                m_character.Stats.HasHair = true;
                if (savePreference)
                {
                    m_character.Stats.PreferredHairStyle = style;
                }
            }
        }

        public void ActivateHairOnMonster()
        {
            if (m_monsterHair != null) m_monsterHair.SetActive(true);
            // HasHair follows the monster hair even when no hair object is set.
            if (m_character != null) m_character.Stats.HasHair = true;
        }

        public void DeactivateHairOnMonster()
        {
            if (m_monsterHair != null) m_monsterHair.SetActive(false);
            if (m_character != null) m_character.Stats.HasHair = false;
        }
        #endregion

        #region Face
        /// <summary>
        /// Shows the face for the mood that the loyality number means: of each list of face parts (ordered from the
        /// happiest on) the one in the mood's share is active.
        /// </summary>
        public void SwitchFaceAnimationWithLoyality(int loyality)
        {
            // The level's numeric value divided by the number of levels less one gives the share,
            // 0 to 1 when the levels are numbered from 0: e.g. value 2 out of five levels gives
            // 0.5.
            CharacterStats.LoyalityLevel level = CharacterStats.ToLoyalityLevel(loyality);
            int levels = Enum.GetValues(typeof(CharacterStats.LoyalityLevel)).Length;
            float share = (float)level / (levels - 1);

            // The same share goes to eyes, pupils and mouth, so lists of different lengths each
            // pick their proportional entry.
            ShowFacePart(m_eyesEmotion, share);
            ShowFacePart(m_pupilsEmotion, share);
            ShowFacePart(m_mouthEmotion, share);
        }

        /// <summary>
        /// Shows a face emotion: Scared is the last (most upset) face part and the enemy's scared eyes.
        /// </summary>
        public void SetFaceEmotion(FaceEmotion.EmotionTypes emotion)
        {
            // Only Scared is handled; any other emotion leaves the face as it is.
            switch (emotion)
            {
                case FaceEmotion.EmotionTypes.Scared:
                    // A share of 1 picks the last entry of each list.
                    ShowFacePart(m_eyesEmotion, 1f);
                    ShowFacePart(m_pupilsEmotion, 1f);
                    ShowFacePart(m_mouthEmotion, 1f);
                    if (m_enemyAnimator != null) m_enemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Scared);
                    break;
            }
        }

        public void DeactivateSalsa()
        {
            if (m_salsa != null) m_salsa.enabled = false;
        }

        private static void ShowFacePart(List<GameObject> parts, float share)
        {
            if (parts == null || parts.Count == 0)
            {
                return;
            }

            // The share is scaled to the list's last index and rounded: 0.5 over three parts gives
            // index 1, and over four parts 1.5, which Mathf.RoundToInt rounds to 2.
            int active = Mathf.Clamp(Mathf.RoundToInt(share * (parts.Count - 1)), 0, parts.Count - 1);
            for (int i = 0; i < parts.Count; i++)
            {
                // Null entries are skipped but still count for the index.
                if (parts[i] != null) parts[i].SetActive(i == active);
            }
        }
        #endregion

        #region Colour
        /// <summary>
        /// Darkens the character by tint steps (hidden in the level); 0 gives the original colour back.
        /// </summary>
        public void TintPlayer(int tint = 0)
        {
            // Each step takes away a quarter of the original brightness: tint 2 gives a factor of
            // 0.5, so white becomes mid grey; tint 4 or more gives black, negative tints are
            // clamped to the original colour, and alpha is kept.
            float factor = Mathf.Clamp01(1f - tint * c_tintStep);
            Color color = new Color(m_originalColor.r * factor, m_originalColor.g * factor, m_originalColor.b * factor, m_originalColor.a);
            ColorPlayer(color);
        }

        /// <summary>
        /// Colours every sprite renderer of the character.
        /// </summary>
        public void ColorPlayer(Color color)
        {
            // Includes renderers on inactive children, since the cache is built with them.
            foreach (SpriteRenderer renderer in Renderers())
            {
                renderer.color = color;
            }
        }

        /// <summary>
        /// Fades the character's colour from one colour to another over duration seconds.
        /// </summary>
        public void FadeBetweenColors(float duration, Color from, Color to)
        {
            // A running colour fade is stopped first, so two colour fades never run at once.
            StopColorFade();
            m_colorFade = StartCoroutine(FadeColorRoutine(duration, from, to));
        }

        /// <summary>
        /// Fades from the transform colour back to the original colour while the transformation wears off.
        /// </summary>
        public void StartTransformColorFade(float duration) => FadeBetweenColors(duration, m_transformToColor, m_originalColor);

        public void ResetColorFade()
        {
            // Stops the fade where it is and jumps straight to the original colour.
            StopColorFade();
            ColorPlayer(m_originalColor);
        }

        public void StopColorFade()
        {
            if (m_colorFade != null)
            {
                StopCoroutine(m_colorFade);
                m_colorFade = null;
            }
        }

        /// <summary>
        /// Fades the character to black (walking into a door's darkness).
        /// </summary>
        public void CallFadeToBlackCoroutine()
        {
            // A previous fade to black is stopped without restoring the colour, so the new fade
            // starts from the current colour instead of flashing back first.
            StopFadeToBlack(false);
            // The start is the first renderer's colour, or the original colour when there are no
            // renderers; the target is black with that alpha.
            Color start = Renderers().Select(r => r.color).DefaultIfEmpty(m_originalColor).First();
            m_fadeToBlack = StartCoroutine(FadeColorRoutine(m_fadeToBlackDuration, start, new Color(0f, 0f, 0f, start.a)));
        }

        /// <summary>
        /// The public stop also gives the original colour back, unlike the internal stop used
        /// before a new fade and on death.
        /// </summary>
        public void StopFadeToBlack() => StopFadeToBlack(true);

        private void StopFadeToBlack(bool restoreColor)
        {
            if (m_fadeToBlack != null)
            {
                StopCoroutine(m_fadeToBlack);
                m_fadeToBlack = null;
            }

            if (restoreColor)
            {
                ColorPlayer(m_originalColor);
            }
        }

        private IEnumerator FadeColorRoutine(float duration, Color from, Color to)
        {
            float elapsed = 0f;
            // The colour moves elapsed / duration of the way each frame, e.g. over 0.5 s at 0.1 s
            // frames it goes 0, 0.2, 0.4 and so on; a duration of 0 or less skips the loop.
            while (elapsed < duration)
            {
                ColorPlayer(Color.Lerp(from, to, elapsed / duration));
                elapsed += Time.deltaTime;
                yield return null;
            }

            // Ends exactly on the target, since the last step inside the loop falls short of it.
            ColorPlayer(to);
        }

        private IEnumerable<SpriteRenderer> Renderers()
        {
            if (m_renderers == null)
            {
                // Filled once, inactive children included; renderers added later are only found
                // after Initialize clears the cache.
                m_renderers = GetComponentsInChildren<SpriteRenderer>(true);
            }

            // Renderers destroyed since the cache was filled are filtered out on every call.
            return m_renderers.Where(r => r != null);
        }
        #endregion

        #region FX
        /// <summary>
        /// Leaves a copy of the character's graphics behind that plays the damage animation of the given kind
        /// (the body that stays when the character itself goes away or respawns).
        /// </summary>
        public void Duplicate(DamageOnTouch.DamageAnimationTypes damageAnimationType)
        {
            // The copy is graphics only: when this object carries the Character itself, the copy is made inactive
            // and loses its Character before it wakes up.
            bool carriesCharacter = GetComponent<Character>() != null;
            // The active state is saved so the original goes back to it once the copy exists.
            bool wasActive = gameObject.activeSelf;
            // Instantiating an inactive object gives an inactive copy, so none of the copy's
            // components wake before its Character is removed.
            if (carriesCharacter) gameObject.SetActive(false);

            // Same parent, position and rotation as this object; references inside the copied
            // hierarchy point at the copy's own components.
            GameObject copy = Instantiate(gameObject, transform.position, transform.rotation, transform.parent);

            if (carriesCharacter)
            {
                gameObject.SetActive(wasActive);
                foreach (Character character in copy.GetComponents<Character>())
                {
                    // DestroyImmediate removes the Character before the copy is activated below,
                    // while Destroy would only act later, after the copy had woken with it.
                    DestroyImmediate(character);
                }
            }

            copy.transform.localScale = transform.localScale;
            // For a copy made inactive, this is when its Awake, and so Initialize, runs.
            copy.SetActive(true);

            // The copy's m_character is not serialized, so it starts null and the ?.-guarded event
            // handlers on the copy do nothing.
            CharacterAnimator copyAnimator = copy.GetComponent<CharacterAnimator>();
            if (copyAnimator != null)
            {
                copyAnimator.Initialize();
                // The enum's number goes through the float overload, rounded if DamageType is an
                // Int parameter.
                copyAnimator.SetAnimatorParameter("DamageType", (float)damageAnimationType);
                copyAnimator.SetParametersToDeath();
            }
        }

        public void foreverPotionFX()
        {
            if (m_foreverPotionFX != null) m_foreverPotionFX.SetActive(true);
        }

        public void addSpeedFX()
        {
            if (m_speedFX != null) m_speedFX.SetActive(true);
        }

        public void RemoveSpeedFX()
        {
            if (m_speedFX != null) m_speedFX.SetActive(false);
        }

        public void RemoveFXonDeath()
        {
            // Both colour coroutines are stopped without restoring the colour, so the character
            // keeps whatever colour it had.
            RemoveSpeedFX();
            if (m_foreverPotionFX != null) m_foreverPotionFX.SetActive(false);
            StopColorFade();
            StopFadeToBlack(false);
        }
        #endregion
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.LevelLayers;
using LuckyTower.Evelius;
using LuckyTower.Items;

namespace LuckyTower
{
    /// <summary>
    /// Authoring component for any object that can be picked up. Also stores interaction properties
    /// that might be modified at runtime
    /// </summary>
    [Serializable]
    public class PickupItem : MonoBehaviour, IPlayableAudio
    {
        #region Interaction
        /// <summary>
        /// Identifies the item: Init looks it up in the item library to get StandardSprite, and
        /// IsItemBetter compares against it.
        /// </summary>
        [SerializeField, HideInInspector] private int m_itemID;

        //Initialization booleans
        private bool m_rotatedOnGround = false;
        /// <summary>
        /// Copied from Rigidbody.freezeRotation in Init; when true, grounding never starts
        /// AllowRotationAgain, so the rotation stays frozen.
        /// </summary>
        private bool m_alwaysFreeze = false;
        /// <summary>
        /// Makes damage switching one-shot per throw or push: DamageDuringThrow and DoItemPush only
        /// start damage while it is false, and DeactivateDamageAfterThrow only stops damage while
        /// it is true.
        /// </summary>
        private bool m_damageActivated = false;
        /// <summary>
        /// Filled in Init from the animation sheet's IsTwoHanded and read-only afterwards; a
        /// missing sheet means one-handed.
        /// </summary>
        private bool m_twoHanded = false;
        
        /// <summary>
        /// Together with m_lastCollision, lets CheckCollision skip a second report of the same
        /// ground collider within one frame.
        /// </summary>
        private int m_frame;

        //The item has been picked up, but disabled, so when the item is enabled again, but not picked up it will be droppedAsLoot
        private bool m_wasDisabled;
        /// <summary>
        /// Set by SetStartsKinematic so that Start keeps the explicitly given value instead of
        /// reading the body type.
        /// </summary>
        private bool m_dontSetStartKinematic;
        private bool m_ignoreVelocityResetOnKinematic;
        
        private bool m_hasPriceTag = false;
        /// <summary>
        /// Makes Init a one-time call; without it a second Init would subscribe every handler again
        /// and each event would run its reactions twice.
        /// </summary>
        private bool m_initialized = false;
        /// <summary>
        /// Instance created by AddPriceTag; null means no tag is attached, which AddPriceTag,
        /// RemovePriceTag and DropPriceTag all check first.
        /// </summary>
        private GameObject m_priceTag;

        private Character m_itemCharacter;
        private Collider2D m_lastCollision;
        /// <summary>
        /// Holds the single pending AllowIndicatorAgain; each grounding stops and restarts it, and
        /// DoItemPush stops it so the loot flag it just set is not cleared half a second later.
        /// </summary>
        private Coroutine m_allowIndicatorCoroutine;

        //Only getting assigned if this is a special item (clue)
        private SpecialItem m_specialItem;
        /// <summary>
        /// Non-null only while AllowFallingAgain runs; StartNoGravity uses it to avoid a second
        /// parallel run, and the coroutine nulls it when it ends.
        /// </summary>
        private Coroutine m_allowFallingCoroutine;

        public int ItemID { get { return m_itemID; } set { m_itemID = value; } }

        [SerializeField] private bool m_addForceOnDrop = true;
        public float ItemScaleValue { get; set; } = 1f;

        [SerializeField, Tooltip("To make the item rotate more or less")] private float m_rotationOnDropMultiplier = 1f;
        [SerializeField] private Vector2 m_throwStrengthOverride = Vector2.zero;

        /// <summary>
        /// Read by AllowFallingAgain when the item's horizontal motion reverses or stops during the
        /// straight-throw window; x is applied away from the original direction, y as given.
        /// </summary>
        [SerializeField, Tooltip("Only does something, when Throw Straight Time is bigger than 0")]
        private Vector2 m_bounceOffVelocity = Vector2.zero;

        [SerializeField] private int m_goldValue;
        [SerializeField] private bool m_headRoom;
        private bool m_randomEffect = false;
        private int m_goldChance = 10;
        private int m_poisonChance = 10;
        public int GoldValue
        {
            get { return m_goldValue; }
            set { m_goldValue = value; } 
        }
        public bool HeadRoom
        {
            get { return m_headRoom; }
            set { m_headRoom = value; }
        }
        #endregion

        #region Components
        [HeaderAttribute("Components")]
        [SerializeField] private Collider2D m_collider;
        public bool EnablePickup { get { return m_enablePickup; } set { m_enablePickup = value; } }
        public bool PassiveItem { get; set; }
        [SerializeField] private bool m_enablePickup = true;
        [SerializeField] private Collider2D m_gravityCollider;
        [SerializeField] private Collider2D m_trapItemCollider;
        [SerializeField] private Rigidbody2D m_rigidbody;
        [SerializeField] private SpriteRenderer m_renderer;
        [SerializeField] private UnityEngine.Rendering.SortingGroup m_sortingGroup;
        [SerializeField] private Animator m_animator;
        [SerializeField] private int m_layer;
        [SerializeField] private Transform m_impactFxTarget;
        [SerializeField] private GameObject m_throwFX;
        /// <summary>
        /// Overwritten in Init with the Rigidbody's shared material, so it holds the startup bounce
        /// material that ActivateBounce puts back after DeactivateBounce cleared it.
        /// </summary>
        [SerializeField] private PhysicsMaterial2D m_bounceMaterial;
        /// <summary>
        /// Cleared by DisablePushUntilGounded and set again by the one-shot OnGroundEvent handler
        /// AllowItemPushAgain.
        /// </summary>
        [SerializeField] private bool m_enableItemPush = true;

        public Collider2D Collider { get { return m_collider; } set { m_collider = value; } }
        public Collider2D GravityCollider { get { return m_gravityCollider; } set { m_gravityCollider = value; } }
        public Collider2D TrapItemCollider { get { return m_trapItemCollider; } set { m_trapItemCollider = value; } }

        public Rigidbody2D Rigidbody { get { return m_rigidbody; } set { m_rigidbody = value; } }
        public SpriteRenderer Renderer { get { return m_renderer; } set { m_renderer = value; } }
        public UnityEngine.Rendering.SortingGroup SortingGroup { get { return m_sortingGroup; } set { m_sortingGroup = value; } }
        public Animator Animator {get {return m_animator;}}
        /// <summary>
        /// Reset and Init overwrite this with the GameObject's layer, so a value typed into the
        /// inspector does not survive initialization.
        /// </summary>
        public int Layer
        {
            get { return m_layer; }
            set { m_layer = value; }
        }
        public bool EnableItemPush { get { return m_enableItemPush; } set { m_enableItemPush = value; } }

        #endregion

        #region Interaction Stuff

        [HeaderAttribute("Interaction Stuff")]
        [SerializeField] private bool m_rotateWhenHanging;

        [SerializeField] private bool m_rotateOnGround;

        [SerializeField] private bool m_useFixedRotationOnDrop;
        [SerializeField, Tooltip("To give the item a fixed rotation (doesn't work for throwing items and only if the bool above is checked)")] private float m_rotationOnDrop;
        [HeaderAttribute("Special Throw behaviour")]
        [SerializeField] private float m_throwStraightTime = 0f;


        public bool RotateWhenHanging { get { return m_rotateWhenHanging; } set { m_rotateWhenHanging = value; } }
        public bool RotateOnGround { get {return m_rotateOnGround;}}

        public bool UseFixedRotationOnDrop{get {return m_useFixedRotationOnDrop;}}
        public float RotationOnDrop {get {return m_rotationOnDrop;}}
        public float ThrowStraightTime { get { return m_throwStraightTime; } }

        #endregion

        #region Settings
        /// <summary>
        /// Weight exposes these as plain ints through a cast, e.g. Heavy reads as 3, and setting
        /// Weight to 4 stores a value that has no named member because the steps are not
        /// contiguous.
        /// </summary>
        public enum WeightSteps
        {
            None,
            Light = 1,
            Medium = 2,
            Heavy = 3,
            SuperHeavy = 5,
            UltraCrazyMegaHeavy = 10,
            YoMomma = 9999,
        };

        [HeaderAttribute("Settings")]
        [SerializeField] private WeightSteps m_weight;

        /// <summary>
        /// Size uses the same int cast as Weight; Tiny is 0 and Small is 1, so only the larger
        /// steps skip numbers.
        /// </summary>
        public enum SizeSteps
        {
            Tiny,
            Small = 1,
            Medium = 2,
            Big = 3,
            SuperBig = 5,
            UltraCrazyMegaBig = 10,
        };

        [SerializeField] private SizeSteps m_size;

        [SerializeField] Weapon.DamageSteps m_damage;
        [SerializeField] Weapon.DamageSteps m_throwDamage;
        [SerializeField] Weapon.KnockbackStrength m_knockback;

        /// <summary>
        /// IngredientDead switches an item to Dead at runtime, so IngredientType is not fixed to
        /// the authored value.
        /// </summary>
        public enum Ingredient
        {
            None,
            Impossible,
            BananaPeel,
            Broccoli,
            Broomstick,
            Companion,
            Edible,
            Heart,
            Horn,
            Living,
            Random,
            Weapon,
            Dead,
            Rat,
            Frog,
            Snail,
            Mushroom,
            Pumpkin,
            Leek,
            Steel,
            Eyes,
            Brain,
            Teeth,
            Gold,
            Wood,
            Gunpowder,
            Evelius,
            Goo,
        }

        [SerializeField] Ingredient m_potionIngredient;
        [SerializeField] Color m_potionColor = Color.white;
        [SerializeField] PickupItem m_transformItem;

        //Some props to access the stuff easily
        public int Weight { get { return (int)m_weight; } set { m_weight = (WeightSteps)value; } }
        public int Size { get { return (int)m_size; } set { m_size = (SizeSteps)value; } }
        public Color PotionColor { get { return m_potionColor; } set { m_potionColor = value; } }
        public Weapon.DamageSteps Damage {
            get { return m_damage;}
            set {m_damage = value;}
        }
        public Weapon.DamageSteps ThrowDamage {get {return m_throwDamage;} set {m_throwDamage = value;}}
        public Weapon.KnockbackStrength Knockback {
            get { return m_knockback; } 
            set { m_knockback = value; }
        }
        public Ingredient IngredientType { get { return m_potionIngredient; } set { m_potionIngredient = value; } }

        #endregion

        #region Pickup
        /// <summary>
        /// m_groundMask decides which layers count as ground for CheckCollision,
        /// OnCollisionEnter2D, GetCurrentGround and the bottom overlap probes, and OnEnable adjusts
        /// it per scene.
        /// </summary>
        [HeaderAttribute("Pickup")]
        [SerializeField] LayerMask m_groundMask;

        [SerializeField] private bool m_disablePickupIndicator;
        [SerializeField] private bool m_forceChangeRenderLayerOnSelect;
        /// <summary>
        /// Init forces the flag below on for character items, two-handed items and items with
        /// ShowOutline, whatever the inspector says.
        /// </summary>
        [Tooltip("Two Handed, Show Outline and if the item is a character will automatically set this to true")]
        [SerializeField] private bool m_noRenderLayerChangeOnSelect;
        [SerializeField] private bool m_showOutlineOnPickup;
        [SerializeField] private GameObject m_outlineObject;
        [SerializeField] private string m_outlineAnimation;
        /// <summary>
        /// Init sets this to false whenever m_noRenderLayerChangeOnSelect ends up true and
        /// m_forceChangeRenderLayerOnSelect is off; the force flag is the only way to keep it true
        /// for such items.
        /// </summary>
        public bool AllowRenderLayerChangeOnPickupIndicator { get; private set; } = true;
        [SerializeField] private bool m_fireHitEvent = false;
        [SerializeField] private bool m_disableIndicatorDuringAnimation;
        /// <summary>
        /// Start turns this into DroppedAsLoot = true, so the item's first ground contact is fully
        /// processed and the flag is cleared by AllowIndicatorAgain.
        /// </summary>
        [Tooltip("Dont just turn it on on every item. It will break the cauldron")]
        [SerializeField] private bool m_disableIndicatorUntilGrounded;

        public bool DisablePickupIndicator { get { return m_disablePickupIndicator; } set { m_disablePickupIndicator = value; } }
        public bool ShowOutline { get { return m_showOutlineOnPickup; } set { m_showOutlineOnPickup = value; } }
        public GameObject OutlineObject { get { return m_outlineObject; } }
        public string OutlineAnimation{get {return m_outlineAnimation;}}
        public bool AddForceOnDrop { get { return m_addForceOnDrop; } }
        public bool TwoHanded { get { return m_twoHanded; } }
        public float RotationMultiplier { get { return m_rotationOnDropMultiplier; } }
        public Vector2 ThrowStrengthOverride { get { return m_throwStrengthOverride; } }
        public bool FireHitEvent { get { return m_fireHitEvent; } set { m_fireHitEvent = value; } }
        public bool DisableIndicatorDuringAnimation { get { return m_disableIndicatorDuringAnimation; } set { m_disableIndicatorDuringAnimation = value; } }
        #endregion

        #region Animation
        [HeaderAttribute("Animation")]
        [SerializeField] PickupItem[] m_betterItems;
        public PickupItem[] BetterItems { get { return m_betterItems; } }
        public enum ArmTypes
        {
            Normal,
            Potion,
            Bulk,
        }

        public enum SwoshAnimationType
        {
            None,
            Small,
            Standard,
            Big,
            Tiny,
            Special,
            Bulk,
        }

        [HeaderAttribute("Animation")]
        //Sprites
        [SerializeField] string m_pickupHandWanst;
        [SerializeField] string m_pickupBackHandWanst;
        [SerializeField] string m_pickupHandMonster;
        [SerializeField] string m_pickupBackHandMonster;
        [SerializeField] string m_overridePickupLayer;
        [SerializeField] int m_overridePickupLayerIndex;
        [SerializeField] ArmTypes m_armType;
        [SerializeField] string m_itemName;

        //Entered animation type to play on pickup
        [SerializeField] SwoshAnimationType m_swoshAnimation;

        public string HandSpriteWanst { get { return m_pickupHandWanst; } }
        /// <summary>
        /// Falls back to the front hand sprite name when the back-hand name is null or empty, so
        /// callers always get one of the two.
        /// </summary>
        public string BackHandSpriteWanst
        {
            get
            {
                if (!String.IsNullOrEmpty(m_pickupBackHandWanst))
                    return m_pickupBackHandWanst;
                return m_pickupHandWanst;
            }
        }
        public string HandSpriteMonster { get { return m_pickupHandMonster; } }
        /// <summary>
        /// Same fallback as BackHandSpriteWanst, applied to the monster hand sprites.
        /// </summary>
        public string BackHandSpriteMonster
        {
            get
            {
                if (!String.IsNullOrEmpty(m_pickupBackHandMonster))
                    return m_pickupBackHandMonster;
                return m_pickupHandMonster;
            }
        }
        public string OverridePickupLayer{get {return m_overridePickupLayer;}}
        public int OverridePickupLayerIndex { get { return m_overridePickupLayerIndex; } }
        public ArmTypes ArmType { get { return m_armType; } }
        public string ItemName { get { return m_itemName; } }
        [SerializeField] private string m_spriteName;
        /// <summary>
        /// Init fills this from ItemName when it is empty, and ChangeName keeps the two in step
        /// only while they are still equal.
        /// </summary>
        public string SpriteName
        {
            get { return m_spriteName; }
            private set { m_spriteName = value; }
        }

        [HeaderAttribute("In Von Wanst's head")]
        [SerializeField] Sprite m_lockedVersion;
        public Sprite LockedVersionSprite { get { return m_lockedVersion; } }
        [SerializeField] PickupItem m_lockedVersionPrefab;

        #endregion

        #region PriceTags
        [SerializeField] Transform m_priceTagPosition;
        #endregion

        [SerializeField] ItemAnimationSheet m_animationSheet;
        [SerializeField] ItemAnimationSheet m_monsterAnimationSheet;
        [SerializeField] ItemAnimationSheet m_monkeyAnimationSheet;
        [SerializeField] ItemAnimationSheet m_companionAnimationSheet;

        public SwoshAnimationType SwoshAnimation { get { return m_swoshAnimation; } }
        public ItemAnimationSheet AnimationSheet { get { return m_animationSheet; } set { m_animationSheet = value; } }
        public ItemAnimationSheet MonsterAnimation { get { return m_monsterAnimationSheet; } set { m_monsterAnimationSheet = value; } }
        public ItemAnimationSheet MonkeyAnimation { get { return m_monkeyAnimationSheet; } set { m_monkeyAnimationSheet = value; } }
        public ItemAnimationSheet CompanionAnimationSheet { get { return m_companionAnimationSheet; } set { m_companionAnimationSheet = value; } }

        #region Layer
        public string RenderLayer { get; set; }
        public int RenderOrder { get; set; }
        #endregion

        #region State
        /// <summary>
        /// Unity editor callback that fills component references from this object and its children;
        /// the render layer and order come from the SortingGroup when one exists, otherwise from
        /// the SpriteRenderer.
        /// </summary>
        private void Reset()
        {
            Collider = GetComponentInChildren<Collider2D>();
            Rigidbody = GetComponent<Rigidbody2D>();
            Renderer = GetComponent<SpriteRenderer>();
            SortingGroup = GetComponentInChildren<UnityEngine.Rendering.SortingGroup>();
            ItemWeapon = GetComponent<Weapon>();

            // The editor may seem fine allowing you to change the layer directly, but so many things rely on Layer being the 
            // layer it was at startup and will not accommodate changes in it to Editor as well, so this is being made readonly.
            Layer = gameObject.layer;

            RenderLayer = SortingGroup != null ? SortingGroup.sortingLayerName : Renderer.sortingLayerName;
            RenderOrder = SortingGroup != null ? SortingGroup.sortingOrder : Renderer.sortingOrder;
            DroppedByPlayer = false;
        }
        public bool DroppedByPlayer { get; set; }

        /// <summary>
        /// While false and the item is grounded, CheckCollision ignores further ground contacts;
        /// OnDisable, Start (with m_disableIndicatorUntilGrounded) and DoItemPush set it, and
        /// AllowIndicatorAgain clears it.
        /// </summary>
        [SerializeField] private bool m_droppedAsLoot = false;
        public bool DroppedAsLoot { get { return m_droppedAsLoot; } set { m_droppedAsLoot = value; } }
        [HeaderAttribute("Debug")]
        [SerializeField, ReadOnly] private bool m_selected;
        [SerializeField, ReadOnly] private Vector3 m_fXSpawnPosition;
        [SerializeField, ReadOnly] private bool m_grounded;

        public bool AllowRandoPickup { get { return m_allowRandoPickup; } set { m_allowRandoPickup = value; } }
        [HeaderAttribute("Ranod")]
        [SerializeField] private bool m_allowRandoPickup = true;
        public Sprite StandardSprite { get; private set; }
        /// <summary>
        /// Start records whether the body begins kinematic unless SetStartsKinematic already set
        /// it; pickup and hit events reset it to false.
        /// </summary>
        public bool StartsKinematic { get; private set; }
        public Weapon ItemWeapon { get; set; }

        public bool InBalcony { get; set; }
        public bool OnTriggerPlate { get; set; }
        /// <summary>
        /// While true, ActivateBounce leaves the bounce material off; DeactivateBounce(true) sets
        /// it and select, pickup and hit events clear it.
        /// </summary>
        public bool DeactivateBounceUntilPickedUp { get; set; }
        /// <summary>
        /// Set from the float passed to OnSelectEvent and reset to 0 by OnGroundEvent.
        /// </summary>
        public float LiftedYPosition { get; set; }
        public bool IsSpellItem { get; set; } = false;
        #endregion

        #region Loot Log
        [HeaderAttribute("Loot Log")]
        [SerializeField, HideInInspector] int m_startPorbability;
        public int StartPorbability
        {
            get { return m_startPorbability; }
            set { m_startPorbability = value; }
        }

        [SerializeField, HideInInspector] int m_probabilityIncrement;
        public int ProbabilityIncrement
        {
            get { return m_probabilityIncrement; }
            set { m_probabilityIncrement = value; }
        }


        [SerializeField, HideInInspector] int m_maximumAmountLooted;
        public int MaximumAmountLooted
        {
            get { return m_maximumAmountLooted; }
            set { m_maximumAmountLooted = value; }
        }

        [SerializeField, HideInInspector] int m_latestLootAfter;
        public int LatestLootAfter
        {
            get { return m_latestLootAfter; }
            set { m_latestLootAfter = value; }
        }

        [SerializeField, HideInInspector] Vector2 m_segmentRange = Vector2.zero;
        public Vector2 SegmentRange
        {
            get { return m_segmentRange; }
            set { m_segmentRange = value; }
        }
        #endregion

        public enum ItemTypes
        {
            Weapon,
            Armor,
            Helmet,
            Ingredient,
            Potion,
            Gold,
            Bulk,
            Clue,
            TrapItem,
            Other,
        }

        [SerializeField] ItemTypes m_itemType;
        public ItemTypes ItemType
        {
            get { return m_itemType; }
            set { m_itemType = value; }
        }

        [HeaderAttribute("Sound")]
        [SerializeField]
        SoundMaterials m_soundMaterial;

        [SerializeField]
        AudioSource m_audioSource;

        /// <summary>
        /// Write-only: setting true marks the loot as already encountered, so CheckCollision never
        /// reports it to LootLog.
        /// </summary>
        public bool DisableEncounterCheck
        {
            set { m_encounteredLoot = value; }
        }

        #region Damage Stuff

        #endregion

        public bool DamageActivated
        {
            get
            {
                return m_damageActivated;
            }
            set
            {
                m_damageActivated = value;
            }
        }

        /// <summary>
        /// While false, a ground contact in CheckCollision only sets it to true and does not raise
        /// OnGroundEvent; from the next grounding on the event fires.
        /// </summary>
        public bool FirstTimeGrounded
        {
            get
            {
                return m_firstTimeGrounded;
            }
            set
            {
                m_firstTimeGrounded = value;
            }
        }

        public bool IgnoreVelocityResetOnKinematic
        {
            get
            {
                return m_ignoreVelocityResetOnKinematic;
            }
            set
            {
                m_ignoreVelocityResetOnKinematic = value;
            }
        }
        public SoundMaterials SoundMaterial
        {
            get { return m_soundMaterial; }
            set { m_soundMaterial = value; }
        }
        public AudioSource AudioSource { get => m_audioSource; set => m_audioSource = value; }
        /// <summary>
        /// One-shot flag for the LootLog report in CheckCollision; once set, later player
        /// audio-trigger contacts are ignored.
        /// </summary>
        private bool m_encounteredLoot;
        #region Properties
        public GameObject GameObject => gameObject;
        public bool Selected { 
            get => m_selected;
            set => m_selected = value;
        }
        public Transform ImpactFxTarget{get {return m_impactFxTarget;}}
        public bool Grounded { get { return m_grounded; } }
        public bool HasPriceTag { get { return m_hasPriceTag; } }
        public Character ItemCharacter { 
            get { return m_itemCharacter; } 
            set {m_itemCharacter = value;}
        }
        public PickupItem TransformItem { get { return m_transformItem; } set { m_transformItem = value; } }
        public SpecialItem SpecialItem { get {return m_specialItem;} }
        #endregion
        /// <summary>
        /// Colliders made pass-through by CheckCollision or AddIgnoredCollider;
        /// ActivateCollisionsAgain re-enables them all on the next OnGroundEvent and empties the
        /// list.
        /// </summary>
        List<Collider2D> m_ignoredColliders = new List<Collider2D>();

        #region Events
        //Invoked at the start of the Pickupping and dropping of an item.
        public Action<Character> OnPickupEvent;
        /// <summary>
        /// The events are public delegate fields, so any code can subscribe or invoke them; Init
        /// adds the internal reactions, and AddPriceTag and DisablePushUntilGounded add more at
        /// runtime.
        /// </summary>
        public Action<bool> OnDropEvent;
        public Action OnThrowEvent;
        public Action OnGroundEvent;
        public Action<PickupItem> OnGetHitEvent;
        public Action<float> OnSelectEvent;
        #endregion


        #region Unity Functions
        /// <summary>
        /// Without a Rigidbody2D Init is skipped here, because Init reads Rigidbody; it is public
        /// so it can be called later once the body exists.
        /// </summary>
        private void Awake()
        {
            if (Rigidbody == null)
                return;

            
            Init();
        }

        public void Init()
        {
            if (m_initialized)
                return;

            
            // Runs before the name is used anywhere else so that ChangeName can tell whether
            // SpriteName still mirrors ItemName.
            if (String.IsNullOrEmpty(SpriteName))
                SpriteName = ItemName;
            // Caches the startup physics settings that grounding and ActivateBounce later restore.
            m_alwaysFreeze = Rigidbody.freezeRotation;
            m_bounceMaterial = Rigidbody.sharedMaterial;

            ItemWeapon = GetComponent<Weapon>();
            m_itemCharacter = GetComponent<Character>();
            m_specialItem = GetComponentInChildren<SpecialItem>();

            // The editor may seem fine allowing you to change the layer directly, but so many things rely on Layer being the 
            // layer it was at startup and will not accommodate changes in it to Editor as well, so this is being made readonly.
            Layer = gameObject.layer;


            // This will only run on an instantiated item that is not a prefab because StandardSprite is a private property and cannot be changed in the editor.
            if (GameManager.Instance.ItemLibrary.GetItem(ItemID) != null &&
                GameManager.Instance.ItemLibrary.GetItem(ItemID).Renderer != null)
            {
                // Uses the library prefab's sprite, so StandardSprite reflects the authored look
                // even if this instance's renderer was changed.
                StandardSprite = GameManager.Instance.ItemLibrary.GetItem(ItemID).Renderer.sprite;
            }

            //Hand animation
            m_twoHanded = m_animationSheet?.IsTwoHanded ?? false;

            // Example: a two-handed item without the force flag ends with
            // AllowRenderLayerChangeOnPickupIndicator false; with m_forceChangeRenderLayerOnSelect
            // set it stays true.
            if (m_itemCharacter || m_twoHanded || ShowOutline)
            {
                m_noRenderLayerChangeOnSelect = true;
            }

            if (m_noRenderLayerChangeOnSelect && !m_forceChangeRenderLayerOnSelect)
            {
                AllowRenderLayerChangeOnPickupIndicator = false;
            }

            //Adding delegates to the actions
            OnGroundEvent += ActivateCollisionsAgain;
            // OnGroundEvent handlers run in subscription order: ignored colliders are re-enabled,
            // throw damage stops and throw FX turns off, then (further down) Selected is cleared,
            // bounce is restored and LiftedYPosition is reset.
            OnGroundEvent += DeactivateDamageAfterThrow;

            OnGroundEvent += () =>
            {
                ThrowFXOff();
            };

            // A throw turns on throw damage and the throw FX object; both are undone by
            // OnGroundEvent.
            OnThrowEvent += DamageDuringThrow;

            OnThrowEvent += () =>
            {
                ThrowFX();
            };
            
            //Drop
            OnDropEvent += (bool x) =>
            {
                // The bool passed to OnDropEvent is not read by these handlers; a drop fixes
                // balcony sorting, sets the Lab platform-effector state and restores bounce.
                HandleBalconyDrop();
            };
            OnDropEvent += (bool x) =>
            {
                HandleLabStairHit();
            };
            OnDropEvent += (bool x) =>
            {
                ActivateBounce();
            };

            //OnPickup
            OnPickupEvent += (Character c) =>
            {
                // Picking up clears the grounded and start-kinematic state and re-allows rotation
                // handling and bounce for the next landing.
                m_rotatedOnGround = false;
            };
            OnPickupEvent += (Character c) =>
            {
                m_disableIndicatorDuringAnimation = false;
            };
            OnPickupEvent += (Character c) =>
            {
                StartsKinematic = false;
            };
            OnPickupEvent += (Character c) =>
            {
                m_grounded = false;
            };
            OnPickupEvent += (Character c) =>
            {
                DeactivateBounceUntilPickedUp = false;
            };

            //OnGetHit
            OnGetHitEvent += (PickupItem x) =>
            {
                // Being hit cancels grounding, start-kinematic and the bounce lock so the item
                // reacts physically again.
                m_grounded = false;
            };
            OnGetHitEvent += (PickupItem x) =>
            {
                StartsKinematic = false;
            };
            OnGetHitEvent += (PickupItem x) =>
            {
                DeactivateBounceUntilPickedUp = false;
            };

            //OnSelect
            OnSelectEvent += (float x) =>
            {
                // The float argument is stored as LiftedYPosition; selecting also marks the item
                // Selected and removes its bounce material while lifted.
                m_grounded = false;
            };
            OnSelectEvent += (float x) =>
            {
                Selected = true;
            };
            OnSelectEvent += (float x) =>
            {
                DeactivateBounce();
            };
            OnSelectEvent += (float x) =>
            {
                LiftedYPosition = x;
            };
            OnSelectEvent += (float x) =>
            {
                DeactivateBounceUntilPickedUp = false;
            };
            
            //OnGround
            OnGroundEvent += () =>
            {
                // Landing undoes the selection state set by OnSelectEvent.
                Selected = false;
            };
            OnGroundEvent += () =>
            {
                ActivateBounce(); 
            };
            OnGroundEvent += () =>
            {
                LiftedYPosition = 0f;
            };

            //DropVolume
            OnSelectEvent += (float x) =>
            {
                // Selecting, picking up or hitting the item restores full drop volume and cancels
                // the pending volume reset.
                ResetDropVolumeNow();
            };
            OnPickupEvent += (Character c) =>
            {
                ResetDropVolumeNow();
            };
            OnGetHitEvent += (PickupItem x) =>
            {
                ResetDropVolumeNow();
            };

            

            // Recorded once here and written back to the SortingGroup or renderer on every
            // grounding, so any sorting change made while held or thrown is undone on landing.
            RenderLayer = SortingGroup != null ? SortingGroup.sortingLayerName : Renderer.sortingLayerName;
            RenderOrder = SortingGroup != null ? SortingGroup.sortingOrder : Renderer.sortingOrder;

            m_initialized = true;
        }

        private void Start()
        {
            if (m_randomEffect)
            {
                if(!ItemWeapon.IsAlive && UtilityFunctions.RollChance(m_goldChance))
                    ItemWeapon.AddEffect(Status.Gold, 0);
                else if(!ItemWeapon.IsAlive && UtilityFunctions.RollChance(m_poisonChance))
                    ItemWeapon.AddEffect(Status.Poisoned, 0);
            }    

            // Captures the startup body type only when SetStartsKinematic was not used before
            // Start.
            if(!m_dontSetStartKinematic)
                StartsKinematic = Rigidbody.bodyType == RigidbodyType2D.Kinematic;

            if(m_disableIndicatorUntilGrounded)
            {
                DroppedAsLoot = true;
            }

            // Impact effects fall back to this transform when no target is assigned.
            if (m_impactFxTarget == null)
                m_impactFxTarget = transform;
        }

        /// <summary>
        /// Ground and audio-trigger contacts arrive here; CheckCollision is also public so other
        /// code can feed it colliders directly.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D collision)
        {
            CheckCollision(collision);
        }

        /// <summary>
        /// Loads the foley keys for this item's sound material on every enable; while the material
        /// is still None, loading is deferred through UtilityFunctions.WaitUntil until a material
        /// is set.
        /// </summary>
        private void OnEnable()
        {
            if (GameManager.Instance.EnableFoleySounds && AudioManager.Instance != null)
            {
                if (SoundMaterial == SoundMaterials.None)
                {
                    DebugX.Log(ItemName + " is waiting for a sound material type to be set");
                    UtilityFunctions.WaitUntil(new Func<bool>(() => SoundMaterial != SoundMaterials.None), () => AudioManager.Instance.LoadKeysForMaterial(this), null, 1, false, false);
                }
                else
                {
                    AudioManager.Instance.LoadKeysForMaterial(this);
                }
            }
            

            // If I am in the Village include the Slope Layer
            if (GameManager.Instance.SceneName == GameData.SceneName.Village && !UtilityFunctions.LayerInMask(m_groundMask, 15))
            {
                // The ground mask is adjusted on each enable so that slopes count as ground only
                // in the Village scene and are removed again elsewhere.
                m_groundMask += Player.CurrentPlayer.Components.SlopeLayer;
            }
            // If I am not in the Village and the Slope Layer is include, remove it.
            else if (GameManager.Instance.SceneName != GameData.SceneName.Village && UtilityFunctions.LayerInMask(m_groundMask, 15))
            {
                m_groundMask -= Player.CurrentPlayer.Components.SlopeLayer;
            }
        }
        /// <summary>
        /// Flags the item as disabled loot; the next grounded contact after re-enabling clears both
        /// flags in CheckCollision.
        /// </summary>
        private void OnDisable()
        {
            DroppedAsLoot = true;
            m_wasDisabled = true;
        }

        #endregion

        /// <summary>
        /// Example: with ItemName "Axe" and SpriteName "Axe", ChangeName("Rusty Axe") renames both;
        /// if SpriteName was "AxeSprite" only the item name changes.
        /// </summary>
        public void ChangeName(string name)
        {
            if (SpriteName == ItemName)
                SpriteName = name;
            m_itemName = name;
        }

        public virtual void Use()
        {

        }

        public void IngredientDead()
        {
            IngredientType = Ingredient.Dead;
        }

        #region Better Items
        /// <summary>
        /// Linear search by ItemID, so a different instance of the same item counts as a match;
        /// e.g. better items with IDs 4 and 9 and compare.ItemID 9 returns true.
        /// </summary>
        public bool IsItemBetter(PickupItem compare)
        {
            for (int i = 0; i < m_betterItems.Length; i++)
            {
                if (m_betterItems[i].ItemID == compare.ItemID)
                    return true;
            }
            return false;
        }
        #endregion
        #region Sound

        #endregion
        /// <summary>
        /// Must be called before Start to stick, since it sets the flag that makes Start keep this
        /// value.
        /// </summary>
        public void SetStartsKinematic(bool startsKinematic)
        {
            m_dontSetStartKinematic = true;
            StartsKinematic = startsKinematic;
        }

        #region InteractionFunctionality
        /// <summary>
        /// AllowItemPushAgain removes itself from OnGroundEvent, so the push is blocked only until
        /// the next landing.
        /// </summary>
        public void DisablePushUntilGounded()
        {
            m_enableItemPush = false;
            OnGroundEvent += AllowItemPushAgain;
        }

        /// <summary>
        /// Turns the item into a damaging, loot-flagged object for a push; unlike DamageDuringThrow
        /// it leaves DamageCaused unchanged, and the next OnGroundEvent stops the damage again.
        /// </summary>
        public void DoItemPush()
        {
            if (ItemWeapon != null && !m_damageActivated)
            {
                // Stopping the pending timer keeps DroppedAsLoot true until the next grounding
                // restarts the timer.
                if (m_allowIndicatorCoroutine != null)
                    StopCoroutine(m_allowIndicatorCoroutine);

                DroppedAsLoot = true;
                ItemWeapon.enabled = true;
                ItemWeapon.StartDamage(true, true);
                m_damageActivated = true;
            }
        }
        /// <summary>
        /// Only ground-mask layers and the AudioTrigger layer are handled; any other collider does
        /// nothing here.
        /// </summary>
        public void CheckCollision(Collider2D collision)
        {
            // A collider already handled this frame is skipped, so a contact reported twice in one
            // frame does not ground the item twice or restart its timers.
            if (m_frame == Time.frameCount && collision == m_lastCollision)
                return;

            // Bit test of the collider's layer against the mask, e.g. layer 8 checks bit 1 << 8 =
            // 256.
            if ((m_groundMask & (1 << collision.gameObject.layer)) != 0)
            {
                m_frame = Time.frameCount;
                m_lastCollision = collision;

                // First ground contact after a disable while still grounded only clears the
                // disable and loot flags and then leaves the chain, so no landing actions run for
                // it.
                if (m_grounded && m_wasDisabled)
                {
                    DroppedAsLoot = false;
                    m_wasDisabled = false;
                }
                else if (m_grounded && !DroppedAsLoot)
                {
                    // Already resting and not flagged as loot, so further ground contacts are
                    // ignored.
                    return;
                }
                else if ((LayerManager.GetOwnLayerWithPosition(collision.gameObject) < LayerManager.CurrentPlayerLayer && DroppedByPlayer) || 
                    (!DroppedByPlayer && m_itemCharacter != null && LayerManager.GetOwnLayerWithPosition(collision.gameObject) < m_itemCharacter.Stats.CurrentLayer) ||
                    (IsSpellItem && collision.CompareTag("IgnoreSpells")))
                {
                    // Ground on a lower layer than the dropping player, or than the item's own
                    // character when the player did not drop it, or an IgnoreSpells-tagged
                    // collider hit by a spell item, becomes pass-through for all item colliders
                    // until the next OnGroundEvent.
                    Physics2D.IgnoreCollision(collision, GravityCollider);
                    Physics2D.IgnoreCollision(collision, Collider);

                    if(TrapItemCollider != null)
                        Physics2D.IgnoreCollision(collision, TrapItemCollider);

                    m_ignoredColliders.Add(collision);
                    return;
                }
                else
                {
                    // Everything below is the actual landing: upright rotation, render layer
                    // restore, loot timer and OnGroundEvent.
                    m_grounded = true;

                    // The item is snapped upright and frozen; a rotation release is scheduled only
                    // once per pickup cycle and never for items that start frozen.
                    if (m_rotateOnGround)
                    {
                        transform.rotation = Quaternion.identity;
                        Rigidbody.freezeRotation = true;
                        if (!m_rotatedOnGround && !m_alwaysFreeze)
                        {
                            StartCoroutine(AllowRotationAgain());
                        }

                        // Probes a 0.05 radius circle at the bottom centre of the gravity
                        // collider, e.g. bounds centre y 2 and height 1 probe at y 1.5; with no
                        // ground there the item is not considered grounded and the next contact is
                        // processed again.
                        Vector3 bottomCollider = GravityCollider.bounds.center;
                        bottomCollider.y -= GravityCollider.bounds.size.y / 2;
                        var groundCollide = Physics2D.OverlapCircle(bottomCollider, 0.05f, m_groundMask);
                        if (groundCollide == null)
                        {
                            m_grounded = false;
                        }
                    }

                    // Restores the sorting layer and order recorded in Init, preferring the
                    // SortingGroup over the renderer.
                    if (m_sortingGroup != null)
                    {
                        m_sortingGroup.sortingLayerName = RenderLayer;
                        m_sortingGroup.sortingOrder = RenderOrder;
                    }
                    else if (m_renderer != null)
                    {
                        m_renderer.sortingLayerName = RenderLayer;
                        m_renderer.sortingOrder = RenderOrder;
                    }

                    // Items tagged EveliusHunter are stopped and made kinematic on landing, but
                    // stay grounded only while the hunter is stunned.
                    if (gameObject.CompareTag("EveliusHunter"))
                    {
                        if (gameObject.TryGetComponent(out EveliusHunter hunter))
                        {
                            if (!hunter.Movement.Stunned)
                                m_grounded = false;
                            Rigidbody.bodyType = RigidbodyType2D.Kinematic;
                            Rigidbody.velocity = Vector3.zero;
                            transform.rotation = Quaternion.identity;
                            Rigidbody.freezeRotation = true;
                            Rigidbody.freezeRotation = false;
                        }
                    }

                    // Only one indicator timer runs at a time; each landing restarts the
                    // half-second wait.
                    if (m_allowIndicatorCoroutine != null)
                    {
                        StopCoroutine(m_allowIndicatorCoroutine);
                    }
                    m_allowIndicatorCoroutine = StartCoroutine(AllowIndicatorAgain());

                    // The first landing only sets m_firstTimeGrounded; OnGroundEvent fires from
                    // the second landing on, unless the flag was already true.
                    if (m_firstTimeGrounded)
                    {
                        OnGroundEvent?.Invoke();
                    }
                    m_firstTimeGrounded = true;

                    return;
                }
            }
            else if (collision.gameObject.layer == LayerMask.NameToLayer("AudioTrigger"))
            {
                // A player-tagged object on the AudioTrigger layer reports this item to LootLog
                // once, and never while VonWanstHeadManager reports InHead.
                if (collision.gameObject.tag == "Player")
                {
                    if (!VonWanstHeadManager.Instance.InHead && !m_encounteredLoot)
                    {
                        m_encounteredLoot = true;
                        LootLog.Instance.ItemFound(this);
                    }
                }
            }
        }
        /// <summary>
        /// Repeats the landing actions without a collision and always raises OnGroundEvent,
        /// regardless of m_firstTimeGrounded.
        /// </summary>
        public void ReDoGroundActions()
        {
            if (m_rotateOnGround)
            {
                transform.rotation = Quaternion.identity;
                Rigidbody.freezeRotation = true;
                if (!m_rotatedOnGround && !m_alwaysFreeze && gameObject.activeInHierarchy)
                {
                    StartCoroutine(AllowRotationAgain());
                }
            }

            m_grounded = true;
            // Coroutines are only started while the object is active in the hierarchy, because
            // Unity cannot run coroutines on inactive objects; grounded state and the event still
            // apply.
            if (gameObject.activeInHierarchy)
            {
                if (m_allowIndicatorCoroutine != null)
                {
                    StopCoroutine(m_allowIndicatorCoroutine);
                }
                m_allowIndicatorCoroutine = StartCoroutine(AllowIndicatorAgain());
            }

            OnGroundEvent?.Invoke();
        }

        /// <summary>
        /// Starts the straight-flight window of AllowFallingAgain unless one is already running.
        /// </summary>
        public void StartNoGravity()
        {
            if (m_allowFallingCoroutine == null)
                m_allowFallingCoroutine = StartCoroutine(AllowFallingAgain());
        }

        /// <summary>
        /// Ends the straight-flight window early and clears the handle so StartNoGravity can start
        /// a new one.
        /// </summary>
        public void StopNoGravity()
        {
            if (m_allowFallingCoroutine != null)
            {
                StopCoroutine(m_allowFallingCoroutine);
                m_allowFallingCoroutine = null;
            }
        }

        /// <summary>
        /// Casts 0.1 units straight down from the pivot against the ground mask and returns the hit
        /// collider, or null when nothing is that close below.
        /// </summary>
        public Collider2D GetCurrentGround()
        {
            Collider2D col = null;
            RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, 0.1f, m_groundMask);
            if (hit)
            {
                col = hit.collider;
            }

            return col;
        }

        /// <summary>
        /// Same pass-through as CheckCollision uses for lower-layer ground; the collider stays
        /// ignored until the next OnGroundEvent re-enables it.
        /// </summary>
        public void AddIgnoredCollider(Collider2D c)
        {
            Physics2D.IgnoreCollision(c, GravityCollider);
            Physics2D.IgnoreCollision(c, Collider);

            if (TrapItemCollider != null)
                Physics2D.IgnoreCollision(c, TrapItemCollider);

            m_ignoredColliders.Add(c);
        }
        #endregion

        #region PriceTags
        //Enables and positions the price tag.
        [ContextMenu("Add Pricetag")]
        public void AddPriceTag(int price = -1)
        {
            // Only one tag per item; a second call returns early while a tag exists.
            if (m_priceTag != null)
                return;

            m_hasPriceTag = true;
            // The tag is created as a child of m_priceTagPosition, so it follows the item.
            m_priceTag = Instantiate(GameManager.Instance.DataLibrary.PriceTag, m_priceTagPosition.position, Quaternion.identity, m_priceTagPosition);
            // A price of -1 shows the item's gold value: with a gold value of 25, AddPriceTag()
            // shows "25", while AddPriceTag(40) shows "40".
            m_priceTag.GetComponentInChildren<TMPro.TMP_Text>().text = (price == -1) ? m_goldValue.ToString() : price.ToString();
            // The tag's flip reference follows the current player while the item is picked up and
            // switches back to the item on drop.
            var flip = m_priceTag.GetComponentInChildren<DontFlipWithParent>();
            flip.Object = transform;
            OnPickupEvent += (Character c) =>
            {
                flip.Object = Player.CurrentPlayer.transform;
            };
            OnDropEvent += (bool x) =>
            {
                flip.Object = transform;
            };
        }
        //Disables the price tag.
        [ContextMenu("Remove Pricetag")]
        public void RemovePriceTag()
        {
            // Destroying the tag lets a later AddPriceTag create a new one once Unity reports the
            // destroyed reference as null.
            if (m_priceTag == null)
                return;

            m_hasPriceTag = false;
            Destroy(m_priceTag);
        }

        //Disables the price tag and instantiates a floating one which deletes itself when player gets close.
        public void DropPriceTag()
        {
            if (m_priceTag == null)
                return;

            m_priceTag.GetComponent<PriceTagValue>().Init();

            // Reparenting to the current room detaches the tag from the item before the reference
            // is dropped, so the tag stays behind on its own.
            m_priceTag.transform.parent = GameManager.Instance.CurrentRoom.transform;

            m_priceTag = null;
            m_hasPriceTag = false;
        }
        #endregion

        #region Bounce
        /// <summary>
        /// Removes the bounce material; with keepDeactivated true, ActivateBounce stays blocked
        /// until a select, pickup or hit clears the lock.
        /// </summary>
        public void DeactivateBounce(bool keepDeactivated = false)
        {
            Rigidbody.sharedMaterial = null;
            DeactivateBounceUntilPickedUp = keepDeactivated;
        }

        /// <summary>
        /// Puts the material cached in Init back, except on trigger plates or while the bounce lock
        /// is set.
        /// </summary>
        private void ActivateBounce()
        {
            if(!OnTriggerPlate && !DeactivateBounceUntilPickedUp)
                Rigidbody.sharedMaterial = m_bounceMaterial;
        }
        #endregion


        #region Item Clash Fix
        /// <summary>
        /// Only in the Lab scene: the gravity collider uses its PlatformEffector2D only when it has
        /// one, the item is not a living character, and the player is not above the Lobster layer.
        /// </summary>
        void HandleLabStairHit()
        {
            if (GameManager.Instance.SceneName != GameData.SceneName.Lab)
                return;
            if(GravityCollider.GetComponent<PlatformEffector2D>() == null)
            {
                GravityCollider.usedByEffector = false;
                return;
            }
            if(ItemWeapon.IsAlive && GetComponent<Character>() != null)
            {
                GravityCollider.usedByEffector = false;
                return;
            }
            if(Player.CurrentPlayer.Utilities.BelowLayer == LayerMask.NameToLayer("Lobster"))
            {
                GravityCollider.usedByEffector = false;
                return;
            }
            GravityCollider.usedByEffector = true;
            if(!InBalcony && GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.Balcony))
            {
                GravityCollider.usedByEffector = true;
            }
        }

        /// <summary>
        /// Only in rooms whose type equals Balcony exactly: an item not flagged InBalcony is moved
        /// to the Foreground sorting layer when dropped, until grounding restores its recorded
        /// layer.
        /// </summary>
        void HandleBalconyDrop()
        {
            if (GameManager.Instance.CurrentRoom.RoomType != RoomType.Balcony)
                return;

            if (!InBalcony)
            {
                if (SortingGroup != null)
                    SortingGroup.sortingLayerName = "Foreground";
                if (Renderer != null)
                    Renderer.sortingLayerName = "Foreground";
            }
        }
        #endregion

        #region Damage and throw Stuff
        /// <summary>
        /// Switches the weapon to throw damage for the flight; DeactivateDamageAfterThrow restores
        /// the normal Damage value on landing.
        /// </summary>
        void DamageDuringThrow()
        {
            if(ItemWeapon != null && !m_damageActivated)
            {
                ItemWeapon.enabled = true;
                ItemWeapon.DamageCaused = ThrowDamage;
                ItemWeapon.StartDamage(true, false);
                m_damageActivated = true;
            }
        }

        /// <summary>
        /// Runs on OnGroundEvent and undoes either DamageDuringThrow or DoItemPush, since both set
        /// m_damageActivated.
        /// </summary>
        void DeactivateDamageAfterThrow()
        {
            if(ItemWeapon != null && m_damageActivated)
            {
                ItemWeapon.enabled = false;
                ItemWeapon.DamageCaused = Damage;
                ItemWeapon.StopDamage();
                m_damageActivated = false;
            }
        }

        /// <summary>
        /// Re-enables collisions for every collider made pass-through since the last landing and
        /// empties the list, so each pass-through lasts exactly one flight.
        /// </summary>
        void ActivateCollisionsAgain()
        {
            foreach(var col in m_ignoredColliders)
            {
                Physics2D.IgnoreCollision(col, GravityCollider, false);
                Physics2D.IgnoreCollision(col, Collider, false);

                if(TrapItemCollider != null)
                {
                    Physics2D.IgnoreCollision(col, TrapItemCollider, false);
                }    
            }
            m_ignoredColliders.Clear();
        }

        void AllowItemPushAgain()
        {
            m_enableItemPush = true;
            OnGroundEvent -= AllowItemPushAgain;
        }

        /// <summary>
        /// The flag is set before the wait; a pickup clears it, which skips the release when the
        /// timer ends.
        /// </summary>
        IEnumerator AllowRotationAgain()
        {
            m_rotatedOnGround = true;
            yield return new WaitForSeconds(0.5f);
            if(m_rotatedOnGround)
            {
                Rigidbody.freezeRotation = false;
                Vector3 bottomCollider = GravityCollider.bounds.center;
                bottomCollider.y -= GravityCollider.bounds.size.y / 2;
                var groundCollide = Physics2D.OverlapCircle(bottomCollider, 0.05f, m_groundMask);
                if (groundCollide == null)
                {
                    // With the frozen rotation released and nothing under the bottom probe, a
                    // small downward force (magnitude 1) nudges the item back onto the ground.
                    Rigidbody.AddForce(Vector2.down);
                }
            }
        }

        /// <summary>
        /// Half a second after landing the drop flags are cleared, so ground contacts from then on
        /// are ignored while the item rests.
        /// </summary>
        IEnumerator AllowIndicatorAgain()
        {
            yield return new WaitForSeconds(0.5f);
            DroppedByPlayer = false;
            DroppedAsLoot = false;
            m_allowIndicatorCoroutine = null;
        }

        /// <summary>
        /// For m_throwStraightTime seconds the vertical velocity is held at zero so the item flies
        /// level; with a time of 0 the loop never runs and nothing changes.
        /// </summary>
        IEnumerator AllowFallingAgain()
        {
            float t = 0;
            Vector2 startVel = Rigidbody.velocity;
            Vector2 vel = startVel;
            while (t < m_throwStraightTime)
            {
                vel = Rigidbody.velocity;
                // Example: thrown with x velocity 8 and m_bounceOffVelocity (3, 2); hitting a wall
                // turns x to -1 or 0, so the velocity becomes (-3, 2) and the straight flight
                // ends.
                if (Mathf.Sign(startVel.x) != Mathf.Sign(vel.x) || vel.x == 0)
                {
                    vel.x = m_bounceOffVelocity.x * Mathf.Sign(startVel.x) * -1;
                    vel.y = m_bounceOffVelocity.y;
                    Rigidbody.velocity = vel;
                    m_allowFallingCoroutine = null;
                    yield break;
                }
                vel.y = 0;
                Rigidbody.velocity = vel;
                t += Time.deltaTime;
                yield return null;
            }
            m_allowFallingCoroutine = null;
        }

        /// <summary>
        /// Serialized, so a prefab can start with this true and raise OnGroundEvent on its very
        /// first landing.
        /// </summary>
        [SerializeField] private bool m_firstTimeGrounded = false;

        /// <summary>
        /// Drop FX and sound require an ItemDropFX, a ground-layer collider and enough speed: in
        /// the Village the absolute dot product of contact normal and velocity times the speed must
        /// exceed 1, e.g. normal (0, 1) and velocity (0, -2) give 2 × 2 = 4; elsewhere the body's
        /// upward velocity must exceed 1.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D collision)
        {
            //leave when not set up correctly, or if the object is not the ground or in village if the velocity is not alright.
            if (FXManager.Instance.ItemDropFX != null && UtilityFunctions.LayerInMask(m_groundMask, collision.collider.gameObject.layer) &&
                (GameManager.Instance.SceneName == GameData.SceneName.Village ? Mathf.Abs(Vector2.Dot(collision.contacts[0].normal,Rigidbody.velocity) * Rigidbody.velocity.magnitude) > 1f : Rigidbody.velocity.y > 1))
            {
                // Outside the Village only contacts on the upper half of the ground collider
                // count, so hitting a collider's underside plays nothing.
                m_fXSpawnPosition = collision.collider.ClosestPoint(transform.position);
                if(GameManager.Instance.SceneName != GameData.SceneName.Village)
                {
                    if (m_fXSpawnPosition.y < collision.collider.bounds.center.y)
                        return;
                }
                // A true result from PlayDropFXAt ends the handler without sound and without
                // changing the volume.
                if (FXManager.Instance.ItemDropFX.PlayDropFXAt(m_fXSpawnPosition))
                    return;
                
                // The sound uses the volume left by the previous impact; the new value computed
                // below applies to the next one.
                PlaySound(ItemActionTypes.Drop, m_volumeModifier);
                
                // Village volume follows speed, e.g. speed 6 gives 6 / 15 = 0.4, capped at 0.5;
                // elsewhere each impact lowers it by 0.4, so 1 becomes 0.6, then 0.2, then 0.
                if (GameManager.Instance.SceneName == GameData.SceneName.Village)
                {
                    m_volumeModifier = Mathf.Clamp(Rigidbody.velocity.magnitude/15f, 0f, 0.5f);
                }
                else
                {
                    m_volumeModifier -= 0.4f;
                    if (m_volumeModifier < 0)
                        m_volumeModifier = 0;
                }

                // Full volume returns five seconds after the first impact of a series, or earlier
                // on select, pickup or hit.
                StartResetDropVolume();
            }
        }
        #endregion
        #region Sound
        /// <summary>
        /// Scales drop sounds from 1 down to 0; only OnCollisionEnter2D lowers it and
        /// ResetDropVolumeNow restores it.
        /// </summary>
        float m_volumeModifier = 1;
        public void PlaySound(ItemActionTypes action)
        {
            AudioSource source = m_audioSource;
            // When the item's own audio source is on an inactive object and a Character sits above
            // it in the hierarchy, that character's one-shot source plays the sound instead.
            if(m_audioSource != null && !m_audioSource.gameObject.activeInHierarchy && UtilityFunctions.TryGetComponentInParent<Character>(gameObject, out var character))
            {
                source = character.Sounds.SoundEffectsOneShotSource;
            }
            AudioManager.Instance.PlaySound(SoundMaterial, action, source);
        }
        /// <summary>
        /// Always plays through the item's own audio source with the given volume, without the
        /// character fallback of the other overload.
        /// </summary>
        public void PlaySound(ItemActionTypes action, float volume)
        {
            AudioManager.Instance.PlaySound(SoundMaterial, action, m_audioSource, volume);
        }

        Coroutine m_resetVolumeRoutine;
        /// <summary>
        /// Does not restart a pending reset, so the five seconds count from the first impact and
        /// not the latest.
        /// </summary>
        void StartResetDropVolume()
        {
            if(m_resetVolumeRoutine != null)
                return;

            m_resetVolumeRoutine = StartCoroutine(UtilityFunctions.Wait(5f, () => ResetDropVolumeNow()));
        }

        /// <summary>
        /// Safe to call with no reset pending; it clears the handle either way so
        /// StartResetDropVolume can schedule again.
        /// </summary>
        void ResetDropVolumeNow()
        {
            if (m_resetVolumeRoutine != null)
            {
                StopCoroutine(m_resetVolumeRoutine);
            }
            m_resetVolumeRoutine = null;
            m_volumeModifier = 1f;
        }
        #endregion

        /// <summary>
        /// The throw FX object is turned on by OnThrowEvent and off again by OnGroundEvent; items
        /// without one skip both.
        /// </summary>
        void ThrowFX()
        {
            if (m_throwFX != null)
                m_throwFX.SetActive(true);
        }

        void ThrowFXOff()
        {
            if (m_throwFX != null)
                m_throwFX.SetActive(false);
        }
    }
}

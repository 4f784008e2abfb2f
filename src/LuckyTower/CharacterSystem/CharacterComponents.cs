/*
 * Holds the scene references, layer masks and tuning values that the character types read: general
 * body parts, companions, the blob, NPCs, the witch, the gambler, patrolling enemies, doors and
 * portals, and the player. Most members are serialized fields exposed through properties, and only
 * a few property setters add logic. Character must be assigned before any member that reads it is
 * used: the debug readout, the markers, FlipPosition, the particle offsets and GetBackArmHand. The
 * debug members build a text readout and keep one lazily created target marker, which RemoveMarker
 * destroys. GetBackArmHand switches which back arm is visible and picks the hand sprite labels for
 * the item being held.
 */
using LuckyTower.Combat;
using LuckyTower.RoomGeneration;
using LuckyTower.Sound;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.U2D.Animation;

namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Serializable so that Unity stores these fields inline on the component that owns this object
    /// and shows them in the inspector. As a plain class it is not a component itself, so it gets
    /// no Awake or Update calls of its own.
    /// </summary>
    [System.Serializable]
    public class CharacterComponents
    {
        public enum DebugTextCategroies { WalkBehaviour, StayFollow, CombatState }

        /// <summary>
        /// The eye values below are local-space tuning numbers. This class only stores them and
        /// exposes them through RadiusLeft, RadiusRight and MaxEyePosY.
        /// </summary>
        [SerializeField]
        private float m_radiusLeft = 0.04f;
        [SerializeField]
        private float m_radiusRight = 0.03f;
        [SerializeField]
        private float m_maxEyePosY=0.015f;
        
        /// <summary>
        /// The renderer lists start out empty rather than null, so code that iterates them gets
        /// zero items when nothing was assigned. The list properties further down can still replace
        /// them with any list, including null.
        /// </summary>
        [Header("For color changes")]
        [SerializeField]
        private List<SpriteRenderer> skinSpriteRenderers = new List<SpriteRenderer>();
        [SerializeField]
        private List<SpriteRenderer> skinSpriteRenderersBehind = new List<SpriteRenderer>();
        [SerializeField]
        private List<SpriteRenderer> nonSkinRenderersBehind = new List<SpriteRenderer>();
        [SerializeField]
        private List<SpriteRenderer> faceRenderers = new List<SpriteRenderer>();

        /// <summary>
        /// This field has no SerializeField and is private, so Unity does not save it. Every
        /// instance starts at true, and the value changes only through ShowEquipFX.
        /// </summary>
        [Header("Particle Effects")]
        private bool m_showEquipFX = true;

        [Header("Eye Movement"), SerializeField]
        GameObject m_eyeLeft;
        [SerializeField]
        GameObject m_eyeRight;
        [SerializeField]
        GameObject m_standartEyeTarget;
        [SerializeField]
        GameObject m_fallEyeTarget;

        /// <summary>
        /// Public, so Unity serializes it like the private SerializeField fields. EyeTarget reads
        /// and writes the same field, letting the target be swapped at runtime, for example to the
        /// fall target.
        /// </summary>
        public GameObject m_eyeTarget;

        #region Componets
        [SerializeField]
        private Rigidbody2D rigidbody;
        [SerializeField]
        private Collider2D collider;
        [SerializeField]
        private CharacterAnimator animator;
        [SerializeField]
        private ReplaceColor m_colorReplacement;
        [SerializeField]
        private TrekParticles m_trekParticles;
        [SerializeField]
        private ParticleSystem m_armorDebris;
        [SerializeField]
        private AudioSource audioSource;
        [SerializeField]
        private Transform weaponAttachment;
        [SerializeField]
        private float itemDropForce;
        [SerializeField]
        private float maxItemDropRotationForce;
        [SerializeField]
        private AnimationCurve knockbackEaseOut;
        [SerializeField]
        private LayerMask groundLayer;
        [SerializeField]
        private LayerMask pickUpLayer;
        [SerializeField]
        private LayerMask stairLayer;
        [SerializeField]
        private LayerMask slopeLayer;
        [SerializeField]
        private LayerMask labStairLayer;
        [SerializeField]
        private LayerMask singleRoomLayerCollision;
        [SerializeField]
        private LayerMask doorLayer;
        [SerializeField]
        private LayerMask decorationLayer;
        [SerializeField]
        private LayerMask npcLayer;
        [SerializeField]
        private SortingGroup m_sortingGroup;
        [SerializeField]
        private string characterRenderLayer;
        [SerializeField]
        private float groundCheckDistance;
        [SerializeField]
        private PhysicsMaterial2D m_walkingMaterial;
        [SerializeField]
        private PhysicsMaterial2D m_standingMaterial;

        /// <summary>
        /// Not serialized, so it is filled only at runtime by the WeaponAttachment setter. It stays
        /// null until the first reassignment.
        /// </summary>
        private Transform m_originalWeaponAttachement;
        [SerializeField]
        private SpriteRenderer bodySpriteRenderer;
        [SerializeField]
        private TMP_Text m_textBox;

        /// <summary>
        /// Constants rather than serialized fields, so every character shares these stair speed
        /// values. They are exposed read-only through the matching properties.
        /// </summary>
        private const float c_multiplierOnStairsDown = 0.7f;

        private const float c_stairsUpwardsMaxSpeed = 4.5f;
        private const float c_stairsUpwardsMinSpeed = 1.5f;


        [SerializeField]
        private DialogueManager m_dialogueManager;
        [SerializeField]
        private CharacterAudioComponents audioComponents;
        [SerializeField]
        private ObjectLayerSet m_layerSetter;
        [SerializeField]
        private TwoDShadow m_twoDShadow;
        [SerializeField]
        private GameObject poolOfBlood;
        [SerializeField]
        private ParticleSystem m_combatFX;
        [SerializeField]
        private Transform m_impactFxTarget;
        #endregion

        /// <summary>
        /// Assigned by the owning character. Every member below that dereferences Character throws
        /// if it is still unassigned.
        /// </summary>
        public Character Character { get; set; }
        public Rigidbody2D Rigidbody => rigidbody;
        public ReplaceColor ColorReplacer => m_colorReplacement;
        public TrekParticles TrekParticles => m_trekParticles;
        public ParticleSystem ArmorDebris => m_armorDebris;
        public CharacterAnimator Animator => animator;
        public AudioSource AudioSource => audioSource;
        /// <summary>
        /// The setter records the first non-null attachment before any replacement, so
        /// OriginalWeaponAttachement always points back to it. Example: with hand A serialized,
        /// setting B stores A as the original and B as current. Setting C later keeps A as the
        /// original. If the current attachment is null at the first set, nothing is recorded until
        /// a later set.
        /// </summary>
        public Transform WeaponAttachment
        {
            get { return weaponAttachment; }
            set
            {
                if (m_originalWeaponAttachement == null && weaponAttachment!=null)
                    m_originalWeaponAttachement = weaponAttachment;
                weaponAttachment = value;
            }
        }
        public Transform OriginalWeaponAttachement => m_originalWeaponAttachement;

        public float MaxItemDropRotationForce => maxItemDropRotationForce;

        public LayerMask GroundLayer => groundLayer;
        public LayerMask PickUpLayer => pickUpLayer;
        public LayerMask StairLayer => stairLayer;
        public LayerMask SlopeLayer => slopeLayer;
        public LayerMask LabStairLayer => labStairLayer;
        public LayerMask SingleRoomLayerCollision => singleRoomLayerCollision;
        public LayerMask DoorLayer => doorLayer;
        public LayerMask DecorationLayer => decorationLayer;
        public LayerMask NPCLayer => npcLayer;
        /// <summary>
        /// Writable so that the owner can point at a different sorting group at runtime. This class
        /// itself never changes it.
        /// </summary>
        public SortingGroup SortingGroup { get => m_sortingGroup; set=> m_sortingGroup=value; }

        public string CharacterRenderLayer => characterRenderLayer;
        /// <summary>
        /// These three expose the constants above. A change to the constants applies to every
        /// character.
        /// </summary>
        public float MultiplierOnStairsDown => c_multiplierOnStairsDown;
        public float StairsUpwardsMaxSpeed => c_stairsUpwardsMaxSpeed;
        public float StairsUpwardsMinSpeed => c_stairsUpwardsMinSpeed;

        public PhysicsMaterial2D StandingMaterial => m_standingMaterial;
        public PhysicsMaterial2D WalingMaterial => m_walkingMaterial;

        public DialogueManager DialogueManager => m_dialogueManager;

        public CharacterAudioComponents AudioComponents => audioComponents;
        
        public TwoDShadow Shadow => m_twoDShadow;
        /// <summary>
        /// Settable so that a different blood object can be assigned at runtime. Nothing in this
        /// class instantiates it.
        /// </summary>
        public GameObject PoolOfBlood { get=> poolOfBlood; set=> poolOfBlood = value; }
        public ParticleSystem CombatFX => m_combatFX;
        public Transform ImpactFxTarget => m_impactFxTarget;
        
        public GameObject EyeLeft { get => m_eyeLeft; set => m_eyeLeft = value; }
        public GameObject EyeRight { get => m_eyeRight; set => m_eyeRight = value; }
        public GameObject StandartEyeTarget => m_standartEyeTarget;
        public float RadiusLeft { get => m_radiusLeft; set => m_radiusLeft = value; }
        public float RadiusRight { get => m_radiusRight; set => m_radiusRight = value; }
        public float MaxEyePosY { get => m_maxEyePosY; set => m_maxEyePosY = value; }
        public GameObject EyeTarget { get => m_eyeTarget; set => m_eyeTarget = value; }
        public GameObject FallEyeTarget { get => m_fallEyeTarget; set => m_fallEyeTarget = value; }

        public ObjectLayerSet LayerSetter { get => m_layerSetter;set=> m_layerSetter = value; }

        public Collider2D Collider { 
            get=> collider;
            set => collider = value; 
        }

        public float ItemDropForce { 
            get => itemDropForce; 
            set => itemDropForce = value; 
        }

        public AnimationCurve KnockbackEaseOut { get => knockbackEaseOut; set => knockbackEaseOut = value; }
        public float GroundCheckDistance { get => groundCheckDistance; set => groundCheckDistance = value; }
        /// <summary>
        /// The list setters store the given list reference, so later changes to that list are seen
        /// through these properties.
        /// </summary>
        public List<SpriteRenderer> SkinSpriteRenderers { get => skinSpriteRenderers; set => skinSpriteRenderers = value; }
        public SpriteRenderer Body { get => bodySpriteRenderer; set => bodySpriteRenderer = value; }
        public List<SpriteRenderer> SkinSpriteRenderersBehind { get => skinSpriteRenderersBehind; set => skinSpriteRenderersBehind = value; }
        public List<SpriteRenderer> NonSkinRenderersBehind { get => nonSkinRenderersBehind; set => nonSkinRenderersBehind = value; }
        public List<SpriteRenderer> FaceRenderers { get => faceRenderers; set => faceRenderers = value; }
        public TMP_Text TextBox { get => m_textBox; set => m_textBox = value; }

        #region Companion Components
        /// <summary>
        /// These companion fields are only stored and exposed here. Characters that are not
        /// companions can leave them unassigned.
        /// </summary>
        [Header("Companion Components"), SerializeField]
        private LayerMask m_enemyLayer;
        [SerializeField]
        private LayerMask m_waypointLayer;
        [SerializeField]
        private GameObject m_goldCoin;
        [SerializeField]
        private DropToPosition m_giveGoldArea;
        [SerializeField]
        private GameObject m_orderFeedback;
        [SerializeField]
        private ParticleSystem m_disappearParticles;
        [SerializeField]
        private ParticleSystem m_teleportSpeedLines;

        public LayerMask EnemyLayer => m_enemyLayer;
        public LayerMask WaypointLayer => m_waypointLayer;
        public GameObject GoldCoin => m_goldCoin;
        public DropToPosition GiveGoldArea => m_giveGoldArea;
        public GameObject OrderFeedback=>m_orderFeedback;
        public ParticleSystem DisappearParticles => m_disappearParticles;
        public ParticleSystem TeleportSpeedLines => m_teleportSpeedLines;

        /// <summary>
        /// This class never assigns this property. It only holds whatever instance another caller
        /// stores in it.
        /// </summary>
        public GameObject SpeedLinesInstance { get; set; }
        #endregion

        #region Debug
        [Header("Debug"), SerializeField]
        private bool m_useDebugInfo;
        [SerializeField]
        private TMP_Text m_text;
        [SerializeField]
        private TargetPointMarker m_targetMarker;

        /// <summary>
        /// Evaluated on every read. It returns null when the text is unassigned or has no parent,
        /// and otherwise the parent object that is toggled or destroyed as a whole.
        /// </summary>
        public GameObject DebugTextParent
        {
            get
            {
                if (m_text == null) return null;
                if (m_text.transform.parent == null) return null;
                return m_text.transform.parent.gameObject;
            }
        }

        private TargetPointMarker m_markerInstance;

        public DialogueTrigger DialogueTrigger { get;  set; }

        /// <summary>
        /// Rebuilds the whole readout each call from Character.Stats and the combat manager. It
        /// also recolours the text by walk behaviour and follow state.
        /// </summary>
        public void SetDebugTextValues(DebugTextCategroies category, string text = null)
        {
            if (m_text == null) return;

            // When this team flag is set, the readout's parent object is destroyed rather than
            // hidden. After Unity completes the destroy, m_text compares equal to null, so later
            // calls stop at the first check.
            if (GameManager.Instance.TeamMember.HasFlag(DebugX.Team.Bene))
            {
                Object.Destroy(DebugTextParent);
                return;
            }

            // This only ever activates the parent, and only when m_useDebugInfo is true. Once the
            // parent is active it is never hidden here. With debug info off, the text is still
            // rebuilt but stays invisible.
            if (!DebugTextParent.activeSelf) DebugTextParent.SetActive(m_useDebugInfo);
            // With no text supplied, the readout shows the current walk behaviour name instead.
            if (string.IsNullOrEmpty(text)) text = Character.Stats.WalkBehaviour.ToString();
             
            // The first assignment replaces the previous readout, and the following lines append
            // to it. Calling this repeatedly therefore never accumulates old text.
            m_text.text = $"Health: {Character.Stats.Health} \n";
            m_text.text += $"Loyality: {Character.Stats.GetLoyalityLevel()} \n";
            m_text.text += $"{(Character.Stats.Following ? "Follow" : "Stay")} \n Walk Behaviour: {text} \n ";
            // The combat line shows whether the combat manager lists this character, whether it
            // follows its target, the target's name or a no-target note, and whether combat is
            // disengaged.
            m_text.text += $"{(CombatManager.ContainsCompanion(Character) ? "In" : "No")} Combat: {(Character.Stats.FollowTargetCharacter ? "follow " : "")}{(Character.Stats.TargetCharacter != null ? Character.Stats.TargetCharacter.name : "no target")}, {(Character.Stats.DisengagedCombat ? "disengaged" : "ready")}";


            // The base colour marks the walk behaviour. MoveToPlayer is red, Evaluate is yellow,
            // Idle and WaitForPlayer are green, and everything else is blue.
            if (Character.Stats.WalkBehaviour == WalkBehaviours.MoveToPlayer)
            {
                m_text.color = Color.red;
            }
            else if (Character.Stats.WalkBehaviour == WalkBehaviours.Evaluate)
            {
                m_text.color = Color.yellow;
            }
            else if (Character.Stats.WalkBehaviour == WalkBehaviours.Idle || Character.Stats.WalkBehaviour == WalkBehaviours.WaitForPlayer)
            {
                m_text.color = Color.green;
            }
            else
            {
                m_text.color = Color.blue;
            }

            // Colour addition is per channel, so following and staying give different tints of the
            // same base. Example: red (1,0,0,1) plus gray (0.5,0.5,0.5,1) gives (1.5,0.5,0.5,2).
            // Green plus magenta gives (1,1,1,2).
            if (Character.Stats.Following)
            {
                m_text.color += Color.gray;
            }
            else
            {
                m_text.color += Color.magenta;
            }


        }

        /// <summary>
        /// Does nothing without a marker prefab, under the excluded team flag, or with debug info
        /// off. Otherwise it creates one marker instance on first use and reuses it, pointing it at
        /// the stored target position and layer.
        /// </summary>
        public void SetMarker()
        {
            if (m_targetMarker == null || GameManager.Instance.TeamMember.HasFlag(DebugX.Team.Bene) || !m_useDebugInfo)
                return;
            if (m_markerInstance == null) m_markerInstance = Object.Instantiate(m_targetMarker);
            m_markerInstance.SetTargetTo(Character, Character.Stats.TargetPosition, Character.Stats.TargetLayer);
        }

        /// <summary>
        /// Same guards and reuse as the overload above, but it targets an explicit position and
        /// passes no layer.
        /// </summary>
        public void SetMarker(Vector2 pos)
        {
            if (m_targetMarker == null || GameManager.Instance.TeamMember.HasFlag(DebugX.Team.Bene) || !m_useDebugInfo)
                return;
            if (m_markerInstance == null) m_markerInstance = Object.Instantiate(m_targetMarker);
            m_markerInstance.SetTargetTo(Character, pos);
        }

        /// <summary>
        /// Destroys the marker's whole object. Once the destroy has happened, the field compares
        /// equal to null, so the next SetMarker call instantiates a fresh marker.
        /// </summary>
        public void RemoveMarker()
        {
            if (m_markerInstance != null) Object.Destroy(m_markerInstance.gameObject);
        }
        #endregion

        #region Blob
        /// <summary>
        /// Fields used by blob characters, stored and exposed read-only.
        /// </summary>
        [Header("Blob"), SerializeField]
        private GameObject m_gooPrefab;
        [SerializeField]
        private Transform m_itemParent;
        [SerializeField]
        private List<SpriteRenderer> m_itemRenderers;
        [SerializeField]
        private Sprite m_emptySprite;
        [SerializeField]
        private blobFX m_fx;
        /// <summary>
        /// Kept as an array of clips. This class never indexes it or picks from it.
        /// </summary>
        [SerializeField]
        private AdjustableAudioClip[] m_killClips;

        public GameObject GooPrefab => m_gooPrefab;
        public Transform ItemParent => m_itemParent;
        public List<SpriteRenderer> ItemRenderers => m_itemRenderers;
        public Sprite EmptySprite => m_emptySprite;
        public blobFX FX => m_fx;
        public AdjustableAudioClip[] KillClips => m_killClips;
        #endregion

        #region NPC Components
        [Header("NPC Components"), SerializeField]
        LayerMask playerLayer;
        [SerializeField]
        LayerMask wallLayer;
        [SerializeField]
        LayerMask m_weaponLayer;
        [SerializeField]
        private Collider2D pickupCollider;
        [SerializeField]
        private Collider2D waypointCollider;
        [SerializeField]
        DropItem loot;

        public LayerMask PlayerLayer => playerLayer;
        public LayerMask WallLayer => wallLayer;
        public LayerMask WeaponLayer => m_weaponLayer;
        public DropItem Loot => loot;

        /// <summary>
        /// These offsets and the death collider are only stored here. Applying them to colliders
        /// happens in the code that reads them.
        /// </summary>
        [SerializeField]
        private Vector2 m_deathPickupColliderOffset;
        [SerializeField]
        private Vector2 deathColliderOffset;
        [SerializeField]
        private Collider2D deathCollider;
        public Vector2 DeathPickupColliderOffset => m_deathPickupColliderOffset;
        public Vector2 DeathColliderOffset => deathColliderOffset;
        public Collider2D DeathCollider => deathCollider;
        public SpriteRandomizer HeadRandomizer => m_headRandomizer;
        [SerializeField]
        private SpriteRandomizer m_headRandomizer;

        [Header("Witch"), SerializeField]
        private Transform m_potionWeaponAttachement;
        [SerializeField]
        private GameObject m_broomArm;
        [SerializeField]
        private GameObject m_potionArm;
        /// <summary>
        /// The ReadOnly attribute shows the field in the inspector without editing there. Runtime
        /// changes go through CurrentTrap so that they are logged.
        /// </summary>
        [SerializeField, ReadOnly]
        private Trap m_currentTrap;

        public Transform PotionAttachement => m_potionWeaponAttachement;
        public GameObject BroomArm => m_broomArm;
        public GameObject PotionArm => m_potionArm;
        public Weapon KickWeapon { get; set; }
        public Weapon PreviousWeapon { get; set; }

        public Collider2D WaypointCollider
        {
            get=> waypointCollider;
            set => waypointCollider = value;
        }
        public Collider2D PickupCollider 
        { 
            get=> pickupCollider; 
            set => pickupCollider = value; 
        }

        /// <summary>
        /// Every assignment is logged with the old and new trap. The old trap is passed as the
        /// log's context object, or the new value when there was no old trap.
        /// </summary>
        public Trap CurrentTrap
        {
            get => m_currentTrap;
            set
            {
                DebugX.Log($"changing current trap from {m_currentTrap} to {value}",DebugX.Team.Josua,m_currentTrap == null ? value : (Object)m_currentTrap);
                m_currentTrap = value;
            }
        }

        /// <summary>
        /// Fields used by the gambler: one area for jump attack damage and one for push knockback.
        /// </summary>
        [Header("Gambler"), SerializeField]
        private Collider2D m_jumpAttackDamageArea;
        [SerializeField]
        private Collider2D m_pushBackKnockbackArea;

        public Collider2D JumpAttackDamageArea => m_jumpAttackDamageArea;
        public Collider2D PushKnockbackArea => m_pushBackKnockbackArea;


        /// <summary>
        /// Fields for patrolling enemies. OriginalHatSprite is not serialized and holds whatever
        /// sprite a caller stores in it.
        /// </summary>
        [Header("Patroling Enemy"), SerializeField]
        private Transform m_endOfLayerTargetPoint;
        [SerializeField] 
        private LayerMask m_detectionMask;
        [SerializeField] 
        private SpriteRenderer m_hatSprite;
        [SerializeField] 
        private Transform m_spellStartPosition;
        [SerializeField]
        private LayerMask m_spellTargetMask;

        public Transform EndOfLayerTargetPoint { get => m_endOfLayerTargetPoint; set => m_endOfLayerTargetPoint = value; }
        public LayerMask DetectionMask => m_detectionMask;
        public SpriteRenderer HatSpriteRenderer { get => m_hatSprite; set => m_hatSprite = value; }
        public Transform SpellStartPosition { get => m_spellStartPosition; set => m_spellStartPosition = value; }
        public LayerMask SpellTargetMask { get => m_spellTargetMask; set => m_spellTargetMask = value; }
        public Sprite OriginalHatSprite { get; set; }

        [Header("Door, Portal And Rescue"), SerializeField]
        private Transform m_flipPosition;
        [SerializeField] private SpriteMask m_spriteMask;
        [SerializeField] private SpriteRenderer m_outlineSprite;
        [SerializeField] private GameObject m_lock;
        [SerializeField] private Collider2D m_passivePlayerCollider;
        [SerializeField] private Behaviour m_soloExitRoutine;
        [SerializeField] private GameObject m_cursorOverride;
        [SerializeField] private UnityEngine.Events.UnityEvent m_portalEffectStart;
        [SerializeField] private UnityEngine.Events.UnityEvent m_portalEffectEnd;

        /// <summary>
        /// Falls back to the character's own transform when no flip point is assigned. The Unity
        /// null check also treats a destroyed flip point as missing.
        /// </summary>
        public Transform FlipPosition => m_flipPosition != null ? m_flipPosition : Character.transform;
        public SpriteMask SpriteMask => m_spriteMask;
        public SpriteRenderer OutlineSprite => m_outlineSprite;
        public GameObject Lock => m_lock;
        public Collider2D PassivePlayerCollider => m_passivePlayerCollider;
        public Behaviour SoloExitRoutine => m_soloExitRoutine;
        public GameObject CursorOverride => m_cursorOverride;
        public UnityEngine.Events.UnityEvent PortalEffectStart => m_portalEffectStart;
        public UnityEngine.Events.UnityEvent PortalEffectEnd => m_portalEffectEnd;
        #endregion

        #region Player Components

        /// <summary>
        /// Not serialized. It holds the room assigned at runtime and is null until then.
        /// </summary>
        public Room CurrentRoom { get; set; }

        [Header("Player Components"), SerializeField]
        private Transform m_armorInventory;
        [SerializeField]
        private Transform m_weaponRangeStart;
        [SerializeField]
        private Transform m_secondHand;
        [SerializeField]
        private GameObject m_bulkBackArm;
        [SerializeField]
        private GameObject m_bulkBackHand;
        [SerializeField]
        private SpriteResolver m_bulkBackHandFingers;
        [SerializeField]
        private GameObject m_normalBackArm;
        [SerializeField]
        private GameObject m_normalBackHand;
        [SerializeField]
        private SpriteResolver m_normalBackHandFingers;
        [SerializeField]
        private GameObject m_potionBackArm;
        [SerializeField]
        private GameObject m_potionBackHand;
        [SerializeField]
        private SpriteResolver m_potionBackHandFingers;
        [SerializeField]
        private LayerMask m_oneWayLayer;
        [SerializeField]
        private LayerMask m_hideoutLayer;
        [SerializeField]
        private Transform m_cameraFocusPoint;
        [SerializeField]
        private EnemyDetectionRange m_detectionRange;
        [SerializeField]
        private Collider2D m_talkRange;
        [SerializeField]
        private Collider2D m_pickupRange;
        [SerializeField]
        private InteractionWindow m_interactionWindow;
        /// <summary>
        /// Player prefabs used as targets when the player transforms. They are only stored here.
        /// </summary>
        [SerializeField]
        private Player m_MonsterTransformTarget;
        [SerializeField]
        private Player m_eveliusTransformTarget;

        /// <summary>
        /// These tooth objects and tooth-hole renderers are only stored here. Showing or hiding
        /// them happens in the code that reads them.
        /// </summary>
        [SerializeField]
        private GameObject m_toothHole1;
        [SerializeField]
        private SpriteRenderer m_toothHole1Sprite;
        [SerializeField]
        private GameObject m_toothHole2;
        [SerializeField]
        private SpriteRenderer m_toothHole2Sprite;
        [SerializeField]
        private GameObject m_normalTooth;
        [SerializeField]
        private GameObject m_goldTooth;
        [SerializeField]
        private GameObject m_diamondTooth;
        [SerializeField]
        private GameObject m_brokenTooth;
        [SerializeField]
        private GameObject m_brokenToothGold;
        [SerializeField]
        private GameObject m_brokenToothDiamond;

        /// <summary>
        /// These materials are stored and exposed read-only. This class never applies them to a
        /// renderer.
        /// </summary>
        [SerializeField]
        private Material m_outlineItemMaterial;
        [SerializeField]
        private Material m_standardItemMaterial;
        [SerializeField]
        private Material m_standardBodyMaterial;
        [SerializeField]
        private Material m_standardBodyFromBehindMaterial;
        [SerializeField]
        private Material m_standardHairMaterial;
        [SerializeField]
        private Material m_standardHairFromBehindMaterial;

        [SerializeField]
        private GameObject m_underpants;

        /// <summary>
        /// Shake indicators for unequipping the body, the helmet and gold, exposed read-only.
        /// </summary>
        [SerializeField]
        private ShakeObject m_unequipBodyIndicator;
        [SerializeField]
        private ShakeObject m_unequipHelmetIndicator;
        [SerializeField]
        private ShakeObject m_unequipGoldIndicator;

        /// <summary>
        /// The raw particle offsets are serialized for a character facing right at positive scale.
        /// The mirrored values come from ArmorParticlesOffset and HelmetParticlesOffset.
        /// </summary>
        [SerializeField]
        private ParticleSystem m_equipArmorParticles;
        [SerializeField]
        private Vector2 m_armorParticlesOffset;
        [SerializeField]
        private ParticleSystem m_equipHelmetParticles;

        [SerializeField]
        private ParticleSystem m_receiveGoldParticles;
        [SerializeField]
        private Vector2 m_helmetParticlesOffset;

        [SerializeField]
        private GameObject m_explotionPotionFX;

        public LayerMask OneWayLayer => m_oneWayLayer;
        public LayerMask HideOutLayer => m_hideoutLayer;
        public Transform CameraFocusPoint=> m_cameraFocusPoint;
        public EnemyDetectionRange DetectionRange => m_detectionRange;
        public Collider2D TalkRange => m_talkRange;
        public Collider2D PickupRange => m_pickupRange;
        public InteractionWindow InteractionWindow => m_interactionWindow;
        public Player MonsterTransformTarget => m_MonsterTransformTarget;
        public Player EveliusTransformTarget => m_eveliusTransformTarget;
        public Transform ArmorInventory => m_armorInventory;
        public Transform WeaponRangeStart => m_weaponRangeStart;
        public Transform SecondHand => m_secondHand;
        public GameObject ToothHole1 => m_toothHole1;
        public GameObject ToothHole2 => m_toothHole2;
        public SpriteRenderer ToothHole1Sprite => m_toothHole1Sprite;
        public SpriteRenderer ToothHole2Sprite => m_toothHole2Sprite;
        public GameObject NormalTooth => m_normalTooth;
        public GameObject GoldTooth => m_goldTooth;
        public GameObject DiamondTooth => m_diamondTooth;
        public GameObject BrokenTooth => m_brokenTooth;
        public GameObject BrokenToothGold => m_brokenToothGold;
        public GameObject BrokenToothDiamond => m_brokenToothDiamond;
        public Material OutlineItemMaterial => m_outlineItemMaterial;
        public Material StandardItemMaterial => m_standardItemMaterial;
        public Material StandardBodyMaterial => m_standardBodyMaterial;
        public Material StandardBodyFromBehindMaterial => m_standardBodyFromBehindMaterial;
        public Material StandardHairMaterial => m_standardHairMaterial;
        public Material StandardHairFromBehindMaterial => m_standardHairFromBehindMaterial;
        public GameObject Underpants => m_underpants;
        public ShakeObject UnequipBodyIndicator => m_unequipBodyIndicator;
        public ShakeObject UnequipHelmetIndicator => m_unequipHelmetIndicator;
        public ShakeObject UnequipGoldIndicator => m_unequipGoldIndicator;
        #endregion

        #region Death
        [Header("Death"), SerializeField]
        private CorpseSpawner m_corpseValues;


        public CorpseSpawner CorpseValues => m_corpseValues;
        #endregion

        #region Fog
        /// <summary>
        /// FogTarget dereferences its object without a check, so it requires the object to be
        /// assigned. FogTargetStairs returns null when its object is unassigned.
        /// </summary>
        [Header("Fog"), SerializeField]
        private GameObject m_fogTarget;
        [SerializeField]
        GameObject m_fogTargetStairs;

        public Transform FogTarget => m_fogTarget.transform;
        public Transform FogTargetStairs => m_fogTargetStairs?.transform;
        #endregion

        public bool ShowEquipFX { get => m_showEquipFX; set=> m_showEquipFX=value; }
        public ParticleSystem EquipArmorParticles => m_equipArmorParticles;
        public ParticleSystem EquipHelmetParticles => m_equipHelmetParticles;
        public ParticleSystem ReceiveGoldParticles => m_receiveGoldParticles;
        public GameObject ExplotionPotionFX => m_explotionPotionFX;
        /// <summary>
        /// Computed on every read. The x offset is mirrored by the sign of the horizontal scale and
        /// by the facing direction, and y is kept. Example: offset (0.2,0.5) with scale.x 1 facing
        /// left gives (-0.2,0.5). With scale.x -1 facing left it gives (0.2,0.5). Mathf.Sign
        /// returns 1 for a scale of 0.
        /// </summary>
        public Vector2 ArmorParticlesOffset => new Vector2(m_armorParticlesOffset.x * Mathf.Sign(Character.transform.localScale.x) * (Character.Stats.CurrentFacingDirection == FacingDirections.right ? 1 : -1),
                                                            m_armorParticlesOffset.y);

        /// <summary>
        /// Mirrored the same way as the armor offset, using the helmet's own raw offset.
        /// </summary>
        public Vector2 HelmetParticlesOffset => new Vector2(m_helmetParticlesOffset.x * Mathf.Sign(Character.transform.localScale.x) * (Character.Stats.CurrentFacingDirection == FacingDirections.right ? 1 : -1),
                                                           m_helmetParticlesOffset.y);
        /// <summary>
        /// Category names used when looking up back-hand and finger sprites through a
        /// SpriteResolver.
        /// </summary>
        const string c_backHandCategory = "Hand Back";
        const string c_backHandFingersCategory = "Hand Back Fingers";

        /// <summary>
        /// A null item is treated as Bulk. This is why only the Bulk case guards item with ?. and
        /// falls back to the "Nothing" label, while Normal and Potion are reached only with a
        /// non-null item. Each case shows its arm, hides the others it names, and sets the hand and
        /// finger labels from the Wanst or the Monster sprite name depending on the character. It
        /// returns that arm's hand transform.
        /// </summary>
        public Transform GetBackArmHand(PickupItem item)
        {
            switch (item?.ArmType ?? PickupItem.ArmTypes.Bulk)
            {
                // The Normal case turns on the normal arm and turns off the bulk arm.
                case PickupItem.ArmTypes.Normal:
                    m_normalBackArm.SetActive(true);
                    m_bulkBackArm.SetActive(false);

                    if (Character.CharacterName == LocaDatabase.Characters.Wanst)
                    {
                        // includeInactive is true, so the resolver is found on the hand or its
                        // parents even when they are inactive. The finger resolver is optional and
                        // is skipped when unassigned.
                        m_normalBackHand.GetComponentInParent<SpriteResolver>(true).SetCategoryAndLabel(c_backHandCategory, item.BackHandSpriteWanst);
                        if (m_normalBackHandFingers != null)
                        {
                            m_normalBackHandFingers.SetCategoryAndLabel(c_backHandFingersCategory, item.BackHandSpriteWanst);
                        }
                    }
                    else
                    {
                        m_normalBackHand.GetComponentInParent<SpriteResolver>(true).SetCategoryAndLabel(c_backHandCategory, item.BackHandSpriteMonster);
                        if (m_normalBackHandFingers != null)
                        {
                            m_normalBackHandFingers.SetCategoryAndLabel(c_backHandFingersCategory, item.BackHandSpriteMonster);
                        }
                    }
                    return m_normalBackHand.transform;
                // The Potion case hides the normal and bulk arms and shows the potion arm. The
                // resolver lookup here uses the overload without includeInactive.
                case PickupItem.ArmTypes.Potion:
                    m_normalBackArm.SetActive(false);
                    m_bulkBackArm.SetActive(false);
                    m_potionBackArm.SetActive(true);
                    if (Character.CharacterName == LocaDatabase.Characters.Wanst)
                    {
                        m_potionBackHand.GetComponentInParent<SpriteResolver>().SetCategoryAndLabel(c_backHandCategory, item.BackHandSpriteWanst);
                        if (m_potionBackHandFingers != null)
                        {
                            m_potionBackHandFingers.SetCategoryAndLabel(c_backHandFingersCategory, item.BackHandSpriteWanst);
                        }
                    }
                    else
                    {
                        m_potionBackHand.GetComponentInParent<SpriteResolver>().SetCategoryAndLabel(c_backHandCategory, item.BackHandSpriteMonster);
                        if (m_potionBackHandFingers != null)
                        {
                            m_potionBackHandFingers.SetCategoryAndLabel(c_backHandFingersCategory, item.BackHandSpriteMonster);
                        }
                    }
                    return m_potionBackHand.transform;
                // The Bulk case turns on the bulk arm and turns off the normal arm. With no item,
                // both sprite labels fall back to "Nothing".
                case PickupItem.ArmTypes.Bulk:
                    m_normalBackArm.SetActive(false);
                    m_bulkBackArm.SetActive(true);
                    if (Character.CharacterName == LocaDatabase.Characters.Wanst)
                    {
                        m_bulkBackHand.GetComponentInParent<SpriteResolver>(true).SetCategoryAndLabel(c_backHandCategory, item?.BackHandSpriteWanst ?? "Nothing");
                        if (m_bulkBackHandFingers != null)
                        {
                            m_bulkBackHandFingers.SetCategoryAndLabel(c_backHandFingersCategory, item?.BackHandSpriteWanst ?? "Nothing");

                        }
                    }
                    else
                    {
                        // In the Monster branch, the resolver is checked before use, so a bulk
                        // hand without a resolver skips the hand label and still sets the fingers.
                        if (m_bulkBackHand.GetComponentInParent<SpriteResolver>(true))
                        {
                            m_bulkBackHand.GetComponentInParent<SpriteResolver>(true).SetCategoryAndLabel(c_backHandCategory, item?.BackHandSpriteMonster ?? "Nothing");

                        }
                        if (m_bulkBackHandFingers != null)
                        {
                            m_bulkBackHandFingers.SetCategoryAndLabel(c_backHandFingersCategory, item?.BackHandSpriteMonster ?? "Nothing");

                        }
                    }
                    return m_bulkBackHand.transform;
                // An arm type outside the listed cases toggles nothing and returns the normal hand
                // transform.
                default:
                    return m_normalBackHand.transform;
            }
        }
    }
}

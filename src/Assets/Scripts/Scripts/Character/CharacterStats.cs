/*
 * Holds one character's configuration and live state in a serializable object: the inspector fills
 * the serialized fields, runtime state sits in private fields, and almost every member is a plain
 * get/set property. Assigning Character for the first time copies the serialized values into the
 * "original" and start fields that resets fall back to. A few setters also act: Health makes a
 * non-player die, CurrentLayer fires LayerChangedEvent, and Loyality flags a change. Movement
 * slowdowns are kept per source object and folded into MovementSpeedMultiplier, and the player's
 * group list drops destroyed members whenever it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LuckyTower.Combat;
using LuckyTower.Evelius;
using LuckyTower.Items;
using LuckyTower.LevelLayers;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using LuckyTower.Village;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Everything a character knows about itself: identity, health, movement state, equipment, gold, loyality and
    /// (for the player) the group of companions and the enemies of the current fight.
    /// </summary>
    [Serializable]
    public class CharacterStats
    {
        #region Nested types
        /// <summary>
        /// Monster is value 0, so m_enemyType starts as Monster unless the inspector sets it.
        /// </summary>
        public enum EnemyTypes
        {
            Monster,
            NormalMonster,
            Witch,
            Wizard,
            Gambler,
            Blob,
            RiddleMaster,
            MeleeChar,
            Boss
        }

        /// <summary>
        /// Mood of a companion. Perfect is the lowest value: callers decrement towards Perfect and compare with &lt; and &gt;.
        /// </summary>
        public enum LoyalityLevel
        {
            /// <summary>
            /// Values run from Perfect at 0 to Postal at 7, the same steps that ToLoyalityLevel
            /// counts down from c_perfectLoyality.
            /// </summary>
            Perfect,
            Great,
            Good,
            Medium,
            Bummed,
            Bad,
            Angry,
            Postal
        }

        /// <summary>
        /// A snapshot of what a character carries, handed to the achievement trackers.
        /// </summary>
        public class Equipment
        {
            public PickupItem Weapon { get; }
            public PickupItem BackHand { get; }
            public PickupItem Helmet { get; }
            public PickupItem Armor { get; }
            public int TotalGold { get; }
            public IEnumerable<WanstTooth> Teeth { get; }

            /// <summary>
            /// Stores what it is given without checks; GetCurrentEquipment passes null for empty
            /// slots.
            /// </summary>
            public Equipment(PickupItem weapon, PickupItem backHand, PickupItem helmet, PickupItem armor, int totalGold, IEnumerable<WanstTooth> teeth)
            {
                Weapon = weapon;
                BackHand = backHand;
                Helmet = helmet;
                Armor = armor;
                TotalGold = totalGold;
                // A null teeth argument becomes an empty sequence, so Teeth can always be
                // enumerated.
                Teeth = teeth ?? Enumerable.Empty<WanstTooth>();
            }
        }
        #endregion

        #region Constants
        // Loyality at or above this is Perfect; every point below it is one level worse, down to Postal.
        private const int c_perfectLoyality = 7;
        // A movement multiplier value is a slowdown in percent.
        private const float c_multiplierPercent = 100f;
        #endregion

        #region Identity and state
        [Header("Identity")]
        [SerializeField] private CharacterTypes m_characterType;
        [SerializeField] private EnemyTypes m_enemyType;
        [SerializeField] private string m_characterName;
        [SerializeField] private int m_level;
        [SerializeField] private int m_playerNumber;
        [SerializeField] private int m_preferredHairStyle;
        [SerializeField] private bool m_evil;
        [SerializeField] private bool m_captive;
        [SerializeField] private bool m_isRandoCompanion;
        [SerializeField] private bool m_startInactive;
        [SerializeField] private bool m_hasHair;
        [SerializeField] private bool m_useRandomHair;
        [SerializeField] private bool m_teleportLair;
        [SerializeField] private int m_startUsable;
        [SerializeField] private GameObject m_hubClue;
        [SerializeField] private ItemAnimationSheet m_overrideAnimator;
        [SerializeField] private LookAwayStats m_lookAwayStats;
        /// <summary>
        /// When set, this pattern rebuilds the command list on every read of Commands.
        /// </summary>
        [SerializeField] private CommandPattern m_commandPattern;

        /// <summary>
        /// Only written through the Character property, which also runs the one-time capture.
        /// </summary>
        private Character m_character;
        /// <summary>
        /// Private and not serialized, so every loaded stats object starts uncaptured and captures
        /// on its first Character assignment.
        /// </summary>
        private bool m_originalsCaptured;
        private int m_segmentID;
        private SegmentManager.SegmentType m_segmentType;
        private VillageManager.LoadScene m_loadScene;
        private bool m_dead;
        private bool m_metPlayer;
        private bool m_inPlayerGroup;
        private bool m_following;
        private bool m_wasFollowing;
        private bool m_waitingForPlayer;
        private bool m_takeGold;
        private bool m_endgameMode;
        private bool m_initializedEquipment;
        private bool m_hairCovered;
        private bool m_beeGnoreArea;
        private bool m_canceledHint;
        private bool m_onTriggerPlate;
        private bool m_grabbedByEvelius;
        private bool m_carriedByHammerguy;
        private bool m_runFromHammerguy;
        /// <summary>
        /// The list Commands returns when no pattern or no character is present; otherwise it
        /// caches the last built list.
        /// </summary>
        private List<Command> m_commands = new List<Command>();
        /// <summary>
        /// A set: enabling a perk twice keeps one entry, and a single disable removes it.
        /// </summary>
        private readonly HashSet<Perks> m_activePerks = new HashSet<Perks>();

        /// <summary>
        /// The character these stats belong to. Set in Character.Init; the first time it also takes the serialized
        /// values as the originals (movement speed, jump force, distances, hits before push, start loyality).
        /// </summary>
        public Character Character
        {
            get => m_character;
            set
            {
                // The reference is stored before the capture, and the capture runs only once, so a
                // later Character keeps the originals of the first. Example: a MovementSpeed of 3
                // at the first assignment gives OriginalMovementSpeed 3, and it stays 3 after
                // MovementSpeed drops to 1.5 and Character is set again.
                m_character = value;
                CaptureOriginalValues();
            }
        }
        public CharacterTypes CharacterType { get => m_characterType; set => m_characterType = value; }
        public EnemyTypes EnemyType { get => m_enemyType; set => m_enemyType = value; }
        public string CharacterName { get => m_characterName; set => m_characterName = value; }
        public int Level { get => m_level; set => m_level = value; }
        public int PlayerNumber { get => m_playerNumber; set => m_playerNumber = value; }
        public int SegmentID { get => m_segmentID; set => m_segmentID = value; }
        public int PreferredHairStyle { get => m_preferredHairStyle; set => m_preferredHairStyle = value; }
        public SegmentManager.SegmentType SegmentType { get => m_segmentType; set => m_segmentType = value; }
        public VillageManager.LoadScene LoadScene { get => m_loadScene; set => m_loadScene = value; }
        public bool Dead { get => m_dead; set => m_dead = value; }
        public bool Evil { get => m_evil; set => m_evil = value; }
        public bool Captive { get => m_captive; set => m_captive = value; }
        public bool MetPlayer { get => m_metPlayer; set => m_metPlayer = value; }
        public bool IsRandoCompanion { get => m_isRandoCompanion; set => m_isRandoCompanion = value; }
        public bool InPlayerGroup { get => m_inPlayerGroup; set => m_inPlayerGroup = value; }
        public bool Following { get => m_following; set => m_following = value; }
        public bool WasFollowing { get => m_wasFollowing; set => m_wasFollowing = value; }
        public bool WaitingForPlayer { get => m_waitingForPlayer; set => m_waitingForPlayer = value; }
        public bool TakeGold { get => m_takeGold; set => m_takeGold = value; }
        public bool EndgameMode { get => m_endgameMode; set => m_endgameMode = value; }
        public bool TeleportLair { get => m_teleportLair; set => m_teleportLair = value; }
        public bool StartInactive { get => m_startInactive; set => m_startInactive = value; }
        public bool InitializedEquipment { get => m_initializedEquipment; set => m_initializedEquipment = value; }
        public bool HasHair { get => m_hasHair; set => m_hasHair = value; }
        public bool UseRandomHair { get => m_useRandomHair; set => m_useRandomHair = value; }
        public bool HairCovered { get => m_hairCovered; set => m_hairCovered = value; }
        public bool BeeGnoreArea { get => m_beeGnoreArea; set => m_beeGnoreArea = value; }
        public bool CanceledHint { get => m_canceledHint; set => m_canceledHint = value; }
        public bool OnTriggerPlate { get => m_onTriggerPlate; set => m_onTriggerPlate = value; }
        public bool GrabbedByEvelius { get => m_grabbedByEvelius; set => m_grabbedByEvelius = value; }
        public bool CarriedByHammerguy { get => m_carriedByHammerguy; set => m_carriedByHammerguy = value; }
        public bool RunFromHammerguy { get => m_runFromHammerguy; set => m_runFromHammerguy = value; }
        public int StartUsable { get => m_startUsable; set => m_startUsable = value; }
        public GameObject HubClue { get => m_hubClue; set => m_hubClue = value; }
        public ItemAnimationSheet OverrideAnimator { get => m_overrideAnimator; set => m_overrideAnimator = value; }
        public LookAwayStats LookAwayStats { get => m_lookAwayStats; set => m_lookAwayStats = value; }
        /// <summary>The input commands: built from the command pattern (its Can* switches) for this character, else the list set.</summary>
        public List<Command> Commands
        {
            // Each read asks the pattern for a new list and stores it over m_commands. While both
            // pattern and character exist, a list given to the setter, or edited through an
            // earlier read, is replaced at the next read.
            get => m_commandPattern != null && m_character != null ? (m_commands = m_commandPattern.GetCommands(m_character)) : m_commands;
            set => m_commands = value;
        }
        public CommandPattern CommandPattern { get => m_commandPattern; set => m_commandPattern = value; }

        /// <summary>
        /// Switches a companion perk on or off.
        /// </summary>
        public void SetCharacterPerkState(Perks perk, bool active)
        {
            // Adding an active perk or removing an absent one changes nothing.
            if (active)
            {
                m_activePerks.Add(perk);
            }
            else
            {
                m_activePerks.Remove(perk);
            }
        }
        #endregion

        #region Health and combat
        /// <summary>
        /// m_health starts at 1 so a fresh character is alive; the Health setter reacts only to a
        /// drop from above 0.
        /// </summary>
        [Header("Health and combat")]
        [SerializeField] private int m_health = 1;
        [SerializeField] private int m_damageToActivate;
        [SerializeField] private int m_toughness;
        [SerializeField] private int m_fightValue;
        [SerializeField] private int m_danger;
        [SerializeField] private int m_startFightDangerLevel;
        [SerializeField] private int m_numberOfHitsBeforePush;
        [SerializeField] private int m_patrolLayerRange;
        [SerializeField] private bool m_isInvulnerable;
        [SerializeField] private bool m_useEvadeBehaviour;
        [SerializeField] private bool m_rangedWitch;
        [SerializeField] private float m_attackDistance = 1f;
        [SerializeField] private float m_rangedAttackDistance;
        [SerializeField] private float m_rangedAttackCooldown;
        [SerializeField] private float m_minimumAttackCooldown;
        [SerializeField] private float m_stopDistance = 1f;
        [SerializeField] private float m_stopFurtherDistance;
        [SerializeField] private float m_retreatDistance;
        [SerializeField] private float m_moveBackDistance;
        [SerializeField] private float m_walkSlowDistance;
        [SerializeField] private float m_playerDetectionRangeLength;
        [SerializeField] private float m_patrolRange;
        [SerializeField] private float m_afterCombatIdle;
        [SerializeField] private float m_healthRegenerationTime;
        [SerializeField] private float m_resetTime;
        [SerializeField] private float m_jumpBackAngle;
        [SerializeField] private float m_falldamageThreshold;
        [SerializeField] private Vector2 m_jumpBackForce;
        [SerializeField] private Vector2 m_blockedPushback;
        [SerializeField] private Vector2 m_standardPushback;
        [SerializeField] private CameraShakeProfile m_pushCamShake;
        [SerializeField] private CombatStyles m_combatStyle;
        [SerializeField] private UnityEvent m_healthLost = new UnityEvent();
        [SerializeField] private UnityEvent m_deadEvent = new UnityEvent();
        [SerializeField] private UnityEvent m_activateEvent = new UnityEvent();

        /// <summary>
        /// Not serialized and not set in this class; it stays 0 until a caller assigns it.
        /// </summary>
        private int m_maximumHealth;
        private int m_currentDamage;
        private int m_attackBoost;
        private int m_killCount;
        private int m_deadEnemyCount;
        private int m_nonCharacterEnemies;
        private int m_maxFightDangerLevel;
        /// <summary>
        /// Filled from the serialized hit count at capture; OriginalNumberOfHitsBeforePush is the
        /// value to reset it to.
        /// </summary>
        private int m_currentNumberOfHitsBeforePush;
        private bool m_disengagedCombat;
        private bool m_followTargetCharacter;
        private bool m_playerProtected;
        /// <summary>
        /// Copies taken at capture, unlike OriginalNumberOfHitsBeforePush, which reads the
        /// serialized field itself.
        /// </summary>
        private float m_originalAttackDistance;
        private float m_originalStopDistance;
        private float m_distanceModifier;
        private Vector2 m_lastKnockback;
        private Character m_targetCharacter;
        private EveliusHunter m_targetHunter;
        private Transform m_currentTarget;
        private IDamageSource m_lastDamageSource;
        private GameObject m_lastDamageReceivedFrom;
        private ShieldSpecialItem m_currentShield;
        /// <summary>
        /// Created here and not serialized, so only listeners added by code hear
        /// TogglePlayerProtectionStatus.
        /// </summary>
        private UnityEvent<bool> m_onPlayerProtectedChanged = new UnityEvent<bool>();
        /// <summary>
        /// Kept free of null and duplicates by AddEnemyToFightEnemies.
        /// </summary>
        private List<Character> m_currentFightEnemies = new List<Character>();

        /// <summary>
        /// The health left. A character other than the player whose health runs out dies (CharacterAction.Die), as
        /// Evelius does when his runs out (HunterActions.Health); the player's damage routine lets him die itself.
        /// </summary>
        public int Health
        {
            get => m_health;
            set
            {
                // Decided before the assignment because it needs the old value: only a step from
                // above 0 to 0 or below counts. Example: health 2 set to -1 calls Die once, and
                // setting -3 afterwards starts from -1 and calls nothing. The player, and stats
                // not yet bound to a Character, never die here.
                bool runsOut = m_health > 0 && value <= 0 && m_characterType != CharacterTypes.Player && m_character != null;
                // Stored before Die runs, so Die already reads the new health.
                m_health = value;
                if (runsOut) m_character.Actions.Die();
            }
        }
        public int MaximumHealth { get => m_maximumHealth; set => m_maximumHealth = value; }
        public int CurrentDamage { get => m_currentDamage; set => m_currentDamage = value; }
        public int DamageToActivate { get => m_damageToActivate; set => m_damageToActivate = value; }
        public int AttackBoost { get => m_attackBoost; set => m_attackBoost = value; }
        public int Toughness { get => m_toughness; set => m_toughness = value; }
        public int KillCount { get => m_killCount; set => m_killCount = value; }
        public int DeadEnemyCount { get => m_deadEnemyCount; set => m_deadEnemyCount = value; }
        public int NonCharacterEnemies { get => m_nonCharacterEnemies; set => m_nonCharacterEnemies = value; }
        public int FightValue { get => m_fightValue; set => m_fightValue = value; }
        public int Danger { get => m_danger; set => m_danger = value; }
        public int MaxFightDangerLevel { get => m_maxFightDangerLevel; set => m_maxFightDangerLevel = value; }
        public int StartFightDangerLevel { get => m_startFightDangerLevel; set => m_startFightDangerLevel = value; }
        public int CurrentNumberOfHitsBeforePush { get => m_currentNumberOfHitsBeforePush; set => m_currentNumberOfHitsBeforePush = value; }
        /// <summary>
        /// Reads and writes the serialized field itself, so setting it changes the reset value but
        /// not CurrentNumberOfHitsBeforePush.
        /// </summary>
        public int OriginalNumberOfHitsBeforePush { get => m_numberOfHitsBeforePush; set => m_numberOfHitsBeforePush = value; }
        public int PatrolLayerRange { get => m_patrolLayerRange; set => m_patrolLayerRange = value; }
        public bool IsInvulnerable { get => m_isInvulnerable; set => m_isInvulnerable = value; }
        public bool DisengagedCombat { get => m_disengagedCombat; set => m_disengagedCombat = value; }
        public bool UseEvadeBehaviour { get => m_useEvadeBehaviour; set => m_useEvadeBehaviour = value; }
        public bool RangedWitch { get => m_rangedWitch; set => m_rangedWitch = value; }
        public bool FollowTargetCharacter { get => m_followTargetCharacter; set => m_followTargetCharacter = value; }
        public float AttackDistance { get => m_attackDistance; set => m_attackDistance = value; }
        /// <summary>
        /// Copy of AttackDistance taken at capture; 0 before the first Character assignment.
        /// </summary>
        public float OriginalAttackDistance { get => m_originalAttackDistance; set => m_originalAttackDistance = value; }
        public float RangedAttackDistance { get => m_rangedAttackDistance; set => m_rangedAttackDistance = value; }
        public float RangedAttackCooldown { get => m_rangedAttackCooldown; set => m_rangedAttackCooldown = value; }
        public float MinimumAttackCooldown { get => m_minimumAttackCooldown; set => m_minimumAttackCooldown = value; }
        public float StopDistance { get => m_stopDistance; set => m_stopDistance = value; }
        public float OriginalStopDistance { get => m_originalStopDistance; set => m_originalStopDistance = value; }
        public float StopFurtherDistance { get => m_stopFurtherDistance; set => m_stopFurtherDistance = value; }
        public float RetreatDistance { get => m_retreatDistance; set => m_retreatDistance = value; }
        public float DistanceModifier { get => m_distanceModifier; set => m_distanceModifier = value; }
        public float MoveBackDistance { get => m_moveBackDistance; set => m_moveBackDistance = value; }
        public float WalkSlowDistance { get => m_walkSlowDistance; set => m_walkSlowDistance = value; }
        public float PlayerDetectionRangeLength { get => m_playerDetectionRangeLength; set => m_playerDetectionRangeLength = value; }
        public float PatrolRange { get => m_patrolRange; set => m_patrolRange = value; }
        public float AfterCombatIdle { get => m_afterCombatIdle; set => m_afterCombatIdle = value; }
        public float HealthRegenerationTime { get => m_healthRegenerationTime; set => m_healthRegenerationTime = value; }
        public float ResetTime { get => m_resetTime; set => m_resetTime = value; }
        public float JumpBackAngle { get => m_jumpBackAngle; set => m_jumpBackAngle = value; }
        public float FalldamageThreshold { get => m_falldamageThreshold; set => m_falldamageThreshold = value; }
        public Vector2 JumpBackForce { get => m_jumpBackForce; set => m_jumpBackForce = value; }
        public Vector2 BlockedPushback { get => m_blockedPushback; set => m_blockedPushback = value; }
        public Vector2 StandardPushback { get => m_standardPushback; set => m_standardPushback = value; }
        public Vector2 LastKnockback { get => m_lastKnockback; set => m_lastKnockback = value; }
        public CameraShakeProfile PushCamShake { get => m_pushCamShake; set => m_pushCamShake = value; }
        public CombatStyles CombatStyle { get => m_combatStyle; set => m_combatStyle = value; }
        public Character TargetCharacter { get => m_targetCharacter; set => m_targetCharacter = value; }
        public EveliusHunter TargetHunter { get => m_targetHunter; set => m_targetHunter = value; }
        public Transform CurrentTarget { get => m_currentTarget; set => m_currentTarget = value; }
        public IDamageSource LastDamageSource { get => m_lastDamageSource; set => m_lastDamageSource = value; }
        public GameObject LastDamageReceivedFrom { get => m_lastDamageReceivedFrom; set => m_lastDamageReceivedFrom = value; }
        public ShieldSpecialItem CurrentShield { get => m_currentShield; set => m_currentShield = value; }
        public UnityEvent HealthLost { get => m_healthLost; set => m_healthLost = value; }
        public UnityEvent DeadEvent { get => m_deadEvent; set => m_deadEvent = value; }
        public UnityEvent ActivateEvent { get => m_activateEvent; set => m_activateEvent = value; }
        public UnityEvent<bool> OnPlayerProtectedChanged { get => m_onPlayerProtectedChanged; set => m_onPlayerProtectedChanged = value; }

        /// <summary>
        /// Keeps the state passed in and tells the listeners of OnPlayerProtectedChanged about it.
        /// </summary>
        public void TogglePlayerProtectionStatus(bool state)
        {
            // Listeners hear every call, even when the state is the one already held.
            m_playerProtected = state;
            OnPlayerProtectedChanged?.Invoke(m_playerProtected);
        }

        /// <summary>
        /// Returns the live list, not a copy, so a caller that adds to it bypasses the null and
        /// duplicate check.
        /// </summary>
        public List<Character> GetCurrentFightEnemies() => m_currentFightEnemies;

        public void AddEnemyToFightEnemies(Character enemy)
        {
            // Null and already listed enemies are skipped, so each enemy appears once.
            if (enemy != null && !m_currentFightEnemies.Contains(enemy))
            {
                m_currentFightEnemies.Add(enemy);
            }
        }

        public void RemoveEnemyFromFightEnemies(Character enemy)
        {
            // Removing an enemy that is not listed does nothing; since entries are unique, one
            // Remove clears it.
            m_currentFightEnemies.Remove(enemy);
        }

        public void ClearFightEnemies()
        {
            m_currentFightEnemies.Clear();
        }
        #endregion

        #region Movement
        /// <summary>
        /// m_facingDirection is the facing set in the inspector; the capture copies it to
        /// CurrentFacingDirection, which FacingRight reads.
        /// </summary>
        [Header("Movement")]
        [SerializeField] private FacingDirections m_facingDirection = FacingDirections.right;
        [SerializeField] private float m_movementSpeed = 1f;
        [SerializeField] private float m_movementSmoothInValue;
        [SerializeField] private float m_jumpForce;
        [SerializeField] private float m_jumpToAngle;
        [SerializeField] private float m_clampSpeed;
        [SerializeField] private float m_slopeFriction;
        [SerializeField] private float m_scaleValue = 1f;
        [SerializeField] private float m_minScale;
        [SerializeField] private float m_koyoteTimeMax;
        [SerializeField] private float m_startWalkDelay;
        [SerializeField] private float m_coinClosePickupDistance;
        [SerializeField] private float m_pickupIndicatorHeight;
        [SerializeField] private bool m_canFall = true;
        [SerializeField] private bool m_walkAccordingToDistance;
        [SerializeField] private AnimationCurve m_movementSmoothIn;
        [SerializeField] private AnimationCurve m_movementCurve;
        [SerializeField] private WalkBehaviours m_walkBehaviour = WalkBehaviours.Idle;
        [SerializeField] private List<LayerSwitch> m_layerSwitches = new List<LayerSwitch>();
        [SerializeField] private UnityEvent m_layerChangedEvent = new UnityEvent();

        private Vector2 m_direction;
        private Vector2 m_viewDirection;
        private FacingDirections m_currentFacingDirection;
        /// <summary>
        /// Movement, walking and input all start allowed.
        /// </summary>
        private bool m_allowMovement = true;
        private bool m_allowWalk = true;
        private bool m_inputAllowed = true;
        private bool m_switchInputDirection;
        private bool m_turning;
        private bool m_isPickedUp;
        private bool m_justJumped;
        private bool m_justEnteredDoor;
        private bool m_closeToStairs;
        private bool m_movedToWall;
        private bool m_hidden;
        private bool m_hiddenInHideout;
        private bool m_hiddenBehindItem;
        private bool m_hiddenInLevel;
        private bool m_hasMovementTarget;
        private bool m_ignoreMovementTargetLayer;
        private bool m_ignoreLayerEvaluateWaypoints;
        private string m_closeToColliderTag;
        private int m_lastInputFrame;
        private int m_currentLayer;
        private int m_targetLayer;
        private float m_targetPosition;
        private string m_targetAnimation = "";
        private float m_originalMovementSpeed;
        private float m_currentMovingSpeed;
        /// <summary>
        /// 1 means full speed; it changes only when AddMultiplier, RemoveMultiplier or
        /// RemoveAllMultipliers recalculate it.
        /// </summary>
        private float m_movementSpeedMultiplier = 1f;
        private float m_originalJumpForce;
        private Vector2 m_areaTrapVelocity;
        private Vector2 m_jumpToTarget;
        private Coroutine m_jumpToCoroutine;
        private Coroutine m_waitForSwap;
        private Coroutine m_hideoutLeaveRoutine;
        private WalkBehaviours m_lastBehaviour = WalkBehaviours.Idle;
        /// <summary>
        /// Last in, first out: the waypoint added last is walked to first.
        /// </summary>
        private Stack<Waypoint> m_waypoints = new Stack<Waypoint>();
        private Waypoint m_lastWaypoint;
        private Waypoint m_trapEnterWaypoint;
        private List<Waypoint> m_ignoreWaypoints = new List<Waypoint>();
        private List<int> m_enteredDoors = new List<int>();
        private Door m_doorToEnter;
        private UseTrapSpot m_usingSomething;
        private HideOut m_currentHideOut;
        /// <summary>
        /// One slowdown percentage per source object; CalculateMovementMultiplier sums the values
        /// of all sources.
        /// </summary>
        private readonly Dictionary<GameObject, float> m_movementMultipliers = new Dictionary<GameObject, float>();

        public Vector2 Direction { get => m_direction; set => m_direction = value; }
        public Vector2 ViewDirection { get => m_viewDirection; set => m_viewDirection = value; }
        public FacingDirections FacingDirection { get => m_facingDirection; set => m_facingDirection = value; }
        public FacingDirections CurrentFacingDirection { get => m_currentFacingDirection; set => m_currentFacingDirection = value; }
        public bool AllowMovement { get => m_allowMovement; set => m_allowMovement = value; }
        public bool AllowWalk { get => m_allowWalk; set => m_allowWalk = value; }
        public bool InputAllowed { get => m_inputAllowed; set => m_inputAllowed = value; }
        public bool SwitchInputDirection { get => m_switchInputDirection; set => m_switchInputDirection = value; }
        public bool Turning { get => m_turning; set => m_turning = value; }
        public bool IsPickedUp { get => m_isPickedUp; set => m_isPickedUp = value; }
        public bool CanFall { get => m_canFall; set => m_canFall = value; }
        public bool JustJumped { get => m_justJumped; set => m_justJumped = value; }
        public bool JustEnteredDoor { get => m_justEnteredDoor; set => m_justEnteredDoor = value; }
        public bool CloseToStairs { get => m_closeToStairs; set => m_closeToStairs = value; }
        public bool MovedToWall { get => m_movedToWall; set => m_movedToWall = value; }
        public bool Hidden { get => m_hidden; set => m_hidden = value; }
        public bool HiddenInHideout { get => m_hiddenInHideout; set => m_hiddenInHideout = value; }
        public bool HiddenBehindItem { get => m_hiddenBehindItem; set => m_hiddenBehindItem = value; }
        public bool HiddenInLevel { get => m_hiddenInLevel; set => m_hiddenInLevel = value; }
        public bool HasMovementTarget { get => m_hasMovementTarget; set => m_hasMovementTarget = value; }
        public bool IgnoreMovementTargetLayer { get => m_ignoreMovementTargetLayer; set => m_ignoreMovementTargetLayer = value; }
        public bool IgnoreLayerEvaluateWaypoints { get => m_ignoreLayerEvaluateWaypoints; set => m_ignoreLayerEvaluateWaypoints = value; }
        public bool WalkAccordingToDistance { get => m_walkAccordingToDistance; set => m_walkAccordingToDistance = value; }
        public string CloseToColliderTag { get => m_closeToColliderTag; set => m_closeToColliderTag = value; }
        public int LastInputFrame { get => m_lastInputFrame; set => m_lastInputFrame = value; }

        /// <summary>
        /// The level layer the character is on; LayerChangedEvent is invoked whenever it changes.
        /// </summary>
        public int CurrentLayer
        {
            get => m_currentLayer;
            set
            {
                // Compared before the assignment, so setting the layer already held fires nothing.
                bool changed = m_currentLayer != value;
                m_currentLayer = value;
                if (changed)
                {
                    // Fires after the new value is stored, so listeners reading CurrentLayer see
                    // the new layer.
                    LayerChangedEvent?.Invoke();
                }
            }
        }
        public int TargetLayer { get => m_targetLayer; set => m_targetLayer = value; }
        public float TargetPosition { get => m_targetPosition; set => m_targetPosition = value; }
        public string TargetAnimation { get => m_targetAnimation; set => m_targetAnimation = value; }
        public float MovementSpeed { get => m_movementSpeed; set => m_movementSpeed = value; }
        public float OriginalMovementSpeed { get => m_originalMovementSpeed; set => m_originalMovementSpeed = value; }
        public float CurrentMovingSpeed { get => m_currentMovingSpeed; set => m_currentMovingSpeed = value; }
        /// <summary>
        /// A stored value; a direct assignment is overwritten at the next multiplier add or remove.
        /// </summary>
        public float MovementSpeedMultiplier { get => m_movementSpeedMultiplier; set => m_movementSpeedMultiplier = value; }
        /// <summary>
        /// Recomputed on each read from the current slowdowns and never includes the speed potion.
        /// </summary>
        public float MovementSpeedMultiplierWithoutPotion => CalculateMovementMultiplier(false);
        public float MovementSmoothInValue { get => m_movementSmoothInValue; set => m_movementSmoothInValue = value; }
        public float JumpForce { get => m_jumpForce; set => m_jumpForce = value; }
        public float OriginalJumpForce { get => m_originalJumpForce; set => m_originalJumpForce = value; }
        public float JumpToAngle { get => m_jumpToAngle; set => m_jumpToAngle = value; }
        public float ClampSpeed { get => m_clampSpeed; set => m_clampSpeed = value; }
        public float SlopeFriction { get => m_slopeFriction; set => m_slopeFriction = value; }
        public float ScaleValue { get => m_scaleValue; set => m_scaleValue = value; }
        public float MinScale { get => m_minScale; set => m_minScale = value; }
        public float KoyoteTimeMax { get => m_koyoteTimeMax; set => m_koyoteTimeMax = value; }
        public float StartWalkDelay { get => m_startWalkDelay; set => m_startWalkDelay = value; }
        public float CoinClosePickupDistance { get => m_coinClosePickupDistance; set => m_coinClosePickupDistance = value; }
        public float PickupIndicatorHeight { get => m_pickupIndicatorHeight; set => m_pickupIndicatorHeight = value; }
        public AnimationCurve MovementSmoothIn { get => m_movementSmoothIn; set => m_movementSmoothIn = value; }
        public AnimationCurve MovementCurve { get => m_movementCurve; set => m_movementCurve = value; }
        public Vector2 AreaTrapVelocity { get => m_areaTrapVelocity; set => m_areaTrapVelocity = value; }
        public Vector2 JumpToTarget { get => m_jumpToTarget; set => m_jumpToTarget = value; }
        public Coroutine JumpToCoroutine { get => m_jumpToCoroutine; set => m_jumpToCoroutine = value; }
        public Coroutine WaitForSwap { get => m_waitForSwap; set => m_waitForSwap = value; }
        public Coroutine HideoutLeaveRoutine { get => m_hideoutLeaveRoutine; set => m_hideoutLeaveRoutine = value; }
        public WalkBehaviours WalkBehaviour { get => m_walkBehaviour; set => m_walkBehaviour = value; }
        public WalkBehaviours LastBehaviour { get => m_lastBehaviour; set => m_lastBehaviour = value; }
        public List<LayerSwitch> LayerSwitches { get => m_layerSwitches; set => m_layerSwitches = value; }
        public UnityEvent LayerChangedEvent { get => m_layerChangedEvent; set => m_layerChangedEvent = value; }
        public Stack<Waypoint> Waypoints { get => m_waypoints; set => m_waypoints = value; }
        public Waypoint LastWaypoint { get => m_lastWaypoint; set => m_lastWaypoint = value; }
        public Waypoint TrapEnterWaypoint { get => m_trapEnterWaypoint; set => m_trapEnterWaypoint = value; }
        public List<Waypoint> IgnoreWaypoints { get => m_ignoreWaypoints; set => m_ignoreWaypoints = value; }
        public List<int> EnteredDoors { get => m_enteredDoors; set => m_enteredDoors = value; }
        public Door DoorToEnter { get => m_doorToEnter; set => m_doorToEnter = value; }
        public UseTrapSpot UsingSomething { get => m_usingSomething; set => m_usingSomething = value; }
        public HideOut CurrentHideOut { get => m_currentHideOut; set => m_currentHideOut = value; }

        /// <summary>
        /// Reads the runtime facing, not the serialized FacingDirection.
        /// </summary>
        public bool FacingRight() => CurrentFacingDirection == FacingDirections.right;

        /// <summary>
        /// Puts a waypoint on top of the ones still to walk to; the top one (Waypoints.Peek()) is walked to first.
        /// </summary>
        public void AddWaypoint(Waypoint waypoint)
        {
            // Nulls never reach the stack, so Peek returns only real waypoints. To walk A and then
            // B, push B first and then A.
            if (waypoint == null)
            {
                return;
            }

            Waypoints.Push(waypoint);
        }

        /// <summary>
        /// Takes the current waypoint off and remembers it as LastWaypoint.
        /// </summary>
        public void RemoveWaypoint()
        {
            // On an empty or missing stack, LastWaypoint keeps its previous value.
            if (Waypoints == null || Waypoints.Count == 0)
            {
                return;
            }

            LastWaypoint = Waypoints.Pop();
        }

        /// <summary>
        /// Forgets all waypoints. With resetMovementSpeed the speed changes that waypoint traps made are undone as well.
        /// </summary>
        public void ClearWaypoints(bool resetMovementSpeed = true)
        {
            // The null-conditional allows for a null assigned through the Waypoints setter.
            Waypoints?.Clear();

            // OriginalMovementSpeed is 0 before the capture, and this check keeps the speed from
            // being set to 0 then.
            if (resetMovementSpeed && OriginalMovementSpeed > 0f)
            {
                MovementSpeed = OriginalMovementSpeed;
            }
        }

        /// <summary>
        /// The factor the movement speed is multiplied with: every source slows by its value in percent, a potion of
        /// speed (with includePotion) speeds up by its boost.
        /// </summary>
        public float CalculateMovementMultiplier(bool includePotion = false)
        {
            // Slowdowns add up. Example: sources of 30 and 50 give 80, so the factor is 1 - 80 /
            // 100 = 0.2. Entries of destroyed sources still count here until RemoveMultiplier
            // prunes them.
            float slowdown = 0f;
            foreach (var pair in m_movementMultipliers)
            {
                slowdown += pair.Value;
            }

            // Clamp01 keeps the factor within 0 to 1: slowdowns totalling 150 give 0, and a lone
            // value of -20 gives 1, not 1.2.
            float multiplier = Mathf.Clamp01(1f - slowdown / c_multiplierPercent);

            // The boost is applied after the clamp, so it can lift the factor above 1: 0.2 times a
            // SpeedBoost of 1.5 gives 0.3, and 1 times 1.5 gives 1.5. Without a Character or
            // StatusEffects, the potion is ignored.
            if (includePotion && Character != null && Character.StatusEffects != null
                && Character.StatusEffects.CurrentStatus.Contains(Status.Fast))
            {
                multiplier *= Character.StatusEffects.SpeedBoost;
            }

            return multiplier;
        }

        /// <summary>
        /// Registers (or replaces) the slowdown that source causes and updates MovementSpeedMultiplier.
        /// </summary>
        public void AddMultiplier(GameObject source, float value)
        {
            if (source == null)
            {
                return;
            }

            // The indexer replaces an earlier value from the same source: 30 and then 40 from one
            // source counts as 40, not 70.
            m_movementMultipliers[source] = value;
            // Adding always includes the potion.
            MovementSpeedMultiplier = CalculateMovementMultiplier(true);
        }

        /// <summary>
        /// Forwards to the float form, so an int value means the same percentage.
        /// </summary>
        public void AddMultiplier(GameObject source, int value) => AddMultiplier(source, (float)value);

        /// <summary>
        /// Drops the slowdown of source and updates MovementSpeedMultiplier (keeping a speed potion's boost with includePotion).
        /// </summary>
        public void RemoveMultiplier(GameObject source, bool includePotion = true)
        {
            // A null source only prunes and recalculates.
            if (source != null)
            {
                m_movementMultipliers.Remove(source);
            }

            // Sources destroyed meanwhile count no longer.
            foreach (var key in m_movementMultipliers.Keys.Where(k => k == null).ToList())
            {
                // Removed after ToList has taken a snapshot of the keys, because changing a
                // Dictionary while enumerating its Keys throws. The k == null test uses Unity's
                // equality, which is true for destroyed objects.
                m_movementMultipliers.Remove(key);
            }

            // With includePotion false, the stored factor leaves out the boost until the next add
            // or recalculation.
            MovementSpeedMultiplier = CalculateMovementMultiplier(includePotion);
        }

        public void RemoveAllMultipliers()
        {
            // Afterwards the factor is 1, or the speed boost while the character is Fast.
            m_movementMultipliers.Clear();
            MovementSpeedMultiplier = CalculateMovementMultiplier(true);
        }
        #endregion

        #region Items and equipment
        /// <summary>
        /// m_standardWeapon is the fist prefab, and StandardWeaponInstance is its copy in the
        /// scene; HasWeapon compares with both, so holding either counts as unarmed.
        /// </summary>
        [Header("Items and equipment")]
        [SerializeField] private Weapon m_standardWeapon;
        [SerializeField] private Weapon m_startWeapon;
        /// <summary>
        /// The armour and helmet worn when nothing else is; HasArmor and HasHelmet count them as
        /// none.
        /// </summary>
        [SerializeField] private ArmorItem m_nudeArmorItem;
        [SerializeField] private HelmetItem m_nudeHelmetItem;
        [SerializeField] private EquipmentConfig m_equipmentConfig;
        /// <summary>
        /// Weighted candidates that the GetRandom methods hand to WeightedElement.GetRandomElement.
        /// </summary>
        [SerializeField] private List<WeightedElement<Weapon>> m_potentialWeapons = new List<WeightedElement<Weapon>>();
        [SerializeField] private List<WeightedElement<ArmorItem>> m_potentialArmors = new List<WeightedElement<ArmorItem>>();
        [SerializeField] private List<WeightedElement<HelmetItem>> m_potentialHelmets = new List<WeightedElement<HelmetItem>>();
        [SerializeField] private List<WeightedElement<PickupItem>> m_spellItemList = new List<WeightedElement<PickupItem>>();
        [SerializeField] private List<WeightedElement<PickupItem>> m_itemsToThrow = new List<WeightedElement<PickupItem>>();
        [SerializeField] private List<WeightedElement<PickupItem>> m_carriedItem = new List<WeightedElement<PickupItem>>();
        [SerializeField] private int m_maxCarriedItems;
        [SerializeField] private float m_itemChance;
        [SerializeField] private DropToPosition m_itemDropArea;
        [SerializeField] private Vector2 m_startThrowItemOffset;
        [SerializeField] private float m_weaponStartOffset;
        [SerializeField] private float m_minThrowAngel;
        [SerializeField] private float m_minThrowDistance;

        private Weapon m_currentWeapon;
        private Weapon m_standardWeaponInstance;
        private WeaponType m_currentWeaponType;
        private PickupItem m_itemInSecondHand;
        private PickupItem m_itemToPickUp;
        private PickupItem m_lastDroppedItem;
        private PickupItem m_coinToPickup;
        private PickupItem m_spellItem;
        private int m_potentialItemsToPickUp;
        private ArmorItem m_currentArmor;
        private Armor m_currentArmorInstance;
        private HelmetItem m_currentHelmet;
        private Helmet m_currentHelmetInstance;
        private Vector3 m_rangeTargetPosition;

        public Weapon CurrentWeapon { get => m_currentWeapon; set => m_currentWeapon = value; }
        public Weapon StandardWeapon { get => m_standardWeapon; set => m_standardWeapon = value; }
        public Weapon StandardWeaponInstance { get => m_standardWeaponInstance; set => m_standardWeaponInstance = value; }
        public Weapon StartWeapon { get => m_startWeapon; set => m_startWeapon = value; }
        public WeaponType CurrentWeaponType { get => m_currentWeaponType; set => m_currentWeaponType = value; }

        /// <summary>
        /// A weapon (not the bare fist) is held.
        /// </summary>
        public bool HasWeapon => CurrentWeapon != null && CurrentWeapon != StandardWeaponInstance && CurrentWeapon != StandardWeapon;
        /// <summary>
        /// Any non-null back-hand item counts; there is no bare-hand placeholder for this slot.
        /// </summary>
        public bool HasSecondItem => ItemInSecondHand != null;
        /// <summary>
        /// Null and the nude armour both count as no armour; HasHelmet applies the same rule with
        /// the nude helmet.
        /// </summary>
        public bool HasArmor => CurrentArmor != null && CurrentArmor != NudeArmorItem;
        public bool HasHelmet => CurrentHelmet != null && CurrentHelmet != NudeHelmetItem;
        /// <summary>
        /// True if any of the four slots holds a real item.
        /// </summary>
        public bool HasAnyItem => HasWeapon || HasSecondItem || HasArmor || HasHelmet;

        /// <summary>
        /// The item of the held weapon, null with the bare fist.
        /// </summary>
        public PickupItem WeaponItem => HasWeapon ? CurrentWeapon.GetComponent<PickupItem>() : null;
        public PickupItem ItemInSecondHand { get => m_itemInSecondHand; set => m_itemInSecondHand = value; }
        /// <summary>
        /// Needs both a real CurrentArmor and a spawned instance, and takes the PickupItem from the
        /// instance; with armour set but no instance, the result is null. HelmetItem works the same
        /// way.
        /// </summary>
        public PickupItem ArmorItem => HasArmor && CurrentArmorInstance != null ? CurrentArmorInstance.GetComponent<PickupItem>() : null;
        public PickupItem HelmetItem => HasHelmet && CurrentHelmetInstance != null ? CurrentHelmetInstance.GetComponent<PickupItem>() : null;
        public PickupItem ItemToPickUp { get => m_itemToPickUp; set => m_itemToPickUp = value; }
        public PickupItem LastDroppedItem { get => m_lastDroppedItem; set => m_lastDroppedItem = value; }
        public PickupItem CoinToPickup { get => m_coinToPickup; set => m_coinToPickup = value; }
        public PickupItem SpellItem { get => m_spellItem; set => m_spellItem = value; }
        public List<WeightedElement<PickupItem>> SpellItemList { get => m_spellItemList; set => m_spellItemList = value; }
        public List<WeightedElement<PickupItem>> ItemsToThrow { get => m_itemsToThrow; set => m_itemsToThrow = value; }
        public List<WeightedElement<PickupItem>> CarriedItem { get => m_carriedItem; set => m_carriedItem = value; }
        public int MaxCarriedItems { get => m_maxCarriedItems; set => m_maxCarriedItems = value; }
        public int PotentialItemsToPickUp { get => m_potentialItemsToPickUp; set => m_potentialItemsToPickUp = value; }
        public float ItemChance { get => m_itemChance; set => m_itemChance = value; }
        public DropToPosition ItemDropArea { get => m_itemDropArea; set => m_itemDropArea = value; }
        public ArmorItem CurrentArmor { get => m_currentArmor; set => m_currentArmor = value; }
        public ArmorItem NudeArmorItem { get => m_nudeArmorItem; set => m_nudeArmorItem = value; }
        public Armor CurrentArmorInstance { get => m_currentArmorInstance; set => m_currentArmorInstance = value; }
        public HelmetItem CurrentHelmet { get => m_currentHelmet; set => m_currentHelmet = value; }
        public HelmetItem NudeHelmetItem { get => m_nudeHelmetItem; set => m_nudeHelmetItem = value; }
        public Helmet CurrentHelmetInstance { get => m_currentHelmetInstance; set => m_currentHelmetInstance = value; }
        public EquipmentConfig EquipmentConfig { get => m_equipmentConfig; set => m_equipmentConfig = value; }
        public List<WeightedElement<Weapon>> PotentialWeapons { get => m_potentialWeapons; set => m_potentialWeapons = value; }
        public List<WeightedElement<ArmorItem>> PotentialArmors { get => m_potentialArmors; set => m_potentialArmors = value; }
        public List<WeightedElement<HelmetItem>> PotentialHelmets { get => m_potentialHelmets; set => m_potentialHelmets = value; }
        public Vector3 RangeTargetPosition { get => m_rangeTargetPosition; set => m_rangeTargetPosition = value; }
        public Vector2 StartThrowItemOffset { get => m_startThrowItemOffset; set => m_startThrowItemOffset = value; }
        public float WeaponStartOffset { get => m_weaponStartOffset; set => m_weaponStartOffset = value; }
        public float MinThrowAngel { get => m_minThrowAngel; set => m_minThrowAngel = value; }
        public float MinThrowDistance { get => m_minThrowDistance; set => m_minThrowDistance = value; }

        /// <summary>
        /// Makes sure a weapon is held: when the current one is gone, the standard weapon (the fist) takes its place.
        /// Answers whether a weapon is held now.
        /// </summary>
        public bool CurrentWeaponFallback()
        {
            // Unity's == treats a destroyed weapon as null, so it is replaced as well. When
            // StandardWeaponInstance is also null, CurrentWeapon stays null and the answer is
            // false.
            if (CurrentWeapon == null)
            {
                CurrentWeapon = StandardWeaponInstance;
            }

            return CurrentWeapon != null;
        }

        /// <summary>
        /// Whether any item held or worn has the item id.
        /// </summary>
        public bool HasItem(int id)
        {
            // Uses the item properties, which are null for the fist and the nude items, so only
            // real items can match. Example: a weapon of ID 12 in hand gives true for 12, whatever
            // the other slots hold.
            return new[] { WeaponItem, ItemInSecondHand, ArmorItem, HelmetItem }.Any(item => item != null && item.ItemID == id);
        }

        public Weapon GetRandomWeapon() => WeightedElement<Weapon>.GetRandomElement(PotentialWeapons, false);

        public ArmorItem GetRandomArmor() => WeightedElement<ArmorItem>.GetRandomElement(PotentialArmors, false);

        public HelmetItem GetRandomHelmet() => WeightedElement<HelmetItem>.GetRandomElement(PotentialHelmets, false);

        /// <summary>
        /// What the character carries right now: the weapon, the item in the back hand, helmet and armour (null when
        /// there is none), the gold and the teeth.
        /// </summary>
        public Equipment GetCurrentEquipment()
        {
            // The gold is the held sack's coins, not the Gold field, and the teeth go in as a new
            // list, so teeth added or removed later leave the snapshot unchanged.
            return new Equipment(WeaponItem, ItemInSecondHand, HelmetItem, ArmorItem, CurrentGoldCount(), TeethInventory.ToList());
        }
        #endregion

        #region Gold and teeth
        [Header("Gold and teeth")]
        [SerializeField] private int m_startGold;
        [SerializeField] private int m_maxGold;
        // Two normal teeth, one in each hole of the mouth (ToothHole1/2); a normal tooth goes with its first hit.
        [SerializeField] private List<WanstTooth> m_startTeeth = new List<WanstTooth>
        {
            new WanstTooth(WanstTooth.ToothColor.Normal, 0, 1),
            new WanstTooth(WanstTooth.ToothColor.Normal, 1, 1)
        };
        /// <summary>
        /// Chances per tooth colour; they are only stored in this class.
        /// </summary>
        [SerializeField] private float m_normalToothSurviveChance;
        [SerializeField] private float m_goldToothSurviveChance;
        [SerializeField] private float m_diamondToothSurviveChance;
        /// <summary>
        /// Renderer colours that ShowToothAt picks by tooth colour.
        /// </summary>
        [SerializeField] private Color m_normalToothColor = Color.white;
        [SerializeField] private Color m_goldToothColor = new Color(1f, 0.84f, 0f);
        [SerializeField] private Color m_diamondToothColor = new Color(0.6f, 0.95f, 1f);

        private GoldSack m_currentGoldSack;
        private int m_gold;
        private int m_tarGold;
        private int m_weight;
        private List<WanstTooth> m_teethInventory = new List<WanstTooth>();

        public GoldSack CurrentGoldSack { get => m_currentGoldSack; set => m_currentGoldSack = value; }
        public int StartGold { get => m_startGold; set => m_startGold = value; }
        public int MaxGold { get => m_maxGold; set => m_maxGold = value; }
        public int Gold { get => m_gold; set => m_gold = value; }
        public int TarGold { get => m_tarGold; set => m_tarGold = value; }
        public int Weight { get => m_weight; set => m_weight = value; }
        /// <summary>
        /// A null assignment becomes an empty list, so TeethCount and the tooth look-ups never meet
        /// null.
        /// </summary>
        public List<WanstTooth> TeethInventory { get => m_teethInventory; set => m_teethInventory = value ?? new List<WanstTooth>(); }
        public int TeethCount => TeethInventory.Count;
        public float NormalToothSurviveChance { get => m_normalToothSurviveChance; set => m_normalToothSurviveChance = value; }
        public float GoldToothSurviveChance { get => m_goldToothSurviveChance; set => m_goldToothSurviveChance = value; }
        public float DiamondToothSurviveChance { get => m_diamondToothSurviveChance; set => m_diamondToothSurviveChance = value; }

        /// <summary>
        /// The coins in the gold sack the character holds, 0 without one.
        /// </summary>
        public int CurrentGoldCount() => CurrentGoldSack != null ? CurrentGoldSack.CurrentGold : 0;

        /// <summary>
        /// Gives the character its starting teeth again (fresh copies, in their positions) and shows them.
        /// </summary>
        public void ResetCurrentTeeth()
        {
            // A new list rather than Clear, so a list handed out earlier through TeethInventory is
            // left as it was.
            TeethInventory = new List<WanstTooth>();
            for (int i = 0; i < m_startTeeth.Count; i++)
            {
                WanstTooth start = m_startTeeth[i];
                // Copies, so hits on current teeth never wear down the start templates. The
                // position is the index in m_startTeeth, not the template's own: the default two
                // teeth land at 0 and 1, the holes ColorInTeeth shows, and a third would get
                // position 2, which nothing shows.
                TeethInventory.Add(new WanstTooth(start.Color, i, start.MaxHits));
            }

            ColorInTeeth();
        }

        /// <summary>
        /// Shows the teeth in the mouth: a hole where no tooth sits, otherwise the tooth in the colour of its kind.
        /// </summary>
        public void ColorInTeeth()
        {
            // Before Character is bound, or without Components, nothing is drawn.
            if (Character == null || Character.Components == null)
            {
                return;
            }

            ShowToothAt(0, Character.Components.ToothHole1, Character.Components.ToothHole1Sprite);
            ShowToothAt(1, Character.Components.ToothHole2, Character.Components.ToothHole2Sprite);
        }

        private void ShowToothAt(int position, GameObject hole, SpriteRenderer toothRenderer)
        {
            // With two teeth on one position, the first in the list is shown; an empty position
            // gives null.
            WanstTooth tooth = TeethInventory.FirstOrDefault(t => t.Position == position);

            if (hole != null)
            {
                // The hole object is on exactly when the position is empty.
                hole.SetActive(tooth == null);
            }

            // For an empty position, the tooth renderer's colour is left unchanged.
            if (toothRenderer != null && tooth != null)
            {
                switch (tooth.Color)
                {
                    case WanstTooth.ToothColor.Gold:
                        toothRenderer.color = m_goldToothColor;
                        break;
                    case WanstTooth.ToothColor.Diamond:
                        toothRenderer.color = m_diamondToothColor;
                        break;
                    // Normal and any other colour use the normal colour.
                    default:
                        toothRenderer.color = m_normalToothColor;
                        break;
                }
            }
        }
        #endregion

        #region Loyality and group
        /// <summary>
        /// m_loyality defaults to 4, which is Medium: 7 - 4 = 3 steps below Perfect.
        /// </summary>
        [Header("Loyality")]
        [SerializeField] private int m_loyality = 4;
        /// <summary>
        /// Defaults to the Perfect threshold.
        /// </summary>
        [SerializeField] private int m_maxLoyalityFromGold = c_perfectLoyality;
        [SerializeField] private int m_rejectGoldAtLoyality = 1;
        [SerializeField] private float m_rejectGoldDuration = 5f;
        [SerializeField] private float m_timeToCloseDialogue = 5f;
        [SerializeField] private float m_inectiveTimeToCloseDialogue = 10f;

        /// <summary>
        /// Set from m_loyality at capture; 0 before it.
        /// </summary>
        private int m_startLoyality;
        /// <summary>
        /// Raised by the Loyality setter on a real change and cleared at capture; otherwise only
        /// the LoyalityChanged setter lowers it.
        /// </summary>
        private bool m_loyalityChanged;
        private bool m_hadDialogue;
        /// <summary>
        /// The mood of the last dialogue; it has meaning only once m_hadDialogue is set.
        /// </summary>
        private LoyalityLevel m_dialogueMood;
        /// <summary>
        /// Used on the player's stats; its members are other characters.
        /// </summary>
        private List<Character> m_playerGroup = new List<Character>();

        public int Loyality
        {
            get => m_loyality;
            set
            {
                // Only a different value raises the flag; assigning the current value leaves it as
                // it was, and nothing here lowers it.
                if (m_loyality != value)
                {
                    m_loyalityChanged = true;
                }
                m_loyality = value;
            }
        }
        public int StartLoyality { get => m_startLoyality; set => m_startLoyality = value; }
        public int MaxLoyalityFromGold { get => m_maxLoyalityFromGold; set => m_maxLoyalityFromGold = value; }
        public int RejectGoldAtLoyality { get => m_rejectGoldAtLoyality; set => m_rejectGoldAtLoyality = value; }
        public float RejectGoldDuration { get => m_rejectGoldDuration; set => m_rejectGoldDuration = value; }
        public float TimeToCloseDialogue { get => m_timeToCloseDialogue; set => m_timeToCloseDialogue = value; }
        public float InectiveTimeToCloseDialogue { get => m_inectiveTimeToCloseDialogue; set => m_inectiveTimeToCloseDialogue = value; }
        public bool LoyalityChanged { get => m_loyalityChanged; set => m_loyalityChanged = value; }

        /// <summary>
        /// The mood for the loyality number: 7 and more is Perfect, each point less is one level worse, 0 and less is Postal.
        /// </summary>
        public LoyalityLevel GetLoyalityLevel() => ToLoyalityLevel(Loyality);

        /// <summary>
        /// The mood for a loyality number (see GetLoyalityLevel); also used for the face animations.
        /// </summary>
        public static LoyalityLevel ToLoyalityLevel(int loyality)
        {
            // Clamps 7 - loyality into 0..7 and casts the result. Examples: 9 gives -2, clamped to
            // 0, Perfect; 4 gives 3, Medium; 0 gives 7, Postal; -5 gives 12, clamped to Postal.
            int steps = Mathf.Clamp(c_perfectLoyality - loyality, (int)LoyalityLevel.Perfect, (int)LoyalityLevel.Postal);
            return (LoyalityLevel)steps;
        }

        /// <summary>
        /// Sets the loyality back to its start value; with keepUnchanged the change is not flagged.
        /// </summary>
        public void ResetToStartLoyality(bool keepUnchanged)
        {
            // The flag is read before the assignment, because the Loyality setter raises it
            // whenever the value differs. Example: flag off, loyality 2, start 4: the setter
            // raises the flag, and keepUnchanged lowers it again.
            bool changed = m_loyalityChanged;
            Loyality = StartLoyality;
            if (keepUnchanged)
            {
                m_loyalityChanged = changed;
            }
        }

        /// <summary>
        /// Makes the character a captive (waiting to be freed, out of any group) or frees it.
        /// </summary>
        public void SetCaptive(bool captive)
        {
            // Freeing only clears Captive, so group flags and walk behaviour stay. Capturing
            // clears this character's own flags but does not take it out of any player's group
            // list.
            Captive = captive;
            if (captive)
            {
                InPlayerGroup = false;
                Following = false;
                WalkBehaviour = WalkBehaviours.Stay;
            }
        }

        /// <summary>
        /// Whether the character has already talked at its current mood; marks that it has from now on.
        /// </summary>
        public bool HadDialogueAtCurrentMood()
        {
            // Answers before marking, so at one mood the first call gives false and the next gives
            // true. Example: at loyality 4 (Medium) false, then true; after a rise to 5 (Good),
            // false again.
            bool had = HadDialogueAtCurrentMoodWithoutSet();
            m_hadDialogue = true;
            m_dialogueMood = GetLoyalityLevel();
            return had;
        }

        /// <summary>
        /// Whether the character has already talked at its current mood, without marking anything.
        /// </summary>
        public bool HadDialogueAtCurrentMoodWithoutSet()
        {
            // Compares moods, not numbers: going from 8 to 9, both Perfect, still counts as
            // already talked.
            return m_hadDialogue && m_dialogueMood == GetLoyalityLevel();
        }

        /// <summary>
        /// After a dialogue the companions that follow walk after the player again.
        /// </summary>
        public void ResetFollowAfterDialouge()
        {
            // Works on the following members of the group held here; dead members and those in the
            // PickedUp walk behaviour keep their state.
            foreach (Character companion in GetFollowingCompanions())
            {
                if (companion.Stats.Dead || companion.Stats.WalkBehaviour == WalkBehaviours.PickedUp)
                {
                    continue;
                }

                companion.Stats.WaitingForPlayer = false;
                companion.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
            }
        }

        /// <summary>
        /// All members of the player group.
        /// </summary>
        public List<Character> GetCurrentPlayerGroup()
        {
            // Returns the live list after removing destroyed members, so a caller's changes to it
            // change the group.
            RemoveDestroyedMembers();
            return m_playerGroup;
        }

        /// <summary>
        /// Members that are alive and whose object is active.
        /// </summary>
        public List<Character> GetActivePlayerGroup()
        {
            // Each narrower query filters the one before into a new list: current, then active,
            // then on screen, then visible.
            return GetCurrentPlayerGroup().Where(c => !c.Stats.Dead && c.gameObject.activeInHierarchy).ToList();
        }

        /// <summary>
        /// Active members that are inside the camera's view.
        /// </summary>
        public List<Character> GetOnScreenPlayerGroup()
        {
            return GetActivePlayerGroup().Where(IsOnScreen).ToList();
        }

        /// <summary>
        /// Members on screen that are not hidden: the ones the player can see and talk to.
        /// </summary>
        public List<Character> GetVisiblePlayerGroup()
        {
            // All three hiding flags must be off.
            return GetOnScreenPlayerGroup().Where(c => !c.Stats.Hidden && !c.Stats.HiddenInHideout && !c.Stats.HiddenBehindItem).ToList();
        }

        /// <summary>
        /// Members that follow the player.
        /// </summary>
        public List<Character> GetFollowingCompanions()
        {
            // Unlike the active group, this includes dead and inactive members that still have
            // Following set.
            return GetCurrentPlayerGroup().Where(c => c.Stats.Following).ToList();
        }

        public void SetCurrentPlayerGroup(List<Character> group)
        {
            // The given list is kept itself, not copied, so later changes to it change the group;
            // null becomes an empty group.
            m_playerGroup = group ?? new List<Character>();
        }

        /// <summary>
        /// Puts the given companions first in the group, in the given order; the other members stay after them.
        /// </summary>
        public void SetCompanions(IEnumerable<Character> companions)
        {
            // Nulls and repeats are dropped, then the old members not named are appended. Example:
            // group [A, B, C] and companions [C, null, C, D] give [C, D, A, B]. No flags are set
            // for a newcomer such as D.
            List<Character> ordered = companions?.Where(c => c != null).Distinct().ToList() ?? new List<Character>();
            ordered.AddRange(m_playerGroup.Where(c => c != null && !ordered.Contains(c)));
            m_playerGroup = ordered;
        }

        public void ClearPlayerGroup()
        {
            // Flags are cleared on every live member first, because after Clear the list no longer
            // reaches them.
            foreach (Character member in m_playerGroup.Where(c => c != null))
            {
                member.Stats.InPlayerGroup = false;
                member.Stats.Following = false;
            }

            m_playerGroup.Clear();
        }

        public void RemoveDeadCompanions()
        {
            // Takes destroyed and dead members out without touching their flags.
            m_playerGroup.RemoveAll(c => c == null || c.Stats.Dead);
        }

        /// <summary>
        /// Counts after pruning destroyed members.
        /// </summary>
        public int PlayerGroupCount() => GetCurrentPlayerGroup().Count;

        public int VisibleNPCCount() => GetVisiblePlayerGroup().Count;

        /// <summary>
        /// Takes the character into the player group; it has met the player then and is no longer captive. Whether it
        /// follows stays as it is (callers call Actions.Follow()). sayNoise is taken from the callers' calls
        /// (`sayNoise: true`); no source says what noise it is, so it changes nothing here.
        /// </summary>
        public void AddNPCToPlayerGroup(Character npc, bool sayNoise = false)
        {
            // A null npc is ignored; the flags are set even when the npc was already a member, and
            // the list never holds it twice.
            if (npc == null)
            {
                return;
            }

            if (!m_playerGroup.Contains(npc))
            {
                m_playerGroup.Add(npc);
            }

            npc.Stats.InPlayerGroup = true;
            npc.Stats.MetPlayer = true;
            npc.Stats.Captive = false;
        }

        public void RemoveNPCFromPlayerGroup(Character npc)
        {
            if (npc == null)
            {
                return;
            }

            // The flags are cleared even if the npc was not a member.
            m_playerGroup.Remove(npc);
            npc.Stats.InPlayerGroup = false;
            npc.Stats.Following = false;
        }

        private void RemoveDestroyedMembers()
        {
            // Unity's == makes destroyed characters equal null, so they drop out.
            m_playerGroup.RemoveAll(c => c == null);
        }

        private static bool IsOnScreen(Character character)
        {
            // First test: a body renderer that no camera renders means off screen; without a body
            // sprite, this test is skipped.
            SpriteRenderer body = character.Components != null ? character.Components.Body : null;
            if (body != null && !body.isVisible)
            {
                return false;
            }

            // Falls back to Camera.main; with no camera at all, only the renderer test decides.
            Camera camera = CameraManager.Instance != null ? CameraManager.Instance.MainCamera : Camera.main;
            if (camera == null)
            {
                return true;
            }

            Vector3 viewportPoint = camera.WorldToViewportPoint(character.transform.position);
            // Only the character's pivot is tested: z >= 0 keeps points in front of the camera,
            // and x and y within 0..1 keep them inside the view. Example: (1.02, 0.5, 10) is off
            // screen even if part of the sprite still shows.
            return viewportPoint.z >= 0f && viewportPoint.x >= 0f && viewportPoint.x <= 1f && viewportPoint.y >= 0f && viewportPoint.y <= 1f;
        }
        #endregion

        #region Blob
        /// <summary>
        /// Blob split and reassembly settings; they are only stored in this class.
        /// </summary>
        [Header("Blob")]
        [SerializeField] private int m_numberOfScales;
        [SerializeField] private int m_numberOfCopies;
        [SerializeField] private bool m_dropGooOnSplit;
        [SerializeField] private float m_assembleDistane;
        [SerializeField] private float m_assembleLastHitTime;

        private int m_iteration;
        private bool m_assembling;
        private float m_timeSinceLastHit;

        public int Iteration { get => m_iteration; set => m_iteration = value; }
        public int NumberOfScales { get => m_numberOfScales; set => m_numberOfScales = value; }
        public int NumberOfCopies { get => m_numberOfCopies; set => m_numberOfCopies = value; }
        public bool Assembling { get => m_assembling; set => m_assembling = value; }
        public bool DropGooOnSplit { get => m_dropGooOnSplit; set => m_dropGooOnSplit = value; }
        public float TimeSinceLastHit { get => m_timeSinceLastHit; set => m_timeSinceLastHit = value; }
        public float AssembleLastHitTime { get => m_assembleLastHitTime; set => m_assembleLastHitTime = value; }
        public float AssembleDistane { get => m_assembleDistane; set => m_assembleDistane = value; }
        #endregion

        #region Initialisation
        /// <summary>
        /// Takes the serialized values as the originals that callers reset to, once.
        /// </summary>
        private void CaptureOriginalValues()
        {
            // The capture happens once per loaded object, even though the Character setter calls
            // this on every assignment.
            if (m_originalsCaptured)
            {
                return;
            }

            m_originalsCaptured = true;
            // Fields are read and written directly, so no setter side effect runs during the
            // capture.
            m_originalMovementSpeed = m_movementSpeed;
            m_originalJumpForce = m_jumpForce;
            m_originalAttackDistance = m_attackDistance;
            m_originalStopDistance = m_stopDistance;
            m_currentNumberOfHitsBeforePush = m_numberOfHitsBeforePush;
            m_maxFightDangerLevel = m_startFightDangerLevel;
            m_startLoyality = m_loyality;
            m_currentFacingDirection = m_facingDirection;
            // Lowers any flag raised by Loyality assignments made before the character was bound.
            m_loyalityChanged = false;
        }
        #endregion
    }
}

/*
 * Builds the tower's rooms procedurally, either one dungeon segment at a time or as a cave made of
 * clusters of linked rooms. For a segment, GenerateSegmentFromConfig copies the segment
 * configuration into fields, seeds Random, and reserves room slots in SetRoomIndices.
 * GenerateFloor then asks GenerateRoom for one room per hub door and finally for the next floor's
 * hub. GenerateRoom chains level elements between an entrance and an end element, decorates them,
 * fits bounds and background shapes, places the room on a running offset cursor and wires its
 * doors to the hub. Nearly all state is shared through fields: the current room and hub, the hub
 * door array, the removal lists, the slot indices and the position cursor. Calls therefore must
 * run in sequence and one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using LuckyTower.Items;
using LuckyTower.LevelLayers;
using LuckyTower.Traps;
using LuckyTower.Utilities;
using LuckyTower.Village;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace LuckyTower.RoomGeneration
{
    /// <summary>
    /// Scene singleton that keeps every piece of generation state in fields. ReadSegmentConfig
    /// overwrites most fields per segment (and per floor), and GenerateRoom overwrites the rest per
    /// room. A method is only correct when called after the setup steps it reads from.
    /// </summary>
    public class RoomGenerator : MonoBehaviour
    {
        // ROOM REFERENCES
        [SerializeField] private Room m_roomPrefab;
        /// <summary>
        /// Every room produced for the current segment. GenerateSegmentFromConfig resets it,
        /// GenerateRoom and GetUniqueRoom append to it, and the deactivation pass and DestroyRooms
        /// walk it.
        /// </summary>
        public List<Room> m_rooms = new List<Room>();
        /// <summary>
        /// HandleDoors fills this with pairs: for each exit or segment-end room it adds the hub
        /// door first and then that room's entrance door, so each such room adds two entries.
        /// </summary>
        private List<Door> m_exitDoor = new List<Door>();
        /// <summary>
        /// Snapshot of m_rules taken at the last full rule evaluation.
        /// FilterAllowedElementsListIfRulesChanged compares against it so it can skip re-running
        /// every rule when nothing changed.
        /// </summary>
        private List<Rule> cacheRules = new List<Rule>();

        /// <summary>
        /// When set, every element slot in a non-semi-unique room uses m_forcedPlatform, and the
        /// room's difficulty budget becomes that platform's difficulty.
        /// </summary>
        [SerializeField] private bool m_forcePlatform = false;
        [SerializeField] private LevelElement m_forcedPlatform;

        [SerializeField] private CompanionSettings m_companionSettings;

        /// <summary>
        /// Weighted pool for the single element that GenerateRoom places into a room flagged
        /// EndGameSpawn.
        /// </summary>
        [SerializeField] private List<WeightedElement<LevelElement>> m_endgameSpawn = new List<WeightedElement<LevelElement>>();

        [HeaderAttribute("Debug Settings")]
        [SerializeField] private bool m_deactivateRoomsOnStart = true;
        [SerializeField] private bool m_showRoomOverlays = true;
        [SerializeField] private bool m_showExitPath = true;

        /// <summary>
        /// When set, GenerateRoom spawns a mist object on each element, walking back from the end
        /// element and stopping at the first stairs element.
        /// </summary>
        [SerializeField] private bool m_addMist;
        [SerializeField] private GameObject m_groundMist;

        /// <summary>
        /// Rules contributed by already placed elements through ElementRules. Each step evaluates
        /// them newest first against the candidate list. GenerateRoom drops every entry that tests
        /// true once a room is finished.
        /// </summary>
        public List<Rule> m_rules;

        /// <summary>
        /// When set, the hub door that leads to an exit or segment-end room has its sprite
        /// randomization skipped and all its sprites tinted red.
        /// </summary>
        [SerializeField] private bool m_tintCorrectDoor;
        /// <summary>
        /// Lets unique rooms take slot indices 0 to 2, which are the three door slots of the first
        /// floor. Otherwise SetRoomIndices rerolls those slots.
        /// </summary>
        [SerializeField] private bool m_uniqueInTop;

        /// <summary>
        /// Keeps a chosen semi-unique configuration in the pool instead of removing it, so the same
        /// semi-unique room can come up again.
        /// </summary>
        [SerializeField] private bool m_testSingularLabRoom;

        /// <summary>
        /// Floors per segment. ReadSegmentConfig overwrites the default with the configured value.
        /// </summary>
        private int m_floorCount = 3;
        private int m_totalFloorCount = 6;
        /// <summary>
        /// Total room slots. It is -1 until SetRoomIndices sets it to three per floor; for example,
        /// 4 floors give slots 0 to 11.
        /// </summary>
        private int m_roomCount = -1;
        private int m_uniqueRoomCount = 2;
        /// <summary>
        /// Forces the next rule filter to evaluate every rule. ResetAllowedElementsListCache sets
        /// it at the start of each room.
        /// </summary>
        private bool m_forceCacheRefilter = true;
        /// <summary>
        /// True while the element chain has not turned. GenerateRoom resets it to true per room and
        /// clears it as soon as Direction differs from the previous step. While false, TopLevelOnly
        /// elements and decorations are excluded.
        /// </summary>
        private bool m_onUpperLevel = true;
        /// <summary>
        /// Set once an IsObstacle element is placed. Later elements flagged AfterObstacle then get
        /// their IObstacleHandler.AfterObstacle call.
        /// </summary>
        private bool m_afterObstacle = false;

        /// <summary>
        /// Target number of elements for the current room. GenerateRoom starts it at int.MaxValue
        /// so ordinary rooms keep adding elements until their difficulty budget is met. Hub and
        /// cauldron rooms draw it from a range instead. The loop may grow it (a hub that still
        /// lacks stairs) or cut it short (budget reached).
        /// </summary>
        private int ElementCount { get; set; }

        /// <summary>
        /// Ranges for hub and cauldron element counts. They are passed to the int form of
        /// Random.Range, whose upper end is exclusive. For example, min 5 and max 20 give 5 to 19
        /// elements.
        /// </summary>
        private int m_minLevelElements = 5, m_maxLevelElements = 20, m_minCauldronElements = 3, m_maxCauldronElements = 5;

        /// <summary>
        /// One-based position of the room on the current floor, incremented before each room is
        /// built. HandleDoors derives the hub door index from it, and SetRoomName prints it.
        /// </summary>
        private int m_roomNameIndex = 0;
        /// <summary>
        /// Counts floors across segments. It is incremented per segment and per generated hub, and
        /// serves as the key into SegmentManager.FloorDict, as the FloorID stamped on rooms, and in
        /// room names.
        /// </summary>
        private int m_floorNameIndex = 0;

        /// <summary>
        /// Index of the element currently being placed in GenerateRoom's loop. It is exposed
        /// publicly, and the hub layout compares it with the fixed step positions.
        /// </summary>
        private int m_currentGeneratorIndex = 0;
        public int CurrentGeneratorIndex => m_currentGeneratorIndex;

        /// <summary>
        /// Tallest non-hub room height seen so far. SetRoomPosition uses it so every row of rooms
        /// clears the tallest room before the next one starts.
        /// </summary>
        private float m_roomVerticalOffsetHeight = 0.0f;

        /// <summary>
        /// Difficulty of a floor is base plus floor number times increment; for example, base 10
        /// and increment 2 make floor 2 worth 14. The multiplier scales semi-unique room difficulty
        /// unless the configuration ignores it.
        /// </summary>
        private float m_baseDifficulty = 0, m_difficultyIncrement = 0, m_semiDifficultyMultiplier = 1;

        /// <summary>
        /// Percentage chances, each compared either against Random.Range(0, 101), a roll from 0 to
        /// 100, or through UtilityFunctions.RollChance.
        /// </summary>
        private int m_trapProbability = 0, m_trapWallProbability = 0, m_doorTrapProbability = 0, m_threeDoorVariantProb = 0, m_lockedChestProb = 0, m_enemyProbability = 0, m_trapItemProbablity = 0, m_enemyOnlyProbability = 0, m_comfyProbability = 0, m_patternProbability = 0, m_flexibleProbability = 0, m_cornerProbability = 0;
        private float m_gooChance = 0;

        private bool m_useCustomSeed;
        private int m_customSeed;

        /// <summary>
        /// Half the thickness of the black border strips. SetBlackBorders sizes the strips to twice
        /// this value and places them this far outside the room bounds.
        /// </summary>
        private const float m_blackBorderWidth = 2f;
        private const float m_roomOffsetValue = 4f;

        /// <summary>
        /// Running placement cursor for rooms. SetRoomPosition advances it rightward and downward
        /// per room and resets x per hub. Cave clusters and later segment hubs push it down by a
        /// further 30 units.
        /// </summary>
        private Vector3 m_roomOffsetPosition = Vector3.zero;
        /// <summary>
        /// Padding added to room bounds in SetRoomBounds: +1 on min x, -5 on min y, -1 on max x and
        /// +7 on max y. The max y padding is replaced when an override height is given.
        /// </summary>
        private readonly Vector2 m_roomBoundsOffsetMin = new Vector2(1f, -5f), m_roomBoundsOffsetMax = new Vector2(-1f, 7f);
        /// <summary>
        /// -1 means the room keeps the default top padding. Any other value replaces the +7 height
        /// padding in SetRoomBounds.
        /// </summary>
        private float m_overrideRoomHeight = -1f;
        private Vector2 m_decorationHeightRange = new Vector2(1f, 2f);

        /// <summary>
        /// Direction at the previous step. The loop compares it with Direction to detect a turn,
        /// which ends the upper level.
        /// </summary>
        private ElementDirection m_prevDirection;
        public ElementDirection Direction { get; set; }

        /// <summary>
        /// Slot indices reserved by SetRoomIndices. A slot is floor times three plus door number,
        /// so slot 7 is the second door of floor 2. m_companionHUBIndices stores floor numbers, not
        /// slots.
        /// </summary>
        private List<int> m_uniqueIndices = new List<int>();
        private List<int> m_exitIndices = new List<int>();
        private List<int> m_companionRoomIndices = new List<int>();
        private List<int> m_companionHUBIndices = new List<int>();

        /// <summary>
        /// These indices are -1 when no such room was rolled. m_fakeHUBIndex is the door position
        /// (0 to 2) on the hub whose door is replaced by a three-door variant.
        /// </summary>
        private int m_lockedChestIndex = -1;
        private int m_chestKeyIndex = -1;
        private int m_fakeHUBIndex = -1;
        /// <summary>
        /// Hash codes of three-door variant prefabs already spawned. ReadSegmentConfig drops
        /// matching variants, so a variant is not repeated once it has been used.
        /// </summary>
        private List<int> m_usedFakeDoors = new List<int>();

        private LevelElement m_lockedChestElement;
        /// <summary>
        /// Key prefab to place in the ChestKey room. GenerateRoom nulls it as soon as a KeyElement
        /// is placed, which tells the loop the key no longer has to be added.
        /// </summary>
        private LevelElement m_keyElement;

        /// <summary>
        /// Display name of the chosen semi-unique configuration, appended to the room name by
        /// SetRoomName. It is cleared at the start of every room.
        /// </summary>
        private string m_nameSuffix = string.Empty;

        private List<WeightedElement<LevelElement>> m_trapWallElements = new List<WeightedElement<LevelElement>>();
        private List<WeightedElement<LevelElement>> m_trapEntranceElements = new List<WeightedElement<LevelElement>>();
        private List<WeightedElement<LevelElement>> m_trapExitElements = new List<WeightedElement<LevelElement>>();

        private List<WeightedElement<LevelElement>> m_lockedChests = new List<WeightedElement<LevelElement>>();

        private List<WeightedElement<LevelElement>> m_regularElements = new List<WeightedElement<LevelElement>>();
        private List<WeightedElement<LevelElement>> m_enemyElements = new List<WeightedElement<LevelElement>>();

        private List<WeightedElement<LevelElement>> m_automatenPlatforms = new List<WeightedElement<LevelElement>>();
        private List<WeightedElement<LevelElement>> m_automatenPlatformsEnd = new List<WeightedElement<LevelElement>>();

        private List<WeightedElement<LevelElement>> m_trapElements = new List<WeightedElement<LevelElement>>();
        private List<WeightedElement<LevelElement>> m_endElements = new List<WeightedElement<LevelElement>>();
        private List<WeightedElement<LevelElement>> m_companionElements = new List<WeightedElement<LevelElement>>();

        private List<WeightedElement<GameObject>> m_trapItems = new List<WeightedElement<GameObject>>();

        private List<WeightedElement<Room>> m_uniqueRooms = new List<WeightedElement<Room>>();
        /// <summary>
        /// Unique rooms and semi-unique configurations already used. ReadSegmentConfig filters them
        /// out of each new segment's pools, and only GenerateCave clears them.
        /// </summary>
        private List<WeightedElement<Room>> m_removedRooms = new List<WeightedElement<Room>>();

        private List<WeightedElement<SemiUniqueConfig>> m_semiUniqueRooms = new List<WeightedElement<SemiUniqueConfig>>();
        private List<WeightedElement<SemiUniqueConfig>> m_removedSemiUnique = new List<WeightedElement<SemiUniqueConfig>>();

        /// <summary>
        /// Candidate elements for the current step, rebuilt every iteration of GenerateRoom's loop
        /// and narrowed by the removal lists, the difficulty budget, the rules and the direction.
        /// </summary>
        private List<WeightedElement<LevelElement>> m_allowedElements = new List<WeightedElement<LevelElement>>();
        /// <summary>
        /// Elements that may appear once per floor, once per segment, or once overall.
        /// GenerateFloor, GenerateSegmentFromConfig and nothing in this class reset them,
        /// respectively.
        /// </summary>
        private List<WeightedElement<LevelElement>> m_removedOnFloor = new List<WeightedElement<LevelElement>>();
        private List<WeightedElement<LevelElement>> m_removedInSegment = new List<WeightedElement<LevelElement>>();
        private List<WeightedElement<LevelElement>> m_removedCompletely = new List<WeightedElement<LevelElement>>();
        /// <summary>
        /// m_removedDeco collects decorations flagged Unique and lasts across rooms.
        /// m_removedDecoRoom starts each room as a copy of it and also collects decorations flagged
        /// UniqueInRoom.
        /// </summary>
        private List<WeightedElement<Decoration>> m_removedDecoRoom = new List<WeightedElement<Decoration>>();
        private List<WeightedElement<Decoration>> m_removedDeco = new List<WeightedElement<Decoration>>();


        /// <summary>
        /// X positions that foreground parallax elements must stay at least
        /// m_minDistanceFromIneligiblePosition away from. Trap items and earlier foreground picks
        /// add to it, and it is emptied after each room's foreground pass.
        /// </summary>
        private List<float> m_ineligibleForegroundElementPositions = new List<float>();
        private float m_minDistanceFromIneligiblePosition = 2.0f;

        /// <summary>
        /// The first two colours are taken from the segment colour library in ReadSegmentConfig;
        /// they colour the room background and the depth shapes.
        /// </summary>
        private Color m_topFloorColor, m_backgroundColor, m_gizmoColor = new Color(0.25f, 0.5f, 1f, 0.15f);

        private GameObject m_parallaxObject;

        /// <summary>
        /// Default wall, entrance and exit prefabs for the segment, taken from the first entry of
        /// each configuration list.
        /// </summary>
        private LevelElement m_wall, m_entrance, m_exit;
        private List<WeightedElement<LevelElement>> m_deadEnd;
        private LevelElement m_balconyExit, m_balconyEntrance;

        private LevelElement m_labExit, m_labKey;

        private LevelElement m_threeDoors, m_threeDoorsCenter;
        private List<WeightedElement<GameObject>> m_threeDoorVariants;

        private LevelElement m_segmentEnd;
        /// <summary>
        /// m_hasBalcony, m_forceKitchen and m_kitchenChance are filled by ReadSegmentConfig where
        /// shown but are not consulted by the room loop here.
        /// </summary>
        private bool m_hasBalcony;

        private bool m_forceKitchen;
        private int m_kitchenChance;
        private LevelElement m_cauldron;
        /// <summary>
        /// Single-entry pool used for the enemy slot of cauldron rooms in place of the regular
        /// enemy list.
        /// </summary>
        private WeightedElement<LevelElement> m_witchPlatform;

        private Transform m_roomsParent;
        private Room m_currentRoom;
        private Door m_prevDoor;

        private DecorationLibrary m_decorationLibrary;
        private AnimationCurve m_enemyDifficulty;

        /// <summary>
        /// Hub room of the floor currently being built. ReadSegmentConfig may replace it with a
        /// random hub prefab, so GenerateFloor keeps a copy in m_floorHubTemp and restores it after
        /// rereading the configuration.
        /// </summary>
        private Room m_floorHUB;
        private Room m_floorHubTemp;
        /// <summary>
        /// Exit doors of the current hub. HandleDoors picks one by room position to link each
        /// branch room. Setting up a new hub replaces the array.
        /// </summary>
        private Door[] m_doors;
        private GameObject m_startWall, m_endWall;

        private Decoration m_floorCounter;

        private List<WeightedElement<LevelElement>> m_hubGateElements = new List<WeightedElement<LevelElement>>();

        private const string m_villageSceneName = "VillageScene";

        private int m_eveliusFrequency = 0;

        private LevelElement m_companionStairs, m_eveliusStairs, m_bigStairs;
        /// <summary>
        /// Position in the segment's companion character list. Every companion room or companion
        /// hub advances it, so companions are taken in list order.
        /// </summary>
        private int m_companionIndex;
        /// <summary>
        /// -1 until a lab hub is chosen. GetCurrentLabManager treats -1 as 0.
        /// </summary>
        private int labHubID = -1;

        /// <summary>
        /// Per-segment special slots, reset to -1 in SetRoomIndices. m_endgameSpawnIndex is the
        /// only one of them that SetRoomIndices assigns.
        /// </summary>
        private int m_cauldronIndex = 0;
        private int m_balconyIndex = 0;
        private int m_fakeDoorIndex = 0;
        private int m_endgameSpawnIndex;
        /// <summary>
        /// Elements placed since the last big stairs. It is not reset between rooms. Once it passes
        /// 5, the next eligible step places big stairs.
        /// </summary>
        private int m_lastStairs = 0;

        private List<LabHubManager> m_labHubManagers = new List<LabHubManager>();

        /// <summary>
        /// Global slot index (floor times three plus door) of the room being built. GenerateFloor
        /// sets it for door rooms and leaves it on the last door's value for the hub iteration.
        /// </summary>
        private int m_roomIndex;

        private SegmentManager.TowerSegment m_currentSegment;
        public SegmentManager.TowerSegment CurrentSegment
        {
            get { return m_currentSegment; }
            set { m_currentSegment = value; }
        }

        // FOREGROUND ELEMENT GENERATION
        private float m_foregroundElementsProbability;
        private Vector2Int m_foregroundCeilingElementRange, m_foregroundFloorElementRange;
        private float m_foregroundElementHeightVariation;
        /// <summary>
        /// Fraction of the room width, measured out from the centre, where foreground parallax
        /// elements may spawn; 1 allows the full width.
        /// </summary>
        private float m_roomSpaceWithForegroundElements;
        private List<WeightedElement<GameObject>> m_foregroundCeilingElementsUncomfy, m_foregroundFloorElementsUncomfy, m_foregroundCeilingElementsComfy, m_foregroundFloorElementsComfy;

        private static RoomGenerator m_instance;

        public Room CurrentRoom => m_currentRoom;

        /// <summary>
        /// Returns the scene's generator, searching for one if none is cached. As a last resort it
        /// creates a new GameObject with a fresh component, which then has none of the serialized
        /// settings.
        /// </summary>
        public static RoomGenerator Instance
        {
            get
            {
                if (m_instance)
                {
                    return m_instance;
                }
                else
                {
                    m_instance = FindObjectOfType<RoomGenerator>();
                    if (m_instance == null)
                    {
                        m_instance = new GameObject("RoomGenerator").AddComponent<RoomGenerator>();
                    }

                    return m_instance;
                }
            }

            private set => m_instance = value;
        }

        public Transform RoomsParent
        {
            get => m_roomsParent;
            set => m_roomsParent = value;
        }

        public int TotalFloorCount
        {
            get => m_totalFloorCount;
            set => m_totalFloorCount = value;
        }

        private List<int> m_labDoorFloors = new List<int>();

        /// <summary>
        /// Registers this component as the singleton and lets the companion settings roll their
        /// indices. It should run before any generation call reads Instance or the companion data.
        /// </summary>
        public void Initialize()
        {
            Instance = this;
            m_companionSettings.RollIndices();
        }

        public Room LabHub => m_floorHUB;

        /// <summary>
        /// Returns the lab hub manager for labHubID, using 0 when no lab hub was chosen. With an
        /// empty manager list the indexing throws.
        /// </summary>
        public LabHubManager GetCurrentLabManager()
        {
            if (labHubID == -1)
            {
                labHubID = 0;
            }
            
            return m_labHubManagers[labHubID];
        }

        /// <summary>
        /// Configuration of the segment being generated. GenerateFloor rereads it at the start of
        /// every floor, because the top-of-tower floor swaps the fields to another configuration.
        /// </summary>
        SegmentConfiguration m_tempConfig;

        /// <summary>
        /// Copies a segment configuration into the generator's fields. Lists are copied into new
        /// lists, so later removals do not alter the configuration asset. Unique and semi-unique
        /// pools are filtered against rooms already used in earlier segments. The first entry of
        /// Entrances, Exits, SegmentEnds, ThreeDoors and ThreeDoorsRoomCenter is read directly, so
        /// these must not be empty. Fields missing from the configuration (hubs, lab exits, lab
        /// keys) keep their previous values. The input is returned so the caller can store it.
        /// </summary>
        private SegmentConfiguration ReadSegmentConfig(SegmentConfiguration segmentConfig)
        {
            // Without hubs in the configuration, m_floorHUB keeps whatever it held. GenerateFloor
            // then builds a hub with GenerateRoom if that value is null.
            if (segmentConfig.FloorHUBs.Count > 0)
            {
                m_floorHUB = WeightedElement<Room>.GetRandomElement(segmentConfig.FloorHUBs);
            }

            m_baseDifficulty = segmentConfig.BaseDifficuty;
            m_difficultyIncrement = segmentConfig.DifficultyIncrement;
            m_semiDifficultyMultiplier = segmentConfig.SemiDifficultyMultiplier;

            m_regularElements = new List<WeightedElement<LevelElement>>(segmentConfig.RegularElements);
            m_trapElements = new List<WeightedElement<LevelElement>>(segmentConfig.TrapElements);
            m_enemyElements = new List<WeightedElement<LevelElement>>(segmentConfig.EnemyElements);

            m_enemyDifficulty = segmentConfig.EnemyDifficulty;

            m_decorationHeightRange = segmentConfig.DecorationHeightRange;

            m_trapItemProbablity = segmentConfig.TrapItemProbability;
            m_trapItems = new List<WeightedElement<GameObject>>(segmentConfig.TrapItems);

            m_endElements = new List<WeightedElement<LevelElement>>(segmentConfig.EndElements);
            m_lockedChests = new List<WeightedElement<LevelElement>>(segmentConfig.LockedChests);
            m_companionElements = new List<WeightedElement<LevelElement>>(segmentConfig.CompanionElements);

            m_uniqueRooms = new List<WeightedElement<Room>>(segmentConfig.UniqueRooms);
            m_uniqueRooms = WeightedElement<Room>.RemoveFromList(m_uniqueRooms, m_removedRooms);

            m_semiUniqueRooms = new List<WeightedElement<SemiUniqueConfig>>(segmentConfig.SemiUniqueRooms);
            m_semiUniqueRooms = WeightedElement<SemiUniqueConfig>.RemoveFromList(m_semiUniqueRooms, m_removedSemiUnique);

            m_automatenPlatforms = new List<WeightedElement<LevelElement>>(segmentConfig.AutomatenPlatforms);
            m_automatenPlatformsEnd = new List<WeightedElement<LevelElement>>(segmentConfig.AutomatenRoomEnd);

            m_decorationLibrary = segmentConfig.DecorationLibrary;

            m_comfyProbability = segmentConfig.ComfyProbability;
            m_patternProbability = segmentConfig.PatternProbability;
            m_flexibleProbability = segmentConfig.FlexibleProbability;
            m_cornerProbability = segmentConfig.CornerProbability;
            m_gooChance = segmentConfig.GooChance;

            m_foregroundElementsProbability = segmentConfig.ForegroundElementsProbability;
            m_foregroundCeilingElementRange = segmentConfig.ForegroundCeilingElementRange;
            m_foregroundFloorElementRange = segmentConfig.ForegroundFloorElementRange;
            m_foregroundElementHeightVariation = segmentConfig.ForegroundElementHeightVariation;
            m_roomSpaceWithForegroundElements = segmentConfig.RoomSpaceWithForegroundElements;
            m_foregroundCeilingElementsUncomfy = segmentConfig.ForegroundCeilingElementsUncomfy;
            m_foregroundFloorElementsUncomfy = segmentConfig.ForegroundFloorElementsUncomfy;
            m_foregroundCeilingElementsComfy = segmentConfig.ForegroundCeilingElementsComfy;
            m_foregroundFloorElementsComfy = segmentConfig.ForegroundFloorElementsComfy;

            m_parallaxObject = segmentConfig.BackgroundParallax;

            m_wall = segmentConfig.Wall;
            m_trapWallElements = new List<WeightedElement<LevelElement>>(segmentConfig.TrapWalls);
            m_trapEntranceElements = new List<WeightedElement<LevelElement>>(segmentConfig.TrapDoorsEntrance);
            m_trapExitElements = new List<WeightedElement<LevelElement>>(segmentConfig.TrapDoorsExit);
            m_entrance = segmentConfig.Entrances[0].Element;
            m_exit = segmentConfig.Exits[0].Element;
            m_deadEnd = segmentConfig.DeadEnd;
            m_balconyEntrance = segmentConfig.BalconyEntrance;
            m_balconyExit = segmentConfig.BalconyExit;

            m_segmentEnd = segmentConfig.SegmentEnds[0].Element;

            m_threeDoors = segmentConfig.ThreeDoors[0].Element;
            m_threeDoorsCenter = segmentConfig.ThreeDoorsRoomCenter[0].Element;
            // Variants already spawned in earlier segments are dropped by their prefab hash code.
            m_threeDoorVariants = segmentConfig.ThreeDoorVariants.Where(x => !m_usedFakeDoors.Contains(x.Element.GetHashCode())).ToList();

            m_forceKitchen = segmentConfig.ForceKitchen;
            m_kitchenChance = segmentConfig.KitchenChance;
            m_cauldron = segmentConfig.Cauldron;
            m_witchPlatform = new WeightedElement<LevelElement>(segmentConfig.WitchPlatform, 1f);

            m_hubGateElements = new List<WeightedElement<LevelElement>>(segmentConfig.HubGateElements);

            // SegmentManager decides which colour entry the segment uses. With OverrideSegmentTwo
            // set, entry 1 is swapped for entry 2.
            int spriteIndex = SegmentManager.Instance.GetSpriteRandomizerID((int)segmentConfig.Segment);
            if (SegmentManager.Instance.OverrideSegmentTwo && spriteIndex == 1)
            {
                spriteIndex = 2;
            }

            m_currentSegment = segmentConfig.Segment;
            m_topFloorColor = GameManager.Instance.ColorLibrary.Segments[spriteIndex].MainColor;
            m_backgroundColor = GameManager.Instance.ColorLibrary.Segments[spriteIndex].SecondaryColor;

            m_floorCounter = segmentConfig.FloorCounter;

            m_minLevelElements = segmentConfig.MinLevelElements;
            m_maxLevelElements = segmentConfig.MaxLevelElements;
            m_minCauldronElements = segmentConfig.MinCauldronElements;
            m_maxCauldronElements = segmentConfig.MaxCauldronElements;

            m_floorCount = segmentConfig.FloorCount;

            // Counts heads over one coin flip per floor and caps the count by the size of the
            // unique pools; for example, 3 floors with 2 heads and 5 pool entries give 2.
            // GenerateSegmentFromConfig overwrites this with a value from the configured range.
            int unsure = 0;
            for (int i = 0; i < m_floorCount; i++)
            {
                unsure += UtilityFunctions.CoinFlip() ? 1 : 0;
            }

            m_uniqueRoomCount = Mathf.Min(unsure, segmentConfig.UniqueRooms.Count + segmentConfig.SemiUniqueRooms.Count);
            m_overrideRoomHeight = segmentConfig.OverrideRoomHeight;

            m_trapProbability = segmentConfig.TrapProbability;
            m_trapWallProbability = segmentConfig.TrapWallProbability;
            m_doorTrapProbability = segmentConfig.DoorTrapProbability;
            m_threeDoorVariantProb = segmentConfig.ThreeDoorSpecialProbability;
            m_lockedChestProb = segmentConfig.LockedChestProbability;
            m_enemyProbability = segmentConfig.EnemyProbability;
            m_enemyOnlyProbability = segmentConfig.EnemyOnlyProbablity;

            m_companionStairs = segmentConfig.CompanionStairs;
            m_eveliusStairs = segmentConfig.EveliusStairs;
            m_bigStairs = segmentConfig.BigStairs;

            // Lab exit and lab key keep their previous prefabs when this configuration lists none.
            if (segmentConfig.LabExits.Count > 0)
            {
                m_labExit = segmentConfig.LabExits[0].Element;
            }

            if (segmentConfig.LabKeys.Count > 0)
            {
                m_labKey = segmentConfig.LabKeys[0].Element;
            }

            return segmentConfig;
        }

        /// <summary>
        /// Builds the cave: a transit room followed by ClusterCount clusters of rooms, where
        /// cluster k holds RoomCount + k rooms. Inside a cluster, a random entrance room and exit
        /// room are joined through a shuffled main path of multi-door rooms. Dead ends hang off
        /// rooms with more than two doors, and the remaining free doors are paired at random. Each
        /// cluster's exit door links to the next cluster's entrance, and the last exit loads the
        /// village cave scene. The transform holding everything is returned.
        /// </summary>
        public Transform GenerateCave(CaveConfiguration config)
        {
            ReadSegmentConfig(config.CaveConfig);

            // Clears the used unique and semi-unique lists, so the cave can draw from the full
            // pools again.
            m_removedSemiUnique.Clear();
            m_removedRooms.Clear();

            // Every cluster starts with MinUniquePerCluster unique rooms, and the surplus of
            // TotalUniqueRooms is handed out one at a time to random clusters. For example, a
            // total of 5, a minimum of 1 and 3 clusters give each cluster 1 and then 2 extra to
            // random clusters. When the total is below the minimum times the count, no extra is
            // added.
            int[] uniquePerFloor = new int[config.ClusterCount];

            for (int i = 0; i < config.ClusterCount; i++)
            {
                uniquePerFloor[i] = config.MinUniquePerCluster;
            }

            for (int i = 0; i < config.TotalUniqueRooms - config.MinUniquePerCluster * config.ClusterCount; i++)
            {
                int index = Random.Range(0, config.ClusterCount);
                uniquePerFloor[index]++;
            }

            m_roomsParent = new GameObject(string.Format("CAVE", Array.Empty<object>())).transform;

            // Holds the previous cluster's exit door. It is reassigned at the end of every cluster
            // iteration and read only when k > 0.
            Door needsDeleting = new Door();

            // The transit room opens the cave. The first cluster's entrance is linked to its first
            // exit door, and it is registered as a start hub.
            Room entrance = Instantiate(WeightedElement<Room>.GetRandomElement(config.TransitRooms), m_roomsParent);
            entrance.SegmentType = SegmentManager.SegmentType.Cave;
            entrance.SegmentID = SegmentManager.Instance.FirstCaveID;

            for (int k = 0; k < config.ClusterCount; k++)
            {
                Transform cluster = new GameObject(string.Format($"Cluster {k}", Array.Empty<object>())).transform;
                cluster.SetParent(m_roomsParent);

                List<Room> rooms = new List<Room>();
                List<Room> multiDoorRooms = new List<Room>();
                List<Door> doors = new List<Door>();

                List<Door> deadEndDoors = new List<Door>();

                List<Room> deadEnds = new List<Room>();
                int unique = 0;

                for (int j = 0; j < config.RoomCount + k; j++)
                {
                    LevelElement element = null;
                    RoomType roomType = RoomType.Cave;

                    // Slot types are decided in priority order. Unique rooms come first until the
                    // cluster quota is met. Dead ends follow until enough single-door rooms exist.
                    // The last slot gets the exit element when the door count so far is even and a
                    // dead end otherwise. All other slots pass a null element and let GenerateRoom
                    // choose.
                    if (unique < uniquePerFloor[k])
                    {
                        unique++;
                        roomType = RoomType.CaveUnique;
                    }
                    else if (config.DeadEndPerCluster > deadEnds.Count)
                    {
                        element = WeightedElement<LevelElement>.GetRandomElement(m_deadEnd);
                    }
                    else if (j == config.RoomCount + k - 1)
                    {
                        element = doors.Count % 2 == 0 ? m_exit : WeightedElement<LevelElement>.GetRandomElement(m_deadEnd);
                    }

                    // Caves pass the segment's base difficulty and the cluster transform as
                    // parent. The slot number j is passed as the floor number.
                    Room newRoom = GenerateRoom(config.CaveConfig.BaseDifficuty, roomType, j, element, cluster);
                    newRoom.gameObject.name = $"Cave {j + 1}";
                    newRoom.SegmentType = SegmentManager.SegmentType.Cave;
                    newRoom.SegmentID = SegmentManager.Instance.FirstCaveID + k;
                    rooms.Add(newRoom);

                    // Any room that ended up with exactly one door counts as a dead end. Dead-end
                    // rooms therefore also come from unique rooms or random end elements, not only
                    // from the dead-end pool.
                    if (newRoom.GetComponentsInChildren<Door>().Length == 1)
                    {
                        deadEnds.Add(newRoom);
                        newRoom.gameObject.name = $"Dead End! Cave {j + 1}";
                        Door dead = newRoom.GetComponentsInChildren<Door>()[0];
                        deadEndDoors.Add(dead);
                    }

                    List<Door> newDoors = newRoom.GetComponentsInChildren<Door>().ToList();

                    // Rooms with more than one door can sit on the main path. Single-door rooms
                    // are only attached afterwards.
                    if (newDoors.Count > 1)
                    {
                        multiDoorRooms.Add(newRoom);
                    }

                    foreach (Door door in newDoors)
                    {
                        // Sets the door's back-reference to its room. The linking code below moves
                        // from a door to its room and back through this field.
                        door.Room = newRoom;
                        doors.Add(door);
                    }
                }

                // Entrance Door

                Door entranceDoor = UtilityFunctions.GetRandomElement(doors);

                // Retries until the entrance door belongs to a room with at least two doors, so
                // the path can continue from that room.
                while (entranceDoor.Room.GetComponentsInChildren<Door>().Length < 2)
                {
                    entranceDoor = UtilityFunctions.GetRandomElement(doors);
                }

                doors.Remove(entranceDoor);
                entranceDoor.Room.EntranceDoor = entranceDoor;
                entranceDoor.Room.gameObject.name = "Entrance Room";
                entranceDoor.gameObject.name = "Entrance Door";
                entranceDoor.Type = Door.DoorType.Entrance;

                // Exit Door

                Door exitDoor = UtilityFunctions.GetRandomElement(doors);

                // The exit door must also sit in a room with at least two doors, and that room
                // must differ from the entrance room.
                while (exitDoor.Room.GetComponentsInChildren<Door>().Length < 2 || entranceDoor.Room == exitDoor.Room)
                {
                    exitDoor = UtilityFunctions.GetRandomElement(doors);
                }

                doors.Remove(exitDoor);
                exitDoor.Room.gameObject.name = "Exit Room";
                exitDoor.gameObject.name = "Exit Door";
                exitDoor.Type = Door.DoorType.Exit;

                // Entrance and exit rooms are taken out of the path list because the path starts
                // and ends in them explicitly.
                multiDoorRooms.Remove(entranceDoor.Room);
                multiDoorRooms.Remove(exitDoor.Room);

                // Only the last cluster's exit leaves the cave; it loads the village cave scene.
                if (k == config.ClusterCount - 1)
                {
                    exitDoor.LoadSceneName = VillageManager.LoadScene.VillageCave;
                }

                // Each later cluster's entrance is linked to the previous cluster's exit door, so
                // the clusters form one chain. That entrance room becomes the segment's start
                // room.
                if (k > 0)
                {
                    ConnectDoors(needsDeleting, needsDeleting.Room, entranceDoor, entranceDoor.Room);
                    points.Add(new Points(needsDeleting.gameObject, entranceDoor.gameObject));
                    SegmentManager.Instance.SegmentList[SegmentManager.Instance.FirstCaveID + k].StartRoom = entranceDoor.Room;
                }
                else
                {
                    // The first cluster hangs off the transit room's first exit door. The transit
                    // room becomes the start room and a start hub, and it is hidden like every
                    // other room.
                    ConnectDoors(entrance.ExitDoors[0], entrance, entranceDoor, entranceDoor.Room);
                    SegmentManager.Instance.SegmentList[SegmentManager.Instance.FirstCaveID + k].StartRoom = entrance;
                    GameManager.Instance.AllStartHubs.Add(entrance);
                    entrance.gameObject.SetActive(false);
                }

                SegmentManager.Instance.SegmentList[SegmentManager.Instance.FirstCaveID + k].ExitRoom = exitDoor.Room;
                SegmentManager.Instance.SegmentList[SegmentManager.Instance.FirstCaveID + k].Created = true;

                needsDeleting = exitDoor;

                //Random Door Connections beginning

                Door save = null;
                Door one;
                List<Door> two = new List<Door>();
                Room currentRoom = entranceDoor.Room;

                System.Random rand = new System.Random();

                // Shuffles the multi-door rooms by sorting them on random keys, which fixes a
                // random visiting order for the main path.
                multiDoorRooms = multiDoorRooms.OrderBy(x => rand.Next()).ToList();

                // Builds the main path one link at a time. Each link joins a free door of the
                // current room to a free door of the next shuffled room, and that room then
                // becomes current. For example, with entrance E and shuffled rooms B and C, the
                // loop links E to B and B to C, and the code after the loop links C to the exit
                // room.
                for (int l = 0; l < multiDoorRooms.Count; l++)
                {
                    List<Door> current = currentRoom.GetComponentsInChildren<Door>().ToList();

                    current.Remove(entranceDoor);
                    current.Remove(exitDoor);
                    // Entrance and exit doors are excluded, and only doors whose TargetDoor is
                    // still empty are eligible.
                    one = UtilityFunctions.GetRandomElement(current.Where(x => x.TargetDoor == null).ToList());

                    currentRoom = multiDoorRooms[l];

                    List<Door> two2 = currentRoom.GetComponentsInChildren<Door>().ToList();

                    two2.Remove(entranceDoor);
                    two2.Remove(exitDoor);
                    save = UtilityFunctions.GetRandomElement(two2.Where(x => x.TargetDoor == null).ToList());
                    doors.Remove(one);
                    doors.Remove(save);
                    ConnectDoors(one, one.Room, save, save.Room);
                    mainPoints.Add(new Points(one.gameObject, save.gameObject));
                }

                // Closes the main path by linking the last path room to a free door of the exit
                // room.
                List<Door> final2 = currentRoom.GetComponentsInChildren<Door>().ToList();

                final2.Remove(entranceDoor);
                final2.Remove(exitDoor);
                one = UtilityFunctions.GetRandomElement(final2.Where(x => x.TargetDoor == null).ToList());

                currentRoom = exitDoor.Room;

                List<Door> fourr = currentRoom.GetComponentsInChildren<Door>().ToList();

                fourr.Remove(entranceDoor);
                fourr.Remove(exitDoor);
                save = UtilityFunctions.GetRandomElement(fourr.Where(x => x.TargetDoor == null).ToList());

                doors.Remove(one);
                doors.Remove(save);

                ConnectDoors(one, one.Room, save, save.Room);
                mainPoints.Add(new Points(one.gameObject, save.gameObject));

                // Keeps only doors that are still unlinked, so the dead-end pass and the pairing
                // pass cannot reuse a linked door.
                doors = doors.Where(x => x.TargetDoor == null).ToList();

                // Attaches each dead end to a random free door whose room has more than two doors,
                // so the main path keeps its through-doors. The pass stops as soon as no such room
                // is left.
                foreach (Door deadEnd in deadEndDoors)
                {
                    save = deadEnd;

                    if (!doors.Any(x => x.Room.GetComponentsInChildren<Door>().Length > 2))
                    {
                        break;
                    }

                    one = UtilityFunctions.GetRandomElement(doors);

                    while (one.Room.GetComponentsInChildren<Door>().Length <= 2)
                    {
                        one = UtilityFunctions.GetRandomElement(doors);
                    }

                    ConnectDoors(one, one.Room, save, save.Room);
                    points.Add(new Points(one.gameObject, save.gameObject));
                    doors.Remove(one);
                    doors.Remove(save);
                }

                // Pairs the remaining free doors at random, avoiding two doors of the same room
                // while more than one door is left. With an odd count, one door stays unlinked.
                doors = doors.Where(x => x.TargetDoor == null).ToList();

                while (doors.Count > 1)
                {
                    one = UtilityFunctions.GetRandomElement(doors);
                    doors.Remove(one);
                    save = UtilityFunctions.GetRandomElement(doors);

                    while (doors.Count > 1 && one.Room == save.Room)
                    {
                        save = UtilityFunctions.GetRandomElement(doors);
                    }

                    doors.Remove(save);

                    ConnectDoors(one, one.Room, save, save.Room);
                    points.Add(new Points(one.gameObject, save.gameObject));
                }

                foreach (Room seg in rooms)
                {
                    // Every cave room gets the dirt floor type and starts hidden.
                    seg.FloorType = FloorTypes.Dirt;
                    seg.gameObject.SetActive(false);
                }

                // The next cluster starts 30 units lower at x = 0, on top of the drop that
                // SetRoomPosition applies per room.
                m_roomOffsetPosition.x = 0f;
                m_roomOffsetPosition += Vector3.up * (-30);
            }

            return m_roomsParent;
        }

        /// <summary>
        /// Pairs of linked door GameObjects. mainPoints holds the main path links. points holds
        /// links between clusters, dead-end links and random leftover pairings.
        /// </summary>
        List<Points> mainPoints = new List<Points>();
        List<Points> points = new List<Points>();

        /// <summary>
        /// Plain pair of GameObjects recording the two ends of one door link.
        /// </summary>
        struct Points
        {
            private GameObject a;

            private GameObject b;

            public Points(GameObject setA, GameObject setB)
            {
                a = setA;
                b = setB;
            }

            public GameObject B { get => b; set => b = value; }
            public GameObject A { get => a; set => a = value; }
        }

        /// <summary>
        /// Generates one dungeon segment. It reads the configuration, seeds both GameManager and
        /// Random with the given seed, and decides how many unique rooms to use. It then reserves
        /// slots in SetRoomIndices and builds every floor with its difficulty. Lists of rooms and
        /// exit doors and the per-segment removal list start empty. The parent transform of all
        /// rooms is returned.
        /// </summary>
        public Transform GenerateSegmentFromConfig(SegmentConfiguration segmentConfig, int seed)
        {
            m_tempConfig = ReadSegmentConfig(segmentConfig);

            m_floorNameIndex++;

            m_exitDoor = new List<Door>();
            m_rooms = new List<Room>();

            m_removedInSegment = new List<WeightedElement<LevelElement>>();

            GameManager.Instance.Seed = seed;
            // Every Random call after this line follows the given seed, so the same seed and the
            // same configuration replay the same sequence of choices.
            Random.InitState(seed);
            // Draws the unique count inclusively from UniqueRoomRange (the int Range upper end is
            // exclusive, hence y + 1) and caps it by the pool entries not used yet. For example,
            // range (1, 3), 4 unique and 2 semi-unique with 1 used gives min(roll of 1 to 3, 5).
            m_uniqueRoomCount = Mathf.Min(Random.Range(segmentConfig.UniqueRoomRange.x, segmentConfig.UniqueRoomRange.y+1), segmentConfig.UniqueRooms.Count + segmentConfig.SemiUniqueRooms.Count - m_removedRooms.Count-m_removedSemiUnique.Count);

            m_roomsParent = new GameObject(string.Format(string.Format("Segment {0} Rooms", segmentConfig.Segment), Array.Empty<object>())).transform;

            // Slots must be reserved before any floor is built, because GenerateFloor reads every
            // index list that this fills.
            SetRoomIndices();

            for (int floorNumber = 0; floorNumber < m_floorCount; floorNumber++)
            {
                float difficulty = m_baseDifficulty + floorNumber * m_difficultyIncrement;
                // The first segment is the one with CurrentlyCreating equal to 1. For that
                // segment, GenerateFloor builds floor 0 from the top-of-tower configuration.
                GenerateFloor(floorNumber, difficulty, SegmentManager.Instance.CurrentlyCreating == 1 ? true : false);
            }

            if (m_deactivateRoomsOnStart)
            {
                for (int i = 0; i < m_rooms.Count; i++)
                {
                    m_rooms[i].gameObject.SetActive(false);
                }
            }
            Debug.Log("All rooms generated");

            return m_roomsParent;
        }

        /// <summary>
        /// Assigns roles to slot indices 0 to floorCount*3-1, where each group of three is one
        /// floor's hub doors. Roles are drawn from the pool of free slots, so a slot gets at most
        /// one exclusive role. The order is fixed: exits, balcony, endgame spawn, companions, fake
        /// door, unique rooms, then locked chest. Only floors 0 to floorCount-2 may hold a
        /// companion hub, because the last floor builds no hub after it.
        /// </summary>
        private void SetRoomIndices()
        {
            m_roomCount = m_floorCount * 3;

            m_uniqueIndices = new List<int>();
            m_exitIndices = new List<int>();
            m_companionRoomIndices = new List<int>();
            m_companionHUBIndices = new List<int>();
            m_companionIndex = 0;
            m_cauldronIndex = -1;
            m_endgameSpawnIndex = -1;
            m_balconyIndex = -1;
            m_fakeDoorIndex = -1;
            m_fakeHUBIndex = -1;
            m_lockedChestIndex = -1;
            m_chestKeyIndex = -1;

            List<int> save = new List<int>();
            List<int> floorSave = new List<int>();

            for (int i = 0; i < m_roomCount; i++)
            {
                save.Add(i);
            }

            for (int i = 0; i < m_floorCount - 1; i++)
            {
                floorSave.Add(i);
            }

            //One-Way Door Set

            for (int i = 0; i < m_roomCount; i += 3)
            {
                int ran = Random.Range(i, i + 3);
                m_exitIndices.Add(ran);

                save.Remove(ran);
            }

            // Random.Range(save.Count - 1, save.Count) yields save.Count - 1. The balcony entrance
            // therefore takes the highest free slot, which lies on the last floor.
            if (SegmentManager.Instance.CurrentlyCreating == SegmentManager.Instance.BalconyEntranceID)
            {
                int lastRan = save[Random.Range(save.Count - 1, save.Count)];

                while (!save.Contains(lastRan))
                {
                    lastRan = save[Random.Range(save.Count - 1, save.Count)];
                }

                m_balconyIndex = lastRan;
                save.Remove(lastRan);
            }
            else if (SegmentManager.Instance.CurrentlyCreating == SegmentManager.Instance.BalconyEntranceID + 2 && SegmentManager.Instance.BalconyEntranceID != -1)
            {
                int lastRan = Random.Range(0, 3);

                while (!save.Contains(lastRan))
                {
                    lastRan = Random.Range(0, 3);
                }

                m_balconyIndex = lastRan;
                save.Remove(lastRan);
            }

            // In endgame mode, one slot from the second free entry onward is marked for the
            // endgame spawn. It stays in the pool, so the unique picks below skip it explicitly.
            if (GameManager.Instance.Player.Stats.EndgameMode)
            {
                int lastRan = save[Random.Range(1, save.Count)];
                m_endgameSpawnIndex = lastRan;
            }

            // Each companion of this segment either takes a whole floor as a companion hub, if the
            // HUB chance succeeds and floors remain, or takes a free room slot.
            if (m_companionSettings.SegmentCharacters.TryGetValue(m_currentSegment, out List<LocaDatabase.Characters> companions))
            {
                foreach (LocaDatabase.Characters companion in companions)
                {
                    if (UtilityFunctions.RollChance(m_companionSettings.HUBChance) && floorSave.Count > 0)
                    {
                        int index = floorSave[Random.Range(0, floorSave.Count)];
                        m_companionHUBIndices.Add(index);
                        DebugX.Log($"{index}", DebugX.Team.All);
                        floorSave.Remove(index);
                    }
                    else
                    {
                        int index = save[Random.Range(0, save.Count)];
                        m_companionRoomIndices.Add(index);
                        save.Remove(index);
                    }
                }
            }
            else
            {
                DebugX.LogWarning("COMPANION SETTINGS BROKEN");
            }


            // The fake door is placed outside the first floor. m_fakeHUBIndex is the door position
            // within that floor; for example, slot 7 lies on floor 2 at door 7 % 3 = 1.
            if (save.Any(x => x > 2) && UtilityFunctions.RollChance(m_threeDoorVariantProb) && m_threeDoorVariants.Count > 0)
            {
                int index = save[Random.Range(0, save.Count)];

                while (index <= 2)
                {
                    index = save[Random.Range(0, save.Count)];
                }

                m_fakeDoorIndex = index;
                m_fakeHUBIndex = index % 3;

                save.Remove(index);
            }

            // Caps unique rooms by the free slots outside the first floor, and one more unique
            // slot is given up when an endgame spawn exists.
            m_uniqueRoomCount = Mathf.Min(m_uniqueRoomCount, save.Count(x => x > 2));

            if (m_endgameSpawnIndex != -1)
            {
                m_uniqueRoomCount--;
            }

            for (int i = 0; i < m_uniqueRoomCount; i++)
            {
                int index = save[Random.Range(0, save.Count)];

                // Rerolls while the slot is the endgame slot or, unless m_uniqueInTop is set, lies
                // on the first floor.
                while (index == m_endgameSpawnIndex || !m_uniqueInTop && index <= 2)
                {
                    index = save[Random.Range(0, save.Count)];
                }

                m_uniqueIndices.Add(index);
                save.Remove(index);
            }

            // Locked Chest & Key

            if (save.Any(x => x > 2) && UtilityFunctions.RollChance(m_lockedChestProb))
            {
                int lockedChestIndex = save[Random.Range(0, save.Count)];

                while (lockedChestIndex <= 2)
                {
                    lockedChestIndex = save[Random.Range(0, save.Count)];
                }

                List<int> otherIndices = GetOtherIndices(lockedChestIndex).Where(x => !m_uniqueIndices.Contains(x)).ToList();

                if (otherIndices.Count == 0)
                {
                    return;
                }

                m_lockedChestIndex = lockedChestIndex;
                m_chestKeyIndex = UtilityFunctions.GetRandomElement(otherIndices);

                // The chest prefab is chosen here, and the key prefab is taken from that chest's
                // own KeyElements.
                m_lockedChestElement = WeightedElement<LevelElement>.GetRandomElement(m_lockedChests);
                m_keyElement = WeightedElement<LevelElement>.GetRandomElement(m_lockedChestElement.KeyElements);
            }

            // Lists the other slots of the same floor group. index / 3 * 3 truncates to the group
            // start, so 7 gives 6 and the candidates 6 and 8, minus the fake door slot.
            List<int> GetOtherIndices(int index)
            {
                int hubIndex = index / 3 * 3;
                List<int> indices = new List<int>();

                for (int i = hubIndex; i < hubIndex + 3; i++)
                {
                    if (i != index && i != m_fakeDoorIndex)
                    {
                        indices.Add(i);
                    }
                }

                return indices;
            }
        }

        /// <summary>
        /// Builds one floor. On floor 0 it first creates or instantiates the hub. It then builds
        /// one room per hub door, counting trap fake doors too. An extra last iteration builds the
        /// next floor's hub, parented under the next floor object; the last floor skips it. Each
        /// room's type comes from the slot lists that SetRoomIndices filled.
        /// </summary>
        public void GenerateFloor(int floorNumber, float difficulty, bool firstSegment)
        {
            // Floor GameObjects are created by SegmentManager. This reparents the current one
            // under the segment's rooms parent and renames it.
            GameObject floor = SegmentManager.Instance.FloorDict[m_floorNameIndex];
            floor.transform.SetParent(m_roomsParent);
            floor.name = $"Floor_0{m_floorNameIndex}";
            SegmentManager.Instance.FloorDict[m_floorNameIndex] = floor;

            // ReadSegmentConfig can replace m_floorHUB with a random hub prefab, so the live hub
            // is saved first. It is restored after a normal configuration read. The first floor of
            // the first segment reads the top-of-tower configuration instead and keeps that
            // configuration's hub choice.
            m_floorHubTemp = m_floorHUB;

            if (floorNumber == 0 & firstSegment) {
                ReadSegmentConfig(SegmentManager.Instance.TopOfTowerConfig);
            } else
            {
                ReadSegmentConfig(m_tempConfig);
                m_floorHUB = m_floorHubTemp;
            }

            m_roomNameIndex = 0;

            m_removedOnFloor = new List<WeightedElement<LevelElement>>();

            // Floor 0 needs a hub of its own. An instantiated hub prefab exposes all its doors as
            // exits. A generated hub drops its first door from the exits, since that is its own
            // entrance.
            if (floorNumber == 0)
            {
                if (m_floorHUB != null)
                {
                    m_floorHUB = Instantiate(m_floorHUB, floor.transform);

                    m_doors = m_floorHUB.GetComponentsInChildren<Door>();
                    m_floorHUB.ExitDoors = m_doors.ToList();
                    foreach (Door door in m_doors)
                    {
                        door.GetLayer();
                    }
                }
                else
                {
                    m_floorHUB = GenerateRoom(difficulty, RoomType.HUB, floorNumber);
                    m_doors = m_floorHUB.GetComponentsInChildren<Door>();
                    m_floorHUB.ExitDoors = m_doors.ToList();
                    m_floorHUB.ExitDoors.RemoveAt(0);
                }

                GameManager.Instance.AllStartHubs.Add(m_floorHUB);
                GameManager.Instance.SegmentStartHub = m_floorHUB;
                m_currentRoom = m_floorHUB;

                // From the second segment on, the floor-0 hub is placed below the rows already
                // built, at GameManager's x. The cursor is then reset and dropped a further 30
                // units, and the hub starts hidden.
                if (!firstSegment)
                {
                    m_roomOffsetPosition.y -= m_roomVerticalOffsetHeight + 8f + 4f;
                    m_roomOffsetPosition.x = GameManager.Instance.transform.position.x;
                    m_floorHUB.transform.position = m_roomOffsetPosition;
                    m_roomOffsetPosition.x = 0f;
                    m_roomOffsetPosition += Vector3.up * (-30);
                    m_floorHUB.gameObject.SetActive(false);
                }

                m_floorHUB.SegmentType = SegmentManager.SegmentType.Dungeon;
                // CurrentlyCreating + 1 < 2 holds only for segment 0, which gets floor type 1;
                // every later segment gets 2.
                m_floorHUB.FloorType = (FloorTypes)(SegmentManager.Instance.CurrentlyCreating + 1 < 2 ? 1 : 2);
                m_floorHUB.SegmentID = SegmentManager.Instance.CurrentlyCreating;
                m_floorHUB.FloorID = m_floorNameIndex;
                m_floorHUB.TowerSegment = m_currentSegment;
                m_floorHUB.PostProcessing = GetPostProcessing(m_currentSegment);
                SegmentManager.Instance.SegmentList[SegmentManager.Instance.CurrentlyCreating].StartRoom = m_floorHUB;
            }

            // Counts active doors plus trap fake doors. With a fake door, the variant's
            // TrapFakeDoor keeps the count at three even though the hidden original door is
            // missing from m_doors.
            int floorDoors = m_doors.Length + m_floorHUB.GetComponentsInChildren<TrapFakeDoor>().Length;

            for (int roomIndex = 0; roomIndex <= floorDoors; roomIndex++)
            {
                // The final iteration builds the next floor's hub, and the last floor of the
                // segment has none.
                if (floorNumber == m_floorCount - 1 && roomIndex == floorDoors)
                {
                    break;
                }

                // The hub iteration does not recompute the slot, so m_roomIndex keeps the last
                // door's value for it.
                if (roomIndex != floorDoors)
                {
                    m_roomIndex = roomIndex + floorNumber * 3;
                }

                RoomType roomType = RoomType.None;
                // Type priority per slot. The hub iteration gets HUB. An exit slot becomes
                // SegmentEnd on the last floor and Exit elsewhere. Then come Companion and a
                // balcony slot (an entrance in the balcony entrance segment, an exit otherwise).
                // The fake door slot gets no type bits. Then come Cauldron and Unique. Any
                // remaining slot is EnemyOnly when a 0 to 100 roll falls below
                // m_enemyOnlyProbability, and Regular otherwise.
                roomType |= roomIndex == floorDoors ? RoomType.HUB : m_exitIndices.Contains(m_roomIndex) ? floorNumber == m_floorCount - 1 ? RoomType.SegmentEnd : RoomType.Exit : m_companionRoomIndices.Contains(m_roomIndex) ? RoomType.Companion : m_balconyIndex == m_roomIndex ? SegmentManager.Instance.CurrentlyCreating == SegmentManager.Instance.BalconyEntranceID ? RoomType.BalconyEntrance : RoomType.BalconyExit : m_fakeDoorIndex == m_roomIndex ? 0 : m_cauldronIndex == m_roomIndex ? RoomType.Cauldron : m_uniqueIndices.Contains(m_roomIndex) ? RoomType.Unique : Random.Range(0, 101) < m_enemyOnlyProbability ? RoomType.EnemyOnly : RoomType.Regular;

                // Floors chosen as companion hubs mark the hub built for them.
                if (roomIndex == floorDoors && m_companionHUBIndices.Contains(floorNumber))
                {
                    roomType |= RoomType.CompanionHUB;
                }

                if (m_endgameSpawnIndex == m_roomIndex && roomIndex != floorDoors)
                {
                    roomType |= RoomType.EndGameSpawn;
                }

                if (m_lockedChestIndex == m_roomIndex)
                {
                    roomType |= RoomType.LockedChest;
                }

                if (m_chestKeyIndex == m_roomIndex)
                {
                    roomType |= RoomType.ChestKey;
                }

                // Counts every iteration, including the skipped fake door slot, so HandleDoors can
                // map this value back to the matching hub door.
                m_roomNameIndex++;

                // The fake door slot gets no room of its own. The hub iteration always builds, and
                // its room goes under the next floor object.
                if (m_roomIndex != m_fakeDoorIndex || roomType.HasFlag(RoomType.HUB))
                {                   
                    GenerateRoom(difficulty, roomType, floorNumber, parent: roomType.HasFlag(RoomType.HUB) ? SegmentManager.Instance.FloorDict[m_floorNameIndex+1].transform : floor.transform);
                }
            }
        }

        /// <summary>
        /// Builds one room and returns it. A Unique request may hand off entirely to a prefab room
        /// through GetUniqueRoom. Otherwise the room prefab is instantiated, an end element is
        /// chosen by room type, and the entrance and start wall are placed. Elements are then added
        /// from a filtered weighted pool until the target count or the difficulty budget is
        /// reached. After that come the end element, end wall, doors, bounds, background shapes and
        /// position. forceEndElement overrides the end element chosen by type.
        /// </summary>
        public Room GenerateRoom(float roomDifficulty, RoomType roomType, int floorNumber, LevelElement forceEndElement = null, Transform parent = null, bool forceSemiUnique = false, float overrideRoomHeight = -1f)
        {
            m_onUpperLevel = true;
            m_afterObstacle = false;

            // int.MaxValue means no fixed count: an ordinary room stops through the difficulty
            // check at the end of each step.
            ElementCount = int.MaxValue;
            m_nameSuffix = string.Empty;
            bool isSemiUnique = false;
            SemiUniqueConfig semiUnique = null;

            // Builds one weighted index list over both pools: indices 0 to u-1 are premade unique
            // rooms and u to sum-1 are semi-unique configurations. For example, two unique rooms
            // of weight 1 and one semi-unique of weight 2 give a premade room half of the time,
            // unless forceSemiUnique is set.
            if (roomType.HasFlag(RoomType.Unique))
            {
                List<WeightedElement<int>> uniquenessValues = new List<WeightedElement<int>>();
                int uniqueCount = m_uniqueRooms.Count;
                int sum = m_uniqueRooms.Count + m_semiUniqueRooms.Count;

                for (int i = 0; i < uniqueCount; i++)
                {
                    uniquenessValues.Add(new WeightedElement<int>(i, m_uniqueRooms[i].Weight));
                }

                for (int i = uniqueCount; i < sum; i++)
                {
                    uniquenessValues.Add(new WeightedElement<int>(i, m_semiUniqueRooms[i-uniqueCount].Weight));
                }

                if (WeightedElement<int>.GetRandomElement(uniquenessValues) < uniqueCount && !forceSemiUnique)
                {
                    return GetUniqueRoom(roomType, parent == null ? m_roomsParent : parent);
                }

                isSemiUnique = true;

                // The semi-unique configuration is drawn again from its own weights, independently
                // of the index just rolled.
                WeightedElement<SemiUniqueConfig> choice = WeightedElement<SemiUniqueConfig>.GetRandomWeightedElement(m_semiUniqueRooms);

                if (!m_testSingularLabRoom)
                {
                    m_removedSemiUnique.Add(choice);
                }

                semiUnique = choice.Element;
                // Difficulty is drawn between DifficultyRange.x and DifficultyRange.y + 1 and
                // scaled by the segment multiplier unless IgnoreMultiplier is set. For example, x
                // = 4, y = 6 and a multiplier of 1.5 give at least 6 and at most 10.5.
                roomDifficulty = UnityEngine.Random.Range(semiUnique.DifficultyRange.x, semiUnique.DifficultyRange.y+1) * (semiUnique.IgnoreMultiplier ? 1f : m_semiDifficultyMultiplier);

                m_nameSuffix = semiUnique.RoomName;

                if (!m_testSingularLabRoom)
                {
                    m_semiUniqueRooms = WeightedElement<SemiUniqueConfig>.RemoveFromList(m_semiUniqueRooms, m_removedSemiUnique);
                }
            }

            // Clears the rule snapshot, so the first step of this room evaluates every rule again.
            ResetAllowedElementsListCache();
            InitializeCurrentRoom(roomType, parent);

            SetRoomName();

            bool mainFloor = false, hasIndoors = false, hasTrapped = false;
            // addExitDifference is the step at which an EndGameSpawn element is forced.
            // doorSetCount, finalIndex, halfwayRoomIndex and patternIndex are the fixed hub step
            // positions; -1 means unused. difficulty accumulates the element difficulties placed
            // so far.
            int addExitDifference = -1, difficulty = 0, hubCount = 0, doorSetCount = 0, finalIndex = -1, patternIndex = -1, halfwayRoomIndex = -1;
            int pattern = -1, patternLength = -1;

            int flexibleChance = m_flexibleProbability;
            float trapChance = m_trapProbability, trapWallChance = m_trapWallProbability, doorTrapChance = m_doorTrapProbability, enemyChance = m_enemyProbability;

            LevelElement endElement = null, wallElement = null;

            GameObject hubClue = null;

            DecorationLibrary decorationLibrary = null;

            HUBArchitecture architecture = HUBArchitecture.AED;

            // Each room picks a random facing. Elements whose ElementDirection opposes it are
            // filtered out while the room is built.
            Direction = Random.value > 0.5f ? ElementDirection.Right : ElementDirection.Left;
            m_prevDirection = Direction;

            // A semi-unique room may forbid decoration, bring its own library and decoration
            // chance, or fall back to the segment library.
            if (semiUnique != null)
            {
                if(!semiUnique.AllowDecoration)
                {
                    decorationLibrary = null;
                }
                else if(semiUnique.DecorationLibrary != null)
                {
                    decorationLibrary = semiUnique.DecorationLibrary;
                    flexibleChance = semiUnique.DecorationChance;
                }
                else
                {
                    decorationLibrary = m_decorationLibrary;
                }
            }
            else
            {
                decorationLibrary = m_decorationLibrary;
            }

            if (decorationLibrary != null)
            {
                // Pattern decoration and the comfy (indoor) style are both rolled against 0 to 100
                // and also need the library's permission. The pattern and its length come from the
                // library.
                bool hasPattern = Random.Range(0, 101) < m_patternProbability && decorationLibrary.AllowPattern;
                hasIndoors = Random.Range(0, 101) < m_comfyProbability && decorationLibrary.AllowComfy;

                if (hasPattern)
                {
                    pattern = decorationLibrary.GetRandomPattern(hasIndoors);
                    patternLength = decorationLibrary.GetPatternLength(pattern, hasIndoors);
                }
            }

            // Companion and end element pools minus elements already used up overall, in this
            // segment, and (for end elements) on this floor.
            List<WeightedElement<LevelElement>> m_usableCompanionElements = WeightedElement<LevelElement>.RemoveFromList(m_companionElements, m_removedCompletely);
            m_usableCompanionElements = WeightedElement<LevelElement>.RemoveFromList(m_usableCompanionElements, m_removedInSegment);

            List<WeightedElement<LevelElement>> m_usableEndElements = WeightedElement<LevelElement>.RemoveFromList(m_endElements, m_removedCompletely);
            m_usableEndElements = WeightedElement<LevelElement>.RemoveFromList(m_usableEndElements, m_removedInSegment);
            m_usableEndElements = WeightedElement<LevelElement>.RemoveFromList(m_usableEndElements, m_removedOnFloor);

            // A trapped exit is rolled first. It falls back to the plain exit when every trapped
            // exit element has been used up.
            bool trappedExit = UtilityFunctions.RollChance((int)doorTrapChance);
            List<WeightedElement<LevelElement>> m_usableTrapExitElements = new List<WeightedElement<LevelElement>>();

            if (trappedExit)
            {
                m_usableTrapExitElements = WeightedElement<LevelElement>.RemoveFromList(m_trapExitElements, m_removedCompletely);
                m_usableTrapExitElements = WeightedElement<LevelElement>.RemoveFromList(m_usableTrapExitElements, m_removedInSegment);
                m_usableTrapExitElements = WeightedElement<LevelElement>.RemoveFromList(m_usableTrapExitElements, m_removedOnFloor);

                if (m_usableTrapExitElements.Count <= 0)
                {
                    trappedExit = false;
                }
            }

            // Hubs get a random architecture. None is rerolled, so the result is always AED, EAD
            // or EDA.
            if (roomType.HasFlag(RoomType.HUB))
            {
                architecture = UtilityFunctions.RandomEnumValue<HUBArchitecture>();

                while (architecture == HUBArchitecture.None)
                {
                    architecture = UtilityFunctions.RandomEnumValue<HUBArchitecture>();
                }
            }

            // End element by type, in priority order. A hub gets an automaton end platform with
            // EDA and the three-door element otherwise. Then come the balcony entrance or exit,
            // the cauldron and a companion element. A segment end uses the plain exit in the
            // demo's final dungeon configuration and the segment end otherwise. An exit uses a
            // trapped exit or the plain exit. Then come the semi-unique end elements and the
            // locked chest. Any other room draws from the usable end elements.
            WeightedElement<LevelElement> weightedEndElement = roomType.HasFlag(RoomType.HUB) ? architecture == HUBArchitecture.EDA ? WeightedElement<LevelElement>.GetRandomWeightedElement(m_automatenPlatformsEnd) : new WeightedElement<LevelElement>(m_threeDoors, 1f) : roomType.HasFlag(RoomType.BalconyEntrance) ? new WeightedElement<LevelElement>(m_balconyEntrance, 1f) : roomType.HasFlag(RoomType.BalconyExit) ? new WeightedElement<LevelElement>(m_balconyExit, 1f) : roomType.HasFlag(RoomType.Cauldron) ? new WeightedElement<LevelElement>(m_cauldron, 1f) : roomType.HasFlag(RoomType.Companion) ? WeightedElement<LevelElement>.GetRandomWeightedElement(m_usableCompanionElements) : roomType.HasFlag(RoomType.SegmentEnd) ? GameManager.Instance.IsDemo && SegmentManager.Instance.CurrentlyCreating == SegmentManager.Instance.DungeonConfigCount ? new WeightedElement<LevelElement>(m_exit, 1f) : new WeightedElement<LevelElement>(m_segmentEnd, 1f) : roomType.HasFlag(RoomType.Exit) ? trappedExit ? WeightedElement<LevelElement>.GetRandomWeightedElement(m_usableTrapExitElements) : new WeightedElement<LevelElement>(m_exit, 1f) : isSemiUnique ? WeightedElement<LevelElement>.GetRandomWeightedElement(semiUnique.EndElements) : roomType.HasFlag(RoomType.LockedChest) ? new WeightedElement<LevelElement>(m_lockedChestElement, 1f) : WeightedElement<LevelElement>.GetRandomWeightedElement(m_usableEndElements);

            if (forceEndElement != null)
            {
                weightedEndElement = new WeightedElement<LevelElement>(forceEndElement, 1f);
            }
            // The end element is instantiated now but placed last. doorElement defaults to it and
            // is replaced by the three-door centre element in EDA hubs.
            endElement = Instantiate(weightedEndElement.Element, m_currentRoom.LevelElementParent);
            LevelElement doorElement = endElement;

            // Records the end element in every removal list its uniqueness flags name, so later
            // rooms cannot draw it again within that scope.
            if (endElement.SpecialElement.HasFlag(SpecialElement.Unique))
            {
                m_removedCompletely.Add(weightedEndElement);
            }

            if (endElement.SpecialElement.HasFlag(SpecialElement.UniqueInSegment))
            {
                m_removedInSegment.Add(weightedEndElement);
            }

            if (endElement.SpecialElement.HasFlag(SpecialElement.UniqueOnFloor))
            {
                m_removedOnFloor.Add(weightedEndElement);
            }

            // A companion room spawns its captive companion at the end element's spawn spot and
            // stores its hub clue. The first TriggerOnce lever frees the companion 0.8 seconds
            // after it fires. The index advances even without a spawn spot, so the next companion
            // room takes the next character.
            if (roomType.HasFlag(RoomType.Companion) && !roomType.HasFlag(RoomType.HUB))
            {
                if (m_companionSettings.SegmentCharacters.TryGetValue(m_currentSegment, out List<LocaDatabase.Characters> companions))
                {
                    if (UtilityFunctions.TryGetComponentInChildren<CompanionSpawnSpot>(endElement.gameObject, out CompanionSpawnSpot spawn))
                    {
                        spawn.Companion = m_companionSettings.GetCharacter(companions[m_companionIndex]);

                        Character comp = spawn.SpawnCompanion(true);
                        LayerManager.MoveToLayer(comp.gameObject, LayerManager.GetOwnLayerWithPosition(comp.gameObject));
                        hubClue = comp.Stats.HubClue;

                        endElement.gameObject.GetComponentsInChildren<Lever>().First(x => x.TriggerOnce).m_triggerTrueEvent.AddListener(() => { StartCoroutine(UtilityFunctions.Wait(0.8f, () => { (comp as NPC).SetCaptive(false); })); });
                    }
                }

                m_companionIndex++;
            }

            // A hub's element count is drawn from the level element range, for example 5 to 19
            // with min 5 and max 20. A cauldron room's count comes from the cauldron range, for
            // example 3 or 4 with min 3 and max 5.
            if (roomType.HasFlag(RoomType.HUB))
            {
                ElementCount = Random.Range(m_minLevelElements, m_maxLevelElements);
            }

            if (roomType.HasFlag(RoomType.Cauldron))
            {
                ElementCount = Random.Range(m_minCauldronElements, m_maxCauldronElements);
            }

            if (roomType.HasFlag(RoomType.HUB))
            {
                // Fixes where the hub's special elements go. AED puts an automaton platform at
                // step 1, stairs at step 3 and the big stairs at step 4. EAD puts stairs at step
                // 2, big stairs at step 3 and an automaton at step 4. EDA puts stairs at step 2
                // and big stairs at step 3, and places the three-door centre at step 5 as the door
                // element. For AED and EAD the end element carries the doors, so its fake door is
                // swapped first.
                switch (architecture)
                {
                    case HUBArchitecture.AED:
                        HandleDoorController(endElement);
                        doorSetCount = 1;
                        finalIndex = 3;
                        halfwayRoomIndex = -1;
                        m_doors = endElement.GetComponentsInChildren<Door>();
                        break;
                    case HUBArchitecture.EAD:
                        HandleDoorController(endElement);
                        doorSetCount = 4;
                        finalIndex = 2;
                        halfwayRoomIndex = -1;
                        m_doors = endElement.GetComponentsInChildren<Door>();
                        break;
                    case HUBArchitecture.EDA:
                        doorSetCount = -1;
                        finalIndex = 2;
                        halfwayRoomIndex = 5;
                        break;
                }

                // Step 0 of a hub is always a gate element. Hubs get no traps or enemies.
                patternIndex = 0;
                enemyChance = 0;
                trapChance = 0;
                trapWallChance = 0;
                doorTrapChance = 0;

                // Random step in 1 to ElementCount-4 at which an EndGameSpawn element is forced.
                addExitDifference = UnityEngine.Random.Range(1, ElementCount - 3);
            }

            // Colouring reads m_doors[m_roomNameIndex - 1], the hub door that leads to this room,
            // and only when that index exists.
            if (roomType.HasFlag(RoomType.Exit) || roomType.HasFlag(RoomType.SegmentEnd))
            {
                if (m_tintCorrectDoor && m_doors.Length > m_roomNameIndex - 1)
                {
                    foreach (SpriteRandomizer spriteRandomizer in m_doors[m_roomNameIndex - 1].gameObject.GetComponentsInChildren<SpriteRandomizer>())
                    {
                        spriteRandomizer.CurrentColor = SpriteRandomizer.ColorChoice.None;
                        spriteRandomizer.SkipSprite = true;
                        spriteRandomizer.SetRandomSprite();
                    }

                    foreach (SpriteRenderer coloredSprite in m_doors[m_roomNameIndex - 1].gameObject.GetComponentsInChildren<SpriteRenderer>(true))
                    {
                        coloredSprite.color = Color.red;
                    }
                }
            }

            // EnemyOnly moves the trap share into the enemy share; for example, trap 20 and enemy
            // 15 become enemy 35 and trap 0.
            if (roomType.HasFlag(RoomType.EnemyOnly))
            {
                enemyChance += trapChance;
                trapChance = 0;
                trapWallChance = 0;
                doorTrapChance = 0;
            }

            if (roomType.HasFlag(RoomType.Cauldron))
            {
                trapChance = 0;
                trapWallChance = 0;
                doorTrapChance = 0;
                enemyChance = 0;

                // Random step in 1 to ElementCount-2 at which an EndGameSpawn element is forced in
                // a cauldron room.
                addExitDifference = UnityEngine.Random.Range(1, ElementCount - 1);
            }

            // Entering a balcony room for the first time starts creation of the balcony segment.
            if (roomType.HasFlag(RoomType.BalconyEntrance) || roomType.HasFlag(RoomType.BalconyExit))
            {
                m_currentRoom.OnPlayerEntersFirst += () => { SegmentManager.Instance.CreateNextSegment(SegmentManager.TowerSegment.Balcony); };
            }

            // The room's decoration exclusions start from the exclusions that hold across rooms.
            m_removedDecoRoom = new List<WeightedElement<Decoration>>(m_removedDeco);
            // Trap walls are allowed only in non-semi-unique rooms whose end element permits them.
            LevelElement entranceElement = AddEntranceAndStartWall(trapWallChance, doorTrapChance, roomType, semiUnique, hasIndoors, decorationLibrary, !isSemiUnique && endElement.TrapWallAllowed);

            entranceElement.Room = m_currentRoom;
            endElement.Room = m_currentRoom;

            // Elements flagged UniqueInRoom collect here. prohibitedElements gathers every element
            // that the end element or a placed element forbids for the rest of the room.
            List<WeightedElement<LevelElement>> oneOfKindInRoom = new List<WeightedElement<LevelElement>>();
            List<LevelElement> prohibitedElements = new List<LevelElement>();

            // Must Not follow
            if (endElement.ProhibitedElements.Count > 0)
            {
                prohibitedElements.AddRange(endElement.ProhibitedElements);
            }

            // A placed sender that RequiresReceiver pushes one of its receiver prefabs here. The
            // receiver then joins every later candidate list until it is placed and wired to a
            // sender.
            List<LevelElement> senders = new List<LevelElement>();
            List<WeightedElement<LevelElement>> receivers = new List<WeightedElement<LevelElement>>();

            // current guards against a runaway loop by breaking after 1000 steps. loop remembers
            // the last seen depth layer count.
            int current = 0;
            int loop = 0;

            // ElementCount is read on every pass, so raising it extends the loop and lowering it
            // ends the loop early.
            for (int t = 0; t < ElementCount; t++)
            {
                current++;
                if (current > 1000)
                {
                    DebugX.Log("YOU FUCKED UP", DebugX.Team.All);

                    break;
                }

                m_currentGeneratorIndex = t;
                m_allowedElements = new List<WeightedElement<LevelElement>>();

                // One roll from 0 to 100 per step decides between trap, enemy and regular lists.
                int random = UnityEngine.Random.Range(0, 101);

                if (isSemiUnique)
                {
                    trapChance = semiUnique.TrapProbability;

                    // Semi-unique rooms use their own trap and regular lists, with a separate
                    // regular list while segment 4 is being created.
                    m_allowedElements = random <= trapChance ? new List<WeightedElement<LevelElement>>(semiUnique.TrapElements) : SegmentManager.Instance.CurrentlyCreating == 4 ? new List<WeightedElement<LevelElement>>(semiUnique.RegularElementsSegFour) : new List<WeightedElement<LevelElement>>(semiUnique.RegularElements);
                }
                else
                {
                    if (m_forcePlatform)
                    {
                        roomDifficulty = m_forcedPlatform.Difficulty;
                    }

                    // The roll picks the list: below the trap chance gives traps, below trap plus
                    // enemy gives enemies (or the witch platform in cauldron rooms), and anything
                    // else gives regular elements. For example, trap 20, enemy 30 and a roll of 35
                    // pick enemies.
                    m_allowedElements = m_forcePlatform == false ? random < trapChance ? new List<WeightedElement<LevelElement>>(m_trapElements) : random < trapChance + enemyChance ? !roomType.HasFlag(RoomType.Cauldron) ? new List<WeightedElement<LevelElement>>(m_enemyElements) : new List<WeightedElement<LevelElement>> { m_witchPlatform } : new List<WeightedElement<LevelElement>>(m_regularElements) : new List<WeightedElement<LevelElement>> { new WeightedElement<LevelElement>(m_forcedPlatform, 1f) };
                }

                List<WeightedElement<LevelElement>> difficultyMatch = new List<WeightedElement<LevelElement>>();

                // Removes forbidden elements, the room's one-of-a-kind elements, and elements used
                // up on this floor, in this segment or overall.
                m_allowedElements = WeightedElement<LevelElement>.RemoveFromList(m_allowedElements, prohibitedElements);
                m_allowedElements = WeightedElement<LevelElement>.RemoveFromList(m_allowedElements, oneOfKindInRoom);
                m_allowedElements = WeightedElement<LevelElement>.RemoveFromList(m_allowedElements, m_removedOnFloor);
                m_allowedElements = WeightedElement<LevelElement>.RemoveFromList(m_allowedElements, m_removedInSegment);
                m_allowedElements = WeightedElement<LevelElement>.RemoveFromList(m_allowedElements, m_removedCompletely);

                List<WeightedElement<LevelElement>> maxDifficultyList = new List<WeightedElement<LevelElement>>();

                // Drops candidates costlier than the remaining budget; for example, with budget 10
                // and 7 spent, an element of difficulty 4 is removed.
                if (!isSemiUnique)
                {
                    foreach (WeightedElement<LevelElement> end in m_allowedElements)
                    {
                        if (end.Element.Difficulty > roomDifficulty - difficulty)
                        {
                            maxDifficultyList.Add(end);
                        }
                    }

                    m_allowedElements = WeightedElement<LevelElement>.RemoveFromList(m_allowedElements, maxDifficultyList);
                }

                // Once the budget is spent, only pending receivers and a key still owed are
                // offered; without those, stair-free regular elements are offered. Before that
                // point, receivers and the key are offered alongside the normal candidates.
                if (difficulty >= roomDifficulty)
                {
                    m_allowedElements.Clear();

                    if (receivers.Count != 0 || roomType.HasFlag(RoomType.ChestKey) && m_keyElement != null)
                    {
                        DebugX.Log("Difficulty reached, but either receiver or key missing", DebugX.Team.All);

                        if (receivers.Count != 0)
                        {
                            m_allowedElements.AddRange(receivers);
                        }

                        if (roomType.HasFlag(RoomType.ChestKey) && m_keyElement != null)
                        {
                            m_allowedElements.Add(new WeightedElement<LevelElement>(m_keyElement, 1f));
                        }
                    }
                    else
                    {
                        m_allowedElements = new List<WeightedElement<LevelElement>>(m_regularElements.Where(x => !x.Element.ElementType.HasFlag(LevelElementType.Stairs)));
                        DebugX.Log("Difficulty reached, adding regular platform.", DebugX.Team.All);
                    }
                }
                else
                {
                    m_allowedElements.AddRange(receivers);

                    if (roomType.HasFlag(RoomType.ChestKey) && m_keyElement != null)
                    {
                        m_allowedElements.Add(new WeightedElement<LevelElement>(m_keyElement, 1f));
                    }
                }

                // Runs the placed elements' rules and the direction filter on the candidates.
                FilterAllowedElementsListIfRulesChanged();

                if (m_prevDirection != Direction)
                {
                    m_onUpperLevel = false;
                }

                m_prevDirection = Direction;

                // The last step may not be stairs or big stairs.
                if (t == ElementCount - 1)
                {
                    FilterElementType(LevelElementType.BigStairs);
                    FilterElementType(LevelElementType.Stairs);
                }

                // When nothing is left, stair-free regular elements are used so that the step
                // still places something.
                if (m_allowedElements.Count == 0)
                {
                    DebugX.Log("No allowed Level Elements remained after applying Rules. Generator finished before reaching target amount of level elements, this should not happen.", DebugX.Team.All);
                    m_allowedElements = new List<WeightedElement<LevelElement>>(m_regularElements.Where(x => !x.Element.ElementType.HasFlag(LevelElementType.Stairs)));
                }

                // Records how many elements came before the first depth layer. DepthBgShape draws
                // its background over that range.
                if (m_currentRoom.DepthLayers > 0 && m_currentRoom.FirstdepthLayerToIndex == 0)
                {
                    m_currentRoom.FirstdepthLayerToIndex = m_currentRoom.LevelElements.Count;
                }

                // Each time the depth layer count changes, the start of the newest layer is
                // recorded. BlackFgShape draws over the elements from that start onward.
                if (loop != m_currentRoom.DepthLayers)
                {
                    loop = m_currentRoom.DepthLayers;
                    m_currentRoom.LastDepthLayerFromIndex = m_currentRoom.LevelElements.Count;
                }

                WeightedElement<LevelElement> element;

                // Fixed hub steps take precedence. The final step places companion stairs on a
                // companion hub floor, and Evelius stairs otherwise. This check does not test for
                // HUB, but finalIndex stays -1 in other rooms.
                if (m_currentGeneratorIndex == finalIndex)
                {
                    if (roomType.HasFlag(RoomType.CompanionHUB))
                    {
                        element = new WeightedElement<LevelElement>(m_companionStairs, 1f);
                        SegmentManager.Instance.CompanionIndices.Add(m_floorNameIndex);
                    }
                    else
                    {
                        element = new WeightedElement<LevelElement>(m_eveliusStairs, 1f);
                    }
                }
                else if (roomType.HasFlag(RoomType.HUB) && m_currentGeneratorIndex == doorSetCount)
                {
                    // In AED and EAD hubs, the door-set step places an automaton platform.
                    element = WeightedElement<LevelElement>.GetRandomWeightedElement(m_automatenPlatforms);
                }
                else if (roomType.HasFlag(RoomType.HUB) && m_currentGeneratorIndex == halfwayRoomIndex)
                {
                    element = new WeightedElement<LevelElement>(m_threeDoorsCenter, 1f);
                }
                else if (roomType.HasFlag(RoomType.HUB) && m_currentGeneratorIndex == patternIndex)
                {
                    element = WeightedElement<LevelElement>.GetRandomWeightedElement(m_hubGateElements);
                }
                else if (roomType.HasFlag(RoomType.HUB) && m_currentGeneratorIndex == finalIndex + 1)
                {
                    element = new WeightedElement<LevelElement>(m_bigStairs, 1f);
                }
                else
                {
                    // After more than five elements without big stairs, big stairs are placed if
                    // the candidates include any, except on the last step.
                    if (m_lastStairs > 5 && t != ElementCount - 1 && m_allowedElements.FindAll(e => e.Element.ElementType.HasFlag(LevelElementType.BigStairs)).Count > 0)
                    {
                        m_lastStairs = 0;
                        element = new WeightedElement<LevelElement>(m_bigStairs, 1f);
                    }
                    else if ((!mainFloor && roomType.HasFlag(RoomType.EndGameSpawn)) && (UnityEngine.Random.value < 0.4f | hasTrapped || addExitDifference == t))
                    {
                        element = WeightedElement<LevelElement>.GetRandomWeightedElement(m_endgameSpawn);
                        mainFloor = true;
                        m_currentRoom.EndgameIndex = t + 1;
                    }
                    else if (!m_onUpperLevel)
                    {
                        // After a turn, TopLevelOnly elements are excluded; before it,
                        // BottomLevelOnly elements are excluded.
                        element = WeightedElement<LevelElement>.GetRandomWeightedElement(m_allowedElements.FindAll(e => !e.Element.SpecialElement.HasFlag(SpecialElement.TopLevelOnly)));
                    }
                    else
                    {
                        element = WeightedElement<LevelElement>.GetRandomWeightedElement(m_allowedElements.FindAll(e => !e.Element.SpecialElement.HasFlag(SpecialElement.BottomLevelOnly)));
                    }
                }

                LevelElement newElement = Instantiate(element.Element, m_currentRoom.LevelElementParent);
                // In EDA hubs the centre element carries the doors, so its fake door is swapped,
                // its doors become the hub doors, and it becomes the door element.
                if (roomType.HasFlag(RoomType.HUB) && m_currentGeneratorIndex == halfwayRoomIndex)
                {
                    HandleDoorController(newElement);
                    m_doors = newElement.GetComponentsInChildren<Door>();

                    doorElement = newElement;
                }

                if (UtilityFunctions.TryGetComponentInChildren<EveliusController>(newElement.gameObject, out EveliusController evelius))
                {
                    evelius.FloorNumber = floorNumber;
                }

                foreach (GooOnFloorActiveProbability goo in newElement.gameObject.GetComponentsInChildren<GooOnFloorActiveProbability>())
                {
                    goo.ActivateGoo(m_gooChance);
                }

                if (!newElement.ElementType.HasFlag(LevelElementType.BigStairs))
                {
                    m_lastStairs++;
                }

                // Placing a key element clears m_keyElement, so no second key is offered and the
                // stop condition can be met. A contained automat is switched on with one item.
                if (newElement.SpecialElement.HasFlag(SpecialElement.KeyElement))
                {
                    m_keyElement = null;
                    if (UtilityFunctions.TryGetComponentInChildren<Automat>(newElement.gameObject, out Automat automat))
                    {
                        automat.OutOfOrder = false;
                        automat.Initialize();
                        automat.ItemCount = 1;
                    }
                }

                // The gate at step 0 gets a one-shot lever. Pulling it locks this hub's entrance
                // door and lowers its portcullis. Unless respawning is enabled, it also destroys
                // floors 1 to floorID-3; for example, floorID 6 destroys floors 1, 2 and 3.
                if (m_currentGeneratorIndex == patternIndex) {
                    Lever lever = newElement.GetComponentInChildren<Lever>();
                    lever.TriggerOnce = true;
                    Room temp = m_currentRoom;
                    int floorID = m_floorNameIndex;
                    lever.TriggerElements += x =>
                    {
                        temp.EntranceDoor.LockOnEnable = true;
                        temp.EntranceDoor.PortcullisDown(x);
                        if (!GameManager.Instance.RespawnSettings.Respawn)
                        {
                            for (int i = 1; i < floorID - 2; i++)
                            {
                                SegmentManager.Instance.DestroyFloor(i);
                            }
                        }

                    };

                    // Gate sprites are coloured for the segment and show the floors remaining,
                    // clamped to the sprite range. For example, 6 total floors on floor 4 give
                    // sprite 2. A left-facing gate is mirrored and offset by half the sprite
                    // count.
                    foreach (SpriteRandomizer sprite in newElement.GetComponentInChildren<Decoration>().GetComponentsInChildren<SpriteRandomizer>())
                    {
                        sprite.SkipSprite = true;
                        sprite.SetColor(SegmentManager.Instance.CurrentlyCreating - 1);
                        if (Direction == ElementDirection.Left)
                        {
                            sprite.transform.localScale = new Vector3(-1f, 1f, 1f);
                            sprite.SpriteNumber = Mathf.Clamp(m_totalFloorCount - m_floorNameIndex + (sprite.SpriteCount / 2), 0, sprite.SpriteCount - 1);
                        }
                        else
                        {
                            sprite.SpriteNumber = Mathf.Clamp(m_totalFloorCount - m_floorNameIndex, 0, sprite.SpriteCount - 1);
                        }
                    }

                }

                // A hub needs two stair units, where big stairs count two and stairs count one.
                // While fewer are placed, each step adds one more element.
                if (roomType.HasFlag(RoomType.HUB))
                {
                    if (newElement.ElementType.HasFlag(LevelElementType.BigStairs))
                    {
                        hubCount += 2;
                    }
                    else if (newElement.ElementType.HasFlag(LevelElementType.Stairs))
                    {
                        hubCount++;
                    }

                    if (hubCount < 2)
                    {
                        ElementCount++;
                    }
                }

                // A companion hub spawns its companion free, not captive, on the stairs element at
                // the final step.
                if (roomType.HasFlag(RoomType.Companion) && roomType.HasFlag(RoomType.HUB) && m_currentGeneratorIndex == finalIndex)
                {
                    if (m_companionSettings.SegmentCharacters.TryGetValue(m_currentSegment, out List<LocaDatabase.Characters> companions))
                    {
                        if (UtilityFunctions.TryGetComponentInChildren<CompanionSpawnSpot>(newElement.gameObject, out CompanionSpawnSpot spawn))
                        {
                            spawn.Companion = m_companionSettings.GetCharacter(companions[m_companionIndex]);

                            Character comp = spawn.SpawnCompanion(false);
                            LayerManager.MoveToLayer(comp.gameObject, LayerManager.GetOwnLayerWithPosition(comp.gameObject));
                        }
                    }

                    m_companionIndex++;
                }

                if (m_afterObstacle && newElement.SpecialElement.HasFlag(SpecialElement.AfterObstacle))
                {
                    newElement.gameObject.GetComponentInChildren<IObstacleHandler>().AfterObstacle();
                }

                if (newElement.SpecialElement.HasFlag(SpecialElement.Unique))
                {
                    m_removedCompletely.Add(element);
                }

                if (newElement.SpecialElement.HasFlag(SpecialElement.UniqueOnFloor))
                {
                    m_removedOnFloor.Add(element);
                }

                if (newElement.SpecialElement.HasFlag(SpecialElement.UniqueInSegment))
                {
                    m_removedInSegment.Add(element);
                }

                if (newElement.SpecialElement.HasFlag(SpecialElement.UniqueInRoom))
                {
                    oneOfKindInRoom.Add(element);
                }

                if (newElement.SpecialElement.HasFlag(SpecialElement.IsObstacle))
                {
                    m_afterObstacle = true;
                }

                if (element.Element.ProhibitedElements.Count > 0)
                {
                    prohibitedElements.AddRange(element.Element.ProhibitedElements);
                }

                // The receiver prefab is picked at random from the sender's RequiredReceivers and
                // queued.
                if (newElement.SpecialElement.HasFlag(SpecialElement.RequiresReceiver))
                {
                    int receive = UnityEngine.Random.Range(0, element.Element.RequiredReceivers.Count);
                    senders.Add(newElement);
                    receivers.Add(new WeightedElement<LevelElement>(element.Element.RequiredReceivers[receive], 1f));
                }

                // A receiver is wired to a random pending sender, and the oldest queued receiver
                // entry is dropped. A lever receiver also blocks the sender, the weighted step and
                // the lever manager when pulled. A weighted step resets and locks the lever, and a
                // lever manager shows the lever pulled while the portcullis is shut.
                if (newElement.SpecialElement.HasFlag(SpecialElement.RequiresSender))
                {
                    int send = UnityEngine.Random.Range(0, senders.Count);

                    IElementSender send2 = senders[send].gameObject.GetComponentInChildren<IElementSender>();
                    IElementReceiver receive2 = newElement.gameObject.GetComponentInChildren<IElementReceiver>();

                    if (UtilityFunctions.TryGetComponentInChildren<Lever>(newElement.gameObject, out Lever lever))
                    {
                        if (send2 != null && receive2 != null)
                        {
                            lever.TriggerElements += (x) => { receive2.ReceiveTrigger(x); send2.Blocked = x; if (send2.gameObject.TryGetComponent(out PuzzleWeightedStep weightedStep)) { if (x) { weightedStep.BlockWeightedStep(); } else { weightedStep.UnblockWeightedStep(); } } if (send2.gameObject.TryGetComponent(out PuzzleLeverManager leverManager)) { leverManager.Dismantle(); } };

                            if (send2.gameObject.TryGetComponent(out PuzzleWeightedStep puzzleStep))
                            {
                                puzzleStep.TriggerElements += (x) => { lever.ResetTriggers(); lever.SetVisual(x); lever.SetLeverPullable(!x); };
                            }

                            if (send2.gameObject.TryGetComponent(out PuzzleLeverManager manager) && UtilityFunctions.TryGetComponentInChildren<PuzzlePortculis>(newElement.gameObject, out PuzzlePortculis portcullis))
                            {
                                manager.TriggerElements += (x) => { if (x && !portcullis.Open) { lever.SetVisual(x); } };
                            }

                            send2.TriggerElements += (x) => { receive2.ReceiveTrigger(x); };

                            senders.Remove(senders[send]);
                            receivers.Remove(receivers[0]);
                        }
                        else
                        {
                            Debug.LogWarning("Sender and receiver couldn't be connected!");
                        }
                    }
                    else if (send2 != null && receive2 != null)
                    {
                        send2.TriggerElements += (x) => { receive2.ReceiveTrigger(x); };

                        senders.Remove(senders[send]);
                        receivers.Remove(receivers[0]);
                    }
                    else
                    {
                        Debug.LogWarning("Sender and receiver couldn't be connected!");
                    }
                }

                // Decoration is added before flipping and snapping, so it moves along with the
                // element.
                AddDecoration(newElement, t, pattern, patternLength, hasIndoors, decorationLibrary, flexibleChance);

                // Elements that can face either way are turned to the room's direction.
                if (newElement.ElementDirection == ElementDirection.Any)
                {
                    newElement.FlipPoints(Direction);
                }

                // Each element attaches to the last placed element, adding a depth offset when
                // layers change.
                newElement.SnapToLevelElementAddDepthOffset(m_currentRoom.LevelElements[m_currentRoom.LevelElements.Count - 1], true);

                // The new element's rules take effect from the next step's filtering on.
                m_rules.AddRange(newElement.ElementRules);

                // Big stairs join two depth layers. The first switch moves to the current layer
                // and the second to the layer above.
                if (newElement.ElementType.HasFlag(LevelElementType.BigStairs))
                {
                    LayerSwitch[] switches = newElement.gameObject.GetComponentsInChildren<LayerSwitch>();
                    switches[0].OnLayer = m_currentRoom.DepthLayers;
                    switches[0].Room = m_currentRoom;
                    switches[1].OnLayer = m_currentRoom.DepthLayers + 1;
                    switches[1].Room = m_currentRoom;
                }

                newElement.Layer = m_currentRoom.DepthLayers;
                SetElementLayer(newElement.gameObject);


                // A monster spawned by the element gets equipment from the enemy difficulty curve
                // at a random point, is bound to its platform, and is put on the current depth
                // layer.
                if (UtilityFunctions.TryGetComponentInChildren<MonsterSpawnSpot>(newElement.gameObject, out MonsterSpawnSpot spotStuff))
                {
                    Character monsterToBe = spotStuff.SpawnMonster(m_currentSegment, m_currentRoom.transform);
                    monsterToBe.Components.ColorReplacer.Init();
                    monsterToBe.InitializeEquipment(m_enemyDifficulty.Evaluate(UnityEngine.Random.value));
                    (monsterToBe as Enemy).Platform = newElement.GetComponent<EnemyPlatform>();
                    monsterToBe.GetComponent<ObjectLayerSet>().Layer = m_currentRoom.DepthLayers;
                }

                newElement.Room = m_currentRoom;

                m_currentRoom.LevelElements.Add(newElement);

                difficulty += newElement.Difficulty;

                // RoomType.HUB is compared for equality here. A hub carrying extra flags such as
                // CompanionHUB does not match and can receive trap items.
                if (roomType != RoomType.HUB && !newElement.ElementType.HasFlag(LevelElementType.BigStairs) && !newElement.ElementType.HasFlag(LevelElementType.Stairs) && !newElement.SpecialElement.HasFlag(SpecialElement.NoTrapItems))
                {
                    AddTrapItems(newElement);
                }

                // Once an ordinary room has met its budget with no receiver pending and no key
                // still owed, ElementCount is cut short. The loop ends after this step, or after
                // one more when this element is big stairs or a receiver. For example, at t = 6 a
                // plain element sets ElementCount to 7. hasTrapped makes this happen once and also
                // forces an EndGameSpawn element on the next step, and the chances are zeroed.
                if (!roomType.HasFlag(RoomType.Cauldron) && !roomType.HasFlag(RoomType.HUB) && ((!hasTrapped && difficulty >= roomDifficulty && receivers.Count == 0) && (!roomType.HasFlag(RoomType.ChestKey) || roomType.HasFlag(RoomType.ChestKey) && m_keyElement == null)))
                {
                    ElementCount = t + (newElement.ElementType.HasFlag(LevelElementType.BigStairs) || newElement.SpecialElement.HasFlag(SpecialElement.RequiresSender) ? 2 : 1);
                    hasTrapped = true;
                    trapChance = 0f;
                    enemyChance = 0f;
                }
            }

            // The end element is flipped to the room direction and attached after the last placed
            // element.
            endElement.FlipPoints(Direction);
            endElement.SnapToLevelElementAddDepthOffset(m_currentRoom.LevelElements.Last(), true);

            // If the end element needs a receiver (except in LabKey rooms), the entrance door
            // stays locked until the end element's sender fires. Its lever then cannot be pulled
            // again.
            if (endElement.SpecialElement.HasFlag(SpecialElement.RequiresReceiver) && !roomType.HasFlag(RoomType.LabKey))
            {
                Door door = entranceElement.GetComponentInChildren<Door>();
                door.LockOnEnable = true;
                endElement.GetComponentInChildren<IElementSender>().TriggerElements += (x) => { door.ReceiveTrigger(!x); door.LockOnEnable = false; if (UtilityFunctions.TryGetComponentInChildren<Lever>(endElement.gameObject, out Lever lever)) { lever.SetLeverPullable(false); } };
            }

            SetElementLayer(endElement.gameObject, false);

            endElement.Layer = m_currentRoom.DepthLayers;

            m_currentRoom.LevelElements.Add(endElement);
            m_currentRoom.EndElement = endElement;
            // Direction is read from the end element's x scale, where 1 means right.
            m_currentRoom.EndDirection = endElement.transform.localScale.x == 1f ? ElementDirection.Right : ElementDirection.Left;

            // MIST

            if (m_addMist)
            {
                for (int i = m_currentRoom.LevelElements.Count - 1; i >= 0; i--)
                {
                    if (m_currentRoom.LevelElements[i].ElementType.HasFlag(LevelElementType.Stairs))
                    {
                        break;
                    }
                    Instantiate(m_groundMist, m_currentRoom.LevelElements[i].transform.position, Quaternion.identity, m_currentRoom.LevelElements[i].transform);
                }
            }

            // Spawning Clue Placers at HUB based on final element

            if (endElement.Clue != null || hubClue != null)
            {
                if (m_floorHUB.LevelElements != null && m_floorHUB.LevelElements.Count > 0)
                {
                    LevelElement spawnElement = m_floorHUB.LevelElements[UnityEngine.Random.Range(1, m_floorHUB.LevelElements.Count - 1)];

                    while (spawnElement.ElementType.HasFlag(LevelElementType.Stairs))
                    {
                        spawnElement = m_floorHUB.LevelElements[UnityEngine.Random.Range(1, m_floorHUB.LevelElements.Count - 1)];
                    }
                    Vector2 spawnPoint = new Vector2(Random.Range(spawnElement.InPointWorld.x, spawnElement.OutPointWorld.x), spawnElement.transform.position.y + 0.05f);
                    Object clue = hubClue;
                    if (endElement.Clue != null)
                    {
                        clue = endElement.Clue;
                    }
                    Instantiate(clue, spawnPoint, Quaternion.identity, m_floorHUB.transform);
                }
            }

            // The end wall must follow the end element, because it is placed at the end element's
            // out point. HandleDoors needs the final door element.
            AdjustStartWallAndAddEndWall(endElement, trapWallChance, hasIndoors, decorationLibrary, roomType, !isSemiUnique && endElement.TrapWallAllowed);
            HandleDoors(roomType, doorElement);

            m_currentRoom.Difficulty = difficulty;
            m_rooms.Add(m_currentRoom);

            m_currentRoom.InPoint = entranceElement.InPointWorld;
            m_currentRoom.OutPoint = endElement.OutPointWorld;


            // Drops every rule entry that tests true, so rules gathered in this room do not keep
            // filtering the next room.
            for (int i = m_rules.Count - 1; i >= 0; i--)
            {
                if (m_rules[i])
                {
                    m_rules.RemoveAt(i);
                }
            }

            // Bounds come before positioning, because SetRoomPosition reads BoundsLocal.
            float roomHeight = isSemiUnique ? semiUnique.OverrideRoomHeight : m_overrideRoomHeight;
            CreateRoomBounds(roomHeight);
            SetRoomPosition();

            SetRoomItemLists();
            AddForegroundParallaxElements(m_currentRoom, hasIndoors);
            Room room = m_currentRoom;
            // Segment-end rooms become the segment's exit room. A balcony entrance registers as
            // the special room of segment BalconyEntranceID - 1 and a balcony exit as that of
            // BalconyEntranceID + 2. An endgame spawn room is listed among the non-exit rooms of
            // the segment after the player's.
            if (roomType.HasFlag(RoomType.SegmentEnd)) {
                SegmentManager.Instance.SegmentList[SegmentManager.Instance.CurrentlyCreating].ExitRoom = room;
            } else if (roomType.HasFlag(RoomType.BalconyEntrance) || roomType.HasFlag(RoomType.BalconyExit))
            {
                SegmentManager.Instance.SegmentList[SegmentManager.Instance.BalconyEntranceID + (roomType.HasFlag(RoomType.BalconyEntrance) ? -1 : 2)].SpecialRoom = room;
            } else if (roomType.HasFlag(RoomType.EndGameSpawn))
            {
                SegmentManager.Instance.SegmentList[GameManager.Instance.Player.Stats.SegmentID + 1].NonExitRooms.Add(room);
            }

            m_currentRoom.SegmentType = SegmentManager.SegmentType.Dungeon;
            m_currentRoom.PostProcessing = GetPostProcessing(m_currentSegment);
            // Floor type is taken from the player's current segment, with 1 for the first and 2
            // afterwards.
            m_currentRoom.FloorType = (FloorTypes)(GameManager.Instance.Player.Stats.SegmentID + 1 < 2 ? 1 : 2);
            m_currentRoom.SegmentID = SegmentManager.Instance.CurrentlyCreating;
            m_currentRoom.TowerSegment = m_currentSegment;
            m_currentRoom.FloorID = m_floorNameIndex;

            return m_currentRoom;

            // Swaps one door of a three-door element for a random variant when the fake slot lies
            // within the next three slots. For example, a hub built after slot 2 checks slots 3 to
            // 5. The chosen variant is spawned at that door's transform, the door is hidden, and
            // the variant's hash is recorded so later segments skip it.
            void HandleDoorController(LevelElement levelElement)
            {
                if (m_fakeDoorIndex >= 0 && m_fakeHUBIndex >= 0)
                {
                    if (m_roomIndex + 1 == m_fakeDoorIndex || m_roomIndex + 2 == m_fakeDoorIndex || m_roomIndex + 3 == m_fakeDoorIndex)
                    {
                        GameObject fakeDoor = levelElement.GetComponentsInChildren<Door>()[m_fakeHUBIndex].gameObject;
                        GameObject variant = WeightedElement<GameObject>.GetRandomElement(m_threeDoorVariants);
                        m_usedFakeDoors.Add(variant.GetHashCode());
                        Instantiate(variant, fakeDoor.transform.position, fakeDoor.transform.rotation, fakeDoor.transform.parent);
                        fakeDoor.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the PostPocessingPreset of a given TowerSegment.
        /// </summary>
        /// <param name="segment"></param>
        /// <returns></returns>
        private CameraManager.PostProcessingPreset GetPostProcessing(SegmentManager.TowerSegment segment) { 
            // Segments not listed below keep the DungeonOne preset.
            CameraManager.PostProcessingPreset pp = CameraManager.PostProcessingPreset.DungeonOne;
            switch (segment)
            {
                case SegmentManager.TowerSegment.DungeonOne:
                    pp = CameraManager.PostProcessingPreset.DungeonOne; break;
                case SegmentManager.TowerSegment.DungeonTwo:
                    pp = CameraManager.PostProcessingPreset.DungeonTwo; break;
                case SegmentManager.TowerSegment.DungeonThree:
                    pp = CameraManager.PostProcessingPreset.DungeonThree; break;
                case SegmentManager.TowerSegment.DungeonFour:
                    pp = CameraManager.PostProcessingPreset.DungeonFour; break;
                case SegmentManager.TowerSegment.Balcony:
                    pp = CameraManager.PostProcessingPreset.Balcony; break;
                case SegmentManager.TowerSegment.Exit:
                    pp = CameraManager.PostProcessingPreset.Exit; break;
                case SegmentManager.TowerSegment.Cave:
                    pp = CameraManager.PostProcessingPreset.Cave; break;
            }
            return pp;
        }


        /// <summary>
        /// Applies one layer to every ObjectLayerSet and Door under the object. It uses layer 0
        /// when zero is set and the room's current depth layer otherwise.
        /// </summary>
        private void SetElementLayer(GameObject newElement, bool zero = false)
        {
            ObjectLayerSet[] m_objectLayerSet = newElement.GetComponentsInChildren<ObjectLayerSet>();

            int layer = zero ? 0 : m_currentRoom.DepthLayers;

            foreach (ObjectLayerSet obj in m_objectLayerSet)
            {
                obj.Layer = layer;
            }

            foreach (Door door in newElement.GetComponentsInChildren<Door>())
            {
                door.OwnLayer = layer;
            }
        }

        /// <summary>
        /// Rolls from 0 to 100 against the trap item chance and spawns an item at a random x
        /// between the element's in and out points, just above it. The x is recorded so foreground
        /// elements keep their distance. Stairs never get items.
        /// </summary>
        private void AddTrapItems(LevelElement element)
        {
            if (element.ElementType.HasFlag(LevelElementType.Stairs))
            {
                return;
            }
            if (Random.Range(0, 101) < m_trapItemProbablity)
            {
                GameObject trapItem = WeightedElement<GameObject>.GetRandomElement(m_trapItems);
                Vector2 spawnPoint = new Vector2(Random.Range(element.InPointWorld.x, element.OutPointWorld.x), element.transform.position.y+0.05f);

                m_ineligibleForegroundElementPositions.Add(spawnPoint.x);

                if (Instantiate(trapItem, spawnPoint, Quaternion.identity, m_currentRoom.transform).TryGetComponent(out SpecialItem item))
                {
                    item.Reparent();
                }
            }
        }

        /// <summary>
        /// Forced decorations on the element take precedence and end the method. Otherwise a
        /// pattern decoration is chosen by element index. Then, if the flexible chance succeeds, a
        /// random decoration passes through the HUB, big, top-level, inlet and monster-wall checks.
        /// A flexible decoration overlapping the pattern decoration is destroyed.
        /// </summary>
        private void AddDecoration(LevelElement newElement, int elementID, int pattern, int patternLength, bool comfy, DecorationLibrary decoLibrary, int flexibleChance)
        {
            if (decoLibrary == null)
            {
                return;
            }

            if (newElement.ForcedDecoration.Count > 0 || newElement.ForcedDecorationComfy.Count > 0)
            {
                // The plain forced list is used when the room is not comfy and the list has
                // entries, or when there is no comfy forced list.
                if (!comfy && newElement.ForcedDecoration.Count > 0 || newElement.ForcedDecorationComfy.Count == 0)
                {
                    int decorationIndex2 = UnityEngine.Random.Range(0, newElement.ForcedDecoration.Count);
                    Decoration decorationForced2 = newElement.ForcedDecoration[decorationIndex2];

                    // On the lower level the draw repeats until a decoration is not TopLevelOnly.
                    // When every entry is TopLevelOnly, nothing is spawned.
                    if (!m_onUpperLevel)
                    {
                        if (newElement.ForcedDecoration.All(x => x != null && x.TopLevelOnly))
                        {
                            decorationForced2 = null;
                        }

                        while (decorationForced2 != null && decorationForced2.TopLevelOnly)
                        {
                            decorationIndex2 = UnityEngine.Random.Range(0, newElement.ForcedDecoration.Count);
                            decorationForced2 = newElement.ForcedDecoration[decorationIndex2];
                        }
                    }

                    if (decorationForced2 != null)
                    {
                        // Elements with a wall use the stair offset of the decoration instead of
                        // its normal offset.
                        Vector3 decoOffset2 = newElement.ElementType.HasFlag(LevelElementType.HasWall) ? decorationForced2.DecorationStairOffset : decorationForced2.DecorationOffset;
                        Instantiate(decorationForced2, newElement.transform.position + decoOffset2, Quaternion.identity, newElement.transform);
                    }

                    return;
                }

                int decorationIndex = UnityEngine.Random.Range(0, newElement.ForcedDecorationComfy.Count);
                Decoration decorationForced = newElement.ForcedDecorationComfy[decorationIndex];

                if (!m_onUpperLevel)
                {
                    if (newElement.ForcedDecorationComfy.All(x => x != null && x.TopLevelOnly))
                    {
                        decorationForced = null;
                    }

                    while (decorationForced != null && decorationForced.TopLevelOnly)
                    {
                        decorationIndex = UnityEngine.Random.Range(0, newElement.ForcedDecorationComfy.Count);
                        decorationForced = newElement.ForcedDecorationComfy[decorationIndex];
                    }
                }

                if (decorationForced != null)
                {
                    Vector3 decoOffset = newElement.ElementType.HasFlag(LevelElementType.HasWall) ? decorationForced.DecorationStairOffset : decorationForced.DecorationOffset;
                    Instantiate(decorationForced, newElement.transform.position + decoOffset, Quaternion.identity, newElement.transform);
                }

                return;
            }

            if (newElement.SpecialElement.HasFlag(SpecialElement.NoDecoration))
            {
                return;
            }

            bool havePattern = pattern != -1;

            bool needsWall = newElement.ElementType.HasFlag(LevelElementType.HasWall);

            WeightedElement<Decoration> decorationElement;
            Decoration spawnDecoBefore = null;

            if (havePattern)
            {
                // The pattern repeats along the room; for example, element 7 in a pattern of
                // length 3 takes position 1.
                int position = elementID % patternLength;

                decorationElement = decoLibrary.GetDecorationAtPosition(pattern, position, comfy);

                if (decorationElement.Element.NotAtStairs && newElement.ElementType.HasFlag(LevelElementType.BigStairs))
                {
                    return;
                }

                // A TopLevelOnly pattern decoration below the upper level is replaced by its
                // fallback, and skipped if it has none.
                if (!m_onUpperLevel && decorationElement.Element.TopLevelOnly)
                {
                    decorationElement = new WeightedElement<Decoration>(decorationElement.Element.FallbackDecoration, 1f);

                }


                if (decorationElement != null && decorationElement.Element != null)
                {
                    Vector3 decorationOffset = needsWall ? decorationElement.Element.DecorationStairOffset : decorationElement.Element.DecorationOffset;
                    Decoration newObject = Instantiate(decorationElement.Element, newElement.transform.position + decorationOffset, Quaternion.identity, newElement.transform);
                    spawnDecoBefore = newObject;
                }
            }

            // Add flexible decoration
            if (Random.Range(0, 101) >= flexibleChance)
            {
                return;
            }

            // The candidate excludes decorations already used in the room. Whether a pattern
            // exists and whether the element needs a wall narrow the choice.
            decorationElement = decoLibrary.GetRandomElement(comfy, havePattern, needsWall, m_removedDecoRoom);

            if (decorationElement == null)
            {
                return;
            }

            if (m_currentRoom.RoomType.HasFlag(RoomType.HUB) && decorationElement.Element.NotInHUB)
            {
                decorationElement = null;
            }

            if (decorationElement == null)
            {
                return;
            }

            if (newElement.SpecialElement.HasFlag(SpecialElement.NoBigDecoration) && decorationElement.Element.Big)
            {
                decorationElement = null;
            }

            if (decorationElement == null)
            {
                return;
            }

            if (!m_onUpperLevel && decorationElement.Element.TopLevelOnly)
            {
                decorationElement = null;
            }

            if (decorationElement == null)
            {
                return;
            }

            if (newElement.SpecialElement.HasFlag(SpecialElement.NoBigDecoration) && decorationElement.Element.Big)
            {
                decorationElement = null;
            }

            if (decorationElement == null)
            {
                return;
            }

            if (newElement.SpecialElement.HasFlag(SpecialElement.NoInlet) && decorationElement.Element.Inlet)
            {
                decorationElement = null;
            }

            if (decorationElement == null)
            {
                return;
            }

            if (newElement.SpecialElement.HasFlag(SpecialElement.NoMonsterWall) && decorationElement.Element.MonsterWall)
            {
                decorationElement = null;
            }

            if (decorationElement == null)
            {
                return;
            }

            // UniqueInRoom and Unique decorations are recorded together with their counterpart
            // from the other list (wall and non-wall), so neither form repeats.
            if (decorationElement.Element.UniqueInRoom)
            {
                m_removedDecoRoom.Add(decorationElement);

                WeightedElement<Decoration> save = decoLibrary.GetElemetFromOtherList(decorationElement, needsWall);

                if (save != null)
                {
                    m_removedDecoRoom.Add(save);
                }
            }

            if (decorationElement.Element.Unique)
            {
                m_removedDeco.Add(decorationElement);

                WeightedElement<Decoration> save = decoLibrary.GetElemetFromOtherList(decorationElement, needsWall);

                if (save != null)
                {
                    m_removedDeco.Add(save);
                }
            }

            Vector3 deco2Offset = needsWall ? decorationElement.Element.DecorationStairOffset : decorationElement.Element.DecorationOffset;
            // Wall decorations are parented to the element's Wall child, others to the element.
            Decoration spawnDeco = Instantiate(decorationElement.Element, newElement.transform.position + deco2Offset, Quaternion.identity, needsWall ? newElement.GetComponentInChildren<Wall>().transform : newElement.transform);

            if (spawnDecoBefore != null)
            {
                // Both decorations need a Collider2D for this overlap test.
                Bounds bounds = spawnDecoBefore.GetComponentInChildren<Collider2D>().bounds;
                Bounds bounds2 = spawnDeco.GetComponentInChildren<Collider2D>().bounds;

                if (bounds.Intersects(bounds2))
                {
                    Destroy(spawnDeco.gameObject);
                }
            }
        }

        /// <summary>
        /// Adds a corner decoration to a wall with the corner chance from 0 to 100. It is skipped
        /// when trap walls are disallowed, when the wall forbids decoration, or when there is no
        /// library. Below the upper level a TopLevelOnly pick falls back.
        /// </summary>
        private void AddCornerDecoration(LevelElement wall, bool comfy, DecorationLibrary decoLibrary, bool endWallTrapAllowed = true)
        {
            if (!endWallTrapAllowed || wall.SpecialElement.HasFlag(SpecialElement.NoDecoration) || decoLibrary == null || Random.Range(0, 101) >= m_cornerProbability)
            {
                return;
            }

            WeightedElement<Decoration> cornerDeco = decoLibrary.GetCornerElement(comfy, m_removedDecoRoom);

            if (cornerDeco == null)
            {
                return;
            }

            if (wall.SpecialElement.HasFlag(SpecialElement.NoBigDecoration) && cornerDeco.Element.Big)
            {
                return;
            }

            if (!m_onUpperLevel && cornerDeco.Element.TopLevelOnly)
            {
                cornerDeco = new WeightedElement<Decoration>(cornerDeco.Element.FallbackDecoration, 1f);
            }

            if (cornerDeco == null || cornerDeco.Element == null)
            {
                return;
            }

            Vector3 decorationOffset = cornerDeco.Element.DecorationCornerOffset;
            Instantiate(cornerDeco.Element, wall.transform.position + decorationOffset, Quaternion.identity, wall.transform);
        }

        /// <summary>
        /// With the foreground chance, spawns ceiling and floor parallax elements within a central
        /// band of the room collider. The band is the centre-to-edge distance times
        /// m_roomSpaceWithForegroundElements on each side. For example, a 40-wide room centred at 0
        /// with 0.8 allows -16 to 16. Ceiling elements sit around the top edge and floor elements
        /// around the bottom. The blocked positions are cleared in every case.
        /// </summary>
        private void AddForegroundParallaxElements(Room room, bool comfy) {
            if (Random.Range(0, 101) > m_foregroundElementsProbability)
            {
                m_ineligibleForegroundElementPositions.Clear();
                return;
            }

            BoxCollider2D collider = room.RoomCollider;

            Vector3 colliderWorldPos = collider.gameObject.transform.position;
            Vector2 colliderOffsetWorldPos = new Vector2(colliderWorldPos.x, colliderWorldPos.y) + collider.offset;
            Vector2 colliderSize = collider.size;

            float upperRoomBoundary = colliderOffsetWorldPos.y + (colliderSize.y / 2);
            float lowerRoomBoundary = colliderOffsetWorldPos.y - (colliderSize.y / 2);
            float leftRoomBoundary = colliderOffsetWorldPos.x - (colliderSize.x / 2);
            float rightRoomBoundary = colliderOffsetWorldPos.x + (colliderSize.x / 2);

            float leftSpawnAreaBorder = Mathf.Lerp(colliderOffsetWorldPos.x, leftRoomBoundary, m_roomSpaceWithForegroundElements);
            float rightSpawnAreaBorder = Mathf.Lerp(colliderOffsetWorldPos.x, rightRoomBoundary, m_roomSpaceWithForegroundElements);

            int ceilingElements = Random.Range(m_foregroundCeilingElementRange.x, m_foregroundCeilingElementRange.y + 1);
            int floorElements = Random.Range(m_foregroundFloorElementRange.x, m_foregroundFloorElementRange.y + 1);

            for (int i = 0; i < ceilingElements; i++)
            {
                // Each pick also blocks its own x, so later picks keep the minimum distance from
                // it.
                Vector3 thePos = DetermineEligibleForegroundElementPosition(leftSpawnAreaBorder, rightSpawnAreaBorder, upperRoomBoundary);

                GameObject element;
                if (comfy)
                {
                    element = WeightedElement<GameObject>.GetRandomElement(m_foregroundCeilingElementsComfy);
                }
                else
                {
                    element = WeightedElement<GameObject>.GetRandomElement(m_foregroundCeilingElementsUncomfy);
                }

                if (element != null) {
                    Instantiate(element, thePos, Quaternion.identity, room.transform);
                }
            }

            for (int i = 0; i < floorElements; i++)
            {
                Vector3 thePos = DetermineEligibleForegroundElementPosition(leftSpawnAreaBorder, rightSpawnAreaBorder, lowerRoomBoundary);

                GameObject element;
                if (comfy)
                {
                    element = WeightedElement<GameObject>.GetRandomElement(m_foregroundFloorElementsComfy);
                }
                else
                {
                    element = WeightedElement<GameObject>.GetRandomElement(m_foregroundFloorElementsUncomfy);
                }

                if (element != null)
                {
                    Instantiate(element, thePos, Quaternion.identity, room.transform);
                }
            }
            
            m_ineligibleForegroundElementPositions.Clear();
        }

        // Determines the position of a new Foreground Element by randomizing its X and Y position in the given spawn areas and eligibility rectriction (recursively)
        private Vector3 DetermineEligibleForegroundElementPosition(float leftSpawnAreaBorder, float rightSpawnAreaBorder, float baseHeight)
        {
            float posX = Random.Range(leftSpawnAreaBorder, rightSpawnAreaBorder);

            // Restart recursively if new object is in reach of ineligible positions
            foreach (var iep in m_ineligibleForegroundElementPositions)
            {
                if (Math.Abs(iep - posX) < m_minDistanceFromIneligiblePosition)
                {
                    // When no eligible position exists, the close x is accepted rather than
                    // retried.
                    if (!HasEligibleForegroundElementPosition(leftSpawnAreaBorder, rightSpawnAreaBorder))
                    {
                        break;
                    }

                    return DetermineEligibleForegroundElementPosition(leftSpawnAreaBorder, rightSpawnAreaBorder, baseHeight);
                }
            }

            m_ineligibleForegroundElementPositions.Add(posX);

            // Height varies symmetrically; for example, a variation of 1 gives -0.5 to 0.5.
            float height = Random.Range(-1 * m_foregroundElementHeightVariation / 2, m_foregroundElementHeightVariation / 2);

            Vector3 eligiblePos = new Vector3(posX, baseHeight + height, 0.0f);

            return eligiblePos;
        }

        /// <summary>
        /// Candidates are both borders and each blocked x plus or minus the minimum distance. The
        /// area is eligible if any candidate lies inside it and keeps the distance to every blocked
        /// x. For example, area -5 to 5, blocked 0 and distance 2 leave -5, -2, 2 and 5 as valid.
        /// </summary>
        private bool HasEligibleForegroundElementPosition(float leftSpawnAreaBorder, float rightSpawnAreaBorder)
        {
            List<float> candidates = new List<float> { leftSpawnAreaBorder, rightSpawnAreaBorder };

            foreach (float iep in m_ineligibleForegroundElementPositions)
            {
                candidates.Add(iep - m_minDistanceFromIneligiblePosition);
                candidates.Add(iep + m_minDistanceFromIneligiblePosition);
            }

            return candidates.Any(c => c >= leftSpawnAreaBorder && c <= rightSpawnAreaBorder && m_ineligibleForegroundElementPositions.All(iep => Math.Abs(iep - c) >= m_minDistanceFromIneligiblePosition));
        }

        /// <summary>
        /// Places the entrance at the origin on layer 0 as the first element, then the start wall
        /// behind it, and returns the entrance.
        /// </summary>
        private LevelElement AddEntranceAndStartWall(float trapWallChance, float doorTrapChance, RoomType type, SemiUniqueConfig semiUnique, bool isComfyRoom, DecorationLibrary roomDecoLibrary, bool trapWallAllowed)
        {
            LevelElement entranceObject;

            // A semi-unique start element is used when configured, or its segment 4 version while
            // segment 4 is created; segment 4 falls back to the default when that version is
            // missing. Otherwise a trapped entrance is used when a 0 to 100 roll is within the
            // door trap chance and any exist, and the plain entrance otherwise.
            entranceObject = semiUnique == null || semiUnique.StartElement == null || (SegmentManager.Instance.CurrentlyCreating == 4 && semiUnique.StartElementSegFour == null) ? Random.Range(0, 101) > doorTrapChance || m_trapEntranceElements.Count <= 0 ? Instantiate(m_entrance, m_currentRoom.LevelElementParent) : Instantiate(WeightedElement<LevelElement>.GetRandomElement(m_trapEntranceElements), m_currentRoom.LevelElementParent) : Instantiate(SegmentManager.Instance.CurrentlyCreating == 4 ? semiUnique.StartElementSegFour : semiUnique.StartElement, m_currentRoom.LevelElementParent);

            entranceObject.FlipPoints(Direction);
            entranceObject.transform.position = Vector3.zero;
            SetElementLayer(entranceObject.gameObject, true);
            m_currentRoom.LevelElements.Add(entranceObject);

            // Cave rooms do not register an entrance door. Other rooms add the Entrance flag to
            // their door's type.
            if (!type.HasFlag(RoomType.Cave))
            {
                m_currentRoom.Entrance = entranceObject;
                m_currentRoom.EntranceDoor = m_currentRoom.Entrance.GetComponentInChildren<Door>();
                m_currentRoom.EntranceDoor.Type |= Door.DoorType.Entrance;
            }

            // & evaluates both sides, so the roll is always made. A trap wall appears only when
            // the roll is below the chance and trap walls are allowed.
            LevelElement wallElement = Random.Range(0, 101) < trapWallChance & trapWallAllowed ? WeightedElement<LevelElement>.GetRandomElement(m_trapWallElements) : m_wall;
            // The wall sits 1 unit behind the entrance, on the side away from the facing, and 5.63
            // units up.
            m_startWall = Instantiate(wallElement.gameObject, new Vector3(Direction == ElementDirection.Left ? 1f : -1f, 5.63f, 0f), Quaternion.identity, m_currentRoom.LevelElementParent);

            if (type.HasFlag(RoomType.LabHUB) || type.HasFlag(RoomType.LabRegular) || type.HasFlag(RoomType.LabKey) || type.HasFlag(RoomType.LabExit))
            {
                m_startWall.GetComponentInChildren<Wall>().UseStandard = false;
            }

            AddCornerDecoration(m_startWall.GetComponent<LevelElement>(), isComfyRoom, roomDecoLibrary);

            // The start wall faces into the room. The end wall uses the opposite scale.
            m_startWall.transform.localScale = Direction == ElementDirection.Left ? Vector3.one : new Vector3(-1f, 1f, 1f);
            SetElementLayer(m_startWall, true);

            LevelElement wallLevelElement = m_startWall.GetComponent<LevelElement>();
            wallLevelElement.Layer = 0;
            m_currentRoom.StartWall = wallLevelElement;
            m_currentRoom.StartWall.Room = m_currentRoom;

            m_startWall.name = string.Format("Start Wall", Array.Empty<object>());
            return entranceObject;
        }

        /// <summary>
        /// Places the end wall just past the end element's out point, adds a corner decoration only
        /// if the end element allows trap walls, and puts the wall on the room's current depth
        /// layer.
        /// </summary>
        private void AdjustStartWallAndAddEndWall(LevelElement endElement, float trapWallChance, bool isComfyRoom, DecorationLibrary roomDecoLibrary, RoomType type, bool trapWallAllowed)
        {
            LevelElement wallElement = Random.Range(0, 101) < trapWallChance & trapWallAllowed ? WeightedElement<LevelElement>.GetRandomElement(m_trapWallElements) : m_wall;
            m_endWall = Instantiate(wallElement.gameObject, endElement.OutPointWorld + new Vector3(Direction == ElementDirection.Left ? 1f : -1f, 5.63f, 0f), Quaternion.identity, m_currentRoom.LevelElementParent);

            if (type.HasFlag(RoomType.LabHUB) || type.HasFlag(RoomType.LabRegular) || type.HasFlag(RoomType.LabKey) || type.HasFlag(RoomType.LabExit))
            {
                m_endWall.GetComponentInChildren<Wall>().UseStandard = false;
            }

            AddCornerDecoration(m_endWall.GetComponent<LevelElement>(), isComfyRoom, roomDecoLibrary, endElement.TrapWallAllowed);

            m_endWall.transform.localScale = Direction != ElementDirection.Left ? Vector3.one : new Vector3(-1f, 1f, 1f);

            SetElementLayer(m_endWall, false);

            LevelElement wallLevelElement = m_endWall.GetComponent<LevelElement>();
            wallLevelElement.Layer = m_currentRoom.DepthLayers;
            m_currentRoom.FinalWall = wallLevelElement;
            m_currentRoom.FinalWall.Room = m_currentRoom;

            m_endWall.name = string.Format("End Wall", Array.Empty<object>());
        }

        /// <summary>
        /// Links the room's entrance to the right hub door. With three hub doors, room n uses door
        /// n-1. With a fake door the hub has two active doors, and the skipped slot shifts the
        /// mapping. Fake door at 0: rooms 2 and 3 use doors 0 and 1. Fake door at 1: rooms 1 and 3.
        /// Fake door at 2: rooms 1 and 2.
        /// </summary>
        private void HandleDoors(RoomType roomType, LevelElement levelElement = null)
        {
            if (roomType.HasFlag(RoomType.Cave))
            {
                return;
            }

            // The door element's doors become the room's exits, unless it has none. All exits get
            // the Exit flag.
            if (levelElement != null)
            {
                Door[] exitDoors = levelElement.GetComponentsInChildren<Door>();
                if (exitDoors.Length != 0)
                {
                    m_currentRoom.ExitDoors = exitDoors.ToList();
                }
            }

            foreach (Door doorRemote in m_currentRoom.ExitDoors)
            {
                doorRemote.Type |= Door.DoorType.Exit;
            }

            Door entranceDoor = m_currentRoom.Entrance.GetComponentInChildren<Door>();
            int temp = -1;

            if (m_doors.Length == 3)
            {
                temp = m_roomNameIndex - 1;
            }
            else if (m_fakeHUBIndex == 0)
            {
                temp = m_roomNameIndex - 2;
            }
            else if (m_fakeHUBIndex == 1)
            {
                temp = m_roomNameIndex == 1 ? 0 : 1;
            }
            else if (m_fakeHUBIndex == 2)
            {
                temp = m_roomNameIndex - 1;
            }

            

            // A hub becomes the floor hub. Its entrance is linked to the door stored by the
            // previous exit room, which joins consecutive floors.
            if (roomType.HasFlag(RoomType.HUB))
            {
                m_floorHUB = m_currentRoom;
                if (m_prevDoor != null)
                {
                    ConnectDoors(entranceDoor, m_currentRoom, m_prevDoor, m_prevDoor.Room);
                }
            }
            else if (roomType.HasFlag(RoomType.SegmentEnd))
            {
                ConnectDoors(entranceDoor, m_currentRoom, m_doors[temp], m_floorHUB);
                
                // In the demo, a segment end's exit loads the completion scene and is stored as
                // the door the next hub links to.
                if(GameManager.Instance.IsDemo && UtilityFunctions.TryGetComponentInChildren<Door>(levelElement.gameObject, out Door demoExit))
                {
                    demoExit.LoadSceneName = VillageManager.LoadScene.YouDidIt;
                    m_prevDoor = demoExit;
                    m_prevDoor.Room = m_currentRoom;
                    
                }

                m_exitDoor.Add(m_doors[temp]);
                m_exitDoor.Add(entranceDoor);
            }
            else if (roomType.HasFlag(RoomType.Exit))
            {
                // An exit room's end door is stored so the next floor's hub can link its entrance
                // to it.
                m_prevDoor = levelElement.GetComponentInChildren<Door>();
                m_prevDoor.Room = m_currentRoom;
                
                ConnectDoors(entranceDoor, m_currentRoom, m_doors[temp], m_floorHUB);

                m_exitDoor.Add(m_doors[temp]);
                m_exitDoor.Add(entranceDoor);
            }
            else
            {
                ConnectDoors(entranceDoor, m_currentRoom, m_doors[temp], m_floorHUB);
            }
        }

        /// <summary>
        /// Hubs start a new floor: the floor counter rises and room numbering restarts. The room
        /// prefab is instantiated at the origin with empty depth indices.
        /// </summary>
        private void InitializeCurrentRoom(RoomType roomType, Transform parent = null)
        {
            if (roomType.HasFlag(RoomType.HUB) || roomType.HasFlag(RoomType.LabHUB))
            {
                m_roomNameIndex = 0;
                m_floorNameIndex++;
            }

            m_currentRoom = Instantiate(m_roomPrefab, parent == null ? m_roomsParent : parent);
            m_currentRoom.transform.position = Vector3.zero;
            m_currentRoom.LastDepthLayerFromIndex = 0;
            m_currentRoom.FirstdepthLayerToIndex = 0;
            m_currentRoom.RoomType = roomType;
        }

        /// <summary>
        /// Names follow S&lt;segment&gt;_F&lt;floor&gt;_R&lt;room&gt;; for example, player segment
        /// 1, floor 4, room 2 give S02_F04_R02. Hubs end in _HUB. Unique rooms append the
        /// semi-unique name, or the room's existing name when there is none.
        /// </summary>
        private void SetRoomName()
        {
            string segmentNumber = GameManager.Instance.Player.Stats.SegmentID < 0 ? "1" : $"{(GameManager.Instance.Player.Stats.SegmentID + 1)}";
            string segmentPrefix = string.Format($"S0{segmentNumber}_F0{m_floorNameIndex}", Array.Empty<object>());
            if (m_currentRoom.RoomType.HasFlag(RoomType.HUB))
            {
                m_currentRoom.name = $"{segmentPrefix}_HUB";
                return;
            }

            if (m_currentRoom.RoomType.HasFlag(RoomType.Unique))
            {
                if (m_nameSuffix == string.Empty)
                {
                    m_currentRoom.name = $"{segmentPrefix}_R0{m_roomNameIndex}: {m_currentRoom.name}";
                    return;
                }

                m_currentRoom.name = $"{segmentPrefix}_R0{m_roomNameIndex}: {m_nameSuffix}";
                return;
            }

            m_currentRoom.name = $"{segmentPrefix}_R0{m_roomNameIndex}";
        }

        /// <summary>
        /// Instantiates a premade unique room from the weighted pool, names it, positions it and
        /// links its doors to the hub. A clue it carries is placed on a random hub element. The
        /// room is recorded as used so it is not drawn again.
        /// </summary>
        private Room GetUniqueRoom(RoomType type, Transform parent)
        {
            WeightedElement<Room> choice = WeightedElement<Room>.GetRandomWeightedElement(m_uniqueRooms);
            m_currentRoom = Instantiate(choice.Element, parent);
            // Removes the seven-character "(Clone)" suffix that Unity appends to instantiated
            // objects.
            m_currentRoom.name = m_currentRoom.name.Remove(m_currentRoom.name.Length - 7);
            RoomType current = type.HasFlag(RoomType.Cave) ? RoomType.CaveUnique : RoomType.Unique;
            m_currentRoom.RoomType = current;
            m_currentRoom.FloorID = m_floorNameIndex;
            m_currentRoom.TowerSegment = m_currentSegment;
            m_currentRoom.PostProcessing = GetPostProcessing(m_currentSegment);

            SetRoomName();
            SetRoomPosition();
            HandleDoors(current);

            if (m_currentRoom.UniqueClue != null && m_floorHUB.LevelElements != null && m_floorHUB.LevelElements.Count > 0)
            {
                int randomElement = UnityEngine.Random.Range(0, m_floorHUB.LevelElements.Count);
                LevelElement spawnElement = m_floorHUB.LevelElements[randomElement];
                Vector2 spawnPoint = new Vector2(Random.Range(spawnElement.InPointWorld.x, spawnElement.OutPointWorld.x), spawnElement.transform.position.y + 0.05f);
                Instantiate(m_currentRoom.UniqueClue, spawnPoint, Quaternion.identity, m_floorHUB.transform);
            }

            m_rooms.Add(m_currentRoom);

            if (m_currentRoom.RoomType.HasFlag(RoomType.Unique))
            {
                m_removedRooms.Add(choice);
            }

            if (m_deactivateRoomsOnStart)
            {
                m_currentRoom.gameObject.SetActive(false);
            }

            m_uniqueRooms = WeightedElement<Room>.RemoveFromList(m_uniqueRooms, m_removedRooms);

            m_currentRoom.SegmentType = SegmentManager.SegmentType.Dungeon;
            m_currentRoom.FloorType = (FloorTypes)(GameManager.Instance.Player.Stats.SegmentID + 1 < 2 ? 1 : 2);
            m_currentRoom.SegmentID = SegmentManager.Instance.CurrentlyCreating;

            return m_currentRoom;
        }

        public void DisableAllRooms()
        {
            m_roomsParent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Sizes the room and builds its visuals in order: bounds first, a ceiling only for segment
        /// 4, then borders, background and the two depth shapes.
        /// </summary>
        public void CreateRoomBounds(float overrideHeight)
        {
            Bounds bounds = SetRoomBounds(overrideHeight);
            if (SegmentManager.Instance.CurrentlyCreating == 4)
            {
                SpawnCeiling(bounds);
            }
            
            SetBlackBorders(bounds);
            SetBackground(bounds, m_topFloorColor);
            DepthBgShape(bounds, m_currentRoom.FirstdepthLayerToIndex, m_backgroundColor);
            BlackFgShape(bounds, m_currentRoom.LastDepthLayerFromIndex, m_backgroundColor);
        }

        [HeaderAttribute("Segment Four Ceiling Stuff")]
        [SerializeField] private GameObject m_segFourCeiling;
        [SerializeField] private GameObject m_segFourLine;

        /// <summary>
        /// Tiles the segment 4 ceiling sprite from the top-left corner in steps of 8 units until
        /// the room width is covered. It then adds a line stretched across the room, everything
        /// under a Foreground sorting group on the entrance.
        /// </summary>
        private void SpawnCeiling(Bounds bounds)
        {
            #region ceiling
            
            Vector3 size = bounds.size;
            Vector3 topLeft = bounds.center - bounds.extents + new Vector3(0, size.y, 0);

            //gets spriteRenderer to get pivot bounds for ceiling
            SpriteRenderer test = m_segFourCeiling.GetComponent<SpriteRenderer>();
            Vector3 testSpriteSize = test.bounds.size;
            //gets percentage length of ceiling pivot position
            float testSpritePivotLengthPercentage = testSpriteSize.x * test.sprite.pivot.x / test.sprite.rect.width;

            GameObject ceilingHolder = new GameObject("Ceiling");
            ceilingHolder.transform.SetParent(m_currentRoom.Entrance.transform);
            ceilingHolder.transform.localPosition = new Vector3(0, 7.45f, 0);
            SortingGroup sortingGroup = ceilingHolder.AddComponent<SortingGroup>();
            sortingGroup.sortingLayerName = "Foreground";
            sortingGroup.sortingOrder = 160;

            Vector3 instantiatePos = new Vector3(topLeft.x + testSpritePivotLengthPercentage,topLeft.y, 0);
            Instantiate(m_segFourCeiling, instantiatePos, Quaternion.identity, ceilingHolder.transform);

            for (var currentPos = instantiatePos;
                currentPos.x + 8 < topLeft.x + size.x;
                currentPos = new Vector3(currentPos.x + 8, currentPos.y, 0))
            {
                Vector3 position = new Vector3(currentPos.x + 8, currentPos.y, 0);
                Instantiate(m_segFourCeiling, position, Quaternion.identity, ceilingHolder.transform);
            }
            #endregion

            test = m_segFourLine.GetComponent<SpriteRenderer>();
            testSpriteSize = test.bounds.size;
            
            
            // Scale factor is the room width over the sprite width times 100; for example, width
            // 40 over sprite width 4 gives 1000.
            float testSpritePercentage = size.x / testSpriteSize.x * 100;

            Vector3 topLine = topLeft + new Vector3(size.x/2 , -3.69f, 0);
            GameObject line = Instantiate(m_segFourLine, topLine, Quaternion.identity, ceilingHolder.transform);
            line.transform.localScale = new Vector3(testSpritePercentage, line.transform.localScale.y, line.transform.localScale.z);


        }

        /// <summary>
        /// Stores the distinct item IDs already placed in the room, and separately the union of the
        /// item IDs that loot locations could produce.
        /// </summary>
        private void SetRoomItemLists()
        {
            PickupItem[] placedItems = m_currentRoom.GetComponentsInChildren<PickupItem>();
            List<int> duplicateEvader = new List<int>();
            foreach (PickupItem storedItem in placedItems)
            {
                if (!duplicateEvader.Contains(storedItem.ItemID))
                {
                    duplicateEvader.Add(storedItem.ItemID);
                }
            }

            m_currentRoom.SpawnedItemIDs = new List<int>(duplicateEvader);

            duplicateEvader.Clear();
            foreach (ILootLocation lootLocations in m_currentRoom.GetComponentsInChildren<ILootLocation>())
            {
                if (lootLocations.PotentialLootObjects.Count > 0)
                {
                    duplicateEvader = duplicateEvader.Union(lootLocations.PotentialLootObjects.Select(a => a.Element.ItemID)).ToList();
                }
            }

            m_currentRoom.PotentialItemIDs = new List<int>(duplicateEvader);
        }

        /// <summary>
        /// Links two doors to each other and to their rooms. If any argument is null, it logs an
        /// error and changes nothing.
        /// </summary>
        public static void ConnectDoors(Door doorA, Room roomA, Door doorB, Room roomB)
        {
            if (doorA == null || roomA == null || doorB == null || roomB == null)
            {
                DebugX.LogError("something's fishy!", DebugX.Team.Belrorix);
                return;
            }

            doorA.Room = roomA;
            doorA.TargetDoor = doorB;
            doorB.Room = roomB;
            doorB.TargetDoor = doorA;
        }

        /// <summary>
        /// Places a room on the running cursor. A hub starts a new row: the cursor drops by the
        /// tallest room plus 12, the hub is placed at x = size.x - min.x, and the cursor drops
        /// again by the hub height plus 12. Any other room shifts its left bound to the cursor and
        /// sits lower by its height or the tallest height so far. The cursor then moves right past
        /// it by 12. For example, cursor (0, -50), min.x -2, max.x 30 and tallest height 20 give
        /// position (2, -70), with the cursor ending at x = 44.
        /// </summary>
        public void SetRoomPosition(Room room = null)
        {
            if (room == null)
            {
                room = m_currentRoom;
            }

            if (room.RoomType.HasFlag(RoomType.HUB))
            {
                m_roomOffsetPosition.y -= m_roomVerticalOffsetHeight + 8f + 4f;
                m_roomOffsetPosition.x = 0f;
                room.transform.position = m_roomOffsetPosition + (room.BoundsLocal.size.x - room.BoundsLocal.min.x) * Vector3.right;
                m_roomOffsetPosition.y -= room.BoundsLocal.size.y + 8f + 4f;
            }
            else
            {
                m_roomVerticalOffsetHeight = Mathf.Max(room.BoundsLocal.size.y, m_roomVerticalOffsetHeight);
                m_roomOffsetPosition.x -= room.BoundsLocal.min.x;
                m_roomOffsetPosition.y -= Mathf.Max(room.BoundsLocal.size.y, m_roomVerticalOffsetHeight);
                room.transform.position = m_roomOffsetPosition;
                m_roomOffsetPosition.x += room.BoundsLocal.max.x + 8f + 4f;
            }
        }

        /// <summary>
        /// Outlines elements from below. It takes the first element's in and out points, then every
        /// point whose height changes by more than 0.1, then the last in point. The ends are
        /// stretched to the bounds, and each point is followed by its copy on the bounds floor. It
        /// also sets Direction to the first element's facing.
        /// </summary>
        private List<Vector3> GetPointsForVertexShape(Bounds bounds, List<LevelElement> elements, List<Vector3> points = null)
        {
            float tolerance = 0.1f;

            if (points == null)
            {
                points = new List<Vector3>();
            }

            Vector3 point = elements[0].InPointWorld;
            point.z = 0;
            Vector3 oldPoint = point;
            points.Add(point);

            Vector3 point2 = elements[0].OutPointWorld;
            point2.z = 0;
            points.Add(point2);

            Direction = elements[0].CurrentlyFacing;

            for (int i = 1; i < elements.Count; i++)
            {
                point = elements[i].InPointWorld;
                point2 = elements[i].OutPointWorld;
                point.z = 0;
                point2.z = 0;

                if (Mathf.Abs(point.y - oldPoint.y) > tolerance || Mathf.Abs(point2.y - oldPoint.y) > tolerance)
                {
                    points.Add(point);

                    if (i < elements.Count - 2)
                    {
                        points.Add(point2);
                    }

                    oldPoint = point;
                }

            }

            points.Add(elements.Last().InPointWorld);

            if (Direction == ElementDirection.Left)
            {
                Vector3 fixPoint = points[0];
                fixPoint.x = bounds.max.x;
                points[0] = fixPoint;

                fixPoint = points[points.Count - 1];
                fixPoint.x = bounds.min.x;
                points[points.Count - 1] = fixPoint;
            }
            else
            {
                Vector3 fixPoint = points[0];
                fixPoint.x = bounds.min.x;
                points[0] = fixPoint;

                fixPoint = points[points.Count - 1];
                fixPoint.x = bounds.max.x;
                points[points.Count - 1] = fixPoint;
            }

            // Inserting after each index while walking backwards interleaves the copies, giving
            // p0, p0 floor, p1, p1 floor and so on.
            for (int i = points.Count - 1; i >= 0; i--)
            {
                Vector3 newPoint = points[i];
                newPoint.y = bounds.min.y;
                points.Insert(i + 1, newPoint);
            }

            return points;
        }

        /// <summary>
        /// Outlines elements against the top of the bounds. It runs from the top corner on the
        /// start side, to the top above the first element, through every height change, and to the
        /// last point. For big stairs the last point is 8 units past the in point. It then goes up
        /// to the top and to the far top corner, and each point is followed by its copy on the
        /// bounds floor. It also overwrites Direction.
        /// </summary>
        private List<Vector3> GetPointsForUpperVertexShape(Bounds bounds, List<LevelElement> elements, List<Vector3> points = null)
        {
            float tolerance = 0.1f;

            if (points == null)
            {
                points = new List<Vector3>();
            }

            Direction = elements[0].CurrentlyFacing;

            Vector3 cornerPoint = Direction == ElementDirection.Right ? new Vector3(bounds.min.x, bounds.max.y, 0) : new Vector3(bounds.max.x, bounds.max.y, 0);
            Vector3 point;
            Vector3 oldPoint = cornerPoint;
            points.Add(cornerPoint);

            point = new Vector3(elements[0].InPointWorld.x, bounds.max.y, 0);
            points.Add(point);

            for (int i = 0; i < elements.Count; i++)
            {
                var a = elements[i].InPointWorld;
                var b = elements[i].OutPointWorld;
                a.z = 0;
                b.z = 0;

                if (Mathf.Abs(a.y - oldPoint.y) > tolerance || Mathf.Abs(b.y - oldPoint.y) > tolerance)
                {
                    points.Add(a);

                    if (i < elements.Count - 2)
                    {
                        points.Add(b);
                    }

                    oldPoint = a;
                }
            }

            Vector3 lastPoint = elements.Last().ElementType.HasFlag(LevelElementType.BigStairs) ? elements.Last().InPointWorld + new Vector3(Direction == ElementDirection.Left ? -8 : 8, 0, 0) : elements.Last().OutPointWorld;

            points.Add(lastPoint);
            lastPoint = new Vector3(lastPoint.x, bounds.max.y, 0);
            points.Add(lastPoint);

            lastPoint = Direction == ElementDirection.Right ? new Vector3(bounds.max.x, bounds.max.y, 0) : new Vector3(bounds.min.x, bounds.max.y, 0);

            points.Add(lastPoint);

            for (int i = points.Count - 1; i >= 0; i--)
            {
                Vector3 newPoint = points[i];
                newPoint.y = bounds.min.y;
                points.Insert(i + 1, newPoint);
            }

            return points;
        }

        /// <summary>
        /// Elements before the first depth layer get a background shape in the secondary colour.
        /// Without depth layers the shape is disabled.
        /// </summary>
        private void DepthBgShape(Bounds bounds, int depthLayerFromIndex, Color color)
        {
            if (depthLayerFromIndex > 0)
            {
                List<LevelElement> depthLevelElements = m_currentRoom.LevelElements.GetRange(0, depthLayerFromIndex);

   
                List<Vector3> points = GetPointsForUpperVertexShape(bounds, depthLevelElements, null);

                m_currentRoom.DepthBgShape.Create(points.ToArray(), color);
            }
            else
            {
                m_currentRoom.DepthBgShape.enabled = false;
            }
        }

        /// <summary>
        /// Covers the elements from the last depth layer's start. When there are earlier elements,
        /// the preceding element's edge collider points are prepended in reverse, with the first
        /// point doubled. The shape is created only when the room has no depth layers.
        /// </summary>
        private void BlackFgShape(Bounds bounds, int blackOverlayFromElementIndex, Color color)
        {
            List<LevelElement> depthLevelElements = m_currentRoom.LevelElements.GetRange(blackOverlayFromElementIndex, m_currentRoom.LevelElements.Count - blackOverlayFromElementIndex);

            if (depthLevelElements.Count > 0)
            {
                List<Vector3> points = new List<Vector3>();

                if (blackOverlayFromElementIndex > 0)
                {
                    EdgeCollider2D collider = m_currentRoom.LevelElements[blackOverlayFromElementIndex - 1].GetComponentInChildren<EdgeCollider2D>();

                    for (int i = collider.points.Length - 1; i >= 0; i--)
                    {
                        points.Add(collider.transform.TransformPoint(collider.points[i]));
                    }

                    points.Insert(0, points[0]);
                }

                points = GetPointsForUpperVertexShape(bounds, depthLevelElements, points);

                if (m_currentRoom.DepthLayers == 0)
                {
                    m_currentRoom.DepthFgShape.Create(points.ToArray(), color);
                }
            }
        }

        /// <summary>
        /// Height comes from every element's in and out points, and width and depth from all
        /// renderers under the element parent. The fixed padding is then added, or the override
        /// height at the top. The collider is resized to the bounds, with its offset in room space.
        /// For example, elements spanning y 0 to 6 and renderers spanning x -3 to 40 give min (-2,
        /// -5) and max (39, 13).
        /// </summary>
        private Bounds SetRoomBounds(float overrideHeight)
        {
            Bounds bounds = new Bounds();

            Vector3 maxBounds = Vector3.negativeInfinity;
            Vector3 minBounds = Vector3.positiveInfinity;

            for (int i = 0; i < m_currentRoom.LevelElements.Count; i++)
            {
                float inPointY = m_currentRoom.LevelElements[i].InPointWorld.y;
                float outPointY = m_currentRoom.LevelElements[i].OutPointWorld.y;
                maxBounds.y = Mathf.Max(maxBounds.y, Mathf.Max(inPointY, outPointY));
                minBounds.y = Mathf.Min(minBounds.y, Mathf.Min(inPointY, outPointY));
            }

            Renderer[] renderers = m_currentRoom.LevelElementParent.GetComponentsInChildren<Renderer>();

            for (int i = 0; i < renderers.Length; i++)
            {
                maxBounds.x = Mathf.Max(maxBounds.x, renderers[i].bounds.max.x);
                maxBounds.z = Mathf.Max(maxBounds.z, renderers[i].bounds.max.z);
                minBounds.x = Mathf.Min(minBounds.x, renderers[i].bounds.min.x);
                minBounds.z = Mathf.Min(minBounds.z, renderers[i].bounds.min.z);
            }

            minBounds.x += m_roomBoundsOffsetMin.x;
            minBounds.y += m_roomBoundsOffsetMin.y;
            maxBounds.x += m_roomBoundsOffsetMax.x;
            maxBounds.y += overrideHeight == -1 ? m_roomBoundsOffsetMax.y : overrideHeight;
            bounds.SetMinMax(minBounds, maxBounds);
            m_currentRoom.BoundsLocal = bounds;

            if (m_currentRoom.RoomCollider)
            {
                m_currentRoom.RoomCollider.size = bounds.size;
                m_currentRoom.RoomCollider.offset = m_currentRoom.transform.InverseTransformPoint(bounds.center);
            }

            return bounds;
        }

        /// <summary>
        /// Top and bottom strips are the room width plus 4 wide and 4 tall, centred 2 units outside
        /// the bounds. Side strips are 4 wide and the height plus 6 tall. For example, 40 by 20
        /// bounds with a unit sprite scale to (44, 4) and (4, 26).
        /// </summary>
        private void SetBlackBorders(Bounds bounds)
        {
            SpriteRenderer currentBorder = m_currentRoom.Borders[0];

            Vector3 scaleHorizontal = Vector3.one;
            scaleHorizontal.x = (bounds.size.x + m_blackBorderWidth * 2) / currentBorder.sprite.bounds.size.x;
            scaleHorizontal.y = m_blackBorderWidth * 2 / currentBorder.sprite.bounds.size.y;


            currentBorder.transform.position = new Vector2(bounds.center.x, bounds.max.y + m_blackBorderWidth);
            currentBorder.transform.localScale = scaleHorizontal;

            currentBorder = m_currentRoom.Borders[1];
            currentBorder.transform.position = new Vector2(bounds.center.x, bounds.min.y - m_blackBorderWidth);
            currentBorder.transform.localScale = scaleHorizontal;

            currentBorder = m_currentRoom.Borders[2];

            Vector3 scaleVertical = Vector3.one;
            scaleVertical.x = m_blackBorderWidth * 2 / currentBorder.sprite.bounds.size.x;
            scaleVertical.y = (bounds.size.y + m_roomOffsetValue * 2 - m_blackBorderWidth) / currentBorder.sprite.bounds.size.y;

            currentBorder.transform.position = new Vector2(bounds.max.x + m_blackBorderWidth, bounds.center.y);
            currentBorder.transform.localScale = scaleVertical;

            currentBorder = m_currentRoom.Borders[3];
            currentBorder.transform.position = new Vector2(bounds.min.x - m_blackBorderWidth, bounds.center.y);
            currentBorder.transform.localScale = scaleVertical;
        }


        /// <summary>
        /// Stretches the background to the bounds in the top-floor colour. It anchors the wall
        /// pattern and both rim lights at the top-left, 0.82 above the top, and sets their draw
        /// order.
        /// </summary>
        private void SetBackground(Bounds bounds, Color color)
        {
            SpriteRenderer background = m_currentRoom.Background;
            if (background)
            {
                background.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
                background.sortingOrder = 8;
                background.color = color;

                Vector3 scale = Vector3.one;
                scale.x = bounds.size.x / background.sprite.bounds.size.x;
                scale.y = bounds.size.y / background.sprite.bounds.size.y;

                background.transform.localScale = scale;
                background.transform.position = bounds.center;
                background.transform.parent = m_currentRoom.transform;
            }

            if (m_currentRoom.WallPattern)
            {
                float xPositonOffset = -(bounds.size.x / 2);
                float yPositonOffset = (bounds.size.y / 2) + 0.82f;
                m_currentRoom.WallPattern.transform.position = bounds.center + new Vector3(xPositonOffset, yPositonOffset, 0);
                m_currentRoom.RimLightPattern.transform.position = bounds.center + new Vector3(xPositonOffset, yPositonOffset, 0);
                m_currentRoom.RimLightPatternWindow.transform.position = bounds.center + new Vector3(xPositonOffset, yPositonOffset, 0);

                float sizeX = Mathf.Abs(bounds.max.x - bounds.min.x);
                float sizeY = Mathf.Abs(bounds.max.y - bounds.min.y);

                m_currentRoom.WallPattern.size = new Vector2(sizeX, sizeY);
                m_currentRoom.RimLightPattern.size = new Vector2(sizeX, sizeY);
                m_currentRoom.RimLightPatternWindow.size = new Vector2(sizeX, sizeY);

                m_currentRoom.WallPattern.sortingOrder = 10;
                m_currentRoom.RimLightPattern.sortingOrder = 12;
                m_currentRoom.RimLightPatternWindow.sortingOrder = 11;
            }
        }

        private void ResetAllowedElementsListCache()
        {
            m_forceCacheRefilter = true;
            cacheRules.Clear();
        }

        /// <summary>
        /// If the rules match the snapshot and no refilter is forced, only the direction filter is
        /// reapplied, and only after a turn. Otherwise the snapshot is refreshed and every rule
        /// runs.
        /// </summary>
        private void FilterAllowedElementsListIfRulesChanged()
        {
            if (!m_forceCacheRefilter && m_rules.Count == cacheRules.Count && m_rules.SequenceEqual(cacheRules))
            {
                if (Direction != m_prevDirection)
                {
                    if (Direction != m_prevDirection)
                    {
                        m_onUpperLevel = false;
                    }

                    if (Direction == ElementDirection.Left)
                    {
                        m_allowedElements = m_allowedElements.FindAll(e => e.Element.ElementDirection != ElementDirection.Right);
                    }

                    if (Direction == ElementDirection.Right)
                    {
                        m_allowedElements = m_allowedElements.FindAll(e => e.Element.ElementDirection != ElementDirection.Left);
                    }
                }
            }
            else
            {
                cacheRules.Clear();
                cacheRules.AddRange(m_rules);
                FilterLevelElementsList(ref m_allowedElements);
            }
        }

        /// <summary>
        /// Removes elements having the flag, or with remove false keeps only those.
        /// </summary>
        private void FilterElementType(LevelElementType type, bool remove = true)
        {
            if (remove)
            {
                m_allowedElements = m_allowedElements.FindAll(e => !e.Element.ElementType.HasFlag(type));
            }
            else
            {
                m_allowedElements = m_allowedElements.FindAll(e => e.Element.ElementType.HasFlag(type));
            }
        }

        private void FilterDirection(ElementDirection direction, bool remove = true)
        {
            if (remove)
            {
                m_allowedElements = m_allowedElements.FindAll(e => e.Element.ElementDirection != direction);
            }
            else
            {
                m_allowedElements = m_allowedElements.FindAll(e => e.Element.ElementDirection == direction);
            }
        }

        /// <summary>
        /// Runs rules newest first and skips null entries. It then removes elements facing away
        /// from Direction.
        /// </summary>
        private void FilterLevelElementsList(ref List<WeightedElement<LevelElement>> elements)
        {
            for (int i = m_rules.Count - 1; i >= 0; i--)
            {
                if (m_rules[i] != null)
                {
                    m_rules[i].Evaluate(this, ref elements);
                }
            }

            if (Direction == ElementDirection.Left)
            {
                FilterDirection(ElementDirection.Right);
            }

            if (Direction == ElementDirection.Right)
            {
                FilterDirection(ElementDirection.Left);
            }

            m_allowedElements.FindAll(e => e.Element.ElementDirection == ElementDirection.Any);

        }

        /// <summary>
        /// Returns the Evaluate waypoints with more than one evaluate target, lowest first. It logs
        /// an error but still returns when there are not exactly two.
        /// </summary>
        private List<Transform> GetUpperAndLowerEvaluateWaypoint(LevelElement element)
        {
            List<Waypoint> waypoints = new List<Waypoint>(element.gameObject.GetComponentsInChildren<Waypoint>());

            waypoints = waypoints.Where(a => a.WaypointType == Waypoint.WaypointTypes.Evaluate && a.EvaluateWaypoints.Length > 1).OrderBy(b => b.transform.position.y).ToList();

            if (waypoints.Count != 2)
            {
                Debug.LogError($"{element.gameObject.name} has not the right number of evaluate waypoints ({waypoints.Count})");
            }

            return waypoints.Select(a => a.transform).ToList();
        }

        protected virtual void OnDrawGizmos()
        {
        }

        /// <summary>
        /// Computes the union of all room collider bounds, padded 4 units horizontally and 3
        /// vertically. With no rooms it only logs a warning.
        /// </summary>
        private void SetLevelBounds()
        {
            if (m_rooms.Count > 0)
            {
                Bounds bounds = new Bounds();

                Vector3 maxBounds = Vector3.negativeInfinity;
                Vector3 minBounds = Vector3.positiveInfinity;

                for (int i = 0; i < m_rooms.Count; i++)
                {
                    if (m_rooms[i].TryGetComponent(out Collider2D collider))
                    {
                        maxBounds = Vector3.Max(maxBounds, collider.bounds.max);
                        minBounds = Vector3.Min(minBounds, collider.bounds.min);
                    }
                }

                float offset = 4;

                minBounds.x -= offset;
                maxBounds.x += offset;

                minBounds.y -= offset - 1;
                maxBounds.y += offset - 1;

                bounds.SetMinMax(minBounds, maxBounds);
            }
            else
            {
                Debug.LogWarning("Could not set level bounds, rooms list is empty.");
            }
        }

        /// <summary>
        /// Uses Destroy while playing and DestroyImmediate in the editor.
        /// </summary>
        public void DestroyRooms()
        {
            for (int i = 0; i < m_rooms.Count; i++)
            {
                if (Application.isPlaying)
                {
                    Destroy(m_rooms[i].gameObject);
                }
                else
                {
                    DestroyImmediate(m_rooms[i].gameObject);
                }
            }
        }

        /// <summary>
        /// These compare ElementType for equality, so an element that combines these flags with
        /// others is not removed.
        /// </summary>
        private void FilterOutStairs()
        {
            m_allowedElements = m_allowedElements.FindAll(e => e.Element.ElementType != LevelElementType.Stairs && e.Element.ElementType != LevelElementType.BigStairs);
        }
        private void FilterOutTraps()
        {
            m_allowedElements = m_allowedElements.FindAll(e => e.Element.ElementType != LevelElementType.Trap);
        }
        public void AddLevelElementToPrefabsWeights(LevelElement levelElement)
        {
            // Adds the element to the regular pool at weight 0.25.
            m_regularElements.Add(new WeightedElement<LevelElement>(levelElement, .25f));
        }

        /// <summary>
        /// Hub layouts chosen in GenerateRoom. None is never kept, because the roll is repeated
        /// until another value comes up.
        /// </summary>
        private enum HUBArchitecture
        {
            None = 0,
            AED = 1,
            EAD = 2,
            EDA = 3,
        }
    }
}

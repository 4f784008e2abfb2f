/*
 * Holds every tunable for generating one tower segment as an asset made in the editor: the segment
 * value, floor count and difficulty numbers, percent chances for traps, enemies, chests, kitchens
 * and decoration, and weighted lists of rooms and level elements to pick from. Values are authored
 * in the Inspector through the serialized private fields, and generation code reads them through
 * the properties. Several properties also have setters, which change the value on the shared asset
 * instance, so every reader of the same asset sees the change. OnValidate is the only logic here;
 * when the normalize toggle is on, it rewrites six of the weighted lists after each edit.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower.Evelius;
using LuckyTower.Utilities;
using static LuckyTower.SegmentManager;

namespace LuckyTower.RoomGeneration {
    [CreateAssetMenu(fileName = "Segment Configuration", menuName = "Lucky Tower/Segment Configuration")]
    public class SegmentConfiguration : ScriptableObject {
        /// <summary>
        /// The setter swaps the whole list reference on the asset, so code that assigns here
        /// changes what every other user of this configuration reads. The same holds for the other
        /// properties with setters below.
        /// </summary>
        public List<WeightedElement<Room>> FloorHUBs {
            get => m_floorHUBs;
            set => m_floorHUBs = value;
        }
        /// <summary>
        /// Read-only; this and the other getter-only properties can be set only through the
        /// serialized field in the Inspector.
        /// </summary>
        public TowerSegment Segment => m_segment;
        public int FloorCount {
            get => m_floorCount;
            set => m_floorCount = value;
        }
        /// <summary>
        /// The property name is spelled like its backing field, and callers must use it as written.
        /// </summary>
        public int BaseDifficuty => m_baseDifficuty;
        public int DifficultyIncrement => m_difficultyIncrement;
        /// <summary>
        /// Edited between 0.1 and 10 and defaults to 1.
        /// </summary>
        public float SemiDifficultyMultiplier => m_semiDifficultyMultiplier;
        public Vector2Int UniqueRoomRange => m_uniqueRoomRange;
        public List<WeightedElement<Room>> UniqueRooms {
            get => m_uniqueRooms;
            set => m_uniqueRooms = value;
        }
        public List<WeightedElement<SemiUniqueConfig>> SemiUniqueRooms {
            get => m_semiUniqueRooms;
            set => m_semiUniqueRooms = value;
        }
        /// <summary>
        /// Defaults to -1 and has no setter here, unlike SemiUniqueConfig.OverrideRoomHeight, which
        /// can be changed at runtime.
        /// </summary>
        public float OverrideRoomHeight => m_overrideRoomHeight; 

        /// <summary>
        /// The integer probabilities below are edited as percentages from 0 to 100. Range only
        /// limits Inspector input, so a value already in the serialized data is passed through as
        /// stored.
        /// </summary>
        public int TrapProbability => m_trapProbability;
        public int TrapWallProbability => m_trapWallProbability;
        public int DoorTrapProbability => m_doorTrapProbability;
        public int ThreeDoorSpecialProbability => m_threeDoorSpecialProbability;
        public int LockedChestProbability => m_lockedChestProbability;
        public int EnemyProbability => m_enemyProbability;
        /// <summary>
        /// The property name is spelled differently from its field m_enemyOnlyProbability. Callers
        /// depend on the property spelling and saved data depends on the field spelling, so neither
        /// can be renamed on its own.
        /// </summary>
        public int EnemyOnlyProbablity => m_enemyOnlyProbability;
        public List<WeightedElement<LevelElement>> RegularElements {
            get => m_regularElements;
            set => m_regularElements = value;
        }
        public List<WeightedElement<LevelElement>> AutomatenPlatforms {
            get => m_automatenPlatforms;
            set => m_automatenPlatforms = value;
        }
        public List<WeightedElement<LevelElement>> AutomatenRoomEnd {
            get => m_automatenRoomEnd;
            set => m_automatenRoomEnd = value;
        }
        public List<WeightedElement<LevelElement>> CompanionElements {
            get => m_companionElements;
            set => m_companionElements = value;
        }
        public List<WeightedElement<LevelElement>> TrapElements {
            get => m_trapElements;
            set => m_trapElements = value;
        }
        public List<WeightedElement<LevelElement>> EnemyElements {
            get => m_enemyElements;
            set => m_enemyElements = value;
        }
        public AnimationCurve EnemyDifficulty => m_enemyDifficulty;
        public List<WeightedElement<LevelElement>> EndElements {
            get => m_endElements;
            set => m_endElements = value;
        }
        public List<WeightedElement<LevelElement>> LockedChests {
            get => m_lockedChests;
            set => m_lockedChests = value;
        }
        public Decoration FloorCounter => m_floorCounter;
        public GameObject BackgroundParallax => m_backgroundParallax;
        public LevelElement Wall => m_wall;
        public List<WeightedElement<LevelElement>> TrapWalls {
            get => m_trapWalls;
            set => m_trapWalls = value;
        }
        /// <summary>
        /// These door, lab, HUB and dead-end lists have no setters. Unlike the base element lists,
        /// their fields have no initializers.
        /// </summary>
        public List<WeightedElement<LevelElement>> Entrances => m_entrances;
        public List<WeightedElement<LevelElement>> Exits => m_exits;
        public List<WeightedElement<LevelElement>> TrapDoorsEntrance => m_trapDoorsEntrance;
        public List<WeightedElement<LevelElement>> TrapDoorsExit => m_trapDoorsExit;
        public List<WeightedElement<LevelElement>> LabExits => m_labExits;
        public List<WeightedElement<LevelElement>> LabKeys => m_labKeys;
        public List<WeightedElement<LevelElement>> SegmentEnds => m_segmentEnds;
        public List<WeightedElement<LevelElement>> ThreeDoors => m_threeDoors;
        public List<WeightedElement<LevelElement>> ThreeDoorsRoomCenter => m_threeDoorsRoomCenter;
        public List<WeightedElement<GameObject>> ThreeDoorVariants {
            get => m_threeDoorVariants;
            set => m_threeDoorVariants = value;
        }
        public List<WeightedElement<LevelElement>> HubGateElements => m_hubGateElements;
        /// <summary>
        /// The backing field has no SerializeField, so Unity neither saves it with the asset nor
        /// shows it in the Inspector. It starts false, and only this setter changes it.
        /// </summary>
        public bool ForceKitchen {
            get => m_forceKitchen;
            set => m_forceKitchen = value;
        }
        /// <summary>
        /// An integer percentage from 0 to 100, like the trap and enemy chances.
        /// </summary>
        public int KitchenChance => m_kitchenChance;
        public LevelElement Cauldron => m_cauldron;
        public LevelElement WitchPlatform => m_witchPlatform;
        public LevelElement BalconyEntrance => m_balconyEntrance;
        public LevelElement BalconyExit => m_balconyExit;
        public List<WeightedElement<LevelElement>> DeadEnd => m_deadEnd;
        public Vector2 DecorationHeightRange => m_decorationHeightRange;
        public int MinLevelElements => m_minLevelElements;
        public int MaxLevelElements => m_maxLevelElements;
        public int MinCauldronElements => m_minCauldronElements;
        public int MaxCauldronElements => m_maxCauldronElements;
        public List<WeightedElement<GameObject>> TrapItems {
            get => m_trapItems;
            set => m_trapItems = value;
        }
        public int TrapItemProbability => m_trapItemProbability;
        public DecorationLibrary DecorationLibrary => m_decorationLibrary;
        public int ComfyProbability => m_comfyProbability;
        public int PatternProbability => m_patternProbability;
        public int FlexibleProbability => m_flexibleProbability;
        public int CornerProbability => m_cornerProbability;
        /// <summary>
        /// Unlike the integer percentages, this is a float edited from 0 to 1 and defaults to 0.5,
        /// so callers must not treat it on the 0 to 100 scale.
        /// </summary>
        public float GooChance => m_gooChance;
        /// <summary>
        /// A float edited from 0 to 100, where the other foreground fractions use 0 to 1.
        /// </summary>
        public float ForegroundElementsProbability {
            get => m_foregroundElementsProbability;
            set => m_foregroundElementsProbability = value;
        }
        public Vector2Int ForegroundCeilingElementRange {
            get => m_foregroundCeilingElementRange;
            set => m_foregroundCeilingElementRange = value;
        }
        public Vector2Int ForegroundFloorElementRange {
            get => m_foregroundFloorElementRange;
            set => m_foregroundFloorElementRange = value;
        }
        public float ForegroundElementHeightVariation {
            get => m_foregroundElementHeightVariation;
            set => m_foregroundElementHeightVariation = value;
        }
        /// <summary>
        /// Edited from 0 to 1 and defaults to 1.
        /// </summary>
        public float RoomSpaceWithForegroundElements {
            get => m_roomSpaceWithForegroundElements;
            set => m_roomSpaceWithForegroundElements = value;
        }
        /// <summary>
        /// The comfy and uncomfy ceiling and floor lists start as empty lists, so a new asset
        /// yields an empty list rather than null.
        /// </summary>
        public List<WeightedElement<GameObject>> ForegroundCeilingElementsUncomfy {
            get => m_foregroundCeilingElementsUncomfy;
            set => m_foregroundCeilingElementsUncomfy = value;
        }
        public List<WeightedElement<GameObject>> ForegroundFloorElementsUncomfy {
            get => m_foregroundFloorElementsUncomfy;
            set => m_foregroundFloorElementsUncomfy = value;
        }
        public List<WeightedElement<GameObject>> ForegroundCeilingElementsComfy {
            get => m_foregroundCeilingElementsComfy;
            set => m_foregroundCeilingElementsComfy = value;
        }
        public List<WeightedElement<GameObject>> ForegroundFloorElementsComfy {
            get => m_foregroundFloorElementsComfy;
            set => m_foregroundFloorElementsComfy = value;
        }
        public EveliusSettings EveliusSettings => m_eveliusSettings;
        /// <summary>
        /// Nothing is stored here; each read forwards MoodRange from the assigned EveliusSettings.
        /// </summary>
        public Vector2Int EveliusMoodRange => m_eveliusSettings.MoodRange;
        public LevelElement CompanionStairs => m_companionStairs;
        public LevelElement EveliusStairs => m_eveliusStairs;
        public LevelElement BigStairs => m_bigStairs;

        /// <summary>
        /// Field order and the Header attributes only shape the Inspector layout. Unity stores
        /// values by field name, so renaming a serialized field drops its saved value, while
        /// reordering fields does not.
        /// </summary>
        [Header("Aesthetics")]
        [SerializeField]
        private Decoration m_floorCounter;
        [Space]
        [SerializeField]
        private GameObject m_backgroundParallax;

        [Header("Walls")]
        [SerializeField]
        private LevelElement m_wall;
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_trapWalls;

        [Header("Foreground Parallax Elements")]
        [SerializeField, Range(0f, 100f)]
        private float m_foregroundElementsProbability;
        /// <summary>
        /// Both foreground count ranges default to (1,1).
        /// </summary>
        [SerializeField, MinMaxSlider(0, 10)]
        private Vector2Int m_foregroundCeilingElementRange = Vector2Int.one;
        [SerializeField, MinMaxSlider(0, 10)]
        private Vector2Int m_foregroundFloorElementRange = Vector2Int.one;
        /// <summary>
        /// Edited from 0 to 10.
        /// </summary>
        [SerializeField, Range(0f, 10f)]
        private float m_foregroundElementHeightVariation;
        [SerializeField, Range(0f, 1f)]
        private float m_roomSpaceWithForegroundElements = 1f;
        [SerializeField]
        private List<WeightedElement<GameObject>> m_foregroundCeilingElementsUncomfy = new List<WeightedElement<GameObject>>();
        [SerializeField]
        private List<WeightedElement<GameObject>> m_foregroundFloorElementsUncomfy = new List<WeightedElement<GameObject>>();
        [SerializeField]
        private List<WeightedElement<GameObject>> m_foregroundCeilingElementsComfy = new List<WeightedElement<GameObject>>();
        [SerializeField]
        private List<WeightedElement<GameObject>> m_foregroundFloorElementsComfy = new List<WeightedElement<GameObject>>();

        /// <summary>
        /// Unlike the unique and semi-unique room lists below, this list has no initializer.
        /// </summary>
        [SerializeField]
        private List<WeightedElement<Room>> m_floorHUBs;
        [SerializeField]
        private List<WeightedElement<Room>> m_uniqueRooms = new List<WeightedElement<Room>>();
        [SerializeField]
        private List<WeightedElement<SemiUniqueConfig>> m_semiUniqueRooms = new List<WeightedElement<SemiUniqueConfig>>();
        /// <summary>
        /// The base element lists are initialized empty, so a newly created asset reads empty lists
        /// rather than null.
        /// </summary>
        [Header("Base Elements")]
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_regularElements = new List<WeightedElement<LevelElement>>();
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_trapElements = new List<WeightedElement<LevelElement>>();
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_enemyElements = new List<WeightedElement<LevelElement>>();
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_automatenPlatforms = new List<WeightedElement<LevelElement>>();
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_automatenRoomEnd = new List<WeightedElement<LevelElement>>();
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_endElements = new List<WeightedElement<LevelElement>>();
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_lockedChests = new List<WeightedElement<LevelElement>>();
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_companionElements = new List<WeightedElement<LevelElement>>();
        /// <summary>
        /// Holds GameObject prefabs rather than LevelElement entries, unlike the other lists in
        /// this group.
        /// </summary>
        [SerializeField]
        private List<WeightedElement<GameObject>> m_trapItems = new List<WeightedElement<GameObject>>();
        /// <summary>
        /// No initializer; the curve comes entirely from the Inspector.
        /// </summary>
        [SerializeField]
        private AnimationCurve m_enemyDifficulty;
        [Header("Doors")]
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_entrances;
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_exits;
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_trapDoorsEntrance;
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_trapDoorsExit;
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_segmentEnds;
        [SerializeField]
        private LevelElement m_balconyEntrance;
        [SerializeField]
        private LevelElement m_balconyExit;

        /// <summary>
        /// The lab and cave lists are exposed only through getter-only properties.
        /// </summary>
        [Header("Lab")]
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_labExits;
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_labKeys;

        [Header("Cave")]
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_deadEnd;

        [Header("HUB")]
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_threeDoors;
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_threeDoorsRoomCenter;
        /// <summary>
        /// Weighted GameObject prefabs, exposed with a setter, while the other HUB lists are
        /// read-only.
        /// </summary>
        [SerializeField]
        private List<WeightedElement<GameObject>> m_threeDoorVariants;
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_hubGateElements;

        [Header("Witch Kitchen")]
        private bool m_forceKitchen = false;
        /// <summary>
        /// An int under a float Range attribute, so the Inspector edits it as a whole number from 0
        /// to 100.
        /// </summary>
        [SerializeField, Range(0f, 100f)]
        private int m_kitchenChance;
        [SerializeField]
        private LevelElement m_cauldron;
        [SerializeField]
        private LevelElement m_witchPlatform;

        [Header("Evelius")]
        [SerializeField]
        private EveliusSettings m_eveliusSettings;
        [SerializeField]
        private LevelElement m_companionStairs;
        [SerializeField]
        private LevelElement m_eveliusStairs;
        [SerializeField]
        private LevelElement m_bigStairs;

        [Header("Base Settings")]
        [SerializeField]
        private TowerSegment m_segment;
        /// <summary>
        /// Defaults to 5 and can be changed at runtime through the FloorCount setter.
        /// </summary>
        [SerializeField]
        private int m_floorCount = 5;
        /// <summary>
        /// Renaming this field or the ones around it to fix spelling would drop values already
        /// saved in assets.
        /// </summary>
        [Space]
        [SerializeField]
        private int m_baseDifficuty = 5;
        [SerializeField]
        private int m_difficultyIncrement = 1;
        [SerializeField, Range(0.1f, 10f)]
        private float m_semiDifficultyMultiplier = 1f;
        /// <summary>
        /// -1 is the default, matching the default in SemiUniqueConfig.
        /// </summary>
        [SerializeField]
        private float m_overrideRoomHeight = -1f;
        /// <summary>
        /// Defaults to (1,1).
        /// </summary>
        [SerializeField, MinMaxSlider(0, 10)]
        private Vector2Int m_uniqueRoomRange = Vector2Int.one;
        [Header("Level Elements")]
        [SerializeField, Range(0f, 100f)]
        private int m_trapProbability;
        [SerializeField, Range(0f, 100f)]
        private int m_trapWallProbability;
        [SerializeField, Range(0f, 100f)]
        private int m_doorTrapProbability;
        [SerializeField, Range(0f, 100f)]
        private int m_threeDoorSpecialProbability;
        [SerializeField, Range(0f, 100f)]
        private int m_lockedChestProbability;
        [SerializeField, Range(0f, 100f)]
        private int m_enemyProbability;
        [SerializeField, Range(0f, 100f)]
        private int m_trapItemProbability;
        /// <summary>
        /// This group mixes scales: the first field is an integer percentage, and the goo chance is
        /// a fraction from 0 to 1.
        /// </summary>
        [Header("Special Rooms")]
        [SerializeField, Range(0f, 100f)]
        private int m_enemyOnlyProbability;
        [SerializeField, Range(0f, 1f)]
        private float m_gooChance = 0.5f;
        [Header("Additional stuff...")]
        [SerializeField]
        private int m_minLevelElements = 5;
        [SerializeField]
        private int m_maxLevelElements = 10;
        [SerializeField]
        private int m_minCauldronElements = 5;
        [SerializeField]
        private int m_maxCauldronElements = 10;
        /// <summary>
        /// A float range defaulting to (1,2), unlike the Vector2Int count ranges elsewhere in this
        /// asset.
        /// </summary>
        [SerializeField, MinMaxSlider(0, 3f)]
        private Vector2 m_decorationHeightRange = new Vector2(1, 2);

        [Header("Decoration")]
        [SerializeField]
        private DecorationLibrary m_decorationLibrary;
        /// <summary>
        /// The decoration chances below are integer percentages from 0 to 100.
        /// </summary>
        [SerializeField, Range(0f, 100f)]
        private int m_comfyProbability;
        [SerializeField, Range(0f, 100f)]
        private int m_patternProbability;
        [SerializeField, Range(0f, 100f)]
        private int m_flexibleProbability;
        [SerializeField, Range(0f, 100f)]
        private int m_cornerProbability;

        /// <summary>
        /// Inspector helpers. m_normalize is read only by OnValidate and has no property, so
        /// generation code never sees it.
        /// </summary>
        [Header("Inspector Settings")]
        [Space]
        [SerializeField]
        bool m_normalize;
        [SerializeField]
        bool m_colorize;

        /// <summary>
        /// Unity calls this in the editor when the asset loads or a value changes in the Inspector.
        /// While m_normalize stays on, each of the six lists is replaced with whatever
        /// NormalizeProbabilites returns, so the step runs again after every edit. The floor HUB,
        /// semi-unique, Automaten, companion, locked chest, trap wall, trap item variant and door
        /// lists are left as authored.
        /// </summary>
        private void OnValidate() {
            if (m_normalize) {
                m_uniqueRooms = WeightedElement<Room>.NormalizeProbabilites(m_uniqueRooms);
                m_regularElements   = WeightedElement<LevelElement>.NormalizeProbabilites(m_regularElements);
                m_trapElements      = WeightedElement<LevelElement>.NormalizeProbabilites(m_trapElements);
                m_enemyElements     = WeightedElement<LevelElement>.NormalizeProbabilites(m_enemyElements);
                m_endElements       = WeightedElement<LevelElement>.NormalizeProbabilites(m_endElements);
                m_trapItems         = WeightedElement<GameObject>.NormalizeProbabilites(m_trapItems);
            }
        }
    }
}

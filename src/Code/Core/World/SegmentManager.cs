/*
 * Builds the tower in stages, generating each segment only when the player first reaches the one
 * before it. Initialize seeds Unity's random generator and lays out m_segmentList with fixed
 * slots: a placeholder, one per dungeon, balcony/lair, exit, then caves. It then splits floors
 * across the dungeons and generates the first dungeon. CreateNextSegment runs a coroutine that
 * generates the requested segment and marks it Created. After one frame the coroutine wires its
 * doors and OnPlayerEntersFirst hooks, so entering a segment's exit room queues the next segment.
 * The balcony and lair branch off one dungeon and are linked back into a later dungeon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using LuckyTower.Utilities;

namespace LuckyTower
{

    /// <summary>
    /// Scene-wide manager reached through Instance; GameManager's player stats and current room
    /// decide where a run starts and which segment counts as current.
    /// </summary>
    public class SegmentManager : MonoBehaviour
    {
        ////////////////////////////
        // INTERNAL CLASSES       //
        ////////////////////////////

        public enum TowerSegment
        {
            /// <summary>
            /// For dungeons these values double as m_segmentList indices, because DungeonOne is 1
            /// and the first dungeon slot is index 1; Exit, Cave and Balcony are mapped to their
            /// slots in CreateNextSegmentRoutine instead.
            /// </summary>
            NONE = 0,
            DungeonOne,
            DungeonTwo,
            DungeonThree,
            DungeonFour,
            Balcony,
            Lab,
            Exit,
            Cave,
        }

        public enum SegmentType
        {
            NONE = 0,
            Dungeon,
            DungeonEnd,
            Balcony,
            Lair,
            Lab,
            Exit,
            Cave
        }
        /// <summary>
        /// One bit per TowerSegment in the same order, so a segment's flag is 1 &lt;&lt; (segment -
        /// 1); for example DungeonThree (3) is 1 &lt;&lt; 2.
        /// </summary>
        [System.Flags]
        public enum TowerSegmentFlags
        {
            NONE = 0,
            DungeonOne = 1 << 0,
            DungeonTwo = 1 << 1,
            DungeonThree = 1 << 2,
            DungeonFour = 1 << 3,
            Balcony = 1 << 4,
            Lab = 1 << 5,
            Exit = 1 << 6,
            Cave = 1 << 7
        }

        /// <summary>
        /// Per-segment record kept in m_segmentList: the room the segment starts in, the room that
        /// leads on, and whether it has been generated.
        /// </summary>
        public class SegmentRooms
        {
            /// <summary>
            /// Set by CreateNextSegmentRoutine after generation; a Created segment is not generated
            /// again, except the balcony, which is re-run to reconnect its doors.
            /// </summary>
            private bool m_created = false;
            private SegmentType m_type = SegmentType.NONE;
            private Room m_startRoom = null;
            private Room m_exitRoom = null;
            private Room m_specialRoom = null;

            /// <summary>
            /// Rooms of the segment besides its exit; Initialize picks a random one as the endgame
            /// start room, and the lair routine adds the Evelius lair here, which TeleportLair then
            /// uses as index 0.
            /// </summary>
            private List<Room> m_nonExitRooms = new List<Room>();

            ////////////////////////////
            // PUBLIC PROPERTIES      //
            ////////////////////////////
            public bool HasSecondTransitionFinished { get; set; }
            public bool Created
            {
                get { return m_created; }
                set { m_created = value; }
            }
            public SegmentType Type
            {
                get { return m_type; }
                set { m_type = value; }
            }
            public Room StartRoom
            {
                get { return m_startRoom; }
                set { m_startRoom = value; }
            }
            public Room ExitRoom
            {
                get { return m_exitRoom; }
                set { m_exitRoom = value; }
            }
            public Room SpecialRoom
            {
                get { return m_specialRoom; }
                set { m_specialRoom = value; }
            }

            public List<Room> NonExitRooms
            {
                get { return m_nonExitRooms; }
                set { m_nonExitRooms = value; }
            }

            public SegmentRooms(SegmentType type,
                Room start = null,
                Room exit = null)
            {
                m_created = false;
                m_type = type;
                m_startRoom = start;
                m_exitRoom = exit;

                m_nonExitRooms = new List<Room>();
            }

        }

        // Serialized Fields
        [Header("Segment Settings")]
        [SerializeField] private RoomGenerator m_roomGenerator = null;
        /// <summary>
        /// One list per dungeon level; PopulateSegmentList draws one weighted configuration from
        /// each, so the number of lists is the number of dungeon slots.
        /// </summary>
        [SerializeField] private List<ConfigList> m_configLists = new List<ConfigList>();
        [SerializeField] private SegmentConfiguration m_topOfTowerConfig = null;
        [SerializeField] private List<WeightedElement<Room>> m_exitRooms = new List<WeightedElement<Room>>();
        [SerializeField] private BalconyGenerator m_balconyPrefab = null;
        [SerializeField] private LabConfiguration m_labConfiguration = null;
        [SerializeField] private CaveConfiguration m_caveConfiguration = null;

        [Header("Settings")]
        [SerializeField] private int m_kitchenCount = 3;
        /// <summary>
        /// Number of floor holder objects Initialize creates and the total that the random floor
        /// split must reach.
        /// </summary>
        [SerializeField] private int m_totalFloorCount = 8;
        [SerializeField] private bool m_randomizeFloorCount = false;

        [Header("Transition Rooms")]
        [SerializeField] private List<WeightedElement<Room>> m_dungeonEndPrefabs = new List<WeightedElement<Room>>();
        [SerializeField] private List<WeightedElement<Room>> m_dungeonEndExtraRooms = new List<WeightedElement<Room>>();
        [SerializeField] private List<WeightedElement<Room>> m_labTransitionRooms = new List<WeightedElement<Room>>();
        [SerializeField] private bool m_useSeed = false;
        [SerializeField] private int m_seed = 0;

        [Header("ONLY FOR NEXTFEST!")]
        [SerializeField] private bool m_overrideSegmentTwo = false;

        // Private stuff
        private List<SegmentConfiguration> m_dungeonConfigurations = new List<SegmentConfiguration>();
        private List<Room> m_dungeonEndExitList = new List<Room>();

        /// <summary>
        /// Index layout built by PopulateSegmentList; with four config lists and two cave clusters
        /// it is 0 placeholder, 1–4 dungeons, 5 balcony and lair, 6 exit, 7–8 caves.
        /// </summary>
        private List<SegmentRooms> m_segmentList = new List<SegmentRooms>();
        private int m_createdSegments = 0;
        /// <summary>
        /// Starts at -1; Initialize sets it to 0 only when a room generator is assigned, then adds
        /// the dungeon floors to it.
        /// </summary>
        private int m_dungeonFloorCount = -1;
        private int m_firstDungeonID = -1;
        private int m_dungeonEndID = -1;
        private int m_balconyID = -1;
        private int m_lairID = -1;
        private int m_firstLabID = -1;
        private int m_exitID = -1;
        private int m_firstCaveID = -1;
        private int m_usedSeed = 0;
        /// <summary>
        /// Segment index the player is placed in while the first dungeon generates; Initialize sets
        /// the player's SegmentID to this plus one afterwards.
        /// </summary>
        private int m_startSeg = 0;
        private Room m_nextRoom = null;
        private Room m_balcony = null;

        /// <summary>
        /// Dungeon slot the balcony branches from; the balcony routine reads the special room of
        /// slot value-1 as its way in and slot value+2 as its way out.
        /// </summary>
        private int m_balconyEntranceID = -1;
        private int m_sewersEntranceID = -1;

        /// <summary>
        /// Root transforms of generated content, in generation order rather than segment-index
        /// order; PopulateSegmentList destroys them all before rebuilding.
        /// </summary>
        private List<Transform> m_roomParents = new List<Transform>();
        private static SegmentManager m_instance = null;
        /// <summary>
        /// Static, so a seed set with SetSeed outlives this component and is applied once by the
        /// next ResetSeed.
        /// </summary>
        private static int? m_seedOfNextRun = null;

        /// <summary>
        /// Floor holders keyed from 1 up to m_totalFloorCount, all parented under this object.
        /// </summary>
        private Dictionary<int, GameObject> m_floorDict = new Dictionary<int, GameObject>();

        private bool m_balconyCreated = false;
        private bool m_sewersCreated = false;

        public int CreatedSegments
        {
            get { return m_createdSegments; }
            set { m_createdSegments = value; }
        }

        public int DungeonConfigCount => m_configLists.Count;

        public Room Balcony
        {
            get { return m_balcony; }
            set { m_balcony = value; }
        }

        /// <summary>
        /// Looks the manager up in the scene on first use and caches it; Unity's bool check on a
        /// destroyed object is false, so a destroyed instance triggers a fresh lookup, and null is
        /// returned with a warning when none exists.
        /// </summary>
        public static SegmentManager Instance
        {
            get
            {
                if (m_instance)
                {
                    return m_instance;
                }

                m_instance = GameObject.FindObjectOfType<SegmentManager>();

                if (m_instance == null)
                {
                    Debug.LogWarning("No Segment Manager available, but you're trying to access it!");
                    return null;
                }

                return m_instance;
            }
            private set
            {
                m_instance = value;
            }
        }

        public SegmentConfiguration TopOfTowerConfig
        {
            get { return m_topOfTowerConfig; }
        }

        public List<SegmentRooms> SegmentList => m_segmentList;
        /// <summary>
        /// Casting the current room's TowerSegment to an index lines up with m_segmentList only
        /// while the slot layout matches the enum, e.g. with four dungeons Balcony is 5 in both.
        /// </summary>
        public SegmentRooms CurrentSegment => m_segmentList[(int)GameManager.Instance.CurrentRoom.TowerSegment];

        public int DungeonFloorCount => m_dungeonFloorCount;

        public int FirstDungeonID => m_firstDungeonID;

        public int DungeonEndID => m_dungeonEndID;

        public int BalconyID => m_balconyID;

        public int LairID => m_lairID;

        public int FirstLabID => m_firstLabID;

        public int ExitID => m_exitID;

        public int FirstCaveID => m_firstCaveID;

        public int UsedSeed => m_usedSeed;

        public int BalconyEntranceID => m_balconyEntranceID;

        public bool BalconyCreated => m_balconyCreated;

        public int SewersEntranceID => m_sewersEntranceID;

        public bool SewersCreated => m_sewersCreated;

        public bool OverrideSegmentTwo => m_overrideSegmentTwo;

        public List<SegmentConfiguration> DungeonConfigurations => m_dungeonConfigurations;

        public Dictionary<int, GameObject> FloorDict
        {
            get { return m_floorDict; }
            set { m_floorDict = value; }
        }

        /// <summary>
        /// Holds the enum value of the segment most recently requested; this class never clears it
        /// when generation ends.
        /// </summary>
        public int CurrentlyCreating = 0;

        List<int> m_companionIndices = new List<int>();
        public List<int> CompanionIndices
        {
            get
            {
                return m_companionIndices;
            }
            set
            {
                m_companionIndices = value;
            }
        }

        public Material projectedMaterial;

        void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// ResetSeed runs first, so every later Random call here, including the weighted picks, the
        /// start segment and the floor split, follows the chosen seed.
        /// </summary>
        public void Initialize()
        {
            m_floorDict.Clear();
            ResetSeed();
            PopulateSegmentList();

            // Keys start at 1 so that floor numbers map directly to their holders.
            for (int i = 0; i < m_totalFloorCount; i++)
            {
                GameObject floorHolder = new GameObject();
                floorHolder.transform.SetParent(transform);
                m_floorDict.Add(i + 1, floorHolder);
            }

            // The start segment decides which SegmentID the player holds while the first dungeon
            // is generated.
            if (GameManager.Instance.Player.Stats.EndgameMode)
            {
                // Integer Random.Range excludes its maximum, so the endgame start is -1, 0 or 1.
                m_startSeg = Random.Range(-1, 2);
            }
            else if (GameManager.Instance.Player.Stats.TeleportLair)
            {
                m_startSeg = m_balconyID - 1;
            }
            else
            {
                m_startSeg = -1;
            }

            // The serialized prefab reference is replaced by the spawned instance, so later calls
            // go to the copy under this object.
            if (m_roomGenerator)
            {
                m_roomGenerator = Instantiate(m_roomGenerator, transform);
                m_roomGenerator.Initialize();
                m_dungeonFloorCount = 0;
            }

            // Every dungeon gets one floor, the first dungeon one more, and the remaining total-5
            // floors go one at a time to random dungeons after the first; with 8 floors and 4
            // dungeons, [1,1,1,1] becomes [2,1,1,1] and then three extra floors land in slots 1–3,
            // summing to 8.
            if (m_randomizeFloorCount)
            {
                int minFloorCount = 1;
                int maxFloorCount = m_totalFloorCount - 5;

                List<int> floorCounts = new List<int>();
                for (int i = 0; i < m_dungeonConfigurations.Count; ++i)
                {
                    floorCounts.Add(minFloorCount);
                }

                floorCounts[0]++;

                while (maxFloorCount > 0)
                {
                    // The lower bound of 1 keeps the first dungeon at exactly two floors.
                    int index = Random.Range(1, floorCounts.Count);

                    floorCounts[index]++;
                    maxFloorCount--;
                }

                for (int i = 0; i < m_dungeonConfigurations.Count; ++i)
                {
                    int floorCount = floorCounts[i];
                    m_dungeonConfigurations[i].FloorCount = floorCount;
                }

                m_dungeonFloorCount = m_totalFloorCount;
                m_roomGenerator.TotalFloorCount = m_totalFloorCount;
            }
            else
            {
                // Without randomizing, each configuration keeps its own floor count and the totals
                // are summed into both counters; ForceKitchen is cleared only on this path.
                foreach (var config in m_dungeonConfigurations)
                {
                    config.ForceKitchen = false;
                    m_dungeonFloorCount += config.FloorCount;
                    m_roomGenerator.TotalFloorCount += config.FloorCount;
                }
            }

            if (GameManager.Instance.IsDemo) {
                m_balconyEntranceID = 1;
            }

            // With fewer than three dungeons there is no branch point and the balcony entrance
            // stays -1.
            if (m_dungeonConfigurations.Count < 3)
            {
                m_balconyEntranceID = -1;
            }
            else
            {
                // With four dungeons, Random.Range(1, 3) yields 1 or 2, so the balcony branches
                // from one of the lower dungeons.
                m_balconyEntranceID = Random.Range(1, m_dungeonConfigurations.Count - 1);
            }

            m_sewersEntranceID = -1;

            // SegmentID briefly holds the start segment so that generation running during this
            // call sees it, then moves to the next index.
            GameManager.Instance.Player.Stats.SegmentID = m_startSeg;
            CreateNextSegment(TowerSegment.DungeonOne);
            GameManager.Instance.Player.Stats.SegmentID = m_startSeg + 1;

            if (GameManager.Instance.Player.Stats.EndgameMode)
            {
                // In endgame mode the player is placed in a random non-exit room of the segment
                // after the start segment.
                GameManager.Instance.OverrideStartRoom = m_segmentList[m_startSeg + 1].NonExitRooms.GetRandomElement();
            }

            // The Evelius settings and starting mood both come from the first dungeon's
            // configuration.
            m_dungeonConfigurations[0].EveliusSettings.Initialize();

            var range = m_dungeonConfigurations[0].EveliusMoodRange;
            // With integer bounds the +1 makes range.y reachable, since integer Random.Range
            // excludes its maximum.
            GameManager.Instance.EveliusMood = Random.Range(range.x, range.y + 1);

            // Teleporting to the lair builds the balcony right away rather than waiting for the
            // player to reach it.
            if (GameManager.Instance.Player.Stats.TeleportLair)
            {
                CreateNextSegment(TowerSegment.Balcony);
            }
        }

        /// <summary>
        /// A pending seed of the next run overrides the serialized one and is consumed, so it
        /// applies to one run only; otherwise the serialized seed or the current time is used.
        /// </summary>
        public void ResetSeed()
        {
            if (m_seedOfNextRun.HasValue)
            {
                m_useSeed = true;
                m_seed = m_seedOfNextRun.Value;
                m_seedOfNextRun = null;
            }
            // The tick count is truncated to int; the value is stored in m_usedSeed so the run can
            // be reproduced.
            m_usedSeed = m_useSeed ? m_seed : (int)System.DateTime.Now.Ticks;
            Random.InitState(m_usedSeed);
        }

        /// <summary>
        /// Rebuilds the slot layout and sets the ID fields that mark where each kind of segment
        /// begins.
        /// </summary>
        void PopulateSegmentList()
        {
            foreach (Transform t in m_roomParents)
            {
                Destroy(t.gameObject);
            }

            m_dungeonConfigurations.Clear();

            foreach (var configList in m_configLists)
            {
                // One weighted configuration is drawn per list, so the draw order follows
                // m_configLists.
                m_dungeonConfigurations.Add(WeightedElement<SegmentConfiguration>.GetRandomElement(configList.Configs, false));
            }

            m_roomParents.Clear();
            m_segmentList.Clear();

            // Slot 0 is a placeholder so dungeon slots start at 1 and match the TowerSegment
            // values.
            m_segmentList.Add(new SegmentRooms(SegmentType.NONE));

            m_firstDungeonID = m_segmentList.Count;
            for (int i = 0; i < m_dungeonConfigurations.Count; ++i)
                m_segmentList.Add(new SegmentRooms(SegmentType.Dungeon));

            // Balcony and lair share one slot, which holds the balcony as start room and the lair
            // transition as exit room.
            m_balconyID = m_segmentList.Count;
            m_lairID = m_balconyID;
            m_segmentList.Add(new SegmentRooms(SegmentType.Balcony));

            m_exitID = m_segmentList.Count;
            m_segmentList.Add(new SegmentRooms(SegmentType.Exit));

            m_firstCaveID = m_segmentList.Count;
            for (int i = 0; i < m_caveConfiguration.ClusterCount; ++i)
                m_segmentList.Add(new SegmentRooms(SegmentType.Cave));
        }

        /// <summary>
        /// Applies to this instance now and, through the static field, to the next run's ResetSeed.
        /// </summary>
        public void SetSeed(int seed)
        {
            m_useSeed = true;
            m_seed = seed;
            m_seedOfNextRun = seed;
        }

        /// <summary>
        /// Generation runs as a coroutine, so the segment exists only after at least one frame; use
        /// afterCreateAction for work that needs it.
        /// </summary>
        public void CreateNextSegment(TowerSegment segment, System.Action afterCreateAction = null)
        {
            StartCoroutine(CreateNextSegmentRoutine(segment, afterCreateAction));
        }


        /// <summary>
        /// Maps a segment index to a sprite-set index: 1–4 give 0–3, the exit 4, any cave 5, the
        /// balcony 6 and the placeholder -1; the fixed 1–4 checks run first, so they win when the
        /// exit or balcony slot falls in that range.
        /// </summary>
        public int GetSpriteRandomizerID(int id = -1)
        {
            if (id == -1)
            {
                id = GameManager.Instance.Player.Stats.SegmentID;
            }

            if (id == 0)
            {
                return -1;
            }
            else if (id == 1)
            {
                return 0;
            }
            else if (id == 2)
            {
                return 1;
            }
            else if (id == 3)
            {
                return 2;
            }
            else if (id == 4)
            {
                return 3;
            }
            else if (id == m_exitID)
            {
                return 4;
            }
            else if (id > m_exitID)
            {
                return 5;
            }
            else if (id == m_balconyID)
            {
                return 6;
            }
            return -1;
        }

        /// <summary>
        /// The key stays in the dictionary with a null value after the holder is destroyed.
        /// </summary>
        public void DestroyFloor(int floorID)
        {
            if (m_floorDict[floorID])
            {
                Destroy(m_floorDict[floorID]);
            }
            m_floorDict[floorID] = null;
        }

        /// <summary>
        /// The index is into m_roomParents, whose order is the order in which segments were
        /// generated.
        /// </summary>
        public void DestroySegment(int segmentID)
        {
            Destroy(m_roomParents[segmentID].gameObject);
        }

        /// <summary>
        /// Order is: skip if already built, generate, mark Created, wait a frame, then connect
        /// doors and hooks, then invoke afterCreateAction.
        /// </summary>
        IEnumerator CreateNextSegmentRoutine(TowerSegment segment, System.Action afterCreateAction = null)
        {
            // Maps the enum to a slot; dungeons use an offset from the first dungeon slot, e.g.
            // DungeonThree gives 1 + 2 = 3.
            int id = segment == TowerSegment.Exit ? m_exitID : segment == TowerSegment.Cave ? m_firstCaveID : segment == TowerSegment.Balcony ? m_balconyID : m_firstDungeonID + (segment - TowerSegment.DungeonOne);
            CurrentlyCreating = (int)segment;

            // Out-of-range or already-built segments invoke the callback at once, so callers still
            // get their follow-up; the balcony is let through so its routine can reconnect doors.
            if (id >= m_segmentList.Count ||
                (m_segmentList[id].Created && segment != TowerSegment.Balcony))
            {
                afterCreateAction?.Invoke();
                yield break;
            }

            switch (segment)
            {
                case TowerSegment.DungeonOne:
                case TowerSegment.DungeonTwo:
                case TowerSegment.DungeonThree:
                case TowerSegment.DungeonFour:
                    {
                        LootLog.Instance.StartNewSegment();
                        m_roomParents.Add(m_roomGenerator.GenerateSegmentFromConfig(m_dungeonConfigurations[segment - TowerSegment.DungeonOne], m_usedSeed));
                        LootLog.Instance.FinishedNewSegment();
                        break;
                    }

                case TowerSegment.Balcony:
                    {
                        // Waits for the whole balcony routine, so the balcony's rooms exist before
                        // the wiring below.
                        yield return StartCoroutine(CreateBalconyLairRoutine());
                        break;
                    }

                case TowerSegment.Exit:
                    {
                        yield return StartCoroutine(CreateExitRoutine());
                        break;
                    }

                case TowerSegment.Cave:
                    {
                        // In early access the routine ends here without marking the cave Created
                        // or invoking afterCreateAction.
                        if (GameManager.Instance.IsEarlyAccess)
                        {
                            yield break;
                        }

                        LootLog.Instance.StartNewSegment();
                        m_roomParents.Add(m_roomGenerator.GenerateCave(m_caveConfiguration));
                        LootLog.Instance.FinishedNewSegment();
                        break;
                    }
            }

            m_segmentList[id].Created = true;

            // Wiring below runs one frame after generation.
            yield return null;

            if (segment == TowerSegment.Exit)
            {
                // The exit's entrance is joined to the exit room of the last dungeon, the slot
                // just before the balcony.
                RoomGenerator.ConnectDoors(
                    m_segmentList[m_exitID].StartRoom.EntranceDoor,
                    m_segmentList[m_exitID].StartRoom,
                    m_segmentList[m_balconyID - 1].ExitRoom.ExitDoors[0],
                    m_segmentList[m_balconyID - 1].ExitRoom);

                // Entering the exit for the first time queues the cave.
                m_segmentList[m_exitID].StartRoom.OnPlayerEntersFirst += () =>
                {
                    CreateNextSegment(TowerSegment.Cave);
                };
            }

            if (m_segmentList[id].ExitRoom)
            {
                Room exit = m_segmentList[id].ExitRoom;

                // The last dungeon's exit queues the exit segment rather than segment + 1, which
                // would be the balcony.
                if (segment == TowerSegment.DungeonFour)
                {
                    m_segmentList[id].ExitRoom.OnPlayerEntersFirst += (() =>
                    {
                        CreateNextSegment(TowerSegment.Exit);
                    });
                }
                else if (segment == TowerSegment.Cave)
                {
                    // The cave's entrance hangs off the exit room's third exit door.
                    RoomGenerator.ConnectDoors(
                        m_segmentList[m_firstCaveID].StartRoom.EntranceDoor,
                        m_segmentList[m_firstCaveID].StartRoom,
                        m_segmentList[m_exitID].StartRoom.ExitDoors[2],
                        m_segmentList[m_exitID].ExitRoom);
                }
                else if (segment != TowerSegment.Balcony)
                {
                    // Each other dungeon's exit room queues the following dungeon on the player's
                    // first entry; the balcony has no such hook.
                    m_segmentList[id].ExitRoom.OnPlayerEntersFirst += (() =>
                    {
                        CreateNextSegment(segment + 1);
                    });
                }

                // A start trigger in the previous segment's exit end element is pointed at this
                // segment's start room; for the first dungeon the previous slot is the
                // placeholder, whose exit room is null.
                if (m_segmentList[id - 1].ExitRoom && m_segmentList[id - 1].ExitRoom.EndElement)
                {
                    StartNewSegmentTrigger trigger = m_segmentList[id - 1].ExitRoom.EndElement.GetComponentInChildren<StartNewSegmentTrigger>();
                    if (trigger != null)
                    {
                        trigger.TargetRoom = m_segmentList[id].StartRoom;
                    }
                }
            }

            afterCreateAction?.Invoke();
        }

        IEnumerator CreateDungeonEndRoutine()
        {
            GameObject holder = new GameObject("Dungeon End Holder");
            m_roomParents.Add(holder.transform);

            // Create Prefab
            Room prefab = WeightedElement<Room>.GetRandomElement(m_dungeonEndPrefabs, false);
            Room dungeonEnd = Instantiate(prefab, holder.transform);

            dungeonEnd.SegmentType = SegmentType.DungeonEnd;
            dungeonEnd.SegmentID = m_dungeonEndID;

            // Random Room
            int[] indices = UtilityFunctions.GetUniqueIndices(0, m_dungeonEndExtraRooms.Count, 3);

            if (indices == null)
            {
                throw new System.Exception("NOT ENOUGH ELEMENTS!");
            }

            Room roomA = Instantiate(m_dungeonEndExtraRooms[indices[0]].Element, holder.transform);
            Room roomB = Instantiate(m_dungeonEndExtraRooms[indices[1]].Element, holder.transform);
            Room roomC = Instantiate(m_dungeonEndExtraRooms[indices[2]].Element, holder.transform);

            dungeonEnd.gameObject.SetActive(false);

            m_dungeonEndExitList = new List<Room>()
            {
                roomA,
                roomB,
                roomC,
            };

            foreach (Room room in m_dungeonEndExitList)
            {
                room.SegmentType = SegmentType.DungeonEnd;
                room.SegmentID = m_dungeonEndID;
                room.gameObject.SetActive(false);
            }

            yield return null;

            m_nextRoom = dungeonEnd;

            RoomGenerator.ConnectDoors(
                dungeonEnd.ExitDoors[1], dungeonEnd,
                roomA.EntranceDoor, roomA);

            RoomGenerator.ConnectDoors(
                dungeonEnd.ExitDoors[2], dungeonEnd,
                roomB.EntranceDoor, roomB);

            RoomGenerator.ConnectDoors(
                dungeonEnd.ExitDoors[3], dungeonEnd,
                roomC.EntranceDoor, roomC);

            System.Action CreateBalconyAction = null;
            CreateBalconyAction = () =>
            {
                CreateNextSegment(TowerSegment.Balcony);
                roomA.OnPlayerEntersFirst -= CreateBalconyAction;
                roomB.OnPlayerEntersFirst -= CreateBalconyAction;
                roomC.OnPlayerEntersFirst -= CreateBalconyAction;
            };

            roomA.OnPlayerEntersFirst += CreateBalconyAction;
            roomB.OnPlayerEntersFirst += CreateBalconyAction;
            roomC.OnPlayerEntersFirst += CreateBalconyAction;

            m_segmentList[m_dungeonEndID].StartRoom = dungeonEnd;
        }

        IEnumerator CreateBalconyLairRoutine()
        {
            // On a repeat call only the balcony's first exit is re-linked to the top dungeon's end
            // door, after that door's Room is reset to the top dungeon's special room.
            if (m_balconyCreated)
            {
                // Reconnect Balcony
                Room topOfDungeon = m_segmentList[m_balconyEntranceID + 2].SpecialRoom.EndElement.GetComponentInChildren<Door>().Room =
                    m_segmentList[m_balconyEntranceID + 2].SpecialRoom;

                RoomGenerator.ConnectDoors(
                    m_balcony.ExitDoors[0], m_balcony,
                    topOfDungeon.EndElement.GetComponentInChildren<Door>(), topOfDungeon);
                yield break;
            }

            // Everything built here sits under one holder so DestroySegment or a rebuild can
            // remove it together.
            GameObject holder = new GameObject("Balcony Holder");
            m_roomParents.Add(holder.transform);
            BalconyGenerator balconyGenerator = Instantiate(m_balconyPrefab, holder.transform);
            balconyGenerator.Parent = holder.transform;
            balconyGenerator.Initialize();

            m_balcony = balconyGenerator.Balcony;
            m_balcony.SegmentType = SegmentType.Balcony;
            m_balcony.TowerSegment = TowerSegment.Balcony;
            m_balcony.SegmentID = m_balconyID;
            // Entering the balcony the first time destroys the crusher manager if one exists.
            m_balcony.OnPlayerEntersFirst += () =>
            {
                if (CrusherManager.Instance)
                {
                    Destroy(CrusherManager.Instance.gameObject);
                }
            };

            // The dungeon below the branch point leads onto the balcony through its special room's
            // end door; the null check skips this when that slot has no special room.
            if (m_segmentList[m_balconyEntranceID - 1].SpecialRoom != null)
            {
                m_segmentList[m_balconyEntranceID - 1].SpecialRoom.EndElement.GetComponentInChildren<Door>().Room =
                    m_segmentList[m_balconyEntranceID - 1].SpecialRoom;

                m_segmentList[m_balconyEntranceID - 1].SpecialRoom.EndElement.GetComponentInChildren<Door>().TargetDoor = m_balcony.EntranceDoor;
            }

            // The lair transition room carries the balcony's TowerSegment but the lair segment
            // type.
            Room trRoom = Instantiate(WeightedElement<Room>.GetRandomElement(m_labTransitionRooms, false), holder.transform);

            trRoom.SegmentType = SegmentType.Lair;
            trRoom.TowerSegment = TowerSegment.Balcony;
            trRoom.SegmentID = m_lairID;

            // If the dungeon above the branch already exists the way back is wired now; otherwise
            // it is deferred until the player first reaches the balcony or transition room.
            if (m_segmentList[m_balconyEntranceID + 2].Created)
            {
                Room topOfDungeon = m_segmentList[m_balconyEntranceID + 2].SpecialRoom.EndElement.GetComponentInChildren<Door>().Room =
                m_segmentList[m_balconyEntranceID + 2].SpecialRoom;

                // Demo and early access skip the lair, so the balcony itself leads to the top
                // dungeon.
                if (GameManager.Instance.IsDemo || GameManager.Instance.IsEarlyAccess)
                {
                    RoomGenerator.ConnectDoors(m_balcony.ExitDoors[0], m_balcony,
                        topOfDungeon.EndElement.GetComponentInChildren<Door>(), topOfDungeon);
                }
                else
                {
                    RoomGenerator.ConnectDoors(trRoom.ExitDoors[0], trRoom,
                topOfDungeon.EndElement.GetComponentInChildren<Door>(), topOfDungeon);
                }

            }
            else
            {
                // The deferred path generates the top dungeon and connects it in
                // afterCreateAction, which runs after generation or at once when that dungeon
                // already exists.
                if (GameManager.Instance.IsDemo || GameManager.Instance.IsEarlyAccess)
                {
                    m_balcony.OnPlayerEntersFirst += () =>
                    {
                        System.Action Connect = null;
                        Connect += () =>
                        {
                            Room topOfDungeon = m_segmentList[m_balconyEntranceID + 2].SpecialRoom.EndElement.GetComponentInChildren<Door>().Room =
                            m_segmentList[m_balconyEntranceID + 2].SpecialRoom;

                            RoomGenerator.ConnectDoors(m_balcony.ExitDoors[0], m_balcony,
                                topOfDungeon.EndElement.GetComponentInChildren<Door>(), topOfDungeon);
                        };

                        // The slot index is cast to the enum, which works because dungeon slots
                        // equal their TowerSegment values; entrance 1 gives DungeonThree.
                        CreateNextSegment((TowerSegment)(m_balconyEntranceID + 2), Connect);
                    };
                }
                else
                {
                    trRoom.OnPlayerEntersFirst += () =>
                    {
                        System.Action Connect = null;
                        Connect += () =>
                        {
                            Room topOfDungeon = m_segmentList[m_balconyEntranceID + 2].SpecialRoom.EndElement.GetComponentInChildren<Door>().Room =
                            m_segmentList[m_balconyEntranceID + 2].SpecialRoom;

                            RoomGenerator.ConnectDoors(trRoom.ExitDoors[0], trRoom,
                                topOfDungeon.EndElement.GetComponentInChildren<Door>(), topOfDungeon);
                        };

                        CreateNextSegment((TowerSegment)(m_balconyEntranceID + 2), Connect);
                    };
                }

            }
            // Create Balcony Done

            // Create Lair;
            trRoom.gameObject.SetActive(false);

            // Outside demo and early access the balcony's first exit leads into the transition
            // room.
            if (!GameManager.Instance.IsDemo && !GameManager.Instance.IsEarlyAccess)
            {
                RoomGenerator.ConnectDoors(m_balcony.ExitDoors[0], m_balcony,
                    trRoom.EntranceDoor, trRoom);
            }

            if (!GameManager.Instance.IsDemo && !GameManager.Instance.IsEarlyAccess)
            {
                // The lair is switched on only while its door is connected to the transition
                // room's additional entrance, then switched off again.
                Room eveliusLair = m_balcony.GetComponent<BalconyGenerator>().EveliusLair;
                eveliusLair.gameObject.SetActive(true);

                RoomGenerator.ConnectDoors(eveliusLair.ExitDoors[0], eveliusLair, trRoom.AdditionalEntrance, trRoom);
                eveliusLair.gameObject.SetActive(false);

                m_segmentList[m_balconyID].NonExitRooms.Add(eveliusLair);
            }

            // Generated rooms are left inactive here.
            m_balcony.gameObject.SetActive(false);

            m_segmentList[m_balconyID].StartRoom = m_balcony;
            m_segmentList[m_balconyID].ExitRoom = trRoom;

            // TeleportLair starts the player in the first non-exit room of the balcony slot, which
            // is the Evelius lair added above.
            if (GameManager.Instance.Player.Stats.TeleportLair)
            {
                GameManager.Instance.OverrideStartRoom = m_segmentList[m_balconyID].NonExitRooms[0];
            }

            // From now on, calls for the balcony take the reconnect branch at the top of this
            // routine.
            m_balconyCreated = true;

            SpriteRenderer[] pots = m_balcony.GetComponentsInChildren<SpriteRenderer>();
            yield return null;
        }

        /// <summary>
        /// The exit is a single room with no holder; its own transform is stored as the segment
        /// root, and it serves as both start and exit of its slot.
        /// </summary>
        IEnumerator CreateExitRoutine()
        {
            Room exit = Instantiate(WeightedElement<Room>.GetRandomElement(m_exitRooms, false));
            m_roomParents.Add(exit.transform);

            yield return null;

            // The same dimming action runs on the first entry and on every later entry, and
            // leaving restores undimmed sight.
            System.Action action = () =>
            {
                if (FogSystems.FogSystem.Instance)
                {
                    FogSystems.FogSystem.Instance.SetSightRange(outdoors: false, dim: true);
                }
            };

            exit.OnPlayerEntersFirst += action;
            exit.OnPlayerEnters += action;
            exit.OnPlayerExits += () =>
            {
                if (FogSystems.FogSystem.Instance)
                {
                    FogSystems.FogSystem.Instance.SetSightRange(outdoors: false, dim: false);
                }
            };

            m_nextRoom = exit;

            // The exit room's first door loads the regular village scene.
            m_nextRoom.ExitDoors[0].LoadSceneName = VillageManager.LoadScene.VillageRegular;

            m_nextRoom.gameObject.SetActive(false);

            exit.SegmentType = SegmentType.Exit;
            exit.TowerSegment = TowerSegment.Exit;
            exit.SegmentID = m_exitID;

            m_segmentList[m_exitID].StartRoom = exit;
            m_segmentList[m_exitID].ExitRoom = exit;
        }
    }
}

/*
 * Acts as the scene-wide coordinator for a run. It builds the child managers, spawns or adopts the
 * player, picks the starting room and saves progress and play time when the object goes away.
 * Awake sets the static instance and runs Initialize once. Later requests such as EnterDoor,
 * EnterNextSegment and EnterDoorSide start coroutines that fade, swap CurrentRoom and
 * PreviousRoom, move the player and companions, and then rebuild the camera confiner and fog.
 * InEnterDoor is true while one of these transitions runs. Every room change ends in PrepareFog,
 * which reads CurrentRoom one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using System.Diagnostics;
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Combat;
using LuckyTower.LevelLayers;
using LuckyTower.Utilities;
using LuckyTower.Potions;
using LuckyTower.Evelius;
using LuckyTower.UI;
using Cinemachine;
using UnityEngine.Analytics;
using UnityEngine.Video;
using TMPro;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using LuckyTower.Village;
using UnityEngine.Audio;

namespace LuckyTower
{
    /// <summary>
    /// A singleton MonoBehaviour that owns the run state: current, previous and death rooms,
    /// respawn settings, balcony state and the run timers. Other code reaches it through Instance.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        #region VARIABLES

        #region INSPECTOR_VARIABLES
        #region BULD_SETTINGS
        [Header("Build Settings")]
        //READ ME
        [SerializeField, ReadOnly, TextArea]
        private string m_README = "DON'T FORGET DISABLING (CHECK FOR STEAM) IN SPLASH SCENE IF MAKING NON-STEAM BUILD!";
        /// <summary>
        /// Public and serialized. Nothing in this class reads it; AttackTiming is the enum declared
        /// at the bottom of the class.
        /// </summary>
        [SerializeField]
        public AttackTiming m_attackTiming;

        [SerializeField]
        private DebugX.Team m_teamMember;

        [Space]
        [SerializeField]
        private GameData.SceneName m_sceneName;

        [SerializeField]
        private bool m_clearConsole;

        [SerializeField]
        private bool m_enableFoleySounds = true;

        /// <summary>
        /// Frame rate that Awake applies only when m_clampFPS is set. With the default of 60,
        /// Application.targetFrameRate becomes 60.
        /// </summary>
        [SerializeField]
        private int m_clampedFrameRate = 60;

        /// <summary>
        /// Public so other code can read it. Initialize also switches it on when the second line of
        /// the frame text file is "x", in any letter case.
        /// </summary>
        [SerializeField]
        public bool Blood;

        /// <summary>
        /// Initialize can also switch this on from the third line of the frame text file, so the
        /// Inspector value is only a starting default.
        /// </summary>
        [SerializeField]
        private bool m_attractMode;

        [SerializeField]
        private bool m_isDemo;

        [SerializeField]
        private bool m_isEarlyAccess;

        [SerializeField]
        private bool m_enableDebugKeys;

        [SerializeField]
        private bool m_hideCursorInGame;

        [Space]
        [SerializeField]
        private TrailerSettings m_trailerSettings;

        [Space]
        [SerializeField]
        private bool m_clampFPS;
        #endregion

        #region DEBUG_VARIABLES
        /// <summary>
        /// Base duration for all transition timing. Door routines scale it: a fade-out takes twice
        /// this value and a side-door fade-in takes half. With 1, a segment change fades out for 2
        /// s.
        /// </summary>
        [Space]
        [SerializeField, Range(0, 5)]
        private float m_fadeDuration = 1;
        /// <summary>
        /// Forces the monster prefab in SpawnPlayer even when the caller passes spawnMonster as
        /// false.
        /// </summary>
        [SerializeField]
        private bool m_spawnMonster;
        [SerializeField, Range(0, 5)]
        private float m_talkFrequency = 1;
        [SerializeField]
        private Player m_playerPrefab;

        [SerializeField]
        private Player m_monsterPlayerPrefab;
        /// <summary>
        /// Seconds between hunter spawns in SpawnEveliusRoutine. Each spawn schedules the next one
        /// after this delay.
        /// </summary>
        private float m_eveliusDelay = 5;

        private bool m_playIntroLine = true;
        #endregion

        #region MANAGERS
        [SerializeField]
        private CameraManager m_cameraManager;
        [SerializeField] private AudioManager m_audioManager;
        [SerializeField] private UIManager m_uiManager;
        [SerializeField] private SegmentManager m_segmentManager;
        [SerializeField] private LootLog m_lootLog;
        [SerializeField] private HintManager m_hintManager;
        [SerializeField] private VonWanstHeadManager m_headManager;
        [SerializeField] private FXManager m_fxManager;
        #endregion

        #region PLAYER
        [Space]
        [SerializeField]
        private Transform m_spawnPoint;

        public List<Room> AllStartHubs { get => m_allStartHubs; set => m_allStartHubs = value; }
        /// <summary>
        /// Backing list for AllStartHubs. It starts empty and this class never fills it.
        /// </summary>
        private List<Room> m_allStartHubs = new List<Room>();

        #endregion

        #region ASSET_LIBRARIES
        [Header("Asset Libraries")]
        [SerializeField]
        private ItemLibrary m_itemLibrary;

        [SerializeField]
        private VideoLibrary m_videoLibrary;

        [SerializeField]
        private RenderLayerLibrary m_renderLayerLibrary;

        [SerializeField]
        private LocaDatabase m_locaDatabase;

        [SerializeField]
        private ColorLibrary m_colorLibrary;

        [SerializeField]
        private DataLibrary m_dataLibrary;

        [SerializeField]
        private MaterialLibrary m_materialLibrary;
        [SerializeField]
        private CamShakeLibrary m_camShakeLibrary;
        [SerializeField]
        private EnemyLibrary m_enemyLibrary;
        [SerializeField]
        private MonsterColorLibrary m_monsterColorLibrary;
        [SerializeField]
        private AudioMixer m_masterMixer;
        #endregion

        #region GAME_SETTINGS
        [Header("Game Settings")]
        [SerializeField]
        private CombatSettings m_combatSettings;

        [SerializeField]
        private PotionSettings m_potionSettings;
        #endregion

        #region OTHER
        [Header("Other")]
        [SerializeField]
        private Room m_segmentStartHub;

        /// <summary>
        /// When set, Initialize starts in this room outside the village. DoTowerVerseShit requires
        /// it to be non-null because it enters this room directly.
        /// </summary>
        [SerializeField]
        private Room m_overrideStartRoom;

        [SerializeField]
        private SegmentManager.TowerSegment m_overrideSegment;

        [SerializeField]
        private GameObject m_fogManager;

        /// <summary>
        /// Exposed as EnterDoorWaitTime for other code. The door routines in this class do not read
        /// it.
        /// </summary>
        [SerializeField]
        private float m_enterDoorWaitTime = 0.15f;

        [SerializeField]
        private bool m_startWithSwag;
        #endregion

        #region PROPHECY
        [Header("Prophecy")]
        [SerializeField]
        private PickupItem m_prophecyHelmet;

        [SerializeField]
        private PickupItem m_prophecyArmor;

        [SerializeField]
        private PickupItem m_prophecyItem1;

        [SerializeField]
        private PickupItem m_prophecyItem2;
        #endregion

        #region EVELIUSHUNTER
        [Header("EveliusHunters")]
        [SerializeField]
        private EveliusHunter m_hunterPrefab;

        [SerializeField]
        private Transform m_playerHolder;

        #endregion
        #endregion

        #region PRIVATE_FIELDS
        /// <summary>
        /// Time.time when Initialize ran. Each save adds Time.time minus this value to the
        /// play-time totals. Example: start at 12 s and quit at 312 s adds 300 s.
        /// </summary>
        private float m_startTime;
        /// <summary>
        /// Guard shared by OnApplicationQuit and OnDestroy so that play time is added and data
        /// saved only once, whichever of the two runs first.
        /// </summary>
        private bool m_savedOnQuit;
        /// <summary>
        /// Makes Initialize a one-shot. The Initialized property can reset it, but Awake is the
        /// only caller of Initialize.
        /// </summary>
        private bool m_initialized;
        private int m_seed;
        private Player m_player;
        private Room m_currentRoom;
        private Room m_previousRoom;
        private Room m_deathRoom;
        private RespawnSettings m_respawnSettings;
        int m_eveliusMood;
        /// <summary>
        /// Exposed as ReparentRespawn. The code shown here only stores it.
        /// </summary>
        bool m_reparentOnRespawn = true;
        /// <summary>
        /// Set by Initialize when it spawns a fresh player outside the tutorial. Near the end of
        /// Initialize this triggers loading the saved inventory onto the player.
        /// </summary>
        bool m_loadInventory = false;
        List<EveliusHunter> m_allHunters = new List<EveliusHunter>();
        /// <summary>
        /// Width and height of the fog area built in PrepareFogRoutine: the room collider size with
        /// 5 extra units of height.
        /// </summary>
        private Vector2 m_fogBounds;
        private Bounds m_fogColliderBounds;
        const string c_masterScene = "MasterScene";
        const string c_finalTowerScene = "FinalTower";
        const string c_villageScene = "VillageScene";
        const string c_userIDPref = "UserID";
        const string c_runCounterPref = "RunCounter";
        /// <summary>
        /// Starts as the literal key text. SaveStuffToPlayerPrefs replaces it with the stored or
        /// analytics user ID, but only in the master scene.
        /// </summary>
        string m_userID = "UserID";
        /// <summary>
        /// Local run count held in PlayerPrefs. It is separate from the per-profile counter in
        /// GlobalSettings that Initialize also increments.
        /// </summary>
        int m_runCounter;
        Stopwatch m_stopwatch;
        /// <summary>
        /// Created and started only in SaveStuffToPlayerPrefs, so it exists only when the master
        /// scene was active at Awake. SaveStatisticString stops it and formats its elapsed time.
        /// </summary>
        Stopwatch m_runTimer;
        bool m_visitedBalcony = false;
        /// <summary>
        /// Holds the running EnterDoorRoutine so EnterDoor can stop it before starting another,
        /// which keeps at most one door transition alive.
        /// </summary>
        Coroutine doorEnterRoutine;
        /// <summary>
        /// Self-removing OnGrounded handler created per segment change. It is kept as a field so
        /// the 3 s fallback in EnterSegmentRoutine can invoke the same delegate.
        /// </summary>
        System.Action m_segmentChangeCameraShake;
        /// <summary>
        /// Set to the number of following companions when the balcony is first entered. Input stays
        /// blocked until it drops to zero. The public property is the way to lower it.
        /// </summary>
        int m_compCountForBalcony = 0;
        /// <summary>
        /// A lambda wrapping UpdatePlayer. UpdatePlayer subscribes it to the current player's
        /// transform and respawn events, so each new Player instance gets re-registered and
        /// announced.
        /// </summary>
        System.Action PlayerUpdaterHandler;
        private static GameManager m_instance;
        #endregion

        #region ACTIONS
        public Action OnApplicationQuitAction;
        public Action OnDestroyAction;
        /// <summary>
        /// Raised by UpdatePlayer with the current Player: at initialization and again whenever the
        /// player transforms or respawns.
        /// </summary>
        public Action<Player> PlayerUpdateAction;
        #endregion

        #region PROPERTIES
        public GameData.SceneName SceneName
        {
            get { return m_sceneName; }
            set { m_sceneName = value; }
        }

        public int EveliusMood
        {
            get { return m_eveliusMood; }
            set { m_eveliusMood = value; }
        }

        public bool PlayIntroLine
        {
            get { return m_playIntroLine; }
            set { m_playIntroLine = value; }
        }

        public bool Initialized { get { return m_initialized; } set { m_initialized = value; } }

        public bool VisitedBalcony
        {
            get { return m_visitedBalcony; }
            set { m_visitedBalcony = value; }
        }

        public int Seed { get => m_seed; set => m_seed = value; }

        public float TalkFrequency
        {
            get => m_talkFrequency;
            set => m_talkFrequency = value;
        }

        public Player Player
        {
            get { return m_player; }
            set { m_player = value; }
        }

        public Room CurrentRoom
        {
            get { return m_currentRoom; }
            set { m_currentRoom = value; }
        }

        public Room PreviousRoom
        {
            get { return m_previousRoom; }
            set { m_previousRoom = value; }
        }

        public Room DeathRoom
        {
            get { return m_deathRoom; }
            set { m_deathRoom = value; }
        }

        public Room SegmentStartHub
        {
            get { return m_segmentStartHub; }
            set { m_segmentStartHub = value; }
        }

        public List<GameObject> DontDestroyObjects { get => m_dontDestroyObjects; set => m_dontDestroyObjects = value; }
        private List<GameObject> m_dontDestroyObjects = new List<GameObject>();

        public RespawnSettings RespawnSettings
        {
            get { return m_respawnSettings; }
            set
            {
                m_respawnSettings = value;
                // Logs value.RespawnRoom, so assigning null here throws before the log. Every
                // caller in this class assigns a new instance.
                DebugX.Log($"set respawn settings to {value.RespawnRoom}", DebugX.Team.All, null);
            }
        }

        public bool ReparentRespawn
        {
            get { return m_reparentOnRespawn; }
            set { m_reparentOnRespawn = value; }
        }

        public Room OverrideStartRoom
        {
            get { return m_overrideStartRoom; }
            set { m_overrideStartRoom = value; }
        }

        /// <summary>
        /// Evaluated on every access with GetComponentInChildren under the fog manager object, so
        /// it returns the first MeshRenderer found at that moment.
        /// </summary>
        public MeshRenderer FogRenderer => m_fogManager.GetComponentInChildren<MeshRenderer>();

        public List<EveliusHunter> AllHunters { get => m_allHunters; set => m_allHunters = value; }

        public bool EnableDebugKeys => m_enableDebugKeys;

        public ItemLibrary ItemLibrary => m_itemLibrary;

        public VideoLibrary VideoLibrary => m_videoLibrary;

        public RenderLayerLibrary RenderLayerLibrary => m_renderLayerLibrary;

        public ColorLibrary ColorLibrary => m_colorLibrary;

        public DataLibrary DataLibrary => m_dataLibrary;

        public EnemyLibrary EnemyLibrary => m_enemyLibrary;

        public MonsterColorLibrary MonsterColorLibrary => m_monsterColorLibrary;

        public MaterialLibrary MaterialLibrary => m_materialLibrary;

        public CamShakeLibrary CamShakeLibrary => m_camShakeLibrary;

        public LocaDatabase LocaDatabase => m_locaDatabase;

        public AudioMixer MasterMixer => m_masterMixer;

        public CombatSettings CombatSettings => m_combatSettings;

        public PotionSettings PotionSettings => m_potionSettings;

        public bool HideCursorInGame => m_hideCursorInGame;

        public bool IsDemo => m_isDemo;

        public bool IsEarlyAccess => m_isEarlyAccess;

        public bool EnableFoleySounds => m_enableFoleySounds;

        /// <summary>
        /// True while a door, segment or side-door coroutine is mid-transition. The fog door path
        /// clears it before its last waits finish.
        /// </summary>
        public bool InEnterDoor { get; private set; }

        public float EnterDoorWaitTime => m_enterDoorWaitTime;

        public string UserID { get { return m_userID; } }
        public int RunCounter { get { return m_runCounter; } }

        public Stopwatch Stopwatch { get => m_stopwatch; set => m_stopwatch = value; }
        public Stopwatch RunTimer { get => m_runTimer; set => m_runTimer = value; }
        public SegmentManager.TowerSegment OverrideSegment => m_overrideSegment;

        public DebugX.Team TeamMember => m_teamMember;

        public bool AttractMode => m_attractMode;

        public int CompCountForBalcony
        {
            get { return m_compCountForBalcony; }
            set { m_compCountForBalcony = value; }
        }
        public TrailerSettings TrailerSettings { get => m_trailerSettings; set => m_trailerSettings = value; }

        #region SINGLETON
        /// <summary>
        /// Returns the cached instance when it is alive. Otherwise it searches the loaded scenes
        /// once with FindObjectOfType and caches the result. When nothing is found it logs a
        /// warning and returns null, so callers during teardown must handle null.
        /// </summary>
        public static GameManager Instance
        {
            get
            {
                if (m_instance)
                {
                    return m_instance;
                }
                else
                {
                    m_instance = FindObjectOfType<GameManager>();
                    if (m_instance)
                    {
                        return m_instance;
                    }
                    else
                    {
                        Debug.LogWarning("No GameManager available, but you're trying to access it... Look at your Disable/Destoy methods.");
                        return null;
                    }
                }
            }

            private set
            {
                m_instance = value;
            }
        }
        #endregion
        #endregion

        #endregion

        #region DEFAULT_FUNCTIONS
        /// <summary>
        /// Runs the frame-rate clamp first, then registers this object as the instance before
        /// Initialize. Initialize and the spawn code call Instance, so the order matters.
        /// </summary>
        private void Awake()
        {
            if (m_clampFPS)
            {
                Application.targetFrameRate = m_clampedFrameRate;
            }

            Instance = this;
            Initialize();
        }

        /// <summary>
        /// Invokes quit listeners first, then saves once. Play time goes into GameData and, when a
        /// profile is selected, into that profile's slot in GlobalSettings. The slot index is the
        /// profile enum minus one, and NONE is excluded by the check.
        /// </summary>
        private void OnApplicationQuit()
        {
            OnApplicationQuitAction?.Invoke();
            if (!m_savedOnQuit)
            {
                m_savedOnQuit = true;
                DataManager.Instance.GameData.PlayTime += (Time.time - m_startTime);
                // In the master scene the saved inventory is replaced with an empty one, so
                // leaving mid-run does not carry items into the next session.
                if (m_sceneName == GameData.SceneName.Master)
                    DataManager.Instance.GameData.Inventory = new PlayerInventory();

                DataManager.Instance.AudioSettings.Save();
                DataManager.Instance.CameraSettings.Save();
                DataManager.Instance.GameData.Save();
                DataManager.Instance.VillageData.Save();

                if (DataManager.Instance.GlobalSettings.LastProfile != FilePaths.Profiles.NONE)
                {
                    DataManager.Instance.GlobalSettings.PlayTime[(int)DataManager.Instance.GlobalSettings.LastProfile - 1] += (Time.time - m_startTime);
                    DataManager.Instance.GlobalSettings.Save();
                }
            }
        }

        /// <summary>
        /// Mirrors the quit save. Whichever of quit or destroy runs first does the work, and
        /// m_savedOnQuit makes the other skip it. After that, every object registered in
        /// DontDestroyObjects is destroyed with this manager.
        /// </summary>
        private void OnDestroy()
        {
            OnDestroyAction?.Invoke();
            if (!m_savedOnQuit) // better safe than sorry... in case the game gets closed by other means than the Quit() function (can that even happen on any platform?)
            {
                m_savedOnQuit = true;
                DataManager.Instance.GameData.PlayTime += (Time.time - m_startTime);

                if (m_sceneName == GameData.SceneName.Master)
                    DataManager.Instance.GameData.Inventory = new PlayerInventory();

                DataManager.Instance.AudioSettings.Save();
                DataManager.Instance.CameraSettings.Save();
                DataManager.Instance.GameData.Save();
                DataManager.Instance.VillageData.Save();

                if (DataManager.Instance.GlobalSettings.LastProfile != FilePaths.Profiles.NONE)
                {
                    DataManager.Instance.GlobalSettings.PlayTime[(int)DataManager.Instance.GlobalSettings.LastProfile - 1] += (Time.time - m_startTime);
                    DataManager.Instance.GlobalSettings.Save();
                }
            }
            // Runs on every destroy, even when the save already happened in OnApplicationQuit.
            foreach (GameObject objects in DontDestroyObjects)
            {
                Destroy(objects);
            }

        }

        /// <summary>
        /// Builds a whole scene session, guarded by m_initialized. The steps run in this order:
        /// count the run, read the two frame-file flags, instantiate the manager prefabs as
        /// children, obtain the player (fresh spawn or carried over), choose CurrentRoom, enter it,
        /// then set music, language and time scale, fog and inventory. Later steps use
        /// CameraManager.Instance, LootLog.Instance and AudioManager.Instance, so they depend on
        /// the instantiations earlier in this method.
        /// </summary>
        private void Initialize()
        {
            // Runs before the guard, so the PlayerPrefs run counter and run timer update even if
            // Initialize is somehow called twice.
            SaveStuffToPlayerPrefs();

            if (!m_initialized)
            {
                // The per-profile run counter counts only master-scene starts with a selected
                // profile. It is saved straight away.
                if (SceneManager.GetActiveScene().name == c_masterScene && DataManager.Instance.GlobalSettings.LastProfile != FilePaths.Profiles.NONE)
                {
                    DataManager.Instance.GlobalSettings.RunCounter[(int)DataManager.Instance.GlobalSettings.LastProfile - 1]++;
                    DataManager.Instance.GlobalSettings.Save();
                    DebugX.Log($"Run Counter: {DataManager.Instance.GlobalSettings.RunCounter[(int)DataManager.Instance.GlobalSettings.LastProfile - 1]}", DebugX.Team.All, null);
                }

                m_startTime = Time.time;

                string line;
                // The file is split on any newline style, and indices 1 and 2 are read. It
                // therefore needs at least three lines, and each flag line must be exactly "x",
                // ignoring letter case.
                System.IO.StreamReader gothCounterFile = new System.IO.StreamReader(FilePaths.FrameText);
                line = gothCounterFile.ReadToEnd();
                string[] camLines = line.Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.None);

                if (String.Compare(camLines[1], "x", true) == 0)
                {
                    DebugX.Log("Blood: " + camLines[1], DebugX.Team.All, null);
                    Blood = true;
                }

                if (String.Compare(camLines[2], "x", true) == 0)
                {
                    DebugX.Log("Attract: " + camLines[2], DebugX.Team.All, null);
                    m_attractMode = true;
                }
                gothCounterFile.Close();

                m_itemLibrary.InitializeItemDictionary();

                // Each manager prefab is optional. When it is assigned, a copy is created under
                // this object, so the copies are destroyed with it.
                if (m_cameraManager)
                {
                    Instantiate(m_cameraManager, transform);
                }

                if (m_uiManager)
                {
                    Instantiate(m_uiManager, transform);
                }

                if (m_audioManager)
                {
                    Instantiate(m_audioManager, transform);
                }

                if (m_lootLog)
                {
                    Instantiate(m_lootLog, transform);
                }

                if (m_hintManager)
                {
                    Instantiate(m_hintManager, transform);
                }

                if (m_headManager)
                {
                    Instantiate(m_headManager, transform);
                }

                if (m_fxManager)
                {
                    Instantiate(m_fxManager, transform);
                }

                IEndScreenHelper endscreenHelper = null;

                // The village either spawns a new player at the village spawn point, or takes over
                // the one that arrived from the tower. A player that arrived has just escaped, so
                // its run timer is stopped and the escape is tracked with its following companions
                // and equipment before it is moved into the village scene.
                if (m_sceneName == GameData.SceneName.Village)
                {
                    VillageManager.Instance.LoadVillageData();
                    if (!Player.CurrentPlayer)
                    {
                        // In the village scene SpawnPlayer takes its non-master path and returns
                        // right after instantiation because firstSpawn is true. Room and camera
                        // setup are left to Initialize.
                        SpawnPlayer(VillageManager.Instance.GetSpawnPosition(), true, true, VillageManager.Instance.SpawnMonster());
                        m_loadInventory = true;
                    }
                    else
                    {
                        Player = Player.CurrentPlayer;
                        Player.transform.position = VillageManager.Instance.GetSpawnPosition();
                        // A carried-over player may arrive frozen or kinematic from the scene it
                        // left. Physics, input, movement and the freeze are all restored here.
                        Player.Components.Rigidbody.isKinematic = false;
                        Player.Components.Rigidbody.simulated = true;
                        Player.Stats.InputAllowed = true;
                        Player.Stats.AllowMovement = true;
                        Player.Stats.EndgameMode = false;
                        Player.Utilities.UnFreeze(true);

                        List<LocaDatabase.Characters> followingCompanions = new List<LocaDatabase.Characters>();
                        foreach (Character character in Player.Stats.GetFollowingCompanions())
                        {
                            followingCompanions.Add(character.CharacterName);
                        }

                        RunTimeTracker.Instance.StopRunTime();
                        AchievementManager.Instance.TrackEscape(RunTimeTracker.Instance.RunTime,
                            Player.CharacterName, followingCompanions, Player.Stats.GetCurrentEquipment());
                        SceneManager.MoveGameObjectToScene(Player.gameObject, SceneManager.GetSceneByName(c_villageScene));
                    }

                    VillageManager.Instance.Initialize();
                    Player.CurrentPlayer.Components.Shadow.Set2DShadowVillage();
                }
                else
                {
                    if (!Player.CurrentPlayer)
                    {
                        // Outside the tutorial the spawn is raised half a unit. In the tutorial
                        // the spawn point is used as is.
                        SpawnPlayer(m_spawnPoint.position + (m_sceneName == GameData.SceneName.Tutorial ? (Vector3)Vector2.zero : Vector3.up * 0.5f));
                        Player.CurrentPlayer.Components.Shadow.Reset2DShadowVillage();
                        m_loadInventory = m_sceneName != GameData.SceneName.Tutorial;
                        // When a fresh master-scene player is destroyed, the saved inventory is
                        // cleared, as on quit.
                        Player.Actions.OnDestroy += () =>
                        {
                            if (Instance.SceneName == GameData.SceneName.Master)
                                DataManager.Instance.GameData.Inventory = new PlayerInventory();
                        };
                    }
                    else
                    {
                        Player = Player.CurrentPlayer;
                        Player.Components.Rigidbody.isKinematic = false;
                        Player.Components.Rigidbody.simulated = true;
                        Player.Stats.InputAllowed = true;
                        Player.Stats.AllowMovement = true;
                        Player.Utilities.UnFreeze(true);
                        // A player carried over toward the final tower is moved into that scene
                        // and placed at this manager's position. Otherwise it joins the master
                        // scene and keeps its position.
                        if (Player.Stats.LoadScene == VillageManager.LoadScene.FinalTower)
                        {
                            SceneManager.MoveGameObjectToScene(Player.gameObject, SceneManager.GetSceneByName(c_finalTowerScene));
                            Player.transform.position = this.transform.position;
                        }
                        else
                            SceneManager.MoveGameObjectToScene(Player.gameObject, SceneManager.GetSceneByName(c_masterScene));
                    }

                }
                // The handler is created once here, and UpdatePlayer attaches it to the current
                // player right away.
                PlayerUpdaterHandler += () => { UpdatePlayer(); };
                UpdatePlayer();

                // Created only after a player exists, so anything it sets up at creation can use
                // Player.
                if (m_segmentManager)
                {
                    Instantiate(m_segmentManager, transform);
                }

                // Every non-village session counts as a new run for achievements and restarts the
                // run-time tracker.
                if (m_sceneName != GameData.SceneName.Village)
                {
                    AchievementManager.Instance.TrackNewRun(m_runCounter, m_seed);
                    RunTimeTracker.Instance.StartRunTime();
                }

                CameraManager.Instance.Initialize(false);

                // Only a village load with no pending scene picks a village room. Without an end
                // screen: a monster spawn uses the cave, house level 0 uses the overworld, and any
                // other level uses the spawn hut. The player is placed at the forest spawn for the
                // overworld, otherwise at the room's entrance door.
                if (m_sceneName == GameData.SceneName.Village && Player.Stats.LoadScene == VillageManager.LoadScene.None)
                {
                    if (DataManager.Instance.VillageData.EndScreen == VillageManager.EndScreenType.None)
                    {
                        CurrentRoom = VillageManager.Instance.SpawnMonster() ? VillageManager.Instance.SpawnCaveRoom : DataManager.Instance.VillageData.HouseLevel == 0 ? VillageManager.Instance.Overworld : VillageManager.Instance.SpawnHutRoom;
                        Player.transform.position = CurrentRoom == VillageManager.Instance.Overworld ? VillageManager.Instance.ForrestSpawnPoint.position : CurrentRoom.EntranceDoor.transform.position;

                        if (CurrentRoom == VillageManager.Instance.SpawnHutRoom)
                        {
                            CameraManager.Instance.SetConfinerCollider(VillageManager.Instance.SpawnHutRoom.CompositeCollider);
                        }
                    }
                    else
                    {
                        // An end screen maps to its spawn room. GoldenEnding reuses the throne
                        // room, and an unlisted value leaves CurrentRoom unchanged.
                        switch (DataManager.Instance.VillageData.EndScreen)
                        {
                            case VillageManager.EndScreenType.Tavern:
                                CurrentRoom = VillageManager.Instance.SpawnTavernRoom;
                                break;
                            case VillageManager.EndScreenType.Cave:
                                CurrentRoom = VillageManager.Instance.SpawnCaveRoom;
                                break;
                            case VillageManager.EndScreenType.Throne:
                                CurrentRoom = VillageManager.Instance.SpawnThroneRoom;
                                break;
                            case VillageManager.EndScreenType.Funeral:
                                CurrentRoom = VillageManager.Instance.SpawnFuneralRoom;
                                break;
                            case VillageManager.EndScreenType.GoldenEnding:
                                CurrentRoom = VillageManager.Instance.SpawnThroneRoom;
                                break;
                            default:
                                break;
                        }
                        // The tavern screen is driven from the tavern room itself, which is
                        // activated first. Other screens take their helper from the chosen room.
                        // The helper runs at the very end of Initialize.
                        if (DataManager.Instance.VillageData.EndScreen == VillageManager.EndScreenType.Tavern)
                        {
                            VillageManager.Instance.TavernRoom.gameObject.SetActive(true);
                            endscreenHelper = VillageManager.Instance.TavernRoom.GetComponentInChildren<IEndScreenHelper>();
                        }
                        else
                        {
                            endscreenHelper = CurrentRoom.GetComponentInChildren<IEndScreenHelper>();
                        }

                    }
                }
                else if (m_overrideStartRoom != null)
                {
                    CurrentRoom = m_overrideStartRoom;
                }
                else
                {
                    CurrentRoom = SegmentStartHub;
                }

                // A one-shot flag: the player is moved to the current room's entrance once and the
                // flag is cleared.
                if (Player.Stats.TeleportLair)
                {
                    Player.transform.position = CurrentRoom.EntranceDoor.transform.position;
                    Player.Stats.TeleportLair = false;
                }

                if (m_sceneName == GameData.SceneName.Village)
                {
                    // Turning the camera object off and on in one frame makes Unity run its
                    // OnDisable and OnEnable again after the village setup.
                    CameraManager.Instance.MainCamera.gameObject.SetActive(false);
                    CameraManager.Instance.MainCamera.gameObject.SetActive(true);
                }

                if (m_sceneName != GameData.SceneName.Village)
                {
                    // Tower sessions start a fresh loot log and clear both village drop-area
                    // lists.
                    LootLog.Instance.Initialize();
                    DataManager.Instance.VillageData.DropAreaLeft.Clear();
                    DataManager.Instance.VillageData.DropAreaRight.Clear();
                }

                if (m_sceneName != GameData.SceneName.Tutorial)
                {
                    // Records where the game should resume. The tutorial is never stored as the
                    // start scene.
                    DataManager.Instance.GameData.StartScene = m_sceneName;
                    DataManager.Instance.GameData.Save();
                }

                CurrentRoom.EnterRoom();

                if (Player.CharacterName == LocaDatabase.Characters.Monster)
                {
                    AudioManager.Instance.PlayMusic(AudioManager.MusicTypes.MonsterMusic);
                }
                else
                {
                    AudioManager.Instance.PlayMusic(AudioManager.MusicTypes.DungeonMusic);
                }

                // The stored volume is copied to the mixer only if the key exists. The PlayerPrefs
                // key and the mixer parameter are spelled differently.
                if (PlayerPrefs.HasKey("soundDesignVolume"))
                {
                    MasterMixer.SetFloat("SounddesignVolume", PlayerPrefs.GetFloat("soundDesignVolume"));
                }

                LocaDatabase.SetLanguage(DataManager.Instance.GlobalSettings.AudioLanguage, DataManager.Instance.GlobalSettings.TextLanguage);
                LocaDatabase.Subtitles = DataManager.Instance.GlobalSettings.Subtitles;

                // Resets any pause or slow-motion time scale carried over from an earlier scene.
                Time.timeScale = 1;

                Debug.Log("GameManager initialized!");
                // Set before the remaining setup, so code run by the calls below already sees the
                // manager as initialized.
                m_initialized = true;
                LayerManager.FinishedRoom(0);
                Player.Initialize();
                PrepareFog();

                if (m_sceneName == GameData.SceneName.Master)
                {
                    // Two frames after start in the master scene, the start room gets a fixed
                    // 20×10 collider offset by (0.75, 4.5). Its composite geometry is rebuilt, and
                    // the camera is snapped by invalidating its previous state before the confiner
                    // is set.
                    Action nextRoomFade = () =>
                    {
                        CurrentRoom.RoomCollider.size = new Vector2(20, 10);
                        CurrentRoom.RoomCollider.offset = new Vector2(0.75f, 4.5f);
                        CurrentRoom.CompositeCollider.GenerateGeometry();
                        CameraManager.Instance.VirtualCamera.PreviousStateIsValid = false;
                        CameraManager.Instance.SetConfinerCollider(CurrentRoom.CompositeCollider);

                        // A handler that removes itself: the first time the player leaves that
                        // start room, EnableObjects(-1) runs once on it.
                        Action OnExit = null;
                        Room currentRoom = CurrentRoom;
                        OnExit = () => {
                            currentRoom.GetComponent<EnableRandomObject>().EnableObjects(-1);
                            currentRoom.OnPlayerExits -= OnExit;
                        };
                        currentRoom.OnPlayerExits += OnExit;
                    };

                    StartCoroutine(UtilityFunctions.WaitFrames(2, nextRoomFade));
                }

                CurrentRoom.gameObject.SetActive(true);

                // Every fog effector is made static once the room is active. EnterDoor does the
                // same before each door transition.
                if (FogSystems.FogSystem.Instance)
                {
                    foreach (FogSystems.FogSystemEffector effector in FogSystems.FogSystem.Instance.Effectors)
                    {
                        effector.isStatic = true;
                    }
                }

                if (m_sceneName == GameData.SceneName.Village)
                {
                    // A pending final cutscene takes priority. Otherwise an end screen locks
                    // movement while it is shown.
                    if (DataManager.Instance.VillageData.FinalCutScene)
                    {
                        VillageManager.Instance.FinalCutscene();
                    }
                    else if (DataManager.Instance.VillageData.EndScreen != VillageManager.EndScreenType.None)
                    {
                        Player.Stats.AllowMovement = false;
                    }
                }

                // Player.Initialize runs again right before the saved inventory is applied, and
                // only for a freshly spawned non-tutorial player.
                if (DataManager.Instance.GameData != null && m_loadInventory && m_sceneName != GameData.SceneName.Tutorial)
                {
                    Player.Initialize();
                    Player.Utilities.SetPlayerInvetory(DataManager.Instance.GameData.Inventory);
                }

                if (!(endscreenHelper is null))
                    endscreenHelper.SetEndScreen();
            }

        }

        /// <summary>
        /// Sends the player into the override start room through the camera's towerverse
        /// transition. The player is parked under m_playerHolder at the origin, the camera is fixed
        /// at (0, 0, -10) with no follow target, and the sky gradient is hidden. The first callback
        /// resets the player's transform and starts the holder animation. The second starts
        /// EnterBubbleRoutine, which restores following and the sky.
        /// </summary>
        public void DoTowerVerseShit()
        {
            CurrentRoom = m_overrideStartRoom;
            CameraManager.Instance.SkyGradient.gameObject.SetActive(false);
            CurrentRoom.EnterRoom();
            CameraManager.Instance.SetConfinerCollider(CurrentRoom.CompositeCollider);
            Player.transform.parent = m_playerHolder;
            Player.transform.position = Vector3.zero;
            CameraManager.Instance.VirtualCamera.Follow = null;
            CameraManager.Instance.VirtualCamera.transform.position = new Vector3(0, 0, -10);
            CameraManager.Instance.TowerverseTransition(() =>
            {
                Player.transform.position = Vector3.zero;
                Player.transform.rotation = Quaternion.identity;
                Player.transform.localScale = Vector3.one;
                m_playerHolder.GetComponent<Animator>().SetTrigger("Start");
            },
            () =>
            {
                StartCoroutine(EnterBubbleRoutine());
            });
        }

        /// <summary>
        /// Places the player inside a new bubble at the room's endgame element. The room, its
        /// layers and the player's layer are set, and the camera again follows the player. The
        /// player stays frozen until the animator's EnterBubble flag clears, then the scene fade
        /// flag is dropped and control returns.
        /// </summary>
        private IEnumerator EnterBubbleRoutine()
        {
            Vector3 spawnPosition = CurrentRoom.LevelElements[CurrentRoom.EndgameIndex].transform.position;
            Animator currentBubble = Instantiate(DataLibrary.Bubble, spawnPosition, Quaternion.identity, CurrentRoom.gameObject.transform).GetComponent<Animator>();
            CurrentRoom.gameObject.SetActive(true);
            LayerManager.FinishedRoom(CurrentRoom.DepthLayers);
            LayerManager.MoveToLayer(Player.gameObject, CurrentRoom.LevelElements[CurrentRoom.EndgameIndex].Layer);
            CameraManager.Instance.VirtualCamera.Follow = Player.Components.CameraFocusPoint;
            CameraManager.Instance.SetConfinerCollider(CurrentRoom.CompositeCollider);
            Player.Utilities.Freeze();
            Player.transform.parent = null;
            Player.transform.position = spawnPosition;
            Player.transform.rotation = Quaternion.identity;
            Player.transform.localScale = Vector3.one;
            Player.Components.Animator.ExitBubble();
            PrepareFog();

            currentBubble.SetBool("Close", true);
            CameraManager.Instance.SkyGradient.gameObject.SetActive(true);
            yield return new WaitUntil(() => { return !Player.Components.Animator.GetAnimationBool("EnterBubble"); });
            UIManager.Instance.InSceneFade = false;
            Player.Utilities.UnFreeze(true);
        }

        /// <summary>
        /// Starts an endless spawn loop and sets the shared hunting flag for all hunters.
        /// </summary>
        public void StartEveliusRoutine()
        {
            StartCoroutine(SpawnEveliusRoutine());
            EveliusHunter.OnTheHunt = true;
        }

        /// <summary>
        /// Picks a random point: x ranges from the collider centre minus half its width up to the
        /// centre, and y likewise. Example: a room at the origin with size (20, 10), offset (0.75,
        /// 4.5) and roll (10, 4) spawns at (-4.25, 2.5) plus RoomOffset. Each hunter removes itself
        /// from m_allHunters on death. The routine restarts itself after m_eveliusDelay with no
        /// stop condition.
        /// </summary>
        private IEnumerator SpawnEveliusRoutine()
        {
            Vector3 spawnRandomness = new Vector3(Random.Range(0, CurrentRoom.RoomCollider.size.x), Random.Range(0, CurrentRoom.RoomCollider.size.y), 0);
            Vector3 spawnPoint = new Vector3(CurrentRoom.transform.position.x + CurrentRoom.RoomCollider.offset.x - spawnRandomness.x / 2,
                                                CurrentRoom.transform.position.y + CurrentRoom.RoomCollider.offset.y - spawnRandomness.y / 2, 0) + CurrentRoom.RoomOffset;
            EveliusHunter hunt = Instantiate(m_hunterPrefab,
                                                spawnPoint,
                                                Quaternion.identity,
                                                CurrentRoom.transform);
            m_allHunters.Add(hunt);
            hunt.Actions.OnDeath += () => { m_allHunters.Remove(hunt); };
            yield return new WaitForSeconds(m_eveliusDelay);
            StartCoroutine(SpawnEveliusRoutine());
        }


        /// <summary>
        /// Has three paths. A first spawn in the master scene plays a delayed intro. Any other
        /// first spawn just instantiates. A respawn (firstSpawn false) also moves to the respawn
        /// room, rebuilds the camera and player and plays the respawn animation. Either prefab is
        /// used according to spawnMonster or the Inspector override, and a monster gets the
        /// Transform status at once.
        /// </summary>
        public void SpawnPlayer(Vector3 spawnPosition, bool firstSpawn = true, bool resetRespawn = true, bool spawnMonster = false)
        {
            if (firstSpawn && m_sceneName == GameData.SceneName.Master)
            {
                Player = Instantiate((spawnMonster || m_spawnMonster) ? m_monsterPlayerPrefab : m_playerPrefab,
                                    spawnPosition,
                                     Quaternion.identity);
                Player.Utilities.Freeze();
                Player.Components.Animator.gameObject.SetActive(false);
                // Intro timing: the player is hidden and frozen. After 0.7 s the spawn effect and
                // sound play. After 0.3 s more the player is shown, unfrozen and given an upward
                // impulse of 5, so control returns about 1 s after spawning.
                StartCoroutine(UtilityFunctions.Wait(0.7f, () =>
                {
                    ParticleSystem currentSpawnFX = Instantiate(m_dataLibrary.SpawnFX, Player.transform.position + new Vector3(-0.007f, 0.902f, 0f), Quaternion.identity, null);
                    currentSpawnFX.Play();
                    // The effect object lives for its duration plus its start lifetime, so the
                    // last particles finish before it is destroyed. Example: 1 s plus 0.5 s
                    // destroys it after 1.5 s.
                    float totalDurationOfSpawnFX = currentSpawnFX.main.duration + currentSpawnFX.main.startLifetimeMultiplier;
                    Destroy(currentSpawnFX.gameObject, totalDurationOfSpawnFX);
                    AudioManager.Instance.PlayOneShot(m_dataLibrary.SpawnSounds);
                    StartCoroutine(UtilityFunctions.Wait(0.3f, () =>
                    {
                        Player.Utilities.UnFreeze(true);
                        Player.Components.Animator.gameObject.SetActive(true);
                        Player.Components.Rigidbody.AddForce(Vector2.up * 5f, ForceMode2D.Impulse);
                        Player.Components.DialogueManager.PlayerTopOfTower();
                    }));
                }));

                if (spawnMonster)
                {
                    Player.StatusEffects.SetStatus(Status.Transform, 0f);
                }
            }
            else
            {
                Player = Instantiate((spawnMonster || m_spawnMonster) ? m_monsterPlayerPrefab : m_playerPrefab,
                                      spawnPosition,
                                      Quaternion.identity);
                if (spawnMonster)
                {
                    Player.StatusEffects.SetStatus(Status.Transform, 0f);
                }

                // Other first spawns stop here. Room, camera and layer setup are left to the
                // caller, which is Initialize.
                if (firstSpawn) { return; }

                // The room is switched only when a respawn room is set, differs from the current
                // room and RespawnHand is off. In that case the old room is exited after the swap.
                if (RespawnSettings.RespawnRoom != null && CurrentRoom != RespawnSettings.RespawnRoom && !RespawnSettings.RespawnHand)
                {
                    PreviousRoom = CurrentRoom;
                    CurrentRoom = RespawnSettings.RespawnRoom;
                    PreviousRoom.ExitRoom();
                }

                CurrentRoom.EnterRoom();
                LayerManager.FinishedRoom(CurrentRoom.DepthLayers);

                CameraManager.Instance.Initialize(true);
                CameraManager.Instance.VirtualCamera.Follow = Player.Components.CameraFocusPoint;
                CameraManager.Instance.cinemachineCameraValues.FollowTarget = Player.Components.CameraFocusPoint;
                CameraManager.Instance.SetConfinerCollider(CurrentRoom.CompositeCollider);

                Player.Initialize();
                // The new instance becomes entry 0 of VonWansts and player number 1.
                Player.VonWansts[0] = Player;
                Player.Stats.PlayerNumber = 1;
                Player.Components.Animator.SetAnimatorParameter("Respawn", true);
                // Animator layer 6 is muted while the Respawn animation flag is set and set back
                // to full weight once it clears.
                Player.Components.Animator.SetLayerWeight(6, 0f);
                UtilityFunctions.WaitUntil(() => { return !Player.Components.Animator.GetAnimationBool("Respawn"); }, () => { Player.Components.Animator.SetLayerWeight(6, 1f); });

                // When the respawn bottle holds a SpecialItem, the player starts on that item's
                // level layer.
                if (RespawnSettings.RespawnBottle.GetComponentInChildren<SpecialItem>())
                {
                    LayerManager.MoveToLayer(Player.gameObject, RespawnSettings.RespawnBottle.GetComponentInChildren<SpecialItem>().LevelLayer);
                }

                // With resetRespawn the settings are consumed, so the next death starts from a
                // blank RespawnSettings.
                if (resetRespawn)
                    Instance.RespawnSettings = new RespawnSettings();
            }
        }

        /// <summary>
        /// Runs only when the master scene is active. The stored run counter is incremented, or
        /// starts at 1 the first time. The analytics user ID is saved the first time only. A new
        /// run stopwatch is started here.
        /// </summary>
        private void SaveStuffToPlayerPrefs()
        {
            if (SceneManager.GetActiveScene().name == c_masterScene)
            {
                if (PlayerPrefs.HasKey(c_runCounterPref))
                {
                    m_runCounter = PlayerPrefs.GetInt(c_runCounterPref);
                    m_runCounter++;
                }
                else
                {
                    m_runCounter = 1;
                }

                PlayerPrefs.SetInt(c_runCounterPref, m_runCounter);

                if (PlayerPrefs.HasKey(c_userIDPref))
                {
                    m_userID = PlayerPrefs.GetString(m_userID);
                }

                Debug.Log("Run Counter has been updated. Counter: " + m_runCounter.ToString());

                if (!PlayerPrefs.HasKey(c_userIDPref))
                {
                    m_userID = AnalyticsSessionInfo.userId;
                    PlayerPrefs.SetString(c_userIDPref, m_userID);
                    Debug.Log("User ID has been set and saved to the playerprefs. ID: " + AnalyticsSessionInfo.userId);
                }

                m_runTimer = new Stopwatch();
                m_runTimer.Start();
            }
        }

        /// <summary>
        /// Only one door transition runs at a time: the previous routine is stopped first. All fog
        /// effectors are then marked static. The continue skips those already static, so every
        /// effector ends up static.
        /// </summary>
        public void EnterDoor(Door door)
        {
            if (doorEnterRoutine != null) StopCoroutine(doorEnterRoutine);
            doorEnterRoutine = StartCoroutine(EnterDoorRoutine(door));

            if (FogSystems.FogSystem.Instance)
            {
                foreach (FogSystems.FogSystemEffector effector in FogSystems.FogSystem.Instance.Effectors)
                {
                    if (effector.isStatic)
                    {
                        continue;
                    }

                    effector.isStatic = true;
                }
            }
        }

        /// <summary>
        /// Stops the run clock and records the failed run with its time straight away. Only the
        /// game-over screen waits for the delay.
        /// </summary>
        public void ShowDeathUI(float delay = 1.0f, bool show = true)
        {
            RunTimeTracker.Instance.StopRunTime();
            AchievementManager.Instance.TrackRunFail(RunTimeTracker.Instance.RunTime);
            StartCoroutine(DeathUIRoutine(delay, show));
        }

        public void YouDidIt(float duration = 0)
        {
            StartCoroutine(YouDidItRoutine(duration));
        }

        /// <summary>
        /// Writes the localisation data to its build file before anything is torn down. Enemies are
        /// cleared and the player destroyed if one exists. Destroying this object then triggers
        /// OnDestroy's save.
        /// </summary>
        public void DestroyAll()
        {
            FileReadWrite.WriteBinaryFile(LocaDatabase.LocaData, FilePaths.LocaDatabaseBuild);
            if (Player != null)
            {
                CombatManager.ClearEnemies();
                Destroy(Player.gameObject);
            }
            Destroy(gameObject);
        }

        public void EnterNextSegment(Room targetRoom, List<GameObject> objectsInGap)
        {
            StartCoroutine(EnterSegmentRoutine(targetRoom, objectsInGap));
        }

        /// <summary>
        /// Moves to the next tower segment. The screen fades out over twice the fade duration, the
        /// old room is exited and enemies cleared, and the player is placed 2 units right of the
        /// target room's origin. Objects in the gap are moved over. The screen fades back in, and
        /// movement stays locked until the player lands or 3 s pass. Segments two behind the target
        /// are destroyed.
        /// </summary>
        private IEnumerator EnterSegmentRoutine(Room targetRoom, List<GameObject> objectsInGap)
        {
            InEnterDoor = true;
            LootLog.Instance.WriteEndOfSegmentDebug();
            Player.Utilities.Freeze();
            Player.Utilities.MoveCompanionsToDoor(false);
            CameraManager.Instance.FadeOut(m_fadeDuration * 2);
            yield return new WaitForSeconds(m_fadeDuration * 2);
            UIManager.Instance.InSceneFade = true;
            Player.Utilities.FreezeCompanions(false);
            CurrentRoom.ExitRoom();
            CombatManager.ClearEnemies();
            Vector3 offset = Vector3.right * 2f;
            Player.Stats.SegmentID = targetRoom.SegmentID;
            Player.Stats.SegmentType = targetRoom.SegmentType;
            PreviousRoom = CurrentRoom;
            CurrentRoom = targetRoom;

            // A held item that is itself an Enemy has its shadow re-parented to the new room. The
            // same check runs for the weapon slot.
            if (LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.HasSecondItem && LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.ItemInSecondHand.Renderer != null && LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.ItemInSecondHand.TryGetComponent(out Enemy secondItemEnemy) && secondItemEnemy.Components.Shadow != null && secondItemEnemy.Components.Shadow.gameObject != null)
            {
                secondItemEnemy.Components.Shadow.SetRoomParent();
            }

            if (LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.HasWeapon && LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.WeaponItem.Renderer != null && LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.WeaponItem.TryGetComponent(out Enemy weaponItemEnemy) && weaponItemEnemy.Components.Shadow != null && weaponItemEnemy.Components.Shadow.gameObject != null)
            {
                weaponItemEnemy.Components.Shadow.SetRoomParent();
            }

            CurrentRoom.EnterRoom();
            Player.transform.position = CurrentRoom.transform.position + offset;
            Player.Utilities.TeleportCompanionsToPlayer(ElementDirection.Any, 0, false, 0.25f, 0.5f);

            // Gap objects are parented to the new room at its origin and activated. Living enemies
            // join combat again. Living companions are moved 10 units up and hidden. Null entries
            // are skipped, and dead or non-character objects are only moved.
            if (objectsInGap != null)
            {
                foreach (GameObject companion in objectsInGap)
                {
                    if (companion == null) continue;
                    companion.transform.SetParent(CurrentRoom.transform);
                    companion.transform.position = CurrentRoom.transform.position;
                    companion.SetActive(true);

                    if (companion.TryGetComponent(out Character character) && !character.Stats.Dead)
                    {
                        if (character.Stats.CharacterType == CharacterTypes.Enemy)
                        {
                            CombatManager.AddEnemy(character, false, false);
                        }
                        else if (character.Stats.CharacterType == CharacterTypes.Companion)
                        {
                            companion.transform.position = CurrentRoom.transform.position + Vector3.up * 10;
                            companion.SetActive(false);
                        }
                    }
                }
            }

            // Rooms that fetch their own layers are left out here. All others report their depth
            // layers now.
            if (!CurrentRoom.FetchLayers)
            {
                LayerManager.FinishedRoom(CurrentRoom.DepthLayers);
            }

            CameraManager.Instance.SetConfinerCollider(CurrentRoom.CompositeCollider);
            PrepareFog();
            CameraManager.Instance.FadeIn(m_fadeDuration * 2);
            // Waits one frame after the fade-in starts before resetting the player to layer 0 and
            // unfreezing it.
            yield return null;
            LayerManager.MoveToLayer(Player.gameObject, 0);
            Player.Utilities.UnFreeze(true);
            Player.Components.Rigidbody.isKinematic = false;
            Player.Components.Rigidbody.velocity = Vector3.zero;
            Player.Components.Rigidbody.simulated = true;
            Player.Stats.InputAllowed = true;
            // Input returns at once but movement stays off until the landing handler or the
            // fallback below turns it on.
            Player.Stats.AllowMovement = false;

            // Group members that are not following are told the player left.
            foreach (Character characters in Player.Stats.GetCurrentPlayerGroup())
            {
                if (!characters.Stats.Following)
                {
                    characters.Actions.PlayerLeft();
                }
            }

            // Each companion that follows across a segment gains one loyalty and is told to
            // follow. One of them is picked at random to speak. With the dialogue rework there is
            // a 75 % chance of a new-floor line keyed by name and loyalty level, and small talk
            // otherwise.
            if (Player.Stats.GetFollowingCompanions().Count > 0)
            {
                List<Character> allFollowingCompanions = Player.Stats.GetFollowingCompanions();
                foreach (Character character in allFollowingCompanions)
                {
                    character.Stats.Loyality++;
                    character.Actions.Follow();
                }
                if (allFollowingCompanions.Count > 0)
                {
                    Character randomCompanion = allFollowingCompanions[Random.Range(0, allFollowingCompanions.Count)];

                    if (Player.Components.DialogueManager.DialogueRework)
                    {
                        if (UtilityFunctions.RollChance(0.75f))
                        {
                            string[] liOptions = LocaDatabase.GetRandomDialogueKeys(randomCompanion.CharacterName + "_newfloor_" + randomCompanion.Stats.GetLoyalityLevel(), int.MaxValue);
                            Player.Components.DialogueManager.PlayDialogue(null, randomCompanion.Components.AudioComponents, liOptions);
                        }
                        else
                        {
                            (randomCompanion.Components.DialogueTrigger as CompanionDialogueTrigger).DialogueOptions.Talking = true;
                            (randomCompanion.Components.DialogueTrigger as CompanionDialogueTrigger).StartSmallTalk(randomCompanion);
                        }
                    }
                    else
                    {
                        string[] liOptions = LocaDatabase.GetRandomDialogueKeys(randomCompanion.CharacterName + "_newfloor_" + randomCompanion.Stats.GetLoyalityLevel(), int.MaxValue);
                        Player.Components.DialogueManager.PlayDialogue(null, randomCompanion.Components.AudioComponents, liOptions);
                    }
                }
            }

            // Achievements track the room change only when there was a previous room.
            if (m_previousRoom != null)
            {
                AchievementManager.Instance.TrackEnterRoom(m_previousRoom, targetRoom, m_player.Stats.GetCurrentEquipment());
            }

            // Segment data and footstep ground type are set for the player and every group member
            // that has trek particles.
            Player.Stats.SegmentID = targetRoom.SegmentID;
            Player.Stats.SegmentType = targetRoom.SegmentType;
            Player.Components.TrekParticles.SetGround(targetRoom.FloorType);
            foreach (Character character in Player.Stats.GetCurrentPlayerGroup())
            {
                if (character.Components.TrekParticles)
                {
                    character.Components.TrekParticles.SetGround(targetRoom.FloorType);
                }
            }

            UIManager.Instance.InSceneFade = false;
            // A medium shake plays on arrival. The heavier shake waits for the player's first
            // landing.
            CameraManager.Instance.AddCameraShake(Instance.CamShakeLibrary.ShakeMediumDamage, 0, 0, 0, Player.gameObject);

            bool allowMovementFallback = false;
            // Runs on the first OnGrounded: it enables movement, plays the heavy shake,
            // unsubscribes itself and sets allowMovementFallback so the timeout below does
            // nothing.
            m_segmentChangeCameraShake = () =>
            {
                allowMovementFallback = true;
                Player.Stats.AllowMovement = true;
                CameraManager.Instance.AddCameraShake(Instance.CamShakeLibrary.ShakeSuperHeavyDamage, 0, 0, 0, Player.gameObject);
                Player.Actions.OnGrounded -= m_segmentChangeCameraShake;
            };

            Player.Actions.OnGrounded += m_segmentChangeCameraShake;

            yield return new WaitForSeconds(3f);

            // If the player has not landed within 3 s, the same handler runs anyway and walking is
            // also enabled.
            if (!allowMovementFallback)
            {
                m_segmentChangeCameraShake?.Invoke();
                Player.Stats.AllowWalk = true;
            }

            if (FogSystems.FogSystem.Instance)
            {
                FogSystems.FogSystem.Instance.TrapDoor = false;
            }

            // Destroy the segment that are no longer needed
            if (!RespawnSettings.Respawn)
            {
                // Keeps the previous segment and drops the one before it. Example: entering
                // segment 5 destroys segment 3. This is skipped while a respawn is pending.
                SegmentManager.Instance.DestroySegment(targetRoom.SegmentID - 2);
            }
            InEnterDoor = false;
        }

        public void EnterDoorSide(Room targetRoom, Transform targetPosition)
        {
            StartCoroutine(EnterDoorSideRoutine(targetRoom, targetPosition));
        }

        /// <summary>
        /// A shorter room swap for side doors. It fades out over twice the fade duration and exits
        /// the old room. The player and camera snap to targetPosition, and the camera's framing
        /// values are restored from the cached Cinemachine settings before a fade-in of half the
        /// fade duration.
        /// </summary>
        private IEnumerator EnterDoorSideRoutine(Room targetRoom, Transform targetPosition)
        {
            InEnterDoor = true;
            Player.Utilities.Freeze();
            CameraManager.Instance.FadeOut(m_fadeDuration * 2);
            yield return new WaitForSeconds(m_fadeDuration * 2);
            UIManager.Instance.InSceneFade = true;

            CurrentRoom.ExitRoom();
            PreviousRoom = CurrentRoom;
            CurrentRoom = targetRoom;
            CurrentRoom.EnterRoom();
            Player.transform.position = targetPosition.position;

            if (!CurrentRoom.FetchLayers)
            {
                LayerManager.FinishedRoom(CurrentRoom.DepthLayers);
            }
            CameraManager.Instance.ForcePosition(targetPosition.position);
            CameraManager.Instance.SetConfinerCollider(targetRoom.CompositeCollider);
            CameraManager.CinemachineValues values = CameraManager.Instance.cinemachineCameraValues;
            CameraManager.Instance.VirtualCamera.PreviousStateIsValid = false;
            CameraManager.Instance.SetFramingComposerValues(CameraManager.Instance.FramingTransposer, values.FollowTarget, values.lookAheadTime, values.lookAheadSmoothing, values.damping_x, values.damping_y, values.lookAheadIgnore, values.deadZoneWidth);
            PrepareFog();
            LayerManager.MoveToLayer(Player.gameObject, 0);
            Player.Utilities.UnFreeze(true);
            Player.Components.TrekParticles.SetGround(targetRoom.FloorType);
            CameraManager.Instance.FadeIn(m_fadeDuration / 2);
            yield return new WaitForSeconds(m_fadeDuration / 2);
            UIManager.Instance.InSceneFade = false;

            if (FogSystems.FogSystem.Instance)
            {
                FogSystems.FogSystem.Instance.TrapDoor = false;
            }
            InEnterDoor = false;
        }

        /// <summary>
        /// Writes end-of-run statistics to PlayerPrefs: monster and poison state, companions with
        /// their loyalty, the count of the three listed random companions, carried gold, hair
        /// style, the prophecy flag and run duration. It depends on m_runTimer, which exists only
        /// for master-scene sessions.
        /// </summary>
        public void SaveStatisticString()
        {
            // Sums gold from a looted drop item, recursing into nested drop items. Each loot entry
            // adds its GoldValue plus a sack's current gold. Example: a looted chest with a
            // 10-value item and a sack worth 5 (current 20) returns 35. Unlooted or non-drop
            // objects return 0.
            int GetChests(GameObject itemObject)
            {
                int goldBags = 0;
                if (itemObject.TryGetComponent(out DropItem dropItem) && dropItem.WasLootedOnce)
                {
                    foreach (WeightedElement<PickupItem> item in dropItem.LootObjects)
                    {
                        goldBags += item.Element.GoldValue;
                        if (item.Element.TryGetComponent(out GoldSack sack))
                        {
                            goldBags += sack.CurrentGold;
                        }
                        if (item.Element.TryGetComponent(out DropItem loot2))
                        {
                            goldBags += GetChests(item.Element.gameObject);
                        }
                    }
                }
                return goldBags;
            }

            m_runTimer.Stop();

            bool isMonster = Player.CharacterName == LocaDatabase.Characters.Monster;
            bool isPoisoned = Player.StatusEffects.CurrentStatus.Contains(Status.Poisoned);
            bool hasHubert = false;
            int hubertMood = 0;
            int hubertGold = 0;
            bool hasAlva = false;
            int alvaMood = 0;
            bool hasSobu = false;
            int sobuMood = 0;
            int randoCount = 0;
            int wanstGold = 0;
            int wanstHair = 0;

            //Find the companions you have and get their stats
            if (Player.Stats.GetFollowingCompanions().Count > 0)
            {
                // Later entries with the same character name overwrite the earlier stats.
                // Characters not listed in the switch are not counted.
                foreach (Character character in Player.Stats.GetFollowingCompanions())
                {
                    switch (character.CharacterName)
                    {
                        case LocaDatabase.Characters.Hubert:
                            hasHubert = true;
                            hubertMood = character.Stats.Loyality;
                            hubertGold = character.Stats.StartGold;
                            break;
                        case LocaDatabase.Characters.Alva:
                            hasAlva = true;
                            alvaMood = character.Stats.Loyality;
                            break;
                        case LocaDatabase.Characters.Sobu:
                            hasSobu = true;
                            sobuMood = character.Stats.Loyality;
                            break;
                        case LocaDatabase.Characters.Excito:
                        case LocaDatabase.Characters.Traumato:
                        case LocaDatabase.Characters.Grosso:
                            randoCount++;
                            break;
                    }

                }
            }

            // Carried gold adds the gold sack, sacks held in either hand (their current gold) and
            // the GoldValue of every equipped slot. A sack in hand therefore adds both its current
            // gold and its item value.
            if (Player.Stats.CurrentGoldSack)
            {
                wanstGold += Player.Stats.CurrentGoldSack.CurrentGold;
            }

            if (Player.Stats.HasWeapon && Player.Stats.CurrentWeapon.gameObject.TryGetComponent(out GoldSack worldGold))
            {
                wanstGold += worldGold.CurrentGold;
            }

            if (Player.Stats.HasSecondItem && Player.Stats.ItemInSecondHand.gameObject.gameObject.TryGetComponent(out GoldSack handGold))
            {
                wanstGold += handGold.CurrentGold;
            }

            if (Player.Stats.HasArmor)
            {
                wanstGold += Player.Stats.ArmorItem.GoldValue;
            }

            if (Player.Stats.HasHelmet)
            {
                wanstGold += Player.Stats.HelmetItem.GoldValue;
            }

            if (Player.Stats.HasWeapon)
            {
                wanstGold += Player.Stats.WeaponItem.GoldValue;
            }

            if (Player.Stats.HasSecondItem)
            {
                wanstGold += Player.Stats.ItemInSecondHand.GoldValue;
            }

            // USING THE RECURSIVE FUNCTION
            wanstGold += GetChests(Player.Stats.CurrentWeapon.gameObject);

            // Overwrites the zero default; it is not added to anything.
            wanstHair = Player.Stats.PreferredHairStyle;

            // Needs all four slots filled. The helmet and armor must match their prophecy items,
            // and the two hand items must match the two prophecy items in either order.
            bool prophecy = Player.Stats.HasWeapon && Player.Stats.HasSecondItem && Player.Stats.HasHelmet && Player.Stats.HasArmor &&
                ((Player.Stats.WeaponItem.ItemID == m_prophecyItem1.ItemID && Player.Stats.ItemInSecondHand.ItemID == m_prophecyItem2.ItemID) ||
                 (Player.Stats.WeaponItem.ItemID == m_prophecyItem2.ItemID && Player.Stats.ItemInSecondHand.ItemID == m_prophecyItem1.ItemID))
                 && Player.Stats.HelmetItem.ItemID == m_prophecyHelmet.ItemID &&
                 Player.Stats.ArmorItem.ItemID == m_prophecyArmor.ItemID;


            PlayerPrefs.SetInt("isMonster", isMonster ? 1 : 0);
            PlayerPrefs.SetInt("isPoisoned", isPoisoned ? 1 : 0);
            PlayerPrefs.SetInt("hasHubert", hasHubert ? 1 : 0);
            PlayerPrefs.SetInt("hubertMood", hubertMood);
            PlayerPrefs.SetInt("hubertGold", hubertGold);
            PlayerPrefs.SetInt("hasAlva", hasAlva ? 1 : 0);
            PlayerPrefs.SetInt("alvaMood", alvaMood);
            PlayerPrefs.SetInt("hasSobu", hasSobu ? 1 : 0);
            PlayerPrefs.SetInt("sobuMood", sobuMood);
            PlayerPrefs.SetInt("randoCount", randoCount);
            PlayerPrefs.SetInt("wanstGold", wanstGold);
            PlayerPrefs.SetInt("wanstHair", wanstHair);

            // The prophecy flag latches. Once stored as 1 it stays 1 even when this run does not
            // meet it.
            int prophecyInt = PlayerPrefs.HasKey("prophecy") && PlayerPrefs.GetInt("prophecy") == 1 || prophecy ? 1 : 0;
            PlayerPrefs.SetInt("prophecy", prophecyInt);
            // The format keeps only the minutes and seconds parts of the elapsed time. Example: 7
            // min 5 s becomes "7:05", and hours are not shown.
            PlayerPrefs.SetString("runDuration", m_runTimer.Elapsed.ToString(@"m\:ss"));
        }

        /// <summary>
        /// Attaches the shared handler to the current player's transform and respawn events, then
        /// announces that player. When those events fire, the handler runs this method again for
        /// whatever Player is set.
        /// </summary>
        private void UpdatePlayer()
        {
            Player.Actions.OnTransform += PlayerUpdaterHandler;
            Player.Actions.PostRespawnAction += PlayerUpdaterHandler;
            PlayerUpdateAction?.Invoke(Player);
        }

        #endregion

        #region COROUTINES

        /// <summary>
        /// Waits, then shows the game-over screen. The cursor is unlocked and shown only when the
        /// game hides it during play and the trailer settings do not forbid it.
        /// </summary>
        private IEnumerator DeathUIRoutine(float delay = 1.0f, bool show = true)
        {
            yield return new WaitForSeconds(delay);
            UIManager.Instance.ShowGameOverScreen(show);

            if (HideCursorInGame && !TrailerSettings.NeverShowCursor)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }

        /// <summary>
        /// After the delay the ending scene load is requested. The player object and this manager
        /// are then destroyed, which runs OnDestroy's save.
        /// </summary>
        private IEnumerator YouDidItRoutine(float duration = 0)
        {

            yield return new WaitForSeconds(duration);
            SceneLoader.LoadYouDidiItScene();
            if (Player.gameObject != null)
            {
                Destroy(Player.gameObject);
            }
            Destroy(this.gameObject);
        }

        /// <summary>
        /// Walks the player into a door and out of its target. Fog is covered first, and the player
        /// walks to the door centre and plays the entry animation. Companions are arranged for
        /// balcony rules, and the camera either pans along (no fade) or fades. Once the enter
        /// animation ends, rooms swap and the player and companions are placed. Layers, camera,
        /// facing and fog are rebuilt, and the target door closes.
        /// </summary>
        private IEnumerator EnterDoorRoutine(Door door)
        {
            InEnterDoor = true;

            if (FogSystems.FogSystem.Instance)
            {
                // Stops effectors from updating for the transition. ActivateEffectors turns them
                // on again 0.25 s after PrepareFog sets up the new room.
                FogSystems.FogSystem.Instance.activateEffectors = false;
            }

            if (UberFogSystem.Instance)
            {
                UberFogSystem.Instance.ShowTransitionFog();
                UberFogSystem.Instance.transitionOccluder.TurnOnInstant();
                // The occluder is turned on and one frame passes before the fog fades into the
                // player.
                yield return null;

                UberFogSystem.Instance.FadeFogIntoPlayer();
            }

            if (Player.Components.DialogueManager.CurrentDialogueTrigger != null && Player.Components.DialogueManager.CurrentDialogueTrigger.DialogueOptions.Talking)
            {
                Player.Components.DialogueManager.Interrupt(false);
            }

            Player.Stats.AllowMovement = false;

            if (door.OwnLayer != Player.Stats.CurrentLayer)
            {
                DebugX.LogError($"Door [click to highlight in hierarchy] on layer {door.OwnLayer} is not on the same layer as Player ({Player.Stats.CurrentLayer})", DebugX.Team.All, door);
            }

            // The routine resumes only after the walk toward the door centre's x finishes, that is
            // when the player no longer has a movement target.
            Player.Actions.MoveTo(door.DoorCenter.position.x, Player.Stats.CurrentLayer, WalkBehaviours.MoveToPlayer, false, "", false);
            yield return new WaitUntil(() => { return !Player.Stats.HasMovementTarget; });

            // Snaps the player 1.5 units below the door centre with unflipped scale before the
            // enter animation.
            Player.transform.position = door.DoorCenter.position - new Vector3(0, 1.5f, 0);
            Player.transform.localScale = Vector3.one;

            Player.Stats.AllowMovement = true;
            Player.Utilities.Freeze();
            Player.Actions.EnterDoorAnimation(true);

            // A two-handed weapon caught in the attack animation has its damage and attack phase
            // stopped before going through.
            if (Player.Stats.HasWeapon && Player.Stats.CurrentWeapon.Item.TwoHanded && Player.Components.Animator.IsAnimationState("attack", 2))
            {
                Player.Stats.CurrentWeapon.StopDamage();
                Player.Components.Animator.DeactivateAttackPhase();
            }

            Player.Stats.RemoveDeadCompanions();

            // Companions that were waiting for the player are told to follow again before the
            // group moves to the door.
            if (Player.Stats.GetCurrentPlayerGroup().Any((a) => { return a.Stats.WaitingForPlayer; }))
            {
                foreach (Character character in Player.Stats.GetCurrentPlayerGroup().Where((a) => { return a.Stats.WaitingForPlayer; }).ToList())
                {
                    if (!character.Stats.Following)
                    {
                        character.Actions.Follow();
                    }
                }
            }

            // Entering the balcony after it was visited, or through the door paired with the
            // balcony's first exit, makes following companions stay behind and wait.
            if (m_visitedBalcony || (SegmentManager.Instance && SegmentManager.Instance.Balcony != null && SegmentManager.Instance.Balcony.ExitDoors[0] == door.TargetDoor))
            {
                if (door.TargetRoom.RoomType.HasFlag(RoomType.Balcony))
                {
                    foreach (Character character in Player.Stats.GetActivePlayerGroup())
                    {
                        if (character.Stats.Following)
                        {
                            character.Actions.Stay();
                            character.Stats.WaitingForPlayer = true;
                        }
                    }
                }
            }

            // Leaving the balcony by its first exit door to a non-balcony room makes every
            // non-following active group member follow again.
            if (CurrentRoom.RoomType.HasFlag(RoomType.Balcony) && !door.TargetRoom.RoomType.HasFlag(RoomType.Balcony) && SegmentManager.Instance.Balcony.ExitDoors[0] == door)
            {
                foreach (Character character in Player.Stats.GetActivePlayerGroup())
                {
                    if (!character.Stats.Following)
                    {
                        character.Actions.Follow();
                    }
                }
            }

            Player.Utilities.MoveCompanionsToDoor(true);
            CameraManager.Instance.SetDefaultBlend();
            // Workaround for closing the wort jar with the right sorting properties
            string tempLayerName = Player.Components.SortingGroup.sortingLayerName;
            // The sorting group settings are saved here and restored after the swap for doors
            // without a fade, because DisablePlayer changes them.
            int tempLayerOrder = Player.Components.SortingGroup.sortingOrder;
            bool tempSortAtRoot = Player.Components.SortingGroup.sortAtRoot;
            bool tempSortingEnabled = Player.Components.SortingGroup.enabled;

            if (!door.UseFade)
            {
                // Without a fade, a second camera pans to a temporary target 0.8 right and 1 up of
                // the target position. The routine waits until the main camera is within 0.1 units
                // of it, then destroys the target.
                CameraManager.Instance.SecondVCamera.transform.position = CameraManager.Instance.MainCamera.transform.position;
                GameObject followGO = new GameObject("Camera Target");
                followGO.transform.position = door.TargetPosition + new Vector3(0.8f, 1);
                CameraManager.Instance.SecondVCamera.m_Follow = followGO.transform;
                CameraManager.Instance.SecondVCamera.transform.position = new Vector3(followGO.transform.position.x, followGO.transform.position.y, CameraManager.Instance.transform.position.z);
                CameraManager.Instance.EnableSecondaryCamera();

                System.Action DisablePlayer = null;
                // Runs once when the enter animation reaches the door. The player is pushed to the
                // background sorting layer at order -999 so it draws behind the door, and the
                // handler then unsubscribes itself.
                DisablePlayer = () =>
                {
                    Player.Components.SortingGroup.sortingLayerName = "Background";
                    Player.Components.SortingGroup.sortingOrder = -999;
                    Player.Components.SortingGroup.sortAtRoot = true;
                    Player.Components.SortingGroup.enabled = true;
                    Player.Components.Animator.OnEnteredDoor -= DisablePlayer;
                };

                Player.Components.Animator.OnEnteredDoor += DisablePlayer;
                while (Vector2.Distance(CameraManager.Instance.MainCamera.transform.position, followGO.transform.position) > 0.1f)
                {
                    yield return null;
                }
                Destroy(followGO);
            }

            // START OPEN DOOR ANIMATION
            if (door.Animator != null)
            {
                // The source door opens. The target door opens only for panned transitions, after
                // the optional fog wait.
                door.Animator.SetBool("Open", true);
            }

            if (UberFogSystem.Instance && CurrentRoom.EnableFog)
            {
                yield return new WaitForSeconds(UberFogSystem.Instance.roomTransitionTime * 1f);
            }

            // END OPEN DOOR ANIMATION
            Room targetRoom = door.TargetRoom;
            // Cached before the swap, because CurrentRoom changes below.
            Door targetDoor = door.TargetDoor;
            Vector3 targetPosition = door.TargetPosition;

            // START OPEN DOOR ANIMATION
            if (!door.UseFade && targetDoor.Animator != null)
            {
                targetDoor.Animator.SetBool("Open", true);
            }

            // With fog the total wait is 3.5 transition times minus one fade duration. Example:
            // transition 1 and fade 1 wait 1 s, then 1.5 s. Without fog the wait is one fade
            // duration.
            if (UberFogSystem.Instance && CurrentRoom.EnableFog)
            {
                yield return new WaitForSeconds(UberFogSystem.Instance.roomTransitionTime * 2.5f - m_fadeDuration);
            }
            else
            {
                yield return new WaitForSeconds(m_fadeDuration);
            }

            // Faded doors add twice the fade duration, which matches the length of the FadeOut
            // started here.
            if (door.UseFade && CurrentRoom)
            {
                if (door.FadeWhite) CameraManager.Instance.FadeOutWhite(m_fadeDuration * 2);
                else CameraManager.Instance.FadeOut(m_fadeDuration * 2);
                yield return new WaitForSeconds(m_fadeDuration / 2);
                yield return new WaitForSeconds(m_fadeDuration * 1.5f);
            }

            // The swap happens only after the enter-door animation has finished.
            yield return new WaitUntil(() => { return !Player.Components.Animator.GetAnimationBool("EnterDoor"); });

            Player.Utilities.FreezeCompanions(false);

            // Door events fire in the order player, source door, then target door's exit, all
            // before any room change.
            Player.Actions.OnEnterDoor?.Invoke(door);
            door.OnEnterDoor?.Invoke();
            targetDoor.OnExitDoor?.Invoke();

            // The first visit to a hub raises the loyalty of every following companion. One random
            // companion may speak, with the same 75 % choice as on a segment change.
            if (targetRoom.RoomType.HasFlag(RoomType.HUB) && !targetRoom.VisitedRoom)
            {
                List<Character> allFollowingCompanions = Player.Stats.GetFollowingCompanions();
                foreach (Character character in allFollowingCompanions)
                {
                    character.Stats.Loyality++;
                }
                if (allFollowingCompanions.Count > 0)
                {
                    Character randomCompanion = allFollowingCompanions[Random.Range(0, allFollowingCompanions.Count)];

                    if (Player.Components.DialogueManager.DialogueRework)
                    {
                        if (UtilityFunctions.RollChance(0.75f))
                        {
                            string[] liOptions = LocaDatabase.GetRandomDialogueKeys(randomCompanion.CharacterName + "_newfloor_" + randomCompanion.Stats.GetLoyalityLevel(), int.MaxValue);
                            Player.Components.DialogueManager.PlayDialogue(null, randomCompanion.Components.AudioComponents, liOptions);
                        }
                        else
                        {
                            (randomCompanion.Components.DialogueTrigger as CompanionDialogueTrigger).DialogueOptions.Talking = true;
                            (randomCompanion.Components.DialogueTrigger as CompanionDialogueTrigger).StartSmallTalk(randomCompanion);
                        }
                    }
                    else
                    {
                        string[] liOptions = LocaDatabase.GetRandomDialogueKeys(randomCompanion.CharacterName + "_newfloor_" + randomCompanion.Stats.GetLoyalityLevel(), int.MaxValue);
                        Player.Components.DialogueManager.PlayDialogue(null, randomCompanion.Components.AudioComponents, liOptions);
                    }
                }
            }

            foreach (Character characters in Player.Stats.GetCurrentPlayerGroup())
            {
                if (!characters.Stats.Following)
                {
                    characters.Actions.PlayerLeft();
                }
            }
            // Faded doors clear the framing transposer's target and damping so the camera does not
            // drift during the cut.
            if (door.UseFade)
            {
                CameraManager.Instance.SetFramingComposerValues(CameraManager.Instance.FramingTransposer, null, 0, 0, 0, 0, false, 0);
            }

            // Tracked with the room being left and the target room, before the swap.
            AchievementManager.Instance.TrackEnterRoom(m_currentRoom, targetRoom, m_player.Stats.GetCurrentEquipment());
            Player.Stats.SegmentID = targetRoom.SegmentID;
            Player.Stats.SegmentType = targetRoom.SegmentType;

            Player.Components.TrekParticles.SetGround(targetRoom.FloorType);
            foreach (Character character in Player.Stats.GetCurrentPlayerGroup())
            {
                if (character.Components.TrekParticles)
                {
                    character.Components.TrekParticles.SetGround(targetRoom.FloorType);
                }
            }

            PreviousRoom = CurrentRoom;
            CurrentRoom = targetRoom;
            CurrentRoom.EnterRoom();

            // The held-item enemy shadow re-parenting is repeated here after entering the new
            // room.
            if (LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.HasSecondItem && LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.ItemInSecondHand.Renderer != null && LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.ItemInSecondHand.TryGetComponent(out Enemy secondItemEnemy) && secondItemEnemy.Components.Shadow != null && secondItemEnemy.Components.Shadow.gameObject != null)
            {
                secondItemEnemy.Components.Shadow.SetRoomParent();
            }

            if (LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.HasWeapon && LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.WeaponItem.Renderer != null && LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.WeaponItem.TryGetComponent(out Enemy weaponItemEnemy) && weaponItemEnemy.Components.Shadow != null && weaponItemEnemy.Components.Shadow.gameObject != null)
            {
                weaponItemEnemy.Components.Shadow.SetRoomParent();
            }

            //SET POSITION FOR HIDE OUT
            if (door.TargetDoor.Type.HasFlag(Door.DoorType.HideOut) && UtilityFunctions.TryGetComponentInChildren(door.TargetDoor.gameObject, out HideOut hideOut))
            {
                // Arriving through a hideout door puts the player directly into that hideout.
                // Otherwise the player is placed at the target and leaves any hideout it was in.
                hideOut.HideWithoutAnimation(Player);
            }
            else
            {
                Player.transform.position = targetPosition;
                if (Player.Stats.HiddenInHideout)
                {
                    Player.Stats.CurrentHideOut.UnHide();
                }
            }

            if (!door.UseFade)
            {
                Player.Components.SortingGroup.sortingLayerName = tempLayerName;
                Player.Components.SortingGroup.sortingOrder = tempLayerOrder;
                Player.Components.SortingGroup.enabled = tempSortingEnabled;
                Player.Components.SortingGroup.sortAtRoot = tempSortAtRoot;
            }

            //START CLOSE DOOR
            if (door.Animator != null)
            {
                // The source door closes while the player appears at the target. The target door
                // gets its Close trigger one frame later.
                door.Animator.SetBool("Open", false);
            }

            if (!door.UseFade)
            {
                Player.Components.Animator.SetAnimatorParameter("Equip", true);
            }

            // Detection targets depend on the character: the main character detects the enemy
            // layer and the monster detects the NPC layer.
            if (Player.CharacterName == LocaDatabase.Characters.Wanst)
            {
                Player.Components.DetectionRange.DetectionLayer = Player.Components.EnemyLayer;
            }
            else if (Player.CharacterName == LocaDatabase.Characters.Monster)
            {
                Player.Components.DetectionRange.DetectionLayer = Player.Components.NPCLayer;
            }

            Player.Stats.CurrentWeapon.gameObject.SetActive(true);

            // Lab rooms lift the fight limit to int.MaxValue. Elsewhere it is the start level plus
            // each group member's FightValue. Example: start 2 with companions worth 3 and 1 gives
            // 6.
            if ((CurrentRoom.RoomType & (RoomType.LabHUB | RoomType.LabExit | RoomType.LabKey | RoomType.LabRegular)) != 0)
            {

                Player.Stats.MaxFightDangerLevel = int.MaxValue;
            }
            else
            {
                Player.Stats.MaxFightDangerLevel = Player.Stats.StartFightDangerLevel;

                foreach (Character characters in Player.Stats.GetCurrentPlayerGroup())
                {
                    Player.Stats.MaxFightDangerLevel += characters.Stats.FightValue;
                }
            }


            // When the target door's layer is unknown (-1), it is resolved before companions are
            // placed on it.
            if (targetRoom.FetchLayers && targetDoor.OwnLayer == -1)
            {
                targetDoor.GetLayer();
            }

            // In a DoorToDoom room the whole group is hidden. Otherwise fades on group members
            // stop and inactive non-followers are re-enabled. Companions are then teleported to
            // the player facing the entrance's direction, or any direction without an entrance.
            if (Player.Stats.PlayerGroupCount() != 0)
            {
                if (CurrentRoom.RoomType.HasFlag(RoomType.Unique) && CurrentRoom.UniqueRoomType == UniqueRoomTypes.DoorToDoom)
                {
                    foreach (Character characters in Player.Stats.GetCurrentPlayerGroup())
                    {
                        characters.gameObject.SetActive(false);
                    }
                }
                else
                {
                    foreach (Character followCharacter in Player.Stats.GetCurrentPlayerGroup())
                    {
                        followCharacter.Components.Animator.StopFadeToBlack();

                        if (followCharacter.Stats.Following == false && followCharacter.gameObject.activeSelf == false)
                        {
                            followCharacter.gameObject.SetActive(true);
                        }
                    }

                    if (CurrentRoom.Entrance == null)
                    {
                        // The layer is the target door's own layer when the room fetches layers or
                        // the door knows its layer. Otherwise an exit door gives layer 0 and any
                        // other door gives the room's DepthLayers.
                        Player.Utilities.TeleportCompanionsToPlayer(ElementDirection.Any, targetRoom.FetchLayers || targetDoor.OwnLayer != -1 ? targetDoor.OwnLayer : door.Type.HasFlag(Door.DoorType.Exit) ? 0 : targetRoom.DepthLayers, false, 0f, 0f);
                    }
                    else
                    {
                        Player.Utilities.TeleportCompanionsToPlayer(CurrentRoom.Entrance.transform.localScale.x < 0 ? ElementDirection.Left : ElementDirection.Right, targetRoom.FetchLayers || targetDoor.OwnLayer != -1 ? targetDoor.OwnLayer : door.Type.HasFlag(Door.DoorType.Exit) ? 0 : targetRoom.DepthLayers, false, 0f, 0f);
                    }

                }

                // Returning to the room where death happened makes the companions left in that
                // room, not following, follow again. DeathRoom is cleared after that.
                if (DeathRoom != null && CurrentRoom == DeathRoom)
                {
                    foreach (Character followCompanion in new List<Character>(Player.Stats.GetCurrentPlayerGroup().Where(
                                 a => !a.Stats.Following && a.transform.parent.name == CurrentRoom.name).ToList()))
                    {
                        followCompanion.Actions.Follow();
                    }
                    DeathRoom = null;
                }
            }

            // Only faded doors exit the source room here. Panned doors leave it as it is.
            if (CurrentRoom != PreviousRoom)
            {
                if (door.UseFade)
                {
                    door.Room.ExitRoom();
                }
            }

            CombatManager.ClearEnemies();

            if (!door.TargetRoom.FetchLayers)
            {
                LayerManager.FinishedRoom(door.TargetRoom.DepthLayers);
            }

            if (targetDoor.OwnLayer == -1)
            {
                targetDoor.GetLayer();
            }

            // The player's layer move waits until the layer manager reports ready, and may run
            // after this routine continues.
            UtilityFunctions.WaitUntil(() => { return LayerManager.LayersReady; }, () => { LayerManager.MoveToLayer(Player.gameObject, targetDoor.OwnLayer); });
            if (door.UseFade)
            {
                CameraManager.Instance.ForcePosition(targetPosition);
            }
            CameraManager.Instance.SetConfinerCollider(targetRoom.CompositeCollider);
            CameraManager.CinemachineValues values = CameraManager.Instance.cinemachineCameraValues;
            CameraManager.Instance.VirtualCamera.PreviousStateIsValid = false;
            if (!door.UseFade)
            {
                CameraManager.Instance.DisableSecondaryCamera();
            }
            CameraManager.Instance.SetFramingComposerValues(CameraManager.Instance.FramingTransposer, values.FollowTarget, values.lookAheadTime, values.lookAheadSmoothing, values.damping_x, values.damping_y, values.lookAheadIgnore, values.deadZoneWidth);

            // Facing after the swap: an entrance door with a room entrance copies the entrance's
            // scale. Otherwise x is set from NextLayerDirection. OnTurnAround fires only when this
            // differs from the last flip direction.
            Vector3 resetPositionScale;

            if (CurrentRoom.Entrance && targetDoor.Type.HasFlag(Door.DoorType.Entrance))
            {
                resetPositionScale = CurrentRoom.Entrance.transform.localScale;
            }
            else
            {
                resetPositionScale = Vector3.one;
                resetPositionScale.x = Player.Utilities.NextLayerDirection(true);
            }

            Player.transform.localScale = resetPositionScale;

            Player.Utilities.LastDirection = resetPositionScale;

            Player.Utilities.UnFreeze(true);

            if (Player.Actions.LastFlipDirection != resetPositionScale.x)
            {
                Player.Actions.LastFlipDirection = resetPositionScale.x;
                Player.Actions.OnTurnAround?.Invoke();
            }

            // Fog is torn down and rebuilt for the new room, and the build runs a frame later.
            RemoveFog();
            PrepareFog();

            yield return null;

            //DO CLOSE DOOR
            if (targetDoor.Animator != null)
            {
                targetDoor.Animator.SetTrigger("Close");
            }

            if (door.UseFade)
            {
                CameraManager.Instance.FadeIn(m_fadeDuration / 2);
            }

            if (!targetDoor.Type.HasFlag(Door.DoorType.HideOut))
            {
                Player.CurrentPlayer.Components.ColorReplacer.SetMaterialForItems();
            }

            // GO TO BALCONY
            if (!m_visitedBalcony && CurrentRoom.RoomType.HasFlag(RoomType.Balcony) && !PreviousRoom.RoomType.HasFlag(RoomType.Balcony))
            {
                // The first arrival on the balcony from a non-balcony room blocks input. Every
                // following companion starts its balcony jump, and input returns when
                // m_compCountForBalcony reaches zero.
                m_visitedBalcony = true;
                if (Player.Stats.GetFollowingCompanions().Count > 0)
                {
                    m_compCountForBalcony = Player.Stats.GetFollowingCompanions().Count;
                    Player.Stats.InputAllowed = false;
                    foreach (Character follower in Player.Stats.GetFollowingCompanions())
                    {
                        follower.StartCoroutine(follower.Utilities.DoBalconyJump());
                    }
                    UtilityFunctions.WaitUntil(() => m_compCountForBalcony == 0, () => { Player.Stats.InputAllowed = true; }, null, 5f, true, false);
                }
            }

            // Juice: VonWansts + Companion + Bugsack together in a HideOut
            if (Player.Stats.GetFollowingCompanions().Count > 0 && targetDoor.Type.HasFlag(Door.DoorType.HideOut) && UtilityFunctions.TryGetComponentInChildren(targetDoor.gameObject, out HideOut hideOutCodependent))
            {
                // When the player arrives through a hideout door, following companions hide in it
                // too.
                foreach (Character follower in Player.Stats.GetFollowingCompanions())
                {
                    hideOutCodependent.HideWithoutAnimation(follower);
                }
            }

            // Leaving a room whose LightsOut trap spawned its eyes plays the almost-killed line.
            if (PreviousRoom)
            {
                if (PreviousRoom.LevelElements.Where((a) => { return a.tag == "LightsOut"; }).Count() > 0)
                {
                    if (PreviousRoom.LevelElements.First((b) => { return b.tag == "LightsOut"; }).GetComponent<Traps.TrapLightsOut>().EyesSpawned)
                    {
                        Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("lightsout_almostkilled", -1, true, null, false, false);
                    }
                }
            }

            if (PreviousRoom && PreviousRoom.RoomType.HasFlag(RoomType.Unique) && PreviousRoom.UniqueRoomType == UniqueRoomTypes.DoorToDoom)
            {
                Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("doortodoom_beat", -1, false, null, false, false);
            }

            // With fog in the target room, the transition time is doubled for the fade out of the
            // player and InEnterDoor is cleared early. After the waits, the time is restored and
            // the transition fog hidden.
            if (UberFogSystem.Instance && door.TargetRoom.EnableFog)
            {
                UberFogSystem.Instance.roomTransitionTime = UberFogSystem.m_initialRoomTransitionTime * 2;

                UberFogSystem.Instance.ShowTransitionFog();
                UberFogSystem.Instance.FadeFogOutOfPlayer();

                InEnterDoor = false;

                yield return new WaitForSeconds(m_fadeDuration);

                yield return new WaitForSeconds(UberFogSystem.Instance.roomTransitionTime * 2.5f - m_fadeDuration);

                UberFogSystem.Instance.roomTransitionTime = UberFogSystem.m_initialRoomTransitionTime;
                UberFogSystem.Instance.HideTransitionFog();
                yield break;
            }
            else
            {
                yield return new WaitForSeconds(m_fadeDuration);
            }

            InEnterDoor = false;
        }
        #endregion

        #region PRIVATE_FUNCTIONS

        /// <summary>
        /// Public entry point that runs the fog setup on the next frame.
        /// </summary>
        public void PrepareFog()
        {
            StartCoroutine(PrepareFogRoutine());
        }

        /// <summary>
        /// Waits one frame, so the bounds and flags come from whatever CurrentRoom is on the next
        /// frame, not at call time. Both fog systems are set up when present and the room enables
        /// fog.
        /// </summary>
        private IEnumerator PrepareFogRoutine()
        {
            yield return null;

            if (UberFogSystem.Instance && CurrentRoom.EnableFog)
            {
                m_fogColliderBounds = CurrentRoom.CompositeCollider.bounds;

                UberFogSystem.Instance.InitializeFog(m_fogColliderBounds);

                if (Instance.CurrentRoom.EnablePlayerFog)
                {
                    UberFogSystem.Instance.ActivatePlayerFog();
                }
                else
                {
                    UberFogSystem.Instance.DeActivatePlayerFog();
                }
            }

            if (FogSystems.FogSystem.Instance && CurrentRoom.EnableFog)
            {
                DebugX.Log("Initializing Fog Yeah System...", DebugX.Team.Zalsavel, null);
                // The fog area is the room collider with 5 extra units of height, anchored at its
                // lower-left corner. Example: size (20, 10), offset (0.75, 4.5) at the origin
                // gives bounds (20, 15) and corner (-9.25, -3) plus RoomOffset.
                m_fogBounds = new Vector2(CurrentRoom.RoomCollider.size.x, CurrentRoom.RoomCollider.size.y + 5f);
                Vector3 spawnPoint = new Vector3(CurrentRoom.transform.position.x + CurrentRoom.RoomCollider.offset.x - m_fogBounds.x / 2,
                                                    CurrentRoom.transform.position.y + CurrentRoom.RoomCollider.offset.y - m_fogBounds.y / 2, 0) + CurrentRoom.RoomOffset;

                FogSystems.FogSystem.Instance.RemoveAllEffectors();
                FogSystems.FogSystem.Instance.LightsOut = false;

                // Rooms whose name contains that text move the fog target higher and use a sight
                // range of 0.05 instead of 0.035.
                if (CurrentRoom.name.Contains("IndianaJonesRoom"))
                {
                    LuckyTower.CharacterSystem.Player.CurrentPlayer.Components.FogTarget.transform.localPosition = new Vector3(2, 0.65f, 0);
                    FogSystems.FogSystem.Instance.m_currentSightRange = 0.05f;
                }
                else
                {
                    LuckyTower.CharacterSystem.Player.CurrentPlayer.Components.FogTarget.transform.localPosition = new Vector3(2, 0.4f, 0);
                    FogSystems.FogSystem.Instance.m_currentSightRange = 0.035f;
                }

                FogSystems.FogSystem.Instance.MainFogEffector.position = LuckyTower.CharacterSystem.Player.CurrentPlayer.Components.FogTarget.transform.position;
                FogSystems.FogSystem.Instance.EnableFog(m_fogBounds, spawnPoint);

                FogSystems.FogSystem.Instance.AddBackgroundEffectors();

                if (LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.HasSecondItem && LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.ItemInSecondHand.Renderer != null && LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.ItemInSecondHand.TryGetComponent(out Enemy secondItemEnemy) && secondItemEnemy.Components.Shadow.gameObject != null)
                {
                    secondItemEnemy.Components.Shadow.SetRoomParent();
                }

                if (LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.HasWeapon && LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.WeaponItem.Renderer != null && LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.WeaponItem.TryGetComponent(out Enemy weaponItemEnemy) && weaponItemEnemy.Components.Shadow.gameObject != null)
                {
                    weaponItemEnemy.Components.Shadow.SetRoomParent();
                }

                // Effectors switched off at the start of a door transition come back 0.25 s after
                // the fog is rebuilt.
                StartCoroutine(ActivateEffectors());
            }
        }

        /// <summary>
        /// Only the fog that InitializeFog sets up is torn down here. The other fog system is reset
        /// inside PrepareFogRoutine.
        /// </summary>
        public void RemoveFog()
        {
            if (UberFogSystem.Instance)
            {
                UberFogSystem.Instance.DeInitializeFog();
            }
        }

        public IEnumerator ActivateEffectors()
        {
            yield return new WaitForSeconds(0.25f);
            FogSystems.FogSystem.Instance.activateEffectors = true;
        }
        #endregion

        #region ENUMS
        /// <summary>
        /// Values for the serialized m_attackTiming field. Nothing in this class reads them.
        /// </summary>
        public enum AttackTiming
        {
            Regular,
            Long,
            Medium,
            Short
        }

        #endregion
    }
}

/*
 * Keeps one in-memory copy of every save file for the whole process and is the one place that
 * reads them back. The first access to Instance, or the first Awake, runs Initialize once.
 * Initialize detaches the object, keeps it across scene loads and calls LoadAll. LoadAll reads the
 * global files, points FilePaths at the remembered profile and then reads that profile's files,
 * all through Load, which never returns null. Profile switches go through SetProfile, and writes
 * go through SaveAll.
 */
using System;
using System.IO;
using LuckyTower.CharacterSystem;
using LuckyTower.Village;
using UnityEngine;

/// <summary>
/// Loads and holds the save data: the global files (GlobalSettings, AudioSettings, CameraSettings) and the files of the
/// current profile (GameData, VillageData), all binary MessagePack files at the paths of FilePaths.
/// A file that is missing or unreadable starts from new values; of these only a new profile's village is saved at once.
/// One instance lives for the whole game (kept across scene loads); SceneLoader also runs its scene coroutines on it.
/// </summary>
public class DataManager : MonoBehaviour
{
    #region Fields
    private static DataManager m_instance;

    [Tooltip("Draws the prophecy of a new village.")]
    [SerializeField] private ProphecyLibrary m_prophecyLibrary;

    private GlobalSettings m_globalSettings;
    private global::AudioSettings m_audioSettings;
    private CameraSettings m_cameraSettings;
    private GameData m_gameData;
    private VillageData m_villageData;
    private PlayerData m_playerData = new PlayerData();
    private bool m_loaded;
    #endregion

    #region Properties
    /// <summary>
    /// The data manager. Found in the loaded scenes, or created (and loaded) on first use when no scene holds one.
    /// </summary>
    public static DataManager Instance
    {
        get
        {
            // Unity's bool check on an object is false for a destroyed one too, so a destroyed
            // manager is looked up or created again.
            if (m_instance)
            {
                return m_instance;
            }

            m_instance = FindObjectOfType<DataManager>();

            if (!m_instance)
            {
                GameObject dataManagerObject = new GameObject("DataManager");
                // AddComponent runs Awake at once, which already stores the instance and loads.
                // The Initialize call below then returns early on m_loaded.
                m_instance = dataManagerObject.AddComponent<DataManager>();
            }

            // This also covers a manager found in a scene before its Awake: it loads here, and its
            // later Awake skips loading.
            m_instance.Initialize();
            return m_instance;
        }

        private set
        {
            m_instance = value;
        }
    }

    public GlobalSettings GlobalSettings { get => m_globalSettings; set => m_globalSettings = value; }
    public global::AudioSettings AudioSettings { get => m_audioSettings; set => m_audioSettings = value; }
    public CameraSettings CameraSettings { get => m_cameraSettings; set => m_cameraSettings = value; }
    public GameData GameData { get => m_gameData; set => m_gameData = value; }
    public VillageData VillageData { get => m_villageData; set => m_villageData = value; }
    public PlayerData PlayerData { get => m_playerData; set => m_playerData = value; }
    public ProphecyLibrary ProphecyLibrary { get => m_prophecyLibrary; set => m_prophecyLibrary = value; }

    /// <summary>
    /// The profile whose files GameData and VillageData come from (GlobalSettings.LastProfile).
    /// </summary>
    public FilePaths.Profiles CurrentProfile => m_globalSettings != null ? m_globalSettings.LastProfile : FilePaths.Profiles.NONE;
    #endregion

    #region Unity Methods
    private void Awake()
    {
        if (m_instance && m_instance != this)
        {
            DebugX.LogWarning("A second DataManager was destroyed; the first one keeps the data.", DebugX.Team.All, this);
            Destroy(gameObject);
            return;
        }

        Instance = this;
        Initialize();
    }

    private void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Switches to another profile: FilePaths points at its folder, it is remembered as the last profile,
    /// and the data of that profile (GameData, VillageData) is loaded.
    /// </summary>
    public void SetProfile(FilePaths.Profiles profile)
    {
        DebugX.Log($"Set profile: {profile}");

        FilePaths.SetProfile(profile);

        // Requires loaded global settings, which Instance guarantees. The old profile's GameData
        // and VillageData are not saved here, so unsaved changes are dropped by the load below.
        m_globalSettings.LastProfile = profile;
        m_globalSettings.Save();

        // Runs after FilePaths.SetProfile, so the GameData and VillageData paths already point at
        // the new profile's folder.
        LoadProfileData();
    }

    /// <summary>
    /// Saves every data file through its own Save method.
    /// </summary>
    public void SaveAll()
    {
        m_globalSettings.Save();
        m_audioSettings.Save();
        m_cameraSettings.Save();
        m_gameData.Save();
        m_villageData.Save();
    }

    /// <summary>
    /// Reads all files again (global files, with the UI texts of the shipped loca file, then the files of the last profile).
    /// </summary>
    public void LoadAll()
    {
        m_globalSettings = Load(FilePaths.GlobalSettings, () => new GlobalSettings());
        // This read is outside Load's error handling. If it throws, LoadAll stops before m_loaded
        // is set, and the next Initialize tries again.
        m_globalSettings.UILocaDictionary = FileReadWrite.ReadBinaryFile<LuckyTower.LocaDictionaries>(FilePaths.LocaDatabaseBuild).UiDictionary;
        m_audioSettings = Load(FilePaths.AudioSettings, () => new global::AudioSettings());
        m_cameraSettings = Load(FilePaths.CameraSettings, () => new CameraSettings());

        // With no profile remembered, FilePaths is left as it is, so the profile files are read
        // from wherever it points.
        if (m_globalSettings.LastProfile != FilePaths.Profiles.NONE)
        {
            FilePaths.SetProfile(m_globalSettings.LastProfile);
        }

        LoadProfileData();
        // Set last, so only a completed load counts and later Initialize calls skip loading.
        m_loaded = true;
    }
    #endregion

    #region Private Methods
    private void Initialize()
    {
        if (m_loaded)
        {
            return;
        }

        // DontDestroyOnLoad only applies to root objects, hence the detach first.
        if (transform.parent != null)
        {
            transform.SetParent(null);
        }
        DontDestroyOnLoad(gameObject);

        LoadAll();
    }

    /// <summary>
    /// Loads GameData and VillageData of the current profile. A new village gets its prophecy.
    /// </summary>
    private void LoadProfileData()
    {
        m_gameData = Load(FilePaths.GameData, () => new GameData { DestroyedTower = false });
        // Also fills in an inventory that a loaded file left null, so callers need no null check.
        if (m_gameData.Inventory == null)
        {
            m_gameData.Inventory = new PlayerInventory();
        }

        m_villageData = Load(FilePaths.VillageData, () => new VillageData());
        // Without an assigned ProphecyLibrary, a new village keeps an empty or null prophecy.
        if (m_villageData.Prophecy == null || m_villageData.Prophecy.Count == 0)
        {
            if (m_prophecyLibrary != null)
            {
                m_villageData.Prophecy = m_prophecyLibrary.InitializeProphecy();
            }
        }

        // A new profile's village is saved at once: the tower's code reads and adds to its file (BalconyDropTrigger, FinalEvelius).
        if (!File.Exists(FilePaths.VillageData))
        {
            // Runs after the prophecy draw, so the new file already holds it. An existing but
            // unreadable village file is not rewritten here.
            m_villageData.Save();
        }
    }

    /// <summary>
    /// Reads the binary file at the path, or returns the new value when the file is missing or cannot be read.
    /// </summary>
    private static T Load<T>(string path, Func<T> create) where T : class
    {
        // A missing file is not logged. A null result logs a warning and a read error logs an
        // error, and all three cases return create().
        if (!File.Exists(path))
        {
            return create();
        }

        try
        {
            T data = FileReadWrite.ReadBinaryFile<T>(path);
            if (data != null)
            {
                return data;
            }

            DebugX.LogWarning($"{typeof(T).Name} at {path} is empty, starting from new values.");
        }
        catch (Exception e)
        {
            DebugX.LogError($"{typeof(T).Name} at {path} could not be read, starting from new values. {e.Message}");
        }

        return create();
    }
    #endregion
}

/*
 * Acts as the launch-scene controller: a persistent singleton that, in Start, tries Steam if
 * enabled, otherwise Epic if enabled, otherwise goes straight to the main menu. While connecting
 * it shows a status line in m_infoText. On success it records the platform and loads the main
 * menu; on failure it shows the fail message and stays. Instance finds the object lazily if it is
 * read before Awake runs.
 */
using LuckyTower;
using LuckyTower.UI;
using System;
using UnityEngine;

/// <summary>
/// Checks in which launcher game has been launched
/// Initializes respective launcher
/// Handles any 'launcher' behaviour/actions that are needed
/// </summary>
public class PlatformManager : MonoBehaviour
{
    public enum PlatformType
    {
        None,
        Steam,
        Epic
    }

    [SerializeField] private bool m_checkForSteam = true;
    [SerializeField] private bool m_checkForEpic = true;
    [SerializeField] private TMPro.TMP_Text m_infoText;

    private PlatformType m_platform;
    public PlatformType Platform { get => m_platform; set => m_platform = value; }
    /// <summary>
    /// True only when both checks are off, in which case Start loads the menu with Platform left at
    /// None.
    /// </summary>
    public bool IsStandaloneBuild => !m_checkForEpic && !m_checkForSteam;

    // Failed platform logs
    private const string c_steamFailMessage = "Failed connecting to Steam.";
    private const string c_epicFailMessage = "Failed connecting to Epic.";
    // Setup When Loading
    private const string c_steamLoadingMessage = "Connecting to Steam and loading game. Please don't close the game during loading.";
    private const string c_epicLoadingMessage = "Connecting to Epic and loading game. Please don't close the game during loading.";

    private static PlatformManager m_instance;
    public static PlatformManager Instance
    {
        get
        {
            // The lazy lookup covers reads that happen before Awake. If no manager exists in the
            // scene, it logs a warning and returns null.
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<PlatformManager>();
                if (m_instance == null)
                {
                    Debug.LogWarning("No " + typeof(PlatformManager) + " available, but you're trying to access it... Look at your Disable/Destroy methods.");
                    return null;
                }
                DontDestroyOnLoad(m_instance.gameObject);
            }
            return m_instance;
        }
        private set
        {
            m_instance = value;
        }
    }

    private void Awake()
    {
        // If multiple, destroy
        if (m_instance == null)
        {
            m_instance = this;

            // First, it needs to be set - after set, this OBJECT / SCRIPT / MONOBEHAVIOUR will never result in a duplicate of this MANAGER (you can't see it in the script).
            // Why execute this before the m_instance != this - I've prevented MANAGER SELF-DESTRUCTION.
            DontDestroyOnLoad(gameObject);
            return;
        }
        if (m_instance != this)
        {
            Destroy(gameObject);
        }

    }



    private void Start()
    {
        // Epic is tried only when Steam checking is off. A failed Steam check leaves the fail
        // message on screen and loads nothing.
        if (m_checkForSteam)
        {
            TryInitializingSteam();
        }

        else if (m_checkForEpic)
        {
            TryInitializingEpic();
        }

        else
        {
            LoadMainMenu();
        }
    }

    private bool TryInitializingSteam()
    {
        DebugX.Log("Filter: Trying to initialize Steam!");

        m_infoText.text = c_steamLoadingMessage;

        if (SteamManager.Initialized)
        {
            m_platform = PlatformType.Steam;
            LoadMainMenu();
            return true;
        }

        m_infoText.text = c_steamFailMessage;
        return false;
    }

    /// <summary>
    /// Start does not wait for this login. If no EpicManager exists, it returns without showing any
    /// message.
    /// </summary>
    private async void TryInitializingEpic()
    {
        if (EpicManager.Instance == null)
        {
            return;
        }
        DebugX.Log("Filter: Trying to initialize Epic!");

        m_infoText.text = c_epicLoadingMessage;

        bool instanceSuccess = await EpicManager.Instance.InitializeAndLogin();
        if (instanceSuccess)
        {
            m_platform = PlatformType.Epic;
            LoadMainMenu();
        }
        else
        {
            m_infoText.text = c_epicFailMessage;
        }
    }

    private void LoadMainMenu()
    {
        DebugX.Log("Filter: PlatformManager is loading new scene! Platform: " + m_platform, DebugX.Team.Galnefen);
        // Remove fail/loading message
        if (m_infoText != null)
        {
            m_infoText.text = "";
            m_infoText = null;
        }

        SceneLoader.LoadMainMenuScene();
    }
}

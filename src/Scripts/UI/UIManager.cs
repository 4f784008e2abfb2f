/*
 * Runs the game's pause and settings menu, the game-over and end screens, the cheat console toggle
 * and the Steam wishlist button, and decides whether mouse or button navigation drives the UI.
 * Each frame, Update fetches the Rewired player, keeps windowed mode at the saved aspect ratio and
 * swaps between pointer and button navigation. It also routes back and toggle buttons to
 * ToggleMenu, HideMenu or the resolution selector. ShowMenu and HideMenu pause and resume the game
 * as a pair, sharing the saved input flag and the selection fields. SelectElement and the
 * WaitForEventSystem coroutine keep the current and last selection in step with the EventSystem.
 */
using LuckyTower.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Users;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using Rewired;
using LuckyTower.Sound;
using System.IO;
using TMPro;
using Steamworks;
using LuckyTower.Village;

namespace LuckyTower
{

    public class UIManager : MonoBehaviour
    {

        #region Serialize Fields

        /// <summary>
        /// Cleared while the menu is open and set again when it closes, so other code can tell
        /// through CheckForControllerInput whether gameplay should react to controller input.
        /// </summary>
        [SerializeField] private bool m_checkForControllerInput = false;
        /// <summary>
        /// Supplies the last active controller type, the current button bindings and the
        /// input-loaded wait used by ListenToInputChange.
        /// </summary>
        [SerializeField] private RewiredInputHandler m_inputHandler;
        [SerializeField] private EventSystem m_eventSystem;
        /// <summary>
        /// Toggled by SetRayCastsEnabled so that pointer hits on the canvas only count while the
        /// mouse is the active way of navigating.
        /// </summary>
        [SerializeField] private GraphicRaycaster m_canvasRaycaster;
        /// <summary>
        /// Its alpha is the test for "menu fully visible": ToggleMenu and Update compare it against
        /// exactly 1. ShowMenu sets it to 1 and HideMenu sets it to 0.
        /// </summary>
        [SerializeField] private CanvasGroup m_menuPanel;

        /// <summary>
        /// The settings panel and the four sub-panels below form a two-level stack. HideMenu
        /// without forceClose steps back one level at a time: a sub-panel goes back to settings,
        /// and settings goes back to m_buttonPanel.
        /// </summary>
        [SerializeField] private GameObject m_settingsPanel;
        [SerializeField] private GameObject m_control;
        [SerializeField] private GameObject m_graphics;
        [SerializeField] private GameObject m_sound;
        [SerializeField] private GameObject m_buttonPanel;
        [SerializeField] private GameObject m_other;

        /// <summary>
        /// Shown by ShowGameOverScreen only when both its show argument and the trailer setting
        /// ShowGameOver are true.
        /// </summary>
        [SerializeField] private GameObject m_GameOverScreen;
        [SerializeField] private GameObject m_restartButton;

        /// <summary>
        /// Prefab instantiated once in Initialize; the resulting instance is kept in m_frameCanvas.
        /// </summary>
        [SerializeField] private GameObject m_canvasVersionName;

        /// <summary>
        /// When this and m_mainMenuHandler are both assigned, Update enforces the aspect ratio in
        /// windowed mode. While its resolution selection is active, Update also routes the confirm
        /// and back buttons to it and returns early.
        /// </summary>
        [SerializeField] private ResolutionSelector m_resolutionSelector;

        [SerializeField] private MainMenuHandler m_mainMenuHandler;

        [Header("Esc Menu")]
        [SerializeField] private GameObject m_resumeButton;
        /// <summary>
        /// Hidden by ShowMenu in the Village scene, after the resume button's navigation has been
        /// rewired to skip it.
        /// </summary>
        [SerializeField] private GameObject m_playButton;
        [SerializeField] private Button m_settingsButton;
        /// <summary>
        /// ShowMenu starts a shake and HideMenu cancels it on a full close.
        /// </summary>
        [SerializeField] private MenuShaker m_menuShaker;

        [Header("Village End Screen")]
        [SerializeField] private GameObject m_startButton;
        [SerializeField] private GameObject m_quitButton;
        [SerializeField] private Button m_menuButton;
        [SerializeField] private Button m_newRunButton;
        [SerializeField] private GameObject m_textObject;
        [SerializeField] private TMP_Text m_endframeText;

        /// <summary>
        /// ToggleMenu does nothing while this console reports Open, and ToggleCheatConsole flips
        /// that flag.
        /// </summary>
        [SerializeField] private CheatConsoleBehaviour m_cheatConsole;

        [Header("Main Menu/Steam")]
        [SerializeField] private Button m_addToWishlistButton;

        [Header("SFX")]
        [SerializeField] private AudioSource m_buttonClick;
        /// <summary>
        /// PlayClickSound and PlayToggleSound pick one entry at random. Each entry carries its own
        /// clip and volume.
        /// </summary>
        [SerializeField] private AdjustableAudioClip[] m_clickClips;
        [SerializeField] private AdjustableAudioClip[] m_toggleClips;

        /// <summary>
        /// Set when HideMenu finds a settings panel open. The next ShowMenu consumes it to put the
        /// selection back on the resume button, then clears it.
        /// </summary>
        private bool m_wasSettings = false;
        private bool m_menuOpen = false;

        /// <summary>
        /// When enabled, Update draws rays around the EventSystem selection, the current selection
        /// and the last selection in the Scene view.
        /// </summary>
        [SerializeField] private bool debug = false;

        private GameObject tempLast;

        #endregion

        #region Private Fields

        // Store app id of the game, set the real value here
        private const uint k_steamAppId = 0u;

        /// <summary>
        /// Set to true when the mouse moves while the menu is open, and false when one of the
        /// navigation buttons is pressed. ShowMenu, ShowGameOverScreen and ShowEndScreen only make
        /// the cursor visible while it is true.
        /// </summary>
        private bool m_mouseWasVisible = true;
        /// <summary>
        /// Recomputed every frame in windowed mode from the saved screen width and height. The 16:9
        /// start value only matters before that happens.
        /// </summary>
        private float m_aspectRatio = 16.0f / 9.0f;
        private GameObject m_frameCanvas;
        private bool m_initialized = false;

        /// <summary>
        /// Device that SetCurrentInputDevice last accepted; null until the first accepted press.
        /// </summary>
        private InputDevice m_currentDevice = null;
        /// <summary>
        /// m_currentSelected is the element selected right now and may be null. m_lastSelected
        /// keeps the most recent non-null selection, so button navigation can restore focus after
        /// the selection was cleared.
        /// </summary>
        private GameObject m_currentSelected;
        private GameObject m_lastSelected;
        /// <summary>
        /// True only when the current selection was made by the mouse. It decides whether a left
        /// click in Update clears the selection.
        /// </summary>
        private bool m_mouseSelected;

        /// <summary>
        /// Handle of the running FadeInWarning coroutine. It is non-null only while the conflict
        /// warning is showing, which lets ToggleMenu tell a first press from a second one.
        /// </summary>
        private Coroutine m_buttonMapFail = null;

        /// <summary>
        /// Rewired player 0. It is fetched lazily because ReInput may not be ready when Initialize
        /// runs, so Update retries every frame until it is.
        /// </summary>
        private Rewired.Player m_playerInput;
        private bool m_textboxOpen = false;

        /// <summary>
        /// Starts at the origin, so the first frame with the mouse anywhere else counts as mouse
        /// movement.
        /// </summary>
        private Vector3 m_lastMousePos = new Vector2(0, 0);

        /// <summary>
        /// Saved player InputAllowed state from before the menu or the console paused the game.
        /// Closing restores this value instead of forcing input on.
        /// </summary>
        private bool m_inputWasAllowed = true;
        #endregion

        #region Events

        /// <summary>
        /// OnMenuOpen is raised by ShowMenu, and by Initialize in the scene with build index 1.
        /// OnMenuClose is raised by a full HideMenu and by HideGameOverScreen.
        /// </summary>
        public Action OnMenuOpen;
        public Action OnMenuClose;

        #endregion

        #region Properties

        /// <summary>
        /// Get the menu's CanvasGroup, contains read adn visibility information. Mainly used by debug manager.
        /// </summary>
        public CanvasGroup MenuPanel { get { return m_menuPanel; } }
        /// <summary>
        /// Returns whether UI elements are currently being rendered on the mouse or not
        /// </summary>
        public bool RayCastActive { get { return m_mouseWasVisible; } }
        /// <summary>
        /// Get Rewired Input Manager. 
        /// </summary>
        public RewiredInputHandler InputHandler { get { return m_inputHandler; } }
        /// <summary>
        /// Get event system for menu navigation.
        /// </summary>
        public EventSystem EventSystem { get { return m_eventSystem; } }
        /// <summary>
        /// Returns whether the menu is open
        /// </summary>
        public bool MenuOpen { get { return m_menuOpen; } }
        /// <summary>
        /// Marks that the scene is currently fading, input is ignored during this state
        /// </summary>
        public bool InSceneFade { get; set; }
        /// <summary>
        /// Returns whether a text element is currently open in the cheatconsole
        /// </summary>
        public bool TextboxOpen { get { return m_textboxOpen; } set { m_textboxOpen = value; } }
        /// <summary>
        /// Returns or sets whether a dialog panel for a setting is open, if one exists
        /// </summary>
        public ConfirmResolutionPanel ConfirmPanel { get; set; }
        /// <summary>
        /// Gets or sets a gameObject marking that a button map from temp to game is conflicting with another binding, the menu cannnot be opened while this is the case
        /// </summary>
        public GameObject ButtonMapConflict { get; set; }
        /// <summary>
        /// Returns the current selected element in the menu (can be null)
        /// </summary>
        public GameObject CurrentSelected { get { return m_currentSelected; } }
        /// <summary>
        /// Gets whether the UIManager should respond to controller input for his menu stuff
        /// </summary>
        public bool CheckForControllerInput { get { return m_checkForControllerInput; } }
        /// <summary>
        /// Gets and sets the reference to the cheat console's behaviour script
        /// </summary>
        public CheatConsoleBehaviour CheatConsole { get { return m_cheatConsole; } set { m_cheatConsole = value; } }
        /// <summary>
        /// Gets that reference to the frame canvas where the version name and build is written
        /// </summary>
        public GameObject FrameCanvas { get { return m_frameCanvas; } }
        /// <summary>
        /// List of all input listeners that are listening for input change events
        /// </summary>
        public List<IButtonUpdater> InputHUDElements { get; private set; } = new List<IButtonUpdater>();
        #endregion

        #region Singleton/Initialization

        /// <summary>
        /// Backing field of Instance. Initialize assigns it, and the getter falls back to a scene
        /// search.
        /// </summary>
        private static UIManager m_instance;
        /// <summary>
        /// Returns the UIManager instance. Searches the scene for one if none is cached.
        /// </summary>
        public static UIManager Instance
        {
            get
            {
                // Uses Unity's object-to-bool conversion, so a destroyed instance counts as
                // missing and triggers a fresh FindObjectOfType search.
                if (m_instance)
                    return m_instance;

                m_instance = FindObjectOfType<UIManager>();
                // Callers must handle a null result, because the getter only logs a warning when
                // no UIManager exists in the scene.
                if (m_instance == null)
                {
                    Debug.LogWarning("No UI Manager available, but you're trying to access it!");
                    return null;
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
            // Initialize is guarded by m_initialized, so calling it again later from elsewhere
            // does no repeated work.
            Initialize();

            // Unpair all devices from the input users
            foreach (InputUser user in InputUser.all)
            {
                // Removes every device pairing from all Input System users, so no user starts out
                // bound to a particular device.
                foreach (InputDevice device in user.pairedDevices)
                {
                    user.UnpairDevice(device);
                }
            }
        }

        private void Update()
        {
            // Keeps retrying until Rewired is ready, since the menu code below reads m_playerInput
            // without a null check.
            if (m_playerInput == null)
            {
                if (ReInput.isReady)
                {
                    m_playerInput = ReInput.players.GetPlayer(0);
                }
            }

            // DEBUG DRAW
            if (debug)
            {
                // White rays, offset by (-1,-1), mark the EventSystem's own selection. Green rays
                // mark m_currentSelected and yellow rays, offset by (1,1), mark m_lastSelected, so
                // matching selections stay distinguishable.
                GameObject selectedElement = m_eventSystem.currentSelectedGameObject;

                if (selectedElement)
                {
                    Debug.DrawRay(selectedElement.transform.position + new Vector3(-1, -1), Vector3.up * 1000);
                    Debug.DrawRay(selectedElement.transform.position + new Vector3(-1, -1), Vector3.left * 1000);
                    Debug.DrawRay(selectedElement.transform.position + new Vector3(-1, -1), Vector3.down * 1000);
                    Debug.DrawRay(selectedElement.transform.position + new Vector3(-1, -1), Vector3.right * 1000);
                }

                if (m_currentSelected)
                {
                    Debug.DrawRay(m_currentSelected.transform.position, Vector3.up * 1000, Color.green);
                    Debug.DrawRay(m_currentSelected.transform.position, Vector3.down * 1000, Color.green);
                    Debug.DrawRay(m_currentSelected.transform.position, Vector3.left * 1000, Color.green);
                    Debug.DrawRay(m_currentSelected.transform.position, Vector3.right * 1000, Color.green);
                }

                if (m_lastSelected)
                {
                    Debug.DrawRay(m_lastSelected.transform.position + new Vector3(1, 1), Vector3.up * 1000, Color.yellow);
                    Debug.DrawRay(m_lastSelected.transform.position + new Vector3(1, 1), Vector3.down * 1000, Color.yellow);
                    Debug.DrawRay(m_lastSelected.transform.position + new Vector3(1, 1), Vector3.left * 1000, Color.yellow);
                    Debug.DrawRay(m_lastSelected.transform.position + new Vector3(1, 1), Vector3.right * 1000, Color.yellow);
                }
            }

            // Window size correction
            if (m_mainMenuHandler != null && m_resolutionSelector != null && DataManager.Instance.CameraSettings.Windowed)
            {
                // Example: saved 1920x1080 gives a ratio of 1.7778. A 1280-wide window then needs
                // a height of round(1280 / 1.7778) = 720, so a window resized to 1280x700 is
                // snapped back to 1280x720. Width is kept and height follows it.
                m_aspectRatio = (float)DataManager.Instance.CameraSettings.ScreenWidth
                    / (float)DataManager.Instance.CameraSettings.ScreenHeight;
                if (Screen.height != Mathf.RoundToInt((float)Screen.width / m_aspectRatio))
                {
                    Screen.SetResolution(Screen.width, Mathf.RoundToInt((float)Screen.width / m_aspectRatio), FullScreenMode.Windowed);
                }
            }

            // ##########################################################################
            // MOUSE/CONTROLLER VISIBILITY
            // ##########################################################################

            if (MenuOpen)
            {
                // MOUSE
                Vector3 mousePosition = Input.mousePosition;

                // Any mouse movement while the menu is open switches to pointer mode: the cursor
                // shows and canvas raycasts are turned back on.
                if (m_lastMousePos != mousePosition)
                {
                    m_lastMousePos = mousePosition;

                    // Effectively true in the scene with build index 1, or in any other scene
                    // unless the trailer settings suppress the cursor.
                    if (SceneManager.GetActiveScene().buildIndex == 1 ||
                        (SceneManager.GetActiveScene().buildIndex != 1 && !GameManager.Instance.TrailerSettings.NeverShowCursor))
                    {
                        Cursor.visible = true;
                    }
                    SetRayCastsEnabled(true);
                    m_mouseWasVisible = true;
                }

                // CONTROLLER / KEYBOARD
                if (m_playerInput.GetButtonDown(20) ||
                    m_playerInput.GetButtonDown(18) ||
                    m_playerInput.GetButtonDown(17) ||
                    m_playerInput.GetButtonDown(19))
                {
                    Cursor.visible = false;
                    SetRayCastsEnabled(false);
                    m_mouseWasVisible = false;

                    if (m_currentSelected == null)
                    {
                        SelectElement(m_lastSelected, false);
                    }
                        
                }
            }

            // Stays true outside the Village. In the Village it stays true only while no end
            // screen type is set, so menu input below is ignored once an end screen has been
            // chosen.
            bool beatGame = true;
            if (SceneManager.GetActiveScene().buildIndex != 1 && GameManager.Instance && GameManager.Instance.SceneName == GameData.SceneName.Village)
            {
                beatGame = DataManager.Instance.VillageData.EndScreen == VillageManager.EndScreenType.None;
            }

            // Gameplay branch: outside the scene with build index 1, with a living player and no
            // end screen. Attract mode skips all menu input.
            if (SceneManager.GetActiveScene().buildIndex != 1 &&
                GameManager.Instance.Player.Stats.Health > 0 &&
                beatGame)
            {

                if (!GameManager.Instance.AttractMode)
                {
                    // While the resolution selector is active it takes all menu input, and the
                    // method returns before the pause toggle or click handling below can run.
                    if (m_resolutionSelector && m_resolutionSelector.InResolutionSelection)
                    {
                        // When CloseConfirmPanel reports false, the press confirms the slider
                        // position instead.
                        if (m_playerInput.GetButtonDown(0))
                        {
                            if (!m_resolutionSelector.CloseConfirmPanel(false))
                            {
                                m_resolutionSelector.ConfirmSliderPosition();
                            }
                        }
                        else if (m_playerInput.GetButtonDown(1) ||
                            (m_inputHandler.GetLastActiveController().type != ControllerType.Joystick) && m_playerInput.GetButtonDown(16))
                        {
                            if (!m_resolutionSelector.CloseConfirmPanel(true))
                            {
                                m_resolutionSelector.RevertSliderPosition();
                            }
                        }
                        else if (!m_resolutionSelector.PanelOpen)
                        {
                            if (CurrentSelected == null ||
                            !CurrentSelected.TryGetComponent(out ButtonHandler handler))
                            {
                                return;
                            }

                            if (handler.SelectableType == ButtonHandler.SelectableTypes.Slider)
                            {
                                return;
                            }

                            if (m_resolutionSelector.ConfirmButton != handler)
                            {
                                m_resolutionSelector.RevertSliderPosition();
                            }
                        }

                        return;
                    }
                    else
                    {
                        // Button 16 toggles the menu. Button 1 works as back only while the menu
                        // is fully visible: it closes an open confirm panel first and otherwise
                        // steps HideMenu back one panel level.
                        if (m_playerInput.GetButtonDown(16))
                        {
                            ToggleMenu();
                            return;
                        }
                        else if (m_menuPanel.alpha == 1 && m_playerInput.GetButtonDown(1))
                        {
                            if (ConfirmPanel != null)
                            {
                                ConfirmPanel.ClosePanel(true);
                                return;
                            }

                            HideMenu();
                            return;
                        }
                    }
                }
            }
            else if (SceneManager.GetActiveScene().buildIndex == 1)
            {
                if (m_resolutionSelector && m_resolutionSelector.InResolutionSelection)
                {
                    if (m_playerInput.GetButtonDown(0))
                    {
                        if (!m_resolutionSelector.CloseConfirmPanel(false))
                        {
                            m_resolutionSelector.ConfirmSliderPosition();
                        }
                    }
                    else if (m_playerInput.GetButtonDown(1) ||
                            (m_inputHandler.GetLastActiveController() != null && m_inputHandler.GetLastActiveController().type != ControllerType.Joystick) && m_playerInput.GetButtonDown(16))
                    {
                        if (!m_resolutionSelector.CloseConfirmPanel(true))
                        {
                            m_resolutionSelector.RevertSliderPosition();
                        }
                    }
                    else if (!m_resolutionSelector.PanelOpen)
                    {
                        if (m_playerInput.GetButtonDown(17) || m_playerInput.GetButtonDown(19))
                        {
                            m_resolutionSelector.RevertSliderPosition();
                        }
                    }

                    return;
                }
            }

            // Deselect on click when the selection was not made by mouse
            if (MenuOpen && Input.GetKeyDown(KeyCode.Mouse0))
            {
                if (!m_mouseSelected)
                {
                    SelectElement(null, true);
                }
            }
        }

        /// <summary>
        /// Drops all subscribers so that handlers registered by other objects are not called on, or
        /// kept alive by, a destroyed manager.
        /// </summary>
        private void OnDestroy()
        {
            OnMenuOpen = null;
            OnMenuClose = null;
        }

        public void Initialize()
        {
            // Runs once per instance. m_initialized is set and Instance is assigned only at the
            // end, after all setup steps.
            if (!m_initialized)
            {
                // One-time step keyed by the PlayerPrefs flag "deletedata". On the first run where
                // the key is absent, the flag is set and the game, village and village-backup save
                // files are deleted if present. Later runs skip this.
                if (!PlayerPrefs.HasKey("deletedata"))
                {
                    PlayerPrefs.SetInt("deletedata", 1);

                    if (File.Exists(FilePaths.GameData))
                    {
                        File.Delete(FilePaths.GameData);
                    }

                    if (File.Exists(FilePaths.VillageData))
                    {
                        File.Delete(FilePaths.VillageData);
                    }

                    if (File.Exists(FilePaths.VillageDataBackup))
                    {
                        File.Delete(FilePaths.VillageDataBackup);
                    }
                }

                // Cursor setup
                if (SceneManager.GetActiveScene().buildIndex != 1 && GameManager.Instance.HideCursorInGame)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                }
                else if (SceneManager.GetActiveScene().buildIndex == 1)
                {
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;

                    m_menuOpen = true;
                    OnMenuOpen?.Invoke();
                }

                // Tries to fetch the Rewired player early. If Rewired is not ready yet, Update
                // fills the field later.
                if (ReInput.isReady)
                {
                    m_playerInput = ReInput.players.GetPlayer(0);
                }

                m_frameCanvas = Instantiate(m_canvasVersionName);
#pragma warning disable CS4014
                // Captures the EventSystem's initial selection as both the current and the last
                // selection after a short delay.
                StartCoroutine(WaitForEventSystem());
#pragma warning restore CS4014

                // The wishlist button stays active only when a GameManager exists and the
                // "Wishlisted" flag is not 1. It is then still hidden once Steam initializes and
                // reports the app as owned. In every other case, the button is hidden right away.
                if (GameManager.Instance != null &&
                    (!PlayerPrefs.HasKey("Wishlisted") || PlayerPrefs.GetInt("Wishlisted") != 1) && m_addToWishlistButton != null)
                {
                    m_addToWishlistButton.onClick.AddListener(AddToWishlist);
                    UtilityFunctions.WaitUntil(() => { return SteamManager.Initialized; }, () =>
                    {
                        if (SteamApps.BIsSubscribedApp(new AppId_t(k_steamAppId)))
                        {
                            m_addToWishlistButton.gameObject.SetActive(false);
                        }
                    });
                }
                else if (m_addToWishlistButton != null)
                {
                    m_addToWishlistButton.gameObject.SetActive(false);
                }

                Debug.Log("UIManager initialized!");

                m_initialized = true;
                Instance = this;
            }
        }

        #endregion

        #region Input Related Stuff

        /// <summary>
        /// Tracks which device produced input and logs a detected controller family from
        /// manufacturer and name substrings. It returns early for the same device, and always once
        /// a keyboard is tracked. While nothing is tracked, it ignores mouse presses. Example:
        /// tracked gamepad plus a mouse press → accepted; tracked keyboard plus a gamepad press →
        /// ignored.
        /// </summary>
        private void SetCurrentInputDevice(InputControl c, InputEventPtr ptr)
        {
            if (c.device == m_currentDevice || (m_currentDevice?.name.ToLower().Contains("keyboard") ?? c.device.name.ToLower().Contains("mouse")))
            {
                return;
            }

            if (!c.device.description.manufacturer.ToLower().Contains("sony") && !c.device.name.ToLower().Contains("keyboard") && !c.device.name.ToLower().Contains("mouse"))
            {
                Debug.Log("Detected XBox Controller");
            }

            if (c.device.description.manufacturer.ToLower().Contains("sony"))
            {
                Debug.Log("Detected Playstation Controller");
            }

            if (c.device.name.ToLower().Contains("mouse") || c.device.name.ToLower().Contains("keyboard"))
            {
                Debug.Log("Detected Mouse + Keyboard");
            }

            m_currentDevice = c.device;

            // After accepting a new device, clears all Input System user pairings, as Awake does.
            foreach (InputUser user in InputUser.all)
            {
                foreach (InputDevice device in user.pairedDevices)
                {
                    user.UnpairDevice(device);
                }
            }
        }

        /// <summary>
        /// Disabling the raycaster stops the pointer from hitting menu elements, so a resting
        /// cursor cannot steal focus during button navigation.
        /// </summary>
        private void SetRayCastsEnabled(bool enabled)
        {
            m_canvasRaycaster.enabled = enabled;
        }
        #endregion

        #region Sound Methods

        public void PlayClickSound()
        {
            // Random.Range with int arguments excludes the upper bound, so with 3 clips the index
            // is 0, 1 or 2. The array must not be empty.
            AdjustableAudioClip temp = m_clickClips[UnityEngine.Random.Range(0, m_clickClips.Length)];
            m_buttonClick.PlayOneShot(temp.Clip, temp.Volume);
        }

        public void PlayToggleSound()
        {
            AdjustableAudioClip temp = m_toggleClips[UnityEngine.Random.Range(0, m_toggleClips.Length)];
            m_buttonClick.PlayOneShot(temp.Clip, temp.Volume);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Duplicate registrations are ignored. A new listener receives its current binding only
        /// after the input handler reports that input is loaded, not immediately.
        /// </summary>
        public void ListenToInputChange(IButtonUpdater listener)
        {
            if (!InputHUDElements.Contains(listener))
            {
                InputHUDElements.Add(listener);

#pragma warning disable CS4014
                StartCoroutine(WaitForInputLoaded(() =>
                {
                    m_inputHandler.GetCurrentButton(listener.ButtonType, out string category, out string label, out string name);
                    listener.SetButton(category, label, name);
                }));
#pragma warning restore CS4014
            }
        }

        /// <summary>
        /// Removing a listener that was never registered does nothing.
        /// </summary>
        public void StopListenForInputChange(IButtonUpdater listener)
        {
            if (InputHUDElements.Contains(listener))
            {
                InputHUDElements.Remove(listener);
            }

        }

        /// <summary>
        /// Toggles the state of the menu, opens it if currently hidden, closed it if currently visible 
        /// </summary>
        public void ToggleMenu()
        {
            // The pause menu cannot open over the cheat console. ToggleCheatConsole likewise
            // refuses while the menu is open, so the two never overwrite the shared
            // m_inputWasAllowed.
            if (m_cheatConsole.Open)
                return;

            // While a binding conflict is pending, the menu cannot toggle. A first press shows the
            // warning for two real-time seconds; a press during that time stops it and hides the
            // conflict object early.
            if (ButtonMapConflict != null)
            {
                if (m_buttonMapFail == null)
                {
                    m_buttonMapFail = StartCoroutine(FadeInWarning());
                }
                else
                {
                    StopCoroutine(m_buttonMapFail);
                    m_buttonMapFail = null;
                    ButtonMapConflict.SetActive(false);
                }

                return;
            }

            // An open confirm panel takes priority. The press only closes the panel and leaves the
            // menu as it is.
            if (ConfirmPanel != null)
            {
                ConfirmPanel.ClosePanel(true);
                return;
            }

            if (m_menuPanel.alpha == 1)
            {
                // A press coming from a joystick closes the whole menu at once. Other controllers
                // step back one sub-panel level per press.
                HideMenu(m_inputHandler.GetLastActiveController().type == ControllerType.Joystick);
            }
            else
            {
                ShowMenu();
            }
        }

        /// <summary>
        /// Shows the current menu, pauses the game and shows the mouse
        /// </summary>
        public void ShowMenu()
        {
            // In the Village the play button is hidden, so resume and settings are linked directly
            // to each other for up/down navigation. This runs even when the fade or scene check
            // below cancels opening.
            if (GameManager.Instance.SceneName == GameData.SceneName.Village)
            {
                m_playButton.SetActive(false);

                if (m_settingsButton != null)
                {
                    var resumeNav = m_resumeButton.GetComponent<Button>();
                    var nav = resumeNav.navigation;
                    nav.selectOnDown = m_settingsButton;
                    resumeNav.navigation = nav;

                    nav = m_settingsButton.navigation;
                    nav.selectOnUp = resumeNav;
                    m_settingsButton.navigation = nav;
                }
            }

            // Opening is refused during a scene fade and in the scene with build index 1, where
            // the menu is handled differently.
            if (InSceneFade || SceneManager.GetActiveScene().buildIndex == 1)
            {
                return;
            }

            OnMenuOpen?.Invoke();

            // Closing the menu from a settings panel sets m_wasSettings, so reopening starts on
            // the resume button instead of a stale sub-panel element.
            if (m_wasSettings)
            {
                SelectElement(m_resumeButton, false);
                SetlastSelectedElement(m_resumeButton);
                m_wasSettings = false;
            }

            // Pauses game time. HideMenu restores it to 1; both FadeInWarning and the conflict
            // warning rely on real-time waits because of this.
            Time.timeScale = 0;
            // The cursor is freed but only shown if the mouse was the last used pointer. Trailer
            // settings can force it locked and hidden instead.
            if (!GameManager.Instance.TrailerSettings.NeverShowCursor)
            {
                Cursor.lockState = CursorLockMode.None;
                if (m_mouseWasVisible)
                {
                    Cursor.visible = true;
                }
            }
            else
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            m_menuPanel.alpha = 1;
            m_menuPanel.blocksRaycasts = true;
            m_menuPanel.interactable = true;

            // Saves the player's current input permission before disabling it. HideMenu writes
            // this value back, so a player whose input was already blocked stays blocked.
            m_inputWasAllowed = GameManager.Instance.Player.Stats.InputAllowed;
            GameManager.Instance.Player.Stats.InputAllowed = false;
            GameManager.Instance.Player.Components.DialogueManager.Pause(DialogueManager.PauseTypes.Menu);
            m_checkForControllerInput = false;

            // The EventSystem is enabled only while a menu or screen needs navigation, and a full
            // HideMenu turns it off again.
            m_menuOpen = true;

            // enable event system for menu navigation
            m_eventSystem.enabled = true;
#pragma warning disable CS4014
            // Re-reads the EventSystem selection after it is re-enabled, so m_currentSelected and
            // m_lastSelected start from what the EventSystem picked.
            StartCoroutine(WaitForEventSystem());
#pragma warning restore CS4014

            m_menuShaker.ShakeMenu();
        }

        /// <summary>
        /// Hides eveything in the current menu, unpauses the game and hides the mouse
        /// </summary>
        /// <param name="forceClose"> Closes the entire menu regardless of sub panels open or not </param>
        public void HideMenu(bool forceClose = false)
        {
            // Uses the same fade and scene guards as ShowMenu, so a close can never be processed
            // where an open would have been refused.
            if (InSceneFade || SceneManager.GetActiveScene().buildIndex == 1)
            {
                return;
            }

            // Example: with the controls panel open, the first back press shows settings, the
            // second shows the button panel, and only the third closes the menu. forceClose skips
            // straight to the full close but still marks m_wasSettings.
            if (m_settingsPanel.activeInHierarchy || m_control.activeInHierarchy || m_graphics.activeInHierarchy ||
                m_sound.activeInHierarchy || m_other.activeInHierarchy)
            {
                m_wasSettings = true;
                if (!forceClose)
                {
                    if (m_settingsPanel.activeInHierarchy)
                    {
                        m_settingsPanel.SetActive(false);
                        m_buttonPanel.SetActive(true);
                    }
                    else if (m_control.activeInHierarchy)
                    {
                        m_control.SetActive(false);
                        m_settingsPanel.SetActive(true);
                    }
                    else if (m_graphics.activeInHierarchy)
                    {
                        m_graphics.SetActive(false);
                        m_settingsPanel.SetActive(true);
                    }
                    else if (m_sound.activeInHierarchy)
                    {
                        m_sound.SetActive(false);
                        m_settingsPanel.SetActive(true);
                    }
                    else if (m_other.activeInHierarchy)
                    {
                        m_other.SetActive(false);
                        m_settingsPanel.SetActive(true);
                    }
                    return;
                }
            }


            // Full close: raises OnMenuClose, clears both selections, resumes time, resets every
            // panel to the button panel, restores input and dialogue, and turns off the
            // EventSystem.
            OnMenuClose?.Invoke();

            m_currentSelected = null;
            m_lastSelected = null;

            Time.timeScale = 1;
            // When the game hides the cursor it is locked and hidden. Otherwise it becomes visible
            // and its lock state is left unchanged.
            if (!GameManager.Instance.TrailerSettings.NeverShowCursor)
            {
                if (GameManager.Instance.HideCursorInGame)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                }
                Cursor.visible = !GameManager.Instance.HideCursorInGame;
            }
            else
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            m_menuPanel.alpha = 0;
            m_menuPanel.blocksRaycasts = false;
            m_menuPanel.interactable = false;

            m_settingsPanel.SetActive(false);
            m_control.SetActive(false);
            m_graphics.SetActive(false);
            m_sound.SetActive(false);
            m_other.SetActive(false);
            m_buttonPanel.SetActive(true);
            // Writes back the value saved by ShowMenu or ToggleCheatConsole rather than enabling
            // input outright.
            GameManager.Instance.Player.Stats.InputAllowed = m_inputWasAllowed;
            GameManager.Instance.Player.Components.DialogueManager.UnPause(DialogueManager.PauseTypes.Menu);
            m_checkForControllerInput = true;

            m_menuOpen = false;

            // close actual event system
            m_eventSystem.enabled = false;

            // make sure controls panel closes
            ConfirmPanel = null;

            // Stops any shake ShowMenu started, so the panel is not left moving while it is
            // hidden.
            m_menuShaker.CancelMenuShake();
        }

        /// <summary>
        /// Shows the game over screen
        /// </summary>
        public void ShowGameOverScreen(bool show = true)
        {
            // Applies the same cursor rules as ShowMenu. The EventSystem is enabled and the menu
            // counts as open even when the screen itself is not shown.
            if (!GameManager.Instance.TrailerSettings.NeverShowCursor)
            {
                Cursor.lockState = CursorLockMode.None;
                if (m_mouseWasVisible)
                {
                    Cursor.visible = true;
                }
            }
            else
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            m_GameOverScreen.SetActive(show && GameManager.Instance.TrailerSettings.ShowGameOver);
            m_eventSystem.enabled = true;
            m_menuOpen = true;

            // With the game-over screen suppressed by trailer settings, a debug key action is
            // registered that loads a new game through the child MainMenuHandler. This replaces
            // the restart button.
            if (!GameManager.Instance.TrailerSettings.ShowGameOver)
            {
                var action = new Action(() =>
                {
                    GetComponentInChildren<MainMenuHandler>().LoadNewGame();
                });
                DebugManager.Instance.AddDebugAction(GameManager.Instance.TrailerSettings.RestartKey, action);
            }

            // Puts button focus on the restart button, so it can be activated without the mouse.
            if (EventSystem.currentSelectedGameObject != m_restartButton)
            {
                EventSystem.SetSelectedGameObject(m_restartButton);
            }
        }

        /// <summary>
        /// Hides the game over screen and prepares to respawn the player in the current room.
        /// </summary>
        public void HideGameOverScreen()
        {
            // Applies the same cursor rules as a full HideMenu close and raises OnMenuClose. Time
            // scale and the EventSystem are left as they are.
            if (!GameManager.Instance.TrailerSettings.NeverShowCursor)
            {
                if (GameManager.Instance.HideCursorInGame)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                }
                Cursor.visible = !GameManager.Instance.HideCursorInGame;
            }
            else
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            m_GameOverScreen.SetActive(false);
            OnMenuClose?.Invoke();
            m_menuOpen = false;
        }

        /// <summary>
        /// Disables the GameObjects, which contain the UI Panels.
        /// Used when opening the Debug Panel or when the player died.
        /// </summary>
        public void DeactivateMenuPanels()
        {
            // Hides the menu canvas group and resets the sub-panels to the button panel without
            // raising OnMenuClose, restoring time or restoring player input. The cursor changes
            // only when the game hides it in play.
            if (GameManager.Instance.HideCursorInGame)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            m_menuPanel.alpha = 0;
            m_menuPanel.blocksRaycasts = false;
            m_menuPanel.interactable = false;

            m_settingsPanel.SetActive(false);
            m_control.SetActive(false);
            m_graphics.SetActive(false);
            m_sound.SetActive(false);
            m_buttonPanel.SetActive(true);

            m_checkForControllerInput = true;
        }

        /// <summary>
        /// Sets an element in the menu as currently selected element. Can be null.
        /// </summary>
        /// <param name="element">The menu element that is supposed to be selected next</param>
        /// <param name="selectedByMouse">Whether the new element was selected by mouse</param>
        public void SelectElement(GameObject element, bool selectedByMouse)
        {
            // Selection changes are ignored while the cheat console's text box is open, so focus
            // stays on the text input.
            if (m_textboxOpen)
            {
                return;
            }

            // m_lastSelected becomes the new element, or else the previous current selection, or
            // else stays as it was. Example: current A, last B; SelectElement(null, true) gives
            // last A, current null and clears m_mouseSelected.
            m_lastSelected = element ?? m_currentSelected ?? m_lastSelected;

            m_currentSelected = element;

            // m_mouseSelected only changes for mouse-driven calls. A button-driven call keeps
            // whatever the mouse last set.
            if (selectedByMouse)
            {
                if (element != null)
                {
                    m_mouseSelected = true;
                }
                else
                {
                    m_mouseSelected = false;
                }
            }

            // Only pushes to the EventSystem when the selection actually differs, avoiding a
            // redundant selection change.
            if (EventSystem.currentSelectedGameObject != element)
                EventSystem.SetSelectedGameObject(element);
        }

        /// <summary>
        /// Does the same bookkeeping as SelectElement but never touches the EventSystem and ignores
        /// the text box state. It only records a selection.
        /// </summary>
        public void UpdateSelectedElement(GameObject element, bool selectedByMouse)
        {
            m_lastSelected = element ?? m_currentSelected ?? m_lastSelected;

            m_currentSelected = element;

            if (selectedByMouse)
            {
                if (element != null)
                {
                    m_mouseSelected = true;
                }
                else
                {
                    m_mouseSelected = false;
                }
            }
        }

        /// <summary>
        /// Overrides only the fallback that button navigation restores. The current selection is
        /// left untouched.
        /// </summary>
        public void SetlastSelectedElement(GameObject element)
        {
            m_lastSelected = element;
        }

        /// <summary>
        /// Shows the end screen with a caption and wires the given actions to the menu and new-run
        /// buttons. Each of those buttons is activated only when its action is non-null. The cursor
        /// follows the same rules as ShowMenu.
        /// </summary>
        public void ShowEndScreen(UnityAction menuAction, UnityAction newRunAction, string barText = "")
        {
            if (!GameManager.Instance.TrailerSettings.NeverShowCursor)
            {
                Cursor.lockState = CursorLockMode.None;
                if (m_mouseWasVisible)
                {
                    Cursor.visible = true;
                }
            }
            else
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }

            m_eventSystem.enabled = true;
            m_menuOpen = true;

            // AddListener adds on top of any existing listeners, so each call attaches another
            // handler to these buttons.
            m_menuButton.onClick.AddListener(menuAction);
            m_newRunButton.onClick.AddListener(newRunAction);

            m_endframeText.text = barText;

            m_eventSystem.enabled = true;
            if (newRunAction != null)
            {
                m_startButton.SetActive(true);
            }

            if (menuAction != null)
            {
                m_quitButton.SetActive(true);
            }

            m_textObject.SetActive(true);
        }

        /// <summary>
        /// Refused while any menu is open. Opening pauses time, focuses the console's input field
        /// and saves then disables player input. Closing resumes time and restores the saved input
        /// state.
        /// </summary>
        public void ToggleCheatConsole()
        {
            if (m_menuOpen)
            {
                return;
            }

            // The GameObject's active state and the Open flag are both flipped from the old Open
            // value, so they stay in step.
            m_cheatConsole.gameObject.SetActive(!m_cheatConsole.Open);
            m_cheatConsole.Open = !m_cheatConsole.Open;

            if (m_cheatConsole.Open)
            {
                Time.timeScale = 0;
                m_eventSystem.enabled = true;
                m_cheatConsole.InputField.ActivateInputField();

                // Uses the same save-and-restore of player input as ShowMenu and HideMenu. The
                // mutual guards with ToggleMenu keep the two pause paths from overlapping.
                m_inputWasAllowed = GameManager.Instance.Player.Stats.InputAllowed;
                GameManager.Instance.Player.Stats.InputAllowed = false;
                GameManager.Instance.Player.Components.DialogueManager.Pause(DialogueManager.PauseTypes.Menu);
            }
            else
            {
                Time.timeScale = 1;

                m_eventSystem.enabled = false;
                GameManager.Instance.Player.Stats.InputAllowed = m_inputWasAllowed;
                GameManager.Instance.Player.Components.DialogueManager.UnPause(DialogueManager.PauseTypes.Menu);
            }
        }
        #endregion

        #region Utility Methods
        /// <summary>
        /// Works only on the Steam platform with Steam initialized. It opens the overlay store page
        /// for the running app, then removes the button's listeners, hides it and stores
        /// "Wishlisted" = 1, so Initialize hides the button on later launches.
        /// </summary>
        public void AddToWishlist()
        {
            if (SteamManager.Initialized && PlatformManager.Instance != null &&
            PlatformManager.Instance.Platform == PlatformManager.PlatformType.Steam)
            {
                SteamFriends.ActivateGameOverlayToStore(SteamUtils.GetAppID(), EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
                m_addToWishlistButton.onClick.RemoveAllListeners();
                m_addToWishlistButton.gameObject.SetActive(false);
                PlayerPrefs.SetInt("Wishlisted", 1);
            }
        }

        #endregion

        #region Coroutines

        /// <summary>
        /// Waits 0.1 seconds of scaled game time, then copies the EventSystem's selection into both
        /// the current and the last selection.
        /// </summary>
        private IEnumerator WaitForEventSystem()
        {
            yield return new WaitForSeconds(0.1f);
            m_currentSelected = EventSystem.currentSelectedGameObject;

            m_lastSelected = m_currentSelected;
        }

        /// <summary>
        /// Shows the conflict warning for two real-time seconds, so it still ends while
        /// Time.timeScale is 0. Clearing m_buttonMapFail lets the next ToggleMenu start a new
        /// warning.
        /// </summary>
        private IEnumerator FadeInWarning()
        {
            ButtonMapConflict.SetActive(true);
            yield return new WaitForSecondsRealtime(2f);
            ButtonMapConflict.SetActive(false);
            m_buttonMapFail = null;
            yield break;
        }

        /// <summary>
        /// Waits for the input handler's own loading coroutine to finish before running the
        /// callback. ListenToInputChange uses it to defer binding lookups.
        /// </summary>
        private IEnumerator WaitForInputLoaded(Action a)
        {
            yield return StartCoroutine(InputHandler.WaitForInputLoaded(a));
        }
        #endregion
    }
}

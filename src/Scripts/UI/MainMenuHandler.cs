/*
 * Drives the main menu and the shared settings panel. It fills the three save-slot tiles, wires
 * gamepad navigation between slot and delete buttons, and turns the quickstart button on or off.
 * It applies and saves audio, zoom, brightness, screen-shake, window, frame, subtitle and
 * underpants settings, and fades into the next scene. Everything reads and writes the
 * DataManager.Instance singletons, which must exist before Start. Initialize first applies stored
 * settings through LoadData, then copies mixer and camera values into the sliders, and only then
 * attaches the listeners, so restoring the UI does not fire the save handlers. The same component
 * also runs outside the main menu, so many steps branch on the scene name, the build index or
 * whether GameManager.Instance exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;
using System.Collections;
using LuckyTower.Village;
using UnityEngine.Audio;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;
using LuckyTower.RoomGeneration;
using Steamworks;
using System.IO;
using System.Collections.Generic;
using System;
using LuckyTower;

namespace LuckyTower.UI
{
    /// <summary>
    /// One instance serves both the main menu scene and in-game menus; branches on the scene name
    /// or build index decide which parts apply, and Initialize guards against running twice.
    /// </summary>
    public class MainMenuHandler : MonoBehaviour
    {
        #region Serialized Fields

        /// <summary>
        /// Reports whether Initialize has finished, so other code can call Initialize early without
        /// repeating it.
        /// </summary>
        public bool Initialized { get { return m_initialized; } }

        /// <summary>
        /// Seconds to wait after starting a scene fade before the next scene loads; Initialize
        /// turns it into the cached m_fadeWait.
        /// </summary>
        [SerializeField]
        private float m_fadeDuration = 1f;
        [SerializeField] private Toggle m_seedToggle;
        [SerializeField] private TMP_InputField m_seedInputField;
        [SerializeField] private SegmentConfiguration m_firstSegment;

        [Header("Main Menu")]
        [SerializeField] private GameObject m_quickstartButton;
        [SerializeField] private Button m_playMenuButton;
        [SerializeField] private Button m_quitButton;
        [SerializeField] private Button m_backButtonPlayMenu;
        [SerializeField] private Button m_startButton;

        [SerializeField] private TMP_Text m_profileOneText;
        [SerializeField] private Button m_profileOneButton;
        [SerializeField] private Button m_deleteProfileOne;

        [SerializeField] private TMP_Text m_profileTwoText;
        [SerializeField] private Button m_profileTwoButton;
        [SerializeField] private Button m_deleteProfileTwo;

        [SerializeField] private TMP_Text m_profileThreeText;
        [SerializeField] private Button m_profileThreeButton;
        [SerializeField] private Button m_deleteProfileThree;

        /// <summary>
        /// The delete buttons show the active sprite while their slot holds data and the disabled
        /// sprite while it is empty; the selected sprite is used for pressed, selected and
        /// highlighted states.
        /// </summary>
        [SerializeField] private Sprite m_deleteActiveSprite;
        [SerializeField] private Sprite m_deleteActiveSelectedSprite;
        [SerializeField] private Sprite m_deleteDisabledSprite;

        /// <summary>
        /// Switched on whenever the quickstart button is disabled and off when it is enabled, so it
        /// always shows the opposite state.
        /// </summary>
        [SerializeField] private GameObject m_quickstartAvailable;

        /// <summary>
        /// A prefab that is instantiated once per delete request; its confirm and revert callbacks
        /// carry out or cancel the deletion.
        /// </summary>
        [SerializeField] private ConfirmResolutionPanel m_confirmDeleteProfile;


        /// <summary>
        /// Default zoom values used on first launch on Switch or Steam Deck. They are not one of
        /// the display steps 1 to 4, so CalculateZoomValue passes them through unchanged to the
        /// camera.
        /// </summary>
        [SerializeField] private float m_standartZoomValueSwitch = 7f;
        [SerializeField] private float m_standartZoomValueSteamDeck = 7f;
        /// <summary>
        /// Post-exposure added per brightness-slider step in AdjustBrightness; Initialize divides
        /// the current exposure by it to recover the slider position.
        /// </summary>
        private float m_exposureValue = 0.033f;
        /// <summary>
        /// Alpha of the shadows vector added per brightness-slider step in AdjustBrightness.
        /// </summary>
        private float m_shadowValue = 0.013901764f;
        [Header("Settings")]
        [SerializeField] private Button m_nudeToggle;
        [SerializeField] private TMP_Text m_nudeText;
        [SerializeField] private Toggle m_frameToggle;
        [SerializeField] private Toggle m_subtitleToggle;
        [SerializeField] private Toggle m_muteToggle;
        [SerializeField] private Slider m_masterVolumeSlider;
        [SerializeField] private TMP_Text m_masterVolume;
        [SerializeField] private Slider m_musicVolumeSlider;
        [SerializeField] private TMP_Text m_musicVolume;
        [SerializeField] private Slider m_sfxVolumeSlider;
        [SerializeField] private TMP_Text m_sfxVolume;
        [SerializeField] private Slider m_dialogueVolumeSlider;
        [SerializeField] private TMP_Text m_dialogueVolume;
        [SerializeField] private AudioMixer m_audioMixer;
        [SerializeField] private AudioMixerGroup m_sounddesignGroup;
        [SerializeField] private AudioMixerGroup m_dialougeGroup;
        [SerializeField] private Toggle m_windowedToggle;
        [SerializeField] private Slider m_brightnessSlider;
        [SerializeField] private TMP_Text m_brightness;
        [SerializeField] private Slider m_screenShakeIntensitySlider;
        [SerializeField] private TMP_Text m_screenShakeIntensity;
        /// <summary>
        /// AdjustBrightness writes into every profile in this list, while Initialize reads the
        /// current brightness from the first entry only, so the list must not be empty.
        /// </summary>
        [SerializeField] private List<VolumeProfile> m_volumeProfile;
        [SerializeField] private Slider m_lensSizeSlider;
        [SerializeField] private TMP_Text m_lensSize;

        /// <summary>
        /// These flags force the Switch or Steam Deck zoom defaults in LoadData on any platform;
        /// m_useSteamworks must be true before SteamUtils is queried at all.
        /// </summary>
        [SerializeField] private bool m_testSwitch;
        [SerializeField] private bool m_testSteamDeck;
        [SerializeField] private bool m_useSteamworks;

        [Header("Confirm Panels")]
        [SerializeField] private Button m_ingameQuitButton;
        /// <summary>
        /// Confirm-dialog prefabs that QuitGame and LoadMainMenu instantiate; the paired buttons
        /// get focus back when the dialog is cancelled.
        /// </summary>
        [SerializeField] private ConfirmResolutionPanel m_quitConfirm;
        [SerializeField] private Button m_backToMenuButton;
        [SerializeField] private ConfirmResolutionPanel m_backToMenuConfirm;

        [Header("Slider feedback")]
        [SerializeField] private AudioSource m_testSource;
        [SerializeField] private AudioClip m_foleyTest;
        [SerializeField] private AudioClip m_dialogueTest;

        [Header("Tutorial Check")]
        [SerializeField] private GameObject TutorialCheck;
        [SerializeField] private GameObject TutorialCheck2;

        [Header("Golden Ending")]
        [SerializeField] private GameObject m_regularGraphics;
        [SerializeField] private GameObject m_goldenGraphics;

        [Header("FX")]
        [SerializeField] private Animator m_fxAnimator;
        #endregion

        /// <summary>
        /// Stays null until Initialize runs; the fade coroutines yield it, so they only wait the
        /// full fade duration after initialization.
        /// </summary>
        private WaitForSeconds m_fadeWait = null;

        /// <summary>
        /// Scratch output for AudioMixer.GetFloat during Initialize; each mixer read overwrites it
        /// before it is converted to a slider step.
        /// </summary>
        private float outVolume;
        /// <summary>
        /// Master volume in decibels captured when mute turns on and restored when it turns off;
        /// before the first mute in this instance it is 0, so unmuting restores 0 dB.
        /// </summary>
        private float muteVolume;
        /// <summary>
        /// Set once LoadData has applied camera settings; the Switch and Steam Deck default
        /// branches only run while it is still false.
        /// </summary>
        private bool m_set = false;

        /// <summary>
        /// Reused by AdjustBrightness for each profile in turn, so after a brightness change it
        /// refers to the last profile's component rather than the first.
        /// </summary>
        private ColorAdjustments m_colorAdjustments;
        private ShadowsMidtonesHighlights m_shadowsMidtonesHighlights;

        /// <summary>
        /// Kept as fields so that OnDestroy can unsubscribe the exact delegates that Initialize
        /// added to OnUpdateLanguage.
        /// </summary>
        private Action<LocaDatabase.Locale> OnLanguageChanged;
        private Action<LocaDatabase.Locale> OnUnderpantsLanguageChanged;

        private bool m_initialized;
        /// <summary>
        /// Chosen by PlayIntro; it affects both the animator transition index and which scene
        /// LoadNewGameFade opens when the start scene is Master.
        /// </summary>
        private bool m_playIntro = true;


        #region Unity Methods
        /// <summary>
        /// Initialize is public and guarded, so another component may already have called it before
        /// Start; in that case this call does nothing.
        /// </summary>
        private void Start()
        {
            Initialize();
        }
        #endregion


        /// <summary>
        /// Applies saved settings, builds the menu state, syncs every settings control to the live
        /// mixer, camera and post-processing values, and then hooks up the listeners. The listeners
        /// come last on purpose: assigning slider values before AddListener does not trigger the
        /// Adjust handlers, which would otherwise save again and play test sounds.
        /// </summary>
        public void Initialize()
        {
            // A second call would subscribe the language handlers and every UI listener again,
            // which would double each save and test sound.
            if (m_initialized == true) return;

            // LoadData pushes stored audio and camera values into the mixer and camera first, so
            // the reads further down pick up the restored values instead of the defaults.
            LoadData();

            if (SceneManager.GetActiveScene().name == "MainMenu")
            {
                // With no last-played profile there is nothing to quickstart, so the button is
                // disabled and the Play and Quit buttons are linked to each other, so gamepad
                // navigation skips it.
                if (DataManager.Instance.GlobalSettings.LastProfile == FilePaths.Profiles.NONE)
                {
                    m_quickstartButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
                    m_quickstartButton.GetComponent<UnityEngine.UI.Button>().enabled = false;
                    m_quickstartButton.GetComponent<ButtonHandler>().HighlightButton = false;
                    m_quickstartButton.GetComponent<ButtonHandler>().enabled = false;

                    // Navigation is a struct, so it has to be copied, changed and assigned back;
                    // changing the property's return value directly would not reach the button.
                    UnityEngine.UI.Navigation navigationPlay = m_playMenuButton.navigation;
                    navigationPlay.selectOnRight = m_quitButton;
                    m_playMenuButton.navigation = navigationPlay;

                    UnityEngine.UI.Navigation navigationQuit = m_quitButton.navigation;
                    navigationQuit.selectOnUp = m_playMenuButton;
                    m_quitButton.navigation = navigationQuit;

                    m_quickstartAvailable.SetActive(true);
                }
                else
                {
                    // With a last profile present, the animator's transition index is prepared now
                    // so that the menu animation matches the saved start scene.
                    SetTransitionIndex();
                }
            }

            // The golden menu art replaces the regular art only in the main menu, only when a last
            // profile exists, and only when that profile's game data records the tower as
            // destroyed.
            if (SceneManager.GetActiveScene().name == "MainMenu" && DataManager.Instance.GlobalSettings.LastProfile != FilePaths.Profiles.NONE && DataManager.Instance.GameData.DestroyedTower == true)
            {
                m_regularGraphics.SetActive(false);
                m_goldenGraphics.SetActive(true);
            }

            if (SceneManager.GetActiveScene().name == "MainMenu")
            {
                // Refreshes every real slot and skips NONE. Calling all three in order also
                // rebuilds the cross-links between the delete buttons, because each call reads the
                // existence of its neighbours.
                foreach (var item in Enum.GetValues(typeof(FilePaths.Profiles)))
                {
                    if ((FilePaths.Profiles)item != FilePaths.Profiles.NONE)
                    {
                        SetProfileGraphics((FilePaths.Profiles)item);
                    }
                }

                // The slot texts hold localized labels, so they are rebuilt whenever the text
                // language changes.
                OnLanguageChanged = (x) =>
                {
                    foreach (var item in Enum.GetValues(typeof(FilePaths.Profiles)))
                    {
                        if ((FilePaths.Profiles)item != FilePaths.Profiles.NONE)
                        {
                            SetProfileGraphics((FilePaths.Profiles)item);
                        }
                    }
                };

                DataManager.Instance.GlobalSettings.OnUpdateLanguage += OnLanguageChanged;
            }


            // Created once and cached; WaitForSeconds counts scaled time, which is why the fade
            // coroutines reset Time.timeScale before yielding it.
            m_fadeWait = new WaitForSeconds(m_fadeDuration);

            // SetIsOnWithoutNotify is used so this sync does not call ToggleWindowed; the listener
            // is not attached yet in any case.
            if (DataManager.Instance.CameraSettings.Windowed == false)
            {
                m_windowedToggle.SetIsOnWithoutNotify(false);
            }
            else
            {
                m_windowedToggle.SetIsOnWithoutNotify(true);
            }

            // Called with the stored value, so nothing is saved here; it only refreshes the label
            // and, outside build index 1, the player's underpants object.
            ToggleUnderpants(DataManager.Instance.GlobalSettings.Underpants);

            // The lambda reads the stored Underpants flag when it runs, so the label follows both
            // the new language and the current setting.
            OnUnderpantsLanguageChanged = (x) =>
            {
                SetButtOnText(DataManager.Instance.GlobalSettings.Underpants, x);
            };
            DataManager.Instance.GlobalSettings.OnUpdateLanguage += OnUnderpantsLanguageChanged;

            // CameraManager.Instance may be missing in some scenes; the zoom and shake sliders
            // then keep their inspector values.
            if (CameraManager.Instance != null)
            {
                m_lensSizeSlider.value = CalculateZoomDisplayValue(CameraManager.Instance.GetZoomValue());
                m_lensSize.text = $"{m_lensSizeSlider.value}";
            }
            if (CameraManager.Instance != null)
            {
                m_screenShakeIntensitySlider.value = CalculateScreenShakeDisplayValue(CameraManager.Instance.CameraShakeIntensity);
                m_screenShakeIntensity.text = $"{m_screenShakeIntensitySlider.value}";
            }

            // Reads from the first volume profile; if that profile has no ColorAdjustments
            // override the field stays null and the next line fails.
            m_volumeProfile[0].TryGet(out m_colorAdjustments);

            // The factor 1000f / (m_exposureValue * 1000) equals 1 / m_exposureValue, so the
            // slider shows exposure in steps; for example an exposure of 0 gives slider 0 and
            // label text 1, because the label adds 1 and truncates.
            m_brightnessSlider.value = m_colorAdjustments.postExposure.GetValue<float>() * (1000f / (m_exposureValue * 1000));
            m_brightness.text = $"{(int)(m_colorAdjustments.postExposure.GetValue<float>() * (1000f / (m_exposureValue * 1000)) + 1f)}";

            // Each mixer group is read in decibels and mapped to a 0 to 10 step through
            // CalculateLoudnessValue; for example -12 dB gives step 5.
            m_audioMixer.GetFloat("MasterVolume", out outVolume);
            m_masterVolumeSlider.value = CalculateLoudnessValue(outVolume);
            m_masterVolume.text = $"{CalculateLoudnessValue(outVolume)}";

            m_audioMixer.GetFloat("MusicVolume", out outVolume);
            m_musicVolumeSlider.value = CalculateLoudnessValue(outVolume);
            m_musicVolume.text = $"{CalculateLoudnessValue(outVolume)}";

            m_audioMixer.GetFloat("SounddesignVolume", out outVolume);
            m_sfxVolumeSlider.value = CalculateLoudnessValue(outVolume);
            m_sfxVolume.text = $"{CalculateLoudnessValue(outVolume)}";

            m_audioMixer.GetFloat("DialogueVolume", out outVolume);
            m_dialogueVolumeSlider.value = CalculateLoudnessValue(outVolume);
            m_dialogueVolume.text = $"{CalculateLoudnessValue(outVolume)}";

            // The underpants button is a plain Button, so every click flips the stored flag.
            m_nudeToggle.onClick.AddListener(() =>
            {
                ToggleUnderpants(!DataManager.Instance.GlobalSettings.Underpants);
            });

            // Method-group conversion binds the one-parameter overloads of AdjustSounddesignVolume
            // and AdjustDialogueVolume, so slider moves always play a test sound; LoadData uses
            // the two-parameter overloads to stay silent.
            m_windowedToggle.onValueChanged.AddListener(ToggleWindowed);
            m_subtitleToggle.onValueChanged.AddListener(EnableSubtitles);
            m_muteToggle.onValueChanged.AddListener(MuteToggle);
            m_frameToggle.onValueChanged.AddListener(FrameToggle);
            m_masterVolumeSlider.onValueChanged.AddListener(AdjustMainVolume);
            m_musicVolumeSlider.onValueChanged.AddListener(AdjustMusicVolume);
            m_sfxVolumeSlider.onValueChanged.AddListener(AdjustSounddesignVolume);
            m_dialogueVolumeSlider.onValueChanged.AddListener(AdjustDialogueVolume);
            m_lensSizeSlider.onValueChanged.AddListener(AdjustLensSize);
            m_brightnessSlider.onValueChanged.AddListener(AdjustBrightness);
            m_screenShakeIntensitySlider.onValueChanged.AddListener(AdjustScreenShakeIntensity);

            // These assignments come after AddListener, so a value that differs from the toggle's
            // current state runs MuteToggle, FrameToggle or EnableSubtitles immediately; a stored
            // mute therefore captures the master level and drops it to -80 dB here.
            m_muteToggle.isOn = DataManager.Instance.AudioSettings.SoundMuted;
            m_frameToggle.isOn = DataManager.Instance.GlobalSettings.Frame;
            m_subtitleToggle.isOn = DataManager.Instance.GlobalSettings.Subtitles;

            // Set last, so an exception earlier in the method leaves the component uninitialized
            // and lets a later call try again.
            m_initialized = true;
        }

        #region Unity Methods
        /// <summary>
        /// Removes only the handlers that Initialize actually created; OnLanguageChanged is null
        /// outside the main menu, so that branch is skipped there.
        /// </summary>
        private void OnDestroy()
        {
            if (OnLanguageChanged != null)
            {
                DataManager.Instance.GlobalSettings.OnUpdateLanguage -= OnLanguageChanged;
            }
            if (OnUnderpantsLanguageChanged != null)
            {
                DataManager.Instance.GlobalSettings.OnUpdateLanguage -= OnUnderpantsLanguageChanged;
            }
        }
        #endregion
        #region Save&Load
        /// <summary>
        /// Brings audio and camera settings in line with stored data on startup. When no data
        /// exists yet, the current UI or platform defaults are written instead, so later sessions
        /// find initialized settings.
        /// </summary>
        private void LoadData()
        {
            // The stored values are 0 to 10 slider steps; each Adjust call converts them to
            // decibels, updates the label and saves again.
            if (DataManager.Instance.AudioSettings.Initialized == true)
            {
                AdjustMainVolume(DataManager.Instance.AudioSettings.MainVolume);
                AdjustMusicVolume(DataManager.Instance.AudioSettings.MusicVolume);
                AdjustSounddesignVolume(DataManager.Instance.AudioSettings.SounddesignVolume, false);
                AdjustDialogueVolume(DataManager.Instance.AudioSettings.DialogueVolume, false);
            }
            else
            {
                // On first run the slider and toggle values from the scene become the stored
                // defaults.
                DataManager.Instance.AudioSettings.SetValues(m_muteToggle.isOn, m_masterVolumeSlider.value, m_musicVolumeSlider.value, m_sfxVolumeSlider.value, m_dialogueVolumeSlider.value);
            }

            if (DataManager.Instance.CameraSettings.Initialized == true)
            {
                // Zoom is stored as the camera value (1, 0.9, 0.8, 0.7) but AdjustLensSize expects
                // the display step, so it is converted forward and back; for example a stored 0.8
                // becomes step 3 and then 0.8 again.
                AdjustLensSize(CalculateZoomDisplayValue(DataManager.Instance.CameraSettings.ZoomLevel));
                m_set = true;
            }
            else if ((Application.platform == RuntimePlatform.Switch || m_testSwitch == true) && m_set == false)
            {
                // On Switch, or when m_testSwitch is set, the Switch default zoom is stored with a
                // windowed flag of false and a 1920 by 1080 sixteen-by-nine resolution.
                DataManager.Instance.CameraSettings.SetValues(m_standartZoomValueSwitch, m_standartZoomValueSwitch, false, ResolutionSelector.AspectRatios.Sixteen_Nine, 1920, 1080);
                m_lensSizeSlider.value = m_standartZoomValueSwitch;
                AdjustLensSize(m_standartZoomValueSwitch);
            }
            else if ((PlatformManager.Instance && !PlatformManager.Instance.IsStandaloneBuild) && (m_useSteamworks && SteamUtils.IsSteamRunningOnSteamDeck() || m_testSteamDeck) && m_set == false)
            {
                // The condition parses as (m_useSteamworks and SteamUtils reports Steam Deck) or
                // m_testSteamDeck, and the whole group is skipped in standalone builds. The
                // settings are only stored when SteamManager is initialized, while the slider and
                // camera zoom are set either way.
                if (SteamManager.Initialized) DataManager.Instance.CameraSettings.SetValues(m_standartZoomValueSteamDeck, m_standartZoomValueSteamDeck, false, ResolutionSelector.AspectRatios.Sixteen_Nine, 1920, 1080);
                m_lensSizeSlider.value = m_standartZoomValueSteamDeck;
                AdjustLensSize(m_standartZoomValueSteamDeck);
            }
            else
            {
                // Elsewhere the zoom defaults to step 1, which CalculateZoomValue maps to the
                // camera value 1.
                DataManager.Instance.CameraSettings.SetValues(1f, 1f, false, ResolutionSelector.AspectRatios.Sixteen_Nine, 1920, 1080);
                m_lensSizeSlider.value = 1f;
                m_lensSize.text = $"{1f}";
                AdjustLensSize(1f);
            }
            // Marks camera setup as done for every branch, including the defaults branch.
            m_set = true;
        }

        /// <summary>
        /// Starts a new or continued game with a fade. The guard returns only when the active scene
        /// is not build index 1 and no menu is open, so in build index 1 the call always proceeds.
        /// </summary>
        public void LoadNewGame()
        {
            if (SceneManager.GetActiveScene().buildIndex != 1 && !UIManager.Instance.MenuOpen) return;

            StartCoroutine(LoadNewGameFade());
        }

        #endregion
        #region Navigate
        /// <summary>
        /// Fades out and then loads the tutorial scene; the timing comes from m_fadeWait.
        /// </summary>
        public void LoadTutorial()
        {
            StartCoroutine(LoadTutorialFade());
        }

        #endregion
        #region Main Settings
        /// <summary>
        /// Sets the "tutorialcheck" trigger on this object's own Animator, which must be present.
        /// </summary>
        public void CheckForTutorial()
        {
            gameObject.GetComponent<Animator>().SetTrigger("tutorialcheck");
        }

        public void CheckForDisclaimer()
        {
        }

        /// <summary>
        /// Quits only while a menu is open. Outside build index 1 a confirm dialog is shown first;
        /// in build index 1 the application quits at once.
        /// </summary>
        public void QuitGame()
        {
            DebugX.Log($"I wanna quit, but can I? Menu open: {UIManager.Instance.MenuOpen}");
            if (!UIManager.Instance.MenuOpen)
                return;

            DebugX.Log("Yes, I can!");

            if (SceneManager.GetActiveScene().buildIndex != 1)
            {
                // Inside this branch the build index is never 1, so the dialog is always parented
                // under transform.parent.
                ConfirmResolutionPanel panel = Instantiate(m_quitConfirm, (SceneManager.GetActiveScene().buildIndex == 1) ? transform : transform.parent);
                panel.OnConfirmAction += (a, s) => { Application.Quit(); };
                // On cancel it waits until the dialog animator a is in state s and has played at
                // least once through (normalizedTime >= 1), then gives focus back to the in-game
                // quit button.
                panel.OnRevertAction += (a, s) => { UtilityFunctions.WaitUntil(() => a.GetCurrentAnimatorStateInfo(0).IsName(s) && (a.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1), () => { UIManager.Instance.SelectElement(m_ingameQuitButton.gameObject, false); }, this, 0f, false, a == null); };
                return;
            }

            Application.Quit();
        }

        /// <summary>
        /// Does nothing unless a menu is open and a SceneFadeManager exists, because the confirmed
        /// path fades through that manager before loading the main menu.
        /// </summary>
        public void LoadMainMenu()
        {
            if (!UIManager.Instance.MenuOpen)
                return;

            if (SceneFadeManager.Instance != null)
            {
                ConfirmResolutionPanel panel = Instantiate(m_backToMenuConfirm, (SceneManager.GetActiveScene().buildIndex == 1) ? transform : transform.parent);
                // The coroutine runs on this component, so the fade and the scene load only
                // continue while this object stays active.
                panel.OnConfirmAction += (a, s) => { StartCoroutine(LoadMainMenuFade()); };
                panel.OnRevertAction += (a, s) => { UtilityFunctions.WaitUntil(() => a.GetCurrentAnimatorStateInfo(0).IsName(s) && (a.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1), () => { UIManager.Instance.SelectElement(m_backToMenuButton.gameObject, false); }, this, 0f, false, a == null); };
            }
        }
        #endregion
        #region Play Settings

        /// <summary>
        /// profile is the integer of a FilePaths.Profiles value. It is stored as the current
        /// profile in DataManager, its tile is refreshed, and the transition index is recomputed
        /// from the game data that is now current.
        /// </summary>
        public void SetProfile(int profile)
        {
            DataManager.Instance.SetProfile((FilePaths.Profiles)profile);

            SetProfileGraphics((FilePaths.Profiles)profile);

            SetTransitionIndex();
        }

        /// <summary>
        /// Deletes a slot only after confirmation. Empty slots return early, so no dialog appears
        /// for a profile without files.
        /// </summary>
        public void DeleteProfile(int profile)
        {
            if (ProfileExists((FilePaths.Profiles)profile) == false)
                return;

            ConfirmResolutionPanel panel = Instantiate(m_confirmDeleteProfile, transform);
            // Assigned with = rather than +=, so these callbacks replace any the prefab instance
            // already had.
            panel.OnConfirmAction = (x, y) =>
            {
                // Deletes the whole profile folder, including subfolders; the following
                // SetProfileGraphics call then sees the slot as empty and shows the empty-slot
                // text.
                Directory.Delete(FilePaths.ProfileFolderPath + ((FilePaths.Profiles)profile).ToString(), recursive: true);
                SetProfileGraphics((FilePaths.Profiles)profile);

                // profile - 1 is the array index, matching SetProfileGraphics, where PROFILE_ONE
                // reads RunCounter[0]; this holds only while PROFILE_ONE's integer value is 1.
                // Both counters are reset and saved.
                DataManager.Instance.GlobalSettings.PlayTime[profile - 1] = 0f;
                DataManager.Instance.GlobalSettings.RunCounter[profile - 1] = 0;
                DataManager.Instance.GlobalSettings.Save();

                // If the deleted slot was the last played one, quickstart has nothing to continue,
                // so LastProfile becomes NONE and the button is disabled just as in Initialize.
                if (DataManager.Instance.GlobalSettings.LastProfile == (FilePaths.Profiles)profile)
                {
                    DataManager.Instance.GlobalSettings.LastProfile = FilePaths.Profiles.NONE;
                    DataManager.Instance.GlobalSettings.Save();

                    m_quickstartButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
                    m_quickstartButton.GetComponent<UnityEngine.UI.Button>().enabled = false;
                    m_quickstartButton.GetComponent<ButtonHandler>().HighlightButton = false;
                    m_quickstartButton.GetComponent<ButtonHandler>().enabled = false;

                    UnityEngine.UI.Navigation navigationPlay = m_playMenuButton.navigation;
                    navigationPlay.selectOnRight = m_quitButton;
                    m_playMenuButton.navigation = navigationPlay;

                    UnityEngine.UI.Navigation navigationQuit = m_quitButton.navigation;
                    navigationQuit.selectOnUp = m_playMenuButton;
                    m_quitButton.navigation = navigationQuit;

                    m_quickstartAvailable.SetActive(true);
                }

                // After the dialog's closing animation has finished, focus moves to the play
                // menu's back button, because the delete button of an empty slot is disabled.
                UtilityFunctions.WaitUntil(() => x.GetCurrentAnimatorStateInfo(0).IsName(y) && (x.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1), () => { UIManager.Instance.SelectElement(m_backButtonPlayMenu.gameObject, false); }, this, 0f, false, x == null);
            };
            // On cancel, focus returns to the delete button of the same slot, once the dialog
            // animation has finished.
            panel.OnRevertAction = (x, y) =>
            {
                switch ((FilePaths.Profiles)profile)
                {
                    case FilePaths.Profiles.PROFILE_ONE:
                        UtilityFunctions.WaitUntil(() => x.GetCurrentAnimatorStateInfo(0).IsName(y) && (x.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1), () => { UIManager.Instance.SelectElement(m_deleteProfileOne.gameObject, false); }, this, 0f, false, x == null);
                        break;
                    case FilePaths.Profiles.PROFILE_TWO:
                        UtilityFunctions.WaitUntil(() => x.GetCurrentAnimatorStateInfo(0).IsName(y) && (x.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1), () => { UIManager.Instance.SelectElement(m_deleteProfileTwo.gameObject, false); }, this, 0f, false, x == null);
                        break;
                    case FilePaths.Profiles.PROFILE_THREE:
                        UtilityFunctions.WaitUntil(() => x.GetCurrentAnimatorStateInfo(0).IsName(y) && (x.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1), () => { UIManager.Instance.SelectElement(m_deleteProfileThree.gameObject, false); }, this, 0f, false, x == null);
                        break;
                }
            };
        }

        /// <summary>
        /// true links the back button up and right to slot one (its delete button if the slot has
        /// files, otherwise its slot button); false links it to the start button.
        /// </summary>
        public void SetBackButtonPlayMenuTo(bool selection)
        {
            if (selection == true)
            {
                UnityEngine.UI.Navigation navigation = m_backButtonPlayMenu.navigation;

                if (ProfileExists(FilePaths.Profiles.PROFILE_ONE))
                {
                    navigation.selectOnRight = m_deleteProfileOne;
                    navigation.selectOnUp = m_deleteProfileOne;
                    m_backButtonPlayMenu.navigation = navigation;
                }
                else
                {
                    navigation.selectOnRight = m_profileOneButton;
                    navigation.selectOnUp = m_profileOneButton;
                    m_backButtonPlayMenu.navigation = navigation;
                }
            }
            else
            {
                UnityEngine.UI.Navigation navigation = m_backButtonPlayMenu.navigation;
                navigation.selectOnRight = m_startButton;
                navigation.selectOnUp = m_startButton;
                m_backButtonPlayMenu.navigation = navigation;
            }
        }

        /// <summary>
        /// Quickstart is disabled when there is no last profile, or when the last profile has files
        /// but its game data is still marked as first run; otherwise it is enabled and placed
        /// between Play and Quit in the navigation.
        /// </summary>
        public void ReCheckQuickstartEnable()
        {
            if (DataManager.Instance.GlobalSettings.LastProfile == FilePaths.Profiles.NONE || (ProfileExists(DataManager.Instance.GlobalSettings.LastProfile) && DataManager.Instance.GameData.FirstRun == true))
            {
                m_quickstartButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
                m_quickstartButton.GetComponent<UnityEngine.UI.Button>().enabled = false;
                m_quickstartButton.GetComponent<ButtonHandler>().HighlightButton = false;
                m_quickstartButton.GetComponent<ButtonHandler>().enabled = false;

                UnityEngine.UI.Navigation navigationPlay = m_playMenuButton.navigation;
                navigationPlay.selectOnRight = m_quitButton;
                m_playMenuButton.navigation = navigationPlay;

                UnityEngine.UI.Navigation navigationQuit = m_quitButton.navigation;
                navigationQuit.selectOnUp = m_playMenuButton;
                m_quitButton.navigation = navigationQuit;

                m_quickstartAvailable.SetActive(true);
            }
            else
            {
                // Enabling restores the Button and ButtonHandler flags and routes Play right and
                // Quit up to the quickstart button.
                m_quickstartButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
                m_quickstartButton.GetComponent<UnityEngine.UI.Button>().enabled = true;
                m_quickstartButton.GetComponent<ButtonHandler>().HighlightButton = true;
                m_quickstartButton.GetComponent<ButtonHandler>().enabled = true;

                UnityEngine.UI.Navigation navigationPlay = m_playMenuButton.navigation;
                navigationPlay.selectOnRight = m_quickstartButton.GetComponent<UnityEngine.UI.Button>();
                m_playMenuButton.navigation = navigationPlay;

                UnityEngine.UI.Navigation navigationQuit = m_quitButton.navigation;
                navigationQuit.selectOnUp = m_quickstartButton.GetComponent<UnityEngine.UI.Button>();
                m_quitButton.navigation = navigationQuit;

                m_quickstartAvailable.SetActive(false);
            }
        }

        /// <summary>
        /// Rebuilds one slot's label, delete-button sprites and navigation. Because the delete
        /// buttons form a left-right chain that skips empty slots, each case also re-points its
        /// neighbours' links, based on which other slots currently have files.
        /// </summary>
        private void SetProfileGraphics(FilePaths.Profiles profile)
        {
            // The three localized labels are looked up by key for the current text language on
            // every call, so a language change only needs this method to run again.
            GlobalSettings.LocalizedTexts localRuns;
            DataManager.Instance.GlobalSettings.UILocaDictionary.TryGetValue("main_runs", out localRuns);
            string runsText = localRuns.GetText(DataManager.Instance.GlobalSettings.TextLanguage);

            GlobalSettings.LocalizedTexts localTime;
            DataManager.Instance.GlobalSettings.UILocaDictionary.TryGetValue("main_playtime", out localTime);
            string timeText = localTime.GetText(DataManager.Instance.GlobalSettings.TextLanguage);

            GlobalSettings.LocalizedTexts localEmpty;
            DataManager.Instance.GlobalSettings.UILocaDictionary.TryGetValue("main_emptyslot", out localEmpty);
            string emptyText = localEmpty.GetText(DataManager.Instance.GlobalSettings.TextLanguage);

            // NONE and any other value fall to default and change nothing.
            switch (profile)
            {
                case FilePaths.Profiles.PROFILE_ONE:
                    // A filled slot shows its run count and play time from index 0 of the
                    // GlobalSettings arrays, enables its delete button and links it into the
                    // chain.
                    if (ProfileExists(FilePaths.Profiles.PROFILE_ONE))
                    {
                        m_profileOneText.text = $"{runsText}: {DataManager.Instance.GlobalSettings.RunCounter[0]}\n{timeText}: {UtilityFunctions.FormatTimeToHours(DataManager.Instance.GlobalSettings.PlayTime[0])}";
                        m_deleteProfileOne.image.sprite = m_deleteActiveSprite;
                        SpriteState spriteStateOne = m_deleteProfileOne.spriteState;
                        spriteStateOne.pressedSprite = m_deleteActiveSelectedSprite;
                        spriteStateOne.selectedSprite = m_deleteActiveSelectedSprite;
                        spriteStateOne.highlightedSprite = m_deleteActiveSelectedSprite;
                        spriteStateOne.disabledSprite = m_deleteActiveSprite;
                        m_deleteProfileOne.spriteState = spriteStateOne;
                        m_deleteProfileOne.enabled = true;
                        m_deleteProfileOne.GetComponent<ButtonHandler>().enabled = true;

                        UnityEngine.UI.Navigation navigationDeleOne = m_deleteProfileOne.navigation;
                        // Right from delete one goes to the nearest filled slot after it: two if
                        // it exists, else three, else nowhere. For example, with slots one and
                        // three filled it goes straight to three.
                        navigationDeleOne.selectOnRight = (ProfileExists(FilePaths.Profiles.PROFILE_TWO)) ? m_deleteProfileTwo : (ProfileExists(FilePaths.Profiles.PROFILE_THREE)) ? m_deleteProfileThree : null;
                        m_deleteProfileOne.navigation = navigationDeleOne;

                        UnityEngine.UI.Navigation navigationButtOne = m_profileOneButton.navigation;
                        navigationButtOne.selectOnDown = m_deleteProfileOne;
                        m_profileOneButton.navigation = navigationButtOne;

                        UnityEngine.UI.Navigation navigationBackPlayMenuOne = m_backButtonPlayMenu.navigation;
                        navigationBackPlayMenuOne.selectOnRight = m_deleteProfileOne;
                        navigationBackPlayMenuOne.selectOnUp = m_deleteProfileOne;
                        m_backButtonPlayMenu.navigation = navigationBackPlayMenuOne;
                    }
                    else
                    {
                        // An empty slot one disables its delete button, so the back button links
                        // to the slot button instead, and the first filled delete button to the
                        // right gets the back button as its left neighbour.
                        m_profileOneText.text = emptyText ?? "";
                        m_deleteProfileOne.image.sprite = m_deleteDisabledSprite;
                        m_deleteProfileOne.enabled = false;
                        m_deleteProfileOne.GetComponent<ButtonHandler>().enabled = false;

                        UnityEngine.UI.Navigation navigationButtOne = m_profileOneButton.navigation;
                        navigationButtOne.selectOnDown = null;
                        m_profileOneButton.navigation = navigationButtOne;

                        UnityEngine.UI.Navigation navigationBackPlayMenuOne = m_backButtonPlayMenu.navigation;
                        navigationBackPlayMenuOne.selectOnRight = m_profileOneButton;
                        navigationBackPlayMenuOne.selectOnUp = m_profileOneButton;
                        m_backButtonPlayMenu.navigation = navigationBackPlayMenuOne;

                        if (ProfileExists(FilePaths.Profiles.PROFILE_TWO))
                        {
                            UnityEngine.UI.Navigation navigationDeleTwo = m_deleteProfileTwo.navigation;
                            navigationDeleTwo.selectOnLeft = m_backButtonPlayMenu;
                            m_deleteProfileTwo.navigation = navigationDeleTwo;
                        }
                        else if (ProfileExists(FilePaths.Profiles.PROFILE_THREE))
                        {
                            UnityEngine.UI.Navigation navigationDeleThree = m_deleteProfileThree.navigation;
                            navigationDeleThree.selectOnLeft = m_backButtonPlayMenu;
                            m_deleteProfileThree.navigation = navigationDeleThree;
                        }
                    }
                    break;
                case FilePaths.Profiles.PROFILE_TWO:
                    if (ProfileExists(FilePaths.Profiles.PROFILE_TWO))
                    {
                        m_profileTwoText.text = $"{runsText}: {DataManager.Instance.GlobalSettings.RunCounter[1]}\n{timeText}: {UtilityFunctions.FormatTimeToHours(DataManager.Instance.GlobalSettings.PlayTime[1])}";
                        m_deleteProfileTwo.image.sprite = m_deleteActiveSprite;
                        SpriteState spriteState1 = m_deleteProfileTwo.spriteState;
                        spriteState1.pressedSprite = m_deleteActiveSelectedSprite;
                        spriteState1.selectedSprite = m_deleteActiveSelectedSprite;
                        spriteState1.highlightedSprite = m_deleteActiveSelectedSprite;
                        spriteState1.disabledSprite = m_deleteActiveSprite;
                        m_deleteProfileTwo.spriteState = spriteState1;
                        m_deleteProfileTwo.enabled = true;
                        m_deleteProfileTwo.GetComponent<ButtonHandler>().enabled = true;

                        UnityEngine.UI.Navigation navigationDeleTwo = m_deleteProfileTwo.navigation;
                        // Delete two links right to three when three is filled and left to one, or
                        // to the back button when slot one is empty.
                        navigationDeleTwo.selectOnRight = (ProfileExists(FilePaths.Profiles.PROFILE_THREE)) ? m_deleteProfileThree : null;
                        navigationDeleTwo.selectOnLeft = (ProfileExists(FilePaths.Profiles.PROFILE_ONE)) ? m_deleteProfileOne : m_backButtonPlayMenu;
                        m_deleteProfileTwo.navigation = navigationDeleTwo;

                        UnityEngine.UI.Navigation navigationButtTwo = m_profileTwoButton.navigation;
                        navigationButtTwo.selectOnDown = m_deleteProfileTwo;
                        m_profileTwoButton.navigation = navigationButtTwo;
                    }
                    else
                    {
                        m_profileTwoText.text = emptyText ?? "";
                        m_deleteProfileTwo.image.sprite = m_deleteDisabledSprite;
                        m_deleteProfileTwo.enabled = false;
                        m_deleteProfileTwo.GetComponent<ButtonHandler>().enabled = false;

                        UnityEngine.UI.Navigation navigationButtTwo = m_profileTwoButton.navigation;
                        navigationButtTwo.selectOnDown = null;
                        m_profileTwoButton.navigation = navigationButtTwo;

                        // With slot two empty, delete one now jumps right to three (or nowhere),
                        // and delete three jumps left to one, or to the back button when slot one
                        // is also empty.
                        if (ProfileExists(FilePaths.Profiles.PROFILE_ONE))
                        {
                            UnityEngine.UI.Navigation navigationDeleOne = m_deleteProfileOne.navigation;
                            navigationDeleOne.selectOnRight = (ProfileExists(FilePaths.Profiles.PROFILE_THREE)) ? m_deleteProfileThree : null;
                            m_deleteProfileOne.navigation = navigationDeleOne;
                        }

                        if (ProfileExists(FilePaths.Profiles.PROFILE_THREE))
                        {
                            UnityEngine.UI.Navigation navigationDeleThree = m_deleteProfileThree.navigation;
                            navigationDeleThree.selectOnLeft = (ProfileExists(FilePaths.Profiles.PROFILE_ONE)) ? m_deleteProfileOne : m_backButtonPlayMenu;
                            m_deleteProfileThree.navigation = navigationDeleThree;
                        }
                    }
                    break;
                case FilePaths.Profiles.PROFILE_THREE:
                    if (ProfileExists(FilePaths.Profiles.PROFILE_THREE))
                    {
                        m_profileThreeText.text = $"{runsText}: {DataManager.Instance.GlobalSettings.RunCounter[2]}\n{timeText}: {UtilityFunctions.FormatTimeToHours(DataManager.Instance.GlobalSettings.PlayTime[2])}";
                        m_deleteProfileThree.image.sprite = m_deleteActiveSprite;
                        SpriteState spriteStateTwo = m_deleteProfileThree.spriteState;
                        spriteStateTwo.pressedSprite = m_deleteActiveSelectedSprite;
                        spriteStateTwo.selectedSprite = m_deleteActiveSelectedSprite;
                        spriteStateTwo.highlightedSprite = m_deleteActiveSelectedSprite;
                        spriteStateTwo.disabledSprite = m_deleteActiveSprite;
                        m_deleteProfileThree.spriteState = spriteStateTwo;
                        m_deleteProfileThree.enabled = true;
                        m_deleteProfileThree.GetComponent<ButtonHandler>().enabled = true;

                        UnityEngine.UI.Navigation navigationDeleThree = m_deleteProfileThree.navigation;
                        // Left from delete three goes to two, else one, else nowhere; unlike
                        // delete two it never links to the back button.
                        navigationDeleThree.selectOnLeft = (ProfileExists(FilePaths.Profiles.PROFILE_TWO)) ? m_deleteProfileTwo : (ProfileExists(FilePaths.Profiles.PROFILE_ONE)) ? m_deleteProfileOne : null;
                        m_deleteProfileThree.navigation = navigationDeleThree;

                        UnityEngine.UI.Navigation navigationButtThree = m_profileThreeButton.navigation;
                        navigationButtThree.selectOnDown = m_deleteProfileThree;
                        m_profileThreeButton.navigation = navigationButtThree;
                    }
                    else
                    {
                        m_profileThreeText.text = emptyText ?? "";
                        m_deleteProfileThree.image.sprite = m_deleteDisabledSprite;
                        m_deleteProfileThree.enabled = false;
                        m_deleteProfileThree.GetComponent<ButtonHandler>().enabled = false;

                        UnityEngine.UI.Navigation navigationButtThree = m_profileThreeButton.navigation;
                        navigationButtThree.selectOnDown = null;
                        m_profileThreeButton.navigation = navigationButtThree;

                        // With slot three empty, the last filled delete button to its left ends
                        // the chain with no right neighbour.
                        if (ProfileExists(FilePaths.Profiles.PROFILE_TWO))
                        {
                            UnityEngine.UI.Navigation navigationDeleTwo = m_deleteProfileTwo.navigation;
                            navigationDeleTwo.selectOnRight = null;
                            m_deleteProfileTwo.navigation = navigationDeleTwo;
                        }
                        else if (ProfileExists(FilePaths.Profiles.PROFILE_ONE))
                        {
                            UnityEngine.UI.Navigation navigationDeleOne = m_deleteProfileOne.navigation;
                            navigationDeleOne.selectOnRight = null;
                            m_deleteProfileOne.navigation = navigationDeleOne;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A slot counts as existing only if its folder exists and contains at least one file
        /// directly inside it; a folder with only subfolders counts as empty.
        /// </summary>
        private bool ProfileExists(FilePaths.Profiles profile)
        {
            return (Directory.Exists(FilePaths.ProfileFolderPath + profile.ToString()) && Directory.GetFiles(FilePaths.ProfileFolderPath + profile.ToString()).Length != 0);
        }

        /// <summary>
        /// Shows or hides the frame canvas immediately. The stored Frame flag ends up equal to
        /// enable on every path, but this method never calls Save.
        /// </summary>
        private void FrameToggle(bool enable)
        {
            UIManager.Instance.FrameCanvas.SetActive(enable);

            if (GameManager.Instance)
            {
                DataManager.Instance.GlobalSettings.Frame = enable;
            }

            if (DataManager.Instance.GlobalSettings.Frame == enable)
            {
                return;
            }

            DataManager.Instance.GlobalSettings.Frame = enable;
        }
        #endregion
        #region Audio&Graphic
        /// <summary>
        /// Mute works by pushing the master group to -80 dB. The level in force before muting is
        /// kept in muteVolume, so turning mute off restores it instead of the slider value.
        /// </summary>
        public void MuteToggle(bool on)
        {
            if (on)
            {
                // The current level is captured before it is overwritten; muting twice in a row
                // would capture -80 dB.
                m_audioMixer.GetFloat("MasterVolume", out muteVolume);
                m_audioMixer.SetFloat("MasterVolume", -80f);
            }

            else
            {
                m_audioMixer.SetFloat("MasterVolume", muteVolume);
            }
            DataManager.Instance.AudioSettings.SoundMuted = on;
            DataManager.Instance.AudioSettings.Save();
        }

        /// <summary>
        /// volume is a 0 to 10 step, converted to decibels, shown rounded up and saved.
        /// </summary>
        public void AdjustMainVolume(float volume)
        {
            // Clearing the toggle runs MuteToggle(false) through its listener, which restores
            // muteVolume first; the SetFloat below then overrides that with the new level.
            if (m_muteToggle.isOn == true)
                m_muteToggle.isOn = false;


            // CalculateDbValue maps, for example, step 7 to -6 dB.
            m_audioMixer.SetFloat("MasterVolume", CalculateDbValue(volume));
            m_masterVolume.text = $"{Mathf.Ceil(volume)}";

            DataManager.Instance.AudioSettings.MainVolume = volume;
            DataManager.Instance.AudioSettings.Save();
        }

        /// <summary>
        /// Same step-to-decibel mapping as the master slider, but it does not touch the mute
        /// toggle.
        /// </summary>
        public void AdjustMusicVolume(float volume)
        {
            m_audioMixer.SetFloat("MusicVolume", CalculateDbValue(volume));
            m_musicVolume.text = $"{Mathf.Ceil(volume)}";

            DataManager.Instance.AudioSettings.MusicVolume = volume;
            DataManager.Instance.AudioSettings.Save();
        }

        /// <summary>
        /// The one-parameter overload used by the slider listener; it always plays the foley
        /// preview through the sound-design group.
        /// </summary>
        public void AdjustSounddesignVolume(float volume)
        {
            m_audioMixer.SetFloat("SounddesignVolume", CalculateDbValue(volume));
            m_sfxVolume.text = $"{Mathf.Ceil(volume)}";

            DataManager.Instance.AudioSettings.SounddesignVolume = volume;
            DataManager.Instance.AudioSettings.Save();

            PlayTestSound(m_foleyTest, 1f, m_sounddesignGroup);
        }

        /// <summary>
        /// Used by LoadData with playSound false, so restoring settings at startup plays no
        /// preview.
        /// </summary>
        public void AdjustSounddesignVolume(float volume, bool playSound = true)
        {
            m_audioMixer.SetFloat("SounddesignVolume", CalculateDbValue(volume));
            m_sfxVolume.text = $"{Mathf.Ceil(volume)}";

            DataManager.Instance.AudioSettings.SounddesignVolume = volume;
            DataManager.Instance.AudioSettings.Save();

            if (playSound == true)
                PlayTestSound(m_foleyTest, 1f, m_sounddesignGroup);
        }

        /// <summary>
        /// Slider overload: applies the step, saves, and previews the dialogue clip through the
        /// dialogue group.
        /// </summary>
        public void AdjustDialogueVolume(float volume)
        {
            m_audioMixer.SetFloat("DialogueVolume", CalculateDbValue(volume));
            m_dialogueVolume.text = $"{Mathf.Ceil(volume)}";

            DataManager.Instance.AudioSettings.DialogueVolume = volume;
            DataManager.Instance.AudioSettings.Save();

            PlayTestSound(m_dialogueTest, 1f, m_dialougeGroup);
        }

        /// <summary>
        /// Silent variant for restoring stored values; the shared test source is left alone when
        /// playSound is false.
        /// </summary>
        public void AdjustDialogueVolume(float volume, bool playSound = true)
        {
            m_audioMixer.SetFloat("DialogueVolume", CalculateDbValue(volume));
            m_dialogueVolume.text = $"{Mathf.Ceil(volume)}";

            DataManager.Instance.AudioSettings.DialogueVolume = volume;
            DataManager.Instance.AudioSettings.Save();

            if (playSound == true)
                PlayTestSound(m_dialogueTest, 1f, m_dialougeGroup);
        }

        /// <summary>
        /// lensSize is a display step from 1 to 4, or a raw zoom value that passes through
        /// CalculateZoomValue unchanged. It is applied to the camera, shown as a step and saved as
        /// the camera value.
        /// </summary>
        public void AdjustLensSize(float lensSize)
        {
            // In build index 1 nothing is applied or saved, including the LoadData calls made
            // during Initialize.
            if (SceneManager.GetActiveScene().buildIndex == 1)
            {
                return;
            }

            // Step 2 becomes 0.9; an unmatched value such as 7 stays 7.
            lensSize = CalculateZoomValue(lensSize);

            // Without GameManager there is no current room, so the regular camera size is
            // reapplied with the new zoom.
            if (GameManager.Instance == null)
            {
                CameraManager.Instance.SetZoomValue(lensSize);
                CameraManager.Instance.SetCamSize(CameraManager.Instance.RegularCamSize);
                m_lensSize.text = $"{CalculateZoomDisplayValue(lensSize)}";

                DataManager.Instance.CameraSettings.ZoomLevel = lensSize;
                DataManager.Instance.CameraSettings.Save();
                return;
            }

            CameraManager.Instance.SetZoomValue(lensSize);
            // In a running game the room type picks the camera size first, then a room override
            // unless it is the sentinel -1, and otherwise the regular size. Reapplying the size is
            // what makes the new zoom take effect.
            if (GameManager.Instance.CurrentRoom.RoomType == RoomType.LabHUB)
            {
                CameraManager.Instance.SetCamSize(CameraManager.Instance.LabCamSize);
            }
            else if (GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony)
            {
                CameraManager.Instance.SetCamSize(CameraManager.Instance.BalconyCamSize);
            }
            else if (GameManager.Instance.CurrentRoom.RoomType == RoomType.TowerExit)
            {
                CameraManager.Instance.SetCamSize(CameraManager.Instance.ExitCamSize);
            }
            else if (GameManager.Instance.CurrentRoom.OverrideCamSize != -1f)
            {
                CameraManager.Instance.SetCamSize(GameManager.Instance.CurrentRoom.OverrideCamSize);
            }
            else
            {
                CameraManager.Instance.SetCamSize(CameraManager.Instance.RegularCamSize);
            }

            m_lensSize.text = $"{CalculateZoomDisplayValue(lensSize)}";

            DataManager.Instance.CameraSettings.ZoomLevel = lensSize;
            DataManager.Instance.CameraSettings.Save();
        }

        /// <summary>
        /// brightness is the slider step. Every volume profile gets its post-exposure override and
        /// the alpha of its shadows vector scaled by that step; both components must exist in each
        /// profile.
        /// </summary>
        public void AdjustBrightness(float brightness)
        {
            m_brightness.text = $"{brightness}";

            // Writes into the VolumeProfile assets themselves, so all profiles in the list stay at
            // the same brightness.
            for (int i = 0; i < m_volumeProfile.Count; i++)
            {
                m_volumeProfile[i].TryGet(out m_colorAdjustments);
                m_volumeProfile[i].TryGet(out m_shadowsMidtonesHighlights);
                m_colorAdjustments.postExposure.overrideState = true;
                m_shadowsMidtonesHighlights.shadows.overrideState = true;

                // For example, step 2 gives 2 * m_exposureValue; step 1 gives exactly
                // m_exposureValue, which is replaced by 0, so steps 0 and 1 both set no added
                // exposure.
                float brightnessValue = brightness * m_exposureValue;
                if (brightnessValue == m_exposureValue)
                {
                    brightnessValue = 0f;
                }
                m_colorAdjustments.postExposure.SetValue(new FloatParameter(brightnessValue));

                // The shadows alpha follows the same rule with m_shadowValue: step 1 is replaced
                // by 0, and other steps use step times m_shadowValue.
                float brightnessDarkValue = brightness * m_shadowValue;

                if (brightnessDarkValue == m_shadowValue)
                {
                    brightnessDarkValue = 0f;
                }
                else
                {
                    brightnessDarkValue = brightness * m_shadowValue;
                }
                // Only the alpha changes; RGB stays 1, 1, 1.
                m_shadowsMidtonesHighlights.shadows.SetValue(new Vector4Parameter(new Vector4(1f, 1f, 1f, brightnessDarkValue)));
            }
        }

        /// <summary>
        /// The slider step is multiplied by 0.2 for the camera and for storage; for example step 3
        /// stores 0.6, and CalculateScreenShakeDisplayValue turns 0.6 back into 3.
        /// </summary>
        public void AdjustScreenShakeIntensity(float screenShakeIntensity)
        {
            // The label is taken from the slider itself rather than from the argument.
            CameraManager.Instance.CameraShakeIntensity = CalculateScreenShakeValue(screenShakeIntensity);
            m_screenShakeIntensity.text = $"{m_screenShakeIntensitySlider.value}";

            DataManager.Instance.CameraSettings.ScreenShakeIntensity = CalculateScreenShakeValue(screenShakeIntensity);
            DataManager.Instance.CameraSettings.Save();
        }

        /// <summary>
        /// Changes the window mode only when it differs from what is requested, and saves only when
        /// the stored flag changes.
        /// </summary>
        public void ToggleWindowed(bool isOn)
        {
            // isOn means windowed; turning windowed off uses FullScreenWindow rather than
            // exclusive fullscreen.
            if (Screen.fullScreen == true && isOn == true)
            {
                Screen.fullScreenMode = FullScreenMode.Windowed;
            }
            else if (Screen.fullScreen == false && isOn == false)
            {
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            }

            if (DataManager.Instance.CameraSettings.Windowed == isOn)
            {
                return;
            }

            DataManager.Instance.CameraSettings.Windowed = isOn;
            DataManager.Instance.CameraSettings.Save();
        }

        /// <summary>
        /// Stores the flag only when it changed, refreshes the label in the current language and,
        /// outside build index 1, updates the player model.
        /// </summary>
        public void ToggleUnderpants(bool isOn)
        {
            if (DataManager.Instance.GlobalSettings.Underpants != isOn)
            {
                DataManager.Instance.GlobalSettings.Underpants = isOn;
                DataManager.Instance.GlobalSettings.Save();
            }
            SetButtOnText(isOn, DataManager.Instance.GlobalSettings.TextLanguage);

            // Outside build index 1 this expects GameManager.Instance and its Player to exist.
            if (SceneManager.GetActiveScene().buildIndex != 1)
            {
                if (GameManager.Instance.Player.Components.Underpants != null)
                {
                    // The underpants object is only shown or hidden while the player wears the
                    // nude armor item; with other armor it is left untouched.
                    if (GameManager.Instance.Player.Stats.ArmorItem == GameManager.Instance.Player.Stats.NudeArmorItem)
                    {
                        GameManager.Instance.Player.Components.Underpants.SetActive(isOn);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the on or off label by key for the given language; the language handler passes the
        /// new locale before it is stored.
        /// </summary>
        private void SetButtOnText(bool isOn, LocaDatabase.Locale lang)
        {
            GlobalSettings.LocalizedTexts localOn;
            DataManager.Instance.GlobalSettings.UILocaDictionary.TryGetValue("main_buttonswitch", out localOn);
            string textOn = localOn.GetText(lang);

            GlobalSettings.LocalizedTexts localOff;
            DataManager.Instance.GlobalSettings.UILocaDictionary.TryGetValue("main_buttoffswitch", out localOff);
            string textOff = localOff.GetText(lang);

            m_nudeText.text = isOn ? textOn : textOff;
        }

        /// <summary>
        /// Converts a slider step to camera intensity by multiplying by 0.2; the inverse below
        /// multiplies by 5.
        /// </summary>
        private float CalculateScreenShakeValue(float value)
        {
            value *= 0.2f;
            return value;
        }

        private float CalculateScreenShakeDisplayValue(float value)
        {
            value *= 5f;
            return value;
        }


        /// <summary>
        /// Maps display steps 1 to 4 to camera zoom values 1, 0.9, 0.8 and 0.7, each step 0.1
        /// lower. Any other value is returned as it is, which lets the platform defaults of 7
        /// through.
        /// </summary>
        private float CalculateZoomValue(float value)
        {
            switch (value)
            {
                case 1f:
                    value = 1f;
                    break;
                case 2f:
                    value = 0.9f;
                    break;
                case 3f:
                    value = 0.8f;
                    break;
                case 4f:
                    value = 0.7f;
                    break;
            }
            return value;
        }

        /// <summary>
        /// Inverse of CalculateZoomValue. The float cases compare exactly, so only 1, 0.9, 0.8 or
        /// 0.7 stored as those same float literals map back; anything else is returned unchanged.
        /// </summary>
        private float CalculateZoomDisplayValue(float value)
        {
            switch (value)
            {
                case 1f:
                    value = 1f;
                    break;
                case 0.9f:
                    value = 2f;
                    break;
                case 0.8f:
                    value = 3f;
                    break;
                case 0.7f:
                    value = 4f;
                    break;
            }
            return value;
        }

        /// <summary>
        /// Turns a mixer level in decibels into a 0 to 10 step using the same thresholds that
        /// CalculateDbValue produces, so each step's level maps back to that step. For example,
        /// -1.5 dB is not below -1.5, so it lands in step 9, and anything at or above 0 dB is step
        /// 10.
        /// </summary>
        private int CalculateLoudnessValue(float value)
        {
            if (value < -48f) // 0
            {
                value = 0;
            }
            else if (value < -36f) // 1
            {
                value = 1;
            }
            else if (value < -24f) // 2
            {
                value = 2;
            }
            else if (value < -18f) // 3
            {
                value = 3;
            }
            else if (value < -12f) // 4
            {
                value = 4;
            }
            else if (value < -9f) // 5
            {
                value = 5;
            }
            else if (value < -6f) // 6
            {
                value = 6;
            }
            else if (value < -3f) // 7
            {
                value = 7;
            }
            else if (value < -1.5f) // 8
            {
                value = 8;
            }
            else if (value < 0f) // 9
            {
                value = 9;
            }
            else // 10
            {
                value = 10;
            }

            return (int)value;
        }

        /// <summary>
        /// Maps a 0 to 10 step to decibels, with -80 dB for silence at step 0. A fractional value
        /// matches no case and is passed to the mixer as if it were already decibels.
        /// </summary>
        private float CalculateDbValue(float value)
        {
            switch (value)
            {
                case 0:
                    value = -80f;
                    break;
                case 1:
                    value = -48f;
                    break;
                case 2:
                    value = -36f;
                    break;
                case 3:
                    value = -24f;
                    break;
                case 4:
                    value = -18f;
                    break;
                case 5:
                    value = -12f;
                    break;
                case 6:
                    value = -9f;
                    break;
                case 7:
                    value = -6f;
                    break;
                case 8:
                    value = -3f;
                    break;
                case 9:
                    value = -1.5f;
                    break;
                case 10:
                    value = 0f;
                    break;
            }

            return value;
        }

        /// <summary>
        /// Plays a short preview through the chosen mixer group so the new group level can be
        /// heard; any preview already playing is stopped first.
        /// </summary>
        private void PlayTestSound(AudioClip clip, float volume, AudioMixerGroup group)
        {
            DebugX.Log("play test sound");
            if (m_testSource.isPlaying == true)
            {
                m_testSource.Stop();
            }
            m_testSource.outputAudioMixerGroup = group;

            // volume is treated as decibels and converted to linear gain; the value 1 passed by
            // the callers gives about 1.122.
            volume = Mathf.Pow(10, volume / 20);

            m_testSource.clip = clip;
            m_testSource.volume = volume;
            m_testSource.Play();
        }
        #endregion
        #region Subtitles
        private void SetSubtitleLanguage(LocaDatabase.Locale language)
        {
            if (GameManager.Instance)
            {
                GameManager.Instance.LocaDatabase.TextLanguage = language;
                DataManager.Instance.GlobalSettings.TextLanguage = language;
            }

            if (DataManager.Instance.GlobalSettings.TextLanguage == language)
            {
                return;
            }

            DataManager.Instance.GlobalSettings.TextLanguage = language;
            DataManager.Instance.GlobalSettings.Save();
        }

        /// <summary>
        /// With GameManager present, the loca database and the stored flag are updated first, so
        /// the equality check below returns and nothing is saved. Without it, the flag is stored
        /// and saved only when it changed.
        /// </summary>
        private void EnableSubtitles(bool enable)
        {
            if (GameManager.Instance)
            {
                GameManager.Instance.LocaDatabase.Subtitles = enable;
                DataManager.Instance.GlobalSettings.Subtitles = enable;
            }

            if (DataManager.Instance.GlobalSettings.Subtitles == enable)
            {
                return;
            }

            DataManager.Instance.GlobalSettings.Subtitles = enable;
            DataManager.Instance.GlobalSettings.Save();
        }
        #endregion
        #region Transition

        /// <summary>
        /// Chooses the animator's "transition" integer from the saved start scene. Master gives 2
        /// with the intro and 0 without it. Village gives 1, 2 or 3 for the None, Tavern or Cave
        /// end screen. Any other start scene gives 0.
        /// </summary>
        public void SetTransitionIndex()
        {
            int index = 0;

            // The inner switch has no default, so an unlisted end screen leaves index at 0.
            switch (DataManager.Instance.GameData.StartScene)
            {
                case GameData.SceneName.Master:
                    if (m_playIntro == true)
                    {
                        index = 2;
                    }
                    else
                    {
                        index = 0;
                    }
                    break;
                case GameData.SceneName.Village:
                    switch (DataManager.Instance.VillageData.EndScreen)
                    {
                        case VillageManager.EndScreenType.None:
                            index = 1;
                            break;
                        case VillageManager.EndScreenType.Tavern:
                            index = 2;
                            break;
                        case VillageManager.EndScreenType.Cave:
                            index = 3;
                            break;
                    }
                    break;
            }
            // Requires an Animator on this same GameObject.
            GetComponent<Animator>().SetInteger("transition", index);
        }

        /// <summary>
        /// Requires SceneFadeManager.Instance, which LoadMainMenu checks before starting this.
        /// </summary>
        private IEnumerator LoadMainMenuFade()
        {
            // The time scale is reset first because a paused game would stop the scaled
            // WaitForSeconds from ever finishing.
            Time.timeScale = 1f;
            SceneFadeManager.Instance.FadeOut(m_fadeDuration);
            yield return m_fadeWait;

            SceneLoader.LoadMainMenuScene();
        }

        /// <summary>
        /// Fades out, marks the UI as being in a scene fade and then loads a scene chosen by the
        /// current scene and saved data.
        /// </summary>
        private IEnumerator LoadNewGameFade()
        {
            Time.timeScale = 1f;
            // Outside build index 1 the menu panels are closed before the fade starts.
            if (SceneManager.GetActiveScene().buildIndex != 1)
            {
                UIManager.Instance.DeactivateMenuPanels();
            }
            if (SceneFadeManager.Instance != null)
            {
                SceneFadeManager.Instance.FadeOut(m_fadeDuration);
            }

            // The fade is optional here; without a SceneFadeManager the wait still runs, so scene
            // loading is always delayed by the same amount.
            yield return m_fadeWait;
            UIManager.Instance.InSceneFade = true;

            GameData.SceneName startScene = DataManager.Instance.GameData.StartScene;

            // From the main menu the saved start scene decides: the village if it is Village,
            // otherwise the tavern intro or the master scene, depending on m_playIntro.
            if (SceneManager.GetActiveScene().name == "MainMenu")
            {
                if (startScene == GameData.SceneName.Village)
                {
                    SceneLoader.LoadVillageRegular();
                }
                else if (m_playIntro == true)
                {
                    SceneLoader.LoadTavernIntro();
                }
                else
                {
                    SceneLoader.LoadMasterScene();
                }
            }
            else if (SceneManager.GetActiveScene().buildIndex == 3)
            {
                // From build index 3 the tutorial scene loads; every other scene goes to the
                // master scene.
                SceneLoader.LoadTutorialScene();
            }
            else
            {
                SceneLoader.LoadMasterScene();
            }
        }

        /// <summary>
        /// Stores the intro choice and recomputes the transition index at once, so the menu
        /// animation matches the scene that LoadNewGameFade will pick.
        /// </summary>
        public void PlayIntro(bool play)
        {
            m_playIntro = play;
            SetTransitionIndex();
        }

        /// <summary>
        /// Resets the time scale, fades out if a fade manager exists, waits the cached fade time
        /// and then loads the tutorial.
        /// </summary>
        private IEnumerator LoadTutorialFade()
        {
            Time.timeScale = 1f;
            if (SceneFadeManager.Instance != null)
            {
                SceneFadeManager.Instance.FadeOut(m_fadeDuration);
            }

            yield return m_fadeWait;



            SceneLoader.LoadTutorialScene();
        }
        #endregion
        #region FX

        /// <summary>
        /// These four methods play named states on the particle animator; each state name must
        /// exist in that animator's controller.
        /// </summary>
        public void PlayFXSettingsAnimation()
        {
            m_fxAnimator.Play("mainMenu_particles_settings");
        }

        public void PlayFXSettingsBackAnimation()
        {
            m_fxAnimator.Play("mainMenu_particles_settingsBack");
        }

        public void PlayFXCreditsAnimation()
        {
            m_fxAnimator.Play("mainMenu_particles_credits");
        }

        public void PlayFXCreditsBackAnimation()
        {
            m_fxAnimator.Play("mainMenu_particles_creditsBack");
        }
        #endregion
    }
}

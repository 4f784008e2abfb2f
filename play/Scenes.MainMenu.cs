// MainMenu (build index 1): MainMenuHandler and UIManager on one canvas with the main panel (play, continue,
// tutorial, options, quit), the profile panel (three profiles, their delete buttons, start = new game, back), the
// tutorial question, the settings panel with the controls MainMenuHandler sets up and the resolution slider
// (ResolutionSelector, its confirm panel from Prefabs.Ui.cs), and the EventSystem with the UI input module; the
// settings panel also holds the language buttons (LanguageSelector) and the play button's label follows the text
// language (LocalizeText); the frame canvas shows FrameText's first line (SetFrameTextFromFile).
// Prefabs.PauseMenu (below) gives the game scenes' UIManager prefab its pause menu with the same options.
// The buttons' onClick calls are what the scene file wires in the inspector (MainMenuHandler's public
// handlers have no callers in the code). Everything sits under one root, so the buttons' OnDestroy still finds the
// UIManager when the scene unloads.
using System;
using LuckyTower.Sound;
using LuckyTower.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace LuckyTower.Play
{
    public static partial class Scenes
    {
        static partial void BuildMainMenu()
        {
            GameObject canvas = Kit.Object("Canvas");
            canvas.AddComponent<Canvas>();
            var raycaster = canvas.AddComponent<GraphicRaycaster>();
            canvas.AddComponent<Animator>();
            var ui = canvas.AddComponent<UIManager>();
            var menu = canvas.AddComponent<MainMenuHandler>();

            // EventSystem, selecting the play button first; the input module feeds it from the player's actions.
            GameObject eventObject = KitArt.Child("EventSystem", canvas.transform).gameObject;
            var eventSystem = eventObject.AddComponent<EventSystem>();
            eventObject.AddComponent<RewiredUiInputModule>();

            // Fade overlay.
            GameObject fade = KitArt.Child("Fade", canvas.transform).gameObject;
            Kit.Set(fade.AddComponent<SceneFadeManager>(), "m_image", fade.AddComponent<Image>());

            // Main panel.
            Transform main = KitArt.Child("MainPanel", canvas.transform);
            Button play = MenuButton("PlayButton", main);
            Button proceed = MenuButton("ContinueButton", main);
            Button tutorial = MenuButton("TutorialButton", main);
            Button options = MenuButton("OptionsButton", main);
            Button quit = MenuButton("QuitButton", main);
            GameObject quickstartAvailable = KitArt.Child("QuickstartAvailable", main).gameObject;
            quickstartAvailable.SetActive(false);
            Navigate(play, right: proceed, down: tutorial);
            Navigate(proceed, left: play, down: quit);
            Navigate(tutorial, up: play, down: options);
            Navigate(options, up: tutorial, down: quit);
            Navigate(quit, up: proceed, left: options);

            // Profile panel.
            Transform profiles = KitArt.Child("PlayPanel", canvas.transform);
            profiles.gameObject.SetActive(false);
            var profileButtons = new Button[3];
            var deleteButtons = new Button[3];
            var profileTexts = new TMP_Text[3];
            for (int i = 0; i < 3; i++)
            {
                profileButtons[i] = MenuButton("Profile" + (i + 1) + "Button", profiles);
                profileTexts[i] = KitArt.Child("Text", profileButtons[i].transform).gameObject.AddComponent<TextMeshProUGUI>();
                deleteButtons[i] = MenuButton("Delete" + (i + 1) + "Button", profiles);
                deleteButtons[i].targetGraphic = deleteButtons[i].gameObject.AddComponent<Image>();
            }
            Button start = MenuButton("StartButton", profiles);
            Button back = MenuButton("BackButton", profiles);
            for (int i = 0; i < 3; i++)
            {
                Navigate(profileButtons[i], left: i > 0 ? profileButtons[i - 1] : back, right: i < 2 ? profileButtons[i + 1] : null,
                    down: start);
                Navigate(deleteButtons[i], up: profileButtons[i], left: i > 0 ? deleteButtons[i - 1] : back,
                    right: i < 2 ? deleteButtons[i + 1] : null);
            }
            Navigate(start, up: profileButtons[0], left: back);
            Navigate(back, up: profileButtons[0], right: profileButtons[0]);

            // Tutorial question (shown by the game's animation in Unity; here by the start button's wiring when asked).
            Transform tutorialCheck = KitArt.Child("TutorialCheck", canvas.transform);
            tutorialCheck.gameObject.SetActive(false);
            Button yes = MenuButton("YesButton", tutorialCheck);
            Button no = MenuButton("NoButton", tutorialCheck);
            Navigate(yes, right: no);
            Navigate(no, left: yes);

            // Settings panel with the controls MainMenuHandler reads and listens to.
            Transform settings = KitArt.Child("SettingsPanel", canvas.transform);
            settings.gameObject.SetActive(false);
            Button settingsBack = MenuButton("SettingsBackButton", settings);
            var (nude, windowed, frame, brightness, master) = OptionsControls(menu, settings, canvas);

            // The resolution slider (ResolutionSelector with the inspector's list of resolutions), its apply button (shown
            // once the slider moves) and the confirm panel that applying opens.
            Transform resolutions = KitArt.Child("ResolutionSelector", settings);
            Slider resolution = MenuSlider("ResolutionSlider", resolutions, 0, 0, 0);
            Button applyResolution = MenuButton("ApplyButton", resolutions);
            applyResolution.gameObject.SetActive(false);
            var resolutionSelector = resolutions.gameObject.AddComponent<ResolutionSelector>();
            Kit.Set(resolutionSelector, "m_mainMenuHandler", menu);
            Kit.Set(resolutionSelector, "m_text", Label(resolution));
            Kit.Set(resolutionSelector, "m_slider", resolution);
            Kit.Set(resolutionSelector, "m_confirmButton", applyResolution.GetComponent<ButtonHandler>());
            Kit.Set(resolutionSelector, "m_confirmPanel", Prefabs.ConfirmResolutionPanelPrefab());
            Kit.Set(resolutionSelector, "m_resolutions", new System.Collections.Generic.List<ResolutionSelector.Resolution> {
                new ResolutionSelector.Resolution(ResolutionSelector.AspectRatios.Sixteen_Nine, 1280, 720),
                new ResolutionSelector.Resolution(ResolutionSelector.AspectRatios.Sixteen_Nine, 1920, 1080),
                new ResolutionSelector.Resolution(ResolutionSelector.AspectRatios.Sixteen_Nine, 2560, 1440) });
            Kit.Set(ui, "m_resolutionSelector", resolutionSelector);

            // Language selection: LanguageSelector with one button per text language (its ButtonHandler's image is
            // the one it colours); the play button's label follows the language (LocalizeText, UI loca key "main_play").
            Transform languages = KitArt.Child("Languages", settings);
            var languageButtons = new System.Collections.Generic.List<LanguageSelector.LanguageButton>();
            var languageSelectables = new System.Collections.Generic.List<Button>();
            foreach (LocaDatabase.Locale language in Enum.GetValues(typeof(LocaDatabase.Locale)))
            {
                if (language == LocaDatabase.Locale.None) continue;
                Button button = MenuButton(language + "Button", languages);
                ButtonHandler handler = button.GetComponent<ButtonHandler>();
                handler.m_imagesToHighlight = new[] { button.gameObject.AddComponent<Image>() };
                object entry = new LanguageSelector.LanguageButton();
                Kit.Set(entry, "m_button", handler);
                Kit.Set(entry, "m_language", language);
                languageButtons.Add((LanguageSelector.LanguageButton)entry);
                languageSelectables.Add(button);
            }
            var languageSelector = languages.gameObject.AddComponent<LanguageSelector>();
            Kit.Set(languageSelector, "m_mainMenuHandler", menu);
            Kit.Set(languageSelector, "m_selectedLanguage", new Color(0.8f, 0.68f, 0.68f, 1f));
            Kit.Set(languageSelector, "m_currentSetLanguage", new Color(1f, 0.85f, 0.4f, 1f));
            Kit.Set(languageSelector, "m_buttons", languageButtons);
            GameObject playLabel = KitArt.Child("Text", play.transform).gameObject;
            playLabel.AddComponent<TextMeshProUGUI>();
            Kit.Set(playLabel.AddComponent<LocalizeText>(), "m_key", "main_play");
            Navigate(settingsBack, down: nude);
            Navigate(nude, up: settingsBack, down: windowed);
            Navigate(windowed, up: nude, down: resolution);
            Navigate(resolution, up: windowed, down: frame);
            Navigate(frame, up: resolution, down: brightness);
            Navigate(brightness, up: frame, down: master);
            Navigate(master, up: brightness, down: languageSelectables[0]);
            for (int i = 0; i < languageSelectables.Count; i++)
            {
                Navigate(languageSelectables[i], up: i > 0 ? languageSelectables[i - 1] : master,
                    down: i < languageSelectables.Count - 1 ? languageSelectables[i + 1] : settingsBack);
            }

            GameObject regularGraphics = KitArt.Child("RegularGraphics", canvas.transform).gameObject;
            GameObject goldenGraphics = KitArt.Child("GoldenGraphics", canvas.transform).gameObject;
            goldenGraphics.SetActive(false);

            // Sounds (blank placeholders).
            var buttonClick = canvas.AddComponent<AudioSource>();
            AudioClip clickClip = KitSound.Silent;

            // The frame canvas with the version label (line 1 of FrameText, set by SetFrameTextFromFile).
            GameObject frameCanvas;
            using (EngineLoop.BuildingAssets())
            {
                frameCanvas = Kit.Prefab("FrameCanvas");
                GameObject versionLabel = KitArt.Child("VersionText", frameCanvas.transform).gameObject;
                versionLabel.AddComponent<TextMeshProUGUI>();
                versionLabel.AddComponent<SetFrameTextFromFile>();
            }

            Kit.Set(ui, "m_eventSystem", eventSystem);
            Kit.Set(ui, "m_canvasRaycaster", raycaster);
            Kit.Set(ui, "m_canvasVersionName", frameCanvas);
            Kit.Set(ui, "m_mainMenuHandler", menu);
            Kit.Set(ui, "m_menuPanel", main.gameObject.AddComponent<CanvasGroup>());
            Kit.Set(ui, "m_settingsPanel", settings.gameObject);
            foreach (string part in new[] { "m_control", "m_graphics", "m_sound", "m_other", "m_buttonPanel" })
                Kit.Set(ui, part, KitArt.Child(part.Substring(2), settings).gameObject);
            // The controls panel (closed: play's menu has no key rebinding yet) holds the RewiredInputHandler that UIManager
            // asks for the last controller used.
            GameObject controls = (GameObject)Kit.Get(ui, "m_control");
            controls.SetActive(false);
            Kit.Set(ui, "m_inputHandler", controls.AddComponent<RewiredInputHandler>());
            Kit.Set(ui, "m_buttonClick", buttonClick);
            Kit.Set(ui, "m_clickClips", new[] { Clip(clickClip, 1f) });
            Kit.Set(ui, "m_toggleClips", new[] { Clip(clickClip, 1f) });

            Kit.Set(menu, "m_quickstartButton", proceed.gameObject);
            Kit.Set(menu, "m_playMenuButton", play);
            Kit.Set(menu, "m_quitButton", quit);
            Kit.Set(menu, "m_backButtonPlayMenu", back);
            Kit.Set(menu, "m_startButton", start);
            string[] numbers = { "One", "Two", "Three" };
            for (int i = 0; i < 3; i++)
            {
                Kit.Set(menu, "m_profile" + numbers[i] + "Text", profileTexts[i]);
                Kit.Set(menu, "m_profile" + numbers[i] + "Button", profileButtons[i]);
                Kit.Set(menu, "m_deleteProfile" + numbers[i], deleteButtons[i]);
            }
            Kit.Set(menu, "m_confirmDeleteProfile", Prefabs.ConfirmResolutionPanelPrefab());   // the same panel asks before a profile is deleted
            Kit.Set(menu, "m_quickstartAvailable", quickstartAvailable);
            Kit.Set(menu, "TutorialCheck", tutorialCheck.gameObject);
            Kit.Set(menu, "m_regularGraphics", regularGraphics);
            Kit.Set(menu, "m_goldenGraphics", goldenGraphics);
            Kit.Set(eventSystem, "m_FirstSelected", play.gameObject);

            // The inspector's wiring. Going from one panel to another hides the one, shows the other (then does what the
            // button does besides, if anything) and selects an element of the panel shown.
            void SwitchPanel(Component from, Component to, Component select, Action then = null)
            {
                from.gameObject.SetActive(false);
                to.gameObject.SetActive(true);
                then?.Invoke();
                UIManager.Instance.SelectElement(select.gameObject, false);
            }
            play.onClick.AddListener(() => SwitchPanel(main, profiles, profileButtons[0], () => menu.SetBackButtonPlayMenuTo(true)));
            for (int i = 0; i < 3; i++)
            {
                int number = i + 1;
                profileButtons[i].onClick.AddListener(() =>
                {
                    menu.SetProfile(number);
                    menu.SetBackButtonPlayMenuTo(false);
                    UIManager.Instance.SelectElement(start.gameObject, false);
                });
                deleteButtons[i].onClick.AddListener(() => menu.DeleteProfile(number));
            }
            start.onClick.AddListener(menu.LoadNewGame);
            back.onClick.AddListener(() => SwitchPanel(profiles, main, play));
            proceed.onClick.AddListener(() =>
            {
                menu.PlayIntro(false);
                menu.LoadNewGame();
            });
            tutorial.onClick.AddListener(() => SwitchPanel(main, tutorialCheck, yes, menu.CheckForTutorial));
            yes.onClick.AddListener(menu.LoadTutorial);
            no.onClick.AddListener(() => SwitchPanel(tutorialCheck, main, tutorial));
            options.onClick.AddListener(() => SwitchPanel(main, settings, settingsBack));
            settingsBack.onClick.AddListener(() => SwitchPanel(settings, main, options));
            quit.onClick.AddListener(menu.QuitGame);

            canvas.SetActive(true);
        }

        /// <summary>
        /// The options of a menu (MainMenuHandler's settings controls) under its settings panel: underpants button,
        /// windowed/subtitle/mute/frame toggles, the volume, zoom, brightness and shake sliders with their labels, the
        /// URP volume profiles (the camera's, Prefabs.VolumeProfiles), the mixer with its groups and the test sounds. Used by
        /// the main menu and the pause menu.
        /// </summary>
        internal static (Button nude, Toggle windowed, Toggle frame, Slider brightness, Slider master) OptionsControls(MainMenuHandler menu, Transform settings, GameObject host,
            bool buttonHandlers = true)
        {
            Button nude = MenuButton("UnderpantsButton", settings, buttonHandlers);
            Toggle windowed = MenuToggle("WindowedToggle", settings, buttonHandlers);
            Toggle subtitles = MenuToggle("SubtitleToggle", settings, buttonHandlers);
            Toggle mute = MenuToggle("MuteToggle", settings, buttonHandlers);
            Toggle frame = MenuToggle("FrameToggle", settings, buttonHandlers);
            Slider master = MenuSlider("MasterVolume", settings, 0, 10, 8, buttonHandlers);
            Slider music = MenuSlider("MusicVolume", settings, 0, 10, 6, buttonHandlers);
            Slider sfx = MenuSlider("SfxVolume", settings, 0, 10, 8, buttonHandlers);
            Slider dialogue = MenuSlider("DialogueVolume", settings, 0, 10, 8, buttonHandlers);
            Slider lens = MenuSlider("LensSize", settings, 1, 4, 1, buttonHandlers);
            Slider brightness = MenuSlider("Brightness", settings, -10, 10, 0, buttonHandlers);
            Slider shake = MenuSlider("ScreenShake", settings, 0, 10, 10, buttonHandlers);

            var mixer = new AudioMixer { name = "MainMixer" };

            Kit.Set(menu, "m_nudeToggle", nude);
            Kit.Set(menu, "m_nudeText", KitArt.Child("Text", nude.transform).gameObject.AddComponent<TextMeshProUGUI>());
            Kit.Set(menu, "m_frameToggle", frame);
            Kit.Set(menu, "m_subtitleToggle", subtitles);
            Kit.Set(menu, "m_muteToggle", mute);
            Kit.Set(menu, "m_windowedToggle", windowed);
            Kit.Set(menu, "m_masterVolumeSlider", master);
            Kit.Set(menu, "m_masterVolume", Label(master));
            Kit.Set(menu, "m_musicVolumeSlider", music);
            Kit.Set(menu, "m_musicVolume", Label(music));
            Kit.Set(menu, "m_sfxVolumeSlider", sfx);
            Kit.Set(menu, "m_sfxVolume", Label(sfx));
            Kit.Set(menu, "m_dialogueVolumeSlider", dialogue);
            Kit.Set(menu, "m_dialogueVolume", Label(dialogue));
            Kit.Set(menu, "m_lensSizeSlider", lens);
            Kit.Set(menu, "m_lensSize", Label(lens));
            Kit.Set(menu, "m_brightnessSlider", brightness);
            Kit.Set(menu, "m_brightness", Label(brightness));
            Kit.Set(menu, "m_screenShakeIntensitySlider", shake);
            Kit.Set(menu, "m_screenShakeIntensity", Label(shake));
            Kit.Set(menu, "m_volumeProfile", Prefabs.VolumeProfiles());
            Kit.Set(menu, "m_audioMixer", mixer);
            Kit.Set(menu, "m_sounddesignGroup", mixer.AddGroup("Sounddesign"));
            Kit.Set(menu, "m_dialougeGroup", mixer.AddGroup("Dialogue"));
            Kit.Set(menu, "m_testSource", host.AddComponent<AudioSource>());
            Kit.Set(menu, "m_foleyTest", KitSound.Silent);
            Kit.Set(menu, "m_dialogueTest", KitSound.Silent);
            return (nude, windowed, frame, brightness, master);
        }

        /// <summary>A menu button: Button and ButtonHandler (its serializable settings as Unity creates them).</summary>
        internal static Button MenuButton(string name, Transform parent, bool handler = true)
        {
            GameObject go = KitArt.Child(name, parent).gameObject;
            var button = go.AddComponent<Button>();
            if (handler) Kit.Set(go.AddComponent<ButtonHandler>(), "m_settings", new InputMapperButtonSettings());
            return button;
        }

        static Toggle MenuToggle(string name, Transform parent, bool handler = true)
        {
            GameObject go = KitArt.Child(name, parent).gameObject;
            var toggle = go.AddComponent<Toggle>();
            if (handler) Kit.Set(go.AddComponent<ButtonHandler>(), "m_settings", new InputMapperButtonSettings());
            return toggle;
        }

        static Slider MenuSlider(string name, Transform parent, float min, float max, float value, bool handler = true)
        {
            GameObject go = KitArt.Child(name, parent).gameObject;
            var slider = go.AddComponent<Slider>();
            slider.minValue = min;
            slider.maxValue = max;
            slider.wholeNumbers = true;
            slider.SetValueWithoutNotify(value);
            if (handler) Kit.Set(go.AddComponent<ButtonHandler>(), "m_settings", new InputMapperButtonSettings());
            return slider;
        }

        static TMP_Text Label(Component control)
        {
            return KitArt.Child("Value", control.transform).gameObject.AddComponent<TextMeshProUGUI>();
        }

        internal static void Navigate(Selectable from, Selectable up = null, Selectable down = null, Selectable left = null, Selectable right = null)
        {
            from.navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = up,
                selectOnDown = down,
                selectOnLeft = left,
                selectOnRight = right
            };
        }

        static AdjustableAudioClip Clip(AudioClip clip, float volume)
        {
            object boxed = new AdjustableAudioClip();
            Kit.Set(boxed, "m_clip", clip);
            Kit.Set(boxed, "m_volume", volume);
            return (AdjustableAudioClip)boxed;
        }
    }

    public static partial class Prefabs
    {
        static System.Collections.Generic.List<VolumeProfile> s_volumeProfiles;

        /// <summary>
        /// The URP volume profiles of the camera's post-processing presets (CameraManager.PostProcessingPreset but None),
        /// each with the colour adjustments and shadows that the options' brightness sets: assets, the same for the
        /// camera manager (Prefabs.Managers.cs) and the menus, as long as the game runs.
        /// </summary>
        internal static System.Collections.Generic.List<VolumeProfile> VolumeProfiles()
        {
            if (s_volumeProfiles != null && s_volumeProfiles[0] != null) return s_volumeProfiles;
            s_volumeProfiles = new System.Collections.Generic.List<VolumeProfile>();
            foreach (CameraManager.PostProcessingPreset preset in Enum.GetValues(typeof(CameraManager.PostProcessingPreset)))
            {
                if (preset == CameraManager.PostProcessingPreset.None) continue;
                VolumeProfile profile = Kit.Asset<VolumeProfile>(preset + "Profile");
                profile.Add<ColorAdjustments>();
                profile.Add<ShadowsMidtonesHighlights>();
                s_volumeProfiles.Add(profile);
            }
            return s_volumeProfiles;
        }

        /// <summary>
        /// The pause menu of the game scenes' UIManager prefab (UIManager.Update opens it on OpenMenu; Cancel closes
        /// it): the menu panel (a CanvasGroup, shaken by MenuShaker) with the button panel (resume, play, settings,
        /// quit), the settings panel with its sub panels and MainMenuHandler's options (zoom, shake, volumes), the
        /// closed cheat console and the canvas raycaster. No click/toggle sounds, which would draw on the run's seeded
        /// Random when MainMenuHandler sets its toggles. Called inside GameManager's asset scope.
        /// </summary>
        public static void PauseMenu(UIManager ui)
        {
            GameObject root = ui.gameObject;
            var menuPanel = (CanvasGroup)Kit.Get(ui, "m_menuPanel");
            var panelRect = menuPanel.gameObject.AddComponent<RectTransform>();
            Transform buttons = KitArt.Child("ButtonPanel", menuPanel.transform);
            Button resume = Scenes.MenuButton("ResumeButton", buttons, false);
            Button play = Scenes.MenuButton("PlayButton", buttons, false);
            Button settingsButton = Scenes.MenuButton("SettingsButton", buttons, false);
            Button quit = Scenes.MenuButton("QuitButton", buttons, false);
            Scenes.Navigate(resume, down: play);
            Scenes.Navigate(play, up: resume, down: settingsButton);
            Scenes.Navigate(settingsButton, up: play, down: quit);
            Scenes.Navigate(quit, up: settingsButton);

            Transform settings = KitArt.Child("SettingsPanel", menuPanel.transform);
            settings.gameObject.SetActive(false);
            var menu = root.AddComponent<MainMenuHandler>();
            Scenes.OptionsControls(menu, settings, root, false);
            // Each option with its ButtonHandler, which tells UIManager what is selected (else a direction press selects
            // again the last element UIManager knew); without click sounds, which would draw on the seeded Random.
            foreach (Selectable option in settings.GetComponentsInChildren<Selectable>(true))
            {
                Kit.Set(option.gameObject.AddComponent<ButtonHandler>(), "m_settings", new InputMapperButtonSettings());
                Kit.Set(option.GetComponent<ButtonHandler>(), "m_playClickSound", false);
            }
            Kit.Set(menu, "m_ingameQuitButton", quit);

            MenuShaker shaker = menuPanel.gameObject.AddComponent<MenuShaker>();
            Kit.Set(shaker, "m_rectTransforms", new System.Collections.Generic.List<RectTransform> { panelRect });
            Kit.Set(shaker, "m_shakeFrequencyProgression", AnimationCurve.Linear(0f, 1f, 1f, 1f));
            Kit.Set(shaker, "m_shakeIntensityProgression", AnimationCurve.Linear(0f, 1f, 1f, 0f));

            GameObject console = KitArt.Child("CheatConsole", root.transform).gameObject;
            var cheatConsole = console.AddComponent<CheatConsoleBehaviour>();
            cheatConsole.InputField = KitArt.Child("InputField", console.transform).gameObject.AddComponent<TMP_InputField>();
            // Its commands, as the scene's list holds the cheat assets: `restart [same|SEED|menu]`, `reset health|armor|input|all`.
            Kit.Set(cheatConsole, "m_commands", new System.Collections.Generic.List<CheatCommand> { Kit.Asset<RestartCheat>("restart"), Kit.Asset<ResetCheatCommand>("reset") });
            console.SetActive(false);

            Kit.Set(ui, "m_canvasRaycaster", root.AddComponent<GraphicRaycaster>());
            Kit.Set(ui, "m_settingsPanel", settings.gameObject);
            foreach (string part in new[] { "m_control", "m_graphics", "m_sound", "m_other" })
            {
                GameObject panel = KitArt.Child(part.Substring(2), menuPanel.transform).gameObject;
                panel.SetActive(false);
                Kit.Set(ui, part, panel);
            }
            Kit.Set(ui, "m_buttonPanel", buttons.gameObject);
            Kit.Set(ui, "m_resumeButton", resume.gameObject);
            Kit.Set(ui, "m_playButton", play.gameObject);
            Kit.Set(ui, "m_settingsButton", settingsButton);
            Kit.Set(ui, "m_menuShaker", shaker);
            Kit.Set(ui, "m_cheatConsole", cheatConsole);
            Kit.Set(ui, "m_mainMenuHandler", menu);
            Kit.Set(ui, "m_buttonClick", root.AddComponent<AudioSource>());
            Kit.Set(ui, "m_clickClips", KitSound.Clips());
            Kit.Set(ui, "m_toggleClips", KitSound.Clips());
        }
    }
}

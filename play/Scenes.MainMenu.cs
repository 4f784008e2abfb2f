// MainMenu (build index 1): MainMenuHandler and UIManager on one canvas with the main panel (play, continue,
// tutorial, options, quit), the profile panel (three profiles, their delete buttons, start = new game, back), the
// tutorial question, the settings panel with the controls MainMenuHandler sets up, and the EventSystem with the UI
// input module. The buttons' onClick calls are what the scene file wires in the inspector (MainMenuHandler's public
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
            Button nude = MenuButton("UnderpantsButton", settings);
            Toggle windowed = MenuToggle("WindowedToggle", settings);
            Toggle subtitles = MenuToggle("SubtitleToggle", settings);
            Toggle mute = MenuToggle("MuteToggle", settings);
            Toggle frame = MenuToggle("FrameToggle", settings);
            Slider master = MenuSlider("MasterVolume", settings, 0, 10, 8);
            Slider music = MenuSlider("MusicVolume", settings, 0, 10, 6);
            Slider sfx = MenuSlider("SfxVolume", settings, 0, 10, 8);
            Slider dialogue = MenuSlider("DialogueVolume", settings, 0, 10, 8);
            Slider lens = MenuSlider("LensSize", settings, 1, 10, 1);
            Slider brightness = MenuSlider("Brightness", settings, -10, 10, 0);
            Slider shake = MenuSlider("ScreenShake", settings, 0, 10, 10);
            Navigate(settingsBack, down: nude);
            Navigate(nude, up: settingsBack, down: windowed);
            Navigate(windowed, up: nude, down: master);
            Navigate(master, up: windowed, down: settingsBack);

            GameObject regularGraphics = KitArt.Child("RegularGraphics", canvas.transform).gameObject;
            GameObject goldenGraphics = KitArt.Child("GoldenGraphics", canvas.transform).gameObject;
            goldenGraphics.SetActive(false);

            // Sounds (blank placeholders).
            var buttonClick = canvas.AddComponent<AudioSource>();
            AudioClip clickClip = AudioClip.Create("Click", 441, 1, 44100, false);

            VolumeProfile profile = Kit.Asset<VolumeProfile>("GlobalVolumeProfile");
            profile.Add<ColorAdjustments>();
            profile.Add<ShadowsMidtonesHighlights>();
            var mixer = new AudioMixer { name = "MainMixer" };

            GameObject frameCanvas = Kit.Prefab("FrameCanvas");

            Kit.Set(ui, "m_eventSystem", eventSystem);
            Kit.Set(ui, "m_canvasRaycaster", raycaster);
            Kit.Set(ui, "m_canvasVersionName", frameCanvas);
            Kit.Set(ui, "m_mainMenuHandler", menu);
            Kit.Set(ui, "m_menuPanel", main.gameObject.AddComponent<CanvasGroup>());
            Kit.Set(ui, "m_settingsPanel", settings.gameObject);
            foreach (string part in new[] { "m_control", "m_graphics", "m_sound", "m_other", "m_buttonPanel" })
                Kit.Set(ui, part, KitArt.Child(part.Substring(2), settings).gameObject);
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
            Kit.Set(menu, "m_quickstartAvailable", quickstartAvailable);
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
            Kit.Set(menu, "m_volumeProfile", new System.Collections.Generic.List<VolumeProfile> { profile });
            Kit.Set(menu, "m_audioMixer", mixer);
            Kit.Set(menu, "m_sounddesignGroup", mixer.AddGroup("Sounddesign"));
            Kit.Set(menu, "m_dialougeGroup", mixer.AddGroup("Dialogue"));
            Kit.Set(menu, "m_testSource", canvas.AddComponent<AudioSource>());
            Kit.Set(menu, "m_foleyTest", clickClip);
            Kit.Set(menu, "m_dialogueTest", clickClip);
            Kit.Set(menu, "TutorialCheck", tutorialCheck.gameObject);
            Kit.Set(menu, "m_regularGraphics", regularGraphics);
            Kit.Set(menu, "m_goldenGraphics", goldenGraphics);
            Kit.Set(eventSystem, "m_FirstSelected", play.gameObject);

            // The inspector's wiring.
            play.onClick.AddListener(() =>
            {
                main.gameObject.SetActive(false);
                profiles.gameObject.SetActive(true);
                menu.SetBackButtonPlayMenuTo(true);
                UIManager.Instance.SelectElement(profileButtons[0].gameObject, false);
            });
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
            back.onClick.AddListener(() =>
            {
                profiles.gameObject.SetActive(false);
                main.gameObject.SetActive(true);
                UIManager.Instance.SelectElement(play.gameObject, false);
            });
            proceed.onClick.AddListener(() =>
            {
                menu.PlayIntro(false);
                menu.LoadNewGame();
            });
            tutorial.onClick.AddListener(() =>
            {
                main.gameObject.SetActive(false);
                tutorialCheck.gameObject.SetActive(true);
                menu.CheckForTutorial();
                UIManager.Instance.SelectElement(yes.gameObject, false);
            });
            yes.onClick.AddListener(menu.LoadTutorial);
            no.onClick.AddListener(() =>
            {
                tutorialCheck.gameObject.SetActive(false);
                main.gameObject.SetActive(true);
                UIManager.Instance.SelectElement(tutorial.gameObject, false);
            });
            options.onClick.AddListener(() =>
            {
                main.gameObject.SetActive(false);
                settings.gameObject.SetActive(true);
                UIManager.Instance.SelectElement(settingsBack.gameObject, false);
            });
            settingsBack.onClick.AddListener(() =>
            {
                settings.gameObject.SetActive(false);
                main.gameObject.SetActive(true);
                UIManager.Instance.SelectElement(options.gameObject, false);
            });
            quit.onClick.AddListener(menu.QuitGame);

            canvas.SetActive(true);
        }

        /// <summary>A menu button: Button and ButtonHandler (its serializable settings as Unity creates them).</summary>
        static Button MenuButton(string name, Transform parent)
        {
            GameObject go = KitArt.Child(name, parent).gameObject;
            var button = go.AddComponent<Button>();
            Kit.Set(go.AddComponent<ButtonHandler>(), "m_settings", new InputMapperButtonSettings());
            return button;
        }

        static Toggle MenuToggle(string name, Transform parent)
        {
            GameObject go = KitArt.Child(name, parent).gameObject;
            var toggle = go.AddComponent<Toggle>();
            Kit.Set(go.AddComponent<ButtonHandler>(), "m_settings", new InputMapperButtonSettings());
            return toggle;
        }

        static Slider MenuSlider(string name, Transform parent, float min, float max, float value)
        {
            GameObject go = KitArt.Child(name, parent).gameObject;
            var slider = go.AddComponent<Slider>();
            slider.minValue = min;
            slider.maxValue = max;
            slider.wholeNumbers = true;
            slider.SetValueWithoutNotify(value);
            Kit.Set(go.AddComponent<ButtonHandler>(), "m_settings", new InputMapperButtonSettings());
            return slider;
        }

        static TMP_Text Label(Component control)
        {
            return KitArt.Child("Value", control.transform).gameObject.AddComponent<TextMeshProUGUI>();
        }

        static void Navigate(Selectable from, Selectable up = null, Selectable down = null, Selectable left = null, Selectable right = null)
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
}

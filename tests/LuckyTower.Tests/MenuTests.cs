// Start-up gates and the menus as play joins them: the build-date expiry, the first-launch save wipe, the frame text
// switches, the run bookkeeping of a tower start, the main menu's options and the pause menu's options and key rebinding.
using System.IO;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using LuckyTower.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace LuckyTower.Tests
{
    public class MenuTests : SceneTest
    {
        /// <summary>
        /// Every test starts from a fresh profile; the base constructor takes care of it.
        /// </summary>
        public MenuTests() : base(freshProfile: true)
        {
        }

        /// <summary>
        /// Runs after each test: the base teardown first, then the shipped data is seeded again and
        /// ForgetProfileOne runs, so the next test doesn't inherit this one's files.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ShippedData.Seed();   // the shipped FrameText again
            ForgetProfileOne();
        }

        [Fact]
        public void ARestrictedBuildQuitsAtItsStartOnceItsDayHasPassedAndRunsBeforeIt()
        {
            Scenes.Start();
            EngineLoop.Run(1);   // the splash loaded: its restriction's Awake has run
            // The splash's restriction object is switched off and used only as a template; each
            // check works on a copy of it.
            GameObject platform = Object.FindObjectOfType<BuildDateRestriction>().gameObject;
            platform.SetActive(false);

            // A copy of the splash's PlatformManager object, its restriction restricted to the day, switched on: its Awake checks the day.
            bool QuitsRestrictedTo(System.DateTime day)
            {
                // Instantiating an inactive object gives an inactive copy, so the fields below are
                // set before SetActive(true) runs Awake with them.
                GameObject copy = Object.Instantiate(platform);
                var restriction = copy.GetComponent<BuildDateRestriction>();
                Kit.Set(restriction, "m_restricted", true);
                Kit.Set(restriction, "m_day", day.Day);
                // m_month is an enum, built from its own field's type; Month - 1 makes January (1)
                // the value 0.
                Kit.Set(restriction, "m_month", System.Enum.ToObject(Kit.Get(restriction, "m_month").GetType(), day.Month - 1));
                Kit.Set(restriction, "m_year", day.Year);
                copy.SetActive(true);
                EngineLoop.Run(1);
                // QuitRequested tells whether the copy's Awake asked the application to quit.
                return EngineLoop.QuitRequested;
            }
            // The case that must keep running is checked first, before any copy could have asked
            // to quit.
            Assert.False(QuitsRestrictedTo(System.DateTime.Now.AddDays(1)));
            Assert.True(QuitsRestrictedTo(System.DateTime.Now.AddDays(-1)));
        }

        [Fact]
        public void TheFirstLaunchWipesTheSavesOnceAndNeverAgain()
        {
            BootToMainMenu();
            string[] saves = { FilePaths.GameData, FilePaths.VillageData, FilePaths.VillageDataBackup };
            // Without the deletedata key, the next main menu load acts as a first launch; the
            // asserts below show the key being written when the wipe happens.
            PlayerPrefs.DeleteKey("deletedata");
            foreach (string save in saves)
            {
                // The save folders may not exist in a fresh profile, so they are made before the
                // files are written.
                Directory.CreateDirectory(Path.GetDirectoryName(save));
                File.WriteAllText(save, "old");
            }

            // The old handler is kept so the wait can tell the reloaded menu from the one already
            // there.
            var oldMenu = Object.FindObjectOfType<MainMenuHandler>();
            SceneLoader.LoadMainMenuScene();
            Assert.True(EngineLoop.RunUntil(() => InMainMenu() && Object.FindObjectOfType<MainMenuHandler>() != oldMenu, 120));
            Assert.All(saves, save => Assert.False(File.Exists(save)));
            Assert.True(PlayerPrefs.HasKey("deletedata"));

            // On the second load the key is present, so a save written after the wipe must
            // survive.
            File.WriteAllText(FilePaths.GameData, "kept");
            oldMenu = Object.FindObjectOfType<MainMenuHandler>();
            SceneLoader.LoadMainMenuScene();
            Assert.True(EngineLoop.RunUntil(() => InMainMenu() && Object.FindObjectOfType<MainMenuHandler>() != oldMenu, 120));
            Assert.True(File.Exists(FilePaths.GameData));
            File.Delete(FilePaths.GameData);
            AssertNoExceptions();
        }

        [Fact]
        public void TheFrameTextNamesTheBuildAndItsMarksTurnOnBloodAndAttractMode()
        {
            // Three lines: the first becomes the frame's label, and the two x lines are the marks
            // that the asserts below tie to blood and attract mode.
            File.WriteAllText(FilePaths.FrameText, "Lucky Tower Test Build\nx\nx\n");
            BootToMainMenu();
            TMP_Text label = UIManager.Instance.FrameCanvas.GetComponentInChildren<TMP_Text>();
            Assert.Equal("Lucky Tower Test Build", label.text);

            LoadMasterScene();
            Assert.True(GameManager.Instance.Blood);
            Assert.True(GameManager.Instance.AttractMode);
            // What is meant only for the played game (the monsters) hides itself in attract mode when its room is entered.
            EnterRoomBehind(DoorToRoomWith<Enemy>());
            // The true argument includes inactive objects, which is needed because the monsters
            // are expected to be switched off; only those inside the current room are kept.
            var monsters = Object.FindObjectsOfType<Enemy>(true).Where(e => e.GetComponentInParent<Room>(true) == GameManager.Instance.CurrentRoom).ToList();
            Assert.NotEmpty(monsters);
            // activeSelf rather than activeInHierarchy, so it is each monster itself that was
            // switched off.
            Assert.All(monsters, monster => Assert.False(monster.gameObject.activeSelf));
            AssertNoExceptions();
        }

        [Fact]
        public void EachTowerStartCountsARunForTheProfileAndKeepsTheUserId()
        {
            BootToMainMenu();
            Commands.Run("Submit");   // Play
            Commands.Run("Submit");   // Profile 1
            // Index 0 is profile 1, chosen above, read before the tower starts.
            int profileRuns = DataManager.Instance.GlobalSettings.RunCounter[0];
            SceneLoader.LoadMasterScene();
            Assert.True(EngineLoop.RunUntil(InTower, 120), string.Join("\n", m_exceptions));
            // PlayerPrefs holds the run count across profiles, and the GameManager must show the
            // same value.
            int runs = PlayerPrefs.GetInt("RunCounter");
            string user = GameManager.Instance.UserID;
            Assert.Equal(runs, GameManager.Instance.RunCounter);
            // One tower start adds exactly one to profile 1's count.
            Assert.Equal(profileRuns + 1, DataManager.Instance.GlobalSettings.RunCounter[0]);

            SceneLoader.LoadMasterScene();
            // Waiting for RunCounter to change tells the second load's GameManager from the first.
            Assert.True(EngineLoop.RunUntil(() => InTower() && GameManager.Instance.RunCounter != runs, 120));
            Assert.Equal(runs + 1, PlayerPrefs.GetInt("RunCounter"));
            Assert.Equal(runs + 1, GameManager.Instance.RunCounter);
            Assert.Equal(user, GameManager.Instance.UserID);
            Assert.Equal(profileRuns + 2, DataManager.Instance.GlobalSettings.RunCounter[0]);
            // Read back from the file as well, so the count was saved and not only held in memory.
            Assert.Equal(profileRuns + 2, FileReadWrite.ReadBinaryFile<GlobalSettings>(FilePaths.GlobalSettings).RunCounter[0]);
            AssertNoExceptions();
        }

        [Fact]
        public void AVolumeSetInTheOptionsIsSavedAndComesBackWithTheMenu()
        {
            BootToMainMenu();
            var menu = Object.FindObjectOfType<MainMenuHandler>();
            // The slider is a private field of the handler, read through Kit.Get.
            var master = (Slider)Kit.Get(menu, "m_masterVolumeSlider");
            Type("Down");     // Tutorial
            Type("Down");     // Options
            Type("Submit");
            // Down is pressed until the master volume slider is selected, at most 12 times; the
            // assert after the loop fails if that was not enough.
            for (int i = 0; i < 12 && UIManager.Instance.CurrentSelected != master.gameObject; i++) Type("Down");
            Assert.Equal(master.gameObject, UIManager.Instance.CurrentSelected);
            float was = master.value;
            Type("Left");
            Type("Left");
            // Each Left lowers the slider by one, so 10 becomes 8, and the AudioSettings file
            // already holds the same MainVolume.
            Assert.Equal(was - 2, master.value);
            Assert.Equal(was - 2, FileReadWrite.ReadBinaryFile<AudioSettings>(FilePaths.AudioSettings).MainVolume);

            SceneLoader.LoadMainMenuScene();
            Assert.True(EngineLoop.RunUntil(() => InMainMenu() && Object.FindObjectOfType<MainMenuHandler>() != menu, 120));
            menu = Object.FindObjectOfType<MainMenuHandler>();
            // The reloaded menu's slider starts from the saved value.
            Assert.Equal(was - 2, ((Slider)Kit.Get(menu, "m_masterVolumeSlider")).value);
            AssertNoExceptions();
        }

        [Fact]
        public void AResolutionNotConfirmedInTimeGoesBack()
        {
            BootToMainMenu();
            Type("Down");     // Tutorial
            Type("Down");     // Options
            Type("Submit");
            Type("Down");     // Underpants
            Type("Down");     // Windowed
            Type("Down");     // Resolution
            var slider = (Slider)Kit.Get(Object.FindObjectOfType<ResolutionSelector>(), "m_slider");
            Assert.Equal(slider.gameObject, UIManager.Instance.CurrentSelected);
            // The test starts at 1920×1080.
            Assert.Equal(1080, Screen.height);

            // Right picks the next resolution, 2560×1440, and Submit applies it at once while the
            // confirm panel opens.
            Type("Right");    // the next resolution
            Type("Submit");   // apply it
            Assert.Equal(2560, Screen.width);
            Assert.Equal(1440, Screen.height);
            var panel = Object.FindObjectOfType<ConfirmResolutionPanel>();
            Assert.NotNull(panel);
            EngineLoop.Run(60);
            // After 60 frames the countdown on the Keep button shows 9.
            Assert.Equal("Keep (9)", panel.GetComponentInChildren<TMP_Text>().text);

            // With no Submit on Keep, the panel closes by itself and everything goes back: the
            // screen to 1920×1080, the slider to 1 and the saved ScreenHeight to 1080.
            RunUntil(() => panel == null, 600, "the confirm panel closes when its time is up");
            Assert.Equal(1920, Screen.width);
            Assert.Equal(1080, Screen.height);
            Assert.Equal(1f, slider.value);
            Assert.Equal(1080, DataManager.Instance.CameraSettings.ScreenHeight);

            // Windowed is kept in the camera settings, the frame in the global settings (saved with them),
            // the brightness in the URP volume profiles that the tower's camera shows.
            Type("Up");       // Windowed
            // Submit on Windowed leaves fullscreen and saves the camera settings file at once.
            Type("Submit");
            Assert.False(Screen.fullScreen);
            Assert.True(FileReadWrite.ReadBinaryFile<CameraSettings>(FilePaths.CameraSettings).Windowed);
            Type("Down");
            Type("Down");     // Frame
            // Submit on Frame hides the frame canvas and clears GlobalSettings.Frame.
            Type("Submit");
            Assert.False(UIManager.Instance.FrameCanvas.activeSelf);
            Assert.False(DataManager.Instance.GlobalSettings.Frame);
            Type("Down");     // Brightness
            Type("Right");
            Type("Right");
            // The brightness is checked in the tower, on the camera's volume profile, so the tower
            // is loaded first.
            LoadTheTower();
            CameraManager.Instance.GetComponent<Cinemachine.PostFX.CinemachineVolumeSettings>().m_Profile.TryGet(out UnityEngine.Rendering.Universal.ColorAdjustments colour);
            // Two Right presses give a post exposure of 2 × 0.033, compared to four decimal
            // places.
            Assert.Equal(2 * 0.033f, colour.postExposure.value, 4);
            AssertNoExceptions();
        }

        [Fact]
        public void TheUnderpantsSwitchedOffInTheOptionsAreSavedAndStayOffInTheTower()
        {
            BootToMainMenu();
            Assert.True(DataManager.Instance.GlobalSettings.Underpants);
            Type("Down");     // Tutorial
            Type("Down");     // Options
            Type("Submit");
            Type("Down");     // Underpants
            Type("Submit");
            Assert.False(DataManager.Instance.GlobalSettings.Underpants);
            Assert.False(FileReadWrite.ReadBinaryFile<GlobalSettings>(FilePaths.GlobalSettings).Underpants);
            LoadTheTower();
            // The tower's player has his underpants object switched off.
            Assert.False(GameManager.Instance.Player.Components.Underpants.activeSelf);
            AssertNoExceptions();
        }

        /// <summary>MasterScene, loaded as a restart does, with the player landed and free to move.</summary>
        void LoadTheTower()
        {
            SceneManager.LoadScene("MasterScene");
            // The scene must count as the tower within 10 frames, and the exceptions seen so far
            // become the failure message.
            Assert.True(EngineLoop.RunUntil(InTower, 10), string.Join("\n", m_exceptions));
            // Up to 180 more frames for InputAllowed, which the summary ties to the player having
            // landed.
            Assert.True(EngineLoop.RunUntil(() => GameManager.Instance.Player.Stats.InputAllowed, 180));
            EngineLoop.Run(10);
        }

        [Fact]
        public void OpenMenuInTheTowerPausesTheGameAndCancelResumesIt()
        {
            LoadTheTower();
            var player = GameManager.Instance.Player;

            Commands.Run("OpenMenu");
            Assert.True(UIManager.Instance.MenuOpen);
            Assert.Equal(1f, UIManager.Instance.MenuPanel.alpha);
            // A timeScale of 0 freezes play, so holding MoveRight for 20 frames must leave the
            // position exactly the same.
            Assert.Equal(0f, Time.timeScale);
            Assert.False(player.Stats.InputAllowed);
            Vector3 at = player.transform.position;
            Commands.Run("hold MoveRight 20");
            Assert.Equal(at, player.transform.position);

            Commands.Run("Cancel");
            Assert.False(UIManager.Instance.MenuOpen);
            Assert.Equal(0f, UIManager.Instance.MenuPanel.alpha);
            // Cancel brings back a timeScale of 1 and his input.
            Assert.Equal(1f, Time.timeScale);
            Assert.True(player.Stats.InputAllowed);
            AssertNoExceptions();
        }

        [Fact]
        public void DownGoesThroughThePauseMenusOptionsAndRightMovesTheZoom()
        {
            LoadTheTower();
            float zoom = CameraManager.Instance.GetZoomValue();
            Type("OpenMenu");
            Type("Down");
            Type("Down");     // Settings
            Type("Submit");   // its controls button
            for (int i = 0; i < 10; i++) Type("Down");   // underpants, windowed, subtitles, mute, frame, four volumes, zoom
            // LensSize is the zoom control's object name.
            Assert.Equal("LensSize", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);

            Type("Right");
            Assert.NotEqual(zoom, CameraManager.Instance.GetZoomValue());
            // The new zoom is saved to CameraSettings.ZoomLevel at once.
            Assert.Equal(CameraManager.Instance.GetZoomValue(), FileReadWrite.ReadBinaryFile<CameraSettings>(FilePaths.CameraSettings).ZoomLevel);
            AssertNoExceptions();
        }

        [Fact]
        public void ALanguageChosenInTheOptionsIsStoredAndSwapsTheMenuTexts()
        {
            BootToMainMenu();
            // global is held so that the finally block can set English back even when an assert
            // fails, so that later tests read English texts.
            GlobalSettings global = DataManager.Instance.GlobalSettings;
            try
            {
                Commands.Run("Down");     // Tutorial
                Commands.Run("Down");     // Options
                Commands.Run("Submit");
                EngineLoop.Run(5);
                var selector = Object.FindObjectOfType<LanguageSelector>();
                Assert.NotNull(selector);
                // The play button's label is found with inactive children included and watched for
                // the language swap.
                TMP_Text playLabel = ((Button)Kit.Get(Object.FindObjectOfType<MainMenuHandler>(), "m_playMenuButton")).GetComponentInChildren<TMP_Text>(true);

                for (int i = 0; i < 8; i++) Commands.Run("Down");   // round the options, past the master volume and English
                // DEButton is the German button inside the selector.
                Assert.Equal(selector.transform.Find("DEButton").gameObject, UIManager.Instance.CurrentSelected);
                Commands.Run("Submit");
                Assert.Equal(LocaDatabase.Locale.DE, global.TextLanguage);
                Assert.Equal(LocaDatabase.Locale.DE, FileReadWrite.ReadBinaryFile<GlobalSettings>(FilePaths.GlobalSettings).TextLanguage);
                Assert.Equal("Spielen", playLabel.text);

                // Up goes back to the English button.
                Commands.Run("Up");
                Commands.Run("Submit");
                Assert.Equal(LocaDatabase.Locale.EN, global.TextLanguage);
                Assert.Equal("Play", playLabel.text);
                AssertNoExceptions();
            }
            finally
            {
                global.TextLanguage = LocaDatabase.Locale.EN;
                global.Save();
            }
        }

        [Fact]
        public void ASecondOpenMenuClosesThePauseMenu()
        {
            File.Delete(FilePaths.IngameClues);   // no hint seen yet: the run starts with the move hint and its key glyphs
            LoadTheTower();
            var player = GameManager.Instance.Player;

            Commands.Run("OpenMenu");
            Assert.True(UIManager.Instance.MenuOpen);
            Assert.Equal(0f, Time.timeScale);

            // The second OpenMenu closes the menu just as Cancel does, bringing back time and
            // input.
            Commands.Run("OpenMenu");
            Assert.False(UIManager.Instance.MenuOpen);
            Assert.Equal(0f, UIManager.Instance.MenuPanel.alpha);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(player.Stats.InputAllowed);
            AssertNoExceptions();
        }

        [Fact]
        public void ARebindInTheControlsPanelMovesJumpToAnotherKeyKeepsItAndResetRestoresIt()
        {
            void StartTheTower()
            {
                if (File.Exists(FilePaths.IngameClues)) File.Delete(FilePaths.IngameClues);   // the move hint's key glyphs load the input settings
                LoadTheTower();
            }
            // Waits until he stands, presses the key, and counts a rise of more than 0.3 after 8
            // frames as a jump; the 60 frames after that let him land before the next check.
            bool Jumps(string key)
            {
                RunUntil(PlayerLanded, 120, "the player stands");
                float y = GameManager.Instance.Player.transform.position.y;
                Type("key " + key);
                EngineLoop.Run(8);
                bool jumped = GameManager.Instance.Player.transform.position.y > y + 0.3f;
                EngineLoop.Run(60);
                return jumped;
            }
            void OpenTheControls()
            {
                Type("OpenMenu");
                Type("Down");
                Type("Down");     // Settings
                Type("Submit");
                Type("Submit");   // Controls: MoveLeft selected
            }
            // Three Cancels: the controls, then the settings, then the menu itself.
            void CloseTheMenu()
            {
                Type("Cancel");   // back to the settings
                Type("Cancel");   // back to the buttons
                Type("Cancel");
                Assert.False(UIManager.Instance.MenuOpen);
            }
            StartTheTower();
            Assert.True(Jumps("Space"));

            // The glyph sprite on the JumpButton's UISetter is named after the key bound to Jump.
            string JumpGlyph() => UIManager.Instance.GetComponentsInChildren<UISetter>(true).First(key => key.transform.parent.name == "JumpButton").Image.sprite.name;
            OpenTheControls();
            Assert.Equal("Keyboard/Space", JumpGlyph());   // the key's sprite from the glyphs' library
            Type("Down");         // Jump
            Type("Submit");       // listens for its new key
            EngineLoop.Run(10);
            Type("key L");
            // After the rebind, the glyph changes from Space's sprite to Keyboard/Normal.
            Assert.Equal("Keyboard/Normal", JumpGlyph());
            CloseTheMenu();
            Assert.True(Jumps("L"));
            // Space no longer jumps: the rebind moved Jump to L rather than adding a second key.
            Assert.False(Jumps("Space"));

            AssertNoExceptions();
            EngineLoop.Reset();   // quit; the game starts again and reads the saved maps
            // Rewired is reset too, so after the restart the bindings can only come from the saved
            // maps.
            Rewired.ReInput.Reset();
            m_exceptions.Clear();   // the teardown's: the player's OnDestroy asks for the GameManager already gone (GameManager.cs:618)
            StartTheTower();
            // L still jumps after the restart, so the rebind was saved.
            Assert.True(Jumps("L"));

            OpenTheControls();
            Type("Up");           // Reset
            Type("Submit");
            CloseTheMenu();
            // Reset brings Space back and removes L.
            Assert.True(Jumps("Space"));
            Assert.False(Jumps("L"));
            AssertNoExceptions();
        }
    }
}

// The GameManager of a game scene with its managers (as prefabs it instantiates), its libraries and settings.
// MasterScene uses it; Tutorial and VillageScene reuse it with their own scene name, player, spawn point and tower.
using Cinemachine;
using LuckyTower.Combat;
using LuckyTower.Items;
using LuckyTower.Potions;
using LuckyTower.UI;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Audio;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>What varies per game scene for the GameManager.</summary>
        public class GameManagerSetup
        {
            /// <summary>
            /// Defaults to the master scene. The scenes that reuse the manager set their own value.
            /// </summary>
            public GameData.SceneName SceneName = GameData.SceneName.Master;
            /// <summary>
            /// Required. GameManager reads PlayerPrefab.Components right away, so a null prefab
            /// throws before the manager is finished.
            /// </summary>
            public CharacterSystem.Player PlayerPrefab;
            public Transform SpawnPoint;
            /// <summary>The tower generator (MasterScene); null where the scene's rooms are placed by hand.</summary>
            public SegmentManager SegmentManager;
            /// <summary>The demo build (GameManager.m_isDemo): the last dungeon's exit room ends the run with the YouDidIt film.</summary>
            public bool IsDemo;
            /// <summary>The item library, when the tower's rooms hold its items too (MasterScene); null: a library of its own.</summary>
            public ItemLibrary ItemLibrary;
        }

        /// <summary>
        /// Creates the scene's GameManager (live, in the scene being built) with its manager prefabs, libraries and
        /// settings, then activates it: Awake → Initialize runs now, as when Unity loads the scene.
        /// </summary>
        public static GameManager GameManager(GameManagerSetup setup)
        {
            // The returned camera is ignored. The call makes sure a main camera exists before the
            // manager and its prefabs are built.
            EnsureMainCamera();
            // The root is activated only at the end of this method, so every field below is
            // already set when its Awake runs.
            GameObject root = Kit.Object("GameManager");
            GameManager manager = root.AddComponent<GameManager>();
            Kit.Set(manager, "m_sceneName", setup.SceneName);
            Kit.Set(manager, "m_playerPrefab", setup.PlayerPrefab);
            // The monster form is not set separately: it is taken from the player prefab's
            // MonsterTransformTarget.
            Kit.Set(manager, "m_monsterPlayerPrefab", setup.PlayerPrefab.Components.MonsterTransformTarget);
            Kit.Set(manager, "m_spawnPoint", setup.SpawnPoint);
            Kit.Set(manager, "m_segmentManager", setup.SegmentManager);
            Kit.Set(manager, "m_isDemo", setup.IsDemo);
                        // Everything from here to the closing brace is built while the
                        // BuildingAssets scope is open. The using statement disposes the scope at
                        // the brace, even if one of the builders throws.
                        using (EngineLoop.BuildingAssets())
            {
                Kit.Set(manager, "m_cameraManager", CameraManagerPrefab());
                Kit.Set(manager, "m_audioManager", AudioManagerPrefab());
                Kit.Set(manager, "m_uiManager", UIManagerPrefab());
                Kit.Set(manager, "m_lootLog", LootLogPrefab());
                Kit.Set(manager, "m_hintManager", HintManagerPrefab());
                // The FX manager with its item impact FX (eating, hits; no particle art here), its item hit FX (the angry
                // gambler's push) and three short puffs for items landing on a floor (an item plays its drop sound when one
                // of them is free).
                GameObject fx = Kit.Prefab("FXManager");
                fx.AddComponent<ItemImpactFX>();
                // The hit effect array holds a single particle system.
                Kit.Set(fx.AddComponent<ItemHitFX>(), "m_itemHitFX", new[] { KitArt.Child("ItemHitFX", fx.transform).gameObject.AddComponent<ParticleSystem>() });
                // Three puffs are built identically, each as its own ItemDropFX child.
                var drops = new ParticleSystem[3];
                for (int i = 0; i < drops.Length; i++)
                {
                    drops[i] = KitArt.Child("ItemDropFX", fx.transform).gameObject.AddComponent<ParticleSystem>();
                    drops[i].playOnAwake = false;
                    // MainModule is a struct, but its setters write through to the particle
                    // system, so assigning to the local copy changes the puff itself.
                    ParticleSystem.MainModule main = drops[i].main;
                    main.loop = false;
                    // Each puff emits for 0.2 s and does not loop. Its particles live 0.3 s, so a
                    // particle emitted at 0.19 s fades out at about 0.49 s.
                    main.duration = 0.2f;
                    main.startLifetime = 0.3f;
                }
                Kit.Set(fx.AddComponent<ItemDropFX>(), "m_itemDropFX", drops);
                // The FXManager is added after its three companions on the same object, and it is
                // what the GameManager keeps.
                Kit.Set(manager, "m_fxManager", fx.AddComponent<FXManager>());

                // The ?? operator uses the setup's library when it is not null and builds a new
                // one otherwise.
                Kit.Set(manager, "m_itemLibrary", setup.ItemLibrary ?? ItemLibraryAsset());   // Prefabs.Items.cs
                // The library is read back from the manager rather than from the setup, so the
                // head manager, the prophecy items and the enemy library all get the same library
                // whichever branch was taken. That is why the item library must be set first.
                Kit.Set(manager, "m_headManager", HeadManagerPrefab((ItemLibrary)Kit.Get(manager, "m_itemLibrary")));   // Prefabs.HeadRooms.cs
                ProphecyItems(manager, (ItemLibrary)Kit.Get(manager, "m_itemLibrary"));   // Prefabs.Prophecy.cs
                Kit.Set(manager, "m_videoLibrary", VideoLibraryAsset());   // Prefabs.PowderKeg.cs
                Kit.Set(manager, "m_renderLayerLibrary", Kit.Asset<RenderLayerLibrary>("RenderLayerLibrary"));
                LocaDatabase loca = Kit.Asset<LocaDatabase>("LocaDatabase");
                // The localization database's fallback audio is a single silent clip.
                Kit.Set(loca, "m_fallBackAudios", new[] { KitSound.Silent });
                Kit.Set(manager, "m_locaDatabase", loca);
                Kit.Set(manager, "m_colorLibrary", ColorLibraryAsset());
                Kit.Set(manager, "m_dataLibrary", DataLibraryAsset());
                Kit.Set(manager, "m_materialLibrary", Kit.Asset<MaterialLibrary>("MaterialLibrary"));
                Kit.Set(manager, "m_camShakeLibrary", CamShakeLibraryAsset());
                Kit.Set(manager, "m_enemyLibrary", EnemyLibraryAsset((ItemLibrary)Kit.Get(manager, "m_itemLibrary")));
                Kit.Set(manager, "m_monsterColorLibrary", Kit.Asset<MonsterColorLibrary>("MonsterColorLibrary"));
                Kit.Set(manager, "m_masterMixer", new AudioMixer { name = "MasterMixer" });
                // A thrown item leaves the hand at 8 units a second forward and 4 up.
                Kit.Set(manager, "m_combatSettings", Kit.Set(Kit.Asset<CombatSettings>("CombatSettings"), "m_throwStrength", new Vector2(8f, 4f)));
                Kit.Set(manager, "m_potionSettings", Kit.Asset<PotionSettings>("PotionSettings"));
                // The endgame (Prefabs.Endgame.cs): the hunters that come for Evelius's heart (Prefabs.Evelius.cs) and the player holder.
                Kit.Set(manager, "m_hunterPrefab", EveliusHunterPrefab());
                // PlayerHolder receives the manager itself, while the building scope is still
                // open.
                PlayerHolder(manager);
            }
            // Rewired's input manager with its default maps (Prefabs.Controls.cs) and the game's user data store (ReInput.userDataStore finds it).
            RewiredDefaultMaps();
            // The input manager is a child of the root, so it becomes active together with the
            // GameManager.
            KitArt.Child("Rewired Input Manager", root.transform).gameObject.AddComponent<TestStoreInput>();
            // This line must stay last, because activation runs the manager's Awake, which reads
            // every field set above.
            root.SetActive(true);
            return manager;
        }

        /// <summary>
        /// The run's lasting services (kept with DontDestroyOnLoad by their own Awake): AchievementManager and
        /// RunTimeTracker, created here when no earlier scene brought them.
        /// </summary>
        public static void RunServices()
        {
            // FindObjectOfType finds only active objects. Each service is checked on its own, so
            // one can be reused while the other is created.
            if (Object.FindObjectOfType<AchievementManager>() == null)
            {
                GameObject achievements = Kit.Object("AchievementManager");
                achievements.AddComponent<AchievementManager>();
                // The object is activated right after its component is added, so the service's
                // Awake runs during this call.
                achievements.SetActive(true);
            }
            if (Object.FindObjectOfType<RunTimeTracker>() == null)
            {
                GameObject tracker = Kit.Object("RunTimeTracker");
                tracker.AddComponent<RunTimeTracker>();
                tracker.SetActive(true);
            }
        }

        /// <summary>The scene's main camera (Camera.main), with its background and vignette children and the sky behind.</summary>
        static Camera EnsureMainCamera()
        {
            // Camera.main returns the first enabled camera tagged MainCamera. When a scene already
            // has one, it is returned as it is, and none of the children below are added to it.
            if (Camera.main != null) return Camera.main;
            GameObject cameraObject = Kit.Object("Main Camera");
            // The tag is what lets Camera.main, and later calls of this method, find this camera.
            cameraObject.tag = "MainCamera";
            // At z -10 the camera sits in front of scene content at z 0.
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
            Camera camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            cameraObject.AddComponent<CinemachineBrain>();
            cameraObject.AddComponent<ParallaxCamera_NoCorgi>();   // the pillars behind the floor signs follow its moves (Prefabs.FloorSign.cs)
            KitArt.SpriteChild("Background", cameraObject.transform, Vector2.one);
            KitArt.SpriteChild("Vignette", cameraObject.transform, Vector2.one);
            CameraVideoAndView(cameraObject);   // Prefabs.PowderKeg.cs
            // The sky lies 50 units in front of the camera along its view axis, at world z 40,
            // behind content at z 0.
            KitArt.SpriteChild("SkyGradient", cameraObject.transform, Vector2.one, new Vector3(0f, 0f, 50f)).gameObject.AddComponent<SkyGradient>();
            // The camera object is activated only after all of its components and children are in
            // place.
            cameraObject.SetActive(true);
            return camera;
        }

        static CameraManager CameraManagerPrefab()
        {
            GameObject root = Kit.Prefab("CameraManager");
            root.AddComponent<CinemachineVirtualCamera>();
            // The shake noise, still until CameraManager's shakes set its gains.
            var noise = root.AddComponent<CinemachineBasicMultiChannelPerlin>();
            noise.m_AmplitudeGain = 0f;
            noise.m_FrequencyGain = 0f;
            root.AddComponent<CinemachineConfiner>();
            root.AddComponent<CinemachineStoryboard>();
            root.AddComponent<Cinemachine.PostFX.CinemachineVolumeSettings>();
            CameraManager cameraManager = root.AddComponent<CameraManager>();
            // Each profile's name becomes a field name: the first letter is lowered and "m_" is
            // put in front. "DungeonOneProfile" becomes "m_dungeonOneProfile". An empty profile
            // name would throw at name[0].
            foreach (UnityEngine.Rendering.VolumeProfile profile in VolumeProfiles())   // Scenes.MainMenu.cs: m_dungeonOneProfile, m_dungeonTwoProfile, ...
                Kit.Set(cameraManager, "m_" + char.ToLower(profile.name[0]) + profile.name.Substring(1), profile);
            VignetteOccluders(cameraManager);   // Prefabs.Fog.cs
            return cameraManager;
        }

        static AudioManager AudioManagerPrefab()
        {
            GameObject root = Kit.Prefab("AudioManager");
            AudioManager audio = root.AddComponent<AudioManager>();
            // Music and sound effects get separate AudioSources, each on a child of its own.
            Kit.Set(audio, "m_musicTrack", KitArt.Child("Music", root.transform).gameObject.AddComponent<AudioSource>());
            Kit.Set(audio, "m_sfxSource", KitArt.Child("SFX", root.transform).gameObject.AddComponent<AudioSource>());
            Kit.Set(audio, "m_audioLibrary", AudioLibraryAsset());   // Prefabs.Ui.cs
            return audio;
        }

        static UIManager UIManagerPrefab()
        {
            GameObject root = Kit.Prefab("UIManager");
            UIManager ui = root.AddComponent<UIManager>();
            Kit.Set(ui, "m_canvasVersionName", Kit.Prefab("FrameCanvas"));
            GameObject eventObject = KitArt.Child("EventSystem", root.transform).gameObject;
            Kit.Set(ui, "m_eventSystem", eventObject.AddComponent<UnityEngine.EventSystems.EventSystem>());
            // The Rewired UI input module sits on the same object as the EventSystem.
            eventObject.AddComponent<RewiredUiInputModule>();
            var menuPanel = KitArt.Child("MenuPanel", root.transform).gameObject.AddComponent<CanvasGroup>();
            // At alpha 0 the menu panel stays active but invisible.
            menuPanel.alpha = 0f;
            Kit.Set(ui, "m_menuPanel", menuPanel);
            // The game over screen (shown on the player's death: GameManager.ShowDeathUI) with its restart button.
            GameObject gameOver = KitArt.Child("GameOverScreen", root.transform).gameObject;
            gameOver.SetActive(false);
            GameObject restart = KitArt.Child("RestartButton", gameOver.transform).gameObject;
            var restartButton = restart.AddComponent<UnityEngine.UI.Button>();
            Kit.Set(ui, "m_GameOverScreen", gameOver);
            Kit.Set(ui, "m_restartButton", restart);
            PauseMenu(ui);   // Scenes.MainMenu.cs
            // Restart starts a new run: the menu handler's LoadNewGame (the game over screen has the menu open).
            UnityEventTools.AddPersistentListener(restartButton.onClick, ((MainMenuHandler)Kit.Get(ui, "m_mainMenuHandler")).LoadNewGame);
            // The controls panel holds the key rebinding (RewiredInputHandler) with its controller layout, close warning and back buttons.
            GameObject control = (GameObject)Kit.Get(ui, "m_control");
            RewiredInputHandler input = control.AddComponent<RewiredInputHandler>();
            Kit.Set(input, "m_controllerLayoutButton", KitArt.Child("ControllerLayoutButton", control.transform).gameObject);
            GameObject closeWarning = KitArt.Child("CloseMenuWarning", control.transform).gameObject;
            closeWarning.SetActive(false);
            Kit.Set(input, "m_closeMenuWarning", closeWarning);
            Kit.Set(input, "m_backButton", KitArt.Child("BackButton", control.transform).gameObject);
            Kit.Set(ui, "m_inputHandler", input);
            // ControlsPanel runs after the input handler's buttons and warning are set on it.
            ControlsPanel(ui, input);   // Prefabs.Controls.cs
            // The end screen (tavern, cave, throne, funeral): its text and the menu / new run buttons, hidden until shown.
            GameObject endText = KitArt.Child("EndScreenText", root.transform).gameObject;
            Kit.Set(ui, "m_endframeText", endText.AddComponent<TMPro.TextMeshProUGUI>());
            Kit.Set(ui, "m_textObject", endText);
            // Each button with its ButtonHandler: the menu button, shown on every end screen, is selected as it appears; the
            // new run button (tavern and cave) lies below it.
            UnityEngine.UI.Button endMenu = Scenes.MenuButton("EndScreenMenu", root.transform);
            UnityEngine.UI.Button endNewRun = Scenes.MenuButton("EndScreenNewRun", root.transform);
            // Only the menu button is selected when it is enabled.
            Kit.Set(endMenu.GetComponent<ButtonHandler>(), "m_selectedOnEnable", true);
            // The two buttons link to each other both ways, so the player can move down from the
            // menu button and back up.
            Scenes.Navigate(endMenu, down: endNewRun);
            Scenes.Navigate(endNewRun, up: endMenu);
            Kit.Set(ui, "m_menuButton", endMenu);
            Kit.Set(ui, "m_newRunButton", endNewRun);
            // The quit and start fields receive the same two buttons as GameObjects, so each
            // button is referenced from two fields.
            Kit.Set(ui, "m_quitButton", endMenu.gameObject);
            Kit.Set(ui, "m_startButton", endNewRun.gameObject);
            // The end screen's text and buttons are hidden only after all the references to them
            // are stored.
            endText.SetActive(false);
            endMenu.gameObject.SetActive(false);
            endNewRun.gameObject.SetActive(false);
            return ui;
        }

        /// <summary>The in-game hints (the collection: Prefabs.Ui.cs).</summary>
        static HintManager HintManagerPrefab()
        {
            GameObject root = Kit.Prefab("HintManager");
            HintManager hints = root.AddComponent<HintManager>();
            Kit.Set(hints, "m_hintCollection", HintCollectionAsset());   // Prefabs.Ui.cs
            return hints;
        }

        static LootLog LootLogPrefab()
        {
            GameObject root = Kit.Prefab("LootLog");
            LootLog log = root.AddComponent<LootLog>();
            Kit.Set(log, "m_settings", Kit.Asset<LootSettings>("LootSettings"));
            return log;
        }

        /// <summary>One colour compound per tower segment (grey placeholders).</summary>
        static ColorLibrary ColorLibraryAsset()
        {
            ColorLibrary library = Kit.Asset<ColorLibrary>("ColorLibrary");
            // Eight compounds are built, all grey with black as the secondary colour.
            var segments = new ColorLibrary.ColorCompound[8];
            for (int i = 0; i < segments.Length; i++)
            {
                // The compound is held as object while its fields are written, then cast into the
                // array slot. If ColorCompound is a value type, this keeps the writes, since they
                // all go to one boxed instance.
                object compound = new ColorLibrary.ColorCompound();
                Kit.Set(compound, "m_mainColor", Color.gray);
                Kit.Set(compound, "m_secondaryColor", Color.black);
                segments[i] = (ColorLibrary.ColorCompound)compound;
            }
            Kit.Set(library, "m_segments", segments);
            return library;
        }

        /// <summary>Every camera shake of the library: a short shake that fades out (placeholder values).</summary>
        static CamShakeLibrary CamShakeLibraryAsset()
        {
            CamShakeLibrary library = Kit.Asset<CamShakeLibrary>("CamShakeLibrary");
            // The search takes every instance field, public or not. Only fields of type
            // CameraShakeProfile get a shake; any other field is skipped.
            foreach (System.Reflection.FieldInfo field in typeof(CamShakeLibrary).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
            {
                if (field.FieldType != typeof(CameraShakeProfile)) continue;
                // Substring(2) drops the first two characters of the field's name to name the
                // asset: "m_hit" gives "hit". A field name shorter than two characters would
                // throw.
                field.SetValue(library, CameraShake(field.Name.Substring(2)));
            }
            return library;
        }

        /// <summary>A camera shake: a short shake that fades out (placeholder values).</summary>
        static CameraShakeProfile CameraShake(string name)
        {
            CameraShakeProfile shake = Kit.Asset<CameraShakeProfile>(name);
            // The intensity curve falls linearly from 1 to 0, so halfway along it the intensity is
            // 0.5.
            Kit.Set(shake, "intensityProgression", AnimationCurve.Linear(0f, 1f, 1f, 0f));
            Kit.Set(shake, "amplitude", 1f);
            Kit.Set(shake, "frequency", 10f);
            Kit.Set(shake, "duration", 0.2f);
            return shake;
        }

        /// <summary>
        /// The price tag that hangs over a bought item (PickupItem.AddPriceTag): its text, kept readable when the item turns
        /// (DontFlipWithParent), and the tag that flies off when it is dropped (PriceTagValue).
        /// </summary>
        static GameObject PriceTagPrefab()
        {
            GameObject root = Kit.Prefab("PriceTag");
            PriceTagValue value = root.AddComponent<PriceTagValue>();
            Transform tag = KitArt.Child("Tag", root.transform);
            // DontFlipWithParent on the tag keeps the price text readable when the item turns.
            tag.gameObject.AddComponent<CharacterSystem.DontFlipWithParent>();
            Kit.Set(value, "m_oldPriceTag", tag.gameObject);
            Kit.Set(value, "m_Tag", KitArt.Child("Text", tag).gameObject.AddComponent<TMPro.TextMeshPro>());
            Transform flying = KitArt.Child("FlyingTag", root.transform);
            // The flying tag has its own Rigidbody2D and starts inactive, so physics moves it only
            // once it is switched on.
            flying.gameObject.AddComponent<Rigidbody2D>();
            flying.gameObject.SetActive(false);
            Kit.Set(value, "m_newPriceTag", flying.gameObject);
            Kit.Set(value, "m_value", KitArt.Child("Value", flying).gameObject.AddComponent<TMPro.TextMeshPro>());
            return root;
        }

        static DataLibrary DataLibraryAsset()
        {
            DataLibrary library = Kit.Asset<DataLibrary>("DataLibrary");
            // The spawn effect is a new prefab object with a particle system on it.
            Kit.Set(library, "m_spawnFX", Kit.Prefab("SpawnFX").AddComponent<ParticleSystem>());
            Kit.Set(library, "m_priceTag", PriceTagPrefab());
            Kit.Set(library, "m_wobbleFXMask", WobbleMaskPrefab());   // Prefabs.HeadRooms.cs
            Kit.Set(library, "m_bubble", BubblePrefab());   // Prefabs.Endgame.cs
            // The clip lists are filled after the library's other fields are set.
            KitSound.FillClipLists(library);
            return library;
        }
    }
}

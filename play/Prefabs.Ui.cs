// Dialogue, hints and sound content of the game scenes: the hint collection that HintManager spawns from (every hint
// kind; the waypoint at a gap that brings up the jump hint), the audio library that AudioManager draws its music from,
// the panel that asks to keep a new resolution (ConfirmResolutionPanel) and a talking painting (PaintingTalk) for a room.
using System.Collections.Generic;
using LuckyTower.RoomGeneration;
using LuckyTower.UI;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The in-game hints: the move hint (shown at the start of a run until the player walks), then the others.</summary>
        public static HintCollection HintCollectionAsset()
        {
            HintCollection collection = Kit.Asset<HintCollection>("HintCollection");
            // The entry is held as object and cast only when it is added, so Kit.Set writes its
            // private field on the same instance that ends up in the list.
            object hint = new Hint();
            // The move hint sits 2.5 units above the player, with its two key glyphs half a unit
            // to either side of the hint's centre.
            MoveHint move = HintPrefab<MoveHint>("MoveHint", new Vector2(0f, 2.5f));
            KeyGlyph(move.transform, RewiredInputHandler.ButtonMapperActions.MoveLeft, new Vector3(-0.5f, 0f, 0f));
            KeyGlyph(move.transform, RewiredInputHandler.ButtonMapperActions.MoveRight, new Vector3(0.5f, 0f, 0f));
            Kit.Set(hint, "m_hint", move);
            // The move hint must be entry 0 before AddHints runs, because AddHints reads it back
            // from Hints[0] to chain the jump hint after it.
            Kit.Set(collection, "m_hints", new List<Hint> { (Hint)hint });
            AddHints(collection);
            return collection;
        }

        #region The hints after the move hint
        /// <summary>
        /// The other hints, in the collection's order. Each hint's m_triggerBefore holds the hints that the collection
        /// spawns only once it is done (the move hint first, then the jump hint). Priority: a hint shows only over a
        /// lower one. EnterDoor and EnterAlcove are the rooms' own (not spawned; the hideouts hold EnterAlcove, Prefabs.HideOut.cs,
        /// no room holds EnterDoor yet), and no
        /// waypoint raises ThrowAtLever yet. The hints whose code disallows other input while they show freeze the game
        /// under CameraManager's vignette until done (Jump skips them: their skip text). The headroom hint shows on the pillar
        /// walk in Von Wanst's head (VonWanstHeadManager's events) for as long as the head room lasts.
        /// </summary>
        static void AddHints(HintCollection collection)
        {
            // This relies on HintCollectionAsset having placed the move hint alone at index 0.
            HintObject move = collection.Hints[0].HintObject;
            // The third argument is the priority. For example, the talk hint (10) can show over
            // the swap hint (8), but the stair hint (2) cannot show over either.
            JumpHint jump = HintPrefab<JumpHint>("JumpHint", new Vector2(0f, 2f), 3);
            // The jump hint waits for the event name that JumpWaypoint gives its waypoint, so the
            // two strings must stay equal.
            Kit.Set(jump, "m_hintTriggerName", "JumpGap");
            AttackHint attack = HintPrefab<AttackHint>("AttackHint", new Vector2(0f, 2.5f), 5);
            GrabHint grab = HintPrefab<GrabHint>("GrabHint", new Vector2(0f, 1.5f), 3);
            FullHandGrabHint fullHand = HintPrefab<FullHandGrabHint>("FullHandGrabHint", new Vector2(0f, 1.5f), 4);
            DropHint drop = HintPrefab<DropHint>("DropHint", new Vector2(0f, 2.5f), 3);
            SwapHint swap = HintPrefab<SwapHint>("SwapHint", new Vector2(0f, 2.5f), 8);
            ThrowHint throwHint = HintPrefab<ThrowHint>("ThrowHint", new Vector2(0f, 2.5f), 5);
            ThrowAtLeverHint throwAtLever = HintPrefab<ThrowAtLeverHint>("ThrowAtLeverHint", new Vector2(0f, 2f), 6);
            Kit.Set(throwAtLever, "m_hintTriggerName", "ThrowAtLever");
            HitLeverHint hitLever = HintPrefab<HitLeverHint>("HitLeverHint", new Vector2(0f, 1.5f), 5);
            DrinkPotionHint drinkPotion = HintPrefab<DrinkPotionHint>("DrinkPotionHint", new Vector2(0f, 2.5f), 8);
            ThrowPotionHint throwPotion = HintPrefab<ThrowPotionHint>("ThrowPotionHint", new Vector2(0f, 2.5f), 6);
            LootHint loot = HintPrefab<LootHint>("LootHint", new Vector2(0f, 2.5f), 8);
            LootCoinHint lootCoin = HintPrefab<LootCoinHint>("LootCoinHint", new Vector2(0f, 2.5f), 5);
            OpenChestHint openChest = HintPrefab<OpenChestHint>("OpenChestHint", new Vector2(0f, 1.5f), 4);
            StairHint stair = HintPrefab<StairHint>("StairHint", new Vector2(0f, 2f), 2);
            // The stair hint keeps its two button objects as children of its own transform.
            Kit.Set(stair, "m_leftButton", KitArt.Child("LeftButton", stair.transform).gameObject);
            Kit.Set(stair, "m_rightButton", KitArt.Child("RightButton", stair.transform).gameObject);
            TalkHint talk = HintPrefab<TalkHint>("TalkHint", new Vector2(0f, 2.5f), 10);
            talk.gameObject.AddComponent<LuckyTower.CharacterSystem.DontFlipWithParent>();
            UnequipHint unequip = HintPrefab<UnequipHint>("UnequipHint", new Vector2(0f, 2.5f), 8);
            EquipArmorHint equipArmor = HintPrefab<EquipArmorHint>("EquipArmorHint", new Vector2(0f, 2.5f), 8);
            EquipArmorFloorHint equipArmorFloor = HintPrefab<EquipArmorFloorHint>("EquipArmorFloorHint", new Vector2(0f, 1.5f), 4);
            EquipGoldSackHint equipGoldSack = HintPrefab<EquipGoldSackHint>("EquipGoldSackHint", new Vector2(0f, 2.5f), 8);
            EquipGoldSackFloorHint equipGoldSackFloor = HintPrefab<EquipGoldSackFloorHint>("EquipGoldSackFloorHint", new Vector2(0f, 1.5f), 4);
            EquipCoinFloorHint equipCoinFloor = HintPrefab<EquipCoinFloorHint>("EquipCoinFloorHint", new Vector2(0f, 1.5f), 4);
            EquipToothHint equipTooth = HintPrefab<EquipToothHint>("EquipToothHint", new Vector2(0f, 2.5f), 8);
            EquipToothFloorHint equipToothFloor = HintPrefab<EquipToothFloorHint>("EquipToothFloorHint", new Vector2(0f, 1.5f), 4);
            EnterDoorHint enterDoor = HintPrefab<EnterDoorHint>("EnterDoorHint", new Vector2(0f, 3f), 2);
            // The room-held door hint is kept out of spawning, as EnterAlcoveHintPrefab does for
            // the alcove hint.
            Kit.Set(enterDoor, "m_dontInitialize", true);
            // With a null parent, the collection's copy of the alcove hint is a root prefab, not a
            // child of any hideout.
            EnterAlcoveHint enterAlcove = EnterAlcoveHintPrefab(null);
            HeadroomHint headroom = HintPrefab<HeadroomHint>("HeadroomHint", new Vector2(0f, 2f), 6);
            Kit.Set(headroom, "m_moveWithPlayer", true);   // over the monkey (the player left outside is inactive while he is in his head)

            // These lists replace the empty m_triggerBefore lists that HintPrefab set. Each one
            // names the single hint that follows the one it is set on.
            Kit.Set(move, "m_triggerBefore", new List<HintObject> { jump });
            Kit.Set(grab, "m_triggerBefore", new List<HintObject> { fullHand });
            Kit.Set(drop, "m_triggerBefore", new List<HintObject> { swap });
            Kit.Set(attack, "m_triggerBefore", new List<HintObject> { throwHint });
            Kit.Set(hitLever, "m_triggerBefore", new List<HintObject> { throwAtLever });
            Kit.Set(drinkPotion, "m_triggerBefore", new List<HintObject> { throwPotion });
            Kit.Set(loot, "m_triggerBefore", new List<HintObject> { lootCoin });
            Kit.Set(equipArmor, "m_triggerBefore", new List<HintObject> { unequip });
            Kit.Set(equipGoldSack, "m_triggerBefore", new List<HintObject> { equipCoinFloor });
            // Swap appears both here and in the list below, so it freezes the game and is also
            // added to the collection.
            foreach (HintObject h in new HintObject[] { swap, loot, drinkPotion, equipArmor, equipGoldSack, equipTooth })
            {
                Kit.Set(h, "m_freezeGame", true);
                // This points m_skipText at the hint's SkipText child, which HintPrefab made and
                // switched off.
                Kit.Set(h, "m_skipText", KitArt.Child("SkipText", h.transform).gameObject);
            }
            // This array sets the collection's order after the move hint. It includes enterDoor
            // and enterAlcove, although they are not spawned.
            foreach (HintObject h in new HintObject[] { jump, attack, grab, fullHand, drop, swap, throwHint, throwAtLever, hitLever, drinkPotion, throwPotion,
                loot, lootCoin, openChest, stair, talk, unequip, equipArmor, equipArmorFloor, equipGoldSack, equipGoldSackFloor, equipCoinFloor,
                equipTooth, equipToothFloor, enterDoor, enterAlcove, headroom })
            {
                // Each entry is built the same way as the move hint's, as a boxed Hint whose
                // m_hint is set before it is cast into the list.
                object entry = new Hint();
                Kit.Set(entry, "m_hint", h);
                collection.Hints.Add((Hint)entry);
            }
        }

        /// <summary>
        /// This overload adds a priority but has no parent. Its two-argument call below resolves to
        /// the overload whose parent defaults to null.
        /// </summary>
        static T HintPrefab<T>(string name, Vector2 offset, int priority) where T : HintObject
        {
            T hint = HintPrefab<T>(name, offset);
            Kit.Set(hint, "m_priority", priority);
            return hint;
        }

        /// <summary>
        /// The enter-alcove hint: in the collection, and in the hideouts as the alcoves of the game's rooms hold it (parent),
        /// where it is not spawned (m_dontInitialize) and faces as the hideout's level element does.
        /// </summary>
        static EnterAlcoveHint EnterAlcoveHintPrefab(Transform parent)
        {
            // The alcove hint needs a parent, so it uses the parent overload and then sets its
            // priority on its own.
            EnterAlcoveHint hint = HintPrefab<EnterAlcoveHint>("EnterAlcoveHint", new Vector2(0f, 3f), parent);
            Kit.Set(hint, "m_priority", 3);
            Kit.Set(hint, "m_dontInitialize", true);
            hint.gameObject.AddComponent<LuckyTower.CharacterSystem.DontFlipWithParent>();
            return hint;
        }

        /// <summary>The waypoint at a gap element's edge whose player event ("JumpGap") brings up the jump hint.</summary>
        static void JumpWaypoint(LevelElement gap)
        {
            // The waypoint sits one unit left of the gap element's origin and one unit up.
            Transform t = KitArt.Child("JumpWaypoint", gap.transform, new Vector3(-1f, 1f, 0f));
            var trigger = t.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            // The trigger is half a unit wide and two units tall, centred on the waypoint.
            trigger.size = new Vector2(0.5f, 2f);
            Waypoint waypoint = t.gameObject.AddComponent<Waypoint>();
            // Only the player sets the waypoint off, so other bodies crossing the gap do not raise
            // the jump event.
            waypoint.WaypointTarget = Waypoint.WaypointTargets.PlayerOnly;
            waypoint.PlayerEventName = "JumpGap";
            waypoint.TrapPlatform = gap;
            waypoint.IgnoreLayer = true;   // the gap may lie past stairs, on a deeper layer than the waypoint's height tells
        }
        #endregion

        /// <summary>A hint prefab: the hint component with its name, its Animator (the "Appear" bool, the fade-out clip) and a blank sprite.</summary>
        static T HintPrefab<T>(string name, Vector2 offset, Transform parent = null) where T : HintObject
        {
            // A non-null parent puts the prefab under that transform, as the alcove hints in the
            // hideouts need.
            GameObject root = Kit.Prefab(name, parent);
            // "Appear" shows it; switched off, it fades out and the end of that clip (EndOfAnimation) destroys a hint that
            // is done (HintObject.FadeOut).
            var controller = new RuntimeAnimatorController { name = name + "Controller", defaultState = "hidden" };
            // Hidden is the default state, so a new hint starts invisible until Appear is set.
            controller.AddClip(new AnimationClip { name = "hidden", isLooping = true });
            controller.AddClip(new AnimationClip { name = "shown", isLooping = true });
            // The fade-out lasts 0.1 seconds, and its event fires at 0.1, the clip's last moment.
            var fadeOut = new AnimationClip { name = "fadeOut", length = 0.1f };
            fadeOut.AddEvent(new AnimationEvent { time = 0.1f, functionName = "EndOfAnimation" });
            controller.AddClip(fadeOut);
            controller.AddParameter("Appear", AnimatorControllerParameterType.Bool);
            // Appear set true moves to shown, and Appear set false moves to fadeOut. The same bool
            // drives both ways.
            controller.AddTransition("Appear", "shown", 0);
            controller.AddTransition("Appear", false, "fadeOut", 0);
            root.AddComponent<Animator>().runtimeAnimatorController = controller;
            T hint = root.AddComponent<T>();
            Kit.Set(hint, "m_hintName", name);
            Kit.Set(hint, "m_spriteOffset", offset);
            Kit.Set(hint, "m_triggerBefore", new List<HintObject>());
            // Only the blank sprite child is flipped. The hint's root and its other children keep
            // their facing.
            Kit.Set(hint, "m_objectsToFlip", new[] { KitArt.SpriteChild("Sprite", root.transform, Vector2.one).gameObject });
            GameObject skip = KitArt.Child("SkipText", root.transform).gameObject;
            // The skip text starts off, and only the hints given m_freezeGame in AddHints keep it
            // referenced for use.
            skip.SetActive(false);
            Kit.Set(hint, "m_skipText", skip);
            return hint;
        }

        /// <summary>A key glyph of the HUD (HUDButtonSetter): the sprite the action's button shows and its text.</summary>
        static void KeyGlyph(Transform parent, RewiredInputHandler.ButtonMapperActions action, Vector3 localPosition)
        {
            // The child's name comes from the enum value, so MoveLeft becomes "MoveLeftKey". The
            // glyph is half a unit square.
            SpriteRenderer key = KitArt.SpriteChild(action + "Key", parent, Vector2.one * 0.5f, localPosition);
            HUDButtonSetter glyph = key.gameObject.AddComponent<HUDButtonSetter>();
            glyph.ButtonType = action;
            // HUDButtonSetter switches the glyph's sprite through this resolver, and GlyphLibrary
            // supplies the library that the resolver draws from.
            glyph.ButtonSprite = key.gameObject.AddComponent<UnityEngine.U2D.Animation.SpriteResolver>();
            glyph.ButtonText = KitArt.Child("Text", key.transform).gameObject.AddComponent<TMPro.TextMeshPro>();
            GlyphLibrary(key.gameObject);   // Prefabs.Glyphs.cs
        }

        /// <summary>
        /// The player's interaction window (the A/S/D choice bubbles over the head): three action animators with their
        /// key sprites, the two talk keys, the text box it pushes up while open, the cloud puff and click sounds.
        /// </summary>
        public static InteractionWindow InteractionWindowContent(InteractionWindow window, Transform playerTextBox)
        {
            Transform t = window.transform;
            string[] slots = { "First", "Second", "Third" };
            for (int i = 0; i < 3; i++)
            {
                // The slots sit one unit apart: i = 0, 1 and 2 give x = -1, 0 and 1.
                Vector3 at = new Vector3(-1f + i, 0f, 0f);
                Animator action = KitArt.SpriteChild(slots[i] + "Action", t, Vector2.one * 0.6f, at).gameObject.AddComponent<Animator>();
                // The field name comes from the slot name, so "First" becomes
                // m_firstActionAnimator. The renamed slot and the window's field must match.
                Kit.Set(window, "m_" + slots[i].ToLower() + "ActionAnimator", action);
                // Each key sprite is 0.3 units square and sits half a unit below its action.
                Kit.Set(window, "m_" + slots[i].ToLower() + "KeyRenderer", KitArt.SpriteChild(slots[i] + "Key", t, Vector2.one * 0.3f, at + Vector3.down * 0.5f));
            }
            // The two talk keys flank the middle slot at x = ±0.3, on the same row as the key
            // sprites.
            Kit.Set(window, "m_talkFirstKeyRenderer", KitArt.SpriteChild("TalkFirstKey", t, Vector2.one * 0.3f, new Vector3(-0.3f, -0.5f, 0f)));
            Kit.Set(window, "m_talkThirdKeyRenderer", KitArt.SpriteChild("TalkThirdKey", t, Vector2.one * 0.3f, new Vector3(0.3f, -0.5f, 0f)));
            // The handler is added to the player's own text box object, not under the window.
            Kit.Set(window, "m_playerTextBox", playerTextBox.gameObject.AddComponent<TextboxPositionHandler>());
            // All six single and all-keys sprites get the same blank art.
            foreach (string key in new[] { "m_singleA", "m_singleS", "m_singleD", "m_allA", "m_allS", "m_allD" })
                Kit.Set(window, key, KitArt.Blank);
            // The cloud puff is a separate root prefab, not a child of the window.
            Kit.Set(window, "m_cloudFX", Kit.Prefab("CloudFX").AddComponent<ParticleSystem>());
            KitSound.FillClipLists(window);
            return window;
        }

        /// <summary>The music AudioManager plays: one silent minute-long track per kind.</summary>
        public static AudioLibrary AudioLibraryAsset()
        {
            AudioLibrary library = Kit.Asset<AudioLibrary>("AudioLibrary");
            Kit.Set(library, "m_dungeonMusic", new List<AudioClip> { Music("DungeonMusic") });
            Kit.Set(library, "m_monsterMusic", new List<AudioClip> { Music("MonsterMusic") });
            Kit.Set(library, "m_headroomMusic", Music("HeadroomMusic"));
            Kit.Set(library, "m_powderkegMusic", Music("PowderkegMusic"));
            // These five fields take an adjustable clip that wraps the music, not a bare
            // AudioClip.
            foreach (string field in new[] { "m_hunterMusic", "m_villageOutside", "m_villageInside", "m_monsterCave", "m_tavernMusic" })
            {
                Sound.AdjustableAudioClip clip = KitSound.Clip();
                // Substring(2) drops the "m_" prefix, so "m_hunterMusic" names its clip
                // "hunterMusic".
                Kit.Set(clip, "m_clip", Music(field.Substring(2)));
                Kit.Set(library, field, clip);
            }
            return library;
        }

        static AudioClip Music(string name)
        {
            // This gives 44100 × 60 = 2,646,000 stereo samples at 44.1 kHz, which is 60 seconds.
            // No data is written, so the clip is silent.
            return AudioClip.Create(name, 44100 * 60, 2, 44100, false);
        }

        /// <summary>
        /// The panel that asks to keep a resolution just applied (ConfirmResolutionPanel): the confirm button (selected
        /// when the panel shows), whose label counts down the seconds left (UI loca key "main_confirm"), and the revert
        /// button; it reverts by itself after 10 seconds.
        /// </summary>
        public static ConfirmResolutionPanel ConfirmResolutionPanelPrefab()
        {
            // The scope is disposed when the return inside it exits.
            using (EngineLoop.BuildingAssets())
            {
                GameObject root = Kit.Prefab("ConfirmResolutionPanel");
                UnityEngine.UI.Button confirm = Scenes.MenuButton("ConfirmButton", root.transform);
                UnityEngine.UI.Button revert = Scenes.MenuButton("RevertButton", root.transform);
                // Confirm and revert point at each other, so left and right move between the two
                // buttons.
                Scenes.Navigate(confirm, right: revert);
                Scenes.Navigate(revert, left: confirm);
                GameObject label = KitArt.Child("Text", confirm.transform).gameObject;
                ButtonHandler handler = confirm.GetComponent<ButtonHandler>();
                // The handler's settings name this label as the button's text, the label that the
                // panel's countdown writes into.
                Kit.Set(handler.Settings, "m_buttonName", label.AddComponent<TMPro.TextMeshProUGUI>());
                Kit.Set(label.AddComponent<LocalizeText>(), "m_key", "main_confirm");
                // The confirm button is the one selected when the panel is enabled, so a quick
                // press keeps the new resolution.
                Kit.Set(handler, "m_selectedOnEnable", true);
                ConfirmResolutionPanel panel = root.AddComponent<ConfirmResolutionPanel>();
                // The panel reverts after 10 seconds with no choice made.
                Kit.Set(panel, "m_revertTime", 10f);
                Kit.Set(panel, "m_confirmButton", handler);
                Kit.Set(panel, "m_revertButton", revert.GetComponent<ButtonHandler>());
                return panel;
            }
        }

        /// <summary>
        /// A painting on the wall that Wanst comments on (PaintingTalk, a DialogueTrigger): its trigger area on the
        /// floor in front of it; entering it opens the talk prompt, talking plays a "wanst_painting" line.
        /// </summary>
        public static PaintingTalk Painting(Transform parent, Vector3 localPosition)
        {
            Transform t = KitArt.Child("Painting", parent, localPosition);
            var area = t.gameObject.AddComponent<BoxCollider2D>();
            area.isTrigger = true;
            // The 2 × 2 area is raised by 1, so it spans y 0 to 2 and x −1 to 1, on the floor in
            // front of the painting.
            area.size = new Vector2(2f, 2f);
            area.offset = new Vector2(0f, 1f);
            // The art is 1.2 × 1, three units up, and 0.2 back in z, so it sits behind things at
            // depth 0.
            SpriteRenderer art = KitArt.SpriteChild("PaintingArt", t, new Vector2(1.2f, 1f), new Vector3(0f, 3f, 0.2f));
            // What the dialogue talks to: the painting on screen (the dialogue ends when it leaves the screen).
            CharacterAudioComponents audio = art.gameObject.AddComponent<CharacterAudioComponents>();
            Kit.Set(audio, "m_audioSource", art.gameObject.AddComponent<AudioSource>());
            Kit.Set(audio, "m_talkingToRenderer", art);
            PaintingTalk painting = t.gameObject.AddComponent<PaintingTalk>();
            // The dialogue options start as a fresh instance with default values.
            Kit.Set(painting, "m_dialogueOptions", new DialoguePriorityOptions());
            Kit.Set(painting, "m_audioComponents", audio);
            // Wanst's voice line about it (LocaDatabase key "wanst_painting_1_1"), an addressable clip per audio language.
            UnityEngine.AddressableAssets.Addressables.Register("wanst_painting_1_1_en", AudioClip.Create("wanst_painting_1_1_en", 44100 * 2, 1, 44100, false));
            return painting;
        }
    }
}

// The powder keg of Dungeon 4 (its trap elements): a keg (TrapPowderKeg) whose fuse starts once it is seen (its
// renderer visible, or the camera's trigger meeting its KegActivation, which takes the keg out of the room: it burns on
// after the player has left). The fuse clip's last event ("PlayFinalFuse") has Wanst say his last words, then the
// tower explodes: the main video player plays VideoLibrary.ExplodingTower and the player dies. Walking into the keg
// (or carrying its PickupItem off) puts the fuse out. Also the camera's parts that this needs: its video players and
// the trigger collider of the view. The keg item, used, is worn as the keg armour. Blank art, silent clips.
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using LuckyTower.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>Unity's "Ignore Raycast" layer: the camera's view trigger and what it meets (KegActivation).</summary>
        const int c_ignoreRaycastLayer = 2;

        /// <summary>Dungeon 4's powder keg among its trap elements.</summary>
        static void AddPowderKeg(SegmentManager.TowerSegment segment, SegmentConfiguration config)
        {
            // Builds Dungeon 4's powder-keg trap and the camera parts it relies on, and offers the
            // trap only to that segment. PowderKegElement builds the keg object: its player
            // trigger, and an idle-to-fuse animator whose clip ends in a PlayFinalFuse event. It
            // also adds the TrapPowderKeg component, wired to its renderers, sounds and item, and
            // a KegActivation child on layer 2. CameraVideoAndView puts the camera on the same
            // layer 2 and gives it a view trigger that meets nothing else, so the two triggers can
            // only find each other. VideoLibraryAsset supplies the exploding-tower clip.
            if (segment != SegmentManager.TowerSegment.DungeonFour) return;
            // The weight 2 counts against the other weighted trap elements in the segment's
            // configuration; every segment but DungeonFour has already returned above and gets no
            // keg.
            config.TrapElements.Add(new WeightedElement<LevelElement>(PowderKegElement(), 2f));
        }

        /// <summary>The video library: the exploding tower (3 s of blank film) and the towerverse film.</summary>
        static VideoLibrary VideoLibraryAsset()
        {
            VideoLibrary library = Kit.Asset<VideoLibrary>("VideoLibrary");
            // The clips carry only a name and a length, with no footage; 3.0 s is how long the
            // exploding tower runs.
            Kit.Set(library, "m_explodingTower", new VideoClip { name = "ExplodingTower", length = 3.0 });
            Kit.Set(library, "m_bubbleTransition", new VideoClip { name = "BubbleTransition", length = Scenes.FilmSeconds });   // the towerverse (Prefabs.Endgame.cs)
            return library;
        }

        /// <summary>The main camera's video players (main, backup: CameraManager finds them among its children) and the
        /// trigger of its view, which only what lies on the "Ignore Raycast" layer meets.</summary>
        static void CameraVideoAndView(GameObject cameraObject)
        {
            // i = 0 makes MainVideoPlayer and i = 1 makes BackupVideoPlayer, each a camera child
            // with its own VideoPlayer; playOnAwake is cleared so neither plays until something
            // starts it.
            for (int i = 0; i < 2; i++) KitArt.Child(i == 0 ? "MainVideoPlayer" : "BackupVideoPlayer", cameraObject.transform).gameObject.AddComponent<VideoPlayer>().playOnAwake = false;
            cameraObject.layer = c_ignoreRaycastLayer;
            var view = cameraObject.AddComponent<BoxCollider2D>();
            view.isTrigger = true;
            view.size = new Vector2(24f, 14f);
            // ~(1 << 2) sets every bit except bit 2, so every layer but Ignore Raycast is excluded
            // and the 24 by 14 view meets only colliders on layer 2, such as KegActivation.
            view.excludeLayers = ~(1 << c_ignoreRaycastLayer);
        }

        /// <summary>
        /// A floor with the keg: its trigger (the player walking into it), animator ("fuse" on the bool startFuse, the
        /// clip's end calling PlayFinalFuse), spark, burnt end, smoke, sound, the audio triggers of keg and fuse, the
        /// keg item and the KegActivation child (a weightless body whose trigger meets the camera's view).
        /// </summary>
        static LevelElement PowderKegElement()
        {
            LevelElement element = TrapElement("PowderKegTrap");
            Transform t = KitArt.Child("PowderKeg", element.transform, new Vector3(1f, 0f, 0f));
            var trigger = t.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(1f, 1.2f);
            // With a height of 1.2, the 0.6 offset lifts the box so it runs from the keg's base at
            // y 0 up to 1.2.
            trigger.offset = new Vector2(0f, 0.6f);
            RuntimeAnimatorController controller = Controller("PowderKeg", "idle", "fuse");
            controller.defaultState = "idle";
            controller.AddTransition("startFuse", true, "fuse", 0);
            // Index 1 is taken as the fuse clip, the second of the names given to Controller after
            // idle.
            AnimationClip fuse = controller.animationClips[1];
            fuse.length = 10.583f;
            // The event time equals the clip length, so PlayFinalFuse fires just as the 10.583 s
            // fuse clip ends; changing one of the two values without the other moves the event or
            // loses it.
            fuse.AddEvent(new AnimationEvent { time = 10.583f, functionName = "PlayFinalFuse" });
            t.gameObject.AddComponent<Animator>().runtimeAnimatorController = controller;
            AudioSource sound = t.gameObject.AddComponent<AudioSource>();
            sound.clip = KitSound.Silent;
            TrapPowderKeg keg = t.gameObject.AddComponent<TrapPowderKeg>();
            keg.OnDismantle = new UnityEvent();
            // Only the Player layer's bit is set, so this mask covers the player alone.
            Kit.Set(keg, "m_targetMask", (LayerMask)(1 << Layers.Player));
            Kit.Set(keg, "m_sparkRenderer", KitArt.SpriteChild("Spark", t, new Vector2(0.2f, 0.2f), new Vector3(0f, 1.4f, 0f)).gameObject);
            Kit.Set(keg, "m_visibilityRenderer", KitArt.SpriteChild("KegArt", t, new Vector2(0.9f, 1.1f), new Vector3(0f, 0.55f, 0f)));
            Kit.Set(keg, "m_audioSource", sound);
            Kit.Set(keg, "m_defuseClips", KitSound.Clips());
            GameObject kegSound = KitArt.Child("KegAudioTrigger", t).gameObject;
            // The keg's audio trigger object starts inactive, unlike the fuse's audio trigger
            // added below.
            kegSound.SetActive(false);
            Kit.Set(keg, "m_kegTrigger", kegSound.AddComponent<AudioTrigger>());
            Kit.Set(keg, "m_fuseTrigger", KitArt.Child("FuseAudioTrigger", t).gameObject.AddComponent<AudioTrigger>());
            // SpriteChild puts the art under the DefuseSmoke prefab's root, and stepping up to
            // .transform.parent hands the keg that prefab root rather than the sprite child.
            keg.powderKeg_Smoke = KitArt.SpriteChild("DefuseSmoke", Kit.Prefab("DefuseSmoke").transform, new Vector2(0.5f, 0.5f)).transform.parent.gameObject;
            Kit.Set(keg, "BurntEnd", KitArt.Child("BurntEnd", t, new Vector3(0f, 1.3f, 0f)).gameObject);
            // An empty array rather than null gives the keg no random objects.
            Kit.Set(keg, "m_randomObjects", new GameObject[0]);
            PickupItem item = PowderKegItemPrefab();
            // Passing false for worldPositionStays keeps the item's local placement relative to
            // the keg.
            item.transform.SetParent(t, false);
            Transform activation = KitArt.Child("KegActivation", t, new Vector3(0f, 0.5f, 0f));
            // Layer 2 is the only layer the camera's view does not exclude.
            activation.gameObject.layer = c_ignoreRaycastLayer;
            // Unity reports 2D trigger contacts only when one side has a Rigidbody2D, and
            // CameraVideoAndView gives the view collider none, so this body is what lets the two
            // triggers meet.
            activation.gameObject.AddComponent<Rigidbody2D>();
            var activationTrigger = activation.gameObject.AddComponent<BoxCollider2D>();
            activationTrigger.isTrigger = true;
            activationTrigger.size = new Vector2(0.5f, 0.5f);
            activation.gameObject.AddComponent<KegActivation>();
            return element;
        }

        /// <summary>
        /// The keg item (SpecialItemPowderKeg): hit, it puts its trap's fuse out; used, the user wears it (m_kegArmor, the keg
        /// armour); swung into a monster, it blows the tower up. Also in the item library.
        /// </summary>
        static PickupItem PowderKegItemPrefab()
        {
            PickupItem item = ItemPrefab("PowderKeg", (int)PickupItem.WeightSteps.Heavy, SoundMaterials.WOOD_SOLID_BIG);   // Prefabs.Items.cs
            SpecialItemPowderKeg keg = Special<SpecialItemPowderKeg>(item);
            Kit.Set(keg, "m_kegArmor", ArmourPrefab("PowderKegArmor", 1).GetComponent<Armor>());
            return item;
        }
    }
}

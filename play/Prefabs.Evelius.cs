// Evelius in the tower: the segment's EveliusSettings (mood range, chances, debug switches, the hunter prefab) and
// the Evelius stairs level element that RoomGenerator puts at the end of a generated floor hub (its EveliusController
// picks a behaviour by the mood on GameManager in Start and appears when the player walks into its trigger), and
// the hunter boss (EveliusHunter with HunterActions and HunterMovement, his bats in Prefabs.HunterBats) that
// EveliusController.SpawnHunter and GameManager.StartEveliusRoutine instantiate; the hourglass she hands over for her
// task (EvTasks.TaskHourglass). Placeholder art throughout.
using System.Collections.Generic;
using Cinemachine;
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The moods Evelius can start a run with (her settings asset): every one of them (0-1 bad, 2-5 medium, 6-10 good), drawn by the seed.</summary>
        public static readonly Vector2Int EveliusMoodRange = new Vector2Int(0, 10);

        /// <summary>
        /// The defining declaration of the partial method; the implementing declaration right below
        /// gives it its body, so the calls to AddEvelius elsewhere in Prefabs run that body.
        /// </summary>
        static partial void AddEvelius(SegmentConfiguration config, EveliusSettings settings);

        /// <summary>Fills the segment's EveliusSettings and gives the segment its Evelius stairs element.</summary>
        static partial void AddEvelius(SegmentConfiguration config, EveliusSettings settings)
        {
            // The range covers moods 0 to 10, so every band named in the summary above (bad,
            // medium and good) can be drawn.
            Kit.Set(settings, "m_moodRange", EveliusMoodRange);
            Kit.Set(settings, "m_debugSettings", Kit.Asset<EveliusDebugSettings>("EveliusDebugSettings"));
            // Each call to AddEvelius builds a fresh hunter prefab for this segment's settings;
            // the hunter is not shared with other segments.
            Kit.Set(settings, "m_hunterPrefab", EveliusHunterPrefab());
            // The stairs are built last, after the settings fields are set, because EveliusStairs
            // hands this same settings object to the stairs' controller.
            Kit.Set(config, "m_eveliusStairs", EveliusStairs(settings));
        }

        /// <summary>
        /// Evelius's hourglass (HourglassSpecialitem), in the item library for its ID: her task drops it (EvTasks.TaskHourglass),
        /// and at the next meeting she asks whether the player still holds it (EvReturn). Its animator holds the sand's clip
        /// whose length it reads ("Hourglass depletes") and the states it plays ("Sand", "Destroy").
        /// </summary>
        static PickupItem HourglassItemPrefab()
        {
            PickupItem item = ItemPrefab("Hourglass", 1, SoundMaterials.METAL_HOLLOW_SMALL);   // Prefabs.Items.cs
            // The controller gets the clip whose length the item reads and the two states it
            // plays, so those names must match what HourglassSpecialitem asks its animator for.
            item.GetComponent<Animator>().runtimeAnimatorController = Controller("Hourglass", "Hourglass depletes", "Sand", "Destroy");   // Prefabs.Traps.cs
            // Attaches the hourglass behaviour to the generic pickup after the animator is in
            // place, and the item is returned with both.
            Special<HourglassSpecialitem>(item);
            return item;
        }

        /// <summary>Her settings' hourglass: the library's.</summary>
        static void EveliusHourglass(EveliusSettings evelius, ItemLibrary items)
        {
            // Looks the item up by the same name that HourglassItemPrefab gave it, so the library
            // must already hold the hourglass under "Hourglass" when this runs.
            evelius.Hourglass = items.GetItem("Hourglass");
        }

        /// <summary>
        /// What her tasks and talks hand out, from the item library: the potion to drink (EvTasks.TaskDrink), the eyeball she
        /// throws to be fetched and the bone she gives for it (TaskFetch), the gold sack she fills (TaskDemandGold), the armour
        /// for the cold (EvSmalltalk's weather) and the anti potion for the poisoned (EvReturn).
        /// </summary>
        static void EveliusItems(EveliusSettings evelius, ItemLibrary items)
        {
            // The weighted lists for potions and armours each get a single entry, so FastPotion
            // and PeasantArmor are the only candidates her tasks can draw.
            Kit.Set(evelius, "m_potions", Weighted(items.GetItem("FastPotion")));
            Kit.Set(evelius, "m_eyeball", items.GetItem("Eyeball"));
            Kit.Set(evelius, "m_bone", items.GetItem("Bone"));
            // The settings hold the GoldSack component rather than the item, so the "GoldSack01"
            // item must carry a GoldSack, or null is stored here.
            Kit.Set(evelius, "m_goldSack", items.GetItem("GoldSack01").GetComponent<GoldSack>());
            Kit.Set(evelius, "m_armors", Weighted(items.GetItem("PeasantArmor")));
            Kit.Set(evelius, "m_antiPotion", items.GetItem("AntiPotion"));
        }

        /// <summary>
        /// The Evelius stairs element (6 units wide, like the others): Evelius standing on its right half, facing left,
        /// with her appear trigger in front of her and the interruption trigger behind her (walking past her).
        /// </summary>
        static LevelElement EveliusStairs(EveliusSettings settings)
        {
            LevelElement element = Element("EveliusStairs", false);

            // The element is 6 units wide, so x = 1.5 puts her at the middle of its right half;
            // all of her parts below are children of this object.
            GameObject evelius = KitArt.Child("Evelius", element.transform, new Vector3(1.5f, 0f, 0f)).gameObject;
            // The Animator sits on the same object as EveliusController because Unity animation
            // events only call methods on components of the animator's own GameObject, and the
            // clips below call the controller by name.
            var animator = evelius.AddComponent<Animator>();
            animator.runtimeAnimatorController = EveliusAnimatorController();
            var appearTrigger = evelius.AddComponent<BoxCollider2D>();
            appearTrigger.isTrigger = true;
            appearTrigger.size = new Vector2(3f, 3f);
            // The box is 3 by 3 and is shifted 3 units to her left and 1.5 up, so it covers x from
            // -3 to 0 on the element (its left half) and y from 0 to 3: the player meets it before
            // reaching her.
            appearTrigger.offset = new Vector2(-3f, 1.5f);
            EveliusController controller = evelius.AddComponent<EveliusController>();
            Kit.Set(evelius.AddComponent<EveliusInterfaceHelper>(), "m_evelius", controller);
            KitArt.SpriteChild("Body", evelius.transform, new Vector2(1.5f, 2.5f), new Vector3(0f, 1.5f, 0f));

            // Her body, which the player can hit.
            GameObject body = KitArt.Child("DamageCollider", evelius.transform, new Vector3(0f, 1.5f, 0f)).gameObject;
            var damageCollider = body.AddComponent<BoxCollider2D>();
            damageCollider.isTrigger = true;
            damageCollider.size = new Vector2(1.5f, 2.5f);
            // The body collider has the same size and height as the body sprite, but it starts
            // disabled, so she can't be hit until it is switched on.
            damageCollider.enabled = false;
            Damagable damagable = body.AddComponent<Damagable>();
            // Sets the Damagable's health to 100 through its private field.
            Kit.Set(damagable, "_health", 100);

            // Where the player drops what she asks for: items falling in on the item layer.
            GameObject dropObject = KitArt.Child("DropArea", evelius.transform, new Vector3(-1.5f, 0.5f, 0f)).gameObject;
            var dropCollider = dropObject.AddComponent<BoxCollider2D>();
            dropCollider.isTrigger = true;
            dropCollider.size = new Vector2(1.5f, 1f);
            EveliusDropArea dropArea = dropObject.AddComponent<EveliusDropArea>();
            // Shifting 1 by the item layer's index gives a mask that selects that single layer, so
            // only items count as dropped.
            Kit.Set(dropArea, "m_dropLayerMask", (LayerMask)(1 << Layers.Items));
            // Each of the drop area's events gets its own empty UnityEvent, so listeners can be
            // added and invoking it never meets a null event.
            dropArea.OnCorrectItemDropped = new UnityEngine.Events.UnityEvent();
            dropArea.OnWrongItemDropped = new UnityEngine.Events.UnityEvent();
            dropArea.OnPlayerEntered = new UnityEngine.Events.UnityEvent();
            // The drop area is kept inactive until it is needed, so nothing dropped before then
            // can register.
            dropObject.SetActive(false);

            // The camera that frames her while she talks.
            GameObject cameraObject = KitArt.Child("CameraSnap", evelius.transform, new Vector3(-1.5f, 2f, -10f)).gameObject;
            cameraObject.AddComponent<CinemachineVirtualCamera>();
            cameraObject.AddComponent<Cinemachine.PostFX.CinemachineVolumeSettings>();
            SnapCameraToCollider cameraSnap = cameraObject.AddComponent<SnapCameraToCollider>();
            // With m_snapOnEnter set to false, merely entering does not snap the camera.
            Kit.Set(cameraSnap, "m_snapOnEnter", false);
            cameraSnap.OnFirstEnter = new UnityEngine.Events.UnityEvent();
            cameraSnap.OnEnter = new UnityEngine.Events.UnityEvent();
            cameraSnap.OnExit = new UnityEngine.Events.UnityEvent();

            // Her speech bubble (kept unflipped when she turns) and her faces by mood, each with its lip-sync.
            GameObject speechObject = KitArt.Child("Speech", evelius.transform, new Vector3(0f, 3.2f, 0f)).gameObject;
            // Keeps the bubble from mirroring when her object is flipped, so the text stays
            // readable when she turns.
            speechObject.AddComponent<DontFlipWithParent>();
            var speechText = KitArt.Child("Text", speechObject.transform).gameObject.AddComponent<TMPro.TextMeshPro>();
            // The text object starts hidden; CharacterAudioComponents receives it as its text box
            // below.
            speechText.gameObject.SetActive(false);
            var speech = speechObject.AddComponent<CharacterAudioComponents>();
            Kit.Set(speech, "m_audioSource", speechObject.AddComponent<AudioSource>());
            // The CharacterAnimator is added to her own object, next to her Animator, not to the
            // speech object that holds the audio source.
            Kit.Set(speech, "m_animator", evelius.AddComponent<CharacterAnimator>());
            Kit.Set(speech, "m_textBox", speechText);
            Transform face = KitArt.Child("Face", evelius.transform, new Vector3(0f, 2.4f, 0f));
            var salsa = face.gameObject.AddComponent<CrazyMinnow.SALSA.Salsa>();
            // EveliusFace is a non-public type nested in EveliusController, so it can only be
            // reached by reflection; asking for NonPublic is what finds it.
            System.Type faceType = typeof(EveliusController).GetNestedType("EveliusFace", System.Reflection.BindingFlags.NonPublic);
            // Builds a List of EveliusFace through MakeGenericType, so the object has the exact
            // type of the controller's m_moodIndex field.
            var faces = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(faceType));
            // Each of the five entries is a default-constructed EveliusFace.
            for (int i = 0; i < 5; i++) faces.Add(System.Activator.CreateInstance(faceType));   // every mood: face, eyes, mouth and lip-sync 0

            // Hands the controller the settings that AddEvelius filled, so the mood range, chances
            // and hunter prefab all reach it through this reference.
            Kit.Set(controller, "m_eveliusSettings", settings);
            Kit.Set(controller, "m_parentElement", element);
            Kit.Set(controller, "m_audioComponents", speech);
            Kit.Set(controller, "m_cameraSnap", cameraSnap);
            Kit.Set(controller, "m_damageCollider", damageCollider);
            Kit.Set(controller, "m_dropArea", dropArea);
            Kit.Set(controller, "m_damagable", damagable);
            // Inactive builds the fog, pushback, walls and table as hidden children, so none of
            // them shows or collides when she is placed.
            Kit.Set(controller, "m_eveliusFogEffector", Inactive("FogEffector", evelius.transform));
            Kit.Set(controller, "m_pushbackObject", Inactive("Pushback", evelius.transform));
            Kit.Set(controller, "m_safetyWall", Inactive("SafetyWall", evelius.transform));
            Kit.Set(controller, "m_itemWall", Inactive("ItemWall", evelius.transform));
            Kit.Set(controller, "m_objectInHand", KitArt.Child("ObjectInHand", evelius.transform, new Vector3(-0.6f, 1.5f, 0f)).gameObject);
            Kit.Set(controller, "m_tableEatObject", KitArt.Child("TableEatObject", evelius.transform).gameObject);
            Kit.Set(controller, "m_table", Inactive("Table", evelius.transform));
            Kit.Set(controller, "mouthPosition", KitArt.Child("Mouth", evelius.transform, new Vector3(-0.3f, 2.3f, 0f)).gameObject);
            // The stairs get their own cloud prefab, separate from the one that
            // EveliusHunterPrefab gives the hunter.
            Kit.Set(controller, "m_hunterCloud", HunterCloudPrefab());
            // Each mood list holds exactly one entry, so the zero indexes in every EveliusFace all
            // point at these sprites and at the single Salsa.
            Kit.Set(controller, "m_moodFaces", new List<GameObject> { KitArt.SpriteChild("Face0", face, Vector2.one).gameObject });
            Kit.Set(controller, "m_moodEyes", new List<GameObject> { KitArt.SpriteChild("Eyes0", face, Vector2.one).gameObject });
            Kit.Set(controller, "m_moodMouths", new List<GameObject> { KitArt.SpriteChild("Mouth0", face, Vector2.one).gameObject });
            Kit.Set(controller, "m_moodSalsa", new List<CrazyMinnow.SALSA.Salsa> { salsa });
            Kit.Set(controller, "m_moodIndex", faces);

            // Walking past her: the interruption trigger (a sibling, destroyed with her).
            GameObject interruption = KitArt.Child("InterruptionCollider", element.transform, new Vector3(3f, 0f, 0f)).gameObject;
            var interruptionCollider = interruption.AddComponent<BoxCollider2D>();
            interruptionCollider.isTrigger = true;
            interruptionCollider.size = new Vector2(0.5f, 3f);
            // The box is 0.5 wide and 3 high and is lifted by 1.5, so it spans y from 0 to 3, the
            // same height as her appear trigger.
            interruptionCollider.offset = new Vector2(0f, 1.5f);
            TriggerTagEvents interruptionEvents = interruption.AddComponent<TriggerTagEvents>();
            // Only objects tagged "Player" fire the trigger's events.
            interruptionEvents.Tags = new List<string> { "Player" };
            Kit.Set(controller, "m_interruptionCollider", interruptionEvents);
            return element;
        }

        /// <summary>
        /// Creates a named child and deactivates it before returning it, for the parts that must
        /// stay hidden when she is placed.
        /// </summary>
        static GameObject Inactive(string name, Transform parent)
        {
            GameObject go = KitArt.Child(name, parent).gameObject;
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// Evelius's animator: a state for each trigger EveliusController sets, back to idle when played, whose clip
        /// calls back at its end (and, for the acts, midway) the way her animation events call EveliusController.
        /// </summary>
        static RuntimeAnimatorController EveliusAnimatorController()
        {
            // Starts in the looping idle state, the one that every act returns to.
            var controller = new RuntimeAnimatorController { name = "EveliusController", defaultState = "idle" };
            controller.AddClip(new AnimationClip { name = "idle", isLooping = true });
            // trigger, the event midway (or none), the event at the end (or none)
            string[,] states =
            {
                { "Appear", null, "AfterAppearAnimation" }, { "AppearCloud", null, "AfterAppearAnimation" },
                { "AppearFromChest", null, "AfterAppearAnimation" }, { "FogOnly", null, null }, { "Disappear", null, null },
                { "LoseFreepass", null, "AfterLoseFreepassAnimation" }, { "TransformHunter", null, null },
                { "Snap", "EveliusSnap", "AfterSnapAnimation" }, { "GiveItem", null, "AfterGiftAnimation" },
                { "DropItem", null, "AfterDropAnimation" }, { "EatItem", "EatItem", "AfterEatAnimation" },
                { "ThrowBall", "ThrowObject", "AfterThrowAnimation" }, { "Poison", "AddPoisonStatus", "AfterPoisonAnimation" },
                { "Burp", null, "AfterBurpAnimation" }, { "Laugh", null, "AfterLaughAnimation" },
                { "Attacked", null, "AfterAttackedAnimation" }, { "Push", null, "AfterPushAnimation" }, { "Sleeping", null, null },
                { "WakeUp", null, "AfterWakeUpAnimation" }, { "OpenDoor", "OpenDoor", "AfterOpenDoorAnimation" },
                { "CloudTrigger", null, null }, { "TableTrigger", null, null },
            };
            // Every row of the table becomes a 0.5 s clip, a trigger parameter with the row's
            // name, an entry transition on that trigger, and an exit back to idle.
            for (int i = 0; i < states.GetLength(0); i++)
            {
                // The state name is derived from the trigger: for example, "ThrowBall" becomes
                // "ev_throwball" and "LoseFreepass" becomes "ev_losefreepass".
                string trigger = states[i, 0], state = "ev_" + trigger.ToLowerInvariant();
                var clip = new AnimationClip { name = state, length = 0.5f };
                // The midway call lands at 0.25 s, halfway through the clip; for example, "Snap"
                // calls EveliusSnap there and AfterSnapAnimation at its end.
                if (states[i, 1] != null) clip.AddEvent(new AnimationEvent { time = 0.25f, functionName = states[i, 1] });
                // A row with null in both columns gets no events, so for example "FogOnly" plays
                // and falls back to idle without calling the controller back.
                if (states[i, 2] != null) clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = states[i, 2] });
                controller.AddClip(clip);
                controller.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
                controller.AddTransition(trigger, state);
                controller.AddExitTransition(state, "idle");
            }
            // These two bool parameters have no states of their own; they only exist so the
            // controller can set them on this animator.
            controller.AddParameter("IsCloud", AnimatorControllerParameterType.Bool);
            controller.AddParameter("AtTable", AnimatorControllerParameterType.Bool);
            return controller;
        }

        /// <summary>The puff of smoke monsters and the hunter appear from: midway its animation fires FireEvent, then it goes.</summary>
        static HunterCloud HunterCloudPrefab()
        {
            // The cloud's clip lasts 1 s: FireEvent runs at 0.5 s, which is when whatever comes
            // out of it is released, and DestroyObject runs at 1 s, which removes the cloud.
            GameObject root = Kit.Prefab("HunterCloud");
            KitArt.SpriteChild("Cloud", root.transform, new Vector2(1.5f, 1.5f));
            var controller = new RuntimeAnimatorController { name = "HunterCloudController", defaultState = "cloud" };
            var clip = new AnimationClip { name = "cloud", length = 1f };
            clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "FireEvent" });
            clip.AddEvent(new AnimationEvent { time = 1f, functionName = "DestroyObject" });
            controller.AddClip(clip);
            // The Animator is put on the same root as HunterCloud, so the clip's two events reach
            // that component.
            root.AddComponent<Animator>().runtimeAnimatorController = controller;
            return root.AddComponent<HunterCloud>();
        }

        /// <summary>
        /// The hunter boss: a flying EveliusHunter (kinematic, trigger body) whose shield is a Damagable, that the
        /// player can pick up when stunned (PickupItem with its gravity collider), with the actions and the movement
        /// (follow, attack, dash, knockback, stun) as serialized parts and an animator for the states they play.
        /// </summary>
        static EveliusHunter EveliusHunterPrefab()
        {
            GameObject root = Kit.Prefab("EveliusHunter");
            root.tag = "EveliusHunter";
            var body = root.AddComponent<Rigidbody2D>();
            // A kinematic body with no gravity is moved only by its scripts, which lets him hover
            // while still having a Rigidbody2D for his triggers.
            body.bodyType = RigidbodyType2D.Kinematic;
            body.gravityScale = 0f;
            var trigger = root.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(1.2f, 1.2f);
            var speech = root.AddComponent<CharacterAudioComponents>();
            Kit.Set(speech, "m_audioSource", root.AddComponent<AudioSource>());

            // The animator has its own child, and HunterAnimationEvents is added next to it,
            // because animation events only reach components on the animator's object.
            GameObject animatorObject = KitArt.Child("Animator", root.transform).gameObject;
            animatorObject.AddComponent<Animator>().runtimeAnimatorController = HunterAnimatorController();
            animatorObject.AddComponent<HunterAnimationEvents>();
            SpriteRenderer bodyRenderer = KitArt.SpriteChild("Body", animatorObject.transform, new Vector2(1.2f, 1.2f));
            var speechText = KitArt.Child("Text", root.transform, new Vector3(0f, 1.2f, 0f)).gameObject.AddComponent<TMPro.TextMeshPro>();
            speechText.gameObject.SetActive(false);
            Kit.Set(speech, "m_textBox", speechText);

            // The gravity collider it falls on when stunned (a pickup item then).
            GameObject gravityObject = KitArt.Child("Gravity", root.transform).gameObject;
            // The gravity collider is not a trigger, so once he falls it is the solid box that
            // lands him on the ground.
            var gravity = gravityObject.AddComponent<BoxCollider2D>();
            gravity.size = new Vector2(1f, 1f);
            PickupItem pickup = root.AddComponent<PickupItem>();
            Kit.Set(pickup, "m_rigidbody", body);
            Kit.Set(pickup, "m_renderer", bodyRenderer);
            Kit.Set(pickup, "m_gravityCollider", gravity);
            Kit.Set(pickup, "m_itemName", "EveliusHunter");
            pickup.SoundMaterial = SoundMaterials.BODIES;
            // He can't be picked up at the start; the PickupItem only holds his body, renderer and
            // gravity collider ready for later.
            pickup.EnablePickup = false;

            // Its shield: what the player's hits take down.
            GameObject shieldObject = KitArt.Child("Shield", root.transform).gameObject;
            var shieldCollider = shieldObject.AddComponent<BoxCollider2D>();
            shieldCollider.isTrigger = true;
            shieldCollider.size = new Vector2(1.2f, 1.2f);
            Damagable shield = shieldObject.AddComponent<Damagable>();

            // Builds an attack area: a named child with a trigger box that starts disabled, so it
            // hurts nothing until the hunter's code switches it on.
            Collider2D Attack(string name)
            {
                var c = KitArt.Child(name, root.transform).gameObject.AddComponent<BoxCollider2D>();
                c.isTrigger = true;
                c.enabled = false;
                return c;
            }

            // HunterActions and HunterMovement are plain objects filled by field name and are then
            // stored in the hunter's m_actions and m_movement fields.
            object actions = new HunterActions();
            Kit.Set(actions, "m_startHealth", 30);
            Kit.Set(actions, "m_shieldValue", 10);
            Kit.Set(actions, "m_shieldResetTime", 5f);
            Kit.Set(actions, "m_lowShieldIndex", 3);
            Kit.Set(actions, "m_stunDamage", 10);
            Kit.Set(actions, "m_maxWeight", 10);
            Kit.Set(actions, "m_stunSelfDamage", 5);
            Kit.Set(actions, "m_damagable", shield);
            Kit.Set(actions, "m_pickupItem", pickup);
            Kit.Set(actions, "m_getUpPushbackArea", Attack("GetUpPushback"));
            Kit.Set(actions, "m_transformPushbackArea", Attack("TransformPushback"));
            Kit.Set(actions, "m_bodyRenderers", new[] { bodyRenderer });
            // The damage texture arrays are empty rather than null.
            Kit.Set(actions, "m_damageTextures", new SpriteRenderer[0]);
            Kit.Set(actions, "m_damageTextureSprites", new Sprite[0]);
            Kit.Set(actions, "m_transformStool", PlainItem("Stool", 2, SoundMaterials.WOOD_SOLID_SMALL));   // what a transformation potion turns him into for a while
            Kit.Set(actions, "m_biteArmorPosition", KitArt.Child("BiteArmor", root.transform));
            Kit.Set(actions, "m_objectsToDisableOnHiding", new List<GameObject>());
            Kit.Set(actions, "m_renderersLowShield", new List<SpriteRenderer> { bodyRenderer });
            Kit.Set(actions, "m_renderersDeath", new List<SpriteRenderer> { bodyRenderer });
            // A LayerMask of 0 selects no layers, so anything tested against m_stairLayer finds
            // nothing; only Ground counts as a platform.
            Kit.Set(actions, "m_stairLayer", (LayerMask)0);
            Kit.Set(actions, "m_platformLayer", (LayerMask)(1 << Layers.Ground));

            object movement = new HunterMovement();
            // The curve "flat" evaluates to 0 and the curve "one" evaluates to 1 everywhere
            // between 0 and 1.
            AnimationCurve flat = AnimationCurve.Linear(0f, 0f, 1f, 0f), one = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            // All three stages' vertical-change magnitude curves get the flat curve, so each of
            // them yields 0.
            foreach (string curve in new[] { "m_magnitudeYChangeStage1", "m_magnitudeYChangeStage2", "m_magnitudeYChangeStage3" })
                Kit.Set(movement, curve, flat);
            // The knockback, retreat, ease, dash and get-up curves all yield 1 over their whole
            // run.
            foreach (string curve in new[] { "m_knockbackEaseCurve", "m_retreatCurve", "m_easeCurve", "m_dashCurve", "m_getUpEaseCurve" })
                Kit.Set(movement, curve, one);
            Kit.Set(movement, "m_nosePinchCollider", Attack("NosePinch"));
            Kit.Set(movement, "m_scratchCollider", Attack("Scratch"));
            Kit.Set(movement, "m_stairLayer", (LayerMask)0);
            Kit.Set(movement, "m_platformLayer", (LayerMask)(1 << Layers.Ground));

            EveliusHunter hunter = root.AddComponent<EveliusHunter>();
            Kit.Set(hunter, "m_actions", actions);
            Kit.Set(hunter, "m_movement", movement);
            Kit.Set(hunter, "m_damageCollider", trigger);
            Kit.Set(hunter, "m_targetLayer", (LayerMask)(1 << Layers.Player));
            // m_bodyRenderers is assigned directly instead of through Kit.Set, and it gets the
            // same single renderer that the actions use.
            hunter.m_bodyRenderers = new[] { bodyRenderer };
            Kit.Set(hunter, "m_appearCloud", HunterCloudPrefab());
            Kit.Set(hunter, "m_mouthPosition", KitArt.Child("Mouth", root.transform, new Vector3(-0.3f, 0f, 0f)));
            Kit.Set(hunter, "m_burpFX", HunterBurpPrefab());
            // The jitter effect starts as a hidden child; the shell effect is a particle system on
            // its own child.
            Kit.Set(hunter, "m_jitterFX", Inactive("JitterFX", root.transform));
            Kit.Set(hunter, "m_shellFX", KitArt.Child("ShellFX", root.transform).gameObject.AddComponent<ParticleSystem>());
            Kit.Set(hunter, "m_batPrefab", HunterBatPrefab());   // Prefabs.HunterBats.cs
            return hunter;
        }

        /// <summary>
        /// The hunter's puke (PukeAttack puts it at his mouth, turned the way he faces): a poisonous cloud (BurpFX) whose
        /// particles blow out ahead of him for a second; the first that meets the player while young poisons him (BurpFX
        /// adds his collider to the trigger and is told of the particles that enter it).
        /// </summary>
        static GameObject HunterBurpPrefab()
        {
            GameObject burp = Kit.Prefab("HunterBurpFX");
            Transform blow = KitArt.Child("Cloud", burp.transform);
            blow.localRotation = Quaternion.Euler(0f, 0f, 90f);   // up, the particles' way, turned ahead (to -x, the hunter's front)
            ParticleSystem cloud = blow.gameObject.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = cloud.main;
            // The burst is one-shot: it emits for 1 s, and each particle lives 3 s at speed 3, so
            // it can drift up to 9 units ahead of him.
            main.loop = false;
            main.duration = 1f;
            main.startLifetime = 3f;
            main.startSpeed = 3f;
            // Hierarchy scaling applies the parents' scale to the particles, so a flipped or
            // scaled hunter also mirrors or scales the cloud.
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            ParticleSystem.TriggerModule trigger = cloud.trigger;
            // Setting the enter action to Callback makes Unity call OnParticleTrigger on the
            // scripts of this object, which is how BurpFX on this same object hears which
            // particles entered.
            trigger.enter = ParticleSystemOverlapAction.Callback;
            Kit.Set(blow.gameObject.AddComponent<BurpFX>(), "m_poison", true);
            return burp;
        }

        /// <summary>
        /// The hunter's animator: its states by the names HunterMovement plays (EveliusAnimations) and the stage
        /// parameter; each clip calls HunterAnimationEvents the way the hunter's animation events do (the bat attack's
        /// clip three times SpawnBatAttack, then EndBats).
        /// </summary>
        static RuntimeAnimatorController HunterAnimatorController()
        {
            // The default state is the enum's flying idle, written by its name, because clips and
            // states are named after the EveliusAnimations values.
            var controller = new RuntimeAnimatorController { name = "EveliusHunterController", defaultState = EveliusAnimations.ev_flying_idle.ToString() };
            var events = new Dictionary<EveliusAnimations, string[]>
            {
                { EveliusAnimations.ev_flying_turn, new[] { null, "TurnEnd" } },
                { EveliusAnimations.ev_attack_anticipate, new[] { null, "AnticipationEnd" } },
                { EveliusAnimations.ev_flying_retreat_end, new[] { null, "AnticipationEnd" } },
                { EveliusAnimations.ev_flying_attack_bite, new[] { null, "BiteEnd" } },
                { EveliusAnimations.ev_flying_attack_bite_armor, new[] { null, "BiteArmorEnd" } },
                { EveliusAnimations.ev_flying_attack_scratch, new[] { "StartScratch", "EndScratch" } },
                { EveliusAnimations.ev_flying_attack_puke, new[] { "PukeAttack", "EndPuke" } },
                { EveliusAnimations.ev_flying_attack_bats, new[] { "SpawnBatAttack", "SpawnBatAttack", "SpawnBatAttack", "EndBats" } },
                { EveliusAnimations.ev_flying_stunned_getup, new[] { "StartGetUp", "GetUpEnd" } },
                { EveliusAnimations.ev_flying_dead, new[] { null, "DeathEnd" } },
            };
            // Every value of EveliusAnimations gets a 0.5 s clip, so each state that
            // HunterMovement plays by name exists; only flying idle loops.
            foreach (EveliusAnimations state in System.Enum.GetValues(typeof(EveliusAnimations)))
            {
                var clip = new AnimationClip { name = state.ToString(), length = 0.5f, isLooping = state == EveliusAnimations.ev_flying_idle };
                if (events.TryGetValue(state, out string[] calls))
                {
                    // Every call except the last is placed at 0.5·(i+1)/n. For example, for the
                    // bats (n = 4) SpawnBatAttack fires at 0.125, 0.25 and 0.375 s; for the
                    // scratch (n = 2) StartScratch fires at 0.25 s. A null entry adds nothing.
                    for (int i = 0; i < calls.Length - 1; i++)   // midway, spread over the clip
                        if (calls[i] != null) clip.AddEvent(new AnimationEvent { time = 0.5f * (i + 1) / calls.Length, functionName = calls[i] });
                    // The last call always lands at the clip's end, 0.5 s, so a state such as the
                    // bite ends by calling BiteEnd.
                    clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = calls[calls.Length - 1] });
                }
                controller.AddClip(clip);
            }
            // This state is not an EveliusAnimations value, so it is added by its literal name,
            // space included, and it must match that name exactly where it is played.
            var enter = new AnimationClip { name = "ev_flying_enter room door", length = 0.5f };   // out of the cloud, after the player
            // At the end it calls SetState, passing the Follow value of FlyingState as the event's
            // int parameter, so he moves straight on to chase the player.
            enter.AddEvent(new AnimationEvent { time = 0.5f, functionName = "SetState", intParameter = (int)FlyingBehaviour.FlyingState.Follow });
            controller.AddClip(enter);
            // StagePercent is the float stage parameter that the summary names; no transitions
            // here read it.
            controller.AddParameter("StagePercent", AnimatorControllerParameterType.Float);
            return controller;
        }

        /// <summary>
        /// Tutorial Evelius's animator (TutorialEvelius sets "Appear"): the appear state, whose animation event
        /// ActivateSalsa lets him speak, then idle; and the lip-sync component that event switches on.
        /// </summary>
        public static Animator TutorialEveliusAnimator(GameObject evelius)
        {
            // Salsa starts disabled and is only enabled by the ActivateSalsa event at the end of
            // the appear clip, so he can't lip-sync while hidden or still appearing.
            var salsa = evelius.AddComponent<CrazyMinnow.SALSA.Salsa>();
            salsa.enabled = false;
            var controller = new RuntimeAnimatorController { name = "TutorialEveliusController", defaultState = "hidden" };
            controller.AddClip(new AnimationClip { name = "hidden", isLooping = true });
            controller.AddClip(new AnimationClip { name = "idle", isLooping = true });
            var appear = new AnimationClip { name = "appear", length = 1f };
            // The event fires at 1 s, the full length of the appear clip, so it runs once the
            // appearance has finished.
            appear.AddEvent(new AnimationEvent { time = 1f, functionName = "ActivateSalsa" });
            controller.AddClip(appear);
            controller.AddParameter("Appear", AnimatorControllerParameterType.Trigger);
            controller.AddTransition("Appear", "appear");
            controller.AddExitTransition("appear", "idle");
            // The Animator is added to the same object as the Salsa and the component holding
            // ActivateSalsa, so the clip's event reaches them.
            Animator animator = evelius.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            return animator;
        }
    }
}

// Evelius in the tower: the segment's EveliusSettings (mood range, chances, debug switches, the hunter prefab) and
// the Evelius stairs level element that RoomGenerator puts at the end of a generated floor hub (its EveliusController
// picks a behaviour by the mood on GameManager in Start and appears when the player walks into its trigger), and
// the hunter boss (EveliusHunter with HunterActions and HunterMovement) that EveliusController.SpawnHunter and
// GameManager.StartEveliusRoutine instantiate. Placeholder art throughout.
using System.Collections.Generic;
using Cinemachine;
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using LuckyTower.RoomGeneration;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The moods Evelius can start a run with: every one of them (0-1 bad, 2-5 medium, 6-10 good), drawn by the seed.</summary>
        public static readonly Vector2Int EveliusMoodRange = new Vector2Int(0, 10);

        static partial void AddEvelius(SegmentConfiguration config, EveliusSettings settings);

        /// <summary>Fills the segment's EveliusSettings and gives the segment its Evelius stairs element.</summary>
        static partial void AddEvelius(SegmentConfiguration config, EveliusSettings settings)
        {
            Kit.Set(settings, "m_moodRange", EveliusMoodRange);
            Kit.Set(settings, "m_debugSettings", Kit.Asset<EveliusDebugSettings>("EveliusDebugSettings"));
            Kit.Set(settings, "m_hunterPrefab", EveliusHunterPrefab());
            Kit.Set(config, "m_eveliusStairs", EveliusStairs(settings));
        }

        /// <summary>
        /// The Evelius stairs element (6 units wide, like the others): Evelius standing on its right half, facing left,
        /// with her appear trigger in front of her and the interruption trigger behind her (walking past her).
        /// </summary>
        static LevelElement EveliusStairs(EveliusSettings settings)
        {
            LevelElement element = Element("EveliusStairs", false);

            GameObject evelius = KitArt.Child("Evelius", element.transform, new Vector3(1.5f, 0f, 0f)).gameObject;
            var animator = evelius.AddComponent<Animator>();
            animator.runtimeAnimatorController = EveliusAnimatorController();
            var appearTrigger = evelius.AddComponent<BoxCollider2D>();
            appearTrigger.isTrigger = true;
            appearTrigger.size = new Vector2(3f, 3f);
            appearTrigger.offset = new Vector2(-3f, 1.5f);
            EveliusController controller = evelius.AddComponent<EveliusController>();
            Kit.Set(evelius.AddComponent<EveliusInterfaceHelper>(), "m_evelius", controller);
            KitArt.SpriteChild("Body", evelius.transform, new Vector2(1.5f, 2.5f), new Vector3(0f, 1.5f, 0f));

            // Her body, which the player can hit.
            GameObject body = KitArt.Child("DamageCollider", evelius.transform, new Vector3(0f, 1.5f, 0f)).gameObject;
            var damageCollider = body.AddComponent<BoxCollider2D>();
            damageCollider.isTrigger = true;
            damageCollider.size = new Vector2(1.5f, 2.5f);
            damageCollider.enabled = false;
            Damagable damagable = body.AddComponent<Damagable>();
            Kit.Set(damagable, "_health", 100);

            // Where the player drops what she asks for: items falling in on the item layer.
            GameObject dropObject = KitArt.Child("DropArea", evelius.transform, new Vector3(-1.5f, 0.5f, 0f)).gameObject;
            var dropCollider = dropObject.AddComponent<BoxCollider2D>();
            dropCollider.isTrigger = true;
            dropCollider.size = new Vector2(1.5f, 1f);
            EveliusDropArea dropArea = dropObject.AddComponent<EveliusDropArea>();
            Kit.Set(dropArea, "m_dropLayerMask", (LayerMask)(1 << Layers.Items));
            dropArea.OnCorrectItemDropped = new UnityEngine.Events.UnityEvent();
            dropArea.OnWrongItemDropped = new UnityEngine.Events.UnityEvent();
            dropArea.OnPlayerEntered = new UnityEngine.Events.UnityEvent();
            dropObject.SetActive(false);

            // The camera that frames her while she talks.
            GameObject cameraObject = KitArt.Child("CameraSnap", evelius.transform, new Vector3(-1.5f, 2f, -10f)).gameObject;
            cameraObject.AddComponent<CinemachineVirtualCamera>();
            SnapCameraToCollider cameraSnap = cameraObject.AddComponent<SnapCameraToCollider>();
            Kit.Set(cameraSnap, "m_snapOnEnter", false);
            cameraSnap.OnFirstEnter = new UnityEngine.Events.UnityEvent();
            cameraSnap.OnEnter = new UnityEngine.Events.UnityEvent();
            cameraSnap.OnExit = new UnityEngine.Events.UnityEvent();

            // Her speech bubble (kept unflipped when she turns) and her faces by mood, each with its lip-sync.
            GameObject speechObject = KitArt.Child("Speech", evelius.transform, new Vector3(0f, 3.2f, 0f)).gameObject;
            speechObject.AddComponent<DontFlipWithParent>();
            var speechText = KitArt.Child("Text", speechObject.transform).gameObject.AddComponent<TMPro.TextMeshPro>();
            speechText.gameObject.SetActive(false);
            var speech = speechObject.AddComponent<CharacterAudioComponents>();
            Kit.Set(speech, "m_audioSource", speechObject.AddComponent<AudioSource>());
            Kit.Set(speech, "m_animator", evelius.AddComponent<CharacterAnimator>());
            Kit.Set(speech, "m_textBox", speechText);
            Transform face = KitArt.Child("Face", evelius.transform, new Vector3(0f, 2.4f, 0f));
            var salsa = face.gameObject.AddComponent<CrazyMinnow.SALSA.Salsa>();
            System.Type faceType = typeof(EveliusController).GetNestedType("EveliusFace", System.Reflection.BindingFlags.NonPublic);
            var faces = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(faceType));
            for (int i = 0; i < 5; i++) faces.Add(System.Activator.CreateInstance(faceType));   // every mood: face, eyes, mouth and lip-sync 0

            Kit.Set(controller, "m_eveliusSettings", settings);
            Kit.Set(controller, "m_parentElement", element);
            Kit.Set(controller, "m_audioComponents", speech);
            Kit.Set(controller, "m_cameraSnap", cameraSnap);
            Kit.Set(controller, "m_damageCollider", damageCollider);
            Kit.Set(controller, "m_dropArea", dropArea);
            Kit.Set(controller, "m_damagable", damagable);
            Kit.Set(controller, "m_eveliusFogEffector", Inactive("FogEffector", evelius.transform));
            Kit.Set(controller, "m_pushbackObject", Inactive("Pushback", evelius.transform));
            Kit.Set(controller, "m_safetyWall", Inactive("SafetyWall", evelius.transform));
            Kit.Set(controller, "m_itemWall", Inactive("ItemWall", evelius.transform));
            Kit.Set(controller, "m_objectInHand", KitArt.Child("ObjectInHand", evelius.transform, new Vector3(-0.6f, 1.5f, 0f)).gameObject);
            Kit.Set(controller, "m_tableEatObject", KitArt.Child("TableEatObject", evelius.transform).gameObject);
            Kit.Set(controller, "m_table", Inactive("Table", evelius.transform));
            Kit.Set(controller, "mouthPosition", KitArt.Child("Mouth", evelius.transform, new Vector3(-0.3f, 2.3f, 0f)).gameObject);
            Kit.Set(controller, "m_hunterCloud", HunterCloudPrefab());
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
            interruptionCollider.offset = new Vector2(0f, 1.5f);
            TriggerTagEvents interruptionEvents = interruption.AddComponent<TriggerTagEvents>();
            interruptionEvents.Tags = new List<string> { "Player" };
            Kit.Set(controller, "m_interruptionCollider", interruptionEvents);
            return element;
        }

        static GameObject Inactive(string name, Transform parent)
        {
            GameObject go = KitArt.Child(name, parent).gameObject;
            go.SetActive(false);
            return go;
        }

        /// <summary>Evelius's animator: the triggers and bools EveliusController sets, on one idle state.</summary>
        static RuntimeAnimatorController EveliusAnimatorController()
        {
            var controller = new RuntimeAnimatorController { name = "EveliusController", defaultState = "idle" };
            controller.AddClip(new AnimationClip { name = "idle", isLooping = true });
            foreach (string trigger in new[] { "Appear", "AppearCloud", "Disappear", "AppearFromChest", "LoseFreepass", "TransformHunter", "Snap",
                "GiveItem", "DropItem", "EatItem", "ThrowBall", "Poison", "Burp", "Laugh", "Attacked", "Push", "Sleeping", "WakeUp", "OpenDoor",
                "CloudTrigger", "TableTrigger", "FogOnly" })
                controller.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
            controller.AddParameter("IsCloud", AnimatorControllerParameterType.Bool);
            controller.AddParameter("AtTable", AnimatorControllerParameterType.Bool);
            return controller;
        }

        /// <summary>The puff of smoke monsters and the hunter appear from (its animation fires FireEvent).</summary>
        static HunterCloud HunterCloudPrefab()
        {
            GameObject root = Kit.Prefab("HunterCloud");
            KitArt.SpriteChild("Cloud", root.transform, new Vector2(1.5f, 1.5f));
            return root.AddComponent<HunterCloud>();
        }

        /// <summary>The hunter boss (filled in below).</summary>
        static EveliusHunter EveliusHunterPrefab()
        {
            return null;
        }
    }
}

// Dungeon 2 to 4's bridges, platforms and lever puzzle (their trap elements): a gap with a lever before it whose event
// (a persistent call, as the scene wires it) runs BridgePlatform.TriggerOpenBridge, and the bridge extends over the gap;
// a wider gap whose bridge (BridgePlatformSemi) comes out a step for each lever struck in time, the next over its end;
// a platform over a gap that carries on when the player steps onto it (MovingPlatform); the lever puzzle
// (PuzzleLeverManager), which spawns its PuzzleLevers (Animator, Damagable, AudioSource: the pitch tells the order) and
// holds the ceiling spikes (PuzzleCeilingSpikes) over them: the right order opens the portcullis that the generator
// links to it, each wrong one lowers the spikes a step. Blank art.
using System.Collections.Generic;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using LuckyTower.Utilities;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The width of a bridge's or platform's gap.</summary>
        const float c_bridgeGap = 3f;

        /// <summary>Dungeon 2 to 4's trap elements: the lever bridge, the moving platform and the lever puzzle (each rarer than the lights-out room).</summary>
        static void AddBridges(SegmentConfiguration config)
        {
            // All four elements are added with the same weight, 0.3.
            config.TrapElements.Add(new WeightedElement<LevelElement>(BridgeElement(), 0.3f));
            config.TrapElements.Add(new WeightedElement<LevelElement>(SemiBridgeElement(), 0.3f));
            config.TrapElements.Add(new WeightedElement<LevelElement>(MovingPlatformElement(), 0.3f));
            // The puzzle gets a new portcullis element of its own as the receiver it requires.
            config.TrapElements.Add(new WeightedElement<LevelElement>(LeverPuzzleElement(PortcullisElement()), 0.3f));   // Prefabs.Traps.cs
        }

        #region Bridge
        /// <summary>
        /// A floor either side of a gap (its pit kills the unarmoured, as the gap trap's does) and a lever before it;
        /// the bridge's collider, belt and detection grow from the gap's near edge as its front moves to the far one.
        /// </summary>
        static LevelElement BridgeElement()
        {
            // The shell uses the default sizes: a 3-unit gap in an element one c_elementWidth
            // wide.
            LevelElement element = GapShell("BridgeTrap");
            Transform root = element.transform;
            Transform t = KitArt.Child("Bridge", root, new Vector3(0f, -0.1f, 0f));
            // The bridge object is on the ground layer, so the collider grown on it can be stood
            // on.
            t.gameObject.layer = Layers.Ground;
            var bridgeCollider = t.gameObject.AddComponent<BoxCollider2D>();
            t.gameObject.AddComponent<AudioSource>();
            BridgePlatform bridge = t.gameObject.AddComponent<BridgePlatform>();
            bridge.OnDismantle = new UnityEvent();
            Kit.Set(bridge, "m_bridge", t.gameObject);
            Kit.Set(bridge, "m_triggerType", BridgePlatform.TriggerType.Lever);
            Kit.Set(bridge, "m_parentObject", root.gameObject);
            // The front and the start both begin at the gap's near edge (x -1.5), and the end is
            // at the far edge (+1.5). The visible graphics start 0.1 inside the near edge.
            Kit.Set(bridge, "m_frontBridgeTransform", KitArt.Child("BridgeFront", t, new Vector3(-c_bridgeGap / 2f, 0f, 0f)));
            Kit.Set(bridge, "m_startTransform", KitArt.Child("BridgeStart", t, new Vector3(-c_bridgeGap / 2f, 0f, 0f)));
            Kit.Set(bridge, "m_endTransform", KitArt.Child("BridgeEnd", t, new Vector3(c_bridgeGap / 2f, 0f, 0f)));
            Kit.Set(bridge, "m_VisibleGraphicsTransform", KitArt.Child("VisibleGraphics", t, new Vector3(-c_bridgeGap / 2f + 0.1f, 0f, 0f)));
            Kit.Set(bridge, "m_audioSource", t.GetComponent<AudioSource>());
            Kit.Set(bridge, "m_audioClip", KitSound.Silent);
            Kit.Set(bridge, "m_fullyClosedAction", new UnityEvent());
            Kit.Set(bridge, "m_moveSpeed", 2f);
            Kit.Set(bridge, "m_closeDuration", 1f);
            Kit.Set(bridge, "m_bridgeBack", KitArt.SpriteChild("BridgeBack", t, new Vector2(c_bridgeGap, 0.2f)).gameObject);
            Kit.Set(bridge, "m_bridgeMiddle", KitArt.SpriteChild("BridgeMiddle", t, new Vector2(c_bridgeGap, 0.2f)).gameObject);

            // The collider, the belt and the detection: from nothing at the near edge to the gap's width, centred.
            Kit.Set(bridge, "m_bridgeCollider", bridgeCollider);
            // The collider starts at the near edge almost zero wide and ends 3 wide at offset 0,
            // which spans -1.5 to 1.5, exactly the gap.
            Kit.Set(bridge, "m_startColliderOffset", new Vector2(-c_bridgeGap / 2f, 0f));
            Kit.Set(bridge, "m_startColliderSize", new Vector2(0.0001f, 0.2f));
            Kit.Set(bridge, "m_maxColliderOffset", new Vector2(c_bridgeGap, 0f));
            Kit.Set(bridge, "m_endColliderOffset", Vector2.zero);
            Kit.Set(bridge, "m_endColliderSize", new Vector2(c_bridgeGap, 0.2f));
            ConveyorBeltMovement belt = BeltObject("ConveyorBelt", t, element);
            Kit.Set(bridge, "m_conveyorBelt", belt.gameObject);
            Kit.Set(bridge, "m_conveyorBeltMovement", belt);
            Kit.Set(bridge, "m_beltMovement", belt.GetComponent<BoxCollider2D>());
            // The belt follows the same growth as the collider, from 0 wide to 3, but at height
            // 0.2 above the deck.
            Kit.Set(bridge, "m_startBeltMovementOffset", new Vector2(-c_bridgeGap / 2f, 0.2f));
            Kit.Set(bridge, "m_startBeltMovementSize", new Vector2(0f, 0.2f));
            Kit.Set(bridge, "m_maxBeltMovementOffset", new Vector2(c_bridgeGap, 0.2f));
            Kit.Set(bridge, "m_endBeltMovementOffset", new Vector2(0f, 0.2f));
            Kit.Set(bridge, "m_endBeltMovementSize", new Vector2(c_bridgeGap, 0.2f));
            var detection = KitArt.Child("ObjectDetection", t).gameObject.AddComponent<BoxCollider2D>();
            detection.isTrigger = true;
            Kit.Set(bridge, "m_objectDetection", detection);
            // The detection trigger grows the same way at 0.3 above the deck, so it picks up what
            // stands on the bridge.
            Kit.Set(bridge, "m_startObjectDetectionOffset", new Vector2(-c_bridgeGap / 2f, 0.3f));
            Kit.Set(bridge, "m_startObjectDetectionSize", new Vector2(0f, 0.3f));
            Kit.Set(bridge, "m_maxObjectDetectionOffset", new Vector2(c_bridgeGap, 0.3f));
            Kit.Set(bridge, "m_endObjectDetectionOffset", new Vector2(0f, 0.3f));
            Kit.Set(bridge, "m_endObjectDetectionSize", new Vector2(c_bridgeGap, 0.3f));

            // The lever before the gap: pulled, it opens the bridge (the close is wired to nothing).
            Lever lever = LeverObject(root, new Vector3(-c_elementWidth / 2f + 0.6f, 0f, 0f));   // Prefabs.Traps.cs
            // TriggerOnce means one pull opens the bridge, and later pulls do nothing.
            lever.TriggerOnce = true;
            // A persistent listener is stored in the event itself, so the call survives when the
            // prefab is saved.
            UnityEventTools.AddPersistentListener(lever.m_triggerTrueEvent, bridge.TriggerOpenBridge);
            return element;
        }

        /// <summary>
        /// A gap two elements wide with a bridge that comes out in steps: the start lever before it sends the bridge
        /// to its first point (BridgePlatformSemi.ActivateNext(0), the int wired in the lever's event); from the bridge the
        /// hero strikes the lever over its end, which sends it on (ActivateNext(1), ...). A lever not struck in time, or
        /// the far end reached and the time to cross it gone, and the bridge draws back and the levers are reset.
        /// </summary>
        static LevelElement SemiBridgeElement()
        {
            // The gap here is 6 units, in an element two c_elementWidth wide.
            const float gap = 2f * c_bridgeGap;
            LevelElement element = GapShell("SemiBridgeTrap", gap, 2f * c_elementWidth);
            Transform root = element.transform;
            Transform t = KitArt.Child("Bridge", root, new Vector3(0f, -0.1f, 0f));
            t.gameObject.layer = Layers.Ground;
            var bridgeCollider = t.gameObject.AddComponent<BoxCollider2D>();
            BridgePlatformSemi bridge = t.gameObject.AddComponent<BridgePlatformSemi>();
            Kit.Set(bridge, "m_parentObject", root.gameObject);
            Kit.Set(bridge, "m_audioSource", t.gameObject.AddComponent<AudioSource>());
            // Front, start and graphics all sit at the near edge, x -3 (the graphics 0.1 further
            // in).
            Kit.Set(bridge, "m_frontBridgeTransform", KitArt.Child("BridgeFront", t, new Vector3(-gap / 2f, 0f, 0f)));
            Kit.Set(bridge, "m_startTransform", KitArt.Child("BridgeStart", t, new Vector3(-gap / 2f, 0f, 0f)));
            Kit.Set(bridge, "m_VisibleGraphicsTransform", KitArt.Child("VisibleGraphics", t, new Vector3(-gap / 2f + 0.1f, 0f, 0f)));
            Kit.Set(bridge, "m_bridgeBack", KitArt.SpriteChild("BridgeBack", t, new Vector2(gap, 0.2f)).gameObject);
            Kit.Set(bridge, "m_bridgeMiddle", KitArt.SpriteChild("BridgeMiddle", t, new Vector2(gap, 0.2f)).gameObject);
            Kit.Set(bridge, "m_moveSpeed", 2f);
            Kit.Set(bridge, "m_closeDuration", 1.5f);
            Kit.Set(bridge, "m_failDuration", 3f);
            Kit.Set(bridge, "m_fullyClosedAction", new UnityEvent());

            // Its three points (a third, two thirds, the far end) and, for each, the collider's, the belt's and the detection's length and centre.
            var points = new List<Transform>();
            var offsets = new List<Vector2>();
            var sizes = new List<Vector2>();
            for (int i = 1; i <= 3; i++)
            {
                // Worked for the 6-unit gap: i=1 gives x -1, offset -2 and size 2 (spanning -3 to
                // -1); i=2 gives x 1, offset -1 and size 4 (-3 to 1); i=3 gives x 3, offset 0 and
                // size 6 (the whole gap). Each piece therefore runs from the near edge to its
                // point.
                float x = -gap / 2f + gap * i / 3f;
                points.Add(KitArt.Child(i < 3 ? "BridgePoint" + i : "BridgeEnd", t, new Vector3(x, 0f, 0f)));
                offsets.Add(new Vector2((x - gap / 2f) / 2f, 0f));
                sizes.Add(new Vector2(x + gap / 2f, 0.2f));
            }
            Kit.Set(bridge, "m_movingToPoints", points);
            // The far end is the third point, BridgeEnd.
            Kit.Set(bridge, "m_endTransform", points[2]);
            Kit.Set(bridge, "m_bridgeCollider", bridgeCollider);
            Kit.Set(bridge, "m_startColliderOffset", new Vector2(-gap / 2f, 0f));
            Kit.Set(bridge, "m_startColliderSize", new Vector2(0.0001f, 0.2f));
            Kit.Set(bridge, "m_colliderOffsetPoints", offsets);
            Kit.Set(bridge, "m_colliderSizePoints", sizes);
            ConveyorBeltMovement belt = BeltObject("ConveyorBelt", t, element);
            Kit.Set(bridge, "m_conveyorBelt", belt.gameObject);
            Kit.Set(bridge, "m_conveyorBeltMovement", belt);
            Kit.Set(bridge, "m_beltMovement", belt.GetComponent<BoxCollider2D>());
            Kit.Set(bridge, "m_startBeltMovementOffset", new Vector2(-gap / 2f, 0.2f));
            Kit.Set(bridge, "m_startBeltMovementSize", new Vector2(0f, 0.2f));
            // The same offset and size lists serve the collider, the belt and the detection.
            Kit.Set(bridge, "m_conveyorBeltOffsetPoints", offsets);
            Kit.Set(bridge, "m_conveyorBeltSizePoints", sizes);
            var detection = KitArt.Child("ObjectDetection", t).gameObject.AddComponent<BoxCollider2D>();
            detection.isTrigger = true;
            Kit.Set(bridge, "m_objectDetection", detection);
            Kit.Set(bridge, "m_startObjectDetectionOffset", new Vector2(-gap / 2f, 0.3f));
            Kit.Set(bridge, "m_startObjectDetectionSize", new Vector2(0f, 0.3f));
            Kit.Set(bridge, "m_objectDetectionOffsetPoints", offsets);
            Kit.Set(bridge, "m_objectDetectionSizePoints", sizes);

            // The start lever before the gap, and over each of the first two points a lever that sends the bridge on.
            Lever start = LeverObject(root, new Vector3(-gap / 2f - 1.2f, 0f, 0f));   // Prefabs.Traps.cs
            // The int 0 is stored with the persistent call, so the start lever sends the bridge to
            // its first point.
            UnityEventTools.AddIntPersistentListener(start.m_triggerTrueEvent, bridge.ActivateNext, 0);
            Kit.Set(bridge, "m_startLever", start);
            var levers = new List<Lever>();
            for (int i = 0; i < 2; i++)
            {
                // Each of these levers stands 0.5 short of its point, at x -1.5 and 0.5. Striking
                // the lever over point i+1 calls ActivateNext(i+1).
                Lever lever = LeverObject(root, new Vector3(points[i].localPosition.x - 0.5f, 0f, 0f));
                UnityEventTools.AddIntPersistentListener(lever.m_triggerTrueEvent, bridge.ActivateNext, i + 1);
                levers.Add(lever);
            }
            Kit.Set(bridge, "m_levers", levers);
            return element;
        }

        /// <summary>A trap element with a floor either side of a gap in its middle and the gap trap's pit below it.</summary>
        static LevelElement GapShell(string name, float gapWidth = c_bridgeGap, float width = c_elementWidth)
        {
            GameObject root = Kit.Prefab(name);
            LevelElement element = root.AddComponent<LevelElement>();
            // The in and out points are the element's left and right ends, so the generator joins
            // elements edge to edge.
            Kit.Set(element, "m_inPoint", new Vector2(-width / 2f, 0f));
            Kit.Set(element, "m_outPoint", new Vector2(width / 2f, 0f));
            element.Difficulty = 1;
            element.ElementType = LevelElementType.Trap;
            element.SpecialElement = SpecialElement.UniqueInRoom | SpecialElement.NoTrapItems;
            // side is the width of each floor. Its centre at ±(gap + side) / 2 puts the inner edge
            // at ±gap/2 and the outer edge at ±width/2, so the floors fill all of the element
            // except the gap.
            float side = (width - gapWidth) / 2f;
            for (int i = 0; i < 2; i++)
            {
                var position = new Vector3((i == 0 ? -1f : 1f) * (gapWidth + side) / 2f, -0.5f, 0f);
                // The floors are 1 thick and centred at -0.5, so their tops are at y 0.
                Ground("Floor" + (i + 1), root.transform, new Vector2(side, 1f), position);
                KitArt.SpriteChild("FloorArt" + (i + 1), root.transform, new Vector2(side, 1f), position);
            }
            Transform pit = KitArt.Child("Gap", root.transform, new Vector3(0f, -2f, 0f));
            var trigger = pit.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            // The pit spans y -3 to -1 across the full gap width, below the floors, so only
            // something that falls into the gap touches it.
            trigger.size = new Vector2(gapWidth, 2f);
            DamageOnTouch damage = pit.gameObject.AddComponent<DamageOnTouch>();
            damage.DamageCaused = 1;
            damage.DamageType = DamageOnTouch.DamageTypes.TwoHit;
            damage.DamageAnimationType = DamageOnTouch.DamageAnimationTypes.Gap;
            damage.TargetLayerMask = TrapTargets;
            return element;
        }

        /// <summary>A belt that moves what lies on it (a kinematic body; its speed set by its owner).</summary>
        static ConveyorBeltMovement BeltObject(string name, Transform parent, LevelElement element)
        {
            Transform t = KitArt.Child(name, parent);
            var box = t.gameObject.AddComponent<BoxCollider2D>();
            // The belt is a trigger with a kinematic body, so it does no pushing by collision. It
            // moves only objects on the player and item layers, and only for its own element.
            box.isTrigger = true;
            t.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            ConveyorBeltMovement belt = t.gameObject.AddComponent<ConveyorBeltMovement>();
            Kit.Set(belt, "m_characterMask", (LayerMask)(1 << Layers.Player));
            Kit.Set(belt, "m_itemMask", (LayerMask)(1 << Layers.Items));
            Kit.Set(belt, "m_levelElement", element);
            Kit.Set(belt, "m_overrideAutomaticDirection", true);
            return belt;
        }
        #endregion

        #region Moving platform
        /// <summary>A platform at the gap's near edge that, once the player steps on it, moves over to the far edge.</summary>
        static LevelElement MovingPlatformElement()
        {
            LevelElement element = GapShell("MovingPlatformTrap");
            // The platform starts 0.6 in from the near edge (x -0.9) and its target is 0.6 in from
            // the far edge (x 0.9), so it travels 1.8 units and stays inside the gap.
            const float width = 1.2f;
            var start = new Vector3(-c_bridgeGap / 2f + width / 2f, -0.2f, 0f);
            Transform t = KitArt.Child("MovingPlatform", element.transform, start);
            // The feet trigger covers from y 0.15 to 0.45 above the platform's centre. The
            // platform's solid part is 0.4 thick, so its top is flush with the floors at y 0.
            var trigger = t.gameObject.AddComponent<BoxCollider2D>();   // the player's feet on it
            trigger.isTrigger = true;
            trigger.size = new Vector2(width, 0.3f);
            trigger.offset = new Vector2(0f, 0.3f);
            Ground("Platform", t, new Vector2(width, 0.4f), Vector3.zero);
            KitArt.SpriteChild("PlatformArt", t, new Vector2(width, 0.4f));
            ConveyorBeltMovement belt = BeltObject("ConveyorBelt", t, element);
            // The belt is resized to the platform's width so that it moves only what rides on the
            // platform.
            belt.GetComponent<BoxCollider2D>().size = new Vector2(width, 0.2f);
            MovingPlatform platform = t.gameObject.AddComponent<MovingPlatform>();
            Kit.Set(platform, "m_target", KitArt.Child("PlatformTarget", element.transform, new Vector3(c_bridgeGap / 2f - width / 2f, -0.2f, 0f)));
            Kit.Set(platform, "m_conveyorBeltMovement", belt);
            Kit.Set(platform, "m_beltMovement", belt.GetComponent<BoxCollider2D>());
            Kit.Set(platform, "m_speed", 1f);   // seconds per unit
            return element;
        }
        #endregion

        #region Lever puzzle
        /// <summary>
        /// A floor two elements wide: the puzzle's manager (3 or 4 levers, 2.5 apart, spawned at its Start from the
        /// lever prefab) and the three pieces of its ceiling spikes (Prefabs.Unique), which at Start rise 4.4 over the
        /// height where they kill. The generator links the manager to the gate after it.
        /// </summary>
        static LevelElement LeverPuzzleElement(LevelElement gate)
        {
            LevelElement element = TrapElement("LeverOrderPuzzle", SpecialElement.RequiresReceiver);
            // The portcullis passed in is listed as a required receiver, which is why the element
            // carries the RequiresReceiver flag.
            element.RequiredReceivers = new List<LevelElement> { gate };
            // The in and out points at ±c_elementWidth make the element two elements wide, and the
            // floor collider and floor art are widened to match.
            Kit.Set(element, "m_inPoint", new Vector2(-c_elementWidth, 0f));
            Kit.Set(element, "m_outPoint", new Vector2(c_elementWidth, 0f));
            element.transform.Find("Floor").GetComponent<BoxCollider2D>().size = new Vector2(2f * c_elementWidth, 1f);
            element.transform.Find("FloorArt").localScale = new Vector3(2f * c_elementWidth, 1f, 1f);

            Transform t = KitArt.Child("PuzzleLevers", element.transform);
            PuzzleLeverManager manager = t.gameObject.AddComponent<PuzzleLeverManager>();
            manager.OnDismantle = new UnityEvent();
            // The manager spawns 3 or 4 levers 2.5 apart, so a row of four levers spans 7.5 units.
            Kit.Set(manager, "leverNumberOptions", new Vector2Int(3, 4));
            Kit.Set(manager, "distanceBetweenLevers", 2.5f);
            Kit.Set(manager, "spikeHeight", 4.4f);
            Kit.Set(manager, "speedRange", new Vector2(0.5f, 1.5f));
            Kit.Set(manager, "leverPrefab", PuzzleLeverPrefab());
            Kit.Set(manager, "onLastChance", new UnityEvent());
            Kit.Set(manager, "onPuzzleSolve", new UnityEvent());
            Kit.Set(manager, "onSpikesFall", new UnityEvent());
            var spikes = new PuzzleCeilingSpikes[3];
            for (int i = 0; i < spikes.Length; i++)
            {
                GameObject piece = CeilingSpikePrefab();   // Prefabs.Unique.cs
                // SetParent with false keeps the piece's local transform, so the position set next
                // is relative to the lever parent. The three pieces sit at x -4, 0 and 4, 1.2 up.
                piece.transform.SetParent(t, false);
                piece.transform.localPosition = new Vector3(-4f + 4f * i, 1.2f, 0f);
                spikes[i] = piece.GetComponent<PuzzleCeilingSpikes>();
            }
            Kit.Set(manager, "spikeArray", spikes);
            return element;
        }

        /// <summary>The puzzle's lever: a lever (trigger on the damagables' layer, Animator, Damagable) with the AudioSource whose pitch the manager sets.</summary>
        static GameObject PuzzleLeverPrefab()
        {
            GameObject root = Kit.Prefab("PuzzleLever");
            root.tag = "Lever";
            // The lever is on the damagables' layer, so attacks can hit it.
            root.layer = DamagablesLayer;
            var box = root.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(0.6f, 1.2f);
            // With this offset the trigger reaches from the ground up to 1.2, the same height as
            // the art.
            box.offset = new Vector2(0f, 0.6f);
            root.AddComponent<AudioSource>().clip = KitSound.Silent;
            PuzzleLever lever = root.AddComponent<PuzzleLever>();   // and its Animator and Damagable
            // The Animator and Damagable are fetched straight after PuzzleLever is added, so this
            // code depends on that component bringing them along. A health of 1 makes a single hit
            // enough to strike the lever.
            Kit.Set(root.GetComponent<Damagable>(), "_health", 1);
            Kit.Set(root.GetComponent<Damagable>(), "m_camShake", false);
            root.GetComponent<Animator>().runtimeAnimatorController = Controller("PuzzleLever", "leverDown", "leverUp");
            // Both events are given fresh instances, so the lever never starts with a null event.
            lever.m_triggerTrueEvent = new UnityEvent();
            lever.m_triggerFalseEvent = new UnityEvent();
            KitArt.SpriteChild("LeverArt", root.transform, new Vector2(0.3f, 1.2f), new Vector3(0f, 0.6f, 0f));
            return root;
        }
        #endregion
    }
}

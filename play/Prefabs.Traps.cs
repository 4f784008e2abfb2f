// The tower's traps and puzzles: the trap level elements that RoomGenerator draws from the segment configuration
// (trap chance per element, up to the room's difficulty) — spikes (TrapSpikeConnector → TrapSpike → DamageOnTouch),
// a gap in the floor (DamageOnTouch + TrapGap), a lever and a weighted step that each require a receiver — and the
// receiver the generator then places after them and links to them (IElementSender → IElementReceiver): a portcullis
// across the way (PuzzlePortculis). The start hub is a fixed room template and gets none of them.
using System.Collections.Generic;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using LuckyTower.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The traps' damage layer: the player's. A trap that also hits other characters adds their layers (the anvil, the gambler's push).</summary>
        static LayerMask TrapTargets => 1 << Layers.Player;

        /// <summary>The layer of what weapons hit that is no character (the game's HunterActions.DAMAGABLES_LAYER): the levers.</summary>
        public const int DamagablesLayer = 26;

        static partial void AddTraps(SegmentConfiguration config)
        {
            // Rooms get trap elements (each worth 1 difficulty) until they reach the room difficulty.
            Kit.Set(config, "m_baseDifficuty", 2);
            Kit.Set(config, "m_trapProbability", 60);

            LevelElement gate = PortcullisElement();
            var traps = new List<WeightedElement<LevelElement>>
            {
                new WeightedElement<LevelElement>(SpikeElement()),
                new WeightedElement<LevelElement>(GapElement()),
                new WeightedElement<LevelElement>(WeightedStepElement(gate), 0.5f),
                new WeightedElement<LevelElement>(LeverElement(gate), 1.5f),
            };
            Kit.Set(config, "m_trapElements", traps);
        }

        /// <summary>A trap element: a floor, worth one difficulty, drawn once per room at most.</summary>
        static LevelElement TrapElement(string name, SpecialElement special = SpecialElement.None)
        {
            LevelElement element = Element(name, false);
            element.Difficulty = 1;
            element.ElementType = LevelElementType.Trap;
            element.SpecialElement = special | SpecialElement.UniqueInRoom;
            return element;
        }

        /// <summary>An animator controller with the given clips (their states), each 0.25 s long.</summary>
        static RuntimeAnimatorController Controller(string name, params string[] clips)
        {
            var controller = new RuntimeAnimatorController { name = name };
            foreach (string clip in clips) controller.AddClip(new AnimationClip { name = clip, length = 0.25f });
            return controller;
        }

        /// <summary>
        /// Two floor spikes on a TrapSpikeConnector that cycles them up and down. Each spike's damage trigger
        /// (DamageOnTouch, set to the connector's damage and targets) hits what walks into it while they are up.
        /// </summary>
        static LevelElement SpikeElement()
        {
            LevelElement element = TrapElement("SpikeTrap");
            Transform holder = KitArt.Child("Spikes", element.transform);
            TrapSpikeConnector connector = holder.gameObject.AddComponent<TrapSpikeConnector>();
            connector.OnDismantle = new UnityEvent();
            Kit.Set(connector, "m_damage", Weapon.DamageSteps.Light);
            Kit.Set(connector, "m_targetMask", TrapTargets);
            Kit.Set(connector, "m_delayRange", new Vector2(0f, 0.5f));
            Kit.Set(connector, "m_downTimeRange", new Vector2(1f, 2f));
            Kit.Set(connector, "m_upTimeRange", new Vector2(0.5f, 1f));
            RuntimeAnimatorController controller = Controller("SpikeTrap", "spiketrap_up", "spiketrap_down");
            controller.defaultState = "spiketrap_down";
            // Up while activated holds: rising, the damage trigger comes on and they are up at the clip's end; sinking, it goes off.
            controller.animationClips[0].AddEvent(new AnimationEvent { time = 0.1f, functionName = "ColliderEnabled" });
            controller.animationClips[0].AddEvent(new AnimationEvent { time = 0.25f, functionName = "SpikesUp" });
            controller.animationClips[1].AddEvent(new AnimationEvent { time = 0f, functionName = "SpikesDown" });
            controller.animationClips[1].AddEvent(new AnimationEvent { time = 0.15f, functionName = "ColliderDisabled" });
            controller.AddParameter("activated", AnimatorControllerParameterType.Bool);
            controller.AddTransition("activated", true, "spiketrap_up", 0);
            controller.AddTransition("activated", false, "spiketrap_down", 0);
            for (int i = 0; i < 2; i++)
            {
                Transform t = KitArt.Child("Spike" + (i + 1), holder, new Vector3(-0.75f + 1.5f * i, 0f, 0f));
                var trigger = t.gameObject.AddComponent<BoxCollider2D>();
                trigger.isTrigger = true;
                trigger.size = new Vector2(1.5f, 0.6f);
                trigger.offset = new Vector2(0f, 0.3f);
                t.gameObject.AddComponent<Animator>().runtimeAnimatorController = controller;
                TrapSpike spike = t.gameObject.AddComponent<TrapSpike>();   // and its DamageOnTouch
                spike.OnDismantle = new UnityEvent();
                DamageOnTouch damage = t.GetComponent<DamageOnTouch>();
                damage.DamageAnimationType = DamageOnTouch.DamageAnimationTypes.Spikes;
                damage.DamageCausedKnockbackForce = new Vector2(0f, 4f);
                var safety = KitArt.Child("SafetyCollider", t).gameObject.AddComponent<BoxCollider2D>();
                safety.size = new Vector2(1.5f, 0.1f);
                safety.enabled = false;
                var npcSafety = KitArt.Child("NpcSafetyCollider", t).gameObject.AddComponent<BoxCollider2D>();
                npcSafety.gameObject.SetActive(false);
                Kit.Set(spike, "m_spikeSafetyCollider", safety);
                Kit.Set(spike, "m_npcSafetyCollider", npcSafety);
                KitArt.SpriteChild("SpikeArt", t, new Vector2(1.5f, 0.5f), new Vector3(0f, 0.25f, 0f));
            }
            return element;
        }

        /// <summary>
        /// A floor with a hole 2 units wide in its middle; below the hole a DamageOnTouch (TwoHit: kills the unarmoured,
        /// costs the armour) and the TrapGap that grabs an armoured character.
        /// </summary>
        static LevelElement GapElement()
        {
            GameObject root = Kit.Prefab("GapTrap");
            LevelElement element = root.AddComponent<LevelElement>();
            Kit.Set(element, "m_inPoint", new Vector2(-c_elementWidth / 2f, 0f));
            Kit.Set(element, "m_outPoint", new Vector2(c_elementWidth / 2f, 0f));
            element.Difficulty = 1;
            element.ElementType = LevelElementType.Trap | LevelElementType.Gap;
            element.SpecialElement = SpecialElement.UniqueInRoom | SpecialElement.NoTrapItems;
            float side = (c_elementWidth - 2f) / 2f;
            for (int i = 0; i < 2; i++)
            {
                var position = new Vector3((i == 0 ? -1f : 1f) * (1f + side / 2f), -0.5f, 0f);
                Ground("Floor" + (i + 1), root.transform, new Vector2(side, 1f), position);
                KitArt.SpriteChild("FloorArt" + (i + 1), root.transform, new Vector2(side, 1f), position);
            }
            Transform pit = KitArt.Child("Gap", root.transform, new Vector3(0f, -2f, 0f));
            var trigger = pit.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(2f, 2f);
            DamageOnTouch damage = pit.gameObject.AddComponent<DamageOnTouch>();
            damage.DamageCaused = 1;
            damage.DamageType = DamageOnTouch.DamageTypes.TwoHit;
            damage.DamageAnimationType = DamageOnTouch.DamageAnimationTypes.Gap;
            damage.TargetLayerMask = TrapTargets;
            TrapGap gap = pit.gameObject.AddComponent<TrapGap>();
            Kit.Set(gap, "m_releasePoint", KitArt.Child("ReleasePoint", root.transform, new Vector3(-2f, 0.1f, 0f)));
            return element;
        }

        /// <summary>A lever on a floor: hit (its Damagable dies) it toggles, and the generator links it to a gate after it.</summary>
        static LevelElement LeverElement(LevelElement gate)
        {
            LevelElement element = TrapElement("LeverPuzzle", SpecialElement.RequiresReceiver);
            element.RequiredReceivers = new List<LevelElement> { gate };
            LeverObject(element.transform, Vector3.zero);
            return element;
        }

        /// <summary>A lever: hit (its Damagable dies) it toggles its events.</summary>
        static Lever LeverObject(Transform parent, Vector3 localPosition) => LeverObject<Lever>(parent, localPosition);

        /// <summary>A lever of the kind T.</summary>
        static T LeverObject<T>(Transform parent, Vector3 localPosition) where T : Lever
        {
            Transform t = KitArt.Child("Lever", parent, localPosition);
            t.gameObject.tag = "Lever";   // what HitLeverHint looks for among the weapon's targets
            t.gameObject.layer = DamagablesLayer;   // where the player's fist strikes
            var box = t.gameObject.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(0.6f, 1.2f);
            box.offset = new Vector2(0f, 0.6f);
            T lever = t.gameObject.AddComponent<T>();   // and its Animator and Damagable
            Kit.Set(t.GetComponent<Damagable>(), "_health", 1);
            Kit.Set(t.GetComponent<Damagable>(), "m_camShake", false);
            t.GetComponent<Animator>().runtimeAnimatorController = Controller("Lever", "leverDown", "leverUp");
            lever.m_triggerTrueEvent = new UnityEvent();
            lever.m_triggerFalseEvent = new UnityEvent();
            KitArt.SpriteChild("LeverArt", t, new Vector2(0.3f, 1.2f), new Vector3(0f, 0.6f, 0f));
            return lever;
        }

        /// <summary>A weighted step on a floor: enough weight on it triggers, and the generator links it to a gate after it.</summary>
        static LevelElement WeightedStepElement(LevelElement gate)
        {
            LevelElement element = TrapElement("WeightedStepPuzzle", SpecialElement.RequiresReceiver);
            element.RequiredReceivers = new List<LevelElement> { gate };
            Transform t = KitArt.Child("WeightedStep", element.transform, new Vector3(0f, 0f, 0f));
            var trigger = t.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(1.6f, 0.8f);
            trigger.offset = new Vector2(0f, 0.4f);
            PuzzleWeightedStep step = t.gameObject.AddComponent<PuzzleWeightedStep>();   // and its Animator
            Kit.Set(step, "m_activationWeight", (int)PickupItem.WeightSteps.Heavy);
            Kit.Set(step, "m_triggerTrueEvent", new UnityEvent());
            Kit.Set(step, "m_triggerFalseEvent", new UnityEvent());
            KitArt.SpriteChild("StepArt", t, new Vector2(1.6f, 0.1f), new Vector3(0f, 0.05f, 0f));
            return element;
        }

        /// <summary>
        /// The receiver: a floor with a portcullis across the way (solid while closed). Opening lifts it by 3 units
        /// and frees the way; closing drops it, its damage trigger hitting what stands below.
        /// </summary>
        static LevelElement PortcullisElement()
        {
            LevelElement element = Element("PortcullisGate", false);
            element.SpecialElement = SpecialElement.RequiresSender | SpecialElement.IsObstacle | SpecialElement.NoTrapItems;
            Transform t = KitArt.Child("Portcullis", element.transform, new Vector3(0f, 0f, 0f));
            t.gameObject.AddComponent<AudioSource>();
            PuzzlePortculis portcullis = t.gameObject.AddComponent<PuzzlePortculis>();
            BoxCollider2D block = Ground("Bars", t, new Vector2(0.4f, c_roomHeight), new Vector3(0f, c_roomHeight / 2f, 0f));
            block.gameObject.layer = Layers.Wall;
            Transform damageObject = KitArt.Child("Spikes", t, new Vector3(0f, 0.3f, 0f));
            var damageCollider = damageObject.gameObject.AddComponent<BoxCollider2D>();
            damageCollider.isTrigger = true;
            damageCollider.size = new Vector2(0.4f, 0.6f);
            damageCollider.enabled = false;
            DamageOnTouch damage = damageObject.gameObject.AddComponent<DamageOnTouch>();
            damage.DamageCaused = 1;
            damage.TargetLayerMask = TrapTargets;
            Kit.Set(portcullis, "m_damageCollider", damageCollider);
            Kit.Set(portcullis, "m_characterCollider1", block);
            Kit.Set(portcullis, "m_characterCollider2", block);
            Kit.Set(portcullis, "m_backRenderer", KitArt.SpriteChild("BarsArt", t, new Vector2(0.4f, c_roomHeight), new Vector3(0f, c_roomHeight / 2f, 0f)));
            Kit.Set(portcullis, "m_upSound", new[] { KitSound.Silent });
            Kit.Set(portcullis, "m_downSound", new[] { KitSound.Silent });
            Kit.Set(portcullis, "m_moveLoop", KitSound.Silent);
            portcullis.m_fullyOpenedAction = new UnityEvent();
            portcullis.m_fullyClosedAction = new UnityEvent();
            return element;
        }
    }
}

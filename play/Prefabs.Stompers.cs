// The stomper, hook and pendulum traps of Dungeon 3 and 4 (their SegmentConfiguration.m_trapElements, which RoomGenerator
// draws from with the trap chance), each on a trap floor: the stomper rests on the floor at its start place, rises along
// its keyed m_movementCurve and after its anticipation comes down with its damage trigger (a DamageOnTouch child) on,
// setting off its "Dust" child's animator; the hook comes down from under the ceiling, and its HookOnTouch tip grabs (takes
// the armour off and lets go, or hangs the unarmoured); the pendulum's looping clip swings its arm by a curve and tells
// it by events where it is. The special stompers: a RythmTrap's three, an aiming one (AimingTrapBehaviour with its
// AimingTrapPlayerDetection trigger), a moving triple (MovingTripleTrapsBehaviour, arrays matching m_trapGameObjects).
// The trap inlet decoration (Prefabs.Decorations) places the same stomper, hook and pendulum prefabs. Blank art.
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
        #region Configuration
        /// <summary>Adds the stompers, the hook and the pendulum to Dungeon 3's and 4's trap elements, whose rooms get a trap element
        /// at 40 in 100 of their elements (Dungeon 2 keeps its rooms as they are: tests walk them).</summary>
        static void AddStompers(SegmentConfiguration config)
        {
            // Returning here leaves Dungeon Two's trap probability and its trap list both as they
            // came in. For every other configuration, the probability and all six additions are
            // applied together.
            if (config.Segment == SegmentManager.TowerSegment.DungeonTwo) return;
            // This overrides whatever trap probability the configuration already held, before any
            // element is added.
            Kit.Set(config, "m_trapProbability", 40);
            // Each call builds a fresh element, a new trap floor around a copy of a cached prefab.
            // So every configuration gets its own six elements, while the prefabs behind them are
            // built only once. The plain traps weigh 3 and the special ones 2: among these six,
            // each plain trap counts 3 and each special one 2, out of a total of 15.
            config.TrapElements.Add(new WeightedElement<LevelElement>(StomperElement(), 3f));
            config.TrapElements.Add(new WeightedElement<LevelElement>(HookElement(), 3f));
            config.TrapElements.Add(new WeightedElement<LevelElement>(PendulumElement(), 3f));
            config.TrapElements.Add(new WeightedElement<LevelElement>(RhythmStomperElement(), 2f));
            config.TrapElements.Add(new WeightedElement<LevelElement>(AimingStomperElement(), 2f));
            config.TrapElements.Add(new WeightedElement<LevelElement>(TripleStomperElement(), 2f));
        }
        #endregion

        #region Stomper
        /// <summary>A trap floor with a stomper whose start place is its rest on the floor in the middle.</summary>
        static LevelElement StomperElement()
        {
            LevelElement element = TrapElement("StomperTrap");
            // The copy is parented to the element, so it moves with it. GetComponent finds the
            // Stomper that StomperPrefab added to the root.
            Stomper stomper = Object.Instantiate(StomperPrefab(), element.transform).GetComponent<Stomper>();
            // Instantiate names a copy after its prefab with "(Clone)" appended, and this sets the
            // name back.
            stomper.name = "Stomper";
            // The place sits at half the block height, 2.4 / 2 = 1.2 above the element's origin.
            // With the block's pivot at its middle, a block there has its lower edge at the
            // origin's height. It is set on the copy, so the cached prefab stays unchanged.
            Kit.Set(stomper, "m_forcedStartPos", KitArt.Child("StomperPos", element.transform, new Vector3(0f, c_stomperHeight / 2f, 0f)));
            return element;
        }

        /// <summary>The stomper block's height; its pivot is its middle (TrapsInletProbaility puts the crack half of it below).</summary>
        const float c_stomperHeight = 2.4f;
        /// <summary>
        /// Built on the first call to StomperPrefab and reused after that, so the plain elements,
        /// the special stompers and the trap inlet all copy one template.
        /// </summary>
        static GameObject s_stomper;

        /// <summary>
        /// The stomper ("Stomper", the name TrapsInletProbaility knows it by): a block 1.5 wide, its own animator (anticipation
        /// and stomped states), the damage trigger at its foot and the dust child with its animator.
        /// </summary>
        static GameObject StomperPrefab()
        {
            // Later calls return the same object, so the setup below runs only while the static
            // field is still empty.
            if (s_stomper != null) return s_stomper;
            GameObject root = Kit.Prefab("Stomper");
            // The state names given here are the ones the transitions below refer to, so renaming
            // one means renaming it in every call that follows.
            RuntimeAnimatorController controller = Controller("Stomper", "stomper_idle", "stomper_anticipation", "stomper_stomped");
            controller.defaultState = "stomper_idle";
            // Two parameters drive the block. The bool isAnticipation moves it into the
            // anticipation state, and the Stomped trigger moves it into the stomped state. From
            // there, the exit transition brings it back to idle for the next stomp.
            controller.AddParameter("isAnticipation", AnimatorControllerParameterType.Bool);
            controller.AddParameter("Stomped", AnimatorControllerParameterType.Trigger);
            controller.AddTransition("isAnticipation", true, "stomper_anticipation", 0);
            controller.AddTransition("Stomped", "stomper_stomped");
            controller.AddExitTransition("stomper_stomped", "stomper_idle");
            root.AddComponent<Animator>().runtimeAnimatorController = controller;
            // The art is 1.5 wide and 2.4 high, centred on the pivot. The crack the trap inlet
            // draws is the same 1.5 wide.
            KitArt.SpriteChild("StomperArt", root.transform, new Vector2(1.5f, c_stomperHeight));

            // The special elements later find this child through
            // GetComponentInChildren<DamageOnTouch> and take its Collider2D as the stomper's
            // damage trigger.
            Transform foot = KitArt.Child("Damage", root.transform);
            var trigger = foot.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(1.4f, 0.5f);
            // Worked: 0.25 - 2.4 / 2 = -0.95, so the 0.5-high box spans from -1.2 to -0.7, the
            // block's lowest half unit. At 1.4 wide it stays 0.05 inside each side of the 1.5-wide
            // art.
            trigger.offset = new Vector2(0f, 0.25f - c_stomperHeight / 2f);
            // It starts disabled, so a resting or rising stomper hurts nothing until the trigger
            // is switched on.
            trigger.enabled = false;
            DamageOnTouch damage = foot.gameObject.AddComponent<DamageOnTouch>();
            damage.DamageCaused = 1;
            damage.TargetLayerMask = TrapTargets;
            // The knockback points straight up, with no sideways part.
            damage.DamageCausedKnockbackForce = new Vector2(0f, 2f);

            // The dust child sits at -1.2, the block's lower edge, so its animation plays where
            // the block meets the floor.
            Transform dust = KitArt.Child("Dust", root.transform, new Vector3(0f, -c_stomperHeight / 2f, 0f));
            RuntimeAnimatorController dustController = Controller("StomperDust", "dust_idle", "dust");
            dustController.defaultState = "dust_idle";
            dustController.AddParameter("Dust", AnimatorControllerParameterType.Trigger);
            dustController.AddTransition("Dust", "dust");
            // After the dust state, the exit transition returns to dust_idle, so the "Dust"
            // trigger can play it again on the next stomp.
            dustController.AddExitTransition("dust", "dust_idle");
            dust.gameObject.AddComponent<Animator>().runtimeAnimatorController = dustController;

            Stomper stomper = root.AddComponent<Stomper>();
            // A fresh, empty UnityEvent, so the field holds an object that listeners can be added
            // to and that can be invoked.
            stomper.OnDismantle = new UnityEvent();
            // These timings and distances belong to the template. SpecialStomper later overwrites
            // m_delayTime on its own copies only, so the plain stomper and the inlet's copies keep
            // these values.
            Kit.Set(stomper, "m_pauseDuration", new Vector2(0.5f, 1f));
            Kit.Set(stomper, "m_delayTime", new Vector2(0f, 0.5f));
            Kit.Set(stomper, "m_anticipationDuration", 0.3f);
            Kit.Set(stomper, "m_travelHeightRange", new Vector2(2.5f, 3f));
            Kit.Set(stomper, "m_timeUntilUp", new Vector2(0.8f, 1.2f));
            Kit.Set(stomper, "m_timeUntilDown", new Vector2(0.2f, 0.3f));
            // Keyframe(time, value) gives flat tangents, so the curve eases in and out instead of
            // following a straight line. Worked: at 0.25 it gives 3·0.25² - 2·0.25³ ≈ 0.156; at
            // 0.5 it gives 0.5.
            Kit.Set(stomper, "m_movementCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            // The cache is filled only after every part is on, so a later call never returns a
            // half-built stomper.
            s_stomper = root;
            return root;
        }
        #endregion

        #region Hook
        /// <summary>A trap floor with a hook whose start place is under the ceiling in the middle.</summary>
        static LevelElement HookElement()
        {
            LevelElement element = TrapElement("HookTrap");
            // As with the stomper: a copy under the element, reached through the Hook component
            // that HookPrefab added, and renamed after Instantiate's "(Clone)".
            Hook hook = Object.Instantiate(HookPrefab(), element.transform).GetComponent<Hook>();
            hook.name = "Hook";
            // On the copy, this replaces the prefab's own StartPos child with a place 4 above the
            // element's origin.
            Kit.Set(hook, "m_forcedStartPos", KitArt.Child("HookPos", element.transform, new Vector3(0f, c_hookTop, 0f)));
            return element;
        }

        /// <summary>How high above the floor the hook hangs at rest; it goes down by 3 to 3.3 units, its tip half a unit below it.</summary>
        const float c_hookTop = 4f;
        /// <summary>
        /// Cached like s_stomper, so the hook elements and the trap inlet copy the one template.
        /// </summary>
        static GameObject s_hook;

        /// <summary>
        /// The hook ("Hook"): its animator (anticipation), the HookOnTouch trigger at its tip (the player's layer, off until
        /// the hook is on its way down), the jiggle animator, the wound sprite, and the parent that hooked characters
        /// and items hang from.
        /// </summary>
        static GameObject HookPrefab()
        {
            if (s_hook != null) return s_hook;
            GameObject root = Kit.Prefab("Hook");
            RuntimeAnimatorController controller = Controller("Hook", "hook_idle", "hook_anticipation");
            controller.defaultState = "hook_idle";
            controller.AddParameter("isAnticipation", AnimatorControllerParameterType.Bool);
            // The bool is followed both ways: true enters hook_anticipation and false returns to
            // hook_idle.
            controller.AddTransition("isAnticipation", true, "hook_anticipation", 0);
            controller.AddTransition("isAnticipation", false, "hook_idle", 0);
            root.AddComponent<Animator>().runtimeAnimatorController = controller;
            // The chain is 4 high and centred 2 above the pivot, so it runs from the pivot up 4
            // units. For a hook resting 4 above the element's origin, its top is 8 above it, the
            // same as c_roomHeight.
            KitArt.SpriteChild("Chain", root.transform, new Vector2(0.2f, 4f), new Vector3(0f, 2f, 0f));
            KitArt.SpriteChild("HookArt", root.transform, new Vector2(0.6f, 0.6f), new Vector3(0f, -0.2f, 0f));

            // The tip trigger, the wound sprite and the HookedObjects parent all sit 0.5 below the
            // pivot, so the grab point, the wound and whatever hangs share one spot.
            Transform tip = KitArt.Child("HookOnTouch", root.transform, new Vector3(0f, -0.5f, 0f));
            var trigger = tip.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            // The 0.6 square trigger matches the 0.6 square HookArt.
            trigger.size = new Vector2(0.6f, 0.6f);
            HookOnTouch onTouch = tip.gameObject.AddComponent<HookOnTouch>();
            // The same TrapTargets mask as the stomper's damage trigger.
            Kit.Set(onTouch, "m_collisionMask", TrapTargets);

            Transform jiggle = KitArt.Child("Jiggle", root.transform);
            // This controller has no parameters and no transition into hook_jiggle_anim, so that
            // state is reached only by playing it directly. Its exit transition then returns to
            // hook_still.
            RuntimeAnimatorController jiggleController = Controller("HookJiggle", "hook_still", "hook_jiggle_anim");
            jiggleController.defaultState = "hook_still";
            jiggleController.AddExitTransition("hook_jiggle_anim", "hook_still");
            Animator jiggleAnimator = jiggle.gameObject.AddComponent<Animator>();
            jiggleAnimator.runtimeAnimatorController = jiggleController;
            GameObject wound = KitArt.SpriteChild("HookWound", root.transform, new Vector2(0.4f, 0.4f), new Vector3(0f, -0.5f, 0f)).gameObject;
            // The wound starts hidden, and the Hook holds it through m_hookWound.
            wound.SetActive(false);
            Transform hanging = KitArt.Child("HookedObjects", root.transform, new Vector3(0f, -0.5f, 0f));

            Hook hook = root.AddComponent<Hook>();
            hook.OnDismantle = new UnityEvent();
            Kit.Set(hook, "m_forcedStartPos", KitArt.Child("StartPos", root.transform));   // where it hangs until a placer gives it its place
            // The tip and the Hook are wired both ways: the HookOnTouch gets its hook, and the
            // hook gets the HookOnTouch and its trigger collider.
            Kit.Set(onTouch, "m_hook", hook);
            Kit.Set(hook, "m_hookOnTouch", onTouch);
            Kit.Set(hook, "m_hookOnTouchCollider", trigger);
            Kit.Set(hook, "m_jiggleAnimator", jiggleAnimator);
            Kit.Set(hook, "m_hookWound", wound);
            Kit.Set(hook, "m_hookedObjectParent", hanging.gameObject);
            // ItemHooked is a child of HookedObjects, so it moves with the hanging parent at the
            // tip.
            Kit.Set(hook, "m_itemHookedTransform", KitArt.Child("ItemHooked", hanging));
            // This is 0.8 below the pivot, 0.3 lower than the tip at -0.5.
            Kit.Set(hook, "m_playerHookPosition", new Vector3(0f, -0.8f, 0f));
            Kit.Set(hook, "m_hitClips", new[] { KitSound.Clip() });
            // An empty list rather than null.
            Kit.Set(hook, "m_hookedItemOptions", new List<WeightedElement<PickupItem>>());
            Kit.Set(hook, "m_pauseDuration", new Vector2(0.5f, 1f));
            Kit.Set(hook, "m_delayTime", new Vector2(0f, 0.5f));
            Kit.Set(hook, "m_anticipationDuration", 0.3f);
            // Worked with c_hookTop: going down 3 to 3.3 from 4, the pivot ends 1 to 0.7 above the
            // element's origin, and the tip, 0.5 lower, ends 0.5 to 0.2 above it.
            Kit.Set(hook, "m_travelWidthRange", new Vector2(3f, 3.3f));
            Kit.Set(hook, "m_timeUntilUp", new Vector2(0.8f, 1.2f));
            Kit.Set(hook, "m_timeUntilDown", new Vector2(0.5f, 0.7f));
            Kit.Set(hook, "m_movementCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            s_hook = root;
            return root;
        }
        #endregion

        #region Pendulum
        /// <summary>A trap floor with a pendulum hanging from above its middle.</summary>
        static LevelElement PendulumElement()
        {
            LevelElement element = TrapElement("PendulumTrap");
            // Instantiate with a parent takes a world position here: the element's position plus
            // 2.7 + 0.7 = 3.4 up. Worked: with the arm hanging straight, the blade's middle is 3.4
            // - 2.7 = 0.7 up, and its 0.6 radius reaches down to 0.1 above the element's origin.
            Object.Instantiate(PendulumPrefab(), element.transform.position + new Vector3(0f, c_pendulumLength + 0.7f, 0f), Quaternion.identity, element.transform).name = "Pendulum";
            return element;
        }

        /// <summary>From the pivot to the middle of the blade; a swing's clip is 2 s long, from 60 degrees to -60 and back. At the
        /// top of its swing the blade (sin 60° of this, and its radius) stays over its own element, within half its width.</summary>
        const float c_pendulumLength = 2.7f;
        /// <summary>
        /// Cached like the other traps, so the elements and the trap inlet copy one pendulum.
        /// </summary>
        static GameObject s_pendulum;

        /// <summary>
        /// The pendulum: its pivot holds the animator, the audio source and the clip-event receiver (TrapPendulumAnimationEvents);
        /// its looping swing clip turns the "Arm" child (TrapPendulum with its DamageOnTouch, the blade a trigger circle at
        /// the arm's end) and tells it, by events, when it is on its way down or up on either side.
        /// </summary>
        static GameObject PendulumPrefab()
        {
            if (s_pendulum != null) return s_pendulum;
            GameObject root = Kit.Prefab("Pendulum");
            // The audio source starts with a silent clip assigned.
            root.AddComponent<AudioSource>().clip = KitSound.Silent;
            // One loop takes 2 seconds: the arm goes from 60 to -60 degrees in the first second
            // and back in the second.
            var swing = new AnimationClip { name = "pendulum_swing", length = 2f, isLooping = true, wrapMode = WrapMode.Loop };
            // The path "Arm" must name the child made below, or the curve turns nothing. With flat
            // tangents, the arm stops at 60 and -60 and moves fastest through 0 at 0.5 s and 1.5
            // s. Worked: a positive z angle turns the downward arm towards +x, so at 60 degrees
            // the blade's middle is 2.7 · sin 60 ≈ 2.34 right of the pivot.
            swing.SetCurve("Arm", typeof(Transform), "localEulerAnglesRaw.z", new AnimationCurve(new Keyframe(0f, 60f), new Keyframe(1f, -60f), new Keyframe(2f, 60f)));
            // Animation events call methods of that name on components of the animator's own
            // object, so the receiver sits on the root. The four events fall at the quarter
            // points: 0.5 s and 1.5 s at the bottom of the swing, 1 s and 2 s at its ends.
            swing.AddEvent(new AnimationEvent { time = 0.5f, functionName = "WayDownRight" });
            swing.AddEvent(new AnimationEvent { time = 1f, functionName = "OnWayUpLeft" });
            swing.AddEvent(new AnimationEvent { time = 1.5f, functionName = "WayDownLeft" });
            swing.AddEvent(new AnimationEvent { time = 2f, functionName = "OnWayUpRight" });
            // The default state's name is the clip's name, the only clip this controller holds.
            var controller = new RuntimeAnimatorController { name = "Pendulum", defaultState = "pendulum_swing" };
            controller.AddClip(swing);
            root.AddComponent<Animator>().runtimeAnimatorController = controller;
            root.AddComponent<TrapPendulumAnimationEvents>();

            Transform arm = KitArt.Child("Arm", root.transform);
            // The rod is centred half its length below the pivot, so it spans from the pivot to
            // the blade's middle.
            KitArt.SpriteChild("Rod", arm, new Vector2(0.1f, c_pendulumLength), new Vector3(0f, -c_pendulumLength / 2f, 0f));
            KitArt.SpriteChild("Blade", arm, new Vector2(1.2f, 0.6f), new Vector3(0f, -c_pendulumLength, 0f));
            // The circle sits on the arm itself, offset 2.7 down, so it turns with the arm and
            // always stays at the blade.
            var blade = arm.gameObject.AddComponent<CircleCollider2D>();
            blade.isTrigger = true;
            blade.radius = 0.6f;
            blade.offset = new Vector2(0f, -c_pendulumLength);
            TrapPendulum pendulum = arm.gameObject.AddComponent<TrapPendulum>();   // and its DamageOnTouch
            pendulum.OnDismantle = new UnityEvent();
            Kit.Set(pendulum, "m_targetMask", TrapTargets);
            Kit.Set(pendulum, "m_speedRange", new Vector2(1f, 1.5f));
            // This relies on a DamageOnTouch being on the arm once TrapPendulum is added;
            // otherwise GetComponent returns null and the assignment throws. The knockback has a
            // sideways part and an upward part, 3 each.
            arm.GetComponent<DamageOnTouch>().DamageCausedKnockbackForce = new Vector2(3f, 3f);
            s_pendulum = root;
            return root;
        }
        #endregion

        #region Special stompers
        /// <summary>How high above the floor a special stomper's middle waits under the ceiling.</summary>
        const float c_stomperTop = 4.4f;

        /// <summary>
        /// A special stomper of the element, started by its trap (StartSpecialStomper): from its start place under the ceiling it
        /// comes down onto its stomp place on the floor, after its delay goes back up over its re-place and its start place,
        /// and each stomp leaves the dust prefab at its foot.
        /// </summary>
        static Stomper SpecialStomper(LevelElement element, string flag, float x, out Transform start)
        {
            Stomper stomper = Object.Instantiate(StomperPrefab(), element.transform).GetComponent<Stomper>();
            stomper.name = "Stomper";
            // Worked: at 4.4 up, the block's lower edge is at 4.4 - 1.2 = 3.2 and its top at 5.6.
            stomper.transform.localPosition = new Vector3(x, c_stomperTop, 0f);
            // The flag is a Stomper field's name, set true on this copy only. The callers pass
            // m_isWaveStomper, m_isAimingStomper or m_isTripleStomper.
            Kit.Set(stomper, flag, true);
            // The start place repeats the copy's own position and is handed back through start.
            // The rhythm and triple traps collect it as their positions.
            start = KitArt.Child("StomperStart", element.transform, new Vector3(x, c_stomperTop, 0f));
            Kit.Set(stomper, "m_forcedStartPos", start);
            // The stomp place is 1.2 up, where the block rests on the floor like a plain stomper.
            // The re-place is 1 unit higher, at 2.2.
            Kit.Set(stomper, "m_stompPosition", KitArt.Child("StompPos", element.transform, new Vector3(x, c_stomperHeight / 2f, 0f)));
            Kit.Set(stomper, "m_forcedRePos", KitArt.Child("StomperRePos", element.transform, new Vector3(x, c_stomperHeight / 2f + 1f, 0f)));
            // This is set on the copy, so 1 to 1.2 replaces the template's 0 to 0.5 only for
            // special stompers.
            Kit.Set(stomper, "m_delayTime", new Vector2(1f, 1.2f));
            Kit.Set(stomper, "m_dust", StomperDust());
            // DustPos is a child of the stomper, so it moves with the block and stays at its lower
            // edge.
            Kit.Set(stomper, "m_dustPos", KitArt.Child("DustPos", stomper.transform, new Vector3(0f, -c_stomperHeight / 2f, 0f)));
            // Transform.Find looks among the element's direct children. The first special stomper
            // of an element makes the "Dust" holder and the others reuse it, so the three stompers
            // of a rhythm or triple element share one.
            Transform dustParent = element.transform.Find("Dust");
            Kit.Set(stomper, "m_dustParent", (dustParent != null ? dustParent : KitArt.Child("Dust", element.transform)).gameObject);
            return stomper;
        }

        /// <summary>
        /// Built once and shared by every special stomper as its m_dust.
        /// </summary>
        static GameObject s_stomperDust;

        /// <summary>The dust a special stomper leaves (its animator's "Dust" trigger plays it).</summary>
        static GameObject StomperDust()
        {
            if (s_stomperDust != null) return s_stomperDust;
            s_stomperDust = Kit.Prefab("StomperDust");
            RuntimeAnimatorController controller = Controller("StomperDust", "dust_idle", "dust");
            controller.defaultState = "dust_idle";
            controller.AddParameter("Dust", AnimatorControllerParameterType.Trigger);
            controller.AddTransition("Dust", "dust");
            s_stomperDust.AddComponent<Animator>().runtimeAnimatorController = controller;
            return s_stomperDust;
        }

        /// <summary>Three wave stompers that a RythmTrap sets off one after the other, in a shuffled order.</summary>
        static LevelElement RhythmStomperElement()
        {
            LevelElement element = TrapElement("RhythmStomperTrap");
            var stompers = new List<Stomper>();
            var colliders = new List<Collider2D>();
            var positions = new List<Transform>();
            // Worked: i = 0, 1, 2 gives x = -2, 0 and 2, 2 units apart. With blocks 1.5 wide, the
            // outer ones reach ±2.75, inside the element's ±3.
            for (int i = 0; i < 3; i++)
            {
                stompers.Add(SpecialStomper(element, "m_isWaveStomper", -2f + 2f * i, out Transform start));
                // Each list is filled at the same index in each turn, so stompers[i], colliders[i]
                // and positions[i] all belong to the same stomper. The collider is the damage
                // trigger on its "Damage" child.
                colliders.Add(stompers[i].GetComponentInChildren<DamageOnTouch>().GetComponent<Collider2D>());
                positions.Add(start);
            }
            // The RythmTrap sits on its own child of the element.
            RythmTrap trap = KitArt.Child("RythmTrap", element.transform).gameObject.AddComponent<RythmTrap>();
            Kit.Set(trap, "m_stompers", stompers);
            // An empty list, so the trap holds only stompers.
            Kit.Set(trap, "m_hooks", new List<Hook>());
            Kit.Set(trap, "m_damageOnTouch", colliders);
            Kit.Set(trap, "m_trapPositions", positions);
            Kit.Set(trap, "m_timeBetweenStomp", 1.2f);
            return element;
        }

        /// <summary>
        /// A stomper that idles from side to side under the ceiling until its detection trigger over the floor feels the
        /// player (AimingTrapPlayerDetection): then it follows him and stomps once it is over him.
        /// </summary>
        static LevelElement AimingStomperElement()
        {
            LevelElement element = TrapElement("AimingStomperTrap");
            // A single stomper in the middle of the element. Its start place is discarded.
            Stomper stomper = SpecialStomper(element, "m_isAimingStomper", 0f, out _);
            Transform t = KitArt.Child("AimingTrap", element.transform);
            AimingTrapBehaviour trap = t.gameObject.AddComponent<AimingTrapBehaviour>();
            // The stomper and its AimingTrapBehaviour point at each other. The trap also gets the
            // element, the stomper's transform and its damage trigger.
            Kit.Set(stomper, "m_aimingTrap", trap);
            Kit.Set(trap, "m_parentLevelElement", element.transform);
            Kit.Set(trap, "m_trapTransform", stomper.transform);
            Kit.Set(trap, "m_stomper", stomper);
            Kit.Set(trap, "m_damageOnTouch", stomper.GetComponentInChildren<DamageOnTouch>().GetComponent<Collider2D>());
            // The idle places are 3 either side of the middle, at ceiling height, on the edges of
            // the 6-wide element. At either one, the 1.5-wide block's outer side is at 3.75.
            Kit.Set(trap, "m_leftIdlePos", KitArt.Child("LeftIdlePos", element.transform, new Vector3(-3f, c_stomperTop, 0f)));
            Kit.Set(trap, "m_rightIdlePos", KitArt.Child("RightIdlePos", element.transform, new Vector3(3f, c_stomperTop, 0f)));
            Kit.Set(trap, "m_moveToPlayerSpeedRange", new Vector2(2f, 3f));
            Kit.Set(trap, "m_startCurve", new AnimationCurve(new Keyframe(0f, 0.2f), new Keyframe(1f, 1f)));
            Kit.Set(trap, "m_endCurve", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.5f)));
            // The audio source is added to the AimingTrap child that carries the behaviour.
            Kit.Set(trap, "m_audioSource", t.gameObject.AddComponent<AudioSource>());
            Kit.Set(trap, "m_moveClip", KitSound.Clip());

            Transform detection = KitArt.Child("PlayerDetection", element.transform);
            var trigger = detection.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            // Worked: the box is 6 wide, the element's width, and 3 high with its middle 1.5 up,
            // so it covers from 0 to 3. The waiting stomper's lower edge is at 3.2, just above it.
            trigger.size = new Vector2(c_elementWidth, 3f);
            trigger.offset = new Vector2(0f, 1.5f);
            AimingTrapPlayerDetection detector = detection.gameObject.AddComponent<AimingTrapPlayerDetection>();
            // The same TrapTargets mask as the other traps.
            Kit.Set(detector, "m_collisionMask", TrapTargets);
            // A fresh, empty event.
            Kit.Set(detector, "m_playerNotMoving", new UnityEvent());
            // The detector and the trap point at each other.
            Kit.Set(detector, "m_aimingTrap", trap);
            Kit.Set(trap, "m_playerDetection", detector);
            return element;
        }

        /// <summary>Three stompers that idle from side to side under the ceiling, each at its own speed, and now and then all come down one after the other (MovingTripleTrapsBehaviour).</summary>
        static LevelElement TripleStomperElement()
        {
            LevelElement element = TrapElement("TripleStomperTrap");
            Transform t = KitArt.Child("TripleTrap", element.transform);
            // The behaviour is made before the loop so that each stomper can be given it.
            MovingTripleTrapsBehaviour trap = t.gameObject.AddComponent<MovingTripleTrapsBehaviour>();
            var stompers = new List<GameObject>();
            var colliders = new List<Collider2D>();
            var positions = new List<Transform>();
            // One audio source per stomper, indexed like the lists.
            var sources = new AudioSource[3];
            for (int i = 0; i < 3; i++)
            {
                // The same x positions as the rhythm element: -2, 0 and 2.
                Stomper stomper = SpecialStomper(element, "m_isTripleStomper", -2f + 2f * i, out Transform start);
                Kit.Set(stomper, "m_tripleTrap", trap);
                // m_index is i, the stomper's slot in m_trapGameObjects, m_stomperPos,
                // m_damageOnTouch and m_audioSource. All four are filled in the same turn, so
                // reordering one would break the match.
                Kit.Set(stomper, "m_index", i);
                stompers.Add(stomper.gameObject);
                colliders.Add(stomper.GetComponentInChildren<DamageOnTouch>().GetComponent<Collider2D>());
                positions.Add(start);
                // The source is added on the stomper's own object.
                sources[i] = stomper.gameObject.AddComponent<AudioSource>();
            }
            Kit.Set(trap, "m_trapGameObjects", stompers);
            Kit.Set(trap, "m_stomperPos", positions);
            Kit.Set(trap, "m_damageOnTouch", colliders);
            Kit.Set(trap, "m_audioSource", sources);
            Kit.Set(trap, "m_moveClip", KitSound.Clip());
            Kit.Set(trap, "m_leftIdlePos", KitArt.Child("LeftIdlePos", element.transform, new Vector3(-3f, c_stomperTop, 0f)));
            Kit.Set(trap, "m_rightIdlePos", KitArt.Child("RightIdlePos", element.transform, new Vector3(3f, c_stomperTop, 0f)));
            Kit.Set(trap, "m_stompAllTime", new Vector2(2f, 4f));
            Kit.Set(trap, "m_stompAllBetweenTime", new Vector2(0.2f, 0.5f));
            return element;
        }
        #endregion

        #region Trap inlets
        /// <summary>
        /// The trap inlet decoration's stompers, hooks and pendulums, which TrapsInletProbaility places by its difficulty: three
        /// stomper places resting on the floor, three hook places under the inlets, two pendulum pivots (the decoration stands
        /// its inlet height above the floor); a crack under each stomper. Not in hubs nor on stairs.
        /// </summary>
        static void InletTraps(TrapsInletProbaility inlets, Decoration decoration)
        {
            Kit.Set(decoration, "m_notInHUB", true);
            Kit.Set(decoration, "m_notAtStairs", true);
            // Worked: a decoration standing 3 above the floor has DecorationOffset.y = 3, so floor
            // = -3 in the inlet's local space, and a stomper place lands at -3 + 1.2 = -1.8.
            float floor = -decoration.DecorationOffset.y;
            Transform root = inlets.transform;
            var stompers = new List<Transform>();
            var hooks = new List<Transform>();
            for (int i = 0; i < 3; i++)
            {
                // Places StomperPos1 to StomperPos3 and HookPos1 to HookPos3 at x -2, 0 and 2. The
                // stomper places are 1.2 above the floor and the hook places 4 above it, as in the
                // plain elements.
                stompers.Add(KitArt.Child("StomperPos" + (i + 1), root, new Vector3(-2f + 2f * i, floor + c_stomperHeight / 2f, 0f)));
                hooks.Add(KitArt.Child("HookPos" + (i + 1), root, new Vector3(-2f + 2f * i, floor + c_hookTop, 0f)));
            }
            var pendulums = new List<Transform>();
            // Two pivots at x -1.5 and 1.5, 3 apart, each 3.4 above the floor, like
            // PendulumElement's.
            for (int i = 0; i < 2; i++) pendulums.Add(KitArt.Child("PendulumPos" + (i + 1), root, new Vector3(-1.5f + 3f * i, floor + c_pendulumLength + 0.7f, 0f)));
            // The same cached prefabs as the trap elements.
            Kit.Set(inlets, "m_stomper", StomperPrefab());
            Kit.Set(inlets, "m_hook", HookPrefab());
            Kit.Set(inlets, "m_pendelum", PendulumPrefab());
            Kit.Set(inlets, "m_stomperTransforms", stompers);
            Kit.Set(inlets, "m_hookerTransforms", hooks);
            Kit.Set(inlets, "m_pendulumTransforms", pendulums);
            // The crack prefab is built anew on each call rather than cached. Its art is 1.5 wide,
            // the stomper's width.
            GameObject crack = Kit.Prefab("Crack");
            KitArt.SpriteChild("CrackArt", crack.transform, new Vector2(1.5f, 0.1f));
            Kit.Set(inlets, "m_crack", crack);
            // 1.2, half the stomper's height.
            Kit.Set(inlets, "m_crackOffset", c_stomperHeight / 2f);
            Kit.Set(inlets, "m_noStomper", false);
            Kit.Set(inlets, "m_noPendel", false);
        }
        #endregion
    }
}

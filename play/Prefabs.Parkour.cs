// The parkour gap of Dungeon 3 and 4 (a trap element of their SegmentConfiguration.m_trapElements): a floor with a gap 4 units
// wide, the pit below it (DamageOnTouch TwoHit + TrapGap, as the gap trap's) and three platforms over it that
// ParkourGapInFloorTrap sets at random heights and starts. Each platform's animator plays its cycle clip, whose curves move
// the platform (it stands, shakes through its ShakeObject, drops into the pit and comes back) and mark on its ShakeObject
// when it can be jumped on (m_jumpSave) and stood on (m_safe). Blank art.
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
        /// <summary>
        /// Called with each segment's configuration; every segment but Dungeon 2 gets a fresh gap
        /// element, with its own prefab built by ParkourGapElement.
        /// </summary>
        static void AddParkourGap(SegmentConfiguration config)
        {
            if (config.Segment == SegmentManager.TowerSegment.DungeonTwo) return;   // Dungeon 2 keeps its rooms as they are
            // The 3 is this element's weight among the list's other weighted trap elements.
            config.TrapElements.Add(new WeightedElement<LevelElement>(ParkourGapElement(), 3f));
        }
        #endregion

        #region Parkour gap
        /// <summary>
        /// The pit's trigger is this wide, and the two floors share whatever is left of the
        /// element's width around it.
        /// </summary>
        const float c_parkourGapWidth = 4f;

        static LevelElement ParkourGapElement()
        {
            GameObject root = Kit.Prefab("ParkourGapTrap");
            LevelElement element = root.AddComponent<LevelElement>();
            // The in and out points sit at the element's left and right edges at height 0, the top
            // of the floors built below.
            Kit.Set(element, "m_inPoint", new Vector2(-c_elementWidth / 2f, 0f));
            Kit.Set(element, "m_outPoint", new Vector2(c_elementWidth / 2f, 0f));
            Kit.Set(element, "m_elementDirection", ElementDirection.Any);
            element.Difficulty = 1;
            element.ElementType = LevelElementType.Trap | LevelElementType.Gap;
            element.SpecialElement = SpecialElement.UniqueInRoom | SpecialElement.NoTrapItems;
            // Each floor's width: with, say, an element 10 units wide, (10 - 4) / 2 gives floors 3
            // units wide on either side of the gap.
            float side = (c_elementWidth - c_parkourGapWidth) / 2f;
            for (int i = 0; i < 2; i++)
            {
                // The floors are 1 unit high and centred 0.5 down, so their tops are at 0; their
                // centres lie at ±(gap + side) / 2, in the example ±3.5, so each spans from the
                // gap's edge at ±2 to the element's edge at ±5.
                var position = new Vector3((i == 0 ? -1f : 1f) * (c_parkourGapWidth + side) / 2f, -0.5f, 0f);
                Ground("Floor" + (i + 1), element.transform, new Vector2(side, 1f), position);
                KitArt.SpriteChild("FloorArt" + (i + 1), element.transform, new Vector2(side, 1f), position);
            }
            // The pit's trigger, 4 wide and 2 high around y = -3, covers y -4 to -2 under the
            // whole gap.
            Transform pit = KitArt.Child("Gap", element.transform, new Vector3(0f, -3f, 0f));
            var trigger = pit.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(c_parkourGapWidth, 2f);
            DamageOnTouch damage = pit.gameObject.AddComponent<DamageOnTouch>();
            damage.DamageCaused = 1;
            damage.DamageType = DamageOnTouch.DamageTypes.TwoHit;
            damage.DamageAnimationType = DamageOnTouch.DamageAnimationTypes.Gap;
            damage.TargetLayerMask = TrapTargets;
            // ReleasePoint is half a unit in from the element's left edge and just above the left
            // floor; it has to exist before the platform loop, whose m_safeTarget looks it up by
            // name.
            Kit.Set(pit.gameObject.AddComponent<TrapGap>(), "m_releasePoint", KitArt.Child("ReleasePoint", element.transform, new Vector3(-c_elementWidth / 2f + 0.5f, 0.1f, 0f)));

            Transform t = KitArt.Child("ParkourGap", element.transform);
            RuntimeAnimatorController controller = ParkourPlatformController();
            var holders = new GameObject[3];
            var platforms = new ShakeObject[3];
            for (int i = 0; i < 3; i++)
            {
                // The holders sit at x -1.3, 0 and 1.3, spread across the 4 unit gap; the trap
                // sets their heights, while each one's Mover child is what the animation moves.
                holders[i] = KitArt.Child("Platform" + (i + 1), t, new Vector3(-1.3f + 1.3f * i, 0f, 0f)).gameObject;
                Transform mover = KitArt.Child("Mover", holders[i].transform);
                // All three movers share the one cached controller; its curves use an empty path,
                // so they animate the mover itself and leave the holder's position to the trap.
                mover.gameObject.AddComponent<Animator>().runtimeAnimatorController = controller;
                platforms[i] = mover.gameObject.AddComponent<ShakeObject>();
                Kit.Set(platforms[i], "m_jumpTarget", KitArt.Child("JumpTarget", mover, new Vector3(0f, 0.1f, 0f)));
                Kit.Set(platforms[i], "m_safeTarget", element.transform.Find("ReleasePoint"));
                // The ground is 0.9 by 0.4, centred 0.2 down, so its top is level with the mover's
                // origin and the jump target lies 0.1 above it.
                Ground("Ground", mover, new Vector2(0.9f, 0.4f), new Vector3(0f, -0.2f, 0f));
                KitArt.SpriteChild("PlatformArt", mover, new Vector2(0.9f, 0.4f), new Vector3(0f, -0.2f, 0f));
            }
            ParkourGapInFloorTrap trap = t.gameObject.AddComponent<ParkourGapInFloorTrap>();
            // An empty UnityEvent, so the trap's OnDismantle holds an instance rather than null.
            trap.OnDismantle = new UnityEvent();
            // platforms[i] is the ShakeObject on holders[i]'s mover, so the two arrays stay
            // matched by index.
            Kit.Set(trap, "m_platformObjects", platforms);
            Kit.Set(trap, "m_platforms", holders);
            // One timing per platform; in each, idle and retreat add up to 2 s (1 + 1, 1.2 + 0.8,
            // 0.8 + 1.2), and only their split differs.
            Kit.Set(trap, "m_timings", new[]
            {
                new ParkourGapInFloorTrap.Timing { idle = 1f, retreat = 1f },
                new ParkourGapInFloorTrap.Timing { idle = 1.2f, retreat = 0.8f },
                new ParkourGapInFloorTrap.Timing { idle = 0.8f, retreat = 1.2f },
            });
            return element;
        }

        /// <summary>
        /// Built once by ParkourPlatformController and shared by every parkour gap element after
        /// that.
        /// </summary>
        static RuntimeAnimatorController s_parkourPlatform;

        /// <summary>
        /// A platform's states: still until ParkourGapInFloorTrap sets "startMovement", then its looping 4 s cycle: it stands
        /// for 2 s, shakes until 3 s (no longer to be jumped on), drops 6 units (not safe from 2.7 s), waits, and comes back up.
        /// </summary>
        static RuntimeAnimatorController ParkourPlatformController()
        {
            if (s_parkourPlatform != null) return s_parkourPlatform;
            var cycle = new AnimationClip { name = "platform_cycle", length = 4f, isLooping = true, wrapMode = WrapMode.Loop };
            // The fall of 6 units takes 0.3 s (20 units a second) and, after 0.3 s at the bottom,
            // the rise takes 0.4 s (15 units a second).
            cycle.SetCurve("", typeof(Transform), "m_LocalPosition.y", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(3f, 0f), new Keyframe(3.3f, -6f), new Keyframe(3.6f, -6f), new Keyframe(4f, 0f)));
            // m_active is 0 until 2 s, 1 from 2 s to 3 s, then 0 again: the shaking covers exactly
            // the second before the drop.
            cycle.SetCurve("", typeof(ShakeObject), "m_active", Steps(0f, 2f, 1f, 3f, 0f));
            // Jumping on is barred from 2 s and allowed again at 3.9 s, a tenth of a second before
            // the platform is back at height 0.
            cycle.SetCurve("", typeof(ShakeObject), "m_jumpSave", Steps(1f, 2f, 0f, 3.9f, 1f));
            // Standing is unsafe from 2.7 s, 0.3 s before the drop begins, until 3.9 s.
            cycle.SetCurve("", typeof(ShakeObject), "m_safe", Steps(1f, 2.7f, 0f, 3.9f, 1f));
            var controller = new RuntimeAnimatorController { name = "ParkourPlatform", defaultState = "platform_still" };
            controller.AddClip(new AnimationClip { name = "platform_still", length = 1f });
            controller.AddClip(cycle);
            controller.AddParameter("startMovement", AnimatorControllerParameterType.Bool);
            // Only setting startMovement true leaves platform_still; no transition leads back, so
            // a started platform keeps looping its cycle.
            controller.AddTransition("startMovement", true, "platform_cycle", 0);
            s_parkourPlatform = controller;
            return controller;
        }

        /// <summary>A stepped curve: the first value from 0, the second from t1, the third from t2 (keys with infinite tangents).</summary>
        static AnimationCurve Steps(float v0, float t1, float v1, float t2, float v2)
        {
            // Infinite tangents make each key hold its value until the next key, so the curve
            // jumps between values instead of blending.
            float step = float.PositiveInfinity;
            return new AnimationCurve(new Keyframe(0f, v0, step, step), new Keyframe(t1, v1, step, step), new Keyframe(t2, v2, step, step));
        }
        #endregion
    }
}

// The lights-out trap of Dungeon 2 to 4 (their trap elements; Dungeon 1 has none): a floor whose trigger, when Von Wanst
// walks in, puts out the room's lights (TrapLightsOut collects the room's ILightsOutHandlers: its torches), darkens the
// view with its plane (moved under the camera) and, after the darkness, sends eyes (LightsOutMonster) that in the end
// hunt the player down. The torches (TorchLightHandler on a Light2D) stand on the trap's wall and on Dungeon 2 to 4's
// ledges, flickering until the lights go out. Blank art.
using System.Collections.Generic;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using LuckyTower.Utilities;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>Dungeon 2 to 4's trap chance and their trap element: the lights-out room.</summary>
        static void AddLightsOutTrap(SegmentConfiguration config)
        {
            // The chance is written into the configuration's m_trapProbability by field name, so
            // the string must match that field exactly. The lights-out element is appended to
            // TrapElements rather than replacing the list, so elements added to the same list
            // before or after this call stay in it.
            Kit.Set(config, "m_trapProbability", 40);   // the trap elements of Prefabs.Bridges and Prefabs.Hazards are drawn too
            config.TrapElements.Add(new WeightedElement<LevelElement>(LightsOutElement()));
        }

        /// <summary>
        /// A floor with two torches on its wall and the trap's trigger over it (the player's layer); its plane (a
        /// transparent black sprite, hidden until the lights go out) and the eye it spawns.
        /// </summary>
        static LevelElement LightsOutElement()
        {
            LevelElement element = TrapElement("LightsOutTrap");
            // Both torches are children of the element, 1.5 units either side of its centre, 3 up
            // and at z 0.5. Torch is called only for what it builds; the handler it returns isn't
            // kept.
            Torch(element.transform, new Vector3(-1.5f, 3f, 0.5f));
            Torch(element.transform, new Vector3(1.5f, 3f, 0.5f));
            Transform t = KitArt.Child("LightsOut", element.transform);
            // The trigger is 2 wide and 3 tall, raised by half its height. Its bottom edge
            // therefore sits at the child's origin, and it covers y 0 to 3 above the floor.
            var trigger = t.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(2f, 3f);
            trigger.offset = new Vector2(0f, 1.5f);
            TrapLightsOut trap = t.gameObject.AddComponent<TrapLightsOut>();
            // Each mask is a bit field turned into a LayerMask. Shifting 1 by a layer index sets
            // that layer's bit, so the eye mask ORs the Ground and Wall bits into one value.
            Kit.Set(trap, "m_targetMask", (LayerMask)(1 << Layers.Player));
            Kit.Set(trap, "m_eyeMask", (LayerMask)(1 << Layers.Ground | 1 << Layers.Wall));
            // LightsOutEye builds a new eye object on every call, so each lights-out element
            // carries its own eye prefab.
            Kit.Set(trap, "m_eyePrefab", LightsOutEye());
            // The plane is 40 by 25 units. Its colour starts at alpha 0, so when it is switched on
            // it begins fully transparent. It stays inactive until then.
            SpriteRenderer plane = KitArt.SpriteChild("LightsOutPlane", t, new Vector2(40f, 25f));
            plane.color = new Color(0f, 0f, 0f, 0f);
            plane.gameObject.SetActive(false);
            // The plane goes through the public field, while the masks and the eye above are
            // written by name.
            trap.lightsOutPlane = plane.gameObject;
            return element;
        }

        /// <summary>A flickering torch: its Light2D and flame sprite, the radii it flickers between and its curves.</summary>
        static TorchLightHandler Torch(Transform parent, Vector3 localPosition)
        {
            // The Light2D and the TorchLightHandler share the flame sprite's object (0.3 by 0.6
            // units), so the handler works on the light on its own object.
            SpriteRenderer flame = KitArt.SpriteChild("Torch", parent, new Vector2(0.3f, 0.6f), localPosition);
            Light2D light = flame.gameObject.AddComponent<Light2D>();
            light.intensity = 1f;
            // These starting values sit under the handler's maxima below: inner radius 0.5 up to
            // 0.6, outer radius 3 up to 3.3, intensity 1 up to 1.2.
            light.pointLightInnerRadius = 0.5f;
            light.pointLightOuterRadius = 3f;
            TorchLightHandler torch = flame.gameObject.AddComponent<TorchLightHandler>();
            // The list starts empty, so the torch has no light masks whose opacity it drives.
            torch.LightMasks = new List<TorchLightHandler.LightMaskOpacity>();
            torch.InnerLightRadius_Max = 0.6f;
            torch.OuterLightRadius_Max = 3.3f;
            torch.LightIntesity_Max = 1.2f;
            // Both curves run linearly from (0, 0) to (1, 1), so each returns its input: at 0.25
            // it gives 0.25.
            torch.m_lightsOnCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            torch.m_lightsOutCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            return torch;
        }

        /// <summary>
        /// The eye TrapLightsOut spawns: a trigger that eats the player it touches, its eyes (the container that follows
        /// the player) and mouth, and its animator: eyes open, the hunt, eating and being scared off.
        /// </summary>
        static LightsOutMonster LightsOutEye()
        {
            GameObject root = Kit.Prefab("LightsOutEye");
            // A trigger of radius 0.5 on the root: the player is caught as soon as it overlaps
            // this circle.
            var trigger = root.AddComponent<CircleCollider2D>();
            trigger.isTrigger = true;
            trigger.radius = 0.5f;
            // Five states, starting closed. "openEyes" is the only transition whose first name
            // differs from the state it leads to. The other three share their state's name.
            var controller = Controller("LightsOutEye", "eyesClosed", "eyesOpen", "hunt", "eat", "scared");
            controller.defaultState = "eyesClosed";
            controller.AddTransition("openEyes", "eyesOpen");
            controller.AddTransition("hunt", "hunt");
            controller.AddTransition("eat", "eat");
            controller.AddTransition("scared", "scared");
            var animator = root.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            LightsOutMonster eye = root.AddComponent<LightsOutMonster>();
            // The eye container is 0.6 by 0.3 units at the root's origin. The mouth below it is
            // 0.6 by 0.2 units, 0.4 lower.
            Transform eyes = KitArt.SpriteChild("Eyes", root.transform, new Vector2(0.6f, 0.3f)).transform;
            Kit.Set(eye, "m_eyeContainer", eyes.gameObject);
            Kit.Set(eye, "m_mouth", KitArt.SpriteChild("Mouth", root.transform, new Vector2(0.6f, 0.2f), new Vector3(0f, -0.4f, 0f)).gameObject);
            Kit.Set(eye, "m_animator", animator);
            // Only the Player bit is set in this mask, the same bit the trap's target mask uses.
            Kit.Set(eye, "m_playerLayer", (LayerMask)(1 << Layers.Player));
            return eye;
        }
    }
}

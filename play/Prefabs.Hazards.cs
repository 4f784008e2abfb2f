// Dungeon 2 to 4's environmental hazards among their trap elements: the oven (walked into, it shuts its door and its
// fire's DamageOnTouch burns who stays inside) and the clothesline (it bounces who runs into it). Blank art.
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>Dungeon 2 to 4's hazards among the trap elements: the oven and the clothesline.</summary>
        static void AddHazards(SegmentConfiguration config)
        {
            // Both hazards are appended with weight 0.3 to the trap elements already in the list.
            // Calling this twice on one configuration would add each of them twice.
            config.TrapElements.Add(new WeightedElement<LevelElement>(OvenElement(), 0.3f));
            config.TrapElements.Add(new WeightedElement<LevelElement>(ClotheslineElement(), 0.3f));
        }

        /// <summary>
        /// A clothesline low over a floor: its DamageOnTouch (no damage, a knock upwards) bounces who runs into it, and the
        /// Clothesline below it plays the line's bounce (and wiggles it while the player is near).
        /// </summary>
        static LevelElement ClotheslineElement()
        {
            LevelElement element = TrapElement("ClotheslineTrap");
            // The clothesline sits 0.4 above the element's origin. Its 2 by 0.3 trigger is centred
            // there, so it spans y 0.25 to 0.55.
            Transform t = KitArt.Child("Clothesline", element.transform, new Vector3(0f, 0.4f, 0f));
            var trigger = t.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(2f, 0.3f);
            t.gameObject.AddComponent<Animator>().runtimeAnimatorController = Controller("Clothesline", "clothesline idle", "clothesline bounce", "clothesline wiggle");
            DamageOnTouch bounce = t.gameObject.AddComponent<DamageOnTouch>();
            // With zero damage and no damage type, a touch only applies the knockback of (0, 9),
            // straight upward.
            bounce.DamageCaused = 0;
            bounce.DamageType = DamageOnTouch.DamageTypes.None;
            bounce.DamageCausedKnockbackForce = new Vector2(0f, 9f);
            bounce.TargetLayerMask = TrapTargets;
            Transform line = KitArt.Child("Line", t);
            // The Line's trigger is 3 by 1.5, wider and taller than the 2 by 0.3 bounce trigger. A
            // runner therefore enters it before touching the line itself.
            var near = line.gameObject.AddComponent<BoxCollider2D>();
            near.isTrigger = true;
            near.size = new Vector2(3f, 1.5f);
            line.gameObject.AddComponent<Clothesline>();
            KitArt.SpriteChild("LineArt", t, new Vector2(2f, 0.05f));
            return element;
        }

        /// <summary>
        /// An oven on a floor: its trigger (the player's layer) closes the door (Animator bool "closeDoor"), and half a
        /// second later its fire's trigger, a DamageOnTouch, is switched on for a second.
        /// </summary>
        static LevelElement OvenElement()
        {
            LevelElement element = TrapElement("OvenTrap");
            Transform t = KitArt.Child("Oven", element.transform);
            var trigger = t.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(1.6f, 2f);
            trigger.offset = new Vector2(0f, 1f);
            RuntimeAnimatorController controller = Controller("Oven", "oven idle", "oven close");
            // closeDoor is a bool, so the door stays closed until the Oven sets it back to false.
            controller.AddParameter("closeDoor", AnimatorControllerParameterType.Bool);
            t.gameObject.AddComponent<Animator>().runtimeAnimatorController = controller;
            Oven oven = t.gameObject.AddComponent<Oven>();
            // Only the player's layer bit is set, so other characters walking in do not close the
            // door.
            Kit.Set(oven, "m_collisionMask", (LayerMask)(1 << Layers.Player));
            Kit.Set(oven, "m_closedDuration", 1f);
            Transform fire = KitArt.Child("Fire", t);
            var fireTrigger = fire.gameObject.AddComponent<BoxCollider2D>();
            fireTrigger.isTrigger = true;
            // The fire uses the same 1.6 by 2 box at y 1 as the oven's own trigger. Anyone still
            // inside the oven when the fire is switched on is inside the fire.
            fireTrigger.size = new Vector2(1.6f, 2f);
            fireTrigger.offset = new Vector2(0f, 1f);
            DamageOnTouch damage = fire.gameObject.AddComponent<DamageOnTouch>();
            // The Light damage step is cast to the int that DamageCaused takes.
            damage.DamageCaused = (int)Weapon.DamageSteps.Light;
            damage.TargetLayerMask = TrapTargets;
            // The art lies 0.5 behind on z, 1.8 by 2.2, and is centred 1.1 up so its bottom meets
            // the floor at 0.
            KitArt.SpriteChild("OvenArt", t, new Vector2(1.8f, 2.2f), new Vector3(0f, 1.1f, 0.5f));
            return element;
        }
    }
}

// Dungeon 2 to 4's environmental hazards: the oven (a trap element: walked into, it shuts its door and its fire's
// DamageOnTouch burns who stays inside) and the goo on the ledges' floor (GooOnFloorActiveProbability, which the
// generator rolls with the segment's m_gooChance: its slow goo, GooOnFloorTrigger, slows the player down). Blank art.
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>Dungeon 2 to 4's hazards among the trap elements (the oven), and the chance of the goo on their ledges.</summary>
        static void AddHazards(SegmentConfiguration config)
        {
            Kit.Set(config, "m_gooChance", 0.3f);
            config.TrapElements.Add(new WeightedElement<LevelElement>(OvenElement(), 0.3f));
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
            controller.AddParameter("closeDoor", AnimatorControllerParameterType.Bool);
            t.gameObject.AddComponent<Animator>().runtimeAnimatorController = controller;
            Oven oven = t.gameObject.AddComponent<Oven>();
            Kit.Set(oven, "m_collisionMask", (LayerMask)(1 << Layers.Player));
            Kit.Set(oven, "m_closedDuration", 1f);
            Transform fire = KitArt.Child("Fire", t);
            var fireTrigger = fire.gameObject.AddComponent<BoxCollider2D>();
            fireTrigger.isTrigger = true;
            fireTrigger.size = new Vector2(1.6f, 2f);
            fireTrigger.offset = new Vector2(0f, 1f);
            DamageOnTouch damage = fire.gameObject.AddComponent<DamageOnTouch>();
            damage.DamageCaused = (int)Weapon.DamageSteps.Light;
            damage.TargetLayerMask = TrapTargets;
            KitArt.SpriteChild("OvenArt", t, new Vector2(1.8f, 2.2f), new Vector3(0f, 1.1f, 0.5f));
            return element;
        }

        /// <summary>
        /// A patch of goo on an element's floor: GooOnFloorActiveProbability keeps it or not by the segment's goo chance
        /// when the generator places the element (sure once it is kept); its slow goo's trigger slows the player on it.
        /// </summary>
        static void GooPatch(Transform element)
        {
            Transform t = KitArt.Child("Goo", element);
            GooOnFloorActiveProbability goo = t.gameObject.AddComponent<GooOnFloorActiveProbability>();
            Kit.Set(goo, "m_probabilityActive", 1f);
            Transform slow = KitArt.Child("SlowGoo", t, new Vector3(0f, -0.1f, 0f));
            var trigger = slow.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(3f, 0.4f);
            GooOnFloorTrigger slowGoo = slow.gameObject.AddComponent<GooOnFloorTrigger>();
            Kit.Set(slowGoo, "m_collisionMask", (LayerMask)(1 << Layers.Player));
            KitArt.SpriteChild("GooArt", slow, new Vector2(3f, 0.1f), new Vector3(0f, 0.1f, 0f));
            Kit.Set(goo, "m_slowGoo", slow.gameObject);
        }
    }
}

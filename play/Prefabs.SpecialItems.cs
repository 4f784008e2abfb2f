// The special items beside the plain ones (Prefabs.Items): the trap items that RoomGenerator lays on the elements of a
// room (SegmentConfiguration's m_trapItems, each by its chance, only in Dungeon 2 to 4) — explosive plant, honk horn,
// mouse trap, rake, banana peel: a SpecialItem on the item's child "Special" with its trigger and target mask (the
// player and the monsters), the item's Animator with the parameters the trap sets — and the items Evelius gives
// (EveliusSettings' useful and silly lists: the shield and the tooth, and the trap items); the tooth, which Wanst
// puts into his mouth. Blank placeholder art.
using System.Collections.Generic;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The trap items' names, as the library lists them (and Sleeper asks for "HonkHorn").</summary>
        static readonly string[] s_trapItemNames = { "ExplosivePlant", "HonkHorn", "MouseTrap", "Rake", "BananaPeel" };

        /// <summary>The special items of the library, after the plain ones.</summary>
        static List<PickupItem> SpecialItemPrefabs()
        {
            // The list's order here is the order in which these items follow the plain ones in the
            // library.
            return new List<PickupItem>
            {
                ExplosivePlantPrefab(), HonkHornPrefab(), MouseTrapPrefab(), RakePrefab(), BananaPeelPrefab(), ToothItemPrefab(),
                HivePrefab(), StickyItemPrefab(), PowderKegItemPrefab(), HammerItemPrefab(),   // Prefabs.Hive.cs, Prefabs.PowderKeg.cs, Prefabs.HammerGuy.cs
            };
        }

        /// <summary>A further dungeon's trap items, one on a room's element by the chance; Evelius's gifts.</summary>
        static void AddSpecialItems(SegmentConfiguration config, EveliusSettings evelius, ItemLibrary items)
        {
            // Items are matched by exact name. trapItems keeps ItemList's order, not the array's,
            // and a name with no item in the library is simply left out.
            List<PickupItem> trapItems = items.ItemList.Where(i => s_trapItemNames.Contains(i.name)).ToList();
            Kit.Set(config, "m_trapItemProbability", 50);
            // Each trap item is wrapped in its own weighted element.
            Kit.Set(config, "m_trapItems", trapItems.Select(i => new WeightedElement<GameObject>(i.gameObject)).ToList());
            // Evelius's useful items are just the Shield and the Tooth, picked from the library by
            // name.
            Kit.Set(evelius, "m_usefulItems", items.ItemList.Where(i => i.name == "Shield" || i.name == "Tooth").Select(i => new WeightedElement<PickupItem>(i)).ToList());
            // His silly items are the same trap items that RoomGenerator lays in rooms.
            Kit.Set(evelius, "m_sillyItems", trapItems.Select(i => new WeightedElement<PickupItem>(i)).ToList());
            // First throws if the library holds no item named "HonkHorn".
            Kit.Set(evelius, "m_honkHorn", trapItems.First(i => i.name == "HonkHorn"));   // asleep, Evelius lies among honk horns (EvAnyMood.AnySleep)
            AddHiveAndSticky(config, items);   // Prefabs.Hive.cs
        }

        /// <summary>A tooth (Tooth: a normal one of one hit): used in Wanst's hand, it goes into his mouth (ToothSpecialItem).</summary>
        static PickupItem ToothItemPrefab()
        {
            PickupItem item = ItemPrefab("Tooth", 1, SoundMaterials.METAL_SOLID_SMALL);
            // The tooth is given the Normal colour and a value of 1.
            item.gameObject.AddComponent<Tooth>().WanstTooth = new WanstTooth(WanstTooth.ToothColor.Normal, 1);
            Special<ToothSpecialItem>(item);
            return item;
        }

        #region Trap items

        /// <summary>
        /// A trap item: the item with its Animator (the ground, pickup, drop and attack parameters SpecialItem sets, and the
        /// trap's own), lying from its first landing, and its SpecialItem T on the child "Special" with its trigger, sound and target mask.
        /// </summary>
        static T TrapItem<T>(string name, SoundMaterials material, params string[] parameters) where T : SpecialItem
        {
            PickupItem item = ItemPrefab(name, 1, material);
            Kit.Set(item, "m_firstTimeGrounded", true);   // laid on a floor, it lies there from its first landing (SpecialItem's ground)
            var controller = new RuntimeAnimatorController { name = name };
            // Every trap item gets the four shared triggers plus its own; the honk horn, for
            // example, ends up with seven triggers and the groundBool.
            foreach (string trigger in new[] { "ground", "pickup", "drop", "attack" }.Concat(parameters)) controller.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
            controller.AddParameter("groundBool", AnimatorControllerParameterType.Bool);
            T special = Special<T>(item);
            // GetComponentInParent searches the special's own object first, then climbs to the
            // item.
            special.GetComponentInParent<Animator>().runtimeAnimatorController = controller;   // the special's own where it requires one
            var trigger2D = special.gameObject.AddComponent<BoxCollider2D>();
            trigger2D.isTrigger = true;
            trigger2D.size = new Vector2(1.2f, 0.6f);   // reaching past its body: what walks up to it steps on it
            trigger2D.offset = new Vector2(0f, 0.3f);
            special.gameObject.AddComponent<AudioSource>();
            // Both layer bits are set in TargetMask, so stepping players and monsters both set the
            // trap off.
            special.TargetMask = (1 << Layers.Player) | (1 << CharacterLayers.Enemy);
            // The trap item is given a just-dropped time of 0.5 s.
            Kit.Set(special, "m_justDroppedTime", 0.5f);
            return special;
        }

        /// <summary>The trap item's damage: a trigger child, off until the trap snaps, that hits the player and the monsters.</summary>
        static void TrapItemDamage(SpecialItem special)
        {
            Transform hit = KitArt.Child("Damage", special.transform);
            var collider = hit.gameObject.AddComponent<BoxCollider2D>();
            collider.isTrigger = true;
            collider.size = new Vector2(0.8f, 0.8f);
            collider.offset = new Vector2(0f, 0.3f);
            collider.enabled = false;
            DamageOnTouch damage = hit.gameObject.AddComponent<DamageOnTouch>();
            // Each touch causes 1 damage to whatever matches TrapTargets.
            damage.DamageCaused = 1;
            damage.TargetLayerMask = TrapTargets;
            Kit.Set(special, "m_damageCollider", collider);
            Kit.Set(special, "m_damageOnTouch", damage);
        }

        static PickupItem ExplosivePlantPrefab()
        {
            // The plant adds "trigger" and "explosion" triggers, and explodes 1 s after it is
            // triggered.
            var plant = TrapItem<TrapItemExplosivePlant>("ExplosivePlant", SoundMaterials.VEG_SOLID, "trigger", "explosion");
            TrapItemDamage(plant);
            Kit.Set(plant, "m_timeBeforeExplosion", 1f);
            Kit.Set(plant, "m_plantRemains", KitArt.Child("PlantRemains", plant.transform).gameObject);
            // The PickupItem is found by climbing from the special to the item it sits on.
            return plant.GetComponentInParent<PickupItem>();
        }

        /// <summary>The honk horn: stepped on, hit or swung it squeaks, and every IHonkHandler in its radius hears it.</summary>
        static PickupItem HonkHornPrefab()
        {
            // The honk horn adds "squeek", "inflate" and "autoInflate"; both of its sounds are
            // silent.
            var honk = TrapItem<TrapItemHonk>("HonkHorn", SoundMaterials.CLOTH, "squeek", "inflate", "autoInflate");
            Kit.Set(honk, "m_hit", KitSound.Silent);
            Kit.Set(honk, "m_deflate", KitSound.Silent);
            return honk.GetComponentInParent<PickupItem>();
        }

        /// <summary>The mouse trap: stepped on it snaps (its damage on) and jumps.</summary>
        static PickupItem MouseTrapPrefab()
        {
            var trap = TrapItem<TrapItemMouseTrap>("MouseTrap", SoundMaterials.WOOD_SOLID_SMALL, "trigger");
            TrapItemDamage(trap);
            return trap.GetComponentInParent<PickupItem>();
        }

        /// <summary>The rake: stepped on, its handle strikes (its damage on).</summary>
        static PickupItem RakePrefab()
        {
            var rake = TrapItem<TrapItemRake>("Rake", SoundMaterials.WOOD_SOLID_SMALL, "trigger");
            TrapItemDamage(rake);
            // After striking, the rake waits a 1 s cool-down.
            Kit.Set(rake, "m_coolDown", 1f);
            return rake.GetComponentInParent<PickupItem>();
        }

        /// <summary>The banana peel: walked onto it slides the walker along (its slide curves).</summary>
        static PickupItem BananaPeelPrefab()
        {
            var peel = TrapItem<TrapItemBananaPeel>("BananaPeel", SoundMaterials.VEG_SOLID, "trigger", "used");
            Kit.Set(peel, "m_slipSound", KitSound.Silent);
            // Both slide curves fall linearly from 1 to 0, one for the player and one for
            // monsters.
            Kit.Set(peel, "m_animationCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f));
            Kit.Set(peel, "m_enemyAnimationCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f));
            Kit.Set(peel, "bananaFX", KitArt.Child("BananaFx", peel.transform).gameObject);
            return peel.GetComponentInParent<PickupItem>();
        }

        #endregion
    }
}

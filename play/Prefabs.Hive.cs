// The hive and its bees, and the sticky item: both among the trap items that RoomGenerator lays on the elements of Dungeon
// 3's and 4's rooms (SegmentConfiguration's m_trapItems). The hive is a helmet (HiveSpecialItem) that holds 3 to 5 bees:
// swung or hit it shoots one (a BeeHaviour that dashes at the monsters, then flies back to the hive), looted or broken it
// lets them all out, worn its bees sting the wearer; thrown at a bee it catches it. The bee (BeePrefab) is the game's
// flying critter: its Animator's states (Idle, Turn, Attack, Dash, Dizzy, Hit) with the clip events ChangeTurnTarget,
// ResetTurn and DashAttack, its sting (DamageOnTouch), its hitbox (Damagable, tagged "Bee") and its detection trigger.
// The sticky item (StickySpecialItem) sticks to the head of the character it hits (its CharacterAnimator.HatSpriteResolver)
// until that character loses health. Blank placeholder art, silent clips.
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>Dungeon 3's and 4's trap items also hold the hive and the sticky item (from the library, by name).</summary>
        static void AddHiveAndSticky(SegmentConfiguration config, ItemLibrary items)
        {
            // Returns at once for DungeonTwo, leaving its trap items as they are; every other
            // segment passed in gets both items, each as a weighted entry of its own.
            if (config.Segment == SegmentManager.TowerSegment.DungeonTwo) return;
            // The library is asked by name, so this has to run with a library that already holds
            // "Hive" and "Sticky".
            config.TrapItems.Add(new WeightedElement<GameObject>(items.GetItem("Hive").gameObject));
            config.TrapItems.Add(new WeightedElement<GameObject>(items.GetItem("Sticky").gameObject));
        }

        #region Hive

        /// <summary>
        /// The hive: a helmet (Helmet, HelmetItem of one hit) whose special (HiveSpecialItem) shoots its bees at the monsters,
        /// its art the hive that turns and shakes while bees are in it (ShakeObject), its buzz, honey drops and three combs.
        /// </summary>
        static PickupItem HivePrefab()
        {
            PickupItem item = ItemPrefab("Hive", 1, SoundMaterials.WOOD_SOLID_SMALL);
            item.GetComponent<Weapon>().TargetLayerMask = (1 << CharacterLayers.Enemy) | (1 << DamagablesLayer);   // the monsters, and the bees it catches
            Helmet helmet = item.gameObject.AddComponent<Helmet>();
            // HelmetObject points back at the hive's own object, so the thing worn and the thing
            // dropped when it comes off are the same hive.
            helmet.HelmetItem = Kit.Asset<HelmetItem>("HiveItem");
            helmet.HelmetItem.armorValue = 1;
            helmet.HelmetItem.HelmetObject = item.gameObject;
            HiveSpecialItem hive = Special<HiveSpecialItem>(item);
            Transform art = KitArt.SpriteChild("HiveArt", item.transform, new Vector2(0.5f, 0.6f), new Vector3(0f, 0.3f, 0f)).transform;
            art.gameObject.AddComponent<Animator>();
            hive.m_BeeShakeObject = art.gameObject.AddComponent<ShakeObject>();
            Kit.Set(hive, "m_hive", art.gameObject);
            Kit.Set(hive, "m_beePrefab", BeePrefab());
            // m_beeAnimationController gets a second controller, named PoisonBee, with the same
            // states, triggers and clip events as the bee prefab's own "Bee" controller.
            Kit.Set(hive, "m_beeAnimationController", BeeController("PoisonBee"));
            Kit.Set(hive, "m_enemyLayer", (LayerMask)(1 << CharacterLayers.Enemy));
            Kit.Set(hive, "m_beeHiveAudio", hive.gameObject.AddComponent<AudioSource>());
            Kit.Set(hive, "m_shootBeeSound", KitSound.Silent);
            Kit.Set(hive, "m_helmetSound", KitSound.Silent);
            Kit.Set(hive, "m_honeyDrops", KitArt.Child("HoneyDrops", hive.transform).gameObject.AddComponent<ParticleSystem>());
            Kit.Set(hive, "m_catchBeeFX", KitArt.Child("CatchBeeFx", hive.transform).gameObject.AddComponent<ParticleSystem>());
            var combs = new GameObject[3];
            // Each comb is a prefab of its own, HoneyComb1 to HoneyComb3; the sprite child is made
            // under the new prefab's root, and .transform.parent climbs from that sprite back to
            // the root, which is what goes into the array.
            for (int i = 0; i < combs.Length; i++) combs[i] = KitArt.SpriteChild("HoneyComb", Kit.Prefab("HoneyComb" + (i + 1)).transform, new Vector2(0.2f, 0.2f)).transform.parent.gameObject;
            Kit.Set(hive, "m_honeyCombs", combs);
            return item;
        }

        /// <summary>
        /// A bee: a weightless body that flies by BeeHaviour, tagged "Bee" (what a thrown hive catches), its hitbox Damagable
        /// on the root, its sting (DamageOnTouch on a trigger, on while it dashes) at the player, its detection trigger, and
        /// its Animator (BeeController). Shared by every bee of the tower.
        /// </summary>
        static BeeHaviour BeePrefab()
        {
            GameObject root = Kit.Prefab("Bee");
            root.tag = "Bee";
            root.layer = DamagablesLayer;   // Prefabs.Traps.cs
            // Gravity scale 0 keeps the bee where BeeHaviour puts it instead of dropping it to the
            // floor.
            root.AddComponent<Rigidbody2D>().gravityScale = 0f;
            var hitbox = root.AddComponent<BoxCollider2D>();
            hitbox.isTrigger = true;
            hitbox.size = new Vector2(0.3f, 0.3f);
            Damagable damagable = root.AddComponent<Damagable>();
            // Both events are created empty here so that listeners can be added to them without
            // meeting a null field.
            damagable.DeadEvent = new UnityEngine.Events.UnityEvent();
            damagable.DamageEvent = new UnityEngine.Events.UnityEvent();
            // One point of health, so a single hit of 1 damage takes it to zero.
            Kit.Set(damagable, "_health", 1);
            Kit.Set(damagable, "m_camShake", false);
            root.AddComponent<Animator>().runtimeAnimatorController = BeeController("Bee");
            KitArt.SpriteChild("BeeArt", root.transform, new Vector2(0.2f, 0.2f));

            Transform sting = KitArt.Child("Sting", root.transform);
            var stingTrigger = sting.gameObject.AddComponent<BoxCollider2D>();
            stingTrigger.isTrigger = true;
            stingTrigger.size = new Vector2(0.3f, 0.3f);
            // The sting's trigger starts disabled; BeeHaviour gets it as m_damageCollider below
            // and is the one to switch it on for a dash.
            stingTrigger.enabled = false;
            sting.gameObject.AddComponent<DamageOnTouch>().DamageCaused = 1;
            Transform detection = KitArt.Child("Detection", root.transform);
            // The detection child gets a layer of its own, c_ignoreRaycastLayer, apart from the
            // Damagables layer of the root and its hitbox.
            detection.gameObject.layer = c_ignoreRaycastLayer;   // Prefabs.PowderKeg.cs
            var detectionTrigger = detection.gameObject.AddComponent<CircleCollider2D>();
            detectionTrigger.isTrigger = true;
            detectionTrigger.radius = 3f;

            BeeHaviour bee = root.AddComponent<BeeHaviour>();
            bee.OnDismantle = new UnityEngine.Events.UnityEvent();
            Kit.Set(bee, "m_damageCollider", stingTrigger);
            Kit.Set(bee, "m_detectionCollider", detectionTrigger);
            // The bee's target mask holds the player layer alone: 1 << Layers.Player sets just
            // that one bit.
            Kit.Set(bee, "m_targetLayer", (LayerMask)(1 << Layers.Player));
            // The dash curve is flat, 1 at every time; the ease curve below rises evenly from 0.2
            // at time 0 to 1 at time 1, so at time 0.5 it reads 0.6.
            Kit.Set(bee, "m_dashCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f));
            Kit.Set(bee, "m_easeCurve", AnimationCurve.Linear(0f, 0.2f, 1f, 1f));
            Kit.Set(bee, "m_magnitudeY", 0.3f);
            Kit.Set(bee, "m_magnitudeX", 0.3f);
            return bee;
        }

        /// <summary>
        /// A bee's states, each reached by the trigger of its name: "Turn" (its clip's events ChangeTurnTarget and, at its end,
        /// ResetTurn), "Attack" (at its end DashAttack), "Dash", "Hit" (then "Dizzy"), "Dizzy", and "Idle" where it starts.
        /// </summary>
        static RuntimeAnimatorController BeeController(string name)
        {
            // The order of this array matters: the clips are read back by index further down.
            string[] states = { "Idle", "Turn", "Attack", "Dash", "Dizzy", "Hit" };
            RuntimeAnimatorController controller = Controller(name, states);   // Prefabs.Traps.cs
            controller.defaultState = "Idle";
            foreach (string state in states)
            {
                // Every state gets a trigger parameter of its own name and a transition into it on
                // that trigger; a state that no trigger names could be reached only through an
                // exit transition.
                controller.AddParameter(state, AnimatorControllerParameterType.Trigger);
                controller.AddTransition(state, state);
            }
            // Indices 1 and 2 match Turn and Attack in the states array above; reordering the
            // array would put these events on other clips.
            AnimationClip turn = controller.animationClips[1], attack = controller.animationClips[2];
            // ChangeTurnTarget fires early, at 0.1 into the turn, while ResetTurn and DashAttack
            // fire at their clips' full length, the last moment of each.
            turn.AddEvent(new AnimationEvent { time = 0.1f, functionName = "ChangeTurnTarget" });
            turn.AddEvent(new AnimationEvent { time = turn.length, functionName = "ResetTurn" });
            attack.AddEvent(new AnimationEvent { time = attack.length, functionName = "DashAttack" });
            // When their clips end, Turn falls back to Idle and Hit moves on to Dizzy, with no
            // trigger needed.
            controller.AddExitTransition("Turn", "Idle");
            controller.AddExitTransition("Hit", "Dizzy");
            return controller;
        }

        #endregion

        /// <summary>The sticky item: thrown or swung at a character, it sticks to its head until the character loses health.</summary>
        static PickupItem StickyItemPrefab()
        {
            PickupItem item = ItemPrefab("Sticky", 1, SoundMaterials.VEG_SOLID);
            item.GetComponent<Weapon>().TargetLayerMask = (1 << CharacterLayers.Enemy) | (1 << DamagablesLayer);   // what the fist strikes
            Special<StickySpecialItem>(item);
            return item;
        }
    }
}

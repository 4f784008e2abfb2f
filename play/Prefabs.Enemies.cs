// The enemy families of Dungeon 3 and 4 beside play's monster (Prefabs.Characters): each stands on its own enemy platform,
// a level element with an EnemyPlatform that holds the enemy (EnemyPlatform finds it among its children), which
// RoomGenerator draws from the segment's enemy elements (SegmentConfiguration.m_enemyElements); the EnemyLibrary holds
// them too. Character.Init picks each one's Action and Utilities by its enemy type.
// - The witch (EnemyTypes.Witch, ranged): from afar she takes a potion from her body and throws it at the player
//   (CharacterUtilities.HandleAIAttack, CharacterAction.RangeAttack; her throw clip's events GetPotion and ThrowWeapon);
//   close by she kicks.
// - The wizard (EnemyTypes.Wizard): WizardUtilities picks a spell of his list and aims it at the player he sees; his
//   ranged attack's clip casts it (CastSpell).
// - The snail (Snail, SnailMovement): it crawls on its element's floor, choosing a way now and then (BaseAnimalMovement),
//   and leaves its slime trail behind (its snailFX, tagged SnailTrail, spawned as it sets off).
// Blank placeholder art.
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
        /// <summary>The percentage of a room's elements in Dungeon 3 and 4 that are enemy platforms.</summary>
        public const int FurtherEnemyProbability = 35;

        /// <summary>
        /// Prefab cache: WitchPrefab and WizardPrefab build their enemy once, so AddEnemies and
        /// AddEnemiesToLibrary get the same objects.
        /// </summary>
        static Character s_witch, s_wizard;

        #region Enemy platforms
        /// <summary>Dungeon 3 and 4's enemy platforms: the witch's, the wizard's and the snail's (Dungeon 2, whose rooms the tests walk by their layout, has none).</summary>
        static void AddEnemies(SegmentConfiguration config)
        {
            // Each platform has weight 1, so a drawn enemy element is a witch, a wizard or a snail
            // one time in three.
            Kit.Set(config, "m_enemyElements", new List<WeightedElement<LevelElement>>
            {
                new WeightedElement<LevelElement>(EnemyPlatformWith(WitchPrefab()), 1f),
                new WeightedElement<LevelElement>(EnemyPlatformWith(WizardPrefab()), 1f),
                new WeightedElement<LevelElement>(SnailElement(), 1f),
            });
            Kit.Set(config, "m_enemyProbability", FurtherEnemyProbability);
        }

        /// <summary>A platform element holding the enemy (a copy of its prefab, as a prefab nests another).</summary>
        static LevelElement EnemyPlatformWith(Character enemy)
        {
            // The whole platform, including the nested enemy copy, is built inside one
            // BuildingAssets scope.
            using (EngineLoop.BuildingAssets())
            {
                // The element is named after the enemy, for example "WitchPlatform".
                LevelElement platform = Element(enemy.name + "Platform", false);
                platform.gameObject.AddComponent<EnemyPlatform>();
                // The enemy is copied rather than moved, so the cached prefab stays free of the
                // platform and can also go into the library.
                Character onPlatform = Object.Instantiate(enemy, platform.transform);
                // The copy keeps the prefab's own name, without Unity's "(Clone)" suffix.
                onPlatform.name = enemy.name;
                // It is raised 0.05 so it stands just above the platform's origin.
                onPlatform.transform.localPosition = new Vector3(0f, 0.05f, 0f);
                return platform;
            }
        }

        /// <summary>The EnemyLibrary's witch and wizard.</summary>
        static void AddEnemiesToLibrary(EnemyLibrary library)
        {
            Kit.Set(library, "m_witch", WitchPrefab());
            Kit.Set(library, "m_wizard", WizardPrefab());
        }
        #endregion

        /// <summary>A damage potion that hurts whom it hits when thrown (a witch's potion, a wizard's spell).</summary>
        static PickupItem ThrownPotion(string name)
        {
            PickupItem potion = PotionPrefab(name, Status.Damage);
            // Light throw damage, so the potion only hurts when thrown; the same helper supplies
            // the witch's potion.
            potion.ThrowDamage = Weapon.DamageSteps.Light;
            return potion;
        }

        #region Witch
        /// <summary>
        /// The ranged witch: she keeps her distance (CombatStyles.Waiting), throws a damage potion from her potion arm at
        /// the player farther than her kick reaches, and kicks the one who comes close. Her throw: "Throw" plays it (and
        /// "GetPotion" her reach for a new potion once one has flown).
        /// </summary>
        public static Character WitchPrefab()
        {
            // Returns the cached witch from the first call, so only one witch is ever built.
            if (s_witch != null) return s_witch;
            using (EngineLoop.BuildingAssets())
            {
                Enemy witch = CharacterPrefab<Enemy>("Witch", CharacterTypes.Enemy, CharacterLayers.Enemy);
                CharacterStats stats = witch.Stats;
                Kit.Set(stats, "m_enemyType", CharacterStats.EnemyTypes.Witch);
                Kit.Set(stats, "m_rangedWitch", true);
                Kit.Set(stats, "m_health", 2);
                Kit.Set(stats, "m_danger", 2);
                Kit.Set(stats, "m_movementSpeed", 1.2f);
                // A kick reach of 1 and a stop distance of 0.9: she halts 0.1 inside her reach, so
                // a close player is always within the kick.
                Kit.Set(stats, "m_attackDistance", 1f);
                Kit.Set(stats, "m_stopDistance", 0.9f);
                // The range for throwing, 7 units, far beyond the kick's 1; the 2-second cooldown
                // spaces out her throws.
                Kit.Set(stats, "m_rangedAttackDistance", 7f);
                Kit.Set(stats, "m_rangedAttackCooldown", 2f);
                Kit.Set(stats, "m_patrolRange", 2f);
                Kit.Set(stats, "m_resetTime", 5f);
                // The potion starts 0.4 ahead of her and 0.8 up.
                Kit.Set(stats, "m_startThrowItemOffset", new Vector2(0.4f, 0.8f));
                // The kick strikes the Player and NPCs layers.
                Kit.Set(stats, "m_standardWeapon", WeaponPrefab("WitchKick", (1 << Layers.Player) | (1 << CharacterLayers.NPCs)));
                // The list has one entry, so every throw is the same witch potion.
                Kit.Set(stats, "m_itemsToThrow", new List<WeightedElement<PickupItem>> { new WeightedElement<PickupItem>(ThrownPotion("WitchPotion")) });
                witch.gameObject.AddComponent<AttractModeDisable>();
                CharacterRagdoll(witch);
                EnemyLoot(witch);   // Prefabs.Characters.cs

                CharacterComponents components = witch.Components;
                // The same Player and NPCs mask as her kick.
                Kit.Set(components, "m_weaponLayer", (LayerMask)((1 << Layers.Player) | (1 << CharacterLayers.NPCs)));
                // The potion attachment sits 0.3 ahead of her and 1.2 up, level with the top of
                // the potion arm.
                Kit.Set(components, "m_potionWeaponAttachement", KitArt.Child("PotionAttachment", witch.transform, new Vector3(0.3f, 1.2f, 0f)));
                Transform animatorObject = components.Animator.transform;
                Kit.Set(components, "m_broomArm", KitArt.SpriteChild("BroomArm", animatorObject, new Vector2(0.2f, 0.8f), new Vector3(0.2f, 0.9f, 0f)).gameObject);
                // Both arms hang under the animator object, 0.2 apart in height (0.9 and 1.1).
                Kit.Set(components, "m_potionArm", KitArt.SpriteChild("PotionArm", animatorObject, new Vector2(0.2f, 0.8f), new Vector3(0.2f, 1.1f, 0f)).gameObject);

                // The clips are added to the controller CharacterPrefab already gave her, not to a
                // new one.
                RuntimeAnimatorController controller = animatorObject.GetComponent<Animator>().runtimeAnimatorController;
                var getPotion = new AnimationClip { name = "getPotion", length = 0.3f };
                // GetPotion fires at 0.2 s of the 0.3 s clip, and the clip then exits to the
                // "Nothing" state.
                getPotion.AddEvent(new AnimationEvent { time = 0.2f, functionName = "GetPotion" });
                controller.AddClip(getPotion);
                controller.AddParameter("GetPotion", AnimatorControllerParameterType.Trigger);
                // GetPotion is a Trigger, so it plays once per call; 1 is passed on to
                // AddTransition as given.
                controller.AddTransition("GetPotion", "getPotion", 1);
                controller.AddExitTransition("getPotion", "Nothing");
                var throwClip = new AnimationClip { name = "throw", length = 0.6f };
                // The potion leaves at 0.4 s; at 0.55 s ResetBool clears "Throw" before the 0.6 s
                // clip ends, so the throw does not restart and the clip exits to idle.
                throwClip.AddEvent(new AnimationEvent { time = 0.4f, functionName = "ThrowWeapon" });
                throwClip.AddEvent(new AnimationEvent { time = 0.55f, functionName = "ResetBool", stringParameter = "Throw" });
                controller.AddClip(throwClip);
                controller.AddParameter("Throw", AnimatorControllerParameterType.Bool);
                controller.AddTransition("Throw", "throw", 0);
                controller.AddExitTransition("throw", "idle");
                // The witch is cached only after she is fully built; if building fails partway,
                // the cache stays null and the next call builds her again.
                s_witch = witch;
                return witch;
            }
        }
        #endregion

        #region Wizard
        /// <summary>
        /// The wizard: he hits with his staff close by, and casts a spell of his list at the player he sees within his
        /// detection range ("RangedAttack" plays the cast; its clip's CastSpell lets the spell fly at the aimed spot).
        /// </summary>
        public static Character WizardPrefab()
        {
            // Returns the cached wizard after the first call.
            if (s_wizard != null) return s_wizard;
            using (EngineLoop.BuildingAssets())
            {
                Enemy wizard = CharacterPrefab<Enemy>("Wizard", CharacterTypes.Enemy, CharacterLayers.Enemy);
                CharacterStats stats = wizard.Stats;
                Kit.Set(stats, "m_enemyType", CharacterStats.EnemyTypes.Wizard);
                Kit.Set(stats, "m_health", 2);
                Kit.Set(stats, "m_danger", 2);
                Kit.Set(stats, "m_movementSpeed", 1.2f);
                Kit.Set(stats, "m_attackDistance", 1f);
                Kit.Set(stats, "m_stopDistance", 0.9f);
                // A detection range of 7 rather than a ranged-attack distance: he casts at the
                // player he sees within these 7 units.
                Kit.Set(stats, "m_playerDetectionRangeLength", 7f);
                Kit.Set(stats, "m_patrolRange", 2f);
                Kit.Set(stats, "m_resetTime", 5f);
                Kit.Set(stats, "m_startThrowItemOffset", new Vector2(0.4f, 0.9f));
                Kit.Set(stats, "m_standardWeapon", WeaponPrefab("WizardStaff", (1 << Layers.Player) | (1 << CharacterLayers.NPCs)));
                // One spell in the list, a fire spell coloured orange (1, 0.4, 0), so his every
                // cast is the same.
                Kit.Set(stats, "m_spellItemList", new List<WeightedElement<PickupItem>> { new WeightedElement<PickupItem>(SpellPrefab("FireSpell", new Color(1f, 0.4f, 0f, 1f))) });   // Prefabs.Magic.cs
                wizard.gameObject.AddComponent<AttractModeDisable>();
                CharacterRagdoll(wizard);
                EnemyLoot(wizard);   // Prefabs.Characters.cs

                // The cast clip is added to the animator's existing controller, just like the
                // witch's throw.
                RuntimeAnimatorController controller = wizard.Components.Animator.GetComponent<Animator>().runtimeAnimatorController;
                var cast = new AnimationClip { name = "rangedAttack", length = 0.8f };
                // The spell flies at 0.5 s; "RangedAttack" is cleared at 0.75 s, just before the
                // clip ends at 0.8 s, and the clip then exits to idle.
                cast.AddEvent(new AnimationEvent { time = 0.5f, functionName = "CastSpell" });
                cast.AddEvent(new AnimationEvent { time = 0.75f, functionName = "ResetBool", stringParameter = "RangedAttack" });
                controller.AddClip(cast);
                controller.AddParameter("RangedAttack", AnimatorControllerParameterType.Bool);
                controller.AddTransition("RangedAttack", "rangedAttack", 0);
                controller.AddExitTransition("rangedAttack", "idle");
                s_wizard = wizard;
                return wizard;
            }
        }
        #endregion

        #region Snail
        /// <summary>A floor element with a snail on it (a critter the element holds, as a prefab nests another).</summary>
        static LevelElement SnailElement()
        {
            using (EngineLoop.BuildingAssets())
            {
                LevelElement element = Element("SnailPlatform", false);
                // The snail is a copy parented to the element, renamed without the "(Clone)"
                // suffix, and raised 0.05 above the floor.
                PickupItem snail = Object.Instantiate(SnailPrefab(), element.transform);
                snail.name = "Snail";
                snail.transform.localPosition = new Vector3(0f, 0.05f, 0f);
                return element;
            }
        }

        /// <summary>
        /// The snail: an item that can be picked up (and dies when thrown at a wall), that crawls. Its animator: "Jump"
        /// sets it off (the clip starts its movement), "Sit" rests it (the clip's end makes it choose a way again).
        /// Its slime trail: a child tagged SnailTrail whose SnailTrailFX fades its TrailRenderer.
        /// </summary>
        static PickupItem SnailPrefab()
        {
            // ItemPrefab must have put an Animator on the root already, since its controller is
            // reached through GetComponent below.
            PickupItem snail = ItemPrefab("Snail", 1, SoundMaterials.VEG_SOLID);
            GameObject root = snail.gameObject;
            var controller = new RuntimeAnimatorController { name = "SnailController", defaultState = "idle" };
            controller.AddClip(new AnimationClip { name = "idle", isLooping = true });
            var crawl = new AnimationClip { name = "crawl", isLooping = true };
            // StartMovement fires on the first frame of crawl, so the snail moves as soon as
            // "Jump" starts the clip.
            crawl.AddEvent(new AnimationEvent { time = 0f, functionName = "StartMovement" });
            controller.AddClip(crawl);
            controller.AddParameter("Jump", AnimatorControllerParameterType.Trigger);
            controller.AddTransition("Jump", "crawl");
            var sit = new AnimationClip { name = "sit", length = 2f };
            // The event sits at 2 s, the clip's full length, so the snail chooses a new way only
            // after resting through the whole clip.
            sit.AddEvent(new AnimationEvent { time = 2f, functionName = "StartNewMovement" });
            controller.AddClip(sit);
            controller.AddParameter("Sit", AnimatorControllerParameterType.Trigger);
            controller.AddTransition("Sit", "sit");
            // After sit, the state exits to idle until the next "Jump".
            controller.AddExitTransition("sit", "idle");
            root.GetComponent<Animator>().runtimeAnimatorController = controller;
            root.AddComponent<Damagable>();
            Snail critter = root.AddComponent<Snail>();
            // The PlayAnimationSound is added to the root and handed to the Snail in the same
            // step.
            Kit.Set(critter, "m_playAnimationSound", root.AddComponent<PlayAnimationSound>());
            SnailMovement movement = root.AddComponent<SnailMovement>();
            // Only the Wall layer counts as a wall for the snail's movement.
            Kit.Set(movement, "m_wallLayer", (LayerMask)(1 << Layers.Wall));

            GameObject trail = Kit.Prefab("SnailTrail");
            // Unity throws if a tag is not defined in the project, so SnailTrail must be in the
            // tag list.
            trail.tag = "SnailTrail";
            // The trail renderer, sorting group and fade sit on a "Slime" child, not on the tagged
            // root.
            Transform fx = KitArt.Child("Slime", trail.transform);
            fx.gameObject.AddComponent<TrailRenderer>();
            fx.gameObject.AddComponent<UnityEngine.Rendering.SortingGroup>();
            SnailTrailFX slime = fx.gameObject.AddComponent<SnailTrailFX>();
            Kit.Set(slime, "m_mat", new Material(Shader.Find("Sprites/Default")) { name = "Slime" });
            // The fade ends at white with alpha 0, so the slime goes fully transparent.
            Kit.Set(slime, "m_endColor", new Color(1f, 1f, 1f, 0f));
            // The movement holds the whole trail prefab and spawns a copy when the snail sets off.
            Kit.Set(movement, "snailFX", trail);
            return snail;
        }
        #endregion
    }
}

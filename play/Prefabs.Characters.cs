// The tower's characters: the monster (an Enemy) that RoomGenerator places on enemy platforms through their
// MonsterSpawnSpot (the EnemyLibrary hands it out per segment), and a companion (an NPC) that CompanionSettings
// hands out; both built by one character builder, the way Prefabs.Player builds the player.
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;
using UnityEngine.Rendering;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The characters' layers (names as the game's code asks for them: LayerMask.GetMask("Player", "NPCs")).</summary>
        public static class CharacterLayers
        {
            public const int Enemy = 20, NPCs = 21;

            public static void Name()
            {
                LayerMask.SetLayerName(Enemy, "Enemy");
                LayerMask.SetLayerName(NPCs, "NPCs");
            }
        }

        /// <summary>The percentage of a regular room's elements that are enemy platforms (the start hub has none: HUBs never get enemies).</summary>
        public const int EnemyProbability = 35;

        static Character s_monster;
        static Character s_companion;

        /// <summary>
        /// The segment's enemy platforms: a platform element with an EnemyPlatform and a MonsterSpawnSpot, on which the
        /// generator spawns the monster of the segment (EnemyLibrary.GetMonsterBySegment) with gear by EnemyDifficulty.
        /// </summary>
        static partial void AddCharacters(SegmentConfiguration config)
        {
            CharacterLayers.Name();
            LevelElement platform = Element("EnemyPlatform", false);
            platform.gameObject.AddComponent<EnemyPlatform>();
            KitArt.Child("MonsterSpawnSpot", platform.transform, new Vector3(0f, 0.05f, 0f)).gameObject.AddComponent<MonsterSpawnSpot>();
            Kit.Set(config, "m_enemyElements", Weighted(platform));
            Kit.Set(config, "m_enemyProbability", EnemyProbability);
            Kit.Set(config, "m_enemyDifficulty", AnimationCurve.Linear(0f, 0f, 1f, 0f));
        }

        /// <summary>The enemy library of the game scenes: the monster of every dungeon segment.</summary>
        public static EnemyLibrary EnemyLibraryAsset()
        {
            using (EngineLoop.BuildingAssets())
            {
                EnemyLibrary library = Kit.Asset<EnemyLibrary>("EnemyLibrary");
                Kit.Set(library, "m_monster", MonsterPrefab());
                Kit.Set(library, "m_monsterCave", MonsterPrefab());
                return library;
            }
        }

        /// <summary>The companions the generator can hand out (none drawn for a segment here: the tower stays as it is).</summary>
        public static CompanionSettings CompanionSettingsAsset()
        {
            using (EngineLoop.BuildingAssets())
            {
                CompanionSettings settings = Kit.Asset<CompanionSettings>("CompanionSettings");
                Kit.Set(settings, "m_characters", new List<Character> { CompanionPrefab() });
                return settings;
            }
        }

        /// <summary>The monster: a melee Enemy of type Monster that patrols, notices the player and hits with its claws.</summary>
        public static Character MonsterPrefab()
        {
            if (s_monster != null) return s_monster;
            using (EngineLoop.BuildingAssets())
            {
                Enemy monster = CharacterPrefab<Enemy>("Monster", CharacterTypes.Enemy, CharacterLayers.Enemy);
                CharacterStats stats = monster.Stats;
                Kit.Set(stats, "m_enemyType", CharacterStats.EnemyTypes.Monster);
                Kit.Set(stats, "m_health", 2);
                Kit.Set(stats, "m_danger", 2);
                Kit.Set(stats, "m_movementSpeed", 1.5f);
                Kit.Set(stats, "m_attackDistance", 1f);
                Kit.Set(stats, "m_stopDistance", 0.9f);
                Kit.Set(stats, "m_patrolRange", 2f);
                Kit.Set(stats, "m_resetTime", 5f);
                Kit.Set(stats, "m_standardWeapon", WeaponPrefab("Claws", (1 << Layers.Player) | (1 << CharacterLayers.NPCs)));
                Kit.Set(monster, "m_character", LocaDatabase.Characters.Monster);
                s_monster = monster;
                return monster;
            }
        }

        /// <summary>A companion: an NPC that waits until the player takes it along, then follows and fights beside him.</summary>
        public static Character CompanionPrefab()
        {
            if (s_companion != null) return s_companion;
            using (EngineLoop.BuildingAssets())
            {
                NPC companion = CharacterPrefab<NPC>("Hubert", CharacterTypes.Companion, CharacterLayers.NPCs);
                CharacterStats stats = companion.Stats;
                Kit.Set(stats, "m_health", 2);
                Kit.Set(stats, "m_fightValue", 1);
                Kit.Set(stats, "m_movementSpeed", 2.5f);
                Kit.Set(stats, "m_combatStyle", CombatStyles.Aggressive);
                Kit.Set(stats, "m_standardWeapon", WeaponPrefab("CompanionFist", 1 << CharacterLayers.Enemy));
                Kit.Set(companion, "m_character", LocaDatabase.Characters.Hubert);
                s_companion = companion;
                return companion;
            }
        }

        /// <summary>A held weapon: what lies within its length in front of the holder on the target layers gets hit.</summary>
        static Weapon WeaponPrefab(string name, int targetLayers)
        {
            GameObject root = Kit.Prefab(name);
            Weapon weapon = root.AddComponent<Weapon>();
            weapon.TargetLayerMask = targetLayers;
            weapon.WeaponLength = 1f;
            weapon.WeaponRangeHight = 1f;
            weapon.CooldownTime = 0.3f;
            return weapon;
        }

        /// <summary>
        /// A character as the player prefab is built (Prefabs.PlayerPrefab): body, animator, shadow, speech, reach,
        /// detection range and sounds, with the stats of a character of the type on the layer.
        /// </summary>
        static T CharacterPrefab<T>(string name, CharacterTypes type, int layer) where T : Character
        {
            GameObject root = Kit.Prefab(name);
            root.layer = layer;
            T character = root.AddComponent<T>();
            var body = root.AddComponent<Rigidbody2D>();
            body.freezeRotation = true;
            var collider = root.AddComponent<BoxCollider2D>();
            collider.size = new Vector2(0.6f, 1.6f);
            collider.offset = new Vector2(0f, 0.8f);
            root.AddComponent<ObjectLayerSet>();
            var audio = root.AddComponent<AudioSource>();
            var sortingGroup = root.AddComponent<SortingGroup>();

            GameObject animatorObject = KitArt.Child("Animator", root.transform).gameObject;
            animatorObject.AddComponent<Animator>().runtimeAnimatorController = CharacterAnimatorController(name, type == CharacterTypes.Enemy ? 0 : 2);
            CharacterAnimator animator = animatorObject.AddComponent<CharacterAnimator>();
            Kit.Set(animator, "m_enemyAnimator", new EnemyAnimator());
            SpriteRenderer bodyRenderer = KitArt.SpriteChild("Body", animatorObject.transform, new Vector2(0.6f, 1.6f), new Vector3(0f, 0.8f, 0f));
            bodyRenderer.sharedMaterial = new Material(Shader.Find("Sprites/Default"));   // placeholder: no damage texture

            Transform shadowObject = KitArt.Child("Shadow", root.transform);
            shadowObject.gameObject.AddComponent<Animator>();
            TwoDShadow shadow = shadowObject.gameObject.AddComponent<TwoDShadow>();
            SpriteRenderer shadowSprite = KitArt.SpriteChild("ShadowSprite", shadowObject, new Vector2(0.8f, 0.2f));
            DialogueManager dialogue = KitArt.Child("Dialogue", root.transform, new Vector3(0f, 2f, 0f)).gameObject.AddComponent<DialogueManager>();
            Transform focus = KitArt.Child("CameraFocusPoint", root.transform, new Vector3(0f, 1f, 0f));
            Transform weapon = KitArt.Child("WeaponAttachment", root.transform, new Vector3(0.3f, 0.8f, 0f));
            GameObject fogTarget = KitArt.Child("FogTarget", root.transform, new Vector3(0f, 1f, 0f)).gameObject;
            GameObject pickupObject = KitArt.Child("PickupRange", root.transform, new Vector3(0f, 0.8f, 0f)).gameObject;
            var pickupRange = pickupObject.AddComponent<BoxCollider2D>();
            pickupRange.isTrigger = true;
            pickupRange.size = new Vector2(2f, 1.6f);

            // Characters other than the player can be picked up and carried, alive or dead (NPC.Initialize listens to
            // the PickupItem, TwoDShadow follows it, CharacterAction.Die marks it as loot).
            PickupItem item = root.AddComponent<PickupItem>();
            Kit.Set(item, "m_rigidbody", body);
            Kit.Set(item, "m_collider", collider);
            Kit.Set(item, "m_gravityCollider", collider);
            Kit.Set(item, "m_renderer", bodyRenderer);
            Kit.Set(item, "m_sortingGroup", sortingGroup);
            Weapon carried = root.AddComponent<Weapon>();   // carried, the character is a living weapon
            carried.IsAlive = true;

            Kit.Set(shadow, "m_character", character);
            Kit.Set(shadow, "m_fogTarget", fogTarget.transform);
            Kit.Set(shadow, "m_shadowSprite", shadowSprite.gameObject);
            Kit.Set(shadow, "m_shadowSpriteAnimated", shadowSprite);
            Kit.Set(shadow, "m_shadowAnimator", shadowObject.GetComponent<Animator>());

            Transform trekObject = KitArt.Child("TrekParticles", root.transform);
            TrekParticles trek = trekObject.gameObject.AddComponent<TrekParticles>();
            ParticleSystem dust = KitArt.Child("Dust", trekObject).gameObject.AddComponent<ParticleSystem>();
            foreach (string floor in new[] { "m_towerStone", "m_mossyStone", "m_dirt", "m_grass", "m_none", "m_slipperyGoo", "m_stickyGoo" })
                Kit.Set(trek, floor, dust);

            // What the player notices about the character (its encounter lines; the eyes stop following on death).
            AudioTrigger audioTrigger = KitArt.Child("AudioTrigger", root.transform, new Vector3(0f, 0.8f, 0f)).gameObject.AddComponent<AudioTrigger>();
            Kit.Set(audioTrigger, "m_type", type == CharacterTypes.Enemy ? LocaDatabase.ObjectType.Enemy : LocaDatabase.ObjectType.None);
            Kit.Set(audioTrigger, "m_isCompanion", type == CharacterTypes.Companion);

            ReplaceColor colorReplacer = animatorObject.AddComponent<ReplaceColor>();
            Kit.Set(colorReplacer, "m_randomizeMaterial", false);
            Kit.Set(colorReplacer, "Body", new[] { bodyRenderer.gameObject });
            Kit.Set(colorReplacer, "BodySelective", new GameObject[0]);

            GameObject speechObject = KitArt.Child("Speech", root.transform, new Vector3(0f, 2.2f, 0f)).gameObject;
            var speechText = KitArt.Child("Text", speechObject.transform).gameObject.AddComponent<TMPro.TextMeshPro>();
            speechText.gameObject.SetActive(false);
            var speech = speechObject.AddComponent<CharacterAudioComponents>();
            Kit.Set(speech, "m_audioSource", speechObject.AddComponent<AudioSource>());
            Kit.Set(speech, "m_animator", animator);
            Kit.Set(speech, "m_textBox", speechText);

            CharacterComponents components = character.Components;
            Kit.Set(components, "audioComponents", speech);
            Kit.Set(components, "m_textBox", speechText);
            Kit.Set(components, "m_colorReplacement", colorReplacer);
            Kit.Set(components, "m_trekParticles", trek);
            Kit.Set(components, "rigidbody", body);
            Kit.Set(components, "collider", collider);
            Kit.Set(components, "animator", animator);
            Kit.Set(components, "audioSource", audio);
            Kit.Set(components, "weaponAttachment", weapon);
            Kit.Set(components, "m_weaponRangeStart", KitArt.Child("WeaponRangeStart", root.transform, new Vector3(0.3f, 0.8f, 0f)));
            Kit.Set(components, "m_armorInventory", KitArt.Child("ArmorInventory", root.transform, new Vector3(0f, 0.8f, 0f)));
            Kit.Set(components, "m_sortingGroup", sortingGroup);
            Kit.Set(components, "bodySpriteRenderer", bodyRenderer);
            Kit.Set(components, "m_dialogueManager", dialogue);
            Kit.Set(components, "m_twoDShadow", shadow);
            Kit.Set(components, "m_cameraFocusPoint", focus);
            Kit.Set(components, "m_fogTarget", fogTarget);
            Kit.Set(components, "m_pickupRange", pickupRange);
            // Where hands grab the character (and companions look for who stands behind whom).
            GameObject grabObject = KitArt.Child("PickupCollider", root.transform).gameObject;
            grabObject.layer = Layers.Items;
            var grab = grabObject.AddComponent<BoxCollider2D>();
            grab.isTrigger = true;
            grab.size = new Vector2(0.6f, 1.6f);
            grab.offset = new Vector2(0f, 0.8f);
            Kit.Set(components, "pickupCollider", grab);
            Kit.Set(components, "groundLayer", (LayerMask)(1 << Layers.Ground));
            Kit.Set(components, "doorLayer", (LayerMask)(1 << Layers.Door));
            Kit.Set(components, "pickUpLayer", (LayerMask)(1 << Layers.Items));
            Kit.Set(components, "npcLayer", (LayerMask)(1 << CharacterLayers.NPCs));
            Kit.Set(components, "playerLayer", (LayerMask)(1 << Layers.Player));
            Kit.Set(components, "m_enemyLayer", (LayerMask)(1 << CharacterLayers.Enemy));
            Kit.Set(components, "m_oneWayLayer", (LayerMask)(1 << Layers.OneWayPlatforms));
            Kit.Set(components, "groundCheckDistance", 0.1f);
            Kit.Set(components, "knockbackEaseOut", AnimationCurve.Linear(0f, 1f, 1f, 0f));

            Kit.Set(character.Sounds, "m_audioMixer", new UnityEngine.Audio.AudioMixer { name = name + "Mixer" });
            Kit.Set(character.Sounds, "m_soundEffectsOneShotSource", audio);
            Kit.Set(character.Sounds, "m_walkSoundSource", audio);
            Kit.Set(character.Sounds, "m_equipmentSoundSource", audio);
            Kit.Set(character.Sounds, "m_hurtSoundSource", audio);
            Kit.Set(character.Sounds, "m_animationSource", audio);
            Kit.Set(character.Sounds, "m_characterSounds", KitSound.FillClipLists(Kit.Asset<LuckyTower.Sound.CharacterSoundList>(name + "Sounds")));
            KitSound.FillClipLists(character.Sounds);

            CommandPattern pattern = Kit.Asset<CommandPattern>(name + "CommandPattern");
            pattern.CanAttack = true;
            pattern.CanJump = true;
            pattern.CanEnterDoor = true;

            CharacterStats stats = character.Stats;
            Kit.Set(stats, "m_characterType", type);
            Kit.Set(stats, "m_characterName", name);
            Kit.Set(stats, "m_clampSpeed", 20f);
            Kit.Set(stats, "m_jumpForce", 7f);
            Kit.Set(stats, "m_canFall", true);
            Kit.Set(stats, "m_falldamageThreshold", -25f);
            Kit.Set(stats, "m_movementSmoothIn", AnimationCurve.Linear(0f, 0f, 0.2f, 1f));
            Kit.Set(stats, "m_movementCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f));
            Kit.Set(stats, "m_commandPattern", pattern);
            return character;
        }

        /// <summary>
        /// A character's animator controller: idle, entering doors, and the attack state ("attack": enemies play it on
        /// the base layer, which their AI waits on; companions on the arms layer 2, as the player).
        /// </summary>
        static RuntimeAnimatorController CharacterAnimatorController(string name, int attackLayer)
        {
            var controller = new RuntimeAnimatorController { name = name + "Controller", defaultState = "idle" };
            controller.AddClip(new AnimationClip { name = "idle", isLooping = true });
            controller.AddClip(new AnimationClip { name = "enterDoor", length = 0.5f });
            controller.AddParameter("EnterDoor", AnimatorControllerParameterType.Trigger);
            controller.AddTransition("EnterDoor", "enterDoor");
            controller.AddExitTransition("enterDoor", "idle");
            controller.AddClip(new AnimationClip { name = "Nothing", isLooping = true });   // the arms' rest (layer 2)
            var attack = new AnimationClip { name = "attack", length = 0.4f };
            attack.AddEvent(new AnimationEvent { time = 0.2f, functionName = "ActivateDamageArea" });
            controller.AddClip(attack);
            controller.AddExitTransition("attack", attackLayer == 0 ? "idle" : "Nothing");
            MeleeAttackEvents(controller, attackLayer);
            // Alert: an enemy that notices the player stops for a moment ("Alert", CombatManager.AddEnemy), then acts again.
            var alert = new AnimationClip { name = "alert", length = 0.5f };
            alert.AddEvent(new AnimationEvent { time = 0.4f, functionName = "DeactivateAlertBool" });
            controller.AddClip(alert);
            controller.AddParameter("Alert", AnimatorControllerParameterType.Bool);
            controller.AddTransition("Alert", "alert", 0);
            controller.AddExitTransition("alert", "idle");
            // Hurt (layer 2): "Damaged" plays it and is switched off at its end.
            var hurt = new AnimationClip { name = "hurt", length = 0.3f };
            hurt.AddEvent(new AnimationEvent { time = 0.24f, functionName = "ResetBool", stringParameter = "Damaged" });
            controller.AddClip(hurt);
            controller.AddParameter("Damaged", AnimatorControllerParameterType.Bool);
            controller.AddTransition("Damaged", "hurt", 2);
            controller.AddExitTransition("hurt", "Nothing");
            return controller;
        }

        /// <summary>
        /// The melee attack: the bool "MeleeAttack" (CharacterAction.Attack) plays the "attack" state of the layer, whose
        /// clip starts the held weapon's damage (ActivateDamageArea, set by the caller) and at 80 % ends the swing
        /// (DeactivateDamageArea) and switches the bool off (DeactivateAttackBool).
        /// </summary>
        static void MeleeAttackEvents(RuntimeAnimatorController controller, int layer)
        {
            controller.AddParameter("MeleeAttack", AnimatorControllerParameterType.Bool);
            controller.AddTransition("MeleeAttack", "attack", layer);
            foreach (AnimationClip clip in controller.animationClips)
            {
                if (clip.name != "attack") continue;
                clip.AddEvent(new AnimationEvent { time = clip.length * 0.8f, functionName = "DeactivateDamageArea" });
                clip.AddEvent(new AnimationEvent { time = clip.length * 0.8f, functionName = "DeactivateAttackBool" });
            }
        }
    }
}

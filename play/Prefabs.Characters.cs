// The tower's characters: the monster (an Enemy) that RoomGenerator places on enemy platforms through their
// MonsterSpawnSpot (the EnemyLibrary hands it out per segment), and a companion (an NPC) that CompanionSettings
// hands out; both built by one character builder, the way Prefabs.Player builds the player.
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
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
            /// <summary>
            /// Each constant is used both as a GameObject layer index and as a bit in a mask: 1
            /// &lt;&lt; Enemy sets bit 20 and 1 &lt;&lt; NPCs bit 21, as in the Claws' target mask
            /// (1 &lt;&lt; Layers.Player) | (1 &lt;&lt; NPCs).
            /// </summary>
            public const int Enemy = 20, NPCs = 21;

            /// <summary>
            /// Gives the indices 20 and 21 their names; AddCharacters calls it before it builds
            /// anything, so the names are set by the time the enemy platform is made.
            /// </summary>
            public static void Name()
            {
                LayerMask.SetLayerName(Enemy, "Enemy");
                LayerMask.SetLayerName(NPCs, "NPCs");
            }
        }

        /// <summary>The percentage of a regular room's elements that are enemy platforms (the start hub has none: HUBs never get enemies).</summary>
        public const int EnemyProbability = 35;

        /// <summary>
        /// Caches of the two prefabs: MonsterPrefab and CompanionPrefab build once and afterwards
        /// return the stored object, so every caller shares one monster and one companion.
        /// </summary>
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
            // The percentage goes to m_enemyProbability as is, an int 35, not a fraction.
            Kit.Set(config, "m_enemyProbability", EnemyProbability);
            // Dungeon 1's monsters go bare but on the highest draws (over 0.9: a weapon or a cap, at the top an armour too).
            Kit.Set(config, "m_enemyDifficulty", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.9f, 0f), new Keyframe(1f, 0.6f)));
            // The companion's cage element is the only companion element offered.
            Kit.Set(config, "m_companionElements", Weighted(CompanionElement()));
        }

        /// <summary>
        /// The end of a companion room: the companion's cage (its CompanionSpawnSpot, where the generator spawns it
        /// captive) and the lever before it that frees it when hit (the generator listens to the TriggerOnce lever).
        /// </summary>
        static LevelElement CompanionElement()
        {
            LevelElement element = Element("CompanionCage", false);
            KitArt.Child("CompanionSpawnSpot", element.transform, new Vector3(0.5f, 0.05f, 0f)).gameObject.AddComponent<CompanionSpawnSpot>();
            // The lever stands at x -2, 2.5 units left of the spawn spot at 0.5, and TriggerOnce
            // is switched on for it.
            LeverObject(element.transform, new Vector3(-2f, 0f, 0f)).TriggerOnce = true;
            return element;
        }

        /// <summary>The enemy library of the game scenes: the monster of every dungeon segment, and what it is armed and
        /// armoured with in each (the segment's EnemyDifficulty says how much of it: Enemy.InitializeEquipment).</summary>
        public static EnemyLibrary EnemyLibraryAsset(ItemLibrary items)
        {
            // The using block closes the BuildingAssets scope on return and on an exception alike;
            // MonsterPrefab and CompanionPrefab open their own scopes inside it.
            using (EngineLoop.BuildingAssets())
            {
                EnemyLibrary library = Kit.Asset<EnemyLibrary>("EnemyLibrary");
                // Both calls return the cached monster, so m_monster and m_monsterCave hold the
                // same object.
                Kit.Set(library, "m_monster", MonsterPrefab());
                Kit.Set(library, "m_monsterCave", MonsterPrefab());
                // One EquipmentConfig is written into all five segment fields, so every segment
                // and the cave draw from the same armour, helmet and weapon lists and
                // probabilities.
                EquipmentConfig equipment = MonsterEquipmentAsset(items);
                foreach (string segment in new[] { "m_segmentOneEquipment", "m_segmentTwoEquipment", "m_segmentThreeEquipment", "m_segmentFourEquipment", "m_caveEquipment" })
                    Kit.Set(library, segment, equipment);
                // The further enemies are added after the monster and equipment fields are set, so
                // they find the library already filled.
                AddEnemiesToLibrary(library);   // Prefabs.Enemies.cs
                return library;
            }
        }

        /// <summary>The monsters' equipment: the library's peasant armour and cap, the stick and the bone (light weapons) and
        /// the hammer (a tough one), each as likely as the others.</summary>
        static EquipmentConfig MonsterEquipmentAsset(ItemLibrary items)
        {
            EquipmentConfig equipment = Kit.Asset<EquipmentConfig>("MonsterEquipment");
            // The library items must carry an Armor, a Helmet or a Weapon component; GetComponent
            // returns null if they do not, and ArmorItem or HelmetItem is then read from null.
            Kit.Set(equipment, "m_armors", Weighted(items.GetItem("PeasantArmor").GetComponent<Armor>().ArmorItem));
            Kit.Set(equipment, "m_helmets", Weighted(items.GetItem("PeasantCap").GetComponent<Helmet>().HelmetItem));
            // The easy weapons hold two entries, the stick and the bone; the tough weapons only
            // the hammer.
            Kit.Set(equipment, "m_easyWeapons", new List<WeightedElement<Weapon>> { new WeightedElement<Weapon>(items.GetItem("Stick").GetComponent<Weapon>()), new WeightedElement<Weapon>(items.GetItem("Bone").GetComponent<Weapon>()) });
            Kit.Set(equipment, "m_toughWeapons", Weighted(items.GetItem("Hammer").GetComponent<Weapon>()));
            foreach (string probability in new[] { "m_armorProbability", "m_helmetProbability", "m_easyWeaponsProbability", "m_toughWeaponsProbability" })
                Kit.Set(equipment, probability, 0.5f);
            return equipment;
        }

        /// <summary>The companions the generator hands out: Hubert waits in a companion room of Dungeon 1, the further dungeons' in theirs (Prefabs.Companions).</summary>
        public static CompanionSettings CompanionSettingsAsset(ItemLibrary items)
        {
            using (EngineLoop.BuildingAssets())
            {
                CompanionSettings settings = Kit.Asset<CompanionSettings>("CompanionSettings");
                // Only Dungeon 1 is listed here, with Hubert as its sole candidate;
                // AddFurtherCompanions adds the rest afterwards.
                settings.Segments = new List<CompanionSettings.SegmentCompanions>
                {
                    new CompanionSettings.SegmentCompanions { Segment = SegmentManager.TowerSegment.DungeonOne, Candidates = new List<LocaDatabase.Characters> { LocaDatabase.Characters.Hubert } },
                };
                // This and the next two calls to CompanionPrefab return the same cached companion,
                // so the coin is set on the very companion registered in m_characters.
                Kit.Set(settings, "m_characters", new List<Character> { CompanionPrefab() });
                // The companion's purse takes the library's coin: what is thrown to it, and what it lets fall.
                PickupItem coin = items.GetItem("GoldCoin");
                Kit.Set(CompanionPrefab().Components, "m_goldCoin", coin.gameObject);
                // GiveGoldArea is the DropToPosition that CompanionPrefab stored in
                // m_giveGoldArea; limiting it to the library's coin makes it take that coin and no
                // other item.
                Kit.Set(CompanionPrefab().Components.GiveGoldArea, "m_onlyUseWithTheseItems", new List<PickupItem> { coin });
                AddFurtherCompanions(settings, items);   // Prefabs.Companions.cs
                return settings;
            }
        }

        /// <summary>The monster: a melee Enemy of type Monster that patrols, notices the player and hits with its claws.</summary>
        public static Character MonsterPrefab()
        {
            // The cache check comes before the BuildingAssets scope, so a later call opens no
            // scope and builds nothing.
            if (s_monster != null) return s_monster;
            using (EngineLoop.BuildingAssets())
            {
                // Built as CharacterTypes.Enemy, the monster's controller plays "attack" on the
                // base layer (attack layer 0).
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
                // The claws hit the player's and the NPCs' layers, never the Enemy layer, so a
                // monster cannot hit another monster with them.
                Kit.Set(stats, "m_standardWeapon", WeaponPrefab("Claws", (1 << Layers.Player) | (1 << CharacterLayers.NPCs)));
                Kit.Set(monster, "m_character", LocaDatabase.Characters.Monster);
                NudeItems(stats);   // what InitializeEquipment replaces by the armour and cap it draws
                monster.gameObject.AddComponent<AttractModeDisable>();   // a room's enemy is not shown in attract mode
                CharacterRagdoll(monster);
                // The hat on its head: its resolver shows a helmet worn; without one, InitializeEquipment gives it a head from
                // the HeadRandomizer on the same sprite (no options here: it keeps the blank). What sticks to a head sticks to it.
                SpriteRenderer hat = KitArt.SpriteChild("Hat", monster.Components.Animator.transform, Vector2.zero, new Vector3(0f, 1.6f, 0f));
                Kit.Set(monster.Components.Animator, "m_hatSpriteResolver", hat.gameObject.AddComponent<UnityEngine.U2D.Animation.SpriteResolver>());
                SpriteRandomizer head = hat.gameObject.AddComponent<SpriteRandomizer>();
                // The head randomizer gets an empty option list and SkipSprite, so it has no
                // sprite to pick.
                head.SpriteOptions = new Sprite[0];
                head.SkipSprite = true;
                Kit.Set(monster.Components, "m_headRandomizer", head);
                EnemyLoot(monster);
                // The cache is filled only after the whole monster is built, inside the scope.
                s_monster = monster;
                return monster;
            }
        }

        /// <summary>What an enemy carries (CharacterComponents.loot; its corpse taken up is looted, LootHint): a bone and a respawn
        /// bottle, shaken out of its corpse one at a time by looting (LootCommand).</summary>
        static void EnemyLoot(Character enemy)
        {
            DropItem loot = enemy.gameObject.AddComponent<DropItem>();
            // The loot list holds two entries and NumberOfItemsDropped is 2, with Lootable set so
            // the corpse can be looted.
            loot.LootObjects = new List<WeightedElement<PickupItem>> { new WeightedElement<PickupItem>(PlainItem("Bone", 2, SoundMaterials.WOOD_SOLID_SMALL)), new WeightedElement<PickupItem>(RespawnBottlePrefab()) };
            loot.NumberOfItemsDropped = 2;
            loot.Lootable = true;
            Kit.Set(enemy.Components, "loot", loot);
        }

        /// <summary>A companion: an NPC that waits until the player takes it along, then follows and fights beside him.</summary>
        public static Character CompanionPrefab()
        {
            if (s_companion != null) return s_companion;
            using (EngineLoop.BuildingAssets())
            {
                // Built as CharacterTypes.Companion, its controller plays "attack" on layer 2, the
                // arms layer, as the player does.
                NPC companion = CharacterPrefab<NPC>("Hubert", CharacterTypes.Companion, CharacterLayers.NPCs);
                CharacterStats stats = companion.Stats;
                Kit.Set(stats, "m_health", 2);
                Kit.Set(stats, "m_fightValue", 1);
                Kit.Set(stats, "m_movementSpeed", 2.5f);
                Kit.Set(stats, "m_combatStyle", CombatStyles.Aggressive);
                // The fist targets only the Enemy layer, so the companion cannot hit the player or
                // other NPCs.
                Kit.Set(stats, "m_standardWeapon", WeaponPrefab("CompanionFist", 1 << CharacterLayers.Enemy));
                Kit.Set(companion, "m_character", LocaDatabase.Characters.Hubert);
                // What it wears without armour (NPC puts it on; its ragdoll reads it), and the ragdoll it falls as.
                NudeItems(stats);
                Ragdoll ragdoll = CharacterRagdoll(companion);
                // The chained assignment gives all three fields one and the same empty array.
                ragdoll.legsNude = ragdoll.legsClothed = ragdoll.underpants = new GameObject[0];   // the leg parts it switches by the armour: none in blank art
                // What the player talks to: a trigger around the companion (CompanionDialogueTrigger sizes it once it is freed).
                GameObject talkObject = KitArt.Child("DialogueTrigger", companion.transform).gameObject;
                // The talk box, 2 by 2 and raised by 1, covers x -1 to 1 and y 0 to 2 around the
                // companion's feet; the dialogue's on-character offset and size get those same
                // values.
                var talkArea = talkObject.AddComponent<BoxCollider2D>();
                talkArea.isTrigger = true;
                talkArea.size = new Vector2(2f, 2f);
                talkArea.offset = new Vector2(0f, 1f);
                CompanionDialogueTrigger dialogue = talkObject.AddComponent<CompanionDialogueTrigger>();
                Kit.Set(dialogue, "m_character", companion);
                Kit.Set(dialogue, "m_dialogueOptions", new DialoguePriorityOptions());
                Kit.Set(dialogue, "m_audioComponents", companion.Components.AudioComponents);
                Kit.Set(dialogue, "m_onCharacterOffset", new Vector2(0f, 1f));
                Kit.Set(dialogue, "m_onCharacterSize", new Vector2(2f, 2f));
                // The sign over its head that shows an order was taken (Follow, Stay).
                GameObject orderFeedback = KitArt.Child("OrderFeedback", companion.transform, new Vector3(0f, 2.4f, 0f)).gameObject;
                // The sign starts inactive and is stored in m_orderFeedback.
                orderFeedback.SetActive(false);
                Kit.Set(companion.Components, "m_orderFeedback", orderFeedback);
                // What falls near it (PickupCheck): a better armour or helmet it puts on, a better weapon it takes up with its
                // arms' "Grab" state (its clip's PickUp event).
                GameObject pickupObject = KitArt.Child("PickupCheck", companion.transform).gameObject;
                // The pickup box has the same 2 by 2 size and offset as the talk box, on its own
                // child object with the PickupCheck.
                var pickupArea = pickupObject.AddComponent<BoxCollider2D>();
                pickupArea.isTrigger = true;
                pickupArea.size = new Vector2(2f, 2f);
                pickupArea.offset = new Vector2(0f, 1f);
                Kit.Set(pickupObject.AddComponent<PickupCheck>(), "m_character", companion);
                // Finds the "Animator" child CharacterBody made and adds the "Grab" state to its
                // controller, the one CharacterAnimatorController built for this companion.
                ArmsState(companion.transform.Find("Animator").GetComponent<Animator>().runtimeAnimatorController, "Grab", "Grab", 0.3f, "PickUp");   // Prefabs.Player.cs
                // Its purse: the area where the player's coins are thrown to it (off once the purse is full), the coin it lets
                // fall (gold it refuses, its gold when it dies), the sparkle of what it receives, and its outline.
                GameObject giveGold = KitArt.Child("GiveGoldArea", companion.transform, new Vector3(0f, 1f, 0f)).gameObject;
                var giveGoldBox = giveGold.AddComponent<BoxCollider2D>();
                giveGoldBox.isTrigger = true;
                // The gold area sits 1 up with a 4 by 2 box, so it covers x -2 to 2 and y 0 to 2,
                // twice as wide as the talk box.
                giveGoldBox.size = new Vector2(4f, 2f);
                // The DropToPosition is stored here without its item list; CompanionSettingsAsset
                // sets m_onlyUseWithTheseItems on it afterwards.
                Kit.Set(companion.Components, "m_giveGoldArea", giveGold.AddComponent<DropToPosition>());   // for the library's coin (CompanionSettingsAsset)
                Kit.Set(companion.Components, "m_receiveGoldParticles", Kit.Prefab("ReceiveGoldParticles").AddComponent<ParticleSystem>());
                SpriteRenderer outline = KitArt.SpriteChild("Outline", companion.transform, new Vector2(0.6f, 1.6f), new Vector3(0f, 0.8f, 0f));
                // The outline gets its own new material named "Outline" rather than sharing one.
                outline.sharedMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Outline" };
                Kit.Set(companion.Components, "m_outlineSprite", outline);
                s_companion = companion;
                return companion;
            }
        }

        /// <summary>What a character wears without armour and helmet: the slots fall back to these when what it wore comes off.</summary>
        static void NudeItems(CharacterStats stats)
        {
            // The nude armour asset is given ArmorTypes.Nude; the nude helmet is stored as it is
            // made.
            ArmorItem nude = Kit.Asset<ArmorItem>("NudeArmor");
            Kit.Set(nude, "m_armorType", ArmorItem.ArmorTypes.Nude);
            Kit.Set(stats, "m_nudeArmorItem", nude);
            Kit.Set(stats, "m_nudeHelmetItem", Kit.Asset<HelmetItem>("NudeHelmet"));
        }

        /// <summary>
        /// The ragdoll that CharacterAction.Die lets fall when the character dies: the limp body comes on in place of the
        /// animated one, and the corpse is flung (DeathKnockBack).
        /// </summary>
        static Ragdoll CharacterRagdoll(Character character)
        {
            Ragdoll ragdoll = KitArt.Child("Ragdoll", character.transform).gameObject.AddComponent<Ragdoll>();
            ragdoll.m_character = character;
            GameObject limpBody = KitArt.SpriteChild("RagdollBody", ragdoll.transform, new Vector2(0.6f, 1.6f), new Vector3(0f, 0.8f, 0f)).gameObject;
            // The limp body starts inactive and is listed to be turned on, while the object of
            // Components.Body is listed to be turned off, so the two are swapped when the ragdoll
            // acts.
            limpBody.SetActive(false);
            ragdoll.objetsToTurnOn = new[] { limpBody };
            ragdoll.objectsToTurnOff = new[] { character.Components.Body.gameObject };
            // The animator keeps the ragdoll in m_ragdoll.
            Kit.Set(character.Components.Animator, "m_ragdoll", ragdoll);
            return ragdoll;
        }

        /// <summary>A held weapon: what lies within its length in front of the holder on the target layers gets hit.</summary>
        static Weapon WeaponPrefab(string name, int targetLayers)
        {
            GameObject root = Kit.Prefab(name);
            Weapon weapon = root.AddComponent<Weapon>();
            // The target mask is an int bit mask built by the caller from layer indices, such as 1
            // << CharacterLayers.Enemy.
            weapon.TargetLayerMask = targetLayers;
            // Every weapon made here gets a length and height of 1 and a cooldown of 0.3.
            weapon.WeaponLength = 1f;
            weapon.WeaponRangeHight = 1f;
            weapon.CooldownTime = 0.3f;
            return weapon;
        }

        /// <summary>
        /// A character built as the player prefab is (Prefabs.PlayerPrefab), from the same parts (CharacterParts): body,
        /// animator (a CharacterAnimator, or the animatorType given), shadow, speech, reach, detection range and sounds, with
        /// the stats of a character of the type on the layer.
        /// </summary>
        static T CharacterPrefab<T>(string name, CharacterTypes type, int layer, System.Type animatorType = null) where T : Character
        {
            GameObject root = Kit.Prefab(name);
            root.layer = layer;
            // The controller is built inside a lambda, so CharacterBody creates it only after the
            // Animator component exists; enemies get attack layer 0, every other type layer 2.
            T character = CharacterBody<T>(root, () => CharacterAnimatorController(name, type == CharacterTypes.Enemy ? 0 : 2), dressed =>
            {
                // The dressing runs for every character built here, companions included: each gets
                // an EnemyAnimator and a new default-sprite material on its body.
                Kit.Set(dressed.Animator, "m_enemyAnimator", new EnemyAnimator());
                dressed.BodyRenderer.sharedMaterial = new Material(Shader.Find("Sprites/Default"));   // placeholder: no damage texture
            }, out CharacterParts parts, animatorType);

            // Characters other than the player can be picked up and carried, alive or dead (NPC.Initialize listens to
            // the PickupItem, TwoDShadow follows it, CharacterAction.Die marks it as loot).
            PickupItem item = root.AddComponent<PickupItem>();
            // The pickup item uses the character's rigidbody and main collider, the collider
            // serving both as m_collider and m_gravityCollider.
            Kit.Set(item, "m_rigidbody", parts.Body);
            Kit.Set(item, "m_collider", parts.Collider);
            Kit.Set(item, "m_gravityCollider", parts.Collider);
            Kit.Set(item, "m_renderer", parts.BodyRenderer);
            Kit.Set(item, "m_sortingGroup", parts.SortingGroup);
            item.SoundMaterial = SoundMaterials.BODIES;
            item.AllowRandoPickup = false;   // a companion takes up no character by itself (PickupCheck)
            // A second component on the root: the character itself carried as a weapon, marked
            // IsAlive.
            Weapon carried = root.AddComponent<Weapon>();   // carried, the character is a living weapon
            carried.IsAlive = true;

            CharacterShadowAndTrek(parts);

            // What the player notices about the character (its encounter lines; the eyes stop following on death).
            AudioTrigger audioTrigger = KitArt.Child("AudioTrigger", root.transform, new Vector3(0f, 0.8f, 0f)).gameObject.AddComponent<AudioTrigger>();
            // Only enemies get ObjectType.Enemy; companions and other types get None, and
            // m_isCompanion is true only for companions.
            Kit.Set(audioTrigger, "m_type", type == CharacterTypes.Enemy ? LocaDatabase.ObjectType.Enemy : LocaDatabase.ObjectType.None);
            Kit.Set(audioTrigger, "m_isCompanion", type == CharacterTypes.Companion);

            ReplaceColor colorReplacer = CharacterColorReplacer(parts);
            // Only the body renderer is listed under Body, and BodySelective is an empty array.
            Kit.Set(colorReplacer, "Body", new[] { parts.BodyRenderer.gameObject });
            Kit.Set(colorReplacer, "BodySelective", new GameObject[0]);

            CharacterSpeech(parts);

            // Runs after the shadow, colour replacer and speech steps, because it reads the Trek,
            // ColorReplacer, Speech and SpeechText parts they fill.
            CharacterComponents components = SetCharacterComponents(parts);
            Kit.Set(components, "m_weaponRangeStart", KitArt.Child("WeaponRangeStart", root.transform, new Vector3(0.3f, 0.8f, 0f)));
            Kit.Set(components, "m_armorInventory", KitArt.Child("ArmorInventory", root.transform, new Vector3(0f, 0.8f, 0f)));
            // Where hands grab the character (and companions look for who stands behind whom): a second collider of the
            // root, on the character's layer with its tag (PatrolingEnemyUtilities' dead-body cast over the enemy layer
            // tells its own PickupCollider from another enemy by tag and component); the Items layer is for PickupItems.
            var grab = root.AddComponent<BoxCollider2D>();
            grab.isTrigger = true;
            grab.size = new Vector2(0.6f, 1.6f);
            grab.offset = new Vector2(0f, 0.8f);
            Kit.Set(components, "pickupCollider", grab);

            // The mixer and sound list are named after the character, for example "MonsterMixer"
            // and "MonsterSounds".
            SetCharacterSounds(parts, name + "Mixer", name + "Sounds");

            // The command pattern asset is also named after the character, and allows attacking,
            // jumping and entering doors.
            CommandPattern pattern = Kit.Asset<CommandPattern>(name + "CommandPattern");
            pattern.CanAttack = true;
            pattern.CanJump = true;
            pattern.CanEnterDoor = true;

            // The shared stats are set last; the callers then add their own stats, which are other
            // fields than these.
            SetCharacterStats(character, type, name, pattern);
            return character;
        }

        /// <summary>
        /// What the player (Prefabs.PlayerPrefab) and the other characters (CharacterPrefab) are both built of, made by
        /// the steps below in the order both builders call them (each builder adds its own parts in between).
        /// </summary>
        sealed class CharacterParts
        {
            /// <summary>
            /// Each field stays null until the step that makes it has run: CharacterBody fills most
            /// of them, CharacterShadowAndTrek the Trek, CharacterColorReplacer the ColorReplacer,
            /// and CharacterSpeech the speech fields.
            /// </summary>
            public Character Character;
            public GameObject Root;
            public Rigidbody2D Body;
            public BoxCollider2D Collider;
            public AudioSource Audio;
            public SortingGroup SortingGroup;
            public GameObject AnimatorObject;
            public CharacterAnimator Animator;
            public SpriteRenderer BodyRenderer;
            public Transform ShadowObject;
            public TwoDShadow Shadow;
            public SpriteRenderer ShadowSprite;
            public DialogueManager Dialogue;
            public Transform Focus;
            public Transform WeaponAttachment;
            public GameObject FogTarget;
            public BoxCollider2D PickupRange;
            public TrekParticles Trek;
            public ReplaceColor ColorReplacer;
            public GameObject SpeechObject;
            public TMPro.TextMeshPro SpeechText;
            public CharacterAudioComponents Speech;
        }

        /// <summary>
        /// The character's components on the root, the animator object with the body (dressBody, if any, finishes it
        /// before anything else is made; its CharacterAnimator of the animatorType, if given), the shadow, dialogue, camera focus, weapon attachment, fog target and pickup range.
        /// </summary>
        static T CharacterBody<T>(GameObject root, System.Func<RuntimeAnimatorController> animatorController,
            System.Action<CharacterParts> dressBody, out CharacterParts parts, System.Type animatorType = null) where T : Character
        {
            parts = new CharacterParts { Root = root };
            T character = root.AddComponent<T>();
            // What a potion around it does to it: every effect (CharacterStatusEffects' PotionEffectBools).
            character.StatusEffects.PotionEffects = new PotionEffectBools { CanBeDrunk = true, CanBeFast = true, CanBeInLove = true, CanBeKilled = true,
                CanBePoisoned = true, CanBeSilenced = true, CanBeStrengthened = true, CanBeTransformed = true, CanBeWeirdened = true,
                CanBeCleansed = true, CanBeWatered = true, CanBeGoldened = true, CanBeDamaged = true };
            parts.Character = character;
            parts.Body = root.AddComponent<Rigidbody2D>();
            // Rotation is frozen so the rigidbody does not tip the upright character over.
            parts.Body.freezeRotation = true;
            parts.Collider = root.AddComponent<BoxCollider2D>();
            // The main collider is 0.6 by 1.6 and raised 0.8, so it spans y 0 to 1.6 from the
            // root, the same area as the Body sprite.
            parts.Collider.size = new Vector2(0.6f, 1.6f);
            parts.Collider.offset = new Vector2(0f, 0.8f);
            root.AddComponent<ObjectLayerSet>();
            parts.Audio = root.AddComponent<AudioSource>();
            parts.SortingGroup = root.AddComponent<SortingGroup>();

            parts.AnimatorObject = KitArt.Child("Animator", root.transform).gameObject;
            parts.AnimatorObject.AddComponent<Animator>().runtimeAnimatorController = animatorController();
            // AddComponent takes the given type or CharacterAnimator; the given type must derive
            // from CharacterAnimator, or the cast throws.
            parts.Animator = (CharacterAnimator)parts.AnimatorObject.AddComponent(animatorType ?? typeof(CharacterAnimator));
            parts.BodyRenderer = KitArt.SpriteChild("Body", parts.AnimatorObject.transform, new Vector2(0.6f, 1.6f), new Vector3(0f, 0.8f, 0f));
            // dressBody may be null; when given, it runs after the animator and body exist and
            // before the shadow and the rest are made.
            dressBody?.Invoke(parts);

            parts.ShadowObject = KitArt.Child("Shadow", root.transform);
            parts.ShadowObject.gameObject.AddComponent<Animator>();
            parts.Shadow = parts.ShadowObject.gameObject.AddComponent<TwoDShadow>();
            parts.ShadowSprite = KitArt.SpriteChild("ShadowSprite", parts.ShadowObject, new Vector2(0.8f, 0.2f));
            parts.Dialogue = KitArt.Child("Dialogue", root.transform, new Vector3(0f, 2f, 0f)).gameObject.AddComponent<DialogueManager>();
            parts.Focus = KitArt.Child("CameraFocusPoint", root.transform, new Vector3(0f, 1f, 0f));
            parts.WeaponAttachment = KitArt.Child("WeaponAttachment", root.transform, new Vector3(0.3f, 0.8f, 0f));
            parts.FogTarget = KitArt.Child("FogTarget", root.transform, new Vector3(0f, 1f, 0f)).gameObject;
            // The pickup range is a box (CharacterUtilities.WaitForPickupIndicator casts it to BoxCollider2D).
            GameObject pickupObject = KitArt.Child("PickupRange", root.transform, new Vector3(0f, 0.8f, 0f)).gameObject;
            parts.PickupRange = pickupObject.AddComponent<BoxCollider2D>();
            parts.PickupRange.isTrigger = true;
            parts.PickupRange.size = new Vector2(2f, 1.6f);
            return character;
        }

        /// <summary>The shadow's references, and the dust under the feet: one particle system for every kind of floor.</summary>
        static void CharacterShadowAndTrek(CharacterParts parts)
        {
            // Needs CharacterBody's FogTarget, ShadowSprite and ShadowObject, so it must run after
            // that step.
            TwoDShadow shadow = parts.Shadow;
            Kit.Set(shadow, "m_character", parts.Character);
            Kit.Set(shadow, "m_fogTarget", parts.FogTarget.transform);
            Kit.Set(shadow, "m_shadowSprite", parts.ShadowSprite.gameObject);
            Kit.Set(shadow, "m_shadowSpriteAnimated", parts.ShadowSprite);
            Kit.Set(shadow, "m_shadowAnimator", parts.ShadowObject.GetComponent<Animator>());

            Transform trekObject = KitArt.Child("TrekParticles", parts.Root.transform);
            parts.Trek = trekObject.gameObject.AddComponent<TrekParticles>();
            ParticleSystem dust = KitArt.Child("Dust", trekObject).gameObject.AddComponent<ParticleSystem>();
            // The one dust particle system is written into all seven floor fields, so every floor
            // kind shows the same dust.
            foreach (string floor in new[] { "m_towerStone", "m_mossyStone", "m_dirt", "m_grass", "m_none", "m_slipperyGoo", "m_stickyGoo" })
                Kit.Set(parts.Trek, floor, dust);
        }

        /// <summary>The colour and material switcher of the body (no material variants here: the placeholder body keeps its look).</summary>
        static ReplaceColor CharacterColorReplacer(CharacterParts parts)
        {
            parts.ColorReplacer = parts.AnimatorObject.AddComponent<ReplaceColor>();
            // Material randomization is off, so the body keeps its default material.
            Kit.Set(parts.ColorReplacer, "m_randomizeMaterial", false);
            // The renderers of what the hands hold, which SetMaterialForItems gives the held item's material.
            Kit.Set(parts.ColorReplacer, "leftItem", KitArt.SpriteChild("LeftItem", parts.AnimatorObject.transform, Vector2.zero));
            Kit.Set(parts.ColorReplacer, "rightItem", KitArt.SpriteChild("RightItem", parts.AnimatorObject.transform, Vector2.zero));
            parts.ColorReplacer.Mouth = KitArt.Child("Mouth", parts.AnimatorObject.transform, new Vector3(0.2f, 1.2f, 0f)).gameObject;   // where a drunk goo potion's blob comes out
            Kit.Set(parts.ColorReplacer, "weirdMaterials", new[] { new Material(Shader.Find("Sprites/Default")) { name = "Weird" } });   // the colours the wild potion paints the body in
            return parts.ColorReplacer;
        }

        /// <summary>The speech bubble: what the character says (DialogueManager talks through these audio components); its
        /// holder leaves the character while it is carried, so that the text stays upright above it (ReparentTextbox).</summary>
        static void CharacterSpeech(CharacterParts parts)
        {
            // The speech object sits 2.2 up, above the Dialogue child at 2.
            parts.SpeechObject = KitArt.Child("Speech", parts.Root.transform, new Vector3(0f, 2.2f, 0f)).gameObject;
            parts.SpeechObject.AddComponent<ReparentTextbox>();
            parts.SpeechText = KitArt.Child("Text", parts.SpeechObject.transform).gameObject.AddComponent<TMPro.TextMeshPro>();
            // The text object starts inactive.
            parts.SpeechText.gameObject.SetActive(false);
            parts.Speech = parts.SpeechObject.AddComponent<CharacterAudioComponents>();
            Kit.Set(parts.Speech, "m_audioSource", parts.SpeechObject.AddComponent<AudioSource>());
            // Reads parts.Animator, so it must come after CharacterBody.
            Kit.Set(parts.Speech, "m_animator", parts.Animator);
            Kit.Set(parts.Speech, "m_textBox", parts.SpeechText);
        }

        /// <summary>The character's CharacterComponents, given the parts both builders make, the layers and the ground check.</summary>
        static CharacterComponents SetCharacterComponents(CharacterParts parts)
        {
            CharacterComponents components = parts.Character.Components;
            Kit.Set(components, "audioComponents", parts.Speech);
            Kit.Set(components, "m_textBox", parts.SpeechText);
            Kit.Set(components, "m_colorReplacement", parts.ColorReplacer);
            Kit.Set(components, "m_trekParticles", parts.Trek);
            Kit.Set(components, "rigidbody", parts.Body);
            Kit.Set(components, "collider", parts.Collider);
            Kit.Set(components, "animator", parts.Animator);
            Kit.Set(components, "audioSource", parts.Audio);
            Kit.Set(components, "weaponAttachment", parts.WeaponAttachment);
            Kit.Set(components, "m_sortingGroup", parts.SortingGroup);
            Kit.Set(components, "bodySpriteRenderer", parts.BodyRenderer);
            Kit.Set(components, "m_dialogueManager", parts.Dialogue);
            Kit.Set(components, "m_twoDShadow", parts.Shadow);
            Kit.Set(components, "m_cameraFocusPoint", parts.Focus);
            Kit.Set(components, "m_fogTarget", parts.FogTarget);
            Kit.Set(components, "m_pickupRange", parts.PickupRange);
            // Each mask is one layer's bit cast to a LayerMask, e.g. only the Ground layer's bit
            // for ground checks.
            Kit.Set(components, "groundLayer", (LayerMask)(1 << Layers.Ground));
            Kit.Set(components, "doorLayer", (LayerMask)(1 << Layers.Door));
            Kit.Set(components, "wallLayer", (LayerMask)(1 << Layers.Wall));
            Kit.Set(components, "pickUpLayer", (LayerMask)(1 << Layers.Items));
            Kit.Set(components, "m_oneWayLayer", (LayerMask)(1 << Layers.OneWayPlatforms));
            Kit.Set(components, "npcLayer", (LayerMask)(1 << CharacterLayers.NPCs));
            Kit.Set(components, "playerLayer", (LayerMask)(1 << Layers.Player));
            Kit.Set(components, "m_enemyLayer", (LayerMask)(1 << CharacterLayers.Enemy));
            Kit.Set(components, "groundCheckDistance", 0.1f);
            // The knockback ease-out falls linearly from 1 at time 0 to 0 at time 1.
            Kit.Set(components, "knockbackEaseOut", AnimationCurve.Linear(0f, 1f, 1f, 0f));
            return components;
        }

        /// <summary>The character's sounds: all played through the root's audio source, mixed by their own mixer.</summary>
        static void SetCharacterSounds(CharacterParts parts, string mixerName, string soundListName)
        {
            CharacterSounds sounds = parts.Character.Sounds;
            Kit.Set(sounds, "m_audioMixer", new UnityEngine.Audio.AudioMixer { name = mixerName });
            // All five sound sources are the root's single AudioSource.
            Kit.Set(sounds, "m_soundEffectsOneShotSource", parts.Audio);
            Kit.Set(sounds, "m_walkSoundSource", parts.Audio);
            Kit.Set(sounds, "m_equipmentSoundSource", parts.Audio);
            Kit.Set(sounds, "m_hurtSoundSource", parts.Audio);
            Kit.Set(sounds, "m_animationSource", parts.Audio);
            // FillClipLists runs on the sound list before it is stored, then on the sounds
            // component itself.
            Kit.Set(sounds, "m_characterSounds", KitSound.FillClipLists(Kit.Asset<LuckyTower.Sound.CharacterSoundList>(soundListName)));
            KitSound.FillClipLists(sounds);
        }

        /// <summary>The stats both builders give: type, name, the common movement and fall values, and the input.</summary>
        static CharacterStats SetCharacterStats(Character character, CharacterTypes type, string name, CommandPattern pattern)
        {
            CharacterStats stats = character.Stats;
            Kit.Set(stats, "m_characterType", type);
            Kit.Set(stats, "m_characterName", name);
            Kit.Set(stats, "m_clampSpeed", 20f);
            Kit.Set(stats, "m_jumpForce", 7f);
            Kit.Set(stats, "m_canFall", true);
            // The fall-damage threshold is negative, and can fall is switched on for every
            // character built by these builders.
            Kit.Set(stats, "m_falldamageThreshold", -25f);
            // Movement ramps linearly from 0 to full over 0.2, and the movement curve stays at 1
            // throughout.
            Kit.Set(stats, "m_movementSmoothIn", AnimationCurve.Linear(0f, 0f, 0.2f, 1f));
            Kit.Set(stats, "m_movementCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f));
            Kit.Set(stats, "m_commandPattern", pattern);
            return stats;
        }

        /// <summary>
        /// A character's animator controller: idle, entering doors, the attack state ("attack": enemies play it on
        /// the base layer, which their AI waits on; companions on the arms layer 2, as the player), hurt and death.
        /// </summary>
        static RuntimeAnimatorController CharacterAnimatorController(string name, int attackLayer)
        {
            // Every controller starts in "idle".
            var controller = new RuntimeAnimatorController { name = name + "Controller", defaultState = "idle" };
            controller.AddClip(new AnimationClip { name = "idle", isLooping = true });
            controller.AddClip(new AnimationClip { name = "enterDoor", length = 0.5f });
            controller.AddParameter("EnterDoor", AnimatorControllerParameterType.Trigger);
            controller.AddTransition("EnterDoor", "enterDoor");
            controller.AddExitTransition("enterDoor", "idle");
            controller.AddClip(new AnimationClip { name = "Nothing", isLooping = true });   // the arms' rest (layer 2)
            // The attack clip is 0.4 long and starts the damage at 0.2; MeleeAttackEvents later
            // adds the end at 0.8 × 0.4 = 0.32, so the damage window runs from 0.2 to 0.32.
            var attack = new AnimationClip { name = "attack", length = 0.4f };
            attack.AddEvent(new AnimationEvent { time = 0.2f, functionName = "ActivateDamageArea" });
            controller.AddClip(attack);
            // The attack returns to "idle" on the base layer and to "Nothing", the arms' rest, on
            // any other layer.
            controller.AddExitTransition("attack", attackLayer == 0 ? "idle" : "Nothing");
            // Must come after the attack clip is added: MeleeAttackEvents looks for the clip named
            // "attack" among the controller's clips and adds the end events only to what it finds.
            MeleeAttackEvents(controller, attackLayer);
            // Alert: an enemy that notices the player stops for a moment ("Alert", CombatManager.AddEnemy), then acts again.
            var alert = new AnimationClip { name = "alert", length = 0.5f };
            // The event at 0.4 comes shortly before the half-second clip ends.
            alert.AddEvent(new AnimationEvent { time = 0.4f, functionName = "DeactivateAlertBool" });
            controller.AddClip(alert);
            controller.AddParameter("Alert", AnimatorControllerParameterType.Bool);
            // The alert transition is on the base layer, where the attack of an enemy also plays.
            controller.AddTransition("Alert", "alert", 0);
            controller.AddExitTransition("alert", "idle");
            HurtState(controller);
            // Death (base layer): "Alive" goes off (CharacterAnimator.SetParametersToDeath) and ends what the character did.
            controller.AddClip(new AnimationClip { name = "death", length = 1f });
            // "Alive" starts true, so the death transition waits until it is set false.
            controller.AddParameter("Alive", AnimatorControllerParameterType.Bool, true);
            controller.AddTransition("Alive", false, "death", 0);
            return controller;
        }

        /// <summary>
        /// Hurt (layer 2), of the player and the other characters: "Damaged" plays it; its end switches "Damaged" and
        /// "DamageType" off and gives a character that survived the hit its input back (DeactivateDamagedBool).
        /// </summary>
        static void HurtState(RuntimeAnimatorController controller)
        {
            var hurt = new AnimationClip { name = "hurt", length = 0.3f };
            // The event at 0.24 falls at 80 % of the 0.3 clip, the same point as the attack's end
            // events.
            hurt.AddEvent(new AnimationEvent { time = 0.24f, functionName = "DeactivateDamagedBool" });
            controller.AddClip(hurt);
            controller.AddParameter("Damaged", AnimatorControllerParameterType.Bool);
            // Hurt plays on layer 2 and returns to "Nothing", so it uses the arms layer whatever
            // layer the attack uses.
            controller.AddTransition("Damaged", "hurt", 2);
            controller.AddExitTransition("hurt", "Nothing");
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
            // Every clip named "attack" gets the events; with the single attack clip of these
            // controllers, both land at 0.32.
            foreach (AnimationClip clip in controller.animationClips)
            {
                if (clip.name != "attack") continue;
                // Both end events take the same time, so the damage area and the attack bool go
                // off at the same moment.
                clip.AddEvent(new AnimationEvent { time = clip.length * 0.8f, functionName = "DeactivateDamageArea" });
                clip.AddEvent(new AnimationEvent { time = clip.length * 0.8f, functionName = "DeactivateAttackBool" });
            }
        }
    }
}

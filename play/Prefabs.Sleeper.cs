// The sleeper of Dungeon 3 (a trap element of its SegmentConfiguration.m_trapElements, once a dungeon): a big sleeper on its
// stool in the middle of a trap floor (LuckyTower.Traps.Sleeper), who at the start lays honk horns (and now and then a
// snail) from the item library around him. A honk near him (a horn stepped on), a push or a blow wakes him; awake, he
// attacks who comes into his reach: his "attack" clip's event PullNearbyCharacters pulls them in, and at its end
// (AnimationEnd) he eats them (an armour saves the player, torn off); the "eat" clip's end sends him to sleep for good,
// or back to idle. His states move by the clips' AnimationEnd events. Beaten, he leaves his corpse, a weapon.
// (The older TrapSleeper is placed by no room of the game.) Blank art.
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using LuckyTower.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>Dungeon 3's sleeper among its trap elements.</summary>
        static void AddSleeper(SegmentConfiguration config, ItemLibrary items)
        {
            // The caller runs this for every further dungeon, so every segment except Dungeon 3
            // returns here without adding anything.
            if (config.Segment != SegmentManager.TowerSegment.DungeonThree) return;
            // A fresh sleeper element is added with weight 4.5 among Dungeon 3's trap elements.
            config.TrapElements.Add(new WeightedElement<LevelElement>(SleeperElement(items), 4.5f));
        }

        /// <summary>How far to either side of his middle the sleeper reaches (his trigger), wider than where his horns lie.</summary>
        const float c_sleeperReach = 2.6f;

        /// <summary>
        /// A trap floor with the sleeper: his body (the Sleeper with its reach trigger, animator, sound, ReplaceColor and the
        /// Damagable a blow strikes on its own collider), his stool and corpse (hidden until he is beaten).
        /// </summary>
        static LevelElement SleeperElement(ItemLibrary items)
        {
            // The element is flagged to take no decoration and to be unique within its segment.
            LevelElement element = TrapElement("SleeperTrap", SpecialElement.NoDecoration | SpecialElement.UniqueInSegment);
            Transform body = KitArt.Child("SleeperBody", element.transform);
            Transform stool = KitArt.SpriteChild("Stool", body, new Vector2(0.8f, 0.5f), new Vector3(0f, 0.25f, 0f)).transform;
            // The stool starts hidden; the Sleeper receives it as m_stool below.
            stool.gameObject.SetActive(false);

            Transform t = KitArt.Child("Sleeper", body);
            var reach = t.gameObject.AddComponent<BoxCollider2D>();
            reach.isTrigger = true;
            // The reach trigger is 2 × 2.6 = 5.2 wide, from -2.6 to 2.6, and with its offset of 1
            // it spans y 0 to 2; that is wider than the 2 units of m_maxTrapItemDistance within
            // which his horns are laid.
            reach.size = new Vector2(2f * c_sleeperReach, 2f);
            reach.offset = new Vector2(0f, 1f);
            t.gameObject.AddComponent<SpriteRenderer>().sprite = KitArt.Blank;
            SpriteRenderer damageTexture = KitArt.SpriteChild("SleeperArt", t, new Vector2(1.6f, 1.8f), new Vector3(0f, 0.9f, 0f));
            RuntimeAnimatorController controller = Controller("Sleeper", "sleeper_sleep", "sleeper_idle", "sleeper_attack", "sleeper_surprise_attack", "sleeper_eat",
                "sleeper_endless_sleep", "sleeper_death", "sleeper_hurt", "sleeper_standup", "sleeper_armor_reaction");
            controller.defaultState = "sleeper_sleep";
            AnimationClip[] clips = controller.animationClips;
            // Clip indices follow the order of the names passed to Controller: 0 sleep, 1 idle and
            // 5 endless sleep loop.
            foreach (int looping in new[] { 0, 1, 5 }) clips[looping].isLooping = true;
            // The attack clip lasts 0.6 s, and its pull event fires at 0.1 s.
            clips[2].length = 0.6f;
            clips[2].AddEvent(new AnimationEvent { time = 0.1f, functionName = "PullNearbyCharacters" });
            clips[4].length = 0.8f;
            // These are attack, surprise attack, eat, death, hurt, standup and armor reaction,
            // which each end with AnimationEnd. Each event's time reads the clip's length, so the
            // lengths must be set before this line, or the events land at the old lengths.
            foreach (int ending in new[] { 2, 3, 4, 6, 7, 8, 9 }) clips[ending].AddEvent(new AnimationEvent { time = clips[ending].length, functionName = "AnimationEnd" });
            Animator animator = t.gameObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            AudioSource audio = t.gameObject.AddComponent<AudioSource>();

            // What his damage looks like: the damage texture's sprite of each of his seven damage states.
            ReplaceColor replacer = t.gameObject.AddComponent<ReplaceColor>();
            // The material is not randomized; standardMaterial below is the one in use.
            Kit.Set(replacer, "m_randomizeMaterial", false);
            var material = new Material(Shader.Find("Sprites/Default")) { name = "Sleeper" };
            material.SetFloat("DamageTextureLength", 6f);
            Kit.Set(replacer, "standardMaterial", material);
            Kit.Set(replacer, "m_damageTexture", new[] { damageTexture });
            var sprites = new Sprite[7];
            for (int i = 0; i < sprites.Length; i++) sprites[i] = KitArt.Blank;
            Kit.Set(replacer, "m_damageSprites", sprites);
            // Clone makes a second array holding the same blank sprites, so the blood sprites are
            // a separate array from the plain ones.
            Kit.Set(replacer, "m_damageSpritesBlood", sprites.Clone());

            Transform hit = KitArt.Child("SleeperHit", t);
            hit.gameObject.layer = DamagablesLayer;   // where the player's fist strikes
            var hitBox = hit.gameObject.AddComponent<BoxCollider2D>();
            hitBox.isTrigger = true;
            hitBox.size = new Vector2(1.4f, 1.6f);
            hitBox.offset = new Vector2(0f, 0.8f);
            Damagable damagable = hit.gameObject.AddComponent<Damagable>();
            // Blows on him do not shake the camera.
            Kit.Set(damagable, "m_camShake", false);

            // His corpse: a heavy weapon that lies where he sat.
            PickupItem corpse = Object.Instantiate(ItemPrefab("SleeperCorpse", (int)PickupItem.WeightSteps.Heavy, SoundMaterials.VEG_SOLID), body);
            corpse.name = "SleeperCorpse";
            corpse.gameObject.SetActive(false);

            Sleeper sleeper = t.gameObject.AddComponent<Sleeper>();
            sleeper.OnDismantle = new UnityEvent();
            // activateOnStart is turned off for this sleeper.
            sleeper.activateOnStart = false;
            sleeper.ImpactFxTarget = KitArt.Child("ImpactFx", t, new Vector3(0f, 1f, 0f));
            sleeper.drunkParticles = KitArt.Child("DrunkParticles", t).gameObject;
            sleeper.drunkParticles.SetActive(false);
            // He lays one or two honks, and with a 30 percent chance also one snail.
            Kit.Set(sleeper, "m_numberOfHonks", new Vector2Int(1, 2));
            Kit.Set(sleeper, "m_snailProbability", 0.3f);
            Kit.Set(sleeper, "m_numberOfSnails", new Vector2Int(1, 1));
            Kit.Set(sleeper, "m_maxTrapItemDistance", 2f);
            Kit.Set(sleeper, "m_sleeperHealth", 3);
            // The trap floor is given to him as his platform.
            Kit.Set(sleeper, "m_sleeperPlatform", element.gameObject);
            Kit.Set(sleeper, "m_animator", animator);
            Kit.Set(sleeper, "m_damagable", damagable);
            Kit.Set(sleeper, "m_audioSource", audio);
            Kit.Set(sleeper, "m_corpseSprite", KitArt.Blank);
            Kit.Set(sleeper, "mouthPosition", KitArt.Child("Mouth", t, new Vector3(0f, 1.2f, 0f)).gameObject);
            Kit.Set(sleeper, "m_sleepAnimation", "sleeper_sleep");
            Kit.Set(sleeper, "m_idleAnimation", "sleeper_idle");
            Kit.Set(sleeper, "m_attackAnimation", "sleeper_attack");
            Kit.Set(sleeper, "m_surpriseAttackAnimation", "sleeper_surprise_attack");
            Kit.Set(sleeper, "m_eatAnimation", "sleeper_eat");
            Kit.Set(sleeper, "m_endlessSleepAnimation", "sleeper_endless_sleep");
            Kit.Set(sleeper, "m_deathAnimation", "sleeper_death");
            Kit.Set(sleeper, "m_hurtAnimation", "sleeper_hurt");
            Kit.Set(sleeper, "m_standupAnimation", "sleeper_standup");
            Kit.Set(sleeper, "m_armorReactionAnimation", "sleeper_armor_reaction");
            foreach (string sound in new[] { "m_startSleepSound", "m_endlessSleepSound", "m_damagedSound", "m_attackSound", "m_awakenSound", "m_eatSound", "m_dieSound", "m_caughtNothingSound" })
                Kit.Set(sleeper, sound, KitSound.Silent);
            // GetComponent yields null if the item prefab carries no Weapon.
            Kit.Set(sleeper, "m_corpse", corpse.GetComponent<Weapon>());
            Kit.Set(sleeper, "m_rigidbody", t);
            Kit.Set(sleeper, "m_stool", stool);
            // The Bone is fetched from the library by name.
            Kit.Set(sleeper, "m_transformToObject", items.GetItem("Bone"));
            return element;
        }
    }
}

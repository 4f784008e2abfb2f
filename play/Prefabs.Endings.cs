// The village's endings: the companions that VillageManager's golden cut scene and the funeral bring in (Alva, Sobu and
// Hubert, the companion prefabs) with the street's points they walk from and talk at; the throne room's end screen
// helper where the golden cut scene ends (FuneralEndscreen, the game's one end screen that stays once the tower is
// destroyed: its companions' farewell, then the end screen with the main menu) and the funeral room with the same
// helper; the monster cave's end screen (the cave's monster with a face to save, the sitting clips of the spots around
// the fire, the player's seat, the fire); and Evelius in the tower's ruin, who resets the game for her potion.
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The endings' companions and points on the village manager, the throne room's and the funeral room's end
        /// screens, and the ruin's Evelius.</summary>
        public static void EndingsIn(VillageManager village, Room overworld, Room throne, Room towerRuin)
        {
            // This reads GameManager.Instance's item library, so the GameManager must already
            // exist when EndingsIn runs.
            Kit.Set(village, "m_alvaPrefab", AlvaPrefab(LuckyTower.GameManager.Instance.ItemLibrary).gameObject);
            Kit.Set(village, "m_sobuPrefab", CompanionVariant("Sobu", LocaDatabase.Characters.Sobu).gameObject);
            // Hubert is the plain companion prefab; only Sobu is a variant with his own character
            // entry.
            Kit.Set(village, "m_hubertPrefab", CompanionPrefab().gameObject);
            Transform street = (Transform)Kit.Get(overworld, "m_levelElementParent");
            // With x = -29, the spawn points fall at -30 and -15, and Alva, Sobu and Hubert talk
            // at -27, -26.5 and -26.
            CutscenePoints(village, street, -29f);
            EndScreenIn(throne);
            // The funeral room (where the village starts after the player died before the final Evelius), beside the throne room.
            Room funeral = VillageRoom("FuneralRoom", throne.transform.position + new Vector3(60f, 0f, 0f), 20f);
            Kit.Set(village, "m_funeralRoom", funeral);
            // The funeral room gets its own FuneralEndscreen, set up the same way as the throne
            // room's.
            EndScreenIn(funeral);
            RuinEveliusIn(towerRuin);
        }

        /// <summary>Evelius in the tower's ruin (open once the tower is destroyed): she speaks to the player who walks up to
        /// her, asks again when talked to, and Evelius's potion thrown at her (her body's Damagable, on the damagables
        /// layer that thrown items strike) makes her restore the village's backup and start the game anew.</summary>
        static RuinEvelius RuinEveliusIn(Room towerRuin)
        {
            Transform inside = (Transform)Kit.Get(towerRuin, "m_levelElementParent");
            // Evelius stands 4 units right of the ruin's level element origin.
            GameObject evelius = VillagerObject("RuinEvelius", inside, new Vector3(4f, 0f, 0f));
            Transform body = KitArt.Child("Body", evelius.transform);
            // The body has its own layer, separate from the villager root, so thrown items can
            // strike it.
            body.gameObject.layer = DamagablesLayer;   // Prefabs.Traps.cs
            var bodyBox = body.gameObject.AddComponent<BoxCollider2D>();
            bodyBox.isTrigger = true;
            bodyBox.size = new Vector2(1f, 2.5f);
            // A 1 by 2.5 trigger, raised by half its height, so it covers y 0 to 2.5 above her
            // feet.
            bodyBox.offset = new Vector2(0f, 1.25f);
            Damagable damagable = body.gameObject.AddComponent<Damagable>();
            // Both events are given fresh, empty UnityEvent instances, so the fields hold events
            // rather than null.
            damagable.DamageEvent = new UnityEngine.Events.UnityEvent();
            damagable.DeadEvent = new UnityEngine.Events.UnityEvent();
            // Health is set to 100 through its backing field, _health.
            Kit.Set(damagable, "_health", 100);
            RuinEvelius ruin = evelius.AddComponent<RuinEvelius>();
            Kit.Set(ruin, "m_room", towerRuin);
            // A default DialoguePriorityOptions, with nothing set on it here.
            Kit.Set(ruin, "m_dialogueOptions", new DialoguePriorityOptions());
            Kit.Set(ruin, "m_audioComponents", NpcVoice(evelius.transform));
            return ruin;
        }

        /// <summary>What the monster cave's end screen sets up: the saved monsters (play's monster) on their spots around the
        /// fire, the player's seat, and the fire that is lit.</summary>
        public static void MonsterCaveEndScreen(MonsterCave cave, Transform caveInside)
        {
            // Only the cave monster copy is built inside the BuildingAssets scope; the spots and
            // the fire below are made on the cave's own transform.
            using (EngineLoop.BuildingAssets())
            {
                var caveMonster = (Enemy)Object.Instantiate(LuckyTower.GameManager.Instance.EnemyLibrary.GetMonsterBySegment(SegmentManager.TowerSegment.Cave));   // the library's cave monster (in the cave's equipment, which MonsterCave draws and takes off) with a face to save
                // Renamed so the copy does not carry Unity's "(Clone)" suffix.
                caveMonster.name = "CaveMonster";
                // The face and its MonsterRandomizer are added to the copy only, not to the
                // library's monster.
                MonsterFace(caveMonster);
                // At home in the cave it fights no one (its claws strike nothing, not the monster who comes home); its colour
                // (RandomizeMaterial picks the walk variant): one blank material.
                Kit.Set(caveMonster.Stats, "m_standardWeapon", WeaponPrefab("Claws", 0));
                Kit.Set(caveMonster.Components.ColorReplacer, "materialVariants", new[] { new Material(Shader.Find("Sprites/Default")) { name = "MonsterSkin" } });
                // The configured copy becomes the cave's monster prefab.
                Kit.Set(cave, "m_monsterPrefab", caveMonster);
            }
            var spots = new MonsterCaveSpot[3];
            // A single controller built from scratch and shared by all spots; it gets one sitting
            // clip per spot.
            var sitting = new RuntimeAnimatorController { name = "MonsterCaveController" };
            for (int i = 0; i < spots.Length; i++)
            {
                // The spots sit at x = -2, 0 and 2, named MonsterSpot1 to MonsterSpot3.
                spots[i] = KitArt.Child("MonsterSpot" + (i + 1), caveInside, new Vector3(-2f + 2f * i, 0f, 0f)).gameObject.AddComponent<MonsterCaveSpot>();
                // Adding i to Monster_01 steps through the enum's underlying values, so spot i
                // gets the value i places after Monster_01.
                Kit.Set(spots[i], "m_anim", MonsterCaveSpot.AnimationState.Monster_01 + i);
                // Each clip is named after its spot's animation state and loops, so a sitting
                // monster keeps playing it.
                sitting.AddClip(new AnimationClip { name = spots[i].Anim.ToString(), isLooping = true });
            }
            sitting.AddParameter("Blend", AnimatorControllerParameterType.Float);
            Kit.Set(cave, "m_monsterAnimator", sitting);
            Kit.Set(cave, "m_monsterPositions", spots);
            // The player's seat is at x -4, 2 units left of the first monster spot.
            Kit.Set(cave, "m_playerPosition", KitArt.Child("PlayerSeat", caveInside, new Vector3(-4f, 0f, 0f)));
            Kit.Set(cave, "m_fireOff", KitArt.Child("FireOff", caveInside, new Vector3(0f, 0f, 0f)).gameObject);
            GameObject fireOn = KitArt.Child("FireOn", caveInside, new Vector3(0f, 0f, 0f)).gameObject;
            // FireOn starts inactive and FireOff starts active, so the cave opens with the fire
            // unlit until MonsterCave switches them.
            fireOn.SetActive(false);
            Kit.Set(cave, "m_fireOn", fireOn);
        }

        /// <summary>A monster's face (nose, chin and mouth, each a sprite of two blank options) and the MonsterRandomizer that
        /// draws it and keeps what the monster wears, holds and suffers for the cave's saved monsters.</summary>
        public static MonsterRandomizer MonsterFace(Character monster)
        {
            MonsterRandomizer face = monster.gameObject.AddComponent<MonsterRandomizer>();
            // The field names are built from these strings (m_noseRand, m_chinRand, m_mouthRand),
            // so each string must match a field on MonsterRandomizer.
            foreach (string part in new[] { "nose", "chin", "mouth" })
            {
                // All three parts share one spot, 1.5 up, as 0.3 by 0.3 sprites.
                SpriteRenderer art = KitArt.SpriteChild("Monster_" + part, monster.transform, new Vector2(0.3f, 0.3f), new Vector3(0f, 1.5f, 0f));
                SpriteRandomizer sprites = art.gameObject.AddComponent<SpriteRandomizer>();
                // Two options per part, both blank art.
                sprites.SpriteOptions = new[] { KitArt.Blank, KitArt.Blank };
                sprites.SkipSprite = true;   // the randomizer sets the number
                Kit.Set(face, "m_" + part + "Rand", sprites);
            }
            return face;
        }

        /// <summary>The end screen helper in a room: the companions come in from its sides and talk before the player.</summary>
        static FuneralEndscreen EndScreenIn(Room room)
        {
            Transform inside = (Transform)Kit.Get(room, "m_levelElementParent");
            // The end screen helper gets its own child under the room's level element parent.
            FuneralEndscreen endScreen = KitArt.Child("EndScreen", inside).gameObject.AddComponent<FuneralEndscreen>();
            Kit.Set(endScreen, "m_room", room);
            // With x = -7, the spawn points are at -8 and 7, and the talk points at -5, -4.5 and
            // -4.
            CutscenePoints(endScreen, inside, -7f);
            return endScreen;
        }

        /// <summary>Where the companions come from and go to (left, right) and where each stands to talk (right of the
        /// player, who stands at x).</summary>
        static void CutscenePoints(Object target, Transform parent, float x)
        {
            Kit.Set(target, "m_leftSpawnPoint", KitArt.Child("LeftSpawnPoint", parent, new Vector3(x - 1f, 0f, 0f)));
            // The right spawn point is 14 units past the player, the left one just 1 behind him;
            // the talk points are 2, 2.5 and 3 to his right, so Alva stands nearest.
            Kit.Set(target, "m_rightSpawnPoint", KitArt.Child("RightSpawnPoint", parent, new Vector3(x + 14f, 0f, 0f)));
            Kit.Set(target, "m_alvaTalkPoint", KitArt.Child("AlvaTalkPoint", parent, new Vector3(x + 2f, 0f, 0f)));
            Kit.Set(target, "m_sobuTalkPoint", KitArt.Child("SobuTalkPoint", parent, new Vector3(x + 2.5f, 0f, 0f)));
            Kit.Set(target, "m_hubertTalkPoint", KitArt.Child("HubertTalkPoint", parent, new Vector3(x + 3f, 0f, 0f)));
        }
    }
}

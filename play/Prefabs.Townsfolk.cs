// The village's random townsfolk and the rando they are made of. VillageManager.InitializeRandomNPCs places a few of
// them (m_npcCount: from x up to, not including, y) on spots of the street drawn without repeats (m_npcPositions):
// on a standing or sitting spot two randos chat with each other, on an interactive spot one rando walks up and down
// and, talked to, says his small talk (`wanst_villager_*`). Each is GenericVillageNPC's prefab: his talk area on the
// NPC layer, the rando prefab he dresses in a merchant's or a peasant's clothes (the items MerchantsShirt/MerchantsHat
// 1-4 and PeasantArmor/PeasantCap 1-11, the first of each without a number), and the walking shadow put under him.
// The rando (Excito): the companion prefab with its CompanionRandomizer on the animator object, which draws his look
// (voice, hair and its colour, eyes with their pupils, mouth, face, nose, skin) when he is made; freed in the tower, he
// sits with the player in the tavern's end screen. Blank art.
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Utilities;
using LuckyTower.Village;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>
        /// Holds the rando built by RandoPrefab, so every later call returns the same character:
        /// the villager dresses that one, and the tavern copies it.
        /// </summary>
        static Character s_rando;

        /// <summary>The townsfolk on the street: the villager prefab, his spots and how many of them come out.</summary>
        public static void TownsfolkIn(VillageManager village, Transform street)
        {
            GenericVillageNPC villager;
            // The villager prefab is put together inside the BuildingAssets scope, while the spots
            // further down are made outside it as children of the street.
            using (EngineLoop.BuildingAssets())
            {
                GameObject root = Kit.Prefab("Townsfolk");
                // The area is 4 wide and 3 high, and its offset of 1.5 lifts it by half its
                // height, so it runs from the villager's feet up to 3 units above them.
                TalkArea(root, new Vector2(4f, 3f), new Vector2(0f, 1.5f));   // a villager's (Scenes.VillageScene.cs)
                villager = root.AddComponent<GenericVillageNPC>();
                Kit.Set(villager, "m_name", "villager");
                // RandoPrefab is cached, so this builds the rando on the first call and reuses it
                // afterwards.
                Kit.Set(villager, "m_randoPrefab", RandoPrefab());
                Kit.Set(villager, "m_shadow", TownsfolkShadow());
                // The dialogue options start as an empty DialoguePriorityOptions.
                Kit.Set(villager, "m_dialogueOptions", new DialoguePriorityOptions());
            }
            // Between the houses' doors, away from where the player comes into the village.
            var spots = new List<TownsfolkSpot>();
            // Each pair is a local x along the street and the kind of spot. Two of the four spots
            // are Interactive, one is StandingIdle and one is SittingIdle.
            foreach (var (x, type) in new[] { (-17.5f, TownsfolkSpot.TownsfolkType.StandingIdle), (-7.5f, TownsfolkSpot.TownsfolkType.Interactive),
                         (2.5f, TownsfolkSpot.TownsfolkType.SittingIdle), (22.5f, TownsfolkSpot.TownsfolkType.Interactive) })
            {
                // Each spot is its own child of the street at the given x and height 0, with a
                // TownsfolkSpot added to it.
                TownsfolkSpot spot = KitArt.Child("TownsfolkSpot", street, new Vector3(x, 0f, 0f)).gameObject.AddComponent<TownsfolkSpot>();
                spot.Type = type;
                spots.Add(spot);
            }
            // The list holds only the one villager prefab, so every townsperson the village places
            // is made from it.
            Kit.Set(village, "m_npcs", new List<GenericVillageNPC> { villager });
            Kit.Set(village, "m_npcPositions", spots);
            // There are four spots, so this is (3, 5): either 3 or 4 townsfolk come out. The count
            // never exceeds the spots, so each one can get a spot without a repeat.
            Kit.Set(village, "m_npcCount", new Vector2Int(3, spots.Count + 1));
        }

        /// <summary>The shadow put under a villager: its child's animator walks ("Walking") while he does.</summary>
        static GameObject TownsfolkShadow()
        {
            GameObject shadow = Kit.Prefab("TownsfolkShadow");
            // The shadow's sprite is a child of the prefab, 0.8 wide and 0.2 high, and it carries
            // the animator.
            Transform sprite = KitArt.SpriteChild("ShadowSprite", shadow.transform, new Vector2(0.8f, 0.2f)).transform;
            // The controller starts in "idle", so a shadow whose Walking flag has never been set
            // does not animate as walking.
            var clips = new RuntimeAnimatorController { name = "TownsfolkShadowController", defaultState = "idle" };
            // Both clips loop, so each keeps playing for as long as its state holds.
            clips.AddClip(new AnimationClip { name = "idle", isLooping = true });
            clips.AddClip(new AnimationClip { name = "walk", isLooping = true });
            clips.AddParameter("Walking", AnimatorControllerParameterType.Bool);
            // Walking set true switches to "walk" and set false switches back to "idle", so that
            // one bool alone picks the clip.
            clips.AddTransition("Walking", true, "walk", 0);
            clips.AddTransition("Walking", false, "idle", 0);
            sprite.gameObject.AddComponent<Animator>().runtimeAnimatorController = clips;
            return shadow;
        }

        /// <summary>
        /// The seats of the strangers freed in the tower (VillageData.RandoData) in the tavern's end screen room: one to sit,
        /// one drunk, one standing (RandoTavernSpot); Barkeeper.SpawnRandos puts a rando on each, as many as were freed, and
        /// plays the seat's state of the strangers' animator. The rando there only sits: he has no PickupCheck, which would
        /// look for the character that the barkeeper takes away.
        /// </summary>
        public static void TavernRandos(Barkeeper barkeeper, Transform room)
        {
            // There is exactly one seat per state, so the barkeeper can seat at most three randos.
            var seats = new RandoTavernSpot[3];
            for (int i = 0; i < seats.Length; i++)
            {
                // The seats sit 1.5 apart along the room at height 0.5, at x = 1.5, 3 and 4.5 for
                // i = 0, 1 and 2.
                seats[i] = KitArt.Child("RandoSeat" + i, room, new Vector3(1.5f + 1.5f * i, 0.5f, 0f)).gameObject.AddComponent<RandoTavernSpot>();
                // Casting i + 1 gives the seats the enum values 1, 2 and 3, in the order sit,
                // drunk, standing.
                Kit.Set(seats[i], "m_anim", (RandoTavernSpot.AnimationState)(i + 1));
            }
            // The seats are handed over before the prefab is built, and nothing else here depends
            // on that order.
            Kit.Set(barkeeper, "m_randoPositions", seats);
            using (EngineLoop.BuildingAssets())
            {
                // This instantiates a copy of the cached rando, so the shared prefab that the
                // townsfolk use keeps its PickupCheck.
                Character sitter = Object.Instantiate(RandoPrefab());
                sitter.name = "TavernRando";
                // This removes the whole child object that carries the PickupCheck, not only the
                // component. The true argument lets the call destroy an object that is being built
                // as an asset.
                Object.DestroyImmediate(sitter.GetComponentInChildren<PickupCheck>().gameObject, true);
                Kit.Set(barkeeper, "m_randoPrefab", sitter);
            }
            // There is one 0.25 s clip per seat state, named in the same order as the seats' enum
            // values.
            RuntimeAnimatorController clips = Controller("RandoTavern", "rC_sitDown", "rC_drunk", "rC_standing");
            // The float parameter "Blend" is added alongside the three states.
            clips.AddParameter("Blend", AnimatorControllerParameterType.Float);
            Kit.Set(barkeeper, "m_randoAnimator", clips);
        }

        /// <summary>
        /// The rando: a companion (Excito) whose look CompanionRandomizer draws from its parts: eyes (each with its pupils
        /// first, then its six emotions), mouths (four emotions each), face, sweat face and nose sprites, skin materials
        /// and hair colours. His animator also walks and stands as the townsfolk play it ("walk", "hubert idle").
        /// </summary>
        public static Character RandoPrefab()
        {
            // Every call after the first returns the cached rando without building anything again.
            if (s_rando != null) return s_rando;
            using (EngineLoop.BuildingAssets())
            {
                Character rando = CompanionVariant("Excito", LocaDatabase.Characters.Excito);
                Transform look = rando.Components.Animator.transform;
                // This is the character controller named after the companion, and the arm grab
                // state and the townsfolk clips are added to it below.
                RuntimeAnimatorController clips = CharacterAnimatorController("Excito", 2);
                // The "Grab" state is set up the same way as the player's arms, with a 0.3 s
                // timing that leads to "PickUp".
                ArmsState(clips, "Grab", "Grab", 0.3f, "PickUp");   // Prefabs.Player.cs
                // These two looping clips are the states that the townsfolk drive while walking
                // and while standing.
                clips.AddClip(new AnimationClip { name = "walk", isLooping = true });
                clips.AddClip(new AnimationClip { name = "hubert idle", isLooping = true });
                look.GetComponent<Animator>().runtimeAnimatorController = clips;
                // Its body stands in nobody's way: the player and the other characters walk through it (once the townsfolk
                // take its rigidbody it stays where it is put).
                rando.GetComponent<BoxCollider2D>().excludeLayers = (1 << Layers.Player) | (1 << CharacterLayers.NPCs);

                // The randomizer sits on the animator object, the same "look" transform under
                // which every face part below is made.
                CompanionRandomizer randomizer = look.gameObject.AddComponent<CompanionRandomizer>();
                // This makes three eye variants with 7 children each: child 0 holds the pupils and
                // the other six are the emotions.
                EnableRandomObject eyes = RandoParts(look, "Eyes", 3, 1 + 6);
                foreach (WeightedElement<GameObject> eye in eyes.Objects)
                {
                    // Child 0 of each variant, for example "Eyes0_0", is the pupils holder.
                    Transform pupils = eye.Element.transform.GetChild(0);
                    // Each pupils holder gets four pupil children, Pupil0 to Pupil3.
                    for (int i = 0; i < 4; i++) KitArt.Child("Pupil" + i, pupils);
                }
                rando.Components.EyeLeft = KitArt.Child("EyeLeft", look, new Vector3(0.05f, 1.5f, 0f)).gameObject;   // where the eyes look (townsfolk follow the player with them)
                // The right eye point is 0.1 to the right of the left one, at the same height.
                rando.Components.EyeRight = KitArt.Child("EyeRight", look, new Vector3(0.15f, 1.5f, 0f)).gameObject;
                Kit.Set(randomizer, "m_eyeRand", eyes);
                // This makes three mouth variants with four emotion children each.
                Kit.Set(randomizer, "m_mouthRand", RandoParts(look, "Mouths", 3, 4));
                // The face, sweat face and nose are sprite randomizers with three options each,
                // all placed at height 1.5.
                Kit.Set(randomizer, "m_faceRand", RandoSprites(look, "Face", 3));
                Kit.Set(randomizer, "m_sweatFaceRand", RandoSprites(look, "SweatFace", 3));
                Kit.Set(randomizer, "m_noseRand", RandoSprites(look, "Nose", 3));
                ReplaceColor skin = rando.Components.ColorReplacer;
                // There are two skin material variants, both on the default sprite shader.
                skin.MaterialVariants = new[] { new Material(Shader.Find("Sprites/Default")), new Material(Shader.Find("Sprites/Default")) };
                Kit.Set(randomizer, "m_replaceColor", skin);
                // The hair is a sprite child 1.7 above the feet, made with a zero size.
                ColorRandomizer hairColor = KitArt.SpriteChild("Hair", look, Vector2.zero, new Vector3(0f, 1.7f, 0f)).gameObject.AddComponent<ColorRandomizer>();
                Kit.Set(hairColor, "m_randomize", false);   // the randomizer sets it
                // The hair renderer gets its own material instance.
                hairColor.GetComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
                // There are four hair colours to pick from: a dark brown, black, yellow and red.
                Kit.Set(hairColor, "m_colors", new List<Color> { new Color(0.3f, 0.2f, 0.1f), Color.black, Color.yellow, Color.red });
                // The only renderer the colour is applied to is the hair's own sprite.
                Kit.Set(hairColor, "m_renderers", new List<SpriteRenderer> { hairColor.GetComponent<SpriteRenderer>() });
                Kit.Set(randomizer, "m_hairColorRand", hairColor);
                // The cache is filled before returning. Returning from inside the using block
                // still ends the BuildingAssets scope.
                s_rando = rando;
                return rando;
            }
        }

        /// <summary>count variants of a face part under look, each with children children, one of them shown (set by the randomizer).</summary>
        static EnableRandomObject RandoParts(Transform look, string name, int count, int children)
        {
            // Every part holder is placed at (0.05, 1.5), the same spot as the left eye point.
            Transform parent = KitArt.Child(name, look, new Vector3(0.05f, 1.5f, 0f));
            EnableRandomObject random = parent.gameObject.AddComponent<EnableRandomObject>();
            // Randomize-on-start is turned off, so the part does not pick a variant by itself when
            // the game starts.
            Kit.Set(random, "m_randomizeOnStart", false);
            // With disableOthers set, choosing one variant hides the rest, so only one eye set or
            // one mouth is ever visible.
            random.m_disableOthers = true;
            for (int i = 0; i < count; i++)
            {
                Transform variant = KitArt.Child(name + i, parent);
                // Children are named part, variant and index, for example "Mouths2_3" for the
                // fourth emotion of the third mouth.
                for (int j = 0; j < children; j++) KitArt.Child(name + i + "_" + j, variant);
                // Every variant starts inactive, so nothing shows until one is chosen.
                variant.gameObject.SetActive(false);
                // Each variant is added with the constructor's default weight, so the variants are
                // weighted alike.
                random.Objects.Add(new WeightedElement<GameObject>(variant.gameObject));
            }
            return random;
        }

        /// <summary>A sprite of count options under look (set by the randomizer).</summary>
        static SpriteRandomizer RandoSprites(Transform look, string name, int count)
        {
            // The sprite child has a zero size and stands at height 1.5, the same height as the
            // eyes and mouths.
            SpriteRandomizer random = KitArt.SpriteChild(name, look, Vector2.zero, new Vector3(0f, 1.5f, 0f)).gameObject.AddComponent<SpriteRandomizer>();
            var sprites = new Sprite[count];
            // Every option is the blank sprite, so all choices currently look the same.
            for (int i = 0; i < count; i++) sprites[i] = KitArt.Blank;
            random.SpriteOptions = sprites;
            random.SkipSprite = true;
            return random;
        }

        /// <summary>The townsfolk's clothes: merchants' shirts and hats 1-4, peasants' armour and caps 2-11 (the first peasant pieces are the library's own).</summary>
        static IEnumerable<PickupItem> TownsfolkClothes()
        {
            for (int i = 1; i <= 4; i++)
            {
                // Only the first merchant piece has no number, so the names are MerchantsShirt,
                // MerchantsShirt2, MerchantsShirt3 and MerchantsShirt4, and the hats follow the
                // same pattern.
                string number = i == 1 ? "" : i.ToString();
                yield return ArmourPrefab("MerchantsShirt" + number, 2);
                yield return HelmetPrefab("MerchantsHat" + number, 1);
            }
            // The peasant loop starts at 2, so it yields PeasantArmor2 to PeasantArmor11 and
            // PeasantCap2 to PeasantCap11. Together with the merchants' 8 items that makes 28,
            // yielded lazily one by one.
            for (int i = 2; i <= 11; i++)
            {
                yield return ArmourPrefab("PeasantArmor" + i, 2);
                yield return HelmetPrefab("PeasantCap" + i, 1);
            }
        }
    }
}

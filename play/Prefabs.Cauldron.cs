// The potions' puzzles in Dungeon 3's hidden room (a unique room, Prefabs.Unique.cs: RoomGenerator never sets its
// m_cauldronIndex, so the cauldron comes in a unique room). Its ingredient slots lay out a mushroom and a pumpkin
// (IngredientSlot) and an empty bottle under the cauldron's drain; thrown into the cauldron (PuzzleCauldron), the two are
// the recipe of the transformation potion (the library's potion names its ingredients); the cauldron's lever
// (CauldronPullLever) starts the pump, whose "pump" clip's events (DisableBottlePickup, StartMakingPotion) drain the brew
// into the bottle (PuzzleMakePotion): the potion fills (its "BottleFills" clip's TellCauldronDoneFilling) and TrackBrew
// counts it. By the entrance stands the potential monster, a trap: a transformation potion breaking beside it (its
// Damagable takes the potion) turns it into the monster. Blank placeholder art.
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Potions;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The cauldron and the potential monster in Dungeon 3's hidden room (Prefabs.Unique.cs: its unique rooms stay two, so
        /// that the dungeon's rooms are drawn as before).</summary>
        static void AddPotionPuzzles(SegmentManager.TowerSegment segment, SegmentConfiguration config, ItemLibrary items)
        {
            // Only Dungeon 3 builds the potion puzzles; for any other segment nothing is added, so
            // the lookups below run only for that segment's configuration.
            if (segment != SegmentManager.TowerSegment.DungeonThree) return;
            // The hidden room is picked out of the configuration's unique rooms by its element's
            // name, and the cauldron, the potential monster and the recipe board all go into this
            // one room.
            Room room = config.UniqueRooms.Find(r => r.Element.name == "HiddenRoomButton").Element;
            // Cauldron and RecipeBoard both take the room's m_levelElementParent, so the positions
            // each of them uses are offsets from the same origin.
            Cauldron((Transform)Kit.Get(room, "m_levelElementParent"), items);
            // By the entrance (whose element the monster comes out into), the potential monster.
            PotentialMonsterObject(((LevelElement)Kit.Get(room, "m_entrance")).transform, new Vector3(-2.2f, 0f, 0f));
            RecipeBoard((Transform)Kit.Get(room, "m_levelElementParent"));   // Prefabs.Recipes.cs: the cauldron's recipe on the wall
        }

        #region Cauldron
        /// <summary>
        /// The cauldron left of the hidden room's button (its lever 1.5 before the button), with its drain and the empty bottle
        /// under it; the ingredients lie between the button and the hidden door.
        /// </summary>
        static void Cauldron(Transform elements, ItemLibrary items)
        {
            // The recipe is written onto the potion the library hands out: it needs a Mushroom and
            // a Pumpkin, the two kinds the slots below lay out; changing one side without the
            // other leaves a recipe the room cannot fill.
            PickupItem potion = items.GetItem("TransformationPotion");
            Kit.Set(potion.GetComponent<PuzzlePotion>(), "m_ingredientNeededOne", PickupItem.Ingredient.Mushroom);
            Kit.Set(potion.GetComponent<PuzzlePotion>(), "m_ingredientNeededTwo", PickupItem.Ingredient.Pumpkin);
            // The mushroom lies at x 3.5 and the pumpkin at 4.7 in the elements' space, right of
            // the cauldron at -2.5; each Ingredient call builds its own item with the matching
            // IngredientType and its own brew colour.
            IngredientSlot(elements, new Vector3(3.5f, 0f, 0f), Ingredient("Mushroom", PickupItem.Ingredient.Mushroom, new Color(0.8f, 0.6f, 0.4f)));
            IngredientSlot(elements, new Vector3(4.7f, 0f, 0f), Ingredient("Pumpkin", PickupItem.Ingredient.Pumpkin, new Color(1f, 0.5f, 0f)));

            // Everything below is placed relative to this cauldron at x -2.5, so the drain at 1.6
            // inside it sits at -0.9 in the elements' space, the same x as the empty bottle's
            // slot.
            Transform cauldron = KitArt.Child("Cauldron", elements, new Vector3(-2.5f, 0f, 0f));
            // The pot: what falls into its opening goes in.
            Transform pot = KitArt.Child("Pot", cauldron);
            // A trigger 1.6 wide and 1.2 tall, raised by half its height, covers y 0 to 1.2 above
            // the pot's origin; being a trigger, it registers what falls in without stopping it.
            var opening = pot.gameObject.AddComponent<BoxCollider2D>();
            opening.isTrigger = true;
            opening.size = new Vector2(1.6f, 1.2f);
            opening.offset = new Vector2(0f, 0.6f);
            // PuzzleCauldron sits on the same object as the opening trigger, the object that
            // Unity's trigger messages for that collider reach.
            PuzzleCauldron puzzle = pot.gameObject.AddComponent<PuzzleCauldron>();
            Kit.Set(puzzle, "waterPotion", PotionPrefab("WaterPotion", Status.None).gameObject);
            // The list holds the wild potion first and the library's transformation potion second;
            // the water potion goes in its own field, not in this list.
            Kit.Set(puzzle, "potionPrefabs", new[] { PotionPrefab("WeirdPotion", Status.Weird).gameObject, potion.gameObject });   // [0] the wild potion
            // PotArt takes the opening's size and offset, so the drawn pot and the trigger cover
            // the same area.
            KitArt.SpriteChild("PotArt", pot, new Vector2(1.6f, 1.2f), new Vector3(0f, 0.6f, 0.1f));
            // The brew's surface, coloured by what is in it.
            Transform bubbles = KitArt.SpriteChild("Bubbles", cauldron, new Vector2(1.4f, 0.2f), new Vector3(0f, 1.1f, 0f)).transform;
            bubbles.gameObject.AddComponent<Animator>();
            bubbles.gameObject.AddComponent<BubblingContent>();

            // The drain, where the brew runs into the bottle below it.
            Transform drain = KitArt.Child("Drain", cauldron, new Vector3(1.6f, 0f, 0f));
            // The spot is 1.5 up inside the drain and its trigger is pulled 1.1 back down: centred
            // at y 0.4 and 0.8 tall, it reaches from the floor to 0.8, where the bottle under the
            // drain stands.
            Transform spot = KitArt.Child("DrainSpot", drain, new Vector3(0f, 1.5f, 0f));
            spot.gameObject.AddComponent<SpriteRenderer>().sprite = KitArt.Blank;   // the brew's colour as it runs
            var under = spot.gameObject.AddComponent<BoxCollider2D>();
            under.isTrigger = true;
            under.size = new Vector2(0.8f, 0.8f);
            under.offset = new Vector2(0f, -1.1f);
            // PuzzleMakePotion shares its object with that trigger and with the SpriteRenderer
            // that shows the running brew.
            PuzzleMakePotion makePotion = spot.gameObject.AddComponent<PuzzleMakePotion>();
            KitArt.Child("Flow", spot).gameObject.AddComponent<Animator>();
            // At x -0.9 this slot is directly under the drain, so the empty bottle is laid out
            // inside the drain spot's trigger.
            IngredientSlot(elements, new Vector3(-0.9f, 0f, 0f), EmptyBottlePrefab());

            // The pump: the lever's "pump" plays its clip, whose events hold the bottle and drain the brew.
            Transform pump = KitArt.SpriteChild("Pump", cauldron, new Vector2(0.4f, 0.8f), new Vector3(0.9f, 1.6f, 0f)).transform;
            var controller = new RuntimeAnimatorController { name = "CauldronPump" };
            var pumping = new AnimationClip { name = "pump", length = 1f };
            // DisableBottlePickup fires at 0.2, before StartMakingPotion at 0.6, so every play of
            // the one-second clip calls them in that order.
            pumping.AddEvent(new AnimationEvent { time = 0.2f, functionName = "DisableBottlePickup" });
            pumping.AddEvent(new AnimationEvent { time = 0.6f, functionName = "StartMakingPotion" });
            controller.AddClip(pumping);
            // The controller's single transition is fired by the trigger parameter "pump" and
            // leads into the state of the same name.
            controller.AddParameter("pump", AnimatorControllerParameterType.Trigger);
            controller.AddTransition("pump", "pump");
            pump.gameObject.AddComponent<Animator>().runtimeAnimatorController = controller;
            // Unity sends a clip's events to the components on the Animator's own object, so
            // CauldronPump on the pump receives both events; its m_potionDrainSpotWhatever is
            // given the drain spot's PuzzleMakePotion.
            Kit.Set(pump.gameObject.AddComponent<CauldronPump>(), "m_potionDrainSpotWhatever", makePotion);
            // The lever at x 3 inside the cauldron lands at x 0.5 in the elements' space.
            LeverObject<CauldronPullLever>(cauldron, new Vector3(3f, 0f, 0f));   // Prefabs.Traps.cs
        }

        /// <summary>A slot that lays out the item when the room comes in (IngredientSlot: held in place, kinematic).</summary>
        static void IngredientSlot(Transform elements, Vector3 localPosition, PickupItem item)
        {
            // Each slot is a new child of the elements at the given position, and its options are
            // built from this one item alone.
            IngredientSlot slot = KitArt.Child("IngredientSlot", elements, localPosition).gameObject.AddComponent<IngredientSlot>();
            Kit.Set(slot, "ingredientOptions", Weighted(item.gameObject));
        }

        /// <summary>An ingredient: an item of its kind (what a recipe asks for), that colours the brew it goes into.</summary>
        static PickupItem Ingredient(string name, PickupItem.Ingredient ingredient, Color colour)
        {
            PickupItem item = ItemPrefab(name, 1, SoundMaterials.VEG_SOLID);
            // The ingredient type, the kind and the colour are set on the item after ItemPrefab
            // makes it, so every ingredient shares ItemPrefab's base and differs only in these
            // three values.
            item.ItemType = PickupItem.ItemTypes.Ingredient;
            item.IngredientType = ingredient;
            item.PotionColor = colour;
            return item;
        }
        #endregion

        #region Potential monster
        /// <summary>
        /// The potential monster: a lump on the damagables' layer whose Damagable takes only the transformation (PotionEffectBools):
        /// a transformation potion breaking beside it turns it into the segment's monster, in its level element (PotentialMonster).
        /// </summary>
        static void PotentialMonsterObject(Transform element, Vector3 localPosition)
        {
            // The lump is a child of the entrance element and goes on DamagablesLayer.
            Transform t = KitArt.Child("PotentialMonster", element, localPosition);
            t.gameObject.layer = DamagablesLayer;
            // The body is solid, not a trigger, 0.8 square and raised by 0.4 so that it spans y 0
            // to 0.8, the same area as the Lump sprite below.
            var body = t.gameObject.AddComponent<BoxCollider2D>();
            body.size = new Vector2(0.8f, 0.8f);
            body.offset = new Vector2(0f, 0.4f);
            // Only CanBeTransformed is set in these PotionEffectBools; every other flag keeps its
            // default value.
            Kit.Set(t.gameObject.AddComponent<Damagable>(), "m_potionEffects", new PotionEffectBools { CanBeTransformed = true });
            // MonsterPrefab returns its cached monster, so the lump's monsterPrefab is the same
            // object the enemy library holds.
            Kit.Set(t.gameObject.AddComponent<PotentialMonster>(), "monsterPrefab", MonsterPrefab().gameObject);   // Prefabs.Characters.cs
            KitArt.SpriteChild("Lump", t, new Vector2(0.8f, 0.8f), new Vector3(0f, 0.4f, 0f));
        }
        #endregion
    }
}

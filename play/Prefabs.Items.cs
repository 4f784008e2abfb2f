// The items: prefabs built as the game's items are (a PickupItem that is also a Weapon, on the Items layer, with its
// body, collider, sprite and Animator; the special behaviour on a child) and the ItemLibrary that GameManager answers
// GetItem with, by ID and by name ("GoldCoin", "GoldSack01", "Key", ...). Blank placeholder art.
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Potions;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The library of every item prefab.</summary>
        public static ItemLibrary ItemLibraryAsset()
        {
            // Everything built below is made inside the BuildingAssets scope; the using block
            // disposes of it as the method returns the library.
            using (EngineLoop.BuildingAssets())
            {
                // The coin is built first and kept, because the gold sack further down needs the
                // coin's object for its m_goldCoin.
                PickupItem coin = GoldCoinPrefab(), stick = PlainItem("Stick", 1, SoundMaterials.WOOD_SOLID_SMALL);
                // The list's order is the items' IDs: position 0 becomes ID 1, so the stick is 1,
                // the bone 2 and the key 3.
                var items = new List<PickupItem>
                {
                    stick, Valued(PlainItem("Bone", 2, SoundMaterials.WOOD_SOLID_SMALL), 3), KeyPrefab(),
                    coin, GoldSackPrefab(coin.gameObject), ArmourPrefab("PeasantArmor", 2), HelmetPrefab("PeasantCap", 1),
                    FoodPrefab("Apple", NutritiousSpecialItem.NutritiousItemStatus.Nutritious, Status.Fast),
                    PotionPrefab("FastPotion", Status.Fast), ShieldPrefab("Shield", 2),
                    PlainItem("Cup", (int)PickupItem.WeightSteps.Light, SoundMaterials.METAL_HOLLOW_SMALL),
                    TwoHanded(PlainItem("Anvil", (int)PickupItem.WeightSteps.Heavy, SoundMaterials.METAL_SOLID_BIG)),
                    RespawnBottlePrefab(),
                    // The transformation potion (Prefabs.Player: the monster he turns into, back when its time runs out) and the
                    // anti potion that ends every status, a transformation too.
                    PotionPrefab<TransformationPotion>("TransformationPotion", Status.Transform), PotionPrefab<AntiPotion>("AntiPotion", Status.Anti),
                };
                items.AddRange(HaircutItems());   // Prefabs.HeadRooms.cs
                items.AddRange(SpecialItemPrefabs());   // Prefabs.SpecialItems.cs
                // The death potion (drunk, it kills) and Evelius's potion (thrown, it strikes what the fist strikes: the ruin's
                // Evelius, who resets the game for it; Alva brews it, Prefabs.Villagers.cs): last, so that the other items keep their IDs.
                items.Add(PotionPrefab<DeathPotion>("DeathPotion", Status.Kill));
                // Evelius's potion is held in a variable of its own so that its Weapon mask can be
                // set before it is added.
                PickupItem eveliusPotion = PotionPrefab<EveliusPotion>("EveliusPotion", Status.Evelius);
                eveliusPotion.GetComponent<Weapon>().TargetLayerMask = (1 << CharacterLayers.Enemy) | (1 << DamagablesLayer);
                items.Add(eveliusPotion);
                // The magic lamp with its Djinn (who grants the bottle, the fish or an item) and the magic wand (Prefabs.Magic.cs).
                PickupItem fish = PlainItem("Fish", 1, SoundMaterials.VEG_SOLID);
                // Find looks the respawn bottle up by name among the items already listed, so the
                // lamp has to come after it; with no item of that name, Find would pass null. The
                // fish is built before the lamp that needs it but listed after it, so the lamp's
                // ID is one less than the fish's.
                items.AddRange(new[] { MagicLampPrefab(items.Find(i => i.name == "RespawnBottle"), fish), fish, MagicWandPrefab() });
                // The damage potion (it hurts around where it breaks), the goo potion (broken, it splashes goo) and Lockengold's
                // (drunk, it takes hair and helmet off), as the cauldron brews them (Prefabs.Cauldron.cs).
                items.Add(PotionPrefab<DamagePotion>("DamagePotion", Status.Damage));
                PickupItem goo = PotionPrefab<GooPotion>("GooPotion", Status.None);
                // Both fields live on the GooPotion component that PotionPrefab<GooPotion> added
                // to the item's root.
                Kit.Set(goo.GetComponent<GooPotion>(), "m_gooPrefab", GooSplashPrefab());
                Kit.Set(goo.GetComponent<GooPotion>(), "m_blobPukingManagerPrefab", BlobPukingPrefab());   // Prefabs.Critters.cs: drunk, a small blob comes out of the mouth
                items.Add(goo);
                PickupItem lockengold = PotionPrefab<LockengoldPotion>("LockengoldPotion", Status.None);
                Kit.Set(lockengold.GetComponent<LockengoldPotion>(), "m_hairFX", KitArt.Child("HairFx", lockengold.transform).gameObject.AddComponent<ParticleSystem>());
                items.Add(lockengold);
                items.AddRange(TownsfolkClothes());   // Prefabs.Townsfolk.cs: what the townsfolk wear
                items.Add(HourglassItemPrefab());   // Prefabs.Evelius.cs: Evelius's hourglass, last, so that the other items keep their IDs
                items.Add(SnailPrefab());   // Prefabs.Enemies.cs: the snail that the sleeper lays beside his horns (Prefabs.Sleeper.cs)
                items.Add(CouponPrefab());   // Prefabs.Mayor.cs: the mayor's voucher for a haircut, last, so that the other items keep their IDs
                items.Add(PlainItem("Eyeball", 1, SoundMaterials.VEG_SOLID));   // Evelius's, that she throws to be fetched (Prefabs.Evelius.cs), last, so that the other items keep their IDs
                items.Add(EveliusHeartPrefab());   // Prefabs.Endgame.cs: Evelius's heart, last, so that the other items keep their IDs
                items.AddRange(new[] { ProphecyScrollPrefab(), HardFoodPrefab("HardBread") });   // last, so that the other items keep their IDs
                // For example, removing the bone would shift every later item down by one ID, so a
                // save holding ID 4 would read back as a different item.
                for (int i = 0; i < items.Count; i++) items[i].ItemID = i + 1;   // each prefab its own ID (0 is "no item" to the saves), as the prefabs hold it
                ItemLibrary library = Kit.Asset<ItemLibrary>("ItemLibrary");
                // The library keeps this very list, in this order.
                Kit.Set(library, "m_items", items);
                Kit.Set(library, "m_characters", BlobPrefabs());   // Prefabs.Critters.cs
                // The clips AudioManager loads for the items' materials, by the names the shipped SoundMaterialCombinations lists: blank.
                foreach (string clip in FileReadWrite.ReadBinaryFile<SoundShit>(FilePaths.SoundMaterialLibrary).FileNames)
                    UnityEngine.AddressableAssets.Addressables.Register(clip, AudioClip.Create(clip, 4410, 1, 44100, false));
                return library;
            }
        }

        /// <summary>
        /// An item prefab: a PickupItem that is also a Weapon (every item can be swung; DropItem reads its ItemWeapon),
        /// with its body (bouncing off the floors it falls on), its trigger collider (off while held) and the solid gravity
        /// collider it lies on the floors with, sprite, Animator and sound source, named, weighted and of the sound
        /// material that AudioManager plays when it drops, hits or breaks.
        /// </summary>
        static PickupItem ItemPrefab(string name, int weight, SoundMaterials material)
        {
            GameObject prefab = Kit.Prefab(name);
            // The root goes on the Items layer; a caller that needs a child on a layer sets it
            // itself, as the coin does for its Gravity child.
            prefab.layer = Layers.Items;
            var body = prefab.AddComponent<Rigidbody2D>();
            // Rotation is frozen, so a falling or bouncing item stays upright.
            body.freezeRotation = true;
            // Each prefab gets a new PhysicsMaterial2D of bounciness 0.4, which makes its landings
            // bounce.
            body.sharedMaterial = new PhysicsMaterial2D("ItemBounce") { bounciness = 0.4f };
            // Two boxes of the same size and place: one is made a trigger, and the other stays
            // solid so the body can rest on the ground.
            BoxCollider2D collider = prefab.AddComponent<BoxCollider2D>(), gravity = prefab.AddComponent<BoxCollider2D>();
            collider.size = gravity.size = new Vector2(0.6f, 0.6f);
            // An offset of 0.3 for a 0.6 box puts its bottom edge at the pivot, so the item's
            // origin is the spot it stands on; the sprite below uses the same numbers.
            collider.offset = gravity.offset = new Vector2(0f, 0.3f);
            collider.isTrigger = true;
            prefab.AddComponent<Animator>();
            PickupItem item = prefab.AddComponent<PickupItem>();
            Kit.Set(item, "m_rigidbody", body);
            SpriteRenderer sprite = KitArt.SpriteChild("Sprite", prefab.transform, new Vector2(0.6f, 0.6f), new Vector3(0f, 0.3f, 0f));
            sprite.sharedMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprite-Unlit-Default" };   // the sprites' default material
            Kit.Set(item, "m_renderer", sprite);
            Kit.Set(item, "m_collider", collider);
            Kit.Set(item, "m_gravityCollider", gravity);
            Kit.Set(item, "m_impactFxTarget", KitArt.Child("ImpactFx", prefab.transform));   // at its bottom, where it meets the floor
            // The price tag hangs 0.9 above the pivot, 0.3 over the top of the 0.6 box.
            Kit.Set(item, "m_priceTagPosition", KitArt.Child("PriceTagPosition", prefab.transform, new Vector3(0f, 0.9f, 0f)));
            Kit.Set(item, "m_audioSource", prefab.AddComponent<AudioSource>());
            // Ground and one-way platforms both count as floor: 1 << Layers.Ground sets that
            // layer's bit, and the OR adds the platforms' bit.
            Kit.Set(item, "m_groundMask", (LayerMask)((1 << Layers.Ground) | (1 << Layers.OneWayPlatforms)));
            Kit.Set(item, "m_itemName", name);
            item.Weight = weight;
            item.SoundMaterial = material;
            // The Weapon goes on the root beside the PickupItem; callers reach it with
            // GetComponent<Weapon>() to set its target mask.
            prefab.AddComponent<Weapon>();
            return item;
        }

        /// <summary>The item's worth in gold (what the pawnshop pays for it).</summary>
        static PickupItem Valued(PickupItem item, int gold) { item.GoldValue = gold; return item; }

        /// <summary>An item's special behaviour, on its child "Special".</summary>
        static T Special<T>(PickupItem item) where T : SpecialItem
        {
            // Each call makes a new child named Special, so calling it twice on one item gives two
            // Special children; HardFoodPrefab instead puts its second special on the first one's
            // object.
            return KitArt.Child("Special", item.transform).gameObject.AddComponent<T>();
        }

        /// <summary>
        /// Just ItemPrefab by another name, for items with nothing more added.
        /// </summary>
        static PickupItem PlainItem(string name, int weight, SoundMaterials material) { return ItemPrefab(name, weight, material); }

        /// <summary>An item held in both hands: its animation sheet says so, and holds the arms' rest clip that the holder
        /// plays while he carries it; held, it is never swapped to the back hand.</summary>
        static PickupItem TwoHanded(PickupItem item)
        {
            // The sheet asset is named from the item object's name plus "AnimationSheet".
            ItemAnimationSheet sheet = Kit.Asset<ItemAnimationSheet>(item.name + "AnimationSheet");
            sheet.AnimationType = ItemAnimationSheet.AnimationSheetType.TwoHanded;
            sheet.IsTwoHanded = true;
            // The idle clip loops, so the arms hold their rest pose for as long as the item is
            // carried.
            sheet.IdleClip = new AnimationClip { name = "vW_idle arms " + item.name, isLooping = true };
            item.AnimationSheet = sheet;
            return item;
        }

        /// <summary>The key: swung (or thrown) at a locked chest's lock it opens the chest (TreasureKey); it strikes what the fist strikes.</summary>
        static PickupItem KeyPrefab()
        {
            PickupItem key = PlainItem("Key", 1, SoundMaterials.METAL_SOLID_SMALL);
            key.gameObject.AddComponent<TreasureKey>();
            key.GetComponent<Weapon>().TargetLayerMask = (1 << CharacterLayers.Enemy) | (1 << DamagablesLayer);
            return key;
        }

        /// <summary>A coin: tagged "Coin" (what sacks and the pickup range look for), worth one gold.</summary>
        static PickupItem GoldCoinPrefab()
        {
            PickupItem coin = ItemPrefab("GoldCoin", 1, SoundMaterials.METAL_SOLID_SMALL);
            coin.gameObject.tag = "Coin";
            coin.GoldValue = 1;
            // It falls as the game's throws to a spot expect (CheckVelocityToPosition aims with 1.75 times the speed for
            // Physics' gravity of 9.81, which lands on the spot under 1.75² of that).
            coin.GetComponent<Rigidbody2D>().gravityScale = 1.75f * 1.75f;
            // Its solid collider lies on an untagged child of its own, so that what asks a collider for the tag "Coin" (a
            // sack's mouth, FillGoldSack) meets the coin once, by its trigger.
            var gravity = (BoxCollider2D)coin.GravityCollider;
            // The child goes on the Items layer like the root, so the solid box meets the same
            // things the root's box did.
            Transform solid = KitArt.Child("Gravity", coin.transform);
            solid.gameObject.layer = Layers.Items;
            var solidCollider = solid.gameObject.AddComponent<BoxCollider2D>();
            // Size and offset are copied before the root's box is destroyed, which would leave
            // nothing to copy from.
            solidCollider.size = gravity.size;
            solidCollider.offset = gravity.offset;
            Object.DestroyImmediate(gravity, true);
            // GravityCollider is repointed at the child's box, so code that reaches for the item's
            // solid collider gets the one that still exists.
            coin.GravityCollider = solidCollider;
            // The special's own sprite is the single coin; its children the pile that a coin worth more shows (and animates).
            CoinSpecialItem special = Special<CoinSpecialItem>(coin);
            // The special's object carries the single-coin sprite itself; the Pile child below,
            // 0.8 by 0.4, has its bottom at the pivot.
            special.gameObject.AddComponent<SpriteRenderer>().sprite = KitArt.Blank;
            KitArt.SpriteChild("Pile", special.transform, new Vector2(0.8f, 0.4f), new Vector3(0f, 0.2f, 0f));
            return coin;
        }

        /// <summary>A gold sack: a weapon whose weight and damage grow with its gold; it can be worn on the back.</summary>
        static PickupItem GoldSackPrefab(GameObject coin)
        {
            PickupItem sackItem = ItemPrefab("GoldSack01", 1, SoundMaterials.CLOTH);   // empty; GoldSack adds GOLDSACK while it holds gold
            GoldSack sack = sackItem.gameObject.AddComponent<GoldSack>();
            // The sack's fields point at components on this same root, all made by ItemPrefab.
            Kit.Set(sack, "m_animator", sackItem.GetComponent<Animator>());
            Kit.Set(sack, "m_sackWeapon", sackItem.GetComponent<Weapon>());
            Kit.Set(sack, "m_pickupItem", sackItem);
            Kit.Set(sack, "m_goldCoin", coin);
            GoldSackSpecialItem special = Special<GoldSackSpecialItem>(sackItem);
            // The area where dropped coins land, shown while the sack lies on the ground: a coin falling into its mouth goes in (FillGoldSack).
            Transform mouth = KitArt.Child("DropToPosition", sackItem.transform);
            var fill = mouth.gameObject.AddComponent<BoxCollider2D>();
            fill.isTrigger = true;
            // A 0.6 by 0.3 box at height 0.6 spans 0.45 to 0.75, straddling the top of the item's
            // 0.6-high body, where falling coins arrive.
            fill.size = new Vector2(0.6f, 0.3f);
            fill.offset = new Vector2(0f, 0.6f);
            Kit.Set(mouth.gameObject.AddComponent<FillGoldSack>(), "m_goldSack", sack);
            // The special is handed the same mouth object, whose FillGoldSack reports to the sack
            // set just above.
            Kit.Set(special, "m_dropToPosition", mouth.gameObject);
            return sackItem;
        }

        /// <summary>Body armour that takes armorValue hits.</summary>
        static PickupItem ArmourPrefab(string name, int armorValue)
        {
            // Body armour weighs 2; a helmet weighs 1.
            PickupItem item = ItemPrefab(name, 2, SoundMaterials.CLOTH);
            item.ItemType = PickupItem.ItemTypes.Armor;
            Armor armor = item.gameObject.AddComponent<Armor>();
            // The ArmorItem asset is named after the item plus "Item", e.g. "PeasantArmorItem" for
            // the list's armour, and it carries the hit count.
            armor.ArmorItem = Kit.Asset<ArmorItem>(name + "Item");
            armor.ArmorItem.armorValue = armorValue;
            armor.ArmorItem.ArmorObject = item.gameObject;   // what is dropped when it is taken off
            Special<ArmorSpecialItem>(item);
            return item;
        }

        /// <summary>A helmet that takes armorValue hits.</summary>
        static PickupItem HelmetPrefab(string name, int armorValue)
        {
            PickupItem item = ItemPrefab(name, 1, SoundMaterials.CLOTH);
            item.ItemType = PickupItem.ItemTypes.Helmet;
            Helmet helmet = item.gameObject.AddComponent<Helmet>();
            // As with armour: "PeasantCapItem", with armorValue 1 from the list.
            helmet.HelmetItem = Kit.Asset<HelmetItem>(name + "Item");
            helmet.HelmetItem.armorValue = armorValue;
            helmet.HelmetItem.HelmetObject = item.gameObject;   // what is dropped when it is taken off
            Special<HelmetSpecialItem>(item);
            return item;
        }

        /// <summary>A shield: in the hand it takes the hits from the front, startValue of them, then breaks.</summary>
        static PickupItem ShieldPrefab(string name, int startValue)
        {
            PickupItem item = ItemPrefab(name, 2, SoundMaterials.WOOD_SOLID_SMALL);
            ShieldSpecialItem shield = Special<ShieldSpecialItem>(item);
            shield.StartValue = startValue;
            // The damage steps hold a single blank sprite, and the destroyed-shield list starts
            // empty.
            Kit.Set(shield, "m_damageSteps", new[] { KitArt.Blank });
            Kit.Set(shield, "m_destroyedShield", new List<GameObject>());
            Kit.Set(shield, "m_debris", KitArt.Child("Debris", shield.transform).gameObject.AddComponent<ParticleSystem>());
            return item;
        }

        /// <summary>Food: eaten with Use; nutritious food heals poison and may give a status; rats carry it into their holes.</summary>
        static PickupItem FoodPrefab(string name, NutritiousSpecialItem.NutritiousItemStatus kind, Status statusOnEat)
        {
            PickupItem item = ItemPrefab(name, 1, SoundMaterials.VEG_SOLID);
            item.IngredientType = PickupItem.Ingredient.Edible;   // what rats (RatCheckForFood) and their holes (HoleCheckForFood) take for food
            NutritiousSpecialItem food = Special<NutritiousSpecialItem>(item);
            // The kind marks what the food is (the Apple is Nutritious), and the eat status is
            // what it gives (Fast for the Apple).
            Kit.Set(food, "m_statusOnItem", kind);
            Kit.Set(food, "m_statusOnEat", statusOnEat);
            Kit.Set(food, "m_statusChance", 100);
            Kit.Set(food, "m_eatStatusDuration", 10f);
            return item;
        }

        /// <summary>Hard food: eaten with Use like food, but biting it costs the eater a tooth (HardFoodSpecialItem).</summary>
        static PickupItem HardFoodPrefab(string name)
        {
            PickupItem item = ItemPrefab(name, 1, SoundMaterials.WOOD_SOLID_SMALL);
            item.IngredientType = PickupItem.Ingredient.Edible;
            // Its special, the first (which Use calls), bites it; the food beside it, which Eat reads, is hard: it stays whole.
            HardFoodSpecialItem hard = Special<HardFoodSpecialItem>(item);
            // The second special shares the Special object with HardFoodSpecialItem instead of
            // getting its own child, and only its item status is set, to Hard.
            Kit.Set(hard.gameObject.AddComponent<NutritiousSpecialItem>(), "m_statusOnItem", NutritiousSpecialItem.NutritiousItemStatus.Hard);
            return item;
        }

        /// <summary>The prophecy scroll: as one comes into being it draws the village's prophecy anew (ProphecyScrollSpecialItem);
        /// Use reads it out (ReadableSpecialItem, a prophecy: the start line, a line for each item of it, the end line).</summary>
        static PickupItem ProphecyScrollPrefab()
        {
            PickupItem scroll = ItemPrefab("ProphecyScroll", 1, SoundMaterials.CLOTH);
            ReadableSpecialItem readable = Special<ReadableSpecialItem>(scroll);
            Kit.Set(readable, "m_prophecy", true);
            // Both specials sit on the one Special child: the readable one in prophecy mode and
            // the one that draws the prophecy.
            readable.gameObject.AddComponent<ProphecyScrollSpecialItem>();
            return scroll;
        }

        /// <summary>A potion: drunk with Use (its status on the drinker), broken when thrown (its status around).</summary>
        static PickupItem PotionPrefab(string name, Status status) => PotionPrefab<PuzzlePotion>(name, status);

        /// <summary>A potion whose kind (T) gives its effect its own way.</summary>
        static PickupItem PotionPrefab<T>(string name, Status status) where T : PuzzlePotion
        {
            PickupItem item = ItemPrefab(name, 1, SoundMaterials.METAL_HOLLOW_SMALL);
            item.ItemType = PickupItem.ItemTypes.Potion;
            // The sheet comes from PotionSheet, named after the potion, e.g.
            // "FastPotionAnimationSheet".
            item.AnimationSheet = PotionSheet(name);
            // Breakable must run first: it is what gives the Animator its controller, which the
            // next lines read and add to; without it the controller would be null.
            Breakable(item);
            // A cauldron's drain fills it (PuzzleCauldron.MakePotion): its "BottleFills" clip hands it over when full.
            RuntimeAnimatorController controller = item.GetComponent<Animator>().runtimeAnimatorController;
            var fills = new AnimationClip { name = "BottleFills", length = 1f };
            // The event fires at 0.9 of the 1-second clip, just before it ends.
            fills.AddEvent(new AnimationEvent { time = 0.9f, functionName = "TellCauldronDoneFilling" });
            controller.AddClip(fills);
            controller.AddParameter("BottleFills", AnimatorControllerParameterType.Trigger);
            controller.AddTransition("BottleFills", "BottleFills");
            // T is added on the root, where GetComponent<GooPotion>() and
            // GetComponent<LockengoldPotion>() in the library find it.
            PuzzlePotion potion = item.gameObject.AddComponent<T>();
            potion.PotionStatusEffect = status;
            Kit.Set(potion, "m_effectTime", 10f);
            Kit.Set(potion, "m_potionRadius", 2f);   // how far its splash reaches when it breaks
            Kit.Set(potion, "m_liquidInBottle", KitArt.SpriteChild("Liquid", item.transform, new Vector2(0.3f, 0.3f), new Vector3(0f, 0.2f, 0f)));
            // Each call builds a new empty bottle prefab for this potion, separate from any other
            // potion's and not in the library list.
            Kit.Set(potion, "m_emptyBottle", EmptyBottlePrefab().gameObject);
            KitArt.Child("AudioTrigger", item.transform).gameObject.AddComponent<AudioTrigger>();   // its key the potion's name (Evelius's drink task reads it)
            return item;
        }

        /// <summary>A bottle's animation sheet: the other arm swaps it and puts coins away as the potion arm (the player's
        /// "Swap" and "useCoin" states play their potion arm clips).</summary>
        static ItemAnimationSheet PotionSheet(string name)
        {
            ItemAnimationSheet sheet = Kit.Asset<ItemAnimationSheet>(name + "AnimationSheet");
            sheet.AnimationType = ItemAnimationSheet.AnimationSheetType.Potion;
            sheet.UsePotionArmOnSwap = true;
            return sheet;
        }

        /// <summary>The bottle a drunk potion leaves: a potion of no status (it is not drunk), tagged "EmptyBottle" (what a cauldron's drain fills).</summary>
        static PickupItem EmptyBottlePrefab()
        {
            PickupItem bottle = ItemPrefab("EmptyBottle", 1, SoundMaterials.METAL_HOLLOW_SMALL);
            bottle.gameObject.tag = "EmptyBottle";
            bottle.ItemType = PickupItem.ItemTypes.Potion;
            // The sheet is named from the bottle object's name, as PotionPrefab names a potion's
            // sheet from its name argument.
            bottle.AnimationSheet = PotionSheet(bottle.name);
            Breakable(bottle);
            // A plain PuzzlePotion whose status is never set here, so it keeps whatever the field
            // starts with.
            PuzzlePotion empty = bottle.gameObject.AddComponent<PuzzlePotion>();
            Kit.Set(empty, "m_liquidInBottle", KitArt.SpriteChild("Liquid", bottle.transform, new Vector2(0.3f, 0.3f), new Vector3(0f, 0.2f, 0f)));
            return bottle;
        }

        /// <summary>
        /// A bottle that breaks where a throw ends: on the ground, a wall or a platform (BreakFromFall's destroy layer). Its
        /// Animator's "Break" clip ends it: DestroyPotionEvent (its OnDestroy, the bottle frozen), then DestroyPotion.
        /// </summary>
        static void Breakable(PickupItem item)
        {
            item.gameObject.AddComponent<BreakFromFall>().DestoryLayer = (1 << Layers.Ground) | (1 << Layers.Wall) | (1 << Layers.OneWayPlatforms);
            // A new controller named after the item replaces whatever the Animator had;
            // PotionPrefab then adds its BottleFills clip to this same one.
            var controller = new RuntimeAnimatorController { name = item.name };
            var clip = new AnimationClip { name = "Break", length = 0.5f };
            clip.AddEvent(new AnimationEvent { time = 0.3f, functionName = "DestroyPotionEvent" });
            // In the 0.5-second clip the first event comes at 0.3 and the second at 0.5, the
            // clip's very end.
            clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "DestroyPotion" });
            controller.AddClip(clip);
            controller.AddParameter("Break", AnimatorControllerParameterType.Trigger);
            controller.AddTransition("Break", "Break");
            item.GetComponent<Animator>().runtimeAnimatorController = controller;
        }

        /// <summary>
        /// The goo a broken goo potion splashes (GooPotion.SpawnGoo pushes its body away from the throw): a blob that falls
        /// onto the floor and there, or after two seconds, becomes a sticky patch (GooMidAir; play's stairs are plain floor,
        /// no stair layer).
        /// </summary>
        static GameObject GooSplashPrefab()
        {
            GameObject goo = GooBody("GooSplash", 0.4f);
            GooMidAir midAir = goo.AddComponent<GooMidAir>();
            Kit.Set(midAir, "m_groundLayer", (LayerMask)(1 << Layers.Ground));
            // An empty mask: no layer counts as stairs.
            Kit.Set(midAir, "m_stairLayer", (LayerMask)0);
            // The patch is a prefab of its own, built here and handed over as what the splash
            // turns into.
            GameObject patch = Kit.Prefab("GooPatch");
            GooTrigger("StickyGoo", patch.transform, GooOnFloor.GooType.Slow, RoomGeneration.FloorTypes.StickyGoo, 1.5f, 5.5f);   // Prefabs.Goo.cs
            Kit.Set(midAir, "m_gooOnFloorPrefab", patch);
            return goo;
        }

        /// <summary>A lump of goo on the Items layer, width wide: a body that falls onto the floor.</summary>
        static GameObject GooBody(string name, float width)
        {
            GameObject goo = Kit.Prefab(name);
            goo.layer = Layers.Items;
            // Rotation is frozen, and the box is 0.2 high and as wide as asked, so the splash is
            // 0.4 by 0.2.
            goo.AddComponent<Rigidbody2D>().freezeRotation = true;
            goo.AddComponent<BoxCollider2D>().size = new Vector2(width, 0.2f);
            KitArt.SpriteChild("Sprite", goo.transform, new Vector2(width, 0.2f));
            return goo;
        }

        /// <summary>The respawn bottle: while it stands in the tower (or is held), a dead player comes back at it.</summary>
        static PickupItem RespawnBottlePrefab()
        {
            PickupItem item = ItemPrefab("RespawnBottle", 1, SoundMaterials.METAL_HOLLOW_SMALL);
            // On the item itself, where a death finds it while the bottle lies in another room (CharacterAction.SetRespawnEvents:
            // GetComponentInChildren searches the object it is called on, inactive or not, but no inactive child).
            item.gameObject.AddComponent<RespawnBottleSpecialItem>();
            // It notices the floor it lands on (PickupItem's ground event, which makes it stand): a trigger reaching
            // a little below its body.
            var feet = item.gameObject.AddComponent<BoxCollider2D>();
            feet.isTrigger = true;
            feet.size = new Vector2(0.6f, 0.65f);
            // Size 0.65 around offset 0.275 spans -0.05 to 0.6: the same top as the body's 0.6 box
            // but 0.05 lower at the bottom, so the trigger touches the floor a moment before the
            // solid box rests on it.
            feet.offset = new Vector2(0f, 0.275f);
            return item;
        }
    }
}

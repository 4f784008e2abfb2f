// The locked chest and its key, and the vending machines, as the configurations of Dungeon 2 to 4 hold them (Dungeon 1
// and 4 have one floor: RoomGenerator puts a locked chest only below a segment's top floor, into a room off a lower hub,
// and its key into another room off the same hub). The locked chest's end element holds a ChestSpawner that places the segment's
// chest, a TreasureChest (PickupItem, DropItem with its loot, an Animator with OpenChest/DestroyChest whose open clip
// drops the loot, its hitbox Damagable, and the lock that the key strikes); the key element holds the Key item.
// The generated hub's vending machine platform holds an AutomatenManager with three Automats (lever, coin trigger,
// texts, sign Animator, window display; the buy clip's events GiveOutItem, SpawnItem and AnimationEnd).
// Blank placeholder art throughout.
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>A further dungeon's locked chest (in each room set off a hub below its top floor) and its vending machines.</summary>
        static void AddChestsAndAutomats(SegmentConfiguration config)
        {
            // The locked chest, the platform and the room end each get a list with a single
            // weighted entry, so any draw from these lists always yields that one element.
            Kit.Set(config, "m_lockedChestProbability", 100);
            Kit.Set(config, "m_lockedChests", Weighted(LockedChestElement()));
            // Each call to AutomatenElement builds a new platform, so the middle-of-hub entry and
            // the end-of-hub entry are two separate objects.
            Kit.Set(config, "m_automatenPlatforms", Weighted(AutomatenElement()));
            Kit.Set(config, "m_automatenRoomEnd", Weighted(AutomatenElement()));   // where a hub ends in them
        }

        /// <summary>Evelius's whim of two chests (EvAnyMood.AnyChest): a plain chest beside the one she hides in.</summary>
        static void EveliusChests(Evelius.EveliusSettings evelius)
        {
            // Both chests are built unlocked by separate calls, so each has its own hitbox, loot
            // and Animator, and changing one leaves the other untouched.
            evelius.RegularChest = TreasureChestPrefab(false);
            evelius.EvelliusChest = TreasureChestPrefab(false);
            // The rename is the only thing that tells the second chest apart from the first, since
            // both start with the name "Chest".
            evelius.EvelliusChest.name = "EveliusChest";
            // No LockHitbox is made for an unlocked chest, so the hitbox is the only Damagable
            // under it and GetComponentInChildren finds exactly that one; this overrides the
            // health of 1 it was given in TreasureChestPrefab.
            Kit.Set(evelius.EvelliusChest.GetComponentInChildren<Damagable>(), "_health", 2);   // a blow lets her out (its DamageEvent), not the one that opens it
        }

        #region Chest

        /// <summary>
        /// The end of the locked chest's room: a floor with its door back, and the ChestSpawner that places the segment's
        /// chest (and lists it among the element's loot); its key element, a floor with the key lying on it.
        /// </summary>
        static LevelElement LockedChestElement()
        {
            LevelElement element = Element("LockedChestEnd", true);
            // The loot list starts empty rather than unset, so the spawner has a list to add its
            // placed chest to.
            Kit.Set(element, "m_loot", new List<PickupItem>());
            // The spawner sits 1.5 units to the right of the element's origin and 0.05 above its
            // floor.
            ChestSpawner spawner = KitArt.Child("ChestSpawner", element.transform, new Vector3(1.5f, 0.05f, 0f)).gameObject.AddComponent<ChestSpawner>();
            Kit.Set(spawner, "m_levelElement", element);
            // Both lists share one locked chest prefab, so segments two and three place the same
            // chest. Only these two segments get a list, because a one-floor segment never places
            // a locked chest.
            List<WeightedElement<GameObject>> chests = Weighted(TreasureChestPrefab(true).gameObject);
            spawner.SegmentTwoChests = chests;
            spawner.SegmentThreeChests = chests;

            LevelElement key = Element("ChestKey", false);
            // The KeyElement mark is what sets this floor apart from an ordinary element.
            key.SpecialElement = SpecialElement.KeyElement;
            PickupItem keyItem = KeyPrefab();   // Prefabs.Items.cs
            // Passing false keeps the key's local values rather than its world position, and the
            // next line then sets its local position to 0.05 above the key floor.
            keyItem.transform.SetParent(key.transform, false);
            keyItem.transform.localPosition = new Vector3(0f, 0.05f, 0f);
            // A single weighted entry, so the chest's key always comes in this element.
            element.KeyElements = Weighted(key);
            return element;
        }

        /// <summary>
        /// A treasure chest: an item (it can be carried) that holds its loot (DropItem), with the Animator whose OpenChest
        /// state's clip drops it all and raises the chest's OpenEvent. Its hitbox Damagable opens it when hit (inactive on a
        /// locked chest until it is first closed); a locked chest's lock takes every hit, and a key's hit (TreasureKey) opens it.
        /// </summary>
        static PickupItem TreasureChestPrefab(bool locked)
        {
            PickupItem item = ItemPrefab(locked ? "LockedChest" : "Chest", (int)PickupItem.WeightSteps.Heavy, SoundMaterials.WOOD_SOLID_BIG);
            item.GoldValue = 10;
            // This relies on ItemPrefab having already given the item an Animator; the chest's
            // states come from ChestController.
            item.GetComponent<Animator>().runtimeAnimatorController = ChestController();
            TreasureChest chest = item.gameObject.AddComponent<TreasureChest>();
            // OpenEvent is created here so the chest starts with an event object that listeners
            // can be added to.
            chest.OpenEvent = new UnityEngine.Events.UnityEvent();
            Kit.Set(chest, "m_hasLock", locked);

            // The DropItem shares the chest's GameObject, which lets the open clip's DropAllLoot
            // event reach it there.
            DropItem loot = item.gameObject.AddComponent<DropItem>();
            loot.LootObjects = new List<WeightedElement<PickupItem>> { new WeightedElement<PickupItem>(ArmourPrefab("PeasantArmor", 2)) };
            // The pool holds one entry and one item is dropped, so every chest gives exactly the
            // one armour.
            loot.NumberOfItemsDropped = 1;
            // The loot comes out of a child placed 0.6 above the chest's origin, at the top of the
            // hitbox.
            Kit.Set(loot, "m_offset", KitArt.Child("LootOffset", item.transform, new Vector3(0f, 0.6f, 0f)));

            // With 1 point of health, the first hit that lands raises DeadEvent, and DeadEvent
            // calls OpenChest.
            Damagable hitbox = DamagableChild("Hitbox", item.transform, 1);
            hitbox.DeadEvent.AddListener(chest.OpenChest);
            // The lock is made for both kinds of chest. At z -0.1 it stands in front of the chest,
            // and its art sits 0.3 up.
            GameObject chestLock = KitArt.Child("Lock", item.transform, new Vector3(0f, 0f, -0.1f)).gameObject;
            KitArt.SpriteChild("LockArt", chestLock.transform, new Vector2(0.2f, 0.2f), new Vector3(0f, 0.3f, 0f));
            Kit.Set(chest, "m_lock", chestLock);
            if (locked)
            {
                // While the hitbox is inactive, hits can reach only the lock.
                hitbox.gameObject.SetActive(false);
                // Every hit takes one of its two points and gives it back at once (it never breaks).
                Damagable lockDamagable = DamagableChild("LockHitbox", chestLock.transform, 2);
                lockDamagable.ReenableAfterHit = true;
            }
            else
            {
                // An unlocked chest keeps its lock object but hides it, and it has no LockHitbox.
                chestLock.SetActive(false);
            }
            return item;
        }

        /// <summary>A trigger box on the damagables layer (what the weapons strike) with a Damagable of the given health.</summary>
        static Damagable DamagableChild(string name, Transform parent, int health)
        {
            Transform t = KitArt.Child(name, parent);
            // Weapons look for hits on this layer; a box on another layer would not be struck.
            t.gameObject.layer = DamagablesLayer;   // Prefabs.Traps.cs
            var box = t.gameObject.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(0.8f, 0.6f);
            // An offset of 0.3 on a box 0.6 high puts its bottom at the parent's origin (0.3 − 0.3
            // = 0) and its top at 0.6, so the box stands on the floor.
            box.offset = new Vector2(0f, 0.3f);
            Damagable damagable = t.gameObject.AddComponent<Damagable>();
            // Both events are created here, before any caller adds listeners; TreasureChestPrefab
            // hooks OpenChest onto DeadEvent right after this returns.
            damagable.DeadEvent = new UnityEngine.Events.UnityEvent();
            damagable.DamageEvent = new UnityEngine.Events.UnityEvent();
            Kit.Set(damagable, "_health", health);
            // Turning off camera shake means hitting a chest or a lock does not shake the view.
            Kit.Set(damagable, "m_camShake", false);
            return damagable;
        }

        /// <summary>The chest's states: closed, "open" while OpenChest holds (its clip drops the loot and raises OpenEvent), "destroy" on DestroyChest.</summary>
        static RuntimeAnimatorController ChestController()
        {
            // A new chest starts in "closed".
            var controller = new RuntimeAnimatorController { name = "TreasureChest", defaultState = "closed" };
            controller.AddClip(new AnimationClip { name = "closed", isLooping = true });
            var open = new AnimationClip { name = "open", length = 0.5f };
            // Both events sit at 0.3 s of the 0.5 s clip, so the loot drops and OpenEvent is
            // raised together, partway through the opening.
            open.AddEvent(new AnimationEvent { time = 0.3f, functionName = "DropAllLoot" });
            open.AddEvent(new AnimationEvent { time = 0.3f, functionName = "TriggerChestOpenEvent" });
            controller.AddClip(open);
            controller.AddClip(new AnimationClip { name = "destroy", length = 0.5f });
            // OpenChest is a Bool, not a trigger, so "open" lasts as long as it is true. Setting
            // it to false takes the chest back to "closed" through the next transition.
            controller.AddParameter("OpenChest", AnimatorControllerParameterType.Bool);
            controller.AddParameter("DestroyChest", AnimatorControllerParameterType.Trigger);
            controller.AddTransition("OpenChest", true, "open", 0);
            controller.AddTransition("OpenChest", false, "closed", 0);
            // DestroyChest is a trigger, so one call fires the "destroy" state once.
            controller.AddTransition("DestroyChest", "destroy");
            return controller;
        }

        #endregion

        #region Vending machines

        /// <summary>
        /// The generated hub's vending machine platform (in its middle or at its end, as the hub's layout has it): an AutomatenManager over three Automats, which puts up to one out
        /// of order, one on sale and one mystery machine (each by its chance), and stocks them from its AutomatLibrary.
        /// </summary>
        static LevelElement AutomatenElement()
        {
            LevelElement element = Element("AutomatenPlatform", false);
            AutomatenManager manager = KitArt.Child("Automaten", element.transform).gameObject.AddComponent<AutomatenManager>();
            var automaten = new Automat[3];
            // The machines are named Automat1 to Automat3 and stand 2 units apart: for i = 0, 1, 2
            // the x is −2, 0 and 2.
            for (int i = 0; i < automaten.Length; i++) automaten[i] = AutomatObject("Automat" + (i + 1), manager.transform, new Vector3(-2f + 2f * i, 0f, 0f));
            AutomatLibrary library = Kit.Asset<AutomatLibrary>("AutomatLibrary");
            // The library's stock is an apple and a bone with a value of 3. Each has a weighted
            // entry with no weight given, so the two share the same default weight.
            Kit.Set(library, "m_items", new List<WeightedElement<PickupItem>>
            {
                new WeightedElement<PickupItem>(FoodPrefab("Apple", NutritiousSpecialItem.NutritiousItemStatus.Nutritious, Status.Fast)),
                new WeightedElement<PickupItem>(Valued(PlainItem("Bone", 2, SoundMaterials.WOOD_SOLID_SMALL), 3)),
            });
            Kit.Set(manager, "m_automaten", automaten);
            Kit.Set(manager, "m_config", library);
            // Each range runs from 0 to 1, so the manager puts at most one machine in each of
            // these states.
            Kit.Set(manager, "m_outOfOrderRange", new Vector2Int(0, 1));
            Kit.Set(manager, "m_saleRange", new Vector2Int(0, 1));
            Kit.Set(manager, "m_mysteryRange", new Vector2Int(0, 1));
            return element;
        }

        /// <summary>
        /// A vending machine standing at localPosition: its Animator (buy, no money), the lever beside it (hit, it buys),
        /// the coin trigger above where the paid coins fly and vanish, where the bought item falls out, price, sale and
        /// out-of-order texts and signs, the sign with its Animator and the window display of its stock.
        /// </summary>
        static Automat AutomatObject(string name, Transform parent, Vector3 localPosition)
        {
            Transform t = KitArt.Child(name, parent, localPosition);
            // The art is 2 units high with its centre 1 unit up, so it spans from the floor to 2.
            // At z 0.2 it sits behind the texts and the lever.
            KitArt.SpriteChild("AutomatArt", t, new Vector2(1.2f, 2f), new Vector3(0f, 1f, 0.2f));
            // Only the machine's own controller has the buy clip's events. Those events call
            // GiveOutItem, SpawnItem and AnimationEnd on the Automat that is added next to it on
            // the same object.
            t.gameObject.AddComponent<Animator>().runtimeAnimatorController = AutomatController(name, true);
            Automat automat = t.gameObject.AddComponent<Automat>();

            Lever lever = LeverObject(t, new Vector3(0.8f, 0f, 0f));   // Prefabs.Traps.cs
            Kit.Set(lever.GetComponent<Damagable>(), "_activateOnce", false);   // it can be pulled again after each sale
            Kit.Set(automat, "m_lever", lever);

            // The coin slot sits 1.6 up, near the top of the art. Its 0.6-square trigger reacts
            // only to objects tagged "Coin".
            Transform magnet = KitArt.Child("CoinSlot", t, new Vector3(0f, 1.6f, 0f));
            var slot = magnet.gameObject.AddComponent<BoxCollider2D>();
            slot.isTrigger = true;
            slot.size = new Vector2(0.6f, 0.6f);
            TriggerTagEvents coins = magnet.gameObject.AddComponent<TriggerTagEvents>();
            coins.Tags = new List<string> { "Coin" };
            // The same object is both the point that paid coins fly to and the trigger that
            // destroys them when they arrive.
            Kit.Set(automat, "m_magnetPosition", magnet);
            Kit.Set(automat, "m_destroyCoins", coins);
            // The bought item appears 0.5 above the floor, in front of the machine.
            Kit.Set(automat, "m_itemSpawnPosition", KitArt.Child("ItemSpawn", t, new Vector3(0f, 0.5f, 0f)));

            Kit.Set(automat, "m_priceTag", KitArt.Child("PriceTag", t, new Vector3(0f, 2.2f, 0f)).gameObject.AddComponent<TMPro.TextMeshPro>());
            // The sale text stands beside the price tag at the same height (2.2) and starts
            // hidden.
            GameObject sale = KitArt.Child("Sale", t, new Vector3(0.4f, 2.2f, 0f)).gameObject;
            Kit.Set(automat, "m_saleText", sale.AddComponent<TMPro.TextMeshPro>());
            sale.SetActive(false);
            Kit.Set(automat, "m_saleObject", sale);
            // The out-of-order text sits across the middle of the machine, at z −0.1 in front of
            // the art, and starts hidden.
            GameObject outOfOrder = KitArt.Child("OutOfOrder", t, new Vector3(0f, 1f, -0.1f)).gameObject;
            Kit.Set(automat, "m_outOfOrderText", outOfOrder.AddComponent<TMPro.TextMeshPro>());
            outOfOrder.SetActive(false);
            Kit.Set(automat, "m_outOfOrderObject", outOfOrder);

            Transform sign = KitArt.Child("Sign", t, new Vector3(0f, 1.9f, 0f));
            Kit.Set(automat, "m_signImage", KitArt.SpriteChild("SignImage", sign, new Vector2(0.5f, 0.3f)));
            // The animated sign is a separate child at the same height as the sign image. Its
            // controller has no events, so its buy clip calls nothing.
            Animator signAnimator = KitArt.Child("SignAnimation", t, new Vector3(0f, 1.9f, 0f)).gameObject.AddComponent<Animator>();
            signAnimator.runtimeAnimatorController = AutomatController(name + "Sign", false);
            Kit.Set(automat, "m_signAnimator", signAnimator);
            Kit.Set(automat, "m_mysterySprite", KitArt.Blank);

            AutomatWindowAnimation window = t.gameObject.AddComponent<AutomatWindowAnimation>();
            Kit.Set(window, "m_objectParent", KitArt.Child("Window", t, new Vector3(-0.2f, 1.2f, 0.1f)).gameObject);
            GameObject shelf = KitArt.SpriteChild("WindowShelf", t, new Vector2(0.8f, 0.05f), new Vector3(0f, 1.1f, 0.1f)).gameObject;
            // The shelf starts hidden, like the sale and out-of-order objects.
            shelf.SetActive(false);
            Kit.Set(window, "m_windowShelf", shelf);
            // Items in the window display are made from this prefab, and it carries only a
            // SpriteRenderer.
            GameObject shown = Kit.Prefab("WindowItem");
            shown.AddComponent<SpriteRenderer>();
            Kit.Set(window, "m_objectPrefab", shown);
            return automat;
        }

        /// <summary>
        /// A vending machine's (or its sign's) states: idle, "automat_buy" on Buy (the machine's clip drops one item of the
        /// window display, gives out the item and frees the lever), "automat_nomoney" on NoMoney, "automat_empty_end".
        /// </summary>
        static RuntimeAnimatorController AutomatController(string name, bool withEvents)
        {
            var controller = new RuntimeAnimatorController { name = name, defaultState = "automat_idle" };
            controller.AddClip(new AnimationClip { name = "automat_idle", isLooping = true });
            // The buy clip lasts 1.5 s. Its three events fire in order at 0.9, 1.1 and 1.4 s, so
            // the animation's end is reported before the clip itself finishes.
            var buy = new AnimationClip { name = "automat_buy", length = 1.5f };
            if (withEvents)
            {
                buy.AddEvent(new AnimationEvent { time = 0.9f, functionName = "GiveOutItem" });
                buy.AddEvent(new AnimationEvent { time = 1.1f, functionName = "SpawnItem" });
                buy.AddEvent(new AnimationEvent { time = 1.4f, functionName = "AnimationEnd" });
            }
            controller.AddClip(buy);
            controller.AddClip(new AnimationClip { name = "automat_nomoney", length = 0.5f });
            controller.AddClip(new AnimationClip { name = "automat_empty_end", isLooping = true });
            controller.AddParameter("Buy", AnimatorControllerParameterType.Trigger);
            controller.AddParameter("NoMoney", AnimatorControllerParameterType.Trigger);
            controller.AddParameter("Empty", AnimatorControllerParameterType.Bool);
            controller.AddTransition("Buy", "automat_buy");
            controller.AddTransition("NoMoney", "automat_nomoney");
            // Once buy or nomoney has played, an exit transition returns the machine to
            // automat_idle, so it can be triggered again.
            controller.AddExitTransition("automat_buy", "automat_idle");
            controller.AddExitTransition("automat_nomoney", "automat_idle");
            return controller;
        }

        #endregion
    }
}

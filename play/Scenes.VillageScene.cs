// VillageScene (build index 5): the GameManager with its managers (the shared builder) with the scene name Village
// and no tower, and the VillageManager with what its Initialize looks up: the overworld and the house rooms
// (each a room with its entrance door, placed apart from the others), the doors in the overworld that
// ConnectDoors joins to them, the player's hut (outside and inside, its item save), the spawn points, the tower in
// the background, the blocked door prefab and the pawnshop's base stock. The tavern keeper, the monster cave, the
// banker, the mayor (the save helpers of their rooms), the barber and the throne guard (castle) stand in their rooms;
// the castle guard and the village guard keep their ways.
using System.Collections.Generic;
using LuckyTower.Evelius;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Scenes
    {
        /// <summary>
        /// The order below matters: layers are named first, then the services and the GameManager,
        /// then the rooms and people, and the VillageManager last, once every room it holds exists.
        /// </summary>
        static partial void BuildVillageScene()
        {
            // Named before any object below is put on Layers.Wall, Layers.Items or the NPC layer.
            Prefabs.Layers.Name();
            // The GameManager wakes first (its Awake spawns the player that the village's items look up when they
            // are enabled); it finds the VillageManager built after it, as Unity's find sees a scene's objects
            // before their Awake.
            Prefabs.RunServices();
            // The GameManager has to exist before the rooms, because its m_segmentStartHub is
            // written below and its ItemLibrary is read for the mayor, Alva, the pawnshop and the
            // prophecy library; no SegmentManager is given.
            Prefabs.GameManager(new Prefabs.GameManagerSetup
            {
                SceneName = GameData.SceneName.Village,
                PlayerPrefab = Prefabs.PlayerPrefab(),
                SpawnPoint = null,   // the village spawns at VillageManager.GetSpawnPosition
                SegmentManager = null,
            });

            // The overworld: a long street; its doors lead into the houses.
            Room overworld = Prefabs.VillageRoom("Overworld", Vector3.zero, 64f);
            // The street is the overworld's element parent: the outside doors, the player's house
            // art, the village guard, the spawn points and the drop spots all hang under it.
            Transform street = (Transform)Kit.Get(overworld, "m_levelElementParent");
            Kit.Set(GameManager.Instance, "m_segmentStartHub", overworld);   // where the player comes in from the tower's exit
            // The order of this array fixes each house's place, and the names are the dictionary
            // keys used below, so a renamed entry makes a later lookup throw. With 11 houses,
            // Pawnshop (i = 0) gets its door at x = -25 and its room at y = 20, and Tavern (i =
            // 10) its door at x = 25 and its room at y = 220.
            string[] houses = { "Pawnshop", "AlvaHut", "HubertHut", "TowerRuin", "CityHall", "Bank", "Barber", "SpawnHut", "Cave", "Castle", "Tavern" };
            var outsideDoors = new Dictionary<string, Door>();
            var rooms = new Dictionary<string, Room>();
            for (int i = 0; i < houses.Length; i++)
            {
                // Doors are 5 units apart along the street, from -25 to 25, all inside the 64-wide
                // overworld whose walls stand at ±32.5.
                outsideDoors[houses[i]] = Prefabs.VillageDoor(houses[i] + "Door", street, new Vector3(-25f + 5f * i, 0f, 0f));
                // Each house room is 20 wide and stacked 20 units above the previous one, so no
                // two rooms share a place.
                rooms[houses[i]] = Prefabs.VillageRoom(houses[i] + "Room", new Vector3(0f, 20f * (i + 1), 0f), 20f);
            }
            // The throne room goes one step above the last house room: 20 × (11 + 1) = 240.
            Room throne = Prefabs.VillageRoom("ThroneRoom", new Vector3(0f, 20f * (houses.Length + 1), 0f), 20f);
            // The castle's element parent takes the throne door here and the castle guard further
            // down.
            Transform castleInside = (Transform)Kit.Get(rooms["Castle"], "m_levelElementParent");
            // The castle is entered from the right (its guards face the way in): the throne room's door at its far left.
            rooms["Castle"].EntranceDoor.transform.localPosition = new Vector3(7f, 0f, 0f);
            Door throneDoor = Prefabs.VillageDoor("ThroneDoor", castleInside, new Vector3(-6f, 0f, 0f));
            // The secret door stands at x = 30, past the last house door at 25 and still inside
            // the overworld's right wall.
            Door secretVillage = Prefabs.VillageDoor("SecretVillageDoor", street, new Vector3(30f, 0f, 0f));
            // Its partner stands at the throne room's right side, at x = 6.
            Door secretThrone = Prefabs.VillageDoor("SecretThroneDoor", (Transform)Kit.Get(throne, "m_levelElementParent"), new Vector3(6f, 0f, 0f));

            // The tavern's door is wired in the scene (ConnectDoors leaves it alone).
            Door tavernInsideDoor = rooms["Tavern"].EntranceDoor;
            // Both directions are wired: each door's Room is the room it stands in and its
            // TargetDoor the door on the other side, so setting only one pair would leave the way
            // back unconnected.
            outsideDoors["Tavern"].Room = overworld;
            outsideDoors["Tavern"].TargetDoor = tavernInsideDoor;
            tavernInsideDoor.Room = rooms["Tavern"];
            tavernInsideDoor.TargetDoor = outsideDoors["Tavern"];

            // Hubert's hut shows a fake door (a dialogue) when he can't be visited.
            GameObject fake = KitArt.Child("HubertHutFakeDoor", street, outsideDoors["HubertHut"].transform.localPosition).gameObject;
            // Its trigger is the area the player enters to get the dialogue instead of the hut.
            fake.AddComponent<BoxCollider2D>().isTrigger = true;
            DialogueFakeDoor fakeDoor = fake.AddComponent<DialogueFakeDoor>();
            // It starts switched off and is handed to the VillageManager as m_hubertHutFake.
            fake.SetActive(false);

            // The player's hut: the house outside (one per house level 0-4: none yet, then the bought ones) and its
            // inside (one per bought level 1-4), whose collider sizes the hut room (on the inside itself, where UpdatePlayerhut
            // finds it while the hut room is switched off).
            var houseOutside = new GameObject[5];
            // Inside index = level - 1: level 1 goes to houseInside[0] and level 4 to
            // houseInside[3]; level 0 has no inside.
            var houseInside = new GameObject[4];
            Transform hutElements = (Transform)Kit.Get(rooms["SpawnHut"], "m_levelElementParent");
            // All five outside sprites are made at the same street spot, (10, 2, 1).
            for (int level = 0; level < houseOutside.Length; level++)
            {
                houseOutside[level] = KitArt.SpriteChild("PlayerHouse" + level, street, new Vector2(4f, 4f), new Vector3(10f, 2f, 1f)).gameObject;
                // Level 0 stands for no house yet, so it gets an outside entry only.
                if (level == 0) continue;
                houseInside[level - 1] = KitArt.Child("PlayerHouseInside" + level, hutElements).gameObject;
                var insideBox = houseInside[level - 1].AddComponent<BoxCollider2D>();
                insideBox.isTrigger = true;
                // The box is 20 wide, the hut room's full width, and it runs from the floor at y =
                // 0 up to y = 8 because of the offset below.
                insideBox.size = new Vector2(20f, 8f);
                insideBox.offset = new Vector2(0f, 4f);
            }
            // The hut's items: what the player left in the hut room (saved when the player leaves it, spawned back into
            // it on the next visit; the hut room is switched off again until the player enters it). The save sits on the
            // hut room itself, where UpdatePlayerhut finds it while the room is switched off (a house bought in the bank).
            Prefabs.MirrorIn(hutElements, new Vector3(4f, 0f, 0f));   // Prefabs.HeadRooms.cs: the hair chosen in the head
            PlayerHutItemSave hutSave = rooms["SpawnHut"].gameObject.AddComponent<PlayerHutItemSave>();
            Kit.Set(hutSave, "m_room", rooms["SpawnHut"]);
            // Items put back come out here, one unit above the hut floor at the room's centre.
            Kit.Set(hutSave, "m_spawnPoint", KitArt.Child("ItemSpawn", hutElements, new Vector3(0f, 1f, 0f)));

            // The tavern keeper and the monster cave: their rooms' save helpers.
            Transform tavernInside = (Transform)Kit.Get(rooms["Tavern"], "m_levelElementParent");
            // The keeper stands at x = 4, right of centre, with the bar, the walk target and the
            // entrance door (at -7) laid out around him.
            GameObject keeper = KitArt.Child("Barkeeper", tavernInside, new Vector3(4f, 0f, 0f)).gameObject;
            keeper.layer = Prefabs.CharacterLayers.NPCs;   // the villagers' talk areas lie on the NPC layer, where TalkCommand looks
            // This trigger is the keeper's talk area.
            keeper.AddComponent<BoxCollider2D>().isTrigger = true;
            Barkeeper barkeeper = keeper.AddComponent<Barkeeper>();
            Kit.Set(barkeeper, "m_room", rooms["Tavern"]);
            // The wooden bar's animator is a child of the keeper, so it moves with him.
            Kit.Set(barkeeper, "m_woodenBar", KitArt.Child("WoodenBar", keeper.transform).gameObject.AddComponent<Animator>());
            // Each NPC gets its own new DialoguePriorityOptions; none of them is shared.
            Kit.Set(barkeeper, "m_dialogueOptions", new DialoguePriorityOptions());
            // NpcVoice builds the figure and the text box under the keeper and returns the audio
            // components that tie them together.
            Kit.Set(barkeeper, "m_audioComponents", Prefabs.NpcVoice(keeper.transform));
            // The bar behind the keeper (opened for the cut scene), the stool the player walks to, and the tavern end
            // screen room where the player sits with the friends of the run.
            GameObject bar = KitArt.Child("Blocker", tavernInside, new Vector3(6f, 1f, 0f)).gameObject;
            // On the wall layer and without isTrigger, the bar is a solid block at x = 6, between
            // the keeper (4) and the walk target (7).
            bar.layer = Prefabs.Layers.Wall;
            bar.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 2f);
            // The collider is fetched back from the object because the AddComponent result above
            // was used only to set its size.
            Kit.Set(barkeeper, "m_blocker", bar.GetComponent<BoxCollider2D>());
            Kit.Set(barkeeper, "m_walktarget", KitArt.Child("WalkTarget", tavernInside, new Vector3(7f, 0f, 0f)));
            // The end screen room goes one more step up, at 20 × (11 + 2) = 260, above the throne
            // room at 240.
            Room tavernEnd = Prefabs.VillageRoom("TavernEndscreenRoom", new Vector3(0f, 20f * (houses.Length + 2), 0f), 20f);
            Transform tavernEndInside = (Transform)Kit.Get(tavernEnd, "m_levelElementParent");
            // The seat is half a unit above the end room's floor, at its centre.
            Kit.Set(barkeeper, "m_playerPosition", KitArt.Child("Seat", tavernEndInside, new Vector3(0f, 0.5f, 0f)));
            Prefabs.TavernRandos(barkeeper, tavernEndInside);   // Prefabs.Townsfolk.cs: the freed strangers' seats
            foreach (string friend in new[] { "alva", "hubert", "sobu" })
            {
                GameObject placeholder = KitArt.Child("Tavern_" + friend, tavernEndInside).gameObject;
                placeholder.SetActive(false);
                // The field name is built from the friend's name (m_alva, m_hubert, m_sobu), so
                // the strings in the array must match the Barkeeper's fields; each placeholder
                // starts switched off.
                Kit.Set(barkeeper, "m_" + friend, placeholder);
            }
            Transform caveInside = (Transform)Kit.Get(rooms["Cave"], "m_levelElementParent");
            // The cave object stands at x = -4, left of centre, not far from the entrance at -7.
            GameObject caveObject = KitArt.Child("MonsterCave", caveInside, new Vector3(-4f, 0f, 0f)).gameObject;
            // The trigger is where the player meets the cave.
            caveObject.AddComponent<BoxCollider2D>().isTrigger = true;
            MonsterCave cave = caveObject.AddComponent<MonsterCave>();
            Kit.Set(cave, "m_room", rooms["Cave"]);
            Kit.Set(cave, "m_dialogueOptions", new DialoguePriorityOptions());
            // The cave's end screen is built under the same cave interior.
            Prefabs.MonsterCaveEndScreen(cave, caveInside);   // Prefabs.Endings.cs

            // The banker and the mayor (the bank's and the city hall's save helpers), each with the coin pile they keep
            // behind them (coins dropped in front of the pile fly onto it).
            Transform bankInside = (Transform)Kit.Get(rooms["Bank"], "m_levelElementParent");
            // The banker's layout: him at 4, the gate at 5.5 and the coin pile at 7, so the gate
            // stands between him and his pile.
            GameObject bankerObject = KitArt.Child("Banker", bankInside, new Vector3(4f, 0f, 0f)).gameObject;
            bankerObject.layer = Prefabs.CharacterLayers.NPCs;
            bankerObject.AddComponent<BoxCollider2D>().isTrigger = true;
            Banker banker = bankerObject.AddComponent<Banker>();
            Kit.Set(banker, "m_room", rooms["Bank"]);
            // CoinPile returns the DropToPosition whose front trigger reaches 6 units to the left
            // of the pile, over the banker's spot.
            Kit.Set(banker, "m_dropToPosition", Prefabs.CoinPile("BankCoins", bankInside, new Vector3(7f, 0.5f, 0f)));
            Kit.Set(banker, "m_dialogueOptions", new DialoguePriorityOptions());
            Kit.Set(banker, "m_audioComponents", Prefabs.NpcVoice(bankerObject.transform));
            // The icon is a point 2 units above the banker.
            Kit.Set(banker, "m_iconPosition", KitArt.Child("Icon", bankerObject.transform, new Vector3(0f, 2f, 0f)));
            Kit.Set(banker, "m_bankerAnimator", bankerObject.AddComponent<Animator>());
            Kit.Set(banker, "m_gateAnimator", KitArt.Child("Gate", bankInside, new Vector3(5.5f, 0f, 0f)).gameObject.AddComponent<Animator>());
            Transform hallInside = (Transform)Kit.Get(rooms["CityHall"], "m_levelElementParent");
            // The mayor is laid out like the banker: him at x = 4 and his coin pile at 7.
            GameObject mayorObject = KitArt.Child("Mayor", hallInside, new Vector3(4f, 0f, 0f)).gameObject;
            mayorObject.layer = Prefabs.CharacterLayers.NPCs;
            mayorObject.AddComponent<BoxCollider2D>().isTrigger = true;
            Mayor mayor = mayorObject.AddComponent<Mayor>();
            Kit.Set(mayor, "m_room", rooms["CityHall"]);
            Kit.Set(mayor, "m_dropToPosition", Prefabs.CoinPile("MayorCoins", hallInside, new Vector3(7f, 0.5f, 0f)));
            // Both texts are children of the mayor, so they stay with him.
            Kit.Set(mayor, "m_bountyText", KitArt.Child("BountyText", mayorObject.transform).gameObject.AddComponent<TMPro.TextMeshPro>());
            Kit.Set(mayor, "m_citizenText", KitArt.Child("CitizenText", mayorObject.transform).gameObject.AddComponent<TMPro.TextMeshPro>());
            Kit.Set(mayor, "m_dialogueOptions", new DialoguePriorityOptions());
            Kit.Set(mayor, "m_audioComponents", Prefabs.NpcVoice(mayorObject.transform));
            Prefabs.MayorBountyIn(mayor, hallInside, GameManager.Instance.ItemLibrary);   // Prefabs.Mayor.cs: his animator, the bounty's sack and the voucher

            Prefabs.ThroneGuardIn(rooms["Castle"], new Vector3(-4f, 0f, 0f));   // Prefabs.Prophecy.cs: the prophecy checked
            // Prefabs.Guards.cs: the castle guard inside the castle's door (the hall shut but for a citizen) and the village
            // guard on the street between the hut and the cave (a monster from the cave kept out).
            Prefabs.GuardIn(castleInside, "CastleGuard", VillageGuards.GuardTypes.CastleGuard, new Vector3(4f, 0f, 0f), new Vector3(-1f, 1f, 0f));
            // The village guard stands at x = 13, between the SpawnHut door (i = 7, x = 10) and
            // the Cave door (i = 8, x = 15).
            Prefabs.GuardIn(street, "VillageGuard", VillageGuards.GuardTypes.VillageGuard, new Vector3(13f, 0f, 0f), new Vector3(-0.5f, 1f, 0f));
            Prefabs.HubertsMomIn(rooms["HubertHut"]);   // Prefabs.Villagers.cs: Hubert's mother, Alva
            Prefabs.AlvaIn(rooms["AlvaHut"], GameManager.Instance.ItemLibrary);
            // Sobu is placed in the throne room built above, not in one of the house rooms.
            Prefabs.SobuIn(throne);   // Prefabs.Sobu.cs: Sobu on the throne, the teleporter
            Prefabs.BarberIn(rooms["Barber"]);   // Prefabs.Barber.cs: the haircut through the head room

            // The pawnshop (Pawnshop with its animation-event relay Pawnshopevents): the shopkeeper behind his counter, his
            // greeting reaching over the whole shop; the sell side before him (where the player stands to sell), the
            // board on the counter that takes the items laid on it, and where he puts the reward down. His take-items clip
            // takes them (TakeItems) and pays (GiveMoney).
            Transform shopInside = (Transform)Kit.Get(rooms["Pawnshop"], "m_levelElementParent");
            // The keeper stands at x = 7, on the right of the 20-wide shop.
            GameObject keeperObject = KitArt.Child("Pawnshop", shopInside, new Vector3(7f, 0f, 0f)).gameObject;
            var greeting = keeperObject.AddComponent<BoxCollider2D>();
            greeting.isTrigger = true;
            greeting.size = new Vector2(20f, 3f);
            // The box's centre falls at 7 - 7 = 0, the room's middle, and at 20 wide it spans the
            // whole shop from -10 to 10.
            greeting.offset = new Vector2(-7f, 1.5f);
            Pawnshop pawnshop = keeperObject.AddComponent<Pawnshop>();
            Kit.Set(pawnshop, "m_room", rooms["Pawnshop"]);
            Kit.Set(pawnshop, "m_dialogueOptions", new DialoguePriorityOptions());
            Kit.Set(pawnshop, "m_audioComponents", Prefabs.NpcVoice(keeperObject.transform));
            // The controller starts in a looping idle state; each trigger leads into one clip, and
            // each clip's exit transition brings it back to idle.
            var shopClips = new RuntimeAnimatorController { name = "PawnshopController", defaultState = "idle" };
            shopClips.AddClip(new AnimationClip { name = "idle", isLooping = true });
            var takeItems = new AnimationClip { name = "pawn_take_items", length = 1f };
            // Events fire in time order within the 1-second clip: TakeItems at 0.4, then GiveMoney
            // at 0.8. The names are what the animator calls on the components of its own object.
            takeItems.AddEvent(new AnimationEvent { time = 0.4f, functionName = "TakeItems" });
            takeItems.AddEvent(new AnimationEvent { time = 0.8f, functionName = "GiveMoney" });
            shopClips.AddClip(takeItems);
            // The parameter's string name is what the transition below listens for.
            shopClips.AddParameter("TakeItems", AnimatorControllerParameterType.Trigger);
            shopClips.AddTransition("TakeItems", "pawn_take_items");
            shopClips.AddExitTransition("pawn_take_items", "idle");
            // Selling to the player: his take-money clip opens the player's sack (the coins fly into his bowl) and hands
            // the item over (GiveItem); his remove-item clip puts the item not bought away.
            var takeMoney = new AnimationClip { name = "pawn_take_money", length = 1.5f };
            // OpenSack fires at 0.2 and GiveItem at 1.4, near the end of the 1.5-second clip, so
            // the sack opens well before the item is handed over.
            takeMoney.AddEvent(new AnimationEvent { time = 0.2f, functionName = "OpenSack" });
            takeMoney.AddEvent(new AnimationEvent { time = 1.4f, functionName = "GiveItem" });
            shopClips.AddClip(takeMoney);
            var removeItem = new AnimationClip { name = "pawn_remove_item", length = 0.5f };
            // The function name must match the handler exactly as written, since animation events
            // are called by name.
            removeItem.AddEvent(new AnimationEvent { time = 0.4f, functionName = "DestoryItemInstance" });
            shopClips.AddClip(removeItem);
            shopClips.AddParameter("TakeMoney", AnimatorControllerParameterType.Trigger);
            shopClips.AddParameter("RemoveItem", AnimatorControllerParameterType.Trigger);
            shopClips.AddTransition("TakeMoney", "pawn_take_money");
            shopClips.AddTransition("RemoveItem", "pawn_remove_item");
            shopClips.AddExitTransition("pawn_take_money", "idle");
            shopClips.AddExitTransition("pawn_remove_item", "idle");
            // The animator goes on a Keeper child, not on the Pawnshop object itself.
            Animator shopAnimator = KitArt.Child("Keeper", keeperObject.transform).gameObject.AddComponent<Animator>();
            shopAnimator.runtimeAnimatorController = shopClips;
            // Pawnshopevents sits on the same object as the animator, so it receives the clip
            // events and passes them on to the pawnshop it holds.
            Kit.Set(shopAnimator.gameObject.AddComponent<Pawnshopevents>(), "m_pawnshop", pawnshop);
            Kit.Set(pawnshop, "m_animator", shopAnimator);
            Kit.Set(pawnshop, "m_buySignAnimator", KitArt.Child("BuySign", shopInside, new Vector3(8f, 3f, 0f)).gameObject.AddComponent<Animator>());
            // The sell sign is at x = 4 and the buy sign at 8, both 3 units up, matching the sell
            // side on the left and the buy side on the right.
            Kit.Set(pawnshop, "m_sellSignAnimator", KitArt.Child("SellSign", shopInside, new Vector3(4f, 3f, 0f)).gameObject.AddComponent<Animator>());
            Kit.Set(pawnshop, "m_price", KitArt.Child("Price", shopInside, new Vector3(4f, 2f, 0f)).gameObject.AddComponent<TMPro.TextMeshPro>());
            GameObject sellSide = KitArt.Child("SellArea", shopInside, new Vector3(3.5f, 1.5f, 0f)).gameObject;
            var sellBox = sellSide.AddComponent<BoxCollider2D>();
            sellBox.isTrigger = true;
            // A 3 × 3 box centred at (3.5, 1.5) covers the floor just left of the board, from x =
            // 2 to 5.
            sellBox.size = new Vector2(3f, 3f);
            TriggerTagEvents sellArea = sellSide.AddComponent<TriggerTagEvents>();
            // Only objects tagged Player are listed for this area.
            sellArea.Tags.Add("Player");
            Kit.Set(pawnshop, "m_sellAreaTrigger", sellArea);
            GameObject board = KitArt.Child("SellBoard", shopInside, new Vector3(5.5f, 0f, 0f)).gameObject;
            var boardBox = board.AddComponent<BoxCollider2D>();
            boardBox.isTrigger = true;
            boardBox.size = new Vector2(1.5f, 2f);
            // The offset lifts the 2-high box so it rests on the floor, from y = 0 to 2.
            boardBox.offset = new Vector2(0f, 1f);
            EveliusDropArea dropArea = board.AddComponent<EveliusDropArea>();
            // The mask has only the Items layer bit set, so the board takes only what lies on that
            // layer.
            Kit.Set(dropArea, "m_dropLayerMask", (LayerMask)(1 << Prefabs.Layers.Items));
            Kit.Set(pawnshop, "m_itemSellDropArea", dropArea);
            // Items laid on the board are held under the board itself.
            Kit.Set(pawnshop, "m_sellItemHolder", KitArt.Child("SellItemHolder", board.transform));
            GoldSack rewardSack = GameManager.Instance.ItemLibrary.GetItem("GoldSack01").GetComponent<GoldSack>();
            Kit.Set(pawnshop, "m_rewardSack", rewardSack);
            // Both fields get the same GoldSack component from the library.
            Kit.Set(pawnshop, "m_bigSack", rewardSack);
            Kit.Set(pawnshop, "m_rewardCoin", GameManager.Instance.ItemLibrary.GetItem("GoldCoin"));
            Kit.Set(pawnshop, "m_rewardPos", KitArt.Child("RewardPos", shopInside, new Vector3(4f, 1f, 0f)));
            // The buy side behind him: where he holds up the item the player picked in his head, and his bowl, whose
            // trigger takes the coins paid (and before which coins dropped fly into it; shown while he offers an item).
            Transform buyHolder = KitArt.Child("BuyItemHolder", shopInside, new Vector3(8.5f, 1.5f, 0f));
            // The holder starts switched off; the pawnshop gets it to show the item he offers.
            buyHolder.gameObject.SetActive(false);
            Kit.Set(pawnshop, "m_buyItemHolder", buyHolder);
            GameObject bowl = KitArt.Child("PawnBowl", shopInside, new Vector3(9f, 1f, 0f)).gameObject;
            var bowlBox = bowl.AddComponent<BoxCollider2D>();
            bowlBox.isTrigger = true;
            bowlBox.size = new Vector2(1f, 1f);
            TriggerTagEvents destroyCoins = bowl.AddComponent<TriggerTagEvents>();
            // Only objects tagged Coin count here, the tag CoinPile also gives its coins.
            destroyCoins.Tags.Add("Coin");
            Kit.Set(pawnshop, "m_destroyCoins", destroyCoins);
            GameObject payArea = KitArt.Child("PayArea", shopInside, new Vector3(9f, 0f, 0f)).gameObject;
            var payBox = payArea.AddComponent<BoxCollider2D>();
            payBox.isTrigger = true;
            payBox.size = new Vector2(4f, 3f);
            // The box's centre falls at 9 - 2 = 7, so its 4-unit width runs from x = 5 up to the
            // bowl at 9, and from the floor to y = 3.
            payBox.offset = new Vector2(-2f, 1.5f);
            DropToPosition dropCoins = payArea.AddComponent<DropToPosition>();
            dropCoins.ItemPosition = bowl.transform;
            // Switched off until the pawnshop offers an item; while on, it sends dropped coins to
            // the bowl.
            payArea.SetActive(false);
            Kit.Set(pawnshop, "m_dropCoins", dropCoins);

            GameObject blocked;
            // The blocked door is made in the same asset-building scope as VillageRoom's template,
            // as a prefab the VillageManager gets as m_blockedPrefab rather than a placed scene
            // object.
            using (EngineLoop.BuildingAssets())
            {
                blocked = Kit.Prefab("BlockedDoor");
                blocked.AddComponent<Animator>();
                // Its Door is a child at the prefab's origin, and the BlockedDoor keeps it in
                // m_door.
                Door blockedDoor = Prefabs.VillageDoor("Door", blocked.transform, Vector3.zero);
                Kit.Set(blocked.AddComponent<BlockedDoor>(), "m_door", blockedDoor);
            }

            // The scene fade (the end screens fade out before they load the next scene).
            SceneFade();   // Scenes.cs

            // Made after the rooms, so that it is also the last to go when the scene unloads (the hut's save calls it then).
            GameObject root = Kit.Object("VillageManager");
            // Every field below has to be set before root is switched on at the end.
            VillageManager village = root.AddComponent<VillageManager>();
            Kit.Set(village, "m_overworld", overworld);
            // The prophecy library is built from the same item library the rest of the scene uses.
            Kit.Set(village, "m_prophecyLibrary", Prefabs.ProphecyLibraryAsset(GameManager.Instance.ItemLibrary));
            // The pawnshop's first stock: one of each item his head's vault holds.
            var pawnStock = Kit.Asset<PawnshopBaseItems>("PawnshopBaseItems");
            // Each name has to be found in the item library; the entries are added in this order.
            foreach (string stocked in new[] { "Apple", "Shield", "FastPotion", "PeasantCap" })
                pawnStock.Items.Add(new PawnshopBaseItems.StockEntry { Item = GameManager.Instance.ItemLibrary.GetItem(stocked) });
            Kit.Set(village, "m_pawnshopBaseItems", pawnStock);
            Kit.Set(village, "m_blockedPrefab", blocked.GetComponent<BlockedDoor>());
            Kit.Set(village, "m_tavernDoor", outsideDoors["Tavern"]);
            Kit.Set(village, "m_tavernRoom", rooms["Tavern"]);
            Kit.Set(village, "m_tavernEndscreen", tavernEnd);
            Kit.Set(village, "m_cityHallDoor", outsideDoors["CityHall"]);
            Kit.Set(village, "m_cityHallRoom", rooms["CityHall"]);
            Kit.Set(village, "m_bankDoor", outsideDoors["Bank"]);
            Kit.Set(village, "m_bankRoom", rooms["Bank"]);
            Kit.Set(village, "m_pawnshopDoor", outsideDoors["Pawnshop"]);
            Kit.Set(village, "m_pawnshopRoom", rooms["Pawnshop"]);
            Kit.Set(village, "m_spawnHutDoor", outsideDoors["SpawnHut"]);
            Kit.Set(village, "m_spawnHutRoom", rooms["SpawnHut"]);
            Kit.Set(village, "m_hubertHutFake", fakeDoor);
            Kit.Set(village, "m_hubertHutDoor", outsideDoors["HubertHut"]);
            Kit.Set(village, "m_hubertHutRoom", rooms["HubertHut"]);
            Kit.Set(village, "m_alvaHutDoor", outsideDoors["AlvaHut"]);
            Kit.Set(village, "m_alvaHutRoom", rooms["AlvaHut"]);
            Kit.Set(village, "m_alvaIngredients", Prefabs.AlvaIngredients(GameManager.Instance.ItemLibrary));
            Kit.Set(village, "m_caveDoor", outsideDoors["Cave"]);
            Kit.Set(village, "m_caveRoom", rooms["Cave"]);
            Kit.Set(village, "m_castleDoor", outsideDoors["Castle"]);
            Kit.Set(village, "m_castleRoom", rooms["Castle"]);
            Kit.Set(village, "m_barberDoor", outsideDoors["Barber"]);
            Kit.Set(village, "m_barberRoom", rooms["Barber"]);
            Kit.Set(village, "m_throneDoor", throneDoor);
            Kit.Set(village, "m_throneRoom", throne);
            Kit.Set(village, "m_secretVillage", secretVillage);
            Kit.Set(village, "m_secretThrone", secretThrone);
            Kit.Set(village, "m_towerRuinDoor", outsideDoors["TowerRuin"]);
            Kit.Set(village, "m_towerRuinRoom", rooms["TowerRuin"]);
            // A 6 × 30 sprite whose centre at y = 15 puts its base at the overworld floor; its z
            // of 5 places it behind the street.
            Kit.Set(village, "m_tower", KitArt.SpriteChild("Tower", overworld.transform, new Vector2(6f, 30f), new Vector3(0f, 15f, 5f)));
            Kit.Set(village, "m_playerHouses", houseOutside);
            Kit.Set(village, "m_playerHouseInside", houseInside);
            Kit.Set(village, "m_forrestSpawnPosition", KitArt.Child("ForrestSpawn", street, new Vector3(-29f, 0f, 0f)));
            // The regular spawn and the forest spawn share x = -29, left of the first door at -25,
            // which is also where VillageRoom places the overworld's own entrance door (-64 / 2 +
            // 3).
            Kit.Set(village, "m_regularSpawnPoint", KitArt.Child("RegularSpawn", street, new Vector3(-29f, 0f, 0f)));
            // The cave spawn copies the cave door's spot on the street, x = 15.
            Kit.Set(village, "m_caveSpawnPoint", KitArt.Child("CaveSpawn", street, outsideDoors["Cave"].transform.localPosition));
            Kit.Set(village, "m_leftDropSpot", KitArt.Child("LeftDropSpot", street, new Vector3(-20f, 1f, 0f)));
            // The two drop spots mirror each other at x = ±20, one unit above the street.
            Kit.Set(village, "m_rightDropSpot", KitArt.Child("RightDropSpot", street, new Vector3(20f, 1f, 0f)));
            Prefabs.TownsfolkIn(village, street);   // Prefabs.Townsfolk.cs: the random townsfolk on the street
            Prefabs.EndingsIn(village, overworld, throne, rooms["TowerRuin"]);   // Prefabs.Endings.cs: the endings' rooms and people
            // Switched on last, after every field above has been set.
            root.SetActive(true);

        }
    }

    public static partial class Prefabs
    {
        /// <summary>A village room in the scene: the room template (width units wide) at a position, with a floor, walls
        /// and its entrance door at the left.</summary>
        public static Room VillageRoom(string name, Vector3 position, float width)
        {
            Room template;
            // The room is built as a template inside the asset scope and then cloned into the
            // scene; the template itself is never placed.
            using (EngineLoop.BuildingAssets())
            {
                template = RoomTemplate(name, false);
                var bounds = (BoxCollider2D)Kit.Get(template, "m_collider");
                // The room's bounds are width wide and c_roomHeight high.
                bounds.size = new Vector2(width, c_roomHeight);
                Transform elements = (Transform)Kit.Get(template, "m_levelElementParent");
                // The floor is 1 thick with its centre at y = -0.5, so its top is the room's
                // ground line at y = 0.
                Ground("Floor", elements, new Vector2(width, 1f), new Vector3(0f, -0.5f, 0f));
                KitArt.SpriteChild("FloorArt", elements, new Vector2(width, 1f), new Vector3(0f, -0.5f, 0f));
                // Each wall's inner face lines up with the floor's end: for width 20 the walls are
                // centred at ±10.5 and the floor spans -10 to 10. The walls hang on the template's
                // own transform, not under the level elements.
                Ground("WallLeft", template.transform, new Vector2(1f, c_roomHeight), new Vector3(-width / 2f - 0.5f, c_roomHeight / 2f, 0f)).gameObject.layer = Layers.Wall;
                Ground("WallRight", template.transform, new Vector2(1f, c_roomHeight), new Vector3(width / 2f + 0.5f, c_roomHeight / 2f, 0f)).gameObject.layer = Layers.Wall;
                // The entrance sits 3 units in from the left wall's face: -7 for a 20-wide room
                // and -29 for the 64-wide overworld.
                Door entrance = DoorObject("EntranceDoor", elements, new Vector3(-width / 2f + 3f, 0f, 0f));
                entrance.Type = Door.DoorType.Entrance;
                template.EntranceDoor = entrance;
            }
            Room room = Object.Instantiate(template, position, Quaternion.identity);
            // Instantiate names the copy with a "(Clone)" suffix, so the given name is set back.
            room.name = name;
            return room;
        }

        /// <summary>A pile of coins lying where a DropToPosition keeps it: a gold coin item (PickupItem with its
        /// body, collider, blank sprite, sorting group and animator) with its CoinSpecialItem.</summary>
        public static DropToPosition CoinPile(string name, Transform parent, Vector3 localPosition)
        {
            Transform spot = KitArt.Child(name, parent, localPosition);
            var front = spot.gameObject.AddComponent<BoxCollider2D>();   // where the player stands to drop his coins onto it
            front.isTrigger = true;
            front.size = new Vector2(6f, 3f);
            // The 6 × 3 box is centred 3 units left of the pile and 1 unit up, so it covers the
            // floor in front of the pile, from x = -6 to 0.
            front.offset = new Vector2(-3f, 1f);
            DropToPosition drop = spot.gameObject.AddComponent<DropToPosition>();
            GameObject coin = KitArt.SpriteChild("GoldCoin", spot, new Vector2(0.5f, 0.5f)).gameObject;
            // This is the tag the pawn bowl's trigger filters on.
            coin.tag = "Coin";
            coin.layer = Layers.Items;
            var body = coin.AddComponent<Rigidbody2D>();
            // A kinematic body is not moved by gravity or pushes, so the coin stays on the pile.
            body.isKinematic = true;
            var collider = coin.AddComponent<BoxCollider2D>();
            PickupItem item = coin.AddComponent<PickupItem>();
            Kit.Set(item, "m_rigidbody", body);
            Kit.Set(item, "m_collider", collider);
            Kit.Set(item, "m_renderer", coin.GetComponent<SpriteRenderer>());
            Kit.Set(item, "m_sortingGroup", coin.AddComponent<UnityEngine.Rendering.SortingGroup>());
            Kit.Set(item, "m_animator", coin.AddComponent<Animator>());
            Kit.Set(item, "m_audioSource", coin.AddComponent<AudioSource>());
            Kit.Set(item, "m_itemName", "GoldCoin");
            item.SoundMaterial = SoundMaterials.METAL_SOLID_SMALL;
            // The pile's coin is worth 1.
            item.GoldValue = 1;
            coin.AddComponent<Weapon>();   // every item can be swung (the pickup indicator reads its Weapon)
            coin.AddComponent<BoxCollider2D>().isTrigger = true;   // the coins landing on it join it
            // The mask has only the Items layer bit set, matching the layer the coin itself is on.
            coin.AddComponent<CoinSpecialItem>().TargetMask = 1 << Layers.Items;
            // The pile's own spot is the target, so coins dropped in front of it are sent onto it.
            drop.ItemPosition = spot;
            return drop;
        }

        /// <summary>What the player talks to: the object on the NPC layer, where TalkCommand looks, with its talk area (a
        /// trigger of the size, at the offset).</summary>
        public static void TalkArea(GameObject talker, Vector2 size, Vector2 offset)
        {
            // The NPC layer is set before the collider is added, so the talk area is on that layer
            // from the start.
            talker.layer = CharacterLayers.NPCs;
            var talkArea = talker.AddComponent<BoxCollider2D>();
            talkArea.isTrigger = true;
            talkArea.size = size;
            talkArea.offset = offset;
        }

        /// <summary>A villager standing at a local position under inside, with his talk area (4 wide and 3 high over his feet).</summary>
        public static GameObject VillagerObject(string name, Transform inside, Vector3 localPosition)
        {
            GameObject villager = KitArt.Child(name, inside, localPosition).gameObject;
            // Centred 1.5 up with a height of 3, the area runs from the villager's feet to y = 3,
            // and 2 units to each side.
            TalkArea(villager, new Vector2(4f, 3f), new Vector2(0f, 1.5f));
            return villager;
        }

        /// <summary>What a villager's lines play on: its voice (an audio source) and its figure on screen.</summary>
        public static CharacterAudioComponents NpcVoice(Transform npc)
        {
            // The figure is 1 × 2 and raised by 1, so its base sits at the NPC's feet; its z is
            // 0.2.
            SpriteRenderer figure = KitArt.SpriteChild("Figure", npc, new Vector2(1f, 2f), new Vector3(0f, 1f, 0.2f));
            CharacterAudioComponents audio = figure.gameObject.AddComponent<CharacterAudioComponents>();
            Kit.Set(audio, "m_audioSource", figure.gameObject.AddComponent<AudioSource>());
            Kit.Set(audio, "m_talkingToRenderer", figure);
            var text = KitArt.Child("Text", npc, new Vector3(0f, 2.5f, 0f)).gameObject.AddComponent<TMPro.TextMeshPro>();
            // The text box, 2.5 units above, starts hidden and is switched on when a line is
            // shown.
            text.gameObject.SetActive(false);
            Kit.Set(audio, "m_textBox", text);
            return audio;
        }

        /// <summary>A door in the scene (not a prefab) at a local position under parent.</summary>
        public static Door VillageDoor(string name, Transform parent, Vector3 localPosition)
        {
            // Unlike VillageRoom's entrance, these doors get no Type here; the caller wires Room
            // and TargetDoor where needed.
            return DoorObject(name, parent, localPosition);
        }
    }
}

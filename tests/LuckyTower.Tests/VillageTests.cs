// The village and the endings as play builds them (VillageScene, YouDidIt): the village set-up from the profile's
// VillageData, the banker, the pawnshop, the mayor (citizenship, bounty), the tavern, the hut's item save; the demo's
// end through the last dungeon's exit door.
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LuckyTower.Tests
{
    public partial class VillageTests : SceneTest
    {
        /// <summary>
        /// Every test here starts on a fresh profile, so the village it sees comes only from what
        /// EnterVillage writes before the scene load.
        /// </summary>
        public VillageTests() : base(freshProfile: true)
        {
        }

        /// <summary>VillageScene loaded from the profile's saved village (after the change), the player standing.</summary>
        Player EnterVillage(System.Action<VillageData> change = null)
        {
            PlayerPrefs.SetInt("deletedata", 1);   // not the first launch: the saves below stay
            // The game data is saved before the village data and the scene load, so the scene
            // starts with both files already on disk.
            DataManager.Instance.GameData.Save();
            // A new VillageData starts from its own defaults; with a null change, EnterVillage
            // loads that default village.
            var data = new VillageData();
            change?.Invoke(data);
            // The same object is set in the DataManager and written to the file, so the in-memory
            // village and the saved one agree when the scene starts.
            DataManager.Instance.VillageData = data;
            data.Save();
            // The scene loads over the next frames, so the state is only checked after the
            // RunUntil below.
            SceneManager.LoadScene("VillageScene");
            // The null check comes first because && stops there, before GameManager.Instance is
            // read while the scene is still loading; the wait ends only once the player stands on
            // the ground with his input on, or fails after 240 frames.
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.Initialized && Player.CurrentPlayer != null
                && Player.CurrentPlayer.Stats.InputAllowed && Player.CurrentPlayer.Utilities.IsGrounded(), 240, "the player stands in the village");
            // A few frames more let the village settle before the test moves the player.
            EngineLoop.Run(5);
            return Player.CurrentPlayer;
        }

        /// <summary>Goes from the overworld through the door of a house (Up at its door) into its room.</summary>
        Room EnterHouse(Player player, string house)
        {
            // The door and its room are found by name: "Bank" gives the object "BankDoor" and the
            // room "BankRoom"; a house with no such door makes GetComponent fail on null.
            Door door = GameObject.Find(house + "Door").GetComponent<Door>();
            // Half a unit above the door puts the player in its reach; the 20 frames below let him
            // land there before Up is pressed.
            player.transform.position = door.transform.position + Vector3.up * 0.5f;
            EngineLoop.Run(20);
            Type("Up");
            // InEnterDoor must be false as well, because the room name changes before the door
            // transition has ended; the failure message reports the room and position he ended up
            // in.
            RunUntil(() => GameManager.Instance.CurrentRoom.name == house + "Room" && player.Stats.InputAllowed && !GameManager.Instance.InEnterDoor, 400, "through the door into " + house
                + " (now in " + GameManager.Instance.CurrentRoom.name + " at " + player.transform.position + ")");
            return GameManager.Instance.CurrentRoom;
        }

        /// <summary>Walks right in the room until the villager's talk prompt opens.</summary>
        void WalkUpTo(Player player)
        {
            // Assumes the villager stands to the right of the room's door, since the walk below
            // only holds MoveRight.
            InteractionWindow window = player.Components.InteractionWindow;
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            // IsOpen turns true before the prompt is visible, so the key is released as soon as
            // the prompt opens, and the next wait covers the rest.
            RunUntil(() => window.IsOpen, 400, "walking up to the villager opens the talk prompt");
            input.Release(RewiredConsts.InputActions.MoveRight);
            // SecondAction must be set as well, because the tests press SecondOption to talk right
            // after this returns.
            RunUntil(() => window.IsVisible && window.SecondAction != null, 60, "the prompt shows and takes the talk key");
        }

        [Fact]
        public void ItemsLeftInTheHutAreSavedWhenThePlayerLeavesAndLieThereOnTheNextVisit()
        {
            // The bone is placed inside the hut; HouseLevel 1 below gives the player the hut,
            // which is where the village starts him, as the next assert checks.
            var bone = new ItemData { Name = "Bone", Position = new Vector3(3f, 160.5f, 0f), Rotation = Quaternion.identity, Scale = Vector3.one };
            Player player = EnterVillage(data => { data.HouseLevel = 1; data.PlayerItems.Add(bone); });
            Room hut = GameManager.Instance.CurrentRoom;
            Assert.Equal("SpawnHutRoom", hut.name);
            // GetComponentInChildren returns the first PickupItem; the bone is the only saved
            // item, so it is the one found.
            PickupItem lying = hut.GetComponentInChildren<PickupItem>();
            Assert.Equal("Bone", lying.ItemName);

            Type("Up");   // out of the hut: its items are saved
            RunUntil(() => GameManager.Instance.CurrentRoom == VillageManager.Instance.Overworld && !GameManager.Instance.InEnterDoor, 400, "out of the hut");
            // The file is read instead of DataManager's copy, to prove the save reached disk;
            // Assert.Single also fails if leaving the hut saved the bone twice or not at all.
            List<ItemData> saved = FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).PlayerItems;
            Assert.Equal("Bone", Assert.Single(saved).Name);

            // The next village load puts it back into the hut.
            SceneManager.LoadScene("VillageScene");
            // Only the village must be up here; the test does not need the player to stand before
            // checking the hut.
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.Initialized && VillageManager.Instance != null, 240, "the village again");
            EngineLoop.Run(5);
            // Passing true includes inactive children, so the bone is found whether or not the hut
            // room is active at that moment.
            Assert.Contains(VillageManager.Instance.SpawnHutRoom.GetComponentsInChildren<PickupItem>(true), item => item.ItemName == "Bone");
            AssertNoExceptions();
        }

        [Fact]
        public void TheBankerOpensTheAccountOnTheFirstVisitOverThePileOfBankedCoinsAndSellsTheFirstHouseOnce()
        {
            // 20 banked coins become the value of the pile in the bank, as the assert two lines
            // down checks.
            Player player = EnterVillage(data => data.CoinsBank = 20);
            EnterHouse(player, "Bank");
            CoinSpecialItem pile = GameObject.Find("BankCoins").GetComponentInChildren<CoinSpecialItem>();
            Assert.Equal(20, pile.CurrentValue);
            Assert.False(pile.AllowPickup);

            // The first visit: walking up to him, the player is stopped; he opens the account, tells how the bank works,
            // then offers a house.
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            // He stops the player by taking his input away; the held key is released only after
            // that, so he never walks past the banker.
            RunUntil(() => !player.Stats.InputAllowed, 400, "the banker stops the player to open the account");
            input.Release(RewiredConsts.InputActions.MoveRight);
            InteractionWindow window = player.Components.InteractionWindow;
            // 900 frames cover the whole first speech: the account, how the bank works and the
            // offer of a house.
            RunUntil(() => window.State == TalkState.House && window.IsVisible, 900, "the banker offers a house");
            VillageData saved = FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData);
            Assert.True(saved.BankAccount);
            Assert.True(saved.InterestPayed);
            Assert.True(pile.AllowPickup);

            // The trailing number is how long Type holds the option key.
            Type("hold SecondOption 3");   // talk: the first house's price
            RunUntil(() => window.State == TalkState.Banker15 && window.IsVisible, 600, "the banker asks 15 coins");
            Type("hold ThirdOption 3");    // yes: he counts the banked coins and sells the house
            RunUntil(() => window.State == TalkState.House && window.IsVisible, 1200, "the house is bought and he offers again");
            // The first house costs 15, paid from the banked pile: 20 − 15 = 5.
            Assert.Equal(5, pile.CurrentValue);
            Assert.Equal(1, FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).HouseLevel);
            // The private field is read by name through Kit, so renaming m_playerHouses in
            // VillageManager breaks this test.
            var houses = (GameObject[])Kit.Get(VillageManager.Instance, "m_playerHouses");
            Assert.False(houses[0].activeSelf);
            Assert.True(houses[1].activeSelf);   // the hut outside upgraded, its door leads into the hut room
            Assert.Equal("SpawnHutDoor", VillageManager.Instance.SpawnHutRoom.EntranceDoor.TargetDoor.name);

            Type("hold SecondOption 3");   // talk: the upgrade's price
            RunUntil(() => window.State == TalkState.Banker30 && window.IsVisible, 600, "the banker asks 30 coins for the upgrade");
            // A refused offer must change nothing: the pile stays at 5 and the saved house level
            // at 1, as checked below.
            Type("hold FirstOption 3");    // no
            RunUntil(() => window.State == TalkState.House && window.IsVisible, 600, "the banker takes the no and offers again");
            Assert.Equal(5, pile.CurrentValue);
            Assert.Equal(1, FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).HouseLevel);
            AssertNoExceptions();
        }

        /// <summary>The village with the item kept in the hut (by its door, where the player wakes) and the saved village
        /// changed; the player takes the item and goes out of the hut.</summary>
        PickupItem TakeFromTheHut(out Player player, ItemData kept, System.Action<VillageData> change)
        {
            // By the hut's door, where the player wakes, so PickUp reaches the item without a
            // walk.
            kept.Position = new Vector3(-6.5f, 160.5f, 0f);
            kept.Rotation = Quaternion.identity;
            kept.Scale = Vector3.one;
            // HouseLevel 1 and the kept item are applied first; the caller's change runs last and
            // can still override them.
            player = EnterVillage(data => { data.HouseLevel = 1; data.PlayerItems.Add(kept); change(data); });
            // The kept item is the only one saved in the hut, so the first PickupItem found is it.
            PickupItem item = VillageManager.Instance.SpawnHutRoom.GetComponentInChildren<PickupItem>();
            // A lambda can't capture an out parameter in C#, so the player is copied into a local
            // for the condition below.
            Player taker = player;
            Type("PickUp");
            // Holding the item shows as it becoming the player's WeaponItem.
            RunUntil(() => taker.Stats.WeaponItem == item, 60, "the player takes the " + kept.Name);
            // The pause lets the pick-up finish before Up sends the player out through the hut's
            // door.
            EngineLoop.Run(30);
            Type("Up");
            RunUntil(() => GameManager.Instance.CurrentRoom == VillageManager.Instance.Overworld && !GameManager.Instance.InEnterDoor, 400, "out of the hut");
            return item;
        }

        [Fact]
        public void ThePawnshopBuysTheItemThrownOnHisBoardAndPaysInASack()
        {
            // No change to the village: only the hut and the bone in it.
            PickupItem bone = TakeFromTheHut(out Player player, new ItemData { Name = "Bone" }, data => { });
            Room shop = EnterHouse(player, "Pawnshop");
            Pawnshop keeper = shop.GetComponentInChildren<Pawnshop>();
            var greeting = keeper.GetComponent<BoxCollider2D>();
            // The collider is taken to have reached its 6-unit width, and his talk to be over,
            // once the greeting is done; the player is only moved after both.
            RunUntil(() => greeting.size.x == 6f && !keeper.DialogueOptions.Talking, 900, "the pawnbroker greets the player");

            // On the sell side before his counter, the bone thrown onto his board: he names the price and asks.
            player.transform.position = GameObject.Find("SellArea").transform.position + new Vector3(0.8f, -1.5f, 0f);
            EngineLoop.Run(20);
            Type("Throw");
            InteractionWindow window = player.Components.InteractionWindow;
            RunUntil(() => window.State == TalkState.ThumbsUp && window.IsVisible, 900, "he names the price and asks");
            // His price label is read through a private field; the bone fetches 3.
            Assert.Equal("3", ((TMPro.TMP_Text)Kit.Get(keeper, "m_price")).text);
            // The precision argument compares the two heights rounded to one decimal place.
            Assert.Equal(GameObject.Find("SellBoard").transform.position.y, bone.transform.position.y, 1);   // it lies on the board

            Type("hold SecondOption 3");   // deal: he takes the bone and puts a sack with the price down
            GoldSack reward = null;
            // The sack is assigned inside the condition so the test can use it after the wait.
            RunUntil(() => (reward = shop.GetComponentInChildren<GoldSack>()) != null, 900, "he pays in a sack");
            // Unity's == counts a destroyed object as null, so this proves he took the bone away.
            Assert.True(bone == null);
            EngineLoop.Run(60);
            // The sack lies on the floor until it is put on, so the gold the player carries is
            // still 0.
            Assert.Equal(0, player.Stats.CurrentGoldCount());
            Type("Use");   // the sack onto the back
            RunUntil(() => player.Stats.CurrentGoldSack == reward, 60, "the player wears the sack");
            // Worn, the sack adds its 3 coins, the bone's price.
            Assert.Equal(3, player.Stats.CurrentGoldCount());
            AssertNoExceptions();
        }

        [Fact]
        public void ThePawnshopSellsTheItemPickedInHisHeadForTheCoinsOfTheSack()
        {
            // A saved GoldSack01 with Value 20 comes back as a sack holding 20 gold.
            GoldSack sack = TakeFromTheHut(out Player player, new ItemData { Name = "GoldSack01", Value = 20 }, data => { }).GetComponent<GoldSack>();
            Type("Use");   // the sack onto the back
            RunUntil(() => player.Stats.CurrentGoldSack == sack, 60, "the player wears the sack");
            Room shop = EnterHouse(player, "Pawnshop");
            Pawnshop keeper = shop.GetComponentInChildren<Pawnshop>();
            var greeting = keeper.GetComponent<BoxCollider2D>();
            RunUntil(() => greeting.size.x == 6f && !keeper.DialogueOptions.Talking, 900, "the pawnbroker greets the player");

            // On the buy side beside him (facing him), talk: he sends the player into his head to pick from his stock.
            player.transform.position = keeper.transform.position + new Vector3(1.2f, 0.1f, 0f);
            Type("MoveLeft");
            InteractionWindow window = player.Components.InteractionWindow;
            RunUntil(() => window.IsVisible && window.SecondAction != null, 120, "the talk prompt opens");
            Type("hold SecondOption 3");
            // Inside the head a different player object is the current one, so the test waits for
            // the current player to change as well as for InHead.
            RunUntil(() => VonWanstHeadManager.Instance.InHead && Player.CurrentPlayer != player, 900, "into the head room");
            Assert.Equal(HeadroomType.Pawnshop, VonWanstHeadManager.Instance.InstantiatedRoom.HeadroomType);
            // The head room's own player makes the choice, not the shop's player.
            PutOnThePedestal(Player.CurrentPlayer, "Apple");
            RunUntil(() => !VonWanstHeadManager.Instance.InHead && Player.CurrentPlayer == player, 600, "the apple chosen, back in the shop");

            // He holds the apple up and asks; yes: the coins fly into his bowl and the apple is the player's.
            RunUntil(() => window.State == TalkState.YesNoShrug && window.IsVisible, 1200, "he names the apple's price and asks");
            PickupItem apple = GameObject.Find("BuyItemHolder").GetComponentInChildren<PickupItem>();
            Assert.Equal("Apple", apple.ItemName);
            // The price is at least 1: a GoldValue of 0 still costs 1, and a GoldValue of 4 leaves
            // 20 − 4 = 16 in the sack.
            int price = Mathf.Max(1, apple.GoldValue);
            Type("hold ThirdOption 3");
            // Pickup enabled and the apple parented to the shop room mean he has let go of it.
            RunUntil(() => apple.EnablePickup && apple.transform.parent == shop.transform, 1200, "paid, he hands the apple over");
            Assert.Equal(20 - price, sack.CurrentGold);
            // The paid coins are PickupItems named GoldCoin while they fly; once none is left in
            // the shop, they have landed in his bowl.
            RunUntil(() => System.Array.TrueForAll(shop.GetComponentsInChildren<PickupItem>(), i => i.ItemName != "GoldCoin"), 300, "the coins paid land in his bowl");
            // The stock is keyed by ItemID, so the sold apple's key must be gone.
            Assert.False(DataManager.Instance.VillageData.PawnshopItems.ContainsKey(apple.ItemID));   // his only apple sold
            AssertNoExceptions();
        }

        [Fact]
        public void TheLastCoinsOfTheHundredOnTheMayorsPileMakeThePlayerACitizenWhoGetsTheVoucher()
        {
            // 80 gold paid on earlier visits; a full sack kept in the hut.
            GoldSack sack = TakeFromTheHut(out Player player, new ItemData { Name = "GoldSack01", Value = 20 },
                data => { data.FirstMayor = true; data.CoinsMayor = 80; }).GetComponent<GoldSack>();
            // 80 coins already on the pile plus the 20 in the sack make exactly the 100 that
            // citizenship takes.
            Assert.Equal(20, sack.CurrentGold);
            EnterHouse(player, "CityHall");
            CoinSpecialItem pile = GameObject.Find("MayorCoins").GetComponentInChildren<CoinSpecialItem>();
            Assert.Equal(80, pile.CurrentValue);
            Mayor mayor = Object.FindObjectOfType<Mayor>();
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            // Walking right until he starts talking; the key is released at once so the player
            // stops in front of him.
            RunUntil(() => mayor.DialogueOptions.Talking, 600, "the mayor speaks to the stranger");
            input.Release(RewiredConsts.InputActions.MoveRight);
            RunUntil(() => !mayor.DialogueOptions.Talking, 600, "the mayor has told the price of citizenship");

            // Three quick swings shake two coins out of the sack; they fly onto the pile behind him.
            for (int gold = 18; gold >= 0; gold -= 2)
            {
                Type("Attack");
                Type("Attack");
                Type("Attack");
                // Each round must take the sack down by exactly 2 within 120 frames, or the test
                // fails on that count.
                RunUntil(() => sack.CurrentGold == gold, 120, "the sack gives coins down to " + gold);
                // The pause lets the shaken coins reach the pile before the next swings.
                EngineLoop.Run(40);
            }
            // The citizenship is set once the pile holds 80 + 20 = 100 coins.
            RunUntil(() => DataManager.Instance.VillageData.Citizen, 300, "the hundredth coin lands on the pile");
            Assert.Equal(100, pile.CurrentValue);
            Assert.Equal(0, sack.CurrentGold);
            Assert.True(FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).Citizen);

            // His welcome to the new citizen ends with the voucher put down before him.
            Room hall = GameManager.Instance.CurrentRoom;
            // Exists tests the hall's pickups by name, so any Coupon put down there counts as the
            // voucher.
            RunUntil(() => System.Array.Exists(hall.GetComponentsInChildren<PickupItem>(), i => i.ItemName == "Coupon"), 900, "the mayor puts the voucher down");
            AssertNoExceptions();
        }

        [Fact]
        public void TheMayorPaysTheCitizenTheBountyForTheMonstersKilledInTheCaveInASack()
        {
            // Citizenship and FirstMayor set, with two kills counted, so the mayor's prompt offers
            // the bounty straight away.
            Player player = EnterVillage(data => { data.FirstMayor = true; data.Citizen = true; data.MonstersKilled = 2; });
            Room hall = EnterHouse(player, "CityHall");
            WalkUpTo(player);
            Assert.Equal(TalkState.MayorMonster, player.Components.InteractionWindow.State);
            Type("hold SecondOption 3");   // the bounty
            GoldSack reward = null;
            RunUntil(() => (reward = hall.GetComponentInChildren<GoldSack>()) != null, 900, "he puts the bounty down in a sack");
            EngineLoop.Run(5);
            // Two kills pay 2 × 20 = 40.
            Assert.Equal(40, reward.CurrentGold);   // 20 gold a head
            // The saved counter goes back to 0, so the same kills are not paid a second time.
            Assert.Equal(0, FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).MonstersKilled);
            AssertNoExceptions();
        }

        [Fact]
        public void TalkNextToTheBarkeeperOpensHisQuestionBeforeHeWouldAskByHimself()
        {
            Player player = EnterVillage();
            EnterHouse(player, "Tavern");
            WalkUpTo(player);
            Barkeeper keeper = Object.FindObjectOfType<Barkeeper>();
            // The player keeps his height and moves to 0.6 left of the barkeeper, inside his talk
            // area.
            player.transform.position = new Vector3(keeper.transform.position.x - 0.6f, player.transform.position.y, 0f);   // beside him, in his talk area
            Type("hold SecondOption 3");   // talk: his first words
            RunUntil(() => keeper.DialogueOptions.Talking, 120, "the barkeeper talks");
            RunUntil(() => !keeper.DialogueOptions.Talking, 1200, "the barkeeper's first words end");
            InteractionWindow window = player.Components.InteractionWindow;
            // After his first words the prompt is closed, and his Cooldown is still running, as
            // the next assert checks.
            Assert.False(window.IsOpen);
            Assert.True(keeper.Cooldown > 0f);   // he would ask again only after his cool-down

            // The asserts right after Talk show that the key itself opens his yes-or-no question
            // while the Cooldown is still running, without waiting for it to end.
            Type("Talk");
            Assert.True(window.IsOpen);
            Assert.Equal(TalkState.YesNo, window.State);
            // The open question belongs to the barkeeper, not to any other trigger in the room.
            Assert.Same(keeper, player.Components.DialogueManager.CurrentDialogueTrigger);
            Assert.True(keeper.Cooldown > 0f);
            AssertNoExceptions();
        }

        /// <summary>In the tavern, yes to the barkeeper's drink; the cut scene runs to the end screen.</summary>
        void DrinkWithTheBarkeeper(Player player)
        {
            EnterHouse(player, "Tavern");
            WalkUpTo(player);
            Type("hold SecondOption 3");   // talk: his offer
            InteractionWindow window = player.Components.InteractionWindow;
            RunUntil(() => window.State == TalkState.YesNo && window.IsVisible, 600, "the barkeeper asks yes or no");
            Type("hold ThirdOption 3");    // yes: the drink
            // The new-run button is read from a private field and is active only once the end
            // screen shows.
            var newRun = (UnityEngine.UI.Button)Kit.Get(UIManager.Instance, "m_newRunButton");
            RunUntil(() => newRun.gameObject.activeInHierarchy, 1200, "the cut scene ends on the tavern end screen");
        }

        [Fact]
        public void TheBarkeepersDrinkEndsTheRunOnTheTavernEndScreenAndNewRunStartsTheIntro()
        {
            Player player = EnterVillage();
            // GameObject.Find returns only active objects, so a found door means the pawnshop is
            // open.
            Assert.NotNull(GameObject.Find("PawnshopDoor"));   // a new profile: the tower stands, the pawnshop is open
            DrinkWithTheBarkeeper(player);
            var ui = UIManager.Instance;

            Assert.Equal("TavernEndscreenRoom", GameManager.Instance.CurrentRoom.name);
            // The end screen is saved as Tavern, and it goes back to None once a new run starts.
            Assert.Equal(VillageManager.EndScreenType.Tavern, FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).EndScreen);
            Assert.True(((GameObject)Kit.Get(ui, "m_quitButton")).activeInHierarchy);

            // Down selects the new-run button, and Submit presses it.
            OnTheEndScreen("Down", "Submit");   // new run
            RunUntil(() => SceneManager.GetActiveScene().name == "TavernIntro", 300, "new run plays the tavern intro");
            Assert.Equal(VillageManager.EndScreenType.None, FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).EndScreen);
            AssertNoExceptions();
        }

        [Fact]
        public void AStrangerFreedInTheTowerSitsWithThePlayerInTheTavern()
        {
            // One default RandoData stands for one stranger freed in the tower.
            Player player = EnterVillage(data => data.RandoData.Add(new CompanionRandomizer.RandoData()));
            DrinkWithTheBarkeeper(player);
            // Single with a condition checks that exactly one tavern seat holds a companion.
            RandoTavernSpot seat = Assert.Single(GameManager.Instance.CurrentRoom.GetComponentsInChildren<RandoTavernSpot>(), s => s.GetComponentInChildren<CompanionRandomizer>() != null);
            // The clip playing on the animator's first layer shows he is sitting.
            Assert.Equal("rC_sitDown", seat.GetComponentInChildren<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip.name);
            AssertNoExceptions();
        }

        [Fact]
        public void TheTavernEndScreenTellsOfTheCompanionsWhoDrinkAlong()
        {
            // Hubert's family healed and Sobu brought home loyal: both sit in the tavern; no stranger was freed.
            Player player = EnterVillage(data => { data.HubertsHealed = true; data.HubertMood = CharacterStats.LoyalityLevel.Great; data.SobuTavern = true; });
            DrinkWithTheBarkeeper(player);
            // The end-frame text is read from a private field of the UIManager.
            var text = (TMPro.TMP_Text)Kit.Get(UIManager.Instance, "m_endframeText");
            string nl = System.Environment.NewLine;   // one line a key
            Assert.Equal("Back in the tavern, Von Wanst drinks to the day. " + nl + "Hubert, his family healed, raises his mug to Von Wanst. " + nl
                + "Sobu reads the stars in the foam of his beer. " + nl + "No stranger from the tower joins them. " + nl + "Tomorrow, the tower again." + nl, text.text);
            AssertNoExceptions();
        }

        [Fact]
        public void InTheDemoTheLastDungeonsExitDoorPlaysTheEndFilmAndThenReturnsToTheMainMenu()
        {
            // The flag is static; the finally resets it even when the load throws, so later tests
            // don't run as the demo.
            Scenes.Demo = true;   // the demo build
            try { LoadMasterScene(); }
            finally { Scenes.Demo = false; }
            List<SegmentManager.SegmentRooms> segments = SegmentManager.Instance.SegmentList;

            // Into Dungeon 2, the last, and from its second floor's hub up its floors into the segment's exit room, which
            // ends in the demo's exit door.
            WalkIntoDungeonTwosSecondHub();
            while (EnterTheFloorsExitRoom() != segments[2].ExitRoom) EnterRoomBehind(GameManager.Instance.CurrentRoom.ExitDoors[0]);
            Door exit = segments[2].ExitRoom.EndElement.GetComponentInChildren<Door>();
            // This door loads the end film instead of leading to another room.
            Assert.Equal(VillageManager.LoadScene.YouDidIt, exit.LoadSceneName);
            m_player.transform.position = exit.transform.position + Vector3.up * 0.5f;   // past the room's content
            EngineLoop.Run(20);
            Type("Up");
            RunUntil(() => SceneManager.GetActiveScene().name == "YouDidIt", 300, "the end film loads");
            // The wait is the film's length at 60 frames a second plus 120 frames: a 10-second
            // film allows 720 frames.
            RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", (int)(Scenes.FilmSeconds * 60) + 120, "the film ends in the main menu");
            // What the game's code throws on this way in play's tower as it stands: entering Dungeon 2's exit room builds
            // Dungeon 3, which play's tower has no configuration for until the whole tower comes in; and the player's
            // OnDestroy handler (GameManager.Initialize) reads GameManager.Instance after the GameManager went with MasterScene.
            Assert.True(m_exceptions.Count == 2, string.Join("\n", m_exceptions));
            // The exceptions are checked in the order they were thrown: the segment build first,
            // then the player's destruction.
            Assert.Contains("CreateNextSegmentRoutine", m_exceptions[0]);
            Assert.Contains("Player.OnDestroy", m_exceptions[1]);
        }
    }
}

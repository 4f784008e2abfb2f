// The village and the endings as play builds them (VillageScene, YouDidIt): the village set-up from the profile's
// VillageData, the banker, the pawnshop, the mayor, the tavern, the hut's item save and the end screens.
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
    public class VillageTests : SceneTest
    {
        public VillageTests() : base(freshProfile: true)
        {
        }

        /// <summary>VillageScene loaded from the profile's saved village (after the change), the player standing.</summary>
        Player EnterVillage(System.Action<VillageData> change = null, bool towerDestroyed = false)
        {
            PlayerPrefs.SetInt("deletedata", 1);   // not the first launch: the saves below stay
            DataManager.Instance.GameData.DestroyedTower = towerDestroyed;
            DataManager.Instance.GameData.Save();
            var data = new VillageData();
            change?.Invoke(data);
            DataManager.Instance.VillageData = data;
            data.Save();
            SceneManager.LoadScene("VillageScene");
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.Initialized && Player.CurrentPlayer != null
                && Player.CurrentPlayer.Stats.InputAllowed && Player.CurrentPlayer.Utilities.IsGrounded(), 240, "the player stands in the village");
            EngineLoop.Run(5);
            return Player.CurrentPlayer;
        }

        /// <summary>Goes from the overworld through the door of a house (Up at its door) into its room.</summary>
        Room EnterHouse(Player player, string house)
        {
            Door door = GameObject.Find(house + "Door").GetComponent<Door>();
            player.transform.position = door.transform.position + Vector3.up * 0.5f;
            EngineLoop.Run(20);
            Type("Up");
            RunUntil(() => GameManager.Instance.CurrentRoom.name == house + "Room" && player.Stats.InputAllowed && !GameManager.Instance.InEnterDoor, 400, "through the door into " + house
                + " (now in " + GameManager.Instance.CurrentRoom.name + " at " + player.transform.position + ")");
            return GameManager.Instance.CurrentRoom;
        }

        /// <summary>Walks right in the room until the villager's talk prompt opens.</summary>
        void WalkUpTo(Player player)
        {
            InteractionWindow window = player.Components.InteractionWindow;
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            RunUntil(() => window.IsOpen, 400, "walking up to the villager opens the talk prompt");
            input.Release(RewiredConsts.InputActions.MoveRight);
            RunUntil(() => window.IsVisible && window.SecondAction != null, 60, "the prompt shows and takes the talk key");
        }

        [Fact]
        public void AfterTheTowerFellTheVillageStartsInTheBoughtHutWithThePawnshopBoardedUp()
        {
            Player player = EnterVillage(data => data.HouseLevel = 1, towerDestroyed: true);

            Assert.Equal("SpawnHutRoom", GameManager.Instance.CurrentRoom.name);
            Room overworld = VillageManager.Instance.Overworld;
            Door hutDoor = GameObject.Find("SpawnHutDoor").GetComponent<Door>();
            Assert.Same(GameManager.Instance.CurrentRoom, hutDoor.TargetRoom);
            Assert.Null(GameObject.Find("PawnshopDoor"));
            BlockedDoor boarded = Object.FindObjectOfType<BlockedDoor>();
            Assert.Same(overworld, boarded.Door.Room);
            Assert.Equal("PawnshopRoom", boarded.Door.TargetRoom.name);
            Assert.False(boarded.Door.enabled);
            Assert.Equal(Color.red, ((SpriteRenderer)Kit.Get(VillageManager.Instance, "m_tower")).color);

            // Out of the hut into the street; the boarded-up door takes nobody in.
            Type("Up");
            RunUntil(() => GameManager.Instance.CurrentRoom == overworld && player.Stats.InputAllowed && !GameManager.Instance.InEnterDoor, 400, "out of the hut");
            player.transform.position = boarded.transform.position + Vector3.up * 0.5f;
            EngineLoop.Run(20);
            Type("Up");
            EngineLoop.Run(120);
            Assert.Same(overworld, GameManager.Instance.CurrentRoom);
            AssertNoExceptions();
        }

        [Fact]
        public void ItemsLeftInTheHutAreSavedWhenThePlayerLeavesAndLieThereOnTheNextVisit()
        {
            var bone = new ItemData { Name = "Bone", Position = new Vector3(3f, 160.5f, 0f), Rotation = Quaternion.identity, Scale = Vector3.one };
            Player player = EnterVillage(data => { data.HouseLevel = 1; data.PlayerItems.Add(bone); });
            Room hut = GameManager.Instance.CurrentRoom;
            Assert.Equal("SpawnHutRoom", hut.name);
            PickupItem lying = hut.GetComponentInChildren<PickupItem>();
            Assert.Equal("Bone", lying.ItemName);

            Type("Up");   // out of the hut: its items are saved
            RunUntil(() => GameManager.Instance.CurrentRoom == VillageManager.Instance.Overworld && !GameManager.Instance.InEnterDoor, 400, "out of the hut");
            List<ItemData> saved = FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).PlayerItems;
            Assert.Equal("Bone", Assert.Single(saved).Name);

            // The next village load puts it back into the hut.
            SceneManager.LoadScene("VillageScene");
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.Initialized && VillageManager.Instance != null, 240, "the village again");
            EngineLoop.Run(5);
            Assert.Contains(VillageManager.Instance.SpawnHutRoom.GetComponentsInChildren<PickupItem>(true), item => item.ItemName == "Bone");
            AssertNoExceptions();
        }

        [Fact]
        public void TheBankerOpensTheAccountOnTheFirstVisitOverThePileOfBankedCoinsAndOffersAHut()
        {
            Player player = EnterVillage(data => data.CoinsBank = 20);
            EnterHouse(player, "Bank");
            CoinSpecialItem pile = GameObject.Find("BankCoins").GetComponentInChildren<CoinSpecialItem>();
            Assert.Equal(20, pile.CurrentValue);
            Assert.False(pile.AllowPickup);

            WalkUpTo(player);   // the first visit: he opens the account, then offers a house
            InteractionWindow window = player.Components.InteractionWindow;
            RunUntil(() => window.State == TalkState.House && window.IsVisible, 900, "the banker offers a house");
            VillageData saved = FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData);
            Assert.True(saved.BankAccount);
            Assert.True(saved.InterestPayed);
            Assert.True(pile.AllowPickup);
            AssertNoExceptions();
        }

        [Fact]
        public void TheBarkeepersDrinkEndsTheRunOnTheTavernEndScreenAndNewRunStartsTheIntro()
        {
            Player player = EnterVillage();
            EnterHouse(player, "Tavern");
            WalkUpTo(player);
            Type("hold SecondOption 3");   // talk: his offer
            InteractionWindow window = player.Components.InteractionWindow;
            RunUntil(() => window.State == TalkState.YesNo && window.IsVisible, 600, "the barkeeper asks yes or no");
            Type("hold ThirdOption 3");    // yes: the drink
            var ui = UIManager.Instance;
            var newRun = (UnityEngine.UI.Button)Kit.Get(ui, "m_newRunButton");
            RunUntil(() => newRun.gameObject.activeInHierarchy, 1200, "the cut scene ends on the tavern end screen");

            Assert.Equal("TavernEndscreenRoom", GameManager.Instance.CurrentRoom.name);
            Assert.Equal(VillageManager.EndScreenType.Tavern, FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).EndScreen);
            Assert.True(((GameObject)Kit.Get(ui, "m_quitButton")).activeInHierarchy);

            newRun.onClick.Invoke();
            RunUntil(() => SceneManager.GetActiveScene().name == "TavernIntro", 300, "new run plays the tavern intro");
            Assert.Equal(VillageManager.EndScreenType.None, FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData).EndScreen);
            AssertNoExceptions();
        }

        [Fact]
        public void YouDidItPlaysTheEndFilmAndThenReturnsToTheMainMenu()
        {
            EnterVillage();
            GameManager.Instance.YouDidIt();
            RunUntil(() => SceneManager.GetActiveScene().name == "YouDidIt", 120, "the end film loads");
            Assert.Null(Player.CurrentPlayer);
            RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", (int)(Scenes.FilmSeconds * 60) + 120, "the film ends in the main menu");
            AssertNoExceptions();
        }
    }
}

// The vending machines and the locked chest as play joins them in MasterScene, up the tower in the first hub that has
// them (the generator puts the machines into the generated hubs, the chest and its key into two rooms off one hub):
// coins in the worn sack pay the machine when its lever is hit, and the buy clip's event gives out the item; the key
// struck at the chest's lock opens it, and its open clip's event drops its loot.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Runs two play checks in the loaded master scene. The first climbs from hub to hub until the
    /// current room holds vending machines. It then has the player wear a sack of coins and strike
    /// an affordable machine's lever, until its price leaves the sack and its item lies in the
    /// room. The second opens the locked chest until peasant armour lies in the chest's room.
    /// ClimbUntil moves the player up and Lay drops a library item at his feet; each check ends by
    /// asserting that no exception was logged.
    /// </summary>
    public class ChestTests : SceneTest
    {
        public ChestTests()
        {
            LoadMasterScene("the player lands");
        }

        /// <summary>Up the tower from hub to hub (through each floor's exit room, and down a segment exit's gap) until found holds.</summary>
        void ClimbUntil(System.Func<bool> found, string what)
        {
            for (int floors = 0; !found(); floors++)
            {
                // The count starts at zero, so at most five climbs are made; the fifth failed
                // search trips this assertion.
                Assert.True(floors < 5, "no hub up to Dungeon 4 (one floor, no hub above it) has " + what);
                // A hub with a door to a segment end is left through the segment exit; any other
                // is left through its floor's exit room, by that room's first exit door.
                if (GameManager.Instance.CurrentRoom.ExitDoors.Any(d => d.TargetRoom.RoomType.HasFlag(RoomType.SegmentEnd))) ClimbIntoTheNextSegment();
                else EnterRoomBehind(EnterTheFloorsExitRoom().ExitDoors[0]);
            }
        }

        /// <summary>The library's item laid down at the player's feet in the current room, and let settle.</summary>
        PickupItem Lay(string name)
        {
            // Spawned 0.1 above the player and parented to the current room, so the item belongs
            // to the room he stands in and drops to the floor.
            PickupItem item = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem(name), m_player.transform.position + new Vector3(0f, 0.1f, 0f), Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
            EngineLoop.Run(10);
            return item;
        }

        [Fact]
        public void CoinsInTheSackBuyFromTheVendingMachine()
        {
            ClimbUntil(() => GameManager.Instance.CurrentRoom.GetComponentInChildren<Automat>() != null, "vending machines");
            GoldSack sack = Lay("GoldSack01").GetComponent<GoldSack>();
            Type("Use");
            RunUntil(() => m_player.Stats.CurrentGoldSack == sack, 60, "the player wears the sack");
            EngineLoop.Run(30);
            int gold = sack.CurrentGold, price = 0;
            // TryParse writes price inside the lambda, so after First it holds the chosen
            // machine's price: with 5 gold and tags "8" and "3", the second machine is taken and
            // price is 3. If no machine fits, First throws.
            Automat automat = GameManager.Instance.CurrentRoom.GetComponentsInChildren<Automat>().First(a => !(bool)Kit.Get(a, "m_outOfOrder") && int.TryParse(a.PriceTag.text, out price) && price <= gold);

            StandFacing(GameManager.Instance.CurrentRoom, ((Component)Kit.Get(automat, "m_lever")).transform.position.x, 0.7f);
            Type("Attack");
            // Compared with the gold read before the strike, so exactly the price must leave the
            // sack: 5 gold and price 3 wait for 2.
            RunUntil(() => sack.CurrentGold == gold - price, 60, "the machine takes the price");
            RunUntil(() => !Object.FindObjectsOfType<PickupItem>().Any(i => i.CompareTag("Coin")), 120, "the paid coins fly into the slot");
            // Matched by item name and by a parent that is the current room, so the sack and coins
            // spawned earlier don't count.
            RunUntil(() => Object.FindObjectsOfType<PickupItem>().Any(i => i.ItemName == automat.Item.ItemName && i.transform.parent == GameManager.Instance.CurrentRoom.transform), 180, "the machine gives out the item");
            AssertNoExceptions();
        }

        [Fact]
        public void TheKeyStruckAtTheLockOpensTheLockedChestAndItsLootFallsOut()
        {
            Room chestRoom = OpenTheLockedChest();
            TreasureChest chest = chestRoom.GetComponentInChildren<TreasureChest>();
            RunUntil(() => chestRoom.GetComponentsInChildren<PickupItem>().Any(i => i.ItemName == "PeasantArmor"), 120, "the chest's loot falls out");
            // An opened chest has its lock object switched off.
            Assert.False(((GameObject)Kit.Get(chest, "m_lock")).activeSelf);
            AssertNoExceptions();
        }
    }
}

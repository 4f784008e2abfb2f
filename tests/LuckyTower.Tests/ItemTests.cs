// The items as play joins them: in MasterScene the player stands in the start room, an item from GameManager's
// ItemLibrary lies at his feet, and the typed commands (PickUp, Throw, Swap, Use, Down + PickUp) run the game's
// commands (PickUpCommand, ThrowCommand, SwapHandCommand, EquipCommand, DropCommand), whose animations
// send the events at which CharacterAction picks up, drops, swaps, eats and drinks.
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LuckyTower.Tests
{
    public class ItemTests : GameTest
    {
        readonly List<string> m_exceptions = new List<string>();
        readonly Player m_player;

        public ItemTests()
        {
            ShippedData.Seed();
            Scenes.RegisterAll();
            Application.logMessageReceived += OnLog;
            SceneManager.LoadScene("MasterScene");
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentPlayer != null && Player.CurrentPlayer.Stats.InputAllowed
                && Player.CurrentPlayer.Components.Rigidbody.bodyType == RigidbodyType2D.Dynamic && Player.CurrentPlayer.Utilities.IsGrounded(), 300));
            EngineLoop.Run(30);
            m_player = Player.CurrentPlayer;
        }

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        void OnLog(string text, string stack, LogType type)
        {
            if (type == LogType.Exception) m_exceptions.Add(text + "\n" + stack);
        }

        void AssertNoExceptions() => Assert.True(m_exceptions.Count == 0, string.Join("\n", m_exceptions));

        void RunUntil(System.Func<bool> condition, int frames, string what)
        {
            Assert.True(EngineLoop.RunUntil(condition, frames), what + (m_exceptions.Count > 0 ? "\n" + string.Join("\n", m_exceptions) : ""));
        }

        /// <summary>The library's item laid down in the current room, dx in front of the player, and let settle.</summary>
        PickupItem Lay(string name, float dx = 0.3f)
        {
            PickupItem prefab = GameManager.Instance.ItemLibrary.GetItem(name);
            Assert.NotNull(prefab);
            Vector3 at = m_player.transform.position + new Vector3(dx * Mathf.Sign(m_player.transform.localScale.x), 0.1f, 0f);
            PickupItem item = Object.Instantiate(prefab, at, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
            EngineLoop.Run(10);
            return item;
        }

        static void Type(string command) => Commands.Run(command);

        /// <summary>Types PickUp next to the item until the player holds it.</summary>
        PickupItem PickUp(string name)
        {
            PickupItem item = Lay(name);
            Type("PickUp");
            RunUntil(() => m_player.Stats.CurrentWeapon == item.ItemWeapon, 60, "the player holds " + name);
            EngineLoop.Run(20);
            return item;
        }

        bool Holds(PickupItem item) => m_player.Stats.CurrentWeaponType != WeaponType.None && m_player.Stats.CurrentWeapon == item.ItemWeapon;

        [Fact]
        public void PickUpPutsTheItemNearbyInTheHand()
        {
            PickupItem stick = PickUp("Stick");
            Assert.Equal(WeaponType.Weapon, m_player.Stats.CurrentWeaponType);
            Assert.Same(m_player.Components.WeaponAttachment, stick.transform.parent);
            AssertNoExceptions();
        }

        [Fact]
        public void DownAndPickUpDropsTheHeldItemIntoTheRoom()
        {
            PickupItem stick = PickUp("Stick");
            Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.Down);
            Type("PickUp");
            input.Release(RewiredConsts.InputActions.Down);
            RunUntil(() => m_player.Stats.CurrentWeaponType == WeaponType.None, 60, "the player lets go of the stick");
            EngineLoop.Run(60);
            Assert.Same(GameManager.Instance.CurrentRoom.transform, stick.transform.parent);
            Assert.True(stick.EnablePickup);
            AssertNoExceptions();
        }

        [Fact]
        public void ThrowSendsTheHeldItemFlyingForward()
        {
            PickupItem stick = PickUp("Stick");
            float start = stick.transform.position.x, forward = Mathf.Sign(m_player.transform.localScale.x);
            Type("Throw");
            RunUntil(() => m_player.Stats.CurrentWeaponType == WeaponType.None, 60, "the player throws the stick");
            EngineLoop.Run(30);
            Assert.True((stick.transform.position.x - start) * forward > 1f, "the stick flew " + (stick.transform.position.x - start));
            Assert.Same(GameManager.Instance.CurrentRoom.transform, stick.transform.parent);
            AssertNoExceptions();
        }

        [Fact]
        public void ASecondItemGoesToTheFrontHandAndSwapChangesHands()
        {
            PickupItem stick = PickUp("Stick");
            PickupItem bone = PickUp("Bone");
            Assert.Same(stick, m_player.Stats.ItemInSecondHand);

            Type("Swap");
            RunUntil(() => Holds(stick), 60, "the stick back in front");
            EngineLoop.Run(20);
            Assert.Same(bone, m_player.Stats.ItemInSecondHand);
            AssertNoExceptions();
        }

        [Fact]
        public void UseNextToArmourPutsItOn()
        {
            PickupItem armour = Lay("PeasantArmor");
            Type("Use");
            RunUntil(() => m_player.Stats.CurrentArmorInstance == armour.GetComponent<Armor>(), 60, "the player wears the armour");
            Assert.True(m_player.Stats.HasArmor);
            Assert.Equal(WeaponType.None, m_player.Stats.CurrentWeaponType);
            AssertNoExceptions();
        }

        [Fact]
        public void UseNextToACoinPutsItIntoTheSackOnTheBack()
        {
            GoldSack sack = Lay("GoldSack01").GetComponent<GoldSack>();
            Type("Use");
            RunUntil(() => m_player.Stats.CurrentGoldSack == sack, 60, "the player wears the sack");
            EngineLoop.Run(30);
            int gold = sack.CurrentGold;

            PickupItem coin = Lay("GoldCoin");
            Type("Use");
            RunUntil(() => sack.CurrentGold == gold + 1, 60, "the coin goes into the sack");
            EngineLoop.Run(5);
            Assert.True(coin == null);
            AssertNoExceptions();
        }

        [Fact]
        public void UsingFoodInHandEatsItAndGivesItsStatus()
        {
            PickupItem apple = PickUp("Apple");
            Type("Use");
            RunUntil(() => apple == null, 60, "the apple is eaten");
            Assert.Contains(Status.Fast, m_player.StatusEffects.CurrentStatus);
            Assert.Equal(WeaponType.None, m_player.Stats.CurrentWeaponType);
            AssertNoExceptions();
        }

        [Fact]
        public void UsingAPotionInHandDrinksItAndGivesItsStatus()
        {
            PickupItem potion = PickUp("FastPotion");
            Type("Use");
            RunUntil(() => potion == null, 60, "the potion is drunk");
            EngineLoop.Run(30);
            Assert.Contains(Status.Fast, m_player.StatusEffects.CurrentStatus);
            AssertNoExceptions();
        }
    }
}

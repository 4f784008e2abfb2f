// The magic items as play joins them: the magic lamp and the magic wand lie in the riddle master's room (Dungeon 2's
// unique room). Used, the lamp lets its Djinn out, whose item wish sends Von Wanst into his head to pick the item he
// then grants; Attack with the wand in hand casts a spell ahead, and the wand stays in the hand.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class MagicItemTests : SceneTest
    {
        /// <summary>Up the tower into the room where the item lies, the player set down at it and taking it.</summary>
        PickupItem TakeFromItsRoom<T>(string itemName) where T : Component
        {
            // Each call loads the tower afresh, then EnterRoomWith<T> enters the room that holds a
            // component of type T, the item's special script.
            LoadMasterScene();
            Room room = EnterRoomWith<T>();
            // First throws if no pickup of that name lies in the room, which fails the test there.
            PickupItem item = room.GetComponentsInChildren<PickupItem>().First(i => i.ItemName == itemName);
            // Set just above the item, he drops onto it so that PickUp reaches it.
            m_player.transform.position = item.transform.position + Vector3.up * 0.1f;
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands at the " + itemName);
            EngineLoop.Run(10);
            Type("PickUp");
            // Comparing with WeaponItem checks that this very pickup, not just some item, is in
            // his hands.
            RunUntil(() => m_player.Stats.WeaponItem == item, 60, "the player takes the " + itemName);
            EngineLoop.Run(30);
            return item;
        }

        [Fact]
        public void TheDjinnOfTheLampGrantsTheItemPickedInVonWanstsHead()
        {
            TakeFromItsRoom<MagicLampSpecialItem>("MagicLamp");
            Type("Use");
            RunUntil(() => Object.FindObjectOfType<Djinn>() != null, 300, "the Djinn comes out where the lamp lands");
            InteractionWindow window = m_player.Components.InteractionWindow;
            Djinn djinn = Object.FindObjectOfType<Djinn>();
            EngineLoop.Run(5);
            // The direction comes from which side of the player the Djinn stands on.
            Type("hold " + (djinn.transform.position.x < m_player.transform.position.x ? "MoveLeft" : "MoveRight") + " 3");   // he turns to the Djinn
            RunUntil(() => window.State == TalkState.TalkPrompt, 1200, "he offers to talk");
            // SecondOption is the answer that moves the window to TalkState.Djinn, as the next
            // wait checks.
            Type("hold SecondOption 3");
            RunUntil(() => window.State == TalkState.Djinn, 900, "he offers his wishes");
            EngineLoop.Run(30);
            Type("hold ThirdOption 3");   // the item wish
            // Both conditions must hold: the head is entered, and control has passed from m_player
            // to another Player, the monkey inside it.
            RunUntil(() => VonWanstHeadManager.Instance.InHead && Player.CurrentPlayer != m_player, 900, "the item wish sends him into his head");
            HeadRoom vault = VonWanstHeadManager.Instance.InstantiatedRoom;
            Assert.Equal(HeadroomType.ItemVault, vault.HeadroomType);

            // The monkey puts the apple on the pedestal.
            Player monkey = Player.CurrentPlayer;
            PickupItem apple = vault.GetComponentsInChildren<PickupItem>().First(i => i.ItemName == "Apple");
            // 0.4 left of the apple and 0.1 up, so the monkey drops down beside it.
            monkey.transform.position = apple.transform.position + new Vector3(-0.4f, 0.1f, 0f);
            EngineLoop.Run(10);
            Type("PickUp");
            RunUntil(() => monkey.Stats.WeaponItem == apple, 60, "the monkey takes the apple");
            // In this test, the apple reaches the pedestal by being thrown from two units left of
            // it.
            monkey.transform.position = vault.GetComponentInChildren<HeadRoomPedestal>().transform.position + new Vector3(-2f, 0.1f, 0f);
            EngineLoop.Run(10);
            Type("Throw");
            RunUntil(() => !VonWanstHeadManager.Instance.InHead && Player.CurrentPlayer == m_player, 900, "back from the head");

            // Up to 1800 frames: the granted apple shows up as an Apple dropped as loot directly
            // under the current room.
            RunUntil(() => Object.FindObjectsOfType<PickupItem>().Any(i => i.ItemName == "Apple" && i.DroppedAsLoot && i.transform.parent == GameManager.Instance.CurrentRoom.transform), 1800, "the Djinn grants the apple");
            RunUntil(() => Object.FindObjectOfType<Djinn>() == null, 900, "he goes back into his lamp");
            // Single also checks that exactly one lamp exists.
            Assert.False(Object.FindObjectsOfType<MagicLampSpecialItem>().Single().Usable);   // the wish is spent
            AssertNoExceptions();
        }

        [Fact]
        public void TheMagicWandCastsASpellAheadAndStaysInTheHand()
        {
            PickupItem wand = TakeFromItsRoom<MagicWandSpecialItem>("MagicWand");
            Type("Attack");
            PickupItem spell = null;
            // The assignment inside the lambda keeps the spell found on the frame the condition
            // turned true.
            RunUntil(() => (spell = Object.FindObjectsOfType<PickupItem>().FirstOrDefault(i => i.IsSpellItem && i.ItemCharacter == m_player)) != null, 600, "he says the spell and casts it");
            Assert.Equal("FireSpell", spell.ItemName);
            // The sign of localScale.x is the way he faces, and the spell's x velocity must have
            // the same sign.
            Assert.Equal(Mathf.Sign(m_player.transform.localScale.x), Mathf.Sign(spell.Rigidbody.velocity.x));   // ahead of him
            EngineLoop.Run(2);
            Vector2 flight = spell.Rigidbody.velocity;
            // Atan2 gives the flight direction in degrees, and DeltaAngle brings the body's
            // rotation into -180..180, so a rotation of 370 compares as 10; precision 0 compares
            // the two rounded to whole degrees.
            Assert.Equal(Mathf.Atan2(flight.y, flight.x) * Mathf.Rad2Deg, Mathf.DeltaAngle(0f, spell.Rigidbody.rotation), 0);   // it flies head first
            // After the cast the wand is still his WeaponItem.
            Assert.Equal(wand, m_player.Stats.WeaponItem);
            AssertNoExceptions();
        }
    }
}

// The rooms inside Von Wanst's head as the village reaches them: the barber's haircut chosen in his item vault (the
// haircut put on the pedestal before the hourglass runs out), the vault left empty-handed when the time runs out, the
// hair chosen through the hut's mirror, the mayor's voucher taken for a haircut.
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public partial class VillageTests
    {
        /// <summary>Into the barber's shop; past his greeting, up to him, and talk: he sends the player into his head.</summary>
        Player IntoTheBarbersHead(Player player, out Barber barber)
        {
            EnterHouse(player, "Barber");
            // The out parameter is also copied into a local because a C# lambda may not capture an
            // out parameter, and the waits below need the barber.
            Barber shopkeeper = barber = Object.FindObjectOfType<Barber>();
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            // The barber greets the player as he walks in; MoveRight is held only until that
            // greeting starts.
            RunUntil(() => shopkeeper.DialogueOptions.Talking, 400, "the barber greets the player coming in");
            input.Release(RewiredConsts.InputActions.MoveRight);
            // The talk is only typed once the greeting's text box has closed and the player has
            // walked up to the barber.
            RunUntil(() => !shopkeeper.AudioComponents.TextBox.gameObject.activeSelf, 900, "the barber's greeting ends");
            WalkUpTo(player);
            Type("hold SecondOption 3");   // talk: picture the new hair
            // Entering the head swaps the controlled character, so Player.CurrentPlayer no longer
            // being the shop's player shows the head room was reached.
            RunUntil(() => VonWanstHeadManager.Instance.InHead && Player.CurrentPlayer != player, 900, "into the head room");
            Player monkey = Player.CurrentPlayer;
            Assert.Equal(LocaDatabase.Characters.Monkey, monkey.CharacterName);
            Assert.Equal(HeadroomType.BarberShop, VonWanstHeadManager.Instance.InstantiatedRoom.HeadroomType);
            return monkey;
        }

        /// <summary>In the head room, the monkey takes the item and throws it onto the pedestal.</summary>
        void PutOnThePedestal(Player monkey, string itemName)
        {
            HeadRoom head = VonWanstHeadManager.Instance.InstantiatedRoom;
            // If no item has that name, Array.Find returns null and the next line throws.
            PickupItem item = System.Array.Find(head.GetComponentsInChildren<PickupItem>(), i => i.ItemName == itemName);
            // The monkey is placed 0.4 left of and 0.1 above the item, then given 10 frames to
            // settle before PickUp.
            monkey.transform.position = item.transform.position + new Vector3(-0.4f, 0.1f, 0f);
            EngineLoop.Run(10);
            Type("PickUp");
            RunUntil(() => monkey.Stats.WeaponItem == item, 60, "the monkey takes the " + itemName);
            Transform pedestal = head.GetComponentInChildren<HeadRoomPedestal>().transform;
            // He then stands 2 units left of the pedestal for the throw. The method returns
            // without waiting for the landing; callers wait for the return from the head.
            monkey.transform.position = pedestal.position + new Vector3(-2f, 0.1f, 0f);
            EngineLoop.Run(10);
            Type("Throw");
        }

        [Fact]
        public void TheHaircutChosenInTheHeadThroughTheHutsMirrorIsTheOneHeWears()
        {
            // HouseLevel 1 starts the player in the hut, where the mirror is.
            Player player = EnterVillage(data => data.HouseLevel = 1);
            Assert.Equal("SpawnHutRoom", GameManager.Instance.CurrentRoom.name);
            WalkUpTo(player);
            Type("hold SecondOption 3");   // talk to the mirror
            RunUntil(() => VonWanstHeadManager.Instance.InHead && Player.CurrentPlayer != player, 900, "into the head room");
            Assert.Equal(HeadroomType.HairMirror, VonWanstHeadManager.Instance.InstantiatedRoom.HeadroomType);
            // Only the unlocked haircuts (0-2 on a new profile) are there to choose.
            Assert.False(System.Array.Find(VonWanstHeadManager.Instance.InstantiatedRoom.GetComponentsInChildren<PickupItem>(true), i => i.ItemName == "Haircut4").gameObject.activeSelf);

            PutOnThePedestal(Player.CurrentPlayer, "Haircut1");
            RunUntil(() => !VonWanstHeadManager.Instance.InHead && Player.CurrentPlayer == player, 600, "the haircut chosen, back in the hut");
            // The hair's SpriteResolver is read from the animator's private m_hairSpriteResolver
            // field; its label is the haircut's number as text.
            var hair = (UnityEngine.U2D.Animation.SpriteResolver)Kit.Get(player.Components.Animator, "m_hairSpriteResolver");
            Assert.Equal("1", hair.GetLabel());
            Assert.Equal(1, player.Stats.PreferredHairStyle);
            AssertNoExceptions();
        }

        [Fact]
        public void TheHaircutPutOnThePedestalInTheBarbersHeadIsCutForItsPrice()
        {
            // The sack starts with 20 gold. The player wears it so that the barber's price is
            // taken from it.
            GoldSack sack = TakeFromTheHut(out Player player, new ItemData { Name = "GoldSack01", Value = 20 }, data => { }).GetComponent<GoldSack>();
            Type("Use");   // the sack onto the back
            RunUntil(() => player.Stats.CurrentGoldSack == sack, 60, "the player wears the sack");
            Player monkey = IntoTheBarbersHead(player, out Barber barber);

            PutOnThePedestal(monkey, "Haircut4");
            RunUntil(() => !VonWanstHeadManager.Instance.InHead && Player.CurrentPlayer == player, 600, "the haircut chosen, back in the shop");
            // The haircut counts as unlocked in the saved game data as soon as it is chosen,
            // before any payment.
            Assert.Contains(4, FileReadWrite.ReadBinaryFile<GameData>(FilePaths.GameData).UnlockedHaircuts);

            // He names the price; yes: the coins into his bowl, the player onto the chair, the cut.
            InteractionWindow window = player.Components.InteractionWindow;
            RunUntil(() => window.State == TalkState.YesNo && window.IsVisible, 1200, "the barber asks to cut");
            Type("hold ThirdOption 3");
            // The price is read from the sack: 20 gold before and 15 after means the cut cost 5.
            RunUntil(() => !barber.DialogueOptions.Talking && player.Stats.AllowMovement && sack.CurrentGold == 15, 1800, "paid, cut and sent off");
            var hair = (UnityEngine.U2D.Animation.SpriteResolver)Kit.Get(player.Components.Animator, "m_hairSpriteResolver");
            Assert.Equal("4", hair.GetLabel());
            AssertNoExceptions();
        }

        [Fact]
        public void TheMayorsVoucherPaysTheBarberForAHaircutWithoutGold()
        {
            PickupItem voucher = TakeFromTheHut(out Player player, new ItemData { Name = "Coupon" }, data => { });
            // With no gold, the voucher is the only way he can pay.
            Assert.Equal(0, player.Stats.CurrentGoldCount());
            Player monkey = IntoTheBarbersHead(player, out Barber barber);
            PutOnThePedestal(monkey, "Haircut4");
            RunUntil(() => !VonWanstHeadManager.Instance.InHead && Player.CurrentPlayer == player, 600, "the haircut chosen, back in the shop");

            // Yes to his price: the voucher flies into his bowl instead of coins, and he cuts.
            InteractionWindow window = player.Components.InteractionWindow;
            RunUntil(() => window.State == TalkState.YesNo && window.IsVisible, 1200, "the barber asks to cut");
            Type("hold ThirdOption 3");
            // Unity's == reports a destroyed object as null, so the voucher being null shows it
            // was used up.
            RunUntil(() => !barber.DialogueOptions.Talking && player.Stats.AllowMovement && voucher == null, 1800, "paid with the voucher, cut and sent off");
            var hair = (UnityEngine.U2D.Animation.SpriteResolver)Kit.Get(player.Components.Animator, "m_hairSpriteResolver");
            Assert.Equal("4", hair.GetLabel());
            AssertNoExceptions();
        }

        [Fact]
        public void WhenTheHourglassRunsOutInTheVaultThePlayerComesBackWithNothing()
        {
            Player player = EnterVillage();
            Player monkey = IntoTheBarbersHead(player, out Barber barber);
            Assert.True(VonWanstHeadManager.Instance.InstantiatedRoom.GetComponentInChildren<HeadroomHourglass>() != null);
            // The bound is 30 * 60 + 300 = 2100 frames. Nothing is put on the pedestal, so only
            // the hourglass can end the visit.
            RunUntil(() => !VonWanstHeadManager.Instance.InHead && Player.CurrentPlayer == player, 30 * 60 + 300, "the time runs out");
            // The monkey is switched off when the player comes back.
            Assert.False(monkey.gameObject.activeSelf);
            TMPro.TMP_Text line = barber.AudioComponents.TextBox;
            RunUntil(() => line.gameObject.activeSelf, 120, "the barber answers");
            Assert.Equal("Come back when you know what you want.", line.text);   // no haircut: his line for a customer who didn't choose
            // Haircut4 was never chosen, so it stays locked in the saved game data.
            Assert.DoesNotContain(4, FileReadWrite.ReadBinaryFile<GameData>(FilePaths.GameData).UnlockedHaircuts);
            AssertNoExceptions();
        }
    }
}

// The items as play joins them: in MasterScene the player stands in the start room, an item from GameManager's
// ItemLibrary lies at his feet, and the typed commands (PickUp, Throw, Swap, Use, Down + PickUp) run the game's
// commands (PickUpCommand, ThrowCommand, SwapHandCommand, EquipCommand, DropCommand), whose animations
// send the events at which CharacterAction picks up, drops, swaps, eats and drinks.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Play;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class ItemTests : SceneTest
    {
        /// <summary>
        /// xUnit makes a new instance for each fact, so every fact starts from a fresh MasterScene,
        /// waiting until the player lands.
        /// </summary>
        public ItemTests()
        {
            LoadMasterScene("the player lands");
        }

        /// <summary>The library's item laid down in the current room, dx in front of the player, and let settle.</summary>
        PickupItem Lay(string name, float dx = 0.3f)
        {
            // The item prefab is looked up by name in the ItemLibrary. NotNull stops the fact
            // early if that name is not in the library.
            PickupItem prefab = GameManager.Instance.ItemLibrary.GetItem(name);
            Assert.NotNull(prefab);
            // The offset follows the facing. For example, a localScale.x of -1 with dx 0.3 puts
            // the item 0.3 to the player's left, and 0.1 up so it drops onto the floor.
            Vector3 at = m_player.transform.position + new Vector3(dx * Mathf.Sign(m_player.transform.localScale.x), 0.1f, 0f);
            // The item is parented to the current room, which later asserts compare with after a
            // drop or throw.
            PickupItem item = Object.Instantiate(prefab, at, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
            // The item gets ten steps to settle before it is used.
            EngineLoop.Run(10);
            return item;
        }

        /// <summary>Runs the typed line as play's loop does (Commands.Run: the held action let go before its last frame).</summary>
        static new void Type(string command) => Commands.Run(command);

        /// <summary>Types PickUp next to the item until the player holds it.</summary>
        PickupItem PickUp(string name)
        {
            PickupItem item = Lay(name);
            Type("PickUp");
            // Holding is checked against the item's ItemWeapon, not the PickupItem itself.
            RunUntil(() => m_player.Stats.CurrentWeapon == item.ItemWeapon, 60, "the player holds " + name);
            // Twenty more steps let the pickup finish before the next typed command.
            EngineLoop.Run(20);
            return item;
        }

        /// <summary>
        /// Both checks are needed: the weapon type must not be None, and the weapon must be this
        /// item's, so empty hands with an old reference do not count.
        /// </summary>
        bool Holds(PickupItem item) => m_player.Stats.CurrentWeaponType != WeaponType.None && m_player.Stats.CurrentWeapon == item.ItemWeapon;

        [Fact]
        public void PickUpPutsTheItemNearbyInTheHand()
        {
            PickupItem stick = PickUp("Stick");
            Assert.Equal(WeaponType.Weapon, m_player.Stats.CurrentWeaponType);
            // A held item is parented to the player's WeaponAttachment.
            Assert.Same(m_player.Components.WeaponAttachment, stick.transform.parent);
            AssertNoExceptions();
        }

        [Fact]
        public void DownAndPickUpDropsTheHeldItemIntoTheRoom()
        {
            PickupItem stick = PickUp("Stick");
            Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
            // Down is held only while PickUp is typed. That combination drops the item instead of
            // picking one up.
            input.Hold(RewiredConsts.InputActions.Down);
            Type("PickUp");
            input.Release(RewiredConsts.InputActions.Down);
            RunUntil(() => m_player.Stats.CurrentWeaponType == WeaponType.None, 60, "the player lets go of the stick");
            EngineLoop.Run(60);
            // After 60 steps the stick is back under the current room and can be picked up again.
            Assert.Same(GameManager.Instance.CurrentRoom.transform, stick.transform.parent);
            Assert.True(stick.EnablePickup);
            AssertNoExceptions();
        }

        [Fact]
        public void ThrowSendsTheHeldItemFlyingForwardToLandWithItsMaterialsSound()
        {
            PickupItem stick = PickUp("Stick");
            // The start x and the facing sign (+1 or -1) are taken before the throw.
            float start = stick.transform.position.x, forward = Mathf.Sign(m_player.transform.localScale.x);
            Type("Throw");
            RunUntil(() => m_player.Stats.CurrentWeaponType == WeaponType.None, 60, "the player throws the stick");
            EngineLoop.Run(30);
            // The distance is multiplied by the facing sign, so only forward travel counts. For
            // example, facing -1 and moving from 5 to 2.5 gives -2.5 * -1 = 2.5, which is more
            // than 1.
            Assert.True((stick.transform.position.x - start) * forward > 1f, "the stick flew " + (stick.transform.position.x - start));
            Assert.Same(GameManager.Instance.CurrentRoom.transform, stick.transform.parent);
            // It lands on the floor with its material's drop sound, a clip the shipped SoundMaterialCombinations names.
            RunUntil(() => stick.AudioSource.OneShots.Count > 0, 60, "the stick lands with a sound");
            Assert.Equal(SoundMaterials.WOOD_SOLID_SMALL, stick.SoundMaterial);
            // The first one-shot played by the stick's AudioSource must be a drop clip of its
            // material.
            Assert.StartsWith("wood-solid-small_drop_", stick.AudioSource.OneShots[0].name);
            AssertNoExceptions();
        }

        [Fact]
        public void ASecondItemGoesToTheFrontHandAndSwapChangesHands()
        {
            PickupItem stick = PickUp("Stick");
            PickupItem bone = PickUp("Bone");
            // Picking up the bone puts it in front and moves the stick to the second hand.
            Assert.Same(stick, m_player.Stats.ItemInSecondHand);

            Type("Swap");
            // One Swap brings the stick back in front, and the bone goes to the second hand.
            RunUntil(() => Holds(stick), 60, "the stick back in front");
            EngineLoop.Run(20);
            Assert.Same(bone, m_player.Stats.ItemInSecondHand);
            AssertNoExceptions();
        }

        [Fact]
        public void TheTwoHandedAnvilStaysInFrontWhenThePlayerSwaps()
        {
            PickupItem anvil = PickUp("Anvil");
            // The anvil is two-handed, so Swap changes nothing, and the second hand stays empty.
            Assert.True(anvil.TwoHanded);
            Type("Swap");
            EngineLoop.Run(30);
            Assert.True(Holds(anvil));
            Assert.Null(m_player.Stats.ItemInSecondHand);
            AssertNoExceptions();
        }

        [Fact]
        public void CarryingTheAnvilTheArmsPlayItsClipUntilItIsThrown()
        {
            Animator animator = m_player.Components.Animator.AnimatorComponent;
            PickupItem anvil = PickUp("Anvil");
            // Animator layer 2 carries the arms. While the anvil is held it plays the idle clip
            // from the anvil's AnimationSheet.
            Assert.Same(anvil.AnimationSheet.IdleClip, animator.GetCurrentAnimatorClipInfo(2)[0].clip);
            Type("Throw");
            RunUntil(() => m_player.Stats.CurrentWeaponType == WeaponType.None, 60, "the player throws the anvil");
            EngineLoop.Run(30);
            // After the throw, the arms return to the plain idle clip.
            Assert.Equal("vW_idle arms", animator.GetCurrentAnimatorClipInfo(2)[0].clip.name);
            AssertNoExceptions();
        }

        [Fact]
        public void WithAPotionInAHandTheArmsSwapAndPutCoinsAwayWithThePotionArm()
        {
            Animator animator = m_player.Components.Animator.AnimatorComponent;
            // The sack is worn first, so the coin used later in this fact has a sack to go into.
            GoldSack sack = Lay("GoldSack01").GetComponent<GoldSack>();
            Type("Use");
            RunUntil(() => m_player.Stats.CurrentGoldSack == sack, 60, "the player wears the sack");
            EngineLoop.Run(30);
            PickupItem stick = PickUp("Stick");
            PickupItem potion = PickUp("FastPotion");
            // Arms reads the name of the clip now playing on the arm layer, 2.
            string Arms() => animator.GetCurrentAnimatorClipInfo(2)[0].clip.name;

            Type("Swap");
            RunUntil(() => animator.GetCurrentAnimatorStateInfo(2).IsName("Swap"), 30, "the arms swap");
            // The potion was picked up last, so it is in front when the first Swap is typed, and
            // the potion-arm variant of the swap clip plays.
            Assert.Equal("Swap potion arm", Arms());
            RunUntil(() => Holds(stick), 60, "the stick in front");
            EngineLoop.Run(20);
            Type("Swap");
            RunUntil(() => animator.GetCurrentAnimatorStateInfo(2).IsName("Swap"), 30, "the arms swap back");
            // With the potion now in the second hand, the swap back plays the "back hand" variant.
            Assert.Equal("Swap potion arm back hand", Arms());
            RunUntil(() => Holds(potion), 60, "the potion in front");
            EngineLoop.Run(20);

            int gold = sack.CurrentGold;
            Lay("GoldCoin");
            Type("Use");
            RunUntil(() => animator.GetCurrentAnimatorStateInfo(2).IsName("useCoin"), 30, "the arms take the coin");
            // Taking the coin while the potion is in front plays the potion-arm coin clip. The
            // potion stays in hand after the coin goes into the sack.
            Assert.Equal("useCoin potion arm", Arms());
            RunUntil(() => sack.CurrentGold == gold + 1, 60, "the coin goes into the sack");
            Assert.True(Holds(potion));
            AssertNoExceptions();
        }

        [Fact]
        public void UseNextToArmourPutsItOn()
        {
            PickupItem armour = Lay("PeasantArmor");
            Type("Use");
            RunUntil(() => m_player.Stats.CurrentArmorInstance == armour.GetComponent<Armor>(), 60, "the player wears the armour");
            Assert.True(m_player.Stats.HasArmor);
            // Putting the armour on leaves the hands empty.
            Assert.Equal(WeaponType.None, m_player.Stats.CurrentWeaponType);
            AssertNoExceptions();
        }

        [Fact]
        public void HeldPickUpTakesOffTheHelmetDownWithItTheArmourAndUsePutsThemOnAgain()
        {
            Lay("PeasantArmor");
            Type("Use");
            RunUntil(() => m_player.Stats.HasArmor, 60, "the player wears the armour");
            Lay("PeasantCap");
            Type("Use");
            RunUntil(() => m_player.Stats.HasHelmet, 60, "the player wears the cap");
            EngineLoop.Run(20);

            // Holding PickUp for 90 steps takes the cap off first. The same hold with Down held
            // takes the armour off.
            Type("hold PickUp 90");
            RunUntil(() => !m_player.Stats.HasHelmet, 60, "the cap comes off");
            Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.Down);
            Type("hold PickUp 90");
            input.Release(RewiredConsts.InputActions.Down);
            RunUntil(() => !m_player.Stats.HasArmor, 60, "the armour comes off");
            // Sixty steps let the removed pieces land before Use is typed again.
            EngineLoop.Run(60);

            Type("Use");
            // Either piece being worn again counts.
            RunUntil(() => m_player.Stats.HasArmor || m_player.Stats.HasHelmet, 60, "the player puts one on again");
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
            // The coin becomes equal to null once Unity destroys it, which is how it is known to
            // have gone into the sack and not to be lying in the room.
            Assert.True(coin == null);
            AssertNoExceptions();
        }

        [Fact]
        public void ACoinDroppedOntoASackLyingOnTheFloorGoesIn()
        {
            PickupItem coin = PickUp("GoldCoin");
            GoldSack sack = Lay("GoldSack01", 2f).GetComponent<GoldSack>();   // where the thrown coin comes down
            int gold = sack.CurrentGold;
            Type("Throw");
            // Nothing is typed after the throw, so the gold can only rise by the coin landing on
            // the sack 2 ahead.
            RunUntil(() => sack.CurrentGold == gold + 1, 60, "the coin falls into the sack");
            EngineLoop.Run(5);
            Assert.True(coin == null);
            AssertNoExceptions();
        }

        [Fact]
        public void EatingHardFoodCostsATooth()
        {
            PickUp("HardBread");
            int teeth = m_player.Stats.TeethCount;
            Type("Use");
            // Exactly one tooth is lost, within a limit of 120 steps.
            RunUntil(() => m_player.Stats.TeethCount == teeth - 1, 120, "biting the hard bread costs a tooth");
            AssertNoExceptions();
        }

        [Fact]
        public void UsingFoodInHandEatsItAndGivesItsStatus()
        {
            PickupItem apple = PickUp("Apple");
            Type("Use");
            // The apple is destroyed once eaten. Afterwards Fast is among his statuses, and his
            // hands are empty.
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
            // Thirty steps after drinking, Fast must be among his statuses.
            Assert.Contains(Status.Fast, m_player.StatusEffects.CurrentStatus);
            AssertNoExceptions();
        }

        [Fact]
        public void DrinkingTheGooPotionInTheTowerSpitsASmallBlobOutOfTheMouth()
        {
            PickUp("GooPotion");
            Type("Use");
            // The blob is a Character whose name starts with Blob2, and it must be parented
            // directly to the current room.
            RunUntil(() => Object.FindObjectsOfType<Character>().Any(c => c.name.StartsWith("Blob2") && c.transform.parent == GameManager.Instance.CurrentRoom.transform), 120, "a small blob comes out of his mouth into the room");
            AssertNoExceptions();
        }

        [Fact]
        public void AThrownGooPotionBreaksAndItsGooBecomesAStickyPatchOnTheFloor()
        {
            PickUp("GooPotion");
            Type("Throw");
            // Only GooOnFloor whose parent's name starts with GooPatch counts. The limit of 600
            // steps leaves time for the flight and the break.
            RunUntil(() => GameManager.Instance.CurrentRoom.GetComponentsInChildren<GooOnFloor>().Any(g => g.transform.parent.name.StartsWith("GooPatch")), 600, "its goo lies on the floor as a sticky patch");
            AssertNoExceptions();
        }

        [Fact]
        public void AShieldInHandTakesTheHitsFromTheFrontUntilItBreaks()
        {
            PickupItem shield = PickUp("Shield");
            ShieldSpecialItem special = shield.GetComponentInChildren<ShieldSpecialItem>();
            // The teeth and the shield's Value are both read before the monster appears.
            int teeth = m_player.Stats.TeethCount, value = special.Value;
            Monster(-2.5f);   // behind the player, looking at him
            Type("MoveLeft");   // the player turns to face it
            RunUntil(() => special.Value < value, 600, "the monster's hit lands on the shield");
            // The teeth are unchanged, which shows that the hit went to the shield and not to him.
            Assert.Equal(teeth, m_player.Stats.TeethCount);
            // The fact ends when the shield is no longer his CurrentShield.
            RunUntil(() => m_player.Stats.CurrentShield == null, 600, "the shield breaks after its last hit");
            AssertNoExceptions();
        }

        [Fact]
        public void UsingAToothInHandPutsItIntoWanstsMouth()
        {
            int teeth = m_player.Stats.TeethCount;
            PickupItem tooth = PickUp("Tooth");
            Type("Use");
            // The tooth is destroyed once it goes into the mouth, within 120 steps.
            RunUntil(() => tooth == null, 120, "the tooth goes into the mouth");
            Assert.Equal(teeth, m_player.Stats.TeethCount);   // the mouth was full: one of its teeth fell out
            Assert.Equal(WeaponType.None, m_player.Stats.CurrentWeaponType);
            AssertNoExceptions();
        }

        /// <summary>A potion thrown at a monster bounces off it and breaks on the floor: its status reaches every character
        /// within its radius (the monster, and the player beside it), not one further off.</summary>
        [Fact]
        public void AThrownPotionBreaksOnTheFloorAndItsStatusReachesEveryCharacterAround()
        {
            PickupItem potion = PickUp("FastPotion");
            Type("Jump");   // past the drink hint, which holds the game
            EngineLoop.Run(60);
            float forward = Mathf.Sign(m_player.transform.localScale.x);
            // For example, with forward +1, the near monster stands at +2.5 in the throw's path,
            // and the far one stands at -8 behind the player.
            Enemy near = Monster(2.5f * forward), far = Monster(-8f * forward);
            Type("Throw");
            RunUntil(() => potion == null, 120, "the potion breaks and is gone");
            // The near monster and the player must both have Fast. The far monster must not have
            // it, which bounds the potion's radius.
            Assert.Contains(Status.Fast, near.StatusEffects.CurrentStatus);
            Assert.Contains(Status.Fast, m_player.StatusEffects.CurrentStatus);
            Assert.DoesNotContain(Status.Fast, far.StatusEffects.CurrentStatus);
            AssertNoExceptions();
        }
    }
}

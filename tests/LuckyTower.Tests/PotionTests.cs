// The potions' puzzles in Dungeon 3's hidden room (Prefabs.Cauldron): the cauldron, where the ingredients of a recipe,
// thrown in, brew its potion under the drain once the lever pumps; and the potential monster, which a transformation
// potion breaking beside it turns into a monster; and the recipe on the wall, which Von Wanst reads out.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Potions;
using LuckyTower.RoomGeneration;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// The constructor loads MasterScene and lands the player before each test, so every test
    /// starts in the start hub with m_player set.
    /// </summary>
    public class PotionTests : SceneTest
    {
        public PotionTests()
        {
            LoadMasterScene("the player lands");
        }

        /// <summary>The player stands at x on the floor at y, facing right (MoveRight) or left (MoveLeft).</summary>
        void StandAt(float x, float y, string facing = "MoveRight")
        {
            // The player is put 0.1 above the floor height y. The move typed after landing turns
            // him the given way, and 10 frames let the step end.
            m_player.transform.position = new Vector3(x, y + 0.1f, 0f);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands at " + x);
            Type(facing);
            EngineLoop.Run(10);
        }

        /// <summary>
        /// Each ingredient taken up and thrown into the room's cauldron, then the lever struck: the pump drains the brew into
        /// the empty bottle under the drain; the potion that takes the bottle's place.
        /// </summary>
        PickupItem Brew(Room room, params PickupItem[] ingredients)
        {
            // The cauldron's transform gives both the floor height for every StandAt and the x
            // that the throwing distance is measured from.
            Transform pot = room.GetComponentInChildren<PuzzleCauldron>().transform;
            foreach (PickupItem item in ingredients)
            {
                // He stands 0.3 left of each ingredient at the cauldron's height, which assumes
                // the ingredients lie on the cauldron's floor.
                StandAt(item.transform.position.x - 0.3f, pot.position.y);
                Type("PickUp");
                // Possession is tested by comparing CurrentWeapon with the item's ItemWeapon, not
                // by comparing with the PickupItem itself.
                RunUntil(() => m_player.Stats.CurrentWeapon == item.ItemWeapon, 60, "the player takes the " + item.ItemName);
                // StandAt's default facing is MoveRight, so the throw from 5.5 left of the
                // cauldron goes toward it.
                StandAt(pot.position.x - 5.5f, pot.position.y);   // far enough that it comes down into the cauldron
                Type("Throw");
                // An ingredient counts as in the cauldron once its GameObject is inactive.
                RunUntil(() => !item.gameObject.activeSelf, 120, "the " + item.ItemName + " goes into the cauldron");
            }
            // The bottle is looked up before the lever is struck, because after the pump only this
            // reference can show that it is gone.
            PickupItem bottle = room.GetComponentsInChildren<PickupItem>().First(i => i.ItemName == "EmptyBottle");
            // He stands 0.8 left of the lever, facing right, so Attack strikes it.
            StandAt(room.GetComponentInChildren<CauldronPullLever>().transform.position.x - 0.8f, pot.position.y);
            Type("Attack");
            // Unity's overloaded == makes a destroyed PickupItem compare equal to null, which is
            // how the bottle's replacement by the potion is detected.
            RunUntil(() => bottle == null, 120, "the pump drains the brew into the bottle");
            // The returned potion is the PickupItem on the room's first PuzzlePotion.
            return room.GetComponentInChildren<PuzzlePotion>().GetComponent<PickupItem>();
        }

        /// <summary>
        /// The hidden room's cauldron: the mushroom and the pumpkin of its ingredient slots, each taken up and thrown into the cauldron,
        /// are the transformation potion's recipe; the lever's pump drains the brew into the empty bottle under the drain,
        /// which fills with the transformation potion, and TrackBrew keeps its name.
        /// </summary>
        [Fact]
        public void TheRecipesIngredientsThrownIntoTheCauldronBrewItsPotionUnderTheDrain()
        {
            Room room = EnterRoomWith<PuzzleCauldron>();
            // Each name resolves to the room's first PickupItem with that ItemName, so First
            // throws if the room lacks one of them.
            PickupItem potion = Brew(room, new[] { "Mushroom", "Pumpkin" }.Select(name => room.GetComponentsInChildren<PickupItem>().First(i => i.ItemName == name)).ToArray());
            Assert.Equal("TransformationPotion", potion.ItemName);
            // EnablePickup turning true marks the potion as full.
            RunUntil(() => potion.EnablePickup, 120, "the potion is full");
            // The brewed name must appear in the BrewedPotionNames of what AchievementData.Load
            // returns, not only in the live game.
            Assert.Contains("TransformationPotion", AchievementData.Load().BrewedPotionNames);
            AssertNoExceptions();
        }

        /// <summary>
        /// The cauldron's wild potion: the mushroom and a stick (no recipe's pair) thrown in, the pump fills the bottle with it;
        /// taken up and drunk, it paints Von Wanst in its weird colours (StatusWeird).
        /// </summary>
        [Fact]
        public void TwoThingsOfNoRecipeBrewTheWildPotionWhichDrunkPaintsThePlayer()
        {
            Room room = EnterRoomWith<PuzzleCauldron>();
            PickupItem mushroom = room.GetComponentsInChildren<PickupItem>().First(i => i.ItemName == "Mushroom");
            // He is placed next to the mushroom first, so the stick made below appears beside it.
            StandAt(mushroom.transform.position.x - 0.3f, room.GetComponentInChildren<PuzzleCauldron>().transform.position.y);
            // The room has no stick of its own, so one is made from the item library at the
            // player's position. It is parented to the room so that lookups under the room find
            // it.
            PickupItem stick = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem("Stick"), m_player.transform.position, Quaternion.identity, room.transform);
            PickupItem potion = Brew(room, mushroom, stick);
            Assert.Equal("WeirdPotion", potion.ItemName);
            RunUntil(() => potion.EnablePickup, 120, "the potion is full");
            // He stands 0.3 left of the filled potion, at the potion's own height.
            StandAt(potion.transform.position.x - 0.3f, potion.transform.position.y);
            Type("PickUp");
            RunUntil(() => m_player.Stats.CurrentWeapon == potion.ItemWeapon, 60, "the player holds the wild potion");
            Type("Jump");   // past the drink hint, which holds the game
            EngineLoop.Run(60);
            Type("Use");
            // Drinking is confirmed by Weird appearing in the player's current status effects.
            RunUntil(() => m_player.StatusEffects.CurrentStatus.Contains(Status.Weird), 120, "he drinks it and turns weird");
            AssertNoExceptions();
        }

        /// <summary>The hidden room's potential monster: a transformation potion thrown at it bounces off and breaks at its
        /// feet, and the monster comes out where it stood.</summary>
        [Fact]
        public void ATransformationPotionBreakingBesideAPotentialMonsterTurnsItIntoAMonster()
        {
            Room room = EnterRoomWith<PuzzleCauldron>();   // the hidden room (the gambler's room holds one too, for him)
            // The first PotentialMonster in the room is used. Its position is copied below,
            // because the object itself is gone once it turns.
            PotentialMonster lump = room.GetComponentInChildren<PotentialMonster>();
            Vector3 at = lump.transform.position;
            // He stands 2.5 to its right, facing left, so the throw goes toward it.
            StandAt(at.x + 2.5f, at.y, "MoveLeft");
            // The potion is made 0.3 to his left, at his feet, so PickUp takes it without any
            // walking.
            PickupItem potion = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem("TransformationPotion"), m_player.transform.position + new Vector3(-0.3f, 0f, 0f), Quaternion.identity, room.transform);
            EngineLoop.Run(10);
            Type("PickUp");
            RunUntil(() => m_player.Stats.CurrentWeapon == potion.ItemWeapon, 60, "the player holds the transformation potion");
            Type("Jump");   // past the drink hint, which holds the game
            EngineLoop.Run(60);
            // MoveLeft, typed after the hint is dismissed, turns him back toward the lump before
            // he throws.
            Type("MoveLeft");
            Type("Throw");
            RunUntil(() => lump == null, 120, "the potential monster turns");
            // Any Enemy within 1 of where the lump stood counts as the monster that came out.
            Assert.Contains(room.GetComponentsInChildren<Enemy>(), e => Vector3.Distance(e.transform.position, at) < 1f);
            AssertNoExceptions();
        }

        /// <summary>The recipe on the hidden room's wall: walked up to and talked to, Von Wanst reads out the cauldron's recipe.</summary>
        [Fact]
        public void TheRecipeOnTheHiddenRoomsWallIsReadOutWhenTalkedTo()
        {
            Room room = EnterRoomWith<RecipeTalk>();
            Transform recipe = room.GetComponentInChildren<RecipeTalk>().transform;
            InteractionWindow window = m_player.Components.InteractionWindow;
            // He stands 1.5 left of the recipe at its height. The 20 frames of MoveRight that
            // follow walk him up to it.
            StandAt(recipe.position.x - 1.5f, recipe.position.y);
            Type("hold MoveRight 20");
            // A visible window with a SecondAction set means that the talk option is offered.
            RunUntil(() => window.IsVisible && window.SecondAction != null, 300, "the talk prompt opens");
            Type("hold SecondOption 3");
            TMPro.TMP_Text line = m_player.Components.AudioComponents.TextBox;
            RunUntil(() => line.gameObject.activeSelf, 300, "Von Wanst reads it out");
            // The exact text is compared, so any change to that line breaks this test.
            Assert.Equal("A recipe: one mushroom, one pumpkin, stir well. Turns anyone into a monster.", line.text);
            AssertNoExceptions();
        }
    }
}

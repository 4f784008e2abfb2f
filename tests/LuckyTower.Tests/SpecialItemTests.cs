// The special items as play joins them: the trap items that the generator lays in Dungeon 2's rooms (stepped on they
// snap, squeak or slide), and Evelius's gift at her first meeting in Dungeon 2's second hub, drawn from her settings'
// useful and silly items.
using System.Linq;
using LuckyTower.Evelius;
using LuckyTower.Items;
using LuckyTower.LevelLayers;
using LuckyTower.RoomGeneration;
using LuckyTower.Play;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Two play scenarios check that special items appear and respond. In the first, the player
    /// walks toward Evelius until a PickupItem shows up under her, and its name must be in a fixed
    /// set. In the second, the first hub exit door whose room holds a trap item is entered, and the
    /// player stands 2 units from the trap item nearest the room's first element, then walks on
    /// until its animator flag is set. Both hold one Rewired action until the awaited condition,
    /// then release it. IsTrapItem is the filter shared by the door choice and the trap choice.
    /// </summary>
    public class SpecialItemTests : SceneTest
    {
        [Fact]
        public void AtTheFirstMeetingEveliusHandsThePlayerOneOfHerItems()
        {
            LoadMasterScene();
            WalkIntoDungeonTwosSecondHub();
            LetThePlayerLand(120);
            EveliusController evelius = GameManager.Instance.CurrentRoom.GetComponentInChildren<EveliusController>();
            var input = Rewired.ReInput.players.GetPlayer(0);
            // The direction is chosen by comparing x positions: with Evelius at x 2 and the player
            // at x 5, the player holds MoveLeft.
            int action = evelius.transform.position.x < m_player.transform.position.x ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            input.Hold(action);
            // Inactive children count (true), so the item is found as soon as it exists under her,
            // even before it is shown.
            RunUntil(() => evelius.GetComponentInChildren<PickupItem>(true) != null, 600, "Evelius holds out an item");
            input.Release(action);
            // This is the same lookup as the wait condition just met, so it finds the item.
            PickupItem gift = evelius.GetComponentInChildren<PickupItem>(true);
            Assert.Contains(gift.ItemName, new[] { "Shield", "Tooth", "ExplosivePlant", "HonkHorn", "MouseTrap", "Rake", "BananaPeel" });
            AssertNoExceptions();
        }

        /// <summary>
        /// Dungeon 2's trap items lie on the elements of its rooms; the player walks from the door of the hub's first
        /// room that holds one onto the nearest, which goes off (snaps, squeaks, slides).
        /// </summary>
        [Fact]
        public void ATrapItemLaidInDungeonTwoGoesOffWhenThePlayerWalksOntoIt()
        {
            LoadMasterScene();
            ClimbIntoTheNextSegment();
            // Inactive items count here, so a room is chosen by everything it holds; First throws
            // if no exit door leads to such a room.
            Door door = GameManager.Instance.SegmentStartHub.ExitDoors.First(d => d.TargetRoom.GetComponentsInChildren<SpecialItem>(true).Any(IsTrapItem));
            Room room = EnterRoomBehind(door);
            float entrance = room.LevelElements[0].transform.position.x;
            // Only active items are searched here, and the nearest to the entrance x wins: with
            // the entrance at 0 and items at -3 and 5, the one at -3 is chosen.
            SpecialItem trapItem = room.GetComponentsInChildren<SpecialItem>().Where(IsTrapItem).OrderBy(t => Mathf.Abs(t.transform.position.x - entrance)).First();
            // StandBefore leaves the player 2 units short of the item and returns the direction
            // name to walk in.
            string move = StandBefore(room, trapItem.transform.position.x, 2f);
            Animator animator = trapItem.GetComponentInParent<Animator>();
            // The honk item's animator uses its own bool, "squeek"; every other trap item uses
            // "trigger".
            string goesOff = trapItem is TrapItemHonk ? "squeek" : "trigger";
            var input = Rewired.ReInput.players.GetPlayer(0);
            int action = move == "MoveLeft" ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            input.Hold(action);
            RunUntil(() => animator.GetBool(goesOff), 240, trapItem.GetType().Name + " goes off");
            input.Release(action);
            AssertNoExceptions();
        }

        static bool IsTrapItem(SpecialItem s) => s is TrapItemMouseTrap || s is TrapItemRake || s is TrapItemHonk || s is TrapItemBananaPeel || s is TrapItemExplosivePlant;
    }

}


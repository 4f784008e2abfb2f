// The special items that lie in Dungeon 3's and 4's rooms (Prefabs.Hive): the hive, taken and put on, stings its wearer
// with its bees; the sticky item, thrown at a monster, sticks to its head. Dungeon 4's powder keg (Prefabs.PowderKeg):
// its fuse put out, the keg taken and used is worn as armour. The hammer guy (Prefabs.HammerGuy), run past the hidden
// hero, ends and leaves his hammer, which the hero takes.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class HiveStickyKegTests : SceneTest
    {
        /// <summary>
        /// xUnit makes a new instance for each fact, so every fact starts from a freshly loaded
        /// master scene in Dungeon 2's second hub.
        /// </summary>
        public HiveStickyKegTests()
        {
            LoadMasterScene();
            WalkIntoDungeonTwosSecondHub();
        }

        /// <summary>Into the first room up the tower where a T (one that passes which, if given) lies, the player beside the nearest to the entrance, holding it.</summary>
        T TakeTheFirst<T>(out Room room, System.Func<T, bool> which = null) where T : SpecialItem
        {
            // A missing filter becomes one that accepts everything, so EnterRoomWith and the Where
            // below share the same predicate.
            which ??= t => true;
            room = EnterRoomWith(which);
            // The first level element's x stands for the entrance, and distances to the items are
            // measured from it.
            float entrance = room.LevelElements[0].transform.position.x;
            // This picks the passing item nearest the entrance. For example, with the entrance at
            // x 0 and items at 7 and -3, the item at -3 is taken.
            T item = room.GetComponentsInChildren<T>().Where(which).OrderBy(t => Mathf.Abs(t.transform.position.x - entrance)).First();
            StandBefore(room, item.transform.position.x, 0.2f);
            Type("PickUp");
            // The SpecialItem is a component under its PickupItem, so the held weapon's game
            // object is compared with ParentItem's game object.
            RunUntil(() => m_player.Stats.CurrentWeapon != null && m_player.Stats.CurrentWeapon.gameObject == item.ParentItem.gameObject, 60, "the player takes the " + typeof(T).Name);
            // Thirty more steps let the pickup finish before the caller types its next command.
            EngineLoop.Run(30);
            return item;
        }

        /// <summary>An item lying alone (SceneTest.Alone) on the room's floor, away from stairs: the monster that appears beside the
        /// hero stands on his depth layer, where what he throws hits it; and away from a suction pipe (not a Trap, so Alone does
        /// not see it), whose suction lifts the hero and the monster off the floor into its bite.</summary>
        static bool OnTheFloorAlone(SpecialItem item)
        {
            // The room is searched for with inactive objects included, so the item's room is found
            // even if it is not active.
            Room room = item.GetComponentInParent<Room>(true);
            // An item within 5.5 of any element flagged BigStairs does not count as on the floor
            // alone.
            return Alone(item) && !room.LevelElements.Any(e => e.ElementType.HasFlag(LevelElementType.BigStairs) && Mathf.Abs(e.transform.position.x - item.transform.position.x) < 5.5f)
                && AwayFromASuctionPipe(item);
        }

        /// <summary>No suction pipe within 4 of the item (its lever, which the thrown item or the monster sets off, stands beside it).</summary>
        static bool AwayFromASuctionPipe(Component item)
        {
            Room room = item.GetComponentInParent<Room>(true);
            // Inactive pipes are included, so a pipe that is not yet active still rules out an
            // item within 4 of it.
            return !room.GetComponentsInChildren<SuctionPipe>(true).Any(p => Mathf.Abs(p.transform.position.x - item.transform.position.x) < 4f);
        }

        /// <summary>Put on, the hive's bees sting Von Wanst, the sooner the more bees it holds: each sting costs a tooth's hit.</summary>
        [Fact]
        public void TheHiveWornStingsItsWearer()
        {
            HiveSpecialItem hive = TakeTheFirst<HiveSpecialItem>(out Room room);
            // The bee count must lie from 3 to 5, inclusive.
            Assert.InRange(hive.BeeCount, 3, 5);
            Type("Use");
            // The helmet must hold this very hive, not just any helmet.
            RunUntil(() => m_player.Stats.HasHelmet && m_player.Stats.HelmetItem.GetComponentInChildren<HiveSpecialItem>(true) == hive, 60, "the player puts the hive on");
            // The teeth's CurrentHits are summed, so a sting that only wears a tooth down is seen,
            // not just a lost tooth.
            int teeth = m_player.Stats.TeethInventory.Sum(t => t.CurrentHits);
            // The limit is 60 * 3 steps for the first sting.
            RunUntil(() => m_player.Stats.TeethInventory.Sum(t => t.CurrentHits) < teeth, 60 * 3, "its bees sting him");
            AssertNoExceptions();
        }

        [Fact]
        public void TheStickyItemThrownAtAMonsterSticksToItsHead()
        {
            StickySpecialItem sticky = TakeTheFirst<StickySpecialItem>(out Room room, OnTheFloorAlone);
            // where he faces and throws: his body's flip (put down beside the item, he has no view direction; in a room that runs
            // to the left his body faces left while his stats' facing direction still says right)
            var monster = Monster(m_player.transform.localScale.x > 0f ? 2.5f : -2.5f);
            Type("Throw");
            // Sticking is checked as the item's PickupItem being reparented under the transform of
            // the monster's HatSpriteResolver.
            Transform head = monster.Components.Animator.HatSpriteResolver.transform;
            RunUntil(() => sticky.ParentItem.transform.parent == head, 120, "the sticky item sticks to the monster's head");
            AssertNoExceptions();
        }

        [Fact]
        public void ThePowderKegTakenAndUsedIsWornAsArmour()
        {
            Room room = EnterRoomWith<TrapPowderKeg>();
            // Of the kegs found in the scene, the one nearest the player by x is taken.
            TrapPowderKeg keg = Object.FindObjectsOfType<TrapPowderKeg>().OrderBy(k => Mathf.Abs(k.transform.position.x - m_player.transform.position.x)).First();
            // StandBefore's result is spliced into a typed hold command, so the player walks for
            // 120 steps into the keg from where he was put.
            Type("hold " + StandBefore(room, keg.transform.position.x, 6f) + " 120");
            // The keg becomes equal to null once it is destroyed, which is how putting its fuse
            // out is seen. What he then picks up carries a SpecialItemPowderKeg.
            RunUntil(() => keg == null, 60, "walking into the keg puts its fuse out");
            Type("PickUp");
            RunUntil(() => m_player.Stats.CurrentWeapon != null && m_player.Stats.CurrentWeapon.GetComponentInChildren<SpecialItemPowderKeg>() != null, 60, "the player takes the keg");
            EngineLoop.Run(30);
            Type("Use");
            RunUntil(() => m_player.Stats.HasArmor, 60, "the player wears the keg");
            // Unity names an instantiated object after its prefab with a suffix, so only the start
            // of the armour's name is checked.
            Assert.StartsWith("PowderKegArmor", m_player.Stats.CurrentArmorInstance.name);
            AssertNoExceptions();
        }

        /// <summary>The hammer guy, run past the hero hidden in the hideout before his wall, ends at the far wall (in a room
        /// without a gap, down which his hammer would fall, and without enemies, who could stand at the hammer) and leaves
        /// his hammer, which the hero takes.</summary>
        [Fact]
        public void TheHammerGuyLeavesHisHammer()
        {
            // The room must pass NoGapInItsRoom and have no Enemy in it, inactive enemies
            // included.
            Room room = EnterRoomWith<HammerGuyWall>(w => NoGapInItsRoom(w) && w.GetComponentInParent<Room>(true).GetComponentInChildren<Enemy>(true) == null);
            HideOut hideOut = room.GetComponentInChildren<HammerGuyWall>().GetComponentInChildren<HideOut>();
            // The player is placed 0.1 above the hideout and then waits to be grounded before he
            // hides.
            m_player.transform.position = hideOut.transform.position + new Vector3(0f, 0.1f, 0f);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands before the hideout");
            // The first Up hides him in the hideout, and the second Up, once the hammer lies in
            // the room, brings him out.
            Type("Up");
            RunUntil(() => room.GetComponentInChildren<HammerSpecialItem>() != null, 60 * 12, "the hammer guy breaks out, runs past and leaves his hammer");
            Type("Up");
            PickupItem hammer = room.GetComponentInChildren<HammerSpecialItem>().ParentItem;
            // The hammer is given 120 steps to land before the player is moved onto it.
            EngineLoop.Run(120);   // it lands
            // The player is placed 0.2 above the hammer, and the next wait checks that it is now
            // his ItemToPickUp.
            m_player.transform.position = hammer.transform.position + new Vector3(0f, 0.2f, 0f);
            RunUntil(() => m_player.Stats.ItemToPickUp == hammer, 30, "the player stands at the hammer");
            Type("PickUp");
            RunUntil(() => m_player.Stats.CurrentWeapon != null && m_player.Stats.CurrentWeapon.gameObject == hammer.gameObject, 60, "the player takes the hammer");
            AssertNoExceptions();
        }
    }
}

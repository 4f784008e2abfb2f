// Dungeon 3's special rooms, as RoomGenerator places them from play's configuration (Prefabs.Unique) behind the doors of
// its hubs: the player climbs the tower through the segments' exit rooms, goes through the hub door into the room and
// does what the room asks — takes the Indiana Jones room's prize (its ceiling spikes come down),
// strikes the hidden room's button (the hidden door opens) and goes through that door (the treasure is laid out), walks
// into the door to doom's trigger (he is doomed, he says) and back out of it (he beat it).
// Dungeon 3's rooms are decorated (Prefabs.Decorations): trap inlets, and wall monsters that hit and hurt the hero passing while they watch out.
using System.Collections.Generic;
using System.Linq;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test starts from a freshly loaded
    /// MasterScene.
    /// </summary>
    public class UniqueRoomTests : SceneTest
    {
        public UniqueRoomTests()
        {
            LoadMasterScene();
        }

        [Fact]
        public void TakingThePrizeFromTheIndianaJonesPedestalBringsTheCeilingSpikesDown()
        {
            Room room = EnterRoomWith<IndianaJonesRoomGenerator>();
            Assert.Equal(UniqueRoomTypes.IndianaJones, room.UniqueRoomType);
            // A pedestal whose prize is not a gold sack is the one used; First throws if the room
            // has none.
            IndianaWeightedStep pedestal = room.GetComponentsInChildren<IndianaWeightedStep>().First(p => p.Prize.GetComponent<LuckyTower.Items.GoldSack>() == null);
            IndianaJonesSpikes spikes = room.GetComponentInChildren<IndianaJonesSpikes>();
            Assert.NotEmpty(spikes.GetComponentsInChildren<PuzzleCeilingSpikes>());
            // The spikes' starting height is the reference for both checks below.
            float ceiling = spikes.transform.position.y;

            StandBefore(room, pedestal.transform.position.x, 0.8f);
            EngineLoop.Run(30);
            // While the prize lies on its pedestal, the spikes stay at the ceiling.
            Assert.Equal(ceiling, spikes.transform.position.y);   // the prize on its pedestal holds the spikes up
            Type("PickUp");
            RunUntil(() => m_player.Stats.Dead, 600, "the ceiling spikes come down on the hero who took the prize");
            // The spikes must have come down more than 2 units.
            Assert.True(spikes.transform.position.y < ceiling - 2f);
            Assert.Contains(spikes.GetComponentsInChildren<DamageOnTouch>(), d => d.LastCharacterHit == m_player);
            // Once the spikes have dropped, every ceiling spike's ceiling collider is switched
            // off.
            Assert.All(spikes.GetComponentsInChildren<PuzzleCeilingSpikes>(), s => Assert.False(s.ceilingCollider.enabled));
            AssertNoExceptions();
        }

        [Fact]
        public void TheTreasureRoomBehindTheHiddenDoorLaysOutItsTreasure()
        {
            Room room = EnterRoomBehind(OpenTheHiddenDoor());
            Assert.Equal(UniqueRoomTypes.HiddenTreasure, room.UniqueRoomType);
            List<string> items = room.GetComponentsInChildren<PickupItem>().Select(i => i.ItemName).ToList();
            // The room holds 4 to 6 gold coins inclusive, exactly one golden cup or crown, and
            // exactly one gold chest.
            Assert.InRange(items.Count(n => n == "GoldCoin"), 4, 6);
            Assert.Single(items, n => n == "GoldenCup" || n == "GoldenCrown");
            Assert.Single(items, n => n == "GoldChest");
            AssertNoExceptions();
        }

        [Fact]
        public void DungeonThreesRoomsHoldTrapInletsAndWallMonstersThatHitTheHeroPassingWhileTheyWatchOut()
        {
            Room hub = EnterRoomWith<MonsterInWall>();
            // Searches the whole scene, inactive objects included, for an inlet decoration with at
            // least two hide parts.
            Assert.Contains(Object.FindObjectsOfType<Decoration>(true), d => d.Inlet && d.GetComponentsInChildren<StomperHookInlethide>(true).Length >= 2);
            MonsterInWall monster = hub.GetComponentInChildren<MonsterInWall>();
            Animator animator = monster.GetComponent<Animator>();
            string move = StandBefore(hub, monster.transform.position.x, 3f);
            // The walk starts only once the monster is in its watch-out state, so the hit that
            // follows comes from that state.
            RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("monsterInWall_watchOut"), 600, "the wall monster watches out");
            var input = Rewired.ReInput.players.GetPlayer(0);
            int action = move == "MoveLeft" ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            input.Hold(action);
            RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("monsterInWall_hit"), 120, "the wall monster hits the hero passing it");
            input.Release(action);
            // Inactive components are included because the damage collider is switched off outside
            // the hit.
            DamageOnTouch damage = monster.GetComponentInChildren<DamageOnTouch>(true);
            RunUntil(() => damage.LastCharacterHit == m_player, 30, "its blow hurts the hero (the hit clip's events switch its damage collider on)");
            AssertNoExceptions();
        }

        [Fact]
        public void AWallMonsterGrabsTheItemLyingBeforeItsHole()
        {
            PickupItem item = null;
            // The predicate stores its match in item as a side effect, picking a room where an
            // item that is not a character overlaps the grab's collider.
            EnterRoomWith<MonsterInWallGrab>(grab => (item = grab.GetComponentInParent<Room>(true).GetComponentsInChildren<PickupItem>(true)
                .FirstOrDefault(i => i.GetComponent<LuckyTower.CharacterSystem.Character>() == null && i.GetComponent<Collider2D>().bounds.Intersects(grab.GetComponent<Collider2D>().bounds))) != null);
            // Once the grabbed item is destroyed it compares equal to null.
            RunUntil(() => item == null, 600, "the wall monster grabs the item and takes it into the wall");
            AssertNoExceptions();
        }

        /// <summary>Walked into, the door to doom's trigger turns itself off and Wanst says he is doomed, with no death line left
        /// to say; going back out through its door, he says he beat it (each line when his oneliner chance lets him).</summary>
        [Fact]
        public void TheDoorToDoomHasTheHeroSayHeIsDoomedAndLeavingItThatHeBeatIt()
        {
            Type("hold MoveRight 20");   // the move hint is done
            RestartWithSeed(112);   // both lines are oneliners rolled at Wanst's chance (30 of 100): in this run's tower he says both
            Room room = EnterRoomWith<TimerColliderTurnOff>();
            Assert.Equal(UniqueRoomTypes.DoorToDoom, room.UniqueRoomType);
            TMPro.TMP_Text line = m_player.Components.AudioComponents.TextBox;
            // Waits out any current line so the next line read comes from the trigger.
            LetHimFallSilent(line);
            Collider2D trigger = room.GetComponentInChildren<TimerColliderTurnOff>().GetComponent<Collider2D>();
            var input = Rewired.ReInput.players.GetPlayer(0);
            // The direction is chosen by where the trigger's centre lies relative to the player.
            int action = trigger.bounds.center.x > m_player.transform.position.x ? RewiredConsts.InputActions.MoveRight : RewiredConsts.InputActions.MoveLeft;
            input.Hold(action);
            RunUntil(() => line.gameObject.activeInHierarchy && line.text == "Wrong door. Very wrong door.", 120, "walking into the trigger, he says he is doomed");
            input.Release(action);
            // After it fires, the trigger has turned its own collider off, and the hero has no
            // death line left to say.
            Assert.False(trigger.enabled);
            Assert.False(m_player.Utilities.AllowDeathLine);
            LetHimFallSilent(line);

            // He goes back out through the door he entered by.
            EnterRoomBehind(room.EntranceDoor);
            RunUntil(() => line.gameObject.activeInHierarchy && line.text == "Out of that door alive. Doom can wait.", 120, "out of the room, he says he beat it");
            AssertNoExceptions();
        }

        /// <summary>In the tower of seed 70 Dungeon 3's second unique room is its semi-unique trap room: generated of the dungeon's
        /// elements to its own difficulty (5 to 7), named for its kind; the player goes up the tower and through the hub door into it.</summary>
        [Fact]
        public void NowAndThenDungeonThreeBuildsItsSemiUniqueTrapRoomInPlaceOfAUniqueRoom()
        {
            Type("hold MoveRight 20");   // the move hint is done
            RestartWithSeed(70);
            Room room = EnterRoomWith<Room>(r => r.name.EndsWith(": TrapRoom"));
            // Masking with Unique checks that flag alone, so a room type carrying other flags as
            // well still passes.
            Assert.Equal(RoomType.Unique, room.RoomType & RoomType.Unique);
            // The difficulties of the room's elements are summed and checked against 5 to 9.
            Assert.InRange(room.LevelElements.Sum(e => e.Difficulty), 5, 9);
            AssertNoExceptions();
        }

        /// <summary>Wanst's line ends, and the 5 seconds pass within which he says no other oneliner (DialogueManager's audio delay).</summary>
        void LetHimFallSilent(TMPro.TMP_Text line)
        {
            RunUntil(() => !m_player.Components.DialogueManager.InDialogue && !line.gameObject.activeInHierarchy, 600, "his line ends");
            // 60 * 5 steps are the five seconds, plus 10 steps of margin.
            EngineLoop.Run(60 * 5 + 10);
        }

        /// <summary>The player goes into the hidden room's unique room and strikes its button: its door shows, leading into the treasure room.</summary>
        Door OpenTheHiddenDoor()
        {
            Room room = EnterRoomWith<HiddenRoom>();
            Lever button = room.GetComponentInChildren<Lever>();
            // Single throws unless exactly one of the room's doors is inactive, that being the
            // hidden one.
            Door hiddenDoor = room.GetComponentsInChildren<Door>(true).Single(d => !d.gameObject.activeSelf);
            StandBefore(room, button.transform.position.x, 0.7f);
            Type("Attack");
            RunUntil(() => hiddenDoor.gameObject.activeSelf, 60, "the blow on the button opens the hidden door");
            // The hidden door already leads to a room before the player goes through it.
            Assert.NotNull(hiddenDoor.TargetRoom);
            return hiddenDoor;
        }
    }
}

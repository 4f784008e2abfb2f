// The critters of Dungeon 3's rooms (Prefabs.Critters), as RoomGenerator places them among its enemy elements: the
// player climbs the tower to the first room that holds the critter, stands a few steps from it and waits for what it does.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Each test climbs to the first room holding the critter, places the player a set distance
    /// before it, then waits, within a frame limit, for what the critter does.
    /// </summary>
    public class CritterTests : SceneTest
    {
        public CritterTests()
        {
            // The master scene is loaded anew for every test, since xUnit builds a fresh instance
            // for each test.
            LoadMasterScene();
            CombatManager.ClearEnemies();
            // Enemy and companion lists are emptied before each test.
            CombatManager.RemoveAllCompanions();
        }

        /// <summary>The first T of the room from its entrance, the player standing the distance before it.</summary>
        T StandBeforeTheFirst<T>(Room room, float distance) where T : Component
        {
            // The first level element's x stands for the entrance.
            float entrance = room.LevelElements[0].transform.position.x;
            // The nearest one by x to the entrance counts as first. First throws if the room holds
            // none.
            T first = room.GetComponentsInChildren<T>().OrderBy(t => Mathf.Abs(t.transform.position.x - entrance)).First();
            StandBefore(room, first.transform.position.x, distance);
            // The critter is returned so that the test can watch it.
            return first;
        }

        /// <summary>The bat hanging under its roost wakes as the player comes near, flies at him and bites him in its dash.</summary>
        [Fact]
        public void TheBatWakesFliesAtThePlayerAndBitesHim()
        {
            // A distance of 1.5 is near enough to wake the bat.
            BatBehaviour bat = StandBeforeTheFirst<BatBehaviour>(EnterRoomWith<BatBehaviour>(), 1.5f);
            // The roost is read before the bat moves, so the distance check below has a fixed
            // point to measure from.
            Vector3 roost = bat.ReturnTarget.position;
            RunUntil(() => bat.State == FlyingBehaviour.FlyingState.Dash, 60 * 10, "the bat wakes and dashes at the player");
            // Leaving the roost is shown by being more than 0.5 from it.
            Assert.True(Vector3.Distance(bat.transform.position, roost) > 0.5f, "the bat left its roost");
            RunUntil(() => bat.DamageOnTouch.LastCharacterHit == m_player, 60 * 10, "the bat bites the player");
            AssertNoExceptions();
        }

        /// <summary>The bees around their nest chase the player who comes near (he has hair) and sting him.</summary>
        [Fact]
        public void TheBeesAroundTheirNestStingThePlayer()
        {
            Room room = EnterRoomWith<BeeGnoreArea>();
            // The bees are gathered once, so a bee spawned later is not watched.
            BeeHaviour[] bees = room.GetComponentsInChildren<BeeHaviour>();
            // The first bee's return target stands for the nest, and the player stands 1 before
            // it.
            StandBefore(room, bees.First().ReturnTarget.position.x, 1f);
            RunUntil(() => bees.Any(b => b.DamageOnTouch.LastCharacterHit == m_player), 60 * 15, "a bee stings the player");
            AssertNoExceptions();
        }

        /// <summary>A rat comes out of its hole and runs about the room.</summary>
        [Fact]
        public void ARatComesOutOfItsHoleAndRunsAbout()
        {
            // A distance of 4 keeps the player off the hole so that a rat will come out.
            HoleInWall hole = StandBeforeTheFirst<HoleInWall>(EnterRoomWith<HoleInWall>(), 4f);
            Rat rat = null;
            // The assignment inside the condition keeps the first rat found whose home is this
            // hole, for the next wait.
            RunUntil(() => (rat = Object.FindObjectsOfType<Rat>().FirstOrDefault(r => r.HomeHole == hole)) != null, 60 * 25, "a rat comes out of the hole");
            // Running about means being more than 1 from the hole.
            RunUntil(() => Mathf.Abs(rat.transform.position.x - hole.transform.position.x) > 1f, 60 * 20, "the rat runs about");
            AssertNoExceptions();
        }

        /// <summary>An apple the player drops before a rats' hole: a rat comes for it, takes it in its mouth and carries it into its hole.</summary>
        [Fact]
        public void ARatCarriesFoodDroppedBeforeItsHoleIntoIt()
        {
            // A hole out of the wall monsters' reach: a rat that comes out into a wall monster's grab is an item it takes.
            System.Func<HoleInWall, bool> outOfReach = h => h.GetComponentInParent<Room>(true).GetComponentsInChildren<MonsterInWallGrab>(true).All(g => Mathf.Abs(g.transform.position.x - h.transform.position.x) > 4f);
            // The element type is inferred from the filter, so the room holds at least one hole
            // that passes it.
            Room room = EnterRoomWith(outOfReach);
            // The same filter picks the hole the player stands before, since other holes in the
            // room may lie near a wall monster.
            StandBefore(room, room.GetComponentsInChildren<HoleInWall>().First(outOfReach).transform.position.x, 0.3f);
            // The apple appears 0.1 above the player and belongs to the room, where he picks it
            // up.
            PickupItem apple = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem("Apple"), m_player.transform.position + new Vector3(0f, 0.1f, 0f), Quaternion.identity, room.transform);
            Type("PickUp");
            RunUntil(() => m_player.Stats.CurrentWeapon == apple.ItemWeapon, 60, "the player holds the apple");
            // The wait of 20 steps lets the pickup finish before the drop.
            EngineLoop.Run(20);
            Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
            // Holding Down while PickUp runs drops the held item instead of grabbing another.
            input.Hold(RewiredConsts.InputActions.Down);
            Commands.Run("PickUp");
            input.Release(RewiredConsts.InputActions.Down);
            RunUntil(() => m_player.Stats.CurrentWeaponType == WeaponType.None, 60, "the player drops the apple");
            Rat rat = null;
            // A rat has taken the apple when the apple is found under a rat and that rat has food.
            RunUntil(() => (rat = apple.GetComponentInParent<Rat>()) != null && rat.HasFood, 60 * 25, "a rat takes the apple");
            // Destroyed Unity objects compare equal to null, so both being null means rat and
            // apple are gone into the hole.
            RunUntil(() => rat == null && apple == null, 60 * 20, "the rat carries the apple into its hole");
            AssertNoExceptions();
        }
    }
}

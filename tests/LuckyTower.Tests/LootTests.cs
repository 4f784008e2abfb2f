// Looting and the respawn bottle as play joins them in MasterScene: the segment's monster from the EnemyLibrary beside
// the player, killed by his attacks, picked up (PickUp) and shaken with Attack (LootCommand → CharacterAction.Loot →
// the loot clip's event → its DropItem); the respawn bottle it carried standing where it fell, the player killed next
// to it, and the death clip's event (CharacterAction.RespawnAction) bringing him back at the bottle.
using System.Collections.Generic;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.Items;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class LootTests : SceneTest
    {
        /// <summary>
        /// Runs before every test: MasterScene is loaded until the player lands, then the enemies
        /// and companions already there are removed, so the only monsters in play are the ones the
        /// tests place with Monster.
        /// </summary>
        public LootTests()
        {
            LoadMasterScene("the player lands");
            CombatManager.ClearEnemies();
            CombatManager.RemoveAllCompanions();
        }

        /// <summary>
        /// The player, placed on the hub's left (the hits knock the monster along the floor, not off it), walks up to the
        /// monster and attacks it until it dies, walks up to its corpse and picks it up (PickUp).
        /// </summary>
        Enemy KillAMonsterAndHoldIt()
        {
            // x = -6 puts him on the hub's left, y = 0.1 lets him drop a little so that IsGrounded
            // can turn true, and z is left as it was.
            m_player.transform.position = new Vector3(-6f, 0.1f, m_player.transform.position.z);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands on the left");
            Type("hold MoveRight 10");   // the run's move hint is done before the fight's hints take over
            Enemy monster = Monster(0.9f);
            var input = Rewired.ReInput.players.GetPlayer(0);
            // At most four rounds of walking up and attacking, and the loop ends early once the
            // monster is dead; if four rounds were not enough, the RunUntil after the loop fails
            // the test.
            for (int i = 0; i < 4 && !monster.Stats.Dead; i++)
            {
                input.Hold(RewiredConsts.InputActions.MoveRight);
                // The gap is taken as monster minus player, which assumes the monster stands to
                // his right; the result of this wait is ignored, so a monster that is never
                // reached within 300 frames just ends the round.
                EngineLoop.RunUntil(() => monster.transform.position.x - m_player.transform.position.x < 1.5f, 300);
                input.Release(RewiredConsts.InputActions.MoveRight);
                Type("Attack");
                Type("wait 30");
            }
            // With a limit of one frame, the rounds above have already done the work, so this only
            // checks that the monster is dead and names the failure.
            RunUntil(() => monster.Stats.Dead, 1, "the monster dies");
            EngineLoop.Run(60);   // the corpse comes to rest

            // The second approach closes to 0.5, nearer than the 1.5 used for attacking, so that
            // PickUp reaches the corpse.
            input.Hold(RewiredConsts.InputActions.MoveRight);
            RunUntil(() => monster.transform.position.x - m_player.transform.position.x < 0.5f, 300, "the player walks up to the corpse");
            input.Release(RewiredConsts.InputActions.MoveRight);
            EngineLoop.Run(20);
            Type("PickUp");
            // WeaponType.Enemy means the corpse is now his held weapon, which Shake relies on:
            // Attack with it in hand shakes it instead of hitting.
            RunUntil(() => m_player.Stats.CurrentWeaponType == WeaponType.Enemy, 60, "the player holds the dead monster");
            EngineLoop.Run(20);
            return monster;
        }

        /// <summary>Attack three times quickly: the held corpse is shaken (LootCommand), and gives up one item.</summary>
        static void Shake()
        {
            Type("Attack");
            Type("Attack");
            Type("Attack");
        }

        /// <summary>
        /// Only dropped loot named Bone or RespawnBottle counts, the two items this monster
        /// carries, so other pickups in the scene don't change the counts the tests compare.
        /// </summary>
        static List<PickupItem> Loot() => Object.FindObjectsOfType<PickupItem>().Where(i => i.DroppedAsLoot && (i.ItemName == "Bone" || i.ItemName == "RespawnBottle")).ToList();

        [Fact]
        public void AttackOnAHeldDeadMonsterShakesOutItsLoot()
        {
            Enemy monster = KillAMonsterAndHoldIt();
            // carried is the corpse's DropItem; its NumberOfItemsDropped goes from 2 before
            // shaking to 1 after the first shake, and Looted is set once both items are out.
            DropItem carried = monster.Components.Loot;
            Assert.Equal(2, carried.NumberOfItemsDropped);
            Assert.Empty(Loot());

            Shake();
            RunUntil(() => Loot().Count == 1, 60, "an item falls out of the monster");
            // The fallen item is parented to the current room's transform, not left under the
            // corpse.
            Assert.Same(GameManager.Instance.CurrentRoom.transform, Loot()[0].transform.parent);
            Assert.Equal(1, carried.NumberOfItemsDropped);
            Assert.Equal(WeaponType.Enemy, m_player.Stats.CurrentWeaponType);   // still in his hands

            // Thirty frames separate the two shakes, the same pause TheRespawnBottleStanding waits
            // between its shakes.
            Type("wait 30");
            Shake();
            RunUntil(() => carried.Looted, 60, "the second item falls out");
            // Sorted by name, so the order in which the items fell doesn't matter: Bone sorts
            // before RespawnBottle.
            Assert.Equal(new[] { "Bone", "RespawnBottle" }, Loot().Select(i => i.ItemName).OrderBy(n => n));
            AssertNoExceptions();
        }

        /// <summary>The monster killed and shaken until the respawn bottle it carried stands where it fell, the player lets go of
        /// the corpse (Down + PickUp): the bottle.</summary>
        GameObject TheRespawnBottleStanding()
        {
            Enemy monster = KillAMonsterAndHoldIt();
            // Two shakes are enough for the two items, and the loop stops as soon as the corpse is
            // Looted.
            for (int i = 0; i < 2 && !monster.Components.Loot.Looted; i++)
            {
                Shake();
                Type("wait 30");
                Type("hold MoveLeft 40");   // the next item falls elsewhere, not onto this one
            }
            // The RespawnBottleSpecialItem is the bottle's special script; its ParentItem is the
            // pickup object that the rest of the test follows.
            RespawnBottleSpecialItem bottle = Object.FindObjectOfType<RespawnBottleSpecialItem>();
            Assert.NotNull(bottle);
            RunUntil(() => bottle.OnGround, 120, "the bottle lands and stands");   // it landed once, where it fell
            GameObject bottleObject = bottle.ParentItem.gameObject;
            // The game's respawn settings point at this same object, which is what lets a death
            // bring the player back to it.
            Assert.Same(bottleObject, GameManager.Instance.RespawnSettings.RespawnBottle);

            var input = Rewired.ReInput.players.GetPlayer(0);
            // Down held while PickUp is typed drops the held corpse, and the bottle stays where it
            // stands.
            input.Hold(RewiredConsts.InputActions.Down);
            Type("PickUp");
            input.Release(RewiredConsts.InputActions.Down);
            RunUntil(() => m_player.Stats.CurrentWeaponType == WeaponType.None, 60, "the player lets go of the corpse");
            return bottleObject;
        }

        [Fact]
        public void KilledNextToTheRespawnBottleHeLootedThePlayerComesBackThere()
        {
            // He stands beside the bottle, a monster comes at him from behind.
            GameObject bottleObject = TheRespawnBottleStanding();
            // Placing him 0.8 left of the bottle keeps the later check, within 0.5 of the bottle,
            // able to tell a respawn at the bottle from one on the spot where he died.
            m_player.transform.position = new Vector3(bottleObject.transform.position.x - 0.8f, 0.1f, m_player.transform.position.z);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands beside the bottle");
            // dead keeps the old Player; the respawn makes a new one that
            // GameManager.Instance.Player then returns, which is how the wait below spots his
            // return.
            Player dead = m_player;
            Monster(-2.5f);   // looking at him
            RunUntil(() => dead.Stats.Dead, 1200, "the monster kills the player");
            Vector3 bottleAt = bottleObject.transform.position;   // where it stands when he comes back
            // The bottle's position is read again on every frame while it still exists, because
            // using it destroys it; bottleAt therefore ends up as its last place before it was
            // used up.
            RunUntil(() => { if (bottleObject != null) bottleAt = bottleObject.transform.position; return GameManager.Instance.Player != null && GameManager.Instance.Player != dead; }, 900, "the player comes back");
            Player back = GameManager.Instance.Player;
            // For example, with the bottle at x = 3.0, the new player must stand between 2.5 and
            // 3.5.
            Assert.True(Mathf.Abs(back.transform.position.x - bottleAt.x) < 0.5f, "back at " + back.transform.position + ", the bottle stood at " + bottleAt);
            EngineLoop.Run(10);
            Assert.False(back.Stats.Dead);
            // Unity's overloaded == makes a destroyed object compare equal to null, so this checks
            // that the bottle was destroyed.
            Assert.True(bottleObject == null);   // the bottle is used up
            // The achievement list is a private field, read through Kit.Get.
            var achievements = (List<AbstractAchievement>)Kit.Get(AchievementManager.Instance, "m_achievements");
            Assert.True(achievements.First(a => a.AchievementName == "Wish in a bottle").Achieved);   // TrackRebirth
            // What the game's code throws on the way: his corpse, flung by its ragdoll (Ragdoll.DeathKnockBack), comes down
            // into the start hub's alcove hint, whose trigger reads Player.CurrentPlayer while there is none (before the respawn).
            Assert.All(m_exceptions, e => Assert.Contains("EnterAlcoveHint.OnTriggerEnter2D", e));
        }

        /// <summary>The bottle left standing in the hub, the player dies in the room behind one of its doors and comes back
        /// in the hub, at the bottle.</summary>
        [Fact]
        public void KilledInAnotherRoomThePlayerComesBackAtTheBottleInTheHub()
        {
            GameObject bottleObject = TheRespawnBottleStanding();
            Room hub = GameManager.Instance.CurrentRoom;
            // Any hub exit except the one whose target is SegmentList[1]'s ExitRoom.
            EnterRoomBehind(hub.ExitDoors.First(d => d.TargetRoom != SegmentManager.Instance.SegmentList[1].ExitRoom));
            Player dead = m_player;
            DrinkTheDeathPotion(dead);
            RunUntil(() => GameManager.Instance.Player != null && GameManager.Instance.Player != dead, 900, "the player comes back");
            // He comes back in the hub where the bottle stands, not in the room where he died.
            Assert.Same(hub, GameManager.Instance.CurrentRoom);
            Assert.True(Mathf.Abs(GameManager.Instance.Player.transform.position.x - bottleObject.transform.position.x) < 0.5f, "back at the bottle");
            EngineLoop.Run(10);
            Assert.True(bottleObject == null);   // the bottle is used up
            AssertNoExceptions();
        }
    }
}

// The enemy families of Dungeon 3 and 4 (Prefabs.Enemies), as RoomGenerator places them on their enemy platforms: the
// player climbs from the start hub through the segments' hubs until one of them leads into a room that holds the enemy,
// enters it, stands a few steps from the enemy and waits for what it does.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Every test starts in a freshly loaded MasterScene with CombatManager.ClearEnemies and
    /// RemoveAllCompanions called, the same pair EnterRoomWith repeats after each new seed.
    /// </summary>
    public class EnemyTests : SceneTest
    {
        public EnemyTests()
        {
            LoadMasterScene();
            CombatManager.ClearEnemies();
            CombatManager.RemoveAllCompanions();
        }

        /// <summary>
        /// From the player's hub up through the tower (each floor's exit room, each segment's gap) to the first hub with a
        /// door into a room where an enemy of the type (one that passes which, if given) stands far from enemies of other types,
        /// and through that door: the enemy
        /// (where no hub up to Dungeon 4 leads to one, the same in the towers of the next seeds).
        /// </summary>
        Enemy EnterRoomWith(CharacterStats.EnemyTypes type, System.Func<Enemy, bool> which = null)
        {
            // Inactive children are included, so enemies in rooms not yet entered are found.
            System.Func<Room, Enemy> enemyIn = room =>
            {
                Enemy[] enemies = room.GetComponentsInChildren<Enemy>(true);
                // An enemy of another type within 6 units rules the candidate out; for example, a
                // witch at x 10 with a blob at x 14 (4 apart) is skipped, while with the blob at
                // 17 (7 apart) she is taken, and enemies of the same type may stand close.
                return enemies.FirstOrDefault(e => e.Stats.EnemyType == type && enemies.All(o => o.Stats.EnemyType == type || Mathf.Abs(o.transform.position.x - e.transform.position.x) > 6f) && (which == null || which(e)));
            };
            // The loop leaves only through the return; each pass either enters the enemy's room or
            // moves one step up, or to a new tower.
            while (true)
            {
                // Doors into SegmentEnd rooms are skipped here, because those lead across the gap
                // and are taken by ClimbIntoTheNextSegment instead.
                Door door = GameManager.Instance.CurrentRoom.ExitDoors.FirstOrDefault(d => d.TargetRoom != null && !d.TargetRoom.RoomType.HasFlag(RoomType.SegmentEnd) && enemyIn(d.TargetRoom) != null);
                // The enemy is looked up again in the room just entered, so the returned object is
                // the one standing there after the door.
                if (door != null) return enemyIn(EnterRoomBehind(door));
                // The Dungeon 4 hub is checked before climbing, so the search never goes above
                // Dungeon 4.
                if (InDungeonFoursHub())
                {
                    RestartWithTheNextSeed("no room of the tower holds a " + type);
                    // The new tower is cleared the same way as in the constructor.
                    CombatManager.ClearEnemies();
                    CombatManager.RemoveAllCompanions();
                }
                else if (GameManager.Instance.CurrentRoom.ExitDoors.Any(d => d.TargetRoom != null && d.TargetRoom.RoomType.HasFlag(RoomType.SegmentEnd))) ClimbIntoTheNextSegment();
                else
                {
                    EnterTheFloorsExitRoom();
                    // From the floor's exit room, its first exit door leads to the next hub.
                    EnterRoomBehind(GameManager.Instance.CurrentRoom.ExitDoors[0]);
                }
            }
        }

        /// <summary>The player put on the floor the distance before the enemy, on the side farther from the room's traps (a trap
        /// inlet's stomper by the entrance kills him before the enemy sees him), within the room's walls.</summary>
        void StandBefore(Enemy enemy, float distance)
        {
            Room room = GameManager.Instance.CurrentRoom;
            float x = enemy.transform.position.x;
            Trap[] traps = room.GetComponentsInChildren<Trap>().Where(t => t.GetComponentInParent<PickupItem>() == null).ToArray();   // not the potions and trap items
            // The distance from a point to the nearest trap, or float.MaxValue when there are
            // none, so without traps the first side stands.
            System.Func<float, float> fromTraps = at => traps.Select(t => Mathf.Abs(t.transform.position.x - at)).DefaultIfEmpty(float.MaxValue).Min();
            // The first side points from the enemy toward the room's first level element, and
            // Mathf.Sign gives 1 when they share an x.
            float side = Mathf.Sign(room.LevelElements[0].transform.position.x - x);
            // With the enemy at 10 and distance 6, the candidates are 16 and 4; the side whose
            // spot lies farther from its nearest trap is kept.
            if (fromTraps(x - side * distance) > fromTraps(x + side * distance)) side = -side;
            Wall[] walls = room.GetComponentsInChildren<Wall>();
            // The product is negative only when a wall lies between the enemy and the chosen spot;
            // this flip runs last, so it wins over the trap choice and is not checked again.
            if (walls.Any(w => (w.transform.position.x - x) * (w.transform.position.x - x - side * distance) < 0f)) side = -side;   // not behind the room's wall
            // The height comes from the first level element plus 0.1, and his z is kept.
            m_player.transform.position = new Vector3(x + side * distance, room.LevelElements[0].transform.position.y + 0.1f, m_player.transform.position.z);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player lands before the enemy");
        }

        /// <summary>Runs until a thrown item that the test names flies (its throw's damage on), and returns it.</summary>
        PickupItem Thrown(System.Func<PickupItem, bool> which, string what)
        {
            PickupItem thrown = null;
            // The found item is assigned inside the condition, so the wait returns it, and
            // WeaponWasThrown excludes an item still held in a hand.
            RunUntil(() => (thrown = Object.FindObjectsOfType<PickupItem>().FirstOrDefault(p => which(p) && p.ItemWeapon.WeaponWasThrown)) != null, 1500, what);
            return thrown;
        }

        [Fact]
        public void TheWitchThrowsHerPotionsAtThePlayerFromAfar()
        {
            Enemy witch = EnterRoomWith(CharacterStats.EnemyTypes.Witch, Alone);   // no other monster pushes the hero into a wall monster that grabbed an item
            // The witch found must be of the ranged kind, which the test needs for a throw.
            Assert.True(witch.Stats.RangedWitch);
            StandBefore(witch, 6.9f);   // at the reach of her throw: she walks at him while it is not ready yet
            PickupItem potion = Thrown(p => p.name.StartsWith("WitchPotion"), "the witch throws a potion");
            // The thrower is read from the potion rather than assumed to be the witch found above.
            witch = (Enemy)potion.ItemCharacter;   // she or a sister of hers in the room
            Assert.Equal(CharacterStats.EnemyTypes.Witch, witch.Stats.EnemyType);
            // The distance is taken when the potion is found flying and compared with her original
            // attack distance.
            Assert.True(Mathf.Abs(witch.transform.position.x - m_player.transform.position.x) > witch.Stats.OriginalAttackDistance);   // from afar, beyond her kick
            // The potion's horizontal velocity must have the sign of the direction from the
            // thrower to the player.
            Assert.Equal(Mathf.Sign(m_player.transform.position.x - witch.transform.position.x), Mathf.Sign(potion.Rigidbody.velocity.x));   // at the player
            Assert.NotSame(potion.ItemWeapon, witch.Stats.CurrentWeapon);   // out of her hand
            AssertNoExceptions();
        }

        [Fact]
        public void TheWizardCastsHisSpellAtThePlayerHeSees()
        {
            Enemy wizard = EnterRoomWith(CharacterStats.EnemyTypes.Wizard);
            StandBefore(wizard, 6f);
            PickupItem spell = Thrown(p => p.IsSpellItem, "the wizard casts a spell");
            // The caster is taken from the spell, since another wizard in the room may have cast
            // it.
            wizard = (Enemy)spell.ItemCharacter;   // he or a brother of his in the room
            Assert.Equal(CharacterStats.EnemyTypes.Wizard, wizard.Stats.EnemyType);
            // Unity names instances after their prefab with a suffix, so a match at the start of
            // the name ties the spell to an element of his list.
            Assert.Contains(wizard.Stats.SpellItemList, s => spell.name.StartsWith(s.Element.name));   // a spell of his list
            // Unlike the witch, whose original attack distance is used, the wizard is measured
            // against his current AttackDistance.
            Assert.True(Mathf.Abs(wizard.transform.position.x - m_player.transform.position.x) > wizard.Stats.AttackDistance);   // from afar, beyond his staff
            Assert.Equal(Mathf.Sign(m_player.transform.position.x - wizard.transform.position.x), Mathf.Sign(spell.Rigidbody.velocity.x));   // at the player
            AssertNoExceptions();
        }

        /// <summary>The witch struck until dead and her corpse taken up (PickUp): it carries her loot (what the loot
        /// hint reads of the enemy held, and what Attack shakes out of it once no enemy fights the player).</summary>
        [Fact]
        public void TheWitchKilledAndTakenUpCarriesHerLoot()
        {
            Enemy enemy = EnterRoomWith(CharacterStats.EnemyTypes.Witch, Alone);   // no other enemy joins the fight, no trap hits the player on the way
            StandBefore(enemy, 1.5f);
            // The direction is computed anew on each round, since both of them move.
            System.Func<string> towards = () => enemy.transform.position.x > m_player.transform.position.x ? "MoveRight" : "MoveLeft";
            // At most 12 rounds, ending early once she is dead.
            for (int i = 0; i < 12 && !enemy.Stats.Dead; i++)
            {
                // Farther than 1.2 he walks for 10, closer he only taps once to turn toward her.
                Type("hold " + towards() + (Mathf.Abs(enemy.transform.position.x - m_player.transform.position.x) > 1.2f ? " 10" : " 1"));
                Type("Attack");
                Type("wait 30");
            }
            // The limit of 1 gives no extra time: she must already have died during the rounds.
            RunUntil(() => enemy.Stats.Dead, 1, "the witch dies");
            EngineLoop.Run(60);   // the corpse comes to rest
            // He is set 0.3 right of the corpse and 0.2 up, within its reach.
            m_player.transform.position = enemy.transform.position + new Vector3(0.3f, 0.2f, 0f);
            // The item he could pick up must be the corpse's own game object, not loot lying near
            // it.
            RunUntil(() => m_player.Stats.ItemToPickUp != null && m_player.Stats.ItemToPickUp.gameObject == enemy.gameObject, 60, "the player stands at the corpse");
            Type("PickUp");
            RunUntil(() => m_player.Stats.CurrentWeaponType == WeaponType.Enemy && m_player.Stats.CurrentWeapon.gameObject == enemy.gameObject, 60, "the player takes up the corpse");
            // The corpse's loot is set to drop two items.
            Assert.Equal(2, enemy.Components.Loot.NumberOfItemsDropped);
            Assert.True(m_player.Stats.CommandPattern.CanLoot);
            AssertNoExceptions();
        }

        /// <summary>The blob struck splits into smaller blobs that jump off it (BlobAction.Multiply); the halves chase the hero and,
        /// unhit for a while, two that meet merge into a bigger blob again (BlobUtilities, BlobAction.Reassemble).</summary>
        [Fact]
        public void TheBlobSplitsWhenHitAndItsHalvesMerge()
        {
            Enemy blob = EnterRoomWith(CharacterStats.EnemyTypes.Blob, b => Alone(b) && NoGapInItsRoom(b));   // no gap, at whose waypoints the halves would stop
            // The room is kept before the strike, since the halves are searched for in it
            // afterward.
            Room room = GameManager.Instance.CurrentRoom;
            StandBefore(blob, 1.5f);
            // The original position is kept, because the halves are counted within 8 units of it.
            Vector3 at = blob.transform.position;
            Strike(blob);
            // The list is rebuilt on every call, so blobs that split or merge later are seen.
            System.Func<Enemy[]> blobs = () => room.GetComponentsInChildren<Enemy>().Where(e => e.Stats.EnemyType == CharacterStats.EnemyTypes.Blob && Mathf.Abs(e.transform.position.x - at.x) < 8f).ToArray();
            Enemy[] halves = blobs();
            Assert.True(halves.Length >= 2 && halves.All(h => h.Stats.Iteration > 0), "it splits into smaller blobs");
            // The largest Iteration among the halves, the smallest blob size; with halves at
            // Iteration 1, a merged blob at Iteration 0 passes.
            int smallest = halves.Max(h => h.Stats.Iteration);
            // A new blob, not one of the halves, with a lower Iteration than theirs; 60 * 15 is
            // fifteen seconds at 60 frames each.
            RunUntil(() => blobs().Any(b => !halves.Contains(b) && b.Stats.Iteration < smallest), 60 * 15, "two halves merge into a bigger blob");
            // Destroyed halves compare equal to null through Unity's overloaded ==, and at least
            // two must be gone.
            Assert.True(halves.Count(h => h == null) >= 2, "the two that merged are gone");
            AssertNoExceptions();
        }

        /// <summary>The biggest blob holds a bone in its body (BlobAction.AddToLootLog); struck, it splits and the bone falls out.</summary>
        [Fact]
        public void TheBlobCarriesABoneThatFallsOutWhenItSplits()
        {
            Enemy blob = EnterRoomWith(CharacterStats.EnemyTypes.Blob, b => Alone(b) && NoGapInItsRoom(b));
            // Assert.Single returns the one item, so the blob must hold exactly one.
            PickupItem bone = Assert.Single(((BlobAction)blob.Actions).ItemsInBlob);
            // Inside the blob the bone is kept inactive.
            Assert.False(bone.gameObject.activeSelf);
            StandBefore(blob, 1.5f);
            Strike(blob);
            // After the split the bone must be active and parented to the current room.
            Assert.True(bone.gameObject.activeInHierarchy && bone.transform.parent == GameManager.Instance.CurrentRoom.transform, "the bone falls out into the room");
            AssertNoExceptions();
        }

        /// <summary>The player walks up to the blob and strikes it until it is gone (split).</summary>
        void Strike(Enemy blob)
        {
            // At most six rounds; the loop ends as soon as the struck blob compares equal to null,
            // because the split destroys it.
            for (int i = 0; i < 6 && blob != null; i++)
            {
                Type("hold " + (blob.transform.position.x > m_player.transform.position.x ? "MoveRight" : "MoveLeft") + (Mathf.Abs(blob.transform.position.x - m_player.transform.position.x) > 1.2f ? " 10" : " 1"));
                Type("Attack");
                // The wait of 10 is shorter than the witch's 30, since a single hit is enough to
                // split the blob.
                Type("wait 10");
            }
            Assert.True(blob == null, "the blob is struck");
        }
    }
}

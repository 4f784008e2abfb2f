// Combat as play joins it in MasterScene: the monsters that RoomGenerator places on enemy platforms, the player's
// attack (Attack action → AttackCommand → CharacterAction.Attack), an enemy's death, an enemy noticing and hitting the
// player (EnemyDetectionRange → CombatManager → HandleAI), companions paired with enemies, a companion following the
// player through a door, the player's death and respawn.
using System.Collections.Generic;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class CombatTests : SceneTest
    {
        public CombatTests()
        {
            LoadMasterScene("the player lands");
            // The combat roster is static: nothing left over from an earlier run.
            CombatManager.ClearEnemies();
            CombatManager.RemoveAllCompanions();
        }

        /// <summary>The segment's monster spawned at the offset from the player, in the player's room (as MonsterSpawnSpot does).</summary>
        Enemy Monster(float offsetX)
        {
            Character prefab = GameManager.Instance.EnemyLibrary.GetMonsterBySegment(SegmentManager.TowerSegment.DungeonOne);
            var monster = (Enemy)Object.Instantiate(prefab, m_player.transform.position + new Vector3(offsetX, 0f, 0f), Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
            EngineLoop.Run(2);
            return monster;
        }

        /// <summary>The player walks up to the character (MoveRight) and attacks it (Attack) as it comes within his reach
        /// (a monster in the fight comes at him: his blow lands before its own).</summary>
        void WalkUpAndAttack(Character target)
        {
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            EngineLoop.RunUntil(() => target.transform.position.x - m_player.transform.position.x < 1.5f, 300);
            input.Release(RewiredConsts.InputActions.MoveRight);
            Type("Attack");
            Type("wait 30");
        }

        [Fact]
        public void ThePlayersAttackHurtsAMonsterUntilItDies()
        {
            Enemy monster = Monster(0.9f);
            int health = monster.Stats.Health;
            WalkUpAndAttack(monster);
            Assert.Equal(health - 1, monster.Stats.Health);
            Assert.False(monster.Stats.Dead);

            Type("wait 30");
            WalkUpAndAttack(monster);
            Assert.True(monster.Stats.Dead);
            Assert.Equal(0, monster.Stats.Health);
            Assert.True(monster.GetComponent<PickupItem>().DroppedAsLoot);   // the corpse is loot
            Assert.False(CombatManager.ContainsEnemy(monster));
            AssertNoExceptions();
        }

        [Fact]
        public void AMonsterThatSeesThePlayerJoinsTheFightAndHitsHim()
        {
            int teeth = m_player.Stats.TeethCount;
            Enemy monster = Monster(-2.5f);   // behind the player, looking at him
            float start = monster.transform.position.x;
            Assert.True(EngineLoop.RunUntil(() => CombatManager.ContainsEnemy(monster), 60));
            Assert.True(CombatManager.InCombat);
            Assert.Contains(monster, m_player.Stats.GetCurrentFightEnemies());

            Assert.True(EngineLoop.RunUntil(() => m_player.Stats.TeethCount < teeth, 600));
            Assert.True(monster.transform.position.x > start + 1f);   // it came at him
            AssertNoExceptions();
        }

        /// <summary>
        /// The generator's companion (CompanionSettings) spawned beside the player by a CompanionSpawnSpot, and taken
        /// along as the companion dialogue does (AddToPlayerGroup, Follow).
        /// </summary>
        Character Companion(float offsetX)
        {
            var settings = (CompanionSettings)Kit.Get(RoomGenerator.Instance, "m_companionSettings");
            GameObject spotObject = new GameObject("CompanionSpawnSpot");
            spotObject.transform.SetParent(GameManager.Instance.CurrentRoom.transform, false);
            spotObject.transform.position = m_player.transform.position + new Vector3(offsetX, 0f, 0f);
            CompanionSpawnSpot spot = spotObject.AddComponent<CompanionSpawnSpot>();
            spot.Companion = settings.GetCharacter(LocaDatabase.Characters.Hubert);
            Character companion = spot.SpawnCompanion(false);
            EngineLoop.Run(2);
            companion.Actions.AddToPlayerGroup();
            companion.Actions.Follow();
            EngineLoop.Run(10);
            return companion;
        }

        [Fact]
        public void TheCombatManagerSetsACompanionOnTheEnemy()
        {
            Character companion = Companion(-1f);
            Assert.Contains(companion, m_player.Stats.GetCurrentPlayerGroup());
            Enemy monster = Monster(-3.5f);
            Assert.True(EngineLoop.RunUntil(() => CombatManager.ContainsEnemy(monster), 60));
            Assert.True(CombatManager.ContainsCompanion(companion));
            Assert.Same(monster, companion.Stats.TargetCharacter);
            Assert.True(companion.Stats.FollowTargetCharacter);   // an aggressive companion goes for it
            AssertNoExceptions();
        }

        [Fact]
        public void AFollowingCompanionGoesThroughTheDoorWithThePlayer()
        {
            Character companion = Companion(-1f);
            Room hub = GameManager.Instance.CurrentRoom;
            Door door = RightmostDoor(hub);
            Room target = door.TargetRoom;
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            EngineLoop.RunUntil(() => m_player.transform.position.x >= door.transform.position.x - 0.1f, 300);
            input.Release(RewiredConsts.InputActions.MoveRight);
            EngineLoop.Run(30);
            Assert.True(companion.transform.position.x > 2f);   // it followed him to the door

            Type("Up");
            Assert.True(EngineLoop.RunUntil(() => GameManager.Instance.CurrentRoom == target && !GameManager.Instance.InEnterDoor, 600));
            EngineLoop.Run(30);
            Assert.True(companion.gameObject.activeInHierarchy);
            Assert.True(target.RoomCollider.bounds.Contains(new Vector3(companion.transform.position.x, companion.transform.position.y, 0f)));
            Assert.True(Mathf.Abs(companion.transform.position.x - m_player.transform.position.x) < 2f);
            Assert.Equal(WalkBehaviours.MoveToPlayer, companion.Stats.WalkBehaviour);
            AssertNoExceptions();
        }

        [Fact]
        public void KilledByAMonsterThePlayerGetsTheGameOverScreen()
        {
            GameObject gameOver = (GameObject)Kit.Get(UIManager.Instance, "m_GameOverScreen");
            Enemy monster = Monster(-2.5f);
            Assert.True(EngineLoop.RunUntil(() => m_player.Stats.Dead, 1200));
            Assert.False(gameOver.activeSelf);   // not at once: after the death animation
            Assert.True(EngineLoop.RunUntil(() => gameOver.activeSelf, 120));
            Assert.False(CombatManager.ContainsEnemy(monster));   // the fight is over
            AssertNoExceptions();
        }

        [Fact]
        public void TheGeneratorPlacesMonstersOutsideTheStartHub()
        {
            List<Enemy> enemies = Object.FindObjectsOfType<Enemy>(true).ToList();
            Assert.NotEmpty(enemies);
            Assert.DoesNotContain(enemies, e => e.GetComponentInParent<Room>() == GameManager.Instance.SegmentStartHub);
            AssertNoExceptions();
        }
    }
}

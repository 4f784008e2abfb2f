/*
 * Spawns the monster that the enemy library picks for a tower segment at this spot's position,
 * under the given parent.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using static LuckyTower.SegmentManager;
using UnityEngine;

public class MonsterSpawnSpot : MonoBehaviour
{

    public Character SpawnMonster(TowerSegment segment, Transform parent)
    {
        Character result = Instantiate(GameManager.Instance.EnemyLibrary.GetMonsterBySegment(segment), transform.position, Quaternion.identity, parent);

        // When an EnemyPlatform exists on this object or above it, the spawned character, cast to
        // Enemy, and the platform are given references to each other.
        if (UtilityFunctions.TryGetComponentInParent(gameObject, out EnemyPlatform platform))
        {
            //Associate the Enemy with his spawning soon
            (result as Enemy).Platform = platform;
            platform.Enemy = (result as Enemy);
        }

        return result;
    }
}

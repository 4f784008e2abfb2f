/*
 * Links a platform to the enemy found among its children and lets callers kill that enemy, which
 * marks the platform cleared. Blob enemies are destroyed outright, leaving a goo instance and
 * releasing their items, and the first held item is returned. Other enemies go through their die
 * action and lose any armor and helmet, and null is returned.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using Rewired;
using System.Linq;
using UnityEngine;

public class EnemyPlatform : MonoBehaviour
{
    private Enemy m_enemy;
    public Enemy Enemy
    {
        get => m_enemy;
        set => m_enemy = value;
    }

    private bool m_cleared = false;
    public bool Cleared
    {
        get => m_cleared;
        set => m_cleared = value;
    }

    private bool m_initialized;

    private void OnEnable()
    {
        Initialize();
    }

    private void Initialize()
    {
        // Runs only once per platform, and not at all if an enemy was assigned before the platform
        // was enabled.
        if (m_enemy != null || m_initialized)
            return;
        m_enemy = GetComponentInChildren<Enemy>();
        if (m_enemy != null)
        {
            // Back-reference so the enemy can reach its platform.
            m_enemy.Platform = this;
        }

        m_initialized = true;
    }

    public PickupItem KillEnemy()
    {
        if (m_enemy != null)
        {
            m_cleared = true;

            if (m_enemy.Stats.EnemyType == CharacterStats.EnemyTypes.Blob)
            {
                Instantiate(m_enemy.Components.GooPrefab, m_enemy.transform.position, Quaternion.identity, m_enemy.transform.parent);
                m_enemy.InitializeEquipment(0);
                PickupItem item = null;
                // The first item is read before RemoveAllItemsFromBlob empties the blob on the
                // next step.
                if ((m_enemy.Actions as BlobAction).ItemsInBlob.Count > 0)
                    item = (m_enemy.Actions as BlobAction).ItemsInBlob.First();

                (m_enemy.Actions as BlobAction).RemoveAllItemsFromBlob(transform);

                Destroy(m_enemy.gameObject);

                return item;
            }
            else
            {
                m_enemy.Actions.Die();
                if (m_enemy.Stats.HasArmor)
                {
                    m_enemy.Actions.DestroyArmor(true);
                }
                if (m_enemy.Stats.HasHelmet)
                {
                    m_enemy.Actions.DestroyHelmet();
                }
            }
        }
        return null;
    }
}

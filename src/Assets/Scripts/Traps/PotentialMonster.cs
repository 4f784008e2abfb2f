/*
 * Turns a trap into a monster once a transform potion effect reaches it. Every distinct effect it
 * receives is remembered. On transform, a monster prefab is spawned under the level element's
 * parent and given all remembered effects, OnBecomeMonster is raised, and the trap object is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;

public class PotentialMonster : Trap
{
    [SerializeField] private GameObject monsterPrefab;
    [SerializeField] private Vector3 positionOffset = Vector3.zero;
    
    private List<Status> m_currentStatus = new List<Status>();
    private float m_currentEffectTime;
    public Action OnBecomeMonster;
    private Character m_spawnedMonster;

    public void BecomesMonster()
    {
        m_spawnedMonster = Instantiate(monsterPrefab, transform.position + positionOffset, Quaternion.identity, GetComponentInParent<LuckyTower.RoomGeneration.LevelElement>().transform.parent).GetComponent<Character>();
        foreach (var status in m_currentStatus)
        {
            // Every effect uses the time of the latest new effect, and a Kill effect also sets the
            // monster's health to zero.
            m_spawnedMonster.StatusEffects.AddStatusEffect(status, m_currentEffectTime);
            if (status == Status.Kill)
                m_spawnedMonster.Stats.Health = 0;
        }
        OnBecomeMonster?.Invoke();
        Destroy(gameObject);
    }
    
    public override void AddPotionEffect(Status effect, float effectTime)
    {
        if (!m_currentStatus.Contains(effect))
        {
            m_currentStatus.Add(effect);
        }
        else
        {
            return;
        }

        m_currentEffectTime = effectTime;

        if (effect == Status.Transform) BecomesMonster();
    }

}

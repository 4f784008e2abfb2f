/*
 * Fires a row of stompers or hooks one after another at a steady beat. On enable, every trap of
 * the chosen type is moved back to its matching start position and the list is shuffled to set a
 * new firing order. A coroutine then triggers one trap's special attack every m_timeBetweenStomp
 * seconds, cycling through the list without end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RythmTrap : MonoBehaviour
{
    public enum RythmTrapType { stomper, hook }
    
    [SerializeField] private List<Stomper >m_stompers = null;
    [SerializeField] private List<Hook> m_hooks = null;

    [SerializeField] private List<Collider2D> m_damageOnTouch = null;
    [SerializeField] private List<Transform> m_trapPositions = null;

    [Space]
    [Header("Timings")]
    [SerializeField] private float m_timeBetweenStomp = 1f;

    [Header("Rythm Trap Type")]
    [SerializeField] private RythmTrapType m_trapType = RythmTrapType.stomper;

    private Coroutine m_startTrapMovement;

    private float m_accumulatedTime;

    private IEnumerator StartStompers()
    {
        int i = 0;
        while(true)
        {
            if (m_trapType == RythmTrapType.stomper)
                m_stompers[i].StartSpecialStomper();
            else
                m_hooks[i].StartSpecialHook();

            // Wraps round the active list: with three traps the order goes 0, 1, 2, 0 and so on.
            i = (i+1) % (m_trapType == RythmTrapType.stomper ? m_stompers.Count : m_hooks.Count);

            yield return new WaitForSeconds(m_timeBetweenStomp);
        }
    }

    private void ShuffleList<T>(List<T> list)
    {
        System.Random rng = new System.Random();

        // Fisher–Yates shuffle: each step swaps the last unshuffled slot with a random slot at or
        // before it, giving every order an equal chance.
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    private void OnEnable()
    {
        if (m_trapType == RythmTrapType.stomper)
        {
            for (int i = 0; i < m_stompers.Count; ++i)
            {
                m_damageOnTouch[i].enabled = false;
                // Positions are assigned before the shuffle, so every trap keeps its own start
                // point and only the firing order changes.
                m_stompers[i].transform.position = m_trapPositions[i].position;
            }
            StopAllCoroutines();
            ShuffleList(m_stompers);
            m_startTrapMovement = StartCoroutine(StartStompers());
        }
        else
        {
            for (int i = 0; i < m_hooks.Count; ++i)
            {
                m_hooks[i].transform.position = m_trapPositions[i].position;
            }
            StopAllCoroutines();
            ShuffleList(m_hooks);
            m_startTrapMovement = StartCoroutine(StartStompers());
        }
    }
}

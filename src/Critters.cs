/*
 * A critter particle system. When a particle hits an object tagged Player, it stops emitting and
 * shows a smushed critter and an effect at the player's position. The particle object and the
 * effect are destroyed 1.5 seconds later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Critters : MonoBehaviour
{
    [SerializeField] GameObject m_smushedCritter, m_FX;
    public ParticleSystem m_PS;
    public List<ParticleCollisionEvent> collisionEvents;

    void Start()
    {
        m_PS = GetComponent<ParticleSystem>();
        collisionEvents = new List<ParticleCollisionEvent>();
    }

    void OnParticleCollision(GameObject other)
    {
        if (other.tag == "Player")
        {
            var emission = m_PS.emission;
            // A rate of 0 stops new critters from spawning, while particles already alive keep
            // moving until the object is destroyed.
            emission.rateOverTime = 0;
            m_smushedCritter.transform.position = other.transform.localPosition;
            m_FX.transform.position = other.transform.localPosition;
            m_smushedCritter.SetActive(true);
            m_FX.SetActive(true);
            StartCoroutine(DestroyPS());
        }
    }

    IEnumerator DestroyPS()
    {
        yield return new WaitForSeconds(1.5f);
        Destroy(m_PS.gameObject);
        Destroy(m_FX);
    }
}

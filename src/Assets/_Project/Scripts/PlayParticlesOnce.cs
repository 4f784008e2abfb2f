/*
 * On start, replays the assigned particle system with a random seed from 0 to 999, so copies of
 * one prefab do not emit identical patterns.
 */
using UnityEngine;

/// <summary>
/// Restarts a particlesystem with a random seed
/// </summary>
public class PlayParticlesOnce : MonoBehaviour
{
    private ParticleSystem.Particle[] m_Particles;

    public ParticleSystem m_System;

    void Start()
    {
        int r = Random.Range(0, 1000);
        // The system is stopped and cleared first because Unity rejects seed changes while it is
        // playing.
        m_System.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        m_System.randomSeed = (uint)r;
        m_System.Play();
    }
}

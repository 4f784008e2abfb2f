/*
 * Plays an assigned particle system on demand.
 */
using UnityEngine;
public class TriggerParticles : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem m_particleSystem;
    public void TriggerFX()
    {
        m_particleSystem.Play();
    }
}

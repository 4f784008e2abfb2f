/*
 * Turns off emission on the linked particle system and destroys its game object; StopPS is
 * private, so it can only be reached by name, for example from an animation event.
 */
using UnityEngine;

/// <summary>
/// stops ragdolls like the imperialGolem from emitting particles after its death animation
/// </summary>
public class StopParticleSystem : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem m_PS;

    private void StopPS() {
        m_PS.enableEmission = false;
        Destroy(m_PS.gameObject);
    }
}

/*
 * Mirrors a particle object to its character by copying the character's local scale, so an x scale
 * of -1 flips the effect; Character must be set before SetScale runs.
 */
using UnityEngine;
using LuckyTower.CharacterSystem;

/// <summary>
/// This code can be put on ParticleSystems and aligns it in the right direction (for strange player directions)
/// </summary>
public class ParticleAligner : MonoBehaviour
{
    [SerializeField]
    private Character m_character;

    public Character Character
    {
        get
        {
            return m_character;
        }

        set
        {
            m_character = value;
        }
    }

    //gets the direction the player is looking in and sets the particle system accordingly
    public void SetScale() {
        this.gameObject.transform.localScale = Character.transform.localScale;
    }

}

/*
 * Emits footstep particles that match the floor the character walks on. Each frame Update checks
 * whether the character is grounded and whether its animator's "Walking" bool is set, and starts
 * or stops the active system to match. SetGround, called from outside, switches which system is
 * active for a new floor type. When the character is missing or dead, this object destroys itself.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using UnityEngine;

public class TrekParticles : MonoBehaviour
{
    private Character m_character;
    [SerializeField]
    private float m_emitByDistance      = 3f;
    [SerializeField]
    private ParticleSystem m_towerStone;
    [SerializeField]
    private ParticleSystem m_mossyStone;
    [SerializeField]
    private ParticleSystem m_dirt;
    [SerializeField]
    private ParticleSystem m_grass;
    [SerializeField]
    private ParticleSystem m_none;
    [SerializeField]
    private ParticleSystem m_slipperyGoo;
    [SerializeField]
    private ParticleSystem m_stickyGoo;

    /// <summary>
    /// The system currently tied to the floor type; it starts as tower stone and is replaced by
    /// SetGround.
    /// </summary>
    private ParticleSystem m_activeFX;
    private FloorTypes m_currentFloorType;

    private Character Character
    {
        set { m_character = value; }
        get { return m_character; }
    }

    public FloorTypes CurrentFloorType
    {
        get { return m_currentFloorType; }
    }

    void Start()
    {
        m_activeFX = m_towerStone;
        // Falls back to a Character on this object or one of its parents when none is assigned.
        if (!m_character)
        {
            m_character = GetComponentInParent<Character>();
        }
        var emissionModule = m_activeFX.emission;
        emissionModule.rateOverDistance = m_emitByDistance;
    }

    void Update()
    {
        // If the character is gone or dead, the else branch destroys this object instead of only
        // stopping particles.
        if (m_character != null && !m_character.Stats.Dead)
        {
            if (m_character.Utilities.IsGrounded())
            {
                bool _walkBool = m_character.Components.Animator.GetAnimationBool("Walking");
                // Emission is only started when it is currently off, so Play is not called again
                // every frame while walking.
                if (_walkBool && !m_activeFX.enableEmission)
                {
                    EnableParticles();
                }
            }
            // Leaving the ground stops footsteps even if the walk animation is still playing.
            if (!m_character.Utilities.IsGrounded() && m_activeFX.enableEmission)
            {
                DisableParticles();
            }
            if (m_character.Utilities.IsGrounded())
            {
                bool _walkBool = m_character.Components.Animator.GetAnimationBool("Walking");
                // Standing still on the ground also stops emission.
                if (!_walkBool && m_activeFX.enableEmission)
                {
                    DisableParticles();
                }
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }
    // Change current particles to correct floor type
    public void SetGround(FloorTypes floorType)
    {
		// Covers SetGround being called before Start has run.
		if (m_activeFX == null)
        {
            m_activeFX = m_towerStone;
		}
		// The old system is switched off before the switch so the previous surface stops emitting;
		// the new one is not started here, and Update starts it on a later frame if the character
		// is grounded and walking.
		m_activeFX.enableEmission = false;
        m_currentFloorType = floorType;
        switch (floorType)
        {
            case FloorTypes.Stone:
                m_activeFX = m_towerStone;
                break;
            case FloorTypes.MossyStone:
                m_activeFX = m_mossyStone;
                break;
            case FloorTypes.Dirt:
                m_activeFX = m_dirt;
                break;
            case FloorTypes.Grass:
                m_activeFX = m_grass;
                break;
            case FloorTypes.None:
                m_activeFX = m_none;
                break;
            case FloorTypes.StickyGoo:
                m_activeFX = m_stickyGoo;
                break;
            case FloorTypes.SlipperyGoo:
                m_activeFX = m_slipperyGoo;
                break;
            // An unlisted floor type keeps the previous system but still records the new floor
            // type.
            default:
                break;
        }
    }
    
	private void DisableParticles()
    {
        m_activeFX.GetComponent<ParticleSystem>().enableEmission = false;
        // Stop lets particles already emitted finish their lifetime instead of clearing them.
        m_activeFX.GetComponent<ParticleSystem>().Stop();
    }

    private void EnableParticles()
    {
        m_activeFX.GetComponent<ParticleSystem>().enableEmission = true;
        m_activeFX.GetComponent<ParticleSystem>().Play();
    }
}

/*
 * Makes a particle effect settle and stick where it lands. Start moves the object under newParent
 * and gives every particle an infinite lifetime; when hasRoot is set it also restarts playback and
 * destroys oldParent. OnParticleCollision treats the first contact as a bounce. After that, a hit
 * on anything but a wall, stairs or the ground stops rotation and bouncing, while a ground hit
 * pauses the system and moves the object to the first particle's position.
 */
using UnityEngine;

public class FreezeParticlesOnCollision : MonoBehaviour
{
    /// <summary>
    /// This is the buffer GetParticles fills, up to its length; only index 0 is ever read.
    /// </summary>
    private ParticleSystem.Particle[] m_Particles = new ParticleSystem.Particle[1000];
    private ParticleSystem m_ps;

    [SerializeField]
    GameObject newParent;


    [SerializeField]
    GameObject oldParent;

    [SerializeField]
    bool hasRoot;

    /// <summary>
    /// The first collision of any kind only sets this flag; the freeze logic applies from the
    /// second collision on.
    /// </summary>
    bool bounced = false;

    // Start is called before the first frame update
    void Start()
    {
        m_ps = GetComponent<ParticleSystem>();
        if(m_ps == null)
        {
            DebugX.LogError("No particle system on FreezeParticles", DebugX.Team.All);
            Destroy(gameObject);
            return;
        }

        if (hasRoot)
        {
            this.transform.parent = newParent.transform;
            m_ps.playOnAwake = true;
            m_ps.Play();
            if(oldParent != null)
            {
                Destroy(oldParent.gameObject);
            }
        }
        this.transform.parent = newParent.transform;
        var m = m_ps.main;
        // With an infinite lifetime, particles never expire, so a paused system keeps showing them
        // where they stopped.
        m.startLifetime = Mathf.Infinity;
    }

    void OnParticleCollision(GameObject other)
    {
        if (bounced && !(other.CompareTag("Wall") || other.CompareTag("Stairs")))
        {
            if (!other.CompareTag("Ground"))
            {
                var m = m_ps.rotationOverLifetime;
                m.z = 0.0f;
                var coll = m_ps.collision;
                coll.dampen = 1.0f;
                coll.bounce = 0.0f;
            }
            else
            { 
                m_ps.GetParticles(m_Particles);
                m_ps.Pause();
                this.transform.position =  m_Particles[0].position;
            }
        }
        else
        {
            if (!bounced)
            {
                bounced = true;
            }
        }
        
        
    }
}

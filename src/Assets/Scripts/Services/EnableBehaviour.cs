/*
 * Holds a Behaviour and can switch it on or off, falling back to this object's Animator.
 */
using UnityEngine;

public class EnableBehaviour : MonoBehaviour
{
    [SerializeField]
    private Behaviour m_behaviour;
    // Start is called before the first frame update
    void Start()
    {
        // The fallback runs in Start, so an Inspector assignment wins; with neither, Enable and
        // Disable do nothing.
        if(m_behaviour == null)
        {
            m_behaviour = GetComponent<Animator>();
        }

    }

    private void Enable()
    {
        if(m_behaviour != null)
        {
            m_behaviour.enabled = true;
        }
    }

    private void Disable()
    {
        if (m_behaviour != null)
        {
            m_behaviour.enabled = false;
        }
    }
}

/*
 * Decides once, at Start, whether a goo spot appears and which kind it is. Both goo children are
 * hidden first. With chance m_probabilityActive one of them is shown: slow goo with chance
 * m_probabilityGooType, otherwise speed goo, and the other child is destroyed.
 */
using UnityEngine;

public class GooOnFloorActiveProbability : MonoBehaviour
{
    [SerializeField] private float m_probabilityActive = 0.5f;
    [SerializeField] private float m_probabilityGooType = 0.5f;
    [SerializeField] private GameObject m_slowGoo;
    [SerializeField] private GameObject m_speedGoo;
    [SerializeField] private bool m_keepAliveAfterwards;

    /// <summary>
    /// Makes later calls do nothing, so the first call fixes the outcome.
    /// </summary>
    private bool m_initialized;
    
    /// <summary>
    /// Start
    /// </summary>
    private void Start()
    {
        ActivateGoo(m_probabilityActive);
    }

    /// <summary>
    /// Activate goo
    /// </summary>
    /// <param name="probability">The probability</param>
    public void ActivateGoo(float probability)
    {
        if (m_initialized)
        {
            return;
        }
        
        if (m_slowGoo != null)
        {
            m_slowGoo.SetActive(false);
        }

        if (m_speedGoo != null)
        {
            m_speedGoo.SetActive(false);
        }
        
        // Random.value lies in [0, 1], so a probability of 0 always fails the roll.
        if (Random.value >= probability)
        {
            // On a failed roll the whole spot is destroyed, unless m_keepAliveAfterwards keeps the
            // empty holder.
            if (!m_keepAliveAfterwards)
            {
                Destroy(gameObject);
            }

            m_initialized = true;
            return;
        }

        // With no speed goo assigned, slow goo is shown and the type roll is skipped.
        if (m_speedGoo == null)
        {
            m_slowGoo.SetActive(true);
            return;
        }

        if (Random.value < m_probabilityGooType)
        {
            m_slowGoo.SetActive(true);
            Destroy(m_speedGoo);
        }
        else
        {
            m_speedGoo.SetActive(true);
            Destroy(m_slowGoo);
        }

        m_initialized = true;
    }
}

/*
 * Counts player entries into a 2D trigger. Once the count reaches the target, it fires
 * TriggerElements, which Awake links to the inspector event, and destroys its object.
 */
using UnityEngine;

public class TriggerCounter : MonoBehaviour, IElementSender
{
    public bool Blocked { get; set; }
    public System.Action<bool> TriggerElements { get; set; }
    [SerializeField] private int m_count;
    [SerializeField] private int m_targetCount;
    [SerializeField] private LayerMask m_playerLayer;

    [SerializeField] private UnityEngine.Events.UnityEvent m_triggerEvent;
    private void Awake()
    {
        TriggerElements += (x) => m_triggerEvent?.Invoke();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // The collider's layer bit OR-ed into the mask leaves the mask unchanged only when that
        // layer is already in it; for example, layer 8 passes a mask of 256.
        if ((int)m_playerLayer == ((int)m_playerLayer | (1 << collision.gameObject.layer)))
        {
            m_count += 1;
            // The count starts from its serialized value, so a target of zero or less fires on the
            // first entry.
            if (m_count >= m_targetCount)
            {
                TriggerElements?.Invoke(true);
                Destroy(gameObject);
            }
        }
    }

    GameObject IElementSender.gameObject => gameObject;
}

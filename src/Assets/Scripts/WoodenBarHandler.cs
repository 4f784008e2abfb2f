/*
 * Animates a wooden bar down while the player is inside its 2D trigger and up when the player
 * leaves. When Block is set, any trigger entry destroys the bar. DestoyUp destroys it only when
 * m_destroyUp is set, which Disable does while also turning off the collider.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D), typeof(Animator))]
public class WoodenBarHandler : MonoBehaviour
{
    [SerializeField] private bool m_destroyUp;
    public bool Block { get => m_block; set => m_block = value; }
    private bool m_block;

    private Animator m_woodAnimator;

    const string m_playerLayer = "Player";
    const string m_upParam = "barUp";
    const string m_downParam = "barDown";

    public void Initialize()
    {
        GetComponent<Collider2D>().enabled = true;
    }

    public void Disable()
    {
        m_destroyUp = true;
        GetComponent<Collider2D>().enabled = false;
    }

    private void Awake()
    {
        m_woodAnimator = GetComponent<Animator>();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Any collider counts here, not only the player.
        if(m_block)
        {
            Destroy(gameObject);
            return;
        }
        if (collision.gameObject.layer == LayerMask.NameToLayer(m_playerLayer))
        {
            m_woodAnimator.SetTrigger(m_downParam);
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer(m_playerLayer))
        {
            m_woodAnimator.SetTrigger(m_upParam);
        }
    }

    public void DestoyUp()
    {
        if (m_destroyUp)
            Destroy(gameObject);
    }
}

/*
 * Turns a solid floor into an open gap a fixed delay after a Character touches it, through either
 * a physics contact or a trigger. Both paths lead to Crumble, which fires the optional animator
 * trigger at once and starts a coroutine. After the wait, the coroutine disables the floor
 * collider and hides the visual. Two flags keep this to a single run: m_crumbling during the wait
 * and m_activated afterwards.
 */
using System.Collections;
using LuckyTower.CharacterSystem;
using UnityEngine;

/// <summary>
/// A floor over a gap that crumbles when a character steps on it: after a short delay the floor's collider and
/// sprite go and the gap is open. Activated tells whether it has crumbled (until then the gap is no gap).
/// </summary>
public class TrapCrumblingGap : MonoBehaviour
{
    #region Serialized Fields
    [SerializeField, Tooltip("The solid floor over the gap")]
    private Collider2D m_floorCollider;
    [SerializeField, Tooltip("What is seen of the floor; hidden when it has crumbled")]
    private GameObject m_floorVisual;
    [SerializeField] private float m_crumbleDelay = 0.5f;
    [SerializeField] private Animator m_animator;
    [SerializeField] private string m_crumbleTrigger = "Crumble";
    #endregion

    #region Private Fields
    private bool m_activated;
    private bool m_crumbling;
    #endregion

    #region Properties
    /// <summary> True once the floor has crumbled and the gap is open. </summary>
    public bool Activated => m_activated;
    #endregion

    #region Unity Methods
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision != null && collision.gameObject != null && collision.gameObject.GetComponent<Character>() != null)
        {
            Crumble();
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // The trigger path looks at the collider's rigidbody owner, so a Character whose collider
        // sits on a child object still counts.
        GameObject other = collision.attachedRigidbody != null ? collision.attachedRigidbody.gameObject : collision.gameObject;
        if (other.GetComponent<Character>() != null)
        {
            Crumble();
        }
    }
    #endregion

    #region Methods
    /// <summary> Lets the floor crumble (once). </summary>
    public void Crumble()
    {
        // isActiveAndEnabled is checked because StartCoroutine cannot run on an inactive object.
        if (m_activated || m_crumbling || !isActiveAndEnabled)
        {
            return;
        }

        m_crumbling = true;
        if (m_animator != null && !string.IsNullOrEmpty(m_crumbleTrigger))
        {
            m_animator.SetTrigger(m_crumbleTrigger);
        }
        StartCoroutine(CrumbleRoutine());
    }

    private IEnumerator CrumbleRoutine()
    {
        // WaitForSeconds follows scaled time, so the crumble waits while Time.timeScale is 0.
        yield return new WaitForSeconds(m_crumbleDelay);

        if (m_floorCollider != null)
        {
            m_floorCollider.enabled = false;
        }
        if (m_floorVisual != null)
        {
            m_floorVisual.SetActive(false);
        }

        m_crumbling = false;
        m_activated = true;
    }
    #endregion
}

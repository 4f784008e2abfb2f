/*
 * A step that crumbles once when an object on the Player layer enters its trigger. Each step gets
 * a random animator speed at Start, so steps fall at different rates. If m_resetSteps is set,
 * disabling the step clears it and raises the animator's reset flag.
 */
using UnityEngine;
using LuckyTower.RoomGeneration;

public class DungeonEndCrumblingStep : MonoBehaviour
{
    [SerializeField]
    private Room m_roomToDoom;
    [MinMaxSlider(0.1f, 10)]
    [SerializeField]
    private Vector2 m_timeMultiplier = new Vector2(0.5f, 2);

    public bool m_resetSteps;

    private Animator m_animator;
    private bool m_activated;

    private const string m_animEnd = "Doomstep End";

    void Start()
    {
        m_animator = GetComponent<Animator>();
        m_animator.speed = Random.Range(m_timeMultiplier.x, m_timeMultiplier.y);

    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Player") && !m_activated)
        {
            m_activated = true;
            m_animator.SetBool("crumbleNow", true);
        }
    }

    public void ResetAnimator()
    {
        m_activated = false;
        m_animator.SetBool("crumbleNow", false);
    }

    private void OnEnable()
    {
        // Without the reset option, a step that has already crumbled jumps straight to its end
        // animation on re-enable instead of replaying.
        if (m_activated && m_animator != null && !m_resetSteps)
            m_animator.Play(m_animEnd);
    }

    private void OnDisable()
    {
        if (m_resetSteps)
        {
            m_activated = false;
            m_animator.SetBool("reset", true);
        }
    }

}

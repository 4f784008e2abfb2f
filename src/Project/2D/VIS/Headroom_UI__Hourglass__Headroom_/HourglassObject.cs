/*
 * Plays the "Running down" clip stretched to a requested time. Awake stores that clip's length,
 * and StartHourglass sets the speed to length over duration, so a 2 s clip over 10 s runs at 0.2.
 * With no matching clip the length stays 0 and the speed becomes 0.
 */
using UnityEngine;

public class HeadroomHourglass : MonoBehaviour
{
    [SerializeField] private Animator m_animator;

    private float m_clipDuration;
    private const string c_sandAnimationName = "Running down";

    private void Awake()
    {
        if (m_animator == null)
            m_animator = GetComponent<Animator>();

        foreach (AnimationClip clip in m_animator.runtimeAnimatorController.animationClips)
        {
            if (clip.name.Equals(c_sandAnimationName))
            {
                m_clipDuration = clip.length;
            }
        }
    }

    public void StartHourglass(float duration)
    {
        m_animator.speed = m_clipDuration / duration;
        m_animator.Play(c_sandAnimationName);
    }
}

/*
 * Plays a named animator state from the start, optionally first setting a float that tells the
 * animation which side the player is on.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using UnityEngine;

public class TriggerAnimation : MonoBehaviour
{
    /// <summary>
    /// -1 lets Animator.Play pick the first layer that has a state with this name.
    /// </summary>
    [SerializeField]
    private int m_animatorLayer = -1;
    [SerializeField]
    private string c_animationName;
    [SerializeField]
    private bool m_usePlayerDirection;
    [SerializeField]
    private string m_playerDirectionName;

    private Animator m_anim;

    void Start()
    {
        m_anim = GetComponent<Animator>();
    }

    public void PlayAnimationOnce()
    {
        if (m_usePlayerDirection && !string.IsNullOrEmpty(m_playerDirectionName))
        {
            // Player is flipped around that's why < (if the player is left, flip to negative)
            float isLeft = (Player.CurrentPlayer.transform.position.x < transform.position.x) ? -1 : 1;
            LevelElement levelElement;

            // Get grid to determine where to flip, as we're dealing with positioning between room and level space
            float flipParent = UtilityFunctions.TryGetComponentInParent(gameObject, out levelElement) ? (Mathf.Sign(levelElement.transform.localScale.x) > 0f ? 1f : -1f) : 1;

            m_anim.SetFloat(m_playerDirectionName, isLeft * flipParent);
        }
        // Normalized time 0 restarts the state from its beginning even if it is already playing.
        m_anim.Play(c_animationName, m_animatorLayer, 0f);
    }
}

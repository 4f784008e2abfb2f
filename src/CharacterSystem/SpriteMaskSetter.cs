/*
 * Keeps the SpriteMask showing the same sprite as the sibling SpriteRenderer by copying it
 * whenever the parent CharacterAnimator reports a hat or body sprite change. Start subscribes and
 * OnDestroy unsubscribes, both choosing the event by m_Head.
 */
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    [RequireComponent(typeof(SpriteRenderer))]
    [RequireComponent(typeof(SpriteMask))]
    public class SpriteMaskSetter : MonoBehaviour
    {
        [SerializeField] [Tooltip("If true: Updates mask, when HatSprite changes, If false: Updates mask, when BodySprite changes")]
        bool m_Head = true;
        [SerializeField] bool m_updateOnStart;

        private SpriteRenderer m_renderer;
        private SpriteMask m_mask;
        private CharacterAnimator m_animator;

        private void Start()
        {
            m_renderer = GetComponent<SpriteRenderer>();
            m_mask = GetComponent<SpriteMask>();

            m_animator = GetComponentInParent<CharacterAnimator>();
            if (m_animator != null)
            {
                // m_Head must not change between Start and OnDestroy, or the unsubscribe targets
                // the other event.
                if (m_Head) m_animator.OnHatSpriteChange += UpdateMask;
                else m_animator.OnBodySpriteChange += UpdateMask;
            }

            // Without a CharacterAnimator in the parents, this is the only time the mask is set.
            if (m_updateOnStart)
                UpdateMask();
        }

        private void OnDestroy()
        {
            if (m_animator != null)
            {
                if (m_Head) m_animator.OnHatSpriteChange -= UpdateMask;
                else m_animator.OnBodySpriteChange -= UpdateMask;
            }
        }

        private void UpdateMask()
        {
            m_mask.sprite = m_renderer.sprite;
        }
    }
}

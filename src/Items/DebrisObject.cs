/*
 * Fades a sprite's alpha to zero over m_fadeOutTime and then destroys the object. OnEnable starts
 * the fade and OnDisable stops it, optionally destroying the object at once. m_currentTime is
 * never reset, so re-enabling resumes the fade where it stopped.
 */
using UnityEngine;
using System.Collections;

namespace LuckyTower.Items
{
    public class DebrisObject : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer m_fadeOutRenderer;
        [SerializeField]
        private float m_fadeOutTime;
        [SerializeField]
        private bool m_destroyImmediateOnDisable;

        private Coroutine m_fadeOutRoutine;
        private Color m_fadeColor;
        private float m_currentTime;

        private void Awake()
        {
            if (m_fadeOutRenderer == null)
            {
                m_fadeOutRenderer = GetComponent<SpriteRenderer>();
            }
        }

        private void OnEnable()
        {
            if (m_fadeOutRoutine == null)
            {
                m_fadeOutRoutine = StartCoroutine(FadeOut());
            }
        }

        private void OnDisable()
        {
            StopAllCoroutines();
            m_fadeOutRoutine = null;

            if (m_destroyImmediateOnDisable)
            {
                Destroy(gameObject);
            }
        }

        private IEnumerator FadeOut()
        {
            while (m_currentTime < m_fadeOutTime)
            {
                if (m_fadeOutRenderer != null)
                {
                    m_fadeColor = m_fadeOutRenderer.color;
                    // Only alpha changes; alpha = 1 - elapsed/total, and the renderer's RGB is
                    // kept.
                    m_fadeColor.a = 1 - (m_currentTime / m_fadeOutTime);
                    m_fadeOutRenderer.color = m_fadeColor;
                }

                yield return null;

                // Past 60% of the fade, time runs at m_fadeOutTime*0.4 per second. With a 5 s fade
                // the last 2 s pass in 1 s; with a 1 s fade they slow to 0.4 speed.
                m_currentTime += Time.deltaTime * ((m_currentTime / m_fadeOutTime) > .6f ? m_fadeOutTime * 0.4f : 1);
            }

            Destroy(gameObject);
        }
    }
}

/*
 * Draws a full-screen Image overlay whose alpha is animated to fade scenes in and out, in black or
 * white. Instance finds the one in the scene on first use and caches it. On Start the object is
 * moved ten units down the z axis and fades in at once using FadeInDuration and FadeWhite, so
 * those must be set before Start runs. FadeIn, FadeOut and SetAlpha each stop running coroutines
 * first, so the newest request always wins, and UIManager's InSceneFade is held true while a fade
 * runs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace LuckyTower
{
    public class SceneFadeManager : MonoBehaviour
    {
        [SerializeField]
        private Image m_image;

        private bool m_fadeWhite;
        private float m_fadeInDuration = 1f;

        private static SceneFadeManager m_instance;
        public static SceneFadeManager Instance {
            get {
                // Unity's overloaded bool check treats a destroyed object as false, so a stale
                // cached reference triggers a fresh search.
                if (m_instance) {
                    return m_instance;
                } else {
                    m_instance = FindObjectOfType<SceneFadeManager>();

                    if (m_instance) {
                        return m_instance;
                    }
                }

                Debug.LogWarning("No Scene Fade Manager available, but you're trying to access it... Look at your Disable/Destoy methods.");
                return null;
            }
        }

        public bool FadeWhite {
            get {
                return m_fadeWhite;
            }

            set {
                m_fadeWhite = value;
            }
        }

        public float FadeInDuration {
            get {
                return m_fadeInDuration;
            }

            set {
                m_fadeInDuration = value;
            }
        }

        /// <summary>
        /// True only once the overlay is fully opaque, which Fade forces at the end of a fade-out.
        /// </summary>
        public bool IsFaded => m_image.color.a >= 1f;

        private void Start()
        {
            var tmpVec = transform.position;
            tmpVec.z -= 10;
            transform.position = tmpVec;

            FadeIn(FadeInDuration, FadeWhite);
        }

        public void SetAlpha(bool transparent, bool white = false) {
            StopAllCoroutines();
            m_image.color = white ? Color.white : Color.black;

            var tmpColor = m_image.color;
            tmpColor.a = transparent ? 0 : 1;
            m_image.color = tmpColor;
        }

        public void FadeIn(float duration, bool white = false)
        {
            StopAllCoroutines();
            StartCoroutine(Fade(duration, true, white));
        }

        public void FadeOut(float duration, bool white = false)
        {
            StopAllCoroutines();
            StartCoroutine(Fade(duration, false, white));
        }

        private IEnumerator Fade(float duration, bool fadeIn, bool white)
        {
            UIManager.Instance.InSceneFade = true;
            // setting the overlay color
            m_image.color = white && fadeIn ? Color.white :
            white ? new Color(1, 1, 1, 0) :
            fadeIn ? Color.black : Color.clear;

            // A fade always starts from the fixed color chosen above, not from the overlay's
            // current alpha, so a fade-in begins fully opaque even if the screen was already
            // clear.
            var currentColor = m_image.color;

            if (fadeIn) // we were black and we're clearing it up e.g. bringing our scene up
            {
                var targetAlpha = 0;

                while (currentColor.a > targetAlpha)
                {
                    yield return null;

                    // Alpha moves by deltaTime/duration each frame: with duration 0.5 at 60 frames
                    // per second each step removes about 0.033, so the fade takes about 30 frames
                    // and may overshoot below zero before the clamp after the loop.
                    currentColor.a -= Time.deltaTime / duration;
                    m_image.color = currentColor;
                }
            }
            else // we were clear and now we're blacking our screen out
            {
                var targetAlpha = 1;

                while (currentColor.a < targetAlpha)
                {
                    yield return null;

                    currentColor.a += Time.deltaTime / duration;
                    m_image.color = currentColor;
                }
            }

            //Force certain state
            currentColor.a = fadeIn ? 0 : 1;
            m_image.color = currentColor;

            UIManager.Instance.InSceneFade = false;
        }

    }
}

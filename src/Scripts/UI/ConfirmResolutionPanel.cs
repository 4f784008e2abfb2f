/*
 * Shows a dialog that asks the player to keep a change or revert it, and reverts on its own after
 * a countdown. Initialize runs once from Awake. It wires both buttons, registers the panel with
 * the UI manager and starts the countdown, which rewrites the confirm label each frame with
 * localized text and the seconds left. A click, ClosePanel or the countdown running out all end in
 * OnConfirm or OnRevert. That handler fires its callback once, clears it, then plays the disappear
 * animation before destroying the object, or destroys it at once when no Animator is used.
 */
using System;
using System.Collections;
using UnityEngine;

namespace LuckyTower.UI
{
    public class ConfirmResolutionPanel : MonoBehaviour
    {
        /// <summary>
        /// Countdown length in seconds; zero or a negative value means StartRevertTimer never
        /// starts the timer, so nothing reverts automatically.
        /// </summary>
        [SerializeField] private float m_revertTime;
        [SerializeField] private ButtonHandler m_confirmButton;
        [SerializeField] private ButtonHandler m_revertButton;

        /// <summary>
        /// When empty, no Animator is fetched, so closing destroys the panel immediately without
        /// animation.
        /// </summary>
        [SerializeField] private string m_disappearAnimationStateName;

        /// <summary>
        /// Guards against a second Initialize call adding the button handlers again, which would
        /// run OnConfirm or OnRevert twice per click.
        /// </summary>
        private bool m_initialized = false;

        /// <summary>
        /// Non-null once a countdown has started, which stops StartRevertTimer from launching a
        /// second one.
        /// </summary>
        private Coroutine m_revertRoutine;

        #region properties
        /// <summary>
        /// The countdown loop reads m_revertTime on every iteration, so changing it also moves the
        /// end of a running countdown.
        /// </summary>
        public float RevertTime { get => m_revertTime; set => m_revertTime = value; }
        private Animator m_animator;
        #endregion

        private void Awake()
        {
            Initialize();
        }

        public void Initialize()
        {
            if (m_initialized)
                return;

            // Without a state name, m_animator stays null and both close handlers take the
            // immediate Destroy branch.
            if( !string.IsNullOrEmpty(m_disappearAnimationStateName ))
                m_animator = GetComponent<Animator>();

            m_confirmButton.OnClickAction += () =>
            {
                OnConfirm();
            };
            m_revertButton.OnClickAction += () =>
            {
                OnRevert();
            };

            StartRevertTimer();
            m_initialized = true;
        }

        public void StartRevertTimer()
        {
            // The panel registers even when no timer will run; ClosePanel clears this registration
            // again.
            UIManager.Instance.ConfirmPanel = this;

            if (m_revertRoutine != null || m_revertTime <= 0)
                return;

            m_revertRoutine = StartCoroutine(RevertTimer());
        }

        public void ClosePanel(bool revert)
        {
            UIManager.Instance.ConfirmPanel = null;

            if (revert)
                OnRevert();
            else
                OnConfirm();
        }

        IEnumerator RevertTimer()
        {
            // Time is summed with unscaled delta time, so the countdown keeps running while
            // Time.timeScale is zero.
            for (float t = 0f; t < m_revertTime; t += Time.unscaledDeltaTime)
            {
                yield return null;

                // Reads the base text through the LocalizeText key on the confirm label, so the
                // countdown suffix is added to the current language's text.
                DataManager.Instance.GlobalSettings.UILocaDictionary.TryGetValue(m_confirmButton.Settings.ButtonName.GetComponent<LocalizeText>().Key, out GlobalSettings.LocalizedTexts loca);
                string text = loca.GetText();
                // Example: m_revertTime 10 and t 2.3 give CeilToInt(7.7) = 8, so the label reads
                // the base text followed by "(8)".
                m_confirmButton.Settings.ButtonName.text = $"{text} ({Mathf.CeilToInt(m_revertTime - t)})";
            }

            // Reached only when the full time passes without a click; a click destroys the object,
            // and the coroutine stops with it.
            OnRevert();
        }

        private void OnConfirm()
        {
            // The caller gets the Animator, which may be null, and the state name; the callback is
            // cleared so it fires at most once.
            OnConfirmAction?.Invoke(m_animator, m_disappearAnimationStateName);
            OnConfirmAction = null;

            if (m_animator)
            {
                m_animator.Play(m_disappearAnimationStateName);
                // Polls until layer 0 is in the disappear state with normalizedTime of at least 1,
                // meaning one full play, and only then destroys the object.
                UtilityFunctions.WaitUntil(() => m_animator.GetCurrentAnimatorStateInfo(0).IsName(m_disappearAnimationStateName) && m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1, () => Destroy(gameObject), this);
            }
            else
                Destroy(gameObject);
        }

        private void OnRevert()
        {
            // Same sequence as OnConfirm, but for the revert callback.
            OnRevertAction?.Invoke(m_animator, m_disappearAnimationStateName);
            OnRevertAction = null;

            if (m_animator)
            {
                m_animator.Play(m_disappearAnimationStateName);
                UtilityFunctions.WaitUntil(() => m_animator.GetCurrentAnimatorStateInfo(0).IsName(m_disappearAnimationStateName) && m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1, () => Destroy(gameObject), this);
            }
            else
                Destroy(gameObject);
        }

        /// <summary>
        /// Set by whoever opens the panel; each is invoked and then reset to null when its path
        /// closes the panel.
        /// </summary>
        public Action<Animator, string> OnConfirmAction;
        public Action<Animator, string> OnRevertAction;
    }
}

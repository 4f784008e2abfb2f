using System;
using TMPro;
using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// The feedback form of the main menu: opens a Google Form in the browser, with the text typed in the menu filled in.
    /// </summary>
    public class GoogleForm : MonoBehaviour
    {
        #region Fields
        [Tooltip("Address of the form (…/viewform).")]
        [SerializeField] private string m_formUrl = "";
        [Tooltip("Field id of the feedback text in the form (entry.123456).")]
        [SerializeField] private string m_feedbackEntry = "";
        [SerializeField] private TMP_InputField m_feedbackField;
        #endregion

        #region Properties
        public string FormUrl { get => m_formUrl; set => m_formUrl = value; }
        public string FeedbackEntry { get => m_feedbackEntry; set => m_feedbackEntry = value; }
        #endregion

        #region Public Methods
        /// <summary>
        /// The form address with the feedback text filled in.
        /// </summary>
        public string GetFormUrl(string feedback)
        {
            if (string.IsNullOrEmpty(m_feedbackEntry) || string.IsNullOrEmpty(feedback))
            {
                return m_formUrl;
            }

            string separator = m_formUrl.Contains("?") ? "&" : "?";
            return m_formUrl + separator + "usp=pp_url&" + m_feedbackEntry + "=" + Uri.EscapeDataString(feedback);
        }

        /// <summary>
        /// Opens the form in the browser.
        /// </summary>
        public void OpenForm()
        {
            if (string.IsNullOrEmpty(m_formUrl))
            {
                DebugX.LogWarning("GoogleForm has no address.", DebugX.Team.All, this);
                return;
            }

            Application.OpenURL(GetFormUrl(m_feedbackField != null ? m_feedbackField.text : null));
        }
        #endregion
    }
}

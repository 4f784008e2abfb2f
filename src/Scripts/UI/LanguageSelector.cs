/*
 * Runs a language menu in which each button configured in the inspector stands for a locale. Init
 * finds a MainMenuHandler, waits until it reports initialized, reads the saved text language and
 * tints that button, and hooks select, deselect and click handlers to every button. All colour
 * state lives in each button's first highlight image: white when idle, m_currentSetLanguage for
 * the active locale, and the button's highlight colour while selected. A click makes the button
 * active and, unless its locale is None, stores, applies and saves the choice.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace LuckyTower.UI
{
    public class LanguageSelector : MonoBehaviour
    {
        /// <summary>
        /// Pairs a button with the locale it selects; both values come from the inspector.
        /// </summary>
        [System.Serializable]
        public struct LanguageButton
        {
            [SerializeField] private ButtonHandler m_button;
            [SerializeField] private LocaDatabase.Locale m_language;

            public ButtonHandler Button => m_button;
            public LocaDatabase.Locale Language => m_language;
        }

        [SerializeField] private MainMenuHandler m_mainMenuHandler;
        [SerializeField] private Color m_selectedLanguage;
        /// <summary>
        /// Tint marking the button of the language currently in use.
        /// </summary>
        [SerializeField] private Color m_currentSetLanguage;
        [SerializeField] private List<LanguageButton> m_buttons;

        private bool m_initialized = false;

        /// <summary>
        /// Locale whose button keeps the m_currentSetLanguage tint during select and deselect.
        /// </summary>
        private LocaDatabase.Locale m_currentLanguage;

        void Start()
        {
            Init();
        }

        public void Init()
        {
            if (m_initialized)
                return;

            // Falls back to searching parent objects; on failure Init returns before setting
            // m_initialized, so a later call tries again.
            if (!m_mainMenuHandler)
                if (!UtilityFunctions.TryGetComponentInParent<MainMenuHandler>(gameObject, out m_mainMenuHandler))
                {
                    DebugX.LogError("No main menu handler found. Language selection won't work");
                    return;
                }

            // The saved language is read only once the menu handler is initialized, and this runs
            // after the subscriptions below.
            UtilityFunctions.WaitUntil(() => m_mainMenuHandler.Initialized, () => {
                m_currentLanguage = DataManager.Instance.GlobalSettings.TextLanguage;
                SetCurrentLanguageButton(m_currentLanguage);
            }, this);

            // Each lambda captures its own iteration's copy of b, so every button passes its own
            // entry to the handlers.
            foreach (var b in m_buttons)
            {
                b.Button.OnSelectAction += () =>
                {
                    OnSelect(b);
                };
                b.Button.OnDeselectAction += () =>
                {
                    OnDeselect();
                };
                b.Button.OnClickAction += () =>
                {
                    OnButtonClick(b);
                };
            }

            m_initialized = true;
        }

        private void SetCurrentLanguageButton(LocaDatabase.Locale language)
        {
            if (m_buttons.Count == 0)
            {
                DebugX.Log("no language buttons setup in the inspector");
                return;
            }

            // Passing true whitens every button, including the previous active one, before the new
            // one is tinted.
            ResetLanguageColors(true);
            m_currentLanguage = language;
            // m_currentLanguage is updated even when no button matches, so all buttons stay white.
            if (!m_buttons.Any(a => a.Language == m_currentLanguage))
            {
                DebugX.Log($"no button for {m_currentLanguage} linked in inspector");
                return;
            }
            var localizedButton = m_buttons.First(b => b.Language == m_currentLanguage);
            // Only the first highlight image is tinted, so every button needs at least one entry
            // in m_imagesToHighlight.
            localizedButton.Button.m_imagesToHighlight[0].color = m_currentSetLanguage;
        }

        private void ResetLanguageColors(bool resetCurrentLanguage)
        {
            foreach (var button in m_buttons)
            {
                // With false, the active button keeps its tint while all the others return to
                // white.
                if (!resetCurrentLanguage && button.Language == m_currentLanguage)
                    button.Button.m_imagesToHighlight[0].color = m_currentSetLanguage;
                else
                    button.Button.m_imagesToHighlight[0].color = Color.white;
            }
        }

        private void OnSelect(LanguageButton b)
        {
            ResetLanguageColors(false);
            if (b.Language == m_currentLanguage)
                b.Button.m_imagesToHighlight[0].color = m_currentSetLanguage * b.Button.HighlightColor;
            else
                b.Button.m_imagesToHighlight[0].color = b.Button.HighlightColor;
        }

        private void OnDeselect()
        {
            ResetLanguageColors(false);
        }

        private void OnButtonClick(LanguageButton b)
        {
            // The visuals update first, so even a None button becomes the highlighted one.
            SetCurrentLanguageButton(b.Language);

            // None changes only the visuals; nothing is stored or saved.
            if (b.Language == LocaDatabase.Locale.None)
                return;

            // When a GameManager exists, its LocaDatabase also switches language; both branches
            // then store the choice, apply it and save the settings.
            if (GameManager.Instance)
            {
                GameManager.Instance.LocaDatabase.SetTextLanguage(b.Language);

                DataManager.Instance.GlobalSettings.TextLanguage = b.Language;
                // weil es sonst auch nicht seine Wirkung zeigt im spiel selber wenn man im hauptmenü die sprache switcht
                DataManager.Instance.GlobalSettings.UpdateLanguage(b.Language);

                DataManager.Instance.GlobalSettings.Save();
            }
            else
            {
                DataManager.Instance.GlobalSettings.TextLanguage = b.Language;
                DataManager.Instance.GlobalSettings.UpdateLanguage(b.Language);

                DataManager.Instance.GlobalSettings.Save();
            }
        }
    }
}

/*
 * Fills a TMP_Text, or failing that a legacy Text, on the same GameObject with the
 * UILocaDictionary entry for m_key in the current language. Start picks the component, writes the
 * text and subscribes to GlobalSettings.OnUpdateLanguage; OnDestroy unsubscribes. Setting Key
 * rewrites the text immediately.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// This class is to be assigned to every text object to correctly
/// translate its text. It requires the existance of an entry in 
/// the UI loca dictionary for a specific key in order to work.
/// </summary>
public class LocalizeText : MonoBehaviour
{
    [SerializeField]
    private string m_key = string.Empty;
    private TMP_Text m_tmpTextElement;
    private Text m_textElement;
    private Action<LuckyTower.LocaDatabase.Locale> OnUpdateLanguage;

    /// <summary>
    /// Before Start both component fields are null, so UpdateText does nothing yet; Start then
    /// writes the text for the new key.
    /// </summary>
    public string Key { get => m_key; set { m_key = value; UpdateText(DataManager.Instance.GlobalSettings.TextLanguage); } }

    private void Start()
    {
        m_tmpTextElement = GetComponent<TMP_Text>();
        m_textElement = GetComponent<Text>();
        // TMP_Text is checked first, so an object with both components only ever updates the TMP
        // one.
        if (m_tmpTextElement != null)
        {
            //update the current text
            UpdateTMPText(DataManager.Instance.GlobalSettings.TextLanguage);
            //add language update listener
            OnUpdateLanguage = (x) => { UpdateTMPText(x); };
            DataManager.Instance.GlobalSettings.OnUpdateLanguage += OnUpdateLanguage;
            return;
        }
        // The legacy component still gets localized after the error is logged. With neither
        // component, no handler is subscribed.
        if (m_textElement != null)
        {
            //update the current text
            DebugX.LogError("This Object has a regular text element! Please replace with TMP_Text", DebugX.Team.All, gameObject);
            UpdateRegularText(DataManager.Instance.GlobalSettings.TextLanguage);
            //add language update listener
            OnUpdateLanguage = (x) => { UpdateRegularText(x); };
            DataManager.Instance.GlobalSettings.OnUpdateLanguage += OnUpdateLanguage;
            return;
        }
    }

    private void OnDestroy()
    {
        if (OnUpdateLanguage != null && DataManager.Instance != null)
            DataManager.Instance.GlobalSettings.OnUpdateLanguage -= OnUpdateLanguage;
    }

    /// <summary>
    /// Dispatches to whichever component Start found.
    /// </summary>
    public void UpdateText(LuckyTower.LocaDatabase.Locale language)
    {
        if (m_tmpTextElement != null)
        {
            UpdateTMPText(language);
            return;
        }
        if (m_textElement != null)
        {
            UpdateRegularText(language);
            return;
        }
    }

    /// <summary>
    /// Called by OnUpdateLanguage
    /// </summary>
    /// <param name="language"></param>
    private void UpdateRegularText(LuckyTower.LocaDatabase.Locale language)
    {
        // A missing key is only logged, and the element keeps its previous text.
        if (DataManager.Instance.GlobalSettings.UILocaDictionary.TryGetValue(m_key,
        out GlobalSettings.LocalizedTexts loca))
            m_textElement.text = loca.GetText(language);
        else
        {
            DebugX.Log($"Something went wrong! Check key {m_key}");
        }
    }

    /// <summary>
    /// Called by OnUpdateLanguage
    /// </summary>
    /// <param name="language"></param>
    private void UpdateTMPText(LuckyTower.LocaDatabase.Locale language = LuckyTower.LocaDatabase.Locale.None)
    {
        if (DataManager.Instance.GlobalSettings.UILocaDictionary.TryGetValue(m_key,
        out GlobalSettings.LocalizedTexts loca))
            m_tmpTextElement.text = loca.GetText(language);
        else
        {
            DebugX.Log($"Something went wrong! Check key {m_key}");
        }
    }
}

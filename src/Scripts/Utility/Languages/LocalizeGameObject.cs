/*
 * Shows exactly one of several assigned GameObjects, the one for the current text language, and
 * falls back to m_defaultObject when that language has none. Start applies the current language,
 * then subscribes to GlobalSettings.OnUpdateLanguage so later language changes re-run
 * UpdateObject. OnDestroy removes that subscription.
 */
using System;
using UnityEngine;

public class LocalizeGameObject : MonoBehaviour
{
    [SerializeField]
    private GameObject m_defaultObject;
    [SerializeField]
    private GameObject m_enObject, m_deObject, m_frObject, m_esObject, m_ptObject, m_zhObject, m_ruObject, m_itObject;
    /// <summary>
    /// The delegate is kept in a field so the same instance can be removed in OnDestroy; removing a
    /// newly created lambda would leave the handler attached.
    /// </summary>
    private Action<LuckyTower.LocaDatabase.Locale> OnUpdateLanguage;

    private void Start()
    {
        // Only logged. UpdateObject calls m_defaultObject.SetActive without a null check, so the
        // default object must be assigned before Start runs.
        if (m_defaultObject == null)
        {
            DebugX.LogError("PLEASE ASSIGN A DEFAULT OBJECT!");
        }
        UpdateObject(DataManager.Instance.GlobalSettings.TextLanguage);
        OnUpdateLanguage = (x) => { UpdateObject(x); };
        DataManager.Instance.GlobalSettings.OnUpdateLanguage += OnUpdateLanguage;
    }

    private void OnDestroy()
    {
        // OnUpdateLanguage is still null if Start never ran, and DataManager.Instance may already
        // be gone at teardown.
        if (OnUpdateLanguage != null && DataManager.Instance != null)
            DataManager.Instance.GlobalSettings.OnUpdateLanguage -= OnUpdateLanguage;
    }
    /// <summary>
    /// Called by OnUpdateLanguage
    /// </summary>
    /// <param name="language"></param>
    public void UpdateObject(LuckyTower.LocaDatabase.Locale language)
    {
        //disable default and other objects
        m_defaultObject.SetActive(false);
        // Everything is switched off first, so whatever was shown for the previous language is
        // hidden before exactly one object is enabled below.
        if (m_enObject != null)
            m_enObject.SetActive(false);
        if (m_deObject != null)
            m_deObject.SetActive(false);
        if (m_frObject != null)
            m_frObject.SetActive(false);
        if (m_esObject != null)
            m_esObject.SetActive(false);
        if (m_ptObject != null)
            m_ptObject.SetActive(false);
        if (m_zhObject != null)
            m_zhObject.SetActive(false);
        if (m_ruObject != null)
            m_ruObject.SetActive(false);
        if (m_itObject != null)
            m_itObject.SetActive(false);

        //check which object to update
        switch (language)
        {
            // Each case follows the same rule: show the language's object if assigned, otherwise
            // show the default. Example: DE with m_deObject unassigned activates m_defaultObject.
            case LuckyTower.LocaDatabase.Locale.DE:
                if (m_deObject == null)
                {
                    m_defaultObject.SetActive(true);
                    break;
                }
                m_deObject.SetActive(true);
                break;
            case LuckyTower.LocaDatabase.Locale.ES:
                if (m_esObject == null)
                {
                    m_defaultObject.SetActive(true);
                    break;
                }
                m_esObject.SetActive(true);
                break;
            case LuckyTower.LocaDatabase.Locale.FR:
                if (m_frObject == null)
                {
                    m_defaultObject.SetActive(true);
                    break;
                }
                m_frObject.SetActive(true);
                break;
            case LuckyTower.LocaDatabase.Locale.PT:
                if (m_ptObject == null)
                {
                    m_defaultObject.SetActive(true);
                    break;
                }
                m_ptObject.SetActive(true);
                break;
            case LuckyTower.LocaDatabase.Locale.RU:
                if (m_ruObject == null)
                {
                    m_defaultObject.SetActive(true);
                    break;
                }
                m_ruObject.SetActive(true);
                break;
            case LuckyTower.LocaDatabase.Locale.IT:
                if (m_itObject == null)
                {
                    m_defaultObject.SetActive(true);
                    break;
                }
                m_itObject.SetActive(true);
                break;
            case LuckyTower.LocaDatabase.Locale.ZH:
                if (m_zhObject == null)
                {
                    m_defaultObject.SetActive(true);
                    break;
                }
                m_zhObject.SetActive(true);
                break;
            case LuckyTower.LocaDatabase.Locale.EN:
            // EN and any locale without its own case share this branch, so an unlisted locale
            // shows the English object or, failing that, the default.
            default:
                if (m_enObject == null)
                {
                    m_defaultObject.SetActive(true);
                    break;
                }
                m_enObject.SetActive(true);
                break;
        }
    }
}

/*
 * Swaps the sprite on an Image or SpriteRenderer on the same GameObject to match the current text
 * language. The sprite assigned at Start is kept as the fallback for any language whose sprite
 * field is empty. Start applies the current language and subscribes to
 * GlobalSettings.OnUpdateLanguage; OnDestroy unsubscribes. UpdateGraphics routes each change to
 * UpdateImage or UpdateSpriteRenderer, depending on which component exists.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LocalizeImage : MonoBehaviour
{
    [SerializeField]
    private Sprite m_enSprite, m_deSprite, m_frSprite, m_esSprite, m_ptSprite, m_zhSprite, m_ruSprite, m_itSprite;

    /// <summary>
    /// Looked up once in Start. Both stay null if the component is added later, and UpdateGraphics
    /// then does nothing.
    /// </summary>
    private Image m_image;
    private SpriteRenderer m_spriteRenderer;

    /// <summary>
    /// Taken from the component itself, so each language field can stay empty and still show the
    /// original art. It is null when neither component exists.
    /// </summary>
    private Sprite m_defaultSprite;

    private Action<LuckyTower.LocaDatabase.Locale> OnUpdateLanguage;

    private void Start()
    {
        m_image = GetComponent<Image>();
        m_spriteRenderer = GetComponent<SpriteRenderer>();
        if (m_image != null)
        {
            m_defaultSprite = m_image.sprite;
        }
        // This check runs second, so when both components are present the default comes from the
        // SpriteRenderer.
        if (m_spriteRenderer != null)
        {
            m_defaultSprite = m_spriteRenderer.sprite;
        }
        // Must follow the component lookup and default capture above; otherwise UpdateGraphics
        // finds no component and empty fields would have no fallback.
        UpdateGraphics(DataManager.Instance.GlobalSettings.TextLanguage);
        // Stored so OnDestroy can remove this exact delegate instance.
        OnUpdateLanguage = (x) => { UpdateGraphics(x); };
        DataManager.Instance.GlobalSettings.OnUpdateLanguage += OnUpdateLanguage;
    }

    private void OnDestroy()
    {
        if (OnUpdateLanguage != null && DataManager.Instance != null)
            DataManager.Instance.GlobalSettings.OnUpdateLanguage -= OnUpdateLanguage;
    }

    public void UpdateGraphics(LuckyTower.LocaDatabase.Locale language)
    {
        // The Image takes priority and the method returns, so a SpriteRenderer on the same object
        // is never updated.
        if (m_image != null)
        {
            UpdateImage(language);
            return;
        }
        if (m_spriteRenderer != null) {
            UpdateSpriteRenderer(language);
        }
    }

    /// <summary>
    /// Called by OnUpdateLanguage
    /// </summary>
    /// <param name="language"></param>
    public void UpdateImage(LuckyTower.LocaDatabase.Locale language)
    {
        switch (language)
        {
            // Each case uses the language's sprite if assigned, otherwise the captured default.
            // This public method assumes m_image is not null.
            case LuckyTower.LocaDatabase.Locale.EN:
                m_image.sprite = (m_enSprite == null) ? m_defaultSprite : m_enSprite;
                break;
            case LuckyTower.LocaDatabase.Locale.DE:
                m_image.sprite = (m_deSprite == null) ? m_defaultSprite : m_deSprite;
                break;
            case LuckyTower.LocaDatabase.Locale.FR:
                m_image.sprite = (m_frSprite == null) ? m_defaultSprite : m_frSprite;
                break;
            case LuckyTower.LocaDatabase.Locale.ES:
                m_image.sprite = (m_esSprite == null) ? m_defaultSprite : m_esSprite;
                break;
            case LuckyTower.LocaDatabase.Locale.PT:
                m_image.sprite = (m_ptSprite == null) ? m_defaultSprite : m_ptSprite;
                break;
            case LuckyTower.LocaDatabase.Locale.RU:
                m_image.sprite = (m_ruSprite == null) ? m_defaultSprite : m_ruSprite;
                break;
            case LuckyTower.LocaDatabase.Locale.IT:
                m_image.sprite = (m_itSprite == null) ? m_defaultSprite : m_itSprite;
                break;
            case LuckyTower.LocaDatabase.Locale.ZH:
                m_image.sprite = (m_zhSprite == null) ? m_defaultSprite : m_zhSprite;
                break;
            // Locales without a case, such as None, get the English sprite or the default.
            default:
                m_image.sprite = (m_enSprite == null) ? m_defaultSprite : m_enSprite;
                break;
        }
    }

    /// <summary>
    /// Called by OnUpdateLanguage
    /// </summary>
    /// <param name="language"></param>
    public void UpdateSpriteRenderer(LuckyTower.LocaDatabase.Locale language)
    {
        // Same mapping as UpdateImage, applied to the SpriteRenderer. It assumes m_spriteRenderer
        // is not null.
        switch (language)
        {
            case LuckyTower.LocaDatabase.Locale.EN:
                m_spriteRenderer.sprite = (m_enSprite == null) ? m_defaultSprite : m_enSprite;
                break;
            case LuckyTower.LocaDatabase.Locale.DE:
                m_spriteRenderer.sprite = (m_deSprite == null) ? m_defaultSprite : m_deSprite;
                break;
            case LuckyTower.LocaDatabase.Locale.FR:
                m_spriteRenderer.sprite = (m_frSprite == null) ? m_defaultSprite : m_frSprite;
                break;
            case LuckyTower.LocaDatabase.Locale.ES:
                m_spriteRenderer.sprite = (m_esSprite == null) ? m_defaultSprite : m_esSprite;
                break;
            case LuckyTower.LocaDatabase.Locale.PT:
                m_spriteRenderer.sprite = (m_ptSprite == null) ? m_defaultSprite : m_ptSprite;
                break;
            case LuckyTower.LocaDatabase.Locale.RU:
                m_spriteRenderer.sprite = (m_ruSprite == null) ? m_defaultSprite : m_ruSprite;
                break;
            case LuckyTower.LocaDatabase.Locale.IT:
                m_spriteRenderer.sprite = (m_itSprite == null) ? m_defaultSprite : m_itSprite;
                break;
            case LuckyTower.LocaDatabase.Locale.ZH:
                m_spriteRenderer.sprite = (m_zhSprite == null) ? m_defaultSprite : m_zhSprite;
                break;
            default:
                m_spriteRenderer.sprite = (m_enSprite == null) ? m_defaultSprite : m_enSprite;
                break;
        }
    }

}

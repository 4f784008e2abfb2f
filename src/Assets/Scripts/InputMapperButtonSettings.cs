/*
 * Serializable bundle of per-button data for input-mapping buttons: the action id, label, sprite
 * setter and error colour, plus an Image that ButtonHandler fills in at runtime and a click event
 * that receives this bundle.
 */
using LuckyTower;
using LuckyTower.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[System.Serializable]
public class InputMapperButtonSettings
{
    [SerializeField] private RewiredInputHandler.ButtonMapperActions m_inputId;
    public RewiredInputHandler.ButtonMapperActions InputId => m_inputId;
    [SerializeField] private TMP_Text m_buttonName;
    public TMP_Text ButtonName => m_buttonName;
    [SerializeField] private UISetter m_buttonSprite;
    public UISetter ButtonSprite => m_buttonSprite;
    private Image m_buttonImage;
    public Image ButtonImage
    {
        get => m_buttonImage;
        set => m_buttonImage = value;
    }
    [SerializeField] private Color m_errorColor;
    public Color ErrorColor => m_errorColor;

    public UnityEvent<InputMapperButtonSettings> OnClick;
}

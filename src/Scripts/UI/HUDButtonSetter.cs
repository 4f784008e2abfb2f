/*
 * Shows an input prompt as a sprite and a text label. On Start it registers with the UI manager
 * for input-change notifications and unregisters on destroy, skipping both when no manager exists.
 * SetButton updates the SpriteResolver and the label, then notifies listeners.
 */
using RewiredConsts;
using TMPro;
using UnityEngine;
using UnityEngine.U2D.Animation;

namespace LuckyTower.UI
{
    public class HUDButtonSetter : MonoBehaviour, IButtonUpdater
    {
        [SerializeField] private RewiredInputHandler.ButtonMapperActions m_buttonType;
        public RewiredInputHandler.ButtonMapperActions ButtonType { get => m_buttonType; set => m_buttonType = value; }
        [SerializeField] private SpriteResolver m_resolver;
        public SpriteResolver ButtonSprite { get => m_resolver; set => m_resolver = value; }
        [SerializeField] private TMP_Text m_text;
        public TMP_Text ButtonText { get => m_text; set => m_text = value; }

        private void Start()
        {
            RegisterToUIManager();
        }
        private void OnDestroy()
        {
            RemoveFromUIManager();
        }

        public void RegisterToUIManager()
        {
            // Without a manager instance the component never registers, so it gets no input-change
            // updates.
            if (UIManager.Instance != null)
            {
                UIManager.Instance.ListenToInputChange(this);
            }
        }
        public void RemoveFromUIManager()
        {
            if (UIManager.Instance != null)
            {
                UIManager.Instance.StopListenForInputChange(this);
            }
        }

        public void SetButton(string spriteCategory, string spriteName, string buttonName)
        {
            m_resolver.SetCategoryAndLabel(spriteCategory, spriteName);
            // A label may carry a colour after "#": "A#FF0000" shows "A" in red, and a colour that
            // fails to parse falls back to black.
            if (buttonName.Contains("#"))
            {
                string t = buttonName.Split("#")[0];
                string c = buttonName.Split("#")[1];


                m_text.color = ColorUtility.TryParseHtmlString("#" + c, out Color colorr) ? colorr : Color.black;

                buttonName = t;
            }
            else
            {
                // Labels without a colour suffix are always reset to black, so a colour from an
                // earlier call does not carry over.
                m_text.color = Color.black;
            }

            m_text.text = buttonName;
            // Raised after both sprite and text have changed, so listeners see the final state.
            OnUpdateButton?.Invoke();
        }

        public System.Action OnUpdateButton;
    }
}

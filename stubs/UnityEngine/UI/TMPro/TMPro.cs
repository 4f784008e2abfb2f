// Stands in for TextMeshPro (TMPro): TMP_Text and its UGUI/world variants keep their text; TMP_InputField.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Keeps its string.</summary>
    public abstract partial class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }
        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }
    }

    /// <summary>TextMeshPro text on a canvas.</summary>
    public partial class TextMeshProUGUI : TMP_Text { }

    /// <summary>TextMeshPro text in the world.</summary>
    public partial class TextMeshPro : TMP_Text
    {
    }

    /// <summary>A text field: text changes fire onValueChanged; submit fires onSubmit and onEndEdit; focus is kept.</summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class TMP_InputField : Selectable, UnityEngine.EventSystems.ISubmitHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged ?? (m_OnValueChanged = new OnChangeEvent()); } set { m_OnValueChanged = value; } }
        public SubmitEvent onSubmit { get { return m_OnSubmit ?? (m_OnSubmit = new SubmitEvent()); } set { m_OnSubmit = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit ?? (m_OnEndEdit = new SubmitEvent()); } set { m_OnEndEdit = value; } }
        public bool isFocused { get; private set; }

        public string text { get { return m_Text; } set { SetText(value, true); } }

        private void SetText(string value, bool sendCallback)
        {
            string v = value ?? string.Empty;
            if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
            if (m_Text == v) return;
            m_Text = v;
            if (m_TextComponent != null) m_TextComponent.text = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }

        /// <summary>Focuses the field (typing would go to it).</summary>
        public void ActivateInputField() { if (IsActive() && IsInteractable()) { isFocused = true; Select(); } }

        /// <summary>Leaves the field: onEndEdit runs with the text if it was focused.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        public virtual void OnSubmit(UnityEngine.EventSystems.BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused) { ActivateInputField(); return; }
            onSubmit.Invoke(m_Text);
            DeactivateInputField();
        }

        public override void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }
    }
}

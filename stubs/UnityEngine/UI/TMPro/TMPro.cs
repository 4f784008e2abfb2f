// Stands in for TextMeshPro (TMPro): TMP_Text and its UGUI/world variants keep their text; TMP_InputField; font and sprite assets.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Asset : ScriptableObject { }
    public partial class TMP_FontAsset : TMP_Asset { }
    public partial class TMP_SpriteAsset : TMP_Asset { }

    /// <summary>What the text turned into when its "mesh" was built: here, the count of visible characters.</summary>
    public partial class TMP_TextInfo
    {
        public int characterCount;
        public int wordCount;
        public int lineCount;
    }

    /// <summary>Keeps its string; textInfo.characterCount counts the characters outside rich-text tags.</summary>
    public abstract partial class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        private TMP_TextInfo m_textInfo;

        public virtual string text
        {
            get { return m_text; }
            set { if (m_text == value) return; m_text = value ?? string.Empty; ForceMeshUpdate(); }
        }
        public TMP_FontAsset font { get { return m_fontAsset; } set { m_fontAsset = value; } }
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
        public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; } }
        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }
        public TMP_TextInfo textInfo { get { if (m_textInfo == null) ForceMeshUpdate(); return m_textInfo; } }

        /// <summary>Rebuilds textInfo from the current text.</summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            if (m_textInfo == null) m_textInfo = new TMP_TextInfo();
            string s = m_text ?? string.Empty;
            int chars = 0, words = 0, lines = s.Length > 0 ? 1 : 0;
            bool inWord = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '<') { int close = s.IndexOf('>', i + 1); if (close > i) { i = close; continue; } }
                chars++;
                if (c == '\n') lines++;
                bool letter = !char.IsWhiteSpace(c);
                if (letter && !inWord) words++;
                inWord = letter;
            }
            m_textInfo.characterCount = chars;
            m_textInfo.wordCount = words;
            m_textInfo.lineCount = lines;
        }

        public void SetText(string sourceText) { text = sourceText; }
        public void SetText(string sourceText, bool syncTextInputBox) { text = sourceText; }
        public void SetText(string sourceText, float arg0) { text = Format(sourceText, arg0); }
        public void SetText(string sourceText, float arg0, float arg1) { text = Format(sourceText, arg0, arg1); }
        public void SetText(string sourceText, float arg0, float arg1, float arg2) { text = Format(sourceText, arg0, arg1, arg2); }
        public void SetText(StringBuilder sourceText) { text = sourceText == null ? string.Empty : sourceText.ToString(); }

        /// <summary>TMP's own formatting: {n} writes argument n; {n:d} with d digits writes it with d decimals;
        /// {n:00.0}-style patterns pad and round like a .NET custom format.</summary>
        private static string Format(string source, params float[] args)
        {
            if (source == null) return string.Empty;
            var sb = new StringBuilder(source.Length + 8);
            for (int i = 0; i < source.Length; i++)
            {
                int close = source[i] == '{' ? source.IndexOf('}', i + 1) : -1;
                if (close < 0) { sb.Append(source[i]); continue; }
                string spec = source.Substring(i + 1, close - i - 1);
                string indexPart = spec, fmt = null;
                int colon = spec.IndexOf(':');
                if (colon >= 0) { indexPart = spec.Substring(0, colon); fmt = spec.Substring(colon + 1); }
                if (!int.TryParse(indexPart, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) || n < 0 || n >= args.Length)
                { sb.Append(source[i]); continue; }
                float v = args[n];
                if (string.IsNullOrEmpty(fmt)) sb.Append(v.ToString(CultureInfo.InvariantCulture));
                else if (int.TryParse(fmt, NumberStyles.Integer, CultureInfo.InvariantCulture, out int decimals)) sb.Append(v.ToString("F" + decimals, CultureInfo.InvariantCulture));
                else sb.Append(v.ToString(fmt, CultureInfo.InvariantCulture));
                i = close;
            }
            return sb.ToString();
        }
    }

    /// <summary>TextMeshPro text on a canvas.</summary>
    public partial class TextMeshProUGUI : TMP_Text { }

    /// <summary>TextMeshPro text in the world.</summary>
    public partial class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
    }

    /// <summary>A text field: text changes fire onValueChanged; submit fires onSubmit and onEndEdit; focus is kept.</summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class TMP_InputField : Selectable, UnityEngine.EventSystems.ISubmitHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged ?? (m_OnValueChanged = new OnChangeEvent()); } set { m_OnValueChanged = value; } }
        public SubmitEvent onSubmit { get { return m_OnSubmit ?? (m_OnSubmit = new SubmitEvent()); } set { m_OnSubmit = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit ?? (m_OnEndEdit = new SubmitEvent()); } set { m_OnEndEdit = value; } }
        public TMP_Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); } }
        public bool isFocused { get; private set; }

        public string text { get { return m_Text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }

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

// Stand-in for the Unity engine (not available here): TextMesh Pro text and input field (text is stored,
// nothing is drawn; preferred sizes are estimated from the text).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        private string m_text = "";
        private float m_fontSize = 36f;
        private float m_fontSizeMin = 18f;
        private float m_fontSizeMax = 72f;
        private bool m_enableAutoSizing;
        private bool m_isRichText = true;
        private bool m_enableWordWrapping = true;
        private float m_lineSpacing;
        private TMP_FontAsset m_fontAsset;

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        public void SetText(string sourceText, bool syncTextInputBox = true) => text = sourceText;

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set => m_fontAsset = value;
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public float fontSizeMin
        {
            get => m_fontSizeMin;
            set => m_fontSizeMin = value;
        }

        public float fontSizeMax
        {
            get => m_fontSizeMax;
            set => m_fontSizeMax = value;
        }

        public bool enableAutoSizing
        {
            get => m_enableAutoSizing;
            set => m_enableAutoSizing = value;
        }

        public bool richText
        {
            get => m_isRichText;
            set => m_isRichText = value;
        }

        public bool enableWordWrapping
        {
            get => m_enableWordWrapping;
            set => m_enableWordWrapping = value;
        }

        public float lineSpacing
        {
            get => m_lineSpacing;
            set => m_lineSpacing = value;
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }

        // Estimated: lines wrap at the rect's width when word wrapping is on.
        public Vector2 GetPreferredValues() => GetPreferredValues(m_text);

        public Vector2 GetPreferredValues(string text) =>
            new Vector2(TextMeasure.Width(text, m_isRichText, m_fontSize), TextMeasure.Height(text, m_isRichText, m_fontSize, WrapWidth, LineFactor));

        public Vector2 GetPreferredValues(float width, float height) =>
            new Vector2(TextMeasure.Width(m_text, m_isRichText, m_fontSize), TextMeasure.Height(m_text, m_isRichText, m_fontSize, m_enableWordWrapping ? width : 0f, LineFactor));

        private float WrapWidth => m_enableWordWrapping && rectTransform != null ? rectTransform.rect.width : 0f;

        // TMP's lineSpacing is an addition in hundredths of an em.
        private float LineFactor => 1f + m_lineSpacing / 100f;

        public virtual float minWidth => 0f;
        public virtual float preferredWidth => TextMeasure.Width(m_text, m_isRichText, m_fontSize);
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => TextMeasure.Height(m_text, m_isRichText, m_fontSize, WrapWidth, LineFactor);
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";
        private int m_CharacterLimit;
        private ContentType m_ContentType = ContentType.Standard;
        private LineType m_LineType = LineType.SingleLine;
        private bool m_ReadOnly;
        private TMP_Text m_TextComponent;
        private Graphic m_Placeholder;
        [NonSerialized] private bool m_HasFocus;
        [NonSerialized] private int m_CaretPosition;
        [NonSerialized] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [NonSerialized] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [NonSerialized] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [NonSerialized] private SelectionEvent m_OnSelect = new SelectionEvent();
        [NonSerialized] private SelectionEvent m_OnDeselect = new SelectionEvent();

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string value, bool sendCallback)
        {
            value = (value ?? "").Replace("\0", "");
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            m_CaretPosition = Mathf.Min(m_CaretPosition, value.Length);
            if (m_TextComponent != null) m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string('*', value.Length) : value;
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set => m_CharacterLimit = Math.Max(0, value);
        }

        public ContentType contentType
        {
            get => m_ContentType;
            set => m_ContentType = value;
        }

        public LineType lineType
        {
            get => m_LineType;
            set => m_LineType = value;
        }

        public bool readOnly
        {
            get => m_ReadOnly;
            set => m_ReadOnly = value;
        }

        public TMP_Text textComponent
        {
            get => m_TextComponent;
            set => m_TextComponent = value;
        }

        public Graphic placeholder
        {
            get => m_Placeholder;
            set => m_Placeholder = value;
        }

        public int caretPosition
        {
            get => m_CaretPosition;
            set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length);
        }

        public bool isFocused => m_HasFocus;

        public OnChangeEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public SubmitEvent onEndEdit
        {
            get => m_OnEndEdit;
            set => m_OnEndEdit = value;
        }

        public SubmitEvent onSubmit
        {
            get => m_OnSubmit;
            set => m_OnSubmit = value;
        }

        public SelectionEvent onSelect
        {
            get => m_OnSelect;
            set => m_OnSelect = value;
        }

        public SelectionEvent onDeselect
        {
            get => m_OnDeselect;
            set => m_OnDeselect = value;
        }

        public void ActivateInputField()
        {
            if (m_HasFocus) return;
            m_HasFocus = true;
            m_OnSelect.Invoke(m_Text);
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_HasFocus) return;
            m_HasFocus = false;
            m_OnEndEdit.Invoke(m_Text);
            m_OnDeselect.Invoke(m_Text);
        }
    }
}

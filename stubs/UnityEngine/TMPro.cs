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
        public string text { get; set; } = "";
    }
}

// Stand-in for the Unity engine (not available here): the UnityEngine.UI components (graphics keep their state and
// draw nothing; layout is estimated; GraphicRaycaster reports the object the player names as clicked).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private Color m_Color = Color.white;
        private bool m_RaycastTarget = true;
        private Material m_Material;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public virtual Material material
        {
            get => m_Material;
            set => m_Material = value;
        }

        public virtual Material materialForRendering => material;

        public virtual Texture mainTexture => null;

        public RectTransform rectTransform => transform as RectTransform;

        public Canvas canvas => GetComponentInParent<Canvas>();

        public int depth => -1;

        public virtual void SetNativeSize()
        {
        }

        public virtual void SetAllDirty()
        {
        }

        public virtual void SetLayoutDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
        }

        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled && raycastTarget;
    }

    public abstract class MaskableGraphic : Graphic
    {
        private bool m_Maskable = true;

        public bool maskable
        {
            get => m_Maskable;
            set => m_Maskable = value;
        }
    }

    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutSelfController : ILayoutController
    {
    }

    public interface ILayoutGroup : ILayoutController
    {
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        private Sprite m_Sprite;
        private Sprite m_OverrideSprite;
        private Type m_Type = Type.Simple;
        private bool m_PreserveAspect;
        private bool m_FillCenter = true;
        private FillMethod m_FillMethod = FillMethod.Radial360;
        private float m_FillAmount = 1f;
        private bool m_FillClockwise = true;
        private int m_FillOrigin;
        private bool m_UseSpriteMesh;
        private float m_PixelsPerUnitMultiplier = 1f;
        private float m_AlphaHitTestMinimumThreshold;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Sprite overrideSprite
        {
            get => activeSprite;
            set => m_OverrideSprite = value;
        }

        private Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;

        public Type type
        {
            get => m_Type;
            set => m_Type = value;
        }

        public bool preserveAspect
        {
            get => m_PreserveAspect;
            set => m_PreserveAspect = value;
        }

        public bool fillCenter
        {
            get => m_FillCenter;
            set => m_FillCenter = value;
        }

        public FillMethod fillMethod
        {
            get => m_FillMethod;
            set => m_FillMethod = value;
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        public bool fillClockwise
        {
            get => m_FillClockwise;
            set => m_FillClockwise = value;
        }

        public int fillOrigin
        {
            get => m_FillOrigin;
            set => m_FillOrigin = value;
        }

        public bool useSpriteMesh
        {
            get => m_UseSpriteMesh;
            set => m_UseSpriteMesh = value;
        }

        public float pixelsPerUnitMultiplier
        {
            get => m_PixelsPerUnitMultiplier;
            set => m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value);
        }

        public float alphaHitTestMinimumThreshold
        {
            get => m_AlphaHitTestMinimumThreshold;
            set => m_AlphaHitTestMinimumThreshold = value;
        }

        // Sprites here carry no pixels-per-unit, so one sprite pixel is one canvas unit.
        public float pixelsPerUnit => 1f;

        public bool hasBorder => false;

        public override Texture mainTexture => activeSprite != null ? activeSprite.texture : null;

        public override void SetNativeSize()
        {
            var s = activeSprite;
            if (s == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(s.rect.width / pixelsPerUnit, s.rect.height / pixelsPerUnit);
        }

        public virtual float minWidth => 0f;
        public virtual float preferredWidth => activeSprite == null || m_Type == Type.Sliced || m_Type == Type.Tiled ? 0f : activeSprite.rect.width / pixelsPerUnit;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => activeSprite == null || m_Type == Type.Sliced || m_Type == Type.Tiled ? 0f : activeSprite.rect.height / pixelsPerUnit;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }

    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;
        private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => m_Texture;
            set => m_Texture = value;
        }

        public Rect uvRect
        {
            get => m_UVRect;
            set => m_UVRect = value;
        }

        public override Texture mainTexture => m_Texture;

        public override void SetNativeSize()
        {
            if (m_Texture == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(Mathf.RoundToInt(m_Texture.width * m_UVRect.width), Mathf.RoundToInt(m_Texture.height * m_UVRect.height));
        }
    }

    // A rough size for text that is never laid out: each character is half the font size wide (a full font size
    // for CJK and Hangul, a quarter for a space), lines are 1.2 font sizes high, and lines wrap at the given width.
    internal static class TextMeasure
    {
        private const float LineHeight = 1.2f;
        private static readonly Regex Tags = new Regex("<[^<>]*>", RegexOptions.Compiled);
        private static readonly Regex Breaks = new Regex("<br\\s*/?>", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static bool Wide(char c) =>
            (c >= 0x1100 && c <= 0x115F) || (c >= 0x2E80 && c <= 0xA4CF) || (c >= 0xAC00 && c <= 0xD7A3) ||
            (c >= 0xF900 && c <= 0xFAFF) || (c >= 0xFE30 && c <= 0xFE4F) || (c >= 0xFF00 && c <= 0xFF60) || (c >= 0xFFE0 && c <= 0xFFE6);

        private static float CharWidth(char c) => Wide(c) ? 1f : c == ' ' ? 0.25f : 0.5f;

        private static string[] Lines(string text, bool richText)
        {
            if (string.IsNullOrEmpty(text)) return Array.Empty<string>();
            if (richText) text = Tags.Replace(Breaks.Replace(text, "\n"), "");
            return text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        }

        private static float LineWidth(string line, float fontSize)
        {
            float w = 0f;
            foreach (char c in line) w += CharWidth(c);
            return w * fontSize;
        }

        public static float Width(string text, bool richText, float fontSize)
        {
            float max = 0f;
            foreach (var line in Lines(text, richText)) max = Math.Max(max, LineWidth(line, fontSize));
            return max;
        }

        public static float Height(string text, bool richText, float fontSize, float wrapWidth, float lineSpacing = 1f)
        {
            int count = 0;
            foreach (var line in Lines(text, richText))
            {
                float w = LineWidth(line, fontSize);
                count += wrapWidth > 0f && w > wrapWidth ? (int)Math.Ceiling(w / wrapWidth) : 1;
            }
            return count * fontSize * LineHeight * lineSpacing;
        }
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        private string m_Text = "";
        private Font m_Font;
        private int m_FontSize = 14;
        private bool m_RichText = true;
        private float m_LineSpacing = 1f;
        private bool m_BestFit;
        private int m_MinSize = 10;
        private int m_MaxSize = 40;

        // Setting null stores "", as Unity does.
        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public Font font
        {
            get => m_Font;
            set => m_Font = value;
        }

        public int fontSize
        {
            get => m_FontSize;
            set => m_FontSize = value;
        }

        public bool supportRichText
        {
            get => m_RichText;
            set => m_RichText = value;
        }

        public float lineSpacing
        {
            get => m_LineSpacing;
            set => m_LineSpacing = value;
        }

        public bool resizeTextForBestFit
        {
            get => m_BestFit;
            set => m_BestFit = value;
        }

        public int resizeTextMinSize
        {
            get => m_MinSize;
            set => m_MinSize = value;
        }

        public int resizeTextMaxSize
        {
            get => m_MaxSize;
            set => m_MaxSize = value;
        }

        public override Texture mainTexture => null;

        public virtual float minWidth => 0f;
        public virtual float preferredWidth => TextMeasure.Width(m_Text, m_RichText, m_FontSize);
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => TextMeasure.Height(m_Text, m_RichText, m_FontSize, rectTransform.rect.width, m_LineSpacing);
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        private bool m_Interactable = true;
        private Graphic m_TargetGraphic;
        private Transition m_Transition = Transition.ColorTint;

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                var es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set => m_TargetGraphic = value;
        }

        public Image image
        {
            get => m_TargetGraphic as Image;
            set => m_TargetGraphic = value;
        }

        public Transition transition
        {
            get => m_Transition;
            set => m_Transition = value;
        }

        // Interactable unless this or an enabled CanvasGroup above it says otherwise.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            foreach (var g in GetComponentsInParent<CanvasGroup>())
            {
                if (g.enabled && !g.interactable) return false;
            }
            return true;
        }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }

    // onClick is a plain event container: nothing presses buttons here unless OnPointerClick is called.
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [NonSerialized] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public enum ToggleTransition
        {
            None,
            Fade
        }

        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool m_IsOn;
        private Graphic m_Graphic;

        public ToggleTransition toggleTransition = ToggleTransition.Fade;

        [NonSerialized] public ToggleEvent onValueChanged = new ToggleEvent();

        public Graphic graphic
        {
            get => m_Graphic;
            set => m_Graphic = value;
        }

        // Setting a new value raises onValueChanged, as in Unity.
        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    // Content and viewport are serialized, so each gets a blank child from the scene-data stand-in.
    // Positions follow Unity's rules on the stored rects; onValueChanged is raised from LateUpdate when they change.
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private struct Box
        {
            public Vector2 min;
            public Vector2 size;
            public Vector2 max => min + size;
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        private bool m_Horizontal = true;
        private bool m_Vertical = true;
        private MovementType m_MovementType = MovementType.Elastic;
        private float m_Elasticity = 0.1f;
        private bool m_Inertia = true;
        private float m_DecelerationRate = 0.135f;
        private float m_ScrollSensitivity = 1f;
        [NonSerialized] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [NonSerialized] private Vector2 m_Velocity;
        [NonSerialized] private bool m_Dragging;
        [NonSerialized] private Vector2 m_PointerStartCursor;
        [NonSerialized] private Vector2 m_ContentStartPosition;
        [NonSerialized] private bool m_HasPrevData;
        [NonSerialized] private Vector2 m_PrevPosition;
        [NonSerialized] private Box m_PrevContentBounds;
        [NonSerialized] private Box m_PrevViewBounds;

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        public bool horizontal
        {
            get => m_Horizontal;
            set => m_Horizontal = value;
        }

        public bool vertical
        {
            get => m_Vertical;
            set => m_Vertical = value;
        }

        public MovementType movementType
        {
            get => m_MovementType;
            set => m_MovementType = value;
        }

        public float elasticity
        {
            get => m_Elasticity;
            set => m_Elasticity = value;
        }

        public bool inertia
        {
            get => m_Inertia;
            set => m_Inertia = value;
        }

        public float decelerationRate
        {
            get => m_DecelerationRate;
            set => m_DecelerationRate = value;
        }

        public float scrollSensitivity
        {
            get => m_ScrollSensitivity;
            set => m_ScrollSensitivity = value;
        }

        public ScrollRectEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public Vector2 velocity
        {
            get => m_Velocity;
            set => m_Velocity = value;
        }

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        public void StopMovement() => m_Velocity = Vector2.zero;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get => GetNormalizedPosition(0);
            set => SetNormalizedPosition(value, 0);
        }

        public float verticalNormalizedPosition
        {
            get => GetNormalizedPosition(1);
            set => SetNormalizedPosition(value, 1);
        }

        private static float Axis(Vector2 v, int axis) => axis == 0 ? v.x : v.y;

        private Box ViewBounds()
        {
            var r = viewRect.rect;
            return new Box { min = r.position, size = r.size };
        }

        // The content's rect in the view's space; a content smaller than the view counts as the view's size, placed by its pivot.
        private Box ContentBounds()
        {
            if (m_Content == null) return default;
            var r = m_Content.rect;
            Vector2 offset = viewRect.InverseTransformPoint(m_Content.position);
            var size = r.size;
            var center = offset + r.position + size / 2f;
            var excess = ViewBounds().size - size;
            var pivot = m_Content.pivot;
            if (excess.x > 0)
            {
                center.x -= excess.x * (pivot.x - 0.5f);
                size.x += excess.x;
            }
            if (excess.y > 0)
            {
                center.y -= excess.y * (pivot.y - 0.5f);
                size.y += excess.y;
            }
            return new Box { min = center - size / 2f, size = size };
        }

        private float GetNormalizedPosition(int axis)
        {
            var c = ContentBounds();
            var v = ViewBounds();
            float cs = Axis(c.size, axis), vs = Axis(v.size, axis);
            if (cs <= vs || Mathf.Approximately(cs, vs)) return Axis(v.min, axis) > Axis(c.min, axis) ? 1f : 0f;
            return (Axis(v.min, axis) - Axis(c.min, axis)) / (cs - vs);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            var c = ContentBounds();
            var v = ViewBounds();
            float hiddenLength = Axis(c.size, axis) - Axis(v.size, axis);
            float contentBoundsMinPosition = Axis(v.min, axis) - value * hiddenLength;
            var pos = m_Content.anchoredPosition;
            float newPosition = Axis(pos, axis) + contentBoundsMinPosition - Axis(c.min, axis);
            if (Mathf.Abs(Axis(pos, axis) - newPosition) <= 0.01f) return;
            if (axis == 0) pos.x = newPosition;
            else pos.y = newPosition;
            m_Content.anchoredPosition = pos;
            if (axis == 0) m_Velocity.x = 0;
            else m_Velocity.y = 0;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            var current = m_Content.anchoredPosition;
            if (!m_Horizontal) position.x = current.x;
            if (!m_Vertical) position.y = current.y;
            if (position != current) m_Content.anchoredPosition = position;
        }

        // How far the content must move (after moving by delta) to stay inside the view.
        private Vector2 CalculateOffset(Vector2 delta)
        {
            var offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted) return offset;
            var c = ContentBounds();
            var v = ViewBounds();
            var min = c.min + delta;
            var max = c.max + delta;
            if (m_Horizontal)
            {
                float maxOffset = v.max.x - max.x;
                float minOffset = v.min.x - min.x;
                if (minOffset < -0.001f) offset.x = minOffset;
                else if (maxOffset > 0.001f) offset.x = maxOffset;
            }
            if (m_Vertical)
            {
                float maxOffset = v.max.y - max.y;
                float minOffset = v.min.y - min.y;
                if (maxOffset > 0.001f) offset.y = maxOffset;
                else if (minOffset < -0.001f) offset.y = minOffset;
            }
            return offset;
        }

        private static float RubberDelta(float overStretching, float viewSize) =>
            (1 - 1 / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1)) * viewSize * Mathf.Sign(overStretching);

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            m_PointerStartCursor = viewRect.InverseTransformPoint(eventData.position);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            Vector2 cursor = viewRect.InverseTransformPoint(eventData.position);
            var position = m_ContentStartPosition + (cursor - m_PointerStartCursor);
            var offset = CalculateOffset(position - m_Content.anchoredPosition);
            position += offset;
            if (m_MovementType == MovementType.Elastic)
            {
                var view = ViewBounds();
                if (offset.x != 0) position.x -= RubberDelta(offset.x, view.size.x);
                if (offset.y != 0) position.y -= RubberDelta(offset.y, view.size.y);
            }
            SetContentAnchoredPosition(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            var delta = data.scrollDelta;
            // Down is positive for scroll events, while in UI system up is positive.
            delta.y *= -1;
            if (m_Vertical && !m_Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
                delta.x = 0;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
                delta.y = 0;
            }
            var position = m_Content.anchoredPosition + delta * m_ScrollSensitivity;
            if (m_MovementType == MovementType.Clamped) position += CalculateOffset(position - m_Content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        // Content left outside the view returns to it at once (Unity eases it back), then onValueChanged is raised
        // if the content or view moved or changed size since the last frame.
        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            if (!m_Dragging && m_MovementType != MovementType.Unrestricted)
            {
                var offset = CalculateOffset(Vector2.zero);
                if (offset != Vector2.zero)
                {
                    SetContentAnchoredPosition(m_Content.anchoredPosition + offset);
                    m_Velocity = Vector2.zero;
                }
            }
            var c = ContentBounds();
            var v = ViewBounds();
            var pos = m_Content.anchoredPosition;
            if (!m_HasPrevData || pos != m_PrevPosition || c.min != m_PrevContentBounds.min || c.size != m_PrevContentBounds.size
                || v.min != m_PrevViewBounds.min || v.size != m_PrevViewBounds.size)
            {
                m_HasPrevData = true;
                m_PrevPosition = pos;
                m_PrevContentBounds = c;
                m_PrevViewBounds = v;
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }

        protected override void OnDisable()
        {
            m_Dragging = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }

    // Layout sizes given to LayoutUtility; -1 means "not set", as in Unity.
    // Only a field's type in the launcher: nothing reads its layout values.
    public class LayoutElement : UIBehaviour
    {
    }

    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        private FitMode m_HorizontalFit = FitMode.Unconstrained;
        private FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit
        {
            get => m_HorizontalFit;
            set => m_HorizontalFit = value;
        }

        public FitMode verticalFit
        {
            get => m_VerticalFit;
            set => m_VerticalFit = value;
        }

        public virtual void SetLayoutHorizontal() => Fit(0, m_HorizontalFit);

        public virtual void SetLayoutVertical() => Fit(1, m_VerticalFit);

        private void Fit(int axis, FitMode fit)
        {
            if (fit == FitMode.Unconstrained) return;
            var rt = (RectTransform)transform;
            float size = fit == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);

        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);

        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);

        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0);

        public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0));

        public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0);

        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0);

        public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0));

        public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0);

        // The value of the highest-priority enabled layout element that sets it (the largest on a tie).
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null) return 0;
            float value = defaultValue;
            int maxPriority = int.MinValue;
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                int priority = e.layoutPriority;
                if (priority < maxPriority) continue;
                float v = property(e);
                if (v < 0) continue;
                if (priority > maxPriority)
                {
                    value = v;
                    maxPriority = priority;
                }
                else if (v > value)
                {
                    value = v;
                }
            }
            return value;
        }
    }

    // Runs Unity's layout passes at once on a subtree: layout inputs bottom-up, then controllers (ContentSizeFitter) top-down.
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            Calculate(layoutRoot, e => e.CalculateLayoutInputHorizontal());
            Control(layoutRoot, c => c.SetLayoutHorizontal());
            Calculate(layoutRoot, e => e.CalculateLayoutInputVertical());
            Control(layoutRoot, c => c.SetLayoutVertical());
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }

        private static List<T> Enabled<T>(Component rect)
        {
            var list = new List<T>();
            foreach (var c in rect.GetComponents<T>())
            {
                if (!(c is Behaviour b) || b.isActiveAndEnabled) list.Add(c);
            }
            return list;
        }

        private static void Calculate(RectTransform rect, Action<ILayoutElement> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            var elements = Enabled<ILayoutElement>(rect);
            if (elements.Count == 0 && rect.GetComponent<ILayoutGroup>() == null) return;
            for (int i = 0; i < rect.childCount; i++) Calculate(rect.GetChild(i) as RectTransform, action);
            foreach (var e in elements) action(e);
        }

        private static void Control(RectTransform rect, Action<ILayoutController> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            var controllers = Enabled<ILayoutController>(rect);
            if (controllers.Count == 0) return;
            foreach (var c in controllers)
            {
                if (c is ILayoutSelfController) action(c);
            }
            foreach (var c in controllers)
            {
                if (!(c is ILayoutSelfController)) action(c);
            }
            for (int i = 0; i < rect.childCount; i++) Control(rect.GetChild(i) as RectTransform, action);
        }
    }

    // The canvas's raycaster. Nothing is drawn, so it reports the object the player names as clicked:
    // set NextClickTarget and the next Raycast (from any raycaster) adds it, if still active, and clears it.
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects
        {
            None = 0,
            TwoD = 1,
            ThreeD = 2,
            All = 3
        }

        private static GameObject nextClickTarget;

        private bool m_IgnoreReversedGraphics = true;
        private BlockingObjects m_BlockingObjects = BlockingObjects.None;

        public static GameObject NextClickTarget
        {
            get => Volatile.Read(ref nextClickTarget);
            set => Volatile.Write(ref nextClickTarget, value);
        }

        public bool ignoreReversedGraphics
        {
            get => m_IgnoreReversedGraphics;
            set => m_IgnoreReversedGraphics = value;
        }

        public BlockingObjects blockingObjects
        {
            get => m_BlockingObjects;
            set => m_BlockingObjects = value;
        }

        public override Camera eventCamera => null;

        public override int sortOrderPriority => GetComponent<Canvas>() is Canvas c ? c.sortingOrder : base.sortOrderPriority;

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var target = Interlocked.Exchange(ref nextClickTarget, null);
            if (target == null || !target.activeInHierarchy) return;
            resultAppendList.Add(new RaycastResult
            {
                gameObject = target,
                module = this,
                distance = 0f,
                index = resultAppendList.Count,
                worldPosition = target.transform.position,
                screenPosition = eventData != null ? eventData.position : Vector2.zero
            });
        }
    }
}

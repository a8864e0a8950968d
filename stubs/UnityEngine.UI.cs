// Stand-in for Unity's UI module (UnityEngine.UI): components keep what the code sets; there is
// no layout and no rendering.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>Anything drawn: adding one gives its object a RectTransform.</summary>
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic { }
    public class GraphicRaycaster : Behaviour { }
    public class RectMask2D : Behaviour { }

    public class Mask : Behaviour
    {
        public bool showMaskGraphic = true;
    }

    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        /// <summary>
        /// Nothing here clicks, so listeners run only when code calls onClick.Invoke; the engine
        /// also invokes it on a pointer click.
        /// </summary>
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class ScrollRect : Behaviour
    {
        public bool horizontal = true, vertical = true;
        public RectTransform content, viewport;
    }

    public class LayoutElement : Behaviour
    {
        public float minHeight, flexibleWidth, preferredWidth;
    }

    public class VerticalLayoutGroup : Behaviour
    {
        public bool childControlHeight, childControlWidth, childForceExpandWidth, childForceExpandHeight;
        public float spacing;
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public TextAnchor childAlignment;
    }

    public class ContentSizeFitter : Behaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }
        public FitMode verticalFit;
    }
}

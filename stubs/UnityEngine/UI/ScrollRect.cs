// Stand-in for uGUI's ScrollRect, RectMask2D, Mask and CanvasScaler (scroll position and clamping, mask rects; no drawing).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Clamped,
        }

        public enum ScrollbarVisibility
        {
            AutoHide,
        }

        public RectTransform content { internal get; set; }
        public bool horizontal { internal get; set; } = true;
        public bool vertical { internal get; set; } = true;
        public MovementType movementType { internal get; set; }
        public float scrollSensitivity { internal get; set; } = 1f;
        public Scrollbar verticalScrollbar { internal get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { internal get; set; }
        public RectTransform viewport { internal get; set; }

        RectTransform View => viewport != null ? viewport : (RectTransform)transform;

        // Vertical extents of the content and the view in the view's space; content shorter than the view is
        // grown to it from the content's pivot, as the engine does.
        void Bounds(out float cMin, out float cMax, out float vMin, out float vMax)
        {
            Rect v = View.rect;
            vMin = v.yMin;
            vMax = v.yMax;
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            cMin = View.InverseTransformPoint(corners[0]).y;
            cMax = View.InverseTransformPoint(corners[1]).y;
            float excess = (vMax - vMin) - (cMax - cMin);
            if (excess > 0f)
            {
                cMin -= excess * content.pivot.y;
                cMax += excess * (1f - content.pivot.y);
            }
        }

        // 1 = top of the content in view, 0 = bottom.
        public float verticalNormalizedPosition
        {
            get
            {
                if (content == null) return 0f;
                Bounds(out float cMin, out float cMax, out float vMin, out float vMax);
                float hidden = (cMax - cMin) - (vMax - vMin);
                if (hidden <= 0.0001f) return vMin > cMin + 0.0001f ? 1f : 0f;
                return (vMin - cMin) / hidden;
            }
            set
            {
                if (content == null) return;
                Bounds(out float cMin, out float cMax, out float vMin, out float vMax);
                float hidden = (cMax - cMin) - (vMax - vMin);
                Move(vMin - value * hidden - cMin);
            }
        }

        void Move(float dy)
        {
            if (Mathf.Abs(dy) > 0.001f) content.anchoredPosition += new Vector2(0f, dy);
        }

        // Clamped: the content is pulled back inside the view; the scrollbar follows the position.
        void LateUpdate()
        {
            if (content == null || !vertical) return;
            Bounds(out float cMin, out float cMax, out float vMin, out float vMax);
            if (vMax - cMax > 0.001f) Move(vMax - cMax);
            else if (vMin - cMin < -0.001f) Move(vMin - cMin);
            if (verticalScrollbar == null) return;
            float hidden = (cMax - cMin) - (vMax - vMin);
            verticalScrollbar.Set(verticalNormalizedPosition, (vMax - vMin) / Mathf.Max(0.0001f, cMax - cMin));
            verticalScrollbar.gameObject.SetActive(hidden > 0.0001f);
        }

        internal override string Describe() =>
            content == null ? null : "vertical=" + verticalNormalizedPosition.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }

    // Clips its children to its rect: graphics outside are culled and not hit.
    public class RectMask2D : UIBehaviour
    {
        public Vector2Int softness { internal get; set; }

        internal override string Describe() => "softness=" + softness.x + "," + softness.y;
    }

    public class Mask : UIBehaviour { }

    // Overlay canvases here stay at the screen's 1920x1080, the reference the plug-in asks for, so the scale is 1.
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ScaleWithScreenSize,
        }

        public float matchWidthOrHeight { internal get; set; }
        public Vector2 referenceResolution { internal get; set; } = new Vector2(800f, 600f);
        public ScaleMode uiScaleMode { internal get; set; }
    }
}

// Stand-in for the Unity engine's RectTransform and RectTransformUtility (uGUI rect geometry, plain maths).
using System.Globalization;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f);
        Vector2 _sizeDelta = new Vector2(100f, 100f), _anchoredPosition;
        float _z;

        /// <summary>
        /// Unity's anchorMin, anchorMax, sizeDelta, offsetMin and offsetMax getters are public;
        /// here they can be read only within this assembly.
        /// </summary>
        public Vector2 anchorMin { internal get => _anchorMin; set => _anchorMin = value; }
        public Vector2 anchorMax { internal get => _anchorMax; set => _anchorMax = value; }
        public Vector2 pivot { get => _pivot; set => _pivot = value; }
        public Vector2 sizeDelta { internal get => _sizeDelta; set => _sizeDelta = value; }
        public Vector2 anchoredPosition { get => _anchoredPosition; set => _anchoredPosition = value; }

        // offsetMin/Max: the lower-left / upper-right corner relative to the anchors, derived like the engine does.
        public Vector2 offsetMin
        {
            internal get => new Vector2(_anchoredPosition.x - _sizeDelta.x * _pivot.x, _anchoredPosition.y - _sizeDelta.y * _pivot.y);
            set
            {
                Vector2 d = Vector2.Sub(value, offsetMin);
                _sizeDelta = Vector2.Sub(_sizeDelta, d);
                _anchoredPosition += new Vector2(d.x * (1f - _pivot.x), d.y * (1f - _pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            internal get => new Vector2(_anchoredPosition.x + _sizeDelta.x * (1f - _pivot.x), _anchoredPosition.y + _sizeDelta.y * (1f - _pivot.y));
            set
            {
                Vector2 d = Vector2.Sub(value, offsetMax);
                _sizeDelta += d;
                _anchoredPosition += Vector2.Scale(d, _pivot);
            }
        }

        // The root of an overlay canvas covers the screen, so its world coordinates are screen pixels.
        bool IsScreenRoot
        {
            get
            {
                var canvas = GetComponent<Canvas>();
                return canvas != null && canvas.IsRootOverlay;
            }
        }

        // A parent that is not a RectTransform counts as a zero rect.
        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        public Rect rect
        {
            get
            {
                if (IsScreenRoot) return new Rect(-Screen.width * 0.5f, -Screen.height * 0.5f, Screen.width, Screen.height);
                Rect pr = ParentRect;
                var size = new Vector2((_anchorMax.x - _anchorMin.x) * pr.width + _sizeDelta.x,
                                       (_anchorMax.y - _anchorMin.y) * pr.height + _sizeDelta.y);
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        // The pivot's place in the parent: the anchor reference point (anchors lerped by the pivot) plus anchoredPosition.
        public override Vector3 localPosition
        {
            get
            {
                if (IsScreenRoot)
                {
                    var screen = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
                    return parent == null ? screen : parent.InverseTransformPoint(screen);
                }
                Vector2 r = AnchorReference();
                return new Vector3(r.x + _anchoredPosition.x, r.y + _anchoredPosition.y, _z);
            }
            internal set
            {
                if (IsScreenRoot) return;
                Vector2 r = AnchorReference();
                _anchoredPosition = new Vector2(value.x - r.x, value.y - r.y);
                _z = value.z;
            }
        }

        Vector2 AnchorReference()
        {
            Rect pr = ParentRect;
            return new Vector2(pr.xMin + Mathf.Lerp(_anchorMin.x, _anchorMax.x, _pivot.x) * pr.width,
                               pr.yMin + Mathf.Lerp(_anchorMin.y, _anchorMax.y, _pivot.y) * pr.height);
        }

        // Bottom-left, top-left, top-right, bottom-right, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // Unity logs an error and returns when the array is null or has fewer than four
            // elements; this stub does no check, so such an array throws.
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        // The rect in screen pixels (bounding box of the world corners).
        internal Rect ScreenRect()
        {
            var c = new Vector3[4];
            GetWorldCorners(c);
            float x0 = c[0].x, x1 = c[0].x, y0 = c[0].y, y1 = c[0].y;
            foreach (Vector3 v in c)
            {
                x0 = Mathf.Min(x0, v.x); x1 = Mathf.Max(x1, v.x);
                y0 = Mathf.Min(y0, v.y); y1 = Mathf.Max(y1, v.y);
            }
            return Rect.MinMaxRect(x0, y0, x1, y1);
        }

        internal override string Describe()
        {
            Rect s = ScreenRect();
            return string.Format(CultureInfo.InvariantCulture, "rect x={0:0.#} y={1:0.#} w={2:0.#} h={3:0.#}", s.xMin, s.yMin, s.width, s.height);
        }
    }

    public sealed class RectTransformUtility
    {
        RectTransformUtility() { }

        static Vector3 ToWorld(Vector2 screenPoint) => new Vector3(screenPoint.x, screenPoint.y, 0f);

        // Overlay canvases only: the world plane of the UI is the screen, whatever camera is passed.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // This always returns true, whereas Unity returns false when the screen ray misses the
            // rectangle's plane.
            localPoint = rect.InverseTransformPoint(ToWorld(screenPoint));
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            Vector2 local = rect.InverseTransformPoint(ToWorld(screenPoint));
            Rect r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }
}

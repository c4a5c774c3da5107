// Stand-in for uGUI's Graphic, MaskableGraphic, Image and GraphicRaycaster (state and hit-testing; nothing is drawn).
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color _color = Color.white;

        public virtual Color color { get => _color; set => _color = value; }
        public virtual bool raycastTarget { internal get; set; } = true;

        // The tint a Selectable's colour transition lays over the colour (the engine's canvas-renderer colour).
        internal Color tint = Color.white;

        // A graphic needs a RectTransform; the engine adds one in place of a plain Transform.
        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();

        // The nearest enabled canvas above (or on) this graphic.
        internal Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.gameObject.GetComponent<Canvas>() is Canvas c && c.enabled) return c;
                return null;
            }
        }

        // The engine's raycast filters from the graphic up: masks must contain the point, canvas groups must block raycasts.
        internal bool PassesFilters(Vector2 screenPoint)
        {
            bool ignoreGroups = false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (Component c in t.gameObject.Components)
                {
                    if (c is CanvasGroup g && g.enabled && !ignoreGroups)
                    {
                        if (!g.blocksRaycasts) return false;
                        ignoreGroups = g.ignoreParentGroups;
                    }
                    else if ((c is RectMask2D || c is Mask) && ((Behaviour)c).isActiveAndEnabled
                             && !RectTransformUtility.RectangleContainsScreenPoint((RectTransform)t, screenPoint))
                        return false;
                }
            return true;
        }

        // Entirely outside a mask above it: the engine culls it.
        internal bool Clipped
        {
            get
            {
                Rect me = rectTransform.ScreenRect();
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    var m = (Behaviour)t.GetComponent<RectMask2D>() ?? t.GetComponent<Mask>();
                    if (m == null || !m.isActiveAndEnabled) continue;
                    Rect r = ((RectTransform)t).ScreenRect();
                    if (me.xMax <= r.xMin || me.xMin >= r.xMax || me.yMax <= r.yMin || me.yMin >= r.yMax) return true;
                }
                return false;
            }
        }

        internal static string Rgba(Color c) =>
            string.Format(CultureInfo.InvariantCulture, "({0:0.##},{1:0.##},{2:0.##},{3:0.##})", c.r, c.g, c.b, c.a);

        // Colour, tint, the alpha the canvas groups leave, and culling: what a person would see of it.
        internal string Look()
        {
            string s = "color=" + Rgba(color);
            if (tint != Color.white) s += " tint=" + Rgba(tint);
            float a = CanvasGroup.AlphaOf(gameObject);
            if (a < 1f) s += string.Format(CultureInfo.InvariantCulture, " groupAlpha={0:0.##}", a);
            if (Clipped) s += " clipped";
            return s;
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Sliced,
        }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { internal get; set; }
        // Shown in place of sprite while set (a button's sprite swap).
        internal Sprite overrideSprite;

        internal override string Describe() =>
            "sprite=" + (sprite != null ? sprite.Label : "none") + (overrideSprite != null ? " shown=" + overrideSprite.Label : "")
            + " " + Look() + (sprite != null ? " " + type : "")
            + (preserveAspect ? " preserveAspect" : "");
    }

    // Hits the graphics of its canvas under the pointer, as the engine's GraphicRaycaster does for an overlay canvas.
    public class GraphicRaycaster : BaseRaycaster
    {
        internal override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled) return;
            Graphic[] graphics = canvas.GetComponentsInChildren<Graphic>(false);
            int order = canvas.RootSortingOrder;
            // The components are walked in draw order, so the index is the depth: later ones draw on top.
            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic g = graphics[i];
                if (!g.enabled || !g.raycastTarget || g.canvas != canvas) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position)) continue;
                if (!g.PassesFilters(eventData.position)) continue;
                resultAppendList.Add(new RaycastResult
                {
                    module = this, gameObject = g.gameObject, sortingOrder = order, depth = i, index = resultAppendList.Count,
                });
            }
        }
    }
}

// Stand-in for uGUI's auto layout: LayoutElement, LayoutGroup, VerticalLayoutGroup, ContentSizeFitter, LayoutRebuilder
// (children stacked top-down by sibling order, the content sized to them; run each frame and on demand).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public virtual bool ignoreLayout { internal get; set; }
        public virtual float preferredHeight { internal get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { internal get; set; } = new RectOffset(0, 0, 0, 0);

        internal RectTransform rectTransform => (RectTransform)transform;

        // Active children not marked ignoreLayout, in sibling order.
        internal List<RectTransform> LaidOut()
        {
            var list = new List<RectTransform>();
            foreach (Transform t in rectTransform.Children)
            {
                if (!(t is RectTransform rt) || !t.gameObject.activeSelf) continue;
                var le = t.gameObject.GetComponent<LayoutElement>();
                if (le != null && le.enabled && le.ignoreLayout) continue;
                list.Add(rt);
            }
            return list;
        }

        internal abstract float PreferredHeight();
        internal abstract void SetLayout();

        // Like the engine's layout pass before drawing: the group places its children every frame.
        void LateUpdate() => LayoutRebuilder.Rebuild(rectTransform);

        internal override string Describe() => "children=" + LaidOut().Count;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { internal get; set; }
        public bool childControlHeight { internal get; set; } = true;
        public bool childControlWidth { internal get; set; } = true;
        public bool childForceExpandHeight { internal get; set; } = true;
        public bool childForceExpandWidth { internal get; set; } = true;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        // A child's preferred height: its LayoutElement's, a nested group's, else its current height.
        internal static float Preferred(RectTransform rt)
        {
            var le = rt.gameObject.GetComponent<LayoutElement>();
            if (le != null && le.enabled && le.preferredHeight >= 0f) return le.preferredHeight;
            var group = rt.gameObject.GetComponent<LayoutGroup>();
            if (group != null && group.enabled) return group.PreferredHeight();
            // A child with neither a LayoutElement nor a group keeps its current height here,
            // unlike Unity, which asks the child's layout components (for example text or image)
            // and counts 0 when it has none.
            return rt.rect.height;
        }

        float ChildHeight(RectTransform rt) => childControlHeight ? Preferred(rt) : rt.rect.height;

        internal override float PreferredHeight()
        {
            List<RectTransform> children = LaidOut();
            float h = padding.top + padding.bottom + spacing * Mathf.Max(0, children.Count - 1);
            foreach (RectTransform c in children) h += ChildHeight(c);
            return h;
        }

        // Top-down from padding.top: each child anchored at the top-left, placed by the engine's SetChildAlongAxis rule.
        internal override void SetLayout()
        {
            List<RectTransform> children = LaidOut();
            Rect r = rectTransform.rect;
            float inner = r.width - padding.left - padding.right;
            float extra = 0f;
            if (childForceExpandHeight && children.Count > 0)
            {
                float free = r.height - PreferredHeight();
                if (free > 0f) extra = free / children.Count;
            }
            float y = padding.top;
            foreach (RectTransform c in children)
            {
                float w = childControlWidth ? inner : c.rect.width;
                float h = ChildHeight(c) + (childControlHeight ? extra : 0f);
                c.anchorMin = c.anchorMax = new Vector2(0f, 1f);
                Vector2 size = c.sizeDelta, pos = c.anchoredPosition;
                if (childControlWidth) size.x = w;
                if (childControlHeight) size.y = h;
                c.sizeDelta = size;
                pos.x = padding.left + w * c.pivot.x;
                pos.y = -y - h * (1f - c.pivot.y);
                c.anchoredPosition = pos;
                y += h + (childControlHeight ? 0f : extra) + spacing;
            }
        }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            PreferredSize,
        }

        bool _fitsVertically;

        /// <summary>
        /// The assigned mode is ignored, so any assignment turns vertical fitting on, unlike
        /// Unity's ContentSizeFitter, which honours the chosen mode.
        /// </summary>
        public FitMode verticalFit { set => _fitsVertically = true; }

        // The rect's height becomes the layout group's preferred height, with the current anchors.
        internal void Fit()
        {
            var rt = (RectTransform)transform;
            var group = GetComponent<LayoutGroup>();
            if (!_fitsVertically || group == null || !group.enabled) return;
            Rect pr = rt.parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
            Vector2 size = rt.sizeDelta;
            size.y = group.PreferredHeight() - (rt.anchorMax.y - rt.anchorMin.y) * pr.height;
            rt.sizeDelta = size;
        }

        internal override string Describe() => _fitsVertically ? "vertical=PreferredSize" : null;
    }

    public static class LayoutRebuilder
    {
        // Fitters and groups under the root (the root included) are applied top-down.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) => Rebuild(layoutRoot);

        internal static void Rebuild(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) return;
            var fitter = t.gameObject.GetComponent<ContentSizeFitter>();
            if (fitter != null && fitter.enabled) fitter.Fit();
            var group = t.gameObject.GetComponent<LayoutGroup>();
            if (group != null && group.enabled) group.SetLayout();
            foreach (Transform child in t.Children) Rebuild(child);
        }
    }
}

// Stand-in for the Unity engine's Canvas, CanvasGroup and RenderMode (overlay canvases in screen pixels; no rendering).
using System.Globalization;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { internal get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { internal get; set; }

        // A canvas with no canvas above it; an overlay one is sized to the screen.
        internal bool IsRoot
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.gameObject.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }

        internal bool IsRootOverlay => renderMode == RenderMode.ScreenSpaceOverlay && IsRoot;

        // The sorting order that decides what is on top: the root canvas's.
        internal int RootSortingOrder
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.gameObject.GetComponent<Canvas>() is Canvas c) root = c;
                return root.sortingOrder;
            }
        }

        internal override string Describe() => "overlay order=" + sortingOrder;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { internal get; set; } = true;
        public bool interactable { internal get; set; } = true;
        public bool ignoreParentGroups { get; internal set; }

        // Effective alpha of a graphic on go: the product of the enabled groups above it, up to one that ignores its parents.
        internal static float AlphaOf(GameObject go)
        {
            float a = 1f;
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    a *= g.alpha;
                    if (g.ignoreParentGroups) return a;
                }
            return a;
        }

        // Whether the groups above go let interaction through.
        internal static bool AllowsInteraction(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }

        internal override string Describe() =>
            string.Format(CultureInfo.InvariantCulture, "alpha={0:0.##} blocksRaycasts={1} interactable={2}", alpha, blocksRaycasts, interactable);
    }
}

// Stand-in for TextMesh Pro: TMP_Text, TextMeshProUGUI, TMP_FontAsset, TMP_InputField and their enums (text state and
// an estimated text box; no glyphs are drawn).
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
    }

    public enum TextAlignmentOptions
    {
        TopLeft,
        Left,
        Center,
        Bottom,
    }

    public enum TextOverflowModes
    {
        Ellipsis,
    }

    public enum TextWrappingModes
    {
        NoWrap,
        Normal,
    }

    public abstract class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_FontAsset : TMP_Asset { }

    public class TMP_InputField : Selectable { }

    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex Tags = new Regex("<[^>]*>");

        string _text = "";
        Material _sharedMaterial;
        bool _ellipsis;

        public virtual string text { get => _text; set => _text = value ?? ""; }
        public TMP_FontAsset font { get; set; }
        public virtual Material fontSharedMaterial { get => _sharedMaterial ?? font?.material; set => _sharedMaterial = value; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { internal get; set; } = 18f;
        public float fontSizeMax { internal get; set; } = 72f;
        public bool enableAutoSizing { internal get; set; }
        public FontStyles fontStyle { internal get; set; }
        public TextAlignmentOptions alignment { internal get; set; } = TextAlignmentOptions.TopLeft;
        public float characterSpacing { internal get; set; }
        public Color32 outlineColor { internal get; set; }
        public float outlineWidth { internal get; set; }
        // Unset means the text overflows its box; Ellipsis cuts it at the box's width.
        public TextOverflowModes overflowMode { set => _ellipsis = value == TextOverflowModes.Ellipsis; }
        public TextWrappingModes textWrappingMode { internal get; set; } = TextWrappingModes.Normal;

        // The visible characters, line by line (rich-text tags removed).
        string[] Lines => Tags.Replace(_text, "").Split('\n');

        // Text measure: a character is half the size wide, a line 1.2 sizes high.
        static float Width(string line, float size) => line.Length * 0.5f * size;

        int LineCount(float size, float boxWidth)
        {
            if (textWrappingMode == TextWrappingModes.NoWrap || boxWidth <= 0f) return Lines.Length;
            return Lines.Sum(l => Math.Max(1, (int)Math.Ceiling(Width(l, size) / boxWidth)));
        }

        // The size drawn: with auto-sizing the largest size between min and max that fits the box.
        internal float ShownSize
        {
            get
            {
                if (!enableAutoSizing) return fontSize;
                Rect r = rectTransform.rect;
                float size = fontSizeMax;
                while (size > fontSizeMin && (LineCount(size, r.width) * 1.2f * size > r.height
                       || (textWrappingMode == TextWrappingModes.NoWrap && Lines.Max(l => Width(l, size)) > r.width)))
                    size -= 1f;
                return Mathf.Max(size, fontSizeMin);
            }
        }

        // The box the drawn text covers, in the text's local space, placed in its rect by the alignment.
        public Bounds textBounds
        {
            get
            {
                Rect r = rectTransform.rect;
                float size = ShownSize;
                int lines = LineCount(size, r.width);
                float w = _text.Length == 0 ? 0f : Lines.Max(l => Width(l, size));
                if ((_ellipsis || textWrappingMode == TextWrappingModes.Normal) && r.width > 0f) w = Mathf.Min(w, r.width);
                float h = _text.Length == 0 ? 0f : lines * 1.2f * size;
                string a = alignment.ToString();
                float x = a.EndsWith("Left") ? r.xMin + w * 0.5f : r.xMin + r.width * 0.5f;
                float y = a.StartsWith("Top") ? r.yMax - h * 0.5f : a.StartsWith("Bottom") ? r.yMin + h * 0.5f : r.yMin + r.height * 0.5f;
                return new Bounds(new Vector3(x, y, 0f), new Vector3(w, h, 0f));
            }
        }

        internal override string Describe()
        {
            string style = fontStyle == FontStyles.Normal ? "" : " " + fontStyle;
            return string.Format(CultureInfo.InvariantCulture, "\"{0}\" size={1:0.#}{2} {3}", _text.Replace("\n", "\\n"), ShownSize, style, Look())
                + (font != null ? " font=" + font.name : "");
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}

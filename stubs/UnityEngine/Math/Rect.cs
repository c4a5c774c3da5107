// Stand-in for Unity's Rect (plain maths, not the engine).
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        float _x, _y, _w, _h;

        public Rect(float x, float y, float width, float height)
        {
            _x = x;
            _y = y;
            _w = width;
            _h = height;
        }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) =>
            new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

        /// <summary>
        /// Unity's x and y are public; here only code in this assembly can read or set them.
        /// </summary>
        internal float x { get => _x; set => _x = value; }
        internal float y { get => _y; set => _y = value; }
        public float width { get => _w; internal set => _w = value; }
        public float height { get => _h; internal set => _h = value; }
        public Vector2 size => new Vector2(_w, _h);
        public float xMin => _x;
        public float yMin => _y;
        public float xMax => _x + _w;
        public float yMax => _y + _h;
        internal Vector2 position { get => new Vector2(_x, _y); set { _x = value.x; _y = value.y; } }
        internal Vector2 center => new Vector2(_x + _w * 0.5f, _y + _h * 0.5f);

        internal bool Contains(Vector2 point) =>
            point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", _x, _y, _w, _h);
    }
}

// Stand-in for Unity's RectOffset (plain data, not the engine).
namespace UnityEngine
{
    public class RectOffset
    {
        internal int left;
        internal int right;
        internal int top;
        internal int bottom;

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }
}

// Stand-in for Unity's Vector2Int (plain maths, not the engine).
namespace UnityEngine
{
    public struct Vector2Int
    {
        internal int x;
        internal int y;

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }
}

// Stand-in for Unity's Vector4 (plain maths, not the engine).
namespace UnityEngine
{
    public struct Vector4
    {
        internal float x;
        internal float y;
        internal float z;
        internal float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }
}

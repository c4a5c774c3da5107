// Stand-in for Unity's Bounds (plain maths, not the engine).
namespace UnityEngine
{
    /// <summary>
    /// Internal here, while Unity's Bounds constructor is public.
    /// </summary>
    public struct Bounds
    {
        Vector3 _center, _extents;

        internal Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _extents = size * 0.5f;
        }

        public Vector3 center => _center;
        public Vector3 size => _extents * 2f;
        public Vector3 min => _center - _extents;
        public Vector3 max => _center + _extents;

        public override string ToString() => $"Center: {_center}, Extents: {_extents}";
    }
}

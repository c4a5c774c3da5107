// Stand-in for Unity's physics: Physics.Raycast against box colliders, Collider, RaycastHit, Rigidbody, ParticleSystem (no simulation).
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        Ignore,
    }

    public struct RaycastHit
    {
        /// <summary>
        /// Unity's RaycastHit also gives distance, normal and the hit collider publicly; here only
        /// point is public and no collider is recorded.
        /// </summary>
        public Vector3 point { get; internal set; }
        internal float distance;
    }

    public class Collider : Component
    {
        public bool enabled { internal get; set; } = true;

        // Triggers are skipped by a raycast that asks to ignore them.
        internal bool isTrigger;

        // World-space box as min/max corners; false when the collider has no shape.
        internal virtual bool WorldBox(out Vector3 min, out Vector3 max)
        {
            min = max = Vector3.zero;
            return false;
        }
    }

    // Box in local space (center, size), placed axis-aligned in the world with the lossy scale.
    internal class BoxCollider : Collider
    {
        internal Vector3 center;
        internal Vector3 size = Vector3.one;

        internal override bool WorldBox(out Vector3 min, out Vector3 max)
        {
            // Unity's box collider turns with its transform's rotation; this one ignores rotation,
            // so for a rotated object the box here differs from Unity's.
            Vector3 s = transform.lossyScale;
            Vector3 c = transform.position + Vector3.Scale(center, s);
            Vector3 h = Vector3.Scale(size, s) * 0.5f;
            h = new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z));
            min = c - h;
            max = c + h;
            return true;
        }

        internal override string Describe() => "center=" + center + " size=" + size;
    }

    public class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f)
                return false;
            bool found = false;
            foreach (Object o in Object.AllLive)
            {
                if (!(o is Collider col) || col.Destroyed || !col.enabled || !col.gameObject.activeInHierarchy)
                    continue;
                if ((layerMask & (1 << col.gameObject.layer)) == 0)
                    continue;
                if (col.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                    continue;
                // Unity's raycast hits colliders of any shape; here only a collider whose WorldBox
                // returns true, such as BoxCollider, can be hit.
                if (!col.WorldBox(out Vector3 min, out Vector3 max))
                    continue;
                if (!RayBox(origin, dir, min, max, out float t) || t > maxDistance)
                    continue;
                if (found && t >= hitInfo.distance)
                    continue;
                hitInfo = new RaycastHit { point = origin + dir * t, distance = t };
                found = true;
            }
            return found;
        }

        // Slab test; like Unity, a ray that starts inside a box does not hit it.
        static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dd[i]) < 1e-8f)
                {
                    if (oo[i] < lo[i] || oo[i] > hi[i])
                    {
                        t = 0f;
                        return false;
                    }
                    continue;
                }
                float a = (lo[i] - oo[i]) / dd[i], b = (hi[i] - oo[i]) / dd[i];
                tmin = Math.Max(tmin, Math.Min(a, b));
                tmax = Math.Min(tmax, Math.Max(a, b));
            }
            t = tmin;
            return tmax >= tmin && tmin >= 0f;
        }
    }

    public class Rigidbody : Component
    {
    }

    public sealed class ParticleSystem : Component
    {
    }
}

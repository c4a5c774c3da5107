// Stand-in for Unity's Camera (perspective projection from its transform; renders nothing).
using System.Globalization;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        // Set by the scene builder on the camera of the object tagged "MainCamera".
        internal bool isMain;

        public float fieldOfView { get; internal set; } = 60f;

        public float aspect => Screen.width / (float)Screen.height;

        // The first enabled main camera on an active object.
        public static Camera main
        {
            get
            {
                foreach (Object o in AllLive)
                    if (o is Camera c && c.isMain && c.isActiveAndEnabled)
                        return c;
                return null;
            }
        }

        // Screen pixels (origin bottom-left); z = depth along the camera's forward in world units.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = Mathf.Abs(v.z) < 1e-6f ? 1e-6f : v.z;
            float nx = v.x / (z * tanHalf * aspect);
            float ny = v.y / (z * tanHalf);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, v.z);
        }

        // For the host's dump: where the main camera sees a transform.
        internal static string ScreenPointOf(Transform t)
        {
            Camera cam = main;
            if (cam == null || t == null)
                return null;
            Vector3 s = cam.WorldToScreenPoint(t.position);
            if (s.z <= 0f)
                return "behind camera";
            return string.Format(CultureInfo.InvariantCulture, "({0:F0}, {1:F0}) depth {2:F2}", s.x, s.y, s.z);
        }

        internal override string Describe() =>
            string.Format(CultureInfo.InvariantCulture, "{0}pos={1} euler={2} fov={3:0.#}",
                isMain ? "main " : "", transform.position, transform.rotation.eulerAngles, fieldOfView);
    }
}

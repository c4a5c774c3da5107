// Stand-in for Unity's LayerMask (fixed layer table, not the engine).
namespace UnityEngine
{
    public struct LayerMask
    {
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames == null)
                return 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayerInternal(n);
                if (layer >= 0)
                    mask |= 1 << layer;
            }
            return mask;
        }

        // Known layers of the start scene; -1 for an unknown name.
        internal static int NameToLayerInternal(string layerName)
        {
            switch (layerName)
            {
                case "Default": return 0;
                case "character": return 9;
                case "piece": return 10;
                case "terrain": return 11;
                case "static_solid": return 15;
                default: return -1;
            }
        }
    }
}

// Stand-in for the Unity engine's Sprite and SpriteMeshType (a texture to draw; no mesh).
namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect,
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.FullRect, new Vector4(0f, 0f, 0f, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType, Vector4 border)
        {
            return new Sprite { texture = texture };
        }

        // The name shown in dumps: the sprite's own, else its texture's.
        internal string Label => !string.IsNullOrEmpty(name) ? name : texture != null ? "(" + texture.name + ")" : "(unnamed)";
    }
}

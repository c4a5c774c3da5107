// Stand-in for the start scene's materials and textures (from <game>/materials.txt and <game>/textures/) and its
// heightmap ground.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

internal static partial class StartScene
{
    // Scene assets stay loaded after the scene ends: loading it again finds the same materials and textures.
    static readonly Dictionary<string, Material> LoadedMaterials = new Dictionary<string, Material>();
    static readonly Dictionary<string, Texture2D> LoadedTextures = new Dictionary<string, Texture2D>();

    // Lines `NAME: PROPERTY=FILE, PROPERTY=FILE`; each FILE is loaded once as a texture named after it without .png.
    static partial void BuildMaterials()
    {
        GameObject scenery = new GameObject("Scenery");
        GameObject ground = new GameObject("Ground", typeof(Heightmap));
        ground.transform.SetParent(scenery.transform, false);

        string list = GamePath("materials.txt");
        if (!File.Exists(list)) return;
        foreach (string raw in File.ReadAllLines(list))
        {
            int colon = raw.IndexOf(':');
            if (colon < 0 || raw.TrimStart().StartsWith("#")) continue;
            List<string> props = new List<string>();
            List<string> files = new List<string>();
            foreach (string part in raw.Substring(colon + 1).Split(','))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                props.Add(part.Substring(0, eq).Trim());
                files.Add(part.Substring(eq + 1).Trim());
            }
            string name = raw.Substring(0, colon).Trim();
            if (!LoadedMaterials.TryGetValue(name, out Material mat) || mat == null)
            {
                LoadedMaterials[name] = mat = new Material(name, "Standard", props.ToArray());
                for (int i = 0; i < props.Count; i++)
                {
                    if (!LoadedTextures.TryGetValue(files[i], out Texture2D tex) || tex == null)
                        LoadedTextures[files[i]] = tex = LoadTexture(files[i]);
                    mat.SetTexture(props[i], tex);
                }
            }
            GameObject shown = new GameObject(mat.name);
            shown.transform.SetParent(scenery.transform, false);
            shown.AddComponent<SceneRenderer>().material = mat;
        }
    }

    static Texture2D LoadTexture(string file)
    {
        string path = GamePath("textures", file);
        Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, true) { name = Path.GetFileNameWithoutExtension(file) };
        if (!tex.LoadImage(File.ReadAllBytes(path))) throw new InvalidDataException("not an image: " + path);
        return tex;
    }
}

// A scene object drawn with one of the scene's materials (shows it in the host's dump).
internal sealed class SceneRenderer : Component
{
    internal Material material;

    internal override string Describe() => material == null ? "no material" : material.Describe();
}

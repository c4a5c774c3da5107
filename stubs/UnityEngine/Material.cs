// Stand-in for the Unity engine's Material and Shader (named texture properties; nothing is rendered).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        Shader()
        {
        }

        // One stable id per property name, as Unity's.
        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id)) _ids[name] = id = _ids.Count + 1;
            return id;
        }

        internal static string NameOf(int id) => _ids.FirstOrDefault(kv => kv.Value == id).Key;

        // Shaders are shared assets: one object per name.
        internal static Shader Named(string name)
        {
            if (!_shaders.TryGetValue(name, out Shader s) || s == null) _shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        Shader _shader;
        // The shader's texture properties (by id, in declaration order) and what is bound to them.
        List<int> _props = new List<int>();
        Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();

        Material()
        {
        }

        internal Material(string name, string shaderName, params string[] properties)
        {
            this.name = name;
            _shader = Shader.Named(shaderName);
            foreach (string p in properties)
            {
                int id = Shader.PropertyToID(p);
                _props.Add(id);
                _textures[id] = null;
            }
        }

        public Shader shader => _shader;

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public bool HasProperty(int nameID) => _textures.ContainsKey(nameID);

        // A property the shader lacks reads as null, and setting it is ignored (Unity only warns).
        public Texture GetTexture(int nameID) => _textures.TryGetValue(nameID, out Texture t) ? t : null;

        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        public void SetTexture(int nameID, Texture value)
        {
            if (_textures.ContainsKey(nameID)) _textures[nameID] = value;
        }

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);

        internal override string Describe()
        {
            IEnumerable<string> props = _props.Select(id =>
            {
                Texture t = _textures[id];
                return Shader.NameOf(id) + "=" + (t == null ? "none" : t.Describe());
            });
            return name + " " + (_shader == null ? "" : _shader.name) + ": " + string.Join(", ", props);
        }

        internal override void AfterClone()
        {
            _props = new List<int>(_props);
            _textures = new Dictionary<int, Texture>(_textures);
        }
    }
}

// Stand-in for the Unity engine: Material and Shader. A material holds its shader and the properties set on it
// (colours, floats, vectors, textures and their offsets and scales); Shader holds the global values. Nothing is
// drawn, so Shader.Find knows every name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        internal static readonly Dictionary<string, object> _globals = new Dictionary<string, object>();

        Shader(string name) { _name = name; }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public int maximumLOD { get; set; } = int.MaxValue;

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Shader s;
            if (!_shaders.TryGetValue(name, out s) || s == null) _shaders[name] = s = new Shader(name);
            return s;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!_ids.TryGetValue(name, out id)) _ids[name] = id = _ids.Count + 1;
            return id;
        }

        internal static string NameOfID(int id)
        {
            foreach (KeyValuePair<string, int> pair in _ids)
            {
                if (pair.Value == id) return pair.Key;
            }
            return "#" + id;
        }

        public static void SetGlobalColor(string propertyName, Color color) { _globals[propertyName] = color; }

        public static void SetGlobalColor(int nameID, Color color) { SetGlobalColor(NameOfID(nameID), color); }

        public static void SetGlobalFloat(string propertyName, float value) { _globals[propertyName] = value; }

        public static void SetGlobalFloat(int nameID, float value) { SetGlobalFloat(NameOfID(nameID), value); }

        public static void SetGlobalVector(string propertyName, Vector4 vec) { _globals[propertyName] = vec; }

        public static void SetGlobalVector(int nameID, Vector4 vec) { SetGlobalVector(NameOfID(nameID), vec); }

        public static void SetGlobalMatrix(string propertyName, Matrix4x4 mat) { _globals[propertyName] = mat; }

        public static void SetGlobalMatrix(int nameID, Matrix4x4 mat) { SetGlobalMatrix(NameOfID(nameID), mat); }

        public static void SetGlobalTexture(string propertyName, Texture tex) { _globals[propertyName] = tex; }

        public static void SetGlobalTexture(int nameID, Texture tex) { SetGlobalTexture(NameOfID(nameID), tex); }
    }

    public class Material : Object
    {
        Dictionary<string, object> _properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            _name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            _name = source.name;
            _properties = new Dictionary<string, object>(source._properties);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        // True once the property has been given a value.
        public bool HasProperty(string propertyName) { return _properties.ContainsKey(propertyName); }

        public bool HasProperty(int nameID) { return HasProperty(Shader.NameOfID(nameID)); }

        /// <summary>
        /// A property that was never set, or was set with another type, gives the caller's
        /// fallback: clear black for colours, 0 for floats, null for textures, zero offset and unit
        /// scale. In Unity a new material takes these values from the shader's property defaults.
        /// </summary>
        T Get<T>(string key, T fallback)
        {
            object v;
            return _properties.TryGetValue(key, out v) && v is T ? (T)v : fallback;
        }

        public void SetColor(string propertyName, Color color) { _properties[propertyName] = color; }

        public void SetColor(int nameID, Color color) { SetColor(Shader.NameOfID(nameID), color); }

        public Color GetColor(string propertyName) { return Get(propertyName, new Color(0f, 0f, 0f, 0f)); }

        public Color GetColor(int nameID) { return GetColor(Shader.NameOfID(nameID)); }

        public void SetFloat(string propertyName, float value) { _properties[propertyName] = value; }

        public void SetFloat(int nameID, float value) { SetFloat(Shader.NameOfID(nameID), value); }

        public float GetFloat(string propertyName) { return Get(propertyName, 0f); }

        public float GetFloat(int nameID) { return GetFloat(Shader.NameOfID(nameID)); }

        public void SetVector(string propertyName, Vector4 vector) { _properties[propertyName] = vector; }

        public void SetVector(int nameID, Vector4 vector) { SetVector(Shader.NameOfID(nameID), vector); }

        public void SetTexture(string propertyName, Texture texture) { _properties[propertyName] = texture; }

        public void SetTexture(int nameID, Texture texture) { SetTexture(Shader.NameOfID(nameID), texture); }

        public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }

        public void SetTextureOffset(string propertyName, Vector2 offset) { _properties[propertyName + "_Offset"] = offset; }

        public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "_Offset", Vector2.zero); }

        public void SetTextureScale(string propertyName, Vector2 scale) { _properties[propertyName + "_Scale"] = scale; }

        public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "_Scale", Vector2.one); }
    }
}

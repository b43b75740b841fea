// Stand-in for the Unity engine (materials and shaders): Material keeps its property values by name and reads them back; Shader is a named handle with a stable property id table.
using System.Collections.Generic;
using System.Collections.Immutable;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int globalMaximumLOD = int.MaxValue;
        public int maximumLOD = int.MaxValue;

        internal Shader() { }

        public int renderQueue => 2000;
        public bool isSupported => true;

        // No shader assets exist here: any name finds a shader handle, the same one for the same name.
        public static Shader Find(string name)
        {
            lock (found)
            {
                if (!found.TryGetValue(name, out Shader shader) || shader == null)
                {
                    shader = new Shader();
                    shader.name = name;
                    found[name] = shader;
                }
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }

        internal static string NameOfID(int id)
        {
            lock (ids)
            {
                foreach (KeyValuePair<string, int> pair in ids)
                    if (pair.Value == id)
                        return pair.Key;
                return "#" + id;
            }
        }

        public static void WarmupAllShaders() { }
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
    }

    public class Material : Object
    {
        // Immutable stores: a copy made by Instantiate (a field copy) never shares later writes.
        private ImmutableDictionary<string, object> values = ImmutableDictionary<string, object>.Empty;
        private ImmutableHashSet<string> keywords = ImmutableHashSet<string>.Empty;
        private Shader shaderRef;
        private int queue = -1;
        internal Renderer owner;

        internal Material() { }

        public Material(Shader shader)
        {
            if (shader == null)
                throw new System.ArgumentNullException(nameof(shader));
            shaderRef = shader;
            name = shader.name;
        }

        public Material(Material source)
        {
            if (source == null)
                throw new System.ArgumentNullException(nameof(source));
            shaderRef = source.shaderRef;
            values = source.values;
            keywords = source.keywords;
            queue = source.queue;
            name = source.name;
        }

        public Shader shader
        {
            get { return shaderRef; }
            set { shaderRef = value; }
        }

        public int renderQueue
        {
            get { return queue >= 0 ? queue : (shaderRef != null ? shaderRef.renderQueue : 2000); }
            set { queue = value; }
        }

        public string[] shaderKeywords
        {
            get { return new List<string>(keywords).ToArray(); }
            set { keywords = ImmutableHashSet.CreateRange(value ?? new string[0]); }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        private void Put(string key, object value) { values = values.SetItem(key, value); }

        private T Get<T>(string key, T fallback)
        {
            return values.TryGetValue(key, out object v) && v is T t ? t : fallback;
        }

        private static string Key(int id) { return Shader.NameOfID(id); }

        public bool HasProperty(string name) { return values.ContainsKey(name); }
        public bool HasProperty(int nameID) { return HasProperty(Key(nameID)); }

        public void SetColor(string name, Color value) { Put(name, value); }
        public void SetColor(int nameID, Color value) { SetColor(Key(nameID), value); }
        public Color GetColor(string name) { return Get(name, default(Color)); }
        public Color GetColor(int nameID) { return GetColor(Key(nameID)); }

        public void SetFloat(string name, float value) { Put(name, value); }
        public void SetFloat(int nameID, float value) { SetFloat(Key(nameID), value); }
        public float GetFloat(string name) { return values.TryGetValue(name, out object v) && v is int i ? i : Get(name, 0f); }
        public float GetFloat(int nameID) { return GetFloat(Key(nameID)); }

        public void SetInt(string name, int value) { Put(name, value); }
        public void SetInt(int nameID, int value) { SetInt(Key(nameID), value); }
        public int GetInt(string name) { return values.TryGetValue(name, out object v) && v is float f ? (int)f : Get(name, 0); }
        public int GetInt(int nameID) { return GetInt(Key(nameID)); }

        public void SetVector(string name, Vector4 value) { Put(name, value); }
        public void SetVector(int nameID, Vector4 value) { SetVector(Key(nameID), value); }
        public Vector4 GetVector(string name) { return Get(name, default(Vector4)); }
        public Vector4 GetVector(int nameID) { return GetVector(Key(nameID)); }

        public void SetMatrix(string name, Matrix4x4 value) { Put(name, value); }
        public Matrix4x4 GetMatrix(string name) { return Get(name, default(Matrix4x4)); }

        public void SetTexture(string name, Texture value) { Put(name, value); }
        public void SetTexture(int nameID, Texture value) { SetTexture(Key(nameID), value); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public Texture GetTexture(int nameID) { return GetTexture(Key(nameID)); }

        public void SetTextureOffset(string name, Vector2 value) { Put(name + "\u0001offset", value); }
        public Vector2 GetTextureOffset(string name) { return Get(name + "\u0001offset", Vector2.zero); }
        public void SetTextureScale(string name, Vector2 value) { Put(name + "\u0001scale", value); }
        public Vector2 GetTextureScale(string name) { return Get(name + "\u0001scale", new Vector2(1f, 1f)); }

        public void EnableKeyword(string keyword) { keywords = keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords = keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }

        public void CopyPropertiesFromMaterial(Material source)
        {
            values = source.values;
            keywords = source.keywords;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool isEmpty => values.Count == 0;
        public void Clear() { values.Clear(); }
        public void SetColor(string name, Color value) { values[name] = value; }
        public Color GetColor(string name) { return values.TryGetValue(name, out object v) ? (Color)v : default(Color); }
        public void SetFloat(string name, float value) { values[name] = value; }
        public float GetFloat(string name) { return values.TryGetValue(name, out object v) ? (float)v : 0f; }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public Vector4 GetVector(string name) { return values.TryGetValue(name, out object v) ? (Vector4)v : default(Vector4); }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public Texture GetTexture(string name) { return values.TryGetValue(name, out object v) ? (Texture)v : null; }
    }
}

namespace UnityEngine.Rendering
{
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }

    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

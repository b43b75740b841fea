// Stand-in for the Unity engine (materials and shaders): Material keeps its property values by name and reads them back; Shader is a named handle.
using System.Collections.Generic;
using System.Collections.Immutable;

namespace UnityEngine
{
    /// <summary>
    /// Shaders are cached by name under a lock. A Material's getters return a fallback when a name
    /// is unset or holds another type.
    /// </summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        internal Shader() { }

        /// <summary>
        /// This is fixed at 2000 for every shader, whereas in Unity it depends on the shader.
        /// </summary>
        public int renderQueue => 2000;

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

        public static void WarmupAllShaders() { }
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

        public int renderQueue
        {
            get { return queue >= 0 ? queue : (shaderRef != null ? shaderRef.renderQueue : 2000); }
            set { queue = value; }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } }
        public Vector2 mainTextureOffset { set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } }

        private void Put(string key, object value) { values = values.SetItem(key, value); }

        private T Get<T>(string key, T fallback)
        {
            return values.TryGetValue(key, out object v) && v is T t ? t : fallback;
        }

        /// <summary>
        /// This is true only for names set through this material, unlike Unity, which asks the
        /// shader.
        /// </summary>
        public bool HasProperty(string name) { return values.ContainsKey(name); }

        public void SetColor(string name, Color value) { Put(name, value); }
        public Color GetColor(string name) { return Get(name, default(Color)); }

        public void SetFloat(string name, float value) { Put(name, value); }
        public float GetFloat(string name) { return values.TryGetValue(name, out object v) && v is int i ? i : Get(name, 0f); }

        public void SetVector(string name, Vector4 value) { Put(name, value); }

        public void SetTexture(string name, Texture value) { Put(name, value); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }

        public void SetTextureOffset(string name, Vector2 value) { Put(name + "\u0001offset", value); }
        public Vector2 GetTextureScale(string name) { return Get(name + "\u0001scale", new Vector2(1f, 1f)); }
    }
}

namespace UnityEngine.Rendering
{
    public enum RenderQueue { Overlay = 4000 }
}

// Stand-in for the Unity engine (Resources, TextAsset, ScriptableObject, AssetBundle, Hash128): text assets load from Assets/Resources/<path>.<ext>; missing art is a blank placeholder; missing prefabs are null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Resources.Load answers first from objects given to Register, then from a cache keyed by path
    /// and type, and only then looks under the Resources folder, so a path and type keep giving one
    /// object while it lives. TextAsset decodes its bytes as UTF-8 on first read, dropping a
    /// byte-order mark.
    /// </summary>
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        string m_Text;
        public TextAsset(string text) { m_Text = text ?? ""; m_Bytes = Encoding.UTF8.GetBytes(m_Text); }
        internal TextAsset(byte[] bytes, string name) { m_Bytes = bytes; this.name = name; }
        public string text
        {
            get
            {
                if (m_Text == null)
                {
                    int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                    m_Text = Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
                }
                return m_Text;
            }
        }
        public override string ToString() { return text; }
    }

    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_Live = new List<ScriptableObject>();
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        readonly uint m_U0, m_U1, m_U2, m_U3;
        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { m_U0 = u32_0; m_U1 = u32_1; m_U2 = u32_2; m_U3 = u32_3; }
        public static Hash128 Parse(string hashString)
        {
            uint[] u = new uint[4];
            if (!string.IsNullOrEmpty(hashString))
            {
                string s = hashString.Trim();
                if (s.Length > 32) s = s.Substring(0, 32);
                s = s.PadRight(32, '0');
                for (int i = 0; i < 4; i++)
                {
                    uint v = 0;
                    for (int j = 0; j < 8; j++)
                    {
                        int d = Uri.IsHexDigit(s[i * 8 + j]) ? Uri.FromHex(s[i * 8 + j]) : 0;
                        v = (v << 4) | (uint)d;
                    }
                    u[i] = v;
                }
            }
            return new Hash128(u[0], u[1], u[2], u[3]);
        }
        public override string ToString() { return m_U0.ToString("x8") + m_U1.ToString("x8") + m_U2.ToString("x8") + m_U3.ToString("x8"); }
        public bool Equals(Hash128 other) { return m_U0 == other.m_U0 && m_U1 == other.m_U1 && m_U2 == other.m_U2 && m_U3 == other.m_U3; }
        public override bool Equals(object obj) { return obj is Hash128 && Equals((Hash128)obj); }
        public override int GetHashCode() { return (int)(m_U0 ^ m_U1 ^ m_U2 ^ m_U3); }
    }

    /// A downloaded bundle; its content is not read (no asset in it is found).
    public class AssetBundle : Object
    {
        public void Unload(bool unloadAllLoadedObjects) { Destroy(this); }
        public static AssetBundle LoadFromMemory(byte[] binary) { return binary == null ? null : new AssetBundle(); }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        const int PlaceholderSheetSize = 64;

        static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }
        static string Norm(string path) { return (path ?? "").Replace('\\', '/').Trim('/'); }

        /// Host/tests only: makes Resources.Load(path) answer this object. A GameObject given here becomes a prefab:
        /// it leaves its scene and is inactive in the hierarchy (no messages, not found), while Instantiate copies it live.
        public static void Register(string path, Object asset)
        {
            s_Registered[Norm(path)] = asset;
            GameObject go = asset as GameObject ?? (asset as Component)?.gameObject;
            if (go == null || go.m_IsAsset) return;
            if (go.transform.parent != null) go.transform.SetParent(null, true);
            bool was = go.activeInHierarchy;
            go.m_IsAsset = true;
            if (was) World.OnActiveChanged(go, false);
            SceneManagement.SceneManager.RemoveRoot(go);
            go.m_Scene = null;
        }

        static bool IsArt(Type t)
        {
            return typeof(Object).IsAssignableFrom(t) && t != typeof(Object) && !typeof(GameObject).IsAssignableFrom(t)
                && !typeof(Component).IsAssignableFrom(t) && !typeof(TextAsset).IsAssignableFrom(t) && !t.IsAbstract;
        }

        static string FindFile(string path)
        {
            string full = Path.Combine(Root, Norm(path));
            string dir = Path.GetDirectoryName(full), stem = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            string best = null;
            foreach (string f in Directory.GetFiles(dir))
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase) || Path.GetFileNameWithoutExtension(f) != stem) continue;
                if (Array.IndexOf(s_TextExtensions, Path.GetExtension(f).ToLowerInvariant()) >= 0) return f;
                if (best == null) best = f;
            }
            return best;
        }

        internal static Object Placeholder(Type t, string name)
        {
            Object o = null;
            ConstructorInfo[] ctors = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Array.Sort(ctors, (a, b) => a.GetParameters().Length.CompareTo(b.GetParameters().Length));
            foreach (ConstructorInfo c in ctors)
            {
                ParameterInfo[] ps = c.GetParameters();
                if (ps.Length == 1 && ps[0].ParameterType == t) continue;
                object[] args = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++) args[i] = ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
                try { o = (Object)c.Invoke(args); break; } catch (Exception) { }
            }
            if (o == null) { o = (Object)RuntimeHelpers.GetUninitializedObject(t); o.ResetIdentity(); }
            o.name = name;
            return o;
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = Norm(path);
            Object reg;
            if (s_Registered.TryGetValue(key, out reg) && !Object.IsDead(reg))
            {
                if (systemTypeInstance.IsInstanceOfType(reg)) return reg;
                if (reg is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance)) return g.GetComponent(systemTypeInstance);
                if (reg is Component rc && systemTypeInstance == typeof(GameObject)) return rc.gameObject;
            }
            string ck = key + "|" + systemTypeInstance.FullName;
            Object cached;
            if (s_Cache.TryGetValue(ck, out cached) && !Object.IsDead(cached)) return cached;
            Object result = null;
            string file = FindFile(key);
            // With type Object, any file found loads as a TextAsset of its raw bytes, images
            // included, where Unity gives the asset of its own kind; a text extension wins over
            // other files with the same stem.
            if (file != null && (systemTypeInstance == typeof(Object) || typeof(TextAsset).IsAssignableFrom(systemTypeInstance)))
                result = new TextAsset(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file));
            else if (IsArt(systemTypeInstance))
                result = Placeholder(systemTypeInstance, Path.GetFileName(key));
            if (result != null) s_Cache[ck] = result;
            return result;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> r = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T))) r.Add((T)o);
            return r.ToArray();
        }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string key = Norm(path);
            List<Object> r = new List<Object>();
            string dir = Path.Combine(Root, key);
            if (Directory.Exists(dir))
            {
                foreach (string f in Directory.GetFiles(dir))
                {
                    if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                    Object o = Load(key.Length == 0 ? Path.GetFileNameWithoutExtension(f) : key + "/" + Path.GetFileNameWithoutExtension(f), systemTypeInstance);
                    if (o != null && !r.Contains(o)) r.Add(o);
                }
                return r.ToArray();
            }
            Object single = Load(key, systemTypeInstance);
            if (single is TextAsset) { r.Add(single); return r.ToArray(); }
            // Unity returns an empty array when nothing is at the path; here art types get 64
            // blank slices, cached so later calls return the same ones.
            if (IsArt(systemTypeInstance))
            {
                // A sprite sheet that is not on disk: blank sub-assets named as the engine names sheet slices.
                string ck = key + "|*|" + systemTypeInstance.FullName;
                Object first;
                if (s_Cache.TryGetValue(ck, out first))
                {
                    for (int i = 0; i < PlaceholderSheetSize; i++) r.Add(s_Cache[ck + i]);
                    return r.ToArray();
                }
                string stem = Path.GetFileName(key);
                for (int i = 0; i < PlaceholderSheetSize; i++)
                {
                    Object o = Placeholder(systemTypeInstance, stem + "_" + i);
                    s_Cache[ck + i] = o;
                    r.Add(o);
                }
                s_Cache[ck] = r[0];
            }
            return r.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is freed, unlike Unity, which unloads assets no longer referenced; cached
            // and registered objects stay alive, and only a queued operation is returned.
            AsyncOperation op = new AsyncOperation();
            op.Enqueue();
            return op;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> r = new List<T>();
            foreach (Object o in FindObjectsOfTypeAll(typeof(T))) r.Add((T)o);
            return r.ToArray();
        }
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<Object> r = new List<Object>(World.FindLive(type, true));
            foreach (Object o in s_Cache.Values) if (!Object.IsDead(o) && type.IsInstanceOfType(o) && !r.Contains(o)) r.Add(o);
            foreach (Object o in s_Registered.Values) if (!Object.IsDead(o) && type.IsInstanceOfType(o) && !r.Contains(o)) r.Add(o);
            return r.ToArray();
        }

        internal static void Reset() { s_Cache.Clear(); s_Registered.Clear(); }
    }
}

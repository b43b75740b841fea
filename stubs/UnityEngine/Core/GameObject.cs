// Stand-in for the Unity engine (GameObject): components in order added, active state through the hierarchy, tags, layers, find and messages by name.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal sealed class CloneMarker { internal static readonly CloneMarker Instance = new CloneMarker(); }

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal SceneData m_Scene;
        string m_Tag = "Untagged";

        /// <summary>
        /// Any int is accepted here; Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            World.RegisterGameObject(this);
            m_Transform = (Transform)World.CreateComponent(rect ? typeof(RectTransform) : typeof(Transform), this);
            m_Components.Add(m_Transform);
            World.RegisterComponent(m_Transform);
            SceneManager.AddRoot(this, null);
            if (components != null)
                foreach (Type t in components)
                    if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }
        internal GameObject(CloneMarker marker, string name) { this.name = name; }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public Scene scene
        {
            get
            {
                Transform t = m_Transform;
                while (t != null && t.m_Parent != null) t = t.m_Parent;
                SceneData s = t != null ? t.gameObject.m_Scene : m_Scene;
                return s != null ? new Scene(s.handle) : default(Scene);
            }
        }

        /// <summary>
        /// Any non-empty string is accepted, and null or empty becomes "Untagged"; Unity throws for
        /// a tag that is not defined in the project.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; } }

        // ---- active state ----
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                Transform t = m_Transform;
                for (; t != null; t = t.m_Parent)
                {
                    GameObject g = t.m_GameObject;
                    if (!g.m_ActiveSelf) return false;
                    if (t.m_Parent == null && g.m_IsAsset) return false;
                }
                return !m_Destroyed;
            }
        }
        public bool active { set { SetActive(value); } }
        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was != activeInHierarchy) World.OnActiveChanged(this, !was);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            if (m_Destroyed) return null;
            if (componentType == typeof(Transform)) return m_Transform;
            if (componentType == typeof(RectTransform))
                return m_Transform is RectTransform ? m_Transform : World.ReplaceWithRectTransform(this);
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null && !rt.IsAbstract) AddComponent(rt);
            Component c = World.CreateComponent(componentType, this);
            m_Components.Add(c);
            World.RegisterComponent(c);
            if (activeInHierarchy) World.AwakeAndEnable(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>() { List<T> r = new List<T>(); GetComponents(r); return r.ToArray(); }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed) results.Add(t);
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> r = new List<T>();
            Collect(this, includeInactive, r, true);
            return r.Count > 0 ? r[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> r = new List<T>();
            Collect(this, includeInactive, r, false);
            return r.ToArray();
        }

        // The object the search is called on is always searched; below it, inactive children are
        // skipped unless includeInactive.
        static bool Collect<T>(GameObject go, bool includeInactive, List<T> r, bool firstOnly, bool root = true)
        {
            if (!includeInactive && !root && !go.activeSelf) return false;
            foreach (Component c in go.m_Components)
                if (c is T t && !c.m_Destroyed) { r.Add(t); if (firstOnly) return true; }
            foreach (Transform child in go.m_Transform.m_Children)
                if (Collect(child.gameObject, includeInactive, r, firstOnly, false) && firstOnly) return true;
            return false;
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
        public void SendMessage(string methodName) { World.SendMessage(this, methodName, null, SendMessageOptions.RequireReceiver, false); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { World.SendMessage(this, methodName, null, options, true); }

        // ---- finding ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in World.LiveGameObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.m_Transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.m_Parent;
                    ok = t != null && t.gameObject.name == parts[i];
                }
                if (ok && rooted && t.m_Parent != null) ok = false;
                if (ok) return go;
            }
            return null;
        }
        /// <summary>
        /// A tag that matches no live active object gives null here, even if it is not a defined
        /// tag; Unity throws for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in World.LiveGameObjects())
                if (go.activeInHierarchy && go.m_Tag == tag) return go;
            return null;
        }
    }
}

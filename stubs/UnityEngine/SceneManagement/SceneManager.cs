// Stand-in for the Unity engine (scene management): a registry of loaded scenes (each loads empty), async loads held at 0.9, Single loads destroying all but DontDestroyOnLoad, scene events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        internal int handle;
        internal string name;
        internal bool isLoaded;
        internal readonly List<Transform> roots = new List<Transform>();
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        internal SceneData Data { get { return SceneManager.Lookup(m_Handle); } }
        public string name
        {
            get { SceneData d = Data; return d != null ? d.name : null; }
        }
        public bool isLoaded { get { SceneData d = Data; return d != null && d.isLoaded; } }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> r = new List<GameObject>();
            GetRootGameObjects(r);
            return r.ToArray();
        }
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            SceneData d = Data;
            // An invalid or unloaded scene gives an empty list in this stub, unlike Unity, which
            // throws an ArgumentException saying the scene is not loaded.
            if (d == null) return;
            foreach (Transform t in d.roots) if (!t.gameObject.m_Destroyed) rootGameObjects.Add(t.gameObject);
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }
        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override bool Equals(object other) { return other is Scene && Equals((Scene)other); }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<int, SceneData> s_ByHandle = new Dictionary<int, SceneData>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static SceneData s_Active;
        static SceneData s_DontDestroy;
        static int s_NextHandle;
        static bool s_Initialized;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static SceneData Lookup(int handle)
        {
            SceneData d;
            return handle != 0 && s_ByHandle.TryGetValue(handle, out d) ? d : null;
        }

        internal static void EnsureInit()
        {
            if (s_Initialized) return;
            s_Initialized = true;
            s_Active = NewScene("Boot");
        }

        static SceneData NewScene(string name)
        {
            SceneData d = new SceneData { handle = ++s_NextHandle, name = name, isLoaded = true };
            s_ByHandle[d.handle] = d;
            s_Loaded.Add(d);
            return d;
        }

        // ---- roots ----
        internal static void AddRoot(GameObject go, SceneData scene)
        {
            EnsureInit();
            if (scene == null || !scene.isLoaded) scene = s_Active;
            go.m_Scene = scene;
            if (!scene.roots.Contains(go.m_Transform)) scene.roots.Add(go.m_Transform);
        }
        internal static void RemoveRoot(GameObject go)
        {
            if (go.m_Scene != null) go.m_Scene.roots.Remove(go.m_Transform);
        }
        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            EnsureInit();
            if (s_DontDestroy == null)
            {
                s_DontDestroy = new SceneData { handle = ++s_NextHandle, name = "DontDestroyOnLoad", isLoaded = true };
                s_ByHandle[s_DontDestroy.handle] = s_DontDestroy;
            }
            if (root.m_Scene == s_DontDestroy || root.m_IsAsset) return;
            RemoveRoot(root);
            root.m_Scene = s_DontDestroy;
            s_DontDestroy.roots.Add(root.m_Transform);
        }

        // ---- queries ----
        public static int sceneCount { get { EnsureInit(); return s_Loaded.Count; } }
        public static Scene GetActiveScene() { EnsureInit(); return new Scene(s_Active.handle); }
        public static bool SetActiveScene(Scene scene)
        {
            EnsureInit();
            SceneData d = scene.Data;
            if (d == null || !d.isLoaded || d == s_DontDestroy)
            {
                Debug.LogError("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
                return false;
            }
            s_Active = d;
            return true;
        }
        public static Scene GetSceneAt(int index)
        {
            EnsureInit();
            if (index < 0 || index >= s_Loaded.Count) throw new ArgumentException("Invalid scene index " + index);
            return new Scene(s_Loaded[index].handle);
        }
        public static Scene GetSceneByName(string name)
        {
            EnsureInit();
            foreach (SceneData d in s_Loaded) if (d.name == name) return new Scene(d.handle);
            return default(Scene);
        }
        public static Scene CreateScene(string sceneName)
        {
            EnsureInit();
            SceneData d = NewScene(sceneName);
            return new Scene(d.handle);
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            SceneData d = scene.Data;
            if (go == null || d == null || !d.isLoaded) throw new ArgumentException("Scene or GameObject is not valid.");
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            RemoveRoot(go);
            go.m_Scene = d;
            d.roots.Add(go.m_Transform);
        }

        // ---- loading ----
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { new SceneLoad(sceneName, mode).Enqueue(); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            SceneLoad op = new SceneLoad(sceneName, mode);
            op.Enqueue();
            return op;
        }

        sealed class SceneLoad : AsyncOperation
        {
            readonly string m_Name;
            readonly LoadSceneMode m_Mode;
            bool m_Ready;
            internal SceneLoad(string name, LoadSceneMode mode) { m_Name = name; m_Mode = mode; }
            internal override bool Tick()
            {
                if (!m_Ready) { m_Ready = true; m_Progress = 0.9f; }
                if (!m_Allow) return false;
                Activate(m_Name, m_Mode);
                Complete();
                return true;
            }
        }

        static void Activate(string name, LoadSceneMode mode)
        {
            EnsureInit();
            // Any name loads here, as an empty scene; Unity refuses a scene that is not in the
            // build settings and logs an error instead.
            SceneData d = NewScene(name);
            Scene scene = new Scene(d.handle);
            if (mode == LoadSceneMode.Single)
            {
                s_Active = d;
                foreach (SceneData old in s_Loaded.ToArray()) if (old != d) UnloadNow(old);
                Time.OnLevelLoaded();
            }
            Raise(() => sceneLoaded?.Invoke(scene, mode));
        }

        static void UnloadNow(SceneData d)
        {
            if (d == null || !d.isLoaded || d == s_DontDestroy) return;
            foreach (Transform t in d.roots.ToArray()) World.DestroyNow(t.gameObject);
            d.roots.Clear();
            d.isLoaded = false;
            s_Loaded.Remove(d);
            if (s_Active == d && s_Loaded.Count > 0) s_Active = s_Loaded[0];
            Scene scene = new Scene(d.handle);
            Raise(() => sceneUnloaded?.Invoke(scene));
        }

        static void Raise(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        // ---- unloading ----
        static bool CanUnload(SceneData d)
        {
            if (d == null || !d.isLoaded) return false;
            if (s_Loaded.Count <= 1) { Debug.LogError("Unloading the last loaded scene " + d.name + " is not supported."); return false; }
            return true;
        }
        public static bool UnloadScene(Scene scene)
        {
            SceneData d = scene.Data;
            if (!CanUnload(d)) return false;
            UnloadNow(d);
            return true;
        }
        public static bool UnloadScene(string sceneName) { return UnloadScene(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData d = scene.Data;
            if (!CanUnload(d)) return null;
            SceneUnload op = new SceneUnload(d);
            op.Enqueue();
            return op;
        }

        sealed class SceneUnload : AsyncOperation
        {
            readonly SceneData m_Scene;
            internal SceneUnload(SceneData scene) { m_Scene = scene; }
            internal override bool Tick()
            {
                UnloadNow(m_Scene);
                Complete();
                return true;
            }
        }

        // ---- reset (host/tests) ----
        internal static void Reset()
        {
            s_ByHandle.Clear();
            s_Loaded.Clear();
            s_Active = null;
            s_DontDestroy = null;
            s_Initialized = false;
            sceneLoaded = null;
            sceneUnloaded = null;
            EnsureInit();
        }
    }
}

// Stand-in for the Unity engine (object registry and lifetime): live objects in creation order, Awake/OnEnable/Start/OnDisable/OnDestroy, deferred destroys, message methods by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationFocus, OnApplicationQuit, OnGUI, Count }

    /// Message methods found by name on the script's class or a base class, private too; cached per type.
    internal static class Messages
    {
        static readonly Dictionary<Type, MethodInfo[]> s_Known = new Dictionary<Type, MethodInfo[]>();
        static readonly Dictionary<Type, Dictionary<string, List<MethodInfo>>> s_ByName = new Dictionary<Type, Dictionary<string, List<MethodInfo>>>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static List<MethodInfo> Candidates(Type type, string name)
        {
            Dictionary<string, List<MethodInfo>> byName;
            if (!s_ByName.TryGetValue(type, out byName)) s_ByName[type] = byName = new Dictionary<string, List<MethodInfo>>();
            List<MethodInfo> list;
            if (byName.TryGetValue(name, out list)) return list;
            list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Flags))
                    if (m.Name == name && !m.IsGenericMethodDefinition && !list.Exists(x => SameSignature(x, m))) list.Add(m);
            byName[name] = list;
            return list;
        }
        static bool SameSignature(MethodInfo a, MethodInfo b)
        {
            ParameterInfo[] pa = a.GetParameters(), pb = b.GetParameters();
            if (pa.Length != pb.Length) return false;
            for (int i = 0; i < pa.Length; i++) if (pa[i].ParameterType != pb[i].ParameterType) return false;
            return true;
        }

        internal static MethodInfo Get(Type type, Msg msg)
        {
            MethodInfo[] known;
            if (!s_Known.TryGetValue(type, out known))
            {
                known = new MethodInfo[(int)Msg.Count];
                for (int i = 0; i < known.Length; i++)
                {
                    bool boolArg = (Msg)i == Msg.OnApplicationPause || (Msg)i == Msg.OnApplicationFocus;
                    foreach (MethodInfo m in Candidates(type, ((Msg)i).ToString()))
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 0 || (boolArg && ps.Length == 1 && ps[0].ParameterType == typeof(bool))) { known[i] = m; break; }
                    }
                }
                s_Known[type] = known;
            }
            return known[(int)msg];
        }

        /// The method SendMessage/Invoke/StartCoroutine(string) calls: one taking the value, else one taking nothing.
        internal static MethodInfo FindForCall(Type type, string name, object value)
        {
            if (name == null) return null;
            MethodInfo none = null, one = null;
            foreach (MethodInfo m in Candidates(type, name))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0 && none == null) none = m;
                else if (ps.Length == 1 && one == null)
                {
                    Type pt = ps[0].ParameterType;
                    if (value == null ? !pt.IsValueType : pt.IsInstanceOfType(value)) one = m;
                }
            }
            if (value != null) return one ?? none;
            return none ?? one;
        }

        internal static void Send(MonoBehaviour mb, Msg msg)
        {
            MethodInfo m = Get(mb.GetType(), msg);
            if (m != null) Call(mb, m, null);
        }

        internal static void Call(MonoBehaviour target, MethodInfo m, object[] args)
        {
            if (args == null && m.GetParameters().Length == 1) args = new object[] { null };
            try
            {
                object r = m.Invoke(target, args);
                if (r is IEnumerator e && target.m_GameObject != null) Coroutines.Start(target, e, m.Name);
            }
            catch (TargetInvocationException tie) { Debug.LogException(tie.InnerException ?? tie, target); }
            catch (Exception ex) { Debug.LogException(ex, target); }
        }
    }

    internal static class World
    {
        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<Component> s_Components = new List<Component>();
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> s_TimedDestroy = new List<KeyValuePair<Object, float>>();
        static bool s_Dirty;

        internal static void RegisterGameObject(GameObject go) { s_GameObjects.Add(go); }
        internal static void RegisterComponent(Component c) { s_Components.Add(c); }
        internal static void RegisterTree(List<GameObject> gos)
        {
            foreach (GameObject go in gos)
            {
                s_GameObjects.Add(go);
                s_Components.AddRange(go.m_Components);
            }
        }

        internal static Component CreateComponent(Type t, GameObject owner)
        {
            GameObject prev = Component.s_PendingOwner;
            Component.s_PendingOwner = owner;
            Component c;
            try { c = (Component)Activator.CreateInstance(t, true); }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) Debug.LogException(e.InnerException);
                c = (Component)RuntimeHelpers.GetUninitializedObject(t);
                c.ResetIdentity();
                if (c is Behaviour b) b.m_Enabled = true;
            }
            finally { Component.s_PendingOwner = prev; }
            c.m_GameObject = owner;
            return c;
        }

        internal static RectTransform ReplaceWithRectTransform(GameObject go)
        {
            Transform old = go.m_Transform;
            Vector3 lp = old.localPosition;
            RectTransform rt = (RectTransform)CreateComponent(typeof(RectTransform), go);
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            else if (go.m_Scene != null) go.m_Scene.roots[go.m_Scene.roots.IndexOf(old)] = rt;
            foreach (Transform c in old.m_Children) { c.m_Parent = rt; rt.m_Children.Add(c); }
            old.m_Children.Clear();
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            rt.m_Awoken = old.m_Awoken;
            old.m_Destroyed = true;
            s_Dirty = true;
            s_Components.Add(rt);
            rt.SetLocalPosition(lp);
            return rt;
        }

        // ---- lifecycle ----
        internal static void AwakeAndEnable(Component c)
        {
            if (c.m_Destroyed || c.m_GameObject == null) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                if (c is MonoBehaviour mb)
                {
                    s_StartQueue.Add(mb);
                    Messages.Send(mb, Msg.Awake);
                }
            }
            if (c.m_Destroyed) return;
            if (c is Behaviour b && b.m_Enabled && !b.m_EnableCalled && c.m_GameObject.activeInHierarchy)
            {
                b.m_EnableCalled = true;
                if (b is MonoBehaviour m) Messages.Send(m, Msg.OnEnable);
            }
        }

        static void Disable(Component c)
        {
            if (c is Behaviour b && b.m_EnableCalled)
            {
                b.m_EnableCalled = false;
                if (b is MonoBehaviour m) Messages.Send(m, Msg.OnDisable);
            }
        }

        static void Subtree(GameObject go, List<GameObject> into, bool onlyActiveSelf)
        {
            into.Add(go);
            foreach (Transform c in go.m_Transform.m_Children)
                if (!onlyActiveSelf || c.gameObject.m_ActiveSelf) Subtree(c.gameObject, into, onlyActiveSelf);
        }

        internal static void ActivateTree(GameObject root)
        {
            if (!root.activeInHierarchy) return;
            OnActiveChanged(root, true);
        }

        internal static void OnActiveChanged(GameObject go, bool nowActive)
        {
            List<GameObject> nodes = new List<GameObject>();
            Subtree(go, nodes, true);
            foreach (GameObject n in nodes)
            {
                if (n.m_Destroyed) continue;
                foreach (Component c in n.m_Components.ToArray())
                {
                    if (nowActive) { if (n.activeInHierarchy) AwakeAndEnable(c); }
                    else
                    {
                        Disable(c);
                        if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                    }
                }
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (b.m_Destroyed || b.m_GameObject == null || !b.m_GameObject.activeInHierarchy) return;
            if (b.m_Enabled) AwakeAndEnable(b);
            else Disable(b);
        }

        internal static void RunStarts()
        {
            // Starts that are queued while Starts run are handled in further passes of the same
            // call, up to 64 passes. Any still queued after that wait for the next call, and
            // CallAll skips them until then because they are not yet started. Unity always runs
            // Start before a script's first Update.
            for (int pass = 0; pass < 64; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_StartQueue.ToArray())
                {
                    if (mb.m_Destroyed || mb.m_Started || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    any = true;
                    Messages.Send(mb, Msg.Start);
                }
                s_StartQueue.RemoveAll(x => x.m_Started || x.m_Destroyed);
                if (!any) break;
            }
        }

        internal static void CallAll(Msg msg)
        {
            foreach (Component c in s_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed || !mb.m_Started || !mb.m_Enabled || !mb.m_GameObject.activeInHierarchy) continue;
                MethodInfo m = Messages.Get(mb.GetType(), msg);
                if (m != null) Messages.Call(mb, m, null);
            }
        }

        internal static void SendToAll(Msg msg, object arg)
        {
            foreach (Component c in s_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) continue;
                MethodInfo m = Messages.Get(mb.GetType(), msg);
                if (m != null) Messages.Call(mb, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
        }

        internal static bool SendMessage(GameObject go, string name, object value, SendMessageOptions options, bool broadcast)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return false;
            List<GameObject> nodes = new List<GameObject>();
            if (broadcast) Subtree(go, nodes, true); else nodes.Add(go);
            bool any = false;
            foreach (GameObject n in nodes)
            {
                foreach (Component c in n.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.m_Destroyed) continue;
                    MethodInfo m = Messages.FindForCall(mb.GetType(), name, value);
                    if (m == null) continue;
                    any = true;
                    Messages.Call(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
                }
            }
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
            return any;
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f) { s_TimedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); return; }
            if (obj.m_DestroyPending) return;
            obj.m_DestroyPending = true;
            s_PendingDestroy.Add(obj);
        }

        internal static void ProcessDestroys()
        {
            for (int i = s_TimedDestroy.Count - 1; i >= 0; i--)
            {
                if (Time.time >= s_TimedDestroy[i].Value)
                {
                    Object o = s_TimedDestroy[i].Key;
                    s_TimedDestroy.RemoveAt(i);
                    if (!Object.IsDead(o)) ScheduleDestroy(o, 0f);
                }
            }
            for (int pass = 0; pass < 64 && s_PendingDestroy.Count > 0; pass++)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (Object.IsDead(o) || o.m_BeingDestroyed) return;
            // Here, destroying a Transform destroys its whole GameObject and subtree. Unity
            // refuses to destroy a Transform component and logs an error instead.
            if (o is GameObject go) DestroyGameObject(go);
            else if (o is Transform t) DestroyGameObject(t.gameObject);
            else if (o is Component c) DestroyComponent(c);
            else { o.m_BeingDestroyed = true; o.m_Destroyed = true; }
        }

        static void DestroyGameObject(GameObject go)
        {
            List<GameObject> nodes = new List<GameObject>();
            Subtree(go, nodes, false);
            foreach (GameObject n in nodes) n.m_BeingDestroyed = true;
            foreach (GameObject n in nodes)
                if (n.activeInHierarchy)
                    foreach (Component c in n.m_Components.ToArray()) Disable(c);
            foreach (GameObject n in nodes)
                foreach (Component c in n.m_Components.ToArray())
                    if (c.m_Awoken && c is MonoBehaviour mb && !mb.m_Destroyed) { mb.m_BeingDestroyed = true; Messages.Send(mb, Msg.OnDestroy); }
            Transform tr = go.m_Transform;
            if (tr.m_Parent != null) tr.m_Parent.m_Children.Remove(tr);
            else SceneManager.RemoveRoot(go);
            foreach (GameObject n in nodes)
            {
                foreach (Component c in n.m_Components) MarkDestroyed(c);
                n.m_Destroyed = true;
            }
            s_Dirty = true;
        }

        static void DestroyComponent(Component c)
        {
            c.m_BeingDestroyed = true;
            Disable(c);
            if (c.m_Awoken && c is MonoBehaviour mb) Messages.Send(mb, Msg.OnDestroy);
            if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
            MarkDestroyed(c);
            s_Dirty = true;
        }

        static void MarkDestroyed(Component c)
        {
            c.m_Destroyed = true;
            c.m_BeingDestroyed = true;
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
            }
        }

        internal static void Compact()
        {
            if (!s_Dirty) return;
            s_Dirty = false;
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Components.RemoveAll(c => c.m_Destroyed);
        }

        // ---- finding ----
        internal static GameObject[] LiveGameObjects() { return s_GameObjects.FindAll(g => !g.m_Destroyed).ToArray(); }

        internal static IEnumerable<Object> FindLive(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type) || type == typeof(Object))
                foreach (GameObject go in s_GameObjects.ToArray())
                    if (!go.m_Destroyed && (includeInactive || go.activeInHierarchy)) yield return go;
            if (type == typeof(GameObject)) yield break;
            foreach (Component c in s_Components.ToArray())
                if (!c.m_Destroyed && type.IsInstanceOfType(c) && (includeInactive || c.m_GameObject.activeInHierarchy)) yield return c;
            foreach (Object o in ScriptableObject.s_Live.ToArray())
                if (!o.m_Destroyed && type.IsInstanceOfType(o)) yield return o;
        }

        // ---- reset (host/tests) ----
        internal static void DestroyEverything()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.m_Transform != null && go.m_Transform.m_Parent == null) DestroyNow(go);
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed) DestroyNow(go);
            s_GameObjects.Clear();
            s_Components.Clear();
            s_StartQueue.Clear();
            s_PendingDestroy.Clear();
            s_TimedDestroy.Clear();
            foreach (ScriptableObject so in ScriptableObject.s_Live.ToArray()) so.m_Destroyed = true;
            ScriptableObject.s_Live.Clear();
            s_Dirty = false;
        }
    }
}

// Stand-in for the Unity engine (Object): base of engine objects; a destroyed object equals null, Destroy waits for the frame's end, Instantiate deep-copies hierarchies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceId;
        int m_InstanceID;
        string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DestroyPending;
        internal bool m_BeingDestroyed;

        public Object()
        {
            // Every object, made in code or as an asset, takes the next ID counting up from 1 in
            // creation order. Unity gives objects created at runtime negative IDs, so only
            // equality of IDs carries over, not their sign or order.
            m_InstanceID = Interlocked.Increment(ref s_NextInstanceId);
        }

        internal void ResetIdentity()
        {
            m_InstanceID = Interlocked.Increment(ref s_NextInstanceId);
            m_Destroyed = m_DestroyPending = m_BeingDestroyed = false;
        }

        public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }
        public int GetInstanceID() { return m_InstanceID; }

        internal static bool IsDead(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xd = IsDead(x), yd = IsDead(y);
            if (xd || yd) return xd && yd;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !IsDead(exists); }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }
        public override int GetHashCode() { return m_InstanceID; }
        public override string ToString() { return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        // ---- destruction ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsDead(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            World.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsDead(obj)) return;
            if (obj is Transform t && !t.gameObject.m_BeingDestroyed) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            World.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            if (IsDead(target)) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) SceneManagement.SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
        }

        // ---- instantiation ----
        public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Instantiate(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, false, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

        // ---- finding ----
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in World.FindLive(type, false)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object o in World.FindLive(typeof(T), false)) result.Add((T)o);
            return result.ToArray();
        }
    }

    /// Deep copy for Instantiate: GameObject trees with their components, or a plain copy of an asset.
    internal static class Cloner
    {
        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, bool setPose, Vector3 pos, Quaternion rot)
        {
            if (Object.IsDead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return CloneAsset(original);

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<GameObject> created = new List<GameObject>();
            GameObject root = CloneTree(srcGo, map, created);
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component src && !(src is Transform))
                {
                    Component dst = (Component)pair.Value;
                    if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
                    CopyFields(src, dst, map);
                }
            }
            root.name = srcGo.name + "(Clone)";

            Transform rt = root.transform, st = srcGo.transform;
            Vector3 wp = st.position; Quaternion wr = st.rotation; Vector3 ws = st.lossyScale;
            World.RegisterTree(created);
            if (parent != null && !Object.IsDead(parent))
            {
                rt.AttachTo(parent);
                if (worldSpace)
                {
                    rt.position = wp; rt.rotation = wr;
                    Vector3 ps = parent.lossyScale;
                    rt.localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                }
            }
            else
            {
                SceneManagement.SceneManager.AddRoot(root, null);
                if (!setPose) { rt.position = wp; rt.rotation = wr; rt.localScale = ws; }
            }
            if (setPose) { rt.position = pos; rt.rotation = rot; }
            World.ActivateTree(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<GameObject> created)
        {
            GameObject dst = new GameObject(GameObject.CloneMarker.Instance, src.name);
            created.Add(dst);
            map[src] = dst;
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.layer = src.layer;
            dst.tag = src.tag;
            dst.isStatic = src.isStatic;
            foreach (Component c in src.m_Components)
            {
                if (Object.IsDead(c)) continue;
                Component nc = World.CreateComponent(c.GetType(), dst);
                dst.m_Components.Add(nc);
                if (nc is Transform nt) { dst.m_Transform = nt; nt.CopyLocalFrom((Transform)c); }
                map[c] = nc;
            }
            foreach (Transform child in src.transform.m_Children)
            {
                GameObject cd = CloneTree(child.gameObject, map, created);
                cd.m_Transform.m_Parent = dst.m_Transform;
                dst.m_Transform.m_Children.Add(cd.m_Transform);
            }
            return dst;
        }

        static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject) || t == typeof(object);
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            // As the engine's serialization does: the source writes out its fields, the copy reads them in.
            if (src is ISerializationCallbackReceiver before && !ReferenceEquals(src, dst)) before.OnBeforeSerialize();
            CopyFieldValues(src, dst, map);
            if (dst is ISerializationCallbackReceiver after && !ReferenceEquals(src, dst)) after.OnAfterDeserialize();
        }

        static void CopyFieldValues(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && !IsCoreType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly) continue;
                    bool serialized = (f.IsPublic && !(((int)f.Attributes & 0x80) != 0)) || f.IsDefined(typeof(SerializeField), true);
                    object value;
                    // Every writable field is copied, private ones without SerializeField
                    // included, whereas Unity's Instantiate gives such fields the clone's own
                    // initial values. Here serialized only decides whether a [Serializable] class
                    // value is deep-copied (true) or left shared with the source (false); System
                    // containers other than arrays and List<T> keep the clone's own constructor
                    // value either way.
                    if (TryCopy(f.GetValue(src), f.FieldType, serialized, map, out value))
                        f.SetValue(dst, value);
                }
            }
        }

        // false = keep the copy's own (constructor-made) value: delegates and System containers other than
        // List<T>/arrays are not copied, as the engine does not serialize them.
        static bool TryCopy(object v, Type declared, bool serialized, Dictionary<object, object> map, out object result)
        {
            result = v;
            if (typeof(Delegate).IsAssignableFrom(declared)) return false;
            if (v == null)
                return !(IsSystemType(declared) && declared != typeof(string) && !declared.IsArray
                    && !(declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>)));
            if (v is Object uo)
            {
                object mapped;
                if (map.TryGetValue(uo, out mapped)) result = mapped;
                return true;
            }
            Type vt = v.GetType();
            if (v is string || vt.IsPrimitive || vt.IsEnum) return true;
            if (vt.IsValueType)
            {
                // A struct of the game's own (boxed copy): its Unity references are remapped too.
                if (!IsSystemType(vt) && (vt.Namespace == null || !vt.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal)))
                    CopyFields(v, v, map);
                return true;
            }
            if (v is Delegate) return false;
            object done;
            if (map.TryGetValue(v, out done)) { result = done; return true; }
            Type elem = vt.IsArray ? vt.GetElementType() : vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>) ? vt.GetGenericArguments()[0] : null;
            if (elem != null && typeof(Delegate).IsAssignableFrom(elem)) return false;
            if (v is Array arr)
            {
                Array copy = Array.CreateInstance(vt.GetElementType(), arr.Length);
                map[v] = copy;
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyElement(arr.GetValue(i), serialized, map), i);
                result = copy;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(vt);
                map[v] = list;
                foreach (object e in (IList)v) list.Add(CopyElement(e, serialized, map));
                result = list;
                return true;
            }
            if (IsSystemType(vt)) return false;
            bool engineType = vt.Namespace != null && vt.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);
            if (engineType || (serialized && vt.IsDefined(typeof(SerializableAttribute), false)))
            {
                // A fresh instance (its constructor's values for what is not copied, e.g. readonly listener lists).
                ConstructorInfo ctor = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                object copy = null;
                if (ctor != null) { try { copy = ctor.Invoke(null); } catch (TargetInvocationException) { copy = null; } }
                if (copy == null) copy = s_MemberwiseClone.Invoke(v, null);
                map[v] = copy;
                CopyFields(v, copy, map);
                result = copy;
            }
            return true;
        }

        static object CopyElement(object e, bool serialized, Dictionary<object, object> map)
        {
            object r;
            if (e == null) return null;
            return TryCopy(e, e.GetType(), serialized, map, out r) ? r : e;
        }

        static bool IsSystemType(Type t) { return t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.", StringComparison.Ordinal)); }
        static Object CloneAsset(Object original)
        {
            Type t = original.GetType();
            Object copy = null;
            // A constructor that takes the asset's own type is used when one exists; Unity calls
            // no such constructor when it clones an asset.
            ConstructorInfo copyCtor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { t }, null);
            if (copyCtor != null)
            {
                try { copy = (Object)copyCtor.Invoke(new object[] { original }); } catch (TargetInvocationException) { copy = null; }
            }
            if (copy == null)
            {
                // Unity clones an asset through its serializer, so fields that are not serialized
                // start from their initial values. Here every field's current value is carried
                // over memberwise instead: only arrays and System collections get their own
                // shallow copies, and other class instances stay shared with the original.
                copy = (Object)s_MemberwiseClone.Invoke(original, null);
                copy.ResetIdentity();
                for (Type ft = t; ft != null && ft != typeof(Object); ft = ft.BaseType)
                {
                    foreach (FieldInfo f in ft.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object v = f.GetValue(original);
                        if (v == null || f.IsInitOnly || v is string || v is Object || v.GetType().IsValueType || v is Delegate) continue;
                        try
                        {
                            if (v is Array a) f.SetValue(copy, a.Clone());
                            else if (IsSystemType(v.GetType()) && v is IEnumerable) f.SetValue(copy, Activator.CreateInstance(v.GetType(), v));
                        }
                        catch (Exception) { }
                    }
                }
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }
}

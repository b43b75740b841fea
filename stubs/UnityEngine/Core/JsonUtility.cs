// Stand-in for the Unity engine (JsonUtility): JSON by the engine's serializer rules (public and [SerializeField] fields, [Serializable] classes, lists and arrays, enums as numbers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (t.IsPrimitive || t.IsEnum || obj is string || t.IsArray || IsList(t)) return "{}";
            using (MemoryStream ms = new MemoryStream())
            {
                using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    WriteObject(w, obj, 0);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object target = CreateInstance(type);
            using (JsonDocument doc = Parse(json)) target = Populate(target, doc.RootElement, 0);
            return target;
        }

        static JsonDocument Parse(string json)
        {
            try { return JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
        static bool IsCore(Type t)
        {
            return t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
        }

        static bool IsSupported(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t == typeof(decimal)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSupported(t.GetElementType(), false);
            if (IsList(t)) return allowCollection && IsSupported(t.GetGenericArguments()[0], false);
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)) return false;
            if (t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal)) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] r;
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out r)) return r;
                List<Type> chain = new List<Type>();
                for (Type t = type; t != null && !IsCore(t); t = t.BaseType) chain.Insert(0, t);
                List<FieldInfo> list = new List<FieldInfo>();
                foreach (Type t in chain)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((((int)f.Attributes & 0x80) != 0) || f.IsInitOnly) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        if (IsSupported(f.FieldType, true)) list.Add(f);
                    }
                s_Fields[type] = r = list.ToArray();
                return r;
            }
        }

        static object CreateInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            ConstructorInfo c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return c != null ? c.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- writing ----
        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            if (obj is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
            w.WriteStartObject();
            if (depth <= MaxDepth)
                foreach (FieldInfo f in Fields(obj.GetType()))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.FieldType, f.GetValue(obj), depth);
                }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, Type t, object v, int depth)
        {
            if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
            if (t == typeof(float)) { float f = (float)v; if (float.IsNaN(f) || float.IsInfinity(f)) w.WriteNumberValue(0); else w.WriteNumberValue(f); return; }
            if (t == typeof(double)) { double d = (double)v; if (double.IsNaN(d) || double.IsInfinity(d)) w.WriteNumberValue(0); else w.WriteNumberValue(d); return; }
            if (t == typeof(decimal)) { w.WriteNumberValue((decimal)v); return; }
            if (t == typeof(ulong)) { w.WriteNumberValue((ulong)v); return; }
            if (t == typeof(char)) { w.WriteNumberValue((int)(char)v); return; }
            if (t.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
            if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", Object.IsDead((Object)v) ? 0 : ((Object)v).GetInstanceID());
                w.WriteEndObject();
                return;
            }
            if (t.IsArray || IsList(t))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null) foreach (object e in (IEnumerable)v) WriteValue(w, et, e, depth);
                w.WriteEndArray();
                return;
            }
            WriteObject(w, v ?? CreateInstance(t), depth + 1);
        }

        // ---- reading ----
        static object Populate(object target, JsonElement e, int depth)
        {
            if (e.ValueKind != JsonValueKind.Object) return target;
            if (depth <= MaxDepth)
                foreach (FieldInfo f in Fields(target.GetType()))
                {
                    JsonElement v;
                    if (e.TryGetProperty(f.Name, out v)) f.SetValue(target, ReadValue(f.FieldType, v, f.GetValue(target), depth));
                }
            if (target is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
            return target;
        }

        static object ReadValue(Type t, JsonElement e, object existing, int depth)
        {
            JsonValueKind k = e.ValueKind;
            if (t == typeof(string))
                return k == JsonValueKind.String ? e.GetString() : k == JsonValueKind.Null ? existing : e.GetRawText();
            if (t == typeof(bool))
                return k == JsonValueKind.True || (k == JsonValueKind.Number && e.GetDouble() != 0) || (k == JsonValueKind.String && e.GetString() == "true");
            if (t.IsEnum)
            {
                if (k == JsonValueKind.Number) return Enum.ToObject(t, (long)e.GetDouble());
                object parsed;
                return k == JsonValueKind.String && Enum.TryParse(t, e.GetString(), true, out parsed) ? parsed : existing;
            }
            if (t.IsPrimitive || t == typeof(decimal))
            {
                double d;
                if (k == JsonValueKind.Number) d = e.GetDouble();
                else if (k == JsonValueKind.String && double.TryParse(e.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) { }
                else if (k == JsonValueKind.True || k == JsonValueKind.False) d = k == JsonValueKind.True ? 1 : 0;
                else return existing;
                if (t == typeof(float)) return (float)d;
                if (t == typeof(double)) return d;
                if (t == typeof(long) && k == JsonValueKind.Number && e.TryGetInt64(out long l)) return l;
                if (t == typeof(ulong) && k == JsonValueKind.Number && e.TryGetUInt64(out ulong ul)) return ul;
                if (t == typeof(char)) return (char)(int)d;
                return Convert.ChangeType(Math.Truncate(d), t, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(t)) return existing;
            if (t.IsArray || IsList(t))
            {
                if (k != JsonValueKind.Array) return existing;
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                List<object> items = new List<object>();
                foreach (JsonElement item in e.EnumerateArray()) items.Add(ReadValue(et, item, DefaultOf(et), depth));
                if (t.IsArray)
                {
                    Array a = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object o in items) list.Add(o);
                return list;
            }
            if (k != JsonValueKind.Object) return existing;
            return Populate(existing ?? CreateInstance(t), e, depth + 1);
        }

        static object DefaultOf(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }
    }
}

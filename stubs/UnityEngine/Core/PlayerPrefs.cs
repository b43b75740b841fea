// Stand-in for the Unity engine (PlayerPrefs): typed key/value store kept in memory and written by Save to playerprefs.json under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps preferences in a dictionary that is read lazily from a JSON file. Each key is stored
    /// as a type tag plus a value, and floats are written as invariant round-trip strings. The Set
    /// and Get methods change only memory, and Save rewrites the whole file.
    /// </summary>
    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string s_LoadedFrom;
        static readonly object s_Lock = new object();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                // The store is read again whenever Application.persistentDataPath gives a new
                // path, which Unity never does; a file that fails to parse leaves an empty store
                // after a warning.
                if (s_Values != null && s_LoadedFrom == path) return s_Values;
                s_LoadedFrom = path;
                s_Values = new Dictionary<string, object>();
                if (File.Exists(path))
                {
                    try
                    {
                        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
                        {
                            foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                            {
                                string type = p.Value.GetProperty("type").GetString();
                                JsonElement v = p.Value.GetProperty("value");
                                if (type == "int") s_Values[p.Name] = v.GetInt32();
                                else if (type == "float") s_Values[p.Name] = float.Parse(v.GetString(), CultureInfo.InvariantCulture);
                                else s_Values[p.Name] = v.GetString();
                            }
                        }
                    }
                    catch (Exception e) { Debug.LogWarning("PlayerPrefs file could not be read: " + e.Message); }
                }
                return s_Values;
            }
        }

        public static void SetInt(string key, int value) { lock (s_Lock) Values[key] = value; }
        public static void SetFloat(string key, float value) { lock (s_Lock) Values[key] = value; }
        public static void SetString(string key, string value) { lock (s_Lock) Values[key] = value ?? ""; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            object v;
            lock (s_Lock) return Values.TryGetValue(key, out v) && v is int i ? i : defaultValue;
        }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            object v;
            lock (s_Lock) return Values.TryGetValue(key, out v) && v is float f ? f : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            object v;
            lock (s_Lock) return Values.TryGetValue(key, out v) && v is string s ? s : defaultValue;
        }
        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteAll() { lock (s_Lock) Values.Clear(); }

        public static void Save()
        {
            lock (s_Lock)
            {
                Dictionary<string, object> values = Values;
                using (MemoryStream ms = new MemoryStream())
                {
                    using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true }))
                    {
                        w.WriteStartObject();
                        foreach (KeyValuePair<string, object> p in values)
                        {
                            w.WriteStartObject(p.Key);
                            if (p.Value is int i) { w.WriteString("type", "int"); w.WriteNumber("value", i); }
                            else if (p.Value is float f) { w.WriteString("type", "float"); w.WriteString("value", f.ToString("R", CultureInfo.InvariantCulture)); }
                            else { w.WriteString("type", "string"); w.WriteString("value", (string)p.Value); }
                            w.WriteEndObject();
                        }
                        w.WriteEndObject();
                    }
                    try { File.WriteAllBytes(FilePath, ms.ToArray()); }
                    catch (Exception e) { throw new PlayerPrefsException("Could not save PlayerPrefs: " + e.Message); }
                }
            }
        }

        /// Drops unsaved values; the next access reads the file again (as an app restart would).
        internal static void Reload() { lock (s_Lock) { s_Values = null; s_LoadedFrom = null; } }
    }
}

/*
 * Base for prefs objects that round-trip through MiniJSON by reflection. ConvertToDict maps each
 * public field's name to its value. FromDict makes a new instance and passes each key and value to
 * a parse helper. Deserialize parses the text, fills the object through FromDict, then calls
 * OnDeserializationComplete, which sets the Deserialized flag. Serialize sets the Serialized flag.
 * An override of OnDeserializationComplete has to call the base method, or the flag stays false.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using Facebook.MiniJSON;

namespace App {
    /// <summary>
    /// Maintains state to track if the game object has been deserialized
    /// vs been serialized. Tag these objects to ensure they are in one of
    /// these states by the time use them.
    /// </summary>
    public abstract class SerializablePrefs {

        bool deserialized = false;
        bool serialized = false;

        protected SerializablePrefs() {
        }

        public bool Deserialized {
            get { return deserialized; }
        }

        public bool Serialized {
            get { return serialized; }
        }

        public virtual string Serialize() {
            string json = Json.Serialize(ConvertToDict());
            serialized = true;
            return Util.JsonHelper.FormatJson(json);
        }

        public Dictionary<string, object> ConvertToDict() {
            var dict = new Dictionary<string, object>();
            // GetFields() with no binding flags returns only public fields, so the private state
            // flags are not written out.
            var fields = this.GetType().GetFields();
            foreach(FieldInfo fieldInfo in fields) {
                dict[fieldInfo.Name] = fieldInfo.GetValue(this);
            }
            return dict;
        }

        public static T FromDict<T>(Dictionary<string, object> dict) where T:new() {
            var t = new T();
            foreach(var pair in dict) {
                Util.ParseHelpers.ParseField(t, pair.Key, pair.Value);
            }
            return t;
        }

        public static T Deserialize<T>(string json) where T:SerializablePrefs, new() {
            var topLevelDict = Json.Deserialize(json) as Dictionary<string, object>;
            var t = FromDict<T>(topLevelDict);
            t.OnDeserializationComplete();
            return t;
        }

        protected virtual void OnDeserializationComplete() {
            deserialized = true;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so reference fields such as lists are shared with the
        /// original.
        /// </summary>
        public T MakeClone<T>() {
            return (T)MemberwiseClone();
        }
    }
}

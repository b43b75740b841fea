/*
 * Reads typed values out of dictionaries produced by JSON deserialization, falling back to a
 * default when a key is absent, and converts a Vector3 to and from a three-element JSON array
 * through MiniJSON.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LevelDesigner
{

public static class SerializerUtility
{
    public delegate T StringParserDelegate<T>(string value);

    /// <summary>
    /// A value that is not a string reaches the parser as null through the as cast; a missing key
    /// returns default(T) without calling the parser, and unlike the helpers below a null key is
    /// not guarded.
    /// </summary>
    public static T FromDict<T>(Dictionary<string, object> jsonDict, string key, StringParserDelegate<T> stringParser)
    {
        object valueAsObject;
        if (jsonDict.TryGetValue(key, out valueAsObject))
        {
            string valueAsString = valueAsObject as string;
            return stringParser(valueAsString);
        }

        return default(T);
    }

    public static int IntFromDict(Dictionary<string, object> jsonDict, string key, int defaultValue = 0)
    {
        object valueAsObject;
        if (key != null && jsonDict.TryGetValue(key, out valueAsObject))
        {
            // Parsing the ToString text accepts a number of any numeric type or a numeric string,
            // but a fractional value such as 2.5 makes int.Parse throw FormatException.
            return int.Parse(valueAsObject.ToString());
        }

        return defaultValue;
    }

    public static float FloatFromDict(Dictionary<string, object> jsonDict, string key, float defaultValue = 0.0f)
    {
        object valueAsObject;
        if (key != null && jsonDict.TryGetValue(key, out valueAsObject))
        {
            return float.Parse(valueAsObject.ToString());
        }

        return defaultValue;
    }

    public static bool BoolFromDict(Dictionary<string, object> jsonDict, string key, bool defaultValue = false)
    {
        object valueAsObject;
        if (key != null && jsonDict.TryGetValue(key, out valueAsObject))
        {
            return bool.Parse(valueAsObject.ToString());
        }

        return defaultValue;
    }

    public static List<int> IntListFromDict(Dictionary<string, object> jsonDict, string key)
    {
        object valueAsObject;
        if (key != null && jsonDict.TryGetValue(key, out valueAsObject))
        {
            // Returns null when the key is null, missing, or the value is not a list;
            // Convert.ToInt32 rounds fractional elements to the nearest even integer, so 2.5
            // becomes 2.
            if (valueAsObject is System.Collections.IList)
            {
                List<object> valueAsObjectList = valueAsObject as List<object>;
                List<int> listToReturn = new List<int>(valueAsObjectList.Count);
                foreach (object obj in valueAsObjectList)
                {
                    listToReturn.Add(System.Convert.ToInt32(obj));
                }
                return listToReturn;
            }

            return null;
        }

        return null;
    }

    public static string Serialize(Vector3 vec)
    {
        return Facebook.MiniJSON.Json.Serialize(new float[] { vec.x, vec.y, vec.z });
    }

    /// <summary>
    /// Inverse of Serialize: expects at least three numeric elements, so a JSON array such as
    /// [1,2,3] gives (1,2,3).
    /// </summary>
    public static Vector3 DeserializeVector3(string str)
    {
        var data = Facebook.MiniJSON.Json.Deserialize(str) as List<object>;
        return new Vector3(System.Convert.ToSingle(data[0]), System.Convert.ToSingle(data[1]), System.Convert.ToSingle(data[2]));
    }
}

}

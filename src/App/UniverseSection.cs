/*
 * Describes a universe as an ordered list of sections, each naming a level scene and a room, and
 * converts it to and from a MiniJSON array of objects. UniverseSettings holds the name of the
 * default universe.
 */
using Facebook.MiniJSON;
using System.Collections.Generic;

namespace App
{
    public class UniverseSection
    {
        public string levelSceneName;
        public string roomName;

        public UniverseSection()
        {
        }

        public Dictionary<string, object> ToDict()
        {
            var dict = new Dictionary<string, object>
            {
                { "levelSceneName", levelSceneName },
                { "roomName", roomName },
            };

            return dict;
        }
    }

    public class UniverseSettings : SerializablePrefs
    {
        public string defaultUniverseName = "Main";
        public UniverseSettings() { }
    }

    public class Universe
    {
        public List<UniverseSection> sections = new List<UniverseSection>();

        public Universe() { }

        /// <summary>
        /// Produces one object per section, in list order, for example
        /// [{"levelSceneName":"A","roomName":"B"}].
        /// </summary>
        public string SerializeToJSON()
        {
            List<object> serial = new List<object>();
            foreach (var section in sections)
            {
                serial.Add(section.ToDict());
            }
            return Json.Serialize(serial);
        }

        public static Universe Deserialize(string jsonStr)
        {
            // Returns null for a null string and when the top-level JSON is not an array.
            if (jsonStr == null)
                return null;

            List<object> serial = Json.Deserialize(jsonStr) as List<object>;
            if (serial == null)
                return null;

            Universe result = new Universe();
            foreach (object obj in serial)
            {
                UniverseSection section = new UniverseSection();
                var dict = obj as Dictionary<string, object>;

                // A missing key, or a value that is not a string, leaves the field null.
                if (dict.ContainsKey("levelSceneName"))
                    section.levelSceneName = dict["levelSceneName"] as string;

                if (dict.ContainsKey("roomName"))
                    section.roomName = dict["roomName"] as string;
                
                result.sections.Add(section);
            }

            return result;
         }
    }
}

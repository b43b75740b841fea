/*
 * Holds one room's level data as parallel lists indexed by level position, and converts them to
 * and from MiniJSON text. Serialize flattens each list into plain lists and dictionaries, calling
 * ConvertToDict on every prefs object. Deserialize reads the same keys back and rebuilds each
 * entry with SerializablePrefs.FromDict. A key missing from the JSON leaves that field at its
 * default. Element order is kept both ways, so index i in each list still refers to the same
 * level.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Game;
using Facebook.MiniJSON;

namespace App {
    /// <summary>
    /// Maintains an array of level configurations to be played in a sequence in a room.
    /// </summary>
    public class RoomSequence {

        // used to specify which scene to use as the level select scene
        // (level select scene stretches beyond 4:3 aspect ratio, while
        //  levels, menus, etc stay in 4:3).
        public string levelSelectSceneName;

        /// <summary>
        /// Kept as the default when the JSON has no "name" key.
        /// </summary>
        public string name = "Unnamed Room"; // display name of room configuration, no functional use yet
        /// <summary>
        /// Its Count sets how many levels the room contributes to the global level numbering in
        /// RoomMetadata.
        /// </summary>
        public List<string> levels = new List<string>(); // display names of levels
        public List<string> levelSceneNames = new List<string>();
        public List<Game.GlobalPerLevelMetaData> levelPrefsMeta = new List<Game.GlobalPerLevelMetaData>();
        /// <summary>
        /// One inner list per level, each holding that level's section prefs.
        /// </summary>
        public List<List<Game.SectionMetaPrefs>> levelSectionMetaPrefs = new List<List<Game.SectionMetaPrefs>>();
        public List<WinningStreak> streaks = new List<WinningStreak>();

        public string Serialize() {
            var dict = new Dictionary<string, object>();
            var levelsList = new List<object>(levels.Count);
            foreach(var s in levels)
                levelsList.Add(s);
            var levelSceneList = new List<object>(levelSceneNames.Count);
            foreach(var s in levelSceneNames)
                levelSceneList.Add(s);
            var levelPrefsSerializations = new List<object>(levelPrefsMeta.Count);
            foreach(var m in levelPrefsMeta)
                levelPrefsSerializations.Add(m.ConvertToDict());
            // Nested lists keep the per-level grouping, which is the shape Deserialize reads back.
            var sectionPrefsSerializations = new List<List<object>>(levelSectionMetaPrefs.Count);
            foreach(var l in levelSectionMetaPrefs) {
                sectionPrefsSerializations.Add(new List<object>());
                // Index of the inner list just added, which receives this level's sections.
                int idx = sectionPrefsSerializations.Count-1;
                foreach(var s in l)
                    sectionPrefsSerializations[idx].Add(s.ConvertToDict());
            }
            var streaksSerializations = new List<object>(streaks.Count);
            foreach(var s in streaks)
                streaksSerializations.Add(s.ConvertToDict());

            dict["name"] = name;
            dict["levelSceneNames"] = levelSceneList;
            dict["levels"] = levelsList;
            dict["levelSectionMetaPrefs"] = sectionPrefsSerializations;
            dict["levelMetaPrefs"] = levelPrefsSerializations;
            dict["streaks"] = streaksSerializations;
            // Keys written here must match the keys Deserialize checks for.
            return Facebook.MiniJSON.Json.Serialize(dict);
        }

        public static RoomSequence Deserialize(string jsonString) {
            // An empty string logs an error and yields null instead of a room.
            if(jsonString.Length == 0) {
                Debug.LogError("Tried to deserialize zero-length RoomSequence file.");
                return null;
            }

            var o = Json.Deserialize(jsonString);
            var dict = o as Dictionary<string, object>;
            var room = new RoomSequence();

            // The "as" cast gives a null name when the value is not a string.
            if(dict.ContainsKey("name"))
                room.name = dict["name"] as string;

            if(dict.ContainsKey("levels")) {
                var levelsList = dict["levels"] as List<object>;
                // The explicit cast throws InvalidCastException if any element is not a string.
                var names = from t in levelsList select (string)t;
                foreach(var name in names)
                   room.levels.Add(name); 
            }

            if(dict.ContainsKey("levelSceneNames")) {
                var levelsList = dict["levelSceneNames"] as List<object>;
                var names = from t in levelsList select (string)t;
                foreach(var name in names)
                   room.levelSceneNames.Add(name); 
            }

            if(dict.ContainsKey("levelMetaPrefs")) {
                var levelsPrefsList = dict["levelMetaPrefs"] as List<object>;
                // Each element must be a dictionary; FromDict creates a new object and fills its
                // fields from the dictionary's keys.
                var namedValues = from t in levelsPrefsList select (Dictionary<string, object>)t;
                foreach(var namedValuesDict in namedValues) {
                    room.levelPrefsMeta.Add(SerializablePrefs.FromDict<GlobalPerLevelMetaData>(namedValuesDict));
                }
            }

            if(dict.ContainsKey("levelSectionMetaPrefs")) {
                var allPrefsList = dict["levelSectionMetaPrefs"] as List<object>;
                var allLevelsLists = from t in allPrefsList select (List<object>)t;
                // Each serialized inner list becomes a new list on the room, so section prefs stay
                // grouped under the same level index.
                foreach(var serLevelPreflist in allLevelsLists) {
                    room.levelSectionMetaPrefs.Add(new List<SectionMetaPrefs>());
                    int srIdx = room.levelSectionMetaPrefs.Count-1;
                    var namedValues = from t in serLevelPreflist select (Dictionary<string, object>)t;
                    foreach(var namedValuesDict in namedValues) {
                        room.levelSectionMetaPrefs[srIdx].Add(SerializablePrefs.FromDict<SectionMetaPrefs>(namedValuesDict));
                    }
                }
            }

            if(dict.ContainsKey("streaks")) {
                var streaks = dict["streaks"] as List<object>;
                var streakDict = from t in streaks select (Dictionary<string, object>)t;
                // Streaks are rebuilt in file order, so a streak index from
                // RoomMetadata.GetStreakReward finds the same entry.
                foreach(var singleDict in streakDict) {
                    room.streaks.Add(SerializablePrefs.FromDict<WinningStreak>(singleDict));
                }
            }

            return room;
        }
    }
}

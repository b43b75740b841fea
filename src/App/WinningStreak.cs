/*
 * WinningStreak holds a range of levels stored as 1-based human indices and converts its two ends
 * to 0-based map node indices. WinningStreakInfo records a room's progress on one streak and turns
 * it into a dictionary, a lookup key or a plus-separated string.
 */
using Facebook.MiniJSON;
using System;
using System.Collections.Generic;

namespace App
{
    public class WinningStreak : SerializablePrefs
    {
        /// <summary>
        /// The defaults span levels 1 to 10, which become nodes 0 to 9.
        /// </summary>
        public int streakStart = 1;
        public int streakEnd = 10;

        public WinningStreak() { }

        public int GetStartIndexOnMap()
        {
            // streakStart should be a human index from 1 to number of levels
            // LevelsMap() works with node index, that starts from 0
            return streakStart - 1;
        }

        public int GetEndIndexOnMap()
        {
            // streakEnd should be a human index from 1 to number of levels
            // LevelsMap() works with node index, that starts from 0
            return streakEnd - 1; 
        }
    }

    public class WinningStreakInfo
    {
        public string roomName;
        public int streakIndex;
        public int streakProgress;
        public bool firstExperience = true;

        public WinningStreakInfo() { }

        public Dictionary<string, object> ToDict()
        {
            var dict = new Dictionary<string, object>
            {
                { "roomName", roomName },
                { "streakIndex", streakIndex },
                { "streakProgress", streakProgress },
                { "firstExperience", firstExperience },
            };

            return dict;
        }

        public string GetStringKey()
        {
            // Room "R" with index 2 gives "R/streak/2"; the static overload builds the same key
            // without an instance.
            return roomName + "/streak/" + streakIndex;
        }

        public static string GetStringKey(string roomName, int streakIndex)
        {
            return roomName + "/streak/" + streakIndex;
        }

        /// <summary>
        /// Writes three fields only, for example "R+2+5"; firstExperience is not written, so
        /// Deserialize leaves it unchanged.
        /// </summary>
        public string Serialize()
        {
            return roomName + "+" + streakIndex.ToString() + "+" + streakProgress.ToString();
        }

        public void Deserialize(string streakInfo)
        {
            // Strings of length 0 or 1 are ignored. Fields are read by position, so roomName must
            // not contain '+', and counts that are not numbers make Int32.Parse throw.
            if (streakInfo.Length <= 1)
                return;

            string[] serial = streakInfo.Split('+');

            if (serial.Length >= 3)
            {
                roomName = serial[0];
                streakIndex = Int32.Parse(serial[1]);
                streakProgress = Int32.Parse(serial[2]);
            }
        }   
    }
}

/*
 * Result records that pair a PlayFab player ID with either that player's HouseData or a
 * string-to-string map of custom data.
 */
using System.Collections.Generic;

namespace Backend
{
    public class LoadHouseDataResultElem
    {
        public string PlayFabId;
        public HouseData Data;
    }

    public class LoudCustomDataResultElem
    {
        public string PlayFabId;
        public Dictionary<string, string> Data;
    }
}

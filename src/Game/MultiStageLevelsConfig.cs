using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System.IO;
using Util;
using System;
using App;
using System.Linq;

namespace Game {

    public class MultiStageLevelsConfig : MonoBehaviour
    {
        [System.Serializable]
        public class MultiStageLevelEntry
        {
            public string mainLevelPathName; /// level to which those child levels are bound
            public List<string> connectedLevelPathNames; /// levels to connect
        }

        public List<MultiStageLevelEntry> multiStageLevelConfigs;

        /// <summary>
        /// Get levels directly connected to a given root level
        /// </summary>
        /// <param name="rootLevelPath">Path assigned to the root level of interest</param>
        /// <returns></returns>
        public List<string> GetLevelsConnectedToLevel (string rootLevelPath)
        {
            for (int i=0; i<multiStageLevelConfigs.Count; i++)
            {
                MultiStageLevelEntry entry = multiStageLevelConfigs[i];
                
                // The match uses exact name equality.
                // The first entry that matches wins, and null is returned when none match.
                if (entry.mainLevelPathName == rootLevelPath)
                {
                    return entry.connectedLevelPathNames;
                }
            }
            return null;
        }
    }

}

/*
 * Groups MatchInfo entries in a list, empty at construction, with a callback slot that takes this
 * MatchWave.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game {
    public class MatchWave
    {
        public List< MatchInfo > matchInfos;
        public UnityEngine.Events.UnityAction< MatchWave > OnMatchWaveCompleted;

        public MatchWave()
        {
            matchInfos = new List< MatchInfo >();
        }
    }
}

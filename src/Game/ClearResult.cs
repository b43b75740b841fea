/*
 * Holds two result containers. ClearResult keeps a list of integer deltas for each goal type.
 * GravityAnimResult records gravity tweeners both by tile index and in one flat list, along with
 * drop heights and the tiles that dropped out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Game.Goals;

namespace Game
{
    public class ClearResult
    {
        public Dictionary<GoalType, List<int>> goalAmountDeltas;

        public ClearResult()
        {
            goalAmountDeltas = new Dictionary<GoalType, List<int>>();

            // Seeding an empty list for each defined GoalType means a lookup by any of those
            // values finds a list instead of throwing KeyNotFoundException.
            foreach (var value in Enum.GetValues(typeof(GoalType)))
            {
                goalAmountDeltas.Add((GoalType)value, new List<int>());
            }
        }

        public void DebugPrint()
        {
            string msg = String.Empty;
            // The hash code prefix lets log output from different instances be told apart.
            msg += this.GetHashCode() + " \n";
            foreach (var pair in goalAmountDeltas)
            {
                GoalType type = pair.Key;
                List<int> deltas = pair.Value;
                msg += $"Goal {type.ToString()} : ";
                foreach (var delta in deltas)
                {
                    msg += $"{delta.ToString()} ";
                }
                msg += $"\n";
            }
            Debug.Log(msg);
        }
    }

    public class GravityAnimResult
    {
        public Dictionary<int, List<Util.Tweens.Tweener>> tileIdxToGravityTweeners;
        public Dictionary<int, int> tileDropHeights;
        public List<Util.Tweens.Tweener> allGravityTweeners;
        public List<int> tilesDroppedOut;

        public GravityAnimResult()
        {
            tileIdxToGravityTweeners = new Dictionary<int, List<Util.Tweens.Tweener>>();
            tileDropHeights = new Dictionary<int, int>();
            allGravityTweeners = new List<Util.Tweens.Tweener>();
            tilesDroppedOut = new List<int>();
        }
    }
}

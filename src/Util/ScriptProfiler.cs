/*
 * Times nested code sections: Measure stores the real-time start under an event ID, and
 * StopMeasure returns the seconds elapsed since then and removes the entry. A shared depth
 * counter, raised by Measure and lowered by StopMeasure, indents the optional log lines by ">>"
 * per level, so the calls must be paired.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Util
{
    public class ScriptProfiler : MonoBehaviour
    {
		private static ScriptProfiler instance;
		
        public bool logToConsole;
		private Dictionary<string, float> profilerEvents;
		private int currentDepth = 0;
		
		public static ScriptProfiler Get ()
		{
			if (instance == null)
			{
				GameObject g = new GameObject ("ScriptProfiler");
				instance = g.AddComponent <ScriptProfiler> ();
				DontDestroyOnLoad (g);
			}

			return instance;
		}
		
        private void Awake ()
        {
            profilerEvents = new Dictionary<string, float> ();
        }
		
		// Use this for initialization
		void Start ()
		{
			profilerEvents = new Dictionary<string, float> ();
		}
		
		public void Measure (string eventID)
		{
			string st = string.Empty;
			
			for (int i = 0; i < currentDepth; i++)
			{
				st += ">>";
			}
			
			currentDepth ++;
			
			// A second Measure on an ID that is still open keeps the first start time, but the
			// depth still rises.
			if (!profilerEvents.ContainsKey (eventID))
			{
				profilerEvents.Add (eventID, Time.realtimeSinceStartup);
				
				if (logToConsole)
				{
					Debug.Log (st + "> " + eventID + " @: " + Time.realtimeSinceStartup + " s.");
				}
			}
		}
		
		public float StopMeasure (string eventID)
		{
			currentDepth --;
			string numTabs = string.Empty;
			
			for (int i = 0; i < currentDepth; i++)
			{
				numTabs += ">>";
			}
			
			if (profilerEvents.ContainsKey (eventID))
			{
				float t = Time.realtimeSinceStartup - profilerEvents[eventID];
				
				if (logToConsole)
				{
					Debug.Log (numTabs + "> " + eventID + " total " + t + " s. @: " + Time.realtimeSinceStartup + " s.");
				}
				
				// Remove the event.
				profilerEvents.Remove (eventID);
				return t;
			}
			
			// An unknown ID returns 0 after the depth has already been lowered.
			return 0;
		}
	}
}

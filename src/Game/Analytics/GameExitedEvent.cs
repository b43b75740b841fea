/*
 * Reports the session state when the game exits: the current level, a context string, total
 * playtime, the last analytics event name and the store visit count. ToDict copies all five values
 * without banding.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class GameExitedEvent : AnalyticsEvent 
	{
		public GameExitedEvent()
		{
			// At construction the int entries are 0 and the string entries are null, until ToDict
			// replaces them.
			dict = new Dictionary<string, object>() 
			{
				{ "current_level_id", current_level_id },
				{ "context", context  },
				{ "global_playtime", global_playtime  },
				{ "last_analytics_event", last_analytics_event  },
				{ "store_visits", store_visits  },
			};
		}
		

		public int current_level_id;
		public string context;
		/// <summary>
		/// Sent as an exact value, unlike the banded seconds used by other events.
		/// </summary>
		public int global_playtime;
		public string last_analytics_event;
		public int store_visits;

		/// <summary>
		/// Every key is reassigned, so one event object can be refilled and sent again.
		/// </summary>
		public override Dictionary<string,object> ToDict()
		{
			dict["current_level_id"] = current_level_id;
			dict["context"] = context;
			dict["global_playtime"] = global_playtime;
			dict["last_analytics_event"] = last_analytics_event;
			dict["store_visits"] = store_visits;
			
			return dict;
		}
		

		public override string ToString()
		{
			return  "current_level_id: " + current_level_id + " context: " + context + 
				" global_playtime: " + global_playtime + " last_analytics_event : " + last_analytics_event + 
				" store_visits: " + store_visits;
		}
	}

}

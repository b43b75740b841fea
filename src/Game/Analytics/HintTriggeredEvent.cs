/*
 * Reports a level id and a context string when a hint fires. Both are copied into the event
 * dictionary each time ToDict is called.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class HintTriggeredEvent : AnalyticsEvent 
	{
		public HintTriggeredEvent()
		{
			// The level id starts at 0 and the context starts as null until ToDict runs.
			dict = new Dictionary<string, object>() 
			{
				{ "level_id", level_id },
				{ "context", context  },
			};
		}

		public int level_id;
		public string context;

		public override Dictionary<string,object> ToDict()
		{
			dict["level_id"] = level_id;
			dict["context"] = context;
			
			return dict;
		}
		

		public override string ToString()
		{
			return "level_id: " + level_id + " context: " + context;
		}
	}

}

/*
 * Reports where energy came from and the level id at that moment. ToDict copies both fields into
 * the dictionary made in the constructor.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class EnergyGainedEvent : AnalyticsEvent 
	{
		public EnergyGainedEvent()
		{
			// At construction the source entry is null and the level id entry is 0, until ToDict
			// runs.
			dict = new Dictionary<string, object>() 
			{
				{ "source", source },
				{ "current_level_id", current_level_id  }
			};
		}
		

		public string source;
		public int current_level_id;

		public override Dictionary<string,object> ToDict()
		{
			dict["source"] = source;
			dict["current_level_id"] = current_level_id;
			
			return dict;
		}
		

		public override string ToString()
		{
			return "source: " + source + " current_level_id: " + current_level_id;
		}
	}

}

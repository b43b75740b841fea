/*
 * Reports the id of a failed level. The constructor seeds the key with 0, and ToDict writes the
 * current id into that same dictionary before returning it.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class LevelFailedEvent : AnalyticsEvent 
	{
		public LevelFailedEvent()
		{
			dict = new Dictionary<string, object>() 
			{
				{ "level_id", level_id }
            };
		}

		public int level_id;

		public override Dictionary<string,object> ToDict()
		{
			dict["level_id"] = level_id;
			return dict;
		}
		

		public override string ToString()
		{
			return " level_id : " + level_id;
		}
	}

}

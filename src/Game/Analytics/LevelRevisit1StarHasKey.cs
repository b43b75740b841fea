/*
 * Sends only a level id under the level_id key. The dictionary is created with 0 and updated from
 * the field on each ToDict call.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class LevelRevisit1StarHasKey : AnalyticsEvent 
	{
		public LevelRevisit1StarHasKey()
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

/*
 * Carries just a level id, stored as 0 at construction and refreshed from the field on every
 * ToDict call.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class LevelRevisit2StarsNoKey : AnalyticsEvent 
	{
		public LevelRevisit2StarsNoKey()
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

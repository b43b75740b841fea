/*
 * Reports a level id only. ToDict updates the single level_id entry in place, so earlier returned
 * references show the new value.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class LevelRevisit3StarsHasKey : AnalyticsEvent 
	{
		public LevelRevisit3StarsHasKey()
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

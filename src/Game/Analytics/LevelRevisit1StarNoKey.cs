/*
 * Sends only a level id under the level_id key. The value is set from the field each time ToDict
 * runs, replacing the initial 0.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class LevelRevisit1StarNoKey : AnalyticsEvent 
	{


		public LevelRevisit1StarNoKey()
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

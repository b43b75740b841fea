/*
 * Reports a level id only. The constructor's 0 entry is replaced with the field value when ToDict
 * is called.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class LevelRevisit3StarsNoKey : AnalyticsEvent 
	{
		public LevelRevisit3StarsNoKey()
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

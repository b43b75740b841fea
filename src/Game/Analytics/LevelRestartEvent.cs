/*
 * Reports the id of a restarted level. ToDict refreshes the one key in place and hands back the
 * shared dictionary instance.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class LevelRestartEvent : AnalyticsEvent 
	{
		public LevelRestartEvent()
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

/*
 * Reports a level result, its id and a key status string. All three are copied without banding
 * into the dictionary made in the constructor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Analytics
{
	public class LevelEndKeyEvent : AnalyticsEvent 
	{
		public LevelEndKeyEvent()
		{
			// The string entries start as null and the id as 0 until ToDict refreshes them.
			dict = new Dictionary<string, object>() 
			{
				{ "level_result", level_result } ,
				{ "level_id", level_id  },
				{ "key_status", key_status  }
			};
		}

		public string level_result;
		public int level_id;
		public string key_status;

		public override Dictionary<string,object> ToDict()
		{
			dict["level_result"] = level_result;
			dict["level_id"] = level_id;
			dict["key_status"] = key_status;
			
			return dict;
		}
		

		public override string ToString()
		{
			return "level_result: " + level_result + " level_id : " + level_id + " key_status: " + key_status;
		}
	}

}

/*
 * Reports a level start with its id, entry context and tutorial flag sent as given. Attempts are
 * banded through GetLevelAttemptsRange, in the dictionary and in the ToString text alike.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class LevelStartEvent : AnalyticsEvent 
	{
		public LevelStartEvent()
		{
			// The fields are still defaults here, so the attempts band starts at 1, the context at
			// null and the tutorial flag at false.
			dict = new Dictionary<string, object>() 
			{
				{ "level_id", level_id },
				{ "level_enter_context", level_enter_context }  ,
				{ "level_local_attempts", AnalyticsUtils.GetLevelAttemptsRange(level_local_attempts)  },
				{ "level_tutorial", level_tutorial },
			};
		}
		

		public int level_id;
		public string level_enter_context;
		public int level_local_attempts;
		/// <summary>
		/// Sent as a bool value, not as a 0-1 int.
		/// </summary>
		public bool level_tutorial;


		public override Dictionary<string,object> ToDict()
		{
			dict["level_id"] = level_id;
			dict["level_enter_context"] = level_enter_context;
			// Example: 3 attempts reports 3, and 6 reports 7.
			dict["level_local_attempts"] = AnalyticsUtils.GetLevelAttemptsRange(level_local_attempts);
			dict["level_tutorial"] = level_tutorial;
			
			return dict;
		}
		

		public override string ToString()
		{
			return "level_id: " + level_id + " level_enter_context : " + level_enter_context + " level_local_attempts (ranged): " + AnalyticsUtils.GetLevelAttemptsRange(level_local_attempts)
				+ " level_tutorial: " + level_tutorial;
		}
	}

}

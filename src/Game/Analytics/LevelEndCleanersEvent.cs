using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	/// <summary>
	/// Reports a level result with its id and exact move count. Attempts are banded through
	/// GetLevelAttemptsRange, and the swapper, joker and super usage counts are banded through
	/// GetUsedCleanersRange. The dictionary and the ToString text use the same helpers on the same
	/// fields.
	/// </summary>
	public class LevelEndCleanersEvent : AnalyticsEvent 
	{
		public LevelEndCleanersEvent()
		{
			// The fields are unset here, so the result starts as null, the attempts band as 1 and
			// each usage band as 0. ToDict overwrites every key.
			dict = new Dictionary<string, object>() 
			{
				{ "level_result", level_result } ,
				{ "level_id", level_id },
				{ "level_local_attempts", AnalyticsUtils.GetLevelAttemptsRange(level_local_attempts) },
				{ "level_moves_used", level_moves_used },

				{ "level_swappers_used", AnalyticsUtils.GetUsedCleanersRange(level_swappers_used)  },
				{ "level_jokers_used", AnalyticsUtils.GetUsedCleanersRange(level_jokers_used)  },
				{ "level_supers_used", AnalyticsUtils.GetUsedCleanersRange(level_supers_used)  }
			};
		}
		
		/// <summary>
		/// Copied into the dictionary as the caller's string, with no fixed set of values enforced.
		/// </summary>
		public string level_result;
		public int level_id;
		public int level_local_attempts;
		public int level_moves_used;
		public int level_swappers_used;
		public int level_jokers_used;
		public int level_supers_used;

		public override Dictionary<string,object> ToDict()
		{
			dict["level_result"] = level_result;
			dict["level_id"] = level_id;
			// Example: 12 attempts falls in the 15 band, because the first threshold at or above
			// 12 is 15.
			dict["level_local_attempts"] = AnalyticsUtils.GetLevelAttemptsRange(level_local_attempts);
			dict["level_moves_used"] = level_moves_used;
			// Example: 11 swappers reports 13, and 0 reports 0.
			dict["level_swappers_used"] = AnalyticsUtils.GetUsedCleanersRange(level_swappers_used);
			dict["level_jokers_used"] = AnalyticsUtils.GetUsedCleanersRange(level_jokers_used);
			dict["level_supers_used"] = AnalyticsUtils.GetUsedCleanersRange(level_supers_used);
			
			return dict;
		}
		

		public override string ToString()
		{
			// The labels mark which values are banded, so the log shows the same numbers that
			// ToDict sends.
			return "level_result: " + level_result + " level_id : " + level_id + " level_local_attempts (ranged): " + AnalyticsUtils.GetLevelAttemptsRange(level_local_attempts) + " level_moves_used: " + level_moves_used +
				" level_swappers_used (ranged): " + AnalyticsUtils.GetUsedCleanersRange(level_swappers_used) + " level_jokers_used (ranged): " + AnalyticsUtils.GetUsedCleanersRange(level_jokers_used) + " level_supers_used (ranged): " + AnalyticsUtils.GetUsedCleanersRange(level_supers_used);
		}
	}

}

/*
 * Reports the state of a level when a key is acquired: the level id, the hint flag and the exact
 * moves used. Attempts are banded through GetLevelAttemptsRange, and the swapper, joker and super
 * counts are each banded through GetUsedCleanersRange. ToDict and ToString apply the same helpers,
 * so the logged bands match the sent ones.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class KeyAcquiredEvent : AnalyticsEvent 
	{
		public KeyAcquiredEvent()
		{
			// Built while the fields still hold defaults. The attempts band starts as
			// GetLevelAttemptsRange(0), which is 1, and the three used-count bands start at 0.
			dict = new Dictionary<string, object>() 
			{
				{ "level_id", level_id },
				{ "level_hint_unlocked", level_hint_unlocked  },
				{ "level_local_attempts", AnalyticsUtils.GetLevelAttemptsRange(level_local_attempts)  },
				{ "level_moves_used", level_moves_used  },
				{ "level_swappers_used", AnalyticsUtils.GetUsedCleanersRange(level_swappers_used)  },
				{ "level_jokers_used", AnalyticsUtils.GetUsedCleanersRange(level_jokers_used)  },
				{ "level_supers_used", AnalyticsUtils.GetUsedCleanersRange(level_supers_used)  }
			};
		}
		

		public int level_id;
		/// <summary>
		/// Sent as a bool value, not as the 0-1 int used by some other events.
		/// </summary>
		public bool level_hint_unlocked;
		public int level_local_attempts;
		/// <summary>
		/// The move count is sent exactly, without banding.
		/// </summary>
		public int level_moves_used;
		public int level_swappers_used;
		public int level_jokers_used;
		public int level_supers_used;

		public override Dictionary<string,object> ToDict()
		{
			dict["level_id"] = level_id;
			dict["level_hint_unlocked"] = level_hint_unlocked;
			// Example: 4 attempts is sent as 5, and 40 is clamped to 30.
			dict["level_local_attempts"] = AnalyticsUtils.GetLevelAttemptsRange(level_local_attempts);
			dict["level_moves_used"] = level_moves_used;
			// All three counts share one table. For example, 6 reports 7 and 25 is clamped to 20.
			dict["level_swappers_used"] = AnalyticsUtils.GetUsedCleanersRange(level_swappers_used);
			dict["level_jokers_used"] = AnalyticsUtils.GetUsedCleanersRange(level_jokers_used);
			dict["level_supers_used"] = AnalyticsUtils.GetUsedCleanersRange(level_supers_used);
			
			return dict;
		}
		

		public override string ToString()
		{
			return "level_id: " + level_id + " level_hint_unlocked : " + level_hint_unlocked + " level_local_attempts(ranged): " + AnalyticsUtils.GetLevelAttemptsRange(level_local_attempts) + " level_moves_used: " + level_moves_used +
				" level_swappers_used (ranged): " + AnalyticsUtils.GetUsedCleanersRange(level_swappers_used) + " level_jokers_used (ranged): " + AnalyticsUtils.GetUsedCleanersRange(level_jokers_used) + " level_supers_used (ranged): " + AnalyticsUtils.GetUsedCleanersRange(level_supers_used);
		}
	}

}

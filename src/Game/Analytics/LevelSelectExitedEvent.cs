/*
 * Reports the time spent in level select, banded through GetSecondsRangeNarrow in both the
 * dictionary and ToString.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Analytics
{
	public class LevelSelectExitedEvent : AnalyticsEvent 
	{
		public LevelSelectExitedEvent()
		{
			// The time entry starts at GetSecondsRangeNarrow(0), which is 10.
			dict = new Dictionary<string, object>() 
			{
				{ "time_spent", AnalyticsUtils.GetSecondsRangeNarrow(time_spent) }
			};
		}

		public int time_spent;

		public override Dictionary<string,object> ToDict()
		{
			// Example: 200 seconds reports 240, and 900 is clamped to 600.
			dict["time_spent"] = AnalyticsUtils.GetSecondsRangeNarrow(time_spent);
			return dict;
		}
		

		public override string ToString()
		{
			return "time_spent (ranged): " + AnalyticsUtils.GetSecondsRangeNarrow(time_spent);
		}
	}

}

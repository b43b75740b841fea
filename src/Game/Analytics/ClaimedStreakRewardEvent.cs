/*
 * Carries a streak reward count and a streak id, and copies both fields into the event dictionary
 * each time ToDict runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Analytics
{
	public class ClaimedStreakRewardEvent : AnalyticsEvent 
	{
		public ClaimedStreakRewardEvent()
		{
			// The fields still hold their defaults here, so both entries start at 0 until ToDict
			// refreshes them.
			dict = new Dictionary<string, object>() 
			{
				{ "total_streak_rewards", total_streak_rewards },
				{ "streak_id"  , streak_id } ,
			};
		}
		

		public int total_streak_rewards; 
		public int streak_id;

		public override Dictionary<string,object> ToDict()
		{
			dict["total_streak_rewards"] = total_streak_rewards;
			dict["streak_id"] = streak_id;
			
			return dict;
		}
		

		public override string ToString()
		{
			return "total_streak_rewards: " + total_streak_rewards + " streak_id: " + streak_id;
		}
	}
}

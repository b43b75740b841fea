/*
 * Reports how a level ended. Time is banded through GetSecondsRange and score through
 * GetLevelScoreRange. The result, id, attempts, moves and stars are sent exactly.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class LevelEndEvent : AnalyticsEvent 
	{
		public LevelEndEvent()
		{
			// Defaults apply here, so the time entry starts at GetSecondsRange(0), which is 15,
			// and the score entry at GetLevelScoreRange(0), which is 1,000.
			dict = new Dictionary<string, object>() 
			{
				{ "level_result", level_result } ,
				{ "level_id", level_id },
				{ "level_local_attempts", level_local_attempts },
				{ "level_time", AnalyticsUtils.GetSecondsRange(level_time) },
				{ "level_score", AnalyticsUtils.GetLevelScoreRange(level_score) },
				{ "level_moves_used", level_moves_used },
				{ "level_stars", level_stars }
			};
		}
		

		public string level_result;
		public int level_id;
		public int level_local_attempts;
		public int level_time;
		public int level_score;
		public int level_moves_used;
		public int level_stars;


		public override Dictionary<string,object> ToDict()
		{
			dict["level_result"] = level_result;
			dict["level_id"] = level_id;
			// Attempts are sent as an exact count here, while other level events band them.
			dict["level_local_attempts"] = level_local_attempts;
			// Example: 200 seconds reports 240, and 2,000 seconds is clamped to 1,800.
			dict["level_time"] = AnalyticsUtils.GetSecondsRange(level_time);
			// Example: a score of 12,000 reports 13,000, and 80,000 is clamped to 50,000.
			dict["level_score"] = AnalyticsUtils.GetLevelScoreRange(level_score);
			dict["level_moves_used"] = level_moves_used;
			dict["level_stars"] = level_stars;
			
			return dict;


		}
		

		public override string ToString()
		{
			return "level_result: " + level_result + " level_id : " + level_id + " level_local_attempts: " + level_local_attempts +
				" level_time (ranged): " + AnalyticsUtils.GetSecondsRange(level_time) + " level_score (ranged): " + AnalyticsUtils.GetLevelScoreRange(level_score) + 
				" level_moves_used: " + level_moves_used + " level_stars: " + level_stars;
		}
	}

}

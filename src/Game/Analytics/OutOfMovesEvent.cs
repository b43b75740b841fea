/*
 * Reports running out of moves on a level. The level id and energy are sent exactly, attempts are
 * banded through GetLevelAttemptsRange, and coins through GetCoinRange.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Analytics
{
	public class OutOfMovesEvent : AnalyticsEvent 
	{
		public OutOfMovesEvent()
		{
			// With default fields, the attempts band starts at 1 and the coin band at 0. ToDict
			// then overwrites all four keys.
			dict = new Dictionary<string, object>() 
			{
				{ "level_id", level_id },
				{ "level_local_attempts", AnalyticsUtils.GetLevelAttemptsRange(level_local_attempts)  },
				{ "player_coins", AnalyticsUtils.GetCoinRange(player_coins)  },
				{ "player_energy", player_energy }
			};
		}


		public int level_id;
		public int level_local_attempts;
		public int player_coins;
		/// <summary>
		/// Energy is passed through unbanded, here as in LevelSelectEnteredEvent.
		/// </summary>
		public int player_energy;

		public override Dictionary<string,object> ToDict()
		{
			dict["level_id"] = level_id;
			// Example: 8 attempts reports 10.
			dict["level_local_attempts"] = AnalyticsUtils.GetLevelAttemptsRange(level_local_attempts);
			// Example: 750 coins reports 1,000, and any amount from 1 through 10 reports 10.
			dict["player_coins"] = AnalyticsUtils.GetCoinRange(player_coins);
			dict["player_energy"] = player_energy;
			
			return dict;
		}
		

		public override string ToString()
		{
			return "level_id: " + level_id + " level_local_attempts(ranged) : " + AnalyticsUtils.GetLevelAttemptsRange(level_local_attempts) +
				" player_coins(ranged): " + AnalyticsUtils.GetCoinRange(player_coins) + " player_energy: " + player_energy; 
		}
	}

}

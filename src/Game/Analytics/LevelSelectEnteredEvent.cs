/*
 * Reports the player's standing on entering level select. Energy is sent exactly, and each other
 * count goes through its own band helper: levels completed, coins, stars, keys, and the owned
 * swapper, joker and super counts. ToDict reassigns all eight keys from the current fields on each
 * call.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class LevelSelectEnteredEvent : AnalyticsEvent 
	{
		public LevelSelectEnteredEvent()
		{
			// Built with default fields, so the starting bands are 1 for levels and keys, 0 for
			// coins, 10 for stars and 0 for the owned counts.
			dict = new Dictionary<string, object>() 
			{
				{ "player_levels_completed", AnalyticsUtils.GetLevelProgressRange(player_levels_completed)  },
				{ "player_energy", player_energy },
				{ "player_coins", AnalyticsUtils.GetCoinRange(player_coins)  },
				{ "player_stars", AnalyticsUtils.GetStarsRange(player_stars)  },
				{ "player_keys", AnalyticsUtils.GetKeysRange(player_keys)  },
				{ "player_swappers", AnalyticsUtils.GetOwnedCleanersRange(player_swappers) },
				{ "player_jokers", AnalyticsUtils.GetOwnedCleanersRange(player_jokers) },
				{ "player_supers", AnalyticsUtils.GetOwnedCleanersRange(player_supers) }
			};
		}
		

		public int player_levels_completed;
		/// <summary>
		/// Energy is the only count here that is sent unbanded.
		/// </summary>
		public int player_energy;
		public int player_coins;
		public int player_stars;
		public int player_keys;
		public int player_swappers;
		public int player_jokers;
		public int player_supers;

		public override Dictionary<string,object> ToDict()
		{
			// Example: 100 completed levels reports 120, and 250 is clamped to 199.
			dict["player_levels_completed"] = AnalyticsUtils.GetLevelProgressRange(player_levels_completed);
			dict["player_energy"] = player_energy;
			dict["player_coins"] = AnalyticsUtils.GetCoinRange(player_coins);
			// Example: 120 stars reports 130, and any value up to 10 reports 10.
			dict["player_stars"] = AnalyticsUtils.GetStarsRange(player_stars);
			// The keys table ends at 198, so 250 keys reports 198.
			dict["player_keys"] = AnalyticsUtils.GetKeysRange(player_keys);
			// Example: 8 swappers reports 10, and 60 is clamped to 50.
			dict["player_swappers"] = AnalyticsUtils.GetOwnedCleanersRange(player_swappers);
			dict["player_jokers"] = AnalyticsUtils.GetOwnedCleanersRange(player_jokers);
			dict["player_supers"] = AnalyticsUtils.GetOwnedCleanersRange(player_supers);

			return dict;
		}
		

		public override string ToString()
		{
			// The bands in this text come from the same helpers that ToDict uses.
			return "player_levels_completed (ranged): " + AnalyticsUtils.GetLevelProgressRange(player_levels_completed) + 
				" player_energy: " + player_energy + " player_coins(ranged): " + AnalyticsUtils.GetCoinRange(player_coins) +
				" player_stars (ranged): " + AnalyticsUtils.GetStarsRange(player_stars) + 
				"player_swappers (ranged): " +AnalyticsUtils.GetOwnedCleanersRange(player_swappers) +
				" player_jokers (ranged): " + AnalyticsUtils.GetOwnedCleanersRange(player_jokers) +
				" player_supers (ranged): " + AnalyticsUtils.GetOwnedCleanersRange(player_supers);
		}
	}

}

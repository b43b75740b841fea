/*
 * Reports coins gained with their source and exact amount. The running total goes out only as a
 * band from GetCoinRange, both in the dictionary and in the ToString text.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Analytics
{
	public class CoinsGainedEvent : AnalyticsEvent 
	{
		public CoinsGainedEvent()
		{
			// Field defaults apply at this point, so the total entry starts as GetCoinRange(0),
			// which is 0. ToDict overwrites every key.
			dict = new Dictionary<string, object>() 
			{
				{ "coin_source", coin_source },
				{ "coin_amount_gained", coin_amount_gained } ,
				{ "coin_total_amount", AnalyticsUtils.GetCoinRange(coin_total_amount) } 
			};
		}

		public string coin_source;
		public int coin_amount_gained;
		public int coin_total_amount;


		public override Dictionary<string,object> ToDict()
		{
			dict["coin_source"] = coin_source;
			dict["coin_amount_gained"] = coin_amount_gained;
			// Example: a total of 7,500 is sent as 10,000.
			dict["coin_total_amount"] = AnalyticsUtils.GetCoinRange(coin_total_amount);
			
			return dict;
		}
		

		public override string ToString()
		{
			return "coin_source: " + coin_source + " coin_amount_gained: " + coin_amount_gained + 
				" coin_total_amount(ranged): " + AnalyticsUtils.GetCoinRange(coin_total_amount);
		}
	}

}

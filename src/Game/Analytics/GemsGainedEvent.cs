/*
 * Reports gems gained with their source and exact amount. The running total goes out as a band
 * from GetGemRange in both the dictionary and the ToString text.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Analytics
{
	public class GemsGainedEvent : AnalyticsEvent 
	{
		public GemsGainedEvent()
		{
			// Field defaults apply here, so the total entry starts as GetGemRange(0), which is 0.
			dict = new Dictionary<string, object>() 
			{
				{ "gem_source", gem_source },
				{ "gem_amount_gained", gem_amount_gained } ,
				{ "gem_total_amount", AnalyticsUtils.GetGemRange(gem_total_amount) } 
			};
		}
		
		public string gem_source;
		public int gem_amount_gained;
		public int gem_total_amount;

		public override Dictionary<string,object> ToDict()
		{
			dict["gem_source"] = gem_source;
			dict["gem_amount_gained"] = gem_amount_gained;
			// Example: a total of 12 gems is sent as 15, and 2,000 is clamped to 1,000.
			dict["gem_total_amount"] = AnalyticsUtils.GetGemRange(gem_total_amount);
			
			return dict;
		}
		

		public override string ToString()
		{
			return "gem_source: " + gem_source + " gem_amount_gained: " + gem_amount_gained + 
				" gem_total_amount(ranged): " + AnalyticsUtils.GetGemRange(gem_total_amount);
		}
	}

}

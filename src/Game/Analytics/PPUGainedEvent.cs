/*
 * Reports a gain with its source, type string, exact amount gained and current level id. The
 * running total is banded through GetOwnedCleanersRange. ToDict and ToString both use that same
 * band.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Analytics
{
	public class PPUGainedEvent : AnalyticsEvent 
	{
		public PPUGainedEvent()
		{
			// At construction the strings are null and the numbers 0. The total band is
			// GetOwnedCleanersRange(0), which is 0.
			dict = new Dictionary<string, object>() 
			{
				{ "source", source } ,
				{ "ppu_type", ppu_type  },
				{ "ppu_amount_gained", ppu_amount_gained  },
				{ "ppu_total_amount", AnalyticsUtils.GetOwnedCleanersRange(ppu_total_amount)  },
				{ "current_level_id", current_level_id  }
			};
		}
				

		public string source;
		public string ppu_type;
		public int ppu_amount_gained;
		/// <summary>
		/// Banded on the owned-count table, while the amount gained stays exact.
		/// </summary>
		public int ppu_total_amount;
		public int current_level_id;


		public override Dictionary<string,object> ToDict()
		{
			dict["source"] = source;
			dict["ppu_type"] = ppu_type;
			dict["ppu_amount_gained"] = ppu_amount_gained;
			// Example: a total of 25 reports 30, and 60 is clamped to 50.
			dict["ppu_total_amount"] =  AnalyticsUtils.GetOwnedCleanersRange(ppu_total_amount);
			dict["current_level_id"] = current_level_id;
			
			return dict;
		}
		

		public override string ToString()
		{
			return "source: " + source + " ppu_type: " + ppu_type + " ppu_amount_gained: " + ppu_amount_gained +
				"ppu_total_amount (ranged): " + AnalyticsUtils.GetOwnedCleanersRange(ppu_total_amount) + " current_level_id: " + current_level_id;
		}
	}

}

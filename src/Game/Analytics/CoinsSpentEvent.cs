/*
 * Reports an exact coin amount spent and the item id, and copies both into the event dictionary on
 * each ToDict call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Analytics
{
	public class CoinsSpentEvent : AnalyticsEvent 
	{
		public CoinsSpentEvent()
		{
			dict = new Dictionary<string, object>() 
			{
				{ "coin_amount_spent", coin_amount_spent },
				{ "item_id", item_id  }
			};
		
		}
		

		public int coin_amount_spent;
		public string item_id;

		/// <summary>
		/// Returns the same dictionary instance on every call and updates it in place, so an
		/// earlier result shows later field changes.
		/// </summary>
		public override Dictionary<string,object> ToDict()
		{
			dict["coin_amount_spent"] = coin_amount_spent;
			dict["item_id"] = item_id;
			
			return dict;
		}
		

		public override string ToString()
		{
			return  " coin_amount_spent: " + coin_amount_spent + " item_id: " + item_id;
		}
	}

}

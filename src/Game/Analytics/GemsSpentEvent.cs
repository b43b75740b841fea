/*
 * Reports an exact gem amount spent together with the item id. ToDict writes both fields into the
 * dictionary made in the constructor.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class GemsSpentEvent : AnalyticsEvent 
	{
		public GemsSpentEvent()
		{
			dict = new Dictionary<string, object>() 
			{
				{ "gems_amount_spent", gems_amount_spent },
				{ "item_id", item_id  }
			};
		}
		

		public int gems_amount_spent;
		public string item_id;

		/// <summary>
		/// Returns the same dictionary instance each time, updated in place.
		/// </summary>
		public override Dictionary<string,object> ToDict()
		{
			dict["gems_amount_spent"] = gems_amount_spent;
			dict["item_id"] = item_id;
			
			return dict;
		}
		

		public override string ToString()
		{
			return "gems_amount_spent: " + gems_amount_spent + " item_id: " + item_id;	
		}
	}

}

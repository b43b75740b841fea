/*
 * Reports whether the house changed while the decorator was open. The int flag is sent unchanged
 * under the house_changed key.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Analytics
{
	public class DecoratorClosedEvent : AnalyticsEvent 
	{
		public DecoratorClosedEvent()
		{
			dict = new Dictionary<string, object>() 
			{
				{ "house_changed", house_changed }
			};
		}

		public int house_changed; //0-1 treated as boolean

		/// <summary>
		/// The value is copied as given, with no clamping to 0 or 1.
		/// </summary>
		public override Dictionary<string,object> ToDict()
		{
			dict["house_changed"] = house_changed;
			
			return dict;
		}
		

		public override string ToString()
		{
			return "house_changed: " + house_changed;
		}
	}

}

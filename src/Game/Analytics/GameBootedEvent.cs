/*
 * Reports three launch flags as ints, one key each. ToDict copies the current field values into
 * the same dictionary on every call.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class GameBootedEvent : AnalyticsEvent 
	{
		public GameBootedEvent()
		{
			// All three entries start at 0 because the fields are not yet set when this runs.
			dict = new Dictionary<string, object>() 
			{
				{ "first_launch", first_launch },
				{ "second_launch", second_launch  },
				{ "third_launch", third_launch  },

			};
		}
		
		public int first_launch; //0-1 treated as boolean
		public int second_launch; //0-1 treated as boolean
		public int third_launch; //0-1 treated as boolean

		/// <summary>
		/// The flags are copied as they are, with no range check. Setting more than one to 1 sends
		/// all of them as 1.
		/// </summary>
		public override Dictionary<string,object> ToDict()
		{
			dict["first_launch"] = first_launch;
			dict["second_launch"] = second_launch;
			dict["third_launch"] = third_launch;
			
			return dict;
		}
		

		public override string ToString()
		{
			return " first_launch : " + first_launch + " second_launch : " + second_launch + " third_launch : " + third_launch;
		}
	}

}

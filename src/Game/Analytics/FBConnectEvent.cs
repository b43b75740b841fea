/*
 * An event with no data: it sends an empty dictionary and logs an empty string.
 */
using System.Collections.Generic;
using UnityEngine;



namespace Game.Analytics
{
	public class FBConnectEvent : AnalyticsEvent 
	{
		public FBConnectEvent()
		{
			dict = new Dictionary<string, object>() { };
		}



		public override Dictionary<string,object> ToDict()
		{
			return dict;
		}
		

		public override string ToString()
		{
			return "";
		}
	}

}

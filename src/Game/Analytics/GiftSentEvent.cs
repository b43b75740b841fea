/*
 * An event with no fields: the dictionary stays empty and ToString returns an empty string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Analytics
{
	public class GiftSentEvent : AnalyticsEvent 
	{
		public GiftSentEvent()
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

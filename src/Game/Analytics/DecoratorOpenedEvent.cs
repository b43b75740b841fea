/*
 * An event with no fields: ToDict returns the empty dictionary built in the constructor, and
 * ToString returns an empty string.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class DecoratorOpenedEvent : AnalyticsEvent 
	{
		public DecoratorOpenedEvent()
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

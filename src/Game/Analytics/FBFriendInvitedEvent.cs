/*
 * An event with no payload: ToDict returns the empty dictionary from the constructor, and ToString
 * gives an empty string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Analytics
{
	public class FBFriendInvitedEvent : AnalyticsEvent 
	{
		public FBFriendInvitedEvent()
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

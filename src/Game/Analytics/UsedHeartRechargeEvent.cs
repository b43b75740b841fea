/*
 * Analytics event carrying the last played level id; the constructor only creates the key with the
 * default value, and ToDict writes the field's current value into it.
 */
using System.Collections.Generic;

namespace Game.Analytics
{
	public class UsedHeartRechargeEvent : AnalyticsEvent {
		public int last_played_level_id;

		public UsedHeartRechargeEvent() : base()
		{
			dict = new Dictionary<string, object>()
			{
				{"last_played_level_id", last_played_level_id}
			};
		}

		public override Dictionary<string, object> ToDict()
		{
			dict["last_played_level_id"] = last_played_level_id;
			return dict;
		}

		public override string ToString ()
		{
			return " last_played_level_id : " + last_played_level_id;
		}
	}
}

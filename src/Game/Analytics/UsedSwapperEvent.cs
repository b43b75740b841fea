/*
 * Analytics event carrying one level_id; ToDict copies the current field into the inherited
 * dictionary, since the constructor only records its default value.
 */
using System.Collections.Generic;

namespace Game.Analytics
{
	public class UsedSwapperEvent : AnalyticsEvent {
		public int level_id;

		public UsedSwapperEvent() : base()
		{
			dict = new Dictionary<string, object>()
			{
				{"level_id", level_id}
			};
		}

		public override Dictionary<string, object> ToDict()
		{
			dict["level_id"] = level_id;
			return dict;
		}

		public override string ToString ()
		{
			return " level_id : " + level_id;
		}
	}
}

/*
 * Analytics event carrying one item_id string; ToDict copies the current field into the inherited
 * dictionary, since the constructor only records its null default.
 */
using System.Collections.Generic;

namespace Game.Analytics
{
	public class VMItemPurchasedEvent : AnalyticsEvent {
		public string item_id;

		public VMItemPurchasedEvent() : base()
		{
			dict = new Dictionary<string, object>()
			{
				{"item_id", item_id}
			};
		}

		public override Dictionary<string, object> ToDict()
		{
			dict["item_id"] = item_id;
			return dict;
		}

		public override string ToString ()
		{
			return " item_id: " + item_id;
		}
	}
}

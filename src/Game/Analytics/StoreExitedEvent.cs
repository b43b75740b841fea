/*
 * Records a store visit as an analytics event; time, coins and gems pass through AnalyticsUtils
 * range helpers, so the dictionary holds each helper's result rather than the raw count, while
 * purchase_count is sent unchanged.
 */
using System.Collections.Generic;

namespace Game.Analytics
{
	public class StoreExitedEvent : AnalyticsEvent {
		public int time_spent;
		public int purchase_count;
		public int coins_spent;
		public int gems_spent;

		public StoreExitedEvent() : base()
		{
			// The keys are created here with values computed from default fields; ToDict must run
			// after the fields are set to recompute them.
			dict = new Dictionary<string, object>()
			{
				{"time_spent", AnalyticsUtils.GetSecondsRangeNarrow(time_spent)},
				{"purchase_count", purchase_count},
				{"coins_spent", AnalyticsUtils.GetCoinRangeNarrow(coins_spent)},
				{"gems_spent", AnalyticsUtils.GetGemRangeNarrow(gems_spent)}
			};
		}

		public override Dictionary<string, object> ToDict()
		{
			dict["time_spent"] = AnalyticsUtils.GetSecondsRangeNarrow(time_spent);
			dict["purchase_count"] = purchase_count;
			dict["coins_spent"] = AnalyticsUtils.GetCoinRangeNarrow(coins_spent);
			dict["gems_spent"] = AnalyticsUtils.GetGemRangeNarrow(gems_spent);
			return dict;
		}

		public override string ToString ()
		{
			// Shows the same helper results the dictionary gets, so the log matches what is sent.
			return "time_spent (ranged): " + AnalyticsUtils.GetSecondsRangeNarrow(time_spent) + " purchase_count: " + purchase_count + " coins_spent(ranged): " + AnalyticsUtils.GetCoinRangeNarrow(coins_spent) + " gems_spent(ranged):" + AnalyticsUtils.GetGemRangeNarrow(gems_spent);
		}
	}
}

/*
 * Reports a purchase of extra moves for a level. The level id and the move count are sent exactly,
 * with no banding.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Analytics
{
    public class ExtraMovesPurchasedEvent : AnalyticsEvent
    {
        public ExtraMovesPurchasedEvent()
        {
            // These entries hold the default 0 values until ToDict rewrites them from the fields.
            dict = new Dictionary<string, object>()
            {
                { "level_id", level_id },
                { "extra_moves_amount", extra_moves_amount  }
            };

        }


        public int level_id;
        public int extra_moves_amount;


        public override Dictionary<string, object> ToDict()
        {
            dict["level_id"] = level_id;
            dict["extra_moves_amount"] = extra_moves_amount;
            return dict;
        }


        public override string ToString()
        {
            // The text joins both values for logging only and plays no part in the sent
            // dictionary.
            return "level_id: " + level_id + "extra_moves_amount: " + extra_moves_amount;
        }
    }
}

/*
 * Records the settings screen's final state as an analytics event: callers fill in the public
 * fields, and ToDict copies them into the inherited dict under matching key names.
 */
using System.Collections.Generic;

namespace Game.Analytics
{
	public class SettingsExitedEvent : AnalyticsEvent {
		public int music_volume;
		public int sfx_volume;
		public bool credits_triggered;
		public bool legal_triggered;
		public bool push_notification_on;
		public bool tilt_on;
		public bool match_preview_on;

		public SettingsExitedEvent() : base()
		{
			// The dictionary is filled here only to create every key; fields hold their defaults
			// (0 and false) at this point, so values set after construction reach the dictionary
			// only when ToDict rewrites them.
			dict = new Dictionary<string, object>()
			{
				{"music_volume", music_volume},
				{"sfx_volume", sfx_volume},
				{"credits_triggered", credits_triggered}, 
				{"legal_triggered", legal_triggered}, 
				{"push_notification_on", push_notification_on},
				{"tilt_on", tilt_on},
				{"match_preview_on", match_preview_on},
			};
		}

		public override Dictionary<string, object> ToDict()
		{
			dict["music_volume"] = music_volume;
			dict["sfx_volume"] = sfx_volume;
			dict["credits_triggered"] = credits_triggered;
			dict["legal_triggered"] = legal_triggered;
			dict["push_notification_on"] = push_notification_on;
			dict["tilt_on"] = tilt_on;
			dict["match_preview_on"] = match_preview_on;
			return dict;
		}

		public override string ToString ()
		{
			// Produces a readable line of the raw field values in the same order as the dictionary
			// keys.
			return "music_volume: " + music_volume + " sfx_volume: " + sfx_volume + " credits_triggered: " + credits_triggered + " legal_triggered: " + legal_triggered + " push_notification_on: " + push_notification_on + " tilt_on: " + tilt_on + " match_preview_on: " + match_preview_on;
		}
	}
}

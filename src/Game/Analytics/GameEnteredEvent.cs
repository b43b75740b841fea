/*
 * Reports the connection type along with the game and system language strings. The values are sent
 * exactly as the caller sets them.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Game.Analytics
{
	public class GameEnteredEvent : AnalyticsEvent 
	{
		public GameEnteredEvent()
		{
			// The entries start as null strings here. ToDict replaces all three keys with the
			// current field values.
			dict = new Dictionary<string, object>() 
			{
				{ "connection_type", connection_type },
				{ "game_language", game_language  },
				{ "system_language", system_language  },
			};
		}
		
		public string connection_type;
		public string game_language;
		public string system_language;

		/// <summary>
		/// Each call overwrites the existing keys rather than adding new ones, so repeated calls
		/// keep the key count at three.
		/// </summary>
		public override Dictionary<string,object> ToDict()
		{
			dict["connection_type"] = connection_type;
			dict["game_language"] = game_language;
			dict["system_language"] = system_language;
			
			return dict;
		}
		

		public override string ToString()
		{
			return "connection_type: " + connection_type + " game_language : " + game_language + " system_language: " + system_language;
		}
	}

}

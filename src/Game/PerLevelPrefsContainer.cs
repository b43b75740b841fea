/*
 * Bundles a level's global prefs and section prefs and converts them to and from a MiniJSON object
 * with the keys globalPerLevelPrefs and sectionPrefContainer.
 */
using Facebook.MiniJSON;
using System.Collections.Generic;

namespace Game 
{
	public class PerLevelPrefsContainer
	{
		public GlobalPerLevelPrefs globalPerLevelPrefs;
		public SectionPrefContainer sectionPrefContainer;

		/*
		 * Serialize & Deserialize
		*/

		public static PerLevelPrefsContainer Deserialize(string jsonString)
		{
			// Both keys must be present, since the dictionary indexer throws KeyNotFoundException
			// on a missing key.
			Dictionary<string, object> dict = Json.Deserialize(jsonString) as Dictionary<string, object>;

			return new PerLevelPrefsContainer() 
			{
				globalPerLevelPrefs = App.SerializablePrefs.FromDict<GlobalPerLevelPrefs>(dict["globalPerLevelPrefs"] as Dictionary<string, object>),
				sectionPrefContainer = SectionPrefContainer.FromDict(dict["sectionPrefContainer"] as Dictionary<string, object>)
			};
		}

		public string Serialize()
		{
			return Json.Serialize(new Dictionary<string, object>()
			{
				{ "globalPerLevelPrefs", globalPerLevelPrefs.ConvertToDict() },
				{ "sectionPrefContainer", sectionPrefContainer.ToDict() }
			});
		}
	}
}

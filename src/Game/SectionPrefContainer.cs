/*
 * Stores SectionPrefs keyed by integer section index and converts the whole map to and from JSON
 * through MiniJSON, writing each key as a decimal string because JSON object keys are strings. The
 * static GetGoalAmounts sums the fixed goal targets of a set of section prefs into the list that a
 * goal of a given type needs.
 */
using System.Collections.Generic;
using Facebook.MiniJSON;
using Game.Goals;

namespace Game {
	public class SectionPrefContainer {
		public Dictionary<int,SectionPrefs> sectionPrefs = new Dictionary<int, SectionPrefs>();
		
		public SectionPrefContainer() {
		}
		
		public static SectionPrefContainer Deserialize(string jsonString) {	
			// as gives null when the JSON is not an object, and the foreach in FromDict then
			// throws.
			Dictionary<string,object> dict = Json.Deserialize(jsonString) as Dictionary<string,object>; 
			return FromDict(dict);
		}
		
		public static SectionPrefContainer FromDict(Dictionary<string,object> dict) {	
			SectionPrefContainer container = new SectionPrefContainer ();
			foreach (var kvp in dict) {
				// int.Parse throws on a non-numeric key, and Add throws when two keys parse to the
				// same number, such as "1" and "01".
				container.sectionPrefs.Add (int.Parse(kvp.Key), App.SerializablePrefs.FromDict<SectionPrefs> (kvp.Value as Dictionary<string,object>));
			}
			return container;
		}
		
		public string Serialize() {
			return Json.Serialize (ToDict());
		}

		public Dictionary<string,object> ToDict() {
			Dictionary<string,object> dict = new Dictionary<string, object> ();
			foreach (var kvp in sectionPrefs) {
				// ConvertToDict comes from the SerializablePrefs base, the inverse of the
				// FromDict<SectionPrefs> call used when reading.
				dict.Add (kvp.Key.ToString(), kvp.Value.ConvertToDict());
			}
			return dict;
		}

		public static List<int> GetGoalAmounts(GoalType goalType, IEnumerable<SectionPrefs> levelSectionPrefs) {
			
			List<int> goalAmounts = new List<int> ();

			// ClearTiles returns seven totals, one per tile type; every other type returns a
			// one-element list.
			if(goalType == GoalType.ClearTiles) {
				//this is the special case where we have a multitude of tile types in one goal 

				List<int> tileGoalAmounts = new List<int> {0, 0, 0, 0, 0, 0, 0};


				foreach (var sectionPref in levelSectionPrefs) {
				    // Sections without the flag add nothing even if their counts are non-zero;
				    // e.g. two flagged sections with clearFixedNumber0 of 5 and 3 give 8 at index
				    // 0.
				    if (sectionPref.clearFixedNumberOfTiles)
				    {
				        tileGoalAmounts[0] += sectionPref.clearFixedNumber0;
				        tileGoalAmounts[1] += sectionPref.clearFixedNumber1;
				        tileGoalAmounts[2] += sectionPref.clearFixedNumber2;
				        tileGoalAmounts[3] += sectionPref.clearFixedNumber3;
				        tileGoalAmounts[4] += sectionPref.clearFixedNumber4;
				        tileGoalAmounts[5] += sectionPref.clearFixedNumber5;
				        tileGoalAmounts[6] += sectionPref.clearFixedNumber6;
				    }
				}

				goalAmounts = tileGoalAmounts;
			}
			else 
			{
				int numFixedGoalAmounts = 0;
				int currentFixedGoalAmount = 0;

				foreach (var sectionPref in levelSectionPrefs) {
					// A goal type not listed here leaves numFixedGoalAmounts at 0 and so yields
					// -1.
					switch(goalType) {
						case GoalType.ScorePoints:
							if(sectionPref.scoreFixedNumberOfPoints) {
								currentFixedGoalAmount += sectionPref.scoreFixedNumberOfPointsAmount;
								numFixedGoalAmounts ++;
							}
							break;
						
						case GoalType.ClearHiders:
							if(sectionPref.clearFixedNumberOfHiders) {
								currentFixedGoalAmount += sectionPref.clearFixedHiderAmount;
								numFixedGoalAmounts ++;
							}
							break;
						
						case GoalType.BreakCages:
							if(sectionPref.breakFixedNumberOfCages) {
								currentFixedGoalAmount += sectionPref.breakFixedCageAmount;
								numFixedGoalAmounts ++;
							}
							break;
						
						case GoalType.FindTreasure:
							if(sectionPref.findTreasure) {
								currentFixedGoalAmount += sectionPref.definiteTreasureTileCount;
								numFixedGoalAmounts ++;
							}
							break;
						
						case GoalType.ClearMold:
							if(sectionPref.clearFixedNumberOfMold) {
								// Mold adds one per flagged section instead of a stored amount.
								currentFixedGoalAmount ++;
								numFixedGoalAmounts ++;
							}
							break;
						
						case GoalType.BringDownFallingTiles:
							if(sectionPref.bringDownFixedNumberOfFT) {
								currentFixedGoalAmount += sectionPref.bringDownFixedFTAmount;
								numFixedGoalAmounts ++;
							}
							break;
					}
				}

				//when no section specifies an amount, the whole amount is unspecified (unlimited)
				//note, currentFixedGoalAmount might be > 0 if some sections did specify a value, just not all...
				if(numFixedGoalAmounts == 0) {
					currentFixedGoalAmount = -1;
				}
				
				// E.g. ScorePoints with sections flagged at 500 and 800 plus one unflagged section
				// gives [1300].
				goalAmounts.Add(currentFixedGoalAmount);
			}

			return goalAmounts;
		}
	}
}

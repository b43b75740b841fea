/*
 * A serializable copy of the section goal settings: a flag with seven per-tile-type target counts,
 * a flag with a point target, a flag with a hider count, and a mold flag. The constructor copies
 * these fields out of a SectionPrefs and ToSectionPrefs copies them back into a new one, so any
 * other SectionPrefs field comes back with whatever a newly constructed SectionPrefs holds.
 */
using UnityEngine;


namespace Game {
	public class SectionMetaPrefs : App.SerializablePrefs {
		
		public bool clearFixedNumberOfTiles = false;
		public int clearFixedNumber0 = 0;
		public int clearFixedNumber1 = 0;
		public int clearFixedNumber2 = 0;
		public int clearFixedNumber3 = 0;
		public int clearFixedNumber4 = 0;
		public int clearFixedNumber5 = 0;
		public int clearFixedNumber6 = 0;
		
		public bool scoreFixedNumberOfPoints = false;
		public int scoreFixedNumberOfPointsAmount = 0;
		
		public bool clearFixedNumberOfHiders = false;
		public int clearFixedHiderAmount = 0;
		
		/// <summary>
		/// The mold goal has only a flag here, with no amount; GetGoalAmounts counts one per
		/// flagged section.
		/// </summary>
		public bool clearFixedNumberOfMold = false;

		/// <summary>
		/// Leaves every field at its declared default, false or zero.
		/// </summary>
		public SectionMetaPrefs() {
		}

		/// <summary>
		/// Cage, treasure and falling-tile goal settings, which SectionPrefContainer.GetGoalAmounts
		/// reads from SectionPrefs, are not carried over.
		/// </summary>
		public SectionMetaPrefs(Game.SectionPrefs sectionPrefs) {
			this.clearFixedNumberOfTiles = sectionPrefs.clearFixedNumberOfTiles;
			this.clearFixedNumber0 = sectionPrefs.clearFixedNumber0;
			this.clearFixedNumber1 = sectionPrefs.clearFixedNumber1;
			this.clearFixedNumber2 = sectionPrefs.clearFixedNumber2;
			this.clearFixedNumber3 = sectionPrefs.clearFixedNumber3;
			this.clearFixedNumber4 = sectionPrefs.clearFixedNumber4;
			this.clearFixedNumber5 = sectionPrefs.clearFixedNumber5;
			this.clearFixedNumber6 = sectionPrefs.clearFixedNumber6;
			
			this.scoreFixedNumberOfPoints = sectionPrefs.scoreFixedNumberOfPoints;
			this.scoreFixedNumberOfPointsAmount = sectionPrefs.scoreFixedNumberOfPointsAmount;
			
			this.clearFixedNumberOfHiders = sectionPrefs.clearFixedNumberOfHiders;
			this.clearFixedHiderAmount = sectionPrefs.clearFixedHiderAmount;
			
			this.clearFixedNumberOfMold = sectionPrefs.clearFixedNumberOfMold;
		}

		public Game.SectionPrefs ToSectionPrefs()
		{
			var prefs = new SectionPrefs ();
			
			prefs.clearFixedNumberOfTiles = this.clearFixedNumberOfTiles;
			prefs.clearFixedNumber0 = this.clearFixedNumber0;
			prefs.clearFixedNumber1 = this.clearFixedNumber1;
			prefs.clearFixedNumber2 = this.clearFixedNumber2;
			prefs.clearFixedNumber3 = this.clearFixedNumber3;
			prefs.clearFixedNumber4 = this.clearFixedNumber4;
			prefs.clearFixedNumber5 = this.clearFixedNumber5;
			prefs.clearFixedNumber6 = this.clearFixedNumber6;
			
			prefs.scoreFixedNumberOfPoints = this.scoreFixedNumberOfPoints;
			prefs.scoreFixedNumberOfPointsAmount = this.scoreFixedNumberOfPointsAmount;
			
			prefs.clearFixedNumberOfHiders = this.clearFixedNumberOfHiders;
			prefs.clearFixedHiderAmount = this.clearFixedHiderAmount;
			
			prefs.clearFixedNumberOfMold = this.clearFixedNumberOfMold;

			return prefs;
		}
	}
}

/*
 * Stores the editable settings for one level: colour count, lane spawning, move and distance
 * limits, star thresholds, tutorial type and an optional secret mission. secretMissionGoal picks
 * the mission, and each region below holds the parameters for the SecretMissionGoal member whose
 * name it shares. The star thresholds and the goal are the values GlobalPerLevelMetaData copies
 * out.
 */
namespace Game
{
    public class GlobalPerLevelPrefs : App.SerializablePrefs
	{
		public int numColors = 3;

		public int laneSupplyLimit;
		public GamePrefs.LaneDistributionMode laneDistributionMode;
		public int laneCutoff = 3;
		/// <summary>
		/// Flag stored beside the override value below; the two are separate fields, so setting one
		/// does not set the other.
		/// </summary>
		public bool laneSpawnRandomBaseMoveCountOverriden;
		public int laneSpawnRandomBaseMoveCountOverride;
		/// <summary>
		/// Defaults to 2 while the override above defaults to 0.
		/// </summary>
		public int laneSpawnRandomBaseMoveCount = 2;

		public int maxDistanceTotal;
		public int maxMovesTotal;

		/// <summary>
		/// Default thresholds rise 1000, 2000, 3000 for one, two and three stars.
		/// </summary>
		public int star1score = 1000;
		public int star2score = 2000;
		public int star3score = 3000;

        public bool allowItemsInCages;
        public bool disableFullMatchItemSpawn;
		
		public Tutorial.TutorialType tutorialType;

		/// <summary>
		/// An unset field holds the enum's zero value, Disabled, so a level has no secret mission
		/// unless this is assigned.
		/// </summary>
		public SecretMissionGoal secretMissionGoal;

        #region ClearFixedNumberOfTiles

        /// <summary>
        /// Seven separate counts, numbered 0 to 6, rather than an array.
        /// </summary>
        public int secretmission_clearFixedNumber0;
		public int secretmission_clearFixedNumber1;
		public int secretmission_clearFixedNumber2;
		public int secretmission_clearFixedNumber3;
		public int secretmission_clearFixedNumber4;
		public int secretmission_clearFixedNumber5;
		public int secretmission_clearFixedNumber6;

		#endregion

		#region CompleteLevelWithFixedNumberOfMovesLeft

		public int secretmission_completeLvlWithNMovesLeft;
		/// <summary>
		/// Compare mode for how the moves left are checked against the count above; the three other
		/// goals with a count plus a Conditional field follow the same pairing.
		/// </summary>
		public GamePrefs.ValueCompareMode secretmission_completeLvlWithNMovesConditional;

		#endregion

		#region MakeFixedNumberOfFullTrainMatches

		public int secretmission_NFullTrainMatches;
		public GamePrefs.ValueCompareMode secretmission_NFullTrainMatchesConditional;

		#endregion

		#region MakeFixedNumberOfFullTrainMatchesInRow

		public int secretmission_NFullTrainMatchesInRow;

		#endregion

		#region UseFixedNumberOfModifiers

		public int secretmission_NModifierUses;
		public GamePrefs.ValueCompareMode secretmission_NModifierUsesConditional;
		/// <summary>
		/// Starts as FloodfillStar rather than the enum's first member.
		/// </summary>
		public Tiles.BgBlockType secretmission_NModifierUsesModifierType = Tiles.BgBlockType.FloodfillStar;

        #endregion

        #region CompleteLevelWithinNSeconds

        public int secretmission_completeLvlInNSeconds;

        #endregion

        #region ClearAllTilesOfType

        public Goals.ClearAllTilesOfTypeGoal.SupportedTileTypes secretmission_clearAllTilesOfType;

        #endregion

        #region ActivateFixedNumberOfCleanersInOneMove

        public int secretmission_activateNItemsInOneMove;

        #endregion

		#region CleanNTilesOnAveragePerMove

		public int secretmission_cleanAverageNTilesPerMove;

		#endregion

		#region CompleteLevelWithNCleanersLeft

		public int secretmission_completeLvlWithNCleanersLeft;
		public GamePrefs.ValueCompareMode secretmission_completeLvlWithNCleanersLeftConditional;
		public Goals.CompleteLvlWithNCleanersLeftGoal.SupportedCleanerTypes secretmission_completeLvlWithNCleanersLeftType;

		#endregion

		#region UseFixedNumberOfCleaners

		public int secretmission_NCleanerUses;
		public GamePrefs.ValueCompareMode secretmission_NCleanerUsesConditional;
		public Goals.UseNCleanersGoal.SupportedCleanerTypes secretmission_NCleanerUsesCleanerType;

		#endregion

		#region CleanOrAvoidSpecificColorTiles

		/// <summary>
		/// Index of a tile colour; numColors above defaults to 3.
		/// </summary>
		public int secretmission_cleanOrAvoidTileColorIdx;
		public Goals.CleanOrAvoidTileColorsGoal.GoalMode secretmission_cleanOrAvoidTileColorMode;

		#endregion

		public bool HasSecretMission
		{
			get 
			{
				return secretMissionGoal != SecretMissionGoal.Disabled;
			}
		}

		#region Enums

		/// <summary>
		/// Members take implicit values from 0 upward in declaration order, so Disabled is 0 and
		/// any reordering changes the number each goal maps to.
		/// </summary>
		public enum SecretMissionGoal
		{
			Disabled,
			DebugF12,
			ClearFixedNumberOfTiles,
			CompleteLevelWithNMovesLeft,
			MakeFixedNumberOfFullTrainMatches,
			MakeFixedNumberOfFullTrainMatchesInRow,
			UseFixedNumberOfModifiers,
			CompleteLevelWithinNSeconds,
			ClearAllTilesOfType,
			ActivateFixedNumberOfCleanersInOneMove,
			CleanNTilesOnAveragePerMove,
			CompleteLevelWithNCleanersLeft,
			UseFixedNumberOfCleaners,
			CleanOrAvoidSpecificColorTiles
		}
		#endregion
	}
}

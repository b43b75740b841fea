/*
 * Serializable settings object holding defaults for board, train, lane, item, mold, camera,
 * timing, lives and secret-mission options as public fields with initializers. After
 * deserialization, OnDeserializationComplete passes list-valued prefs by ref to consistency checks
 * in other controllers. Helpers parse the growth-threshold string, draw random color codes in the
 * range 0 to numColors − 1, and list allowed item and modifier types from the allow flags.
 * Per-level overrides are copied onto fields with matching names by reflection.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using App;
using Game.Tiles;
using Game.Goals;

namespace Game
{
	[Serializable]
	public class GamePrefs : App.SerializablePrefs
	{
		public string presetName = "Untitled Preset";
		public bool showInTestList = true;

		/// <summary>
		/// Color codes come from GenerateRandomTile as 0 to numColors − 1. The Except helpers only
		/// return if some code in that range is not excluded, so numColors must exceed the number
		/// of distinct excluded codes.
		/// </summary>
		public int numColors = 3;

        public enum GameType
        {
            TrainGame,
            LaneGame
        }
        public GameType gameType = GameType.LaneGame;

		public float gravityTimePerTile = 0.1f;
		public int levelX = 10, levelY = 10;
		public int defaultZoomViewableTiles = 8;
		public int minZoomViewableTiles = 20, maxZoomViewableTiles = 2;

		public float forceCameraFov = 20;

		public int extraTileBorder = 3;

		public int numTrainPieces = 3;
		public bool growTrainOnMatch = true;
		public int maxTrainSize = 25;
		public bool shrinkTrainOnNoMatch = true;
		public bool autoRegrowTrain = true;

		public enum MatchStyle
		{
			Match3,
			TrainOnlyMatch3,
			Floodfill,
			TrainOnlyFloodfill,
            TrainOnlySingle,
            NoMatching,
		}

        public enum AutoLoseCondition
        {
            None,
            OnePieceLeft,
            ZeroPiecesLeft,
        }

        public enum TrainGrowthMode
        {
            Simple,
            Thresholds,
            Gold,
            MatchWholeTrain,
        }

        /// <summary>
        /// Enum fields without an initializer take their first member: None here, Simple for
        /// trainGrowthMode below.
        /// </summary>
        public AutoLoseCondition autoLoseCondition;
        /// <summary>
        /// Integer fields without an initializer, such as trainLives, start at 0, and booleans
        /// without one start false.
        /// </summary>
        public int trainLives;

		public MatchStyle matchStyle = MatchStyle.TrainOnlySingle;
        public TrainGrowthMode trainGrowthMode;

		// when train tiles aren't being consumed into the train
		public enum RandomizationStyle
		{
			CompleteRandomness,
			AvoidMatches,
		}
		public RandomizationStyle randomizationStyle = RandomizationStyle.AvoidMatches;
        public bool useOldGravityRefill;
		
		public bool enableCameraSpring;
		public bool enableCameraMovement;
		public bool updateBeforeClear;
		public float trainModelSize = 3f;
		public bool enableTrainPreviewer;
        public int autoDeathMoves;

		public int floodFillMinimumMatch = 1;

        public bool useSprites;

        public int maxDistancePerMove;
        public int maxDistanceTotal;
        public int maxMovesTotal;

        public enum RespawnAction
        {
            BoardColorBeforeClear,
            BoardColorAfterClear,
            RandomColor,
            RandomDifferentColor,
            KeepSameColor,
            NoRespawn,
        }
        public RespawnAction respawnAction = RespawnAction.RandomDifferentColor;
		public enum TrainRespawnFrequency
		{
			AfterEachClear,
			AtEndOfMove,
		}
		public TrainRespawnFrequency trainRespawnFrequency = TrainRespawnFrequency.AtEndOfMove;

        /// <summary>
        /// Read only through GetGrowthThresholds, which needs every comma-separated piece to parse
        /// as an integer.
        /// </summary>
        public string growthThresholds = "3,6,9,15,24,39";
        public int goldPerGrowth = 5;
        public int coinsPerGold = 10;

		public bool clearAllTilesToWin;

        public enum ClearRadiusEquation
        {
            ConstantOne,
            SquareRoot,
            Log,
            NumberOfMatches,
        }
        /// <summary>
        /// No initializer, so this starts as ConstantOne.
        /// </summary>
        public ClearRadiusEquation clearRadiusEquation;

        public enum BoardRegenMode
        {
            None,
            Gravity,
            GravityButNoRegen,
        }
        public BoardRegenMode boardRegenMode = BoardRegenMode.Gravity;

        public int dustPuffsPerSquare = 10;
        public int dustParticlesPerSquare = 20;

        public bool headAndTailBlocks;
        public bool killAllUnmatched;
        public bool saveIfStoppedOnSameColor;

        public enum FogClearMode
        {
            ProximityAndMatches,
            OnMatchesOnly,
        }

        public bool clearFixedNumberOfTiles;

		public int clearFixedNumber0;
		public int clearFixedNumber1;
		public int clearFixedNumber2;
		public int clearFixedNumber3;
		public int clearFixedNumber4;
		public int clearFixedNumber5;
		public int clearFixedNumber6;


        public enum ClearRadiusCalculationMode
        {
            PerMatch,
            AllMatches,
        }
        public GamePrefs.ClearRadiusCalculationMode clearRadiusCalculationMode = GamePrefs.ClearRadiusCalculationMode.AllMatches;
        public float matchAllPowerMultiplier = 0.3f;

        public float instaClearPercent = 0.2f;

        public bool litterOnLoadedLevels;
        public bool allowRockBlock;
		public bool allowWoodBlock;

        public enum TrainSpawnMode
        {
            RandomColor,
            RandomDifferentColor,
            FixedSequence
        }
        public TrainSpawnMode trainSpawnMode = TrainSpawnMode.RandomDifferentColor;

        public bool allowStarBlock = true;
        public bool allowBombBlock = true;
		public bool allowHBombBlock = true;
		public bool allowVBombBlock = true;

        public enum ItemTypeSpawningMode
        {
            TrainMatchShapeBased,
            RandomItemTypes,
        }
        /// <summary>
        /// Starts as TrainMatchShapeBased, the first member.
        /// </summary>
        public ItemTypeSpawningMode itemTypeSpawningMode;

        public enum ItemSpawningMode
        {
            AtMatchSite,
            AtMatchLeaderPos,
            RandomDrops,
            RandomDropsAroundLeaderArea,
            RandomTrainPowerups,
            RandomDropsAndPowerups,
        }
        public ItemSpawningMode itemSpawningMode = ItemSpawningMode.RandomDrops;
        public enum ItemSpawningFrequency
        {
            OnWholeTrainMatch,
        }
        /// <summary>
        /// The enum has a single member, so this field can hold only OnWholeTrainMatch by name.
        /// </summary>
        public ItemSpawningFrequency itemSpawningFrequency = ItemSpawningFrequency.OnWholeTrainMatch;

        public int tileClearsPerItemSpawn = 10;
        public int randomDropAreaSize = 1;
        public bool randomDropInCircle;

        public enum MoldItemInteractionMode
        {
            ItemsBlockMoldSpread,
            MoldDestroysItems,
            MoldCapturesItems,
            Off,
        }
        public MoldItemInteractionMode moldItemInteractionMode = MoldItemInteractionMode.ItemsBlockMoldSpread;
        public bool allowMoldSpreadToCages = true;
        public bool useMoldLaneStartSafeZones = true;
        public bool respawnMoldEveryTurn = true;
        public bool respawnMoldIfAllMoldCleared = true;
        public bool eachMoldZoneExpandsSeparately = true;
        public bool respawnMoldWith1HP = true;

        public bool autoLinkDoors = false;

        public enum PostMoveRandomization
        {
            Disabled,
            RandomColor,
            RandomDifferentColor,
            Shuffle
        }
        /// <summary>
        /// Starts as Disabled, the first member.
        /// </summary>
        public PostMoveRandomization postMoveRandomization;

        // LANE GAME 
        // --------------------------------
		public int numConnectedAreas = 1;
		public bool includeLevelExit = true;
		public int fixedAreaX = 10, fixedAreaY = 10;
		
		public enum AreaShape
		{
			RandomSquares, 
			RandomRectangles, 
			Fixed,
		}
		public AreaShape areaShape = AreaShape.Fixed;
		
		// new area generator member variables
		public int minPathSegmentSize = 1, maxPathSegmentSize = 10;

        public bool showDoorSprites = false;
        
        public int laneSupplyLimit;
        public enum LaneDistributionMode
        {
            GlobalQueue,
            GlobalAlwaysFull,
            DivideEvenly
        }
        public LaneDistributionMode laneDistributionMode;

        public int laneCutoff = 3;
        public bool laneCutoffSizeChange = true;
        public bool laneCutoffShrinksToOne = true;

        public bool laneSpawnRandomBaseMoveCountOverriden;
        public int laneSpawnRandomBaseMoveCountOverride;
        public int laneSpawnRandomBaseMoveCount = 2;
    
        public bool pullOutHandle;

        public bool showPullPathDebug;


        public int bombRadius = 1;
        public enum ExplosionShape
        {
            Square,
            Circle,
        }
        /// <summary>
        /// Starts as Square, the first member.
        /// </summary>
        public ExplosionShape bombRadiusShape;

        public bool allowItemsInCages;
        public bool disableFullMatchItemSpawn;


        public int awardPointsForLeftoverMove = 1000;

		public int star1score = 1000;
		public int star2score = 2000;
		public int star3score = 3000;


        /// <summary>
        /// Created empty by the constructor and checked after deserialization by
        /// BoosterController.CheckBoosterLimitInconsistencies.
        /// </summary>
        public List<int> globalBoosterSlotLimits;

        /// <summary>
        /// Created empty by the constructor; OnDeserializationComplete does not check it.
        /// </summary>
        public List<int> hardGatesThresholds;

        public bool debugMatchInfos;


        public float propagationDelay = 0.1f;
        public float propagationBombDelay = 0.3f;
        public float propagationGapDelay = 0.35f;
		public float propagationSuperCleanerDelay = 0.7f;
		public float postClearAnimsDelay = 0.7f;
        public float leftoverMoveItemSpawnDelay = 0.3f;

        public float gameEndDelayBetweenExplosions;        
        public float gameEndItemExplosionSpreadDelay = 0.01f;        
		public float gameEndExplosionsEndDelay = 1.5f;        

        public bool bombSpawnBasedOnProbability;
        public bool bombSpawnIsPeriodic;

        public float bombSpawnProbability = 0.33f;
        public float bombSpawnEveryNSpawn = 5;

        public bool tiltOn = true;
        public float tiltSensitivity = 0.7f;
        public float tiltHorizonalAngle = 15;
        public float tiltVerticalAngle = 20;

        public float cameraStartZoomSpeed = 15;
        public float cameraPinchZoomSensitivity = 0.7f;
        public float cameraMaxZoomIn = 0.5f;
        public float cameraMaxZoomOut = 1.5f;
        public float timeBetweenZoomDoubleTapCancel = 0.7f;

        public float cameraShakeTimeMultiplier = 0.1f;
        public float cameraShakeIntensityMultiplier = 0.25f;
        public float cameraShakeIntensityParallelExplosionMultiplier = 0.1f;
        public float cameraShakeMaxTime = 2.5f;
        public float cameraShakeMaxIntensity = 3.0f;

        /// <summary>
        /// Left null by the constructor; after deserialization both drop-rate lists go by ref to
        /// CheckTileDropRatePrefInconsistencies.
        /// </summary>
        public List<List<float>> tileDropBasePercentages;
        public List<List<float>> tileDropOverridePercentages;
        public List<float> weakTileColorThresholds;

        public float infoBubbleTapDelay = 0.35f;
		
		// ENERGY & TUTORIAL
		// --------------------------------			

		public Tutorial.TutorialType tutorialType;
        public bool ignorePlayerProgressForTuto;

		public int maxDefaultLives = 9;
		public int maxUpgradableLives = 12;
		public int costInLivesToEnterLevel = 3;
		public int lifeRechargeTimeInSeconds = 300; //5 minutes
		public int energyFor1Star = 1;
		public int energyFor2Stars = 2;
		public int energyFor3Stars = 4;
		public int goldenHeartFillSteps = 9;
		public int infiniteLivesDuration = 600;
        public bool energyRechargeViaVM;

		// SECRET MISSIONS
		public GlobalPerLevelPrefs.SecretMissionGoal secretMissionGoal;
		
		//clear any tiles X times
		public int secretmission_clearFixedNumber0;
		public int secretmission_clearFixedNumber1;
		public int secretmission_clearFixedNumber2;
		public int secretmission_clearFixedNumber3;
		public int secretmission_clearFixedNumber4;
		public int secretmission_clearFixedNumber5;
		public int secretmission_clearFixedNumber6;
		
		/// <summary>
		/// Fields of this type without an initializer, such as the conditional fields below, start
		/// as Equal.
		/// </summary>
		public enum ValueCompareMode {
			Equal,
			LessOrEqual,
			MoreOrEqual
		}
		
		//complete lvl with N moves left
		public int secretmission_completeLvlWithNMovesLeft;
		public ValueCompareMode secretmission_completeLvlWithNMovesConditional;
		
		//complete lvl with N full train matches
		public int secretmission_NFullTrainMatches;
		public ValueCompareMode secretmission_NFullTrainMatchesConditional;
		public int secretmission_NFullTrainMatchesInRow;
		
		//complete lvl with N modifier uses
		public int secretmission_NModifierUses;
		public ValueCompareMode secretmission_NModifierUsesConditional;
		/// <summary>
		/// Defaults to FloodfillStar, the same type GetAllowedModifierIDs returns when
		/// allowStarBlock is on.
		/// </summary>
		public Tiles.BgBlockType secretmission_NModifierUsesModifierType = Tiles.BgBlockType.FloodfillStar;
		
		//complete lvl within N seconds
		public int secretmission_completeLvlInNSeconds;
		
		//clear all tiles of specific colour or type
		public ClearAllTilesOfTypeGoal.SupportedTileTypes secretmission_clearAllTilesOfType;
		
		//activate N items in one move
		public int secretmission_activateNItemsInOneMove;
		
		//clean average N tiles per move
		public int secretmission_cleanAverageNTilesPerMove;
		
		//complete level with N CLs left
		public int secretmission_completeLvlWithNCleanersLeft;
		public ValueCompareMode secretmission_completeLvlWithNCleanersLeftConditional;
		public CompleteLvlWithNCleanersLeftGoal.SupportedCleanerTypes secretmission_completeLvlWithNCleanersLeftType;
		
		//complete level using (one of selected types of) CLs N times
		public int secretmission_NCleanerUses;
		public ValueCompareMode secretmission_NCleanerUsesConditional;
		public UseNCleanersGoal.SupportedCleanerTypes secretmission_NCleanerUsesCleanerType;
		
		//clean or avoid tile color X; mode (avoid or clean)
		public int secretmission_cleanOrAvoidTileColorIdx;
		public CleanOrAvoidTileColorsGoal.GoalMode secretmission_cleanOrAvoidTileColorMode;

		// Localization
		public string forceLanguage = string.Empty;

		public GamePrefs()
		{
			// Copying the defaults into a new list means later changes to this list leave
			// DefaultWeakColorThresholds as it was.
			weakTileColorThresholds = new List<float>();
			weakTileColorThresholds.AddRange( GeneratorController.DefaultWeakColorThresholds );

		    globalBoosterSlotLimits = new List<int>();
		    hardGatesThresholds = new List<int>();
		}


        /// <summary>
        /// Runs the base handling first, then the checks. They take the lists by ref so they can
        /// replace them, including any left null by the serialized data.
        /// </summary>
        protected override void OnDeserializationComplete()
        {
            base.OnDeserializationComplete();

            GeneratorController.CheckWeakTileThresholdPrefInconsistencies( ref weakTileColorThresholds );
            GeneratorController.CheckTileDropRatePrefInconsistencies( ref tileDropBasePercentages, ref tileDropOverridePercentages );
            Game.Boosters.BoosterController.CheckBoosterLimitInconsistencies( ref globalBoosterSlotLimits );
        }


        /// <summary>
        /// Parses the string again on every call. With the default "3,6,9,15,24,39" it returns [3,
        /// 6, 9, 15, 24, 39]. Trim allows spaces around commas, but an empty string, a trailing
        /// comma or a non-number makes int.Parse throw.
        /// </summary>
        public List<int> GetGrowthThresholds()
        {
            var thresholds = new List<int>();
            
            foreach( var substring in growthThresholds.Split( new[] { ',' } ) )
            {  
                thresholds.Add( int.Parse( substring.Trim() ) );
            }
            
            return thresholds;
        }


		public int GenerateRandomTile()
		{
			// The integer Range excludes its upper bound, so with numColors 3 the result is 0, 1
			// or 2.
			int newCode = UnityEngine.Random.Range( 0, numColors );

			return newCode;
		}


		/// <summary>
		/// Draws again until the code differs from parTile. With numColors 3 and parTile 1, it
		/// returns 0 or 2 with equal chance.
		/// </summary>
		public int GenerateRandomTileExcept( int parTile )
		{
			int newCode;
			do
			{
				newCode = GenerateRandomTile();
			}
			while( newCode == parTile );

			return newCode;
		}


		/// <summary>
		/// Same retry loop with two exclusions. With numColors 3 and exclusions 0 and 2, it always
		/// ends at 1.
		/// </summary>
		public int GenerateRandomTileExcept( int parTile, int parTile2 )
		{
			int newCode;
			do
			{
				newCode = GenerateRandomTile();
			}
			while( newCode == parTile || newCode == parTile2 );

			return newCode;
		}


        /// <summary>
        /// Adds types in the fixed order bomb, horizontal, vertical; returns an empty list when all
        /// three flags are off.
        /// </summary>
        public List<BgBlockType> GetAllowedItemIDs()
        {
            var ids = new List<BgBlockType>();
            
            if( allowBombBlock )
                ids.Add( BgBlockType.ItemBomb );
            
            if( allowHBombBlock )
                ids.Add( BgBlockType.ItemHBomb );
            
            if( allowVBombBlock )
                ids.Add( BgBlockType.ItemVBomb );

            return ids;
        }



        /// <summary>
        /// Holds FloodfillStar or nothing, depending on allowStarBlock.
        /// </summary>
        public List<BgBlockType> GetAllowedModifierIDs()
        {
            var ids = new List<BgBlockType>();

            if (allowStarBlock)
                ids.Add(BgBlockType.FloodfillStar);

            return ids;
        }


        /// <summary>
        /// For each public field of levelPrefs' runtime type, looks up a public field of the same
        /// name here and copies the value over the current one. Names with no match are skipped. A
        /// match with an incompatible type makes SetValue throw an ArgumentException.
        /// </summary>
        public void ApplyPerLevelPrefs(GlobalPerLevelPrefs levelPrefs)
        {
            foreach( FieldInfo prefField in levelPrefs.GetType().GetFields() )
            {
                FieldInfo globalField = GetType().GetField( prefField.Name );
                
                if( globalField != null )
                {
                    globalField.SetValue( this, prefField.GetValue( levelPrefs ) );
                }
            }
        }


	}
}

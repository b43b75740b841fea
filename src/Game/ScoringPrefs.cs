/*
 * Holds the point values and multipliers for scoring as public fields with default values: scores
 * for clearing pieces and tiles, numbered per-variant scores for blockers, hiders, barriers, cages
 * and mold, treasure reveal values, and endgame bonuses. Multipliers are floats and point values
 * are ints.
 */
namespace Game
{
	public class ScoringPrefs : App.SerializablePrefs
	{
		//*** SCORE FROM CLEARING TILES

		public int trainPieceMatchScore = 100;
		public int floodfillTileClearScore = 20;
		public int indirectMatchScore = 10;
		public float wholeTrainMatchMultiplier = 2;
		public int dustScore = 30;
		public int dirtScore = 40;
		
		public int blocker1Score = 100;
		public int blocker2Score = 50;
		public int blocker3Score = 50;
		public int blocker4Score = 50;
		public int blocker5Score = 50;
		
		public int hider1Score = 30;
		public int hider2Score = 15;
		public int hider3Score = 15;
		public int hider4Score = 15;
		public int hider5Score = 15;
		
		public int lightBarrier1Score = 10;
		public int lightBarrier2Score = 10;
		public int lightBarrier3Score = 10;
		public int lightBarrier4Score = 10;
		public int lightBarrier5Score = 10;
		
		public int heavyBarrier1Score = 10;
		public int heavyBarrier2Score = 10;
		public int heavyBarrier3Score = 10;
		public int heavyBarrier4Score = 10;
		public int heavyBarrier5Score = 10;
		
		public int cage1Score = 45;
		public int cage2Score = 20;
		public int cage3Score = 20;
		
		public int mold1Score = 80;
		public int mold2Score = 40;
		public int mold3Score = 40;
		
		public int treasureTileRevealScore = 10;
		public float wholeTreasureRevealMultiplier = 1.5f;
		
		public int endgameMoveBonus = 3000;
		public int endgameDudeBonus = 100;
		public float chainReactionMultiplier = 1.5f;
	} 
}

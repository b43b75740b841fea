/*
 * Lists effect object keys with implicit values, so each member's integer is its position counting
 * from 0. Inserting a member mid-list renumbers every member after it.
 */
namespace Game
{
	[System.Serializable]
	public enum FXObjectKey
	{
		StartIndicator,
		CleanExplosion,
		BombExplosion,
		SlimeClean,
		BillyJean,
		PowerUpParent,
		PowerUpChild,
		BigStarExplosion,
		PreBigStarExplosion,
		FlyingDebris,
		BlockerBreak,
		BarrierBreak,
		BlockerCrack,
		BarrierCrack,
		LevelEndCleanTileSparkle,
		MoldBreak,
		BlockerShadowCaster,
		BarrierShadowCaster,
		BarrierVerticalShadowCaster,
		WordFx1,
		WordFx2,
		WordFx3,
		WordFx4,
		WordFx5,
		WordFx6,
		FlyingGrimeDrops,
		TrainMatchPreviewGlow,
		SuperCleanerExplosion,
	}
}

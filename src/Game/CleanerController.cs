/*
 * Tracks item matches (bombs and line bombs) from registration through activation to completion
 * and sizes camera shake by how many run at once. Activation moves a match from registered to
 * active, plays its sound, starts a shake whose time grows with the cleared tile count and reports
 * the item to level stats. Each spread step then raises the match's count until it equals its tile
 * count, which ends it. cleanerSpread holds that count and also keeps a match from being activated
 * twice.
 */
using System.Collections.Generic;
using Game.Tiles;

namespace Game
{
    public class CleanerController
    {
		private List<MatchInfo> matchedCleaners;
		private List<MatchInfo> activeCleaners;
		private Dictionary<MatchInfo, int> cleanerSpread;

        private SectionController sectionController;

		public CleanerController(SectionController sectionController)
		{
            this.sectionController = sectionController;
			matchedCleaners = new List<MatchInfo>();
			activeCleaners = new List<MatchInfo>();
			cleanerSpread = new Dictionary<MatchInfo, int>();
		}

		public void RegisterCleanerMatch(MatchInfo cleanerMatch)
		{
			matchedCleaners.Add(cleanerMatch);
		}

		/// <summary>
		/// Activation starts the count at 1, so it counts as the first spread step.
		/// </summary>
		public void OnCleanerActivation(BgBlockType itemType, MatchInfo cleanerMatch)
		{
			if (cleanerSpread.ContainsKey(cleanerMatch))
			{
				return;
			}

			matchedCleaners.Remove(cleanerMatch);
			activeCleaners.Add(cleanerMatch);

            // start camera shake
            int itemOverlayIndex = sectionController.currentSection.backgroundLayer.GetOverlayIndexForLayerType(OverlayTileLayerType.Item);
            OverlayTileLayer itemLayer = sectionController.currentSection.backgroundLayer.overlays[itemOverlayIndex];

            switch (itemType)
            {
                case BgBlockType.ItemBomb:
                    //sfx
                    App.StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Item_Bomb_Explosion", false);
                    break;
                case BgBlockType.ItemHBomb:
                    //sfx
                    App.StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Item_Line_Explosion", false);
                    break;
                case BgBlockType.ItemVBomb:
                    //sfx
                    App.StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Item_Line_Explosion", false);
                    break;
            }

            float cameraShakeTimeMultiplier = sectionController.matchLogic.gamePrefs.cameraShakeTimeMultiplier;
            // E.g. a multiplier of 0.1 and 12 tiles give 1.2 seconds, capped at
            // cameraShakeMaxTime.
            float shakeTime = UnityEngine.Mathf.Min(cameraShakeTimeMultiplier * cleanerMatch.clearEffectIndices.tileIndices.Count, sectionController.matchLogic.gamePrefs.cameraShakeMaxTime);
            sectionController.matchLogic.cameraController.ShakeFor(shakeTime);
            UpdateCameraShakeIntensity();

            sectionController.matchLogic.levelStatsController.OnActivateItem(itemType);

			cleanerSpread.Add(cleanerMatch, 1);
		}

		public void OnCleanerSpread(MatchInfo cleanerMatch)
		{
			if (!cleanerSpread.ContainsKey(cleanerMatch))
			{
				// A spread arriving before activation starts the count at 0, and a later
				// activation is then skipped.
				cleanerSpread.Add(cleanerMatch, 0);
			}
			cleanerSpread[cleanerMatch]++;

			// E.g. 5 tiles: activation sets 1, four spreads reach 5 and the cleaner finishes.
			if (cleanerMatch.clearEffectIndices != null && cleanerSpread[cleanerMatch] == cleanerMatch.clearEffectIndices.tileIndices.Count)
			{
				CleanerFinished(cleanerMatch);
			}
		}

		private void CleanerFinished(MatchInfo cleanerMatch)
		{
			activeCleaners.Remove(cleanerMatch);
			cleanerSpread.Remove(cleanerMatch);

            UpdateCameraShakeIntensity();
		}

        private void UpdateCameraShakeIntensity()
        {
            int numberOfActiveCleaners = activeCleaners.Count;
            // With nothing active the last intensity is kept.
            if (numberOfActiveCleaners == 0)
            {
                return;
            }

            GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
            float intensityAdjustment = gamePrefs.cameraShakeIntensityMultiplier;
            float parallelExplosionAdjustment = gamePrefs.cameraShakeIntensityParallelExplosionMultiplier;


            // E.g. base 1, parallel 0.5 and 3 active cleaners give 1 + 2 * 1.5 = 4, then capped at
            // cameraShakeMaxIntensity.
            float parallelExplosionsAdjustment = (numberOfActiveCleaners - 1) * (intensityAdjustment + parallelExplosionAdjustment);
            float intensity = intensityAdjustment + parallelExplosionsAdjustment;
            intensity = UnityEngine.Mathf.Min(intensity, gamePrefs.cameraShakeMaxIntensity);

            sectionController.matchLogic.cameraController.SetShakeIntensity(intensity);
        }
	}
}

/*
 * Implements a background block that takes several match hits to clear, with its hit points
 * derived from its ID. The constructor attaches a durability component and routes every HP loss to
 * OnHPDecreased, which refreshes the sprite, spawns effects, reports progress on the clear-hiders
 * goal and adds score. OnEvaluateBlockClear records the match and tile that the debris callback in
 * OnHPDecreased later uses; if no match has been recorded, that debris and promotion step is
 * skipped.
 */
using UnityEngine;
using System.Collections.Generic;
using Game.Tiles.Components;

namespace Game.Tiles {
	public class HiderBlock : BgBlock {
		/// <summary>
		/// Hider IDs share the numeric space of BgBlockType, so IDs 1000 to 1999 mark a hider.
		/// </summary>
		public static int HiderBlockIDBase = 1000;
		public static int HiderBlockIDMax = 1999;
    public int hiderBlockID;

		static int[] spriteIDs = new int[] { 24, 25, 26, 27, 28 };

		public HiderBlock(TileGrid tg, int i, int j, int hiderBlockID) : base(tg, BgBlockType.Hider) {
      this.hiderBlockID = hiderBlockID;
			tgX = i;
			tgY = j;

			durability = (DurabilityComponent)AddBlockComponent (BlockComponentType.Durability);
			durability.BlockID = hiderBlockID;
			// HP is the ID's offset from the base plus one, e.g. ID 1002 gives 3 hits.
			durability.SetHP ((hiderBlockID - HiderBlockIDBase) + 1);
			durability.OnDurabilityDecreasedCallback = OnHPDecreased;
			durability.SetDamageMode (DurabilityComponent.DamageMode.Clear);
		}

		public static bool IsHiderBlock(BgBlockType blockType) {
			return (blockType >= (BgBlockType) HiderBlockIDBase && blockType <= (BgBlockType) HiderBlockIDMax);
		}
			
		public static int GetSpriteIDForHiderID(int hiderID) {
			// Only the last decimal digit of the ID picks the sprite, wrapped over the five
			// entries, e.g. 1007 gives 7 % 5 = 2, which is sprite 26.
			return spriteIDs[hiderID % 10 % spriteIDs.Length];
		}

		public static Sprite FindHiderSprite(int hiderID) {
			return TileGridResources.specialBlockSpritesheet[GetSpriteIDForHiderID(hiderID)];
		}
			
		int tgX;
		int tgY;

		public int pendingDamage;

		void OnHPDecreased(DurabilityComponent durability) {
			if (this.spriteObj != null) {
				TileGridResources.UpdateTileSprite (this.spriteObj, durability.GetTileIDForCurrentHP ());
			}

			FXManager.Get ().SpawnSlimeSplashAt (tgX, tgY, Color.black);

			if (lastMatch != null) {
        // 0 means this hit cleared the block, so the debris finishing will promote the recorded
        // match's clear results.
        int metOneGoal = durability.GetHP() == 0 ? 0 : 1;
        FXManager.Get().SpawnFlyingDebris(tgX, tgY, Color.white, tileGrid.levelSection.sectionController.matchLogic.GetConvergenceCallbackForGoal(Goals.GoalType.ClearHiders, metOneGoal), Goals.GoalType.ClearHiders).
          SetOnFinish(new SpawnableFX.Callback(() => {
            if (metOneGoal == 0) {
              lastMatch.PromoteMatchClearResults(-1, -1, lastIndex);
            }
          }));
			}

			//set score
			int worldX;
			int worldY;
			ScoreController scoreController = tileGrid.levelSection.sectionController.matchLogic.scoreController;
			ScoringPrefs scoringPrefs = scoreController.matchLogic.scoringPrefs;
			int idx = tgX + tgY * tileGrid.width;
			tileGrid.LocalIdxToWorldXY(idx, tileGrid.levelSection.backgroundLayer, out worldX, out worldY);
			List<int> hiderScorePrefs = new List<int>() { scoringPrefs.hider1Score, scoringPrefs.hider2Score, scoringPrefs.hider3Score, scoringPrefs.hider4Score, scoringPrefs.hider5Score };
			int hp = durability.GetHP();
			// HP left after the hit picks the score entry, clamped to 0..4, so a fully cleared
			// hider scores hider1Score.
			hp = Mathf.Clamp (hp, 0, hiderScorePrefs.Count - 1);

			float mult = 1.0f;

			//it might not have been from a regular match (force clear, etc.)
			MatchInfo mi = durability.GetEarliestDamageMatchInfo();
			if (mi != null) {
				// The multiplier grows linearly with chain depth, e.g. chainReactionMultiplier 1.5
				// at depth 2 gives 1 + 0.5 * 2 = 2.0; a non-positive result falls back to 1.
				mult = 1.0f + (scoringPrefs.chainReactionMultiplier - 1.0f) * mi.matchRoot.depth;
				mult = (mult <= 0.0f) ? 1.0f : mult;
			}

			int matchDepth = (mi != null) ? mi.matchRoot.depth : 0;
			tileGrid.levelSection.AddScoreToTile(tgX, tgY, (int) (hiderScorePrefs[hp] * mult), matchDepth);
		}

		public DurabilityComponent durability;

		MatchInfo lastMatch;
		int lastIndex;
		/// <summary>
		/// Remembers the match and tile only when the base class says the block clears, for the
		/// debris callback in OnHPDecreased.
		/// </summary>
		public override bool OnEvaluateBlockClear(int tileIdx, MatchInfo matchInfo) {
			bool returnVal = base.OnEvaluateBlockClear(tileIdx, matchInfo);
			if (returnVal) {
				lastMatch = matchInfo;
				lastIndex = tileIdx;
			}
			return returnVal;
		}
	}
}

/*
 * Tracks hit points for a block in two phases. Evaluation counts pending hits and, when they would
 * reach zero, schedules destruction at the end of the current match wave. Application then removes
 * one hit at a time and updates the tile, overlay or barrier that owns the block. The damage mode
 * chooses whether direct clears, nearby clears or both cause damage, and callbacks tell the owner
 * of each change.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Util;

namespace Game.Tiles.Components {
	public class DurabilityComponent : BlockComponent {
		public enum DamageMode {
			Clear,
			ProximityClear,
			TileClearAndProximityClear
		};
		private int hp;
		private int initialHP;
		/// <summary>
		/// Hits evaluated but not yet applied; hp minus this is the HP the block will have once
		/// they land.
		/// </summary>
		private int pendingDamage;
		private bool pendingDestruction;
		private DamageMode damageMode;
		public UnityEngine.Events.UnityAction<DurabilityComponent> OnDurabilityDecreasedCallback;
		public UnityEngine.Events.UnityAction<DurabilityComponent> OnDurabilityIncreasedCallback;
		/// <summary>
		/// Match infos of pending hits, oldest first. One is dropped per applied hit.
		/// </summary>
		private List<MatchInfo> damageMatchInfos;
		public DurabilityComponent(BlockComponentManager block) : base(block) {
			damageMode = DamageMode.Clear;
			damageMatchInfos = new List<MatchInfo>();
		}

		public int GetHP() {
			return hp;
		}

		public void SetHP(int hp) {
			this.hp = hp;
			// GetTileIDForCurrentHP counts down from this starting HP.
			initialHP = hp;
		}

		public void SetDamageMode(DamageMode damageMode) {
			this.damageMode = damageMode;
		}

		public bool IsPendingDestruction() {
			return pendingDestruction;
		}

		public void Increase() {
			// initialHP is not raised, so the tile ID derived from HP also rises by one.
			hp++;
			if (block is SpecialBlock){
				SpecialBlock sblock = ((SpecialBlock)block);
				int idx = sblock.GetBlockIdx();
				int id = sblock.tileGrid.GetTileAtIdx(idx);
				sblock.tileGrid.SetTile(idx, id, true);
				sblock.tileGrid.UpdateTileSprite(idx, id);
			}
			if (OnDurabilityIncreasedCallback != null)
				OnDurabilityIncreasedCallback?.Invoke(this);
		}

		private bool EvaluateDamage(MatchInfo matchInfo) {
			if (hp > 0 && !pendingDestruction) {
				// Example with hp 2: the first hit leaves a projected 1 and returns false. The
				// second reaches 0, registers the wave callback and returns true. Hits are ignored
				// once the wave has marked the block for destruction.
				pendingDamage++;
				int newHP = hp - pendingDamage;
				damageMatchInfos.Add(matchInfo);
				if (newHP == 0) {
					block.tileGrid.levelSection.matchWaveController.AddCallbackForCurrentWave(OnMatchWaveComplete);
					return true;
				}
			}
			return false;
		}

		private void OnMatchWaveComplete(MatchWave matchWave) {
			pendingDestruction = true;
		}

		private void ApplyDamage(int tileIdx, LevelSection levelSection) {
			if (DecreaseHP()) {
				if (hp > 0) {
					if (block is SpecialBlock) {
						int tileID = levelSection.sectionTileGrid.GetTileAtIdx(tileIdx);
						// Tile IDs step down by one per HP point, so the tile is rewritten with
						// the next lower ID.
						tileID -= 1;
						levelSection.sectionTileGrid.SetTile(tileIdx, tileID, true);
						levelSection.sectionTileGrid.UpdateTileSprite(tileIdx, tileID);
					}
					if(block is BarrierBlock) {
						BarrierBlock bblock = (BarrierBlock)block;
						bblock.BarrierType = bblock.BarrierType - 1;
					}
				} 
				// At zero HP, a special block is cleared from the grid, a background block is
				// removed from the first overlay holding it, and a barrier releases its pooled
				// sprite.
				if (hp == 0) {
					if (block is SpecialBlock) {
						int x, y;
						levelSection.sectionTileGrid.LocalIdxToWorldXY(tileIdx, levelSection.backgroundLayer, out x, out y);
						levelSection.sectionTileGrid.PerformClear(tileIdx);
						levelSection.sectionTileGrid.ClearSpecialBlock(tileIdx);
					}

					if(block is BgBlock) {
						
						foreach(OverlayTileLayer overlay in levelSection.backgroundLayer.overlays) {
							BgBlock overlayBlock = overlay.GetBlockAt(tileIdx);
							if (block == overlayBlock) {
								overlay.MakeBlockEmpty(overlayBlock);
								break;
							}
						}
					}

					if (block is BarrierBlock) {
						BarrierBlock bblock = (BarrierBlock)block;
						if (bblock.sprite != null) {

							levelSection.DestroyPooledSprite(bblock.sprite);
							bblock.sprite = null;
							bblock.BarrierType = BarrierType.None;
						}
					}
				}
			}
		}

		public override bool OnEvaluateClear(int tileIdx, MatchInfo matchInfo) {
			if (damageMode == DamageMode.Clear || damageMode == DamageMode.TileClearAndProximityClear)
				return EvaluateDamage(matchInfo);
			return false;
		}
		public override void OnApplyClear(int tileIdx, LevelSection levelSection, MatchInfo matchInfo) {
			if (damageMode == DamageMode.Clear || damageMode == DamageMode.TileClearAndProximityClear)
				ApplyDamage(tileIdx, levelSection);
		}
		public override bool OnEvaluateProximityClear(MatchInfo matchInfo) {
			if (damageMode == DamageMode.ProximityClear || damageMode == DamageMode.TileClearAndProximityClear)
				return EvaluateDamage(matchInfo);
			return false;
		}
		public override void OnApplyProximityClear(int tileIdx, LevelSection levelSection) {
			if (damageMode == DamageMode.ProximityClear || damageMode == DamageMode.TileClearAndProximityClear)
				ApplyDamage(tileIdx, levelSection);
		}

		public int GetTileIDForCurrentHP() {
			if (hp == 0)
				return (-1);
			// Counts down from the block ID: ID 28 with initial HP 4 and current HP 2 gives 26.
			return blockID - (initialHP - hp);
		}

		private bool DecreaseHP() {
			// The pending count never goes below zero, even for damage applied without a matching
			// evaluation.
			pendingDamage = Mathf.Max(0, pendingDamage - 1);
			if (hp <= 0)
				return false;
			hp = Mathf.Max(0, hp - 1);
			// The callback runs before the oldest match info is dropped, so it can still read the
			// match behind this hit.
			if (OnDurabilityDecreasedCallback != null)
				OnDurabilityDecreasedCallback?.Invoke(this);
			if(damageMatchInfos.Count > 0)
				damageMatchInfos.RemoveAt(0);
			return true;
		}

		public MatchInfo GetEarliestDamageMatchInfo() {
			if (damageMatchInfos.Count > 0)
				return damageMatchInfos[0];
			return null;
		}
	}
}

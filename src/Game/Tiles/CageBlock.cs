/*
 * Represents a cage overlay whose HP comes from its ID in the 4000–4999 range. It loses HP to
 * nearby clears through a durability component and refreshes its sprite as it weakens. Static
 * helpers test IDs, map tile-grid indices to background-layer indices and pick sprites.
 */
using Game.Tiles.Components;
using Util;
using UnityEngine;

namespace Game.Tiles {
	public class CageBlock : BgBlock {
		public static int CageBlockIDBase = 4000;
		public static int CageBlockIDMax = 4999;
		public int cageBlockID;
		DurabilityComponent durability;
		public bool damageCooldown;
		public bool tallied;
		public int pendingDamage;

		private static int[] spriteIDs = {
			32, 33, 34
		};

		public CageBlock(TileGrid tg, int cageBlockID) : base(tg, BgBlockType.Cage) {
			this.cageBlockID = cageBlockID;
			durability = (DurabilityComponent)AddBlockComponent(BlockComponentType.Durability);
			durability.BlockID = cageBlockID;
			// ID 4000 gives 1 HP, and 4002 gives 3.
			durability.SetHP(cageBlockID - CageBlockIDBase + 1);
			durability.OnDurabilityDecreasedCallback = OnHPDecreased;
			durability.SetDamageMode(DurabilityComponent.DamageMode.ProximityClear);
		}

		public static bool IsCageBlock(BgBlockType blockType) {
			return ((int)blockType >= CageBlockIDBase && (int)blockType <= CageBlockIDMax);
		}

		public static bool IsCageTile(int tileIdx, TileGrid tileGrid) {
			// Converts to background-layer space: with width 8, offsets 2 and 1, background width
			// 12 and index 19, the result is (3+2) + (2+1)*12 = 41.
			int overlayIdx = (tileIdx % tileGrid.width) + tileGrid.offsetX + ((tileIdx / tileGrid.width) + tileGrid.offsetY) * tileGrid.levelSection.backgroundLayer.width;
			// True if any cage-type overlay holds a cage block at that spot.
			foreach(OverlayTileLayer overlayLayer in tileGrid.levelSection.backgroundLayer.overlays) {
				if (overlayLayer.OverlayLayerType == OverlayTileLayerType.Cage) {
					BgBlock cage = overlayLayer.GetBlockAt(overlayIdx);
					if (cage.blockInfo.blockType == BgBlockType.Cage)
						return true;
				}
			}
			return false;
		}

		public static bool BlocksPath(int tileGridX, int tileGridY, TileGrid tileGrid) {
			int tileGridIdx = tileGridX + tileGridY * tileGrid.width;
			return IsCageTile(tileGridIdx, tileGrid);
		}

		public static int GetSpriteIDForCageID(int cageID) {
			// Uses the ID's last digit, wrapped over the three entries: 4002 and 4005 both give
			// 34.
			return spriteIDs[(cageID % 10) % spriteIDs.Length];
		}

		public static Sprite FindCageSprite(int cageID) {
			return TileGridResources.specialBlockSpritesheet[GetSpriteIDForCageID(cageID)];
		}

		void OnHPDecreased(DurabilityComponent durability) {
			if (spriteObj != null) {
				// Receives -1 as the tile ID once HP reaches zero.
				TileGridResources.UpdateTileSprite(spriteObj, durability.GetTileIDForCurrentHP());
			}
		}

		public override bool OnEvaluateBlockProximityClear(MatchInfo matchInfo) {
			return base.OnEvaluateBlockProximityClear(matchInfo);
		}

		public static int OverlayIdxToBackgroudSpaceIdx(int tileIdx, TileGrid tileGrid, LevelSection levelSection) {
			return (tileIdx % tileGrid.width) + tileGrid.offsetX + ((tileIdx / tileGrid.width) + tileGrid.offsetY) * levelSection.backgroundLayer.width;
		}
	}
}

/*
 * Keeps one overlay of blocks above the background grid as a flat row-major list indexed x + y *
 * width. Blocks enter through SpawnItem, which picks a specialised block by type and by the kind
 * of layer, records its coordinates and, for bombs and flood stars, wires callbacks that later
 * change its sprite, empty its cell or set off explosions through the level section. Visuals live
 * apart from block data: pooled sprites are created per cell and returned in bulk, so sprite
 * spawning can be rerun after tiles change. Lookups accept coordinates, flat indices or indices
 * local to a tile grid and give null when out of range.
 */
using System;
using System.Collections.Generic;
using Game.Tiles;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

namespace Game
{
	public class OverlayTileLayer : TileLayer
	{
		//-----------------------------------------------------
		//-------------------VARIABLES-------------------------
		//-----------------------------------------------------

		private LevelSection levelSection;

		/// <summary>
		/// One entry per background cell in row-major order; writes elsewhere index it directly, so
		/// it must stay at width * height entries.
		/// </summary>
		public List<BgBlock> tiles;

		/// <summary>
		/// Gates SpawnItem: bomb types become bombs only on Item layers and flood stars only on
		/// Modifier layers, and otherwise an empty square is placed.
		/// </summary>
		private OverlayTileLayerType overlayLayerType;

		//-----------------------------------------------------
		//--------------------FUNCTIONS------------------------
		//-----------------------------------------------------

		public OverlayTileLayer(OverlayTileLayerType type, LevelSection levelSection, GamePrefs gamePrefs, BgLayer backgroundLayer, int spriteSortingOrder, BgBlockType clearBlockType=BgBlockType.EmptySquare) : base(gamePrefs, backgroundLayer, spriteSortingOrder)
		{
			//clearBlockType is the type to fill empty spaces in the layer with.
			this.levelSection = levelSection;
			overlayLayerType = type;
			int terrainSize = backgroundLayer.width * backgroundLayer.height;
			tiles = new List<BgBlock>(terrainSize);

			// Non-interactive fill blocks are generated in bulk; interactive ones go through
			// SpawnItem cell by cell so each gets its coordinates and callbacks.
			if (!TileGridResources.bgBlockProperties[clearBlockType].interactive) {
				tiles.AddRange(TileGridResources.GeneratePlainBgBlocks(levelSection.sectionTileGrid, terrainSize, clearBlockType));
			} else {
				FillWithInteractiveTiles(clearBlockType);
			}

		}


		public override void DestroySprites()
		{
			foreach (BgBlock tile in tiles)
			{
				// Each pooled object is handed back and its reference cleared, so a later
				// SpawnSpriteFor does not return the same object a second time.
				if (tile.spriteObj != null)
				{
					levelSection.DestroyPooledSprite(tile.spriteObj);
					tile.spriteObj = null;
				}
			}
		}

		public OverlayTileLayerType OverlayLayerType
		{
			get
			{
				return overlayLayerType;
			}
		}

		public override bool IsObstructed(int i, int j)
		{
			// Out-of-range coordinates give null, so cells outside the layer count as
			// unobstructed; only a block marked not passable obstructs.
			BgBlock blockObject = GetBlockAt(i, j);

			if (blockObject != null && !blockObject.blockInfo.passable)
			{
				return true;
			}

			return false;
		}

		public void SetRegion(int x, int y, int w, int h, BgBlockType blockType)
		{
			BgBlockInfo blockInfo = TileGridResources.bgBlockProperties[blockType];
			// Flat index of the region's top-left cell: x=2, y=1 on a 10-wide layer gives 12, and
			// region cell (i, j) lands at 12 + i + 10j. Blocks are built directly, without
			// SpawnItem's per-type setup or sprites.
			int startIdx = x + y * backgroundLayer.width;
			for (int j = 0; j < h; ++j)
			{
				for (int i = 0; i < w; ++i)
				{
					tiles[startIdx + i + j * backgroundLayer.width] = new BgBlock(levelSection.sectionTileGrid, blockInfo);
				}
			}
		}

		public void SetOutline(BgBlockType blockType)
		{
			BgBlockInfo blockInfo = TileGridResources.bgBlockProperties[blockType];

			// Index of the first cell of the last row; on a 5x4 layer it is 15, the right column
			// is 4, 9, 14 and 19, and the four corners are written twice with the same type.
			int bottomRow = backgroundLayer.width * (backgroundLayer.height - 1);
			for (int i = 0; i < backgroundLayer.width; ++i)
			{
				tiles[i] = new BgBlock(levelSection.sectionTileGrid, blockInfo);
				tiles[bottomRow + i] = new BgBlock(levelSection.sectionTileGrid, blockInfo);
			}
			for (int j = 0; j < backgroundLayer.height; ++j)
			{
				tiles[j * backgroundLayer.width] = new BgBlock(levelSection.sectionTileGrid, blockInfo);
				tiles[(j + 1) * backgroundLayer.width - 1] = new BgBlock(levelSection.sectionTileGrid, blockInfo);
			}
		}

		public BgBlock GetBlockAt(int i, int j)
		{
			if (CoordsInBounds(i, j))
			{
				return tiles[i + j * backgroundLayer.width];
			}
			return null;
		}

		public BgBlock GetBlockAt(int idx)
		{
			if (idx < backgroundLayer.width * backgroundLayer.height)
			{
				return tiles[idx];
			}
			return null;
		}

		/// <summary>
		/// Splits the grid-local index into local x and y, shifts them by the grid's offsets and
		/// re-flattens with the section background layer's width: a 4-wide grid at offset (6, 2),
		/// local index 9, on a 20-wide layer gives (7, 4) and index 87.
		/// </summary>
		public BgBlock GetBlockAt(TileGrid tg, int localTileGridIdx)
		{
			//Gets a block from this overlay given its location in the given tilegrid.
			int backgroundLayerIdx = (localTileGridIdx % tg.width) + tg.offsetX + ((localTileGridIdx / tg.width) + tg.offsetY) * tg.levelSection.backgroundLayer.width;
			return GetBlockAt(backgroundLayerIdx);
		}

		public bool CoordsInBounds(int i, int j)
		{
			return i >= 0 && i < backgroundLayer.width && j >= 0 && j < backgroundLayer.height;
		}

		public BgBlock SpawnItem(int i, int j, BgBlockType blockType)
		{
			if (!CoordsInBounds(i, j))
			{
				return null;
			}
			BgBlock blockToSpawn = null;
			
			switch(blockType)
			{
				// The family tests run in turn, so if a type matched more than one family the
				// later test's block would win; a type in no family becomes a plain block.
				default:
					bool genericSpawn = true;
					if (HiderBlock.IsHiderBlock(blockType))
					{
						genericSpawn = false;
						blockToSpawn = SetUpHiderBlock(i, j, (int)blockType);
					}
					if (TreasureBlock.IsTreasureBlock(blockType))
					{
						genericSpawn = false;
						blockToSpawn = SetUpTreasureBlock(levelSection.sectionTileGrid, i, j, (int)blockType);
					}
					if (CageBlock.IsCageBlock(blockType))
					{
						genericSpawn = false;
						blockToSpawn = SetUpCageBlock(i, j, (int)blockType);
					}
					if (CoverBlock.IsCoverBlock(blockType))
					{
						genericSpawn = false;
						blockToSpawn = SetUpCoverBlock(i, j, (int)blockType);
					}
					if (ObscurityBlock.IsObscurityBlock(blockType))
					{
						genericSpawn = false;
						blockToSpawn = SetUpObscurityBlock(i, j, (int)blockType);
					}
					if (genericSpawn)
					{
						blockToSpawn = new BgBlock(levelSection.sectionTileGrid, blockType);
					}
					break;
				case BgBlockType.ItemBomb:
					if (overlayLayerType == OverlayTileLayerType.Item)
					{
						blockToSpawn = SetUpBombBlock(i, j, blockType);
					}
					else
					{
						blockToSpawn = new BgBlock(levelSection.sectionTileGrid, BgBlockType.EmptySquare);
					}
					break;
				case BgBlockType.ItemHBomb:
					if (overlayLayerType == OverlayTileLayerType.Item)
					{
						blockToSpawn = SetUpBombBlock(i, j, blockType);
					}
					else
					{
						blockToSpawn = new BgBlock(levelSection.sectionTileGrid, BgBlockType.EmptySquare);
					}
					break;
				case BgBlockType.ItemVBomb:
					if (overlayLayerType == OverlayTileLayerType.Item)
					{
						blockToSpawn = SetUpBombBlock(i, j, blockType);
					}
					else
					{
						blockToSpawn = new BgBlock(levelSection.sectionTileGrid, BgBlockType.EmptySquare);
					}
					break;
				case BgBlockType.FloodfillStar:
					if (overlayLayerType == OverlayTileLayerType.Modifier)
					{
						FloodStarBlock floodStarBlock = new FloodStarBlock(levelSection.sectionTileGrid);
						floodStarBlock.onTrigger = () =>
						{
							// With Uses above zero, each trigger counts one use and the star
							// empties its cell once the count reaches Uses; with Uses 0 the
							// short-circuit skips counting and the star stays. The stats
							// controller hears of every trigger.
							if (floodStarBlock.blockInfo.itemProperties.Uses > 0 && ++floodStarBlock.timesTriggered >= floodStarBlock.blockInfo.itemProperties.Uses)
							{
								MakeBlockEmpty(floodStarBlock);
							}

							levelSection.sectionController.matchLogic.levelStatsController.OnUseModifier(BgBlockType.FloodfillStar);
						};
						blockToSpawn = floodStarBlock;
					}
					else
					{
						blockToSpawn = new BgBlock(levelSection.sectionTileGrid, BgBlockType.EmptySquare);
					}
					break;
			}

			if (blockToSpawn != null)
			{
				// Coordinates are stored on the block because its callbacks and MakeBlockEmpty
				// find its cell from them.
				blockToSpawn.x = i;
				blockToSpawn.y = j;
				tiles[i + j * backgroundLayer.width] = blockToSpawn;
			}
			return blockToSpawn;
		}

		public HiderBlock SetUpHiderBlock(int i, int j, int hiderBlockID)
		{
			HiderBlock block = new HiderBlock(levelSection.sectionTileGrid, i, j, hiderBlockID);
			block.blockInfo.sprite = TileGridResources.specialBlockSpritesheet[HiderBlock.GetSpriteIDForHiderID(hiderBlockID)];

			// Each hider block gets a new material built from a shader looked up by name.
			Material m = new Material(Shader.Find("Custom/Sprites/Offset_11"));
			block.spriteObj = levelSection.SpawnPooledSprite(block.blockInfo.sprite, TileGridResources.LocalPositionForTile(i, j), spriteSortingOrder, null, m);
			return block;
		}

		public TreasureBlock SetUpTreasureBlock(TileGrid tg, int i, int j, int treasureBlockID)
		{
			TreasureBlock block = new TreasureBlock(tg, treasureBlockID);
			return block;
		}

		public CageBlock SetUpCageBlock(int i, int j, int cageBlockID)
		{
			CageBlock block = new CageBlock(levelSection.sectionTileGrid, cageBlockID);
			block.blockInfo.sprite = TileGridResources.specialBlockSpritesheet[CageBlock.GetSpriteIDForCageID(cageBlockID)];
			block.spriteObj = levelSection.SpawnPooledSprite(block.blockInfo.sprite, TileGridResources.LocalPositionForTile(i, j), spriteSortingOrder);
			return block;
		}

		public CoverBlock SetUpCoverBlock(int i, int j, int coverBlockID)
		{
			Vector3 coverPosVec = TileGridResources.LocalPositionForTile(i, j, true);
			CoverBlock block = new CoverBlock(levelSection.sectionTileGrid, coverBlockID, coverPosVec, (int)i, (int)j);
			return block;
		}

		public ObscurityBlock SetUpObscurityBlock(int i, int j, int obscurityBlockID)
		{
			ObscurityBlock block = new ObscurityBlock(levelSection.sectionTileGrid, obscurityBlockID);
			block.blockInfo.sprite = TileGridResources.specialBlockSpritesheet[ObscurityBlock.GetSpriteIDForObscurityID(obscurityBlockID)];
			block.spriteObj = levelSection.SpawnPooledSprite(block.blockInfo.sprite, TileGridResources.LocalPositionForTile(i, j), spriteSortingOrder);
			return block;
		}

		/// <summary>
		/// Returns the active-look sprite for the three bomb types and null for all others, which
		/// MakeBlockLookActive treats as no change.
		/// </summary>
		Sprite GetActivatedSpriteForBlockType(BgBlockType blockType)
		{
			switch (blockType)
			{
				case BgBlockType.ItemBomb: return TileGridResources.specialBlockSpritesheet[6];
				case BgBlockType.ItemHBomb: return TileGridResources.specialBlockSpritesheet[8];
				case BgBlockType.ItemVBomb: return TileGridResources.specialBlockSpritesheet[10];
				default: return null;
			}
		}

		public BombBlock SetUpBombBlock(int i, int j, BgBlockType blockType)
		{
			Sprite activatedSprite = GetActivatedSpriteForBlockType(blockType);

			BombBlock bomb = new BombBlock(levelSection.sectionTileGrid, blockType);
			// Saved before any activation so the trigger callback can put the normal look back.
			Sprite defaultBombSprite = bomb.blockInfo.sprite;

			UnityAction activateCallback = delegate
			{
				// Activation reads the block currently stored at the bomb's cell and acts only
				// when it is not yet activated, so the level section registers it once.
				BombBlock gridBomb = (BombBlock)(tiles[bomb.x + bomb.y * backgroundLayer.width]);
				if (gridBomb != null && !gridBomb.activated)
				{
					gridBomb.activated = true;
					MakeBlockLookActive(gridBomb);
					levelSection.AddActivatedItem(bomb.x, bomb.y, this);
				}
			};

			// Triggering clears any activation, counts a use, fades the sprite, then fires the
			// explosion matching the bomb type.
			UnityAction triggerCallback = () =>
			{
				if (bomb.activated)
				{
					bomb.activated = false;
					bomb.spriteObj.spriteRendererComponent.sprite = defaultBombSprite;
				}

				bomb.timesTriggered++;
				if (bomb.timesTriggered >= bomb.blockInfo.itemProperties.Uses)
				{
				}
				else if (bomb.blockInfo.itemProperties.Uses > 0)
				{
					// Alpha falls by up to half over the uses: with Uses 4, one trigger gives 1 -
					// 0.25 * 0.5 = 0.875 and three give 0.625; once the count reaches Uses the
					// alpha is left as it was.
					bomb.spriteObj.spriteRendererComponent.SetAlpha(1f - ((float)(bomb.timesTriggered) / (float)bomb.blockInfo.itemProperties.Uses) * 0.5f);
				}

				// A plain bomb clears within the configured bomb radius; ItemHBomb passes true and
				// ItemVBomb false as ExplodeLine's direction flag.
				switch (blockType) {
					case BgBlockType.ItemBomb:
						levelSection.ExplodeBomb(bomb.x, bomb.y, gamePrefs.bombRadius, bomb.trigger, levelSection.sectionTileGrid.matchInfoList);
						break;
					case BgBlockType.ItemHBomb:
						levelSection.ExplodeLine(bomb.x, bomb.y, true, bomb.trigger, levelSection.sectionTileGrid.matchInfoList, false);
						break;
					case BgBlockType.ItemVBomb:
						levelSection.ExplodeLine(bomb.x, bomb.y, false, bomb.trigger, levelSection.sectionTileGrid.matchInfoList, false);
						break;
				}
			};

			SetItemCallbacks(bomb, activateCallback, triggerCallback);
			return bomb;
		}

		public void MakeBlockLookActive(BgBlock block)
		{
			Sprite activatedSprite = GetActivatedSpriteForBlockType(block.blockInfo.blockType);
			if (activatedSprite != null && block.spriteObj != null && block.spriteObj.spriteRendererComponent != null)
			{
				block.spriteObj.spriteRendererComponent.sprite = activatedSprite;
			}
		}

		/// <summary>
		/// Relies on the x and y set by SpawnItem to find the cell; the pooled sprite is returned
		/// before an empty square takes its place.
		/// </summary>
		public void MakeBlockEmpty(BgBlock block)
		{
			levelSection.DestroyPooledSprite(block.spriteObj);
			tiles[block.x + block.y * backgroundLayer.width] = new BgBlock(levelSection.sectionTileGrid, BgBlockType.EmptySquare);
		}

		/// <summary>
		/// Each of the three item settings maps to no handler, the activate callback or the trigger
		/// callback; proximity and train handlers wrap the callback and drop their argument. A
		/// setting outside these values leaves that handler as it was, and onTrigger is always the
		/// trigger callback.
		/// </summary>
		public void SetItemCallbacks(BgBlock block, UnityAction activateCallback, UnityAction triggerCallback)
		{
			switch (block.blockInfo.itemProperties.OnClearProximity)
			{
				case ItemPrefs.ItemBehavior.None:
					block.onClearProximity = null;
					break;
				case ItemPrefs.ItemBehavior.Activate:
					block.onClearProximity = delegate (float dist) { activateCallback.Invoke(); };
					break;
				case ItemPrefs.ItemBehavior.Trigger:
					block.onClearProximity = delegate (float dist) { triggerCallback.Invoke(); };
					break;
			}
			switch (block.blockInfo.itemProperties.OnClear)
			{
				case ItemPrefs.ItemBehavior.None:
					block.onClear = null;
					break;
				case ItemPrefs.ItemBehavior.Activate:
					block.onClear = activateCallback;
					break;
				case ItemPrefs.ItemBehavior.Trigger:
					block.onClear = triggerCallback;
					break;
			}
			switch (block.blockInfo.itemProperties.OnTrainClear)
			{
				case ItemPrefs.ItemBehavior.None:
					block.onTrainClear = null;
					break;
				case ItemPrefs.ItemBehavior.Activate:
					block.onTrainClear = delegate (TrainPiece trainPiece) { activateCallback.Invoke(); };
					break;
				case ItemPrefs.ItemBehavior.Trigger:
					block.onTrainClear = delegate (TrainPiece trainPiece) { triggerCallback.Invoke(); };
					break;
			}
			block.onTrigger = triggerCallback;
		}

		public void SpawnSprites()
		{
			for (int j = 0; j < backgroundLayer.height; ++j)
			{
				for (int i = 0; i < backgroundLayer.width; ++i)
				{
					SpawnSpriteFor(i, j);
				}
			}
		}

		public void SpawnSpriteFor(int i, int j)
		{
			BgBlock blockObject = GetBlockAt(i, j);
			if (blockObject != null)
			{
				// Any existing sprite is returned first, so calling this again for a cell replaces
				// its visual instead of leaving a pooled object behind.
				if (blockObject.spriteObj != null)
				{
					levelSection.DestroyPooledSprite(blockObject.spriteObj);
					blockObject.spriteObj = null;
				}
				if (blockObject.blockInfo.sprite != null)
				{
					MatchLogic mLogic = levelSection.sectionController.matchLogic;
					// A skin prefab registered for the block type takes priority over the block's
					// own sprite, and bomb skins also get a shadow projector; blocks without a
					// sprite get no visual at all.
					if (mLogic.blockObjectsSkins.ContainsKey(blockObject.blockInfo.blockType))
					{
						GameObject blockObjPrefab = mLogic.blockObjectsSkins[blockObject.blockInfo.blockType];
						blockObject.spriteObj = levelSection.SpawnPooledObject(blockObjPrefab, TileGridResources.LocalPositionForTile(i, j, true), null);
						bool bombBlock = (blockObject.blockInfo.blockType == BgBlockType.ItemBomb || blockObject.blockInfo.blockType == BgBlockType.ItemHBomb || blockObject.blockInfo.blockType == BgBlockType.ItemVBomb);
						if (bombBlock)
						{
							BombBlock.AttachShadowProjector(blockObject.blockInfo.blockType, levelSection, blockObject.spriteObj.transform);
						}
					}
					else
					{
						blockObject.spriteObj = levelSection.SpawnPooledSprite(blockObject.blockInfo.sprite, TileGridResources.LocalPositionForTile(i, j), spriteSortingOrder);
					}

					if (blockObject.spriteObj != null)
					{
						blockObject.spriteObj.gameObject.name = "Block " + blockObject.blockInfo.blockType + " sprite";
					}
				}
			}
		}

		private void FillWithInteractiveTiles(BgBlockType blockType)
		{
			if (tiles.Count > 0)
			{
				tiles.Clear();
			}

			int terrainSize = backgroundLayer.width * backgroundLayer.height;
			// Null padding is needed because SpawnItem writes by index, and a List indexer cannot
			// write past Count.
			tiles.AddRange(Enumerable.Repeat<BgBlock>(null, terrainSize));
			for (int j = 0; j < backgroundLayer.height; ++j)
			{
				for (int i = 0; i < backgroundLayer.width; ++i)
				{
					SpawnItem(i, j, blockType);
				}
			}
		}

		/// <summary>
		/// Reads data in the same row-major order as tiles, so it needs at least width * height
		/// entries; zeros keep the current block and other values are cast to block types.
		/// </summary>
		public void SetFromInts(List<int> data)
		{
			for (int j = 0; j < backgroundLayer.height; ++j)
			{
				for (int i = 0; i < backgroundLayer.width; ++i)
				{
					int dataForTile = data[i + j * backgroundLayer.width];
					if (dataForTile != 0)
					{
						SpawnItem(i, j, (BgBlockType)dataForTile);
					}
				}
			}
		}

		public Dictionary<BgBlockType, List<int>> GetBlocksByType()
		{
			Dictionary<BgBlockType, List<int>> blocks = new Dictionary<BgBlockType, List<int>>();

			// Every enum value gets a list up front, so callers can look up any type without a
			// missing-key check; each list holds flat tile indices.
			foreach (BgBlockType type in Enum.GetValues(typeof(BgBlockType)))
			{
				blocks[type] = new List<int>();
			}

			for (int i = 0; i < tiles.Count; i++)
			{
				blocks[tiles[i].blockInfo.blockType].Add(i);
			}

			return blocks;
		}

	}
}

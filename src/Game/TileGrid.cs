/*
 * Holds the tile contents of one rectangular section of a level and keeps them in step with their
 * sprites, the slime grid behaviour and the gravity animations. The grid sits at (offsetX,
 * offsetY) in level coordinates and stores one int per cell in row-major order, where -1 marks an
 * empty cell. Initialize must run first: it reads the section's slime layer into the tile list and
 * special blocks and creates the generator controller, after which GenerateTileSprites spawns
 * sprites. A match round calls SetUpMatcher, which reallocates the per-cell marks and shares them
 * and the tile list with the matcher. Marked cells are then cleared, PerformGravity moves the
 * remaining tiles down column by column, and the board is refilled in place, from marked cells or
 * through the generator.
 */
using System.Collections.Generic;
using System.Linq;
using Util;
using Util.Tweens;
using Game.Tiles;
using Game.Tutorial;

using UnityEngine;
using UnityEngine.Events;


namespace Game {
	public class TileGrid {
		/// <summary>
		/// Collects MatchInfo entries; the grid itself never reads or writes this list.
		/// </summary>
		public List<MatchInfo> matchInfoList = new List<MatchInfo>();
		public delegate void Callback(int index);
		/// <summary>
		/// Invoked by PerformClear with the local index of each cell being cleared, before that
		/// cell is emptied.
		/// </summary>
		public Callback onClear;
		public UnityAction<int, int, SpecialBlock.SpecialBlockIDs> OnBlockerClearCallback;

		public int width, height, offsetX, offsetY;
		/// <summary>
		/// One id per cell at index column + row * width; -1 means empty. The same list object is
		/// handed to the matcher and the falling-tile controller, so their writes land here.
		/// </summary>
		private List<int> tiles;
		/// <summary>
		/// Runs parallel to tiles; an entry is null where the cell has no sprite.
		/// </summary>
		private List<PooledSprite> tileSprites;
		/// <summary>
		/// Per-cell marks set during matching. The list stays empty until ResetCheckedTiles(true)
		/// fills it, and IsTileCleared reports false while it is empty.
		/// </summary>
		private List<bool> checkTiles;
		/// <summary>
		/// Keyed by local cell index; SetSpecialBlock keeps only the first block stored at an
		/// index.
		/// </summary>
		Dictionary<int, SpecialBlock> specialBlocks;
		
		private TileMatcher activeMatcher;
		private GamePrefs gamePrefs;
		public LevelSection levelSection;
		private GeneratorController generatorController;
		
		/// <summary>
		/// Only stores the geometry and references; every list stays null until Initialize runs.
		/// </summary>
		public TileGrid(int offsetX, int offsetY, int width, int height, GamePrefs gamePrefs, LevelSection levelSection) {
			this.offsetX = offsetX;
			this.offsetY = offsetY;
			this.width = width;
			this.height = height;
			this.gamePrefs = gamePrefs;
			this.levelSection = levelSection;
		}

		public void SetOnClear(Callback onClear) {
			this.onClear = onClear;
		}

		/// <summary>
		/// startIndex is where this grid's top-left cell sits in the section's slime layer, and
		/// each row is read with that layer's own width. Layer values 1 to 7 become ids 0 to 6, 0
		/// becomes empty, and other values are copied unchanged. For example, a stored 3 becomes id
		/// 2, unless the cell has a tutorial restriction, in which case the allowed colour is
		/// stored unchanged. randomTileSequence is consumed from the front, one entry per wildcard
		/// cell.
		/// </summary>
		public void Initialize(LevelLoaderLogic.Section sectionData, List<int> randomTileSequence = null) {
			int numTiles = width * height;
			tiles = new List<int>(numTiles);
			tileSprites = new List<PooledSprite>(numTiles);
			checkTiles = new List<bool>(numTiles);
			tiles.AddRange(Enumerable.Repeat(-1, numTiles));
			tileSprites.AddRange(Enumerable.Repeat<PooledSprite>(null, numTiles));
			int startIndex = offsetX + offsetY * sectionData.slime.width;
			int randomSequenceLeftoverIdx = 0;
			specialBlocks = new Dictionary<int, SpecialBlock>();
			Dictionary<int, int> tileGenRestrictions = GetTileGenRestrictions();

			for(int j = 0; j < height; j++) {
				for(int i = 0; i < width; i++) {
					int tileIdx = i + j * width;
					// The slime layer is usually wider than this grid, so the read index uses its
					// width. Example: a layer width of 12, offset (2,1) and cell (3,0) read data[2
					// + 12 + 3] = data[17].
					int tile = sectionData.slime.data[startIndex + i + j * sectionData.slime.width];
					bool isRestricted = tileGenRestrictions.ContainsKey(tileIdx);

					switch (tile) {
						case 0:
							this.tiles[tileIdx] = -1;
							break;
						case 1:
						case 2:
						case 3:
						case 4:
						case 5:
						case 6:
						case 7:
							this.tiles[tileIdx] = isRestricted ? tileGenRestrictions[tileIdx] : tile - 1;
							break;
						case 15: // wildcard, a completely random tile
							if (isRestricted) {
								this.tiles[tileIdx] = tileGenRestrictions[tileIdx];
							}
							else if (null != randomTileSequence) {
								this.tiles[tileIdx] = randomTileSequence[randomSequenceLeftoverIdx++];
							}
							else {
								RandomizeTileAt(i, j, tileIdx);
							}
							break;
						default:
							this.tiles[tileIdx] = tile;
							break;
					}
					// Runs for every cell, whatever its value; SetSpecialBlock ignores values that
					// make no special block.
					SetSpecialBlock(tile, tileIdx);
				}
			}

			// remove all used random elements from the random sequence list
			if(randomSequenceLeftoverIdx != 0) randomTileSequence.RemoveRange(0, randomSequenceLeftoverIdx);

			// create the generator controller, which defines how the tile grid regenerates itself
			generatorController = new GeneratorController(this);
		}

		/// <summary>
		/// Maps local cell index to the only colour allowed there, taken from the first tutorial
		/// sequence for the configured tutorial type. The map is empty when there is no tutorial or
		/// that sequence has no restrictions. Dictionary.Add throws if two restrictions name the
		/// same cell.
		/// </summary>
		public Dictionary<int, int> GetTileGenRestrictions() {
			Dictionary<int, int> restrictions = new Dictionary<int, int>();
			MatchLogic matchLogic = levelSection.sectionController.matchLogic;
			TutorialType tutorialType = matchLogic.gamePrefs.tutorialType;
			if(tutorialType != TutorialType.None) {
				TutorialController tutorialController = levelSection.sectionController.matchLogic.tutorialController;
				TutorialSequence tutorialSequence = tutorialController.GetFirstSequenceForTutoType(tutorialType);
				if(tutorialSequence != null && tutorialSequence.slimeGenRestrictions != null) {
					foreach(TutorialSlimeGenRestriction restriction in tutorialSequence.slimeGenRestrictions) {
						// The restriction's world coordinates are turned into a flat world index
						// using the background layer width, then converted back to this grid's
						// local index.
						int worldIdx = restriction.gridWorldX + restriction.gridWorldY * levelSection.backgroundLayer.width;
						int localIdx = WorldIdxToLocal(worldIdx, levelSection.backgroundLayer);
						restrictions.Add(localIdx, restriction.allowedSlimeColor);
					}
				} 
			}
			return restrictions;
		}

		// Store allowed special blocks in the grid
		public bool SetSpecialBlock(int tileId, int tileIdx) {
			if (specialBlocks.ContainsKey(tileIdx)) return false;
			// The raw tile value is cast straight to the enum. The factory's null result for
			// values that make no special block leads to a false return.
			SpecialBlock.SpecialBlockIDs specialId = (SpecialBlock.SpecialBlockIDs) tileId;
			SpecialBlock block = SpecialBlock.CreateSpecialBlock(specialId, this, tileIdx);
			if (block != null) {
				specialBlocks.Add(tileIdx, block);
				return true;
			}
			return false;
		}

		public SpecialBlock GetSpecialBlock(int tileIdx) {
			if (specialBlocks.ContainsKey(tileIdx)) {
				return specialBlocks[tileIdx];
			}
			return null;
		}

		/// <summary>
		/// Only forgets the block object; the tile value in tiles is left as it is.
		/// </summary>
		public void ClearSpecialBlock(int tileIdx) {
			if (specialBlocks.ContainsKey(tileIdx)) {
				specialBlocks.Remove(tileIdx);
			}
		}

		/// <summary>
		/// Spawns sprites only for ids of 16 and up that lie outside the range 25 to 29. Sprites
		/// for ids above 29 start hidden. Example: 24 gets a visible sprite, 27 gets none, and 30
		/// gets a hidden one.
		/// </summary>
		public void GenerateTileSprites() {
			for(int j = 0; j < height; j++) {
				for(int i = 0; i < width; i++) {
					int tileIdx = i + j * width;
					int id = tiles[tileIdx];
					if(id >= 16 && (id < 25 || id > 29)) {
						PooledSprite sprite = levelSection.SpawnPooledSprite(TileGridResources.GetSpriteForTile(id), TileGridResources.LocalPositionForTile(offsetX + i, offsetY + j), 10);
						tileSprites[tileIdx] = sprite;

						if(id > 29) {
							sprite.gameObject.SetActive(false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Only the two styles handled here set a value; under any other style the cell keeps -1.
		/// </summary>
		private void RandomizeTileAt(int i, int j, int idx) {
			switch(gamePrefs.randomizationStyle) {
				case GamePrefs.RandomizationStyle.AvoidMatches:
					// Draws again until the new tile does not complete a run of three,
					// horizontally or vertically, with the cells already filled.
					do {
						tiles[idx] = gamePrefs.GenerateRandomTile();
					} while(TileShouldBeRandomized(i, j, idx));
					break;
				case GamePrefs.RandomizationStyle.CompleteRandomness:
					tiles[idx] = gamePrefs.GenerateRandomTile();
					break;
			}
		}

		/// <summary>
		/// Only checks the two cells to the left and the two above, because Initialize fills the
		/// grid row by row, left to right, so those are the neighbours that already hold values.
		/// Example: at (3,0) it compares against cells 1 and 2 of row 0.
		/// </summary>
		private bool TileShouldBeRandomized(int i, int j, int idx) {
			if(i >= 2      && tiles[(i-2) + (j)*width]   == tiles[idx] 
			               && tiles[(i-1) + (j)*width]   == tiles[idx]) return true;
			if(j >= 2      && tiles[(i) + ((j-2))*width] == tiles[idx] 
			               && tiles[(i) + ((j-1))*width] == tiles[idx]) return true;
			return false;
		}

		/// <summary>
		/// Writes the block id straight into random cells; the same cell can be picked more than
		/// once, and no sprite or slime grid update is made.
		/// </summary>
		private void RandomLitter(SpecialBlock.SpecialBlockIDs blockType, int num = 10) {
			for(int i = 0; i < num; ++i) {
				int[] coords = GetRandomBoardPosition();
				tiles[GetTileIdx(coords)] = (int) blockType;
			}
		}

		int[] GetRandomBoardPosition() {
			int[] coords = { Random.Range(0, width), Random.Range(0, height) };
			return coords;
		}
		
		
		/// <summary>
		/// Converts the train piece's level coordinates to a local index by subtracting the grid
		/// offset.
		/// </summary>
		private int GetTileIdx(TrainPiece train) {
			return train.x - offsetX + (train.y - offsetY) * width;
		}

		private int GetTileIdx(int[] coords) {
			return coords[0] + coords[1] * width;
		}
		private int GetTileIdx(int i, int j) {
			return i + j*width;
		}
		/// <summary>
		/// Shifts level coordinates by the grid offset and then range-checks them against width and
		/// height.
		/// </summary>
		public bool LevelCoordsInBounds(int x, int y) {
			x -= offsetX;
			y -= offsetY;
			return (x >= 0 && x < width && y >= 0 && y < height);
		}
		/// <summary>
		/// No bounds check, so coordinates outside the grid yield an index that wraps into another
		/// row or falls out of range.
		/// </summary>
		public int GetTileIdxForLevelCoord(int x, int y) {
			return (x - offsetX) + (y - offsetY)*width;
		}

		/// <summary>
		/// Returns the local column and row with no offset added. Example: width 5 and idx 12 give
		/// (2, 2).
		/// </summary>
		public Vector2 GetTileLevelCoordForIdx(int idx) {
			int tileX = idx % width;
			int tileY = idx / width;
			return new Vector2( tileX, tileY );
		}

		public int GetTileAtLevelCoord(int x, int y) {
			return tiles[GetTileIdxForLevelCoord(x, y)];
		}

        /// <summary>
        /// Counts how many cells hold each id, including -1 unless it is excluded. Example: tiles
        /// {0,0,-1,3} with exclude {-1} give {0:2, 3:1}.
        /// </summary>
        public Dictionary<int, int> GetTileAmounts(List<int> exclude = null) {
            Dictionary<int, int> amounts = new Dictionary<int, int>();
            int numTiles = width * height;
            int id = -1;
            for (int idx = 0; idx < numTiles; idx++) {
                id = tiles[idx];
                if (exclude != null && exclude.Contains(id)) continue;
                if (!amounts.ContainsKey(id)) amounts.Add(id, 0);
                amounts[id]++;
            }
	        return amounts;
        }

        /// <summary>
        /// Always mirrors the change into the slime grid behaviour.
        /// </summary>
        public void SetTile(int i, int j, int c) {
            SetTile(i + j * width, c, true);
        }

        public void SetTile(int i, int j, int c, bool updateSlimeGrid) {
            int idx = i + j * width;
            tiles[idx] = c;
            if (updateSlimeGrid) levelSection.slimeBehavior.SetTile(idx, c);
        }
	    
        /// <summary>
        /// When updateSlimeGrid is true, the same index and value are passed to slimeBehavior so
        /// its grid matches this one. Sprites are not touched here.
        /// </summary>
        public void SetTile(int idx, int c, bool updateSlimeGrid = true) {
            tiles[idx] = c;
            if(updateSlimeGrid) levelSection.slimeBehavior.SetTile(idx, c);
        }

        public void SetTileSprite(int idx, PooledSprite spriteObj) {
	        tileSprites[idx] = spriteObj;
        }

        public PooledSprite GetTileSprite(int idx) {
	        return tileSprites[idx];
        }

		public bool IsTileCleared(int x, int y) {
			int idx = GetTileIdxForLevelCoord(x, y);
            return IsTileCleared(idx);
		}

	    public bool IsTileClearedLocal(int i, int j) {
			return IsTileCleared(GetTileIdx(i, j));
	    }
	    /// <summary>
	    /// A cell counts as cleared only after the marks have been allocated, and then when it is
	    /// marked or already empty.
	    /// </summary>
	    public bool IsTileCleared(int tileIdx) {
		    return checkTiles.Count > 0 && (checkTiles[tileIdx] || tiles[tileIdx] == -1 );
	    }

        public bool IsTileGenuine(int tileIdx) {
           return tiles[tileIdx] != -1;
        }

		/// <summary>
		/// Returns every live sprite to the pool. The list entries are not nulled here.
		/// </summary>
		public void Clear() {
			if (tileSprites != null) {
				tileSprites.ForEach(spriteObj => {
					if(spriteObj != null) levelSection.DestroyPooledSprite(spriteObj);
				});
			}
		}
		
		/// <summary>
		/// Changes transparency only for marked cells that have a sprite.
		/// </summary>
		public void SetCheckedTilesAlpha(float f) {
			int numTiles = width * height;
			for(int idx = 0; idx < numTiles; idx++) {
				if(checkTiles[idx]) {
					PooledSprite spriteObj = tileSprites[idx];
					if(spriteObj != null) SpriteRendererUtility.SetAlpha(tileSprites[idx].spriteRendererComponent, f);
				}
			}
		}

		/// <summary>
		/// Adds one to tally[id] for each marked cell, growing tally with zeros first. Example: a
		/// marked id 5 with tally.Count 3 appends three zeros, then tally[5] becomes 1.
		/// </summary>
		public void AddCheckedTilesToTally(List<int> tally) {
			for (int idx = 0; idx < checkTiles.Count; idx++) {
				if (checkTiles[idx]) {
					int color = tiles[idx];
					while (tally.Count <= color) { tally.Add(0); }
					tally[color]++;
				}
			}
		}

		/// <summary>
		/// Without reallocate, the list is left empty, so IsTileCleared returns false and per-index
		/// reads such as MarkTileCleared need a reallocating call first.
		/// </summary>
		public void ResetCheckedTiles(bool reallocate = false) {
			checkTiles.Clear();
			if(reallocate) checkTiles.AddRange(Enumerable.Repeat(false, width * height));
		}

		public void ClearCheckedTiles() {
			int numTiles = width * height;
			for(int idx = 0; idx < numTiles; idx++) {
				if(checkTiles[idx]) PerformClear(idx);
			}
		}

		public void PerformMultiClear(List<int> indices) {
			for (int i = 0; i < indices.Count(); i++) {
				PerformClear(indices[i]);
			}
		}

	    /// <summary>
	    /// The callback runs before the tile is set to -1, so a handler reading the cell still sees
	    /// its old value. The cell is then emptied in both grids and its sprite removed.
	    /// </summary>
	    public void PerformClear(int idx) {
		    if (null != onClear) onClear(idx);
		    SetTile(idx, -1, true);
		    UpdateTileSprite(idx, -1);
        }

	    /// <summary>
	    /// Ids of 25 and up return early and leave any existing sprite untouched. An existing
	    /// sprite is re-rendered for c; a missing one is spawned only for ids 16 to 24. An empty
	    /// value (-1) finally returns the sprite to the pool and clears the slot.
	    /// </summary>
	    public void UpdateTileSprite(int tileIdx, int c) {
		    PooledSprite spriteObj = tileSprites[tileIdx];
		    // do not display sprite for any regular block state or pop state
		    if (c >= 25) return;

		    if (null != spriteObj) {
			    UpdateTileSpriteRenderer(spriteObj.spriteRendererComponent, c);
		    }
		    else if (c >= 16) {
			    // The local index is turned back into level coordinates so the new sprite is
			    // placed at the cell's position on screen.
			    int i = offsetX + (tileIdx % width);
			    int j = offsetY + (tileIdx / width);
			    spriteObj = levelSection.SpawnPooledSprite(TileGridResources.GetSpriteForTile(c), TileGridResources.LocalPositionForTile(i, j), 10);
			    UpdateTileSpriteRenderer(spriteObj.spriteRendererComponent, c);
			    tileSprites[tileIdx] = spriteObj;
		    }

		    if (c == -1 && null != tileSprites[tileIdx]) {
			    levelSection.DestroyPooledSprite(tileSprites[tileIdx]);
			    tileSprites[tileIdx] = null;
		    }
	    }

	    /// <summary>
	    /// When the id has no sprite, the renderer is made fully transparent and keeps its old
	    /// sprite.
	    /// </summary>
	    private void UpdateTileSpriteRenderer(SpriteRenderer spriteRenderer, int c) {
		    Sprite newSprite = TileGridResources.GetSpriteForTile(c);
		    if (null == newSprite) {
			    spriteRenderer.color = Color.clear;
			    return;
		    }
		    spriteRenderer.color = Color.white; //in case it was invisible earlier
		    spriteRenderer.sprite = newSprite;
	    }

	    #region Gravity
	    ////////////////
	    // Gravity Stuffs

		private void DropTile(int srcIdx, int destIdx, int column, int fallHeight, bool dropout) {
			// The drop height is recorded against the source cell before its value moves. With
			// dropout, the destination keeps its value and the tile only leaves its source cell.
			levelSection.slimeBehavior.AddDropHeight(srcIdx, column, fallHeight);
			int slimeId = tiles[srcIdx];
			if (!dropout) tiles[destIdx] = slimeId;
			tiles[srcIdx] = -1; // the space under it is taken "virtually"
			UpdateTileSprite(destIdx, slimeId);
			UpdateTileSprite(srcIdx, -1);
        }

		///////
		// Matching Stuffs

	    public TileMatcher SetUpMatcher(List<TrainPiece> trainPieces, bool preview) {
		    ResetCheckedTiles(true);
		    activeMatcher = null;

		    switch (gamePrefs.matchStyle) {
			    case GamePrefs.MatchStyle.TrainOnlySingle:
				    foreach (TrainPiece trainPiece in trainPieces) {
					    BgBlock modifierBlock = levelSection.GetFirstModifierAt(trainPiece.x, trainPiece.y);

						if(modifierBlock == null) {
					    	continue;
						}
						
						BgBlockType blockType = modifierBlock.blockInfo.blockType;
						
						switch(blockType) {
							case BgBlockType.FloodfillStar:
								trainPiece.floodfill = true;
								if(!preview) modifierBlock.OnTrigger();
								break;
							default:
								continue;
						}
				    }
				    activeMatcher = new TrainOnlySingleTileMatcher(this, gamePrefs, tiles, checkTiles, trainPieces);
				    break;
			    case GamePrefs.MatchStyle.NoMatching:
				    activeMatcher = null;
				    break;
		    }

		    return activeMatcher;
	    }

	    public void DiscardMatcher() {
		    activeMatcher = null;
	    }

	    public TileMatcher GetActiveMatcher() {
		    return activeMatcher;
	    }


	    /// <summary>
	    /// Fills each empty tile-grid square with a new random tile, mirrored into the slime grid.
	    /// Hidden overlay sprites on such squares get a respawn animation. A tile sprite that
	    /// already exists at the cell is updated, shrunk to zero and animated back to full size.
	    /// All animations are returned together so the caller can run and await them as one.
	    /// </summary>
	    public MultiTweener PerformInPlaceRegen() {
		    List<Tweener> regenAnimations = new List<Tweener>();
		    for (int j = 0; j < height; j++) {
			    for (int i = 0; i < width; i++) {
				    int tileIdx = i + j * width;
				    int world_i = offsetX + i;
				    int world_j = offsetY + j;

				    if(tiles[tileIdx] == -1 && levelSection.IsTileGridSquare(world_i, world_j)) {
					    if(levelSection.HasHiddenOverlayTileAt(world_i, world_j)) {
						    List<PooledObject> overlaySprites = new List<PooledObject>(levelSection.GetOverlaySpritesAt(world_i, world_j));
						    foreach(PooledObject sprite in overlaySprites) {
							    regenAnimations.Add(GetRespawnAnimationForSprite(sprite));
						    }
					    }
					    int newRandomTile = gamePrefs.GenerateRandomTile();
					    SetTile(tileIdx, newRandomTile);
					    PooledSprite spriteObj = tileSprites[tileIdx];
					    if(spriteObj != null) {
						    UpdateTileSprite(tileIdx, newRandomTile);
						    spriteObj.transform.localScale = Vector3.zero;
						    regenAnimations.Add(GetRespawnAnimationForSprite(spriteObj));
					    }
				    }
			    }
		    }
		    return new MultiTweener(regenAnimations);
	    }
	    
	    /// <summary>
	    /// Tile values are left unchanged. Each marked cell's hidden overlay sprites and its own
	    /// sprite are scaled back up from zero after the sprite is made visible.
	    /// </summary>
	    public MultiTweener RegenCheckedTiles() {
		    List<Tweener> regenAnimations = new List<Tweener>();
		    for(int j = 0; j < height; j++) {
			    for(int i = 0; i < width; i++) {
				    int tileIdx = i + j * width;
				    if(checkTiles[tileIdx]) {
					    int world_i = offsetX + i;
					    int world_j = offsetY + j;
					    if(levelSection.HasHiddenOverlayTileAt(world_i, world_j)) {
						    List<PooledObject> overlaySprites = new List<PooledObject>(levelSection.GetOverlaySpritesAt(world_i, world_j));
						    foreach(PooledObject sprite in overlaySprites) {
							    regenAnimations.Add(GetRespawnAnimationForSprite(sprite));
						    }
					    }
					    PooledSprite spriteObj = tileSprites[tileIdx];
					    // Checked squares without a sprite, such as plain colour tiles, get no
					    // respawn animation.
					    if(spriteObj != null) {
						    spriteObj.transform.localScale = Vector3.zero;
						    TileGridResources.MakeTileSpriteVisible(spriteObj.spriteRendererComponent);
						    regenAnimations.Add(GetRespawnAnimationForSprite(spriteObj));
					    }
				    }
			    }
		    }
		    return new MultiTweener(regenAnimations);
	    }

	    /// <summary>
	    /// Scales the object from its current scale to 1 over 0.25 seconds with a bouncing ease;
	    /// both overloads build the same tween.
	    /// </summary>
	    public Tweener GetRespawnAnimationForSprite( PooledObject spriteObj ) {
		    return new UniformLocalScaleTweener(spriteObj.transform, 1.0f).SetDuration(0.25f).SetEasingCurve(Tweener.EasingCurve.OUT_BOUNCE);
	    }
	    public Tweener GetRespawnAnimationForSprite( PooledSprite spriteObj ) {
		    return new UniformLocalScaleTweener(spriteObj.transform, 1.0f).SetDuration(0.25f).SetEasingCurve(Tweener.EasingCurve.OUT_BOUNCE);
	    }

	    /// <summary>
	    /// Works column by column from the bottom row up. gravOffset counts how far the next
	    /// movable tile falls, and nonBlockerDrops counts how many of those rows are blockers.
	    /// Example: with an empty bottom cell and a blocker above it, a tile above that has
	    /// gravOffset 2; its landing cell is empty, so it falls two rows. Returns true if any empty
	    /// square was seen or any tile was moved, and stores every tween in gravityResult.
	    /// </summary>
	    public bool PerformGravity(out GravityAnimResult gravityResult) {
			bool  hasGravityEffect = false;
			List<Tweener> animationList = new List<Tweener>(); 
			gravityResult = new GravityAnimResult();
			for(int i = 0; i < width; i++) {
				int world_i = i + offsetX; 

				int gravOffset = 0;
				int nonBlockerDrops = 0;
		    	for(int j = height-1; j >= 0; j--) { // from bottom to top
					// find empty gaps, if any, move everything down    

		        	int worldZero_j = j + offsetY;
		        	int tileIdx = i + j*width;
		        	int tile = tiles[tileIdx];
		        	bool isGridSquare = levelSection.IsTileGridSquare(world_i, worldZero_j);
		        	bool isEmpty = tile == -1 && isGridSquare;
		        	bool isBlocker = tile == 24 || MoldTileController.IsMold(tile) || TileGridResources.IsBlockerTile(tile);
					bool isCage = Game.Tiles.CageBlock.IsCageTile(tileIdx, this);

					// EMPTY GRID TILES AND GRID TILES WITH NO OCCUPANTS
		        	if(isEmpty) {
						// If a tile is directly under an empty one animate it to drop down, and if it was a droppabble thing? deal with that
						if(gravOffset > 0 && gravOffset != nonBlockerDrops) ApplyGravityEffect(world_i, worldZero_j, tileIdx, ref gravOffset, animationList, gravityResult, true);

						hasGravityEffect = true;
						gravOffset++;
					}

					// BLOCKERS AND EMPTY GRID TILES WITH OCCUPANTS
					else if(isBlocker) {
						// Blockers add to the fall distance because tiles above them may drop past
						// them; nonBlockerDrops lets the later branch tell such rows apart from
						// real gaps.
						gravOffset++;
						nonBlockerDrops++;
					}

					// EMPTY FLOATER (OFFSET > 0)
					// the below two cases are meant to process falling
					// pieces/things when ABOVE there is a gap somewhere

					// check now if something should drop
					// since a non-empty square is not a blocker...
					else if(gravOffset > 0) {

						// grid square not visible, it's an "out of grid tile" or a specialblock defined as immobile 
						if(!isGridSquare || (TileGridResources.IsSpecialBlock(tile) && !(TileGridResources.blockProperties[tile].affectedByGravity)) || isCage) {                    
							// Cells outside the grid, special blocks not affected by gravity, and
							// cages act as a floor, so tiles above them start counting from zero
							// again.
							gravOffset = 0;
						}
						
						// NO DROPOUT SQUARES (can only fall on other blockers underneath)
						else {
							if(nonBlockerDrops == 0) {			
								ApplyGravityEffect(world_i, worldZero_j, tileIdx, ref gravOffset, animationList, gravityResult);                   
							}
							// Has blockers underneath -> need to check dropout stuff
							else {
								// Steps the landing row back up while it holds a blocker. Example:
								// with a blocker directly below, gravOffset 1 drops to 0 and the
								// tile stays put.
								int tileUnder = tiles[tileIdx + gravOffset*width];
								while(tileUnder == 24 || MoldTileController.IsMold(tileUnder) || TileGridResources.IsBlockerTile(tileUnder)) {
									gravOffset--;
									nonBlockerDrops--;
									tileUnder = tiles[tileIdx + gravOffset*width];
								}
								if(gravOffset > 0) {
									ApplyGravityEffect(world_i, worldZero_j, tileIdx, ref gravOffset, animationList, gravityResult);                   
								}
							}
							hasGravityEffect = true;
						}
					}
				}
			}
			gravityResult.allGravityTweeners = animationList;
			return hasGravityEffect;
	    }

        // Slimes can only fall out of non-BgTile, so only slimes in the most bottom row will fall out.
        // The column of this slime does not contain other slimes.
		public bool IsMostBottomNonEmptyBgTile(int idx) {
            // Looks up the column's lowest background block of type TileGridSquare and reports
            // whether idx is exactly that cell. Example: width 6, idx 45 is column 3; if row 7 is
            // the lowest grid square, 7 * 6 + 3 = 45 and the result is true.
            int col = idx % width;

            // loop to search for the bottom most non-empty bgtile
            for (int j = height -1; j >= 0; j--) {
				BgBlock bgBlock = levelSection.backgroundLayer.bgTiles.GetBlockAt(col + offsetX, j + offsetY);                
				if (bgBlock.blockInfo.blockType == BgBlockType.TileGridSquare) {
                    int bottomNonEmptyBgTileId = j * width + col;
                    if (bottomNonEmptyBgTileId == idx) {
                        return true;
                    }
					break;
				}
			}
            return false;
		}

	    // gravOffset is passed as a reference so it can be modified if this slime 'dropouts' due to  the presence of a floating tile 
	    private void ApplyGravityEffect(int world_i, int world_j, int tileIdx, ref int gravOffset, List<Tweener> animationList, GravityAnimResult gravityResult, bool itemGavityEffect = false) {           
			int oldAniCount = animationList.Count; 

			bool dropout = false;
			int originalTile = tiles[tileIdx];
			Tweener slimeGravityTweener = null;
			
			if(itemGavityEffect) {
				ApplyItemGravityEffect(world_i, world_j, tileIdx, gravOffset, animationList);
			}
			else {
				dropout = levelSection.fallingTileController.CheckForTileDropOut(this, tileIdx, tiles, tileSprites, ref gravOffset, gravityResult);
				slimeGravityTweener = ApplySingleGravityEffect(world_i, world_j, tileIdx, gravOffset, animationList, dropout);
			}
			
			// Store the gravity animations associated with tileIdx, for effects in the matchquenece
			if(!gravityResult.tileIdxToGravityTweeners.ContainsKey(tileIdx)) {
				gravityResult.tileIdxToGravityTweeners.Add(tileIdx, new List<Tweener>());
			}
			gravityResult.tileIdxToGravityTweeners[tileIdx].AddRange(animationList.GetRange(oldAniCount, animationList.Count - oldAniCount));
			
			gravityResult.tileDropHeights.Add(tileIdx, gravOffset);

			if(dropout) {
				// The destination index is computed from the gravOffset the controller may have
				// adjusted.
				int gravityDestIdx = tileIdx + (gravOffset)*width;
				levelSection.fallingTileController.AddPendingFTDropout(this, tileIdx, originalTile, gravityDestIdx, tileSprites, slimeGravityTweener, animationList, gravityResult);
			}
		}

	    /// <summary>
	    /// Moves any item first, then the tile. The destination sprite is placed back at the source
	    /// cell's world position and tweened down, so the move is seen as a fall. Returns that
	    /// tween, or null when the destination has no sprite.
	    /// </summary>
	    private Tweener ApplySingleGravityEffect(int world_i, int world_j, int tileIdx, int gravOffset, List<Tweener> animationList, bool dropout) {
		    ApplyItemGravityEffect(world_i, world_j, tileIdx, gravOffset, animationList);
		    
		    int gravityDestIdx = tileIdx + (gravOffset)*width;

		    DropTile(tileIdx, gravityDestIdx, (world_i - offsetX), gravOffset, dropout);
		    
		    PooledSprite spriteObj = tileSprites[gravityDestIdx];
		    if(null != spriteObj) {
				spriteObj.transform.position = levelSection.WorldPositionForTile(world_i, world_j);
				Tweener gravityTween = GetTileGravityTween(spriteObj.transform, world_i, world_j + gravOffset, gravOffset);
			    animationList.Add(gravityTween);
			    return gravityTween;
		    }
		    return null;
	    }
	    /// <summary>
	    /// Shortens the item's fall in four passes: it stops above the first blocker or mold cell
	    /// within the range, backs off while the landing cell holds another item or the value 24,
	    /// stops above any step the background layer marks as blocked, and then backs off again for
	    /// items or 24. The item moves and gets a tween only if a positive distance remains.
	    /// </summary>
	    private void ApplyItemGravityEffect(int world_i, int world_j, int tileIdx, int gravOffset, List<Tweener> animationList) {
		    // at the same time, drop any items in this column
		    BgBlock itemBlock = levelSection.GetBlockFromItemOverlay(world_i, world_j); 

		    // check if the itemblock is gravity-affected
		    if(itemBlock != null && itemBlock.blockInfo.itemProperties != null && itemBlock.blockInfo.itemProperties.Gravity) {

			    // search for blockers that collide with the item, 
			    int DropLength = gravOffset;

			    for(int i = 0; i <= DropLength; i ++) {
				    int tilegridIdxToCheck = world_j + i;
				    // The row is rebuilt as a world index with the background layer width and then
				    // converted to a local index into tiles.
				    int tileIdxToCheck = WorldIdxToLocal(tilegridIdxToCheck * levelSection.backgroundLayer.width + world_i, levelSection.backgroundLayer);
				    int tilegridItem = tiles[tileIdxToCheck];
				    bool itemCollidesWithBlocker = MoldTileController.IsMold(tilegridItem) || TileGridResources.IsBlockerTile(tilegridItem);

				    if(itemCollidesWithBlocker) {
					    // i starts at 0, the item's own cell, so a blocker there leaves DropLength
					    // at -1 and the item does not move.
					    DropLength = i-1;
					    break;
				    }
			    }
			    while(DropLength > 0) {
				    int tilegridIdxToCheck = world_j + DropLength;
				    int tilegridItem = tiles[tileIdx];

				    bool itemCollidesWithOtherItem = levelSection.GetBlockFromItemOverlay(world_i, tilegridIdxToCheck) != null;
				    bool itemCollidesWithMold = tilegridItem == 24;
				    if(itemCollidesWithOtherItem || itemCollidesWithMold) {
					    DropLength--;
					    continue;
				    }
				    else break;
			    }
			    // this is to make sure item can still drop if it was going to be hindered by a pathbit that is now covered by an item
			    // and made sure the item doesn't fly past its destination due to an item that is moved up
			    if(DropLength > 0) {
				    for(int j = 1; j <= DropLength; j ++) {
					    int tilegridIdxToCheck = world_j + j;
					    bool pathbit = levelSection.backgroundLayer.BlocksPath(world_i, tilegridIdxToCheck-1, world_i, tilegridIdxToCheck, false, true);
					    if(pathbit) {
						    DropLength = j-1;
						    break;
					    }
				    }
				    // second round in case there are now stacked things due to pathbits that are now blocked off
				    while(DropLength > 0) {
					    int tilegridIdxToCheck = world_j + DropLength;
					    int tileIdxToCheck = WorldIdxToLocal(tilegridIdxToCheck * levelSection.backgroundLayer.width + world_i, levelSection.backgroundLayer);
					    int tilegridItem = tiles[tileIdxToCheck];

					    bool itemCollidesWithOtherItem = levelSection.GetBlockFromItemOverlay(world_i, tilegridIdxToCheck) != null;
					    bool itemCollidesWithMold = tilegridItem == 24;
					    if(itemCollidesWithOtherItem || itemCollidesWithMold) {
						    DropLength--;
						    continue;
					    }
					    else break;
				    }
				    if(DropLength > 0) {
					    levelSection.ChangeItemLocation(itemBlock, world_i, world_j + DropLength, false);
					    animationList.Add(GetTileGravityTween(itemBlock.spriteObj.transform, world_i, world_j + DropLength, DropLength));            
				    }
			    }
		    }
	    }

	    public Tweener GetTileGravityTween(Transform objTransform, int dest_i, int dest_j, int fallHeight) {
		    // Each row of fall takes a tenth of the slime drop duration, at constant speed.
		    // Example: a drop duration of 1.0 and a fall of 3 rows give 0.3 seconds.
		    float stepDuration = levelSection.slimeBehavior.slimeDropDuration / 10.0f;
		    Vector3 dest_position = TileGridResources.LocalPositionForTile(dest_i, dest_j, true);

		    return new LocalPositionTweener(objTransform, dest_position).SetDuration(stepDuration*fallHeight).SetEasingCurve(Tweener.EasingCurve.LINEAR);
	    }

	    #endregion
	    



		/// <summary>
		/// Captures the renderer so a FloatTweener can drive its transparency through this
		/// callback.
		/// </summary>
		private FloatTweener.FloatSetterCallback GetSpriteAlphaSetter(SpriteRenderer sprite) {  
			return (float val) => {
				SpriteRendererUtility.SetAlpha(sprite, val); 
				return;
			};
		}
		
		public int GetTileAt(int i, int j) {
			return tiles[i + j*width];
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so a cell counts as non-empty when it holds neither -1
		/// nor 24, or when it is not a tile-grid square at all.
		/// </summary>
		private bool TileIsNonEmpty(int i, int j) {
		   int val = tiles[i + j*width];
		   return val != -1 && val != 24 || !levelSection.IsTileGridSquare(offsetX + i, offsetY + j);
		}

		/// <summary>
		/// True as soon as any cell holds an id other than -1 that is below 16.
		/// </summary>
		public bool HasClearableTilesLeft() {
			int numTiles = width * height;
			int val = -1;
			for(int i = 0; i < numTiles; i++) {
				val = tiles[i];
				if(val != -1 && val < 16) {
					return true;
				}
			}
			return false;
		}

		public int GetTileAtIdx(int idx) {
			return tiles[idx];
		}
		
		/// <summary>
		/// Integer division rounds toward the top-left cell. Example: offsetX 2 and width 7 give
		/// column 5.
		/// </summary>
		public int[] WorldCenter { get { return new int[]{ offsetX + width/2, offsetY + height/2 }; } }

		public void MarkTileCleared(int i, int j) {  
			MarkTileCleared(i + j*width);
		}

        public void MarkTileCleared(int tileIdx) {
            checkTiles[tileIdx] = true;
        }

        public bool IsTileMarkedAsCleared(int tileIdx) {
            return checkTiles[tileIdx];
        }

		/// <summary>
		/// Removes from the list each colour that no cell holds, with empty cells excluded from the
		/// count. The list is changed in place.
		/// </summary>
		public void RemoveColorsNotOnBoard(ref List<int> colorsToCheck) {
			Dictionary<int,int> tileAmounts = GetTileAmounts(new List<int>{-1});
			List<int> missingColors = new List<int>();
			foreach(int color in colorsToCheck) {

				if(!tileAmounts.Keys.Contains(color) && !missingColors.Contains(color)) {
					missingColors.Add(color);
				} 
			}
			foreach(int color in missingColors) {
				if(colorsToCheck.Contains(color)) {
					colorsToCheck.Remove(color);
				}
			}
		}

	    public MultiTweener GravityRefill() {
		    return generatorController.GravityRefill();
	    }

	    /// <summary>
	    /// Splits the world index using the background layer width, then subtracts the offset.
	    /// Example: layer width 10, worldIdx 34 and offset (2,1) give local (2,2), which is index
	    /// 12 when width is 5. There is no bounds check.
	    /// </summary>
	    public int WorldIdxToLocal(int worldIdx, BgLayer bgLayer) {
            int worldX = worldIdx % bgLayer.width;
            int worldY = worldIdx / bgLayer.width;
            int localX = worldX - offsetX;
            int localY = worldY - offsetY;
            int localIdx = localX + localY * width;
            return localIdx;
	    }

        public void WorldIdxToXY(int worldIdx, BgLayer bgLayer, out int worldX, out int worldY) {
            worldX = worldIdx % bgLayer.width;
            worldY = worldIdx / bgLayer.width;
        }

	    /// <summary>
	    /// Inverse of WorldIdxToLocal. Example: width 5 and localIdx 12 give world (4,3), which is
	    /// 34 with a layer width of 10.
	    /// </summary>
	    public int LocalIdxToWorld(int localIdx, BgLayer bgLayer) {
            int worldX = localIdx % width + offsetX;
            int worldY = localIdx / width + offsetY;
            int worldIdx = worldX + worldY * bgLayer.width;
            return worldIdx;
	    }

        public void LocalIdxToWorldXY(int localIdx, BgLayer bgLayer, out int worldX, out int worldY) {
            int x = localIdx % width + offsetX;
            int y = localIdx / width + offsetY;
            worldX = x;
            worldY = y;
        }
    }
}

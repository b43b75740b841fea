/*
 * Holds one editable layer of integer tile codes in a row-major list and mirrors it on screen with
 * pooled sprites. While a tool stroke is in progress, edits go into a separate overlay keyed by
 * cell index. Reads through GetTileWithModifier prefer the overlay, and ApplyToolModifier folds it
 * into the main data when the stroke ends. Every write, to either store, records its index in a
 * dirty set, and UpdateSprites later respawns sprites only for those cells, picking each sprite
 * from the layer's placeable type and the tile code. The grid also round-trips through a
 * JSON-style dictionary and offers mask, rectangle, flood-fill and replace operations.
 */
using Game;
using Game.Tiles;
using LevelDesigner.Undo;
using System.Collections.Generic;
using UnityEngine;
using System;
using Util;

namespace LevelDesigner
{
    /// <summary>
    /// Tile code 0 means empty: most sprite lookups return null for it, and clears, emptiness
    /// checks and the mask tests treat any nonzero code as occupied.
    /// </summary>
    public class SpriteGrid : Grid
    {
        //Stores the state of the grid.
        private List<int> tileData;

        /**
         * Tool Modifier Grid:
         * 
         * While the user is drawing, it's possible to be continuously updating the
         * state of the grid. This isn't desirable because that would trash the undo
         * queue with a bunch of useless little steps. Instead... while the user is
         * drawing, we only ever write into the toolModifier dictionary, and then when the
         * user releases mouse 1 (or alternative mouse button) the [Tool] will call
         * ApplyToolModifier(), which copies everything in the tool modifier over into
         * the main tile data.
         */
        private Dictionary<int, int> toolModifier;
        /// <summary>
        /// Pooled sprite currently shown for each cell index; a cell with no entry shows nothing.
        /// </summary>
        private Dictionary<int, PooledSprite> tileSprites;
        /// <summary>
        /// Passed to TileGridResources when positioning each spawned sprite.
        /// </summary>
        public bool centerSprites;
        /// <summary>
        /// When set, each spawned sprite gets a uniform local scale of tileSize.
        /// </summary>
        public bool scaleSprites;

        /// <summary>
        /// Cell indices whose sprite may be stale, filled by every write and drained by
        /// UpdateSprites. Because it is a set, repeated writes to one cell between updates cost
        /// only one respawn.
        /// </summary>
        private HashSet<int> dirtySprites = new HashSet<int>();

        public SpriteGrid(SectionViewLogic sectionViewLogic, int width, int height, Placeable.Type placeableType, int sortingOrder = 0, bool centerSprites = false, bool scaleSprites = false) :
            base(sectionViewLogic, width, height, placeableType, sortingOrder)
        {
            this.centerSprites = centerSprites;
            this.scaleSprites = scaleSprites;
            // Pre-sized and zero-filled so every index from 0 to width*height-1 can be assigned
            // directly; a 4x3 grid starts with 12 entries of 0.
            tileData = new List<int>(width * height);
            for (int i = 0; i < (width * height); i++)
            {
                tileData.Add(0);
            }

            // The capacity is only a hint; the overlay starts empty.
            toolModifier = new Dictionary<int, int>(width * height);
            tileSprites = new Dictionary<int, PooledSprite>(width * height);
        }

        /// <summary>
        /// Writes the committed data directly, bypassing the overlay. If the overlay holds this
        /// index, the displayed value stays the overlay's until that entry is cleared or applied.
        /// </summary>
        public void SetTile(int idx, int tile)
        {
            tileData[idx] = tile;
            dirtySprites.Add(idx);
        }
        public void SetTile(int i, int j, int tile)
        {
            SetTile(Idx(i, j), tile);
        }
        public void SetTile(int[] pos, int tile)
        {
            SetTile(pos[0], pos[1], tile);
        }

        /// <summary>
        /// Sets the overlay value without touching tileData. Storing 0 is an explicit empty that
        /// hides the committed tile, unlike ClearToolModifierTile, which removes the entry so the
        /// committed tile shows again.
        /// </summary>
        public void SetToolModifierTile(int idx, int tile)
        {
            toolModifier[idx] = tile;
            dirtySprites.Add(idx);
        }
        public void SetToolModifierTile(int i, int j, int tile)
        {
            SetToolModifierTile(Idx(i, j), tile);
        }
        public void SetToolModifierTile(int[] pos, int tile)
        {
            SetToolModifierTile(Idx(pos[0], pos[1]), tile);
        }
        public void ClearToolModifierTile(int idx)
        {
            toolModifier.Remove(idx);
            dirtySprites.Add(idx);
        }
        public void ClearToolModifierTile(int i, int j)
        {
            ClearToolModifierTile(Idx(i, j));
        }
        public void ClearToolModifierTile(int[] pos)
        {
            ClearToolModifierTile(Idx(pos[0], pos[1]));
        }
        /// <summary>
        /// Marks every overlay cell dirty before clearing, because once the keys are gone those
        /// cells would keep showing overlay sprites.
        /// </summary>
        public void ClearAllToolModifierTiles()
        {
            foreach (KeyValuePair<int, int> kvp in toolModifier)
            {
                dirtySprites.Add(kvp.Key);
            }
            toolModifier.Clear();
        }

        /// <summary>
        /// Zeroes committed tiles under the nonzero cells of a selection mask and returns how many
        /// changed. The mask rectangle is clipped to the grid first: for a mask at x=-2 with width
        /// 5 on a 10-wide grid, columns 0 to 2 are scanned and mask columns 2 to 4 are read.
        /// </summary>
        public int ClearTilesWithMask(SpriteGridSelection selectionMask)
        {
            int usedX0 = selectionMask.x;
            int usedX1 = selectionMask.x + selectionMask.width;
            int usedY0 = selectionMask.y;
            int usedY1 = selectionMask.y + selectionMask.height;

            usedX0 = Mathf.Clamp(usedX0, 0, this.width);
            usedX1 = Mathf.Clamp(usedX1, 0, this.width);
            usedY0 = Mathf.Clamp(usedY0, 0, this.height);
            usedY1 = Mathf.Clamp(usedY1, 0, this.height);

            int numCleared = 0;
            for (int y = usedY0; y < usedY1; ++y)
            {
                // Start of row y in the flat list; adding x gives the cell index.
                int startIndex = Idx(0, y);
                for (int x = usedX0; x < usedX1; ++x)
                {
                    // The mask lookup subtracts the mask's own origin, so the offset into the mask
                    // stays correct even when the rectangle was clamped on the low side.
                    if (selectionMask.GetTile(x - selectionMask.x, y - selectionMask.y) != 0)
                    {
                        // Only nonzero cells are counted, so already-empty cells under the mask
                        // neither become dirty nor raise the count.
                        if (GetTile(startIndex + x) != 0)
                        {
                            SetTile(startIndex + x, 0);
                            ++numCleared;
                        }
                    }
                }
            }
            return numCleared;
        }

        /// <summary>
        /// Uses the same clipping and mask test as ClearTilesWithMask, but removes overlay entries
        /// instead, revealing the committed tiles beneath.
        /// </summary>
        public void ClearToolModifierWithMask(SpriteGridSelection selectionMask)
        {
            int usedX0 = selectionMask.x;
            int usedX1 = selectionMask.x + selectionMask.width;
            int usedY0 = selectionMask.y;
            int usedY1 = selectionMask.y + selectionMask.height;

            usedX0 = Mathf.Clamp(usedX0, 0, this.width);
            usedX1 = Mathf.Clamp(usedX1, 0, this.width);
            usedY0 = Mathf.Clamp(usedY0, 0, this.height);
            usedY1 = Mathf.Clamp(usedY1, 0, this.height);

            for (int y = usedY0; y < usedY1; ++y)
            {
                int startIndex = Idx(0, y);
                for (int x = usedX0; x < usedX1; ++x)
                {
                    if (selectionMask.GetTile(x - selectionMask.x, y - selectionMask.y) != 0)
                    {
                        ClearToolModifierTile(startIndex + x);
                    }
                }
            }
        }

        /// <summary>
        /// rect is {x, y, width, height} and its end is exclusive after clipping, so {8, 0, 5, 2}
        /// on a 10-wide grid clears columns 8 and 9 of rows 0 and 1.
        /// </summary>
        public override void ClearToolModifierInRect(int[] rect)
        {
            int usedX0 = rect[0];
            int usedX1 = rect[0] + rect[2];
            int usedY0 = rect[1];
            int usedY1 = rect[1] + rect[3];

            usedX0 = Mathf.Clamp(usedX0, 0, this.width);
            usedX1 = Mathf.Clamp(usedX1, 0, this.width);
            usedY0 = Mathf.Clamp(usedY0, 0, this.height);
            usedY1 = Mathf.Clamp(usedY1, 0, this.height);

            for (int y = usedY0; y < usedY1; ++y)
            {
                int startIndex = y * this.width;
                for (int x = usedX0; x < usedX1; ++x)
                {
                    ClearToolModifierTile(startIndex + x);
                }
            }
        }

        /// <summary>
        /// Only nonzero cells are zeroed and marked dirty, so clearing an empty grid queues no
        /// sprite work. The overlay is left as it is.
        /// </summary>
        public void ClearAllTiles()
        {
            for (int i = 0; i < (width * height); i++)
            {
                int oldTile = tileData[i];
                if (oldTile != 0)
                {
                    tileData[i] = 0;
					dirtySprites.Add(i);
                }
            }
        }

        /// <summary>
        /// Fills the overlay over an inclusive box between two corners given in any order. Corners
        /// {5,1} and {2,3} cover columns 2 to 5 and rows 1 to 3, twelve cells. The coordinates are
        /// used as given, without clamping.
        /// </summary>
        public void SetToolModifierRectangle(int[] startPos, int[] endPos, int tile)
        {
            int[] normalizedStart = new int[] {Mathf.Min(startPos[0], endPos[0]), Mathf.Min(startPos[1], endPos[1])};
            int[] normalizedEnd = new int[] { Mathf.Max(startPos[0], endPos[0]), Mathf.Max(startPos[1], endPos[1]) };

            for (int y = normalizedStart[1]; y <= normalizedEnd[1]; ++y)
            {
                for (int x = normalizedStart[0]; x <= normalizedEnd[0]; ++x)
                {
                    SetToolModifierTile(x, y, tile);
                }
            }
        }

        /** Copy the contents of the tool modifier into the main tile data, then clear
         * the tool modifier.
         */
        public void ApplyToolModifier()
        {
            // Each overlay key is marked dirty as its value is copied, including explicit 0
            // entries, which erase the committed tile.
            foreach(KeyValuePair<int, int> kvp in toolModifier)
            {
                dirtySprites.Add(kvp.Key);
			    tileData[kvp.Key] = kvp.Value;
            }
            // After the clear, reads fall through to the now-updated tileData, so the display does
            // not change at this step.
            toolModifier.Clear();
        }

        /// <summary>
        /// Replaces the cell's sprite rather than updating it: any existing pooled sprite goes back
        /// to the pool first, then a new one is spawned if the cell needs a sprite. The dictionary
        /// entry is removed only when no new sprite follows; otherwise it is overwritten below.
        /// </summary>
        private void UpdateSpriteForTile(int i, int j, int idx, Sprite sprite)
        {
            PooledSprite pooledSprite;
            if (tileSprites.TryGetValue(idx, out pooledSprite))
            {
                spritePool.DestroySprite(pooledSprite);
                if (sprite == null)
                {
                    tileSprites.Remove(idx);
                }
            }
            
            if (sprite != null)
            {
                // The position comes from TileGridResources using this grid's centring flag, and
                // the sprite is drawn at the layer's sortingOrder.
                PooledSprite newPooledSprite = spritePool.SpawnSprite(sprite, TileGridResources.LocalPositionForTile(i, j, this.centerSprites), sortingOrder);
                if (this.scaleSprites)
                {
                    newPooledSprite.transform.SetUniformLocalScale(TileGridResources.tileSize);
                }
                // Slime tiles are tinted by colour preset. Codes from 1 to the preset count index
                // the active level's colour list from zero, so tile 3 takes colors[2]. Codes
                // outside that range keep the sprite's own colour.
                if (this.placeableType == Placeable.Type.SlimeTile)
                {
                    var globalPerLevelColorPreset = App.StaticGameData.CharacterColorPresetCfg.globalPerLevelColorPresetCount;
                    var colors = CharacterColorPresetConfig.GetCharacterColorsForActiveLevelScene();
                    // Read through the overlay, so a tile being drawn is tinted for its pending
                    // code, matching the sprite chosen in GetSpriteForTile.
                    int tile = this.GetTileWithModifier(idx);
                    if (tile > 0 && tile <= globalPerLevelColorPreset)
                    {
                        newPooledSprite.spriteRendererComponent.color = colors[tile - 1];
                    }
                }
                tileSprites[idx] = newPooledSprite;
            }
        }

        /// <summary>
        /// Overlay entries win even when they hold 0; only indices absent from the overlay fall
        /// back to the committed data.
        /// </summary>
        public int GetTileWithModifier(int idx)
        {
            int tile;
            if (!toolModifier.TryGetValue(idx, out tile))
            {
                tile = tileData[idx];
            }
            return tile;
        }

        public override void UpdateSprites()
        {
			// The early return keeps frames with no edits free of work.
			if (dirtySprites.Count == 0)
			{
				return;
			}

			foreach (int idx in dirtySprites)
			{
				// Turns the index back into column and row: with width 10, index 23 is column 3,
				// row 2.
				int i = idx % width;
				int j = idx / width;
				UpdateSpriteForTile(i, j, idx, GetSpriteForTile(idx));
			}
			// Cleared only after the loop, since modifying a HashSet while enumerating it throws.
			dirtySprites.Clear();
        }

        /// <summary>
        /// Maps the displayed tile code to a sprite by the layer's placeable type, so one code can
        /// mean different things on different layers. Within a listed type, unlisted codes give no
        /// sprite; types not listed show unknownTileSprite for every nonzero code.
        /// </summary>
        private Sprite GetSpriteForTile(int idx)
        {
            int tile = GetTileWithModifier(idx);
            switch(placeableType)
            {
                case Placeable.Type.BackgroundTile:
                    switch (tile)
                    {
                        case 0:
                            return null;
                        case 1:
                            return sectionViewLogic.blockingSquareSprite;
                        case 2:
                            return sectionViewLogic.backgroundTileSprite;
                        case 7:
                            return sectionViewLogic.laneSquareSprite;
                        case 8:
                            return sectionViewLogic.laneCharacterSprite;
                        default:
                            return null;
                    }
                case Placeable.Type.SlimeTile:
                    switch(tile)
                    {
                        case 0:
                            return null;
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                            return sectionViewLogic.slimeSprite;
                        case 15:
                            return sectionViewLogic.randomSlimeSprite;
                        case 23:
                            return sectionViewLogic.generatorSprite;
                        case 24:
                            return sectionViewLogic.passthroughSprite;

                        case 25:
                        case 26:
                        case 27:
                        case 28:
                        case 29:
                        case 30:
                        case 31:
                        case 32:
                            return TileGridResources.GetSpriteForTile(tile);

                        case 33:
                            return sectionViewLogic.generatorFT50Sprite;
                        case 34:
                            return sectionViewLogic.generatorFT40Sprite;
                        case 35:
                            return sectionViewLogic.generatorFT25Sprite;
                        case 36:
                            return sectionViewLogic.generatorFT10Sprite;
                        default:
                            return null;
                    }
                case Placeable.Type.Selection:
                    switch(tile)
                    {
                        case 0:
                            return null;
                        case 1:
                            return sectionViewLogic.selectionSprite;
                        default:
                            return null;
                    }
                case Placeable.Type.Item:
                    switch(tile)
                    {
                        case 0:
                            return null;
                        case 9:
                            return sectionViewLogic.itemBombSprite;
                        case 10:
                            return sectionViewLogic.itemHBombSprite;
                        case 11:
                            return sectionViewLogic.itemVBombSprite;
                        default:
                            return null;
                    }
                case Placeable.Type.Modifier:
                    switch (tile)
                    {
                        case 0:
                            return null;
                        case 12:
                            return sectionViewLogic.itemFloodStarSprite;
                        default:
                            return null;
                    }
                // Tutorial layers use the code as a one-based index into the sprite array, so code
                // 1 selects element 0.
                case Placeable.Type.TutorialPath1:
                case Placeable.Type.TutorialPath2:
                case Placeable.Type.TutorialPath3:
                case Placeable.Type.TutorialPath4:
                    return tile == 0 ? null : sectionViewLogic.tutorialHelperSprites[tile - 1];
                case Placeable.Type.TutorialFocus1:
                case Placeable.Type.TutorialFocus2:
                case Placeable.Type.TutorialFocus3:
                case Placeable.Type.TutorialFocus4:
                    return tile == 0 ? null : sectionViewLogic.tutorialFocusSprites[tile - 1];
                case Placeable.Type.Hider:
                case Placeable.Type.Cage:
                case Placeable.Type.Cover:
                case Placeable.Type.Obscurity:
                    return tile == 0 ? null : TileGridResources.GetSpriteForTile(tile);
                case Placeable.Type.Treasure:
                    // The code is cast to the background block enum. Definite treasure blocks draw
                    // their own tile sprite, while possible ones show an icon chosen by treasure
                    // group.
                    if (TreasureBlock.IsDefiniteTreasureBlock((Game.Tiles.BgBlockType)tile))
                        return TileGridResources.GetSpriteForTile(tile);
                    else if(TreasureBlock.IsPossibleTreasureBlock((Game.Tiles.BgBlockType)tile))
                        return sectionViewLogic.possibleTreasureIconSpritesheet[(int)TreasureBlock.BlockIDToTreasureGroup(tile)];
                    else
                        return null;
                case Placeable.Type.FTSpawner:
                    switch (tile)
                    {
                        case 38:
                            return sectionViewLogic.definiteFTSpawnSprite;
                        case 39:
                            return sectionViewLogic.possibleFTSpawnSprite;
                        default:
                            return null;
                    }
                default:
                    return (tile == 0 ? null : sectionViewLogic.unknownTileSprite);
            }
        }

        /// <summary>
        /// The dictionary holds the live tileData list, not a copy, so later edits to the grid show
        /// through a dictionary that is kept around. centerSprites and scaleSprites are not
        /// written.
        /// </summary>
        public override Dictionary<string, object> SerializeToJSONDict()
        {
            return new Dictionary<string, object>() {
                {"width", this.width},
                {"height", this.height},
                {"sortingOrder", this.sortingOrder},
                {"tileData", this.tileData},
                {"visible", this.visible},
                {"placeableType", (int)this.placeableType},
            };
        }

        /// <summary>
        /// Logs an error and returns null for a non-positive width or height or missing tile data.
        /// Missing visible and sortingOrder fall back to true and 0, and a missing placeableType
        /// falls back to enum value 0.
        /// </summary>
        public static SpriteGrid DeserializeFromJSONDict(SectionViewLogic sectionView, Dictionary<string, object> jsonDict)
        {
            int width = SerializerUtility.IntFromDict(jsonDict, "width", 0);
            int height = SerializerUtility.IntFromDict(jsonDict, "height", 0);
            var visible = SerializerUtility.BoolFromDict(jsonDict, "visible", true);
            var sortingOrder = SerializerUtility.IntFromDict(jsonDict, "sortingOrder", 0);
            var placeableType = (Placeable.Type)SerializerUtility.IntFromDict(jsonDict, "placeableType", 0);
            var tileData = SerializerUtility.IntListFromDict(jsonDict, "tileData");

            if (width <= 0)
            {
                Debug.LogError("Deserializer: Invalid sprite grid width '" + width + "'. Aborting.");
                return null;
            }
            if (height <= 0)
            {
                Debug.LogError("Deserializer: Invalid sprite grid height '" + height + "'. Aborting.");
                return null;
            }
            if (tileData == null)
            {
                Debug.LogError("Deserializer: Invalid or missing sprite grid tile data. Aborting.");
                return null;
            }

            // Built with the default centring and scaling, since those flags are not part of the
            // saved data.
            SpriteGrid newGrid = new SpriteGrid(sectionView, width, height, placeableType, sortingOrder);
            newGrid.Visible = visible;
            // Loading through SetTile marks each nonzero cell dirty, so those cells get sprites on
            // the next UpdateSprites.
            newGrid.SetTileData(tileData);
            return newGrid;
        }

        /** Used for initializing a grid loaded from a file. */
        void SetTileData(List<int> sourceData)
        {
            // Copies by index and skips values equal to the current ones, so cells that stay 0 are
            // not marked dirty.
            for (int i = 0; i < sourceData.Count; ++i)
            {
                int tile = sourceData[i];
                if (this.tileData[i] != tile)
                    SetTile(i, tile);
            }
        }

        public int GetTile(int idx)
        {
            return tileData[idx];
        }

        public int GetTile(int i, int j)
        {
            // Row-major layout: cell (i, j) lives at i + j*width, the same layout UpdateSprites
            // decodes.
            return tileData[i + (j * width)];
        }

        public int GetTile(int[] pos)
        {
            return GetTile(pos[0], pos[1]);
        }

        public int[] GetClampedPosition(int[] in_pos)
        {
            // Clamps to the last valid column and row: on a 10x8 grid, {-3, 12} becomes {0, 7}.
            return new int[]{ Mathf.Clamp(in_pos[0], 0, width - 1), Mathf.Clamp(in_pos[1], 0, height - 1) };
        }

        public int[] GetUsedBounds(int[] initialRect = null)
        {
            // Reads the committed data only; overlay entries do not widen the bounds.
            return GridUtility.GetUsedBounds(this.tileData, this.width, this.height, initialRect);
        }
        public SpriteGridSelection MakeSelection(int[] usedRect, bool active)
        {
            // An inactive request yields null instead of a selection.
            if (active)
            {
                return new SpriteGridSelection(this, usedRect);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Stops at the first nonzero committed tile; the overlay is not consulted.
        /// </summary>
        public bool HasNonEmptyTiles()
        {
            for (int i = 0; i < this.width * this.height; ++i)
            {
                if (this.tileData[i] != 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Flood-selects the 4-connected region of committed cells whose code equals c, starting at
        /// (i, j). visitedTiles records every cell examined, matching or not, so each cell is
        /// tested once and the recursion ends. If the start cell does not match, nothing is
        /// selected. Both sets are supplied by the caller and filled in place.
        /// </summary>
        public void WandSelectTiles(int i, int j, int c, HashSet<int> visitedTiles, HashSet<int> selectedTiles)
        {
            int idx = Idx(i, j);
            if (!visitedTiles.Add(idx))
            {
                return;
            }

            int cellColor = this.tileData[idx];
            if (cellColor != c)
            {
                return;
            }

            selectedTiles.Add(idx);

            // Add to selectedCells if
            // within bounds and cell is L/R/U/D to a cell that was already in selectedCells and cell.color == color
            // if it is in visitedCells, skip it

            if (i > 0)                      WandSelectTiles(i - 1, j,       c, visitedTiles, selectedTiles);    //Left
            if (j > 0)                      WandSelectTiles(i,     j - 1,   c, visitedTiles, selectedTiles);    //Up
            if (i < this.width - 1)         WandSelectTiles(i + 1, j,       c, visitedTiles, selectedTiles);    //Right
            if (j < this.height - 1)        WandSelectTiles(i,     j + 1,   c, visitedTiles, selectedTiles);    //Down
        }

        /// <summary>
        /// Matching committed cells are overwritten through SetTile, so each is marked dirty; the
        /// default replacement of 0 erases them.
        /// </summary>
        public void ReplaceAllTilesOfType(HashSet<int> types, int replacementColor = 0)
        {
            for (int i = 0; i < this.tileData.Count; ++i)
            {
                if (types.Contains(this.tileData[i]))
                {
                    SetTile(i, replacementColor);
                }
            }
        }

        /// <summary>
        /// Single-code form of the set-based replace above.
        /// </summary>
        public void ReplaceAllTilesOfType(int type, int replacementColor = 0)
        {
            for (int i = 0; i < this.tileData.Count; ++i)
            {
                if (this.tileData[i] == type)
                {
                    SetTile(i, replacementColor);
                }
            }
        }

        /// <summary>
        /// Marks every cell dirty, so the next UpdateSprites respawns or removes each cell's sprite
        /// whether or not its tile changed.
        /// </summary>
        public void SetWholeGridDirty()
        {
            for (int i = 0; i < this.tileData.Count; ++i)
            {
                this.dirtySprites.Add(i);
            }
        }
    }
}

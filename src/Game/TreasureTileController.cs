/*
 * Turns the section's per-cell treasure IDs into treasure shapes on the treasure layer, with
 * hiders and sprites. Cells are row-major indices: x is idx % layerWidth and y is idx /
 * layerWidth, so with a width of 10, index 23 is cell (3, 2). Initialize groups the cells by ID
 * and fills each possible area through TryPlaceTreasure, which adds its shapes to definiteShapes.
 * SpawnSprites and GetTotalDefiniteTreasureShapeCount read that dictionary, so they only give
 * results after Initialize.
 */
using System.Collections.Generic;
using Game.Tiles;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Treasure of a section. Definite treasure cells come from the level file, one shape per
    /// treasure ID. Each possible-treasure area gets between minPossibleTreasureGenCount and
    /// maxPossibleTreasureGenCount random shapes sized by the section prefs; the rest of the area
    /// is emptied. Every treasure cell is put under a hider, and each shape gets one sprite.
    /// </summary>
    public class TreasureTileController
    {
        private OverlayTileLayer treasureLayer;
        private int layerWidth;
        /// <summary>
        /// Cells of each shape by treasure ID, in the order they were added; it holds shapes from
        /// the level file and generated ones alike.
        /// </summary>
        private Dictionary<int, List<int>> definiteShapes = new Dictionary<int, List<int>>();

        public void Initialize(LevelSection levelSection, OverlayTileLayer treasureLayer, List<int> treasureData, OverlayTileLayer hiderLayer)
        {
            this.treasureLayer = treasureLayer;
            layerWidth = levelSection.backgroundLayer.width;
            // Without this, IDs from an earlier section would stay taken and keep their cells.
            definiteShapes.Clear();

            Dictionary<int, List<int>> possibleAreas = new Dictionary<int, List<int>>();
            for (int idx = 0; idx < treasureData.Count; idx++)
            {
                int id = treasureData[idx];
                if (TreasureBlock.IsDefiniteTreasureBlock((BgBlockType)id))
                {
                    AddCell(definiteShapes, id, idx);
                }
                else if (TreasureBlock.IsPossibleTreasureBlock((BgBlockType)id))
                {
                    AddCell(possibleAreas, id, idx);
                }
            }

            SectionPrefs prefs = levelSection.sectionPrefs;
            foreach (KeyValuePair<int, List<int>> area in possibleAreas)
            {
                HashSet<int> freeCells = new HashSet<int>(area.Value);
                TreasureBlock.TreasureGroup group = TreasureBlock.BlockIDToTreasureGroup(area.Key);
                // The int overload of Random.Range excludes its maximum, so the +1 makes
                // maxPossibleTreasureGenCount reachable: min 1 and max 3 give 1, 2 or 3 shapes.
                int count = Random.Range(prefs.minPossibleTreasureGenCount, prefs.maxPossibleTreasureGenCount + 1);
                for (int n = 0; n < count; n++)
                {
                    // The first failed placement ends this area, and any remaining count is
                    // dropped.
                    if (!TryPlaceTreasure(freeCells, group, prefs))
                    {
                        break;
                    }
                }
                // Whatever no shape claimed is set to an empty square on the treasure layer.
                foreach (int idx in freeCells)
                {
                    treasureLayer.SpawnItem(idx % layerWidth, idx / layerWidth, BgBlockType.EmptySquare);
                }
            }

            // Generated shapes are in definiteShapes by now, so they get hiders too; a cell that
            // already has a Hider block keeps it.
            foreach (List<int> cells in definiteShapes.Values)
            {
                foreach (int idx in cells)
                {
                    BgBlock hider = hiderLayer.GetBlockAt(idx);
                    if (hider == null || hider.blockInfo.blockType != BgBlockType.Hider)
                    {
                        hiderLayer.SpawnItem(idx % layerWidth, idx / layerWidth, (BgBlockType)HiderBlock.HiderBlockIDBase);
                    }
                }
            }
        }

        public int GetTotalDefiniteTreasureShapeCount()
        {
            // The number of distinct shape IDs, from the file and generated.
            return definiteShapes.Count;
        }

        /// <summary>
        /// One sprite per shape, centred on its cells and stretched over them. It belongs to the
        /// shape's first cell, so the layer returns it with the other block sprites.
        /// </summary>
        public void SpawnSprites(LevelSection levelSection)
        {
            if (TreasureBlock.treasureSpritesheets == null)
            {
                return;
            }

            foreach (KeyValuePair<int, List<int>> shape in definiteShapes)
            {
                TreasureBlock.TreasureGroup group = TreasureBlock.BlockIDToTreasureGroup(shape.Key);
                // A group whose index is beyond the loaded sheets has no sheet and is skipped like
                // an empty one.
                Sprite[] sheet = (int)group < TreasureBlock.treasureSpritesheets.Count ? TreasureBlock.treasureSpritesheets[(int)group] : null;
                if (sheet == null || sheet.Length == 0)
                {
                    continue;
                }

                // The bounding box gives the scale, and the mean of the tile positions gives the
                // centre: cells (2, 5) and (3, 5) give a scale of 2 by 1, centred between the two
                // tiles.
                int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
                Vector3 center = Vector3.zero;
                foreach (int idx in shape.Value)
                {
                    int x = idx % layerWidth, y = idx / layerWidth;
                    minX = Mathf.Min(minX, x); maxX = Mathf.Max(maxX, x);
                    minY = Mathf.Min(minY, y); maxY = Mathf.Max(maxY, y);
                    center += TileGridResources.LocalPositionForTile(x, y);
                }
                center /= shape.Value.Count;

                // Sprite 0 of a sheet is the goal icon; the shapes of a group follow it.
                int shapeIdx = (shape.Key - TreasureBlock.TreasureBlockIDBase) % TreasureBlock.MaxShapeCountPerGroup;
                // With a MaxShapeCountPerGroup of 8, for example, an ID 10 above
                // TreasureBlockIDBase gives shapeIdx 2 and sprite 3.
                Sprite sprite = TreasureBlock.GetTreasureSpriteForGroupAndID(group, shapeIdx + 1);

                // For file shapes this is the lowest index, since the data is scanned in order;
                // for generated shapes it is the origin.
                BgBlock firstBlock = treasureLayer.GetBlockAt(shape.Value[0]);
                firstBlock.spriteObj = levelSection.SpawnPooledSprite(sprite, center, treasureLayer.spriteSortingOrder);
                firstBlock.spriteObj.transform.localScale = new Vector3(maxX - minX + 1, maxY - minY + 1, 1.0f);
            }
        }

        private static void AddCell(Dictionary<int, List<int>> cellsById, int id, int idx)
        {
            List<int> cells;
            // The list is created the first time an ID is seen.
            if (!cellsById.TryGetValue(id, out cells))
            {
                cells = new List<int>();
                cellsById[id] = cells;
            }
            cells.Add(idx);
        }

        /// <summary>
        /// Places one shape of random size where it fits wholly in the free cells, under the next
        /// treasure ID of the group not yet used. False when no size or ID fits.
        /// </summary>
        private bool TryPlaceTreasure(HashSet<int> freeCells, TreasureBlock.TreasureGroup group, SectionPrefs prefs)
        {
            int id = -1;
            int groupBase = TreasureBlock.TreasureBlockIDBase + (int)group * TreasureBlock.MaxShapeCountPerGroup;
            // The lowest ID in the group's range that no shape, from the file or placed earlier,
            // has taken yet.
            for (int k = 0; k < TreasureBlock.MaxShapeCountPerGroup && id < 0; k++)
            {
                if (!definiteShapes.ContainsKey(groupBase + k))
                {
                    id = groupBase + k;
                }
            }
            if (id < 0)
            {
                return false;
            }

            // Both bounds are inclusive, and the clamp keeps the size between 1 and MaxBlockSize
            // even if the prefs are out of that range.
            int w = Mathf.Clamp(Random.Range(prefs.minTreasureWidth, prefs.maxTreasureWidth + 1), 1, TreasureBlock.MaxBlockSize);
            int h = Mathf.Clamp(Random.Range(prefs.minTreasureHeight, prefs.maxTreasureHeight + 1), 1, TreasureBlock.MaxBlockSize);

            List<int> origins = new List<int>();
            // Every free cell that can be the lowest corner of a w by h rectangle; one is picked
            // at random.
            foreach (int idx in freeCells)
            {
                if (Fits(freeCells, idx, w, h))
                {
                    origins.Add(idx);
                }
            }
            if (origins.Count == 0)
            {
                return false;
            }

            int origin = origins[Random.Range(0, origins.Count)];
            for (int dy = 0; dy < h; dy++)
            {
                for (int dx = 0; dx < w; dx++)
                {
                    int idx = origin + dx + dy * layerWidth;
                    // Claimed cells leave the free set, so later shapes in the same area cannot
                    // overlap them.
                    freeCells.Remove(idx);
                    treasureLayer.SpawnItem(idx % layerWidth, idx / layerWidth, (BgBlockType)id);
                    AddCell(definiteShapes, id, idx);
                }
            }
            return true;
        }

        private bool Fits(HashSet<int> freeCells, int origin, int w, int h)
        {
            // This stops a rectangle from wrapping past the row end: x 8 with w 3 on a width of 10
            // gives 11 > 10. Cells outside the area, including rows above it, fail the free-cell
            // check below.
            if (origin % layerWidth + w > layerWidth)
            {
                return false;
            }
            for (int dy = 0; dy < h; dy++)
            {
                for (int dx = 0; dx < w; dx++)
                {
                    if (!freeCells.Contains(origin + dx + dy * layerWidth))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}

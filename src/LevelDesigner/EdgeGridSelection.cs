/*
 * Captures a rectangle of an edge grid as two lists of placeable indexes, one for top edges and
 * one for left edges, stored row by row with width entries per row. The copy constructor
 * duplicates both lists, and the usedRect constructor reads x, y, width and height in that order.
 * A selection can be written back by list position alone, or clipped to the grid and filtered by a
 * mask, either as edge blocks or as tool-modifier blocks after converting indexes to edge block
 * ids.
 */
using App;
using Game.Tiles;
using LevelDesigner.Undo;
using System.Collections.Generic;
using UnityEngine;

namespace LevelDesigner
{
    public class EdgeGridSelection : GridSelection
    {
        // Default data
        public List<int> topData;
        public List<int> leftData;

        /// <summary>
        /// Rectangle cell (j, i) lands at entry i*width + j; with width 4, cell (x+1, y+2) is entry
        /// 9.
        /// </summary>
        public EdgeGridSelection(EdgeGridEditor edgeGrid, int x, int y, int width, int height) : base(x, y, width, height) {
            this.topData = new List<int>(width * height);
            this.leftData = new List<int>(width * height);

            for (int i = 0; i < height; i++) {
                for (int j = 0; j < width; j++) {
                    topData.Add(edgeGrid.GetPlaceableIndex(x + j, y + i, true));
                    leftData.Add(edgeGrid.GetPlaceableIndex(x + j, y + i, false));
                }
            }
        }

        public EdgeGridSelection(EdgeGridEditor edgeGrid) : this(edgeGrid, 0, 0, edgeGrid.width, edgeGrid.height) { }

        public EdgeGridSelection(EdgeGridEditor edgeGrid, int[] usedRect) : this(edgeGrid, usedRect[0], usedRect[1], usedRect[2], usedRect[3]) { }

        public EdgeGridSelection(EdgeGridSelection otherSelection) : base(otherSelection.x, otherSelection.y, otherSelection.width, otherSelection.height) {
            this.topData = new List<int>(width * height);
            this.leftData = new List<int>(width * height);
            for (int i = 0; i < width * height; i++) {
                topData.Add(otherSelection.topData[i]);
                leftData.Add(otherSelection.leftData[i]);
            }
        }

        /// <summary>
        /// Set each edge in the selection onto the edgegrid
        /// </summary>
        public void ApplyToEdgeGridRaw(EdgeGridEditor edgeGrid) {
            // The list position is passed straight through as the edge index; the selection's x
            // and y play no part here.
            for (int i = 0; i < topData.Count; i++) {
                edgeGrid.SetEdgeBlock(i, true, topData[i]);
            }
            for (int i = 0; i < leftData.Count; i++) {
                edgeGrid.SetEdgeBlock(i, false, leftData[i]);
            }
        }

        /// <summary>
        /// Set each edge in the selection onto the edgegrid, but allow having a mask around the selection, thus allowing us to crop
        /// the selected set and anything outside the mask would just not placed onto the edgegrid.
        /// </summary>
        /// <param name="edgeGrid"></param>
        /// <param name="selectionMask"></param>
        public void ApplyToEdgeGridWithMask(EdgeGridEditor edgeGrid, SpriteGridSelection selectionMask) {
            // ix and iy convert selection coordinates into mask coordinates.
            int ix = this.x - selectionMask.x;
            int iy = this.y - selectionMask.y;

            // Columns and rows at negative grid coordinates are skipped: an x of -2 gives
            // loopStartX 2.
            int loopStartX = -Mathf.Min(this.x, 0);
            int loopStartY = -Mathf.Min(this.y, 0);

            int idx = Idx(loopStartX, loopStartY);

            int x = Mathf.Max(this.x, 0);
            int y = Mathf.Max(this.y, 0);

            // Counts the columns that fall on the grid: x -2 with width 5 on a 10-wide grid gives
            // 5 - 2 = 3 (columns 0 to 2), and x 8 with width 5 gives 10 - 8 = 2.
            int loopCountX = Mathf.Clamp(x + this.width, 0, edgeGrid.width) - (x + loopStartX);
            int loopCountY = Mathf.Clamp(y + this.height, 0, edgeGrid.height) - (y + loopStartY);

            if (loopCountX > 0 && loopCountY > 0) {
                for (int j = 0; j < loopCountY; j++) {
                    for (int i = 0; i < loopCountX; i++) {
                        int maskTile = selectionMask.GetTile(ix + loopStartX + i, iy + loopStartY + j);
                        // A zero mask cell leaves both edges of that grid cell as they were.
                        if (maskTile != 0) {
                            // Write a tile
                            edgeGrid.SetEdgeBlock(x + i, y + j, true, topData[idx + i]);
                            edgeGrid.SetEdgeBlock(x + i, y + j, false, leftData[idx + i]);
                        }
                    }
                    // Each list row holds width entries, so the start index moves a full row even
                    // when fewer columns were written.
                    idx += width;
                }
            }
        }

		/// <summary>
		/// Uses the same clipping and mask walk as ApplyToEdgeGridWithMask, but writes
		/// tool-modifier blocks.
		/// </summary>
		public void ApplyToEdgeGridToolModifierWithMask(EdgeGridEditor edgeGrid, SpriteGridSelection selectionMask)
		{
			int ix = this.x - selectionMask.x;
			int iy = this.y - selectionMask.y;

			int loopStartX = -Mathf.Min(this.x, 0);
			int loopStartY = -Mathf.Min(this.y, 0);

			int idx = Idx(loopStartX, loopStartY);

			int x = Mathf.Max(this.x, 0);
			int y = Mathf.Max(this.y, 0);

			int loopCountX = Mathf.Clamp(x + this.width, 0, edgeGrid.width) - (x + loopStartX);
			int loopCountY = Mathf.Clamp(y + this.height, 0, edgeGrid.height) - (y + loopStartY);

			if (loopCountX > 0 && loopCountY > 0)
			{
				for (int j = 0; j < loopCountY; j++)
				{
					for (int i = 0; i < loopCountX; i++)
					{
						int maskTile = selectionMask.GetTile(ix + loopStartX + i, iy + loopStartY + j);
						if (maskTile != 0)
						{
							// On a barrier grid, for example, stored index 3 becomes the
							// LightBarrier1 id before it is written.
							int tileId = topData[idx + i];

							// Write a tile
							edgeGrid.SetEdgeBlockToolModifier(x + i, y + j, true, edgeGrid.GetEdgeBlockIDFromPlaceableIndex(tileId));

							int leftTileId = leftData[idx + i];
							edgeGrid.SetEdgeBlockToolModifier(x + i, y + j, false, edgeGrid.GetEdgeBlockIDFromPlaceableIndex(leftTileId));
						}
					}
					idx += width;
				}
			}
		}
	}
}

/*
 * Stores blocking edges between tiles. Each tile owns only its top and left edge, so its right
 * edge is the next tile's left and its bottom edge is the top of the tile below. The data is a
 * flat, row-major list of width × height entries. Subclasses load it, spawn sprites and decide
 * path blocking, and the static factory builds the Barrier or Louver subclass for a layer type.
 */
using System.Collections.Generic;
using UnityEngine;
using Game.Tiles;

namespace Game
{
    /// <summary>
    /// One tile's two owned edges. Either one is null when there is no edge block.
    /// </summary>
    public class EdgeData
    {
        public EdgeBlock top;
        public EdgeBlock left;
    }

    public abstract class EdgeBlockLayer
    {
        protected LevelSection levelSection = null;
        protected int width = 0;
        protected int height = 0;
        protected List<EdgeData> data = null;

        public abstract EdgeBlockLayerType GetEdgeBlockLayerType();
        public abstract void SetFromFlatData(List<int> flatData);
        protected abstract void SpawnSprites();
        public abstract bool BlocksPath(int x0, int y0, int x1, int y1, bool heavyBlocker = false, bool pillarsBlock = true);

        protected abstract UnityEngine.Sprite GetEdgeBlockSprite(int edgeBlockType);

        protected EdgeBlockLayer() { }

        /// <summary>
        /// The index is row-major within this layer: x + y * Width.
        /// </summary>
        public EdgeData GetEdgeDataAtIdx(int worldIdx)
        {
            return data[worldIdx];
        }

        public static Vector3 EdgeBlockPosition(int i, int j, bool isLeft)
        {
            Vector3 v = TileGridResources.LocalPositionForTile(i, j);
            if (isLeft)
            {
                // LocalPositionForTile gives the tile's top-left corner, so a left edge's middle
                // is half a tile down from it, and a top edge's half a tile along X.
                v.y += TileGridResources.halfTileOffset.y;
            }
            else
            {
                // A top edge's middle is half a tile along X from the corner.
                v.x += TileGridResources.halfTileOffset.x;
            }
            return v;
        }

        /// <summary>
        /// Returns each edge sprite to the section's pool and clears the reference, so a second
        /// call passes over them.
        /// </summary>
        public void DestroySprites()
        {
            foreach (EdgeData d in data)
            {
                if (d.left != null && d.left.sprite != null)
                {
                    levelSection.DestroyPooledSprite(d.left.sprite);
                    d.left.sprite = null;
                }
                if (d.top != null && d.top.sprite != null)
                {
                    levelSection.DestroyPooledSprite(d.top.sprite);
                    d.top.sprite = null;
                }
            }
        }

        public int Width
        {
            get
            {
                return width;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
        }

        /// <summary>
        /// Any layer type other than Barrier or Louver returns null.
        /// </summary>
        public static EdgeBlockLayer CreateEdgeBlockLayer(EdgeBlockLayerType edgeBlockLayerType, LevelSection levelSection, int width, int height)
        {
            switch (edgeBlockLayerType)
            {
                case EdgeBlockLayerType.Barrier:
                    return new BarrierLayer(levelSection, width, height);
                case EdgeBlockLayerType.Louver:
                    return new LouverLayer(levelSection, width, height);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Unknown layer types fall back to the barrier grid name.
        /// </summary>
        public static string EdgeBlockLayerTypeToGridName(EdgeBlockLayerType layerType)
        {
            switch (layerType)
            {
                case EdgeBlockLayerType.Barrier:
                    return "barrierGrid";
                case EdgeBlockLayerType.Louver:
                    return "louverGrid";
                default:
                    return "barrierGrid";
            }
        }

        /// <summary>
        /// Gathers up to four edges around a tile: its own top and left, the right neighbour's
        /// left, and the lower neighbour's top.
        /// </summary>
        public virtual List<EdgeBlock> GetValidEdgeBlocksAt(TileGrid tileGrid, int localTileIdx)
        {
            List<EdgeBlock> result = new List<EdgeBlock>();

            int tileX, tileY;
            tileGrid.LocalIdxToWorldXY(localTileIdx, levelSection.backgroundLayer, out tileX, out tileY);
            // Converts to a row-major index in this layer. With width 5, tile (2, 1) is index 7.
            int idx = tileX + (tileY * width);

            EdgeData self = data[idx];

            if (self.top != null)
            {
                result.Add(self.top);
            }

            if (self.left != null)
            {
                result.Add(self.left);
            }

            // The right edge is read from the next entry (index 8 in the example), but not on the
            // last column.
            if (tileX < width - 1)
            {
                EdgeData next = data[idx + 1];
                if (next.left != null)
                {
                    result.Add(next.left);
                }
            }

            // The bottom edge is the top of the tile one row down (index 12 in the example), but
            // not on the last row.
            if (tileY < height - 1)
            {
                EdgeData next = data[idx + width];
                if (next.top != null)
                {
                    result.Add(next.top);
                }
            }

            return result;
        }
    }
}

using System.Collections.Generic;

namespace Util
{
    /// <summary>
    /// Bounds of the used cells of row-major grids (index = x + y * width, 0 = empty). Bounds are
    /// { minX, minY, maxX, maxY } with the max inclusive; rects are { x, y, width, height }.
    /// </summary>
    public static class GridUtility
    {
        /// <summary>
        /// The bounds of all non-zero cells, grown to cover initialBounds when given; null when
        /// there is neither.
        /// </summary>
        public static int[] GetUsedBounds(List<int> data, int width, int height, int[] initialBounds = null)
        {
            int[] bounds = initialBounds != null ? (int[])initialBounds.Clone() : null;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (data[x + y * width] == 0)
                    {
                        continue;
                    }
                    if (bounds == null)
                    {
                        bounds = new int[] { x, y, x, y };
                    }
                    else
                    {
                        if (x < bounds[0]) bounds[0] = x;
                        if (y < bounds[1]) bounds[1] = y;
                        if (x > bounds[2]) bounds[2] = x;
                        if (y > bounds[3]) bounds[3] = y;
                    }
                }
            }
            return bounds;
        }

        /// <summary>
        /// E.g. bounds { 2, 1, 4, 5 } give the rect { 2, 1, 3, 5 }.
        /// </summary>
        public static int[] BoundsToRect(int[] bounds)
        {
            return new int[] { bounds[0], bounds[1], bounds[2] - bounds[0] + 1, bounds[3] - bounds[1] + 1 };
        }
    }
}

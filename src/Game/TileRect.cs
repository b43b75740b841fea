namespace Game
{
    /// <summary>
    /// Rectangle of tiles: x, y is the lowest corner and w, h the size in tiles.
    /// </summary>
    public struct TileRect
    {
        public int x;
        public int y;
        public int w;
        public int h;

        public TileRect(int x, int y, int w, int h)
        {
            this.x = x;
            this.y = y;
            this.w = w;
            this.h = h;
        }

        /// <summary>
        /// The overlap of two rectangles; its w or h is 0 when they do not overlap.
        /// </summary>
        public static TileRect Intersect(TileRect a, TileRect b)
        {
            int left = System.Math.Max(a.x, b.x);
            int bottom = System.Math.Max(a.y, b.y);
            int right = System.Math.Min(a.x + a.w, b.x + b.w);
            int top = System.Math.Min(a.y + a.h, b.y + b.h);
            return new TileRect(left, bottom, System.Math.Max(0, right - left), System.Math.Max(0, top - bottom));
        }
    }
}

/*
 * Holds a rectangular selection's origin and size, moves it by an x, y delta, and indexes its
 * cells row by row.
 */
namespace LevelDesigner
{
	public abstract class GridSelection
	{
		public int x, y, width, height;

		public GridSelection(int x, int y, int width, int height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public void Move(int[] delta)
		{
			x += delta[0];
			y += delta[1];
		}

		protected int Idx(int i, int j)
		{
			return i + j * width;
		}
	}
}

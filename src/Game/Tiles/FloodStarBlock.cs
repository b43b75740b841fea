using UnityEngine;

namespace Game.Tiles {
	public class FloodStarBlock : BgBlock
	{
    /// <summary>
    /// Counter only; nothing in this class reads it.
    /// </summary>
    public int timesTriggered; // need to make a component for this tbh

		public FloodStarBlock(TileGrid tg) : base(tg, BgBlockType.FloodfillStar) { }
	}
}

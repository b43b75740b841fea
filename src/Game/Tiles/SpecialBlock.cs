/*
 * Base for special blocks that sit at a tile index of a TileGrid and carry block components, plus
 * the tile-ID enum and a factory. CreateSpecialBlock maps Blocker1 to Blocker5 to BlockerBlock and
 * Mold1 to Mold3 to MoldBlock, and returns null for every other ID.
 */
using Game;
using Game.Tiles;
using Game.Tiles.Components;
using UnityEngine;

namespace Game.Tiles
{
	public class SpecialBlock : BlockComponentManager
	{
		public enum SpecialBlockIDs
		{
			RockBlock = 16,
			WoodBlock = 17,
			TrainEmptyBlock = 18,
			ReservedPathArrow0 = 19,
			ReservedPathArrow1 = 20,
			ReservedPathArrow2 = 21,
			ReservedPathArrow3 = 22,

			Generator = 23,

			Passthrough = 24,

			Blocker1 = 25,
			Blocker2 = 26,
			Blocker3 = 27,
			Blocker4 = 28,
			Blocker5 = 29,

			/// <summary>
			/// MoldBlock takes HP as the offset from Mold1 plus one, so these three values must
			/// stay consecutive.
			/// </summary>
			Mold1 = 30,
			Mold2 = 31,
			Mold3 = 32,

			GeneratorFT50 = 33,
			GeneratorFT40 = 34,
			GeneratorFT25 = 35,
			GeneratorFT10 = 36,
			FallingTile = 37,
			FTSpawner = 38,
			PossibleFTSpawner =39,
		}

		/// <summary>
		/// Set by subclass constructors, as MoldBlock does; the base constructor leaves it at 0.
		/// </summary>
		protected int blockIdx;

		public SpecialBlock(TileGrid tg) : base (tg)
		{
		}

		public int GetBlockIdx()
		{
			return blockIdx;
		}

		public static SpecialBlock CreateSpecialBlock(SpecialBlockIDs specialBlockID, TileGrid tileGrid, int blockIdx)
		{
			SpecialBlock specialBlock = null;

			switch (specialBlockID)
			{
				case SpecialBlockIDs.Blocker1:
				case SpecialBlockIDs.Blocker2:
				case SpecialBlockIDs.Blocker3:
				case SpecialBlockIDs.Blocker4:
				case SpecialBlockIDs.Blocker5:
					specialBlock = new BlockerBlock(tileGrid, blockIdx);
					break;

				case SpecialBlockIDs.Mold1:
				case SpecialBlockIDs.Mold2:
				case SpecialBlockIDs.Mold3:
					specialBlock = new MoldBlock(tileGrid, blockIdx);
					break;
			}

			return specialBlock;
		}
	}
}

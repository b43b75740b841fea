/*
 * Background block for obscurity tiles, whose IDs span 6000 to 6999, with static helpers to
 * classify a block type and pick its sprite from the special-block spritesheet.
 */
using UnityEngine;

namespace Game.Tiles
{
	public class ObscurityBlock : BgBlock
	{
		public static int ObscurityBlockIDBase = 6000;
		public static int ObscurityBlockIDMax = 6999;

		private static int[] spriteIDs = { 41 };
		
		public int obscurityBlockID;
		
		public ObscurityBlock(TileGrid tg, int obscurityBlockID) : base(tg, BgBlockType.Obscurity)
		{
			this.obscurityBlockID = obscurityBlockID;
		}
		
		public static bool IsObscurityBlock(BgBlockType blockType)
		{
			return (int)blockType >= ObscurityBlockIDBase && (int)blockType <= ObscurityBlockIDMax;
		}
		
		public static int GetSpriteIDForObscurityID(int obscurityBlockID)
		{
			// The last decimal digit picks from spriteIDs, wrapped by its length; with one entry,
			// every ID maps to it, e.g. 6013 gives 3, then 0.
			int obscurityId = obscurityBlockID % 10;
			return spriteIDs[obscurityId % spriteIDs.Length];
		}

		public static Sprite FindObscuritySprite(int obscurityBlockID)
		{
			int spriteID = GetSpriteIDForObscurityID(obscurityBlockID);
			return TileGridResources.specialBlockSpritesheet[spriteID];
		}
	}
}

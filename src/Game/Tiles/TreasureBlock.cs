/*
 * Background block for treasure tiles, with static helpers that classify block types by ID range,
 * map an ID to its treasure group and fetch sprites from per-group sheets. LoadSpritesheets must
 * run before any sprite lookup, since those index treasureSpritesheets directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Tiles
{
	public class TreasureBlock : BgBlock
	{
		public static List<Sprite[]> treasureSpritesheets;
		public enum TreasureGroup
		{
			Chest = 0,
			Gem = 1,
		}

		public static int TreasureBlockIDBase = 2000;
		public static int TreasureBlockIDMax = 2999;

		public static int PossibleTreasureBlockIDBase = 3000;
		public static int PossibleTreasureBlockIDMax = 3999;

		public static readonly int MaxBlockSize = 3;
		public static readonly int MaxShapeCountPerGroup = 10; // group 0 = { 2000 .. 2009 }, group 1 = { 2010 .. 2019 } ect.
		
		public int treasureBlockID;
		
		public TreasureBlock(TileGrid tg, int treasureBlockID) : base(tg, BgBlockType.Treasure)
		{
			this.treasureBlockID = treasureBlockID;
		}
		
		public static void LoadSpritesheets()
		{
			treasureSpritesheets = new List<Sprite[]>();
			// One null slot per enum value, so the group indices below are valid list positions.
			foreach (TreasureGroup blockGroup in Enum.GetValues(typeof(TreasureGroup)))
			{
				treasureSpritesheets.Add(null);
			}

			treasureSpritesheets[(int)TreasureGroup.Chest] = Resources.LoadAll<Sprite>("Textures/TreasureBlocks/treasureChestBlockGfx");
			treasureSpritesheets[(int)TreasureGroup.Gem] = Resources.LoadAll<Sprite>("Textures/TreasureBlocks/treasureGemBlockGfx");
		}
		
		public static bool IsDefiniteTreasureBlock(BgBlockType blockType)
		{
			return (int)blockType >= TreasureBlockIDBase && (int)blockType <= TreasureBlockIDMax;
		}
		
		public static bool IsPossibleTreasureBlock(BgBlockType blockType)
		{
			return (int)blockType >= PossibleTreasureBlockIDBase && (int)blockType <= PossibleTreasureBlockIDMax;
		}

		public static bool IsTreasureBlock(BgBlockType blockType)
		{
			return IsDefiniteTreasureBlock(blockType) || IsPossibleTreasureBlock(blockType);
		}
		
		public static TreasureGroup BlockIDToTreasureGroup(int blockID)
		{
			if (IsDefiniteTreasureBlock((BgBlockType)blockID))
			{
				// Every ten IDs form a group: 2013 gives (2013 - 2000) / 10 = 1, Gem; IDs from
				// 2020 up give values with no enum member.
				return (TreasureGroup)((blockID - TreasureBlockIDBase) / MaxShapeCountPerGroup);
			}
			
			// Any ID outside the definite range is read as a possible-treasure ID, e.g. 3005 gives
			// group 0, Chest.
			return (TreasureGroup)((blockID - PossibleTreasureBlockIDBase) / MaxShapeCountPerGroup);
		}
		
		public override bool OnEvaluateBlockClear(int tileIdx, MatchInfo matchInfo)
		{
			// Returns false for every tile and match.
			Debug.Log("On evaluate treasrue clear!");
			//We should always be the root
			return false;
		}

		public static Sprite GetTreasureSpriteForGroupAndID(TreasureGroup treasureGroup, int spriteIDinAtlas)
		{
			int treasureGroupID = (int)treasureGroup;
			// An unknown group falls back to sheet 0. A sprite index past the sheet is clamped to
			// its last sprite, e.g. 12 on an 8-sprite sheet gives 7. Both log a warning.
			if (treasureGroupID >= treasureSpritesheets.Count)
			{
				Debug.LogWarning("Treasure sprite sheet for " + treasureGroup + " does not exist.");
				treasureGroupID = 0;
			}

			if (treasureSpritesheets[treasureGroupID].Length <= spriteIDinAtlas)
			{
				Debug.LogWarning("Treasure sprite with ID:" + spriteIDinAtlas + " does not exist treasure sprite sheet - " + treasureGroupID);
				spriteIDinAtlas = treasureSpritesheets[treasureGroupID].Length - 1;
			}

			return treasureSpritesheets[treasureGroupID][spriteIDinAtlas];
		}

		public static Sprite GetTreasureIconSpriteForGroup(TreasureGroup treasureGroup)
		{
			// Sprite 0 of the group's sheet serves as its icon.
			return treasureSpritesheets[(int)treasureGroup][0];
		}
	}
}

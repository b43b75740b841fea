/*
 * Holds the shared tile resources for the match grid and the per-match bookkeeping that turns a
 * match into goal progress. TileGridResources is a static registry: Init loads colors, sprite
 * sheets and the tile and background-block property tables, and must run before sprite lookups,
 * property queries or OnGameStart, which reads those tables to build the weighted item-drop list.
 * MatchInfo takes a set of matched tile indices, claims those not yet cleared on its TileGrid,
 * joins the current match wave, and works out what the match clears: goal deltas per tile id, plus
 * special, background, edge and proximity blocks. Its ClearResult goes to the goal and stats
 * controllers only once PromoteMatchClearResults has removed every index it claimed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Tiles;
using Game.Goals;
using Util;
using UnityEngine;

namespace Game
{
	public static class TileGridResources
	{
		/// <summary>
		/// Stays 1 until Init recomputes it from the first frame of the main sheet, in world units
		/// per tile.
		/// </summary>
		public static float tileSize = 1;

		/// <summary>
		/// Offsets in (column, row) order. Rows grow downward on screen because
		/// LocalPositionForTile negates j, so the order reads right, down, left, up, which is
		/// clockwise as seen.
		/// </summary>
		public static int[][] clockwiseNeighbors = { new int[]{ 1,0 }, new int[]{ 0,1 }, new int[]{ -1,0 }, new int[]{ 0,-1 } };

		/// <summary>
		/// One entry per regular tile id, in preset order. Init gives each index a default
		/// BlockInfo, so this count decides how many regular ids get properties.
		/// </summary>
		public static List<UnityEngine.Color> tileColors;
		public static Sprite[] spritesheet; //match3_b2
		public static Sprite[] selectorSpritesheet;
		public static Sprite[] specialBlockSpritesheet;
		public static Sprite[] barrierSpritesheet; //barriers
		public static Sprite[] louversSpritesheet; //louvers
		/// <summary>
		/// Unity sorting layer ids in declaration order. Init clears the list before refilling it,
		/// so calling Init again does not duplicate entries.
		/// </summary>
		public static List<int> sortingLayerIndices = new List<int>();

		/// <summary>
		/// Ids below this are regular tiles drawn from spritesheet at the same index, and ids at or
		/// above it are special blocks. The value -1 means an empty cell.
		/// </summary>
		public const int firstSpecialBlock = 16;
		/// <summary>
		/// Keyed by tile id. Init replaces the whole dictionary, so entries added elsewhere before
		/// Init are lost.
		/// </summary>
		public static Dictionary<int, BlockInfo> blockProperties;
		/// <summary>
		/// Created once. Init writes entries by key, so a second Init replaces each BgBlockInfo
		/// instead of adding duplicates.
		/// </summary>
		public static Dictionary<BgBlockType, Game.Tiles.BgBlockInfo> bgBlockProperties = new Dictionary<BgBlockType, Game.Tiles.BgBlockInfo>();

		/// <summary>
		/// Lazy iterator: the dictionary lookup runs on the first MoveNext, not at the call, so an
		/// unregistered type only throws when enumeration starts. All yielded blocks share one
		/// BgBlockInfo instance, and a num of zero or less yields nothing.
		/// </summary>
		public static IEnumerable<BgBlock> GeneratePlainBgBlocks(TileGrid tg, int num, BgBlockType blockType)
		{
			BgBlockInfo blockInfo = bgBlockProperties[blockType];
			for (int i = 0 ; i < num ; i++)
			{
				yield return new BgBlock(tg, blockInfo);
			}
		}

		/// <summary>
		/// Returns the registered info so Init can chain its fluent setters on the same object.
		/// </summary>
		private static Game.Tiles.BgBlockInfo AddBgBlockType(Game.Tiles.BgBlockType blockType)
		{
			Game.Tiles.BgBlockInfo blockInfo = new Game.Tiles.BgBlockInfo();
			blockInfo.blockType = blockType;
			bgBlockProperties[blockType] = blockInfo;
			return blockInfo;
		}

		/// <summary>
		/// Stores the entry under the enum's integer value. A spriteNumber of -1 marks a block with
		/// no sprite, for which GetSpriteForTile returns null.
		/// </summary>
		private static void AddSpecialBlock(SpecialBlock.SpecialBlockIDs id, int spriteNumber,
		                                    bool passable = true, bool gravity = true,
		                                    bool hasBacking = true, bool blocksExplosions = false,
											bool blocksItemSpawns = false)
		{
			//note that block properties do not apply until overridden by bgBlockProperties!
			blockProperties[(int)id] = new BlockInfo((int)id, spriteNumber, passable, gravity, hasBacking, blocksExplosions, blocksItemSpawns);
		}		
		
		public static void UpdateTileSprite(Util.PooledObject pooledSprite, int c)
		{
			if (pooledSprite != null)
				UpdateTileSpriteRenderer(pooledSprite.spriteRendererComponent, c);
		}
		/// <summary>
		/// A missing sprite hides the renderer by making its color transparent, and the previous
		/// sprite stays assigned. Setting white both restores visibility and removes any tint.
		/// </summary>
		private static void UpdateTileSpriteRenderer(SpriteRenderer spriteRenderer, int c)
		{
			Sprite sprite = GetSpriteForTile(c);
			if (sprite == null)
			{
				spriteRenderer.color = Color.clear;
			} else {
				spriteRenderer.color = Color.white;
				spriteRenderer.sprite = sprite;
			}
		}

		public static void MakeTileSpriteVisible(SpriteRenderer spriteRenderer)
		{
			spriteRenderer.SetAlpha(1);
		}

		/// <summary>
		/// Resolution order matters. Empty comes first, then regular ids, then the hider, cage,
		/// cover, obscurity and treasure families, which are tested by casting the id to
		/// BgBlockType, and blockProperties last. An id that falls in a family therefore never
		/// reaches the property table.
		/// </summary>
		public static UnityEngine.Sprite GetSpriteForTile(int num)
		{
			if (num == -1) {
				//empty
				return null;
			}
			// Every regular tile id below firstSpecialBlock uses the sheet frame with the same
			// index as its id.
			if (num < firstSpecialBlock) {
				return spritesheet[num];
			}
			
			if (HiderBlock.IsHiderBlock((BgBlockType)num)) {
				int spriteNum = HiderBlock.GetSpriteIDForHiderID(num);
				return specialBlockSpritesheet[spriteNum];
			}
			if (CageBlock.IsCageBlock((BgBlockType)num)) {
				int spriteNum = CageBlock.GetSpriteIDForCageID(num);
				return specialBlockSpritesheet[spriteNum];
			}
			if (CoverBlock.IsCoverBlock((BgBlockType)num)){
				int spriteNum = CoverBlock.GetSpriteIDForCoverID(num);
				return specialBlockSpritesheet[spriteNum];
			}
			if (ObscurityBlock.IsObscurityBlock((BgBlockType)num)) {
				int spriteNum = ObscurityBlock.GetSpriteIDForObscurityID(num);
				return specialBlockSpritesheet[spriteNum];
			}
			// Treasure ids yield a sprite only when the id is a definite treasure; any other
			// treasure id returns null, so the tile renders invisible.
			if (TreasureBlock.IsTreasureBlock((BgBlockType)num)) {
				TreasureBlock.TreasureGroup group = TreasureBlock.BlockIDToTreasureGroup(num);
				Sprite spriteToReturn = null;
				if (TreasureBlock.IsDefiniteTreasureBlock((BgBlockType)num)){
					// Display appropriate treasure sprite, if it exists
					spriteToReturn = TreasureBlock.GetTreasureIconSpriteForGroup(group);
				}
				return spriteToReturn;
			}

			BlockInfo bi;
			// An entry with spriteNumber -1, such as the generator and passthrough blocks added in
			// Init, gives null. Ids with no entry at all are logged and also give null.
			if (blockProperties.TryGetValue(num, out bi)) {
				int specialBlockIndex = blockProperties[num].spriteNumber;
				if (specialBlockIndex != -1)
					return specialBlockSpritesheet[specialBlockIndex];

				// can happen for invisible block with -1
				return null;
			} else {
				Debug.Log("Couldn't find sprite for tile " + num);
				return null;
			}
		}
		
		/// <summary>
		/// Order is required. Colors must load first because the default BlockInfo loop runs to
		/// tileColors.Count. The sprite sheets must load before tileSize reads spritesheet[0] and
		/// before the item bg blocks take frames from specialBlockSpritesheet; an empty main sheet
		/// throws at the tileSize step.
		/// </summary>
		public static void Init(string initColorsWithSceneName = null)
		{
			InitTileColors(initColorsWithSceneName);

			sortingLayerIndices.Clear();
			foreach (SortingLayer layer in SortingLayer.layers)
				sortingLayerIndices.Add(layer.id);

			spritesheet = Resources.LoadAll<Sprite>("Textures/match3_b2");
			specialBlockSpritesheet = Resources.LoadAll<Sprite>("Textures/specialBlockGfx");
			barrierSpritesheet = Resources.LoadAll<Sprite>("Textures/barriers");
			louversSpritesheet = Resources.LoadAll<Sprite>("Textures/louvers");
			TreasureBlock.LoadSpritesheets();

			// For example, a frame 128 pixels wide at 128 pixels per unit gives a tileSize of 1,
			// and halfTileOffset becomes (0.5, -0.5, 0).
			tileSize = spritesheet[0].rect.width / spritesheet[0].pixelsPerUnit;
			halfTileOffset = new Vector3(tileSize / 2, -tileSize /2, 0);
			blockProperties = new Dictionary<int, BlockInfo>();
			// Each regular id gets sprite number equal to its id and is passable, affected by
			// gravity and backed, without blocking explosions or item spawns.
			for (int i = 0 ; i < tileColors.Count ; i++)
			{
				blockProperties[i] = new BlockInfo(i, i, true, true, true, false, false);
			}
			// NOTE that these values are completely overridden by blockInfo for regular tiles
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.RockBlock, 0, false, true, true, false, false);
			// Argument order after the sprite number is passable, gravity, hasBacking,
			// blocksExplosions, blocksItemSpawns, matching AddSpecialBlock's parameters.
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.WoodBlock, 1, false, false, true, false, false);
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.TrainEmptyBlock, 0, true, false, false, false, false);
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.Generator, -1, false, false, false, false, true); //generator block
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.GeneratorFT10, -1, false, false, false, false, true);
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.GeneratorFT25, -1, false, false, false, false, true);
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.GeneratorFT40, -1, false, false, false, false, true);
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.GeneratorFT50, -1, false, false, false, false, true);
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.Passthrough, -1, false, false, false, false, true); //passthrough block
			// Blocker and mold sprite numbers are offsets from firstSpecialBlock, and they index
			// specialBlockSpritesheet, not the regular sheet.
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.Blocker1, firstSpecialBlock, false, false, true, true, true); //static blocker block 1
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.Blocker2, firstSpecialBlock + 1, false, false, true, true, true); //static blocker block 2
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.Blocker3, firstSpecialBlock + 2, false, false, true, true, true); //static blocker block 3
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.Blocker4, firstSpecialBlock + 3, false, false, true, true, true); //static blocker block 4
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.Blocker5, firstSpecialBlock + 4, false, false, true, true, true); //static blocker block 5
			//NOTE that moldID corresponds to mold GROWTH STAGE. if you update this make sure to
			// update MoldTileController.timesToClear
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.Mold1, firstSpecialBlock + 32, false, false, true, true, true);
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.Mold2, firstSpecialBlock + 33, false, false, true, true, true);
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.Mold3, firstSpecialBlock + 34, false, false, true, true, true);
			AddSpecialBlock(SpecialBlock.SpecialBlockIDs.FallingTile, firstSpecialBlock + 35, false, true, false, false, true); //falling block
			
			// Only flags set in each chain differ from BgBlockInfo's own defaults, and each setter
			// returns the same info for the next call.
			AddBgBlockType(Game.Tiles.BgBlockType.EmptySquare).Passable(true);
			AddBgBlockType(Game.Tiles.BgBlockType.EmptyBlockingSquare).BlockItemSpawns(true);
			AddBgBlockType(Game.Tiles.BgBlockType.TileGridSquare).Passable(true);
			AddBgBlockType(Game.Tiles.BgBlockType.LaneStartPoint).BlockItemSpawns(true);
			AddBgBlockType(Game.Tiles.BgBlockType.LanePath).Interactive(true).BlockItemSpawns(true);
			AddBgBlockType(Game.Tiles.BgBlockType.ItemBomb).Passable(true).ClearSensitive(true).ClearableItem(true).BlockItemSpawns(true).Sprite(specialBlockSpritesheet[5]);
			AddBgBlockType(Game.Tiles.BgBlockType.ItemHBomb).Passable(true).ClearSensitive(true).ClearableItem(true).BlockItemSpawns(true).Sprite(specialBlockSpritesheet[7]);
			AddBgBlockType(Game.Tiles.BgBlockType.ItemVBomb).Passable(true).ClearSensitive(true).ClearableItem(true).BlockItemSpawns(true).Sprite(specialBlockSpritesheet[9]);
			AddBgBlockType(Game.Tiles.BgBlockType.FloodfillStar).Passable(true).Modifier(true).Sprite(specialBlockSpritesheet[11]);

			AddBgBlockType(Game.Tiles.BgBlockType.Hider).Passable(true).ClearSensitive(true).Interactive(true);
			AddBgBlockType(Game.Tiles.BgBlockType.Treasure).Passable(true).ClearSensitive(true).Interactive(true);
			AddBgBlockType(Game.Tiles.BgBlockType.Cage).ClearSensitive(true).BlockExplosions(true).Interactive(true).BlockItemSpawns(true);
			AddBgBlockType(Game.Tiles.BgBlockType.Cover).ClearSensitive(true).Interactive(true);
			AddBgBlockType(Game.Tiles.BgBlockType.Obscurity).ClearSensitive(true).Interactive(true).Passable(true);
		}
		
		/// <summary>
		/// A non-null scene name selects that scene's presets; null uses the active level scene.
		/// The order of the entries becomes the tile id order.
		/// </summary>
		static void InitTileColors(string initColorsWithSceneName = null)
		{
			tileColors = new List<UnityEngine.Color>();
			
			List<CharacterColorPresetConfig.CharacterColorPresetEntry> colors;
			if (initColorsWithSceneName != null)
				colors = CharacterColorPresetConfig.GetCharacterColorPresetsForLevelScene(initColorsWithSceneName);
			else
				colors = CharacterColorPresetConfig.GetCharacterColorPresetsForActiveLevelScene();
			
			foreach (CharacterColorPresetConfig.CharacterColorPresetEntry item in colors)
			{
				tileColors.Add(item.color);
			}
		}

		/// <summary>
		/// Builds a fresh weighted list for each game. It depends on Init having registered the
		/// item bg block types, because AddBgBlockItemProperties indexes bgBlockProperties
		/// directly.
		/// </summary>
		public static void OnGameStart(GamePrefs gamePrefs, ItemPrefs itemPrefs)
		{
			bgBlockWeightedList = new WeightedList<Game.Tiles.BgBlockType>();

			AddBgBlockItemProperties(itemPrefs, Game.Tiles.BgBlockType.ItemBomb, "Bomb");
			AddBgBlockItemProperties(itemPrefs, Game.Tiles.BgBlockType.ItemVBomb, "VBomb");
			AddBgBlockItemProperties(itemPrefs, Game.Tiles.BgBlockType.ItemHBomb, "HBomb");
			AddBgBlockItemProperties(itemPrefs, Game.Tiles.BgBlockType.FloodfillStar, "FloodStar");
			bgBlockWeightedList.UpdateIndex(); // Run once after all items have been added
		}

		/// <summary>
		/// Loads the item settings named itemName from itemPrefs into the shared BgBlockInfo, then
		/// uses the resulting RandomDropWeight as this type's weight in the drop list.
		/// </summary>
		private static void AddBgBlockItemProperties(ItemPrefs itemPrefs, Game.Tiles.BgBlockType blockType, string itemName)
		{
			Game.Tiles.BgBlockInfo blockInfo = bgBlockProperties[blockType];
			blockInfo.ItemProperties(itemPrefs, itemName);
			bgBlockWeightedList.Add(blockInfo.itemProperties.RandomDropWeight, blockType);
		}

		/// <summary>
		/// Empty (-1) and every regular id return false.
		/// </summary>
		public static bool IsSpecialBlock(int c)
		{
			return c >= firstSpecialBlock;
		}

		/// <summary>
		/// Accepts only regular colored tiles; empty cells and all special ids are rejected.
		/// </summary>
		public static bool IsValidTileForTrain(int c)
		{
			return c < firstSpecialBlock && c != -1;
		}

		/// <summary>
		/// Tests a fixed inclusive range of ids, 25 through 29.
		/// </summary>
		public static bool IsBlockerTile(int c)
		{
			return c >= 25 && c <= 29;
		}

		/// <summary>
		/// Regular tiles never block light. A special id must have a blockProperties entry, or the
		/// dictionary indexer throws.
		/// </summary>
		public static bool BlocksLight(int c)
		{
			return c >= firstSpecialBlock && !blockProperties[c].passable;
		}

		/// <summary>
		/// Same mapping as the early cases of GetSpriteForTile, but without the overlay-family
		/// checks: special ids read blockProperties directly and throw if absent.
		/// </summary>
		public static int GetSpriteIndexForColorNumber(int num)
		{
			if (num == -1)
				return -1;
			if (num < firstSpecialBlock)
				return num;
			return blockProperties[num].spriteNumber;
		}

		/// <summary>
		/// Column i maps to x and row j to negative y. Centering adds half a tile to each axis:
		/// with tileSize 1, (2, 3) gives (2, -3, 0), or (2.5, -3.5, 0) when centered.
		/// </summary>
		public static Vector3 LocalPositionForTile(int i, int j, bool centered = false)
		{
			if (centered)
				return new Vector3((i + 0.5f) * tileSize, (-j - 0.5f) * tileSize, 0);
			return new Vector3(i * tileSize, -j * tileSize, 0);
		}

		/// <summary>
		/// Empty and special ids fall outside the color list and get white.
		/// </summary>
		public static Color GetColorForTile(int tileNumber)
		{
			if (tileNumber >= 0 && tileNumber < tileColors.Count)
			{
				return tileColors[tileNumber];
			}
			return Color.white;
		}

		/// <summary>
		/// Set by Init to half a tile right and half a tile down, the shift from a tile's corner to
		/// its center.
		/// </summary>
		public static Vector3 halfTileOffset;
		/// <summary>
		/// Null until OnGameStart builds it.
		/// </summary>
		public static WeightedList<Game.Tiles.BgBlockType> bgBlockWeightedList;
	}

	/// <summary>
	/// Base for grid layers, holding the prefs, background layer and sorting order shared by each
	/// layer's sprites.
	/// </summary>
	public abstract class TileLayer
	{
		public int spriteSortingOrder;
		protected GamePrefs gamePrefs;
		protected BgLayer backgroundLayer;

		public abstract void DestroySprites();
		public abstract bool IsObstructed(int i, int j);

		public TileLayer(GamePrefs gamePrefs, BgLayer backgroundLayer, int spriteSortingOrder)
		{
			this.spriteSortingOrder = spriteSortingOrder;
			this.gamePrefs = gamePrefs;
			this.backgroundLayer = backgroundLayer;
		}
	}

	public class MatchInfo
	{
		public enum MatchType
		{
			Straight,
			L,
			Blob,
			Item,
			SuperCleaner
		}

		public MatchType type;
		/// <summary>
		/// Kept by reference, not copied. The first constructor also passes this same set to
		/// ClearEffectIndexData, so its tileIndices and matchIndices are one object.
		/// </summary>
		public HashSet<int> matchIndices;
		public ClearEffectIndexData clearEffectIndices;
		private List<int> proxIndices;
		public int numTrainMatches;
		public ParentTrigger matchRoot;
		/// <summary>
		/// The subset of matchIndices this match claimed on the grid, or all of them when the tile
		/// clear is discarded.
		/// </summary>
		public HashSet<int> tilesClearedByThisMatch;

		private HashSet<int> proximityClearsByThisMatch;
		private HashSet<int> bgBlockClearsByThisMatch;
		public TileGrid tileGrid;
		private ClearResult clearResult;
		/// <summary>
		/// Set once the result has been reported, so later promotion calls do nothing.
		/// EvaluateClearResult resets it.
		/// </summary>
		private bool clearResultsPromoted;

		public MatchInfo(MatchType type, HashSet<int> matchIndices, TileGrid tileGrid, bool markTiles = true, bool discardTileClear = false)
		{
			this.type = type;
			this.matchIndices = matchIndices;
			this.tileGrid = tileGrid;
			// Placeholder root. Its depth still feeds the TileMatcher calls made during
			// evaluation.
			matchRoot = new ParentTrigger(-1, -1); // Just need some Trigger here
			clearEffectIndices = new ClearEffectIndexData(matchIndices);
			CheckMatchTilesForClearMark(markTiles, discardTileClear);
		}

		/// <summary>
		/// Chains with markTiles false so nothing is evaluated until matchRoot is replaced.
		/// Evaluation then uses this root's depth.
		/// </summary>
		public MatchInfo(MatchType type, ParentTrigger matchRoot, HashSet<int> matchIndices, TileGrid tileGrid, bool markTiles = true, bool discardTileClear = false) : this(type, matchIndices, tileGrid, false, false)
		{
			this.matchRoot = matchRoot;
			CheckMatchTilesForClearMark(markTiles, discardTileClear);
		}

		/// <summary>
		/// Marking is again deferred until the caller's clearEffectIndices replaces the default
		/// one, so the evaluation reads the supplied data.
		/// </summary>
		public MatchInfo(MatchType type, ParentTrigger matchRoot, HashSet<int> matchIndices, ClearEffectIndexData clearEffectIndices, TileGrid tileGrid, bool markTiles = true, bool discardTileClear = false) : this(type, matchRoot, matchIndices, tileGrid, false, false)
		{
			this.clearEffectIndices = clearEffectIndices;
			CheckMatchTilesForClearMark(markTiles, discardTileClear);
		}

		public List<int> ProximityIndices
		{
			get{ return proxIndices; }
			set{ this.proxIndices = value; }
		}

		/// <summary>
		/// True if any tile was matched or any clear-effect collection is non-empty. For
		/// bgBlockIndices this counts layer keys, not indices.
		/// </summary>
		public bool HasAnyMatches()
		{
			bool matchesAnything = this.matchIndices.Count != 0;
			bool hasClearEffectIndices = clearEffectIndices != null &&
				(clearEffectIndices.tileIndices.Count > 0 ||
				 clearEffectIndices.bgBlockIndices.Count > 0 ||
				 clearEffectIndices.edgeBlockIndices.Count > 0);
			bool matchesAnyIfOneIsClearEffectIndices = matchesAnything || hasClearEffectIndices;
			return matchesAnyIfOneIsClearEffectIndices;
		}

		public int NumMatches
		{
			get {
				return matchIndices != null ? matchIndices.Count : 0;
			}
		}

		/// <summary>
		/// With markTiles false nothing happens, leaving tilesClearedByThisMatch unset, so the
		/// caller must mark and evaluate later. With discardTileClear, every matched index is taken
		/// without checking or marking the grid.
		/// </summary>
		void CheckMatchTilesForClearMark(bool markTiles, bool discardTileClear = false)
		{
			if (markTiles)
			{
				if (!discardTileClear)
				{
					MarkTilesClearedByThisMatch();
				}
				else
				{
					tilesClearedByThisMatch = new HashSet<int>();
					foreach(int c in matchIndices)
					{
						tilesClearedByThisMatch.Add(c);
					}
				}
				tileGrid.levelSection.matchWaveController.AddMatchToCurrentWave(this);
				EvaluateClearResult(discardTileClear);
			}
		}

		/// <summary>
		/// Requires tilesClearedByThisMatch to be set, which CheckMatchTilesForClearMark or
		/// MarkTilesClearedByThisMatch does. Steps run in order: tile goal deltas, special blocks,
		/// background overlays, edge blocks, then proximity, which reads the clear-effect tiles.
		/// </summary>
		public void EvaluateClearResult(bool discardTileClear = false)
		{
			clearResultsPromoted = false;
			this.clearResult = new ClearResult();
			if (!discardTileClear)
			{
				List<int> goalAmounts = tileGrid.levelSection.sectionController.matchLogic.goalController.GetGoalAmountsForGoalType(tileGrid.levelSection, GoalType.ClearTiles);
				// Deltas are indexed by tile id and grow to fit. With three goal amounts and
				// cleared ids 1, 1 and 4, the list becomes [0, 2, 0, 0, 1].
				List<int> goalAmountsDeltas = new List<int>(Enumerable.Repeat<int>(0, goalAmounts.Count));
				
				// Count sum of all goals totals for all tileIds of tiles cleared by this match
				foreach (int tileIdx in tilesClearedByThisMatch)
				{
					int tileID = tileGrid.GetTileAtIdx(tileIdx);
					while (goalAmountsDeltas.Count <= tileID)
					{
						goalAmountsDeltas.Add(0);
					}
					goalAmountsDeltas[tileID]++;
				}
				
				clearResult.goalAmountDeltas[GoalType.ClearTiles] = goalAmountsDeltas;
			}
			foreach (int tileIdx in tilesClearedByThisMatch)
			{
				SpecialBlock specialBlock = tileGrid.GetSpecialBlock(tileIdx);
				if (specialBlock != null)
				{
					specialBlock.OnEvaluateBlockClear(tileIdx, this);
				}
			}
			EvaluateBgBlockClearResult();
			EvaluateEdgeBlockClearResult();
			
			EvaluateProximityClearResult();
			
			// Emptied only after evaluation, so discarded clears still notify blocks but credit no
			// tiles. Because the sets are shared, this also empties
			// clearEffectIndices.tileIndices.
			if (discardTileClear)
			{
				matchIndices.Clear();
				tilesClearedByThisMatch.Clear();
			}
		}

		/// <summary>
		/// Works in three passes. It records indices already in the bg-block sets, asks TileMatcher
		/// to add overlays under each newly cleared tile that has a non-empty block, and then lets
		/// each listed block decide whether it clears.
		/// </summary>
		private void EvaluateBgBlockClearResult()
		{
			BgLayer backgroundLayer = tileGrid.levelSection.backgroundLayer;
			this.bgBlockClearsByThisMatch = new HashSet<int>();
			
			//Returns a set of all tiles already in clearEffectIndices
			HashSet<int> clearEffectIndicesSet = new HashSet<int>();
			foreach (var bgBlockIndices in this.clearEffectIndices.bgBlockIndices)
			{
				clearEffectIndicesSet.UnionWith(bgBlockIndices.Value);
			}
			
			//Iterates through only regular clears and adds any matched overlays to the clearEffectIndices set
			foreach (int tileIdx in this.tilesClearedByThisMatch)
			{
				if (clearEffectIndicesSet.Contains(tileIdx))
					continue;
				
				foreach (var overlay in backgroundLayer.overlays)
				{
					BgBlock block = overlay.GetBlockAt(this.tileGrid, tileIdx);
					if (block != null && block.blockInfo.blockType != BgBlockType.EmptySquare)
					{
						TileMatcher.AddMatchedBgBlocksToClearEffectIndices(this.tileGrid, tileIdx, matchRoot.depth, this.clearEffectIndices);
					}
				}
			}
			
			//Goes through the bgBlockIndices set (which is the type to merge and check for totalsHit)
			//and then let the blocks decide if they want to clear something
			foreach (var bgBlockIndices in this.clearEffectIndices.bgBlockIndices)
			{
				foreach (int tileIdx in bgBlockIndices.Value)
				{
					// A tile index is credited at most once across all layers: the first layer in
					// enumeration order whose block clears it adds it, and later layers skip it.
					if (this.bgBlockClearsByThisMatch.Contains(tileIdx))
						continue;
					OverlayTileLayer overlay = backgroundLayer.overlays[backgroundLayer.GetOverlayIndexForLayerType(bgBlockIndices.Key)];
					BgBlock block = overlay.GetBlockAt(this.tileGrid, tileIdx);
					if (block != null && block.blockInfo.blockType != BgBlockType.EmptySquare
					    && block.OnEvaluateBlockClear(tileIdx, this))
					{
						bgBlockClearsByThisMatch.Add(tileIdx);
						UpdateClearResults(overlay.OverlayLayerType, -1, 1);
					}
				}
			}
		}

		/// <summary>
		/// Edge blocks are collected for each claimed tile and then notified. Their return value is
		/// ignored, so edge clears add nothing to the clear result.
		/// </summary>
		private void EvaluateEdgeBlockClearResult()
		{
			foreach (int tileIdx in this.tilesClearedByThisMatch)
			{
				TileMatcher.AddMatchedEdgeBlocksToClearEffectIndices(this.tileGrid, tileIdx, matchRoot.depth, this.clearEffectIndices);
			}

			foreach (int tileId in this.clearEffectIndices.edgeBlockIndices.Keys)
			{
				var matchedEdgeBlocks = this.clearEffectIndices.edgeBlockIndices[tileId];
				foreach (EdgeBlock block in matchedEdgeBlocks)
				{
					block.OnEvaluateBlockClear(tileId, this);
				}
			}
		}

		/// <summary>
		/// Gathers world-space proximity indices around every clear-effect tile, then lets special
		/// blocks and overlay blocks at each one decide whether the match clears them.
		/// </summary>
		private void EvaluateProximityClearResult()
		{
			BgLayer backgroundLayer = tileGrid.levelSection.backgroundLayer;
			proxIndices = new List<int>();
			foreach (int tileIdx in clearEffectIndices.tileIndices)
			{
				// Local index to world coordinates. For example, width 8, offsets (2, 1) and
				// tileIdx 19 give x = 2 + 3 = 5 and y = 1 + 2 = 3.
				int x = tileGrid.offsetX + tileIdx % tileGrid.width;
				int y = tileGrid.offsetY + tileIdx / tileGrid.width;
				// Get proximities from regular blocks
				backgroundLayer.ForceAggregateBlocksAt(proxIndices, x, y, x + (y * tileGrid.levelSection.backgroundLayer.width));
			}
			
			foreach (int proxIdx in proxIndices)
			{
				//check if proxIdx exists in matchRoot.depth (optional to have override)
				TileMatcher.CheckIfProximityClearIdxExistsInSameDepthMatches(this.tileGrid, proxIdx, matchRoot.depth);
			}
			
			this.proximityClearsByThisMatch = new HashSet<int>();
			if(proxIndices==null || proxIndices.Count == 0) {
				return;
			}
			foreach (int proxIdx in proxIndices)
			{
				// Grid lookups need local indices, while overlays below are read with the world
				// index directly.
				int localProxIdx = tileGrid.WorldIdxToLocal(proxIdx, backgroundLayer);
				SpecialBlock specialBlock = tileGrid.GetSpecialBlock(localProxIdx);
				if (specialBlock != null && specialBlock.OnEvaluateBlockProximityClear(this)) {
					proximityClearsByThisMatch.Add(proxIdx);
					// The set holds each index once, but the goal count rises for every block that
					// clears at that index.
					UpdateClearResults(OverlayTileLayerType.Background, tileGrid.GetTileAtIdx(localProxIdx), 1);
				}
				foreach (OverlayTileLayer overlay in backgroundLayer.overlays)
				{
					BgBlock block = overlay.GetBlockAt(proxIdx);
					if (block != null && block.blockInfo.blockType != BgBlockType.EmptySquare
					    && block.OnEvaluateBlockProximityClear(this))
					{
						proximityClearsByThisMatch.Add(proxIdx);
						UpdateClearResults(overlay.OverlayLayerType, -1, 1);
					}
				}
			}
		}

		/// <summary>
		/// Background clears count only mold tiles, in slot 0 of ClearMold. Cage, hider and
		/// treasure overlays map to their goal types; other overlay types change nothing. A delta
		/// is added only when the result already holds a list for that goal.
		/// </summary>
		private void UpdateClearResults(OverlayTileLayerType layerType, int tileId, int delta)
		{
			if(layerType == OverlayTileLayerType.Background)
			{
				if(MoldTileController.IsMold(tileId))
				{
					List<int> clearedMolds = clearResult.goalAmountDeltas[GoalType.ClearMold];
					if(clearedMolds.Count == 0)
					{
						clearedMolds.Add(0);
					}
					clearedMolds[0] += delta;
				}
			}
			else
			{
				Dictionary<OverlayTileLayerType, GoalType> overlayTypeToGoalTypeLookup = new Dictionary<OverlayTileLayerType, GoalType>();
				overlayTypeToGoalTypeLookup.Add(OverlayTileLayerType.Cage, GoalType.BreakCages);
				overlayTypeToGoalTypeLookup.Add(OverlayTileLayerType.Hider, GoalType.ClearHiders);
				overlayTypeToGoalTypeLookup.Add(OverlayTileLayerType.Treasure, GoalType.FindTreasure);
				
				if (overlayTypeToGoalTypeLookup.ContainsKey(layerType) && clearResult != null)
				{
					GoalType goalType = overlayTypeToGoalTypeLookup[layerType];
					if (clearResult.goalAmountDeltas != null && clearResult.goalAmountDeltas.ContainsKey(goalType))
					{
						List<int> goalTypeGoalAmounts = clearResult.goalAmountDeltas[goalType];
						if (goalTypeGoalAmounts.Count == 0)
						{
							goalTypeGoalAmounts.Add(0);
						}
						// For example, two cages cleared by one match leave BreakCages[0] at 2.
						goalTypeGoalAmounts[0] += delta;
					}
				}
			}
		}

		/// <summary>
		/// Claims only tiles no earlier match has marked cleared, so overlapping matches in one
		/// wave count a tile once. Matching {3, 4, 5} after another match took 5 leaves {3, 4}.
		/// </summary>
		public void MarkTilesClearedByThisMatch()
		{
			this.tilesClearedByThisMatch = new HashSet<int>();
			foreach (int idx in this.matchIndices)
			{
				if(!this.tileGrid.IsTileCleared(idx))
				{
					this.tileGrid.MarkTileCleared(idx);
					this.tilesClearedByThisMatch.Add(idx);
				}
			}
		}

		// This method is responsible for taking clear effect results (which could not fully resolve in
		// evaluate clear results) and mark them for final clear.
		// Also, make sure to clear the higher priority clears out of this (note: we are not going to clear
		// again because some other match occurred at the same time, so we are going to discard the team results)
		public void PromoteMatchClearResults(int tileClearIndex, int proximityClearIndex, int bgBlockClearIndex)
		{
			// Each call removes at most one index from each set, so an index that is not present,
			// such as -1, changes nothing. When all three sets are empty, the result is reported
			// once; if they are already empty, the first call reports at once.
			if (clearResultsPromoted)
			{
				return;
			}
			// Remove indices we want to promote to other MatchInfo
			if (tilesClearedByThisMatch.Count > 0 && tilesClearedByThisMatch.Contains(tileClearIndex))
			{
				tilesClearedByThisMatch.Remove(tileClearIndex);
			}
			if (proximityClearsByThisMatch.Count > 0 && proximityClearsByThisMatch.Contains(proximityClearIndex))
			{
				proximityClearsByThisMatch.Remove(proximityClearIndex);
			}
			if (bgBlockClearsByThisMatch.Count > 0 && bgBlockClearsByThisMatch.Contains(bgBlockClearIndex))
			{
				bgBlockClearsByThisMatch.Remove(bgBlockClearIndex);
			}
			if (tilesClearedByThisMatch.Count == 0 && proximityClearsByThisMatch.Count == 0 &&
			    bgBlockClearsByThisMatch.Count == 0)
			{
				if (this.clearResult != null)
				{
					this.tileGrid.levelSection.sectionController.matchLogic.goalController.OnClearTiles(tileGrid.levelSection, this.clearResult, -1);
					this.tileGrid.levelSection.sectionController.matchLogic.levelStatsController.OnTilesCleared(this.clearResult);
				}
				clearResultsPromoted = true;
			}
		}

		/// <summary>
		/// Everything a match clears beyond plain tiles: tile indices, background-block indices per
		/// overlay layer, and edge blocks per tile.
		/// </summary>
		public class ClearEffectIndexData
		{
			public HashSet<int> tileIndices;
			public Dictionary<OverlayTileLayerType, HashSet<int>> bgBlockIndices; //also contains Background
			public Dictionary<int, HashSet<EdgeBlock>> edgeBlockIndices;

			public ClearEffectIndexData()
			{
				this.tileIndices = new HashSet<int>();
				this.edgeBlockIndices = new Dictionary<int, HashSet<EdgeBlock>>();
				this.bgBlockIndices = new Dictionary<OverlayTileLayerType, HashSet<int>>();
			}

			/// <summary>
			/// Keeps the caller's set rather than a copy, so later changes to either are shared.
			/// </summary>
			public ClearEffectIndexData(HashSet<int> tileIndices)
			{
				this.tileIndices = tileIndices;
				this.edgeBlockIndices = new Dictionary<int, HashSet<EdgeBlock>>();
				this.bgBlockIndices = new Dictionary<OverlayTileLayerType, HashSet<int>>();
			}

			/// <summary>
			/// Creates the layer's set on first use. Adding an index twice has no effect.
			/// </summary>
			public void AddBgBlockIndex(OverlayTileLayerType overlayType, int tileIdx)
			{
				if(!this.bgBlockIndices.ContainsKey(overlayType))
				{
					this.bgBlockIndices.Add(overlayType, new HashSet<int>());
				}
				this.bgBlockIndices[overlayType].Add(tileIdx);
			}

		}

		/// <summary>
		/// True when any layer's bg-block set holds the index. Indices are compared as stored, with
		/// no local or world conversion.
		/// </summary>
		public bool ClearEffectMatchesContainIdx(int bgBlockIdx)
		{
			if (this.clearEffectIndices.bgBlockIndices == null)
				return false;
			
			foreach (var pair in this.clearEffectIndices.bgBlockIndices)
			{
				HashSet<int> hSet = pair.Value;
				if (hSet.Contains(bgBlockIdx))
					return true;
			}
			return false;
		}
	}
}

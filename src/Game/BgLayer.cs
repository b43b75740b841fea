/*
 * Owns the background of one level section: a ground layer (bgTiles), a list of overlay layers
 * with at most one layer per overlay type, and one edge-block layer for each EdgeBlockLayerType
 * value. Most queries read the ground block first and then the overlays in the order they were
 * added, either returning the first match or yielding every match lazily. Path blocking is
 * delegated to the edge-block layers, while AnyBlockingBlockAtIdx combines the section tile grid's
 * special blocks with overlay blocks to decide whether a tile stops an explosion. Cells are
 * addressed as (i, j) or by the row-major index i + j * width.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Tiles;
using UnityEngine;

namespace Game
{
	public class BgLayer
	{
		LevelSection levelSection;
		GamePrefs gamePrefs;

		public OverlayTileLayer bgTiles;

		public List<OverlayTileLayer> overlays;
		public Dictionary<EdgeBlockLayerType, EdgeBlockLayer> edgeBlockLayers;
		public int width;
		public int height;

		/// <summary>
		/// Keeps the background containers that ApplyTileGrid records, so Clear can destroy them.
		/// </summary>
		public Dictionary<TileGrid, GameObject> tilegridBgMeshes;
		/// <summary>
		/// Created on the first AddOverlay call; until then GetOverlayIndexForLayerType would
		/// dereference null.
		/// </summary>
		Dictionary<OverlayTileLayerType, int> overlayLayerTypeToIndex;

		public BgLayer(LevelSection levelSection, GamePrefs gamePrefs, int width, int height)
		{
			this.levelSection = levelSection;
			this.gamePrefs = gamePrefs;
			this.width = width;
			this.height = height;
			// The ground layer is not added to overlays, so every loop over overlays skips it.
			this.bgTiles = new OverlayTileLayer(OverlayTileLayerType.Background, levelSection, gamePrefs, this, 0, BgBlockType.EmptySquare);
			this.overlays = new List<OverlayTileLayer>();
			this.tilegridBgMeshes = new Dictionary<TileGrid, GameObject>();
			InitializeEdgeBlockLayers();
		}

		//i is 'x'
		//j is 'y'

		public int GetXCoord(int index) {
			// Example: with width 5, index 12 maps to x 2 and y 2.
			return index % width;
		}

		public int GetYCoord(int index) {
			return index / width;
		}

		public int GetIndexAt(int i, int j) {
			return i + j * width;
		}

		public void Clear()
		{
			// Clear destroys sprites and background meshes but keeps the layer objects and the
			// overlays list.
			if (bgTiles != null) {
				bgTiles.DestroySprites();
			}
			foreach (EdgeBlockLayer edgeBlockLayer in edgeBlockLayers.Values) {
				if (edgeBlockLayer != null) {
					edgeBlockLayer.DestroySprites();
				}
			}
			foreach (OverlayTileLayer overlay in overlays)
			{
				overlay.DestroySprites();
			}
			foreach (KeyValuePair<TileGrid, GameObject> kvp in tilegridBgMeshes)
			{
				UnityEngine.Object.Destroy(kvp.Value);
			}
			tilegridBgMeshes.Clear();
		}

		public void AddOverlay(OverlayTileLayer overlay)
		{
			if (overlayLayerTypeToIndex == null) {
				overlayLayerTypeToIndex = new Dictionary<OverlayTileLayerType, int>();
			}
			// A second overlay of the same type is logged and dropped, so the first one added
			// stays; its stored index is its position in overlays.
			if (overlayLayerTypeToIndex.ContainsKey(overlay.OverlayLayerType))
			{
				Debug.LogError("BgLayer already contains overlay of type: " + overlay.OverlayLayerType);
				return;
			}
			overlays.Add(overlay);
			overlayLayerTypeToIndex.Add(overlay.OverlayLayerType, overlays.Count - 1);
		}

		public int GetOverlayIndexForLayerType(OverlayTileLayerType layerType)
		{
			if (overlayLayerTypeToIndex.ContainsKey(layerType))
			{
				return overlayLayerTypeToIndex[layerType];
			}
			Debug.LogError("BgLayer does not contain overlay of type: " + layerType);
			// Callers that index overlays directly with this result, such as
			// GetClearableItemBlockAt, will throw when no Item overlay exists.
			return -1;
		}

		void InitializeEdgeBlockLayers()
		{
			this.edgeBlockLayers = new Dictionary<EdgeBlockLayerType, EdgeBlockLayer>();

			// Every enum value gets a layer from the factory, including values whose layer may
			// turn out null, which is why Clear checks for null.
			foreach(EdgeBlockLayerType t in Enum.GetValues(typeof(EdgeBlockLayerType)))
			{
				this.edgeBlockLayers.Add(t, EdgeBlockLayer.CreateEdgeBlockLayer(t, levelSection, width, height));
			}
		}

		public bool IsObstructed(int i, int j)
		{
			if (bgTiles.IsObstructed(i, j)) {
				return true;
			}
			return IsObstructedOnOtherLayers(i, j);
		}

		public bool IsObstructedOnOtherLayers(int i, int j)
		{
			foreach (OverlayTileLayer overlay in overlays) {
				if (overlay.IsObstructed(i, j)) {
					return true;
				}
			}
			return false;
		}

		public bool IsItemSpawnBlocker(int i, int j)
		{
			// Checks run in order: ground flag, then the section tile grid, then overlays; the
			// first hit returns true.
			BgBlock ground = bgTiles.GetBlockAt(i, j);
			if (ground!=null && ground.blockInfo.blockItemSpawns)
			{
				return true;
			}
			TileGrid tg = levelSection.sectionTileGrid;
			// Converts this layer's world index to the tile grid's local index; a result of -1
			// means no tile, which counts as a spawn blocker.
			int idx = tg.GetTileAtIdx(tg.WorldIdxToLocal(j*width+i, this));
			if (idx == -1)
			{
				return true;
			}
			if (TileGridResources.IsSpecialBlock(idx))
			{
				BlockInfo properties = TileGridResources.blockProperties[idx];
				if (properties.blocksItemSpawns)
				{
					return true;
				}
			}
			foreach (OverlayTileLayer overlay in overlays) {
				BgBlock block = overlay.GetBlockAt(i, j);
				if (block.blockInfo.blockItemSpawns) {
					return true;
				}
			}
			return false;
		}

		public Vector2 GetWorldDimensions() {
			return TileGridResources.LocalPositionForTile(this.width, -this.height, false);
		}

		/// <summary>
		/// These iterators run lazily and yield the ground block before any overlay block, in
		/// overlay order.
		/// </summary>
		public IEnumerable<BgBlock> GetInteractiveBlocksAt(int i, int j)
		{
			BgBlock block = bgTiles.GetBlockAt(i, j);
			if( block != null && block.blockInfo.interactive )
				yield return block;
			foreach (OverlayTileLayer ov in overlays) {
				block = ov.GetBlockAt(i, j);
				if( block != null && block.blockInfo.interactive )
					yield return block;
			}
		}

		public IEnumerable<BgBlock> GetInterruptMoveBlocksAt(int i, int j) {
			BgBlock block = bgTiles.GetBlockAt(i, j);
			if (block != null && block.blockInfo.interruptMove )
				yield return block;
			foreach (OverlayTileLayer ov in overlays) {
				block = ov.GetBlockAt(i, j);
				if (block != null && block.blockInfo.interruptMove)
					yield return block;
			}
		}

		public IEnumerable<BgBlock> GetClearSensitiveBlocksAt(int i, int j) {
			BgBlock block = bgTiles.GetBlockAt(i, j);
			if (block != null && block.blockInfo.clearSensitive )
				yield return block;
			foreach (OverlayTileLayer ov in overlays) {
				block = ov.GetBlockAt(i, j);
				if (block != null && block.blockInfo.clearSensitive)
					yield return block;
			}
		}

		public BgBlock GetClearableItemBlockAt(int i, int j)
		{
			// On first lookup any Item block, clearable or not, gets a ParentTrigger holding its
			// coordinates, which stays on the block for later calls.
			BgBlock block = overlays[GetOverlayIndexForLayerType(OverlayTileLayerType.Item)].GetBlockAt(i, j);
			if (block != null && block.trigger == null) {
				block.trigger = new ParentTrigger(i, j);
			}
			if (block != null && block.blockInfo.clearableItem)
				return block;
			return null;
		}

		public BgBlock GetClearableItemBlockAt(int idx)
		{
			BgBlock block = overlays[GetOverlayIndexForLayerType(OverlayTileLayerType.Item)].GetBlockAt(idx);
			if (block != null && block.trigger == null) {
				// Coordinates come from the index: with width 8, index 19 gives (3, 2).
				block.trigger = new ParentTrigger(idx%width, idx/width);
			}
			if (block != null && block.blockInfo.clearableItem)
				return block;
			return null;
		}

		public IEnumerable<BgBlock> GetModifierBlocksAt(int i, int j) {
			foreach (OverlayTileLayer ov in overlays) {
				BgBlock block = ov.GetBlockAt(i, j);
				if (block != null && block.blockInfo.modifier)
					yield return block;
			}
		}

		public IEnumerable<BgBlock> GetHiderBlocksAt(int i, int j) {
			foreach (OverlayTileLayer overlay in overlays) {
				BgBlock block = overlay.GetBlockAt(i, j);
				if (block != null && block.blockInfo.blockType == BgBlockType.Hider)
					yield return block;
			}
		}

		public IEnumerable<BgBlock> GetTreasureBlocksAt(int i, int j) {
			foreach (OverlayTileLayer overlay in overlays) {
				BgBlock block = overlay.GetBlockAt(i, j);
				if (block != null && block.blockInfo.blockType == BgBlockType.Treasure)
					yield return block;
			}
		}

		/// <summary>
		/// Prefers the ground block; it then returns the first matching overlay. If nothing
		/// matches, it returns null.
		/// </summary>
		public BgBlock GetBlockOfType(int i, int j, BgBlockType blockType)
		{
			BgBlock block = null;
			block = bgTiles.GetBlockAt(i, j);
			if (block == null || block.blockInfo.blockType != blockType)
			{
				foreach (OverlayTileLayer overlay in overlays)
				{
					block = overlay.GetBlockAt(i, j);
					if (block != null && block.blockInfo.blockType == blockType)
					{
						return block;
					}
				}
				return null;
			}
			return block;
		}

		/// <summary>
		/// Unlike GetBlockOfType, only the ground layer is checked.
		/// </summary>
		public BgBlock GetBgBlockOfType(int i, int j, BgBlockType blockType) {
			BgBlock block = null;
			block = bgTiles.GetBlockAt (i, j);
			if (block == null || block.blockInfo.blockType != blockType) {
				return null;
			}
			return block;
		}

		public bool HasClearSensitiveOverlayAt(int i, int j) {
			foreach (OverlayTileLayer overlay in overlays)
			{
				BgBlock block = overlay.GetBlockAt(i, j);
				if (block != null && block.blockInfo.clearSensitive)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Adds tileIdx and each orthogonal neighbour whose shared edge is not blocked by a heavy
		/// blocker, so only heavy barriers stop aggregation; tileIdx must equal i + j * width.
		/// Example: width 5, (2,1) at index 7 can add 6, 8, 2 and 12. coordSet only covers this
		/// call, so entries already in coordList are not deduplicated.
		/// </summary>
		public void ForceAggregateBlocksAt(List<int> coordList, int i, int j, int tileIdx)
		{
			HashSet<int> coordSet = new HashSet<int>();
			coordList.Add(tileIdx);
			coordSet.Add(tileIdx);
			// The body does not depend on layer, so each pass repeats the same four checks and
			// coordSet keeps any index from being added twice.
			foreach (EdgeBlockLayer layer in edgeBlockLayers.Values)
			{
				int checkIdx = -1;
				if(i>0 && !BlocksPath(i, j, i-1, j, true))
				{
					checkIdx = tileIdx-1;
					if(!coordSet.Contains(checkIdx))
					{
						coordList.Add(checkIdx);
						coordSet.Add(checkIdx);
					}
				}
				if(i<width-1 && !BlocksPath(i, j, i+1, j, true))
				{
					checkIdx = tileIdx+1;
					if(!coordSet.Contains(checkIdx))
					{
						coordList.Add(checkIdx);
						coordSet.Add(checkIdx);
					}
				}
				if(j>0 && !BlocksPath(i, j, i, j-1, true))
				{
					checkIdx = tileIdx-width;
					if(!coordSet.Contains(checkIdx))
					{
						coordList.Add(checkIdx);
						coordSet.Add(checkIdx);
					}
				}
				if(j<height-1 && !BlocksPath(i, j, i, j+1, true))
				{
					checkIdx = tileIdx+width;
					if(!coordSet.Contains(checkIdx))
					{
						coordList.Add(checkIdx);
						coordSet.Add(checkIdx);
					}
				}
			}
		}

		/// <summary>
		/// A move is blocked as soon as any one edge layer blocks it.
		/// </summary>
		public bool BlocksPath(int x0, int y0, int x1, int y1, bool heavyBlocker = false, bool pillarsBlock = true)
		{
			foreach (EdgeBlockLayer layer in edgeBlockLayers.Values)
			{
				if (layer.BlocksPath(x0, y0, x1, y1, heavyBlocker, pillarsBlock))
				{
					return true;
				}
			}
			return false;
		}

		public void ApplyTileGrid(TileGrid tg)
		{
			// Without a CreateTilesByLevel in the scene nothing is initialised and no mesh is
			// recorded.
			CreateTilesByLevel tilePlacement = GameObject.FindObjectOfType<CreateTilesByLevel> ();
			if (tilePlacement != null) {
				tilePlacement.Initialize (levelSection, tg);
				tilegridBgMeshes [tg] = tilePlacement.bgTileContainer;
			}
		}

		public void GenerateLaneBackers()
		{
			// Requires a CreateTilesByLevel in the scene; each lane path or lane start tile is
			// queued, and FinalizeBackerGeneration runs once after the full grid scan.
			CreateTilesByLevel tilePlacement = GameObject.FindObjectOfType<CreateTilesByLevel> ();
			for (int j = 0; j < height; ++j) {
				for (int i = 0; i < width; ++i) {
					switch (bgTiles.tiles [i + j * width].blockInfo.blockType)
					{
						case BgBlockType.LanePath:
						case BgBlockType.LaneStartPoint:
							tilePlacement.AddBackerLaneTile (i, j);
							break;
					}
				}
			}
			tilePlacement.FinalizeBackerGeneration ();
		}

		/// <summary>
		/// A tile-grid special block stops an explosion when its block properties say so and its
		/// durability is not pending destruction; overlays count when they block explosions or are
		/// impassable, with the same durability exception. The special block is checked before any
		/// overlay.
		/// </summary>
		public bool AnyBlockingBlockAtIdx(int worldIdx)
		{
			//get the tile grid tile at this tile
			bool shouldReturn = false;
			TileGrid tg = levelSection.sectionTileGrid;
			int localIdx = tg.WorldIdxToLocal(worldIdx, this);
			SpecialBlock block = tg.GetSpecialBlock(localIdx);
			if (block != null)
			{
				SpecialBlock specialBlock = block;
				bool blocksExplosion = TileGridResources.blockProperties[tg.GetTileAtIdx(localIdx)].blocksExplosions;
				bool canDamage = true;
				Game.Tiles.Components.DurabilityComponent dur = (Game.Tiles.Components.DurabilityComponent)specialBlock.GetBlockComponent(Game.Tiles.Components.BlockComponentType.Durability);
				if (dur != null)
				{
					canDamage = !dur.IsPendingDestruction();
				}
				shouldReturn = blocksExplosion && canDamage;
			}
			if (shouldReturn)
			{
				return true;
			}
			//foreach overlay
			//get the overlay at the index
			//if the overlay blocks the path
			bool hasBlockingOverlay = false;
			foreach (OverlayTileLayer overlay in tg.levelSection.backgroundLayer.overlays)
			{
				BgBlock bgBlock = overlay.GetBlockAt(worldIdx);
				if (bgBlock != null)
				{
					bool blocksExplosion = bgBlock.blockInfo.blockExplosions || !bgBlock.blockInfo.passable;
					bool canDamage = true;
					Game.Tiles.Components.DurabilityComponent dur = (Game.Tiles.Components.DurabilityComponent)bgBlock.GetBlockComponent(Game.Tiles.Components.BlockComponentType.Durability);
					if (dur != null)
					{
						canDamage = !dur.IsPendingDestruction();
					}
					hasBlockingOverlay = blocksExplosion && canDamage;
					if (hasBlockingOverlay)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}

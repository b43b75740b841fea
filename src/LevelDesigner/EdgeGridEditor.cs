/*
 * Stores a layer of edge blocks in which every grid cell owns one top slot and one left slot, and
 * turns edits and tool previews into pooled sprites. Edits go through SetEdgeBlockInternal, which
 * writes a block ID into data and marks a sprite index dirty. Previews go into toolModifier and
 * mark the same indices. Indices below width*height stand for top edges and the next width*height
 * for left edges. UpdateSprites decodes them to spawn, refresh or erase sprites. Subclasses supply
 * the ID mapping, the sprites and the positions, and the flat list format stores every top slot
 * before every left slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LevelDesigner
{
	public abstract class EdgeGridEditor : Grid
	{
		/// <summary>
		/// Holds one EdgeData per cell at Idx(i, j). The entries are dereferenced without null
		/// checks, while their top and left blocks may be null for an empty slot.
		/// </summary>
		public List<Game.EdgeData> data;

		/// <summary>
		/// A dictionary of tool modifiers. Maps data array indices to a temporary edge block ID.
		/// 
		/// This is used to show tool previews, since it's easier overall than trying to put those in
		/// an OpaqueSpriteGrid instance. It also doesn't touch the data array, so the undo system and
		/// all the level editor's data handling is completely untouched by these.
		/// </summary>
		protected Dictionary<int, int> toolModifier;

		public abstract Sprite GetEdgeBlockSprite(int placeableIndex);
		protected abstract Game.Tiles.EdgeBlock CreateDefaultEdgeBlock();
		/// <summary>
		/// These mappings convert between the editor's placeable indices and the IDs stored in
		/// blocks, in both directions, for reading, saving and drawing.
		/// </summary>
		public abstract int GetEdgeBlockIDFromPlaceableIndex(int placeableIndex);
		public abstract int GetPlaceableIndexFromEdgeBlockID(int edgeBlockID);
		protected abstract Vector3 GetSpriteSpawnPosition(int i, int j, bool top, int placeableIdx);
		
		public EdgeGridEditor(SectionViewLogic sectionViewLogic, int width, int height, Placeable.Type placeableType, int sortingOrder = 0) :
			base(sectionViewLogic, width, height, placeableType, sortingOrder)
		{
			// The capacity is only a starting size: keys reach up to twice width*height, because
			// left-edge previews are stored past the top range.
			toolModifier = new Dictionary<int, int>(width * height);
		}

		/// <summary>
		/// Sprite indices waiting for UpdateSprites. Being a set, it folds repeated edits to one
		/// slot into a single refresh.
		/// </summary>
		protected HashSet<int> dirtySprites = new HashSet<int>();

		
		/// <summary>
		/// Splits the hovered cell along its diagonals into four triangles and picks the nearest
		/// edge. The y-floor side gives this cell's top, the x-floor side gives this cell's left,
		/// the far x side gives the next cell's left, and the far y side gives the next cell's top.
		/// For (3.8, 2.3) the offset is (0.8, 0.3); because 0.8 &gt; 0.3 and 0.8 &gt;= 0.7, the
		/// result is (4, 2) with top false. With noOffsetting the result is (3, 2). Off-grid input
		/// yields null and false.
		/// </summary>
		public virtual void GetEdgeBlockPositionAtMouse(int currentPlaceableIdx, out int[] gridPos, out bool top, bool noOffsetting = false)
		{
			float[] floatPos = GridFloatPositionUnderMouse();
			if (floatPos != null)
			{
				int[] flooredPos = new[] { Mathf.FloorToInt(floatPos[0]), Mathf.FloorToInt(floatPos[1]) };	// x and y coordinate of square that the mouse is over
				float[] offset = new[] { floatPos[0] - (float) flooredPos[0], floatPos[1] - (float) flooredPos[1] };
				int offsettingParameter = noOffsetting? 0 : 1;
				if (offset[0] > offset[1])
				{
					if (offset[0] < (1.0f - offset[1]))
					{
						gridPos = new[] { flooredPos[0], flooredPos[1] };
						top = true;
					}
					else
					{
						gridPos = new[] { flooredPos[0] + offsettingParameter, flooredPos[1] };
						top = false;
					}
				}
				else
				{
					if (offset[0] < (1.0f - offset[1]))
					{
						gridPos = new[] { flooredPos[0], flooredPos[1] };
						top = false;
					}
					else
					{
						gridPos = new[] { flooredPos[0], flooredPos[1] + offsettingParameter };
						top = true;
					}
					
				}
			}
			else
			{
				gridPos = null;
				top = false;
			}
		}
		
		/// <summary>
		/// Returns -1 only when the slot has no block object; a block that exists is mapped from
		/// its ID even when that ID is 0.
		/// </summary>
		public int GetPlaceableIndex(int i, int j, bool top)
		{
			Game.EdgeData ed = data[Idx(i, j)];
			if (top)
			{
				if (ed.top != null)
				{
					return GetPlaceableIndexFromEdgeBlockID(ed.top.Id());
				}
			}
			else
			{
				if (ed.left != null)
				{
					return GetPlaceableIndexFromEdgeBlockID(ed.left.Id());
				}	
			}			 
			return -1;
		}
		
		/// <summary>
		/// Writes placeable index 0 and dirties the slot, so the next UpdateSprites removes the
		/// sprite, and also the block object if the resulting ID is 0.
		/// </summary>
		public virtual void ClearEdgeBlocks(int[] gridPos, bool top)
		{
			int IdxV = Idx(gridPos[0], gridPos[1]);
			int hCount = width * height;
			
			SetEdgeBlockInternal(IdxV, hCount, top, 0);
		}

		protected virtual void ClearEdgeBlocks(int i, int j)
		{
			int IdxV = Idx(i, j);
			int hCount = width * height;
			
			// top
			SetEdgeBlockInternal(IdxV, hCount, true, 0);
			// left
			SetEdgeBlockInternal(IdxV, hCount, false, 0);
		}

		public void ClearEdgeBlockToolModifiers(int i, int j)
		{
			int idx = Idx(i, j);
			ClearEdgeBlockToolModifiers(idx);
		}

		/// <summary>
		/// Removes the top preview at idx and the left preview at idx + width*height and dirties
		/// both, so UpdateSprites redraws what data holds. Removing an absent key does nothing.
		/// </summary>
		public void ClearEdgeBlockToolModifiers(int idx)
		{
			int idx2 = idx + width * height;
			toolModifier.Remove(idx);
			toolModifier.Remove(idx2);
			dirtySprites.Add(idx);
			dirtySprites.Add(idx2);
		}

		public void SetEdgeBlock(int[] gridPos, bool top, Placeable placeable)
		{
			int IdxV = Idx(gridPos);
			int hCount = width * height;

			SetEdgeBlockInternal(IdxV, hCount, top, placeable.index);
		}

		public void SetEdgeBlock(int i, int j, bool top, int placeableIndex)
		{
			int IdxV = Idx(i, j);
			int hCount = width * height;
			
			SetEdgeBlockInternal(IdxV, hCount, top, placeableIndex);
		}

		public void SetEdgeBlock(int idx, bool top, int placeableIndex)
		{
			int hCount = width * height;
			
			SetEdgeBlockInternal(idx, hCount, top, placeableIndex);
		}
		
		/// <summary>
		/// Shifting j by height moves the key past the top indices into the left range that
		/// UpdateSprites decodes. Dictionary.Add throws if a preview already sits on this slot, so
		/// clear it before setting it again.
		/// </summary>
		public void SetEdgeBlockToolModifier(int i, int j, bool top, int edgeBlockId)
		{
			int IdxV = Idx(i, j + (top ? 0 : height));
			toolModifier.Add(IdxV, edgeBlockId);
			dirtySprites.Add(IdxV);
		}
		
		/// <summary>
		/// Writes into the existing block or a new default one, so a slot set to any index keeps a
		/// block object until EraseEdgeBlock drops it. Top edges dirty idx and left edges dirty idx
		/// + hCount.
		/// </summary>
		protected virtual void SetEdgeBlockInternal(int idx, int hCount, bool top, int placeableIndex, bool levelRead = false)
		{
			Game.EdgeData ed = data[idx];
			if (top)
			{
				if (ed.top == null)
					ed.top = CreateDefaultEdgeBlock();
				ed.top.SetId(GetEdgeBlockIDFromPlaceableIndex(placeableIndex));
				dirtySprites.Add(idx);
			}
			else
			{
				if (ed.left == null)
					ed.left = CreateDefaultEdgeBlock();
				ed.left.SetId(GetEdgeBlockIDFromPlaceableIndex(placeableIndex));
				dirtySprites.Add(idx + hCount);
			}
		}
		
		/// <summary>
		/// Based on the CheckForChanges() method from OpaqueSpriteGrid.
		/// Update the sprites in the dirtySprites collection to match their sprite data
		/// </summary>
		public override void UpdateSprites()
		{
			int hCount = width * height;
			foreach (int spriteIdx in dirtySprites)
			{
				int idx = spriteIdx;
				
				// i is 0 for top indices and 1 for left ones. With width 4 and height 3 (hCount
				// 12), sprite index 17 gives i = 1, so a left edge, then cell 5, x = 1, y = 1.
				int i = idx / hCount;
				int t = i % 2;
				bool top = t == 0;
				
				idx -= hCount * i;
				int x = idx % width;
				int y = idx / width;

				UpdateSpriteForEdgeBlock(top, x, y, idx, spriteIdx);
			}
			
			// Clearing after the loop avoids changing the set while it is being enumerated.
			dirtySprites.Clear();
		}

		protected virtual int SpriteIdxToEdgeBlockID(int spriteIdx)
		{
			int hCount = width * height;

			bool top = SpriteIdxToTop(spriteIdx);
			Game.EdgeData edgeBlockData = data[spriteIdx % hCount];
			int edgeBlockId = 0;
			if (top)
			{
				edgeBlockId = edgeBlockData.top != null ? edgeBlockData.top.Id() : 0;
			}
			else
			{
				edgeBlockId = edgeBlockData.left != null ? edgeBlockData.left.Id() : 0;
			}
			return edgeBlockId;
		}

		protected bool SpriteIdxToTop(int spriteIdx)
		{
			int hCount = width * height;
			int i = spriteIdx / hCount;
			int t = i % 2;
			bool top = t == 0;
			return top;
		}
		
		/// <summary>
		/// Given an edge block, get the "sprite object" for this class. Doesn't instantiate an object if it doesn't exist.
		/// </summary>
		/// <param name="edgeBlockData">The edge block's data (this contains both of an edge's possible top and left EdgeBlock properties).</param>
		/// <param name="spriteIdx">The sprite idx to get the sprite from.</param>
		/// <returns></returns>
		protected virtual Game.Tiles.EdgeBlock SpriteIdxToEdgeBlockObject(Game.EdgeData edgeBlockData, int spriteIdx)
		{
			Game.Tiles.EdgeBlock edgeBlock;
			
			bool top = SpriteIdxToTop(spriteIdx);
			if (top)
			{
				if (edgeBlockData.top == null)
					edgeBlockData.top = CreateDefaultEdgeBlock();
				edgeBlock = edgeBlockData.top;
			}
			else
			{
				if (edgeBlockData.left == null)
					edgeBlockData.left = CreateDefaultEdgeBlock();
				edgeBlock = edgeBlockData.left;
			}
			
			return edgeBlock;
		}

		/// <summary>
		/// A preview ID in toolModifier wins over the stored ID, so previews show without touching
		/// data. A nonzero ID swaps the image on the existing sprite or spawns one from the pool;
		/// an ID of 0 erases instead.
		/// </summary>
		protected virtual void UpdateSpriteForEdgeBlock(bool top, int i, int j, int idx, int spriteIdx)
		{
			Game.EdgeData edgeBlockData = data[idx];
			int edgeBlockId;
			if (!toolModifier.TryGetValue(spriteIdx, out edgeBlockId))
			{
				edgeBlockId = SpriteIdxToEdgeBlockID(spriteIdx);
			}

			if (edgeBlockId != 0)
			{
				Game.Tiles.EdgeBlock edgeBlock = SpriteIdxToEdgeBlockObject(edgeBlockData, spriteIdx);
				if (edgeBlock.sprite == null)
				{
					edgeBlock.sprite = spritePool.SpawnSprite(
						GetEdgeBlockSprite(GetPlaceableIndexFromEdgeBlockID(edgeBlockId)),
						GetSpriteSpawnPosition(i, j, top, GetPlaceableIndexFromEdgeBlockID(edgeBlockId)),
						this.sortingOrder,
						null,
						null
					);

					if (!top)
					{
						// Left edges reuse the sprite turned 90 degrees about Z so it lies along
						// the vertical edge.
						edgeBlock.sprite.transform.localRotation = Quaternion.AngleAxis(90, Vector3.forward);
					}

					OnEdgeBlockSpriteSpawn(edgeBlock.sprite, GetPlaceableIndexFromEdgeBlockID(edgeBlockId));
				}
				else
				{
					edgeBlock.sprite.spriteRendererComponent.sprite = GetEdgeBlockSprite(GetPlaceableIndexFromEdgeBlockID(edgeBlockId));

					OnEdgeBlockSpriteRefresh(edgeBlock.sprite, GetPlaceableIndexFromEdgeBlockID(edgeBlockId));
				}
			}
			else
			{
				EraseEdgeBlock(top, spriteIdx, edgeBlockData);
			}
		
		}

		/// <summary>
		/// Returns the sprite to the pool, and drops the block object only when its stored ID is 0.
		/// A placed block therefore keeps its data, so a preview ID of 0 hides its sprite without
		/// deleting it.
		/// </summary>
		protected virtual void EraseEdgeBlock(bool top, int spriteIdx, Game.EdgeData edgeBlockData)
		{
			if (top)
			{
				if (edgeBlockData.top != null)
				{
					if (edgeBlockData.top.sprite != null)
					{
						spritePool.DestroySprite(edgeBlockData.top.sprite);
						edgeBlockData.top.sprite = null;
					}
					if (edgeBlockData.top.Id() == 0)
					{
						edgeBlockData.top = null;
					}
				}
			}
			else
			{
				if (edgeBlockData.left != null)
				{
					if (edgeBlockData.left.sprite != null)
					{
						spritePool.DestroySprite(edgeBlockData.left.sprite);
						edgeBlockData.left.sprite = null;
					}

					if (edgeBlockData.left.Id() == 0)
					{
						edgeBlockData.left = null;
					}
				}
			}
		}

		protected virtual void OnEdgeBlockSpriteSpawn(Util.PooledSprite spriteObj, int placeableIdx) {}
		protected virtual void OnEdgeBlockSpriteRefresh(Util.PooledSprite spriteObj, int placeableIdx) {}

		public override Dictionary<string, object> SerializeToJSONDict()
		{
			Dictionary<string, object> obj = new Dictionary<string, object>
			{
				{ "width", width },
				{ "height", height },
				{ "sortingOrder", sortingOrder },
				{ "tileData", GetFlatData() },
				{ "visible", visible },
				{ "placeableType", (int)placeableType }
			};
			
			return obj;
		}
		
		/// <summary>
		/// Always builds a BarrierGridEditor, whatever placeableType says. It logs an error and
		/// returns null when width or height is not positive or tileData is missing.
		/// </summary>
		public static BarrierGridEditor DeserializeFromJSONDict(SectionViewLogic sectionView, Dictionary<string, object> jsonDict)
		{
			int width = SerializerUtility.IntFromDict(jsonDict, "width", 0);
			int height = SerializerUtility.IntFromDict(jsonDict, "height", 0);
			bool visible = SerializerUtility.BoolFromDict(jsonDict, "visible", true);
			int sortingOrder = SerializerUtility.IntFromDict(jsonDict, "sortingOrder", 0);
			Placeable.Type placeableType = (Placeable.Type)SerializerUtility.IntFromDict(jsonDict, "placeableType", 0);
			List<int> flatData = SerializerUtility.IntListFromDict(jsonDict, "tileData");
			
			// Validate
			if (width <= 0)
			{
				Debug.LogError("Deserializer: Invalid edge grid width '" + width + "'. Aborting.");
				return null;
			} 
			if (height <= 0)
			{
				Debug.LogError("Deserializer: Invalid edge grid height '" + height + "'. Aborting.");
				return null;
			}
			if (flatData == null)
			{
				Debug.LogError("Deserializer: Invalid or missing edge grid data. Aborting.");
				return null;
			}
		
			BarrierGridEditor result = new BarrierGridEditor(sectionView, width, height, placeableType, sortingOrder);
			result.ReadFlatData(flatData);
			
			return result;
		}
		
		/// <summary>
		/// Writes all top slots first, then all left slots, each as a placeable index or 0 for no
		/// block. If cell 0 has a top block of index 5 and cell 1 has a left block of index 3, the
		/// list is [5, 0, 0, 3].
		/// </summary>
		protected virtual List<int> GetFlatData()
		{
			// left vertical walls, top horizontal walls
			List<int> flatData = new List<int>(data.Count * 2);
			
			foreach (Game.EdgeData ed in data)
			{
				if (ed.top != null)
				{
					flatData.Add(GetPlaceableIndexFromEdgeBlockID(ed.top.Id()));
				}
				else
				{
					flatData.Add(0);
				}
				
			}
			
			foreach (Game.EdgeData ed in data)
			{
				if (ed.left != null)
				{
					flatData.Add(GetPlaceableIndexFromEdgeBlockID(ed.left.Id()));
				}
				else
				{
					flatData.Add(0);
				}
				
			}
			
			return flatData;
		}
		
		/// <summary>
		/// Splits the list in half, top values then left values, and sets only the nonzero entries,
		/// so empty slots get no block objects. With an odd length the last entry is ignored.
		/// </summary>
		protected virtual void ReadFlatData(List<int> flatData)
		{
			// left vertical walls, top horizontal walls
			int count = flatData.Count / 2;
			for (int i = 0; i < count; i++)
			{
				int topData = flatData[i];
				int leftData = flatData[i + count];

				if (topData != 0)
				{
					SetEdgeBlockInternal(i, count, true, topData, true);
				}
				if (leftData != 0)
				{
					SetEdgeBlockInternal(i, count, false, leftData, true);
				}
			}
		}

		/// <summary>
		/// Clamps the mask rectangle to the grid, clears both edges of each cell whose mask tile is
		/// nonzero, and returns the number of cells cleared. A mask at x = -2 with width 5 scans
		/// grid columns 0 to 2, reading mask columns 2 to 4.
		/// </summary>
		public int ClearEdgeBlocksWithMask(SpriteGridSelection selectionMask)
		{
			// Prepare ranges to iterate over
			int x1 = selectionMask.x;
			int x2 = x1 + selectionMask.width;
			int y1 = selectionMask.y;
			int y2 = y1 + selectionMask.height;
			x1 = Mathf.Clamp(x1, 0, this.width);
			x2 = Mathf.Clamp(x2, 0, this.width);
			y1 = Mathf.Clamp(y1, 0, this.height);
			y2 = Mathf.Clamp(y2, 0, this.height);

			// Iterate over and clear the mask'ed tiles
			int count = 0;
			for (int tgtTileY = y1; tgtTileY < y2; tgtTileY++)
			{
				for (int tgtTileX = x1; tgtTileX < x2; tgtTileX++)
				{
					// The mask is read relative to its own origin, not the clamped start.
					if (selectionMask.GetTile(tgtTileX - selectionMask.x, tgtTileY - selectionMask.y) != 0)
					{
						ClearEdgeBlocks(tgtTileX, tgtTileY);
						count++;
					}
				}
			}

			return count;
		}

		/// <summary>
		/// rect holds x, y, width, height. It is clamped to the grid, and every covered cell loses
		/// both its top and left previews.
		/// </summary>
		public override void ClearToolModifierInRect(int[] rect)
		{
			int x1 = rect[0];
			int x2 = x1 + rect[2];
			int y1 = rect[1];
			int y2 = y1 + rect[3];
			
			x1 = Mathf.Clamp(x1, 0, width);
			x2 = Mathf.Clamp(x2, 0, width);
			y1 = Mathf.Clamp(y1, 0, height);
			y2 = Mathf.Clamp(y2, 0, height);
			
			for (int y = y1; y < y2; y++)
			{
				int rowIdx = y * width;
				for (int x = x1; x < x2; x++)
				{
					int idx = rowIdx + x;
					ClearEdgeBlockToolModifiers(idx);
				}
			}
		}

		public EdgeGridSelection MakeSelection(int[] usedRect, bool active)
		{
			if (active)
				return new EdgeGridSelection(this, usedRect);

			return null;
		}
		
		/// <summary>
		/// Picks the subclass from the layer type through CreateEditorEdgeGrid, with the same
		/// validation as the barrier-only overload.
		/// </summary>
		public static EdgeGridEditor DeserializeFromJSONDict(Game.EdgeBlockLayerType edgeBlockLayerType, SectionViewLogic sectionView, Dictionary<string, object> jsonDict)
		{
			int width = SerializerUtility.IntFromDict(jsonDict, "width", 0);
			int height = SerializerUtility.IntFromDict(jsonDict, "height", 0);
			bool visible = SerializerUtility.BoolFromDict(jsonDict, "visible", true);
			int sortingOrder = SerializerUtility.IntFromDict(jsonDict, "sortingOrder", 0);
			Placeable.Type placeableType = (Placeable.Type)SerializerUtility.IntFromDict(jsonDict, "placeableType", 0);
			List<int> flatData = SerializerUtility.IntListFromDict(jsonDict, "tileData");
			
			// Validate
			if (width <= 0)
			{
				Debug.LogError("Deserializer: Invalid barrier grid width '" + width + "'. Aborting.");
				return null;
			} 
			if (height <= 0)
			{
				Debug.LogError("Deserializer: Invalid barrier grid height '" + height + "'. Aborting.");
				return null;
			}
			if (flatData == null)
			{
				Debug.LogError("Deserializer: Invalid or missing barrier grid data. Aborting.");
				return null;
			}
		
			EdgeGridEditor result = CreateEditorEdgeGrid(edgeBlockLayerType, sectionView, width, height, placeableType, sortingOrder);
			result.ReadFlatData(flatData);
			
			return result;
		}
		
		/// <summary>
		/// Returns null for a layer type that has no editor.
		/// </summary>
		public static EdgeGridEditor CreateEditorEdgeGrid(Game.EdgeBlockLayerType edgeBlockLayerType, SectionViewLogic sectionViewLogic, int width, int height, Placeable.Type placeableType, int sortingOrder = 0)
		{
			switch (edgeBlockLayerType)
			{
				case Game.EdgeBlockLayerType.Barrier:
					return new BarrierGridEditor(sectionViewLogic, width, height, placeableType, sortingOrder);
					
				case Game.EdgeBlockLayerType.Louver:
					return new LouverGridEditor(sectionViewLogic, width, height, placeableType, sortingOrder);
					
				default:
					return null;
			}
		}

		/// <summary>
		/// Any unlisted layer type falls back to Barrier.
		/// </summary>
		public static Placeable.Type EdgeGridBlockLayerTypeToPlaceableType(Game.EdgeBlockLayerType edgeBlockGridType)
		{
			switch (edgeBlockGridType)
			{
				case Game.EdgeBlockLayerType.Barrier:
					return Placeable.Type.Barrier;
				
				case Game.EdgeBlockLayerType.Louver:
					return Placeable.Type.Louver;
					
				default:
					return Placeable.Type.Barrier;
			}
		}
	}
}

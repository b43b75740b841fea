/*
 * Holds the barriers that sit on tile edges of one level section, with one EdgeData per tile whose
 * top and left slots each may carry a BarrierBlock. SetFromFlatData loads barrier ids from level
 * data and then spawns pooled sprite pieces for each barrier through SpawnSprites and SpawnObject.
 * BlocksPath answers whether a move between two orthogonally adjacent tiles crosses a barrier that
 * still stands, and the Has/Get accessors read single edges by tile coordinates. Tiles are stored
 * row by row at index i + j * width.
 */
using System.Collections.Generic;
using Util;
using Game.Tiles;
using Game.Tiles.Components;
using UnityEngine;

namespace Game
{
	public class BarrierLayer : EdgeBlockLayer
	{
		const float bCol = 0.6f;
		const float sCol = 0.15f;
		const float fSca = 0.1f;

		public BarrierLayer(LevelSection levelSection, int width, int height)
		{
			this.levelSection = levelSection;
			this.width = width;
			this.height = height;
			// Every tile gets an empty EdgeData up front, so the accessors can index any in-range
			// tile without a null check on the entry itself.
			this.data = new List<EdgeData>(width * height);
			for (int i = 0; i < width * height; ++i) {
				data.Add(new EdgeData());
			}
		}

		public override EdgeBlockLayerType GetEdgeBlockLayerType()
		{
			return EdgeBlockLayerType.Barrier;
		}

		public override void SetFromFlatData(List<int> flatData)
		{
			// flatData holds width*height top-edge ids followed by width*height left-edge ids, so
			// it must have at least 2 * width * height entries; an id of 0 means no barrier.
			// Example: width 3, height 2 gives imax 6, so tile 4 reads its top id from flatData[4]
			// and its left id from flatData[10].
			for (int i = 0, imax = width * height; i < imax; ++i) {
				int barrierId = flatData[i];
				if (barrierId != 0)
				{
					data[i].top = new BarrierBlock(levelSection.sectionTileGrid, (BarrierType)barrierId);
				}
				int leftBarrierIdx = i + imax;
				barrierId = flatData[leftBarrierIdx];
				if (barrierId != 0) {
					data[i].left = new BarrierBlock(levelSection.sectionTileGrid, (BarrierType)barrierId);
				}
			}

			// Sprites are spawned only after both edge slots of every tile are filled.
			SpawnSprites();
		}

		public void SpawnObject(int i, int j, bool flip, BarrierBlock barrier)
		{

			GameObject[] gos = new GameObject[]{
				levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.BarrierA],
				levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.BarrierB],
				levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.BarrierC],
				levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.BarrierD]
			};

			GameObject go = gos[0];
			// The piece count comes from the type's integer value: a value of 5 gives 5 - 3 + 1 =
			// 3, and a value of 9 gives 9 - 8 + 1 = 2.
			int innerWidth = (int)barrier.BarrierType - ((int)barrier.BarrierType >= 8 ? 8 : 3) + 1 ;	//heavy temp
			bool shouldScale = false;
			switch (barrier.BarrierType)
			{
				case BarrierType.HeavyUnbreakable:
					innerWidth = 1;	//temp unbreakables are 1 width
					shouldScale = true;
					go = gos[2];
					break;
				case BarrierType.LightUnbreakable:
					innerWidth = 1;	//temp unbreakables are 1 width
					shouldScale = true;
					go = gos[3];
					break;
			}
			// Only half the width is spawned, rounded up: a width of 3 gives halfTotal 2 and odd
			// 1, so the first piece uses skin A and the last uses skin B. Unbreakables have width
			// 1 and set shouldScale, so they get one piece of skin C or D and never the odd-width
			// swap.
			int halfTotal = (int)Mathf.Ceil(innerWidth / 2f);
			int odd = innerWidth % 2;
			for (int ii = 0; ii < halfTotal; ii++) {
				//set last one to different barrier skin for odd widths
				if (ii == halfTotal -1 && odd == 1 && !shouldScale) {
					go = gos[1];
				}
				// Every piece is placed at the same edge position and stacked onto the barrier.
				// Top edges are spawned with flip true, which rotates the piece 90 degrees about
				// the z axis.
				PooledObject obj = levelSection.SpawnPooledObject(go, EdgeBlockPosition(i, j, !flip), null);
				if (flip)
				{
					obj.transform.localRotation = Quaternion.AngleAxis(90, Vector3.forward);
				}
				barrier.StackBarrier(obj);
				if (shouldScale) {
					obj.transform.localScale = new Vector3 (obj.transform.localScale.x, obj.transform.localScale.y, obj.transform.localScale.z);
				}
			}
		}

		protected override void SpawnSprites()
		{
			// Walks the grid row by row and spawns top edges rotated and left edges unrotated; a
			// slot whose barrier Id() is 0 gets no sprite.
			for (int j = 0; j < height; ++j) {
				for (int i = 0; i < width; ++i) {
					EdgeData d = data[i + j * width];
					if (d.top != null && d.top.Id() != 0)
					{
						SpawnObject(i, j, true, (BarrierBlock)d.top);
					}
					if (d.left != null && d.left.Id() != 0) {
						SpawnObject(i, j, false, (BarrierBlock)d.left);
					}
				}
			}
		}

		/// <summary>
		/// Each shared edge is stored once, on the tile with the larger coordinate: moving from
		/// (2,3) to (2,4) or back checks the top edge of (2,4), and moving between x 5 and x 6
		/// checks the left edge of x 6. Non-adjacent or identical tiles never count as blocked.
		/// With pillarsBlock false a LightUnbreakable barrier lets the move through, and a barrier
		/// pending destruction no longer blocks.
		/// </summary>
		public override bool BlocksPath(int x0, int y0, int x1, int y1, bool heavyBlocker = false, bool pillarsBlock = true)
		{
			BarrierBlock backBarrier = null;
			if (x0 == x1)
			{
				if (y0 + 1 == y1)
				{
					if (HasTopBarrierAt(x0, y1, heavyBlocker))
					{
						backBarrier = GetTopBarrierBlockAt(x0, y1);
						if (!pillarsBlock && backBarrier.BarrierType == BarrierType.LightUnbreakable)
						{
							return false;
						}
						return !BarrierPendingDestruction(backBarrier);
					}
					return false;
				}
				else if (y0 - 1 == y1)
				{
					if (HasTopBarrierAt(x0, y0, heavyBlocker))
					{
						backBarrier = GetTopBarrierBlockAt(x0, y0);
						if (!pillarsBlock && backBarrier.BarrierType == BarrierType.LightUnbreakable)
						{
							return false;
						}
						return !BarrierPendingDestruction(backBarrier);
					}
					return false;
				}
			}
			if (y0 == y1)
			{
				if (x0 + 1 == x1)
				{
					if (HasLeftBarrierAt(x1, y0, heavyBlocker))
					{
						backBarrier = GetLeftBarrierBlockAt(x1, y0);
						if (!pillarsBlock && backBarrier.BarrierType == BarrierType.LightUnbreakable)
						{
							return false;
						}
						return !BarrierPendingDestruction(backBarrier);
					}
					return false;
				}
				else if (x0 - 1 == x1)
				{
					if (HasLeftBarrierAt(x0, y0, heavyBlocker))
					{
						backBarrier = GetLeftBarrierBlockAt(x0, y0);
						if (!pillarsBlock && backBarrier.BarrierType == BarrierType.LightUnbreakable)
						{
							return false;
						}
						return !BarrierPendingDestruction(backBarrier);
					}
					return false;
				}
			}
			return false;
		}

		bool BarrierPendingDestruction(BarrierBlock barrierBlock)
		{
			// A barrier without a durability component is never pending destruction, so it keeps
			// blocking.
			DurabilityComponent durability = (DurabilityComponent)barrierBlock.GetBlockComponent(BlockComponentType.Durability);
			if (durability == null)
			{
				return false;
			}
			return durability.IsPendingDestruction();
		}

		/// <summary>
		/// When heavyBarrier is true, only barriers reporting IsHeavy count. Coordinates are not
		/// range-checked here.
		/// </summary>
		public bool HasLeftBarrierAt(int i, int j, bool heavyBarrier = false)
		{
			EdgeData d = data[i + j * width];
			return d.left != null
				&& ((BarrierBlock)d.left).BarrierType != BarrierType.None
					&& (!heavyBarrier || ((BarrierBlock)d.left).IsHeavy);
		}

		public bool HasTopBarrierAt(int i, int j, bool heavyBarrier = false)
		{
			EdgeData d = data[i + j * width];
			return d.top != null
				&& ((BarrierBlock)d.top).BarrierType != BarrierType.None
					&& (!heavyBarrier || ((BarrierBlock)d.top).IsHeavy);
		}

		/// <summary>
		/// Reads the slot without a null check, so a tile with no left barrier throws; check
		/// HasLeftBarrierAt first.
		/// </summary>
		public BarrierType GetLeftBarrierAt(int i, int j)
		{
			EdgeData d = data[i + j * width];
			return ((BarrierBlock)d.left).BarrierType;
		}

		public BarrierBlock GetLeftBarrierBlockAt(int i, int j)
		{
			EdgeData d = data[i + j * width];
			return (BarrierBlock)d.left;
		}

		/// <summary>
		/// Reads the slot without a null check, so a tile with no top barrier throws; check
		/// HasTopBarrierAt first.
		/// </summary>
		public BarrierType GetTopBarrierAt(int i, int j)
		{
			EdgeData d = data[i + j * width];
			return ((BarrierBlock)d.top).BarrierType;
		}

		public BarrierBlock GetTopBarrierBlockAt(int i, int j)
		{
			EdgeData d = data[i + j * width];
			return (BarrierBlock)d.top;
		}

		public void UpdateBarrierSprite(BarrierBlock obj)
		{
			// A barrier whose sprite is gone is logged and left alone, not given a new sprite.
			if (obj.sprite == null)
			{
				Debug.LogError("Tried to update sprite for deleted barrier.");
				return;
			}
			obj.sprite.spriteRendererComponent.sprite = GetEdgeBlockSprite((int)obj.BarrierType);
		}

		protected override Sprite GetEdgeBlockSprite(int edgeBlockType)
		{
			// Barrier types are 1-based in the spritesheet: type 3 uses sprite index 2.
			return TileGridResources.barrierSpritesheet[edgeBlockType-1];
		}
	}
}

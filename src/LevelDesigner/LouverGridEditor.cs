/*
 * Edits louvers and stoppers placed on tile edges. Each tile has a top slot, a left slot and a
 * stopper slot for each side, and sprite indices fall into four layers of width*height: top, left,
 * stopper top, stopper left. SetEdgeBlockInternal picks the tile and slot, clears neighbouring
 * blocks that would obstruct it through RemoveObstructingLouvers and RemoveObstructingBlock, then
 * sets the id and adds the sprite index to dirtySprites. Small lookup tables turn placeable ids
 * into louver type, rotation, slot side and placement offsets. The grid serialises as a flat list
 * in the same layer order, and ReadFlatData replays each non-zero entry through
 * SetEdgeBlockInternal.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Game;
using Game.UI;
using Game.Tiles;
using Util;

namespace LevelDesigner
{
	public class LouverGridEditor : EdgeGridEditor {

		// The louver type is derived from this.

		public enum LouverPlaceableId {
			/// <summary>
			/// Values serve directly as placeable indices and edge block ids, since the two mapping
			/// methods below return their input, and the lookup arrays in this class are indexed by
			/// them.
			/// </summary>
			None = 0,
			ShortAt12,
			ShortAt3,
			ShortAt6,
			ShortAt9,
			LongAt12,
			LongAt3,
			Stopper,
		}

		public LouverGridEditor(SectionViewLogic sectionViewLogic, int width, int height, Placeable.Type placeableType, int sortingOrder = 0) : base(sectionViewLogic, width, height, placeableType, sortingOrder) {
			// Replaces the data list with one LouverEdgeData per tile; every cast to
			// LouverEdgeData in this class relies on it.
			this.data = new List<EdgeData>(width * height);
			for (int i = 0; i < (width * height); i++) {
				this.data.Add(new LouverEdgeData());
			}
		}

		public override Sprite GetEdgeBlockSprite(int placeableIndex)
		{
			if (placeableIndex > 0) {
				// Louver types 1, 2 and 3 pick spritesheet entries 0, 1 and 2: ids 1–4 share one
				// sprite, 5–6 another and the Stopper the third, with rotation applied on spawn.
				return TileGridResources.louversSpritesheet[LouverPlaceableIdToLouverType(placeableIndex) - 1];
			}
			return null;
		}

		override protected EdgeBlock CreateDefaultEdgeBlock() {
			return new LouverBlock(null);
		}

		/// <summary>
		/// Degrees about Z in quarter turns; e.g. ShortAt6 (3) gives -180. Stopper (7) lies past
		/// the array and, like any out-of-range id, gets 0.
		/// </summary>
		public float LouverPlaceableIdToAngle(int placeableId) {
			float[] angles = {
				0.0f,		// No louver type
				0.0f,		// ShortAt12
				-90.0f,		// ShortAt3
				-180.0f,	// ShortAt6
				-270.0f,	// ShortAt9
				0.0f,		// LongAt12
				-90.0f,		// LongAt3
			};
			if (placeableId >= 0 && placeableId < angles.Length) {
				return angles[placeableId];
			}
			return 0.0f;
		}

        /// <summary>
        /// Quarter-turn count matching LouverPlaceableIdToAngle divided by -90, e.g. ShortAt9 (4)
        /// gives 3.
        /// </summary>
        public static int LouverPlaceableIdToRotationID(int placeableId) {
            int[] angles = {
                0,      // No louver type
                0,      // ShortAt12
                1,      // ShortAt3
                2,      // ShortAt6
                3,      // ShortAt9
                0,      // LongAt12
                1,      // LongAt3
            };
            if (placeableId >= 0 && placeableId < angles.Length) {
                return angles[placeableId];
            }
            return 0;
        }

        /// <summary>
        /// True for ids kept in a tile's top slot (ShortAt3, ShortAt9, LongAt3); the rest use the
        /// left slot, and SetEdgeBlockInternal lets this override the caller's side for every
        /// non-stopper.
        /// </summary>
        public bool LouverPlaceableIdToTop(int placeableId) {
            bool[] tops = {
                false,		// No louver type
                false,		// ShortAt12
                true,		// ShortAt3
                false,		// ShortAt6
                true,		// ShortAt9
                false,		// LongAt12
                true,		// LongAt3
            };
            if (placeableId >= 0 && placeableId < tops.Length) {
                return tops[placeableId];
            }
            return false;
        }

        /// <summary>
        /// Ids here are enum values: 1 ShortAt12, 4 ShortAt9, 5 LongAt12, 7 Stopper; ShortAt3,
        /// ShortAt6 and LongAt3 get no offset.
        /// </summary>
        public override Vector3 EdgeBlockPlaceableIDToGridPlacementOffset(int placeableId, bool top) {
            if (placeableId == 1 || placeableId == 5) {
                // Short At 12 and Long At 12 are placed above the triangle they lock to.
                return new Vector3(0, 1, 0);
            } else if (placeableId == 4) {
                // Short At 9 triangle is placed to the right of the triangle it locks to.
                return new Vector3(1, 0, 0);
            } else if (placeableId == 7) {
                // Stopper needs offset placement vertically/horizontally depending on alignment
                if (top) {
                    return new Vector3(0.5f, 0, 0);
                } else {
                    return new Vector3(0, 0.5f, 0);
                }
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Groups by enum ranges: 1–4 give 1, 5–6 give 2, 7 gives 3, and 0 or anything above 7
        /// gives 0.
        /// </summary>
        public static int LouverPlaceableIdToLouverType(int placeableId) {
			if (placeableId == 0) {
				return 0;		// No louver
			}
			else if (placeableId <= (int)LouverPlaceableId.ShortAt9) {
				return 1;		// Short louver
			}
			else if (placeableId <= (int)LouverPlaceableId.LongAt3) {
				return 2;		// Long louver
			}
			else if (placeableId <= (int)LouverPlaceableId.Stopper) {
				return 3;		// Stopper or Bridge
			}
			return 0;
		}

		public override int GetEdgeBlockIDFromPlaceableIndex(int placeableIndex) {
			return placeableIndex;
		}

		public override int GetPlaceableIndexFromEdgeBlockID(int type) {
			return type;
		}

		/// <summary>
		/// Unless levelRead is set, the slot follows the palette's current placeable rather than
		/// placeableIndex, so an eraser (-1, turned into 0) clears the slot the selected type would
		/// use. hCount must equal width * height for the dirty indices to land in the layers
		/// SpriteIdxToTopStopper decodes.
		/// </summary>
		override protected void SetEdgeBlockInternal(int idx, int hCount, bool top, int placeableIndex, bool levelRead = false) {
			if (placeableIndex == -1) {
				placeableIndex = 0; // Eraser set this far away from its default
			}

			int louverType = sectionViewLogic.document.levelDesigner.objectPaletteLogic.GetCurrentPlaceable().index;
			if (levelRead) {
				louverType = placeableIndex;
			}
			else {
				// ShortAt9 is stored on the tile right of the clicked one and ShortAt6 on the tile
				// above; when reading a level the saved index is already that tile, so no shift is
				// made.
				if (louverType == (int)LouverPlaceableId.ShortAt9) {
					// In the last column there is no tile to the right, so nothing is placed.
					if (idx % width == width - 1) {
						return;
					}
					++idx;
				}
				else if (louverType == (int)LouverPlaceableId.ShortAt6) {
					// On the top row there is no tile above, so nothing is placed.
					idx -= width;
					if (idx < 0) {
						return;
					}
				}
			}


			// A stopper keeps the caller's top to choose stopperTop or stopperLeft; every other
			// id's side comes from LouverPlaceableIdToTop, whichever saved layer it came from.
			bool isStopper = (louverType == (int)LouverPlaceableId.Stopper);
			if (!isStopper) {
				top = LouverPlaceableIdToTop(louverType);
			}

			var louverData = (LouverEdgeData)data[idx];

			// Remove obstructing louvers if any.
			switch (louverType) {
				// Long louvers are checked as both short ids that share their slot side: LongAt12
				// as ShortAt12 and ShortAt6, LongAt3 as ShortAt3 and ShortAt9.
				case (int)LouverPlaceableId.LongAt12:
					RemoveObstructingLouvers(idx, (int)LouverPlaceableId.ShortAt12, top);
					RemoveObstructingLouvers(idx, (int)LouverPlaceableId.ShortAt6, top);
					break;
				case (int)LouverPlaceableId.LongAt3:
					RemoveObstructingLouvers(idx, (int)LouverPlaceableId.ShortAt3, top);
					RemoveObstructingLouvers(idx, (int)LouverPlaceableId.ShortAt9, top);
					break;
				default:
					RemoveObstructingLouvers(idx, louverType, top);
					break;
			}

			// Dirty layers: top at idx, left at idx + hCount, stopper top at idx + 2*hCount,
			// stopper left at idx + 3*hCount; e.g. in a 4x3 grid (hCount 12) a left stopper on
			// tile 5 is sprite 41.
			if (top) {
				if (!isStopper) {
					if (louverData.top == null) {
						louverData.top = CreateDefaultEdgeBlock();
					}

					louverData.top.SetId(GetEdgeBlockIDFromPlaceableIndex(placeableIndex));
					dirtySprites.Add(idx);
				}
				else {
					if (louverData.stopperTop == null) {
						louverData.stopperTop = CreateDefaultEdgeBlock();
					}

					louverData.stopperTop.SetId(GetEdgeBlockIDFromPlaceableIndex(placeableIndex));
					dirtySprites.Add(idx + 2 * hCount);
				}
			}
			else {
				if (!isStopper) {
					if (louverData.left == null) {
						louverData.left = CreateDefaultEdgeBlock();
					}

					louverData.left.SetId(GetEdgeBlockIDFromPlaceableIndex(placeableIndex));
					dirtySprites.Add(idx + hCount);
				}
				else {
					if (louverData.stopperLeft == null) {
						louverData.stopperLeft = CreateDefaultEdgeBlock();
					}

					louverData.stopperLeft.SetId(GetEdgeBlockIDFromPlaceableIndex(placeableIndex));
					dirtySprites.Add(idx + 3 * hCount);
				}
			}
		}

		/// <summary>
		/// The layer is spriteIdx / (width*height); even layers are top, layers 2 and 3 are
		/// stoppers. E.g. 30 in a 12-tile grid is layer 2, a top stopper.
		/// </summary>
		void SpriteIdxToTopStopper(int spriteIdx, out bool top, out bool stopper) {
			var szWH = width * height;
			var badge = spriteIdx / szWH;
			var mod2 = badge % 2;
			top = (mod2 == 0);
			stopper = (badge > 1);
		}

		override protected int SpriteIdxToEdgeBlockID(int spriteIdx) {
			var szWH = width * height;

			bool top, stopper;
			SpriteIdxToTopStopper(spriteIdx, out top, out stopper);

			// spriteIdx % szWH recovers the tile; an empty slot reads as id 0.
			var louverData = (LouverEdgeData)data[spriteIdx % szWH];
			var type = 0;
			if (stopper) {
				if (top) {
					type = louverData.stopperTop != null ? louverData.stopperTop.Id() : 0;
				}
				else {
					type = louverData.stopperLeft != null ? louverData.stopperLeft.Id() : 0;
				}
			}
			else if (top) {
				type = louverData.top != null ? louverData.top.Id() : 0;
			}
			else {
				type = louverData.left != null ? louverData.left.Id() : 0;
			}
			return type;
		}
			
		/// <summary>
		/// Unlike SpriteIdxToEdgeBlockID this fills an empty slot with a default block, so it never
		/// returns null.
		/// </summary>
		override protected EdgeBlock SpriteIdxToEdgeBlockObject(EdgeData edgeBlockData, int spriteIdx) {
			var szWH = width * height;

			bool top, stopper;
			SpriteIdxToTopStopper(spriteIdx, out top, out stopper);

			var louverData = (LouverEdgeData)edgeBlockData;
			EdgeBlock block;
			if (stopper) {
				if (top) {
					if (louverData.stopperTop == null) {
						louverData.stopperTop = CreateDefaultEdgeBlock();
					}
					block = louverData.stopperTop;
				}
				else {
					if (louverData.stopperLeft == null) {
						louverData.stopperLeft = CreateDefaultEdgeBlock();
					}
					block = louverData.stopperLeft;
				}
			}
			else if (top) {
				if (louverData.top == null) {
					louverData.top = CreateDefaultEdgeBlock();
				}
				block = louverData.top;
			}
			else {
				if (louverData.left == null) {
					louverData.left = CreateDefaultEdgeBlock();
				}
				block = louverData.left;
			}
			return block;
		}

		/// <summary>
		/// The incoming top is replaced by the side decoded from spriteIdx. Non-stopper layers go
		/// to the base erase. For stoppers the pooled sprite is released, and the slot is nulled
		/// only when its id is already 0; otherwise block and id remain.
		/// </summary>
		override protected void EraseEdgeBlock(bool top, int spriteIdx, EdgeData edgeBlockData) {
			bool stopper;
			SpriteIdxToTopStopper(spriteIdx, out top, out stopper);
			if (!stopper) {
				base.EraseEdgeBlock(top, spriteIdx, edgeBlockData);
				return;
			}

			var louverData = (LouverEdgeData)edgeBlockData;
			if (top) {
				if (louverData.stopperTop != null) {
					if (louverData.stopperTop.sprite != null) {
						spritePool.DestroySprite(louverData.stopperTop.sprite);
						louverData.stopperTop.sprite = null;
					}

					if (louverData.stopperTop.Id() == 0) {
						// Remove the stopped object if nothing is in it.
						louverData.stopperTop = null;
					}
				}
			}
			else {
				if (louverData.stopperLeft != null) {
					if (louverData.stopperLeft.sprite != null) {
						spritePool.DestroySprite(louverData.stopperLeft.sprite);
						louverData.stopperLeft.sprite = null;
					}

					if (louverData.stopperLeft.Id() == 0) {
						// Remove the stopped object if nothing is in it.
						louverData.stopperLeft = null;
					}
				}
			}
		}

		/// <summary>
		/// Runs before a block is set and zeroes, through RemoveObstructingBlock, neighbouring
		/// blocks that the new one would obstruct. placementIdx is the tile the new block is stored
		/// on, and left (width*height) bounds indices still inside the grid. Only ShortAt12,
		/// ShortAt6, ShortAt3, ShortAt9 and Stopper are handled; other ids clear nothing.
		/// </summary>
		void RemoveObstructingLouvers(int placementIdx, int placeableIdx, bool top) {
			int checkedIdx = 0;
			var wh = width * height;
			var top2 = wh * 2;
			var left2 = wh * 3;
			var left = wh;
			int stopperOffset = wh;

			switch ((LouverPlaceableId)placeableIdx) {
				case LouverPlaceableId.ShortAt12:
				{
					// Check for a non-top enclosure or short bridge on that side.
					checkedIdx = placementIdx - width;
					// ShortAt12, when a tile above exists: clears a left ShortAt6 or LongAt12
					// there, but if this tile has any stopperLeft, that stopper is cleared
					// instead.
					if (checkedIdx >= 0) {
						var s = (LouverBlock)data[checkedIdx].left;
						var stopper = (LouverBlock)((LouverEdgeData)data[placementIdx]).stopperLeft;
						var isStop = (stopper != null);
						if (isStop || (s != null && (s.Id() == (int)LouverPlaceableId.ShortAt6 ||
						                             s.Id() == (int)LouverPlaceableId.LongAt12))) {
							// If that placement is an enclosure or we're overwriting a stopper, replace the
							// object with nothing.
							RemoveObstructingBlock(s, stopper, false, isStop, isStop ? placementIdx : checkedIdx);
						}
					}

					// Check for a top on the below side.
					checkedIdx = placementIdx + width;
					if (checkedIdx < left) {
						var t = (LouverBlock)data[checkedIdx].top;
						if (t != null &&
						    	(t.Id() == (int)LouverPlaceableId.ShortAt3 ||
						    		t.Id() == (int)LouverPlaceableId.ShortAt9 ||
						    		t.Id() == (int)LouverPlaceableId.LongAt3)) {
							RemoveObstructingBlock(t, null, true, false, checkedIdx);
						}
					}
					break;
				}
				case LouverPlaceableId.ShortAt6:
				{
					// Check for a non-top enclosure or stopper below.
					checkedIdx = placementIdx + width;
					// placementIdx was already moved up one row, so placementIdx + width is the
					// clicked tile; its left ShortAt12 or LongAt12 is cleared, or its stopperLeft
					// when that holds the Stopper id.
					if (checkedIdx < left) {
						var t = (LouverBlock)data[checkedIdx].left;
						var stopper = (LouverBlock)((LouverEdgeData)data[checkedIdx]).stopperLeft;
						var isStop = (stopper != null && stopper.Id() == (int)LouverPlaceableId.Stopper);
						if (isStop || (t != null && (t.Id() == (int)LouverPlaceableId.ShortAt12 ||
						                             t.Id() == (int)LouverPlaceableId.LongAt12))) {
							// If that placement is an enclosure or we're overwriting a stopper, replace the
							// object with nothing.
							RemoveObstructingBlock(t, stopper, false, isStop, checkedIdx);
						}
					}

					// Check for a top on the below side.
					{
						// On the bottom row there is no tile below, so nothing is checked.
						var t = checkedIdx < left ? (LouverBlock)data[checkedIdx].top : null;
						if (t != null &&
						    	(t.Id() == (int)LouverPlaceableId.ShortAt3 ||
						    	t.Id() == (int)LouverPlaceableId.ShortAt9 ||
						    	t.Id() == (int)LouverPlaceableId.LongAt3)) {
							RemoveObstructingBlock(t, null, true, false, checkedIdx);
						}
					}
					break;
				}
				case LouverPlaceableId.ShortAt3:
				{
					// Check for a top or short bridge on the right side.
					checkedIdx = placementIdx + 1;
					// ShortAt3: clears the right neighbour's top ShortAt9 or LongAt3, unless this
					// tile has any stopperTop, which is cleared instead; then the tile above loses
					// a left ShortAt6, ShortAt12 or LongAt12.
					if (checkedIdx < left) {
						var t = (LouverBlock)data[checkedIdx].top;
						var stopper = (LouverBlock)((LouverEdgeData)data[placementIdx]).stopperTop;
						var isStop = (stopper != null);
						if (isStop || (t != null && (t.Id() == (int)LouverPlaceableId.ShortAt9 ||
						                             t.Id() == (int)LouverPlaceableId.LongAt3))) {
							RemoveObstructingBlock(t, stopper, true, isStop, isStop ? placementIdx : checkedIdx);
						}
					}
					// Check for a non-top enclosure or short bridge above.
					checkedIdx = placementIdx - width;
					if (checkedIdx >= 0) {
						var t = (LouverBlock)data[checkedIdx].left;
						var stopper = (LouverBlock)((LouverEdgeData)data[checkedIdx]).stopperTop;
						if (t != null && (t.Id() == (int)LouverPlaceableId.ShortAt6 ||
						                  t.Id() == (int)LouverPlaceableId.ShortAt12 ||
						                  t.Id() == (int)LouverPlaceableId.LongAt12)) {
							RemoveObstructingBlock(t, null, false, false, checkedIdx);
						}
					}
					break;
				}

				case LouverPlaceableId.ShortAt9:
				{
					// Check for a top or short bridge on the left side.
					checkedIdx = placementIdx - 1;
					// placementIdx was already moved one tile right, so placementIdx - 1 is the
					// clicked tile; its top ShortAt3 or LongAt3 is cleared, or its stopperTop when
					// that holds the Stopper id.
					if (checkedIdx >= 0) {
						var t = (LouverBlock)data[checkedIdx].top;
						var stopper = (LouverBlock)((LouverEdgeData)data[checkedIdx]).stopperTop;
						var isStop = (stopper != null && stopper.Id() == (int)LouverPlaceableId.Stopper);
						if (isStop || (t != null && (t.Id() == (int)LouverPlaceableId.ShortAt3 ||
						                             t.Id() == (int)LouverPlaceableId.LongAt3))) {
							// If that placement is an enclosure or we're overwriting a stopper, replace the
							// object with nothing.
							RemoveObstructingBlock(t, stopper, true, isStop, checkedIdx);
						}
					}

					// Check for a non-top enclosure or short bridge on the left above.
					checkedIdx = placementIdx - width;
					if (checkedIdx >= 0) {
						var t = (LouverBlock)data[checkedIdx].left;
						if (t != null && (t.Id() == (int)LouverPlaceableId.ShortAt6 ||
						                  t.Id() == (int)LouverPlaceableId.ShortAt12 ||
						                  t.Id() == (int)LouverPlaceableId.LongAt12)) {
							RemoveObstructingBlock(t, null, false, false, checkedIdx);
						}
					}
					break;
				}

				// A top stopper clears ShortAt3 or LongAt3 on its own tile and ShortAt9 or LongAt3
				// on the tile to the right. A left stopper clears ShortAt12 or LongAt12 on its own
				// tile and ShortAt6 or LongAt12 on the tile above.
				case LouverPlaceableId.Stopper:
				{
					// Remove the enclosure in the gap if we are bridging.
					if (top) {
						// Check the top.
						checkedIdx = placementIdx;
						var t = (LouverBlock)data[checkedIdx].top;
						if (t != null) {
							if (t.Id() == (int)LouverPlaceableId.ShortAt3 ||
							    	t.Id() == (int)LouverPlaceableId.LongAt3) {
								RemoveObstructingBlock(t, null, true, false, checkedIdx);
							}
						}

						// Check the top of one to the right.
						checkedIdx = placementIdx + 1;
						// The last tile has no tile to its right, so nothing is checked.
						t = checkedIdx < left ? (LouverBlock)data[checkedIdx].top : null;
						if (t != null) {
							if (t.Id() == (int)LouverPlaceableId.ShortAt9 ||
							    	t.Id() == (int)LouverPlaceableId.LongAt3) {
								RemoveObstructingBlock(t, null, true, false, checkedIdx);
							}
						}
					}
					else {
						// Check the left.
						checkedIdx = placementIdx;
						var t = (LouverBlock)data[checkedIdx].left;
						if (t != null) {
							if (t.Id() == (int)LouverPlaceableId.ShortAt12 ||
							    	t.Id() == (int)LouverPlaceableId.LongAt12) {
								RemoveObstructingBlock(t, null, false, false, checkedIdx);
							}
						}

						// Check the left of one above.
						checkedIdx = placementIdx - width;
						if (checkedIdx >= 0) {
							t = (LouverBlock)data[checkedIdx].left;
							if (t != null) {
								if (t.Id() == (int)LouverPlaceableId.ShortAt6 ||
								    	t.Id() == (int)LouverPlaceableId.LongAt12) {
									RemoveObstructingBlock(t, null, false, false, checkedIdx);
								}
							}
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Only the id is reset to 0, and the sprite index gets the same layer offsets as
		/// SetEdgeBlockInternal (0, wh, 2wh, 3wh). When stopper is true only louverStopperBlock is
		/// touched, so louverBlock may be null.
		/// </summary>
		void RemoveObstructingBlock(LouverBlock louverBlock, LouverBlock louverStopperBlock, bool top, bool stopper, int spriteIdx) {
			var wh = width * height;
			var left = wh;
			var top2 = wh * 2;
			var left2 = wh * 3;
			if (stopper) {
				spriteIdx += top ? top2 : left2;
				louverStopperBlock.SetId(0);
			}
			else {
				spriteIdx += top ? 0 : left;
				louverBlock.SetId(0);
			}
			dirtySprites.Add(spriteIdx);
		}

		public override void GetEdgeBlockPositionAtMouse(int currentPlaceableIdx, out int[] gridPos, out bool top, bool noOffsetting = false) {
			// The Stopper (7) always asks the base for offset placement, whatever noOffsetting
			// says.
			if (currentPlaceableIdx == 7) {
				base.GetEdgeBlockPositionAtMouse(currentPlaceableIdx, out gridPos, out top, false);
			}
			else {
				base.GetEdgeBlockPositionAtMouse(currentPlaceableIdx, out gridPos, out top, noOffsetting);
			}
		}

		/// <summary>
		/// E.g. with tile size s, a ShortAt6 sprite sits s below the tile it is stored on, which is
		/// the clicked tile, and a top stopper sits s/2 to the right.
		/// </summary>
		override protected Vector3 GetSpriteSpawnPosition(int i, int j, bool top, int placeableIdx) {
			var spawnPos = Game.TileGridResources.LocalPositionForTile(i, j, false);
			if (placeableIdx == (int)LouverPlaceableId.ShortAt12 ||
			    	placeableIdx == (int)LouverPlaceableId.ShortAt6 ||
			    	placeableIdx == (int)LouverPlaceableId.LongAt12) {
				// From the perspective of the placed louver, this is actually top: false.
				spawnPos.y -= Game.TileGridResources.tileSize;
			}
			if (placeableIdx == (int)LouverPlaceableId.Stopper) {
				if (top) {
					spawnPos.x += Game.TileGridResources.tileSize * 0.5f;
				}
				else {
					spawnPos.y -= Game.TileGridResources.tileSize * 0.5f;
				}
			}
			return spawnPos;
		}

		#region JSON Serialization
		
		/// <summary>
		/// placeableType is stored as its int value and tileData as the layered list from
		/// GetFlatData.
		/// </summary>
		public override Dictionary<string, object> SerializeToJSONDict() {
			Dictionary<string, object> obj = new Dictionary<string, object> {
				{ "width", this.width },
				{ "height", this.height },
				{ "sortingOrder", this.sortingOrder },
				{ "tileData", this.GetFlatData() },
				{ "visible", this.visible },
				{ "placeableType", (int)this.placeableType },
			};
			return obj;
		}
			
		/// <summary>
		/// Appends two layers after the base output: a stopperTop entry and then a stopperLeft
		/// entry per tile in data order, 0 for an empty slot. ReadFlatData reads four equal layers,
		/// the first two as top and left.
		/// </summary>
		override protected List<int> GetFlatData() {
			var flatData = base.GetFlatData();

			foreach (LouverEdgeData ed in this.data) {
				if (ed.stopperTop != null) {
					flatData.Add(this.GetPlaceableIndexFromEdgeBlockID(ed.stopperTop.Id()));
				}
				else {
					flatData.Add(0);
				}
			}
			foreach (LouverEdgeData ed in this.data) {
				if (ed.stopperLeft != null) {
					flatData.Add(this.GetPlaceableIndexFromEdgeBlockID(ed.stopperLeft.Id()));
				}
				else {
					flatData.Add(0);
				}
			}

			return flatData;
		}
			
		override protected void ReadFlatData(List<int> flatData) {
			// E.g. a 4x3 grid saves 48 values, so szWH is 12 and tile i's values sit at i, i+12,
			// i+24 and i+36. Zeros are skipped, and szWH is passed as hCount so dirty indices
			// match the layers.
			int szWH = flatData.Count / 4;
			for (int i = 0, n = szWH; i < n; ++i) {
				var louver = flatData[i + 0 * szWH];
				var left = flatData[i + 1 * szWH];
				var stopTop = flatData[i + 2 * szWH];
				var stopLeft = flatData[i + 3 * szWH];
				if (louver != 0) {
					SetEdgeBlockInternal(i, szWH, true, louver, true);
				}
				if (left != 0) {
					SetEdgeBlockInternal(i, szWH, false, left, true);
				}
				if (stopTop != 0) {
					SetEdgeBlockInternal(i, szWH, true, stopTop, true);
				}
				if (stopLeft != 0) {
					SetEdgeBlockInternal(i, szWH, false, stopLeft, true);
				}
			}
		}

		#endregion

		protected override void OnEdgeBlockSpriteSpawn(PooledSprite spriteObj, int placeableIdx) {
			// Rotation about Z from LouverPlaceableIdToAngle; Stopper sprites stay unrotated.
			spriteObj.transform.localRotation = Quaternion.AngleAxis(LouverPlaceableIdToAngle(placeableIdx), Vector3.forward);
		}

		protected override void OnEdgeBlockSpriteRefresh(PooledSprite spriteObj, int placeableIdx) {
			spriteObj.transform.localRotation = Quaternion.AngleAxis(LouverPlaceableIdToAngle(placeableIdx), Vector3.forward);
		}
	}
}

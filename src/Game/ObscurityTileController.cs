/*
 * Scans the section's tile grid once, at construction, for cells whose obscurity-overlay block is
 * of obscurity type, and passes their local indices to the slime behavior as greyscale zones. It
 * also installs its own handler as the slime's animation-update callback.
 */
using System.Collections.Generic;
using Game.Tiles;
using UnityEngine;

namespace Game
{
	public class ObscurityTileController
	{
		//-----------------------------------------------------
		//-------------------VARIABLES-------------------------
		//-----------------------------------------------------

		private LevelSection levelSection;
		private SlimeBehavior slimeBehavior;

		//-----------------------------------------------------
		//--------------------FUNCTIONS------------------------
		//-----------------------------------------------------

		public ObscurityTileController(LevelSection levelSection, SlimeBehavior slimeBehavior)
		{
			this.levelSection = levelSection;
			this.slimeBehavior = slimeBehavior;
			// Plain assignment replaces any handler already set on the slime behavior.
			this.slimeBehavior.OnSlimeAnimationUpdate = OnSlimeAnimationUpdate;

			SetSlimeGreyscaleZones();
		}

		private void SetSlimeGreyscaleZones()
		{
			OverlayTileLayer overlayLayer = levelSection.backgroundLayer.overlays[levelSection.backgroundLayer.GetOverlayIndexForLayerType(OverlayTileLayerType.Obscurity)];
			List<int> greyscaleZoneIndices = new List<int>();
			for (int y = 0; y < levelSection.sectionTileGrid.height; ++y)
			{
				for (int x = 0; x < levelSection.sectionTileGrid.width; ++x)
				{
					// Row-major local index: with a width of 8, x=3 and y=2 give 19.
					int localTileIdx = x + y * levelSection.sectionTileGrid.width;
					BgBlock candidate = overlayLayer.GetBlockAt(levelSection.sectionTileGrid, localTileIdx);
					// The null check is needed because the overlay returns null for indices past
					// its end.
					if (candidate != null && candidate.blockInfo.blockType == BgBlockType.Obscurity)
					{
						greyscaleZoneIndices.Add(localTileIdx);
					}
				}
			}
			slimeBehavior.SetGreyscaleZones(greyscaleZoneIndices);
		}

		private void OnSlimeAnimationUpdate()
		{
		}


	}
}

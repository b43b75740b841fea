/*
 * Holds at most one behaviour component per type for a block and passes clear events on to all of
 * them. This lets a block react to direct and nearby clears through its components.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Tiles.Components {
	public class BlockComponentManager {
		private Dictionary<BlockComponentType, BlockComponent> blockComponents;
		public TileGrid tileGrid;

		public BlockComponentManager(TileGrid tg) {
			this.tileGrid = tg;
			blockComponents = new Dictionary<BlockComponentType, BlockComponent>();
		}

		/// <summary>
		/// Only Durability is built here; any other type returns null and stores nothing. Adding a
		/// type already present makes Dictionary.Add throw.
		/// </summary>
		public BlockComponent AddBlockComponent (BlockComponentType blockComponentType) {
			BlockComponent blockComponent = null;
			switch (blockComponentType) {
				case BlockComponentType.Durability:
					blockComponent = new DurabilityComponent(this);
					blockComponents.Add(blockComponentType, blockComponent);
					break;
			}
			return blockComponent;
		}

		public BlockComponent GetBlockComponent(BlockComponentType blockComponentType) {
			if(blockComponents.ContainsKey(blockComponentType))
				return blockComponents[blockComponentType];
			return null;
		}
		
		public virtual bool OnEvaluateBlockClear(int tileIdx, MatchInfo matchInfo) {
			bool modified = false;
			// Every component is evaluated with no early exit, so each records its own pending
			// damage. The result is true if any one reported a change.
			foreach (var blockComponent in blockComponents.Values) {
				if (blockComponent.OnEvaluateClear(tileIdx, matchInfo))
					modified = true;
			}
			return modified;
		}

		public virtual void OnApplyBlockClear(int tileIdx, LevelSection levelSection, MatchInfo matchInfo) {
			foreach (var blockComponent in blockComponents.Values) {
				blockComponent.OnApplyClear(tileIdx, levelSection, matchInfo);
			}
		}

		/// <summary>
		/// Same rule as OnEvaluateBlockClear, applied to nearby clears.
		/// </summary>
		public virtual bool OnEvaluateBlockProximityClear(MatchInfo matchInfo) {
			bool modified = false;
			foreach (var blockComponent in blockComponents.Values) {
				if (blockComponent.OnEvaluateProximityClear(matchInfo))
					modified = true;
			}
			return modified;
		}

		public virtual void OnApplyBlockProximityClear(int tileIDx, LevelSection levelSection) {
			foreach (var blockComponent in blockComponents.Values) {
				blockComponent.OnApplyProximityClear(tileIDx, levelSection);
			}
		}
	}
}

/*
 * Base for behaviours attached to a block. Each one handles direct clears and nearby clears in two
 * phases: an evaluate step that reports whether anything changed, and an apply step that acts. It
 * keeps its owning manager and a block ID.
 */
using UnityEngine;

namespace Game.Tiles.Components {
	public abstract class BlockComponent {
		protected BlockComponentManager block;
		protected int blockID; // Block ID
		public int BlockID { get { return blockID; } set { blockID = value; } }

		public abstract bool OnEvaluateClear(int tileIdx, MatchInfo matchInfo);
		public abstract void OnApplyClear(int tileIdx, LevelSection levelSection, MatchInfo matchInfo);
		public abstract bool OnEvaluateProximityClear(MatchInfo matchInfo);
		public abstract void OnApplyProximityClear(int tileIdx, LevelSection levelSection);

		public BlockComponent(BlockComponentManager block) {
			this.block = block;
		}
	}
}

/*
 * Drives a mold visual for a tile objective.
 */
using Game.UI;
using UnityEngine;
using Util.Tweens;

public class MoldObjectiveLogic : TileObjectiveLogic
{
	public MoldBehaviour moldBehaviour;

	public MoldObjectiveLogic() : base()
	{}

	public override void OnPostInitialize(int numTiles)
	{
		if (null != this.moldBehaviour)
		{
			// Starts hidden when there are no tiles and at full size otherwise.
			this.moldBehaviour.SetInitialScale(numTiles == 0 ? 0.0f : 1.0f);
		}
	}

	public override void AnimateOnPreClear()
	{
		if (null != this.moldBehaviour)
		{
			this.moldBehaviour.SetScaleDownAnimation(delegate () {}, 0.2f, 0.3f);
		}
	}
}

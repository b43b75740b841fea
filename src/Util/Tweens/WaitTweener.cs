/*
 * Animates nothing; it waits duration seconds (default 1), then fires onFinish.
 */
using UnityEngine;

namespace Util.Tweens
{
	public class WaitTweener : Tweener
	{
		public WaitTweener() : base()
		{
		}

		public WaitTweener(float duration) : base()
		{
			this.duration = duration;
		}
	}
}

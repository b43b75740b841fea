/*
 * Ignores time: it finishes only when Finish is called, which does not invoke onFinish.
 */
using UnityEngine;

namespace Util.Tweens
{
	public class WaitForFinishTweener : Tweener
	{
		public WaitForFinishTweener() : base()
		{

		}

		public override void Update()
		{

		}

		public void Finish()
		{
			done = true;
		}
	}
}

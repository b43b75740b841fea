/*
 * Runs a list of tweens with staggered starts. The first runs at once, and each further
 * staggerDelay seconds releases the next non-null one. Released tweens update every frame, and
 * this tweener finishes once all are released and none is still running; its own duration and
 * easing play no part.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Util;

namespace Util.Tweens
{
	public class StaggeredMultiTweener : Tweener
	{
		private List<Tweener> tweens;
		private float staggerDelay = 1f;

		private float staggerTimer;
		private int topIdx;

		public StaggeredMultiTweener(List<Tweener> tweens, float staggerDelay)
		{
			this.tweens = tweens;
			this.staggerDelay = staggerDelay;
		}

		public StaggeredMultiTweener(List<Tweener> tweens)
		{
			this.tweens = tweens;
		}

		public StaggeredMultiTweener(params Tweener[] objects)
		{
			tweens = objects.ToList();
		}

		public StaggeredMultiTweener(float staggerDelay, params Tweener[] objects)
		{
			tweens = objects.ToList();
			this.staggerDelay = staggerDelay;
		}

		public StaggeredMultiTweener SetStaggerDelay(float staggerDelay)
		{
			this.staggerDelay = staggerDelay;
			return this;
		}

		public override void Update()
		{
			if (!done)
			{
				bool staggeringComplete = false;

				// Update staggering
				if (topIdx < tweens.Count)
				{
					staggerTimer += Time.deltaTime;
					// A long frame can release several tweens, and leftover time carries over: a
					// delay of 0.1 and a 0.25 s frame release two and keep 0.05. A zero delay
					// releases all of them in one frame.
					while (staggerTimer > staggerDelay)
					{
						do 
						{
							if (topIdx == tweens.Count)
							{
								break;
							}
							topIdx++;
						} while (topIdx < tweens.Count && tweens[topIdx] == null);

						staggerTimer -= staggerDelay;

						if (topIdx == tweens.Count)
						{
							break;
						}
					}
				}

				// An empty list counts as fully released, so it finishes on its first Update.
				if (topIdx == tweens.Count)
				{
					staggeringComplete = true;
				}

				bool tweenActive = false;
				// Update tweens
				for (int i = 0; i < tweens.Count && i <= topIdx; ++i)
				{
					Tweener t = tweens[i];
					if (t != null)
					{
						t.Update();
						if (!t.IsDone)
						{
							tweenActive = true;
						}
					}
				}

				if (staggeringComplete && !tweenActive)
				{
					done = true;
					if (onFinish != null)
					{
						onFinish();
					}
				}
			}
		}
	}
}

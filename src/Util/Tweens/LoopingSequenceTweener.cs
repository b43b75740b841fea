/*
 * Plays its tweeners one after another, then resets them all and starts over; this Update never
 * sets done.
 */
using UnityEngine;
using System;
using System.Linq;

namespace Util.Tweens {
	// Runs an entire sequence over and over again, continuously
	public class LoopingSequenceTweener : SequenceTweener {
		public LoopingSequenceTweener(params Tweener[] objects) : base(objects) {
		}

		public override void Update() {
			if(!done) {
				// Entries must be non-null and the list non-empty, since the current entry is
				// indexed and called directly.
				Tweener currentTweener = tweens[currentIdx];
				currentTweener.Update();

				if(currentTweener.IsDone) {
					currentIdx += 1;
				}
			
				if(currentIdx >= tweens.Count) {
					foreach(var tween in tweens) {
						tween.Reset();
					}
					currentIdx = 0;
				}
			}
		}
	}
}

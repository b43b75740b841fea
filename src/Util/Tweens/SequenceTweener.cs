using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Util.Tweens {
	// Runs a sequence of tweeners in order
	public class SequenceTweener : Tweener {
		public List<Tweener> tweens;
		protected int currentIdx;
		
		public SequenceTweener(params Tweener[] objects) {
			// The passed array is copied into a new list; the List constructor below keeps the
			// caller's list.
			this.tweens = objects.ToList();
		}

		public SequenceTweener(IEnumerable<Tweener> tweens) {
			this.tweens = tweens.ToList();
		}

		public SequenceTweener(List<Tweener> tweens) {
			this.tweens = tweens;
		}
		
		// Allows for changing the speed of an entire sequence of events
		public override Tweener SetDuration(float duration) {
			foreach(Tweener tween in tweens) {
				if(tween != null) {
					tween.SetDuration(duration);
				}
			}
			return this;
		}

		// Allows for changing the easing curve style of an entire sequence of events
		public override Tweener SetEasingCurve(EasingCurve easingCurve) {
			foreach(Tweener tween in tweens) {
				if(tween != null) {
					tween.SetEasingCurve(easingCurve);
				}
			}
			return this;
		}
		
		public override void Update() {
			if(!done) {
                // Leading null entries are skipped in one frame; the while stops at the last index
                // so the index stays in range. An empty sequence has no current step and ends at once.
                Tweener currentTweener = currentIdx < tweens.Count ? tweens[currentIdx] : null;
                while (currentTweener == null && currentIdx < tweens.Count - 1) {
                    currentIdx += 1;
                    currentTweener = tweens[currentIdx];
                }

                if (currentTweener != null) {
                    currentTweener.Update();

                    if (currentTweener.IsDone) {
                        // Moves on only after the current step reports done; the next step starts
                        // on the following update.
                        currentIdx += 1;
                    }
                } else {
                    // Only a null last entry was left, or the list is empty, so the sequence ends.
                    currentIdx += 1;
                }

				if(currentIdx >= tweens.Count) {
					done = true;
					
					if(onFinish != null) {
						onFinish();
					}
				}
			}
		}
		
		// Resets the animation
		public override void Reset() {
			done = false;
			timer = 0.0f;
			// Unlike the looping variant, this also rewinds to the first step.
			currentIdx = 0;
			
			foreach(Tweener t in tweens) {
				if(t != null) {
					t.Reset();
				}
			}
		}
		
		// Primes the Tweener for imminent display; a hack for creating tweens
		// that can start with a fixed interpolation instead of immediately at time 0
		public override Tweener Prime() {
			base.Prime();
			
			foreach(var tween in tweens) {
				if(tween != null) {
					tween.Prime();
				}
			}
			
			return this;
		}
	}
}

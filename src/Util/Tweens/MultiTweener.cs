using System.Collections;
using System.Collections.Generic;

namespace Util.Tweens {
	// A tweener that runs a set of tweeners in parallel.
	public class MultiTweener : Tweener {
		/// <summary>
		/// Not copied: later changes to a passed list or enumerable affect which tweens run.
		/// </summary>
		private IEnumerable<Tweener> tweens;
		
		public MultiTweener(params Tweener[] objects) {
			this.tweens = objects;
		}

		public MultiTweener(IEnumerable<Tweener> tweens) {
			this.tweens = tweens;
		}

		public MultiTweener(List<Tweener> tweens) {
			this.tweens = tweens;
		}

		// Plays loopCount times when stepped with UpdateForCoroutine (null: without end).
		private int? loopCount = 1;
		private int loopsPlayed;

		// autoStart starts the group at once; otherwise UpdateForCoroutine waits for Start.
		public MultiTweener(MultiTweenModel model) : this(model.tweeners) {
			loopCount = model.loopCount;
			if (model.autoStart) {
				Start();
			}
		}

		// One step for a coroutine, deltaTime being the frame's step that the children read from
		// Time.deltaTime. A finished group that has loops left restarts from the beginning.
		public void UpdateForCoroutine(float deltaTime) {
			if (!started) {
				return;
			}
			Update();
			if (done && (loopCount == null || ++loopsPlayed < loopCount)) {
				Reset();
			}
		}
		
		// Allows for changing the speed of an entire chain of events.
		public override Tweener SetDuration(float duration) {
			// Each child gets the same duration, so the group lasts that long in total, not the
			// sum.
			foreach(Tweener t in tweens) {
				if (t != null) {
					t.SetDuration(duration);
				}
			}
			return this;
		}

		// Set easing curve for all tweens in MultiTweener
		public override Tweener SetEasingCurve(EasingCurve easingCurve) {
			foreach(Tweener t in tweens) {
				if (t != null) {
					t.SetEasingCurve(easingCurve);
				}
			}
			return this;
		}

		public override void Update() {
			if(!done) {
				// True when any child is still running; null children are skipped and count as
				// finished.
				bool donePremature = false;

				foreach(Tweener t in tweens) {
					if (t != null) {
						t.Update();

						if(!t.IsDone) {
							donePremature = true;
						}
					}
				}
				
				// If one tweener is not yet done, do not declare 
				// the MultiTweener as done.
				if(!donePremature) {
					// onFinish fires once, on the first update where every child is done; an empty
					// set finishes on its first update.
					done = true;
					
					if(onFinish != null) {
						onFinish();
					}
				}
			}
		}
		
		// Primes the Tweener for imminent display; a hack for creating tweens
		// that can start with a fixed interpolation instead of immediately at time 0
		public override Tweener Prime() {
			base.Prime();

			foreach(var tween in tweens) {
				if (tween != null) {
					tween.Prime();
				}
			}

			return this;
		}
		
		// Updates the path to the desired give timer time
		public override void AdvanceToTime(float timer) {
			base.AdvanceToTime(timer);

			foreach(Tweener tween in tweens) {
				if (tween != null) {
					tween.AdvanceToTime(timer);
				}
			}
		}
		
		// Resets the animation
		public override void Reset() {
			// Group state is cleared directly instead of through the base Reset.
			done = false;
			timer = 0.0f;

			foreach(Tweener tween in tweens) {
				if (tween != null) {
					tween.Reset();
				}
			}
		}
	}
}

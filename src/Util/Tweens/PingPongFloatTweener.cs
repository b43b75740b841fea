/*
 * Feeds FloatTweener a triangle wave of t, 0 up to 0.5 and back, so the value returns to origin
 * after turning at the eased midpoint.
 */
using UnityEngine;

namespace Util.Tweens {
	// Sets a float over time
	public class PingPongFloatTweener : FloatTweener {
		public PingPongFloatTweener(float origin, float destination, FloatSetterCallback setter) : 
			base(origin, destination, setter) {
		}

		protected override void PerformEasing(float t) {
			base.PerformEasing(Mathf.PingPong(t, 0.5f));
		}
	}
}

/*
 * Passes an eased value between origin and destination to a setter callback each step, optionally
 * run backwards.
 */
using UnityEngine;

namespace Util.Tweens {
	// Sets a float over time
	public class FloatTweener : Tweener {
		public delegate void FloatSetterCallback(float f);
		
		private float origin;
		private float destination;
		private FloatSetterCallback setter;
		private bool rev;

		public FloatTweener(float origin, float destination, FloatSetterCallback setter, bool rev = false) {
			this.origin = origin;
			this.destination = destination;
			this.setter = setter;
			this.rev = rev;
		}

		/// <summary>
		/// Models always build a forward tweener with rev false.
		/// </summary>
		public FloatTweener(FloatTweenModel model) : this(model.fromValue, model.toValue, model.onUpdate) {
			SetDuration(model.duration);
		}
		
		protected override void PerformEasing(float t) {
			// With rev, t is mirrored before clamping and easing, so t 0.25 yields the value for
			// 0.75.
			t = EaseValue(Mathf.Clamp(rev ? (1.0f - t) : t, 0.0f, 1.0f), easingCurve);
			setter(GameMath.LerpWithoutClamping(origin, destination, t));
		}
	}
}

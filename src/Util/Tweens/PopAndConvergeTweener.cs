/*
 * Works in two halves of progress, each with its own easing curve. First the object flies from its
 * Start position along a random initial velocity plus gravity while scaling up from zero. Second
 * it eases from wherever the first half left it toward a point asked from a callback each step,
 * bowed sideways by that same velocity.
 */
using UnityEngine;

namespace Util.Tweens {
	// Pops an object outward, then converges it towards a point
	public class PopAndConvergeTweener : Tweener {
		private Transform objectTransform;
		private Vector3 origin;
		private Vector3 initialSpeed;
		private bool converging;
		private Vector3 gravity;
		private Vector3 scale;
		public delegate Vector3 GetConvergencePointCallback();
		private GetConvergencePointCallback getConvergencePoint;

		public PopAndConvergeTweener(Transform objectTransform, GetConvergencePointCallback getConvergencePoint, float emitAngleRangeMin = -180.0f,
		                             float emitAngleRangeMax = 180.0f, float maxMagnitude = 10.0f, Vector3 gravity = default(Vector3)) {
			this.objectTransform = objectTransform;
			// The random vector is rotated by the object's rotation, so the emit direction follows
			// its orientation.
			this.initialSpeed = objectTransform.rotation * GameMath.RandomXYVector3Constrained(emitAngleRangeMin, emitAngleRangeMax, maxMagnitude / 10.0f, maxMagnitude);
			this.getConvergencePoint = getConvergencePoint;
			this.gravity = gravity;
		}
		
		public override void Start() {
			base.Start();
			origin = objectTransform.position;
			scale = objectTransform.localScale;
		}
		
		protected override void PerformEasing(float t) {
			if (t <= 0.5f) {
				t = EaseValue(Mathf.Clamp(t / 0.5f, 0.0f, 1.0f), easingCurve0);
				Vector3 offset = initialSpeed * t + gravity * t * t;
				objectTransform.position = origin + offset;
				// Scale is the Start scale times eased t, zero at the very beginning.
				objectTransform.localScale = scale * t;
			} else {
				// On the first step past the midpoint the current position becomes the new origin,
				// so the second half starts where the first ended.
				if (!converging) {
					converging = true;
					origin = objectTransform.position;
				}
				
				// Rescales the second half to 0–1: t 0.75 gives 0.5.
				t = EaseValue(Mathf.Clamp((t - 0.5f) / 0.5f, 0.0f, 1.0f), easingCurve);
				// The target is read every step so a moving point is followed; the bow is
				// initialSpeed times PingPong(t, 0.5), zero at both ends and half of initialSpeed
				// at the middle.
				objectTransform.position = GameMath.LerpWithoutClamping(origin, getConvergencePoint(), t) 
					+ initialSpeed * Mathf.PingPong(t, 0.5f);
			}
		}
		
		/// <summary>
		/// One curve sets both halves alike.
		/// </summary>
		public override Tweener SetEasingCurve(EasingCurve easingCurve) {
			easingCurve0 = easingCurve;
			return base.SetEasingCurve(easingCurve);
		}
		
		/// <summary>
		/// Sets the first-half and second-half curves separately.
		/// </summary>
		public PopAndConvergeTweener SetEasingCurve(EasingCurve easingCurve0, EasingCurve easingCurve1) {
			this.easingCurve0 = easingCurve0;
			this.easingCurve = easingCurve1;
			return this;
		}
		
		EasingCurve easingCurve0 = EasingCurve.IN_QUADRATIC;
	}
}

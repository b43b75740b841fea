/*
 * Moves a transform along origin + initialSpeed·t + acceleration·t², where t is eased progress and
 * origin is the position at Start.
 */
using UnityEngine;

namespace Util.Tweens {
	// Accelerates an object by constant amount
	public class AccelTweener : Tweener {
		private Transform objectTransform;
		private Vector3 initialSpeed;
		private Vector3 acceleration;

		private Vector3 origin;

		public AccelTweener(Transform objectTransform, Vector3 initialSpeed, Vector3 acceleration) {
			this.objectTransform = objectTransform;
			this.initialSpeed = initialSpeed;
			this.acceleration = acceleration;
		}

		public override void Start() {
			base.Start();
			origin = objectTransform.position;
		}

		protected override void PerformEasing(float t) {
			t = EaseValue(Mathf.Clamp(t, 0.0f, 1.0f), easingCurve);
            // At t 0.5 the offset is half of initialSpeed plus a quarter of acceleration; at t 1
            // it is their sum.
            objectTransform.position = origin + initialSpeed * t + acceleration * t * t;
		}
	}
}

/*
 * Rotates a transform by an eased fraction of angle degrees around axis, on top of the rotation
 * captured at Start.
 */
using UnityEngine;
using System.Linq;

namespace Util.Tweens {
	// Rotates an object from about an angle-axis
	public class AngleAxisTweener : Tweener {
		protected Transform objectTransform;
        protected float angle;
        protected Vector3 axis;
		
		protected Quaternion origin;
		
		public AngleAxisTweener(Transform objectTransform, float angle, Vector3 axis) {
			this.objectTransform = objectTransform;
            this.angle = angle;
            this.axis = axis;
		}

		public override void Start() {
			base.Start();
			origin = objectTransform.transform.rotation;
		}
		
		protected override void PerformEasing(float t) {
			t = EaseValue(Mathf.Clamp(t, 0.0f, 1.0f), easingCurve);
            // Multiplying on the left turns about axis in world space; at t 0.5 the object has
            // turned half the angle.
            objectTransform.rotation = Quaternion.AngleAxis(angle * t, axis) * origin;
		}
	}
}

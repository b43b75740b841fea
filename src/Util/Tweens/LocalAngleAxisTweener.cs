using UnityEngine;

namespace Util.Tweens {
	// Rotates an object about an angle-axis given in its own space
	public class LocalAngleAxisTweener : AngleAxisTweener {
		public LocalAngleAxisTweener(Transform objectTransform, float angle, Vector3 axis) : base(objectTransform, angle, axis) {
		}

		protected override void PerformEasing(float t) {
			t = EaseValue(Mathf.Clamp(t, 0.0f, 1.0f), easingCurve);
            // Right-multiplying applies the axis in the object's own rotated frame rather than
            // world space.
            objectTransform.rotation = origin * Quaternion.AngleAxis(angle * t, axis);
		}
	}
}

using UnityEngine;
using System.Linq;

namespace Util.Tweens {
	// Rotates an object from one quaternion to another in local space
	public class LocalRotationTweener : RotationTweener {
		public LocalRotationTweener(Transform objectTransform, Quaternion destination) : base(objectTransform, destination) {
		}
		
		public override void Start() {
			base.Start();
			// Replaces the world origin from base.Start; destination is taken as a local rotation.
			origin = objectTransform.localRotation;
		}
		
		protected override void PerformEasing(float t) {
			t = EaseValue(Mathf.Clamp(t, 0.0f, 1.0f), easingCurve);
			objectTransform.localRotation = Quaternion.Slerp(origin, destination, t);
		}
	}
}

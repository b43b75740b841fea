using UnityEngine;
using System.Linq;

namespace Util.Tweens {
	// Rotates an object from one quaternion to another
	public class RotationTweener : Tweener {
		protected Transform objectTransform;
		protected Quaternion origin;
		protected Quaternion destination;
		
		public RotationTweener(Transform objectTransform, Quaternion destination) {
			this.objectTransform = objectTransform;
			this.destination = destination;
		}
		
		public override void Start() {
			base.Start();
			origin = objectTransform.rotation;
		}
		
		/// <summary>
		/// Slerp clamps, so overshooting curves stop at the end rotations.
		/// </summary>
		protected override void PerformEasing(float t) {
			t = EaseValue(Mathf.Clamp(t, 0.0f, 1.0f), easingCurve);
			objectTransform.rotation = Quaternion.Slerp(origin, destination, t);
		}
	}
}

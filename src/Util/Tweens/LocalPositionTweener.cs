/*
 * Eases a transform's localPosition from its value at Start to destination, taken in parent space.
 */
using UnityEngine;
using System.Linq;

namespace Util.Tweens {
	// Moves an object in local space from one position to another
	public class LocalPositionTweener : PositionTweener {
		public LocalPositionTweener(Transform objectTransform, Vector3 destination) : base(objectTransform, destination) {
		}
		
		public override void Start() {
			base.Start();
			// Replaces the world position stored by base.Start with the local one.
			origin = objectTransform.localPosition;
		}
		
		protected override void PerformEasing(float t) {
			t = EaseValue(Mathf.Clamp(t, 0.0f, 1.0f), easingCurve);
			objectTransform.localPosition = GameMath.LerpWithoutClamping(origin, destination, t);
		}
	}
}

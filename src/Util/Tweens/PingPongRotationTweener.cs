using UnityEngine;
using System.Linq;

namespace Util.Tweens {
	// Rotates an object from one angle and back to another
	public class PingPongRotationTweener : RotationTweener {
		public PingPongRotationTweener(Transform objectTransform, Quaternion destination) : base(objectTransform, destination) {
		}
		
		protected override void PerformEasing(float t) {
			// Folded time peaks at 0.5, so the rotation swings only halfway to destination before
			// returning to origin.
			base.PerformEasing(Mathf.PingPong(t, 0.5f));
		}
	}
}

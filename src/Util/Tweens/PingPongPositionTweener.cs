using UnityEngine;
using System.Linq;

namespace Util.Tweens {
	// Moves an object from one position to another, and the returns it to the original position
	public class PingPongPositionTweener : PositionTweener {
		public PingPongPositionTweener(Transform objectTransform, Vector3 destination) : base(objectTransform, destination) {
		}

		protected override void PerformEasing(float t) {
			// Time folds at 0.5 so the clamped base reaches only halfway to destination at
			// mid-time and returns to origin at the end.
			base.PerformEasing(Mathf.PingPong(t, 0.5f));
		}
	}
}

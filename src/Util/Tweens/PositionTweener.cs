/*
 * Eases a transform's world position from its value at Start to destination; subclasses reuse the
 * protected fields and override Start to capture other spaces.
 */
using UnityEngine;
using System.Linq;

namespace Util.Tweens {
	// Moves an object from one position to another
	public class PositionTweener : Tweener {
		protected Transform objectTransform;
		protected Vector3 origin;
		protected Vector3 destination;
		
		public PositionTweener(Transform objectTransform, Vector3 destination) {
			this.objectTransform = objectTransform;
			this.destination = destination;
		}
		
		public override void Start() {
			base.Start();
			// Origin is taken at Start, not at construction, so moves made in between are kept.
			origin = objectTransform.position;
		}
		
		protected override void PerformEasing(float t) {
			t = EaseValue(Mathf.Clamp(t, 0.0f, 1.0f), easingCurve);
			objectTransform.position = GameMath.LerpWithoutClamping(origin, destination, t);
		}
	}
}

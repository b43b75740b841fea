/*
 * Moves a transform on an eased line from its position at Start to destination, lifting it along
 * jumpDirection in one triangular hop.
 */
using UnityEngine;

namespace Util.Tweens {
	// Jumps an object once in direction, up to a maximum height
	public class JumpTweener : Tweener {
		private Transform objectTransform;
		private Vector3 origin;
		private Vector3 destination;
		private Vector3 jumpDirection;
		private float jumpHeight;
		
		public JumpTweener(Transform objectTransform, Vector3 destination, Vector3 jumpDirection, float jumpHeight) {
			this.objectTransform = objectTransform;
			this.destination = destination;
			this.jumpDirection = jumpDirection;
			this.jumpHeight = jumpHeight;
		}
		
		public override void Start() {
			base.Start();
			origin = objectTransform.position;
		}
		
		protected override void PerformEasing(float t) {
			t = EaseValue(Mathf.Clamp(t, 0.0f, 1.0f), easingCurve);
			
			// PingPong(t, 0.5) rises from 0 to 0.5 at t 0.5 and falls back to 0 at t 1, so the
			// peak offset is half of jumpHeight along jumpDirection.
			float jumpT = Mathf.PingPong(t, 0.5f); // Triangle wave function
			objectTransform.position = GameMath.LerpWithoutClamping(origin, destination, t) + jumpDirection * (jumpT * jumpHeight);
		}
	}
}

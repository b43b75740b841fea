using UnityEngine;
using System.Linq;

namespace Util.Tweens {
	// Rotates an object from one quaternion to another
	public class RotationTweener : Tweener {
		protected Transform objectTransform;
		protected Quaternion origin;
		protected Quaternion destination;
		protected bool toggle;
		protected bool mirror;
		protected int bounceCount = 1;
		protected float secondsPerBounce = 1f;
		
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
			if (toggle) {
				PerformBounce(t);
				return;
			}
			t = EaseValue(Mathf.Clamp(t, 0.0f, 1.0f), easingCurve);
			objectTransform.rotation = Quaternion.Slerp(origin, destination, t);
		}

		// With toggle the rotation swings out to destination and back to where it started, once
		// per bounce, instead of ending at destination. With mirror every second swing goes to the
		// opposite side (destination mirrored about the start), which makes a shake.
		public RotationTweener SetToggle(bool toggle, bool mirror) {
			this.toggle = toggle;
			this.mirror = mirror;
			return this;
		}

		// Bounce count and seconds per bounce set the duration: 2 bounces of 0.1 s last 0.2 s.
		public RotationTweener SetBounceCount(int bounceCount) {
			this.bounceCount = Mathf.Max(1, bounceCount);
			SetDuration(this.bounceCount * secondsPerBounce);
			return this;
		}

		public RotationTweener SetSecondsPerBounce(float secondsPerBounce) {
			this.secondsPerBounce = secondsPerBounce;
			SetDuration(bounceCount * secondsPerBounce);
			return this;
		}

		// Each bounce eases out over its first half and back over its second.
		private void PerformBounce(float t) {
			float progress = Mathf.Clamp(t, 0.0f, 1.0f) * bounceCount;
			int bounce = Mathf.Min((int)progress, bounceCount - 1);
			float swing = progress - bounce;
			float reach = EaseValue(swing < 0.5f ? swing * 2.0f : 2.0f - swing * 2.0f, easingCurve);
			Quaternion target = destination;
			if (mirror && bounce % 2 == 1) {
				target = origin * Quaternion.Inverse(Quaternion.Inverse(origin) * destination);
			}
			objectTransform.rotation = Quaternion.Slerp(origin, target, reach);
		}
	}
}

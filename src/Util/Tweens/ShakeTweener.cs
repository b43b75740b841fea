/*
 * Jitters a transform around the position captured at Start, in world or local space, by a fresh
 * random offset inside a sphere of maxDistance each step.
 */
using UnityEngine;
using System;

namespace Util.Tweens {
	// Shakes an object by randomly moving it around. Can be damped
	public class ShakeTweener : Tweener {
		private Transform objectTransform;
		private float maxDistance;
		private Vector3 objectCenter;
		private bool damping;
		private bool local;
		
		public ShakeTweener(Transform objectTransform, float maxDistance = 0.5f, bool damping = true, bool local = false) {
			this.objectTransform = objectTransform;
			this.maxDistance = maxDistance;
			this.damping = damping;
			this.local = local;
		}
		
		public override void Start() {
			base.Start();
			
			// local picks which position is both stored here and written in PerformEasing, so the
			// two stay in the same space.
			if(local) {
				objectCenter = objectTransform.localPosition;
			} else {
				objectCenter = objectTransform.position;
			}			
		}
		
		protected override void PerformEasing(float t) {
			if(damping) {
				t = EaseValue(Mathf.Clamp(t, 0.0f, 1.0f), easingCurve);
				// With damping the radius shrinks with eased progress: with maxDistance 0.5 and
				// linear easing the offset stays within 0.375 at t 0.25, and is zero at t 1,
				// leaving the object at its center.
				Vector3 position = objectCenter + UnityEngine.Random.insideUnitSphere * maxDistance * (1.0f - t);
				
				if(local) {
					objectTransform.localPosition = position;
				} else {
					objectTransform.position = position;
				}
			} else {
				Vector3 position;
				
				// Without damping the full radius is used until t reaches 1, then the object is
				// put back on its center.
				if(t < 1.0f) {
					position = objectCenter + UnityEngine.Random.insideUnitSphere * maxDistance;
				} else {
					position = objectCenter;
				}
				
				if(local) {
					objectTransform.localPosition = position;
				} else {
					objectTransform.position = position;
				}
			}
		}
	}
}

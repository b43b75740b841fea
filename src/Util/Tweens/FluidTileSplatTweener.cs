using UnityEngine;
using System;

namespace Util.Tweens {
	// Spawns a tile, spins it around in a random direction along a plane towards the target location, then shrinks
	// it and shoots it towards the target location, while scrunching it up a little bit in the middle
	public class FluidTileSplatTweener : Tweener {
		private Transform objectTransform;
		private Vector3 origin0;
		private Vector3 origin1;
		private bool converging;
		private bool middlePointFixed;
		private Vector3 gravity;
		private Vector3 scale;
		public Func<Vector3> getConvergencePoint;

		private Vector3 middlePoint;
		private Vector3 projPoint;
		
		private bool isLandscape;
		
		private float popTime;
		
		private Camera worldCamera;
		
		public float landscapeBend = 4.0f;
		public float portraitBend = 4.0f;


        /**
         * The effect is done in two phases, each with its own easing: the first
         * phase (up to popTime) projects the tile outward under gravity, the second
         * moves it along a quadratic Bezier curve towards the target.
         */
		public FluidTileSplatTweener(Transform objectTransform, Func<Vector3> getConvergencePoint, Camera worldCamera,
		                             float emitAngleRangeMin = -180.0f, float emitAngleRangeMax = 180.0f, float popTime = 0.5f,
		                             Vector3 gravity = default(Vector3), bool isLandscape = true
		                            ) {
			this.objectTransform = objectTransform;
			float emitAngle = UnityEngine.Random.Range (emitAngleRangeMin, emitAngleRangeMax);
			objectTransform.localRotation = Quaternion.Euler (-90.0f, 0.0f, 0.0f);
			objectTransform.Rotate (Vector3.up, emitAngle);
			objectTransform.position += objectTransform.forward * 2.0f;
			this.getConvergencePoint = getConvergencePoint;
			this.gravity = gravity;
			this.isLandscape = isLandscape;
			this.popTime = popTime;

			this.worldCamera = worldCamera;
		}
		
		public override void Start() {
			base.Start();
			// Both origins start at the Start position; origin1 is replaced once the second phase
			// begins.
			origin0 = objectTransform.position;
			origin1 = objectTransform.position;
			scale = objectTransform.localScale;
			for (var i = 0; i < objectTransform.childCount; i++) {
				objectTransform.GetChild(i).localPosition = Vector3.zero;
			}
		}
		
		protected override void PerformEasing(float _t) {
			float genTime = 1.0f - popTime;
		    var projPos = origin0;

		    // Past the end nothing is written, so the last set position stays.
		    if (_t > 1.0f) {
				return;
			}

			if (_t < popTime) {
				var t = EaseValue (Mathf.Clamp (_t / popTime, 0.0f, 1.0f), easingCurve0);
				// Outward speed shrinks as scale.x nears 1.5: e.g. scale 0.5 gives (1.0)^2*10 = 10
				// units along forward at t = 1.
				Vector3 arg = (1.5f - scale.x) * (1.5f - scale.x) * 10.0f * objectTransform.forward * t + gravity * t * t;// calculation of xyz on quadratic function with range and domain of 0,1
				projPos = origin0 + arg;

				// Two full squash cycles over the pop phase, 30% either way; the result is
				// multiplied by scale again, so the base size ends as scale squared per axis.
				float sx = (scale.x + scale.x * 0.3f * Mathf.Sin (4.0f * Mathf.PI * t));
				float sy = (scale.y - scale.y * 0.3f * Mathf.Sin (4.0f * Mathf.PI * t));
				objectTransform.localScale = new Vector3 (sx * scale.x, sy * scale.y, sy * scale.z);
			}

			if (_t >= popTime) {
				// A zero convergence point ends the tween at once and fires onFinish; the object
				// keeps its last position.
				if (getConvergencePoint().Equals (Vector3.zero)) {
					done = true;
					if (onFinish != null) {
						onFinish();
					}
					return;
				}

				// Runs only on the first frame of the second phase, so the curve starts from where
				// the pop phase left the object.
				if (!converging) {
					origin1 = objectTransform.position;
					converging = true;
					
					// Only set to a cached value of middle point if it is not set to a fixed value, to deal with multiple element generators
					// setting the same middle point.
					if (!middlePointFixed) {
						middlePoint = origin1 + (getConvergencePoint() - origin1) / 8.0f;
					}

					/*
					 * Control point of the bezier curve.
					 */
					projPoint = Vector3.Project (objectTransform.position, middlePoint);
				}

				// Second phase time is rescaled to 0..1 over the remaining 1 - popTime; popTime of
				// 1 divides by zero here.
				var k = EaseValue(Mathf.Clamp((_t - popTime) / genTime, 0.0f, 1.0f), easingCurve);

				// Scale curves must be set with SetAnimationCurves before this phase, they start
				// as null.
				objectTransform.localScale = new Vector3(animScaleX.Evaluate(k) * scale.x,
				                                         animScaleY.Evaluate(k) * scale.y,
				                                         animScaleY.Evaluate(k) * scale.z);

				for (var i = 0; i < objectTransform.childCount; i++) {
					// Children sink along local Y toward the bend value as the tile travels,
					// giving the scrunch.
					objectTransform.GetChild(i).localPosition = Vector3.Lerp(Vector3.zero, new Vector3(0.0f, isLandscape ? -landscapeBend: -portraitBend, 0.0f), k);
				}


				// The target is re-read every frame, so a moving target is followed; the end point
				// is always its current position.
				var target = getConvergencePoint();
				// Quadratic Bezier: origin1 at k = 0, target at k = 1, pulled toward projPoint
				// between.
				projPos = (1.0f - k) * (1.0f - k) * origin1 + 2.0f * (1 - k) * k * projPoint + k * k * target;
				
				// Faces along the path with up pointing away from the camera.
				objectTransform.LookAt (projPos, objectTransform.position - worldCamera.transform.position);

			}

			objectTransform.position = projPos;
		}

		/// <summary>
		/// One curve given this way is used for both phases.
		/// </summary>
		public override Tweener SetEasingCurve(Tweener.EasingCurve easingCurve) {
			easingCurve0 = easingCurve;
			return base.SetEasingCurve(easingCurve);
		}

		public FluidTileSplatTweener SetEasingCurve(Tweener.EasingCurve easingCurve0, Tweener.EasingCurve easingCurve1) {
			this.easingCurve0 = easingCurve0;
			this.easingCurve = easingCurve1;
			return this;
		}

		public FluidTileSplatTweener SetMiddlePoint(Vector3 middlePointLandscape, Vector3 middlePointPortrait) {
			// Reads isLandscape from the constructor, so it picks the landscape or portrait point
			// at call time.
			middlePoint = isLandscape ? middlePointLandscape : middlePointPortrait;
			middlePointFixed = true;
			return this;
		}

		public FluidTileSplatTweener SetAnimationCurves(AnimationCurve sx, AnimationCurve sy) {
			animScaleX = sx;
			animScaleY = sy;
			return this;
		}
			
		Tweener.EasingCurve easingCurve0 = Tweener.EasingCurve.IN_QUADRATIC;
		AnimationCurve animScaleX = null;
		AnimationCurve animScaleY = null;
	}
}

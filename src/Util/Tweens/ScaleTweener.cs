/*
 * Tweens a transform's local scale uniformly from its x scale at Start to a target value, so y and
 * z take that value too. Progress is clamped to 0..1 before easing.
 */
using UnityEngine;

namespace Util.Tweens
{
	public class ScaleTweener : Tweener
	{
		Transform objectTransform;
		float target;
		float original;

		public ScaleTweener(Transform objectTransform, float targetScale)
		{
			this.objectTransform = objectTransform;
			this.target = targetScale;
		}

		public override void Start()
		{
			base.Start();
			original = objectTransform.localScale.x;
		}

		protected override void PerformEasing(float t)
		{
			t = EaseValue(Mathf.Clamp(t, 0f, 1f), easingCurve);
			float lerpedScale = GameMath.LerpWithoutClamping(original, target, t);
			objectTransform.localScale = new Vector3(lerpedScale, lerpedScale, lerpedScale);
		}
	}
}

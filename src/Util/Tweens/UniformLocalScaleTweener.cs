/*
 * Tweens a transform to a uniform local scale through SetUniformLocalScale, starting from its x
 * scale read at Start. Progress is clamped to 0..1 and eased before being handed to
 * GameMath.LerpWithoutClamping.
 */
using UnityEngine;
using Util;

namespace Util.Tweens
{
	public class UniformLocalScaleTweener : Tweener
	{
		Transform objectTransform;
		float target;
		float original;

		public UniformLocalScaleTweener(Transform objectTransform, float targetScale)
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
			objectTransform.SetUniformLocalScale(lerpedScale);
		}
	}
}

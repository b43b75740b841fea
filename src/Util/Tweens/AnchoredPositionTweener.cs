/*
 * Eases a RectTransform's anchoredPosition3D from its value at Start to destination, reusing
 * PositionTweener's fields.
 */
using UnityEngine;
using System.Linq;

namespace Util.Tweens {
	// Moves an object from one anchored position to another
	public class AnchoredPositionTweener : PositionTweener {
		private RectTransform rectTransform;

		public AnchoredPositionTweener(RectTransform rectTransform, Vector3 destination) : base(rectTransform, destination) {
			this.rectTransform = rectTransform;
		}

		public override void Start() {
			base.Start();
			// Replaces the world position stored by base.Start, since PerformEasing writes
			// anchored space.
			origin = rectTransform.anchoredPosition3D;
		}

		protected override void PerformEasing(float t) {
			t = EaseValue(Mathf.Clamp(t, 0.0f, 1.0f), easingCurve);
			rectTransform.anchoredPosition3D = GameMath.LerpWithoutClamping(origin, destination, t);
		}
	}
}

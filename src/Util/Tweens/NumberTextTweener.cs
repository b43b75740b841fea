/*
 * Counts an integer in a UI Text from startNumber to endNumber, eased and zero-padded to
 * numDigits.
 */
using UnityEngine.UI;

namespace Util.Tweens {
	// Tweens a number of a Text
	public class NumberTextTweener : Tweener {
		private Text textComponent;
		private int startNumber;
		private int endNumber;
		private int numDigits;

		public NumberTextTweener(Text textComponent, int startNumber, int endNumber, int numDigits = 1) {
			this.textComponent = textComponent;
			this.startNumber = startNumber;
			this.endNumber = endNumber;
			this.numDigits = numDigits;
		}

		protected override void PerformEasing(float t) {
			t = EaseValue(UnityEngine.Mathf.Clamp(t, 0.0f, 1.0f), easingCurve);
			// RoundToInt rounds halves to the even integer, so 2.5 shows as 2.
			textComponent.text = UnityEngine.Mathf.RoundToInt(UnityEngine.Mathf.Lerp(startNumber, endNumber, t)).ToString("D" + numDigits);
		}
	}
}

/*
 * Counts an integer in a TextMeshPro text from startNumber to endNumber, eased and zero-padded to
 * numDigits.
 */
using UnityEngine;
using TMPro;

namespace Util.Tweens {
    // Tweens a number of a TextMesh
    public class NumberTextMeshProTweener : Tweener {
        private TMP_Text textComponent;
        private int startNumber;
        private int endNumber;
        private int numDigits;

        public NumberTextMeshProTweener(TMP_Text textComponent, int startNumber, int endNumber, int numDigits = 1) {
            this.textComponent = textComponent;
            this.startNumber = startNumber;
            this.endNumber = endNumber;
            this.numDigits = numDigits;
        }

        protected override void PerformEasing(float t) {
            t = EaseValue(Mathf.Clamp(t, 0.0f, 1.0f), easingCurve);
            // Start 0, end 250, t 0.5 gives 125, shown as 0125 with numDigits 4; negative values
            // keep their sign ahead of the padding.
            textComponent.text = Mathf.RoundToInt(Mathf.Lerp(startNumber, endNumber, t)).ToString("D" + numDigits);
        }
    }
}

using UnityEngine;

namespace Util
{
    /// <summary>
    /// A value that moves from startValue at time 0 to endValue at endTime along
    /// (time / endTime) ^ exponent: 1 is a straight line, higher exponents start slower.
    /// </summary>
    public class ExponentialInterpolator
    {
        public float endTime = 1f;

        int exponent;
        float startValue;
        float endValue;

        public ExponentialInterpolator(int exponent, float startValue, float endValue)
        {
            this.exponent = exponent;
            this.startValue = startValue;
            this.endValue = endValue;
        }

        /// <summary>
        /// Times outside 0..endTime give the end values.
        /// </summary>
        public float Evaluate(float time)
        {
            float t = endTime > 0f ? Mathf.Clamp01(time / endTime) : 1f;
            return startValue + (endValue - startValue) * Mathf.Pow(t, exponent);
        }
    }
}

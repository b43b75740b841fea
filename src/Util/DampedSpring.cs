using UnityEngine;

namespace Util
{
    /// <summary>
    /// Exact steps of a damped spring (damped simple harmonic motion).
    /// </summary>
    public static class DampedSpring
    {
        /// <summary>
        /// Advances position and velocity by deltaTime for a spring pulling toward
        /// equilibriumPosition. angularFrequency is in radians per second; dampingRatio below 1
        /// oscillates with decay, 1 settles fastest without overshoot, above 1 settles slowly. The
        /// step is the closed-form solution, so it is stable for any deltaTime.
        /// </summary>
        public static void CalcDampedSimpleHarmonicMotion(ref float position, ref float velocity, float equilibriumPosition,
            float deltaTime, float angularFrequency, float dampingRatio)
        {
            if (angularFrequency < 0.0001f)
            {
                return;
            }
            dampingRatio = Mathf.Max(0f, dampingRatio);

            float x0 = position - equilibriumPosition;
            float v0 = velocity;
            float x;
            float v;

            if (dampingRatio > 1.0001f)
            {
                // Over-damped: two decaying exponentials.
                float root = angularFrequency * Mathf.Sqrt(dampingRatio * dampingRatio - 1f);
                float z1 = -angularFrequency * dampingRatio - root;
                float z2 = -angularFrequency * dampingRatio + root;
                float c1 = (v0 - x0 * z2) / (z1 - z2);
                float c2 = x0 - c1;
                float e1 = Mathf.Exp(z1 * deltaTime);
                float e2 = Mathf.Exp(z2 * deltaTime);
                x = c1 * e1 + c2 * e2;
                v = c1 * z1 * e1 + c2 * z2 * e2;
            }
            else if (dampingRatio > 0.9999f)
            {
                // Critically damped: (c1 + c2 t) e^(-w t).
                float e = Mathf.Exp(-angularFrequency * deltaTime);
                float c1 = x0;
                float c2 = v0 + angularFrequency * x0;
                x = (c1 + c2 * deltaTime) * e;
                v = (c2 - angularFrequency * (c1 + c2 * deltaTime)) * e;
            }
            else
            {
                // Under-damped: a decaying oscillation at the damped frequency.
                float decay = angularFrequency * dampingRatio;
                float dampedFrequency = angularFrequency * Mathf.Sqrt(1f - dampingRatio * dampingRatio);
                float e = Mathf.Exp(-decay * deltaTime);
                float cos = Mathf.Cos(dampedFrequency * deltaTime);
                float sin = Mathf.Sin(dampedFrequency * deltaTime);
                float c1 = x0;
                float c2 = (v0 + decay * x0) / dampedFrequency;
                x = e * (c1 * cos + c2 * sin);
                v = e * ((c2 * dampedFrequency - decay * c1) * cos - (c1 * dampedFrequency + decay * c2) * sin);
            }

            position = x + equilibriumPosition;
            velocity = v;
        }
    }
}

using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Averaging of rotations that lie close together.
    /// </summary>
    public static class QuaternionUtility
    {
        /// <summary>
        /// Adds newRotation to the running sum in cumulative and returns the normalised average of
        /// the addAmount rotations summed so far. newRotation is negated first when it lies in the
        /// other hemisphere from firstRotation, since q and -q are the same rotation.
        /// </summary>
        public static Quaternion AverageQuaternion(ref Vector4 cumulative, Quaternion newRotation, Quaternion firstRotation, int addAmount)
        {
            if (Quaternion.Dot(newRotation, firstRotation) < 0f)
            {
                newRotation = new Quaternion(-newRotation.x, -newRotation.y, -newRotation.z, -newRotation.w);
            }

            cumulative.x += newRotation.x;
            cumulative.y += newRotation.y;
            cumulative.z += newRotation.z;
            cumulative.w += newRotation.w;

            Vector4 average = cumulative / addAmount;
            float length = Mathf.Sqrt(average.x * average.x + average.y * average.y + average.z * average.z + average.w * average.w);
            if (length < Mathf.Epsilon)
            {
                return firstRotation;
            }
            return new Quaternion(average.x / length, average.y / length, average.z / length, average.w / length);
        }
    }
}

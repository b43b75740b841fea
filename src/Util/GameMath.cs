using System;
using UnityEngine;

namespace Util
{
    /// <summary>
    /// Math helpers: unclamped lerps, grid distances, frame-rate independent easing toward a
    /// target, random launch vectors and Unix time conversion.
    /// </summary>
    public static class GameMath
    {
        /// <summary>
        /// a + (b - a) * t for any t, so easing curves that overshoot 0..1 overshoot the ends.
        /// </summary>
        public static float LerpWithoutClamping(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        public static Vector3 LerpWithoutClamping(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Steps along the grid: |x2 - x1| + |y2 - y1|.
        /// </summary>
        public static int GetManhattanDistance(int x1, int y1, int x2, int y2)
        {
            return Math.Abs(x2 - x1) + Math.Abs(y2 - y1);
        }

        /// <summary>
        /// The straight-line distance rounded to the nearest whole cell, e.g. (0, 0) to (2, 1)
        /// gives 2 (2.24 rounded).
        /// </summary>
        public static int GetEuclidishDistance(int x1, int y1, int x2, int y2)
        {
            int dx = x2 - x1;
            int dy = y2 - y1;
            return Mathf.RoundToInt(Mathf.Sqrt(dx * dx + dy * dy));
        }

        /// <summary>
        /// Moves current toward target by the fraction deltaTime * interpSpeed of the gap (all of
        /// it once that reaches 1). A speed of 0 or less jumps straight to target.
        /// </summary>
        public static float FInterpTo(float current, float target, float deltaTime, float interpSpeed)
        {
            if (interpSpeed <= 0f)
            {
                return target;
            }
            return current + (target - current) * Mathf.Clamp01(deltaTime * interpSpeed);
        }

        /// <summary>
        /// FInterpTo for each component.
        /// </summary>
        public static Vector3 VInterpTo(Vector3 current, Vector3 target, float deltaTime, float interpSpeed)
        {
            if (interpSpeed <= 0f)
            {
                return target;
            }
            return current + (target - current) * Mathf.Clamp01(deltaTime * interpSpeed);
        }

        /// <summary>
        /// A vector in the XY plane at a random angle between the two angles (degrees, 0 along +x,
        /// counter-clockwise) with a random length between the two magnitudes.
        /// </summary>
        public static Vector3 RandomXYVector3Constrained(float minAngle, float maxAngle, float minMagnitude, float maxMagnitude)
        {
            float angle = UnityEngine.Random.Range(minAngle, maxAngle) * Mathf.Deg2Rad;
            float magnitude = UnityEngine.Random.Range(minMagnitude, maxMagnitude);
            return new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * magnitude;
        }

        /// <summary>
        /// The local time of a count of seconds since 1970-01-01 00:00 UTC.
        /// </summary>
        public static DateTime UTCUnixTimestampToLocalDateTime(double timestamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timestamp).ToLocalTime();
        }
    }
}

using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Per-component arithmetic and conversion for Vector2.
    /// </summary>
    public static class Vector2Utility
    {
        /// <summary>
        /// Component-wise product, e.g. (2, 3) by (4, 5) gives (8, 15).
        /// </summary>
        public static Vector2 Mul(this Vector2 a, Vector2 b)
        {
            return new Vector2(a.x * b.x, a.y * b.y);
        }

        /// <summary>
        /// Component-wise quotient, e.g. (8, 15) by (4, 5) gives (2, 3).
        /// </summary>
        public static Vector2 Div(this Vector2 a, Vector2 b)
        {
            return new Vector2(a.x / b.x, a.y / b.y);
        }

        /// <summary>
        /// (x, y, 0).
        /// </summary>
        public static Vector3 ToVec3(this Vector2 vector)
        {
            return new Vector3(vector.x, vector.y, 0f);
        }
    }
}

using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Conversion for Vector3.
    /// </summary>
    public static class Vector3Utility
    {
        /// <summary>
        /// Drops z: (x, y, z) gives (x, y).
        /// </summary>
        public static Vector2 ToVec2(this Vector3 vector)
        {
            return new Vector2(vector.x, vector.y);
        }
    }
}

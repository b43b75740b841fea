using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Vectors made from one float.
    /// </summary>
    public static class FloatUtility
    {
        /// <summary>
        /// (value, value, value).
        /// </summary>
        public static Vector3 ToVec3(this float value)
        {
            return new Vector3(value, value, value);
        }

        /// <summary>
        /// (value, value).
        /// </summary>
        public static Vector2 xx(this float value)
        {
            return new Vector2(value, value);
        }
    }
}

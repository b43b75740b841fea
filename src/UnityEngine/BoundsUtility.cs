/*
 * Returns a Bounds' width and height as a Vector2, dropping its depth.
 */
using UnityEngine;

namespace UnityEngine
{
    public static class BoundsUtility
    {
        public static Vector2 GetBoundsXY(this Bounds bounds)
        {
            Vector3 size = bounds.size;
            return new Vector2(size.x, size.y);
        }
    }
}

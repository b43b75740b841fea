using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Extensions for SpriteRenderer.
    /// </summary>
    public static class SpriteRendererUtility
    {
        /// <summary>
        /// Sets the alpha of the renderer's color, keeping its red, green and blue.
        /// </summary>
        public static void SetAlpha(this SpriteRenderer spriteRenderer, float alpha)
        {
            Color color = spriteRenderer.color;
            color.a = alpha;
            spriteRenderer.color = color;
        }
    }
}

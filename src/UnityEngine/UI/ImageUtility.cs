using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    /// <summary>
    /// Extensions for Image.
    /// </summary>
    public static class ImageUtility
    {
        /// <summary>
        /// Sets the alpha of the image's color, keeping its red, green and blue.
        /// </summary>
        public static void SetAlpha(this Image image, float alpha)
        {
            Color color = image.color;
            color.a = alpha;
            image.color = color;
        }
    }
}

using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Physical measures of the screen.
    /// </summary>
    public static class ScreenUtility
    {
        /// <summary>
        /// Android's baseline density, used when the device reports none.
        /// </summary>
        const float fallbackDpi = 160f;

        /// <summary>
        /// The screen diagonal in inches, e.g. 1080 x 1920 pixels at 440 dpi gives about 5.0.
        /// </summary>
        public static float GetPhysicalScreenSizeInInches()
        {
            float dpi = Screen.dpi > 0f ? Screen.dpi : fallbackDpi;
            float width = Screen.width / dpi;
            float height = Screen.height / dpi;
            return Mathf.Sqrt(width * width + height * height);
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public static class CanvasUtility
    {
        /**
         * Get the scale factor of a given Canvas, based on the CanvasScaler component. Note : uses the scaleFactor property which is updated only once per frame.
         */
        public static Vector2 GetCanvasScaleFactorCorrect(this Canvas canvas, CanvasScaler canvasScaler)
        {
            // Expand and Shrink give separate x and y ratios of screen to reference resolution,
            // e.g. 2160x1080 against 1080x1920 gives (2, 0.5625). Any other mode gives (1, 1).
            switch (canvasScaler.screenMatchMode) {
                case CanvasScaler.ScreenMatchMode.Expand:
                case CanvasScaler.ScreenMatchMode.Shrink:
                    // Screen sizes are ints but referenceResolution is float, so this divides as
                    // floats.
                    float widthRatio = Screen.width / canvasScaler.referenceResolution.x;
                    float heightRatio = Screen.height / canvasScaler.referenceResolution.y;
                    return new Vector2 (widthRatio, heightRatio);
                case CanvasScaler.ScreenMatchMode.MatchWidthOrHeight:
                    float scaleFactor = canvas.GetComponent<Canvas>().scaleFactor;
                    return scaleFactor.xx();
            }
            return Vector2.one;
        }
    }
}

/*
 * Sets a CanvasGroup's alpha through an extension method call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public static class CanvasGroupUtility
    {
        public static void SetAlpha(this CanvasGroup canvasGroup, float alpha)
        {
            canvasGroup.alpha = alpha;
        }
    }
}

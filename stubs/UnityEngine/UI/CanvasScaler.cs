// Stand-in for UnityEngine.UI (CanvasScaler, GraphicRaycaster): the scaler's settings as the editor leaves them (nothing here changes them, so the canvas keeps scale factor 1); the raycaster's event camera.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public Vector2 referenceResolution { get; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; } = ScreenMatchMode.MatchWidthOrHeight;
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get
            {
                Canvas canvas = GetComponent<Canvas>();
                if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                if (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null) return null;
                return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
            }
        }
    }
}

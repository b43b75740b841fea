// Stand-in for the Unity engine (canvases): Canvas, CanvasGroup and CanvasRenderer keep their settings; RectTransformUtility maps screen points onto rectangles with real math through the camera.
namespace UnityEngine
{
    /// <summary>
    /// The local-point mapping builds on the world-point mapping and converts its hit through the
    /// rectangle's inverse transform.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public enum FontStyle { Normal = 0, Bold = 1 }

    public enum TextAnchor { UpperLeft = 0, UpperRight = 2, MiddleRight = 5 }

    public class Font : Object
    {
    }

    public class Canvas : Behaviour
    {
        /// <summary>
        /// This has no setter here and stays ScreenSpaceOverlay, whereas Unity lets it be set.
        /// </summary>
        public RenderMode renderMode { get; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; } = 1f;

        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }
    }

    public class CanvasRenderer : Component
    {
        private Color tint = Color.white;

        public void SetColor(Color color) { tint = color; }
        public Color GetColor() { return tint; }
        /// <summary>
        /// This ignores its argument, unlike Unity, which sets the renderer's alpha.
        /// </summary>
        public void SetAlpha(float alpha) { }
    }

    public static class RectTransformUtility
    {
        // Where the screen point meets the rectangle's plane: straight through for no camera (overlay), else along the camera's ray.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, rect.position.z - 100f), Vector3.forward);
            Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float enter;
            if (!plane.Raycast(ray, out enter))
                return false;
            worldPoint = ray.GetPoint(enter);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world))
                return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}

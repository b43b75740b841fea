// Stand-in for UnityEngine.UI (CanvasScaler, GraphicRaycaster): the scaler sets its root canvas's scaleFactor from Screen size each frame as the engine does; the raycaster keeps its settings.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters = 0, Millimeters = 1, Inches = 2, Points = 3, Picas = 4 }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight { get; set; }
        public Unit physicalUnit { get; set; } = Unit.Points;
        public float fallbackScreenDPI { get; set; } = 96f;
        public float defaultSpriteDPI { get; set; } = 96f;
        public float dynamicPixelsPerUnit { get; set; } = 1f;

        protected override void OnEnable() { base.OnEnable(); Handle(); }
        protected virtual void Update() { Handle(); }

        protected virtual void Handle()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas) return;
            if (canvas.renderMode == RenderMode.WorldSpace)
            {
                canvas.scaleFactor = dynamicPixelsPerUnit;
                canvas.referencePixelsPerUnit = referencePixelsPerUnit;
                return;
            }
            float factor = scaleFactor;
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                Vector2 screen = new Vector2(Screen.width, Screen.height);
                switch (screenMatchMode)
                {
                    case ScreenMatchMode.MatchWidthOrHeight:
                        // Weighted in log space so that widening and narrowing by the same ratio weigh the same.
                        float logWidth = Mathf.Log(screen.x / referenceResolution.x, 2f);
                        float logHeight = Mathf.Log(screen.y / referenceResolution.y, 2f);
                        factor = Mathf.Pow(2f, Mathf.Lerp(logWidth, logHeight, matchWidthOrHeight));
                        break;
                    case ScreenMatchMode.Expand:
                        factor = Mathf.Min(screen.x / referenceResolution.x, screen.y / referenceResolution.y);
                        break;
                    case ScreenMatchMode.Shrink:
                        factor = Mathf.Max(screen.x / referenceResolution.x, screen.y / referenceResolution.y);
                        break;
                }
            }
            else if (uiScaleMode == ScaleMode.ConstantPhysicalSize)
            {
                float dpi = Screen.dpi > 0f ? Screen.dpi : fallbackScreenDPI;
                float unitsPerInch = physicalUnit == Unit.Centimeters ? 2.54f : physicalUnit == Unit.Millimeters ? 25.4f
                    : physicalUnit == Unit.Inches ? 1f : physicalUnit == Unit.Points ? 72f : 6f;
                factor = dpi / unitsPerInch;
                canvas.referencePixelsPerUnit = referencePixelsPerUnit * unitsPerInch / defaultSpriteDPI;
                canvas.scaleFactor = factor;
                return;
            }
            canvas.scaleFactor = factor;
            canvas.referencePixelsPerUnit = referencePixelsPerUnit;
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }

        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; } = BlockingObjects.None;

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

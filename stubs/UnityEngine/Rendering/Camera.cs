// Stand-in for the Unity engine (cameras): Camera keeps its settings and projects points and rays with real perspective/orthographic math from its transform and Screen size; nothing is drawn.

namespace UnityEngine
{
    /// <summary>
    /// Screen and world points both pass through viewport space. A world point is turned into the
    /// camera's local axes, divided by depth and the half extents, and then scaled by pixelRect.
    /// The reverse calls run those steps backwards. Frustum planes are built from the view corners
    /// at the near and far depths.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, Depth = 3 }

    public enum TransparencySortMode { Default = 0, Orthographic = 2 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1;
        public int eventMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture;
        public TransparencySortMode transparencySortMode;
        public bool allowHDR;
        public bool allowMSAA;
        public bool useOcclusionCulling = true;
        private float fixedAspect = -1f;

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera cam in FindObjectsOfType<Camera>())
                {
                    if (cam == null || !cam.isActiveAndEnabled)
                        continue;
                    if (cam.tag == "MainCamera")
                        return cam;
                    if (first == null)
                        first = cam;
                }
                // When no active, enabled camera is tagged MainCamera, this returns the first
                // active, enabled camera found, whereas Unity returns null in that case.
                return first;
            }
        }

        public float aspect
        {
            get { return fixedAspect > 0f ? fixedAspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { fixedAspect = value; }
        }

        private Vector2 TargetSize()
        {
            if (targetTexture != null)
                return new Vector2(targetTexture.width, targetTexture.height);
            return new Vector2(Screen.width, Screen.height);
        }

        public Rect pixelRect
        {
            get
            {
                Vector2 s = TargetSize();
                return new Rect(rect.x * s.x, rect.y * s.y, rect.width * s.x, rect.height * s.y);
            }
        }

        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        public void CopyFrom(Camera other)
        {
            if (other == null)
                return;
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            depth = other.depth;
            cullingMask = other.cullingMask;
            eventMask = other.eventMask;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            rect = other.rect;
            targetTexture = other.targetTexture;
            transparencySortMode = other.transparencySortMode;
            allowHDR = other.allowHDR;
            allowMSAA = other.allowMSAA;
            useOcclusionCulling = other.useOcclusionCulling;
            fixedAspect = other.fixedAspect;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        // Half extents of the view at one unit of depth (perspective) or of the whole view (orthographic).
        private Vector2 HalfExtents()
        {
            if (orthographic)
                return new Vector2(orthographicSize * aspect, orthographicSize);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtents();
            float div = orthographic ? 1f : local.z;
            return new Vector3(local.x / (div * half.x) * 0.5f + 0.5f, local.y / (div * half.y) * 0.5f + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents();
            float mul = orthographic ? 1f : position.z;
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * half.x * mul, (position.y - 0.5f) * 2f * half.y * mul, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 onNear = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.rotation * Vector3.forward : onNear - transform.position;
            return new Ray(onNear, dir);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        // World corners of the view at the given depth: bottom-left, top-left, top-right, bottom-right.
        internal Vector3[] CornersAt(float z)
        {
            return new[]
            {
                ViewportToWorldPoint(new Vector3(0f, 0f, z)), ViewportToWorldPoint(new Vector3(0f, 1f, z)),
                ViewportToWorldPoint(new Vector3(1f, 1f, z)), ViewportToWorldPoint(new Vector3(1f, 0f, z))
            };
        }
    }

    public static class GeometryUtility
    {
        // Order as the engine gives them: left, right, bottom, top, near, far; normals point inward.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Vector3[] n = camera.CornersAt(camera.nearClipPlane);
            Vector3[] f = camera.CornersAt(camera.farClipPlane);
            Vector3 fwd = camera.transform.rotation * Vector3.forward;
            Vector3 inside = (n[0] + n[2] + f[0] + f[2]) * 0.25f;
            return new[]
            {
                Through(n[0], n[1], f[1], inside), Through(n[3], n[2], f[2], inside),
                Through(n[0], n[3], f[3], inside), Through(n[1], n[2], f[2], inside),
                new Plane(fwd, n[0]), new Plane(-fwd, f[0])
            };
        }

        private static Plane Through(Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
        {
            Vector3 normal = Vector3.Cross(b - a, c - a).normalized;
            if (Vector3.Dot(normal, inside - a) < 0f)
                normal = -normal;
            return new Plane(normal, a);
        }
    }
}

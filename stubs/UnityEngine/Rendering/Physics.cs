// Stand-in for the Unity engine (physics): colliders have real shapes for ray and box queries against the enabled colliders of active objects; Rigidbody keeps what it is given (no simulation).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
        private bool isEnabled = true;

        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
        public bool isTrigger { get; }
        public Bounds bounds => BoundsMath.ToWorld(transform, LocalBox());

        internal bool Live => isEnabled && gameObject.activeInHierarchy;

        // The shape's box in the transform's space; shapes without their own ray test use it.
        internal virtual Bounds LocalBox() { return new Bounds(Vector3.zero, Vector3.zero); }

        internal virtual bool RayTest(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            return Physics.RayBox(transform, LocalBox(), ray, maxDistance, out distance, out normal);
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            float d;
            Vector3 n;
            if (!RayTest(ray, maxDistance, out d, out n))
                return false;
            hitInfo = new RaycastHit { collider = this, distance = d, point = ray.GetPoint(d), normal = n };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds LocalBox() { return new Bounds(center, size); }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static bool queriesHitTriggers { get; } = true;

        private static List<Collider> Candidates(int layerMask)
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c != null && c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger))
                    list.Add(c);
            return list;
        }

        private static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
        {
            ray = new Ray(ray.origin, ray.direction.normalized);
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask))
            {
                RaycastHit hit;
                if (c.Raycast(ray, out hit, maxDistance))
                    hits.Add(hit);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = Cast(ray, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray, maxDistance, layerMask).Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray, maxDistance, layerMask).ToArray();
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = Cast(ray, maxDistance, layerMask);
            int n = System.Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++)
                results[i] = hits[i];
            return n;
        }

        // Box queries test against each collider's world-axis bounds.
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default(Quaternion), int layerMask = AllLayers)
        {
            Bounds query = BoundsMath.ToWorldBox(center, halfExtents, orientation);
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Candidates(layerMask))
                if (c.bounds.Intersects(query))
                    found.Add(c);
            return found.ToArray();
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default(Quaternion), int mask = AllLayers)
        {
            Collider[] found = OverlapBox(center, halfExtents, orientation, mask);
            int n = System.Math.Min(found.Length, results.Length);
            System.Array.Copy(found, results, n);
            return n;
        }

        // Slab test in the transform's space; the ray's parameter is the same there, so it stays a world distance.
        internal static bool RayBox(Transform t, Bounds local, Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 o = t.InverseTransformPoint(ray.origin);
            Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 min = local.min;
            Vector3 max = local.max;
            float tNear = float.NegativeInfinity;
            float tFar = float.PositiveInfinity;
            int axis = -1;
            float side = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i])
                        return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i];
                float t2 = (max[i] - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    s = 1f;
                }
                if (t1 > tNear)
                {
                    tNear = t1;
                    axis = i;
                    side = s;
                }
                tFar = Mathf.Min(tFar, t2);
                if (tNear > tFar || tFar < 0f)
                    return false;
            }
            if (float.IsNaN(tNear) || float.IsNaN(tFar))
                return false;
            // A ray that starts inside the box does not hit it, as in the engine.
            if (tNear < 0f || tNear > maxDistance)
                return false;
            distance = tNear;
            Vector3 localNormal = Vector3.zero;
            if (axis >= 0)
                localNormal[axis] = side;
            normal = (t.rotation * localNormal).normalized;
            return true;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Util
{
    /// <summary>
    /// A Catmull-Rom spline through the points of positionList (in this object's local space),
    /// sampled numSubdivisions times per segment, so sample i * numSubdivisions is control point i.
    /// GenerateMesh draws the samples as a flat ribbon lineThickness wide, facing upVector, with an
    /// optional contact shadow: a copy offset by contactShadowOffset drawn with shadowMaterial
    /// just beneath it. The path queries work on the same samples.
    /// </summary>
    public class CatmullRomTrackLogic : MonoBehaviour
    {
        public Vector3[] positionList = new Vector3[0];
        public int numSubdivisions = 8;
        public float lineThickness = 1f;
        public Vector3 upVector = Vector3.back;
        /// <summary>
        /// False gives every segment its own quad with a full 0..1 texture run; true shares
        /// vertices between segments and runs the texture along the whole line.
        /// </summary>
        public bool weldVertices = true;
        /// <summary>
        /// Samples left out of the ribbon at the start and at the end.
        /// </summary>
        public int interpolatedStartOffset;
        public int interpolatedEndOffset;
        public Vector3 contactShadowOffset;
        public Material shadowMaterial;

        MeshFilter meshFilter;
        Mesh mesh;
        MeshFilter shadowFilter;
        MeshRenderer shadowRenderer;
        Mesh shadowMesh;

        void Awake()
        {
            // A copy of a track starts with meshes of its own rather than its original's.
            mesh = null;
            shadowMesh = null;
            EnsureMesh();
        }

        /// <summary>
        /// Rebuilds the ribbon from positionList and returns all samples of the spline. Fewer than
        /// two samples left after the offsets give an empty mesh.
        /// </summary>
        public Vector3[] GenerateMesh()
        {
            EnsureMesh();
            Vector3[] points = GetInterpolatedPoints();
            int first = Mathf.Max(0, interpolatedStartOffset);
            int last = points.Length - 1 - Mathf.Max(0, interpolatedEndOffset);

            if (last - first < 1)
            {
                ClearMesh();
                return points;
            }

            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int> triangles = new List<int>();
            float halfWidth = lineThickness * 0.5f;
            float length = 0f;

            for (int i = first; i <= last; i++)
            {
                Vector3 side = SideAt(points, i, first, last) * halfWidth;
                if (i > first)
                {
                    length += (points[i] - points[i - 1]).magnitude;
                }

                if (weldVertices)
                {
                    vertices.Add(points[i] - side);
                    vertices.Add(points[i] + side);
                    float v = lineThickness > 0f ? length / lineThickness : 0f;
                    uvs.Add(new Vector2(0f, v));
                    uvs.Add(new Vector2(1f, v));
                    if (i > first)
                    {
                        AddQuad(triangles, vertices.Count - 4);
                    }
                }
                else if (i > first)
                {
                    Vector3 previousSide = SideAt(points, i - 1, first, last) * halfWidth;
                    vertices.Add(points[i - 1] - previousSide);
                    vertices.Add(points[i - 1] + previousSide);
                    vertices.Add(points[i] - side);
                    vertices.Add(points[i] + side);
                    uvs.Add(new Vector2(0f, 0f));
                    uvs.Add(new Vector2(1f, 0f));
                    uvs.Add(new Vector2(0f, 1f));
                    uvs.Add(new Vector2(1f, 1f));
                    AddQuad(triangles, vertices.Count - 4);
                }
            }

            Fill(mesh, vertices, uvs, triangles, Vector3.zero);

            if (shadowMaterial != null)
            {
                EnsureShadow();
                MeshRenderer lineRenderer = GetComponent<MeshRenderer>();
                shadowRenderer.material = shadowMaterial;
                if (lineRenderer != null)
                {
                    shadowRenderer.sortingLayerID = lineRenderer.sortingLayerID;
                    shadowRenderer.sortingOrder = lineRenderer.sortingOrder - 1;
                }
                Fill(shadowMesh, vertices, uvs, triangles, contactShadowOffset);
            }
            return points;
        }

        /// <summary>
        /// Empties the ribbon and its shadow; positionList is kept.
        /// </summary>
        public void ClearMesh()
        {
            EnsureMesh();
            mesh.Clear();
            if (shadowMesh != null)
            {
                shadowMesh.Clear();
            }
        }

        /// <summary>
        /// The point of the spline at x. When the spline spans x, isOnLine is true and the point
        /// is interpolated between the two samples around it (the first such pair from the start);
        /// otherwise isOnLine is false and the end nearer in x is returned.
        /// </summary>
        public Vector3 GetPointOnPathForXCoord(float x, out bool isOnLine)
        {
            Vector3[] points = GetInterpolatedPoints();
            isOnLine = false;
            if (points.Length == 0)
            {
                return new Vector3(x, 0f, 0f);
            }

            for (int i = 1; i < points.Length; i++)
            {
                Vector3 a = points[i - 1];
                Vector3 b = points[i];
                if ((x >= a.x && x <= b.x) || (x <= a.x && x >= b.x))
                {
                    isOnLine = true;
                    float t = b.x != a.x ? (x - a.x) / (b.x - a.x) : 0f;
                    return Vector3.Lerp(a, b, t);
                }
            }

            Vector3 start = points[0];
            Vector3 end = points[points.Length - 1];
            return Mathf.Abs(x - start.x) <= Mathf.Abs(x - end.x) ? start : end;
        }

        /// <summary>
        /// The point at a fraction of the spline's length: 0 is the first control point, 1 the
        /// last; fractions outside 0..1 give the ends.
        /// </summary>
        public Vector3 GetPointAtNormalizedLength(float normalizedLength)
        {
            Vector3[] points = GetInterpolatedPoints();
            if (points.Length == 0)
            {
                return Vector3.zero;
            }

            float total = 0f;
            for (int i = 1; i < points.Length; i++)
            {
                total += (points[i] - points[i - 1]).magnitude;
            }

            float remaining = Mathf.Clamp01(normalizedLength) * total;
            for (int i = 1; i < points.Length; i++)
            {
                float step = (points[i] - points[i - 1]).magnitude;
                if (remaining <= step && step > 0f)
                {
                    return Vector3.Lerp(points[i - 1], points[i], remaining / step);
                }
                remaining -= step;
            }
            return points[points.Length - 1];
        }

        /// <summary>
        /// The sample of the spline nearest to point. segmentIdx is the index in positionList of
        /// the control point that ends the segment holding it (1 for the first segment), and
        /// pointInSegmentIdx its sample within that segment (0 at the segment's start control
        /// point).
        /// </summary>
        public Vector3 GetClosestPointOnPathToPoint(Vector3 point, out int segmentIdx, out int pointInSegmentIdx)
        {
            Vector3[] points = GetInterpolatedPoints();
            segmentIdx = 0;
            pointInSegmentIdx = 0;
            if (points.Length == 0)
            {
                return point;
            }

            int closest = 0;
            float closestDistance = float.MaxValue;
            for (int i = 0; i < points.Length; i++)
            {
                float distance = (points[i] - point).sqrMagnitude;
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = i;
                }
            }

            if (points.Length > 1)
            {
                int subdivisions = Mathf.Max(1, numSubdivisions);
                int segment = Mathf.Min(closest / subdivisions, positionList.Length - 2);
                segmentIdx = segment + 1;
                pointInSegmentIdx = closest - segment * subdivisions;
            }
            return points[closest];
        }

        /// <summary>
        /// The samples: numSubdivisions per segment starting at its first control point, then the
        /// last control point. The ends are extended by mirroring their neighbours.
        /// </summary>
        Vector3[] GetInterpolatedPoints()
        {
            if (positionList == null || positionList.Length == 0)
            {
                return new Vector3[0];
            }
            if (positionList.Length == 1)
            {
                return new Vector3[] { positionList[0] };
            }

            int subdivisions = Mathf.Max(1, numSubdivisions);
            int segments = positionList.Length - 1;
            Vector3[] points = new Vector3[segments * subdivisions + 1];
            for (int s = 0; s < segments; s++)
            {
                Vector3 p1 = positionList[s];
                Vector3 p2 = positionList[s + 1];
                Vector3 p0 = s > 0 ? positionList[s - 1] : 2f * p1 - p2;
                Vector3 p3 = s + 2 < positionList.Length ? positionList[s + 2] : 2f * p2 - p1;
                for (int j = 0; j < subdivisions; j++)
                {
                    points[s * subdivisions + j] = CatmullRom(p0, p1, p2, p3, j / (float)subdivisions);
                }
            }
            points[points.Length - 1] = positionList[positionList.Length - 1];
            return points;
        }

        /// <summary>
        /// The uniform Catmull-Rom curve between p1 (t = 0) and p2 (t = 1).
        /// </summary>
        static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return 0.5f * (2f * p1
                + (p2 - p0) * t
                + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2
                + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }

        /// <summary>
        /// Unit vector across the ribbon at sample i: perpendicular to the direction of travel and
        /// to upVector.
        /// </summary>
        Vector3 SideAt(Vector3[] points, int i, int first, int last)
        {
            Vector3 direction = points[Mathf.Min(i + 1, last)] - points[Mathf.Max(i - 1, first)];
            return Vector3.Cross(upVector, direction).normalized;
        }

        static void AddQuad(List<int> triangles, int start)
        {
            triangles.Add(start);
            triangles.Add(start + 2);
            triangles.Add(start + 1);
            triangles.Add(start + 1);
            triangles.Add(start + 2);
            triangles.Add(start + 3);
        }

        static void Fill(Mesh target, List<Vector3> vertices, List<Vector2> uvs, List<int> triangles, Vector3 offset)
        {
            Vector3[] moved = vertices.ToArray();
            for (int i = 0; i < moved.Length; i++)
            {
                moved[i] += offset;
            }
            target.Clear();
            target.vertices = moved;
            target.uv = uvs.ToArray();
            target.triangles = triangles.ToArray();
            target.RecalculateBounds();
        }

        void EnsureMesh()
        {
            if (mesh != null)
            {
                return;
            }
            meshFilter = GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                meshFilter = gameObject.AddComponent<MeshFilter>();
            }
            if (GetComponent<MeshRenderer>() == null)
            {
                gameObject.AddComponent<MeshRenderer>();
            }
            mesh = new Mesh();
            meshFilter.mesh = mesh;
        }

        void EnsureShadow()
        {
            if (shadowFilter == null)
            {
                GameObject shadow = new GameObject("ContactShadow");
                shadow.layer = gameObject.layer;
                shadow.transform.SetParent(transform, false);
                shadowFilter = shadow.AddComponent<MeshFilter>();
                shadowRenderer = shadow.AddComponent<MeshRenderer>();
            }
            if (shadowMesh == null)
            {
                shadowMesh = new Mesh();
                shadowFilter.mesh = shadowMesh;
            }
        }
    }
}

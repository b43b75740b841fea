// Stand-in for the Unity engine (meshes): Mesh keeps its vertex data, combines meshes and computes bounds and normals from its vertices; MeshFilter hands out a per-filter copy on `mesh`, as the engine does.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Meshes copy the arrays they are given and later replace rather than edit them, which lets
    /// Duplicate share its arrays with the source. CombineMeshes shifts each mesh's triangle
    /// indices by the number of vertices added before it.
    /// </summary>
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        /// <summary>
        /// This has no setter here and stays 0, unlike Unity, so CombineMeshes always takes submesh
        /// 0 of every mesh.
        /// </summary>
        public int subMeshIndex { get; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0];
        private Vector3[] norms = new Vector3[0];
        private Vector4[] tangs = new Vector4[0];
        private Color[] cols = new Color[0];
        private Vector2[][] uvSets = new Vector2[8][];
        private int[][] subMeshes = { new int[0] };
        private Bounds box;

        public Mesh() { }

        private static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        public Vector3[] vertices { set { verts = Copy(value); } }
        public Color[] colors { set { cols = Copy(value); } }
        public Vector2[] uv { set { PutUV(0, Copy(value)); } }
        public Vector2[] uv2 { set { PutUV(1, Copy(value)); } }

        internal MeshFilter owner;

        // Arrays are replaced, never written in place, so a field-by-field copy of a mesh shares nothing that changes.
        private void PutUV(int channel, Vector2[] data)
        {
            Vector2[][] next = (Vector2[][])uvSets.Clone();
            next[channel] = data;
            uvSets = next;
        }

        public int subMeshCount
        {
            set
            {
                int[][] next = new int[System.Math.Max(1, value)][];
                for (int i = 0; i < next.Length; i++)
                    next[i] = i < subMeshes.Length ? subMeshes[i] : new int[0];
                subMeshes = next;
            }
        }

        public int[] triangles
        {
            set
            {
                subMeshes = new[] { Copy(value) };
                RecalculateBounds();
            }
        }

        public void SetTriangles(int[] triangles, int submesh) { SetTriangles(triangles, submesh, true); }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            // An index past the last submesh grows the count here and keeps the existing
            // submeshes, whereas Unity rejects an out-of-bounds submesh.
            if (submesh >= subMeshes.Length)
                subMeshCount = submesh + 1;
            int[][] next = (int[][])subMeshes.Clone();
            next[submesh] = Copy(triangles);
            subMeshes = next;
            if (calculateBounds)
                RecalculateBounds();
        }
        public void SetUVs(int channel, List<Vector2> uvs) { PutUV(channel, uvs.ToArray()); }

        public void Clear() { Clear(true); }

        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0];
            norms = new Vector3[0];
            tangs = new Vector4[0];
            cols = new Color[0];
            uvSets = new Vector2[8][];
            subMeshes = new[] { new int[0] };
            box = default(Bounds);
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0)
            {
                box = default(Bounds);
                return;
            }
            Vector3 min = verts[0];
            Vector3 max = verts[0];
            foreach (Vector3 v in verts)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            box = new Bounds((min + max) * 0.5f, max - min);
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            List<Vector3> v = new List<Vector3>();
            List<Vector3> n = new List<Vector3>();
            List<Color> c = new List<Color>();
            List<Vector2>[] uvs = new List<Vector2>[8];
            for (int ch = 0; ch < uvs.Length; ch++)
                uvs[ch] = new List<Vector2>();
            List<int[]> subs = new List<int[]>();
            List<int> merged = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null)
                    continue;
                int start = v.Count;
                foreach (Vector3 p in m.verts)
                    v.Add(useMatrices ? ci.transform.MultiplyPoint3x4(p) : p);
                foreach (Vector3 d in m.norms)
                    n.Add(useMatrices ? ci.transform.MultiplyVector(d).normalized : d);
                c.AddRange(m.cols);
                for (int ch = 0; ch < uvs.Length; ch++)
                    if (m.uvSets[ch] != null)
                        uvs[ch].AddRange(m.uvSets[ch]);
                int[] src = ci.subMeshIndex < m.subMeshes.Length ? m.subMeshes[ci.subMeshIndex] : new int[0];
                int[] shifted = new int[src.Length];
                for (int i = 0; i < src.Length; i++)
                    shifted[i] = src[i] + start;
                if (mergeSubMeshes)
                    merged.AddRange(shifted);
                else
                    subs.Add(shifted);
            }
            verts = v.ToArray();
            norms = n.Count == verts.Length ? n.ToArray() : new Vector3[0];
            cols = c.Count == verts.Length ? c.ToArray() : new Color[0];
            uvSets = new Vector2[8][];
            for (int ch = 0; ch < uvs.Length; ch++)
                if (uvs[ch].Count == verts.Length && verts.Length > 0)
                    uvSets[ch] = uvs[ch].ToArray();
            subMeshes = mergeSubMeshes ? new[] { merged.ToArray() } : (subs.Count > 0 ? subs.ToArray() : new[] { new int[0] });
            RecalculateBounds();
        }

        internal Mesh Duplicate()
        {
            Mesh copy = new Mesh();
            copy.verts = verts;
            copy.norms = norms;
            copy.tangs = tangs;
            copy.cols = cols;
            copy.uvSets = uvSets;
            copy.subMeshes = subMeshes;
            copy.box = box;
            copy.name = name + " Instance";
            return copy;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // The first read gives this filter its own copy of the shared mesh; a mesh set here becomes this filter's own.
        public Mesh mesh
        {
            get
            {
                Mesh m = sharedMesh;
                if (m == null)
                    return null;
                if (m.owner != this)
                {
                    m = m.Duplicate();
                    m.owner = this;
                    sharedMesh = m;
                }
                return m;
            }
            set
            {
                if (value != null)
                    value.owner = this;
                sharedMesh = value;
            }
        }
    }
}

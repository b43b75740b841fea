// Stand-in for Vectrosity 4 (Vectrosity): line objects that keep their points, material, width and type; nothing is drawn.
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete, Points }

    public class VectorLine
    {
        public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType)
        {
            this.name = name; points3 = points; this.material = material; lineWidth = width; this.lineType = lineType;
        }

        public string name;
        public Vector3[] points3;
        public Material material;
        public float lineWidth;
        public LineType lineType;
        public Transform drawTransform { get; set; }
        public bool isAutoDrawing { get; private set; }

        /// <summary>Asks for the line to be redrawn every frame in 3D; here it only records that.</summary>
        public void Draw3DAuto() { isAutoDrawing = true; }
    }
}

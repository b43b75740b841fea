// Stand-in for Vectrosity 4 (Vectrosity): line objects; nothing is drawn.
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous = 0, Discrete = 1 }

    public class VectorLine
    {
        public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType) { }
        public Transform drawTransform;

        /// <summary>Asks for the line to be redrawn every frame in 3D; nothing is drawn here.</summary>
        public void Draw3DAuto() { }
    }
}

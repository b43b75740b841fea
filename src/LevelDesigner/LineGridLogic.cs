/*
 * Builds a square grid of line segments in the XY plane through Vectrosity, drawn relative to this
 * object's transform, with one vertical and one horizontal line per integer from min to max scaled
 * by spacing.
 */
using UnityEngine;

namespace LevelDesigner {

	public class LineGridLogic : MonoBehaviour {

		private Vectrosity.VectorLine vectorLine;
		public Material lineMaterial;

		public void Initialize(int min, int max, float spacing) {
			var min3f = min * spacing;
			var max3f = max * spacing;
			var cnt = max - min;
			// Two points per line in each direction; e.g. min -2, max 2 gives 5 lines each way and
			// 20 points, which LineType.Discrete pairs into separate segments.
			var vecs = new Vector3[(cnt + 1) * 4];
			int i = 0;
			for (var x = min; x <= max; x += 1) {
				var x3f = x * spacing;
				vecs[i++] = new Vector3(x3f, min3f);
				vecs[i++] = new Vector3(x3f, max3f);
			}
			for (var y = min; y <= max; y += 1) {
				var y3f = y * spacing;
				vecs[i++] = new Vector3(min3f, y3f);
				vecs[i++] = new Vector3(max3f, y3f);
			}

			vectorLine = new Vectrosity.VectorLine("GridLines", vecs, lineMaterial, 1.0f, Vectrosity.LineType.Discrete);
			vectorLine.drawTransform = this.transform;
			vectorLine.Draw3DAuto();
		}
	}
}

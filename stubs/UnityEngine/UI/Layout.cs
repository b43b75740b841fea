// Stand-in for UnityEngine.UI (layout): LayoutElement, and the vertical and grid layout groups: a group tells the least height its children need, and the grid lays its cells out in rows.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth = -1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        RectTransform m_Rect;
        readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

        protected RectTransform rectTransform { get { if (m_Rect == null) m_Rect = GetComponent<RectTransform>(); return m_Rect; } }

        // The children that the group arranges: its active RectTransform children in order, gathered afresh on each read.
        protected List<RectTransform> rectChildren
        {
            get
            {
                m_RectChildren.Clear();
                foreach (Transform child in rectTransform)
                    if (child is RectTransform rect && child.gameObject.activeInHierarchy) m_RectChildren.Add(rect);
                return m_RectChildren;
            }
        }

        // Worked out when read; the engine's layout pass would keep it current each frame.
        public abstract float minHeight { get; }

        // A child's own least height: the most that any of its enabled layout groups needs, 0 when it has none.
        protected static float MinHeightOf(RectTransform child)
        {
            float height = 0f;
            foreach (LayoutGroup group in child.GetComponents<LayoutGroup>())
                if (group.isActiveAndEnabled) height = Mathf.Max(height, group.minHeight);
            return height;
        }

        // Axis 0 places the child from the group's left edge, axis 1 from its top edge.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
        }
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
        // The children stack with no gap between them.
        public override float minHeight
        {
            get
            {
                float total = 0f;
                foreach (RectTransform child in rectChildren) total += MinHeightOf(child);
                return total;
            }
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        // Cells fill rows from the top left corner, as many to a row as the group's width holds (at least one).
        int CellsPerRow()
        {
            if (cellSize.x <= 0f) return int.MaxValue;
            return Mathf.Max(1, Mathf.FloorToInt((rectTransform.rect.size.x + 0.001f) / cellSize.x));
        }

        public override float minHeight
        {
            get { return cellSize.y * Mathf.CeilToInt(rectChildren.Count / (float)CellsPerRow()); }
        }

        // The horizontal pass gives every cell its size and anchors it at the top left corner.
        public virtual void SetLayoutHorizontal()
        {
            foreach (RectTransform rect in rectChildren)
            {
                rect.anchorMin = Vector2.up;
                rect.anchorMax = Vector2.up;
                rect.sizeDelta = cellSize;
            }
        }

        // The vertical pass puts cell i in column i % perRow of row i / perRow.
        public virtual void SetLayoutVertical()
        {
            List<RectTransform> cells = rectChildren;
            int perRow = CellsPerRow();
            for (int i = 0; i < cells.Count; i++)
            {
                SetChildAlongAxis(cells[i], 0, cellSize.x * (i % perRow), cellSize.x);
                SetChildAlongAxis(cells[i], 1, cellSize.y * (i / perRow), cellSize.y);
            }
        }
    }
}

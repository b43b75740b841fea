/*
 * Lays grid children out in snake order: the base grid places the cells, then every second row has
 * its x positions mirrored so the sequence runs left to right, then right to left. The mirroring
 * runs in the vertical pass, after the base grid has assigned the positions it reads. onRerender
 * is raised once for each such pass that has children.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SnakeLayoutGroup : GridLayoutGroup
{
    public UnityEngine.Events.UnityAction onRerender = null;
    // GridLayoutGroup subclass that does the "snake" style arrangement.
    public override void SetLayoutHorizontal()
    {
        base.SetLayoutHorizontal();
    }

    public override void SetLayoutVertical()
    {
        base.SetLayoutVertical();
        SetLayoutAlongAxis(1);
    }

    private void SetLayoutAlongAxis(int axis)
    {
        // rectSize.x or rectSize.y.  
        float rectSize = rectTransform.rect.size[0];

        if (rectChildren.Count == 0) return;

        float positionY = rectChildren[0].localPosition.y;
        bool reverse = false;
        float centeringOffset = rectChildren[0].localPosition.x;  // Residual offset due to pivot not being in middle of object.
        int largestColumn = 1;
        int currentColumn = 0;

        // Grab item x positions.
        List<float> xPositions = new List<float>();
        foreach (RectTransform child in rectChildren)
        {
            xPositions.Add(child.localPosition.x);
        }

        for (int i = 0; i < rectChildren.Count; i++)
        {
            RectTransform child = rectChildren[i];
            var position = child.localPosition;
            var scale = child.localScale;

            // A new row is detected by an exact y difference from the previous child. Each new row
            // flips direction, so the second, fourth and later even rows are mirrored.
            if (!positionY.Equals(position.y))
            {
                // New row detected.
                currentColumn = 0;
                reverse = !reverse;
            }

            if (reverse)
            {
                // item [k] is mapped to item [L - k - 1].
                position.x = xPositions[largestColumn - currentColumn - 1] - centeringOffset;
            }
            else
            {
                position.x -= centeringOffset;
            }
            SetChildAlongAxis(child, 0, position.x, cellSize.x);
            positionY = position.y;
            currentColumn++;
            largestColumn = Mathf.Max(currentColumn, largestColumn);
        }

        if (onRerender != null)
        {
            onRerender.Invoke();
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shape fitter utilities.  
/// </summary>
namespace Util
{
    /// <summary>
    /// Holds some shape data.
    /// </summary>
    public class ShapeInfo
    {
        /// <summary> Shape ID unique to this type of shape. </summary>
        public int shapeID = 0;
        /// <summary> Arbitrary tagging information. </summary>
        public int tag = 0;
        /// <summary> Shape width in grid spaces. </summary>
        public int width = 0;
        /// <summary> Shape height in grid spaces. </summary>
        public int height = 0;
        /// <summary> Tint color. </summary>
        public Color color = new Color(0, 0, 0, 0);

        /// <summary>
        /// Get the shape area.
        /// </summary>
        public int Area
        {
            // Counts every cell of the bounding rectangle, for example 2x3 gives 6.
            get { return width * height; }
        }
    }

    /// <summary>
    /// Holds info about a particular grid cell(s?) in relation to the fitter.
    /// </summary>
    public class FitInfo
    {
        /// <summary>
        /// Blocker cells are never reset by ClearGridFitInfo and always refuse placement.
        /// </summary>
        public bool blocker = false;
        /// <summary>
        /// Starts at 0 after Initialize; ClearGridFitInfo sets it to -1, which is the value the fit
        /// test treats as empty.
        /// </summary>
        public int shapeID = 0;
        public bool shapeAnchor = false; // Anchor is top left corner of mos shapes.
    }

    /// <summary>
    /// A class used to fit shapes into a grid.  It's scoped to a single level.
    /// </summary>
    public class ShapeFitter
    {
        public List<ShapeInfo> supportedShapes;
        private List<FitInfo> fitGrid;
        private int width;
        private int height;

        // Shape generation constraints.  -1 means the constraint is not used.
        private int minShapeW = -1;
        private int maxShapeW = -1;
        private int minShapeH = -1;
        private int maxShapeH = -1;

        /// <summary>
        /// Initialize the fitter with a width and height (in grid locations, not pixel dimensions).
        /// </summary>
        /// <param name="w"></param>
        /// <param name="h"></param>
        public void Initialize(int w, int h)
        {
            width = w;
            height = h;
            fitGrid = new List<FitInfo>();
            for (int row = 0; row < h; row++)
            {
                for (int col = 0; col < w; col++)
                {
                    fitGrid.Add(new FitInfo());
                }
            }
        }

        /// <summary>
        /// Returns the width of the fitter.
        /// </summary>
        public int Width
        {
            get { return width; }
        }

        /// <summary>
        /// Returns the height of the fitter.
        /// </summary>
        public int Height
        {
            get { return height; }
        }

        /// <summary>
        /// Get the FitInfo associated with a grid coordinates.
        /// </summary>
        /// <param name="x">Horizontal coordinate.</param>
        /// <param name="y">Vertical coordinate.</param>
        /// <returns>An FitInfo referring to the specified location.</returns>
        public FitInfo GetCellInfo(int x, int y)
        {
            // No bounds check: an x outside 0..width-1 lands on a cell of another row instead of
            // failing.
            int idx = y * width + x;
            return fitGrid[idx];
        }

        /// <summary>
        /// Resets the fit information but doesn't change the dimensions of the fit grid.
        /// </summary>
        private void ClearGridFitInfo()
        {
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    GetCellInfo(col, row).shapeID = -1;
                    GetCellInfo(col, row).shapeAnchor = false;
                }
            }
        }

        /// <summary>
        /// Set some constraints for how the PackRandomSupportedShapes() method will lay out the shapes.
        /// </summary>
        /// <param name="minShapeW">Minimum shape width (-1 for no rule).</param>
        /// <param name="maxShapeW">Maximum shape width (-1 for no rule).</param>
        /// <param name="minShapeH">Minimum shape height (-1 for no rule).</param>
        /// <param name="maxShapeH">Maximum shape height (-1 for no rule).</param>
        public void SetShapePackingConstraints(int minShapeW, int maxShapeW, int minShapeH, int maxShapeH)
        {
            this.minShapeW = minShapeW;
            this.maxShapeW = maxShapeW;
            this.minShapeH = minShapeH;
            this.maxShapeH = maxShapeH;
        }

        /// <summary>
        /// Return a list of the supported shapes that follow the most recently-set packing constraints.
        /// </summary>
        /// <returns></returns>
        private List<ShapeInfo> GetShapesFilteredByConstraints()
        {
            // Keep the shapes that satisfy the constraints, in the order of the supported shapes list.
            List<ShapeInfo> shapes = new List<ShapeInfo>();
            foreach (ShapeInfo curShape in supportedShapes)
            {
                // A min or max of 0 or below disables that bound, so -1 and 0 both mean no rule.
                bool wValid = ((curShape.width >= minShapeW) || (minShapeW <= 0)) && ((curShape.width <= maxShapeW) || (!(maxShapeW > 0)));
                bool hValid = ((curShape.height >= minShapeH) || (minShapeH <= 0)) && ((curShape.height <= maxShapeH) || (!(maxShapeH > 0)));
                if (wValid && hValid)
                {
                    shapes.Add(curShape);
                }
            }

            // If there's no shapes in the list, just add the first one.
            if (shapes.Count == 0)
            {
                // Throws if supportedShapes is empty. Otherwise the first shape is used even when
                // it breaks the constraints.
                shapes.Add(supportedShapes[0]);
            }

            return shapes;
        }

        /// <summary>
        /// Place given shapes into the grid.
        /// </summary>
        public void FitSupportedShapes()
        {
            // Clearing sets every shapeID to -1 so earlier placements do not block this pass.
            ClearGridFitInfo();

            List<ShapeInfo> shapes = GetShapesFilteredByConstraints();

            // Start backwards through the list and attempt to fit each shape. (Fit big shapes first.)
            for (int i = shapes.Count - 1; i >= 0; i--)
            {
                FitShape(shapes[i]);
            }
        }

        /// <summary>
        /// Fill the grid using random shape dosages.
        /// </summary>
        public void FitRandomSupportedShapes(int totalAreaToFill)
        {
            // Like FitSupportedShapes, this starts from an empty grid rather than adding to the
            // current layout.
            ClearGridFitInfo();

            List<ShapeInfo> fittableShapes = new List<ShapeInfo>();
            Dictionary<ShapeInfo, List<Vector2>> grabBag = new Dictionary<ShapeInfo, List<Vector2>>();

            List<ShapeInfo> shapes = GetShapesFilteredByConstraints();

            // Keeps going until the area is used up or no shape fits. A shape may overshoot by nothing, since only
            // shapes with Area no larger than the rest are chosen.
            while (totalAreaToFill > 0)
            {
                // Find shapes that fit in the grid and can fit in the unfilled area.
                fittableShapes.Clear();
                grabBag.Clear();
                foreach (ShapeInfo shape in shapes)
                {
                    List<Vector2> placements;

                    if (shape.Area <= totalAreaToFill && ShapeFitsInGrid(shape, out placements))
                    {
                        grabBag.Add(shape, placements);
                        fittableShapes.Add(shape);
                    }
                }

                if (fittableShapes.Count == 0)
                {
                    break;
                }

                // Place a random shape from the grab bag of placeable shapes.
                ShapeInfo shapeToFit = fittableShapes[Random.Range(0, fittableShapes.Count)];
                List<Vector2> locations = grabBag[shapeToFit];
                Vector2 location = locations[Random.Range(0, locations.Count)];
                PlaceShapeAtCoords((int)location.x, (int)location.y, shapeToFit);
                totalAreaToFill -= shapeToFit.Area;
            }
        }

        /// <summary>
        /// Attempts to fit a shape pictogram into the grid at every location where it fits.
        /// </summary>
        /// <param name="shape"></param>
        private void FitShape(ShapeInfo shape)
        {
            // Iterate over all grid squares.  For each grid coord, check if the shape fits there.
            for (int gridY = 0; gridY < height; gridY++)
            {
                for (int gridX = 0; gridX < width; gridX++)
                {
                    // Shapes are placed greedily in row order, so each placement changes which
                    // later coordinates still fit.
                    if (ShapeFitsAtCoords(gridX, gridY, shape))
                    {
                        PlaceShapeAtCoords(gridX, gridY, shape);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if a shape can be placed at the given grid coords.
        /// </summary>
        /// <param name="gridX">Anchor X coordinate.</param>
        /// <param name="gridY">Anchor Y coordinate.</param>
        /// <param name="shape">Pictogram.</param>
        private bool ShapeFitsAtCoords(int gridX, int gridY, ShapeInfo shape)
        {
            bool blocked = false;
            for (int shapeY = 0; shapeY < shape.height; shapeY++)
            {
                for (int shapeX = 0; shapeX < shape.width; shapeX++)
                {
                    int testX = gridX + shapeX;
                    int testY = gridY + shapeY;

                    // Shape extends beyond bounds.
                    if (testX >= width || testY >= height)
                    {
                        blocked = true;
                        // Blocking cells are not read past the edge; scanning continues but the
                        // result is already false.
                        continue;
                    }

                    FitInfo cell = GetCellInfo(testX, testY);
                    if (cell.blocker || cell.shapeID != -1)
                    {
                        // Can't place it here.
                        blocked = true;
                    }
                }
            }
            return !blocked;
        }

        private bool ShapeFitsInGrid(ShapeInfo shape, out List<Vector2> locations)
        {
            locations = new List<Vector2>();
            for (int gridY = 0; gridY < height; gridY++)
            {
                for (int gridX = 0; gridX < width; gridX++)
                {
                    if (ShapeFitsAtCoords(gridX, gridY, shape))
                    {
                        locations.Add(new Vector2(gridX, gridY));
                    }
                }
            }
            return locations.Count > 0;
        }

        /// <summary>
        /// Call this after this step to block out the space used by the shape.
        /// </summary>
        /// <param name="gridX">Grid X coordinate to fit hte shape.</param>
        /// <param name="gridY">Anchor Y coordinate to fit the shape.</param>
        /// <param name="shape">Pictogram.</param>
        private void PlaceShapeAtCoords(int gridX, int gridY, ShapeInfo shape)
        {
            for (int shapeY = 0; shapeY < shape.height; shapeY++)
            {
                for (int shapeX = 0; shapeX < shape.width; shapeX++)
                {
                    FitInfo cell = GetCellInfo(gridX + shapeX, gridY + shapeY);
                    // Only the top-left cell, where both offsets are 0, is marked as the anchor.
                    if ((shapeX + shapeY) == 0)
                    {
                        cell.shapeAnchor = true;
                    }
                    cell.shapeID = shape.shapeID;
                }
            }
        }

        /// <summary>
        /// Get the shape info for a numerical shape ID.
        /// </summary>
        /// <param name="shapeID">Numerical shape id.</param>
        /// <returns>Shape information.</returns>
        public ShapeInfo GetShapeInfo(int shapeID)
        {
            foreach (ShapeInfo shape in supportedShapes)
            {
                if (shape.shapeID == shapeID)
                {
                    return shape;
                }
            }
            return null;
        }

        /// <summary>
        /// Total number of distinct placed shapes in the grid.  If two 2x1's are adjacent, this function returns 2, not 4.
        /// </summary>
        /// <returns>Total number of distinct shapes in the grid.</returns>
        public int GetNumberOfPlacedShapes()
        {
            int total = 0;
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    // Each placed shape has exactly one anchor cell, so counting anchors counts
                    // shapes rather than cells.
                    total += GetCellInfo(col, row).shapeAnchor ? 1 : 0;
                }
            }
            return total;
        }
    }
}

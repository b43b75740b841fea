/*
 * Builds a dimming overlay mesh that darkens a rectangle of tiles around a tutorial path, leaving
 * the path tiles themselves uncovered. The constructor collects the path tiles, optionally
 * extended along a connected lane, and works out the overlay rectangle from their bounds. It then
 * builds one quad per non-path tile, each with a texture cell chosen from its path neighbours, and
 * merges the quads into a single inactive mesh object. FadeIn, FadeOut and Dismiss control
 * visibility through the copied material's _Opacity, and Update must be called every frame to
 * advance a fade. Tile indices are background-layer indices, laid out row by row with the layer
 * width.
 */
using UnityEngine;
using System.Collections.Generic;
using Game.Tiles;
using Util.Tweens;
namespace Game.Tutorial
{
    /// <summary>
    /// Mesh data for one overlay tile. empty is true for path tiles, which get no geometry, so
    /// their vertices, uvs and triangles stay null. Other tiles have six entries in each list,
    /// forming two triangles with unshared vertices, and shapeID holds the neighbour bit mask.
    /// </summary>
    public class THOQuad
    {
        public List<Vector3> vertices;
        public List<Vector2> uvs;
        public List<int> triangles;
        public bool empty;
        public int shapeID;
    }

    public class TutorialHandOverlay
    {
        /// <summary>
        /// Distance, in tiles, that the outer ring of overlay quads is pushed outward, so the
        /// dimming reaches well past the computed rectangle.
        /// </summary>
        int extensionSize = 25;
        /// <summary>
        /// Target _Opacity for FadeIn and starting value for FadeOut.
        /// </summary>
        float overlayOpacity = 0.7f;

        LevelSection levelSection;

        /// <summary>
        /// Overlay rectangle in background-layer tile coordinates. CalculateOverlayDimmensions sets
        /// it and CoordsToIdx uses it, so it must be computed before any quad data.
        /// </summary>
        int offsetX;
        int offsetY;
        int width;
        int height;

        // All overlay grid spaces, including the ones that don't have content (shadow spaces)
        HashSet<int> allHandPathTiles;

        /// <summary>
        /// One entry per tile in the overlay rectangle, keyed by tile index, including the empty
        /// ones.
        /// </summary>
        Dictionary<int, THOQuad> tileIdxToQuadData;

        Material overlayMaterial;
        GameObject overlayObject;

        Tweener fadeTween;

        /// <summary>
        /// Order matters: the path set must be final before the bounds are measured, the bounds
        /// before the quads, and the quads before the mesh. The material is copied so that this
        /// overlay's _Opacity changes leave the loaded asset alone. It starts fully transparent and
        /// uses render queue 4000, Unity's Overlay queue.
        /// </summary>
        public TutorialHandOverlay(List<int> handPathTileIndices, LevelSection levelSection, TutorialController tutorialCtrl, bool includeAllLaneTiles = true)
        {
            this.levelSection = levelSection;
            overlayMaterial = new Material(ResourcesUtility.Load<Material>("Materials/Tutorial/HandOverlayMaterial"));
            overlayMaterial.renderQueue = 4000;
            overlayMaterial.SetFloat("_Opacity", 0);
            allHandPathTiles = new HashSet<int>(handPathTileIndices);

            if (includeAllLaneTiles)
            {
                int laneStart = tutorialCtrl.FindLaneStartInTiles(handPathTileIndices);
                IncludeAllLaneTilesIntoOverlayIndices(laneStart);
            }

            CalculateOverlayDimmensions();
            GenerateOverlayQuadData();
            GenerateOverlayMesh();
        }


        public HashSet<int> GetOverlayPathTiles()
        {
            return allHandPathTiles;
        }

        public void Cleanup()
        {
            if (overlayObject != null)
            {
                GameObject.Destroy(overlayObject);
                overlayObject = null;
            }
        }

        /// <summary>
        /// Walks along LanePath background blocks starting from laneStart. At each step it takes
        /// the first neighbour, in the order previous row, next row, previous column, next column,
        /// that is a lane block not yet in the set, and it stops when none qualifies. At a branch
        /// only the first qualifying neighbour is followed. The walk always ends, because each step
        /// adds a new tile to the set.
        /// </summary>
        void IncludeAllLaneTilesIntoOverlayIndices(int laneStart)
        {
            BgLayer bgLayer = levelSection.backgroundLayer;
            int width = bgLayer.width;
            int tileToCheck = laneStart;
            bool foundPath;
            do
            {
                foundPath = false;
                int[] neighbourTileIdxs = new int[4]
                {
                tileToCheck - width,
                tileToCheck + width,
                tileToCheck - 1,
                tileToCheck + 1
                };

                int tileX;
                int tileY;
                for (int i = 0; i < neighbourTileIdxs.Length; i++)
                {
                    levelSection.sectionTileGrid.WorldIdxToXY(neighbourTileIdxs[i], bgLayer, out tileX, out tileY);
                    BgBlock bgBlock = bgLayer.GetBgBlockOfType(tileX, tileY, BgBlockType.LanePath);

                    if (bgBlock != null && !allHandPathTiles.Contains(neighbourTileIdxs[i]))
                    {
                        allHandPathTiles.Add(neighbourTileIdxs[i]);
                        tileToCheck = neighbourTileIdxs[i];
                        foundPath = true;
                        break;
                    }
                }
            } while (foundPath);
        }

        void CalculateOverlayDimmensions()
        {
            BgLayer bgLayer = levelSection.backgroundLayer;

            int minX = int.MaxValue;
            int maxX = int.MinValue;
            int minY = int.MaxValue;
            int maxY = int.MinValue;

            foreach (int tileIdx in allHandPathTiles)
            {
                int tileX;
                int tileY;
                levelSection.sectionTileGrid.WorldIdxToXY(tileIdx, bgLayer, out tileX, out tileY);
                if (tileX < minX) minX = tileX;
                if (tileX > maxX) maxX = tileX;
                if (tileY < minY) minY = tileY;
                if (tileY > maxY) maxY = tileY;
            }

            // Adds two tiles of margin on every side, kept within the background layer columns.
            // For example, path x from 5 to 7 gives offsetX 3 and a width of 3 + 4 = 7.
            int overlayTileExtension = -2;
            offsetX = Mathf.Max(minX + overlayTileExtension, 0);
            offsetY = minY + overlayTileExtension;

            int overlaySize = -overlayTileExtension * 2; //factor in all extensions
            width = Mathf.Min(maxX - overlayTileExtension, bgLayer.width - 1) - offsetX + 1;
            // Example: path rows 4 to 6 give offsetY 2 and a height of 3 + 4 = 7.
            height = (maxY - minY + 1) + overlaySize;
        }

        void GenerateOverlayQuadData()
        {
            tileIdxToQuadData = new Dictionary<int, THOQuad>();

            float hts = TileGridResources.tileSize * 0.5f;
            // Six corners of a tile square, rotated into the grid's orientation. Indices 0 and 3
            // are top-left, 1 and 5 bottom-right, 2 bottom-left and 4 top-right, forming two
            // triangles that share the 0-1 diagonal. ExtendBorders and the UV order both rely on
            // this ordering.
            List<Vector3> diamondPoints = new List<Vector3>
            {
            levelSection.gridTransform.rotation * new Vector3 (-hts, hts, 0),   //0
            levelSection.gridTransform.rotation * new Vector3 (hts, -hts, 0),   //1
            levelSection.gridTransform.rotation * new Vector3 (-hts, -hts, 0),   //2
            levelSection.gridTransform.rotation * new Vector3 (-hts, hts, 0),   //0
            levelSection.gridTransform.rotation * new Vector3 (hts, hts, 0),    //3
            levelSection.gridTransform.rotation * new Vector3 (hts, -hts, 0),   //1
            };
            // Counts only non-empty quads, so each quad's triangle indices point at its own six
            // vertices once GenerateOverlayMesh appends the quads in this same row-by-row order.
            // Example: the third non-empty quad has actualIdx 2 and indices 12 to 17.
            int actualIdx = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int tileIdx = CoordsToIdx(x, y);
                    THOQuad quadData = new THOQuad();
                    // Path tiles are marked empty and get no geometry, which leaves the holes the
                    // path shows through.
                    quadData.empty = allHandPathTiles.Contains(tileIdx);
                    if (!quadData.empty)
                    {
                        quadData.triangles = new List<int> { 0, 1, 2, 3, 4, 5 };
                        quadData.vertices = new List<Vector3>();

                        int tileX;
                        int tileY;
                        levelSection.sectionTileGrid.WorldIdxToXY(tileIdx, levelSection.backgroundLayer, out tileX, out tileY);
                        Vector3 basePosition = levelSection.WorldPositionForTile(tileX, tileY);
                        for (int i = 0; i < quadData.triangles.Count; i++)
                        {
                            quadData.triangles[i] += actualIdx * quadData.triangles.Count;
                            Vector3 v = basePosition + diamondPoints[i];
                            // Only non-empty quads on the rectangle's edge get stretched. An empty
                            // tile on the edge leaves its part of the border unextended.
                            ExtendBorders(ref v, x, y, i);
                            quadData.vertices.Add(v);
                        }
                        // Calculate the tile shape
                        quadData.shapeID = GetShapeIdxForTileIdx(tileIdx, x, y);

                        // Calculate quad UVs
                        CalculateQuadUVs(quadData);
                        actualIdx++;
                    }
                    tileIdxToQuadData.Add(tileIdx, quadData);
                }
            }
        }

        /// <summary>
        /// Returns an 8-bit mask of which neighbours lie on the path. Bits 0 to 3 are the diagonals
        /// at (x+1,y-1), (x+1,y+1), (x-1,y+1) and (x-1,y-1); bits 4 to 7 are the sides at (x,y-1),
        /// (x+1,y), (x,y+1) and (x-1,y). Example: path tiles at (x,y-1) and (x+1,y+1) give 16 + 2 =
        /// 18.
        /// </summary>
        int GetShapeIdxForTileIdx(int idx, int x, int y)
        {
            int shapeID = 0;

            // Corner directions
            List<int> neighbourTileIdxs = new List<int>
        {
        CoordsToIdx (x + 1, y - 1),
        CoordsToIdx (x + 1, y + 1),
        CoordsToIdx (x - 1, y + 1),
        CoordsToIdx (x - 1, y - 1)
        };

            List<int> sharedDirs = new List<int>
        {
        CoordsToIdx (x, y - 1),
        CoordsToIdx (x + 1, y),
        CoordsToIdx (x, y + 1),
        CoordsToIdx (x - 1, y)
        };
            int dirIdx = 0;
            foreach (int nidx in neighbourTileIdxs)
            {
                bool isEmpty = allHandPathTiles.Contains(nidx);
                if (isEmpty)
                {
                    shapeID |= (1 << dirIdx);
                }
                dirIdx++;
            }
            dirIdx = 0;
            foreach (int nidx in sharedDirs)
            {
                bool isEmpty = allHandPathTiles.Contains(nidx);
                if (isEmpty)
                {
                    shapeID |= (1 << (dirIdx + 4));
                }
                dirIdx++;
            }

            return shapeID;
        }

        /// <summary>
        /// Maps the shape mask to a cell in a 256-pixel atlas of 36-pixel cells, 7 per row, after a
        /// 2-pixel texture margin, and insets each cell by 2 pixels on every side. A mask with any
        /// side bit keeps only its side bits, shifted down and offset by 16, so cells 0 to 15 hold
        /// corner-only shapes and cells 17 to 31 hold side shapes. Example: mask 37 becomes 16 + 2
        /// = 18, which is column 18 % 7 = 4 and row 18 / 7 = 2.
        /// </summary>
        void CalculateQuadUVs(THOQuad quadData)
        {
            // Since all corners are the same with rotation, unify all shapes with two corner edges to the same shape (and rotate with triangle rotation)
            int charShape = quadData.shapeID;
            if (charShape / 16 > 0)
            {
                charShape = 16 + (charShape / 16);
            }

            float texSize = 256f;
            float charSize = 36f;

            float pixelMarginSize = charSize / texSize;
            float textureMarginSize = 2.0f / texSize;

            float pixelMarginEdgeSize = 2f / texSize;
            float pixelMarginEdgeSize2x = pixelMarginEdgeSize * 2.0f;

            float charsPerRow = 7;

            float letterX = charShape % charsPerRow;
            float letterY = charShape / 7;

            // V is flipped with 1 minus the offset, so row 0 sits at the top of the texture. uv3
            // is the cell's top-left, uv2 top-right, uv0 bottom-left and uv1 bottom-right.
            Vector2 uv0 = new Vector2(textureMarginSize + letterX * pixelMarginSize + pixelMarginEdgeSize, 1f - (textureMarginSize + letterY * pixelMarginSize + pixelMarginSize - pixelMarginEdgeSize));
            Vector2 uv1 = new Vector2(textureMarginSize + letterX * pixelMarginSize + pixelMarginSize - pixelMarginEdgeSize, 1f - (textureMarginSize + letterY * pixelMarginSize + pixelMarginSize - pixelMarginEdgeSize));
            Vector2 uv2 = new Vector2(textureMarginSize + letterX * pixelMarginSize + pixelMarginSize - pixelMarginEdgeSize, 1f - (textureMarginSize + letterY * pixelMarginSize + pixelMarginEdgeSize));
            Vector2 uv3 = new Vector2(textureMarginSize + letterX * pixelMarginSize + pixelMarginEdgeSize, 1f - (textureMarginSize + letterY * pixelMarginSize + pixelMarginEdgeSize));

            // Ordered to match the six corners: top-left, bottom-right, bottom-left, then
            // top-left, top-right, bottom-right.
            List<Vector2> quadUVs = new List<Vector2>
        {
        uv3,uv1,uv0,
        uv3,uv2,uv1
        };
            quadData.uvs = quadUVs;
        }


        /// <summary>
        /// Converts overlay-local coordinates to a background-layer tile index. Example: offsets
        /// (3, 2) on a layer 10 tiles wide map (1, 1) to 3 * 10 + 1 + 3 = 34.
        /// </summary>
        int CoordsToIdx(int x, int y)
        {
            return (y + offsetY) * levelSection.backgroundLayer.width + x + offsetX;
        }


        /// <summary>
        /// Pushes the outer corners of edge quads extensionSize tiles outward along the grid's
        /// axes. Row 0 moves up, the last row down, column 0 left and the last column right, while
        /// the rectangle's corner quads move both ways. Corner indices follow the diamondPoints
        /// order, so only the vertices on the outer sides move.
        /// </summary>
        void ExtendBorders(ref Vector3 baseVertexPos, int x, int y, int triPointIdx)
        {
            float es = extensionSize * TileGridResources.tileSize;
            if (x == 0 && y == 0)
            {
                if (triPointIdx == 0 || triPointIdx == 3)
                {
                    baseVertexPos = baseVertexPos + -levelSection.gridTransform.right * es;
                    baseVertexPos = baseVertexPos + levelSection.gridTransform.up * es;
                }
                if (triPointIdx == 4)
                {
                    baseVertexPos = baseVertexPos + levelSection.gridTransform.up * es;
                }
                if (triPointIdx == 2)
                {
                    baseVertexPos = baseVertexPos + -levelSection.gridTransform.right * es;
                }
            }
            else if (x == 0 && y == height - 1)
            {
                if (triPointIdx == 0 || triPointIdx == 3)
                {
                    baseVertexPos = baseVertexPos + -levelSection.gridTransform.right * es;
                }
                if (triPointIdx == 2)
                {
                    baseVertexPos = baseVertexPos + -levelSection.gridTransform.right * es;
                    baseVertexPos = baseVertexPos + -levelSection.gridTransform.up * es;
                }
                if (triPointIdx == 1 || triPointIdx == 5)
                {
                    baseVertexPos = baseVertexPos + -levelSection.gridTransform.up * es;
                }
            }
            else if (x == width - 1 && y == 0)
            {
                if (triPointIdx == 0 || triPointIdx == 3)
                {
                    baseVertexPos = baseVertexPos + levelSection.gridTransform.up * es;
                }
                if (triPointIdx == 1 || triPointIdx == 5)
                {
                    baseVertexPos = baseVertexPos + levelSection.gridTransform.right * es;
                }
                if (triPointIdx == 4)
                {
                    baseVertexPos = baseVertexPos + levelSection.gridTransform.up * es;
                    baseVertexPos = baseVertexPos + levelSection.gridTransform.right * es;
                }
            }
            else if (x == width - 1 && y == height - 1)
            {
                if (triPointIdx == 1 || triPointIdx == 5)
                {
                    baseVertexPos = baseVertexPos + levelSection.gridTransform.right * es;
                    baseVertexPos = baseVertexPos + -levelSection.gridTransform.up * es;
                }
                if (triPointIdx == 2)
                {
                    baseVertexPos = baseVertexPos + -levelSection.gridTransform.up * es;
                }
                if (triPointIdx == 4)
                {
                    baseVertexPos = baseVertexPos + levelSection.gridTransform.right * es;
                }
            }

            else if (x == 0)
            {
                if (triPointIdx == 0 || triPointIdx == 2 || triPointIdx == 3)
                {
                    baseVertexPos = baseVertexPos + -levelSection.gridTransform.right * es;
                }
            }
            else if (x == width - 1)
            {
                if (triPointIdx == 1 || triPointIdx == 4 || triPointIdx == 5)
                {
                    baseVertexPos = baseVertexPos + levelSection.gridTransform.right * es;
                }
            }
            else if (y == 0)
            {
                if (triPointIdx == 0 || triPointIdx == 3 || triPointIdx == 4)
                {
                    baseVertexPos = baseVertexPos + levelSection.gridTransform.up * es;
                }
            }
            else if (y == height - 1)
            {
                if (triPointIdx == 1 || triPointIdx == 2 || triPointIdx == 5)
                {
                    baseVertexPos = baseVertexPos + -levelSection.gridTransform.up * es;
                }
            }
        }

        /// <summary>
        /// Joins the non-empty quads in the same row-by-row order used when their triangle indices
        /// were offset, and builds one mesh from them. The mesh goes on a new inactive object with
        /// the overlay material, and FadeIn activates that object.
        /// </summary>
        void GenerateOverlayMesh()
        {
            int offsetedTopLeftTileIdx = offsetX + offsetY * width;
            int totalOverlayTiles = width * height;
            Mesh m = new Mesh();

            // Gather data from tileIdxToQuadData
            List<int> triangles = new List<int>();
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> UVs = new List<Vector2>();

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int tileIdx = CoordsToIdx(x, y);
                    THOQuad quad = tileIdxToQuadData[tileIdx];
                    if (!quad.empty)
                    {
                        triangles.AddRange(quad.triangles);
                        vertices.AddRange(quad.vertices);
                        UVs.AddRange(quad.uvs);

                    }

                }
            }
            m.vertices = vertices.ToArray();
            m.SetUVs(0, UVs);
            m.triangles = triangles.ToArray();
            m.RecalculateBounds();

            overlayObject = new GameObject("TutorialHandOverlay");
            MeshFilter mf = overlayObject.AddComponent<MeshFilter>();
            mf.mesh = m;
            MeshRenderer mr = overlayObject.AddComponent<MeshRenderer>();
            mr.sharedMaterial = overlayMaterial;

            overlayObject.SetActive(false);
        }

        /// <summary>
        /// Activates the overlay and starts a zero-duration tween from 0 to overlayOpacity, which
        /// Update advances.
        /// </summary>
        public void FadeIn()
        {
            overlayObject.SetActive(true);
            fadeTween = new FloatTweener(0, overlayOpacity, (float opacity) =>
            {
                overlayMaterial.SetFloat("_Opacity", opacity);
            });

            fadeTween.SetDuration(0);
        }
        /// <summary>
        /// Does nothing when the overlay is already inactive. Otherwise it tweens opacity down over
        /// 0.2 s and deactivates the object in OnFadeOutFinish.
        /// </summary>
        public void FadeOut()
        {
            if (overlayObject.activeInHierarchy)
            {
                fadeTween = new FloatTweener(overlayOpacity, 0, (float opacity) =>
                {
                    overlayMaterial.SetFloat("_Opacity", opacity);
                });
                fadeTween.SetDuration(0.2f);
                fadeTween.SetOnFinish(OnFadeOutFinish);
            }
        }

        /// <summary>
        /// Hides the overlay at once, without a tween, and sets _Opacity back to 0.
        /// </summary>
        public void Dismiss()
        {
            if (overlayObject.activeInHierarchy)
            {
                overlayMaterial.SetFloat("_Opacity", 0);
                overlayObject.SetActive(false);
            }
        }


        void OnFadeOutFinish()
        {
            overlayObject.SetActive(false);
        }

        /// <summary>
        /// Must be called every frame for fades to progress. It stops updating the tween once the
        /// tween reports it is done.
        /// </summary>
        public void Update()
        {
            if (fadeTween != null && !fadeTween.IsDone)
            {
                fadeTween.Update();
            }
        }
    }
}

/*
 * Draws the player's drag path from a train as a Catmull-Rom track mesh, with a blinking X mark
 * following the touch when the match previewer is off. OnTrainTouchStart resets state, each
 * OnPathDragUpdate rebuilds the point list from the dragged cells, and OnPathDragRelease sets a
 * flag so that Update eases the final point and the X mark toward the last cell. While the train
 * moves, OnTrainMovementUpdate trims the start of the line, and OnTrainMovementFinished hides
 * everything. previousTrainMoves carries the drawn path between updates so the line grows or
 * shrinks by at most one cell per update.
 */
using UnityEngine;

namespace Game
{
    public class PathLineDisplayModule : PathDotDisplayModule
    {
        #region Private fields

        /// <summary>
        /// Mesh that draws the path; its positionList holds world-space points, one per cell plus a
        /// tip point.
        /// </summary>
        private Util.CatmullRomTrackLogic pathLine;

        private Vector3 xMarkGoal;

        private GameObject RESOURCE_XMark;
        private GameObject PAR_XMark;

        private bool xVisible = false;
        private Util.Tweens.Tweener xBlinkTweener;

        private Vector2 previousTouchPos = Vector2.zero;
        /// <summary>
        /// Last cell of the drawn path; read by Update after release to pull the line's end toward
        /// that cell.
        /// </summary>
        private int[] lastTrainPieceMove = null;
        /// <summary>
        /// Path as drawn at the previous drag update; compared with the incoming moves to limit
        /// each change to one cell.
        /// </summary>
        private System.Collections.Generic.List<int[]> previousTrainMoves = new System.Collections.Generic.List<int[]>();

        private bool trainPreviewerActive = false;
        private Vector3 pathTipOffset = Vector3.zero;

        private bool dragReleased = false;
        private bool switchPreviewerOnNextDrag = false;

        private System.Collections.Generic.List<GameObject> trainMoveSquares = new System.Collections.Generic.List<GameObject>();

        /// <summary>
        /// Spline subdivisions per path segment, also used to turn a train move index into a mesh
        /// offset.
        /// </summary>
        private int splineSegments = 2;

        private float blinkInterval = 0.3f;

        #endregion

        private System.Collections.Generic.List<Vector3> trainMovesWorld = new System.Collections.Generic.List<Vector3>();
        #region Public interface

        public PathLineDisplayModule(LevelSection levelSection) : base(levelSection)
        {
            GameObject line = (GameObject)Object.Instantiate(ResourcesUtility.Load("Prefabs/Game/CatmullRomTrack"));
            pathLine = line.GetComponent<Util.CatmullRomTrackLogic>();
            // Mesh up direction is the opposite of the grid's forward axis.
            pathLine.upVector = -levelSection.gridTransform.forward;
            pathLine.numSubdivisions = splineSegments;

            PAR_XMark = new GameObject("XMark", typeof(SpriteRenderer));
            PAR_XMark.transform.SetParent(levelSection.gridTransform, false);

            // The X mark blinks on and off, blinkInterval seconds each way, while it shows.
            SpriteRenderer xMarkRenderer = PAR_XMark.GetComponent<SpriteRenderer>();
            xBlinkTweener = new Util.Tweens.LoopingSequenceTweener(
                new Util.Tweens.PingPongFloatTweener(0f, 2f, alpha => SpriteRendererUtility.SetAlpha(xMarkRenderer, alpha)).SetDuration(blinkInterval * 2f));
        }


        public override void Cleanup()
        {
            if (PAR_XMark != null) { Object.Destroy(PAR_XMark); PAR_XMark = null; }
            if (pathLine != null) { Object.Destroy(pathLine.gameObject); pathLine = null; }
        }

        public override void Refresh()
        {
            // Defers the previewer check until the next touch start instead of changing mode in
            // the middle of a drag.
            switchPreviewerOnNextDrag = true;
        }

        private void InitializeEffects()
        {
            xMarkGoal = PAR_XMark.transform.position;
        }

        public override void OnTrainTouchStart(Train train, int[] boardPosition, Vector2 dragStartPos)
        {
            if (switchPreviewerOnNextDrag == true)
            {
                trainPreviewerActive = TrainMatchPreviewer.PreviewerEnabled();
                if (!trainPreviewerActive) {
                    xVisible = true;
                }
                switchPreviewerOnNextDrag = false;
            }

            // Puts the line on the overlay sorting layer so it draws above the board.
            pathLine.GetComponent<MeshRenderer>().sortingLayerName = "Text Overlays";

            // Sets the X goal to where the mark already is; when the previewer is off, the mark
            // and its goal then jump to the drag start, so the mark does not glide there.
            InitializeEffects();
            if (!trainPreviewerActive)
            {
                PAR_XMark.transform.position = levelSection.GetWorldPositionOnGrid(dragStartPos);
                xMarkGoal = PAR_XMark.transform.position;
                xVisible = true;
            }

            // An empty history means the first drag update adds only the first cell, and the path
            // then grows one cell per update.
            previousTrainMoves.Clear();
        }

        /// <summary>
        /// Rotates and then translates the grid-local point; the grid transform's scale is not
        /// applied.
        /// </summary>
        private Vector3 TileGridLocal2World(Vector3 localPos)
        {
            return levelSection.gridTransform.position +
                levelSection.gridTransform.rotation * localPos;
        }


        public void SetPathTipOffset(Vector3 pathTipOffset)
        {
            this.pathTipOffset = pathTipOffset;
        }

        public bool TrainPreviewerActive { get { return trainPreviewerActive; } }

        public override void OnPathDragUpdate(Train train, System.Collections.Generic.List<int[]> trainMoves, Vector2 touchPosition)
        {
            dragReleased = false;

            previousTouchPos = touchPosition;

            // HACK - if dragging back into train piece, initialize
            int[] previousPiecePos = new int[2] { train.trainPieces[0].x, train.trainPieces[0].y };
            if (trainMoves.Count > 0)
            {
                previousPiecePos = trainMoves[trainMoves.Count - 1];
            }

            if (!trainPreviewerActive)
            {
                // X goal is the point inside the last dragged cell closest to the touch, converted
                // to world space.
                xMarkGoal = levelSection.GetClosestPointWithinTileAtScreenPosition(
                    trainMoves[trainMoves.Count - 1][0],
                    trainMoves[trainMoves.Count - 1][1],
                    touchPosition);
                xMarkGoal = TileGridLocal2World(xMarkGoal);
            }

            trainMovesWorld.Clear();

            // Add new train move
            if (trainMoves.Count - previousTrainMoves.Count > 1)
            {
                previousTrainMoves.Add(trainMoves[previousTrainMoves.Count]);
                trainMoves = new System.Collections.Generic.List<int[]>(previousTrainMoves);
            }
            // Remove train move
            else if (previousTrainMoves.Count - trainMoves.Count > 1)
            {
                previousTrainMoves.RemoveAt(previousTrainMoves.Count - 1);
                trainMoves = new System.Collections.Generic.List<int[]>(previousTrainMoves);
            }

            // A line needs two cells; with fewer the mesh is cleared.
            if (trainMoves.Count >= 2)
            {
                Vector3 lastLocalPos;

                // Every cell except the last adds its centre as a world point.
                for (int i = 0; i < trainMoves.Count - 1; ++i)
                {
                    lastLocalPos = TileGridResources.LocalPositionForTile(trainMoves[i][0], trainMoves[i][1], true);
                    trainMovesWorld.Add(TileGridLocal2World(lastLocalPos));
                }

                Vector3 firstLocalPos = TileGridResources.LocalPositionForTile(trainMoves[trainMoves.Count - 2][0], trainMoves[trainMoves.Count - 2][1], true);
                Vector3 secondLocalPos = TileGridResources.LocalPositionForTile(trainMoves[trainMoves.Count - 1][0], trainMoves[trainMoves.Count - 1][1], true);

                Vector3 finalBoardPos = levelSection.GetLocalPositionOnGrid(touchPosition);

                // Distance from the touch to the second-last cell centre sets the blend: with tile
                // size 1, a distance of 0.5 or less gives 0 (the touch point), 0.75 gives 0.5 and
                // 1 or more gives 1 (the last cell centre).
                float distanceFromSecond = (finalBoardPos - firstLocalPos).magnitude;
                float restrictedDistanceFromSecond = Mathf.Min(distanceFromSecond, TileGridResources.tileSize) - TileGridResources.tileSize * 0.5f;
                restrictedDistanceFromSecond = Mathf.Max(restrictedDistanceFromSecond, 0.0f);
                restrictedDistanceFromSecond = restrictedDistanceFromSecond / TileGridResources.tileSize * 2;

                Vector3 newBoardPathPos = Vector3.Lerp(finalBoardPos, secondLocalPos, restrictedDistanceFromSecond);

                if (!trainPreviewerActive)
                {
                    // Without the previewer the line runs through the blended point and ends at
                    // the X mark's current, eased position.
                    trainMovesWorld.Add(TileGridLocal2World(newBoardPathPos));
                    trainMovesWorld.Add(PAR_XMark.transform.position);
                }
                else
                {
                    // With the previewer the line ends half a step back from the centre of the
                    // last dragged cell, shifted by pathTipOffset.
                    Vector3 lastPiecePos = TileGridResources.LocalPositionForTile(previousPiecePos[0], previousPiecePos[1], true);

                    lastPiecePos -= (secondLocalPos - firstLocalPos) * 0.5f;

                    trainMovesWorld.Add(TileGridLocal2World(lastPiecePos) + pathTipOffset);
                }

                pathLine.positionList = trainMovesWorld.ToArray();
                // Zero offsets show the full line again.
                pathLine.interpolatedStartOffset = 0;
                pathLine.interpolatedEndOffset = 0;
                pathLine.GenerateMesh();
            }
            else
            {
                pathLine.ClearMesh();
            }

            previousTrainMoves = new System.Collections.Generic.List<int[]>(trainMoves);

            int idxTrain = trainMoves.Count - 1;

            // Only replaces lastTrainPieceMove when at least one cell exists, so an empty path
            // keeps the previous value.
            if ((idxTrain >= 0) && (idxTrain < trainMoves.Count))
            {
                lastTrainPieceMove = trainMoves[idxTrain];
            }
        }

        public override void OnPathDragRelease(Train train, System.Collections.Generic.List<int[]> trainMoves, Vector2 touchPosition)
        {
            dragReleased = true;

            // A null move list clears the path and sends the previewer an empty line.
            if (trainMoves == null)
            {
                ClearPath();
                levelSection.TrainMatchPreviewer.OnTrainLineChanged(levelSection.PathDotDisplayModule, train, new System.Collections.Generic.List<int[]>());
                return;
            }

            if (trainMoves.Count > 0)
            {
                // On release the X mark glides to the centre of the final cell.
                xMarkGoal = levelSection.WorldPositionForTile(trainMoves[trainMoves.Count - 1][0], trainMoves[trainMoves.Count - 1][1], true);
            }

        }

        public override void Update()
        {
            // Eases the X mark toward its goal each frame at interpolation speed 8.
            PAR_XMark.transform.position =
                Util.GameMath.VInterpTo(PAR_XMark.transform.position, xMarkGoal, Time.deltaTime, 8f);

            // Blinks only while visible; otherwise alpha is forced to 0 every frame.
            if (xVisible)
            {
                xBlinkTweener.Update();
            }
            else
            {
                // X mark should never become visible once xVisible is false
                SpriteRendererUtility.SetAlpha(PAR_XMark.GetComponent<SpriteRenderer>(), 0f);
            }

            if (dragReleased)
            {
                // Adjust last path point to last tile that the train will be on
                if (pathLine.positionList.Length >= 2)
                {
                    int lastPathIdx = pathLine.positionList.Length - 1;

                    int lastPathMoveIdx = lastTrainPieceMove[0];

                    // Target is halfway between the second-last path point and the world centre of
                    // the last cell; the end point moves toward it at a rate of deltaTime times 10
                    // per frame.
                    Vector3 finalPosition =
                        pathLine.positionList[lastPathIdx - 1] +
                        (levelSection.WorldPositionForTile(lastTrainPieceMove[0], lastTrainPieceMove[1], true) - pathLine.positionList[lastPathIdx - 1]) * 0.5f;

                    pathLine.positionList[lastPathIdx] = Vector3.Lerp(pathLine.positionList[lastPathIdx], finalPosition, Time.deltaTime * 10f);
                }
            }
        }

        public override void OnTrainMovementUpdate(Train train, System.Collections.Generic.List<int[]> trainMoves, int idx)
        {
            // Hides the part already travelled: with 2 subdivisions, move index 3 gives offset 3 *
            // 2 + 1 = 7.
            pathLine.interpolatedStartOffset = idx * splineSegments + splineSegments / 2;
            pathLine.GenerateMesh();
        }

        public override void OnTrainMovementFinished()
        {
            ClearPath();
        }

        #endregion

        #region Private

        /// <summary>
        /// Clears the mesh, stops the blink and hides the X mark.
        /// </summary>
        private void ClearPath()
        {
            pathLine.ClearMesh();
            xVisible = false; 
            SpriteRendererUtility.SetAlpha(PAR_XMark.GetComponent<SpriteRenderer>(), 0f);
        }

        #endregion

    }
}

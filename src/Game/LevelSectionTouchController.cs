/*
 * Turns raw touch input on a level section into train path editing and camera zoom. The
 * constructor hands four handlers to the TouchController. A single touch in Train mode grabs a
 * nearby draggable train and seeds trainMoves with its head square. Drags then extend, trim or
 * backtrack that list one square at a time. Release either discards the path or freezes it by
 * setting validateTrainMove, and while that flag is set new grabs and drags are ignored until
 * CleanUp clears it. Pinch gestures move the camera's zoomOffset toward or away from a target
 * point that is locked on the first pinch callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Game.Tiles;
using Game.Tutorial;
using App;

namespace Game
{
    public class LevelSectionTouchController
    {
        /// <summary>
        /// Holds either a Train or a Lane, set by TrySingleTouch or from outside through
        /// CurrentDragTarget; GetCurrentDraggedTrain resolves both kinds to a Train.
        /// </summary>
        private object currentDragTarget;
        /// <summary>
        /// Set by OnDragEnd once a path of two or more squares is released; while it is true,
        /// TrySingleTouch and HandleTrainDrag do nothing. Only CleanUp resets it.
        /// </summary>
        private bool validateTrainMove = false;

        /// <summary>
        /// Squares the dragged train would follow, as {x, y} pairs: entry 0 is the train head at
        /// grab time and the last entry is the path tip. It is null before the first grab, after
        /// CleanUp and after a release that keeps no path.
        /// </summary>
        private List<int[]> trainMoves = null;

        public List<int[]> TrainMoves { get { return trainMoves; } }
        public bool ValidateTrainMove { get { return validateTrainMove; } }

        private LevelSection levelSection;

        public object CurrentDragTarget
        {
            get { return currentDragTarget; }
            set { currentDragTarget = value; }
        }

        /// <summary>
        /// Resolves the drag target to a train in three steps: the target itself if it is a Train,
        /// else the draggable train on a target Lane, else the lane controller's active train. The
        /// last step also covers a null target, and the method returns null only if all three fail.
        /// </summary>
        public Train GetCurrentDraggedTrain()
        {
            Train dragTrain = currentDragTarget as Train;
            if (dragTrain == null)
            {
                Lane dragLane = currentDragTarget as Lane;
                if (dragLane != null && dragLane.draggableTrain != null)
                    dragTrain = dragLane.draggableTrain;
                else if (levelSection.laneController.ActiveTrain != null)
                    dragTrain = levelSection.laneController.ActiveTrain;
            }
            return dragTrain;
        }

        /// <summary>
        /// The handlers are assigned with plain assignment, so building a second controller on the
        /// same TouchController replaces these delegates rather than adding to them.
        /// </summary>
        public LevelSectionTouchController(LevelSection levelSection, TouchController touchController)
        {
            this.levelSection = levelSection;

            // Set callbacks
            touchController.trySingleTouchCallback = new TouchController.InitialTouchCallback(TrySingleTouch);
            touchController.onDragCallback = new TouchController.DragCallback(OnDrag);
            touchController.onDragReleaseCallback = new TouchController.DragReleaseCallback(OnDragEnd);
            touchController.onPinchZoomCallback = new TouchController.OnPinchZoomCallback(OnPinchZoom);
        }

        /// <summary>
        /// Drops any pending path and lifts the validation lock, which lets TrySingleTouch and
        /// HandleTrainDrag accept input again. It works the same way when no path is pending.
        /// </summary>
        public void CleanUp()
        {
            if (trainMoves != null)
            {
                trainMoves = null;
            }
            validateTrainMove = false;
        }

        /// <summary>
        /// Returns true only when a touch in Train mode lands close enough to a lane's draggable
        /// train; the return value tells the TouchController whether the touch started a drag. In
        /// Booster mode, with train control disabled, or while a released path awaits validation,
        /// it returns false without changing state.
        /// </summary>
        private bool TrySingleTouch(Vector3 mousePosition)
        {
            GamePrefs gamePrefs = levelSection.sectionController.matchLogic.gamePrefs;
            TouchController touchController = levelSection.sectionController.matchLogic.touchController;

            switch (levelSection.currentControlMode)
            {
                case LevelSection.ControlMode.Train:
                    // Grab radius in grid-local units. For example, a touchThreshold of 0.5 with a
                    // tileSize of 2 accepts touches less than 1 unit from a train's tile position.
                    float threshHold = touchController.touchThreshold * TileGridResources.tileSize;

                    if (levelSection.TrainControlEnabled && !validateTrainMove)
                    {
                        Vector3 mouseLocalOnGrid = levelSection.GetLocalPositionOnGrid(mousePosition);
                        bool foundControlTarget = false;

                        // Only LaneGame is handled here, so for any other game type no target is
                        // found and the touch is rejected.
                        switch (gamePrefs.gameType)
                        {
                            case GamePrefs.GameType.LaneGame:
                                // Lanes without a draggable train are skipped. The first lane in
                                // TrainLanes order that falls within the radius wins, not
                                // necessarily the nearest one.
                                List<Lane> lanes = levelSection.laneController.TrainLanes.Where(l => l.draggableTrain != null).ToList<Lane>();

                                foreach (Lane trainLane in lanes)
                                {
                                    Vector3 trainLocalPosition = TileGridResources.LocalPositionForTile(trainLane.x, trainLane.y, true);

                                    float trainThreshHold = (mouseLocalOnGrid - trainLocalPosition).magnitude;
                                    if (trainThreshHold < threshHold)
                                    {
                                        foundControlTarget = true;
                                        currentDragTarget = trainLane;
                                        break;
                                    }
                                }
                                break;
                        }

                        if (foundControlTarget)
                        {
                            // currentDragTarget is now a Lane that has a draggable train, so this
                            // resolves to that lane's train.
                            Train dragTrain = GetCurrentDraggedTrain();

                            int[] lastPosition = new int[] { dragTrain.Head.x, dragTrain.Head.y };
                            // The path restarts from the head square on every grab, discarding any
                            // earlier path. HandleTrainDrag relies on this list being non-null and
                            // holding at least this one entry.
                            trainMoves = new List<int[]>();
                            trainMoves.Add(lastPosition);

                            App.StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Minion_Grab");

                            levelSection.PathDotDisplayModule.OnTrainTouchStart(dragTrain, lastPosition, mousePosition);
                        }

                        return foundControlTarget;
                    }
                    break;
                case LevelSection.ControlMode.Booster:
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Moves zoomOffset along the line from the camera to the locked pinch target. The step
        /// size comes from how far the two touches moved apart, and the result is clamped between
        /// the maximum zoom-in and zoom-out offsets taken from gamePrefs.
        /// </summary>
        private void OnPinchZoom(Vector3 touch0Position, Vector3 touch0oldPosition, Vector3 touch1Position, Vector3 touch1oldPosition)
        {
            GamePrefs gamePrefs = levelSection.sectionController.matchLogic.gamePrefs;
            float pinchZoomSensitivity = gamePrefs.cameraPinchZoomSensitivity;
            float maxInZoomMultiplier = gamePrefs.cameraMaxZoomIn;
            float maxOutZoomMultiplier = gamePrefs.cameraMaxZoomOut;

            CameraController cameraController = levelSection.sectionController.matchLogic.cameraController;

            // Where the camera currently sits: its base position plus the existing zoom offset
            // plus the UI offset.
            Vector3 initialCameraPos = cameraController.basePosition +
                                       cameraController.zoomOffset +
                                       cameraController.GetCameraPosOffsetForUI();

            // The measurements below are taken with the camera at its base transform; the push/pop
            // pair restores the current transform afterwards.
            cameraController.PushCameraTransform(); // We'll use this to set zoomOffset at the end
            cameraController.SetBaseTransform();

            // The target is chosen once, at the midpoint of the two touches. Later pinch callbacks
            // reuse it until pinchZoomTargetLocked is cleared, so successive zoom steps converge
            // on the same point.
            if (!cameraController.pinchZoomTargetLocked)
            {
                cameraController.pinchZoomTargetLocked = true;

                // These are all in screen space.  SectionTileGrid doesn't have Z coord, so we can't use it.
                // Screen.width and Screen.height are manually computed to be constant across resolutions, so don't use ViewportToScreenPoint, which defaults them to native resolution.
                // NOTE z is 0 because GetViewPointInClickArea doesn't use it.
                cameraController.pinchZoomTarget = levelSection.GetViewPointInClickArea(touch0Position + (touch1Position - touch0Position) * 0.5f, true);
            }

            // Distance from the base camera position to the point under the screen centre. Touches
            // are projected at this depth so that their spacing is measured on one common plane.
            Vector3 initialScreenCenter = levelSection.GetViewPointInClickArea(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f), false);

            float initialPlaneDistance = (initialScreenCenter - cameraController.basePosition).magnitude;

            // Distance from the base camera position to the target; the zoom limits below are
            // scaled by it.
            float pinchZoomTargetDistance = (cameraController.pinchZoomTarget - cameraController.basePosition).magnitude;

            Vector3 touch0PositionWorld = Camera.main.ScreenToWorldPoint(new Vector3(touch0Position.x, touch0Position.y, initialPlaneDistance));
            Vector3 touch1PositionWorld = Camera.main.ScreenToWorldPoint(new Vector3(touch1Position.x, touch1Position.y, initialPlaneDistance));
            // Spacing of the two touches in world units at that common depth, now here and for the
            // previous positions just below.
            float touchPositionsWorldDistance = Vector3.Distance(touch0PositionWorld, touch1PositionWorld);

            Vector3 touch0oldPositionWorld = Camera.main.ScreenToWorldPoint(new Vector3(touch0oldPosition.x, touch0oldPosition.y, initialPlaneDistance));
            Vector3 touch1oldPositionWorld = Camera.main.ScreenToWorldPoint(new Vector3(touch1oldPosition.x, touch1oldPosition.y, initialPlaneDistance));
            float oldTouchPositionsWorldDistance = Vector3.Distance(touch0oldPositionWorld, touch1oldPositionWorld);

            Vector3 cameraForwardDir = cameraController.camera.transform.forward;

            // Both limits are offsets from the camera position under SetBaseTransform: the target
            // minus zoomDir times the target distance times a multiplier. For example, with a
            // distance of 20 and a multiplier of 0.3, the limit lies 6 units in front of the
            // target.
            Vector3 zoomDir = (cameraController.pinchZoomTarget - cameraController.camera.transform.position).normalized;
            Vector3 maxInZoomCameraPos = cameraController.pinchZoomTarget +
                                         -zoomDir * pinchZoomTargetDistance * maxInZoomMultiplier -
                                         cameraController.camera.transform.position;
            Vector3 maxOutZoomCameraPos = cameraController.pinchZoomTarget +
                                         -zoomDir * pinchZoomTargetDistance * maxOutZoomMultiplier -
                                         cameraController.camera.transform.position;

            cameraController.PopCameraTransform();

            float initialCameraDistanceToZoomTarget = (cameraController.pinchZoomTarget - initialCameraPos).magnitude;

            if (Vector3.Dot(zoomDir, cameraController.pinchZoomTarget - initialCameraPos) < 0.0f)
            {
                initialCameraDistanceToZoomTarget = 0.0f;
            }

            float initialPinchZoomMultiplier = initialCameraDistanceToZoomTarget / pinchZoomTargetDistance;

            float frustumWidth = CameraUtility.ViewFrustumWidthAtDistance(Camera.main, initialPlaneDistance);

            // Scales the visible width by the spread ratio. If the touches go from 2 to 4 units
            // apart, the width doubles, and newFocalPlaneDistance becomes the distance at which
            // that wider span fits horizontally.
            float newViewFrustmWidth = frustumWidth * (touchPositionsWorldDistance / oldTouchPositionsWorldDistance);
            float newFocalPlaneDistance = CameraUtility.MinimumDistanceToCompriseDiameterHorizontally(Camera.main, newViewFrustmWidth);

            // Dividing by the cosine between zoomDir and the camera's forward converts a change of
            // distance along forward into the matching length along zoomDir. That length grows as
            // the target sits further off-axis.
            float zoomMagnitude = 1.0f / Vector3.Dot(zoomDir, cameraForwardDir);

            // If newFocalPlaneDistance exceeds initialPlaneDistance (fingers spreading), the
            // bracket is negative and the offset moves along zoomDir toward the target; pinching
            // closed moves it away. pinchZoomSensitivity scales each step.
            Vector3 newZoomOffsetVector = cameraController.zoomOffset - zoomDir * ((initialPlaneDistance - newFocalPlaneDistance) * pinchZoomSensitivity * zoomMagnitude);

            cameraController.PushCameraTransform();
            cameraController.SetBaseTransform();

            Vector3 newCameraPos = initialCameraPos - zoomDir * ((initialPlaneDistance - newFocalPlaneDistance) * pinchZoomSensitivity * zoomMagnitude);

            // A negative dot product means the new offset has gone past the zoom-in limit along
            // zoomDir, so it snaps to that limit. A positive one against the zoom-out limit means
            // it has fallen behind that limit, so it snaps there instead.
            if (Vector3.Dot(maxInZoomCameraPos - newZoomOffsetVector, zoomDir) < 0.0f)
            {
                newZoomOffsetVector = maxInZoomCameraPos;
            }
            else if (Vector3.Dot(maxOutZoomCameraPos - newZoomOffsetVector, zoomDir) > 0.0f)
            {
                newZoomOffsetVector = maxOutZoomCameraPos;
            }

            cameraController.PopCameraTransform();

            cameraController.zoomOffset = newZoomOffsetVector;
        }

        /// <summary>
        /// Finishes a drag. During a tutorial, a path the tutorial rejects is thrown away and a
        /// return sound plays. Otherwise, a path of two or more squares is frozen for validation by
        /// setting validateTrainMove, while a path that never left the head square is dropped.
        /// </summary>
        private void OnDragEnd(Vector3 mousePosition)
        {
            TutorialController tutorial = levelSection.sectionController.matchLogic.tutorialController;
            if (tutorial != null && tutorial.TutorialInProgress())
            {
                if (tutorial.ShouldCancelMinionRelease(trainMoves))
                {
                    // Wrong move, cancel path and play reversed minion drop sfx
                    trainMoves.Clear();
                    trainMoves = null;
                    // The display module is told about the cancel with a null path, the same way a
                    // single-square release is reported below.
                    levelSection.PathDotDisplayModule.OnPathDragRelease(levelSection.laneController.ActiveTrain, trainMoves, mousePosition);
                    
                    App.FMODManager.ParamEventInstance trainReleaseSFX = App.StaticGameData.FMODManager.GetEvent("event:/In_Game_FX/Minion_Release");
                    if (trainReleaseSFX != null)
                    {
                        App.FMODManager.ParamEventInstance returnReleaseSFX = trainReleaseSFX.SetParameter("OnTile", 0.0f);
                        if (returnReleaseSFX != null)
                        {
                            returnReleaseSFX.Start();
                        }
                    }

                    // Returning here skips the normal release, so validateTrainMove stays false
                    // and the player can grab again.
                    return;
                }
                else
                {
                    // Right move, let tutorial be notified so it can advance the state
                    tutorial.OnCorrectMinionPathChoice();
                }
            }

            // trainMoves is null when no train was grabbed, so a release without a grab does
            // nothing here.
            if (levelSection.TrainControlEnabled && trainMoves != null)
            {
                if (trainMoves.Count > 1)
                {
                    // Locks out further grabs and drags until CleanUp runs; the frozen path stays
                    // readable through TrainMoves and ValidateTrainMove.
                    validateTrainMove = true;
                }
                else
                {
                    trainMoves = null;
                }

                App.FMODManager.ParamEventInstance releaseSfx = App.StaticGameData.FMODManager.GetEvent("event:/In_Game_FX/Minion_Release");
                if (releaseSfx != null)
                {
                    App.FMODManager.ParamEventInstance returnReleaseSfx = releaseSfx.SetParameter("OnTile", 0.0f);
                    if (returnReleaseSfx != null)
                    {
                        returnReleaseSfx.Start();
                    }
                }

                levelSection.PathDotDisplayModule.OnPathDragRelease(levelSection.laneController.ActiveTrain, trainMoves, mousePosition);
            }
        }

        /// <summary>
        /// Only Train mode reacts to drags; Booster mode and any other mode ignore them.
        /// </summary>
        private void OnDrag(Vector3 mousePosition, Vector3 oldPosition)
        {
            switch (levelSection.currentControlMode)
            {
                case LevelSection.ControlMode.Train:
                    HandleTrainDrag(mousePosition, oldPosition);
                    break;
                case LevelSection.ControlMode.Booster:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Logs each consecutive pair of path squares and returns false if any step changes both x
        /// and y, which is a diagonal move. Steps longer than one square along a single axis are
        /// not flagged.
        /// </summary>
        private bool DEBUGCheckTrainPathConsistency()
        {
            bool result = true;

            Debug.Log("-- CheckTrainPathConsistency --");

            if (trainMoves != null)
            {
                for (int i = 0; i < trainMoves.Count; ++i)
                {
                    int j = i + 1;
                    if (j != TrainMoves.Count)
                    {
                        int[] curMove = trainMoves[i];
                        int[] nextMove = trainMoves[j];

                        int deltaX = Mathf.Abs(curMove[0] - nextMove[0]);
                        int deltaY = Mathf.Abs(curMove[1] - nextMove[1]);
                        
                        Debug.Log("   Cur  Move #" + i + " X: " + curMove[0] + " Y: " + curMove[1]);
                        Debug.Log("   Next Move #" + i + " X: " + nextMove[0] + " Y: " + nextMove[1]);

                        if (deltaX > 0 && deltaY > 0)
                        {
                            Debug.Log(" INCONSISTENT.");
                            result = false;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Yields the squares from pos0 to pos1, walking fully along axis0 first and then along
        /// axis1, one square at a time; pos0 is excluded and pos1 included. For example, from (2,3)
        /// to (4,4) with axes 0 then 1 it yields (3,3), (4,3), (4,4), and with axes 1 then 0 it
        /// yields (2,4), (3,4), (4,4). Each square is a new array, so callers may store them.
        /// </summary>
        private IEnumerable<int[]> GetAllPositionsBetweenWithAxes(int[] pos0, int[] pos1, int axis0, int axis1)
        {
            int[] cur = new int[2];

            cur[axis0] = pos0[axis0];
            cur[axis1] = pos0[axis1];
            
            foreach (int axis in new int[]{axis0, axis1})
            {
                while (cur[axis] != pos1[axis])
                {
                    cur[axis] += pos1[axis] > cur[axis] ? 1 : -1;
                    yield return new int[]{ cur[0], cur[1] };
                }
            }
        }

        /// <summary>
        /// Returns the index in l of the last square the train can be dragged onto, scanning from
        /// the start, or -1 if the first square is already blocked. A square counts only if its
        /// background block exists and is passable, nothing on other layers obstructs it, and
        /// BlocksPath allows the step from the previous square. last_i and last_j start as the path
        /// tip, so the first step is checked too.
        /// </summary>
        private int GetNumTraversableSquares(List<int[]> l, int last_i, int last_j)
        {
            int result = -1;

            foreach (int[] pos in l)
            {
                int i = pos[0];
                int j = pos[1];
                BgBlock block = levelSection.backgroundLayer.bgTiles.GetBlockAt(i, j);
                if (block == null)
                {
                    return result;
                }
                
                // Check if a train can be dragged there
                if (block.blockInfo.blockType == BgBlockType.TileGridSquare)
                {
                    TileGrid tileGrid = levelSection.GetTileGridAt(i, j);
                    if (tileGrid != null)
                    {
                        int tileColor = tileGrid.GetTileAtLevelCoord(i, j);

                        bool trainDragRestricted = false;
                        TutorialController tutorialController = levelSection.sectionController.matchLogic.tutorialController;
                        if (tutorialController != null)
                        {
                            trainDragRestricted = !tutorialController.AllowTrainDragAt(i, j);
                        }

                        // Tutorial restrictions and impassable special tiles both end the scan
                        // before this square.
                        if (trainDragRestricted || ( TileGridResources.IsSpecialBlock(tileColor) && !TileGridResources.blockProperties[tileColor].passable ))
                        {
                            return result;
                        }
                    }
                    else
                    {
                        // A grid square with no tile grid is never walked past. If it interrupts
                        // moves, it is included as the final square; otherwise the scan stops
                        // before it.
                        if (block.blockInfo.interruptMove)
                        {
                            return result + 1;
                        }
                        else
                        {
                            return result;
                        }
                    }
                }
                else 
                {
                    if (!block.blockInfo.passable)
                    {
                        return result;
                    }
                }

                if (levelSection.backgroundLayer.IsObstructedOnOtherLayers(i,j))
                {
                    return result;
                }

                if (levelSection.backgroundLayer.BlocksPath(last_i, last_j, i, j, false, true))
                {
                    return result;
                }

                last_i = i;
                last_j = j;

                // result becomes the index of the square just accepted.
                result++;
            }

            return result;
        }

        /// <summary>
        /// Updates trainMoves as the finger moves over the grid. Moving back onto a square already
        /// in the path cuts the path after that square. Moving to a new square tries two L-shaped
        /// routes from the current tip and appends whichever reaches closer to the finger, popping
        /// the tip where a route doubles back. The display modules are refreshed afterwards.
        /// </summary>
        private void HandleTrainDrag(Vector3 mousePosition, Vector3 oldPosition)
        {
            TutorialController tutorial = levelSection.sectionController.matchLogic.tutorialController;

            if (trainMoves != null && !validateTrainMove && levelSection.TrainControlEnabled &&
                currentDragTarget != null)
            {
                Train dragTrain = GetCurrentDraggedTrain();

                if (dragTrain != null)
                {
                    int[] gridPos = levelSection.GetTilePositionAtScreenPos((Vector2)mousePosition);

                    // Clamped to 0..width and 0..height inclusive.
                    gridPos[0] = Mathf.Clamp(gridPos[0], 0, levelSection.backgroundLayer.width);
                    gridPos[1] = Mathf.Clamp(gridPos[1], 0, levelSection.backgroundLayer.height);

                    bool hasTrimmedPath = false;

                    // Compared with the count at the end to decide whether a path sound plays.
                    int lastTrainMoveCount = trainMoves.Count;

                    int[] lastPos = trainMoves[trainMoves.Count - 1];

                    // Dragging elsewhere in the grid.
                    if (lastPos[0] != gridPos[0] || lastPos[1] != gridPos[1])
                    {
                        bool trimmed = false;
                        // Finds the first occurrence of the finger square. For example, with a
                        // path A, B, C, D and the finger on B, i ends at 2 and C and D are
                        // removed.
                        int i = 0;
                        for (; i < trainMoves.Count; i++)
                        {
                            int[] move = trainMoves[i];
                            if (move[0] == gridPos[0] && move[1] == gridPos[1])
                            {
                                // Current mouse position is the same as a position in previous trainMoves.
                                trimmed = true;
                                i++; // Keep the square under the mouse.
                                break;
                            }
                        }

                        if (trimmed)
                        {
                            trainMoves.RemoveRange(i, trainMoves.Count - i);
                            hasTrimmedPath = true;
                        }
                        else
                        {
                            bool moveInterrupted = false;
                            if (trainMoves.Count > 1)
                            {
                                // This reads the current last square, the path tip. If it holds an
                                // interrupt-move block, the path cannot be extended past it,
                                // though the trim branch above still works. A path holding only
                                // the head square is never blocked here.
                                int[] nextToLast = trainMoves[trainMoves.Count - 1];
                                moveInterrupted = levelSection.backgroundLayer.GetInterruptMoveBlocksAt(nextToLast[0], nextToLast[1]).Any();
                            }

                            if (!moveInterrupted)
                            {
                                // Two candidate routes to the finger: horizontal first and
                                // vertical first.
                                List<int[]> horizontalPath = GetAllPositionsBetweenWithAxes(lastPos, gridPos, 0, 1).ToList();
                                List<int[]> verticalPath = GetAllPositionsBetweenWithAxes(lastPos, gridPos, 1, 0).ToList();
                                
                                int numTraversableHorizontalSquares = GetNumTraversableSquares(horizontalPath, lastPos[0], lastPos[1]);
                                int numTraversableVerticalSquares = GetNumTraversableSquares(verticalPath, lastPos[0], lastPos[1]);
                            
                                List<int[]> chosenPath = null;
                                int chosenSquares = 0;
                            
                                // When both routes reach at least one square, the one whose
                                // reachable end is nearer the finger by squared grid distance
                                // wins, and ties go to the vertical-first route. For example, from
                                // (2,3) toward (4,4), a clear horizontal-first route ends at (4,4)
                                // with distance 0 and beats a vertical-first route that stops at
                                // (2,4) with distance 4. Adding 1 turns the returned index into a
                                // square count.
                                if (numTraversableHorizontalSquares != -1 && numTraversableVerticalSquares != -1)
                                {
                                    int[] horizontalEnd = horizontalPath[numTraversableHorizontalSquares];
                                    int[] verticalEnd = verticalPath[numTraversableVerticalSquares];
                                
                                    Vector2 mousePos = new Vector2(gridPos[0], gridPos[1]);
                                
                                    float horizontalSqrMag = (new Vector2(horizontalEnd[0], horizontalEnd[1]) - mousePos).sqrMagnitude;
                                    float verticalSqrMag = (new Vector2(verticalEnd[0], verticalEnd[1]) - mousePos).sqrMagnitude;
                                
                                    if (horizontalSqrMag < verticalSqrMag)
                                    {
                                        chosenPath = horizontalPath;
                                        chosenSquares = numTraversableHorizontalSquares + 1;
                                    }
                                    else
                                    {
                                        chosenPath = verticalPath;
                                        chosenSquares = numTraversableVerticalSquares + 1;
                                    }
                                }
                                else if (numTraversableHorizontalSquares != -1)
                                {
                                    chosenPath = horizontalPath;
                                    chosenSquares = numTraversableHorizontalSquares + 1;
                                }
                                else if (numTraversableVerticalSquares != -1)
                                {
                                    chosenPath = verticalPath;
                                    chosenSquares = numTraversableVerticalSquares + 1;
                                }
                            
                                if (chosenPath != null)
                                {
                                    for (int a = 0; a < chosenSquares; ++a)
                                    {
                                        // Stepping onto the square before the tip means the finger
                                        // doubled back, so the tip is popped instead of a square
                                        // being added.
                                        bool reversed = false;

                                        if (trainMoves.Count > 1)
                                        {
                                            int[] secondLastMove = trainMoves[trainMoves.Count - 2];
                                            reversed = (secondLastMove[0] == chosenPath[a][0] && secondLastMove[1] == chosenPath[a][1]);
                                        }

                                        if (reversed)
                                        {
                                            trainMoves.RemoveAt(trainMoves.Count - 1);
                                            hasTrimmedPath = true;
                                        }
                                        else
                                        {
                                            int[] newPos = chosenPath[a];
                                            int moveIndex = 0;
                                            // Any earlier occurrence of the new square, together
                                            // with everything after it, is removed before
                                            // appending, so the path never holds the same square
                                            // twice.
                                            for (moveIndex = trainMoves.Count - 1; moveIndex >= 0; --moveIndex)
                                            {
                                                int[] move = trainMoves[moveIndex];
                                                if (move[0] == newPos[0] && move[1] == newPos[1])
                                                {
                                                    trainMoves.RemoveRange(moveIndex, trainMoves.Count - moveIndex);
                                                }
                                            }
                                            trainMoves.Add(newPos);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Sound FX for drag
                    if (lastTrainMoveCount != trainMoves.Count)
                    {
                        // hasTrimmedPath takes priority when a step both trimmed and extended the
                        // path, so the rewind sound plays in that case.
                        if (hasTrimmedPath)
                        {
                            App.StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Path_Rewind");
                        }
                        else
                        {
                            App.StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Path_Create");
                        }
                    }

                    //This is used for display purposes only.
                    bool trainPreviewerActive = ((PathLineDisplayModule)levelSection.PathDotDisplayModule).TrainPreviewerActive;
                    // Without the previewer, the full path goes to the dot display, drawn at the
                    // finger position.
                    if (trainPreviewerActive == false)
                        levelSection.PathDotDisplayModule.OnPathDragUpdate(dragTrain, trainMoves, mousePosition);
                    else
                    {
                        // Drops trainPieces.Count - 1 squares from the tip. For example, a 3-piece
                        // train with a 5-square path leaves 3 squares; the list never goes below
                        // empty.
                        List<int[]> previewTrainMoves = new List<int[]>(trainMoves);
                        for (int i = 0; i < dragTrain.trainPieces.Count - 1; i++)
                        {
                            if (previewTrainMoves.Count > 0)
                            {
                                previewTrainMoves.RemoveAt(previewTrainMoves.Count - 1);
                            }
                        }

                        Vector3 mouseOffset = Vector3.zero;
                        
                        if (previewTrainMoves.Count > 0)
                        {
                            int[] lastMoveCoord = previewTrainMoves[previewTrainMoves.Count - 1];
                            TileGrid gridRef = levelSection.sectionTileGrid;
                            int tileIndex = lastMoveCoord[0] - gridRef.offsetX + (lastMoveCoord[1] - gridRef.offsetY) * gridRef.width;
                            Vector3 trainLastWorldPos = Camera.main.WorldToScreenPoint(levelSection.WorldPositionForTile(lastMoveCoord[0], lastMoveCoord[1], true));
                            int[] finalTrainMove = trainMoves[trainMoves.Count - 1];
                            Vector3 mouseWorldPos = Camera.main.WorldToScreenPoint(levelSection.WorldPositionForTile(finalTrainMove[0], finalTrainMove[1], true));
                            mouseOffset = trainLastWorldPos + (Vector3)(mousePosition - mouseWorldPos);
                            mouseOffset.z = 0;
                        }
                        // The previewer receives the full path, while the dot display gets the
                        // shortened one. That shortened path is placed at the previewer's train
                        // head screen position with the previewer's tip offset applied.
                        levelSection.TrainMatchPreviewer.OnTrainLineChanged(levelSection.PathDotDisplayModule, dragTrain, trainMoves);
                        TMPCharacterManager trainMatchPreviewController = levelSection.TrainMatchPreviewer.TrainMatchPreviewController;
                        Vector3 trainMatchPreviewOffset = trainMatchPreviewController.GetOffsetForLinePathTip();
                        Vector3 trainMatchPreviewTrainHeadPos = trainMatchPreviewController.GetTrainHeadScreenPos();
                        ((PathLineDisplayModule)levelSection.PathDotDisplayModule).SetPathTipOffset(trainMatchPreviewOffset);
                        levelSection.PathDotDisplayModule.OnPathDragUpdate(dragTrain, previewTrainMoves, trainMatchPreviewTrainHeadPos);
                    }
                }
            }
        }
    }
}

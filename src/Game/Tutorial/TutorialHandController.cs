/*
 * Runs a looping tutorial hand demonstration along a list of points, and owns both the
 * TutorialHand instance and a Catmull-Rom trail mesh drawn behind it. ActivateHand places the hand
 * on the first point and plays its show clip while handBusy blocks movement. OnHandShowUpFinished
 * then clears that flag, and Update moves the hand one segment at a time, recording visited points
 * and rebuilding the trail in GameWorld mode. After the last point, Update hides the hand, the
 * mid-hide callback clears the trail, and the hide-finished callback calls ActivateHand again, so
 * the loop repeats until DisableHand or Cleanup. The owner must call Update and NotifyPausedState.
 */
using UnityEngine;
using System.Collections.Generic;
using Game.Tiles;
namespace Game.Tutorial
{
    public class TutorialHandController
    {
        /// <summary>
        /// Seconds per segment in GameWorld mode. UI mode uses twice this, 0.4 s.
        /// </summary>
        const float HandMovementBetweenTilesTime = 0.2f;
        const string tutorialHandPrefabPath = "Prefabs/Tutorial/TutorialHand";

        public TutorialHand tutorialHand;
        // The points that the hand will trace embedded in world space but local to the level space (world space of the prefabs)
        // in absolute coordinates

        List<Vector3> pathPoints;
        // The points that the hand has passed, used to draw the path line
        List<Vector3> pointsVisited;

        /// <summary>
        /// True while a show or hide clip plays. Update moves the hand only when this is false and
        /// the game is not paused. It starts true, so nothing moves before the first show clip
        /// ends.
        /// </summary>
        bool handBusy;

        /// <summary>
        /// The duration of one segment in seconds. It is the divisor that turns elapsed time into
        /// lerp progress.
        /// </summary>
        float currentHandMovementTime = 1f;

        /// <summary>
        /// Index of the point the hand is heading for. Each segment runs from the point before it,
        /// so the index starts at 1 and pathPoints needs at least two entries.
        /// </summary>
        int destinationPathPointIdx = 0;
        /// <summary>
        /// Seconds spent on the current segment. Any time past the end of a segment is carried into
        /// the next one.
        /// </summary>
        float curDestinationTime = 0.0f;

        /// <summary>
        /// Spline subdivisions per segment, passed to the trail renderer.
        /// </summary>
        int splineSegments = 8;

        Util.CatmullRomTrackLogic pathLine;
        LevelSection levelSection;
        /// <summary>
        /// Added to every path point when placing the hand, and subtracted again when recording
        /// visited points. The trail therefore follows the path itself rather than the offset hand.
        /// </summary>
        Vector3 handOffset;

        /// <summary>
        /// Builds the hand and the trail and leaves the hand inactive. Nothing shows until
        /// ActivateHand is called.
        /// </summary>
        public TutorialHandController(LevelSection levelSection)
        {
            this.levelSection = levelSection;
            InitTutorialHand();
            tutorialHand.gameObject.SetActive(false);
            handBusy = true;
        }

        void InitTutorialHand()
        {
            UnityEngine.Object tutorialHandPrefab = ResourcesUtility.Load(tutorialHandPrefabPath);
            if (tutorialHandPrefab != null)
            {
                GameObject tutorialHandObject = (GameObject)UnityEngine.Object.Instantiate(tutorialHandPrefab);
                if (tutorialHandObject != null)
                {
                    tutorialHand = tutorialHandObject.GetComponent<TutorialHand>();
                    tutorialHand.OnHandShowUpFinished += OnHandShowUpFinished;
                    tutorialHand.OnHandHideFinished += OnHandHideFinished;
                    tutorialHand.OnHandHideMidFinished += OnHandHideMidFinished;
                    // The hand's LateUpdate reads the grid and the HUD through matchLogic, so it
                    // is assigned right after instantiation.
                    tutorialHand.matchLogic = levelSection.sectionController.matchLogic;
                }
                else
                {
                    Debug.LogError("Could not instantiate Tutorial Hand object.");
                }
            }
            else
            {
                Debug.LogError("Could not find Tutorial Hand object prefab.");
            }

            // Runs even when the hand could not be created, so the trail object exists either way.
            InitHandPathRenderer();
        }

        void InitHandPathRenderer()
        {
            Material pathMaterial = ResourcesUtility.Load<Material>("Materials/Tutorial/TutorialHandPathMaterial");
            Material pathShadowMaterial = ResourcesUtility.Load<Material>("Materials/Tutorial/TutorialHandPathShadowMaterial");
            UnityEngine.Object linePrefab = ResourcesUtility.Load("Prefabs/Game/CatmullRomTrack");
            GameObject line = (GameObject)UnityEngine.Object.Instantiate(linePrefab);
            pathLine = line.GetComponent<Util.CatmullRomTrackLogic>();
            // The trail's up vector is the grid's negative forward axis. Its contact shadow sits
            // 0.2 units along the grid's negative right and negative up axes.
            pathLine.upVector = -levelSection.gridTransform.forward;
            pathLine.numSubdivisions = splineSegments;
            pathLine.lineThickness = 2.5f;

            pathLine.contactShadowOffset = -levelSection.gridTransform.right * 0.2f + -levelSection.gridTransform.up * 0.2f;
            pathLine.weldVertices = false;
            pathLine.GetComponent<MeshRenderer>().material = pathMaterial;
            pathLine.shadowMaterial = pathShadowMaterial;
        }

        public void Cleanup()
        {
            if (pathLine != null)
            {
                UnityEngine.Object.Destroy(pathLine.gameObject);
                pathLine = null;
            }


            if (tutorialHand != null)
            {
                UnityEngine.Object.Destroy(tutorialHand.gameObject);
                tutorialHand = null;
            }
        }

        /// <summary>
        /// Restarts the loop from the first point with a show clip. Update moves the hand only
        /// after OnHandShowUpFinished. The trail is shown and cleared only in GameWorld mode and is
        /// hidden otherwise.
        /// </summary>
        public void ActivateHand(List<Vector3> pathPoints)
        {
            this.pathPoints = pathPoints;
            Vector3 initialPosition = pathPoints[0] + handOffset;
            tutorialHand.gameObject.SetActive(true);
            tutorialHand.gameObject.transform.position = initialPosition;
            tutorialHand.ShowUp();

            destinationPathPointIdx = 1;
            handBusy = true;
            if (tutorialHand.HandMode == HandMode.GameWorld)
            {

                pathLine.gameObject.SetActive(true);
                pathLine.interpolatedStartOffset = 0;
                pathLine.interpolatedEndOffset = 0;
                pathLine.ClearMesh();
                pathLine.GetComponent<MeshRenderer>().sortingLayerName = "Text Overlays";
            }
            else
            {
                pathLine.gameObject.SetActive(false);
            }
            pointsVisited = new List<Vector3>();
            pointsVisited.Add(initialPosition - handOffset); // The initial position will be easing which is problematic for the initial curve, so use two initial points
            pointsVisited.Add(initialPosition - handOffset);
        }

        public void DisableHand()
        {
            tutorialHand.gameObject.SetActive(false);
            pathLine.ClearMesh();
            pathLine.gameObject.SetActive(false);
        }

        public void SetHandOffset(Vector3 offset)
        {
            handOffset = offset;
        }

        private void OnHandShowUpFinished()
        {
            handBusy = false;
        }

        /// <summary>
        /// Clears the trail partway through the hide clip, so the line is gone before the loop
        /// restarts.
        /// </summary>
        private void OnHandHideMidFinished()
        {
            if (pathLine != null)
            {
                pathLine.ClearMesh();
            }
        }
        /// <summary>
        /// Restarts at once with the same point list, so the demonstration keeps repeating.
        /// </summary>
        private void OnHandHideFinished()
        {
            handBusy = false;
            ActivateHand(pathPoints);
        }


        public void Update()
        {
            if (!handBusy && !paused)
            {
                curDestinationTime += Time.deltaTime;
                // Example: with 0.2 s segments and 0.25 s accumulated, t clamps to 1 and the hand
                // reaches the destination. The branch below then carries 0.05 s into the next
                // segment and places the hand at t = 0.25 on it.
                float t = curDestinationTime / currentHandMovementTime;
                t = Mathf.Clamp(t, 0f, 1f);

                tutorialHand.gameObject.transform.position = Vector3.Lerp(pathPoints[destinationPathPointIdx - 1] + handOffset, pathPoints[destinationPathPointIdx] + handOffset, t);
                // The last visited entry tracks the hand every frame. At t = 1 it is pinned
                // exactly on the destination point and a new entry is added, so the trail holds
                // one fixed point per reached destination plus the moving tip.
                pointsVisited[pointsVisited.Count - 1] = tutorialHand.gameObject.transform.position - handOffset;
                if (t == 1)
                {
                    destinationPathPointIdx++;
                    // Past the final point the timer and index reset and the hide clip takes over.
                    // handBusy keeps Update idle until the hide-finished callback calls
                    // ActivateHand.
                    if (destinationPathPointIdx >= pathPoints.Count)
                    {
                        curDestinationTime = 0f;
                        destinationPathPointIdx = 1;
                        handBusy = true;
                        tutorialHand.Hide();
                    }
                    else
                    {
                        // Only one segment boundary is crossed per frame, so a frame long enough
                        // to cover several segments still advances the index by one.
                        curDestinationTime -= currentHandMovementTime;
                        t = curDestinationTime / currentHandMovementTime;
                        tutorialHand.gameObject.transform.position = Vector3.Lerp(pathPoints[destinationPathPointIdx - 1] + handOffset, pathPoints[destinationPathPointIdx] + handOffset, t);
                        pointsVisited.Add(tutorialHand.gameObject.transform.position - handOffset);
                    }
                }

                // The trail mesh is rebuilt from all visited points every frame, only in GameWorld
                // mode.
                if (tutorialHand.HandMode == HandMode.GameWorld)
                {
                    pathLine.positionList = pointsVisited.ToArray();
                    pathLine.GenerateMesh();
                }
            }
        }

        /// <summary>
        /// Passes the mode on to the hand and picks the segment duration: 0.2 s in GameWorld, 0.4 s
        /// otherwise. Until this is called, a segment takes the default 1 s.
        /// </summary>
        public void SetHandMode(HandMode mode)
        {
            tutorialHand.SetHandMode(mode);
            if (mode == HandMode.GameWorld)
            {
                currentHandMovementTime = HandMovementBetweenTilesTime;

            }
            else
            {
                currentHandMovementTime = HandMovementBetweenTilesTime * 2f;
            }
        }

        bool paused = false;
        /// <summary>
        /// While paused, Update adds no elapsed time and the hand's Animator is frozen, so the hand
        /// resumes where it stopped.
        /// </summary>
        public void NotifyPausedState(bool paused)
        {
            this.paused = paused;

            tutorialHand.NotifyPausedState(paused);
        }

        /// <summary>
        /// Replaces the point list without resetting the current index. The new list must hold more
        /// than destinationPathPointIdx entries, because the next Update indexes it directly.
        /// </summary>
        public void UpdatePathPoints(List<Vector3> points)
        {
            pathPoints = points;
        }
    }
}

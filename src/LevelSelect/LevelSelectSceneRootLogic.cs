using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Events;

using UnityEngine.SceneManagement;
using Util;
using Game.Rewards;
using App;
using App.UI;

namespace LevelSelect
{
	// This class is instantiated by the LevelSelectLogic singleton class
	// It mainly exists to generate and setup the level buttons to the right
	// places and to act as a "Level Select"
	// this class is not a singleton, there'll be one instance per room
	public class LevelSelectSceneRootLogic : MonoBehaviour
	{
		public GameObject sharedObjects;
		
		// each scene will have this in their hierarchies
		public Camera sceneCamera;

		// camera pan points
		public BoxCollider cameraBoxPortrait;
		public BoxCollider cameraBoxLandscape;
		public BoxCollider cameraPanStopper;
		public Transform cameraFocalPoint;

		public GameObject pathNodesRoot;

		public Object levelSelectCanvasLandscapePrefab;
		public Object boosterSelectCanvasLandscapePrefab;
		public Object yesNoPromptLandscapePrefab;
		public Object rewardNotificationDialogPrefab;

		public GameObject levelIconPrefab;

		// runtime logic
		CanvasLogic levelSelectCanvas;

		List<Vector3> nodePositions;
		// new path expressed as list of points instead of a network of roads
		List<GameObject> levelButtons;

		// level select "scene" is a singleton but now consists of a *single room*
		App.RoomSequence currentRoom;

		bool initialized;

		// this is where we'll start parsing levels from and
		// roomID is the offset which will give us the level id for a particular room
		public int sceneRootID;

		// streak level
		GameObject streakObject;

		// progress indicator
		public GameObject buttonHighlight;
		public MapAvatarPointerLogic buttonHighlightLogic;

		// level gates
		// initialize with room ID
		// click the gate padlock if enough keys
		public PadlockLogic padlock;
		bool unlocked;
		bool levelButtonCountIsFixed = true;

		// flags indicating streaks
		private List<GameObject> flagObjects = new List<GameObject>();

		#region MonoBehaviour implementation

		void Awake()
		{
			if (LevelSelectLogic.Get() != null)
			{
				LevelSelectLogic.Get().RegisterLevelSelectSceneController(this);
			}
		}

		void Start()
		{
            
        }

		#endregion

		/// <summary>
		/// Builds this room's buttons, the avatar pointer, streak flags and the padlock, then
		/// focuses the camera. A second call returns at once, so later calls with another focus
		/// level change nothing.
		/// </summary>
		public void Initialize(int focusedLevelIdx, bool focusedScene)
		{
			Debug.Log("Focused level: " + focusedLevelIdx);

            Util.ScriptProfiler.Get().Measure("LevelSelectSceneRootLogic initialize");

			if (initialized)
            {
				Util.ScriptProfiler.Get().StopMeasure("LevelSelectSceneRootLogic initialize");
				return;
            }				

			initialized = true;

			// Shared objects stay active only in the focused room, so each room's copy is not
			// shown twice.
			if ( false == focusedScene )
            {
				// disable all shared objects
				sharedObjects.SetActive(false);
            }			

			Dictionary<int, int> level2nodeIdx;
			RoomSequence currentRoom;
			int startIdx;
			string roomOidStr;
			if(StaticGameData.TryGetLevelInfo(focusedLevelIdx, out currentRoom, out startIdx, out roomOidStr))
			{
				this.currentRoom = currentRoom;

				GenerateLevelButtons(currentRoom);
                // identify the offset for this particular room inside the level list
                int localFocusedLevelIdx = focusedLevelIdx - startIdx;
                // The mapping's keys start at the local index, so a key equals the global index
                // only when the focused level is the room's first level.
                InitializeLevelButtons(localFocusedLevelIdx, out level2nodeIdx, out nodePositions);

				if(focusedScene)
                {
					InitializeProgressIndicator();
					// startIdx is a global level offset used here as a button index, so it stays
					// in range only while it is below the room's button count.
					LevelMarkerLogic previousMarker = levelButtons[startIdx].GetComponent<LevelMarkerLogic>();

					buttonHighlightLogic.SetPosition(previousMarker.transform.position);
					LevelSelectLogic.Get().ActivePointer = buttonHighlightLogic;
					LevelSelectLogic.Get().ActivePointer.SetOldLevelMarker(previousMarker);
                }				

				InitializeStreaks();
				InitializeGatePadlock();

				int oldIdx = -1;
				int newIdx = -1;

				// A transition is only animated when the last play session asked for one.
				// Otherwise the camera just centres on the focused level.
				bool displayTransition = (null != StaticGameData.lastPlaySession && true == StaticGameData.lastPlaySession.displayTransition) ? true : false;
				int oldLocalLevelIdx = (true == displayTransition) ? 
									   StaticGameData.lastPlaySession.lastPassedLevel : focusedLevelIdx;

				if (false == displayTransition)
				{
					if (level2nodeIdx.ContainsKey(focusedLevelIdx))
					{
						oldIdx = level2nodeIdx[focusedLevelIdx];
					}

					// A pending gate unlock takes the camera instead, and the check at the end of
					// this method moves it to the padlock.
					if (true == focusedScene &&
						-1 != oldIdx &&
						-1 == StaticGameData.pendingGateUnlockID) // request to unlock gate
					{
						FocusCameraOnNode(oldIdx);
					}
				}
				else
				{
					if( null != StaticGameData.lastPlaySession && 
						level2nodeIdx.ContainsKey(StaticGameData.lastPlaySession.lastPassedLevel))
					{
						oldIdx = level2nodeIdx[StaticGameData.lastPlaySession.lastPassedLevel];
						FocusCameraOnNode(oldIdx);
					}

					int newLocalLevelIdx = StaticGameData.CurrentProgressData.lastPlayedLevelIdx;

					if (level2nodeIdx.ContainsKey(newLocalLevelIdx))
					{
						newIdx = level2nodeIdx[newLocalLevelIdx];

						// The index is clamped to the last node, so the camera target stays inside
						// the node list.
						LevelSelectLogic.Get().NextCameraTarget = nodePositions[Mathf.Min(newIdx, nodePositions.Count - 1)];

						// set old level marker
						int marker_idx = newLocalLevelIdx - localFocusedLevelIdx;
						// Subtracting the local focus index gives the button position, assuming
						// the mapping keys were built from that same offset.
						LevelMarkerLogic previousMarker = levelButtons[marker_idx].GetComponent<LevelMarkerLogic>();
						LevelSelectLogic.Get().ActivePointer.SetNewLevelMarker(previousMarker);
					}

					// trigger animation if there are new levels to animate between
					if (-1 != oldIdx && -1 != newIdx)
					{
						List<Vector3> nodeList;
						RetrieveSubptahFromLevelPath(nodePositions[oldIdx], nodePositions[newIdx], out nodeList);
						// The closest points on the spline can differ from the marker positions,
						// so both ends are pinned to the exact node positions.
						nodeList[0] = nodePositions[oldIdx];
						nodeList[nodeList.Count - 1] = nodePositions[newIdx];
						buttonHighlightLogic.SetPathAnimation(nodeList);
					}
					else if (-1 != oldIdx && -1 == newIdx)
					{
						// A new level outside this room cannot be reached along this room's path,
						// so the pointer fades out and back in.
						buttonHighlightLogic.SetCrossfadeAnimation();
					}
				}

				// Runs after the node focus above, so a pending unlock of this room's gate leaves
				// the camera on the padlock.
				if (StaticGameData.pendingGateUnlockID == sceneRootID)
				{
					LevelSelectLogic.Get().FocusCameraOnPosition(padlock.transform.position);
				}

			}
			else
			{
				Debug.LogError("Could not find level with ID " + focusedLevelIdx);
			}

			Util.ScriptProfiler.Get().StopMeasure("LevelSelectSceneRootLogic initialize");
		}

		/*
         * LEVEL SELECT LOGIC
         */
		public void ConfigurePadlock(int keysTotal, int keysToUnlock, bool hardGateEnabled, UnityAction onUnlock)
		{
			if(null != padlock)
			{
				int uiLayer = LevelSelectLogic.Get().GetUILayer();

				padlock.Initialize(
					keysTotal,
					keysToUnlock,
					UIManager.Instance.FindUICameraForLayer(uiLayer),
					Camera.main,
					onUnlock
					);

				padlock.gameObject.ReplaceLayerRecursively(padlock.gameObject.layer, uiLayer);

				// padlock is hidden when a gate is below threshold
				// disable / enable to allow gate transition
				padlock.gameObject.SetActive(hardGateEnabled);
			}

			// this collider blocks player camera pan
			// for now, the only exception to this is the very last room
			// since there's no other gate after it
			this.cameraPanStopper.enabled = hardGateEnabled || (sceneRootID == StaticGameData.roomMetadata.rooms.Count - 1);
        }

		void FocusCameraOnNode(int focusedNodeIdx)
        {
			LevelSelectLogic levelSelectLogic = LevelSelectLogic.Get();
			
			// The upper check uses >=, so an index equal to Count passes and goes out of range.
			if (0 <= focusedNodeIdx &&
				nodePositions.Count >= focusedNodeIdx)
			{
				levelSelectLogic.FocusCameraOnPosition(nodePositions[focusedNodeIdx]);
			}
			else
			{
				levelSelectLogic.FocusCameraOnPosition(nodePositions[0]);
			}
		}

		void InitializeProgressIndicator()
		{
			GameObject obj = UIManager.Instance.UIPrefabs[UIPrefabKey.LevelButtonHighlight];
			this.buttonHighlight = gameObject.SpawnUIElement(obj);
			this.buttonHighlightLogic = buttonHighlight.GetComponent<MapAvatarPointerLogic>();
			this.buttonHighlightLogic.SetColor(Color.white);
		}

		/// <summary>
		/// Node indices follow the order of children: first the path markers, then the level
		/// buttons. So a button's node index is its offset after all the markers.
		/// </summary>
		void InitializeLevelButtons(int startIdx, out Dictionary<int, int> level2nodeIdx, out List<Vector3> nodePositions)
		{
			level2nodeIdx = new Dictionary<int, int>();
			nodePositions = new List<Vector3>();

			int nodeIdx = 0;
			int currentIdx = 0;
			int finalNodeIdx = -1;

			foreach (Transform child in pathNodesRoot.transform)
			{
				NextMarkerLogic nextMarker = child.GetComponent<NextMarkerLogic>();

				if (nextMarker != null)
				{
					// finalNodeIdx moves forward only while the markers are consecutive and
					// flagged, following the first unbroken run.
					if (nextMarker.nextMarker && finalNodeIdx == nodeIdx - 1)
						finalNodeIdx = nodeIdx;

					nodePositions.Add(child.position);
					nodeIdx++;
				}
			}

			foreach (GameObject btnObject in levelButtons)
			{
				Transform child = btnObject.transform;

				LevelMarkerLogic LevelMarker = child.GetComponent<LevelMarkerLogic>();
				if (LevelMarker != null)
				{
					LevelMarker = levelButtons[currentIdx].GetComponent<LevelMarkerLogic>();

					nodePositions.Add(child.position);

					// startIdx is the room-local focus index, so levelIdx is this button's index
					// counted from that offset.
					int levelIdx = startIdx + currentIdx;
					// levelIdx is the index of a level button relative to the whole level list for a particular
					// campaign instance

					// generate mapping from local level idx to node idx (for all node positions)
					// used to perform local path animations
					level2nodeIdx[levelIdx] = nodeIdx;

					App.RoomMetadata.LevelAttributes attr = StaticGameData.roomMetadata.GetLevelAttributes(levelIdx);

					if(null != attr)
					{
						bool hasKey = false;
						int numStars = 0;
						int playerScore = -1;
						if (false == attr.unavailable)
						{
							// Records the last available node. Unavailable levels keep their
							// defaults: 0 stars, no key, score -1.
							finalNodeIdx = nodeIdx;

							Game.LevelProgressData progressData = StaticGameData.GetLevelProgressData(levelIdx);

							if (null != progressData)
							{
								numStars = progressData.numStars;
								hasKey = progressData.key;
								playerScore = progressData.score;
							}
						}

						// init level with its local idx (local to room level list)
						LevelMarker.Initialize(levelIdx,
											   playerScore,
											   numStars,
											   (levelIdx + 1).ToString(),
											   attr.unavailable,
											   hasKey);

						// tutorial: set star count to 0 & skins to game tutorial for levels with index less than 2
						// to override results from progress manager (in 1-1 and 1-2, some level markers can be initializedbefore a tutorial introduction)
						if (Game.Tutorial.TutorialController.IsLevelInitialGameTutorial(levelIdx) == true)
						{
							LevelMarker.EnableStarIndicator(false);
							LevelMarker.EnableBlueSkin(true);
						}
					}

					currentIdx++;
					nodeIdx++;
				}
			}
		}

		/// <summary>
		/// Returns the spline control points between the two positions' closest points, with both
		/// of those points added at the ends. If the start segment is not before the end segment,
		/// only the two end points are returned.
		/// </summary>
		void RetrieveSubptahFromLevelPath(Vector3 positionStart, Vector3 positionEnd, out List<Vector3> nodeList)
		{
            nodeList = new List<Vector3>();
            CatmullRomTrackLogic logic = RetrieveCatmullPath();

            int oldSegmentIdx, oldPointInSegmentIdx;
		    Vector3 oldPoint = logic.GetClosestPointOnPathToPoint(positionStart, out oldSegmentIdx, out oldPointInSegmentIdx);

		    int newSegmentIdx, newPointInSegmentIdx;
		    Vector3 newPoint = logic.GetClosestPointOnPathToPoint(positionEnd, out newSegmentIdx, out newPointInSegmentIdx);
			
            nodeList.Add(oldPoint);
            for (int i = oldSegmentIdx; i < newSegmentIdx; i++)
            {
                nodeList.Add(logic.positionList[i]);
            }
            nodeList.Add(newPoint);
        }

		void InitializeStreaks()
		{
            App.WinningStreakInfo currentStreak = StaticGameData.CurrentProgressData.currentStreakInfo;

			// streak must fit in the room
            if (currentStreak != null && currentStreak.roomName.Equals(currentRoom.name))
			{
                GameObject streakPathObject = UIManager.Instance.UIPrefabs[UIPrefabKey.StreakPath];
                
                List<Vector3> nodeList;
                WinningStreak sourceStreak = currentRoom.streaks[currentStreak.streakIndex];

                Debug.Log("currentStreak.streakProgress: " + currentStreak.streakProgress);
                // The streak is finished when its progress reaches one past the end level. For
                // example, start 4 and end 6 finish at progress 3. The reward then fires, and the
                // streak is discarded instead of drawn.
                if ((sourceStreak.streakStart + currentStreak.streakProgress) == (sourceStreak.streakEnd + 1))
                {
                    ADRewardManager.Get().CheckRewardEvent(ADRewardEventType.StreakCompleted);
                    StaticGameData.CurrentProgressData.DiscardCurrentStreak();
                }
                else
                {
                    Vector3 streakStart = GetLevelButtonForIdx(sourceStreak.GetStartIndexOnMap()).transform.position;
                    Vector3 streakEnd = GetLevelButtonForIdx(sourceStreak.GetEndIndexOnMap()).transform.position;

                    RetrieveSubptahFromLevelPath(streakStart, streakEnd, out nodeList);

                    streakObject = gameObject.SpawnUIElement(streakPathObject);
                    // The path mesh is offset by the room track's parent, so it lines up with the
                    // room's own spline.
                    streakObject.transform.localPosition = RetrieveCatmullPath().transform.parent.localPosition;
                    streakObject.GetComponent<CatmullRomTrackLogic>().positionList = nodeList.ToArray();
                    streakObject.GetComponent<CatmullRomTrackLogic>().GenerateMesh();
                }
            }

            // areas on a map which will be marked with a flag (the target indicator)
            Debug.Log("Generating streaks for room: " + this.currentRoom.name);
            Debug.Log("Current room streak count: " + this.currentRoom.streaks.Count);
            for(int i = 0; i < this.currentRoom.streaks.Count; i++)
			{
                WinningStreak streak = this.currentRoom.streaks[i];

				// Flags are only placed for streaks whose reward has not been earned yet.
				if(StaticGameData.CurrentProgressData.IsStreakRewardEarned(this.currentRoom.name, i))
				{
					continue;
                }

				GameObject startPrefab = UIManager.Instance.UIPrefabs[UIPrefabKey.StreakStartFlag];
				GameObject endPrefab = UIManager.Instance.UIPrefabs[UIPrefabKey.StreakEndFlag];

				Debug.Log("Streak: " + streak.streakStart + " -> " + streak.streakEnd);

				GameObject streakStartAnchorNode = GetLevelButtonForIdx(streak.GetStartIndexOnMap());
				GameObject streakEndAnchorNode = GetLevelButtonForIdx(streak.GetEndIndexOnMap());

				flagObjects.Add(gameObject.SpawnUIElementAsChild(startPrefab, streakStartAnchorNode));
				flagObjects.Add(gameObject.SpawnUIElementAsChild(endPrefab, streakEndAnchorNode));
			}
		}

		void InitializeGatePadlock()
		{
			int keyAmount = StaticGameData.CurrentProgressData.GetTotalKeysEarned();
			// Indexed by room ID, so the threshold list needs an entry for every room.
			int keyThreshold = StaticGameData.baseGamePrefs.hardGatesThresholds[this.sceneRootID];

			// to keep things simpler, we keep the player at a place where it
			// can either swipe freely until the final room or, when having surpassed
			// progress gate threshold, until the start of the next room
			bool hardGateEnabled = StaticGameData.pendingGateUnlockID == this.sceneRootID ||
								  !(StaticGameData.roomMetadata.GetGateProgressIndex() > this.sceneRootID);
			ConfigurePadlock(keyAmount, keyThreshold, hardGateEnabled, null);
		}

		IEnumerator GameOver(float delay)
        {
			yield return new WaitForSeconds(delay);

			StaticGameData.menuLoaderSceneName = "AmbitiousStreet";
			SceneLoadTimeDebugger.Get().OnSceneLoadStart("LoaderMenuScene");
			SceneManager.LoadScene("LoaderMenuScene");
		}

		void GenerateLevelButtons(RoomSequence room)
        {
			levelButtons = new List<GameObject>();

			// In fixed mode the buttons are the LevelMarkerLogic children already placed in the
			// scene. Otherwise buttons are spread between those anchors, one per level in the
			// room.
			if (true == this.levelButtonCountIsFixed)
			{
				for (int i = 0; i < pathNodesRoot.transform.childCount; i++)
				{
					Transform child = pathNodesRoot.transform.GetChild(i);
					if (child.GetComponent<LevelMarkerLogic>() != null)
					{
						levelButtons.Add(child.gameObject);
					}
				}
			}
			else
            {
				List<Vector3> labelNodePositionList = new List<Vector3>();
				// find external point anchors from the map to levels
				for (int i = 0; i < pathNodesRoot.transform.childCount; i++)
				{
					Transform child = pathNodesRoot.transform.GetChild(i);
					if (child.GetComponent<LevelMarkerLogic>() != null)
					{
						labelNodePositionList.Add(child.position);
					}
				}
				int anchorPointsCount = labelNodePositionList.Count;

				// create as many levels as in the Room asset.
				// instantiate them with positions interpolated between externally set anchor points
				for (int i = 0; i < room.levels.Count; i++)
				{
					GameObject newLevelLabel = GameObject.Instantiate(this.levelIconPrefab);
					newLevelLabel.transform.parent = this.pathNodesRoot.transform;

					// A room with one level divides by zero here, which gives NaN.
					float progress = (float)i / (room.levels.Count - 1);
					float actualAnchorIdx = Mathf.Max(0.0f, progress * anchorPointsCount);
					int minAnchorIdx = Mathf.Max(0, 
												 Mathf.Min(Mathf.FloorToInt(actualAnchorIdx), anchorPointsCount - 1));
					int maxAnchorIdx = Mathf.Max(0, 
												 Mathf.Min(Mathf.CeilToInt(actualAnchorIdx), anchorPointsCount - 1));

					Vector3 anchor1 = labelNodePositionList[minAnchorIdx];
					Vector3 anchor2 = labelNodePositionList[maxAnchorIdx];

					Vector3 levelPosition = anchor1;
					if( minAnchorIdx != maxAnchorIdx)
                    {
						levelPosition = Vector3.Lerp(anchor1, 
													 anchor2, 
													 actualAnchorIdx - minAnchorIdx - (1.0f / room.levels.Count) * i);
					}

					newLevelLabel.transform.position = levelPosition;

					levelButtons.Add(newLevelLabel);
				}
			}
        }

		public GameObject GetLevelButtonForIdx(int idx) 
        {
            // Out-of-range indices are clamped to the first or last button, so a streak that runs
            // past the room is anchored at its edge.
            idx = Mathf.Clamp(idx, 0, this.levelButtons.Count - 1);
			return levelButtons[idx];
		}

		public CatmullRomTrackLogic RetrieveCatmullPath()
        {
			// Takes the first track found under the path root's parent. The streak path and avatar
			// subpaths depend on that being the room's main track.
			return pathNodesRoot.transform.parent.GetComponentInChildren<CatmullRomTrackLogic>() as CatmullRomTrackLogic;
		}
		
		/// <summary>
		/// Pooled objects are despawned, not destroyed, so they can be reused when the room is
		/// rebuilt.
		/// </summary>
		public void OnDestroy()
        {
			if(null != streakObject)
            {
				streakObject.Despawn();
            }
			streakObject = null;

			if (null != buttonHighlight)
            {
				buttonHighlight.Despawn();
            }
			buttonHighlight = null;

			foreach(GameObject flag in flagObjects)
            {
				flag.Despawn();
            }
			flagObjects.Clear();
		}
	}
}

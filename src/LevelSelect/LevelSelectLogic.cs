/*
 * Drives the level-select map. It picks which level to focus from saved progress, loads the room
 * scenes additively, and builds one camera from the focused room's scene camera. That camera pans
 * along per-room camera paths, and the current room changes as the camera crosses transit areas.
 * Update waits for asset bundles and the common controller, calls LoadRooms once, then waits until
 * each room scene has registered through RegisterLevelSelectSceneController, which starts the
 * post-level return sequence. Marker taps open booster select or launch a level, and leaving fades
 * out, then polls until the loader scene is preloaded.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using Util.Tweens;
using App.Purchases;
using Game.Tutorial;
using Game.Social;
using App;
using Audio;
using FMODUnity;
using Game.UI;

using Game;
using Game.Rewards;

using App.UI;
using Util;
using Game.Statistics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.IO;
using Facebook.Unity;

namespace LevelSelect
{
	public class LevelSelectLogic : MonoBehaviour
	{
		public Object levelSelectCanvasLandscapePrefab;
		public GameObject boosterSelectCanvasLandscapePrefab;
		public Object yesNoPromptLandscapePrefab;

		public Object rewardNotificationDialogPrefab;
		public Object streakNotificationDialogPrefab;

		public Object tutorialCanvasPortraitPrefab;
		public Object tutorialCanvasLandscapePrefab;

		public Object settingsCanvasPrefab;

		private Object keyIndicatorInstance;

		public Object tutorial3DContentPrefab;
		public Object tutorialVignettePrefab;
		public Material levelButtonVignetteMaskMat;
		public Material levelObjectivesVignetteMaskMat;
		public GameObject tutorialUITapHandPrefab;
		public GameObject tutorialUITapZonePrefab;

		private TutorialController tutorialCtrl = null;

		/// <summary>
		/// Delay before a tutorial-driven launch or play click. Only TutorialUpdate advances it
		/// each frame, so its finish callback fires from Update.
		/// </summary>
		private Tweener firstExpTutoDelay;

		/// <summary>
		/// PlayerPrefs keys that mark tutorials as done. The first two are checked with HasKey and
		/// the gifting one with GetInt against 1. OnConfirmEraseAllData deletes all PlayerPrefs, so
		/// these tutorials can show again after an erase.
		/// </summary>
		private static readonly string LevelSelectFirstExpTutoKey = "LevelSelectFirstExpTutoComplete";
		private static readonly string LevelSelectFirstExtGoalsTutoKey = "LevelSelectFirstExtGoalsTutoComplete";
		private static readonly string GiftingTutoKey = "GiftingTutoComplete";

		public Object vmLandscapeUI;
		public Object vmPrefab;

		/// <summary>
		/// Set by OnOverlayOpen and cleared by OnOverlayClose. While it is true, OnClick ignores
		/// map taps and the erase-data button does nothing.
		/// </summary>
		private bool haveOpenOverlay = false;
		
		/// <summary>
		/// Invoked with the current room whenever the room changes, and once at startup through
		/// InitializeKeyList. LoadRooms assigns the ambient-sound handler with = and SpawnUI later
		/// adds the canvas handler with +=, so that order must be kept or the canvas handler is
		/// lost.
		/// </summary>
		private UnityAction<App.RoomSequence> OnRoomChange;

		private CanvasLogic levelSelectCanvas;

		private Camera mainCamera;
		private PanningCameraControls cameraControls = new PanningCameraControls();
		private Plane[] mainCameraPlanes = new Plane[6];
		/// <summary>
		/// Reused buffer for RaycastNonAlloc in CheckCameraTransitArea. A ray crossing more than 32
		/// colliders reports only 32 of them.
		/// </summary>
		private RaycastHit[] areaTransitHits = new RaycastHit[32];
		private CanvasLogic tutorialUI;
     
		private CanvasLogic vmShopUI;
		private CanvasLogic preLevelUI;
		private CanvasLogic settingsUI;

		private CanvasLogic coinsGemsVMOverlay = null;
		private CanvasLogic giftingUI = null;

		private AsyncOperation loadingProgress = null;
		
		/// <summary>
		/// Set when CheckForPanningStopper has pushed the camera back from a stopper. While set and
		/// still moving toward it, the camera snaps back to lastPanBlockPos each frame. It is
		/// cleared on moving away, on a disabled stopper and on orientation change.
		/// </summary>
		private bool panningBlocked = false;
		private Vector3 lastPanBlockPos = Vector3.zero;

		/// <summary>
		/// Count of nested input locks. AddLockInput disables touch input and makes the dim panel
		/// block raycasts, and input returns only when RemoveLockInput brings the count to zero.
		/// PostRoomLoadInitialization sets it to 1 and the release at the end of AnimateFadeIn
		/// balances that.
		/// </summary>
		private int lockInput = 0;

		/// <summary>
		/// Assigned from outside this class. The return sequence and GetLevelStatsTweener read its
		/// old and new level markers with no null check, so it must be set before the last room
		/// scene registers.
		/// </summary>
		private MapAvatarPointerLogic activePointer = null;
		public MapAvatarPointerLogic ActivePointer {
			get { return activePointer; }
			set { activePointer = value; }
		}

		/// <summary>
		/// Returned by Get. Awake overwrites it, so it refers to the most recently awakened
		/// instance; CheckCameraTransitArea reaches neighbor controllers through it.
		/// </summary>
		private static LevelSelectLogic instance;
		public static LevelSelectLogic Get()
		{
			return instance;
		}
		
		/// <summary>
		/// Runs before any room scene loads. It prepares UI pools, the singleton and static game
		/// data, then decides focusedLevelIdx, which LoadRooms uses to pick the room chain.
		/// HandleRoomProgress runs before focus is chosen, so its change to lastPlayedLevelIdx
		/// feeds that choice.
		/// </summary>
		void Awake()
		{
			UIManager uiManager = UIManager.Instance;
			uiManager.InitializeUIPools();

			ScriptProfiler.Get().Measure("LevelSelectLogic awake");
			
			mainCameraPlanes = new Plane[6];
			
			LevelSelectCommonController commonController = LevelSelectCommonController.Get();
			instance = this;
			sceneControllers = new List<LevelSelectSceneRootLogic>();
			initialScenePositions = new Dictionary<LevelSelectSceneRootLogic, Vector3>();
						
			StaticGameData.InitializeGameDataOnce();
			StaticGameData.roomMetadata.UpdateLevelAvailabilities();

			int maxAvailableLevel = StaticGameData.roomMetadata.GetLastAvailableLevelIndex();
			HandleRoomProgress(maxAvailableLevel);			

			bool shouldShowTransition = false;
			// The return transition is turned off when the last passed level is already the
			// recorded last played one, or when progress was just reset. The reset flag is then
			// consumed, so it affects only this entry.
			if(StaticGameData.lastPlaySession != null)
			{
				if(StaticGameData.lastPlaySession.lastPassedLevel == StaticGameData.CurrentProgressData.lastPlayedLevelIdx ||
				   StaticGameData.CurrentProgressData.recentlyReset)
				{
					StaticGameData.lastPlaySession.displayTransition = false;
				}
			}						
			StaticGameData.CurrentProgressData.recentlyReset = false;

			shouldShowTransition = ShouldShowLevelMarkerTransition();
			sceneLoadMode = SceneLoadMode.All;
			
			// A pending gate ID at or above the gate progress index is dropped. Example: progress
			// index 2 with pending 2 becomes -1, while pending 1 is kept and marks a hard gate to
			// unlock.
			if (StaticGameData.roomMetadata.GetGateProgressIndex() <= StaticGameData.pendingGateUnlockID)
				StaticGameData.pendingGateUnlockID = -1;
			bool unlockedHardGate = StaticGameData.pendingGateUnlockID != -1;
			
			// When a marker transition or gate unlock will play, focus goes to the level just
			// passed; otherwise it goes to the last played level. Example: lastPassedLevel 7 and
			// lastPlayedLevelIdx 8 with a transition give focus 7.
			focusedLevelIdx = (shouldShowTransition || unlockedHardGate) && StaticGameData.lastPlaySession != null ? StaticGameData.lastPlaySession.lastPassedLevel : StaticGameData.CurrentProgressData.lastPlayedLevelIdx;

			Debug.Log("Last played level idx: " + StaticGameData.CurrentProgressData.lastPlayedLevelIdx);

			RoomMetadata.LevelAttributes levelAtts = StaticGameData.roomMetadata.GetLevelAttributes(focusedLevelIdx);

			Debug.Log("Last available index: " + maxAvailableLevel);
			// An unavailable focused level falls back to the last available one, and a level with
			// no attributes falls back to 0. Both cases write back into progress, so code reading
			// lastPlayedLevelIdx agrees with the focus.
			if (levelAtts != null)
			{
				if (levelAtts.unavailable)
				{
					focusedLevelIdx = maxAvailableLevel;
					StaticGameData.CurrentProgressData.lastPlayedLevelIdx = focusedLevelIdx;
				}
			}
			else
			{
				focusedLevelIdx = 0;
				StaticGameData.CurrentProgressData.lastPlayedLevelIdx = 0;
			}

			ScriptProfiler.Get().StopMeasure("LevelSelectLogic awake");

			// Starts with no tracked dialog. Gifting and booster-select openings update it, and
			// ForceReloadLevelSelect hands it to StaticGameData so the dialog can reopen after the
			// reload.
			lastDialog = new LastOpenedDialog() { type = TrackedDialogType.None };
			lastDialog.type = TrackedDialogType.None;
		}

		/// <summary>
		/// With a gate unlock pending for room N and a room N+1 present, points lastPlayedLevelIdx
		/// at room N+1's first level. It skips this when a streak is active but not completed, or
		/// when that first level is past lastAvailableIndex. Example: pending 0, three rooms, room
		/// 1 starting at level 20 and 25 last available give 20. Pending -1 or the last room's ID
		/// changes nothing.
		/// </summary>
		private void HandleRoomProgress(int lastAvailableIndex)
		{			
			int lastGatedProgress = StaticGameData.pendingGateUnlockID;
			
			bool streakIsCompleted = StaticGameData.CurrentProgressData.IsCurrentStreakCompleted();
			// had an active streak BUT it wasn't completed
			bool hadIncompleteStreak = StaticGameData.CurrentProgressData.currentStreakInfo != null && !streakIsCompleted;

			if (lastGatedProgress >= 0 && lastGatedProgress < (StaticGameData.roomMetadata.rooms.Count - 1))
			{		
				RoomSequence room = StaticGameData.roomMetadata.rooms[lastGatedProgress + 1];
				if (!hadIncompleteStreak)
				{
					int firstLevelIdx = StaticGameData.roomMetadata.GetFirstLevelForRoom(room);
					if (firstLevelIdx <= lastAvailableIndex)
						StaticGameData.CurrentProgressData.lastPlayedLevelIdx = firstLevelIdx;
				}
			}
		}
		
		/// <summary>
		/// Starts store setup, the gifting inventory fetch and the asset-bundle state check. Update
		/// does nothing until the bundles report ready.
		/// </summary>
		private void Start()
		{
			StoreController.TryInitialize();
			GiftingManager.Instance.FetchInventory();
			AssetBundleManager.Instance.CheckAssetBundleState();
		}

		/// <summary>
		/// Called once from Update when the common controller exists. It resolves the focused level
		/// to its room and builds the prev/cur/next chain with no controllers yet;
		/// RegisterLevelSelectSceneController fills them in later. It then starts the scene loads,
		/// spawns UI and runs post-load setup. If the level cannot be resolved, only an error is
		/// logged and the chain stays unset.
		/// </summary>
		private void LoadRooms()
		{						
			RoomSequence activeRoom;
			int activeLevelIdx;
			string activeLevelName;
					
			if (StaticGameData.TryGetLevelInfo(focusedLevelIdx, out activeRoom, out activeLevelIdx, out activeLevelName))
			{
				focusedRoomSequence = activeRoom;
				
				curRoom = new RoomChainNode(activeRoom);								
				prevRoom = new RoomChainNode(StaticGameData.GetPreviousRoom(curRoom.room));
				nextRoom = new RoomChainNode(StaticGameData.GetNextRoom(curRoom.room));
				
				LoadEntryScenes();
			}
			else
			{
				Debug.LogError("Could not find level with ID " + focusedLevelIdx);
			}
			
			// Assigned with = before SpawnUI adds the canvas handler with +=; reversing the two
			// would discard the canvas handler.
			OnRoomChange = delegate(App.RoomSequence roomSeq) { AmbientSoundController.Get().SetLocation(roomSeq); };
			
			SpawnUI();
			FMODManager fmodMan = StaticGameData.FMODManager;
			
			// Place all audio sources after the fmod manager is initialized

			AmbientSoundController.Get().Init();						
			// Kept so Update can spot an orientation change by comparison.
			orientation = UIManager.Instance.CurrentOrientation;			
			playerStatsCtrl = PlayerStatsController.Get();
			
			PostRoomLoadInitialization();
		}

		/// <summary>
		/// Sets up projection, map music and screen sleep, fires the first room-change notification
		/// and locks input. Input stays locked until the fade-in ends. That happens right away here
		/// when preplaceAssetsInCameraView is off; when it is on, HandleLevelSelectShowDelay first
		/// counts its warmup frames.
		/// </summary>
		private void PostRoomLoadInitialization()
		{
			LoaderSceneManager.Get().SetActiveScene();
			
			GlobalProjectorManager.Get()._fixedProjectionCameraSize = true;
			GlobalProjectorManager.Get()._projectionCameraSize = 40.0f;
			GlobalProjectorManager.Get().projectionZoomLevels = new List<float>{ 1.0f, 1.0f };
						
			MusicController.Get().Play(MusicController.MusicType.Map, false);
			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			InitializeKeyList();

			// Disabling input and then forcing the count to 1 means exactly one RemoveLockInput,
			// the one at the end of AnimateFadeIn, turns input back on.
			SetActiveInputOnTransition(false);
			lockInput = 1;
			
			if (preplaceAssetsInCameraView)
			{
				if (!levelSelectCanvasLogic.Model.inStreet)
					ForceGraphicsUpload();
			} 
			else
			{
				Shader.WarmupAllShaders();
				StartFadeIn();
			}

			SceneCrawler.Get().OnLevelSelectSceneEntered(this);

			playerStatsCtrl.OnLevelSelectedEntered();
		}

		/// <summary>
		/// Snaps both the current and target distance to the current room's orientation-dependent
		/// value, leaving LerpCameraDistToTargetDist nothing to interpolate.
		/// </summary>
		private void SetCameraDistFromRoomData()
		{
			if (curRoom.cameraConfig != null)
			{
				curCamDistToPath = curRoom.cameraConfig.GetDistanceToPathBasedOnOrientation();				
				curCamTargetDistToPath = curCamDistToPath;
			}
		}

		/// <summary>
		/// Starts an interpolation toward the given room's distance. The old target becomes the
		/// start and the travel direction is kept, with forward meaning toward the next room. An
		/// unchanged distance is skipped so a running interpolation keeps its range.
		/// camDistTargetRoom lets OnOrientationChanged rebuild the target.
		/// </summary>
		private void SetCameraDistTargetFromRoomData(bool forward, RoomChainNode room)
		{
			if (room.cameraConfig != null)
			{
				float nextDist = room.cameraConfig.GetDistanceToPathBasedOnOrientation();
				if (nextDist == curCamTargetDistToPath)
					return;

				camTargetLerpDirection = forward ? 1.0f : -1.0f;
				prevCamTargetDistToPath = curCamTargetDistToPath;
				curCamTargetDistToPath = nextDist;
				camDistTargetRoom = room;
			}
		}

		/// <summary>
		/// Moves the distance in proportion to horizontal camera travel since last frame, not to
		/// time, then clamps it between the old and new target. Example: old target 20, target 30,
		/// forward, speed 0.8, camera moved +5 in x: the distance grows by 4. Panning back 5
		/// shrinks it by 4, and it never leaves 20 to 30.
		/// </summary>
		private void LerpCameraDistToTargetDist()
		{
			if (curCamDistToPath == curCamTargetDistToPath)
				return;

			float dif = mainCamera.transform.position.x - prevCamPos.x;
			curCamDistToPath += dif * camDistUpdateSpeed * camTargetLerpDirection * Mathf.Sign(curCamTargetDistToPath - prevCamTargetDistToPath);
			if(prevCamTargetDistToPath < curCamTargetDistToPath)
				curCamDistToPath = Mathf.Clamp(curCamDistToPath, prevCamTargetDistToPath, curCamTargetDistToPath);
			else if(prevCamTargetDistToPath > curCamTargetDistToPath)
				curCamDistToPath = Mathf.Clamp(curCamDistToPath, curCamTargetDistToPath, prevCamTargetDistToPath);
		}

		// Keys off current room
		private void LoadEntryScenes()
		{					
			// Each room scene loads additively with activation held back.
			// CheckRoomSceneLoadCompletion releases activation at 0.9 progress, and the int value
			// keeps the last progress decile seen.
			roomSceneLoadOperations = new Dictionary<AsyncOperation, int>();
			AsyncOperation currentOperation;

			// Neighbor mode loads the current room plus whichever neighbors exist. Awake sets All
			// mode, so the other branch runs unless the mode is changed.
			if (sceneLoadMode == SceneLoadMode.OnlyMainAndNeighbors)
			{		
				SceneLoadTimeDebugger.Get().OnSceneLoadStart(curRoom.room.levelSelectSceneName);
				currentOperation = SceneManager.LoadSceneAsync(curRoom.room.levelSelectSceneName, LoadSceneMode.Additive);
				currentOperation.allowSceneActivation = false;
				roomSceneLoadOperations.Add(currentOperation, 0);
				
				if (prevRoom.room != null)
				{
					SceneLoadTimeDebugger.Get().OnSceneLoadStart(prevRoom.room.levelSelectSceneName);
					currentOperation = SceneManager.LoadSceneAsync(prevRoom.room.levelSelectSceneName, LoadSceneMode.Additive);	
					currentOperation.allowSceneActivation = false;
					roomSceneLoadOperations.Add(currentOperation, 0);
				}
				
				if (nextRoom.room != null)
				{
					SceneLoadTimeDebugger.Get().OnSceneLoadStart(nextRoom.room.levelSelectSceneName);
					currentOperation =  SceneManager.LoadSceneAsync(nextRoom.room.levelSelectSceneName, LoadSceneMode.Additive);
					currentOperation.allowSceneActivation = false;
					roomSceneLoadOperations.Add(currentOperation, 0);
				}												
			}
			else
			{												
				// Loads every room up to and including the gate progress index, so progress 2
				// loads rooms 0, 1 and 2. RegisterLevelSelectSceneController treats gate progress
				// + 1 registrations as all scenes being in, so this count and that check must
				// match.
				PlayerProgressData progData = StaticGameData.CurrentProgressData;
				int gateProg = StaticGameData.roomMetadata.GetGateProgressIndex();
				Debug.Log("room progress: " + gateProg);

                for (int i = 0; i < gateProg  + 1; i++)
				{
					Debug.Log("StaticGameData.roomMetadata == null " + (StaticGameData.roomMetadata == null));
					Debug.Log("StaticGameData.roomMetadata.count " + StaticGameData.roomMetadata.rooms.Count);

                    RoomSequence room = StaticGameData.roomMetadata.rooms[i];
					SceneLoadTimeDebugger.Get().OnSceneLoadStart(room.levelSelectSceneName);
					currentOperation = SceneManager.LoadSceneAsync(room.levelSelectSceneName, LoadSceneMode.Additive);
					currentOperation.allowSceneActivation = false;

					roomSceneLoadOperations.Add(currentOperation, 0);

				}
			}
		}

		/// <summary>
		/// Spawns the main map canvas wired to this class's handlers. It moves any loading-screen
		/// canvas up one layer, and caches the canvas component used by SetActiveInputOnTransition
		/// and OnRoomChange.
		/// </summary>
		void SpawnUI()
		{
			UIManager uiManager = UIManager.Instance;
			
			levelSelectCanvasModel = new LevelSelectCanvasLogic.LevelSelectCanvasModel()
			{
				inStreet = false,
				onClickEraseAllButton = OnClickEraseAllDataButton,
				onOverlayClose = OnOverlayClose,
				onOverlayOpen = OnOverlayOpen,
				onVMShopClickCallback = (OnVMShopOpen),
				onHomeButtonClickCallback = OnGoBack,
				onSettingsButtonClickCallback = OnSettingsOpen,
				onGiftButtonClickCallback = OnGiftDialogOpen
			};
			
			levelSelectCanvas = uiManager.SpawnCanvasLogic(levelSelectCanvasLandscapePrefab, levelSelectCanvasModel);

			CanvasLogic loadingScreenUI = uiManager.FindCanvas("LoadingScreenUI");
			if (loadingScreenUI != null)
			{
				uiManager.ShiftCanvasLayerUp(loadingScreenUI);
			}

			levelSelectCanvasLogic = levelSelectCanvas.GetCurrentCanvas().GetComponent<LevelSelectCanvasLogic>();
			OnRoomChange += levelSelectCanvasLogic.onRoomChange;
		}

		/// <summary>
		/// Creates a hidden tutorial canvas and a controller bound to it. Callers then set the mask
		/// and tap-zone fields on tutorialCanvasModel and call Initialize before activating the
		/// canvas.
		/// </summary>
		private void LaunchTutorial(Game.MatchLogic matchLogic)
		{
			SpawnTutorialUI();
			InitTutorialController(matchLogic);
		}
		private void SpawnTutorialUI()
		{
			UIManager uiManager = UIManager.Instance;

			tutorialCanvasModel = new TutorialCanvasLogic.TutorialCanvasModel((GameObject)tutorial3DContentPrefab, (GameObject)tutorialVignettePrefab,
																			tutorialUITapHandPrefab, tutorialUITapZonePrefab);
			
			tutorialUI = uiManager.SpawnCanvasLogic(tutorialCanvasLandscapePrefab, tutorialCanvasModel);
			
			tutorialUI.gameObject.SetActive(false);
			tutorialUI.OnDidChangeLayout = OnPostTutorialLayoutChange;
		}

		private void InitTutorialController(Game.MatchLogic matchLogic)
		{
			TutorialCanvasLogic tutoCanvasLogic = tutorialUI.GetCurrentCanvas().GetComponent<TutorialCanvasLogic>();			
			tutorialCtrl = new TutorialController(matchLogic, tutoCanvasLogic);

			tutorialCanvasModel.tutorialCtrl = tutorialCtrl;
		}

		private void OnPostTutorialLayoutChange(Canvas canvas)
		{
			TutorialCanvasLogic tutorialCanvas = canvas.GetComponent<TutorialCanvasLogic>();
			tutorialCtrl.RefreshTutorialCanvas(tutorialCanvas);
		}

		/// <summary>
		/// Only fires OnRoomChange for the current room, giving both handlers their first room. It
		/// needs curRoom, which LoadRooms sets.
		/// </summary>
		private void InitializeKeyList()
		{			
			OnRoomChange(curRoom.room);
		}
		
		private void CheckForPendingRewards()
		{
			if(StaticGameData.CurrentProgressData.HavePendingRewards)
			{				
				StartCoroutine(ADRewardManager.Get().CheckRewardNoficationForAllEvents());
			}
		}
			
		/// <summary>
		/// Shows the streak dialog under an overlay, then marks the streak's first experience as
		/// seen and saves. The return sequence checks that flag, so the dialog does not show again.
		/// The inner enumerator is stepped by hand, one step per frame.
		/// </summary>
		private IEnumerator CheckForActiveStreak()
		{
			if (StaticGameData.CurrentProgressData.currentStreakInfo != null)
			{
				UnityEngine.Debug.Log(StaticGameData.CurrentProgressData.currentStreakInfo.GetStringKey());
				OnOverlayOpen();
				IEnumerator processStreakDialog = SpawnStreakDialog();
				while (processStreakDialog.MoveNext())
					yield return null;

				StaticGameData.CurrentProgressData.currentStreakInfo.firstExperience = false;
				StaticGameData.SaveProgressDataToFile();
				OnOverlayClose();
			}			
			yield break;
		}
		/// <summary>
		/// Runs the NewStreak tutorial over level button 1 of the focused room and ends when the
		/// controller reports completion. Its tap zone reuses the first-experience handler, so a
		/// tap launches that level half a second later.
		/// </summary>
		private IEnumerator SpawnStreakDialog()
		{
			UIManager uiManager = UIManager.Instance;

			bool finished = false;
			
			LaunchTutorial(null);

			tutorialCtrl.TriggerTutorial(TutorialType.NewStreak);
			tutorialCtrl.onTapZoneClicked = OnFirstExpTutoTapZoneClicked;
			tutorialCtrl.onTutorialCompleted = delegate() { finished = true; };

			// focusedController is set once the focused room registers. This runs from the return
			// sequence, which starts only after every room has registered.
			GameObject button = focusedController.GetLevelButtonForIdx(1);

			LevelMarkerLogic levelMarker = button.GetComponent<LevelMarkerLogic>();
			
			tutorialCanvasModel.tutorialMaskMat = levelButtonVignetteMaskMat;
			tutorialCanvasModel.tutorialMaskTarget = levelMarker.statesRoot;
			tutorialCanvasModel.tutorialMaskTargetCamera = Camera.main;
			tutorialCanvasModel.tutorialMaskRadius = 2.0f;

			tutorialCanvasModel.tapZoneTarget = levelMarker.statesRoot;
			tutorialCanvasModel.tapZoneArea = 2.0f;
			tutorialCanvasModel.tapHandOffsetFromMask = 0.4f;
			tutorialCanvasModel.tapHandSize = 1.0f;

			tutorialUI.GetCurrentCanvas().GetComponent<TutorialCanvasLogic>().Initialize();
			tutorialUI.gameObject.SetActive(true);

			while (!finished)
				yield return null;

			yield break;
		}

		/// <summary>
		/// Only x is used; height and depth come from the current room's camera path.
		/// </summary>
		public void FocusCameraOnPosition(Vector3 posToFocusTo)
		{
			AlignCameraOnX(posToFocusTo.x);
		}

		/// <summary>
		/// Post-return sequence, started once all room scenes are registered. In order it reopens a
		/// tracked dialog, sets up star and heart counters, and hides the next marker's label. It
		/// then handles pending rewards, the streak, the gate unlock, the marker transition or
		/// stats animation, the rating prompt and an optional booster select. Nested coroutines are
		/// stepped one step per frame.
		/// </summary>
		IEnumerator ProcessOnReturnToLevelSelectDialogs()
		{
			LevelMarkerLogic activeMarker = ActivePointer.oldLevelMarker;
			// The type comes from StaticGameData.lastOpenedDialog, set by ForceReloadLevelSelect.
			// It is reset to None right after, so the dialog reopens only once.
			switch (StaticGameData.lastOpenedDialog.type)
			{
				case TrackedDialogType.GiftingDialog:
					OnGiftDialogOpen();
					break;

				default:
					break;
			}

			StaticGameData.lastOpenedDialog.type = TrackedDialogType.None;

			if (activeMarker != null && ShouldShowStatsUpdateAnimation(activeMarker))
			{
				// A negative prevStars counts as zero. Example: 3 stars now with prevStars -1
				// gives an increase of 3; prevStars 1 gives 2.
				int starsInc = activeMarker.numStars - Mathf.Max(0, StaticGameData.lastPlaySession.prevStars);

				OnStarIncreaseInit(starsInc);

				OnHeartIncreaseInit(StaticGameData.lastPlaySession.stars);

				LevelMarkerStatsBase lmstats = activeMarker.GetComponentInChildren<LevelMarkerStatsBase>();
				if (lmstats != null)
					lmstats.Initialize(activeMarker, StaticGameData.lastPlaySession.prevStars, true);
			}

			LevelMarkerLogic nextMarker = ActivePointer.newLevelMarker;
			// Checked here while displayTransition is still set, since CheckLevelProgressEvents
			// clears it later. The label of the newly available last marker is made fully
			// transparent before the transition.
			if (nextMarker != null && ShouldShowLevelMarkerTransition() && nextMarker.globalLevelIdx == StaticGameData.roomMetadata.GetLastAvailableLevelIndex())
			{
				// skip anims
				nextMarker.levelText.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			}

			// After reward notifications, the player goes back to the street in two cases: a
			// street item display is requested, or gift tickets are held while the gifting
			// tutorial flag is not 1. OnGoBack only starts a fade, and this coroutine keeps
			// running meanwhile.
			if (StaticGameData.CurrentProgressData.HavePendingRewards)
			{
				// this can trigger the store controller to initialize
				IEnumerator checkRewardNotifications = Game.Rewards.ADRewardManager.Get().CheckRewardNoficationForAllEvents();
				while (checkRewardNotifications.MoveNext())
					yield return null;
				if (StaticGameData.sendToStreetForItemDisplay == true
					|| (StaticGameData.CurrentProgressData.GiftTicketsAmount > 0 && (PlayerPrefs.GetInt(GiftingTutoKey, 0) != 1)))
				{
					OnGoBack();
				}
			}

			bool newRoomFirstExp = false;
			App.UI.CanvasLogic vignetteUI = null;
			// Each step spawns the shared vignette only if none exists. SpawnTransitionVignette
			// takes one input lock, and the single DespawnTransitionVignette at the end releases
			// it.
			if (StaticGameData.CurrentProgressData.currentStreakInfo != null && StaticGameData.CurrentProgressData.currentStreakInfo.firstExperience)
			{
				if (vignetteUI == null)
					vignetteUI = SpawnTransitionVignette();

                IEnumerator processStreakDialog = CheckForActiveStreak();
				while (processStreakDialog.MoveNext())
					yield return null;
			}

			if (StaticGameData.pendingGateUnlockID != -1)
			{
				if (vignetteUI == null)
					vignetteUI = SpawnTransitionVignette();

				// Marks the gate-unlock case, so an along-path marker transition plays camera,
				// stats and path one after another.
				newRoomFirstExp = true;

				IEnumerator padlockEvents = CheckHardGatesUnlockEvents();
				while (padlockEvents.MoveNext())
					yield return null;
			}

			// Read again after the streak and gate steps, neither of which clears it.
			bool showTransition = ShouldShowLevelMarkerTransition();

			if (showTransition)
			{
				if (vignetteUI == null)
					vignetteUI = SpawnTransitionVignette();

				// first check for level progress events

				IEnumerator levelProgressCheck = CheckLevelProgressEvents(newRoomFirstExp);
				while (levelProgressCheck.MoveNext())
					yield return null;
				CheckFirstExperienceTutorialTrigger();
			}
			else
			{
				// update stats
				IEnumerator statsCheck = CheckStatsUpdateEvents();
				while (statsCheck.MoveNext())
					yield return null;
			}

			if (vignetteUI != null)
				DespawnTransitionVignette(vignetteUI);

			GameRatePrompter ratePrompter = new GameRatePrompter();
			IEnumerator checkRatePrompt = ratePrompter.CheckForRatingPrompt();
			while (checkRatePrompt.MoveNext())
				yield return null;

			// When the player chose next after the level and the last played level differs from
			// the focus, booster select opens for the last played level. Example: focus 7 after
			// passing it and last played 8 open booster select for 8.
			if (StaticGameData.lastPlaySession != null && StaticGameData.lastPlaySession.playerPressedNext)
			{
				if (LevelSelectLogic.Get().focusedLevelIdx != StaticGameData.CurrentProgressData.lastPlayedLevelIdx && focusedController != null)
				{
					int idxToOpenBoosterSelect = StaticGameData.CurrentProgressData.lastPlayedLevelIdx;
					OpenBoosterSelect(idxToOpenBoosterSelect);
				}
			}
			// Clearing the session ends the return state, so ShouldShowLevelMarkerTransition and
			// ShouldShowStatsUpdateAnimation are false from here on.
			StaticGameData.lastPlaySession = null;
			StaticGameData.comingDirectlyFromStreet = false;

			yield break;
		}

		/// <summary>
		/// True only while a play session exists with displayTransition set; Awake and
		/// CheckLevelProgressEvents clear that flag.
		/// </summary>
		public bool ShouldShowLevelMarkerTransition()
		{
			return StaticGameData.lastPlaySession != null && StaticGameData.lastPlaySession.displayTransition;
		}

		/// <summary>
		/// Stats animate only after a session with at least one star, not when arriving directly
		/// from the street, and not for global level 0.
		/// </summary>
		bool ShouldShowStatsUpdateAnimation(LevelMarkerLogic activeMarker)
		{
			return StaticGameData.lastPlaySession != null && StaticGameData.lastPlaySession.stars > 0 && !StaticGameData.comingDirectlyFromStreet && activeMarker.globalLevelIdx != 0;			
		}

		/// <summary>
		/// Takes one input lock and spawns a vignette canvas that destroys itself through its
		/// onFinish callback. The caller passes it to DespawnTransitionVignette to fade it and
		/// release the lock.
		/// </summary>
		private App.UI.CanvasLogic SpawnTransitionVignette()
		{
			AddLockInput();

			UIManager uiManager = UIManager.Instance;
			GameObject vignettePrefab = uiManager.UIPrefabs[UIPrefabKey.SimpleVignette];
			App.UI.CanvasLogic vignetteUI = uiManager.SpawnCanvasLogic(vignettePrefab);
			
			vignetteUI.SetModelAndInitialize(new SimpleVignetteCanvasLogic.SimpleVignetteModel
				{
					onFinish = delegate() { uiManager.DestroyCanvas(vignetteUI); }
				});

			return vignetteUI;
		}

		void DespawnTransitionVignette(App.UI.CanvasLogic vignetteUI)
		{
			vignetteUI.GetComponentInChildren<SimpleVignetteCanvasLogic>().TriggerFadeOut();
			RemoveLockInput();
		}

		/// <summary>
		/// Yields before each tick, so even an instant tween finishes at least one frame after it
		/// starts.
		/// </summary>
		IEnumerator CheckStatsUpdateEvents()
		{
			Tweener levelStatsAnimation = GetLevelStatsTweener();

			while(!levelStatsAnimation.IsDone)
			{
				yield return null;
				levelStatsAnimation.Update();
			}
		}

		/// <summary>
		/// Builds the stats animation for the marker just played: a 0.5 s pause, the marker's stats
		/// animation from previous to new stars, an instant step firing OnStarIncreaseAnimation,
		/// then a 1 s pause. OnHeartIncreaseAnimation fires when the sequence ends. With no stats
		/// animation component it returns a zero wait, and when stats should not animate it returns
		/// a plain 1 s wait.
		/// </summary>
		Tweener GetLevelStatsTweener()
		{
			Tweener levelStatsAnimation = new WaitTweener(0.0f);					
			LevelMarkerLogic activeMarker = ActivePointer.oldLevelMarker;
			if (activeMarker != null)
			{
				LevelMarkerStatsAnimation statsAnim = activeMarker.GetComponentInChildren<LevelMarkerStatsAnimation>();
				if (statsAnim != null)
				{
					if (ShouldShowStatsUpdateAnimation(activeMarker))
					{
						int starsInc = activeMarker.numStars - Mathf.Max(0, StaticGameData.lastPlaySession.prevStars);
						levelStatsAnimation = new SequenceTweener(new WaitTweener(0.5f),
																statsAnim.GetStatsAnimation(StaticGameData.lastPlaySession.prevStars,
																							StaticGameData.lastPlaySession.stars,
																							activeMarker.keyObtained),
																new WaitTweener(0.0f)
																	.SetOnFinish( delegate { OnStarIncreaseAnimation(starsInc); }),
																new WaitTweener(1.0f)
															).SetOnFinish(delegate { OnHeartIncreaseAnimation(StaticGameData.lastPlaySession.stars); });
					}
					else
					{
						levelStatsAnimation = new WaitTweener(1.0f).SetOnFinish(delegate { });
					}
				}
			}

			return levelStatsAnimation;
		}

		/// <summary>
		/// Clears displayTransition first, so the transition is consumed, then waits 1 s. It tweens
		/// the camera x from where it is to NextCameraTarget.x, which must already be set. The
		/// avatar path animation comes from the current room's button highlight when there is one.
		/// </summary>
		IEnumerator CheckLevelProgressEvents(bool newRoomFirstExp)
		{
			StaticGameData.lastPlaySession.displayTransition = false;			
			
			float startPos = Camera.main.transform.position.x;
			float endPos = nextCameraTarget.x;

			WaitTweener waitTweener = new WaitTweener(1.0f);

			while (!waitTweener.IsDone)
			{
				yield return null;
				waitTweener.Update();
			}

			Tweener statsAnimation = GetLevelStatsTweener();

			Tweener pathAnimation = new WaitTweener(0.0f);
			bool showSequentially = false;

			if (curRoom.LevelSelectCtrl.buttonHighlight != null)
			{
				MapAvatarPointerLogic mapAvatar = curRoom.LevelSelectCtrl.buttonHighlight.GetComponentInChildren<MapAvatarPointerLogic>();
				pathAnimation = mapAvatar.GetTransitionAnimation();				
				if (mapAvatar.AnimationType == MapAvatarPointerLogic.TransitionAnimationType.AlongPath && newRoomFirstExp)
				{
					showSequentially = true;
				}
			}
			
			FloatTweener cameraTweener = new FloatTweener(startPos, endPos, delegate(float val)
				{											
					AlignCameraOnX(val);
				});

			Tweener statsAndPathTweener = new SequenceTweener(statsAnimation, pathAnimation);

			Tweener levelTransitionTweener = null;
			// An along-path avatar on a new room's first experience plays camera, stats and path
			// in order. Otherwise stats play first, then the camera and path run together.
			if(showSequentially)
			{
				levelTransitionTweener = new SequenceTweener(cameraTweener, statsAnimation, pathAnimation);
			}
			else
			{
				levelTransitionTweener = new SequenceTweener(statsAnimation,
															new MultiTweener(cameraTweener, pathAnimation));
			}
			
			while (!levelTransitionTweener.IsDone)
			{
				yield return null;
				levelTransitionTweener.Update();
			}
			
			yield break;
		}
		
		/// <summary>
		/// Plays the padlock unlock for the current room under its own vignette and input lock. It
		/// waits for the padlock's callback, then reconfigures the padlock with the flag off,
		/// clears the pending gate ID and saves progress.
		/// </summary>
		IEnumerator CheckHardGatesUnlockEvents()
		{
			AddLockInput();
			
			PadlockLogic padlock = curRoom.LevelSelectCtrl.padlock;
						
			int keysTotal = StaticGameData.CurrentProgressData.GetTotalKeysEarned();

			UIManager uiManager = UIManager.Instance;
			GameObject vignettePrefab = uiManager.UIPrefabs[UIPrefabKey.SimpleVignette];
			
			App.UI.CanvasLogic vignetteUI = uiManager.SpawnCanvasLogic(vignettePrefab);
			
			vignetteUI.SetModelAndInitialize(new SimpleVignetteCanvasLogic.SimpleVignetteModel
												{
													onFinish = delegate() { uiManager.DestroyCanvas(vignetteUI); }
												});
			
			int sceneRootId = curRoom.LevelSelectCtrl.sceneRootID;
			// The key threshold is indexed by the room's sceneRootID, so the thresholds list needs
			// an entry for every room that can reach this point.
			int keysToUnlock = StaticGameData.baseGamePrefs.hardGatesThresholds[sceneRootId];

			bool proceed = false;
			
			curRoom.LevelSelectCtrl.ConfigurePadlock(keysTotal, keysToUnlock, true, delegate() { proceed = true; });

			while (!proceed)
				yield return null;
			
			curRoom.LevelSelectCtrl.ConfigurePadlock(keysTotal, keysToUnlock, false, null);
			StaticGameData.pendingGateUnlockID = -1;
			StaticGameData.SaveProgressDataToFile();
			
			vignetteUI.GetComponentInChildren<SimpleVignetteCanvasLogic>().TriggerFadeOut();
			RemoveLockInput();

			yield break;
		}

		/// <summary>
		/// Sets the current room's portrait and landscape max panning speeds: true goes with the
		/// portrait value and false with the landscape value. The -1 argument is passed through
		/// unchanged.
		/// </summary>
		void UpdateCameraPanningLimits()
		{
			cameraControls.SetPanningVelocityLimits(curRoom.cameraConfig.panningMaxSpeedX, -1.0f, true);
			cameraControls.SetPanningVelocityLimits(curRoom.cameraConfig.panningMaxSpeedXLandscape, -1.0f, false);
		}

		/// <summary>
		/// Returns null without a next node. A node past the chain end still exists with a null
		/// room, so its controller is null as well.
		/// </summary>
		public LevelSelectSceneRootLogic GetLevelSelectSceneCtrlForNextRoom()
		{
			if (nextRoom == null)
				return null;

			return nextRoom.LevelSelectCtrl;
		}

		public LevelSelectSceneRootLogic GetLevelSelectSceneCtrlForPrevRoom()
		{
			if (prevRoom == null)
				return null;

			return prevRoom.LevelSelectCtrl;
		}

		/// <summary>
		/// Puts the camera on the current room's path at a new x. The path point is looked up at
		/// the camera's current x, its x is replaced by the target, and the camera backs off along
		/// its forward axis by the room's distance. CheckCameraTransitArea then runs, so reaching
		/// another room's area switches rooms at once.
		/// </summary>
		void AlignCameraOnX(float x)
		{			
			bool isOnLine;
			float distToPath = curRoom.cameraConfig.GetDistanceToPathBasedOnOrientation();
			// Lazily fetches the shared path for this room's sceneRootID when the config has none.
			if (curRoom.cameraConfig.cameraPath == null)
				curRoom.cameraConfig.cameraPath = LevelSelectCommonController.Get().cameraPaths[curRoom.LevelSelectCtrl.sceneRootID];
			Vector3 cameraSplinePoint = curRoom.cameraConfig.cameraPath.GetPointOnPathForXCoord(mainCamera.transform.position.x, out isOnLine);
			cameraSplinePoint.x = x;
			
			Vector3 camTargetPosition = cameraSplinePoint - mainCamera.transform.forward * distToPath;
			mainCamera.transform.position = camTargetPosition;

			CheckCameraTransitArea();
		}
		
		/// <summary>
		/// Shifts the chain forward: the old current becomes previous and a new next node is built.
		/// That node has no controller yet, so FindLevelCtrlForRoomNode looks it up among
		/// registered controllers. Camera controls are reset on the new room's focal point, then
		/// bounds, limits and OnRoomChange follow.
		/// </summary>
		void OnNextRoomEntered()
		{			
			RoomChainNode next = curRoom;
			curRoom = nextRoom;
			prevRoom = next;
			nextRoom = new RoomChainNode(StaticGameData.GetNextRoom(curRoom.room));

			SetCameraDistTargetFromRoomData(true, curRoom);

			// Scenes stream only in neighbor mode. The scene after the new next room loads and the
			// one two steps behind unloads, keeping at most three rooms loaded.
			if (sceneLoadMode == SceneLoadMode.OnlyMainAndNeighbors)
			{
				if (nextRoom.room != null)
					SceneManager.LoadSceneAsync(nextRoom.room.levelSelectSceneName, LoadSceneMode.Additive);

				if (prevRoom.room != null)
				{
					RoomSequence unloadRoom = StaticGameData.GetPreviousRoom(prevRoom.room);
					if (unloadRoom != null)
						SceneManager.UnloadScene(unloadRoom.levelSelectSceneName);
				}

				Resources.UnloadUnusedAssets();
			}

			if (nextRoom != null && nextRoom.room != null)
				FindLevelCtrlForRoomNode(nextRoom);

			cameraControls.Initialize(mainCamera, OnClick, curRoom.LevelSelectCtrl.cameraFocalPoint);
			UpdateCameraMovementBounds();
			UpdateCameraPanningLimits();

			OnRoomChange(curRoom.room);
		}

		/// <summary>
		/// Mirror of OnNextRoomEntered. It shifts the chain backward and targets the new room's
		/// distance in the backward direction. In neighbor mode it loads the new previous scene and
		/// unloads the one two steps ahead.
		/// </summary>
		void OnPrevRoomEntered()
		{
			RoomChainNode next = curRoom;
			curRoom = prevRoom;
			nextRoom = next;
			prevRoom = new RoomChainNode(StaticGameData.GetPreviousRoom(curRoom.room));

			SetCameraDistTargetFromRoomData(false, curRoom);

			if (sceneLoadMode == SceneLoadMode.OnlyMainAndNeighbors)
			{				
				if (prevRoom.room != null)
					SceneManager.LoadSceneAsync(prevRoom.room.levelSelectSceneName, LoadSceneMode.Additive);
												
				if (nextRoom.room != null)
				{
					RoomSequence unloadRoom = StaticGameData.GetNextRoom(nextRoom.room);
					if (unloadRoom != null)
						SceneManager.UnloadScene(unloadRoom.levelSelectSceneName);
				}				

				Resources.UnloadUnusedAssets();				
			}

			if (prevRoom != null && prevRoom.room != null)
				FindLevelCtrlForRoomNode(prevRoom);

			cameraControls.Initialize(mainCamera, OnClick, curRoom.LevelSelectCtrl.cameraFocalPoint);
			
			UpdateCameraMovementBounds();
			UpdateCameraPanningLimits();

			OnRoomChange(curRoom.room);
		}

		/// <summary>
		/// Matches controllers by the name of the scene they live in; the first match wins. Without
		/// a match the node keeps no controller.
		/// </summary>
		private void FindLevelCtrlForRoomNode(RoomChainNode node)
		{
			foreach (LevelSelectSceneRootLogic ctrl in sceneControllers)
			{
				string controllerSceneName = ctrl.gameObject.scene.name;
				if (controllerSceneName == node.room.levelSelectSceneName)
				{
					node.LevelSelectCtrl = ctrl;
					node.cameraConfig = ctrl.sceneCamera.GetComponent<LevelSelectCameraConfig>();
					node.cameraConfig.cameraPath = LevelSelectCommonController.Get().cameraPaths[ctrl.sceneRootID];
					break;
				}
			}
		}

		/// <summary>
		/// Polled from Update while levelLaunchInProgress is set. It launches the level loader only
		/// once that loader is preloaded, clearing the flag so the launch happens once.
		/// </summary>
		void TryLaunchLevel()
		{
			if (LoaderSceneManager.Get().IsLoaderScenePreloaded(LoaderSceneType.LoaderSceneNew))
			{
				levelLaunchInProgress = false;
				LoaderSceneManager.Get().LaunchLoaderScene(LoaderSceneType.LoaderSceneNew, LoaderTrigger.LevelSelect);
			}
		}

		/// <summary>
		/// Same polling for the menu loader. On launch it also destroys the map canvas, hides the
		/// hearts timer, cleans up FMOD and destroys any tutorial canvas.
		/// </summary>
		void TryLaunchStreet()
		{
			if (LoaderSceneManager.Get().IsLoaderScenePreloaded(LoaderSceneType.LoaderMenuScene))
			{
				streetLaunchInProgress = false;
				LoaderSceneManager.Get().LaunchLoaderScene(LoaderSceneType.LoaderMenuScene, LoaderTrigger.LevelSelect);
				UIManager uiManager = UIManager.Instance;
				uiManager.DestroyCanvas(levelSelectCanvas);
				InfiniteHeartsTimerController.Get().HideTimerUI();
				StaticGameData.FMODManager.Cleanup();

				if (tutorialCtrl != null && tutorialCtrl.tutorialCanvas != null)
				{
					tutorialCtrl.tutorialCanvas.Destroy();
				}
			}
		}

		/// <summary>
		/// Polled after an erase or a forced reload; menuLoaderSceneName already points the menu
		/// loader back at this scene.
		/// </summary>
		void TryRelaunchLevelSelect()
		{
			if (LoaderSceneManager.Get().IsLoaderScenePreloaded(LoaderSceneType.LoaderMenuScene))
			{
				levelSelectRelaunchInProgress = false;
				LoaderSceneManager.Get().LaunchLoaderScene(LoaderSceneType.LoaderMenuScene, LoaderTrigger.LevelSelect);
			}
		}
		
		/// <summary>
		/// Informs the canvas, blocks map taps through haveOpenOverlay and disables touch game
		/// input when a touch controller exists. Opens are not counted, so one OnOverlayClose
		/// undoes any number of them.
		/// </summary>
		private void OnOverlayOpen()
		{
			levelSelectCanvas.GetCurrentCanvas().GetComponent<LevelSelectCanvasLogic>().OnOverlayOpen();
			haveOpenOverlay = true;
			if ( cameraControls.touchController != null )
				cameraControls.touchController.disableGameInput = true;
		}
		
		private void OnOverlayClose()
		{
			levelSelectCanvas.GetCurrentCanvas().GetComponent<LevelSelectCanvasLogic>().OnOverlayClose();
			haveOpenOverlay = false;
			if ( cameraControls.touchController != null )
				cameraControls.touchController.disableGameInput = false;
		}
		
		/// <summary>
		/// Fades out with no delay, then commits the preloaded scene, sets the menu loader target
		/// and starts its preload. TryLaunchStreet runs at once and again each frame until the
		/// preload is ready. Map music stops immediately, not after the fade.
		/// </summary>
		public void OnGoBack()
		{
			StartCoroutine(AnimateFadeOut(0.0f, delegate()
			                               {
															LoaderSceneManager.Get().ForcePreloadedSceneIntegration();

															GlobalProjectorManager.Get().ClearRendererMaterialCache();

															PlayerStatsController.Get().OnLevelSelectExited();

															StaticGameData.menuLoaderSceneName = "AmbitiousStreet";
															LoaderSceneManager.Get().StartLoaderScenePreload(LoaderSceneType.LoaderMenuScene);
															streetLaunchInProgress = true;
															Street.TitleScreen.initialTitleScreenAccess = false;
															TryLaunchStreet();
														}
										));
			MusicController.Get().Stop(MusicController.MusicType.Map);
		}
		
		private void OnSettingsOpen()
		{
			UIManager uiManager = UIManager.Instance;
			
			SettingsCanvasLogic.SettingsModel model = new SettingsCanvasLogic.SettingsModel{
				onClickExitCallback = OnSettingsClose
			};
			
			settingsUI = uiManager.SpawnCanvasLogic(settingsCanvasPrefab, 
			                                                                  model);


		}
		
		private void OnSettingsClose()
		{
			UIManager uiManager = UIManager.Instance;
			uiManager.DestroyCanvas(settingsUI);
			OnOverlayClose();
		}
		
		/// <summary>
		/// Opens the vending machine shop under an overlay, with CloseVMShop as its close callback
		/// and a coins and gems overlay on top.
		/// </summary>
		private void OnVMShopOpen()
		{
			OnOverlayOpen();
			VMShopPanelLogic.SpawnVendingMachineShop(CloseVMShop);
			
			UIManager uiManager = UIManager.Instance;
			GameObject prefab = uiManager.UIPrefabs[UIPrefabKey.CoinsGemsOverlay];

			coinsGemsVMOverlay = uiManager.SpawnCanvasLogic(prefab);
			PlayerStatsController.Get().OnVendingMachineEntered();
		}
		
		public void CloseVMShop()
		{			
			UIManager uiManager = UIManager.Instance;
			uiManager.DestroyCanvas(coinsGemsVMOverlay);
			uiManager.DestroyCanvas(vmShopUI);
			OnOverlayClose();
			PlayerStatsController.Get().OnVendingMachineExited();
		}

		/// <summary>
		/// Does nothing in infinite-hearts mode. Otherwise it opens the gifting dialog under an
		/// overlay that its close callback removes, and records the dialog so a reload can reopen
		/// it.
		/// </summary>
		public void OnGiftDialogOpen()
		{
			if (InfiniteHeartsTimerController.Get().InfiniteHeartsModeOn())
				return;

			OnOverlayOpen();
			GiftingManager.SpawnGifitngDialog(delegate{OnOverlayClose();}, null );
			lastDialog.type = TrackedDialogType.GiftingDialog;
		}

		/// <summary>
		/// Tap handler given to the camera controls. It acts on the first ray hit that carries a
		/// LevelMarkerLogic, then stops. Initialized, available markers open booster select, except
		/// initial tutorial levels, which launch directly without spending energy after a 0.4 s
		/// delay.
		/// </summary>
		private void OnClick(Vector3 mousePosition)
		{			
			if(!haveOpenOverlay)
			{
				RaycastHit[] hits = Physics.RaycastAll(mainCamera.ScreenPointToRay(mousePosition));
				foreach(RaycastHit hit in hits)
				{					
					LevelMarkerLogic levelMarker = hit.collider.GetComponent<LevelMarkerLogic>();
					if(levelMarker != null)
					{
						levelMarker.OnClick();
						
						Debug.Log("Selected level: " + levelMarker.globalLevelIdx);
						if (levelMarker.initialized && !levelMarker.unavailable)
						{
							playerStatsCtrl.OnLevelButtonPressed();

							if (!TutorialController.IsLevelInitialGameTutorial(levelMarker.globalLevelIdx))
							{
								OpenBoosterSelect(levelMarker.globalLevelIdx);
							}
							else
							{
								RoomSequence roomSequence;
								int levelIndex;
								string levelName;

								if (StaticGameData.TryGetLevelInfo(levelMarker.globalLevelIdx, out roomSequence, out levelIndex, out levelName))
								{
									LaunchLevel(levelIndex, levelName, roomSequence, false, 0.4f);
								}
							}
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Launches global level 3 directly, with no booster select and no energy cost.
		/// </summary>
		public void LaunchLevel3()
		{
			RoomSequence roomSequence;
			int levelIndex;
			string levelName;

			if (StaticGameData.TryGetLevelInfo(3, out roomSequence, out levelIndex, out levelName))
			{
				LaunchLevel(levelIndex, levelName, roomSequence, false, 0.4f);
			}
		}

		/// <summary>
		/// Opens the pre-level booster screen for a global level index. Play spends energy unless
		/// infinite hearts are on, and X closes the screen and the overlay. The level's prefs,
		/// section prefs and scene name are read at the room-local index. If the level cannot be
		/// resolved nothing opens, but lastDialog still records the attempt.
		/// </summary>
		void OpenBoosterSelect(int globalLevelIdx)
		{
			int levelIndex;
			string levelName;
			RoomSequence room;

			if (StaticGameData.TryGetLevelInfo(globalLevelIdx, out room, out levelIndex, out levelName))
			{
				OnOverlayOpen();
								
				UIManager uiManager = UIManager.Instance;
				preLevelUI = uiManager.SpawnCanvasLogic(boosterSelectCanvasLandscapePrefab);

				UnityAction onClickPlayButtonCallback = delegate()
					{
						bool loseEnergy = !InfiniteHeartsTimerController.Get().InfiniteHeartsModeOn();
						LaunchLevel(levelIndex, levelName, room, loseEnergy, 1.2f);
					};
				UnityAction beforeXButtonCallback = delegate() { };
				UnityAction onClickXButtonCallback = delegate()
					{
	
						uiManager.DestroyCanvas(preLevelUI);
						OnOverlayClose();
					};
				
				BoosterSelectCanvasLogic boosterSelectPrompt = preLevelUI.GetCurrentCanvas().GetComponent<BoosterSelectCanvasLogic>();

				bool goalsTutoEnabled = false;
				bool forceShowGoalsTuto = globalLevelIdx == 2 && goalsTutoEnabled;

				Debug.Log("room.levelPrefsMeta" + room.levelPrefsMeta.Count);
				Debug.Log("levelIndex: " + levelIndex);

				BoosterSelectCanvasLogic.BoosterSelectCanvasModel model = new BoosterSelectCanvasLogic.BoosterSelectCanvasModel
																			{
																				beforeXButtonCallback = beforeXButtonCallback,
																				onClickPlayButtonCallback = onClickPlayButtonCallback,
																				onClickXButtonCallback = onClickXButtonCallback,

																				globalLevelIndex = globalLevelIdx,																				

																				sectionController = null,
																				levelMetaPrefs = room.levelPrefsMeta[levelIndex],
																				sectionMetaPrefs = room.levelSectionMetaPrefs[levelIndex],
																				levelSceneName = room.levelSceneNames[levelIndex],

																				highlightObjectives = forceShowGoalsTuto

																			};
				
				preLevelUI.SetModelAndInitialize(model);
				
				preLevelUI.OnLayoutWillChangeLayout = OnWillChangeBoosterSelectLayout;

				// When CheckForStreakBreaks reports true for this level, a streak-lost dialog is
				// spawned over the booster screen and destroys itself when done.
				if (StaticGameData.CurrentProgressData.CheckForStreakBreaks(globalLevelIdx))
				{
					GameObject streakLosePrefab = uiManager.UIPrefabs[UIPrefabKey.StreakLose];
					App.UI.CanvasLogic streakLoseUI = uiManager.SpawnCanvasLogic(streakLosePrefab);

					streakLoseUI.SetModelAndInitialize(new StreakLoseCanvasLogic.StreakLoseModel
						{
								onFinishCallback = delegate() { uiManager.DestroyCanvas(streakLoseUI); }
							}
					);
				}
			}

			lastDialog.type = TrackedDialogType.PreLevelScreen;
			lastDialog.globalLevelIndex = globalLevelIdx;
		}

		/// <summary>
		/// With enough energy it may deduct the configured life cost and plays the UI sound. After
		/// launchDelay plus a 0.33 s fade it launches the level loader, destroys the map canvases
		/// and starts the preload that TryLaunchLevel waits for. Without energy it tears down the
		/// pre-level and tutorial canvases and sets shouldShowEnergyScreen.
		/// </summary>
		void LaunchLevel(int levelIndex, string levelName, RoomSequence room, bool loseEnergy, float launchDelay = 1.2f)
		{
			UIManager uiManager = UIManager.Instance;
			if (StaticGameData.EnergyTimeKeeper.PlayerCanEnterLevel())
			{
				// Directory and extension are stripped: a levelName of "Levels/a_03.json" gives
				// "LevelFiles/a_03".
				string levelPath = "LevelFiles/" + Path.GetFileNameWithoutExtension(levelName);
				if (loseEnergy)
				{
					int cost = StaticGameData.baseGamePrefs.costInLivesToEnterLevel;
					// The cost is applied as a negative life gain.
					StaticGameData.EnergyTimeKeeper.AddLife(-cost, EnergyGainSource.None);
				}
				
                StaticGameData.FMODManager.TriggerEvent("event:/UI/Level_Select_Play");

                StartCoroutine(AnimateFadeOut(launchDelay, delegate()
				       {
						ScriptProfiler.Get().Measure("LevelSelect->LaunchLevel");
						PlayerStatsController.Get().OnLevelSelectExited();
						GlobalProjectorManager.Get().ClearRendererMaterialCache();
						ScriptProfiler.Get().Measure("LaunchLevelWithLoaderNew");
						StaticGameData.LaunchLevelWithLoaderNew(levelPath, room.name, levelIndex);
						ScriptProfiler.Get().StopMeasure("LaunchLevelWithLoaderNew");
						StaticGameData.FMODManager.Cleanup();
						ScriptProfiler.Get().Measure("Destroy Canvases");
						uiManager.DestroyCanvas(preLevelUI);
						uiManager.DestroyCanvas(levelSelectCanvas);
						uiManager.DestroyCanvas(tutorialUI);
						InfiniteHeartsTimerController.Get().HideTimerUI();
						ScriptProfiler.Get().StopMeasure("Destroy Canvases");

						LoaderSceneManager.Get().StartLoaderScenePreload(LoaderSceneType.LoaderSceneNew);
						levelLaunchInProgress = true;
					}
				));
				MusicController.Get().Stop(MusicController.MusicType.Map);
			}
			else
			{
				StaticGameData.FMODManager.Cleanup();
				uiManager.DestroyCanvas(preLevelUI);
				uiManager.DestroyCanvas(tutorialUI);
				OnOverlayClose();
				StaticGameData.shouldShowEnergyScreen = true;
			}
		}
		

		void OnWillChangeBoosterSelectLayout(Canvas canvas)
		{
			BoosterSelectCanvasLogic boosterSelectPanel = canvas.GetComponent<BoosterSelectCanvasLogic>();
		}

		/// <summary>
		/// Fires the first-time map tutorial when exactly one level is completed and it is level 0
		/// with a positive score. It is skipped if the done key exists, unless the ignore-progress
		/// pref is on. The mask sits over level button 1, the tap zone launches that level, and
		/// completion stores the done key.
		/// </summary>
		private void CheckFirstExperienceTutorialTrigger()
		{
			GamePrefs gamePrefs = StaticGameData.baseGamePrefs;
			bool tutorialTriggeredForFTE = false;
			if (PlayerPrefs.HasKey(LevelSelectFirstExpTutoKey))
			{
				tutorialTriggeredForFTE = true;
			}
			
			var IGNORE_PLAYER_PROGRESS_FOR_TUTO = gamePrefs.ignorePlayerProgressForTuto;
			
			int levelsCompleted = StaticGameData.CurrentProgressData.GetTotalLevelsCompleted();
			bool firstLevelCompleted = StaticGameData.CurrentProgressData.levelProgress[StaticGameData.GetLevelProgressKey(0)].score > 0;
			bool triggerFirstTimeTutorial = levelsCompleted == 1 && firstLevelCompleted;
			if (triggerFirstTimeTutorial)
			{
				if (!tutorialTriggeredForFTE || IGNORE_PLAYER_PROGRESS_FOR_TUTO)
				{
					LaunchTutorial(null);
					tutorialCtrl.TriggerTutorial(TutorialType.FirstTimeLevelSelect);
					tutorialCtrl.onTapZoneClicked = OnFirstExpTutoTapZoneClicked;
					tutorialCtrl.onTutorialCompleted = OnFirstExpTutoCompleted;

					GameObject button = focusedController.GetLevelButtonForIdx(1);

					LevelMarkerLogic levelMarker = button.GetComponent<LevelMarkerLogic>();
					
					tutorialCanvasModel.tutorialMaskMat = levelButtonVignetteMaskMat;
					tutorialCanvasModel.tutorialMaskTarget = levelMarker.statesRoot;
					tutorialCanvasModel.tutorialMaskTargetCamera = Camera.main;
					tutorialCanvasModel.tutorialMaskRadius = 2.0f;

					tutorialCanvasModel.tapZoneTarget = levelMarker.statesRoot;
					tutorialCanvasModel.tapZoneArea = 2.0f;
					tutorialCanvasModel.tapHandOffsetFromMask = 0.4f;
					tutorialCanvasModel.tapHandSize = 1.0f;

					tutorialUI.GetCurrentCanvas().GetComponent<TutorialCanvasLogic>().Initialize();
					tutorialUI.gameObject.SetActive(true);
				}
			}
		}

		/// <summary>
		/// For global level 2 only, and once unless ignore-progress is on, runs the goals tutorial
		/// over the open booster screen, so preLevelUI must exist. The main mask covers the
		/// objectives and the second mask the play button. Returns true when the tutorial starts.
		/// </summary>
		private bool CheckFirstExperienceGoalsTutorialTrigger(int levelIdx)
		{
			GamePrefs gamePrefs = StaticGameData.baseGamePrefs;
			bool tutorialTriggeredForFTE = false;
			if (PlayerPrefs.HasKey(LevelSelectFirstExtGoalsTutoKey))
			{
				tutorialTriggeredForFTE = true;
			}
			
			var IGNORE_PLAYER_PROGRESS_FOR_TUTO = gamePrefs.ignorePlayerProgressForTuto;
						
			if (levelIdx == 2)
			{
				if (!tutorialTriggeredForFTE || IGNORE_PLAYER_PROGRESS_FOR_TUTO)
				{				
					LaunchTutorial(null);
					tutorialCtrl.TriggerTutorial(TutorialType.FirstTimeLevelSelectGoals);
					tutorialCtrl.onTapZoneClicked = OnFirstExpGoalsTutoTapZoneClicked;
					tutorialCtrl.onTutorialCompleted = OnFirstExpGoalsTutoCompleted;
					tutorialCtrl.onNodeActivated = OnTutorialNodeActivated;

					UIManager uiManager = UIManager.Instance;
					BoosterSelectCanvasLogic boosterSelectPrompt = preLevelUI.GetCurrentCanvas().GetComponent<BoosterSelectCanvasLogic>();
					int uiLayer = boosterSelectPrompt.gameObject.layer;
					// The mask follows a UI element, so it uses the camera rendering the booster
					// canvas's layer rather than the map camera.
					Camera uiCam = UIManager.Instance.FindUICameraForLayer(uiLayer);

					tutorialCanvasModel.tutorialMaskMat = levelObjectivesVignetteMaskMat;
					tutorialCanvasModel.tutorialMaskTarget = boosterSelectPrompt.goalsTutoMaskTarget;
					tutorialCanvasModel.tutorialMaskTargetCamera = uiCam;
					tutorialCanvasModel.tutorialMaskRadius = 2.0f;

					tutorialCanvasModel.tutorialSecondaryMaskTarget = boosterSelectPrompt.goalsTutoPlayMaskTarget;
					tutorialCanvasModel.tutorialSecondMaskRadius = 1.5f;

					tutorialCanvasModel.tapZoneTarget = boosterSelectPrompt.goalsTutoPlayMaskTarget;
					tutorialCanvasModel.tapZoneArea = 2.0f;
					tutorialCanvasModel.tapHandSize = 0.5f;
					tutorialCanvasModel.tapHandOffsetFromMask = 0.22f;
					
					tutorialUI.GetCurrentCanvas().GetComponent<TutorialCanvasLogic>().Initialize();
					tutorialUI.gameObject.SetActive(true);
					
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Clicks level button 1 on the map and schedules its launch 0.5 s later without an energy
		/// cost; TutorialUpdate advances the delay tween.
		/// </summary>
		private void OnFirstExpTutoTapZoneClicked()
		{	
			int levelIndex;
			string levelName;
			RoomSequence room;

			LevelMarkerLogic levelMarker = focusedController.GetLevelButtonForIdx(1).GetComponent<LevelMarkerLogic>();
			levelMarker.OnClick();

			StaticGameData.TryGetLevelInfo(levelMarker.globalLevelIdx, out room, out levelIndex, out levelName);

			firstExpTutoDelay = new WaitTweener(0.5f);
			firstExpTutoDelay.SetOnFinish( delegate { LaunchLevel(levelIndex, levelName, room, false, 0.4f); });
		}

		private void OnFirstExpTutoCompleted()
		{
			PlayerPrefs.SetInt(LevelSelectFirstExpTutoKey, 1);
		}

		/// <summary>
		/// Turns on the secondary mask when the tutorial reaches the tap-zone node focused on
		/// element 1.
		/// </summary>
		private void OnTutorialNodeActivated(TutorialNode tutoNode)
		{
			if (tutoNode.tutorialNodeType == TutorialNodeType.TapZoneNode && tutoNode.focusElementID == 1)
			{
				tutorialCanvasModel.enableSecondaryMask = true;
			}
		}

		/// <summary>
		/// Schedules a simulated Play click on the booster screen 0.5 s after the tap, through the
		/// same tween TutorialUpdate advances.
		/// </summary>
		private void OnFirstExpGoalsTutoTapZoneClicked()
		{
			firstExpTutoDelay = new WaitTweener(0.5f);
			firstExpTutoDelay.SetOnFinish(SimulateBoosterSelectPlayClick);
		}

		private void SimulateBoosterSelectPlayClick()
		{
			BoosterSelectCanvasLogic boosterSelectPrompt = preLevelUI.GetCurrentCanvas().GetComponent<BoosterSelectCanvasLogic>();
			boosterSelectPrompt.OnClickPlay();
		}

		private void OnFirstExpGoalsTutoCompleted()
		{
			PlayerPrefs.SetInt(LevelSelectFirstExtGoalsTutoKey, 1);
		}

		/// <summary>
		/// Ignored while another overlay is open. Both prompt answers close the overlay and destroy
		/// the prompt; only yes goes on to erase.
		/// </summary>
		void OnClickEraseAllDataButton()
		{
			if(!haveOpenOverlay)
			{
				OnOverlayOpen();
				UIManager uiManager = UIManager.Instance;
				CanvasLogic confirmationUI = uiManager.SpawnCanvasLogic(yesNoPromptLandscapePrefab);

				YesNoPromptCanvasLogic.YesNoPromptModel model = new YesNoPromptCanvasLogic.YesNoPromptModel
				{
					message = "Are you sure you want to erase all game progress data on this device?",
					onClickYesCallback = delegate() {
						OnOverlayClose();
						uiManager.DestroyCanvas(confirmationUI);
						OnConfirmEraseAllData();
					},
					onClickNoCallback = delegate() {
						OnOverlayClose();
						uiManager.DestroyCanvas(confirmationUI);
					}
				};
				
				confirmationUI.SetModelAndInitialize(model);
			}
		}
		
		/// <summary>
		/// Wipes progress, logs out of FB when its SDK is initialized, then deletes and saves all
		/// PlayerPrefs, which resets the tutorial keys. It then preloads the menu loader aimed at
		/// this scene, and Update relaunches once the preload is ready.
		/// </summary>
		void OnConfirmEraseAllData()
		{
			StaticGameData.ObliterateProgressData();
			if (FB.IsInitialized)
			{
				FB.LogOut();
			}
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Save();

			GlobalProjectorManager.Get().ClearRendererMaterialCache();

			LoaderSceneManager.Get().ForcePreloadedSceneIntegration();
			StaticGameData.menuLoaderSceneName = "LevelSelectMain";
			// Stays set until RegisterLevelSelectSceneController sees every room controller and
			// clears it.
			StaticGameData.delayMenuLoaderFinish = true;
			levelSelectRelaunchInProgress = true;
			LoaderSceneManager.Get().StartLoaderScenePreload(LoaderSceneType.LoaderMenuScene);
		}

		public void OnConfirmUnlockAllLevels()
		{
			ForceReloadLevelSelect();
		}
		
		/// <summary>
		/// Follows the erase reload path but keeps data and sets the title-screen access flag. It
		/// stores lastDialog in StaticGameData so the return sequence can reopen the gifting
		/// dialog.
		/// </summary>
		public void ForceReloadLevelSelect()
		{			
			Street.TitleScreen.initialTitleScreenAccess = true;
			GlobalProjectorManager.Get().ClearRendererMaterialCache();

			LoaderSceneManager.Get().ForcePreloadedSceneIntegration();
			StaticGameData.menuLoaderSceneName = "LevelSelectMain";
			StaticGameData.delayMenuLoaderFinish = true;
			levelSelectRelaunchInProgress = true;
			LoaderSceneManager.Get().StartLoaderScenePreload(LoaderSceneType.LoaderMenuScene);
			StaticGameData.lastOpenedDialog = lastDialog;
		}

		public int GetUILayer()
		{
			return levelSelectCanvas.GetCurrentCanvas().gameObject.layer;
		}
		
		/// <summary>
		/// Read by CheckLevelProgressEvents as the end of the transition camera tween; it stays at
		/// the origin unless set from outside.
		/// </summary>
		Vector3 nextCameraTarget = Vector3.zero;
		public Vector3 NextCameraTarget
		{
			get{ return nextCameraTarget; }
			set{ nextCameraTarget = value; }
		}

		/// <summary>
		/// One link of the prev/cur/next chain. room is null past either end of the room list. The
		/// controller arrives when its scene registers, and setting it also pulls the camera config
		/// from the scene camera and the shared path for its sceneRootID.
		/// </summary>
		public class RoomChainNode
		{
			public RoomSequence room;

			private LevelSelectSceneRootLogic levelSelectCtrl;
			public LevelSelectCameraConfig cameraConfig;

			public bool unlocked;
			
			public RoomChainNode(RoomSequence room, LevelSelectSceneRootLogic levelSelectSceneLogic = null)
			{
				this.room = room;				
				LevelSelectCtrl = levelSelectSceneLogic;
			}
			
			public LevelSelectSceneRootLogic LevelSelectCtrl
			{
				get { return levelSelectCtrl; }
				set
				{
					levelSelectCtrl = value;
					if (levelSelectCtrl != null)
					{
						cameraConfig = levelSelectCtrl.sceneCamera.GetComponent<LevelSelectCameraConfig>();
						cameraConfig.cameraPath = LevelSelectCommonController.Get().cameraPaths[levelSelectCtrl.sceneRootID];
					}
				}
			}
		}
		
		RoomChainNode prevRoom;
		RoomChainNode curRoom;
		RoomChainNode nextRoom;

		/// <summary>
		/// Neighbor the camera is moving toward during a transit, chosen in
		/// OffsetCameraWithRoomPath; null outside a transit.
		/// </summary>
		RoomChainNode roomBeingEntered = null;
		
		App.RoomSequence focusedRoomSequence;
		public int focusedLevelIdx = 0;

		/// <summary>
		/// -1 means not yet set, and OffsetCameraWithRoomPath then copies it from room data.
		/// </summary>
		float curCamDistToPath = -1.0f;		

		/// <summary>
		/// Distance change per unit of horizontal camera travel, used by
		/// LerpCameraDistToTargetDist.
		/// </summary>
		float camDistUpdateSpeed = 0.8f;

		float camTargetLerpDirection = 1.0f;

		private Collider prevSceneCollider;

		/// <summary>
		/// Camera position at the end of the last CheckCameraTransitArea; movement direction and
		/// the distance blend are measured against it.
		/// </summary>
		Vector3 prevCamPos = new Vector3();

		float curCamTargetDistToPath;
		float prevCamTargetDistToPath;
		RoomChainNode camDistTargetRoom = null;

		/// <summary>
		/// inTransit holds while the view-centre ray hits a transit area but no room camera box.
		/// transitProgress runs from 0 to 1 across the gap between two rooms' camera boxes and
		/// exceeds 1 past it.
		/// </summary>
		bool inTransit = false;
		float transitProgress = 0.0f;
		
		/// <summary>
		/// Which neighbor is being entered. Each is set on entering a transit and both are cleared
		/// when it ends.
		/// </summary>
		bool enteringNextZone = false;
		bool enteringPrevZone = false;

		/// <summary>
		/// Keeps the shared main camera built only once, from the first focused controller to
		/// register.
		/// </summary>
		bool cameraSpawned = false;
		
		private enum SceneLoadMode
		{
			All,
			OnlyMainAndNeighbors,
		}
		private SceneLoadMode sceneLoadMode = SceneLoadMode.All;

		/// <summary>
		/// When true, startup gathers every room in front of the camera for several frames before
		/// fading in; it starts false here.
		/// </summary>
		private bool preplaceAssetsInCameraView = false;
		private List<LevelSelectSceneRootLogic> sceneControllers;
		private LevelSelectSceneRootLogic focusedController = null;
		
		private Dictionary<LevelSelectSceneRootLogic, Vector3> initialScenePositions;

		/// <summary>
		/// Frames rendered with the rooms gathered before they are put back; initialScenePositions
		/// holds where they go back to.
		/// </summary>
		private int frameToWaitForGPUWarmup = 15;
		private int framesRendered = 0;
		private bool texturesUploaded = false;

		private LevelSelectCanvasLogic levelSelectCanvasLogic;

		LevelSelectCanvasLogic.LevelSelectCanvasModel levelSelectCanvasModel;

		TutorialCanvasLogic.TutorialCanvasModel tutorialCanvasModel;

		private DeviceOrientation orientation;
		private PlayerStatsController playerStatsCtrl = null;

		/// <summary>
		/// Set once a fade-out has started a loader preload; Update keeps calling the matching Try
		/// method until that loader is ready.
		/// </summary>
		private bool levelLaunchInProgress = false;
		private bool streetLaunchInProgress = false;
		private bool levelSelectRelaunchInProgress = false;

		private FMODManager.ParamEventInstance ambienceSnapshotEvent;

		/// <summary>
		/// Counts frames until textures are marked uploaded. When the count reaches
		/// frameToWaitForGPUWarmup it puts the rooms back, starts the fade-in and stops counting.
		/// With 15 and a count reset to 0, the restore happens on the 16th call.
		/// </summary>
		void HandleLevelSelectShowDelay()
		{
			if (framesRendered == frameToWaitForGPUWarmup && !texturesUploaded)
			{
				ResetScenePositions();
				texturesUploaded = true;
				StartFadeIn();
			}
			if (!texturesUploaded)
			{
				framesRendered++;
			}
		}

		/// <summary>
		/// Records each room root's position and moves every root except the focused one onto the
		/// focused room's position. Each root is shrunk to a tenth, so all rooms render inside the
		/// camera view during the warmup frames.
		/// </summary>
		void ForceGraphicsUpload()
		{
			foreach (LevelSelectSceneRootLogic ctrl in sceneControllers)
			{
				initialScenePositions.Add(ctrl, ctrl.transform.parent.position);

				if (ctrl != focusedController)
				{
					ctrl.transform.parent.position = focusedController.transform.parent.position;
				}
				
				ctrl.transform.parent.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			}
			
			framesRendered = 0;
			Shader.WarmupAllShaders();
		}

		void ResetScenePositions()
		{
			foreach (LevelSelectSceneRootLogic ctrl in sceneControllers)
			{
				ctrl.transform.parent.position = initialScenePositions[ctrl];
				ctrl.transform.parent.localScale = Vector3.one;
			}	
		}

		void AddLockInput()
		{
			lockInput++;
			SetActiveInputOnTransition(false);
		}

		/// <summary>
		/// Clamps the count at zero, so an extra release re-enables input rather than going
		/// negative.
		/// </summary>
		void RemoveLockInput()
		{
			lockInput--;
			if (lockInput <= 0)
			{
				lockInput = 0;
				SetActiveInputOnTransition(true);
			}
		}

		/// <summary>
		/// Applies the lock state: while locked, touch game input is disabled and the dim panel
		/// blocks UI raycasts. It needs the level-select canvas from SpawnUI.
		/// </summary>
		void SetActiveInputOnTransition(bool active)
		{
			CanvasGroup img = levelSelectCanvasLogic.Model.dimPanelInstance.GetComponent<CanvasGroup>();
			if ( cameraControls.touchController != null )
				cameraControls.touchController.disableGameInput = !active;
			if (img != null)
				img.blocksRaycasts = !active;
		}

		/// <summary>
		/// Shows the dim panel and takes an input lock. It waits delay seconds, fades the panel
		/// from clear to black over 0.33 s, then calls onFinish. The lock is not released here, and
		/// each caller's onFinish leaves the map.
		/// </summary>
		IEnumerator AnimateFadeOut(float delay, UnityAction onFinish)
		{
			LevelSelectCanvasLogic levelSelectCanvasLogic = levelSelectCanvas.GetCurrentCanvas().GetComponent<LevelSelectCanvasLogic>();
			levelSelectCanvasLogic.Model.dimPanelInstance.SetActive(true);
			
			Image faderImage = levelSelectCanvasLogic.Model.dimPanelInstance.GetComponent<Image>();
			
			AddLockInput();

			Tweener fadeTweener = new SequenceTweener(new WaitTweener(delay)
				, new FloatTweener(0.0f, 1.0f, delegate(float value) { faderImage.color = new Color(0.0f, 0.0f, 0.0f, value); }).SetDuration(0.33f)
				);

			while (!fadeTweener.IsDone)
			{
				yield return null;
				fadeTweener.Update();
			}

			onFinish();
		}

		/// <summary>
		/// Fades the dim panel from black to clear over 0.33 s, hides it, releases one input lock
		/// (the one set in PostRoomLoadInitialization) and then calls onFinish.
		/// </summary>
		IEnumerator AnimateFadeIn(UnityAction onFinish)
		{
			LevelSelectCanvasLogic levelSelectCanvasLogic = levelSelectCanvas.GetCurrentCanvas().GetComponent<LevelSelectCanvasLogic>();


			Tweener fadeTweener = new FloatTweener(1.0f, 0.0f, delegate(float value) { levelSelectCanvasLogic.Model.dimPanelInstance.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, value); }).SetDuration(0.33f);

			while (!fadeTweener.IsDone)
			{
				yield return null;
				fadeTweener.Update();
			}

			levelSelectCanvasLogic.Model.dimPanelInstance.SetActive(false);
			RemoveLockInput();

			onFinish();
			yield break;
		}

		void StartFadeIn()
		{
			StartCoroutine(AnimateFadeIn(delegate { }));
		}
		
		/// <summary>
		/// Turns true on the first frame LevelSelectCommonController exists; LoadRooms runs on that
		/// frame only.
		/// </summary>
		bool commonsLoaded = false;
		/// <summary>
		/// Builds a node for the room after the current one by list index, with no controller, or
		/// returns null at the end of the list.
		/// </summary>
		RoomChainNode GetNextRoomInChain()
		{
			int idx = StaticGameData.roomMetadata.GetRoomIndex(curRoom.room) + 1;
			if (idx < StaticGameData.roomMetadata.rooms.Count)
			{
				return new RoomChainNode(StaticGameData.roomMetadata.rooms[idx]);
			}
			
			return null;
		}
		
		RoomChainNode GetPrevRoomInChain()
		{
			int idx = StaticGameData.roomMetadata.GetRoomIndex(curRoom.room) - 1;
			if (idx >= 0)
			{
				return new RoomChainNode(StaticGameData.roomMetadata.rooms[idx]);
			}
			
			return null;
		}

		/// <summary>
		/// Frame loop. Nothing runs until asset bundles are ready and the common controller exists,
		/// and nothing past the scene-load check runs until every room controller has registered.
		/// After that it handles orientation, warmup, camera bounds and panning, room transit,
		/// tutorials, keyboard shortcuts and pending scene launches.
		/// </summary>
		public void Update()
		{
			if (!AssetBundleManager.Instance.BundleReady)
				return;

			if (!commonsLoaded)
			{
				commonsLoaded = LevelSelectCommonController.Get() != null;
				if(!commonsLoaded)
					return;

				LoadRooms();
			}
			if (!CheckRoomSceneLoadCompletion())
				return;
			
			if(orientation != UIManager.Instance.CurrentOrientation)
				OnOrientationChanged();

			if (!levelSelectCanvasLogic.Model.inStreet && preplaceAssetsInCameraView)
				HandleLevelSelectShowDelay();
						
			UpdateCameraMovementBounds();
			cameraControls.Update();

			CheckCameraTransitArea();

			TutorialUpdate();
				
			// Keyboard shortcuts: Left Alt with an arrow key jumps the camera 60 units, and Left
			// Alt with C retries the auto login. Holding 1 or 5 sets the time scale, and holding R
			// adds a pending reward every frame it is held.
			if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyUp(KeyCode.LeftArrow))
			{
				AlignCameraOnX(Camera.main.transform.position.x-60.0f);
			}
			
			if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyUp(KeyCode.RightArrow))
			{
				AlignCameraOnX(Camera.main.transform.position.x + 60.0f);
			}

			if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyUp(KeyCode.C))
			{
				Debug.Log("Forcing Playfab connection...");
				ADConnectionManager.TryAutoLogin();
			}

			if (Input.GetKey(KeyCode.Alpha1))
			{
				Time.timeScale = 1f;
			}
			if (Input.GetKey(KeyCode.Alpha5))
			{
				Time.timeScale = 5f;
			}

			if (Input.GetKey(KeyCode.R))
			{
				StaticGameData.CurrentProgressData.AddPendingReward(0);
			}
			
			if (levelLaunchInProgress)
			{
				TryLaunchLevel();
			}
			if (streetLaunchInProgress)
			{
				TryLaunchStreet();
			}
			if (levelSelectRelaunchInProgress)
			{
				TryRelaunchLevelSelect();
			}

		}

		/// <summary>
		/// Advances each pending scene load. A load held at 0.9 progress is allowed to activate and
		/// reports one loading step; reaching 1.0 reports another step and drops it, so each scene
		/// reports two steps. The return value is allSceneControllersLoaded, which only
		/// registration sets.
		/// </summary>
		bool CheckRoomSceneLoadCompletion()
		{
			List<AsyncOperation> completedOperations = new List<AsyncOperation>();
			List<AsyncOperation> remainingOperations = new List<AsyncOperation>(roomSceneLoadOperations.Keys);

			foreach (AsyncOperation asyncOp in remainingOperations)
			{
				int lastPercent = roomSceneLoadOperations[asyncOp];
				int currentPercent = Mathf.FloorToInt(asyncOp.progress * 10.0f);

				int proginc = currentPercent - lastPercent;
				roomSceneLoadOperations[asyncOp] = currentPercent;
				if (!asyncOp.allowSceneActivation && asyncOp.progress >= 0.9f)
				{
					asyncOp.allowSceneActivation = true;
					LoadingScreenController.Get().OnLoadingStepCompletedInstant(1);
				}
				else if (asyncOp.progress >= 1.0f)
				{
					LoadingScreenController.Get().OnLoadingStepCompletedInstant(1);
					completedOperations.Add(asyncOp);
				}
			}
			for (int i = 0; i < completedOperations.Count; i++)
				roomSceneLoadOperations.Remove(completedOperations[i]);

			if (!allSceneControllersLoaded)
				return false;

			return true;
		}

		/// <summary>
		/// Camera distance depends on orientation, so it is recomputed. During a transit the target
		/// for the room being entered is rebuilt in the same direction; otherwise the distance
		/// snaps to the current room's value. Any pan block is released.
		/// </summary>
		void OnOrientationChanged()
		{
			panningBlocked = false;

			if (roomBeingEntered != null)
			{
				if (camDistTargetRoom != null)
				{
					SetCameraDistTargetFromRoomData(camTargetLerpDirection > 0.0f ? true : false, camDistTargetRoom);
				}
			}
			else
			{
				SetCameraDistFromRoomData();
			}
			orientation = UIManager.Instance.CurrentOrientation;

		}

		bool allSceneControllersLoaded = false;
		Dictionary<AsyncOperation, int> roomSceneLoadOperations;

		/// <summary>
		/// Ticks the tutorial controller and the pending delay tween, which fires its launch or
		/// play callback when done.
		/// </summary>
		private void TutorialUpdate()
		{
			if (tutorialCtrl != null)
				tutorialCtrl.Update();

			if (firstExpTutoDelay != null && !firstExpTutoDelay.IsDone)
				firstExpTutoDelay.Update();
		}

		/// <summary>
		/// Keeps the camera on the current room's path at its current x, backed off by
		/// curCamDistToPath. During an on-path transit it blends toward the path of the neighbor
		/// being entered. Outside a transit, near a chain end that has a neighbor, it keeps the
		/// camera x; elsewhere it uses the path point's own x. Pan stoppers are applied last.
		/// </summary>
		public void OffsetCameraWithRoomPath()
		{
			if (curRoom != null)
			{
				bool isOnLine;
				LevelSelectCameraConfig camConfig = curRoom.cameraConfig;
				
				if (curCamDistToPath == -1.0f)
				{
					SetCameraDistFromRoomData();
				}
				
				Vector3 cameraSplinePoint = camConfig.cameraPath.GetPointOnPathForXCoord(mainCamera.transform.position.x, out isOnLine);
				Vector3 camOffsetFocalPoint = cameraSplinePoint;
				camOffsetFocalPoint.x = mainCamera.transform.position.x;
				Vector3 camTargetPosition = camOffsetFocalPoint - mainCamera.transform.forward * curCamDistToPath;
				
				Vector3 prevCamPos = mainCamera.transform.position;
				
				if (!isOnLine)
				{
					mainCamera.transform.position = camTargetPosition;
				}
				else if (isOnLine)
				{					
					if (inTransit)
					{
						Vector3 nextRoomCamPos = Vector3.zero;
						Vector3 prevRoomCamPos = Vector3.zero;
						
						float distToNext = float.MaxValue;
						float distToPrev = float.MaxValue;
						
						if (nextRoom.room != null)
						{
							if(nextRoom.cameraConfig == null)
							{
								Debug.Log("nextRoom.cameraConfig is null!");
							}
							CatmullRomTrackLogic track = nextRoom.cameraConfig != null ? nextRoom.cameraConfig.cameraPath : null;
							if(track == null)
							{
								int roomIdx = StaticGameData.roomMetadata.GetRoomIndex(nextRoom.room);
								track = LevelSelectCommonController.Get().cameraPaths[roomIdx];
							}

							nextRoomCamPos = track.GetPointOnPathForXCoord(mainCamera.transform.position.x, out isOnLine);
							distToNext = Mathf.Abs(mainCamera.transform.position.x - nextRoomCamPos.x);
						}
						
						if (prevRoom.room != null)
						{
							prevRoomCamPos = prevRoom.cameraConfig.cameraPath.GetPointOnPathForXCoord(mainCamera.transform.position.x, out isOnLine);
							distToPrev = Mathf.Abs(mainCamera.transform.position.x - prevRoomCamPos.x);
						}
						
						// The nearer neighbor path in x is chosen: distToNext 0 against distToPrev
						// 12 picks the next room. The distance target resets only when the choice
						// changes, and equal distances change nothing.
						if (roomBeingEntered != nextRoom && distToNext < distToPrev)
						{
							roomBeingEntered = nextRoom;
							SetCameraDistTargetFromRoomData(true, roomBeingEntered);
						}
						
						if (roomBeingEntered != prevRoom && distToNext > distToPrev)
						{
							roomBeingEntered = prevRoom;
							SetCameraDistTargetFromRoomData(false, roomBeingEntered);
						}
						
						if (roomBeingEntered != null)
						{
							Vector3 focusedScenePathPoint = roomBeingEntered.cameraConfig.cameraPath.GetPointOnPathForXCoord(mainCamera.transform.position.x, out isOnLine);
							Vector3 focusedScenePos = focusedScenePathPoint - mainCamera.transform.forward * curCamDistToPath;
							focusedScenePos.x = mainCamera.transform.position.x;
							
							// transitProgress 0 keeps the current room's position; 1 lands fully
							// on the entered room's path.
							camTargetPosition = Vector3.Lerp(camTargetPosition, focusedScenePos, transitProgress);
							mainCamera.transform.position = camTargetPosition;
						}
					}
					else
					{
						roomBeingEntered = null;
						
						Vector3 startPoint = camConfig.cameraPath.GetPointAtNormalizedLength(0.0f);
						Vector3 endPoint = camConfig.cameraPath.GetPointAtNormalizedLength(1.0f);
						
						// Closeness to the path's start or end decides which chain end, and so
						// which neighbor, applies.
						bool closerToStart = (mainCamera.transform.position - startPoint).magnitude < (mainCamera.transform.position - endPoint).magnitude;
						bool isFirstZone = closerToStart && prevRoom != null && prevRoom.room != null;
						bool isLastZone = !closerToStart && nextRoom != null && nextRoom.room != null;
						
						if (isFirstZone || isLastZone)
						{							
							mainCamera.transform.position = camTargetPosition;
						}
						else
						{
							mainCamera.transform.position = cameraSplinePoint - mainCamera.transform.forward * curCamDistToPath;
						}
					}
				}
								
				CheckForPanningStopper();
			}
		}

		/// <summary>
		/// Stops panning past the current room's stopper box, acting only when the last move heads
		/// toward it. Example: moving from x 10 to 12 with the stopper at 30 gives +1 for both
		/// signs. It finds the stopper face toward the camera and tests whether that face is in
		/// view. If so, it casts against the LSCameraHelper layer to pull the camera back 0.05
		/// short of the face.
		/// </summary>
		void CheckForPanningStopper()
		{
			BoxCollider panStopper = curRoom.LevelSelectCtrl.cameraPanStopper;

			if (panStopper != null)
			{
				Vector3 camTargetPos = mainCamera.transform.position;
				Vector3 stopperPos = panStopper.transform.position;

				if (!panStopper.enabled)
				{
					panningBlocked = false;
					return;
				}

				if (Mathf.Sign(camTargetPos.x - prevCamPos.x) == Mathf.Sign(stopperPos.x - camTargetPos.x))
				{
					if (panningBlocked)
					{
						mainCamera.transform.position = lastPanBlockPos;
					}

					// The planes are reordered for device orientation, so indices 1 and 2 refer to
					// that remap rather than the default order.
					mainCameraPlanes = GetCameraFrustumPlanesBasedOnOrientation();

					float sign = Mathf.Sign(camTargetPos.x - stopperPos.x);

					// Face x: with the camera left of the stopper the sign is -1, giving the
					// centre minus half the width.
					float stopperRayOriginPlaneDist = (stopperPos.x + panStopper.bounds.size.x * sign * 0.5f);

					// do raycast to check whether bounds box is inside viewport

					Plane boundsPlane = mainCameraPlanes[2];
					Plane nearPlane = mainCameraPlanes[1];

					float distToHit = 0.0f;
					Vector3 stopperRayOrigin = new Vector3(stopperRayOriginPlaneDist, panStopper.bounds.min.y, panStopper.bounds.center.z);
					Ray stopperRay = new Ray(stopperRayOrigin, new Vector3(0.0f, 1.0f, 0.0f));

					// A vertical ray from the face's bottom meets plane 2; the face counts as in
					// view when that point lies on the side plane 1's normal points to.
					bool intersection = boundsPlane.Raycast(stopperRay, out distToHit);
					bool isPointIn = false;
					Vector3 intersectedPt = Vector3.zero;

					if (intersection)
					{

						intersectedPt = stopperRay.origin + stopperRay.direction * distToHit;
						bool insideCamera = nearPlane.GetSide(intersectedPt);
						if (insideCamera)
						{
							isPointIn = true;
						}
					}

					if (isPointIn)
					{
						//now find out how much to move the camera back since a point from inside bounding box is colliding with upright plane
						RaycastHit hitInfo;

						Vector3 camPlaneIntersectionRayOrigin = new Vector3(camTargetPos.x, camTargetPos.y, camTargetPos.z);
						Plane rightmostViewportPlane = mainCameraPlanes[1];
						Plane bottomViewportPlane = mainCameraPlanes[2];
						// The cross product of the two plane normals runs along the line where
						// those planes meet.
						Vector3 castDir = Vector3.Cross(bottomViewportPlane.normal, rightmostViewportPlane.normal);

						if (Physics.Raycast(camPlaneIntersectionRayOrigin, castDir, out hitInfo, float.MaxValue, 1 << LayerMask.NameToLayer("LSCameraHelper")))
						{
							cameraControls.StopPan();

							float ptStopperOffset = 0.05f;

							float xOffset = stopperRayOriginPlaneDist - (hitInfo.point.x + ptStopperOffset);

							float cameraDeltaX = camTargetPos.x + xOffset;
							// y and z follow the same fraction of the move as x: previous x 10,
							// target 12 and corrected x 11 give 0.5.
							float lerpFactor = (Mathf.Abs(prevCamPos.x - cameraDeltaX) / Mathf.Abs(prevCamPos.x - camTargetPos.x));
							mainCamera.transform.position = new Vector3(cameraDeltaX, Mathf.Lerp(prevCamPos.y, camTargetPos.y, lerpFactor), Mathf.Lerp(prevCamPos.z, camTargetPos.z, lerpFactor));

							panningBlocked = true;
							// Saved so later frames can snap back here while still pushing toward
							// the stopper.
							lastPanBlockPos = mainCamera.transform.position;
						}
					}
				}
				else
				{
					panningBlocked = false;
				}
			}
		}

		/// <summary>
		/// Per-frame room transit. It measures progress across the gap to the neighbor being
		/// entered and casts a ray through the view centre to find room camera boxes or transit
		/// areas. From that it sets which side is being entered, repositions the camera on the path
		/// and advances the distance blend. Last, it switches rooms once the entry is complete.
		/// </summary>
		void CheckCameraTransitArea()
		{	
			LevelSelectSceneRootLogic sceneController = null;

			if (Get())
			{
				if (enteringNextZone)
				{
					sceneController = Get().GetLevelSelectSceneCtrlForNextRoom();
				}
				if (enteringPrevZone)
				{
					sceneController = Get().GetLevelSelectSceneCtrlForPrevRoom();
				}
			}
			
			transitProgress = 0.0f;
			
			if ((enteringNextZone || enteringPrevZone))
			{
				if(sceneController != null)
				{
					BoxCollider thisCameraBox;
					BoxCollider otherCameraBox; 

					switch(UIManager.Instance.CurrentOrientation)
					{
					case DeviceOrientation.Portrait:
					default:
						thisCameraBox = curRoom.LevelSelectCtrl.cameraBoxPortrait; 
						otherCameraBox = sceneController.cameraBoxPortrait;
						break;
					case DeviceOrientation.LandscapeLeft:
					case DeviceOrientation.LandscapeRight:
						thisCameraBox = curRoom.LevelSelectCtrl.cameraBoxLandscape; 
						otherCameraBox = sceneController.cameraBoxLandscape;
						break;                    
					}

					Vector3 curRoomBoxCenter = thisCameraBox.center + thisCameraBox.transform.position;
					Vector3 nextRoomBoxCenter = otherCameraBox.center + otherCameraBox.transform.position;

					float transitLength;
					if (enteringNextZone)
					{
						// Entering next, example: a current box at centre 0 and width 40 has its
						// right edge at 20; a next box at centre 70 and width 40 has its left edge
						// at 50. The gap is 30, so camera x 35 gives 15 / 30 = 0.5. Entering
						// previous measures leftward from the current box's left edge.
						transitLength = (nextRoomBoxCenter.x-otherCameraBox.size.x*0.5f) - (curRoomBoxCenter.x + thisCameraBox.size.x * 0.5f);
						transitProgress = (mainCamera.transform.position.x - (curRoomBoxCenter.x + thisCameraBox.size.x * 0.5f)) / (transitLength);
					}
					if (enteringPrevZone)
					{
						transitLength = (curRoomBoxCenter.x-thisCameraBox.size.x*0.5f - (nextRoomBoxCenter.x + otherCameraBox.size.x*0.5f));
						transitProgress = ((curRoomBoxCenter.x-thisCameraBox.size.x*0.5f) - mainCamera.transform.position.x) / (transitLength);
					}

					// The neighbor's bounds weigh into camera movement in proportion to progress.
					cameraControls.SetSecondColliderInfluence(transitProgress);
				}
			}
						
			inTransit = true;
			bool isTransitionArea = false;
			bool isFinalNextZone = false;
			bool isFinalPrevZone = false;
			float camPosDelta = (prevCamPos - mainCamera.transform.position).magnitude;
			
			Ray camRay = mainCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0.0f));
			// Moving the origin 100 units back along the ray also catches colliders around and
			// behind the camera.
			camRay.origin += -camRay.direction * 100.0f;

			int numHits = Physics.RaycastNonAlloc(camRay, areaTransitHits);
			bool truePositives = false;

			for (int i = 0; i < numHits; i++)
			{
				RaycastHit hit = areaTransitHits[i];
				if (hit.collider != null)
				{
					// A CameraBox hit means the view centre is inside a room's box, so there is no
					// transit. When a side is being entered and progress is past 1, that side's
					// entry becomes final. Otherwise a box differing from prevSceneCollider
					// decides the side by their x order.
					if (hit.collider.name.Contains("CameraBox"))
					{
						truePositives = true;

						inTransit = false;

						if (transitProgress > 1.0f)
						{
							if (enteringNextZone)
							{
								isFinalNextZone = true;
								break;
							}

							if (enteringPrevZone)
							{
								isFinalPrevZone = true;
								break;
							}

						}
						else if (prevSceneCollider != null && prevSceneCollider != hit.collider)
						{
							if(prevSceneCollider.transform.position.x < hit.collider.transform.position.x)
							{
								isFinalNextZone = true;
								break;
							}
							if(prevSceneCollider.transform.position.x > hit.collider.transform.position.x)
							{
								isFinalPrevZone = true;
								break;
							}
						}
					}

					if(hit.collider.name.Contains("TransitArea"))
					{					
						isTransitionArea = true;
					}
				}
			}

			if (!truePositives)
				prevSceneCollider = null;
			
			if (!isTransitionArea)
			{
				inTransit = false;
			}

			if (inTransit)
			{
				// The side is chosen only when a transit starts, from the direction of the last
				// move, and stays fixed until the transit ends; the extra bounds collider is then
				// switched off.
				if (!enteringNextZone && !enteringPrevZone)
				{
					if (mainCamera.transform.position.x > prevCamPos.x)
					{
						enteringNextZone = true;
						
						cameraControls.SetSecondColliderInfluence(0.0f);
					}
					
					if (mainCamera.transform.position.x < prevCamPos.x)
					{
						enteringPrevZone = true;
						cameraControls.SetSecondColliderInfluence(0.0f);
					}
				}
			}
			else
			{
				cameraControls.ActivateNextBoundsCollider(false);
				enteringNextZone = false;
				enteringPrevZone = false;
			}

			// Placement and the distance blend run before prevCamPos is updated, since both
			// measure movement against it. The room switch comes last, so this frame used the old
			// chain.
			OffsetCameraWithRoomPath();

			LerpCameraDistToTargetDist();

			prevCamPos = mainCamera.transform.position;
			
			if (isFinalPrevZone)
			{
				OnPrevRoomEntered();
			}
			
			if (isFinalNextZone)
			{
				OnNextRoomEntered();
			}
			
		}

		/// <summary>
		/// Sets camera bounds from the current room's box for the orientation. While a side is
		/// being entered, the neighbor's box is added as a second collider. Every orientation other
		/// than the two landscapes uses the portrait boxes.
		/// </summary>
		void UpdateCameraMovementBounds()
		{
			LevelSelectSceneRootLogic sceneController = null;
			
			if (enteringNextZone)
			{
				sceneController = GetLevelSelectSceneCtrlForNextRoom();
				cameraControls.ActivateNextBoundsCollider(true);
			}
			
			if (enteringPrevZone)
			{
				sceneController = GetLevelSelectSceneCtrlForPrevRoom();
				cameraControls.ActivateNextBoundsCollider(true);
			}

			switch(UIManager.Instance.CurrentOrientation)
			{
			case DeviceOrientation.Portrait:
			default:
				cameraControls.SetBoundsFromCollider(curRoom.LevelSelectCtrl.cameraBoxPortrait);

				if (sceneController != null)
				{
					cameraControls.SetBoundsFromCollider(sceneController.cameraBoxPortrait, true);
				}
				break;
			case DeviceOrientation.LandscapeLeft:
			case DeviceOrientation.LandscapeRight:
				cameraControls.SetBoundsFromCollider(curRoom.LevelSelectCtrl.cameraBoxLandscape);
				
				if (sceneController != null)
				{
					cameraControls.SetBoundsFromCollider(sceneController.cameraBoxLandscape, true);
				}
				break;
			}
		}

		/// <summary>
		/// Unity returns planes as left, right, bottom, top, near, far. On mobile, or in the editor
		/// when not on desktop, the first four are remapped to the device orientation. Upside down
		/// swaps left with right and bottom with top; LandscapeRight gives bottom, top, right,
		/// left, and LandscapeLeft gives top, bottom, left, right. Other orientations keep Unity's
		/// order, and near and far never move.
		/// </summary>
		public Plane[] GetCameraFrustumPlanesBasedOnOrientation()
		{
			Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(mainCamera);
			
			if( Application.isMobilePlatform || (Application.isEditor && !UIManager.Instance.DesktopPlatform) ) 
			{
				Plane curLeftPlane = frustumPlanes[0];
				Plane tmp = curLeftPlane;
				switch(UIManager.Instance.CurrentOrientation)
				{
				case DeviceOrientation.Portrait:
					break;
				case DeviceOrientation.PortraitUpsideDown:
					curLeftPlane = frustumPlanes[0];				
					frustumPlanes[0] = frustumPlanes[1];
					frustumPlanes[1] = curLeftPlane; 
					
					curLeftPlane = frustumPlanes[3];				
					frustumPlanes[3] = frustumPlanes[2]; 
					frustumPlanes[2] = curLeftPlane;                    
					break;
				case DeviceOrientation.LandscapeRight:
					curLeftPlane = frustumPlanes[0];                  
					frustumPlanes[0] = frustumPlanes[2];
					
					tmp = frustumPlanes[3];				                    
					frustumPlanes[3] = curLeftPlane;
					
					curLeftPlane = frustumPlanes[1];				
					frustumPlanes[1] = tmp;
					frustumPlanes[2] = curLeftPlane;                    
					break;
				case DeviceOrientation.LandscapeLeft:
					curLeftPlane = frustumPlanes[0];                  
					frustumPlanes[0] = frustumPlanes[3];
					
					tmp = frustumPlanes[2];				                    
					frustumPlanes[2] = curLeftPlane;
					
					curLeftPlane = frustumPlanes[1];				
					frustumPlanes[1] = tmp;
					
					frustumPlanes[3] = curLeftPlane;
					break;
				}
			}
			
			return frustumPlanes;
		}

		void CatalogActiveScene()
		{
			mainCamera = Camera.main;
		}

		/// <summary>
		/// Entry point for each loaded room scene. It links the scene's path nodes, hides its own
		/// camera and path, and attaches it to any matching chain node. The focused room's
		/// controller becomes focusedController, and the first such one builds the shared camera by
		/// copying its scene camera. Other controllers start at their room's first level. When the
		/// count reaches gate progress + 1, loading ends and the return sequence starts.
		/// </summary>
		public void RegisterLevelSelectSceneController(LevelSelectSceneRootLogic controller)
		{			
			Debug.Log("Register level select controller!");
			string ctrlSceneName = controller.gameObject.scene.name;
			bool prepareSetup = false;
			RoomSequence ctrlRoomSequence = null;
			LevelSelectCommonController.Get().ActivateCommons(true);
			controller.pathNodesRoot = LevelSelectCommonController.Get().pathNodesRoots[controller.sceneRootID];
			// A repeat registration is not added to the list twice, but the rest of the setup
			// still runs for it.
			if (!sceneControllers.Contains(controller))
			{
				sceneControllers.Add(controller);
			}
			
			controller.sceneCamera.gameObject.SetActive(false);
			// Untagging keeps Camera.main pointing at the shared camera built below.
			controller.sceneCamera.gameObject.tag = "Untagged";

			LevelSelectCameraConfig cameraConfig = controller.sceneCamera.GetComponent<LevelSelectCameraConfig>();
			if (cameraConfig != null)
			{
				if (cameraConfig.cameraPath != null)
					cameraConfig.cameraPath.gameObject.SetActive(false);
			}

			if (curRoom != null && curRoom.room != null && curRoom.room.levelSelectSceneName == ctrlSceneName)
			{
				curRoom.LevelSelectCtrl = controller;
				ctrlRoomSequence = curRoom.room;
			}
			
			if (prevRoom != null && prevRoom.room != null && prevRoom.room.levelSelectSceneName == ctrlSceneName)
			{
				prevRoom.LevelSelectCtrl = controller;
				ctrlRoomSequence = prevRoom.room;
			}
			
			if (nextRoom != null && nextRoom.room != null && nextRoom.room.levelSelectSceneName == ctrlSceneName)
			{
				nextRoom.LevelSelectCtrl = controller;
				ctrlRoomSequence = nextRoom.room;
			}
			
			// Only the controller whose room is both focused and current gets the focused level.
			prepareSetup = ctrlRoomSequence == focusedRoomSequence && ctrlRoomSequence == curRoom.room;

			if (prepareSetup)
			{
				focusedController = controller;
				
				if (!cameraSpawned)
				{
					cameraSpawned = true;

					GameObject prefab = new GameObject("LevelSelectCamera");
					mainCamera = prefab.AddComponent<Camera>();
					mainCamera.CopyFrom(controller.sceneCamera);
					mainCamera.tag = "MainCamera";

					GlobalProjectorManager.Get().SetActiveGameCamera(mainCamera);

					SceneManager.MoveGameObjectToScene(prefab, SceneManager.GetSceneByName("LevelSelectMain"));

					cameraControls.Initialize(mainCamera, OnClick, controller.cameraFocalPoint);
					cameraControls.allowYPanning = false;
					UpdateCameraPanningLimits();

					// One FMOD listener is kept on the shared camera.
					if (mainCamera.GetComponent<StudioListener>() == null)
					{
						mainCamera.gameObject.AddComponent<StudioListener>();
					}
				}
				
				controller.Initialize(focusedLevelIdx, true);

				// With no pending transition the first-experience tutorial is checked now;
				// otherwise it is checked after the transition in the return sequence.
				if (!ShouldShowLevelMarkerTransition())
					CheckFirstExperienceTutorialTrigger();
			}
			else
			{
				// A controller for a room outside the three-node chain is found by walking the
				// chain outward with throwaway nodes, previous rooms first, then next ones.
				if (ctrlRoomSequence == null)
				{
					bool found = false;
					if (curRoom != null && curRoom.room != null && curRoom.room.levelSelectSceneName == ctrlSceneName)
					{
						ctrlRoomSequence = curRoom.room;
						found = true;
					}

					if (!found)
					{
						for (RoomChainNode prevRoomCont = prevRoom;
						     prevRoomCont != null && prevRoomCont.room != null;
						     prevRoomCont = new RoomChainNode(StaticGameData.GetPreviousRoom(prevRoomCont.room)))
						{
							if (prevRoomCont.room.levelSelectSceneName == ctrlSceneName)
							{
								ctrlRoomSequence = prevRoomCont.room;
								found = true;
								break;
							}
						}
					}
					
					if (!found)
					{
						for (RoomChainNode nextRoomCont = nextRoom;
						     nextRoomCont != null && nextRoomCont.room != null;
						     nextRoomCont = new RoomChainNode(StaticGameData.GetNextRoom(nextRoomCont.room)))
						{
							if (nextRoomCont.room.levelSelectSceneName == ctrlSceneName)
							{
								ctrlRoomSequence = nextRoomCont.room;
								found = true;
								break;
							}
						}
					}
				}

				int initialLevelIdx = StaticGameData.roomMetadata.GetFirstLevelForRoom(ctrlRoomSequence);
				controller.Initialize(initialLevelIdx, false);
			}
			
			// Gate progress index 2 means rooms 0 to 2 were loaded, so the third registration
			// completes loading.
			int sceneProgress = StaticGameData.roomMetadata.GetGateProgressIndex() + 1;
			if (sceneControllers.Count == sceneProgress)
			{
				allSceneControllersLoaded = true;
				StaticGameData.delayMenuLoaderFinish = false;
				if (LoaderSceneManager.Get().IsLoaderScenePreloaded(LoaderSceneType.LoaderMenuScene))
				{
					LoaderSceneManager.Get().StartLoaderScenePreload(LoaderSceneType.LoaderSceneNew);
				}
				ScriptProfiler.Get().StopMeasure("Level select launch");
				ScriptProfiler.Get().StopMeasure("QuitGame");
				StartCoroutine(ProcessOnReturnToLevelSelectDialogs());
			}
		}

		LastOpenedDialog lastDialog = null;

        /// <summary>
        /// Counter callbacks. The Init actions and the star and heart Animation actions are invoked
        /// without a null check during the return sequence, so they must be assigned before the
        /// last room scene registers.
        /// </summary>
        public UnityAction<int> OnStarIncreaseInit;
        public UnityAction<int> OnKeyIncreaseInit;
        public UnityAction<int> OnHeartIncreaseInit;

        public UnityAction<int> OnStarIncreaseAnimation;
        public UnityAction<int> OnKeyIncreaseAnimation;
        public UnityAction<int> OnHeartIncreaseAnimation;
	}
}

/*
 * Runs the street scene: it starts shared game services, reads taps on the 3D street, opens
 * overlays and tutorials, and hands off to a loader scene when the player leaves. Awake sets up
 * the services, which a street profiler can switch off one by one, then builds the touch
 * controller, the top-indicator canvas and the tutorial canvas, and hooks decorator, neighborhood
 * and connection events. Start picks which loader scene to preload from the player's progress.
 * Update steps two hand-run animations, the touch controller and the tutorials each frame. It
 * launches the preloaded scene once a fade-out has set a launch flag and the preload reports
 * ready.
 */
using Game;
using UnityEngine;
using System.Linq;
using Game.UI;
using System.IO;
using App.UI;
using System.Collections;
using Util.Tweens;
using App;
using App.Purchases;
using Game.Statistics;
using System.Collections.Generic;
using System;
using Game.Social;
using Game.Tutorial;
using UnityEngine.UI;
using UnityEngine.Events;
using Game.Profiling;
using FMODUnity;
using Util;
using Decorator.UI;
using Decorator;
using Object = UnityEngine.Object;

namespace Street
{
	/// <summary>
	/// Other objects reach this component through the static Instance, which Awake sets, so the
	/// most recently woken StreetCameraLogic is the one returned.
	/// </summary>
	public class StreetCameraLogic : MonoBehaviour
	{
        /// <summary>
        /// PlayerPrefs keys. For the first-experience key only its presence is checked; for the
        /// gifting key the stored value must be 1 to count as done.
        /// </summary>
        public static readonly string StreetFirstExpTutoKey = "StreetFirstExpTutoComplete";
        public static readonly string GiftingTutoKey = "GiftingTutoComplete";

		/// <summary>
		/// Built in Awake with OnTrySingleTouch and OnClickScreen as callbacks, and stepped once
		/// per frame from Update.
		/// </summary>
		Game.TouchController tc;

		public Camera mainCamera;

		public TMP_Street_CameraController streetCameraCtrl;

		/// <summary>
		/// While true, OnClickScreen ignores taps. Overlays, pending connections and gift claiming
		/// set it, and each of them clears it again in its own close or finish path.
		/// </summary>
		public bool inputDisabled = false;

        public Collider corridorEnterCollider;
        public Collider vendingMachineCollider;

        public Collider optionsCollider;
        public Object levelSelectCanvasLandscapePrefab;
        public Object settingsCanvasPrefab;
        

        [HideInInspector]
        CanvasLogic levelSelectCanvas;
        LevelSelectCanvasLogic levelSelectCanvasLogic;

        /// <summary>
        /// Awake clears this before spawning the indicators, so the top canvas is spawned only once
        /// per instance.
        /// </summary>
        public bool shouldShowEnergyIndicator = true;

		public Object vmLandscapeUI;
		public Object vmPrefab;
		public TitleScreen titleScreen;

        /// <summary>
        /// Marks an open overlay, so that the end of a pending connection does not turn input back
        /// on underneath it.
        /// </summary>
        bool overlayBusy;

        float cameraDepth;
		/// <summary>
		/// Only ApplyInertia reads and writes this speed; its magnitude decays toward zero while
		/// its sign is kept.
		/// </summary>
		float cameraXSpeed = 0.0f;

        IEnumerator anim;
        IEnumerator savedCameraAnim;
        /// <summary>
        /// Advanced one step per frame in Update and set back to null when it finishes. While it is
        /// non-null, OnClickScreen ignores taps, so a second fade cannot start from a tap.
        /// </summary>
        IEnumerator fadeAnim;

        CanvasLogic vmShopUI;

        CanvasLogic settingsUI;

        CanvasLogic coinsGemsVMOverlay;

        public Object tutorialCanvasPrefab;
        public Object tutorial3DContentPrefab;
        public Object tutorialVignettePrefab;
        public Material levelButtonVignetteMaskMat;

        public GameObject tutorialUITapHandPrefab;
        public GameObject tutorialUITapZonePrefab;
        
        TutorialController tutorialCtrl;
        CanvasLogic tutorialUI;

        TutorialCanvasLogic.TutorialCanvasModel tutorialCanvasModel;

        public Transform tutorialFocusNodeTarget;
        public Transform tutorialGiftFocusNodeTarget;

        public Material firstHouseItemTutoVignetteMaskMat;
        public Transform firstHouseItemTutoFocusNodeTarget;
        public Camera decoratorCamera;

        /// <summary>
        /// Created when the first-experience tap zone is clicked. TutorialUpdate steps it until
        /// IsDone, and when it finishes it calls the chosen launch method.
        /// </summary>
        WaitTweener firstExpTutoDelay;

        static StreetCameraLogic instance;

        public static StreetCameraLogic Instance { get { return instance; } }

        /// <summary>
        /// These two flags are set only inside fade-out callbacks. Update clears a flag and
        /// launches the loader scene once nextSceneToPreload is preloaded, so the launch waits for
        /// both the fade and the preload.
        /// </summary>
        bool levelSelectLaunchInProgress;
        bool levelLaunchInProgress;

        DecoratorLogic decoratorLogic;
        /// <summary>
        /// Set by the decorator's initialized callback. OnLoadingScreenClosed does not start item
        /// or gifting tutorials until it is true.
        /// </summary>
        bool decoratorReady;

        /// <summary>
        /// Chosen in Start from completed levels. It decides both which scene is preloaded and
        /// whether the door leads to the first level or to level select.
        /// </summary>
        LoaderSceneType nextSceneToPreload;

        void Awake()
		{
            // Assigned before any other setup so that objects created below can already reach
            // Instance.
            instance = this;
            UIManager.Instance.InitializeUIPools();
            Debug.Log("StreetCameraLogic awake @" + Time.realtimeSinceStartup + "s");
            var streetProfiler = StreetProfilerHelper.Get();//its always in streetscene
            // Each flag is true only when a profiler exists and has that subsystem turned off.
            // With no profiler, every flag is false and everything starts normally.
            bool skipFMOD = streetProfiler && !streetProfiler.initFMOD;
            bool skipStaticInit = streetProfiler && !streetProfiler.initStatic;
            bool skipNetworkManager = streetProfiler && !streetProfiler.initNetworkManager;
            bool skipTuto = streetProfiler && !streetProfiler.initStreetTuto;

            if (!skipStaticInit)
            {
                StaticGameData.InitializeGameDataOnce();
            }
            if (!skipNetworkManager)
            {
                StaticGameData.InitializeNetworkManager();
            }else
            {
                Debug.Log("Skipped network manager");
            }
            if (!skipFMOD)
            {
                var fmm = StaticGameData.FMODManager;
                Audio.AmbientSoundController.Get().Init();
            }else
            {
                Debug.Log("Skipped fmod");
            }

            tc = new Game.TouchController(null);
			tc.trySingleTouchCallback = OnTrySingleTouch;
			tc.onClickCallback = OnClickScreen;

            if (shouldShowEnergyIndicator)
            {
                shouldShowEnergyIndicator = false;
                ShowTopIndicators();
            }

            decoratorLogic = streetCameraCtrl.decorator.GetComponent<DecoratorLogic>();
            // This callback is assigned with "=" and so replaces any earlier handler. The opened
            // and closed events use += and are removed again in OnDestroy.
            decoratorLogic.OnDecoratorInitialized = () =>
            {
                decoratorReady = true;
            };
            decoratorLogic.OnDecoratorOpened += OnDecoratorOpened;
            decoratorLogic.OnDecoratorClosed += OnDecoratorClosed;

            if (!skipTuto)
            {
                SpawnTutorialUI();
                InitTutorialController();
            }else
            {
                Debug.Log("Skipped tuto");
            }
            
            // These are static events that outlive the scene. OnDestroy unsubscribes them so a
            // destroyed instance is not called later.
            PopulateNeighborhood.OnLateInitialize += OnNeighborhoodLateInitialized;
            PopulateNeighborhood.OnInitialize += OnNeighborhoodInitialized;

            // While a connection is pending, taps on both this component and the camera controller
            // are blocked. When it stops, input comes back only if no overlay is open, so an open
            // overlay keeps its blocked input.
            ADConnectionManager.OnPendingConnectionStart = () =>
            {
                inputDisabled = true;
                if (streetCameraCtrl != null)
                {
                    streetCameraCtrl.inputDisabled = true;
                }
            };
            ADConnectionManager.OnPendingConnectionStop = () =>
            {
                if (!overlayBusy)
                {
                    inputDisabled = false;
                    if (streetCameraCtrl != null)
                    {
                        streetCameraCtrl.inputDisabled = false;
                    }
                }
            };
        }
      
		void Start ()
		{
            LoaderSceneManager.Get().SetActiveScene();
            PlayerStatsController.Get().OnStreetEntered();

            titleScreen.OnTransitionToStreetComplete = OnTransitionFromTitleScreenComplete;

            // On later visits the hearts timer shows at once. On the first title-screen access it
            // is shown after the title transition, in OnTransitionFromTitleScreenComplete.
            if (!TitleScreen.initialTitleScreenAccess)
            {
                InfiniteHeartsTimerController.Get().TryShowTimerUI();
            }
            
            GlobalProjectorManager.Get().projectionZoomLevels = new List<float>() { 0.7f, 1.0f };
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            SceneCrawler.Get().OnSreetSceneEntered(this);

            //set nextSceneToPreload
            if (StaticGameData.CurrentProgressData.totalLevelsCompleted == 0)
            {
                // With 0 levels completed, the new-player loader is preloaded and the door
                // launches the first level directly. With 1 or more, the menu loader is preloaded
                // and the door opens level select.
                nextSceneToPreload = LoaderSceneType.LoaderSceneNew;
            }
            else
            {
                nextSceneToPreload = LoaderSceneType.LoaderMenuScene;
            }

            // Preloading begins on entry so the scene is likely ready by the time the door is
            // tapped; Update polls for readiness before launching.
            LoaderSceneManager.Get().StartLoaderScenePreload(nextSceneToPreload);

            // The listener is added only when it is missing, so the camera never carries two of
            // them.
            if (mainCamera.GetComponent<FMODUnity.StudioListener>() == null)
            {
                mainCamera.gameObject.AddComponent<FMODUnity.StudioListener>();
            }

            // The loader's canvas model can be null. In that case OnLoadingScreenClosed is never
            // hooked, and the item and gifting tutorials start only from the title transition.
            if (MenuLoaderLogic.canvasModel != null)
            {
                MenuLoaderLogic.canvasModel.OnHideFinish = OnLoadingScreenClosed;
            }

            StaticGameData.comingDirectlyFromStreet = true;

            EnablePlayerDoorIndicator(true);

            StoreController.TryInitialize();
        }

        private void OnDestroy()
        {
            PopulateNeighborhood.OnLateInitialize -= OnNeighborhoodLateInitialized;
            PopulateNeighborhood.OnInitialize -= OnNeighborhoodInitialized;

            if (decoratorLogic != null)
            {
                decoratorLogic.OnDecoratorOpened -= OnDecoratorOpened;
                decoratorLogic.OnDecoratorClosed -= OnDecoratorClosed;
            }
        }

        void Update ()
		{
            // The IEnumerators are pumped by hand rather than run as coroutines. Each frame calls
            // MoveNext once, so one yield null in AnimateFadeOut equals one frame.
            if (anim != null)
			{
				if (!anim.MoveNext())
				{
					anim = null;
				}
			}
            if(fadeAnim != null)
            {
                if (!fadeAnim.MoveNext())
                {
                    fadeAnim = null;
                }
            }

            tc.Update ();

            TutorialUpdate();

            // Each flag is cleared before the launch, so the loader scene is launched once even if
            // Update keeps running during the scene change.
            if(levelSelectLaunchInProgress && LoaderSceneManager.Get().IsLoaderScenePreloaded(nextSceneToPreload))
            {
                levelSelectLaunchInProgress = false;
                LoaderSceneManager.Get().LaunchLoaderScene(nextSceneToPreload, LoaderTrigger.Street);
            }
            if(levelLaunchInProgress && LoaderSceneManager.Get().IsLoaderScenePreloaded(nextSceneToPreload))
            {
                levelLaunchInProgress = false;
                LoaderSceneManager.Get().LaunchLoaderScene(nextSceneToPreload, LoaderTrigger.Street);
            }
        }

        void TutorialUpdate()
        {
            if (tutorialCtrl != null)
            {
                tutorialCtrl.Update();
            }

            // The delay is only stepped while it is unfinished, so its finish callback fires a
            // single time.
            if (firstExpTutoDelay != null && !firstExpTutoDelay.IsDone)
            {
                firstExpTutoDelay.Update();
            }
        }

        /// <summary>
        /// Lowers the speed's magnitude by slowdownPerSecond times the frame time, stops at zero
        /// and keeps the sign. For example, speed -3 with slowdown 10 and a 0.1 s frame gives
        /// max(0, 3 - 1) = 2, so the new speed is -2.
        /// </summary>
        void ApplyInertia(float slowdownPerSecond)
        {
            if (Mathf.Abs(cameraXSpeed) != 0.0f)
            {
                cameraXSpeed = Mathf.Sign(cameraXSpeed) * Mathf.Max(0, Mathf.Abs(cameraXSpeed) - slowdownPerSecond * Time.deltaTime);
            }
        }

		/// <summary>
		/// Accepts every single touch, so the touch controller treats all taps as candidates for
		/// OnClickScreen.
		/// </summary>
		public bool OnTrySingleTouch (Vector3 mousePosition)
		{
			return true;
		}

		public void OnClickScreen (Vector3 mousePosition)
		{
            if (inputDisabled)
            {
                return;
            }
            if (fadeAnim != null)
            {
                return;
            }

			// RaycastAll returns hits in no particular order, so they are sorted by distance and
			// only the nearest collider is acted on.
			RaycastHit[] hits = Physics.RaycastAll(mainCamera.ScreenPointToRay(mousePosition));
			if (hits.Length > 0)
			{
				Collider co = hits.OrderBy(t => t.distance).First().collider;

                if (co == corridorEnterCollider)
				{
                    // A gift is claimed only when one is available and infinite hearts mode is
                    // off. Taps and the back button stay blocked until ClaimGift calls back.
                    if (GiftingManager.Instance.AvailableGiftsCount > 0 && !InfiniteHeartsTimerController.Get().InfiniteHeartsModeOn())
                    {
                        inputDisabled = true;
                        UIManager.Instance.GoBackBlocked = true;
                        StaticGameData.FMODManager.TriggerEvent("event:/Street_Level/Click_Gift", false);
                        GiftingManager.Instance.ClaimGift(() =>
                        {
                            inputDisabled = false;
                            UIManager.Instance.GoBackBlocked = false;
                        });
                    }else
                    {
                        // Progress is saved before leaving. The route follows nextSceneToPreload,
                        // so it always matches the scene being preloaded.
                        StaticGameData.SaveProgressDataToFile();
                        if(nextSceneToPreload == LoaderSceneType.LoaderSceneNew)
                        {
                            LaunchFirstLevel();
                        }else
                        {
                            LaunchLevelSelect();
                        }
                        // The title screen's back handler is removed so that the back button
                        // cannot fire it while the street is being left.
                        UIManager.Instance.UnregisterGoBackListener(titleScreen.OnExit);
                    }
				}
                else if (co == optionsCollider)
                {
                    // The options and vending machine colliders only play a click sound here;
                    // their screens are opened from buttons on the top canvas.
                    StaticGameData.FMODManager.TriggerEvent("event:/UI/Generic_Button_Click", false);
                }
				else if (co == vendingMachineCollider)
				{
                    StaticGameData.FMODManager.TriggerEvent("event:/UI/Generic_Button_Click",false);
				}
                else if(co.gameObject.GetComponent<FacebookSignLogic>() != null)
                {
                    //fb sign
                    FacebookSignLogic fbSign = co.gameObject.GetComponent<FacebookSignLogic>();
                    fbSign.OnSignClicked();
                }
			}
		}

        /// <summary>
        /// Fades the level-select dim panel from alpha 0 to 1 over 0.33 s, which is about 20 frames
        /// at 60 fps. It then destroys the tutorial canvas, cleans up FMOD and calls onFinish.
        /// Update drives it through fadeAnim.
        /// </summary>
        IEnumerator AnimateFadeOut(UnityAction onFinish)
        {
            StaticGameData.FMODManager.TriggerEvent("event:/UI/Door",false);

            LevelSelectCanvasLogic levelSelectCanvasLogic = levelSelectCanvas.GetCurrentCanvas().GetComponent<LevelSelectCanvasLogic>();

            levelSelectCanvasLogic.Model.dimPanelInstance.SetActive(true);
            var faderImage = levelSelectCanvasLogic.Model.dimPanelInstance.GetComponent<Image>();
            faderImage.SetAlpha(0.0f);
            var fadeTweener = new SequenceTweener(
                new FloatTweener(0.0f, 1.0f, value => faderImage.SetAlpha(value))
                .SetDuration(0.33f)
            );

            // The first yield comes before the first tweener update, so the panel stays at alpha 0
            // for one frame before it starts to darken.
            while (!fadeTweener.IsDone)
            {
                yield return null;
                fadeTweener.Update();
            }

            UIManager.Instance.DestroyCanvas(tutorialUI);

            StaticGameData.FMODManager.Cleanup();

            onFinish();
        }

        public void LaunchLevelSelect()
        {
            // The loader settings are written before the fade starts, so they are already in place
            // when Update launches the loader scene.
            StaticGameData.menuLoaderSceneName = "LevelSelectMain";
            StaticGameData.delayMenuLoaderFinish = true;
            // The exit work waits until the screen is fully dimmed. Setting the flag at the end
            // lets Update launch as soon as the preload is also done.
            fadeAnim = AnimateFadeOut(() =>
            {
                PlayerStatsController.Get().OnStreetExited();

                ScriptProfiler.Get().Measure("Level select launch");


                UIManager.Instance.DestroyCanvas(levelSelectCanvas);
                InfiniteHeartsTimerController.Get().HideTimerUI();
                levelSelectLaunchInProgress = true;
            });
            // Street music is stopped right away, while the fade is still running rather than
            // after it.
            MusicController.Get().Stop(MusicController.MusicType.Street);
        }

        void LaunchFirstLevel()
        {
            // Global level index 0 is the first level of the game. If TryGetLevelInfo finds no
            // entry for it, nothing is launched and no fade starts.
            LaunchLevelWithID(0);
            MusicController.Get().Stop(MusicController.MusicType.Street);
        }

        void LaunchLevelWithID(int globalLevelIdx)
        {
            int levelIndex;
            RoomSequence room;
            string levelName;
            var exists = StaticGameData.TryGetLevelInfo(globalLevelIdx, out room, out levelIndex, out levelName);
            if (exists)
            {
                // The first level is launched without spending energy.
                LaunchLevel(levelIndex, levelName, room, false, 0.4f);
            }
        }

        void LaunchLevel(int levelIndex, string levelName, RoomSequence room ,bool loseEnergy, float launchDelay = 1.2f)
        {
            UIManager uiManager = UIManager.Instance;
            // Only the file name without its extension is kept, under LevelFiles/. For example, a
            // level name "Rooms/level3.json" gives the path "LevelFiles/level3".
            string levelPath = "LevelFiles/" + Path.GetFileNameWithoutExtension(levelName);
            StaticGameData.FMODManager.TriggerEvent("event:/UI/Level_Select_Play", false);
            // This fade runs from Update through fadeAnim, so OnClickScreen blocks taps during it.
            fadeAnim = AnimateFadeOut(() => {
                // The level launch, canvas teardown and flag are delayed until the fade completes,
                // the same way as in LaunchLevelSelect.
                GlobalProjectorManager.Get().ClearRendererMaterialCache();
                StaticGameData.LaunchLevelWithLoaderNew(levelPath, room.name, levelIndex);
                uiManager.DestroyCanvas(levelSelectCanvas);
                levelLaunchInProgress = true;
                InfiniteHeartsTimerController.Get().HideTimerUI();
            });
        }

		void ShowTopIndicators()
		{
            UIManager uiManager = UIManager.Instance;
			// The model wires the canvas's overlay, shop, settings and gift buttons back to the
			// handlers in this class. The erase-all action is left null on the street.
			levelSelectCanvas = uiManager.SpawnCanvasLogic(levelSelectCanvasLandscapePrefab, new LevelSelectCanvasLogic.LevelSelectCanvasModel
				{
                    inStreet = true,
                    onClickEraseAllButton = null,
                    onOverlayClose = OnOverlayClose,
                    onOverlayOpen = OnOverlayOpen,
                    onVMShopClickCallback = OnVMShopOpen,
                    onSettingsButtonClickCallback = OnSettingsOpen,
                    onGiftButtonClickCallback = OnGiftDialogOpen
				});

            levelSelectCanvasLogic = levelSelectCanvas.GetCurrentCanvas().GetComponent<LevelSelectCanvasLogic>();

            //update layers
            var loadingScreenUI = uiManager.FindCanvas("LoadingScreenUI");
            // The loading screen canvas, if it is still present, is shifted up a layer so the
            // newly spawned indicator canvas does not cover it.
            if (loadingScreenUI != null)
            {
                uiManager.ShiftCanvasLayerUp(loadingScreenUI);
            }
        }

        /// <summary>
        /// Sets overlayBusy together with the input flags, so the connection-stop callback in Awake
        /// will not turn input back on while the overlay is open.
        /// </summary>
        public void OnOverlayOpen()
         {
            overlayBusy = true;
            inputDisabled = true;
            if (streetCameraCtrl != null)
            {
                streetCameraCtrl.inputDisabled = true;
            }
        }
         /// <summary>
         /// Clears all three flags together. Overlays are not counted, so closing one overlay turns
         /// input back on even if another is still open.
         /// </summary>
         public void OnOverlayClose()
         {
            overlayBusy = false;
            inputDisabled = false;
            if (streetCameraCtrl != null)
            {
                streetCameraCtrl.inputDisabled = false;
            }
        }

        /// <summary>
        /// The settings canvas calls OnSettingsClose from its exit button, which destroys the
        /// canvas and turns input back on.
        /// </summary>
        void OnSettingsOpen()
        {
            OnOverlayOpen();
            UIManager uiManager = UIManager.Instance;
            settingsUI = uiManager.SpawnCanvasLogic(settingsCanvasPrefab, new SettingsCanvasLogic.SettingsModel
            {
                onClickExitCallback = OnSettingsClose
            });
        }

        void OnSettingsClose()
        {
            UIManager uiManager = UIManager.Instance;
            uiManager.DestroyCanvas(settingsUI);
            OnOverlayClose();
        }

        /// <summary>
        /// Opens the shop with CloseVMShop as its close callback and adds a coins and gems overlay
        /// on top. The stats entry call here is paired with OnVendingMachineExited in CloseVMShop.
        /// </summary>
        void OnVMShopOpen()
        {
            OnOverlayOpen();
            VMShopPanelLogic.SpawnVendingMachineShop(CloseVMShop);
            UIManager uiManager = UIManager.Instance;
            var prefab = uiManager.UIPrefabs[UIPrefabKey.CoinsGemsOverlay];
            coinsGemsVMOverlay = uiManager.SpawnCanvasLogic(prefab, null);
            PlayerStatsController.Get().OnVendingMachineEntered();
        }

        public void CloseVMShop()
        {
            UIManager uiManager = UIManager.Instance;
            uiManager.DestroyCanvas(coinsGemsVMOverlay);
            uiManager.DestroyCanvas(vmShopUI);
            PlayerStatsController.Get().OnVendingMachineExited();
            OnOverlayClose();
        }

        /// <summary>
        /// In infinite hearts mode no dialog opens and input is left as it is. Otherwise input
        /// stays blocked until the dialog's close callback runs OnOverlayClose.
        /// </summary>
        public void OnGiftDialogOpen()
        {
            if (InfiniteHeartsTimerController.Get().InfiniteHeartsModeOn())
            {
                return;
            }
            OnOverlayOpen();
            GiftingManager.SpawnGifitngDialog(()=>
            {
                OnOverlayClose();
            },this);
        }

        public void CloseGiftDialog()
        {

        }

        /// <summary>
        /// The tutorial canvas is spawned hidden and shown only when a tutorial starts. Each layout
        /// change hands the new canvas back to the tutorial controller.
        /// </summary>
        void SpawnTutorialUI()
        {
            UIManager uiManager = UIManager.Instance;
            tutorialCanvasModel = new TutorialCanvasLogic.TutorialCanvasModel((GameObject)tutorial3DContentPrefab, (GameObject)tutorialVignettePrefab, tutorialUITapHandPrefab, tutorialUITapZonePrefab);
            tutorialUI = uiManager.SpawnCanvasLogic(tutorialCanvasPrefab, tutorialCanvasModel);
            tutorialUI.gameObject.SetActive(false);
            tutorialUI.OnDidChangeLayout = OnPostTutorialLayoutChange;
        }

        /// <summary>
        /// Returns true when the key is absent and no levels are completed, or when the prefs
        /// ignore player progress. For example, a missing key with 0 levels gives true, while a
        /// present key with 0 levels gives false unless the ignore flag is set.
        /// </summary>
        bool CheckFirstExperienceTutorialTrigger()
        {
            var profilePrefs = StaticGameData.baseGamePrefs;

            var playerProgress = StaticGameData.CurrentProgressData.GetTotalLevelsCompleted();

            bool hasSeenBefore = false;
            if (PlayerPrefs.HasKey(StreetFirstExpTutoKey))
            {
                hasSeenBefore = true;
            }

            bool ignorePlayerProgress = profilePrefs.ignorePlayerProgressForTuto;

            if ((!hasSeenBefore && playerProgress == 0) || ignorePlayerProgress)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts the first-street tutorial: a mask and tap zone are placed on the door focus node
        /// as seen by the main camera. Street input, the decorator and the door indicator are
        /// turned off until the player taps the zone.
        /// </summary>
        void LaunchFirstExperienceTutorial()
        {
            tutorialCtrl.TriggerTutorial(TutorialType.FirstTimeStreet, false);
            tutorialCtrl.onTapZoneClicked = OnFirstExpTutoTapZoneClicked;
            tutorialCtrl.onTutorialCompleted = OnFirstExpTutoCompleted;

            tutorialCanvasModel.tutorialMaskMat = levelButtonVignetteMaskMat;
            tutorialCanvasModel.tutorialMaskTarget = tutorialFocusNodeTarget;
            tutorialCanvasModel.tutorialMaskRadius = 0.4f;
            tutorialCanvasModel.tutorialMaskTargetCamera = Camera.main;
            tutorialCanvasModel.tapZoneTarget = tutorialFocusNodeTarget;
            tutorialCanvasModel.tapZoneArea = 2.0f;
            tutorialCanvasModel.tapHandOffsetFromMask = 0.25f;
            tutorialCanvasModel.tapHandSize = 0.5f;
            tutorialUI.gameObject.SetActive(true);

            var tutorialLogic = tutorialUI.GetCurrentCanvas().GetComponent<TutorialCanvasLogic>();
            tutorialLogic.Initialize();
            
            if (tutorialUI.GetCurrentCanvas() != null)
            {
                UIManager.Instance.ShiftCanvasLayerUp(tutorialUI);
            }

            streetCameraCtrl.inputDisabled = true;
            if (streetCameraCtrl.decorator != null)
            {
                streetCameraCtrl.decorator.SetActive(false);
            }

            EnablePlayerDoorIndicator(false);
        }

        /// <summary>
        /// Skipped in infinite hearts mode, which is the same case in which OnGiftDialogOpen would
        /// not open the dialog that this tutorial relies on.
        /// </summary>
        void LaunchGiftingTutorial()
        {
            if (InfiniteHeartsTimerController.Get().InfiniteHeartsModeOn())
            {
                return;
            }
            tutorialCtrl.TriggerTutorial(TutorialType.Gifting, false);
            tutorialCtrl.onTutorialCompleted = OnGiftingTutoCompleted;

            tutorialCanvasModel.tutorialMaskMat = levelButtonVignetteMaskMat;
            tutorialCanvasModel.tutorialMaskTarget = tutorialGiftFocusNodeTarget;
            tutorialCanvasModel.tutorialMaskRadius = 0.5f;
            tutorialCanvasModel.tutorialMaskTargetCamera = decoratorCamera;

            tutorialUI.gameObject.SetActive(true);
            var tutorialLogic = tutorialUI.GetCurrentCanvas().GetComponent<TutorialCanvasLogic>();
            tutorialLogic.Initialize();

            // The gift dialog must exist before it can be looked up by name below. Infinite
            // hearts mode was ruled out above, so OnGiftDialogOpen spawns it.
            OnGiftDialogOpen();

            if (tutorialUI.GetCurrentCanvas() != null)
            {
                UIManager.Instance.ShiftCanvasLayerUp(tutorialUI);
            }

            var giftingUI = UIManager.Instance.FindCanvas("GiftingDialogUI").GetCurrentCanvas().GetComponent<GiftingDialogCanvasLogic>();
            giftingUI.BlockGoBack();
            // The ticket widget is hidden for the tutorial; OnGiftingTutoCompleted shows it again
            // and also restores the back button.
            giftingUI.ticketCanvasGroup.gameObject.SetActive(false);

            streetCameraCtrl.inputDisabled = true;
            if (streetCameraCtrl.decorator != null)
            {
                streetCameraCtrl.decorator.SetActive(false);
            }

            EnablePlayerDoorIndicator(false);
        }

        void LaunchFirstHouseItemOrNewHouseTutorial()
        {
            // The flag is cleared as soon as it is read, so the item display runs at most once per
            // request, even if the item is no longer in the catalog.
            if (StaticGameData.sendToStreetForItemDisplay)
            {
                StaticGameData.sendToStreetForItemDisplay = false;
                var item = StaticGameData.ItemCatalog.GetItemForCatalogItemID(StaticGameData.streetItemToDisplayID);
                if (item != null)
                {
                    bool isHouseLevel = item.type == ADItemCatalog.ADItemType.HouseLevel;
                    // A HouseLevel item plays the new-house tutorial, which only opens the
                    // decorator. Any other item plays the first-item tutorial, which also selects
                    // the matching category tab. The second assignment below overrides the first
                    // for house levels.
                    var tutoType = isHouseLevel ? TutorialType.NewHouse : TutorialType.FirstHouseItem;
                    tutorialCtrl.TriggerTutorial(tutoType, false);
                    tutorialCtrl.onTutorialCompleted = OnFirstHouseItemTutorialCompleted;
                    if (isHouseLevel)
                    {
                        tutorialCtrl.onTutorialCompleted = OnNewHouseTutorialCompleted;
                    }

                    tutorialCanvasModel.tutorialMaskMat = firstHouseItemTutoVignetteMaskMat;
                    tutorialCanvasModel.tutorialMaskTarget = firstHouseItemTutoFocusNodeTarget;
                    tutorialCanvasModel.tutorialMaskRadius = 0.25f;
                    tutorialCanvasModel.tutorialMaskTargetCamera = decoratorCamera;

                    tutorialUI.gameObject.SetActive(true);
                    var tutorialLogic = tutorialUI.GetCurrentCanvas().GetComponent<TutorialCanvasLogic>();
                    tutorialLogic.Initialize();

                    if (tutorialUI.GetCurrentCanvas() != null)
                    {
                        UIManager.Instance.ShiftCanvasLayerUp(tutorialUI);
                    }

                    streetCameraCtrl.inputDisabled = true;
                }
            }
        }

        /// <summary>
        /// After a layout change the controller is pointed at the new canvas's TutorialCanvasLogic,
        /// so it keeps driving the current one.
        /// </summary>
        void OnPostTutorialLayoutChange(Canvas canvas)
        {
            var tutorialLogic = canvas.GetComponent<TutorialCanvasLogic>();
            tutorialCtrl.RefreshTutorialCanvas(tutorialLogic);
        }

        /// <summary>
        /// Launches after a 1 s wait that TutorialUpdate steps. The target follows
        /// nextSceneToPreload, just as a door tap does.
        /// </summary>
        void OnFirstExpTutoTapZoneClicked()
        {
            firstExpTutoDelay = new WaitTweener(1.0f);
            Tweener.Callback launchMethod = LaunchLevelSelect;
            if (nextSceneToPreload == LoaderSceneType.LoaderSceneNew)
            {
                launchMethod = LaunchFirstLevel;
            }
            firstExpTutoDelay.SetOnFinish(launchMethod);
            UIManager.Instance.UnregisterGoBackListener(titleScreen.OnExit);
        }

        void OnFirstExpTutoCompleted()
        {
            // Any stored value counts, since CheckFirstExperienceTutorialTrigger only checks
            // whether the key exists.
            PlayerPrefs.SetInt(StreetFirstExpTutoKey, 1);
        }

        /// <summary>
        /// Undoes what LaunchGiftingTutorial set: the decorator and door indicator return, and the
        /// dialog's back button and ticket widget come back.
        /// </summary>
        void OnGiftingTutoCompleted()
        {
            PlayerPrefs.SetInt(GiftingTutoKey, 1);
            if(streetCameraCtrl.decorator != null)
            {
                streetCameraCtrl.decorator.SetActive(true);
            }
            EnablePlayerDoorIndicator(true);

            var giftingUI = UIManager.Instance.FindCanvas("GiftingDialogUI").GetCurrentCanvas().GetComponent<GiftingDialogCanvasLogic>();
            giftingUI.UnblockGoBack();
            giftingUI.ticketCanvasGroup.gameObject.SetActive(true);
            giftingUI.DisplayTicketWidget(true);
        }

        void OnNewHouseTutorialCompleted()
        {
            decoratorLogic.ForceDecoratorOpen();
        }

        void OnFirstHouseItemTutorialCompleted()
        {
            decoratorLogic.SelectCategoryTabMatchingCatalogItemID(StaticGameData.streetItemToDisplayID);
            decoratorLogic.ForceDecoratorOpen();            
        }

        /// <summary>
        /// Reads the canvas that SpawnTutorialUI created, so it has to run after it, as it does in
        /// Awake. The model gets the controller so the canvas can reach it.
        /// </summary>
        void InitTutorialController()
        {
            TutorialCanvasLogic tutorialCanvasLogic = tutorialUI.GetCurrentCanvas().GetComponent<TutorialCanvasLogic>();
            tutorialCtrl = new TutorialController(null, tutorialCanvasLogic);
            tutorialCanvasModel.tutorialCtrl = tutorialCtrl;
        }
        #region Callbacks
        /// <summary>
        /// Checks tutorials in priority order: first experience, then the pending item display,
        /// then gifting. Gifting runs only when tickets are held and the gifting key is not 1. At
        /// most one tutorial starts.
        /// </summary>
        void OnTransitionFromTitleScreenComplete()
        {
            if (CheckFirstExperienceTutorialTrigger())
            {
                LaunchFirstExperienceTutorial();
            }else if (StaticGameData.sendToStreetForItemDisplay)
            {
                LaunchFirstHouseItemOrNewHouseTutorial();
            }else
            {
                if(StaticGameData.CurrentProgressData.GiftTicketsAmount > 0 && PlayerPrefs.GetInt(GiftingTutoKey,0) != 1)
                {
                    LaunchGiftingTutorial();
                }
            }
           
            InfiniteHeartsTimerController.Get().TryShowTimerUI();
        }

        void OnLoadingScreenClosed()
        {
            //after loading screen closes, if no tutorial, check if there's items to put in the decorator
            if (decoratorReady && !tutorialCtrl.TutorialInProgress() && !TitleScreen.initialTitleScreenAccess)
            {
                if (StaticGameData.sendToStreetForItemDisplay)
                {
                    LaunchFirstHouseItemOrNewHouseTutorial();
                }
                else
                {
                    if (StaticGameData.CurrentProgressData.GiftTicketsAmount > 0 && PlayerPrefs.GetInt(GiftingTutoKey, 0) != 1)
                    {
                        LaunchGiftingTutorial();
                    }
                }
            }
        }

        void EnablePlayerDoorIndicator(bool enable)
        {
            // The door indicator is hidden while a tutorial or the decorator is open and shown
            // again when they finish.
            PlayerDoorIndicator playerDoorIndicator = PopulateNeighborhood.Instance.playerDoorIndicator;
            playerDoorIndicator.gameObject.SetActive(enable);
        }

        void OnNeighborhoodLateInitialized()
        {
            //check for tuto activation
            if (!CheckFirstExperienceTutorialTrigger())
            {
                EnablePlayerDoorIndicator(true);
            }
        }

        void OnNeighborhoodInitialized()
        {
            //check for tuto activation
            if (!CheckFirstExperienceTutorialTrigger())
            {
                EnablePlayerDoorIndicator(true);
            }
        }

        void OnDecoratorOpened()
        {
            // Hides the door indicator while the decorator is open; OnDecoratorClosed shows it
            // again.
            EnablePlayerDoorIndicator(false);
        }
        void OnDecoratorClosed()
        {
            EnablePlayerDoorIndicator(true);
        }
        #endregion

        public TutorialType GetActiveTutorialType()
        {
            // Returns None when tutorials were never set up or none is running.
            if(tutorialCtrl != null && tutorialCtrl.TutorialInProgress())
            {
                return tutorialCtrl.GetActiveTutorialType();
            }

            return TutorialType.None;
        }
	}
}

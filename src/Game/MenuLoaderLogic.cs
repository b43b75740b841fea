using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using App;
using App.UI;
using Util;
using Game.UI;

namespace Game 
{
    /// <summary>
    /// Used with the mini loader scene to display the loading screen,
    /// fire OnReady() in the loading screen canvas, and load the menu scene
    /// </summary>
    public class MenuLoaderLogic : MonoBehaviour 
    {
        #region Serialized Fields
        public Object loadingScreenLandscapePrefab;
        public Object loadingScreenPortraitPrefab;
        #endregion Serialized Fields

        #region Private Fields
        AsyncOperation loadingScene;
        UnityAction loadFinishCallback;
        IEnumerator mainThreadWork;
        IEnumerator sceneLoadUpdater;
        int sceneLoadStepsCompleted;
        int unloadResourcesStepsCompleted;
        const int sceneLoadStepsTotal = 9;
        bool ready;
        CanvasLogic loaderCanvas;
        public static LoadingScreenCanvasLogic.LoadingScreenModel canvasModel;
        #endregion Private Fields

        #region Unity Lifecycle

        void Awake() 
        {
            
            LoaderSceneManager.Get().RegisterLoader(LoaderSceneType.LoaderMenuScene, 
                transform.parent.gameObject);
            UIManager uiManager = UIManager.Instance;
            uiManager.OnCanvasSpawnedCallback += OnCanvasSpawned;
            uiManager.OnCanvasActiveStateChangedCallback += OnCanvasActiveStateChanged;
        }

        // Use this for initialization
        public void Start() 
        {
            sceneLoadStepsCompleted = 0;
            ready = false;
            StaticGameData.currentLevelProgressKey = null; /// reset level progress key so next level start would be from 0 (i.e. tutorial only)

            if (LoaderSceneManager.Get().currentLoaderScene != LoaderSceneType.LoaderMenuScene)
            {
                // exit early if menu loader is not the current scene; happens when app is killed & restarted
                transform.parent.gameObject.SetActive(false);
                return;
            }
            transform.parent.gameObject.SetActive(true); // Parent object has been set to false previously to prevent pre-mature execution of this MonoBehaviour.

            UIManager uiManager = UIManager.Instance;

            // will destroy duplicates of this canvasprefab
            // even if they are from a freshly loaded scene
            // does not destroy duplicates of other canvases
            // DestroyAllCanvases calls DontDestroyOnLoad,
            // so it must only be called before loading scenes if it is being passed desired prefabs
            uiManager.DestroyAllCanvases();

            // Base step count for the bar. When the trigger is LevelSelect or Level, two more steps
            // are added per gate up to the next one. For example, a gate progress index of 2 means
            // gate 3 is next, so the total is 16 + 3 * 2 = 22.
            int totalLoadingSteps = 16;
            LoaderTrigger loaderTrigger = LoaderSceneManager.Get().loaderTrigger;
            if (loaderTrigger == LoaderTrigger.LevelSelect || loaderTrigger == LoaderTrigger.Level) 
            {
                int gateIdxGoingTo = StaticGameData.roomMetadata.GetGateProgressIndex() + 1;
                totalLoadingSteps += gateIdxGoingTo * 2;
            }
            
            // stepsCompleted starts at 3, so the bar opens partly filled rather than at zero.
            canvasModel = new LoadingScreenCanvasLogic.LoadingScreenModel 
            {
                totalLoadingSteps = totalLoadingSteps,
				stepsCompleted = 3,
				noLogos = true,
                loadingSound = true,
                onReady = OnReady,
            };

            canvasModel.Initialize();

            LoadingScreenController.Get().Initialize(canvasModel);

            loaderCanvas = uiManager.SpawnMultiOrientationCanvas(
             loadingScreenLandscapePrefab, 
             loadingScreenPortraitPrefab, 
             canvasModel);


            // This repeats the guard above because spawning the canvas can run code that changes
            // the current loader scene. In that case the menu scene load must not start.
            if (LoaderSceneManager.Get().currentLoaderScene != LoaderSceneType.LoaderMenuScene) 
            {
                // exit early if frame animation hasn't yet executed
                return;
            }

            canvasModel.tipCtrl.Initialize();
			canvasModel.tipCtrl.loadingStartTime = Time.realtimeSinceStartup;
			AssetBundleManager.Instance.LoadingModel = canvasModel;
            SceneLoadTimeDebugger.Get().OnSceneLoadStart(App.StaticGameData.menuLoaderSceneName);
            // The menu scene loads additively with activation held back. Update releases it only
            // once OnReady has set ready and progress has reached 0.9.
            loadingScene = SceneManager.LoadSceneAsync(App.StaticGameData.menuLoaderSceneName, LoadSceneMode.Additive);
            loadingScene.allowSceneActivation = false;
        }

        /// <summary>
        /// This is the loading canvas's ready callback. The stored callback runs only when Update
        /// sees the scene done and the main-thread work finished.
        /// </summary>
        void OnReady(UnityAction onLoadingFinished) 
        {
            loadFinishCallback = onLoadingFinished;

            if (LoaderSceneManager.Get().currentLoaderScene != LoaderSceneType.LoaderMenuScene) 
            {
                // exit early if frame animation hasn't yet executed
                return;
            }

            // Both enumerators are stepped by hand in Update rather than run with StartCoroutine.
            // Setting them here means no work starts before the canvas reports ready.
            mainThreadWork = DoMainThreadWork();
            sceneLoadUpdater = UpdateSceneLoadProgress();
            ready = true;
        }

        /// <summary>
        /// Each cleanup task (material cache, unused assets, audio) is followed by one
        /// loading-screen step. Together these account for four steps of the total.
        /// </summary>
        IEnumerator DoMainThreadWork() //Perform additional asynchronous tasks that happen after scene loading
        {
            canvasModel.tipCtrl.canShowTip = true;

            IEnumerator loadingStep = LoadingScreenController.Get().OnLoadingStepCompleted(1); 
            while (loadingStep.MoveNext()) 
            {
                yield return null;
            }

            GlobalProjectorManager.Get().ClearRendererMaterialCache();

            loadingStep = LoadingScreenController.Get().OnLoadingStepCompleted(1); 
            while (loadingStep.MoveNext()) 
            {
                yield return null;
            }

            // Yielding an AsyncOperation inside a hand-stepped enumerator does not wait for it.
            // MoveNext in Update simply moves past it on the next frame.
            yield return Resources.UnloadUnusedAssets(); 

            loadingStep = LoadingScreenController.Get().OnLoadingStepCompleted(1); 
            while (loadingStep.MoveNext()) 
            {
                yield return null;
            }

            StaticGameData.FMODManager.Cleanup();
            loadingStep = LoadingScreenController.Get().OnLoadingStepCompleted(1); 
            while (loadingStep.MoveNext()) 
            {
                yield return null;
            }
        }

        IEnumerator UpdateSceneLoadProgress()
        {
            // Unity only loads up to 0.9 before it prevents scene activation, so some steps need to be taken until then
            //Convert scene loading progress of 0-1.0 to 0-9
            int sceneLoadStepProgress = Mathf.FloorToInt(loadingScene.progress * 10.0f); 

            canvasModel.tipCtrl.Refresh();
            LoadingScreenTipController.UpdateTipLabel(canvasModel, loaderCanvas);

            // The loop keeps polling until all 9 scene steps have been reported. Each pass reports
            // only the steps gained since the last pass, and may report zero.
            while (sceneLoadStepsCompleted < sceneLoadStepProgress || sceneLoadStepsCompleted < sceneLoadStepsTotal) 
            {//convert scene loading progress of 0-1.0 to 0-9
                sceneLoadStepProgress = Mathf.FloorToInt(loadingScene.progress * 10.0f); 

                IEnumerator loadingStep = null;
                int stepCount = sceneLoadStepProgress - sceneLoadStepsCompleted;
                sceneLoadStepsCompleted += stepCount;
                loadingStep = LoadingScreenController.Get().OnLoadingStepCompleted(stepCount);

                if (loadingStep != null) 
                {
                    while (loadingStep.MoveNext()) 
                    {
                        yield return null;
                    }
                }
            }
            yield break;
        }

        void Update() 
        {
            if (mainThreadWork != null) 
            {
                // Once the work enumerator is exhausted it is set to null, and the finish check
                // below needs exactly that.
                bool keepRunning = mainThreadWork.MoveNext();
                if (keepRunning == false)
                {
                    mainThreadWork = null;
                }
            }

            if (loadingScene != null) 
            {
                // keep calling UpdateTipLabel until we stop changing the tip
                // because we are using UpdateTipLabel as the main update loop for now
                // as a substitute for putting up our own main update loop
                canvasModel.tipCtrl.Refresh();
                LoadingScreenTipController.UpdateTipLabel(canvasModel, loaderCanvas);

                if (sceneLoadUpdater != null) 
                {
                    bool keepRunning = sceneLoadUpdater.MoveNext();
                    if (keepRunning == false)
                    {
                        sceneLoadUpdater = null;
                    }
                }

                // Activation needs all three conditions: not yet allowed, progress at the 0.9 hold
                // point, and the canvas reported ready.
                if (loadingScene.allowSceneActivation == false 
                    && loadingScene.progress >= 0.9f 
                    && ready) 
                {
                    loadingScene.allowSceneActivation = true;
                }

                // The finish is held while delayMenuLoaderFinish is set. Clearing loadingScene
                // afterwards makes this block run only once.
                if (loadingScene.isDone && mainThreadWork == null && !StaticGameData.delayMenuLoaderFinish) 
                {
                    if (loadFinishCallback != null) 
                    {
                        loadFinishCallback();
                    }

                    loadingScene = null;

                    loaderCanvas.GetCurrentCanvas().GetComponent<LoadingScreenCanvasLogic>().Hide();
                }
            }
        }
        #endregion Unity Lifecycle
        #region Callbacks
        /// <summary>
        /// When any canvas spawns or changes active state, the loader canvas is raised again so it
        /// stays on top.
        /// </summary>
        private void OnCanvasSpawned(CanvasLogic canvas)
        {
            if (loaderCanvas != null)
            {
                UIManager.Instance.ShiftCanvasLayerUp(loaderCanvas);
            }
        }

        private void OnCanvasActiveStateChanged()
        {
            if (loaderCanvas != null)
            {
                UIManager.Instance.ShiftCanvasLayerUp(loaderCanvas);
            }
        }
        #endregion Callbacks
    }
}

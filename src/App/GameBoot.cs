/*
 * Boots the game from a persistent object and drives a fixed sequence of loading steps behind a
 * loading screen. Awake keeps the object across scenes and, when the dev menu started the game,
 * runs the static initializers that path would otherwise skip. Start either jumps to the dev main
 * menu or spawns the loading screen, whose show-up-finished callback starts BeginStreetLoad. That
 * coroutine preloads assets and starts an additive load of "AmbitiousStreet" with activation held
 * back, while DoWorkOnMainThread sets up language, FMOD, rooms, FX and UI one frame apart before
 * releasing activation. Update watches the load, and once it is done closes the loading screen,
 * reports the boot and saves the run count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using App.UI;
using Util;
using Game;
using Game.Analytics;
using Game.UI;
using Attribution;

namespace App 
{
    public class GameBoot : MonoBehaviour
    {
        /// <summary>
        /// Honoured only in the editor; Awake clears it in builds and on dev-menu boots.
        /// </summary>
        public bool startInDeveloperMainMenu = false;
        /// <summary>
        /// Passed with the portrait prefab to SpawnMultiOrientationCanvas, which returns one canvas
        /// logic for both orientations.
        /// </summary>
        public Object initialLoadingScreenLandscapePrefab;
        public Object initialLoadingScreenPortraitPrefab;
        /// <summary>
        /// Resource paths loaded one by one at the end of PreloadPrefabs, after the fixed assets.
        /// </summary>
        public List<string> prefabPreloadList;
        /// <summary>
        /// Spawned once by SpawnFXConfig, kept across scenes, and handed to FXManager in
        /// DoWorkOnMainThread, so SpawnFXConfig must run first.
        /// </summary>
        GameObject fxManagerConfigInstance;
        /// <summary>
        /// Loaded in PreloadPrefabs; InitFMOD does nothing while this is null.
        /// </summary>
        Object fmodManagerPrefab;
        private App.UI.CanvasLogic loadingScreenCanvas;
        /// <summary>
        /// Non-null from the start of the street load until Update sees it finish; Update treats
        /// null as nothing to track.
        /// </summary>
        private AsyncOperation streetAsyncLoad;
        private ResourceRequest  uiRequest;
        private LoadingScreenController loadingScreenCtrl;
        LoadingScreenCanvasLogic.LoadingScreenModel loadingScreenModel;

        public FMODUnity.StudioEventEmitter logoSound;

        /// <summary>
        /// Must match the number of ResfreshLoadingScreen calls during boot: three in
        /// BeginStreetLoad plus five in DoWorkOnMainThread make eight.
        /// </summary>
        private const int loadSteps = 8;

        void Awake()
        {
            Debug.Log("Game boot Awake @" + Time.realtimeSinceStartup + "s.");
            // Low priority makes async loads take less main-thread time per frame, which trades
            // load speed for smoother frames while the loading screen animates.
            Application.backgroundLoadingPriority = ThreadPriority.Low;

            if(!Application.isEditor)
                startInDeveloperMainMenu = false;

            // The object must outlive scene changes so that Update can keep tracking the street
            // load and close the loading screen.
            DontDestroyOnLoad(gameObject);  
            // Clearing the flag makes a later boot take the normal path. Forcing
            // startInDeveloperMainMenu off keeps Start from sending the game back to the dev menu.
            if(StaticGameData.gameBootedThroughDevMenu) // dev menu boot! We have to init stuff... some of it.
            {
                startInDeveloperMainMenu = false;
                StaticGameData.gameBootedThroughDevMenu = false;
                FMODManager fm = StaticGameData.FMODManager;
                StaticGameData.InitLoggingRedirect();
                StaticGameData.InitDefaultPrefs();
                StaticGameData.InitThreads(); 
                StaticGameData.InitializeGameDataOnce();
            }

            Debug.Log("Game boot Awake end @" + Time.realtimeSinceStartup + "s.");
        }

        // Use this for initialization
        void Start()
        {           
            // Attribution and the backend's title id are set before the dev-menu early return,
            // so they run on both boot paths.
            AppsFlyerManager.Init();
            Backend.BackEndController.Init();

            // Returns before any loading screen is spawned, so no street load starts and Update
            // stays idle.
            if(startInDeveloperMainMenu)
            {
                SceneManager.LoadScene("DevMainMenu", LoadSceneMode.Single);
                return;
            }

            Debug.Log("Game boot Start @" + Time.realtimeSinceStartup + "s.");

            SpawnInitialLoadingScreen();

            Debug.Log("Game boot Start end @" + Time.realtimeSinceStartup + "s.");

        }

        private void SpawnInitialLoadingScreen()
        {
            loadingScreenCtrl = LoadingScreenController.Get();

            var UIManager = App.UI.UIManager.Instance;

            loadingScreenModel = new LoadingScreenCanvasLogic.LoadingScreenModel();
            loadingScreenModel.totalLoadingSteps = loadSteps;
            // This callback is the only trigger for BeginStreetLoad, so nothing loads until the
            // loading screen has finished appearing.
            loadingScreenModel.OnShowUpFinish = OnLoadingScreenShowUpFinshed;
            loadingScreenModel.logoSound = logoSound;
            loadingScreenModel.Initialize();

            loadingScreenCanvas = UIManager.SpawnMultiOrientationCanvas(initialLoadingScreenLandscapePrefab, initialLoadingScreenPortraitPrefab, loadingScreenModel);
            loadingScreenCtrl.Initialize(loadingScreenModel);

        }

        private IEnumerator BeginStreetLoad()
        {
            // Marks the start time the tip controller works from, before the first step is
            // counted.
            loadingScreenModel.tipCtrl.loadingStartTime = Time.realtimeSinceStartup;

            ResfreshLoadingScreen();

            // Yields one frame before PreloadPrefabs, which runs synchronously in a single frame.
            yield return null;
            PreloadPrefabs();
            ResfreshLoadingScreen();

            yield return null;
            

            SceneLoadTimeDebugger.Get().OnSceneLoadStart("AmbitiousStreet");

            streetAsyncLoad = SceneManager.LoadSceneAsync("AmbitiousStreet", LoadSceneMode.Additive);
            // With activation off, Unity holds the load short of completion and isDone stays
            // false, so the scene cannot activate before DoWorkOnMainThread finishes its steps and
            // sets this to true.
            streetAsyncLoad.allowSceneActivation = false; 

            // Runs as its own coroutine. Its first step runs up to its first yield before the next
            // line, so the language step is counted before this method's third refresh.
            StartCoroutine(DoWorkOnMainThread());

            ResfreshLoadingScreen();

            yield return null;
        }

        void OnLoadingScreenShowUpFinshed()
        {
            StartCoroutine(BeginStreetLoad());
        }

        private void InitFMOD()
        {
            ScriptProfiler.Get().Measure("FMOD init");

            if(fmodManagerPrefab != null)
            {
                GameObject fmodG = (GameObject)Instantiate (fmodManagerPrefab);
                if(fmodG != null)
                {
                    FMODManager fmodMng = fmodG.GetComponent<FMODManager>();
                    // Stored in static game data before Initialize runs.
                    StaticGameData.fmodManager = fmodMng;
                    fmodMng.Initialize();
                    Debug.Log("Fmod manager set in static game data");

                    DontDestroyOnLoad(fmodG);//doesn't matter where it's spawned from as it wont be destroyed
                }
                else
                {
                    Debug.LogError("Could not instantiate FMOD source object.");
                }

                ScriptProfiler.Get().StopMeasure("FMOD init");
            }
        }

        /// <summary>
        /// Runs in one frame. The language database, universe assets and FX config it creates are
        /// read by later steps in DoWorkOnMainThread.
        /// </summary>
        void PreloadPrefabs()
        {
            //the fmod manager is huge, and should be spawned only once, so it's an exception!
            fmodManagerPrefab = ResourcesUtility.Load("Prefabs/Game/FMODManager", false);
            //preloading level targets!
            StaticGameData.LoadRoomsFromUniverseAssets();
            PreloadLanguageDB();
            SpawnFXConfig();

            for(int i = 0; i < prefabPreloadList.Count; i ++)
                ResourcesUtility.Load(prefabPreloadList[i]);
        }

        private IEnumerator DoWorkOnMainThread()
        {
            // Reads the database created in PreloadLanguageDB. Tips are enabled only after the
            // current language has loaded.
            StaticGameData.languageDatabase.LoadCurrentLanguage();
            loadingScreenModel.tipCtrl.canShowTip = true;
            ResfreshLoadingScreen();
            Debug.Log("Loading step Lang");

            yield return null;

            InitFMOD();
            ResfreshLoadingScreen();
            Debug.Log("Loading step FMOD");

            yield return null;

            // Builds the rooms from the assets LoadRoomsFromUniverseAssets loaded in
            // PreloadPrefabs.
            StaticGameData.LoadRoomsFromUniverseFromPreloadedAssets();

            ResfreshLoadingScreen();
            Debug.Log("Loading step Universe");

            yield return null;

            // Needs the config object from SpawnFXConfig; if that spawn failed, the argument is
            // null.
            StaticGameData.fxManager = new FXManager(fxManagerConfigInstance);
            ResfreshLoadingScreen();
            Debug.Log("Loading step FX");

            yield return null;


            var UIManager = App.UI.UIManager.Instance;

            UIManager.InitializeUIPools();
            Game.Rewards.ADRewardManager.Get().Init();
            ResfreshLoadingScreen();
            Debug.Log("Loading step UI");



            // Releasing activation lets the held load complete; Update then sees isDone and ends
            // the boot.
            streetAsyncLoad.allowSceneActivation = true;
        }

        void Update()
        {
            if(streetAsyncLoad != null)
            {
                // Tips are refreshed every frame while the load is pending, not only at the
                // counted steps.
                loadingScreenModel.tipCtrl.Refresh();
                LoadingScreenTipController.UpdateTipLabel(loadingScreenModel, loadingScreenCanvas);

                if(!streetAsyncLoad.isDone){ 
                       Debug.Log(" streetAsyncLoad.progress: " + streetAsyncLoad.progress);
                    return;
                }

                    CloseLoadingScreen();
                    // Clearing the reference makes the close, analytics and save run once per
                    // boot.
                    streetAsyncLoad = null; 

                // Reports the count as it stood before this boot, then increments it and writes it
                // to the progress file.
                Game.Analytics.AnalyticsManager.Event_GameBooted(StaticGameData.CurrentProgressData.gameRunCount);
                StaticGameData.CurrentProgressData.gameRunCount ++;
                StaticGameData.SaveProgressDataToFileONLY();
            }
        }

        private void ResfreshLoadingScreen()
        {
            // Each call advances the screen by one of the loadSteps steps.
            loadingScreenCtrl.OnLoadingStepCompletedInstant();

            loadingScreenModel.tipCtrl.Refresh();
            LoadingScreenTipController.UpdateTipLabel(loadingScreenModel, loadingScreenCanvas);
        }

        void CloseLoadingScreen()
        {
            // Hides only the canvas the multi-orientation logic reports as current.
            var cnv =  loadingScreenCanvas.GetCurrentCanvas();
            var lsCanvasComp = cnv.GetComponent<LoadingScreenCanvasLogic>();
            lsCanvasComp.Hide();
        }

        void PreloadLanguageDB()
        {

            LanguageStringDatabase languageDatabase = new LanguageStringDatabase();
            languageDatabase.PreloadLanguageResources();
            // Published in static game data for DoWorkOnMainThread, which loads the current
            // language from it.
            StaticGameData.languageDatabase = languageDatabase;
        }

        void SpawnFXConfig()
        {
            ScriptProfiler.Get().Measure("FXManager consruct");
            
            ScriptProfiler.Get().Measure("FXManager load cfg");
            
            GameObject res = (GameObject)ResourcesUtility.Load("Prefabs/Game/FXManagerConfig", false);
            
            ScriptProfiler.Get().StopMeasure("FXManager load cfg");
            
            ScriptProfiler.Get().Measure("FXManager instant cfg");
            
            // The config prefab is loaded on every call, but it is instantiated only on the first.
            if(fxManagerConfigInstance == null)
            {
                fxManagerConfigInstance = Instantiate (res, Vector3.zero, Quaternion.identity) as GameObject;              
                DontDestroyOnLoad(fxManagerConfigInstance);//doesn't matter where it's spawned from as it wont be destroyed
                if(fxManagerConfigInstance == null){   
                       Debug.Log("fxManagerConfigInstance is null!"); }
            }
            
            ScriptProfiler.Get().StopMeasure("FXManager instant cfg");
        }
    }
}

/*
 * A debug panel for timing scene loads and pieces of startup work through ScriptProfiler. Awake
 * loads the FX config prefab and room data, then subscribes to SceneLoadTimeDebugger so each
 * finished load is added to a rolling text that OnGUI shows. The async street buttons start a load
 * held before activation: Update stops the load timer when progress reaches 0.9, "Start
 * integration" allows activation, and Update stops the integration timer once the operation is
 * done. The blocker work (FMOD setup, room loading, an FXManager build) runs either at once or on
 * the next Update, alongside an async load.
 */
using UnityEngine;
using App.UI;
using App;
using UnityEngine.SceneManagement;
using Game;
using Util;

namespace Tools
{
    public class SceneLoadTimeTester : MonoBehaviour
    {
        string[] sceneList;
        string estimate;
        int estimates;
        int estimateClearCount = 7;

        /// <summary>
        /// Shared between OnGUI, which starts the load, and Update, which polls it; measure is true
        /// while the load timer runs, and integration is true from activation until the operation
        /// is done.
        /// </summary>
        AsyncOperation asyncOP;
        bool measure;
        bool integration;
        /// <summary>
        /// Set by OnGUI so that the blocking work runs in the next Update, while the async load is
        /// already running.
        /// </summary>
        bool requestedBlockingWork;

        GameObject fxManagerConfigInstance;

        Object fmodManagerPrefab;

        void Awake()
        {
            sceneList = new string[] { "GardenLevelScene", "LevelSelectMain", "LevelSelectCommon",
                "04_BedroomLevelScene_01_Bed", "AmbitiousStreet", "AmbitiousStreetNoLogic"};

            // Keeps the panel and its event subscription alive across scene loads.
            DontDestroyOnLoad(gameObject);

            // Must run before any FXManager build, because those builds take
            // fxManagerConfigInstance.
            SpawnFXCFG();

            StaticGameData.LoadRoomsFromUniverseAssets(null);
            SceneLoadTimeDebugger.Get().Init();
            SceneLoadTimeDebugger.Get().OnSceneLoadEstimationComplete += OnSceneLoadEstimationComplete;
        }

        void Start()
        {
            ScriptProfiler.Get().Measure("Init");
            ScriptProfiler.Get().StopMeasure("Init");
        }

        private void Update()
        {
            // While allowSceneActivation is false, Unity holds progress at 0.9, so this point
            // means loading is finished but the scene is not yet activated. Clearing measure makes
            // the stop happen only once.
            if (asyncOP != null && asyncOP.progress >= 0.9f && !integration && measure)
            {
                ScriptProfiler.Get().StopMeasure("Load AmbitiousStreet async");
                measure = false;
            }
            // isDone becomes true only after "Start integration" has allowed activation.
            if (asyncOP != null && integration && asyncOP.isDone)
            {
                integration = false;
                ScriptProfiler.Get().StopMeasure("Integrate AmbitiousStreet async");
            }

            if (requestedBlockingWork)
            {
                InitFMOD();
                StaticGameData.LoadRoomsFromUniverseFromPreloadedAssets(null);
                ScriptProfiler.Get().Measure("FXManager light");
                FXManager fxManager = new FXManager(fxManagerConfigInstance);
                ScriptProfiler.Get().StopMeasure("FXManager light");
                requestedBlockingWork = false;
            }
        }

        void OnGUI()
        {
            // Read from the current priority on every GUI pass, shown by the toggle further down,
            // then written back at the end of this method.
            bool highThreadPrio = Application.backgroundLoadingPriority == ThreadPriority.High;
            GUILayout.BeginArea(new Rect(0, 0, Screen.width * 0.4f, Screen.height));
            GUILayout.BeginVertical();
            for (int i = 0; i < sceneList.Length; i++)
            {
                if (GUILayout.Button(sceneList[i]))
                {
                    if (sceneList[i] == "LevelSelectMain")
                        ScriptProfiler.Get().Measure("Level select launch");
                    // Gives the debugger its start point. The matching result comes back later
                    // through OnSceneLoadEstimationComplete.
                    SceneLoadTimeDebugger.Get().OnSceneLoadStart(sceneList[i]);
                    SceneManager.LoadScene(sceneList[i], LoadSceneMode.Additive);
                }
                GUILayout.Space(5);
            }
            GUILayout.Label("Last load took: " + estimate);

            if (GUILayout.Button("Clear estimates"))
            {
                estimates = 0;
                estimate = string.Empty;
            }

            if (GUILayout.Button("Load street async delay"))
            {
                measure = true;
                ScriptProfiler.Get().Measure("Load AmbitiousStreet async");
                asyncOP = SceneManager.LoadSceneAsync("AmbitiousStreet", LoadSceneMode.Additive);
                // Holds the loaded scene back from activation until "Start integration" is
                // pressed.
                asyncOP.allowSceneActivation = false;
            }

            if (GUILayout.Button("Load street async delay + Blockers"))
            {
                measure = true;
                Debug.Log("Threading priority : " + Application.backgroundLoadingPriority);
                ScriptProfiler.Get().Measure("Load AmbitiousStreet async");
                asyncOP = SceneManager.LoadSceneAsync("AmbitiousStreet", LoadSceneMode.Additive);
                asyncOP.allowSceneActivation = false;
                requestedBlockingWork = true;
            }

            if (GUILayout.Button("Blockers"))
            {
                Debug.Log("Threading priority : " + Application.backgroundLoadingPriority);
                measure = true;
                ScriptProfiler.Get().Measure("Blockers");
                InitFMOD();
                StaticGameData.LoadRoomsFromUniverseFromPreloadedAssets(null);
                FXManager fxManager = new FXManager(fxManagerConfigInstance);
                ScriptProfiler.Get().StopMeasure("Blockers");
            }

            // The button call comes first, so the button is always drawn. A click does nothing
            // until an async load has set asyncOP.
            if (GUILayout.Button("Start integration") && asyncOP != null)
            {
                integration = true;
                ScriptProfiler.Get().Measure("Integrate AmbitiousStreet async");
                asyncOP.allowSceneActivation = true;
            }

            highThreadPrio = GUILayout.Toggle(highThreadPrio, "High thread prior");

            if (GUILayout.Button("FXManager"))
            {
                ScriptProfiler.Get().Measure("FXManager");
                // Only the property read is timed, so the measurement covers whatever work that
                // getter does.
                FXManager fxManager = StaticGameData.FXManager;
                ScriptProfiler.Get().StopMeasure("FXManager");
            }
            if (GUILayout.Button("FXManager light"))
            {
                ScriptProfiler.Get().Measure("FXManager light");
                FXManager fxManager = new FXManager(fxManagerConfigInstance);
                ScriptProfiler.Get().StopMeasure("FXManager light");
            }
            if (GUILayout.Button("UIManager"))
            {
                ScriptProfiler.Get().Measure("UIManager");
                UIManager uiManager = UIManager.Instance;
                ScriptProfiler.Get().StopMeasure("UIManager");
            }
            if (GUILayout.Button("Language"))
            {
                ScriptProfiler.Get().Measure("Language");
                LanguageStringDatabase languageStringDatabase = StaticGameData.LanguageDatabase;
                ScriptProfiler.Get().StopMeasure("Language");
            }

            // Applies the toggle's state on every GUI pass, so the priority follows the checkbox.
            if(!highThreadPrio)
            { 
                    Application.backgroundLoadingPriority = ThreadPriority.Low;
            }
            else
            {
                Application.backgroundLoadingPriority = ThreadPriority.High;
            }

            GUILayout.EndVertical();
            GUILayout.EndArea();

        }

        /// <summary>
        /// When fmodManagerPrefab is null, nothing is done after the "FMOD init" measurement
        /// starts.
        /// </summary>
        void InitFMOD()
        {
            ScriptProfiler.Get().Measure("FMOD init");

            // Spawn the FMOD Manager
            if (fmodManagerPrefab != null)
            {
                GameObject fmodSourceObject = (GameObject)Instantiate(fmodManagerPrefab);
                if (fmodSourceObject != null)
                {
                    FMODManager fmodManager = fmodSourceObject.GetComponent<FMODManager>();

                    // The manager is stored in StaticGameData before Initialize is called on it.
                    StaticGameData.fmodManager = fmodManager;
                    fmodManager.Initialize();
                    Debug.Log("Fmod manager set in static game data");

                    // Never destroy the FMOD manager
                    DontDestroyOnLoad(fmodSourceObject);
                }
                else
                {
                    Debug.LogError("Could not instantiate FMOD source object.");
                }

                ScriptProfiler.Get().StopMeasure("FMOD init");
            }
        }

        void SpawnFXCFG()
        {
            ScriptProfiler.Get().Measure("FXManager consruct");
            ScriptProfiler.Get().Measure("FXManager load cfg");
            GameObject fxManagerConfig = (GameObject)ResourcesUtility.Load("Prefabs/Game/FXManagerConfig", false);
            ScriptProfiler.Get().StopMeasure("FXManager load cfg");
            ScriptProfiler.Get().Measure("FXManager instant cfg");
            // The config is instantiated only while no instance exists. The loaded prefab is kept
            // alive across scenes so the FXManager builds can reuse it.
            if (fxManagerConfigInstance == null)
            {
                fxManagerConfigInstance = (GameObject)Instantiate(fxManagerConfig, Vector3.zero, Quaternion.identity);
                DontDestroyOnLoad(fxManagerConfigInstance);
                if (fxManagerConfigInstance == null)
                    Debug.Log("fxManagerConfigInstance is null!");
            }
            ScriptProfiler.Get().StopMeasure("FXManager instant cfg");
        }

        void OnSceneLoadEstimationComplete(string sceneName, LoadSceneMode sceneLoadMode, float loadTime)
        {
            // On the seventh result the text is cleared before the new entry is added. After
            // "Clear estimates", six entries can build up. After an automatic reset, the counter
            // is 0 while one entry is already shown, so up to seven build up.
            estimates++;
            if (estimates >= estimateClearCount)
            {
                estimates = 0;
                estimate = string.Empty;
            }
            // For example, GardenLevelScene loaded additively in 1.5 s adds " GardenLevelScene
            // (Additive) : 1.5 s. ".
            string loadEst = " " + sceneName + " (" + sceneLoadMode + ") : " + loadTime + " s. ";
            estimate += loadEst;
        }
    }
}

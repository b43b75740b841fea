/*
 * Runs the level loading scene. It sets up the loading screen and reads each level named in
 * StaticGameData.levelLoaderData, from disk or from resources. Once all of them parse, it loads
 * the level scene through the level cache and starts the match. Each successful InitFromString
 * counts remainingLevelFilesToLoad down and adds a GameLevelInfo to gameLevelSequence. The last
 * one triggers OnLevelCacheLoadCompleted, which runs the OnLevelLoaded coroutine that spawns the
 * match grid and calls MatchLogic.StartNewGame. The scene name, prefs and sections used at the end
 * come from lastLoadedPrefData, the file parsed last.
 */
using App;
using Facebook.MiniJSON;
using Game;
using Game.Tiles;
using Game.UI;
using LevelDesigner;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using Util;

namespace Game
{
  public class LevelLoaderLogic : MonoBehaviour
  {
    /// <summary>
    /// The size member counts the four stages before it and sets the length of the tutorial layer
    /// arrays.
    /// </summary>
    public enum TutorialValue { Stage1, Stage2, Stage3, Stage4, size }
    /// <summary>
    /// size is two and sets the length of pointFiveOffsets, which is indexed by X and Y.
    /// </summary>
    public enum Vector { X, Y, size }

    /// <summary>
    /// One grid read from a level file: a width by height list of tile values, with width and
    /// height set to 0 when the file omits them.
    /// </summary>
    public class Layer
    {
      public int width;
      public int height;
      public List<int> data;

      public void DeserializeFromJSONDict(Dictionary<string, object> jsonDict)
      {
        this.width = SerializerUtility.IntFromDict(jsonDict, "width", 0);
        this.height = SerializerUtility.IntFromDict(jsonDict, "height", 0);
        this.data = SerializerUtility.IntListFromDict(jsonDict, "tileData");
      }
    }

    /// <summary>
    /// All grids and settings of one level section. Fixed layers start empty and stay empty when
    /// the file has no grid for them. The tutorial arrays hold null entries until ReadLevelData
    /// reads a grids entry and fills all four slots.
    /// </summary>
    public class Section
    {
      public Layer bg = new Layer();
      public Layer slime = new Layer();
      public Layer item = new Layer();
      public Layer modifier = new Layer();
      public Layer hider = new Layer();
      public Layer treasure = new Layer();
      public Layer cage = new Layer();
      public Layer cover = new Layer();
      public Layer ftSpawners = new Layer();
      public Layer obscurity = new Layer();
      public Layer[] tutorial = new Layer[(int)TutorialValue.size];
      public Layer[] tutorialFocus = new Layer[(int)TutorialValue.size];
      public Dictionary<EdgeBlockLayerType, Layer> edgeBlockLayers = new Dictionary<EdgeBlockLayerType, Layer>();
      public SectionPrefs sectionPrefs = new SectionPrefs();
      public bool[] pointFiveOffsets = new bool[(int)Vector.size]; // is mirror
      public int pointFiveOffsetXAmount = 1;
      public int pointFiveOffsetYAmount = 1;
    }

    /// <summary>
    /// Parsed result of one level file: its scene name, its level prefs and its sections in file
    /// order.
    /// </summary>
    public class LevelPrefData
    {
      public string levelSceneName;
      public GlobalPerLevelPrefs levelPrefs;
      public List<Section> sections = new List<Section>();

    }

    public LevelDesigner.LevelCache levelCache;
    /// <summary>
    /// Counts down from the number of level names as each file parses, and reaching zero starts the
    /// scene load. A file that fails to read or parse leaves the count above zero, so the scene
    /// load does not start.
    /// </summary>
    private int remainingLevelFilesToLoad;
    /// <summary>
    /// Gets one GameLevelInfo per parsed file, in parse order. It is created in OnReady, so
    /// InitFromString needs OnReady to have run first.
    /// </summary>
    private GameLevelSequence gameLevelSequence;
    public Object matchGridPrefab;
    public Object loadingScreenLandscapePrefab;
    public Object loadingScreenPortraitPrefab;
    private bool levelFileLoadInProgress;
    private bool started;
    /// <summary>
    /// Result of the most recent parse; OnLevelCacheLoadCompleted takes its prefs and sections from
    /// here, and InitFromString takes the scene name.
    /// </summary>
    private LevelPrefData lastLoadedPrefData = null;
    [HideInInspector]
    public GameObject matchGrid;
    private bool levelCacheLoadCompleted;

    private App.UI.CanvasLogic loaderCanvas;
    /// <summary>
    /// Set only when Start builds the loading screen itself; OnReady and RefreshLoaderTips read its
    /// tip controller.
    /// </summary>
    private LoadingScreenCanvasLogic.LoadingScreenModel loadingScreenModel;

    public List<UnityEngine.Color> defaultColors = new List<UnityEngine.Color>()
    {
      Util.ParseHelpers.ParseColor("#DA0A34"), //red
      Util.ParseHelpers.ParseColor("#2373B6"), //blue
      Util.ParseHelpers.ParseColor("#E9E327"), //yellow
      Util.ParseHelpers.ParseColor("#609C42"), //green
      Util.ParseHelpers.ParseColor("#E06E00"), //orange
      Util.ParseHelpers.ParseColor("#A23BA6"), //purple
      Util.ParseHelpers.ParseColor("#D4D4D4"), //silver
    };

    /// <summary>
    /// Registers this loader's parent object with the loader scene manager. It also subscribes to
    /// canvas events, so the loading canvas is shifted up whenever other canvases spawn or change
    /// state.
    /// </summary>
    void Awake()
    {
      LoaderSceneManager.Get().RegisterLoader(
        LoaderSceneType.LoaderSceneNew,
        transform.parent.gameObject);
      App.UI.UIManager.Instance.OnCanvasSpawnedCallback += this.OnCanvasSpawned;
      App.UI.UIManager.Instance.OnCanvasActiveStateChangedCallback += this.OnCanvasActiveStateChanged;
    }

    /// <summary>
    /// Loading goes ahead only when this is the current loader scene; otherwise it hides its parent
    /// object and returns.
    /// </summary>
    public void Start()
    {
      if (LoaderSceneManager.Get().currentLoaderScene != LoaderSceneType.LoaderSceneNew)
      {
        this.gameObject.transform.parent.gameObject.SetActive(false);
        return;
      }
      else
      {
        this.gameObject.transform.parent.gameObject.SetActive(true);
      }
      this.levelCache.Reset();
      ScriptProfiler.Get().Measure("LevelLoadLogic Start");

      App.UI.UIManager uiMgr = App.UI.UIManager.Instance;
      uiMgr.DestroyAllCanvases();
      loaderCanvas = uiMgr.FindCanvas("LoadingScreenUI");
      // NOTE: when loaderCanvas != null, it's been pre-initialized from the App before coming here and is being re-used
      if (loaderCanvas == null)
      {
        // Progress starts at 3 of 12 steps. OnLevelLoaded later reports three more single steps
        // through OnLoadingStepCompleted(1). OnReady is passed to the model as its ready callback.
        this.loadingScreenModel = new LoadingScreenCanvasLogic.LoadingScreenModel()
        {
          totalLoadingSteps = 12,
          stepsCompleted = 3,
          noLogos = true,
          loadingSound = true,
          onReady = new UnityAction<UnityAction>(this.OnReady)
        };

        this.loadingScreenModel.Initialize();
        LoadingScreenController.Get().Initialize(this.loadingScreenModel);
        // The canvas is spawned with landscape and portrait variants and kept as loaderCanvas,
        // which the canvas event handlers shift up.
        loaderCanvas = uiMgr.SpawnMultiOrientationCanvas(this.loadingScreenLandscapePrefab, this.loadingScreenPortraitPrefab, this.loadingScreenModel);
        this.loadingScreenModel.tipCtrl.Initialize();
        this.loadingScreenModel.tipCtrl.loadingStartTime = Time.realtimeSinceStartup;
        AssetBundleManager.Instance.LoadingModel = this.loadingScreenModel;
      }

      StaticGameData.InitLoggingRedirect();
      StaticGameData.InitDefaultPrefs();
      StaticGameData.InitThreads();
      ScriptProfiler.Get().StopMeasure("LevelLoadLogic Start");
    }

    /// <summary>
    /// The loading screen calls this with the action to run once loading ends, and that action is
    /// stored in StaticGameData. It then starts a read for every level name, choosing by extension:
    /// names ending in .txt are file paths and the rest are resource asset paths. Each read parses
    /// at once, so when the loop ends every file has been handled. If all of them succeeded, the
    /// scene load has been requested.
    /// </summary>
    private void OnReady(UnityAction onLoadingFinished)
    {
      this.loadingScreenModel.tipCtrl.canShowTip = true;

      // A new sequence on each call, so infos from an earlier load are not carried over.
      this.gameLevelSequence = new GameLevelSequence();

      ScriptProfiler.Get().Measure("LevelLoadLogic OnReady");

      // Callback to run once loading is complete.
      StaticGameData.onLevelLoadingDone = onLoadingFinished;

      // Load each level to be played
      StaticGameData.LevelLoaderData levelLoaderData = StaticGameData.levelLoaderData;
      // Set before any read starts, since each successful parse counts it down.
      this.remainingLevelFilesToLoad = levelLoaderData.levelNames.Count;
      Debug.Log("Remaining files to load: " + this.remainingLevelFilesToLoad);

      for (int i = 0; i < levelLoaderData.levelNames.Count; i++)
      {
        string levelName = levelLoaderData.levelNames[i];

        Debug.Log("LevelLoader: will load level - " + levelName);

        if (levelName.EndsWith(".txt"))
        {
          this.LoadFromFilesystem(levelName);
        }
        else
        {
          this.LoadFromAsset(levelName);
        }

        ScriptProfiler.Get().StopMeasure("LevelLoadLogic OnReady");
      }
    }

    void Update()
    {
    }

    /// <summary>
    /// A missing asset or empty text logs an error and returns false without changing the
    /// countdown.
    /// </summary>
    public bool LoadFromAsset(string assetFilePath)
    {
      TextAsset levelAsset = ResourcesUtility.Load<TextAsset>(assetFilePath, false);

      if (levelAsset != null && levelAsset.text != null && levelAsset.text.Length > 0)
      {
        return this.InitFromString(levelAsset.text);
      }

      Debug.LogError("Couldn't read level file " + assetFilePath);
      return false;
    }

    /// <summary>
    /// Reads the whole file; any exception while opening or reading is logged and gives false.
    /// </summary>
    public bool LoadFromFilesystem(string filePath)
    {
      string fileContents = null;
      try
      {
        StreamReader file = File.OpenText(filePath);
        fileContents = file.ReadToEnd();
        file.Close();
      }
      catch (System.Exception ex)
      {
        Debug.LogError("Couldn't read level file: " + filePath + " (" + ex.Message + ")");
        return false;
      }

      return InitFromString(fileContents);
    }

    /// <summary>
    /// Parses level JSON and, on success, adds it as one more level of the sequence. Each level's
    /// game prefs start from baseGamePrefs.MakeClone, then get that level's own prefs applied.
    /// </summary>
    public bool InitFromString(string fileContents)
    {
      // Null or empty text returns false without logging.
      if (StringUtility.NullOrEmpty(fileContents))
      {
        return false;
      }
      // A top level that is not a JSON object makes this cast null, which leads to the error
      // branch below.
      Dictionary<string, object> jsonDict = Json.Deserialize(fileContents) as Dictionary<string, object>;
      // Exit if a parsing error occurred.
      if (jsonDict != null)
      {
        // Grids are read here, unlike in GetLevelPrefData.
        if (ReadLevelData(jsonDict, readGrids: true, prefData: out lastLoadedPrefData))
        {
          this.remainingLevelFilesToLoad--;

          GameLevelInfo gameLevelInfo = new GameLevelInfo();
          gameLevelInfo.levelLoaderSections = this.lastLoadedPrefData.sections;
          gameLevelInfo.gamePrefs = StaticGameData.baseGamePrefs.MakeClone<GamePrefs>();
          gameLevelInfo.gamePrefs.ApplyPerLevelPrefs(lastLoadedPrefData.levelPrefs);

          this.gameLevelSequence.gameLevelInfos.Add(gameLevelInfo);

          // Only the last file to parse starts the scene load, using that file's scene name.
          // Without a scene name, completion is signalled directly with null level info, and
          // OnLevelLoaded then only logs.
          if (this.remainingLevelFilesToLoad == 0)
          {
            levelCacheLoadCompleted = false;
            if (!StringUtility.NullOrEmpty(lastLoadedPrefData.levelSceneName))
            {
              levelCache.LoadLevelScene(lastLoadedPrefData.levelSceneName, OnLevelCacheLoadCompleted);
            }
            else
            {
              OnLevelCacheLoadCompleted(null);
            }
          }
          return true;
        }
        else
        {
          return false;
        }
      }
      else
      {
        Debug.LogError("Level file was empty, or had incorrect syntax.");
        return false;
      }
    }

    /// <summary>
    /// Called by the level cache, or directly with null. It starts OnLevelLoaded as a Unity
    /// coroutine with the prefs and sections of the last parsed file.
    /// </summary>
    public void OnLevelCacheLoadCompleted(LevelCache.LevelInfo levelInfo)
    {
      Debug.Log("OnLevelCarchLoad completed!");
      this.levelCacheLoadCompleted = true;
      StartCoroutine(OnLevelLoaded(lastLoadedPrefData.levelPrefs, lastLoadedPrefData.sections, levelInfo));
    }

    /// <summary>
    /// Reads only the scene name, level prefs, section prefs and offsets, skipping grids, and
    /// changes no instance state. It returns null for empty text or when the top level is not a
    /// JSON object.
    /// </summary>
    public static LevelPrefData GetLevelPrefData(string fileContents)
    {
      if (StringUtility.NullOrEmpty(fileContents))
      {
        return null;
      }
      Dictionary<string, object> jsonDict = Json.Deserialize(fileContents) as Dictionary<string, object>;
      // Exit if a parsing error occurred.
      if (jsonDict != null)
      {
        LevelPrefData prefData;
        if (ReadLevelData(jsonDict, readGrids: false, prefData: out prefData))
        {
          return prefData;
        }
      }
      else
      {
        Debug.LogError("Level file was empty, or had incorrect syntax.");
      }
      return null;
    }

    /// <summary>
    /// Builds a LevelPrefData from parsed JSON. Sections are read in file order, and with readGrids
    /// each known grid key fills its layer while absent keys leave the empty default layer. Level
    /// prefs fall back to a new GlobalPerLevelPrefs when missing, and the scene name then stays
    /// null. A sections or grids value that is not of the expected JSON type casts to null, and the
    /// next access on it throws.
    /// </summary>
    public static bool ReadLevelData(Dictionary<string, object> jsonDict, bool readGrids, out LevelPrefData prefData)
    {
      LevelPrefData prefData_data = new LevelPrefData();
      {
        // Deserialize grids
        if (jsonDict.ContainsKey("sections"))
        {
          List<object> jsonSections = jsonDict["sections"] as List<object>;
          foreach (object jsonSection in jsonSections)
          {
            Dictionary<string, object> jsonSectionDict = jsonSection as Dictionary<string, object>;

            Section section = new Section();
            // store prefs, layers and items

            if (readGrids && jsonSectionDict.ContainsKey("grids"))
            {
              Dictionary<string, object> jsonDataDict = jsonSectionDict["grids"] as Dictionary<string, object>;


              if (jsonDataDict.ContainsKey("bgGrid"))
              {
                section.bg.DeserializeFromJSONDict(jsonDataDict["bgGrid"] as Dictionary<string, object>);
              }

              if (jsonDataDict.ContainsKey("slimeGrid"))
              {
                section.slime.DeserializeFromJSONDict(jsonDataDict["slimeGrid"] as Dictionary<string, object>);
              }

              if (jsonDataDict.ContainsKey("itemGrid"))
              {
                section.item.DeserializeFromJSONDict(jsonDataDict["itemGrid"] as Dictionary<string, object>);
              }

              if (jsonDataDict.ContainsKey("modifierGrid"))
              {
                section.modifier.DeserializeFromJSONDict(jsonDataDict["modifierGrid"] as Dictionary<string, object>);
              }

              if (jsonDataDict.ContainsKey("hiderGrid"))
              {
                section.hider.DeserializeFromJSONDict(jsonDataDict["hiderGrid"] as Dictionary<string, object>);
              }

              if (jsonDataDict.ContainsKey("treasureGrid"))
              {
                section.treasure.DeserializeFromJSONDict(jsonDataDict["treasureGrid"] as Dictionary<string, object>);
              }

              if (jsonDataDict.ContainsKey("cageGrid"))
              {
                section.cage.DeserializeFromJSONDict(jsonDataDict["cageGrid"] as Dictionary<string, object>);
              }

              if (jsonDataDict.ContainsKey("coverGrid"))
              {
                section.cover.DeserializeFromJSONDict(jsonDataDict["coverGrid"] as Dictionary<string, object>);
              }
              if (jsonDataDict.ContainsKey("ftSpawnerGrid"))
              {
                section.ftSpawners.DeserializeFromJSONDict(jsonDataDict["ftSpawnerGrid"] as Dictionary<string, object>);
              }
              if (jsonDataDict.ContainsKey("obscurityGrid"))
              {
                section.obscurity.DeserializeFromJSONDict(jsonDataDict["obscurityGrid"] as Dictionary<string, object>);
              }

              for (int i = 0; i < (int)TutorialValue.size; i++)
              {
                section.tutorial[i] = new Layer();
                // Keys are numbered from 1: slot 0 reads tutorialGrid1 and slot 3 reads
                // tutorialGrid4. Every slot gets a Layer even when its key is missing.
                string tutorialIndexGrid = "tutorialGrid" + (i + 1);
                if (jsonDataDict.ContainsKey(tutorialIndexGrid))
                {
                  section.tutorial[i].DeserializeFromJSONDict(jsonDataDict[tutorialIndexGrid] as Dictionary<string, object>);
                }
              }

              for (int i = 0; i < (int)TutorialValue.size; i++)
              {
                section.tutorialFocus[i] = new Layer();
                // Same numbering as the tutorial grids, tutorialFocus1 to tutorialFocus4.
                string tutorialIndexGrid = "tutorialFocus" + (i + 1);
                if (jsonDataDict.ContainsKey(tutorialIndexGrid))
                {
                  section.tutorialFocus[i].DeserializeFromJSONDict(jsonDataDict[tutorialIndexGrid] as Dictionary<string, object>);
                }
              }

              // An edge layer is created only for a type whose grid name is present in the file,
              // so edgeBlockLayers may lack some types.
              foreach (EdgeBlockLayerType layerType in System.Enum.GetValues(typeof(EdgeBlockLayerType)))
              {
                string edgeBlockLayerGrid = EdgeBlockLayer.EdgeBlockLayerTypeToGridName(layerType);

                if (jsonDataDict.ContainsKey(edgeBlockLayerGrid))
                {
                  if (section.edgeBlockLayers == null)
                  {
                    section.edgeBlockLayers = new Dictionary<EdgeBlockLayerType, Layer>();
                  }
                  if (!section.edgeBlockLayers.ContainsKey(layerType))
                  {
                    section.edgeBlockLayers.Add(layerType, new Layer());
                  }
                  section.edgeBlockLayers[layerType].DeserializeFromJSONDict(jsonDataDict[edgeBlockLayerGrid] as Dictionary<string, object>);
                }
              }
            }

            if (jsonSectionDict.ContainsKey("sectionPrefs"))
            {
              Dictionary<string, object> jsonPrefsDict = jsonSectionDict["sectionPrefs"] as Dictionary<string, object>;
              // Section prefs are replaced only when present; otherwise the SectionPrefs set in
              // Section's field initializer stays.
              section.sectionPrefs = SerializablePrefs.FromDict<SectionPrefs>(jsonPrefsDict); ;
            }

            // A value read as 1 turns the offset on; any other value, or a missing key read as the
            // default 0, leaves it off.
            section.pointFiveOffsets[(int)Vector.X] = SerializerUtility.IntFromDict(jsonSectionDict, "pointFiveOffsetX", 0) == 1;
            section.pointFiveOffsets[(int)Vector.Y] = SerializerUtility.IntFromDict(jsonSectionDict, "pointFiveOffsetY", 0) == 1;
            // Amounts default to 1 when the file omits them, the same as the Section field
            // initializers.
            section.pointFiveOffsetXAmount = SerializerUtility.IntFromDict(jsonSectionDict, "pointFiveOffsetXAmount", 1);
            section.pointFiveOffsetYAmount = SerializerUtility.IntFromDict(jsonSectionDict, "pointFiveOffsetYAmount", 1);

            prefData_data.sections.Add(section);
          }
        }

        if (jsonDict.ContainsKey("levelPrefs"))
        {
          Dictionary<string, object> jsonPrefsDict = jsonDict["levelPrefs"] as Dictionary<string, object>;
          prefData_data.levelPrefs = SerializablePrefs.FromDict<GlobalPerLevelPrefs>(jsonPrefsDict);
        }
        else
        {
          prefData_data.levelPrefs = new GlobalPerLevelPrefs();
        }

        if (jsonDict.ContainsKey("levelSceneName"))
        {
          prefData_data.levelSceneName = jsonDict["levelSceneName"] as string;
        }

      }
      prefData = prefData_data;
      return true;
    }

    private UnityAction<LevelCache.LevelInfo> GetOnLevelLoadedCallback(GlobalPerLevelPrefs levelPrefs, List<Section> sections)
    {
      return (LevelCache.LevelInfo levelInfo) =>
      {
        OnLevelLoaded(levelPrefs, sections, levelInfo);
      };
    }

    /// <summary>
    /// With null level info this coroutine only logs. Otherwise it makes the loaded scene active,
    /// spawns the match grid and gives every GameLevelInfo the same level info. It then runs
    /// MatchLogic.StartNewGame by stepping its iterator once per frame. Three loading steps are
    /// reported between these stages, with tips refreshed on every frame they take, and the loading
    /// screen is hidden last.
    /// </summary>
    private System.Collections.IEnumerator OnLevelLoaded(GlobalPerLevelPrefs levelPrefs, List<Section> sections, LevelCache.LevelInfo levelInfo)
    {
      if (levelInfo != null)
      {
        LoaderSceneManager.Get().SetActiveScene();
        ScriptProfiler.Get().Measure("LevelLoaderLogic OnLevelLoaded");

        this.matchGrid = (GameObject)GameObject.Instantiate(this.matchGridPrefab);

        // The step iterator is driven by hand, and this coroutine yields one frame for each
        // MoveNext that returns true, so the progress animation plays out across frames.
        System.Collections.IEnumerator loadingStep = LoadingScreenController.Get().OnLoadingStepCompleted(1);
        while (loadingStep.MoveNext())
        {
          this.RefreshLoaderTips();
          yield return null;
        }


        MatchLogic matchLogic = this.matchGrid.GetComponent<MatchLogic>();

        foreach (GameLevelInfo levelData in this.gameLevelSequence.gameLevelInfos)
        {
          levelData.levelInfo = levelInfo;
        }

        // Stays -1 unless room metadata and a current progress key are both set.
        int currentLevelGlobalIdx = -1;
        if (StaticGameData.roomMetadata != null && StaticGameData.currentLevelProgressKey != null)
        {
          currentLevelGlobalIdx = StaticGameData.GetGlobalLevelIndexFromProgressKey(StaticGameData.currentLevelProgressKey);
        }
        Debug.Log("Level loaded! Level Idx: " + currentLevelGlobalIdx + " scene:" + levelInfo.levelSceneName);

        loadingStep = LoadingScreenController.Get().OnLoadingStepCompleted(1);
        while (loadingStep.MoveNext())
        {
          this.RefreshLoaderTips();
          yield return null;
        }

        ScriptProfiler.Get().Measure("matchLogic StartNewGame");
        System.Collections.IEnumerator startNewGame = matchLogic.StartNewGame(
          this.gameLevelSequence,
          StaticGameData.baseScoringPrefs,
          StaticGameData.baseItemPrefs,
          currentLevelGlobalIdx);
        // Values yielded by StartNewGame are ignored; this coroutine just waits one frame per
        // step.
        while (startNewGame.MoveNext())
        {
          yield return null;
        }
        ScriptProfiler.Get().StopMeasure("matchLogic StartNewGame");


        ScriptProfiler.Get().StopMeasure("LevelLoaderLogic OnLevelLoaded");
        ScriptProfiler.Get().StopMeasure("LevelSelect->LaunchLevel");

        loadingStep = LoadingScreenController.Get().OnLoadingStepCompleted(1);
        while (loadingStep.MoveNext())
        {
          this.RefreshLoaderTips();
          yield return null;
        }

        // Hides the loading screen through the canvas's current orientation variant; Start sets
        // loaderCanvas on both its reuse and spawn paths.
        this.loaderCanvas.GetCurrentCanvas().GetComponent<Game.UI.LoadingScreenCanvasLogic>().Hide();
      }
      else
      {
        Debug.Log("No level scene specified");
      }
    }

    /// <summary>
    /// Shifts the loading canvas up a layer on every canvas spawn, keeping it above canvases that
    /// appear during loading; nothing happens before loaderCanvas is set.
    /// </summary>
    void OnCanvasSpawned(App.UI.CanvasLogic canvas)
    {
      if (this.loaderCanvas != null)
      {
        App.UI.UIManager.Instance.ShiftCanvasLayerUp(this.loaderCanvas);
      }
    }


    /// <summary>
    /// Same reaction when a canvas is shown or hidden.
    /// </summary>
    private void OnCanvasActiveStateChanged()
    {
      if (this.loaderCanvas != null)
      {
        App.UI.UIManager.Instance.ShiftCanvasLayerUp(this.loaderCanvas);
      }
    }

    /// <summary>
    /// Advances the tip controller and writes its current tip into the loading canvas label; called
    /// once per frame while a loading step animates.
    /// </summary>
    void RefreshLoaderTips()
    {
      this.loadingScreenModel.tipCtrl.Refresh();
      LoadingScreenTipController.UpdateTipLabel(this.loadingScreenModel, this.loaderCanvas);
    }
  }
}

/*
 * Runs one level of the match game inside Unity. StartNewGame takes the first stage's prefs,
 * sections and level info, then the InitializeGame coroutine builds the controllers, character
 * pools, HUD, tutorial and level sections while reporting loading steps. Controllers go into the
 * components list, and Update ticks that list each frame unless the game is paused. Move count,
 * lane supply and propagation delays are kept here as state shared with those controllers. When a
 * game ends, the score controller calls OnGameEnd and the results dialog offers restart, next
 * stage, next level or quit; leaving or restarting goes through ClearGame, and quitting waits for
 * a preloaded menu loader scene before it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Game.Tiles;
using UnityEngine;
using UnityEngine.Events;
using Util;
using Util.Tweens;
using Game.Boosters;
using Game.Goals;
using Game.Statistics;
using App.UI;
using Game.Analytics;
using UnityEngine.SceneManagement;
using Game.UI;
using Game.Tutorial;
using App;

using Object = UnityEngine.Object;

namespace Game {
  /// <summary>
  /// Inspector-assigned prefabs and sprites are read by the controllers through this instance, so a
  /// renamed or cleared field here breaks them.
  /// </summary>
  public class MatchLogic : MonoBehaviour {
    [Serializable]
    public class BlockObjectsDictionary : SerializableDictionaryBase<Game.Tiles.BgBlockType, GameObject> { }
    [SerializeField] public BlockObjectsDictionary blockObjectsSkins;
    [Serializable]
    public class LouverObjectsDictionary : SerializableDictionaryBase<Game.Tiles.LouverType, GameObject> { }
    [SerializeField] public LouverObjectsDictionary louverPrefabs;

    public Object characterPrefab;
    public Object resultsScreenLandscapePrefab;
    public Object pathDotPrefab;
    public Sprite moveSquareSprite;
    public Sprite bubbleSprite;
    public Sprite splotchSprite;
    public Sprite waveSprite;
    public Sprite dustParticleSprite;
    public Object hudPortraitCanvasPrefab;
    public Object hudLandscapeCanvasPrefab;
    public Object jigglySlimePrefab;
    public Sprite tileDebrisSprite;
    public Sprite laneCutoffSprite;
    public Sprite squareCursorSprite;
    public Sprite trainHighlightSprite;
    public GameObject trainMatchPreviewCharacter;
    public Object scoreLabelPrefab;
    public Object exclamationCanvasPortraitPrefab;
    public Object exclamationCanvasLandscapePrefab;
    public Object winBonusLandscapePrefab;
    public Object buyMoreMovesLandscapePrefab;
    public Object fireworksPrefab;
    public GameObject textOverlayCanvas;
    GameObject presetsMenu;
    public Object tutorialCanvasLandscapePrefab;
    public Object tutorial3DContentPrefab;
    public Object tutorialVignettePrefab;
    public Object tutorialUITapHandPrefab;
    public Object tutorialUITapZonePrefab;
    public CanvasLogic tutorialUI;
    private TutorialCanvasLogic.TutorialCanvasModel tutorialCanvasModel;
    MultiOrientationCanvasLogic hudMultiOrientationCanvasLogic;
    /// <summary>
    /// Looks the HudLogic up on every access, not once, so it follows whichever canvas
    /// GetCurrentCanvas returns at that moment; it returns null when there is no current canvas. It
    /// dereferences hudMultiOrientationCanvasLogic, so it cannot be used before InitializeGame
    /// spawns the HUD.
    /// </summary>
    public HudLogic HudCanvasLogic {
      get
      {
        Canvas hudCanvas = hudMultiOrientationCanvasLogic.GetCurrentCanvas();
        if (hudCanvas != null)
        {
          return hudCanvas.GetComponent<HudLogic>();
        }

        return null;
      }
    }
    public CanvasLogic exclamationUI;
    public ExclamationCanvasLogic.ExclamationCanvasModel exclamationUIModel;
    public ScoreLabelPool scoreLabelPool;
    public Material secretMissionButtonVignetteMaskMat;

    public TrainStartPointer trainStartPointerPrefab;
    public float trainStartPointXOffset = 4f;
    public float trainStartPointYOffset = 2f;
    public float trainStartPointZOffset = 2f;
    TrainStartPointer trainStartPointer;
    bool indicateTrainStart;
    CanvasLogic resultsScreen;

    /// <summary>
    /// Yields null at each loading-step boundary. StartNewGame advances it one step per frame so
    /// the loading screen can update, while RestartGame drains it within a single frame. Each
    /// OnLoadingStepCompleted enumerator is itself drained inline before work continues.
    /// </summary>
    private IEnumerator InitializeGame() {
      GlobalProjectorManager.Get()._skipEveryOtherFrame = true;

      GlobalProjectorManager.Get()._fixedProjectionCameraSize = true;
      GlobalProjectorManager.Get()._projectionCameraSize = 145;

      GlobalProjectorManager.Get().projectionZoomLevels = new List<float>() { 0.5f, 0.35f };

      int perLevelColorCount = App.StaticGameData.CharacterColorPresetCfg.globalPerLevelColorPresetCount;

      // Make sure number of colors is appropriate.
      if (gamePrefs.numColors < 1 ||
          gamePrefs.numColors > perLevelColorCount) {
        // Example: with 5 colour presets per level, a numColors of 0 becomes 1 and a numColors of
        // 7 becomes 5. The clamped value is written back into gamePrefs so later readers see it.
        int fixedNumColors = Mathf.Clamp(gamePrefs.numColors, 1, perLevelColorCount);
        Debug.LogWarning("Number of colors was set to " + gamePrefs.numColors + " -- value clamped to " + fixedNumColors);

        gamePrefs.numColors = fixedNumColors;
      }

      // Reloading the delays from prefs on every initialisation discards any values a previous
      // game set through SetPropagationDelays or SetPostClearAnimsDelay.
      propagationDelay = gamePrefs.propagationDelay;
      propagationBombDelay = gamePrefs.propagationBombDelay;
      propagationGapDelay = gamePrefs.propagationGapDelay;
      postClearAnimsDelay = gamePrefs.postClearAnimsDelay;
      leftoverMoveItemSpawnDelay = gamePrefs.leftoverMoveItemSpawnDelay;

      ScriptProfiler.Get().Measure("OnGameStart()");
      TileGridResources.OnGameStart(gamePrefs, itemPrefs);
      ScriptProfiler.Get().StopMeasure("OnGameStart()");

      // LOADING STEP ////////////////////////////////////////////////////////////////////
      IEnumerator loadingStep = LoadingScreenController.Get().OnLoadingStepCompleted(1);
      while (loadingStep.MoveNext()) yield return null;

      ScriptProfiler.Get().Measure("Component inits()");


      ScriptProfiler.Get().Measure("TouchController()");
      touchController = new TouchController(this);
      // Registration order is the order Update ticks components and the order ClearGame calls
      // Cleanup on them.
      RegisterComponent(touchController);
      ScriptProfiler.Get().StopMeasure("TouchController()");

      // LOADING STEP ////////////////////////////////////////////////////////////////////
      ScriptProfiler.Get().Measure("cameraController()");
      cameraController = new CameraController(this, Camera.main);
      RegisterComponent(cameraController);
      ScriptProfiler.Get().StopMeasure("cameraController()");
      loadingStep = LoadingScreenController.Get().OnLoadingStepCompleted(1);
      while (loadingStep.MoveNext()) yield return null;

      ScriptProfiler.Get().Measure("sectionController()");
      sectionController = new SectionController(this);
      RegisterComponent(sectionController);
      ScriptProfiler.Get().StopMeasure("sectionController()");

      ScriptProfiler.Get().Measure("scoreController()");
      scoreController = new ScoreController(this);
      RegisterComponent(scoreController);
      // This hook is how the end of a game reaches OnGameEnd below; the score controller raises it
      // when SignalEndgame runs.
      scoreController.OnGameEnd = OnGameEnd;
      ScriptProfiler.Get().StopMeasure("scoreController()");
      
      // LOADING STEP ////////////////////////////////////////////////////////////////////
      loadingStep = LoadingScreenController.Get().OnLoadingStepCompleted(1);
      while (loadingStep.MoveNext()) yield return null;

      ScriptProfiler.Get().Measure("boosterController()");
      boosterController = new BoosterController(this);
      RegisterComponent(boosterController);
      ScriptProfiler.Get().StopMeasure("boosterController()");


      ScriptProfiler.Get().Measure("goalController()");
      goalController = new GoalController(this);
      RegisterComponent(goalController);
      ScriptProfiler.Get().StopMeasure("goalController()");

      ScriptProfiler.Get().Measure("levelStatsController()");
      levelStatsController = new LevelStatsController(this);
      RegisterComponent(levelStatsController);
      ScriptProfiler.Get().StopMeasure("levelStatsController()");

      // LOADING STEP ////////////////////////////////////////////////////////////////////
      loadingStep = LoadingScreenController.Get().OnLoadingStepCompleted(1);
      while (loadingStep.MoveNext()) yield return null;

      ScriptProfiler.Get().StopMeasure("Component inits()");

      // Character pools survive restarts, because InitCharacters only builds them while
      // characterPools is still null.
      InitCharacters();

      // TUTORIAL STUFF //////////////////////////////////////////////////////////////////

      ScriptProfiler.Get().Measure("Misc()");

      // On a restart the existing HUD model is reused. Only its score fields are reset to the new
      // controller's score, with lastScore set equal to it so the two start in agreement.
      if (hudModel == null) {
        hudModel = new HudLogic.HudModel(this);
      }
      else {
        hudModel.score = scoreController.score;
        hudModel.lastScore = scoreController.score;
      }

      hudMultiOrientationCanvasLogic = UIManager.Instance.SpawnMultiOrientationCanvas(hudLandscapeCanvasPrefab, hudPortraitCanvasPrefab, hudModel);
      // The HUD canvas has to exist before this line, before InitTutorial and before
      // SetStarThresholds, because all of them reach it through HudCanvasLogic.
      touchController.onBusyFlagCallback = HudCanvasLogic.OnTouchControllerBusyFlagChange;

      InitTutorial(hudModel);

      HudCanvasLogic.SetStarThresholds(new[] {
        gamePrefs.star1score,
        gamePrefs.star2score,
        gamePrefs.star3score
      });

      // A maxMovesTotal of 0 means there is no move limit. The HUD is not switched to move
      // display, and CheckWinLoseConditions and OnTrainMoveValidated skip every move check.
      if (gamePrefs.maxMovesTotal != 0) {
        bool initialGameTutorialInProgress = TutorialController.IsLevelInitialGameTutorial(globalLevelIdx);
        trainMovesLeft = gamePrefs.maxMovesTotal;

        HudCanvasLogic.SetLimitType(HudLogic.LimitType.Moves);
        HudCanvasLogic.SetMoves(gamePrefs.maxMovesTotal, trainMovesLeft, wobble: false);
      }
      // laneMaxSupply keeps the starting supply, while laneSupplyLeft is the running value.
      laneSupplyLeft = gamePrefs.laneSupplyLimit;
      laneMaxSupply = laneSupplyLeft;

      // LOADING STEP ////////////////////////////////////////////////////////////////////
      loadingStep = LoadingScreenController.Get().OnLoadingStepCompleted(1);
      while (loadingStep.MoveNext()) yield return null;

      // Initialize level sections
      ScriptProfiler.Get().Measure("  sectionController.Initialize()");
      // The refill and drag callbacks are attached after this call because currentSection is only
      // available once sections are initialised.
      sectionController.Initialize(levelInfo, levelLoaderSections);
      ScriptProfiler.Get().StopMeasure("  sectionController.Initialize()");

      // A lane refill shows the train start pointer and a drag hides it; both go through
      // ActivateTrainStartPointer.
      sectionController.currentSection.OnTrainLaneRefill = OnTrainRefilled;
      sectionController.currentSection.OnTrainDrag = OnTrainDrag;

      scoreController.InitScoreLabels();

      // Secret-mission tutorials are excluded here. Their canvas is already left visible by
      // SpawnTutorialUI, and they do not go through TryBeginLevelTutorial.
      if (gamePrefs.tutorialType != TutorialType.None && gamePrefs.tutorialType != TutorialType.SecretMission) {
        tutorialController.TryBeginLevelTutorial();

        // kick off any tutorial for this level
        if (tutorialController.TutorialInProgress()) {
          tutorialUI.GetCurrentCanvas().GetComponent<TutorialCanvasLogic>().Initialize();
          tutorialUI.gameObject.SetActive(true);
        }
      }

      HudCanvasLogic.InitializeBoosterButtons();

      // LOADING STEP ////////////////////////////////////////////////////////////////////
      loadingStep = LoadingScreenController.Get().OnLoadingStepCompleted(1);
      while (loadingStep.MoveNext()) yield return null;

      // The level-cleared exclamation canvas is spawned now but kept inactive, so it does not have
      // to be created during play.
      PrespawnUIScreens();

      // The pointer object is created once and reused across restarts; only its enabled flag is
      // recomputed.
      InitTrainStartPointer();

      ScriptProfiler.Get().StopMeasure("Misc()");

      ScriptProfiler.Get().Measure("SignalLevelLoadingDone()");
      App.StaticGameData.SignalLevelLoadingDone();
      ScriptProfiler.Get().StopMeasure("SignalLevelLoadingDone()");

      if (MusicController.Get() != null) {
        MusicController.Get().Play(MusicController.MusicType.Game, false);
      }

      SceneCrawler.Get().OnLevelSceneEntered(this);

      playerStatsCtrl.OnLevelStarted(globalLevelIdx);

      TriggerAnalyticsEvents(); // Need to call this after OnLevelStarted() so attempt counts are accurate
      // The menu loader scene starts preloading as soon as the level is playable.
      // TryLaunchingMenuLoader and TryLaunchStreet launch only once this preload reports it is
      // ready.
      LoaderSceneManager.Get().StartLoaderScenePreload(LoaderSceneType.LoaderMenuScene);
      // This flag is set last, so Update does not tick any component until every controller, HUD
      // element and section exists.
      gameInitialized = true;
    }

    /// <summary>
    /// Sends a level-start event with the attempt count, then a revisit event on replays. A replay
    /// means more than one attempt and a stored score above zero. The event is chosen by key
    /// ownership and star count, and any star count other than 3 or 2 falls into the one-star
    /// event. Example: attempt 2, stored score 500, key owned, 2 stars gives
    /// Event_LevelRevisited2StarsHasKey.
    /// </summary>
    private void TriggerAnalyticsEvents() {
      int numAttempts = playerStatsCtrl.GetLevelAttempts(globalLevelIdx);
      AnalyticsManager.Event_LevelStart(globalLevelIdx, playerStatsCtrl.levelStartContext.ToString(), numAttempts, gamePrefs.tutorialType != TutorialType.None);

      if (numAttempts > 1) {
        // We only want to send analytics for replays
        string levelProgressKey = App.StaticGameData.GetLevelProgressKey(globalLevelIdx);
        LevelProgressData levelProgressData = null;

        // If the level has no progress key, levelProgressData stays null and no revisit event is
        // sent.
        if (levelProgressKey != null)
          App.StaticGameData.CurrentProgressData.levelProgress.TryGetValue(levelProgressKey, out levelProgressData);

        if (levelProgressData != null && levelProgressData.score > 0) {
          // the player already passed this level -- this is a replay

          if (!levelProgressData.key) {
            // no key

            if (levelProgressData.numStars == 3) {
              AnalyticsManager.Event_LevelRevisited3StarsNoKey(globalLevelIdx);
            }
            else if (levelProgressData.numStars == 2) {
              AnalyticsManager.Event_LevelRevisited2StarsNoKey(globalLevelIdx);
            }
            else {
              AnalyticsManager.Event_LevelRevisited1StarNoKey(globalLevelIdx);
            }
          }
          else {
            // has key

            if (levelProgressData.numStars == 3) {
              AnalyticsManager.Event_LevelRevisited3StarsHasKey(globalLevelIdx);
            }
            else if (levelProgressData.numStars == 2) {
              AnalyticsManager.Event_LevelRevisited2StarsHasKey(globalLevelIdx);
            }
            else {
              AnalyticsManager.Event_LevelRevisited1StarHasKey(globalLevelIdx);
            }
          }
        }
      }

      if (playerStatsCtrl.levelStartContext == LevelStartContext.Restart) {
        AnalyticsManager.Event_LevelRestarted(globalLevelIdx);
      }
    }

    private void RegisterComponent(MatchLogicComponent component) {
      components.Add(component);
    }

    /// <summary>
    /// Awake runs before StartNewGame is called, so the stats controller and tile resources are
    /// ready for InitializeGame. NeverSleep stops the device screen from dimming during play.
    /// </summary>
    private void Awake() {
      playerStatsCtrl = PlayerStatsController.Get();

      TileGridResources.Init(null);
      Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    public GameLevelSequence gameLevelSequence;
    public GamePrefs gamePrefs;
    public ScoringPrefs scoringPrefs;
    public ItemPrefs itemPrefs;
    [HideInInspector]
    public List<LevelLoaderLogic.Section> levelLoaderSections;
    [HideInInspector]
    public LevelDesigner.LevelCache.LevelInfo levelInfo;

    [HideInInspector]
    public int trainMovesLeft;
    [HideInInspector]
    public int laneSupplyLeft;
    [HideInInspector]
    public int laneMaxSupply;

    public CameraController cameraController;
    public TouchController touchController;
    public ScoreController scoreController;
    public SectionController sectionController;
    public BoosterController boosterController;
    public GoalController goalController;
    public LevelStatsController levelStatsController;
    private PlayerStatsController playerStatsCtrl;
    public SpritePool spritePool;
    public ObjectPool objectPool;

    /// <summary>
    /// Always starts from stage 0 of the sequence. TransitionToNextLevelStage later moves through
    /// the remaining stages by index.
    /// </summary>
    public IEnumerator StartNewGame(GameLevelSequence levelSequence, ScoringPrefs scoringPrefs, ItemPrefs itemPrefs, int globalLevelIdx) {
      this.gameLevelSequence = levelSequence;

      var initialGameLevelInfo = levelSequence.gameLevelInfos[0];
      this.gamePrefs = initialGameLevelInfo.gamePrefs;

      this.scoringPrefs = scoringPrefs;
      this.itemPrefs = itemPrefs;
      this.globalLevelIdx = globalLevelIdx;
      this.levelLoaderSections = initialGameLevelInfo.levelLoaderSections;
      this.levelInfo = initialGameLevelInfo.levelInfo;

      var initializeGame = InitializeGame();
      while (initializeGame.MoveNext()) yield return null;
    }

    List<ObjectPool> characterPools;
    /// <summary>
    /// Sets the number of instances pre-spawned into each tile's character pool.
    /// </summary>
    private const int MaxCharacterCountPerLane = 4;

    void InitCharacters() {
      // characterPools might already be initialized from the preceeding level
      if (characterPools == null) {
        List<Object> characterPrefabs = new List<Object>();
        var characterColorPresets = CharacterColorPresetConfig.GetCharacterColorPresetsForActiveLevelScene();
        foreach (var characterColorPreset in characterColorPresets) {
          characterPrefabs.Add(characterColorPreset.characterPrefab);
        }

        characterPools = new List<ObjectPool>();

        // Builds one pool per tile index from 0 to 3, and each is pre-filled with
        // MaxCharacterCountPerLane instances. Lane.ConfigureTrainCharacter sets up each instance
        // for its tile, so GetCharacter and ReturnCharacter must use the same tile index; an index
        // outside 0 to 3 throws.
        for (int tileIdx = 0; tileIdx < 4; ++tileIdx) {
          characterPools.Add(new ObjectPool());

          var characterPrefabForTile = (GameObject)characterPrefab;
          characterPools[tileIdx].InitializeBucket(characterPrefabForTile, MaxCharacterCountPerLane);

          var queuedCharacterInstances = characterPools[tileIdx].GetBucket(characterPrefabForTile);
          for (int i = 0; i < queuedCharacterInstances.Count; ++i) {
            GameObject charGO = queuedCharacterInstances[i].gameObject;
            var character = charGO.GetComponent<CharacterLogic>();
            Lane.ConfigureTrainCharacter(character, tileIdx);
          }
        }
      }
      else {
        Debug.Log("Skipping character pool creation!");
      }
    }

    /// <summary>
    /// The returned object belongs to the tile's own pool and must go back through ReturnCharacter
    /// with the same tile.
    /// </summary>
    public PooledObject GetCharacter(int tileIdx) {
      return characterPools[tileIdx].SpawnObject((GameObject)characterPrefab);
    }

    public void ReturnCharacter(int tile, PooledObject charObject) {
      characterPools[tile].DestroyObject(charObject);
    }

    /// <summary>
    /// Uses the piece's stored tile to pick the pool, so the tile must not change between spawn and
    /// return.
    /// </summary>
    public void ReturnCharacter(TrainPiece trainPiece) {
      characterPools[trainPiece.tile].DestroyObject(trainPiece.spriteObj);
    }

    private void OnTrainRefilled() {
      ActivateTrainStartPointer(true);
    }

    private void OnTrainDrag() {
      ActivateTrainStartPointer(false);
    }

    private void InitTrainStartPointer() {
      if (trainStartPointer == null) {
        trainStartPointer = Instantiate<TrainStartPointer>(trainStartPointerPrefab);
      }
      //Whe've exhausted tutorial by then
      if (globalLevelIdx < 9) {
        indicateTrainStart = true;
      }
      else {
        indicateTrainStart = false;
      }
      // The pointer starts hidden and appears on the first lane refill.
      trainStartPointer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Places the pointer relative to the lane start using the grid's own axes. With the default
    /// offsets of 4, 2 and 2, it ends up 2 units back along forward, 4 units along negative right
    /// and 2 units down from the lane start.
    /// </summary>
    private void ActivateTrainStartPointer(bool activate) {
      if (trainStartPointer != null && indicateTrainStart) {
        if (activate) {
          var currentSection = sectionController.currentSection;
          var laneStartWorldPos = currentSection.GetLaneStartWorldPos();
          trainStartPointer.transform.position = laneStartWorldPos - currentSection.gridTransform.forward * trainStartPointYOffset
                                                         - currentSection.gridTransform.right * trainStartPointXOffset
                                                         - currentSection.gridTransform.up * trainStartPointZOffset;

          trainStartPointer.ShowUp();
        }
        else {
          trainStartPointer.Hide();
        }
      }
    }

    /// <summary>
    /// Does nothing while a results screen already exists, so repeated end signals cannot stack
    /// dialogs. The next button is offered only when the game was won and a next level exists. When
    /// sendToStreetForItemDisplay is set, the back button uses the exit path instead of quit.
    /// </summary>
    public void SpawnResultsDialog(bool gameWon) {
      if (resultsScreen == null) {
        bool hasNextLevel = false;
        RoomSequence _nextRoom;
        int _nextRoomLocalLevelIdx;
        string _nextLevelFileName;
        if (gameWon && App.StaticGameData.TryGetNextLevelInfo(globalLevelIdx, out _nextRoom, out _nextRoomLocalLevelIdx, out _nextLevelFileName)) {
          hasNextLevel = true;
        }

        var hudCanvasLogic = sectionController.matchLogic.HudCanvasLogic;
        var missionGoalText = hudCanvasLogic.GetSecretMissionGoalText();

        var uiManager = UIManager.Instance;

        UnityAction backClickCallback = OnResultsScreenQuit;
        bool sendToPlayerRoom = App.StaticGameData.sendToStreetForItemDisplay;
        if (sendToPlayerRoom) backClickCallback = OnResultsScreenExit;

        resultsScreen = uiManager.SpawnCanvasLogic(resultsScreenLandscapePrefab, new ResultsScreenCanvasLogic.ResultsScreenCanvasModel() {
          gameWon = gameWon,
          numStars = scoreController.numStars,
          score = scoreController.score,
          matchLogic = this,
          onClickBack = backClickCallback,
          onClickRestart = OnResultsScreenRestart,
          onClickExit = OnResultsScreenExit,
          showNextButton = hasNextLevel,
          currentLevelGlobalIdx = globalLevelIdx,
          secretMissionText = missionGoalText
        });
      }
    }

    /// <summary>
    /// The teardown runs in the fade's completion callback, so the scene changes only after the
    /// screen has gone black.
    /// </summary>
    public void OnResultsScreenExit() {
      HudCanvasLogic.FadeOutToColor(Color.black, () => {
                                                   InfiniteHeartsTimerController.Get().HideTimerUI();
                                                   ExitToStreet();
                                                 });
    }

    /// <summary>
    /// ClearResultsDialog is passed as the clear callback. QuitGame calls it straight away on the
    /// designer and fallback paths, and calls it from FinalizeGameQuit on the menu path.
    /// </summary>
    public void OnResultsScreenQuit() {
      HudCanvasLogic.FadeOutToColor(Color.black, () => {
                                                   InfiniteHeartsTimerController.Get().HideTimerUI();
        QuitGame(() => {
                      ClearResultsDialog();
                    });
                                                 });
    }

    /// <summary>
    /// Subtracts one because JumpToNextLevel adds one. Example: levelIdx 12 sets globalLevelIdx to
    /// 11, and level 12 is loaded.
    /// </summary>
    public void OnJumpToLevel(int levelIdx) {
      globalLevelIdx = levelIdx - 1;
      OnJumpToNextLevel();
    }

    public void OnJumpToNextLevel() {
      HudCanvasLogic.FadeOutToColor(Color.black, () => {
                                                   InfiniteHeartsTimerController.Get().HideTimerUI();
                                                   JumpToNextLevel();
                                                 });
    }

    private void PrespawnUIScreens() {
      var uiManager = UIManager.Instance;

      exclamationUIModel = new ExclamationCanvasLogic.ExclamationCanvasModel() {exclamationMessage = StringUtility.Translate("ExclamationLevelCleared")};
      exclamationUI = uiManager.SpawnCanvasLogic(sectionController.matchLogic.exclamationCanvasLandscapePrefab, exclamationUIModel);
      exclamationUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// If no room holds the next index, nothing happens. Otherwise the asset path is built from the
    /// level file name without its extension, so an entry such as "Level03.asset" becomes
    /// "LevelFiles/Level03".
    /// </summary>
    private void JumpToNextLevel() {
      int nextGlobalLevelIdx = globalLevelIdx + 1;
      RoomSequence nextRoom = App.StaticGameData.roomMetadata.GetRoomForGlobalLevelIdx(nextGlobalLevelIdx);

      if (nextRoom != null) {
        App.RoomMetadata.LevelAttributes levelAttributes = App.StaticGameData.roomMetadata.GetLevelAttributes(nextGlobalLevelIdx);
        var nextLevelLocalIdx = levelAttributes.localIdx;
        var nextLevelName = nextRoom.levels[nextLevelLocalIdx];
        var nextLevelAssetPath = "LevelFiles/" + System.IO.Path.GetFileNameWithoutExtension(nextLevelName);
        App.StaticGameData.LaunchLevelWithLoaderNew(nextLevelAssetPath, nextRoom.name, nextLevelLocalIdx);

        // The next level's loader is set up first and the current game is cleared afterwards; a
        // designer test play's loader is launched by LaunchLevelWithLoaderNew already.
        ClearGame();
        if (!App.StaticGameData.goBackToLevelDesigner)
          LoaderSceneManager.Get().LaunchLoaderScene(LoaderSceneType.LoaderSceneNew, LoaderTrigger.Level);
      }
    }

    /// <summary>
    /// Entry is checked against the energy keeper before the fade starts. The cost in lives is
    /// deducted unless the level is the initial game tutorial or infinite hearts mode is on. When
    /// the player cannot enter, the energy screen flag is set and the quit path runs instead.
    /// </summary>
    private void OnResultsScreenRestart() {
      if (App.StaticGameData.EnergyTimeKeeper.PlayerCanEnterLevel()) {
        HudCanvasLogic.FadeOutToColor(Color.black, () => {
          if (!TutorialController.IsLevelInitialGameTutorial(globalLevelIdx) && !InfiniteHeartsTimerController.Get().InfiniteHeartsModeOn()) {
            App.StaticGameData.EnergyTimeKeeper.AddLife(-App.StaticGameData.baseGamePrefs.costInLivesToEnterLevel, EnergyGainSource.DevAdd);
          }
          ClearResultsDialog();
          RestartGame();
        });
      }
      else {
        App.StaticGameData.shouldShowEnergyScreen = true;
        // Do same as OnQuit because presumably we're out of energy
        OnResultsScreenQuit();
      }
    }

    /// <summary>
    /// Advances activeGameLevelID and reloads prefs, level info and sections for that stage before
    /// restarting. Moving past the last stage index throws. Example: a score of 1200 at the end of
    /// stage 0 is written back after RestartGame rebuilds the score controller for stage 1.
    /// </summary>
    public void TransitionToNextLevelStage() {
      HudCanvasLogic.FadeOutToColor( Color.black, () => {
        gameLevelSequence.activeGameLevelID++;
        var nextLevelInfo = gameLevelSequence.gameLevelInfos[gameLevelSequence.activeGameLevelID];
        gamePrefs = nextLevelInfo.gamePrefs;

        levelInfo = nextLevelInfo.levelInfo;
        levelLoaderSections = nextLevelInfo.levelLoaderSections;

        ClearResultsDialog();

        // save the value because RestartGame will reset it to whatever the starting value of the next level is
        int savedScore = scoreController.score;
        RestartGame();
        scoreController.score = savedScore;
      });
    }

    /// <summary>
    /// Clearing the reference lets SpawnResultsDialog create a new dialog next time.
    /// </summary>
    private void ClearResultsDialog() {
      if (resultsScreen != null) {
        var uiManager = UIManager.Instance;

        uiManager.DestroyCanvas(resultsScreen);
        resultsScreen = null;
      }
    }

    /// <summary>
    /// Deactivates the HUD before destroying it, then destroys the tutorial and exclamation
    /// canvases that InitializeGame spawned.
    /// </summary>
    public void ClearHUD() {
      hudMultiOrientationCanvasLogic.gameObject.SetActive(false);
      UIManager.Instance.DestroyCanvas(hudMultiOrientationCanvasLogic);
      UIManager.Instance.DestroyCanvas(tutorialUI);
      UIManager.Instance.DestroyCanvas(exclamationUI);
    }

    /// <summary>
    /// Player stats are notified first while the controllers still exist. The pools are detached
    /// from level transforms before they are reset, and the match previewer is reset before
    /// sectionController.Clear, because it is reached through currentSection. Components are
    /// cleaned up in registration order and the list is emptied, so the next InitializeGame
    /// registers a fresh set.
    /// </summary>
    public void ClearGame() {
      // Notify PlayerStatsController
      playerStatsCtrl.OnLevelEnd(this);


      GlobalProjectorManager.Get().ClearRendererMaterialCache();
      App.StaticGameData.FXManager.SetFXContainerParent(null);
      spritePool.SetParentTransform(null);
      spritePool.Reset();

      objectPool.SetParentTransform(null);
      objectPool.Reset();

      App.StaticGameData.FXManager.Reset();
      ClearResultsDialog();

      levelStatsController.ItemSpawnCounter = 0;

      TrainMatchPreviewer trainMatchPreviewer = sectionController.currentSection.TrainMatchPreviewer;
      if (trainMatchPreviewer != null) {
        trainMatchPreviewer.Reset();
      }

      sectionController.Clear();

      foreach (var component in components) {
        component.Cleanup();
      }
      components.Clear();
      cameraController = null;
      touchController = null;
      scoreController = null;
      sectionController = null;
    }

    /// <summary>
    /// Stays -1 until StartNewGame assigns the level index.
    /// </summary>
    public int globalLevelIdx = -1;

    /// <summary>
    /// Runs entirely within one frame. It tears down the game, notifies stats of the restart,
    /// destroys the HUD and clears FMOD assets, then drains InitializeGame synchronously, including
    /// its loading steps.
    /// </summary>
    public void RestartGame() {
      ScriptProfiler.Get().Measure("GameRestart");

      ScriptProfiler.Get().Measure("ClearGame()");

      ClearGame();
      ScriptProfiler.Get().StopMeasure("ClearGame()");

      playerStatsCtrl.OnLevelRestartTriggered();

      ScriptProfiler.Get().Measure("ClearHUD()");
      ClearHUD();
      ScriptProfiler.Get().StopMeasure("ClearHUD()");

      App.StaticGameData.FMODManager.Cleanup();

      ScriptProfiler.Get().Measure("InitializeGame()");
      var initializeGame = InitializeGame();
      while (initializeGame.MoveNext()) ;
      ScriptProfiler.Get().StopMeasure("InitializeGame()");

      ScriptProfiler.Get().StopMeasure("GameRestart");
    }

    /// <summary>
    /// Forces the preloaded scene to integrate and starts the menu loader preload toward the street
    /// scene. TryLaunchStreet launches only if that preload already reports ready.
    /// </summary>
    public void ExitToStreet() {
      ScriptProfiler.Get().Measure("Exit to street");

      LoaderSceneManager.Get().ForcePreloadedSceneIntegration();
      GlobalProjectorManager.Get().ClearRendererMaterialCache();
      Game.Statistics.PlayerStatsController.Get().OnLevelSelectExited();

      App.StaticGameData.menuLoaderSceneName = "AmbitiousStreet";
      LoaderSceneManager.Get().StartLoaderScenePreload(LoaderSceneType.LoaderMenuScene);
      Street.TitleScreen.initialTitleScreenAccess = false;

      ClearGame();
      TryLaunchStreet();
    }

    UnityAction onClearGameCallback;
    /// <summary>
    /// Clearing gameInitialized stops Update from ticking components at once. On the menu path,
    /// quitInProgress makes Update retry TryLaunchingMenuLoader every frame until the loader is
    /// preloaded. The target is the street while no level is completed, and level select otherwise.
    /// The designer path and the fallback path clear everything and call the callback immediately.
    /// </summary>
    public void QuitGame(UnityAction onClearGame) {
      gameInitialized = false;
      onClearGameCallback = onClearGame;
      if (App.StaticGameData.goBackToPlayerRoomView) {
        ScriptProfiler.Get().Measure("QuitGame");

        quitInProgress = true;
        if (App.StaticGameData.CurrentProgressData.GetTotalLevelsCompleted() == 0) {
          App.StaticGameData.menuLoaderSceneName = "AmbitiousStreet";
        }
        else {
          App.StaticGameData.menuLoaderSceneName = "LevelSelectMain";
          App.StaticGameData.delayMenuLoaderFinish = true;
        }

        ClearGame();
        TryLaunchingMenuLoader();

      }
      else if (App.StaticGameData.goBackToLevelDesigner) {
        ClearGame();
        ClearHUD();
        onClearGame();

        SceneManager.LoadScene("LevelDesigner");
      }
      else {
        ClearGame();
        ClearHUD();
        onClearGame();

        Debug.LogError("Game quit but no destination scene set...");
      }
    }

    AsyncOperation asyncSceneLoading;
    private UnityAction onSceneLoadFinish;
    /// <summary>
    /// Starts the async load before the teardown. Update calls the stored callback once the
    /// operation reports isDone.
    /// </summary>
    public void QuitGameToStreet(UnityAction onClearGame) {
      asyncSceneLoading = SceneManager.LoadSceneAsync("AmbitiousStreet");
      ClearGame();
      ClearHUD();
      onSceneLoadFinish = () => onClearGame();

    }

    /// <summary>
    /// InitializeGame overwrites these defaults from gamePrefs, except
    /// propagationSuperCleanerDelay, which only ResetPropagationDelays reloads.
    /// </summary>
    public float propagationDelay = 0.1f;
    public float propagationBombDelay = 0.3f;
    public float propagationGapDelay = 0.35f;
    public float propagationSuperCleanerDelay = 0.7f;
    public float leftoverMoveItemSpawnDelay = 0.3f;
    public float postClearAnimsDelay = 0.7f;

    public List<MatchLogicComponent> components = new List<MatchLogicComponent>();

    private bool paused;
    public bool cameraControllerEnabled = true;
    private HudLogic.HudModel hudModel;
    private bool gameInitialized;
    private bool quitInProgress;

    /// <summary>
    /// Nothing runs until InitializeGame finishes. While paused, only the camera controller is
    /// updated, and only if it is enabled. The async scene check, the timescale keys and the quit
    /// retry run whether or not the game is paused.
    /// </summary>
    private void Update() {
      if (!gameInitialized) {
        return;
      }

      if (cameraController != null && hudMultiOrientationCanvasLogic != null) {
      }

      if (!paused) {
        // Update each component.
        foreach (var component in components) {
          // Skipping here lets the camera be frozen while every other component keeps running.
          if (!cameraControllerEnabled && component == cameraController) {
            continue;
          }

          component.Update();
        }

        // Time.deltaTime is scaled by Time.timeScale, so playing time speeds up when a timescale
        // shortcut is active.
        levelStatsController.UpdateTimePlaying(Time.deltaTime);
      }
      else if (cameraControllerEnabled) {
        cameraController.Update();
      }

      if (asyncSceneLoading != null && asyncSceneLoading.isDone) {
        if (onSceneLoadFinish != null) {
          onSceneLoadFinish();
          onSceneLoadFinish = null;
        }

        asyncSceneLoading = null;
      }

      ListenForTimescaleShortcuts();

      if (quitInProgress) {
        TryLaunchingMenuLoader();
      }
    }

    /// <summary>
    /// Checks run in order of precedence, so completing the level wins over running out of moves.
    /// Example: if the last move completes the level with trainMovesLeft at 0, the game counts as
    /// won. Returns true when an end was signalled.
    /// </summary>
    public bool CheckWinLoseConditions() {
      if (sectionController.LevelCompleted) {
        scoreController.SignalEndgame(true, "You completed the level!");
        return true;
      }
      else if (gamePrefs.maxMovesTotal != 0 && trainMovesLeft <= 0) {
        scoreController.SignalEndgame(false, "You've run out of moves!");
        return true;
      }
      else if (sectionController.currentSection.moldTileController.AllLaneStartsBlocked()) {
        scoreController.SignalEndgame(false, "All lanes blocked!");
        return true;
      }

      return false;
    }

    /// <summary>
    /// Level stats are closed before the player stats controller is told that the level ended.
    /// </summary>
    public void OnGameEnd(bool won) {
      var currentSection = sectionController.currentSection;

      levelStatsController.OnGameEnd(won);

      playerStatsCtrl.OnLevelEndSignalled(this, won);
    }

    /// <summary>
    /// FMOD level assets are cleared only after the menu loader has been launched; when the loader
    /// is not preloaded, nothing here runs.
    /// </summary>
    private void TryLaunchStreet() {
      if (LoaderSceneManager.Get().IsLoaderScenePreloaded(LoaderSceneType.LoaderMenuScene)) {
        FinalizeGameQuit();

        LoaderSceneManager.Get().LaunchLoaderScene(LoaderSceneType.LoaderMenuScene, LoaderTrigger.LevelSelect);

        // Deleting FMOD assets that are used only in levels
        App.StaticGameData.FMODManager.Cleanup();
      }
    }

    private void TryLaunchingMenuLoader() {
      if (LoaderSceneManager.Get().IsLoaderScenePreloaded(LoaderSceneType.LoaderMenuScene)) {
        // The flag is cleared before finishing, so Update stops retrying on the next frame.
        quitInProgress = false;

        FinalizeGameQuit();

        LoaderSceneManager.Get().LaunchLoaderScene(LoaderSceneType.LoaderMenuScene, LoaderTrigger.Level);
      }
    }

    /// <summary>
    /// The stored callback is called after the HUD is destroyed; it is null on paths that never
    /// went through QuitGame.
    /// </summary>
    public void FinalizeGameQuit() {
      ClearHUD();

      // call the awaiting callback, which tells the loader to unload the level first
      if (onClearGameCallback != null)
        onClearGameCallback();
    }

    /// <summary>
    /// Walks cell by cell from the previous position to the clicked one, first along the axis with
    /// the larger difference and then along the other. The start is excluded and the end is
    /// included. Example: from (0,0) to (3,1) it yields (1,0), (2,0), (3,0), (3,1). A tie walks
    /// axis 1 first, equal positions yield nothing, and each yield is a new array.
    /// </summary>
    private IEnumerable<int[]> GetAllPositionsBetween(int[] previousClickedPos, int[] clickedPos) {
      int deltaX = previousClickedPos[0] - clickedPos[0];
      int deltaY = previousClickedPos[1] - clickedPos[1];

      int axis0 = Mathf.Abs(deltaX) > Mathf.Abs(deltaY) ? 0 : 1;
      int axis1 = (axis0 + 1) % 2;

      // This assumes the positions are on a plane
      int[] cur = new int[2];
      cur[axis0] = previousClickedPos[axis0];
      cur[axis1] = previousClickedPos[axis1];

      // Iterate through first traversable axis,
      // then second traversable axis
      foreach (int axis in new int[] {axis0, axis1}) {
        while (cur[axis] != clickedPos[axis]) {
          cur[axis] += clickedPos[axis] > cur[axis] ? 1 : -1;
          yield return new int[] {cur[0], cur[1]};
        }
      }
    }

    /// <summary>
    /// Plays a 0.1 second bounce scale to 1, then moves to the destination for 0.5 seconds while a
    /// parallel scale tween to 1 runs.
    /// </summary>
    private Tweener MakeCoinAnim(PooledSprite go, Vector3 destination) {
      Transform t = go.transform;
      return new SequenceTweener(new Tweener[] {
          new UniformLocalScaleTweener(t, 1f)
              .SetDuration(0.1f)
              .SetEasingCurve(Tweener.EasingCurve.OUT_BOUNCE)
          , new MultiTweener(new Tweener[] {
              new PositionTweener(t, destination)
                  .SetDuration(0.5f),
              new UniformLocalScaleTweener(t, 1f)
                  .SetDuration(0.5f),
          })
      });
    }

    #region Accessors

    /// <summary>
    /// The closure is evaluated when called, not when created, so it uses whichever HUD canvas and
    /// section are current at that time. It returns Vector3.zero when the HUD reports no
    /// convergence point for the goal.
    /// </summary>
    public Func<Vector3> GetConvergenceCallbackForGoal(GoalType goalType, int colorIndex = 0) {
      Func<Vector3> func = () =>
                           {
                             Vector3 convergenceWorldPos;
                             if(!
                                HudCanvasLogic.
                                  GetConvergencePointForGoal(
                                    FXManager.Get().GetFXUIOverlayCamera(),
                                    sectionController.currentSection.gridTransform,
                                    goalType,
                                    colorIndex,
                                    out convergenceWorldPos)) {
                                  return Vector3.zero;
                                }
                             return convergenceWorldPos;
                           };

      return func;
    }

    #endregion

    /// <summary>
    /// Only the OnWholeTrainMatch mode can return true, and only when full-match spawning is not
    /// disabled; every other frequency returns false.
    /// </summary>
    public bool ShouldSpawnItem(bool wholeTrainMatched) {
      bool shouldSpawn = false;

      GamePrefs.ItemSpawningFrequency itemSpawningFrequency = gamePrefs.itemSpawningFrequency;
      switch (itemSpawningFrequency) {
        case GamePrefs.ItemSpawningFrequency.OnWholeTrainMatch:
          if (gamePrefs.disableFullMatchItemSpawn) {
            shouldSpawn = false;
          }
          else {
            shouldSpawn = wholeTrainMatched;
          }
          break;
        default:
          break;
      }

      return shouldSpawn;
    }

    public void OnClearTiles(int numTileClears) {
    }

    // This is called by the lane controller to signal a move attempt with valid tile clears
    public void OnTrainMoveValidated() {
      // Hide the train start hint
      ActivateTrainStartPointer(false);
      // The low-moves sound fires whenever the count drops below 3 after the decrement, so going
      // from 3 to 2, 2 to 1 and so on. It is skipped during the initial game tutorial. Without a
      // move limit, only the move statistic is recorded.
      bool isInitialGameTutorial = TutorialController.IsLevelInitialGameTutorial(globalLevelIdx);
      if (gamePrefs.maxMovesTotal != 0) {
        --trainMovesLeft;
        if (trainMovesLeft < 3 && !isInitialGameTutorial) {
          App.StaticGameData.FMODManager.TriggerEvent("event:/HUD/Moves_Low", true);
        }
        RefreshMovesDisplay();
      }
      levelStatsController.OnMoveUsed();
    }

    /// <summary>
    /// Guarded because the HUD may not be spawned yet or may already be cleared.
    /// </summary>
    public void RefreshMovesDisplay() {
      if (hudMultiOrientationCanvasLogic != null) {
        HudCanvasLogic.SetMoves(gamePrefs.maxMovesTotal, trainMovesLeft, wobble: false);
      }
    }

    // Meant to be used exclusively for the Train Fill Button
    public void ForceMovesDecrease() {
      // Unlike OnTrainMoveValidated, this decrements whether or not a move limit is set, and it
      // has no lower bound here.
      App.StaticGameData.FMODManager.TriggerEvent("event:/HUD/Moves_Restore", false);
      --trainMovesLeft;
      RefreshMovesDisplay();
    }

    public void OnTrainMoveFinished() {
      // Resets the per-move activation counter so the next move starts counting from zero.
      levelStatsController.ItemActivationsInOneMove = 0;		// Reset count
    }

    public void OnBoardRegenComplete() {
      // Board regeneration is what advances tutorial steps, and only while a tutorial is running.
      if (tutorialController != null && tutorialController.TutorialInProgress()) {
        tutorialController.OnTrainMoveFinished();
      }
    }

    public void UpdateLaneSupply() {
      if (hudMultiOrientationCanvasLogic != null) {
        int supplyLeftWithInGamePieces = GetSupplyLeftWithInGamePieces();
      }
    }

    /// <summary>
    /// Counts the train pieces still held by each train lane's queued and draggable trains.
    /// Example: one lane with 3 queued and 2 draggable pieces plus another with 4 queued gives 9.
    /// </summary>
    public int GetSupplyLeftWithInGamePieces() {
      // This value should always be updated before calling this method
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      int supplyLeftWithInGamePieces = 0;
      foreach (Lane lane in sectionController.currentSection.laneController.TrainLanes) {
        if (lane.queueTrain != null) {
          supplyLeftWithInGamePieces += lane.queueTrain.trainPieces.Count;
        }

        if (lane.draggableTrain != null) {
          supplyLeftWithInGamePieces += lane.draggableTrain.trainPieces.Count;
        }
      }

      return supplyLeftWithInGamePieces;
    }

    public bool Paused {
      get {
        return paused;
      }
      set {
        // Returning on an unchanged value means sections and the tutorial are only notified on
        // real transitions.
        if (paused == value) {
          return;
        }

        paused = value;

        // Notify the sections of a paused state.
        foreach (var section in sectionController.levelSections) {
          section.NotifyPausedState(value);
        }
        
        // Notify the tutorial of a paused state.
        if (tutorialController != null && tutorialController.TutorialInProgress()) {
          tutorialController.NotifyPausedState(value);
        }
      }
    }

    #region Secret Mission

    public void OnSecretMissionClear() {
      // Once the game is won, later secret mission clears no longer update the goal state.
      if (!scoreController.gameWon) {
        goalController.UpdateSecretMissionState();
      }
    }

    #endregion

    // These get used by the propagation controller. 
    public void SetPropagationDelays(float propagationDelay, float propagationBombDelay, float propagationGapDelay) {
      this.propagationDelay = propagationDelay;
      this.propagationBombDelay = propagationBombDelay;
      this.propagationGapDelay = propagationGapDelay;
    }

    /// <summary>
    /// Also restores propagationSuperCleanerDelay, which SetPropagationDelays never changes.
    /// </summary>
    public void ResetPropagationDelays() {
      propagationDelay = gamePrefs.propagationDelay;
      propagationBombDelay = gamePrefs.propagationBombDelay;
      propagationGapDelay = gamePrefs.propagationGapDelay;
      propagationSuperCleanerDelay = gamePrefs.propagationSuperCleanerDelay;
    }

    public void SetPostClearAnimsDelay(float postClearAnimsDelay) {
      this.postClearAnimsDelay = postClearAnimsDelay;
    }

    public void ResetPostClearAnimsDelay() {
      postClearAnimsDelay = gamePrefs.postClearAnimsDelay;
    }

    #region  Tutorial

    /// <summary>
    /// Must run after the HUD canvas is spawned, because the tutorial's activation and finish
    /// callbacks are wired to the current HudLogic. The tutorial controller is registered last, so
    /// Update ticks it after the other components.
    /// </summary>
    private void InitTutorial(HudLogic.HudModel hudModel) {
      if (gamePrefs.tutorialType == TutorialType.None)
        return;

      LaunchTutorial(this);
      TutorialCanvasLogic tutorialCanvasLogic = tutorialUI.GetCurrentCanvas().GetComponent<TutorialCanvasLogic>();

      HudLogic hudCanvasLogic = hudMultiOrientationCanvasLogic.GetCurrentCanvas().GetComponent<HudLogic>();

      tutorialCanvasLogic.OnTutorialActivated = hudCanvasLogic.OnTutorialActivated;
      tutorialCanvasLogic.OnTutorialFinished = hudCanvasLogic.OnTutorialCompleted;
      hudModel.tutorialUI = tutorialUI;

      RegisterComponent(tutorialController);
    }


    private void LaunchTutorial(MatchLogic matchLogic) {
      SpawnTutorialUI();
      InitTutorialController(matchLogic);
    }

    private void SpawnTutorialUI() {
      var uiManager = UIManager.Instance;
      tutorialCanvasModel = new TutorialCanvasLogic.TutorialCanvasModel((GameObject)tutorial3DContentPrefab,
                                                                        (GameObject)tutorialVignettePrefab,
                                                                        (GameObject)tutorialUITapHandPrefab,
                                                                        (GameObject)tutorialUITapZonePrefab);
      tutorialUI = uiManager.SpawnCanvasLogic(tutorialCanvasLandscapePrefab, tutorialCanvasModel);

      // Secret-mission tutorials keep their canvas visible from the start; every other type stays
      // hidden until InitializeGame starts a level tutorial.
      if (gamePrefs.tutorialType != TutorialType.SecretMission) {
        tutorialUI.gameObject.SetActive(false);
      }

      // A layout change swaps in a different canvas, so the controller has to be pointed at the
      // new TutorialCanvasLogic.
      tutorialUI.OnDidChangeLayout = OnPostTutorialLayoutChange;
    }

    public TutorialController tutorialController;

    private void InitTutorialController(MatchLogic matchLogic) {
      TutorialCanvasLogic tutorialCanvasLogic = tutorialUI.GetCurrentCanvas().GetComponent<TutorialCanvasLogic>();
      tutorialController =
        new TutorialController(matchLogic, tutorialCanvasLogic);
      tutorialController.onTutorialCompleted += OnTutorialComplete;
      tutorialCanvasModel.tutorialCtrl = tutorialController;
    }

    /// <summary>
    /// Unlocks every booster whose progress lock equals this level's global index; more than one
    /// booster can match the same level.
    /// </summary>
    private void OnTutorialComplete() {
      BoosterConfig boosterCfg = App.StaticGameData.BoosterCfg;
      var boosterEntries = boosterCfg.progressLocks;
      for (int i = 0; i < boosterEntries.Count; ++i) {
        if (boosterEntries[i].levelProgressLock == globalLevelIdx) {
          App.StaticGameData.CurrentProgressData.UnlockBooster(boosterEntries[i].boosterType);
        }
      }
    }

    private void OnPostTutorialLayoutChange(Canvas canvas) {
      TutorialCanvasLogic tutorialCanvasLogic = canvas.GetComponent<TutorialCanvasLogic>();
      tutorialController.RefreshTutorialCanvas(tutorialCanvasLogic);
    }
    #endregion

    #region DEBUG - TIMESCALE SHORTCUTS
    private void ListenForTimescaleShortcuts() {
      // GetKeyUp is true only on the frame the number key is released, so holding Left Shift and
      // releasing keys 1 to 5 sets the time scale to the matching value.
      if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyUp(KeyCode.Alpha1)) {
        Time.timeScale = 1.0f;
      }
      if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyUp(KeyCode.Alpha2)) {
        Time.timeScale = 2.0f;
      }
      if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyUp(KeyCode.Alpha3)) {
        Time.timeScale = 3.0f;
      }
      if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyUp(KeyCode.Alpha4)) {
        Time.timeScale = 4.0f;
      }
      if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyUp(KeyCode.Alpha5)) {
        Time.timeScale = 5.0f;
      }
    }
    #endregion
  }
}

using Game.Tiles;
using Game.Tiles.Components;
using Game.UI;
using App.Audio;
using App.UI;
using Util;
using Util.Tweens;
using static Game.LevelLoaderLogic;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Game.Goals;
using LevelDesigner;
using System.Linq;
using System.Xml.XPath;
using App;
using Game.Rewards;
using Game.Social;
using Game.Statistics;

namespace Game
{
  public class LevelSection
  {
    /// <summary>
    /// Ticked once per frame from Update and emptied on phase-out, so any tween handed to it stops
    /// when the section phases out.
    /// </summary>
    public Util.Juggler particleJuggler = new Util.Juggler();
    /// <summary>
    /// Holds the pooled wave sprites created by GetWaveProximityAnimation while they are alive.
    /// OnPhaseOut walks this set to return any that are left to their pool before clearing it. The
    /// constructor argument is 8192.
    /// </summary>
    private Util.PooledSpriteSet sceneParticles = new Util.PooledSpriteSet(8192);

    public SectionController sectionController;
    public LevelDesigner.LevelCache.SectionInfo levelSectionInfo;
    public RectTransform gridTransform;
    public Section sectionData;
    public SectionPrefs sectionPrefs;
    public TileGrid sectionTileGrid;
    public BgLayer backgroundLayer;
    public SlimeBehavior slimeBehavior;
    public LaneController laneController;
    /// <summary>
    /// True only while AnimateTrainControl is running, and read from outside through
    /// TrainControlEnabled.
    /// </summary>
    private bool trainControlEnabled;
    public ControlMode currentControlMode;
    /// <summary>
    /// Per-pass match counters. AnimateLaneGame zeroes them before each PostClearAnimation and
    /// reads waveTrainMatches afterwards: a non-zero value makes it repeat the train match check.
    /// </summary>
    private int waveTrainMatches = 0;
    private int waveDirectMatches = 0;
    private int waveIndirectMatches = 0;

    /// <summary>
    /// Level indices of clearable items that have already received OnClear or OnTrainClear.
    /// HashSet.Add returning false is what stops the same item from being triggered twice. The set
    /// is created fresh in OnPhaseIn.
    /// </summary>
    public HashSet<int> itemsClearedThisWave;
    /// <summary>
    /// Read by HasHiddenOverlayTileAt and RestoreAllClearedOverlays. It is emptied by
    /// ClearHiddenOverlayList at the end of each PostClearAnimation and on phase-out.
    /// </summary>
    private HashSet<int> clearedTilesWithOverlays = new HashSet<int>();
    /// <summary>
    /// Items waiting to fire, keyed by level index, with at most one entry per index
    /// (AddActivatedItem rejects duplicates). It stays null until OnPhaseIn, so ChangeItemLocation
    /// and AddActivatedItem must not run before that.
    /// </summary>
    private Dictionary<int, ActivatedItemInfo> activatedItems;

    public enum ControlMode { None, Train, Booster }

    /// <summary>
    /// A coroutine stepped by hand in Update rather than started with StartCoroutine. Assigning a
    /// new enumerator, such as AnimateEndgame, drops the previous one mid-step.
    /// </summary>
    private IEnumerator mainAnimationTrack;
    private MatchPreview matchPreview;
    private PathDotDisplayModule pathDotDisplayModule;
    private TrainMatchPreviewer trainMatchPreviewer;
    public bool phasedIn = false;

    /// <summary>
    /// Keyed by tile-grid local index. GetBillyJeanCallback queues callbacks here, and
    /// GetOneTileClearCallback runs them when that cell clears. PostClearAnimation empties the
    /// dictionary after its tweens finish.
    /// </summary>
    Dictionary<int, List<Tweener.Callback>> actionsOnClean = new Dictionary<int, List<Tweener.Callback>>();
    /// <summary>
    /// Glowing objects spawned by GetPreCleanCallback, one per cleared train piece. Element 0 is
    /// the parent for the rest and the arc source in GetFallingStarAnimation. AnimateItemSpawning
    /// or the falling-star callback empties the list.
    /// </summary>
    List<GameObject> powerUpTrain = new List<GameObject>();

    /// <summary>
    /// Set by HandleLevelCompletion for the end-of-level explosion phase and reset at the top of
    /// AnimateLaneGame. They suppress gravity refill and item OnClear chains respectively.
    /// </summary>
    private bool refillDisabled = false;
    private bool itemChainReactionsDisabled = false;
    /// <summary>
    /// Filled by ExplodeLeftoverItems. While the game is won and this list is non-empty,
    /// PostClearAnimation skips board regeneration so that the explosion chain runs on the settled
    /// board.
    /// </summary>
    private List<int[]> leftoverItemsToActivate = null;
    /// <summary>
    /// Makes AnimateKeyAcquisition play the fireworks at most once per LevelSection instance,
    /// because both AnimateLaneGame and AnimateEndgame can call it.
    /// </summary>
    private bool fireworksAlreadySpawned;

    public TreasureTileController treasureTileController;
    public MoldTileController moldTileController;
    public FallingTileController fallingTileController;
    public ObscurityTileController obscurityController;
    public MatchWaveController matchWaveController;
    public CleanerController cleanerController;
    public LevelSectionTouchController sectionTouchController;
    public ClearResult clearResults;
    public GravityAnimResult gravityResult;

    public UnityAction OnCancelCurrentLaneTrain;
    public UnityAction OnSectionPhaseOut;
    public UnityAction OnUpdate;
    public UnityAction OnTrainLaneRefill;
    public UnityAction OnTrainDrag;

    /// <summary>
    /// Score waiting to be shown, keyed by level index. PostClearAnimation clears it,
    /// AddScoreToTile accumulates into it and PopupAccumulatedScoreLabel removes an entry when that
    /// tile's clear callback shows it.
    /// </summary>
    private Dictionary<int, ScoreInfo> accumulatedScores = new Dictionary<int, ScoreInfo>(256);

    /// <summary>
    /// Looked up from the goal controller's sectionGoals using this instance as the key, so the
    /// section must be registered there before GoalsCompleted or GetFriendlyStatusString is read.
    /// </summary>
    public List<Goal> SectionGoals { get { return sectionController.matchLogic.goalController.sectionGoals[this]; } }

    /// <summary>
    /// Only stores references. All building happens in Initialize, which must be called before
    /// OnPhaseIn.
    /// </summary>
    public LevelSection(
      SectionController sectionController,
      LevelDesigner.LevelCache.SectionInfo levelSectionInfo,
      Section sectionData,
      SectionPrefs sectionPrefs)
    {
      this.sectionController = sectionController;
      this.levelSectionInfo = levelSectionInfo;
      this.sectionData = sectionData;
      this.sectionPrefs = sectionPrefs;
    }

    public void Initialize() {
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      // Avoid-matches randomization cannot produce an exact fixed count of tiles, so the shared
      // gamePrefs object is switched to complete randomness. The change persists for every later
      // reader of gamePrefs.
      if (gamePrefs.randomizationStyle == GamePrefs.RandomizationStyle.AvoidMatches 
          && sectionPrefs.clearFixedNumberOfTiles)
      {
        Debug.LogWarning("Randomization style: \"Avoid matches\" is not compatible with \"Clear fixed # of tiles\" -- using \"Complete randomness\" instead.");
        gamePrefs.randomizationStyle = GamePrefs.RandomizationStyle.CompleteRandomness;
      }

      // The grid root is a RectTransform with a top-left pivot and a 1x1 sizeDelta.
      // GetPositionInClickableArea divides by that sizeDelta, so with 1x1 the local click point
      // passes through unchanged.
      GameObject gridObj = new GameObject("GridRoot");
      gridTransform = gridObj.AddComponent<RectTransform>();
      gridTransform.pivot = new Vector2(0, 1);
      gridTransform.sizeDelta = new Vector2(1, 1);
      gridTransform.SetParent(levelSectionInfo.transform, false);

      // With tileSize t the grid origin sits at (-16t, 16t). For t = 1 that is (-16, 16).
      Vector3 basePosition = new Vector3(-TileGridResources.tileSize * 16, TileGridResources.tileSize * 16, 0f);

      // adding point5 offsets
      Vector3 offsetPosition = new Vector3(sectionData.pointFiveOffsets[0] == true ? 0.5f * TileGridResources.tileSize * sectionData.pointFiveOffsetXAmount : 0,
                                           sectionData.pointFiveOffsets[1] == true ? -0.5f * TileGridResources.tileSize * sectionData.pointFiveOffsetYAmount : 0);

      // Half-tile shifts are applied on top of the base position. For example, with tileSize 2,
      // pointFiveOffsets[0] true and pointFiveOffsetXAmount 1, x moves by +1; the y flag moves the
      // grid down by the same rule.
      gridTransform.transform.localPosition = basePosition + offsetPosition;

      // LaneController needs to be instantiated after gridTransform is initialized
      laneController = new LaneController(this);

      // The slime prefab is parented under the grid root, so destroying gridTransform in OnDestroy
      // also removes it.
      GameObject slimePlane =
        gridObj.AddPrefabAsChild(sectionController.matchLogic.jigglySlimePrefab, false);
      slimeBehavior = slimePlane.GetComponent<SlimeBehavior>();

      matchWaveController = new MatchWaveController();

      cleanerController = new CleanerController(sectionController);

      sectionTouchController =
        new LevelSectionTouchController(this, sectionController.matchLogic.touchController);

      // The pools live on matchLogic and are shared by every section. Only the first section
      // creates them; later sections re-parent them onto their own grid.
      ScriptProfiler.Get().Measure("spritePool create");
      BgBlockType[] relevantBlocksToInclude = new BgBlockType[] {
        BgBlockType.Hider,
        BgBlockType.FloodfillStar,
      };

      // The used bounds of the background data are turned into a rect whose entries 2 and 3 are
      // width and height, matching the x, y, w, h order that GenerateTileGrid receives.
      int[] rect = GridUtility.GetUsedBounds(sectionData.bg.data, sectionData.bg.width, sectionData.bg.height);
      int[] assumedRectAfterInitialization = GridUtility.BoundsToRect(rect);

      // Example: a used area of 10 by 8 gives 80 tiles to size pools for.
      int numTilesToInitializeFor = assumedRectAfterInitialization[2] * assumedRectAfterInitialization[3];
      var matchLogic = sectionController.matchLogic;
      if (matchLogic.spritePool == null) {
        // The capacity is two sprites per relevant block type plus four per tile, which is six per
        // tile. For 80 tiles that is 480. The size is fixed by the first section that creates the
        // pool.
        matchLogic.spritePool = new SpritePool((relevantBlocksToInclude.Length * numTilesToInitializeFor) + (numTilesToInitializeFor * 4), gridTransform);
      } else {
        // the new section will bring a new gridTransform, 
        // we need to reassign it in the spritePool
        matchLogic.spritePool.SetParentTransform(gridTransform);
      }
      ScriptProfiler.Get().StopMeasure("spritePool create");

      ScriptProfiler.Get().Measure("objectPool create");
      // Same create-or-reparent rule as the sprite pool. Without the reparent, pooled objects
      // would stay under the destroyed grid of a previous section.
      if (matchLogic.objectPool == null) {
        matchLogic.objectPool = new ObjectPool(gridTransform, "ObjectPool");
      } else {
        // the new section will bring a new gridTransform, 
        // we need to reassign it in the objectPool
        matchLogic.objectPool.SetParentTransform(gridTransform);
      }
      ScriptProfiler.Get().StopMeasure("objectPool create");

      ScriptProfiler.Get().Measure("blockObjectsSkins create");
      // Pre-fills one bucket per skin prefab with one instance per tile of the tile-grid rect.
      foreach (GameObject prefabObject in sectionController.matchLogic.blockObjectsSkins.Values) {
        matchLogic.objectPool.InitializeBucket(prefabObject, numTilesToInitializeFor);
      }
      ScriptProfiler.Get().StopMeasure("blockObjectsSkins create");

      // FXManager is pointed at this section before any layer spawns effects.
      if (StaticGameData.FXManager != null) {
        StaticGameData.FXManager.SetLevelSection(this);
      }

      // Creates backgroundLayer and sectionTileGrid, both of which the next lines use.
      // fallingTileController is not created anywhere in this class, so it must already be
      // assigned when this point is reached.
      GenerateBackgroudLayer();

      fallingTileController.InitDropoutSprites(sectionTileGrid);
      fallingTileController.SpawnInitialFallingTilesFromInts(sectionTileGrid, backgroundLayer, sectionData.ftSpawners.data);

      // The slime needs the tile grid built just above.
      slimeBehavior.Initialize(sectionTileGrid);

      ScriptProfiler.Get().Measure("GenerateLevelLayers");
      GenerateLevelLayers();
      ScriptProfiler.Get().StopMeasure("GenerateLevelLayers");
      // Created only after GenerateLevelLayers, so the overlay layers already exist when its
      // constructor runs.
      obscurityController = new ObscurityTileController(this, slimeBehavior);

      StaticGameData.comingDirectlyFromStreet = false;
    }

    /// <summary>
    /// Tears down in a fixed order: the grid contents and layers first, then the grid root
    /// GameObject (which takes the slime plane and pooled children with it), then the lanes. After
    /// this, gridTransform is null and the position helpers cannot be used.
    /// </summary>
    public void OnDestroy() {
      sectionTileGrid.Clear();

      backgroundLayer.Clear();
      slimeBehavior.OnDestroy();
      fallingTileController.CleanUp();
      UnityEngine.Object.Destroy(gridTransform.gameObject);

      gridTransform = null;
      laneController.CleanUp();
    }

    /// <summary>
    /// The background layer spans the whole level data, but the tile grid covers only the used
    /// bounds. GenerateTileGrid calls backgroundLayer.ApplyTileGrid, so the BgLayer must be created
    /// first.
    /// </summary>
    void GenerateBackgroudLayer()
    {
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      backgroundLayer = new BgLayer(this, gamePrefs, sectionData.bg.width, sectionData.bg.height);

      int[] rect = Util.GridUtility.GetUsedBounds(sectionData.bg.data, sectionData.bg.width, sectionData.bg.height);
      int[] tilegridRect = Util.GridUtility.BoundsToRect(rect);

      // The random tile sequence is null unless fixed-count clears apply; in that case
      // TileGrid.Initialize receives the exact list of colours for the random cells.
      TileGrid tileGrid = GenerateTileGrid(
          tilegridRect[0],
          tilegridRect[1],
          tilegridRect[2],
          tilegridRect[3],
          GenerateRandomTileSequence());

      // The background tiles are filled after the tile grid is applied, and lane backers are
      // generated from that filled data.
      backgroundLayer.bgTiles.SetFromInts(sectionData.bg.data);
      backgroundLayer.GenerateLaneBackers();
    }

    /// <summary>
    /// Adds overlays in a fixed order: Modifier, Item, Hider, Treasure, Cage, Cover, Obscurity.
    /// That order is the iteration order of backgroundLayer.overlays used elsewhere, for example by
    /// BlocksExplosion and ClearOverlayAt. GetOverlayIndexForLayerType is how callers find a layer
    /// again. Only the modifier and item layers spawn sprites here.
    /// </summary>
    void GenerateLevelLayers() {
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;

      OverlayTileLayer modifierLayer = new OverlayTileLayer(
        OverlayTileLayerType.Modifier, this, gamePrefs, backgroundLayer, 0, BgBlockType.EmptySquare);
      backgroundLayer.AddOverlay(modifierLayer);
      if (sectionData.modifier.data != null) {
        modifierLayer.SetFromInts(sectionData.modifier.data);
        modifierLayer.SpawnSprites();
      }

      // Unlike the other layers, the item layer is filled with no null check on its data.
      OverlayTileLayer itemLayer = new OverlayTileLayer(
        OverlayTileLayerType.Item, this, gamePrefs, backgroundLayer, 40, BgBlockType.EmptySquare);
      backgroundLayer.AddOverlay(itemLayer);
      itemLayer.SetFromInts(sectionData.item.data);
      // Litter is added before SpawnSprites so that the generated items also get sprites in the
      // same pass.
      if (gamePrefs.litterOnLoadedLevels) {
        GenerateLitterItems(itemLayer);
      }
      itemLayer.SpawnSprites();

      // The hider layer is filled before the treasure layer because
      // TreasureTileController.Initialize receives it and updates it as it places treasure.
      OverlayTileLayer hiderLayer = new OverlayTileLayer(
        OverlayTileLayerType.Hider, this, gamePrefs, backgroundLayer, -1, BgBlockType.EmptySquare);
      backgroundLayer.AddOverlay(hiderLayer);
      if (sectionData.hider.data != null) {
        hiderLayer.SetFromInts(sectionData.hider.data);
      }

      OverlayTileLayer treasureLayer = new OverlayTileLayer(
        OverlayTileLayerType.Treasure, this, gamePrefs, backgroundLayer, -2, BgBlockType.EmptySquare);
      backgroundLayer.AddOverlay(treasureLayer);
      if (sectionData.treasure.data != null) {
        treasureLayer.SetFromInts(sectionData.treasure.data);
        // Treasure controller updates hider layer as treasure locations are decided
        treasureTileController = new TreasureTileController();
        treasureTileController.Initialize(this, treasureLayer, sectionData.treasure.data, hiderLayer);
        treasureTileController.SpawnSprites(this);
      }
      
      OverlayTileLayer cageLayer = new OverlayTileLayer(
        OverlayTileLayerType.Cage, this, gamePrefs, backgroundLayer, 60, BgBlockType.EmptySquare);
      backgroundLayer.AddOverlay(cageLayer);
      if (sectionData.cage.data != null) {
        cageLayer.SetFromInts(sectionData.cage.data);
      }
      
      OverlayTileLayer coverLayer = new OverlayTileLayer(
        OverlayTileLayerType.Cover, this, gamePrefs, backgroundLayer, 70, BgBlockType.EmptySquare);
      backgroundLayer.AddOverlay(coverLayer);
      if (sectionData.cover.data != null) {
        coverLayer.SetFromInts(sectionData.cover.data);
      }

      OverlayTileLayer obscurityLayer = new OverlayTileLayer(
        OverlayTileLayerType.Obscurity, this, gamePrefs, backgroundLayer, 80, BgBlockType.EmptySquare);
      backgroundLayer.AddOverlay(obscurityLayer);
      if (sectionData.obscurity.data != null) {
        obscurityLayer.SetFromInts(sectionData.obscurity.data);
      }

      // Mold is set up last among the controllers, just before goal numbers are adjusted, because
      // the goal adjustment below depends on it existing.
      moldTileController = new MoldTileController(this);

      // Even though goal numbers are set up prior to the setup of this layer, that's because we need
      // this to exist before checking goal numbers. Mold is excluded, so we need to recheck goal numbers
      // after this layer has been initialized.
      SectionPrefs.AdjustSectionGoalsIfNeeded(this);

      // Each edge-block entry in the section data must have a matching key in
      // backgroundLayer.edgeBlockLayers, since the dictionary indexer is used directly.
      foreach (var edgeLayer in sectionData.edgeBlockLayers) {
        backgroundLayer.edgeBlockLayers[edgeLayer.Key].SetFromFlatData(edgeLayer.Value.data);
      }
    }

    /// <summary>
    /// Can be called twice: a second call only logs a warning and then rebuilds all per-play state,
    /// replacing the preview objects and the dictionaries.
    /// </summary>
    public void OnPhaseIn()
    {
      if (phasedIn)
      {
        Debug.LogWarning("Trying to phase in a level section that was already active");
      }
      phasedIn = true;
      MatchLogic matchLogic = sectionController.matchLogic;
      HudLogic hudLogic = sectionController.matchLogic.HudCanvasLogic;
      matchLogic.cameraController.SetFov(levelSectionInfo.GetFOV());
      trainControlEnabled = false;
      // Per-play containers are created here rather than in Initialize. This is why
      // AddActivatedItem and ChangeItemLocation need the section to be phased in.
      activatedItems = new Dictionary<int, ActivatedItemInfo>(1024);
      itemsClearedThisWave = new HashSet<int>();
      matchPreview = new MatchPreview(this);
      pathDotDisplayModule = new PathLineDisplayModule(this);
      trainMatchPreviewer = new TrainMatchPreviewer(this);
      GoalController goalController = sectionController.matchLogic.goalController;  
      // When goal setup fails, the HUD falls back to a ClearTiles goal with no amounts.
      if (!goalController.SetUpSectionGoals(this)) {
        // Backup plan (code shouldn't get here) - use # clears as goal.
        hudLogic.InitGoalAmounts(Goals.GoalType.ClearTiles, null);
      }
      // Trains are generated from where each background block type sits, so the background must be
      // filled, which Initialize guarantees.
      var typesToLocations = backgroundLayer.bgTiles.GetBlocksByType();
      laneController.GenerateTrains(typesToLocations);

      // The lane game coroutine is installed only when the start zoom finishes. Until then Update
      // finds mainAnimationTrack null and skips it.
      matchLogic.cameraController.OnLevelStartZoomComplete = () =>
      {
        mainAnimationTrack = AnimateLaneGame();
      };

      matchLogic.cameraController.BeginLevelStartZoom();
    }

    /// <summary>
    /// Mirror of OnPhaseIn. It warns but continues if the section is not active, drops the previews
    /// and returns live effect sprites to the pools, then raises OnSectionPhaseOut last so that
    /// listeners see a cleaned section.
    /// </summary>
    public void OnPhaseOut()
    {
      if (!phasedIn)
      {
        Debug.LogWarning("Trying to phase out a level section that is not active");
      }
      phasedIn = false;

      // The touch state and current drag target are reset before the lanes, so no drag refers to a
      // train that ResetLanes removes.
      sectionTouchController.CleanUp();
      sectionTouchController.CurrentDragTarget = null;
      sectionController.matchLogic.UpdateLaneSupply();
      laneController.ResetLanes();
      if(matchPreview != null)
      {
        matchPreview.HidePreviewOverlay();
        matchPreview = null;
      }
      if(pathDotDisplayModule != null)
      {
        pathDotDisplayModule.Cleanup();
        pathDotDisplayModule = null;
      }

      // Wave sprites still tracked here would otherwise stay out of the pool, because their finish
      // callbacks do not run once the section stops updating.
      foreach (var sprite in sceneParticles.Contents)
      {
        DestroyPooledSprite(sprite);
      }
      sceneParticles.Clear();
      clearedTilesWithOverlays.Clear();
      particleJuggler.Clear();

      if (OnSectionPhaseOut != null)
      {
        OnSectionPhaseOut();
      }
    }

    /// <summary>
    /// Returns null unless fixed-count clears are enabled and the regen mode is None or
    /// GravityButNoRegen. Only then does the board have a known finite set of random cells to fill.
    /// The list holds one colour index per random cell.
    /// </summary>
    private List<int> GenerateRandomTileSequence() {
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      List<int> randomTileSequence = null;
      bool randomTileListIsSufficient = false;

      switch (gamePrefs.boardRegenMode) {
        case GamePrefs.BoardRegenMode.GravityButNoRegen:
        case GamePrefs.BoardRegenMode.None:
          randomTileListIsSufficient = true;
          break;
      }

      // Example: counts [5,3,0,...]; the data holds two fixed cells of value 1 and ten cells of
      // value 15. The counts become [3,3,0,...] and the result is three 0s, three 1s and four
      // random tiles, shuffled.
      if (sectionPrefs.clearFixedNumberOfTiles && randomTileListIsSufficient) {
        List<int> fixedNumbersOfTilesToClear 
          = new List<int>() {
            sectionPrefs.clearFixedNumber0, 
            sectionPrefs.clearFixedNumber1, 
            sectionPrefs.clearFixedNumber2, 
            sectionPrefs.clearFixedNumber3, 
            sectionPrefs.clearFixedNumber4, 
            sectionPrefs.clearFixedNumber5, 
            sectionPrefs.clearFixedNumber6};

        int numRandomTiles = 0;
        int maxNumColorsInGlobalPreset = App.StaticGameData.CharacterColorPresetCfg.globalPerLevelColorPresetCount;
        // One counter per colour in the global preset. The loop at the next step indexes the
        // seven-entry fixed-count list with the same range, so the preset count must not exceed
        // seven.
        List<int> numTilesInLevelByType = new List<int>(maxNumColorsInGlobalPreset);
        for (int i = 0; i < maxNumColorsInGlobalPreset; i++) {
          numTilesInLevelByType.Add(0);
        }

        // Counts the colours already placed in the layout, so those tiles are subtracted from what
        // the random cells must supply.
        foreach (int tileIdx in sectionData.slime.data) {
          if (tileIdx >= 1 && tileIdx <= maxNumColorsInGlobalPreset) {
            // The list has maxNumColorsInGlobalPreset entries indexed 0 to count-1, so placed
            // value tileIdx is counted at index tileIdx - 1.
            numTilesInLevelByType[tileIdx - 1]++;
          } else if (tileIdx == 15) { // gen code for random tile
            numRandomTiles++;
          }
        }

        // A colour already over-supplied by placed tiles is clamped to 0 rather than going
        // negative.
        for (int i = 0; i < maxNumColorsInGlobalPreset; i++) {
          fixedNumbersOfTilesToClear[i] -= numTilesInLevelByType[i];
          if (fixedNumbersOfTilesToClear[i] < 0) {
            fixedNumbersOfTilesToClear[i] = 0;
          }
        }

        // With no random cells, nothing is built and the method returns null.
        if (numRandomTiles > 0) {
          bool clippedEnd = false;
          for (int i = 0; i < fixedNumbersOfTilesToClear.Count; i++) {
            // Index i is colour i, so i > numColors - 1 means a colour that is not in play. Its
            // requested count is dropped.
            if (fixedNumbersOfTilesToClear[i] > 0 && i > gamePrefs.numColors - 1) { 
              clippedEnd = true;
              fixedNumbersOfTilesToClear[i] = 0;
            }
          }

          if (clippedEnd) {
            Debug.LogWarning("Num colors is set to " + gamePrefs.numColors 
              + " but the preset has fixed # of clears for more colors. Requested tile sequence truncated.");
          }

          int totalFixedClears = fixedNumbersOfTilesToClear.Sum();
          // Only logged. The sequence is still built with every requested tile, and
          // numToFillSequence is then negative, so the fill loop adds nothing.
          if (totalFixedClears > numRandomTiles) {
            Debug.LogError("Clear fixed number of tiles requested " + totalFixedClears 
              + " tile clears to reach goal, but the board only has " + numRandomTiles 
              + " random tiles. Add random tiles or reduce the requested number of tile clears.");
          }
          randomTileSequence = new List<int>(numRandomTiles);
          int tileIndex = 0;
          // tileIndex follows the list position, so colour i is appended counts[i] times. For
          // example, [3,3] gives 0,0,0,1,1,1.
          foreach (int tileTypeCount in fixedNumbersOfTilesToClear) {
            for (int i = 0; i < tileTypeCount; i++) {
              randomTileSequence.Add(tileIndex);
            }

            ++tileIndex; 
          }
          int numToFillSequence = numRandomTiles - randomTileSequence.Count;
          for (int i = 0; i < numToFillSequence; i++) {
            randomTileSequence.Add(gamePrefs.GenerateRandomTile());
          }
          // Shuffling spreads the forced colours over the random cells in random order.
          randomTileSequence.Shuffle();
        }
      }

      return randomTileSequence;
    }

    /// <summary>
    /// Places random allowed items on about 20% of the tile grid. Rejection sampling is capped at
    /// 1000 attempts. It reads sectionTileGrid, so it must run after GenerateBackgroudLayer.
    /// </summary>
    private void GenerateLitterItems(OverlayTileLayer itemOverlay) {
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      List<BgBlockType> allowedLitterItems = gamePrefs.GetAllowedItemIDs();
      if (allowedLitterItems.Count > 0) {
        TileGrid tileGrid = sectionTileGrid;
        int numTilesTotal = tileGrid.width * tileGrid.height;
        // Integer percentage: 80 cells give 16 items, 7 cells give 1.
        int numTilesToReplaceWithItem = (numTilesTotal * 20 / 100);
        int tileReplacementSanityLimit = 1000;
        int numReplacedTiles = numTilesToReplaceWithItem;
        int iterationsLeft = tileReplacementSanityLimit;
        // Stops when the quota is met or the attempt cap runs out. Each attempt, whether it
        // succeeds or not, costs one iteration.
        while (numReplacedTiles > 0 && iterationsLeft > 0) {
          int tileGridX = UnityEngine.Random.Range(0, tileGrid.width);
          int tileGridY = UnityEngine.Random.Range(0, tileGrid.height);
          int tileType = tileGrid.GetTileAt(tileGridX, tileGridY);
          // Check if it is "pickable", i.e. not a blocker or an item
          if (tileType != -1 && tileType < 16) {
            // The grid-local position is shifted by the tile-grid offset because the item overlay
            // is indexed in level coordinates.
            int levelTileCoordX = tileGrid.offsetX + tileGridX;
            int levelTileCoordY = tileGrid.offsetY + tileGridY;
            // Only cells whose item square is still empty take litter, so a cell already holding
            // an item is not overwritten.
            BgBlock itemBlock = itemOverlay.GetBlockAt(levelTileCoordX, levelTileCoordY);
            if (itemBlock != null && itemBlock.blockInfo.blockType == BgBlockType.EmptySquare) {
              itemOverlay.SpawnItem(levelTileCoordX, levelTileCoordY, 
                allowedLitterItems[UnityEngine.Random.Range(0, allowedLitterItems.Count)]);
              numReplacedTiles--;
            }
          }

          iterationsLeft--;
        } 

        // A shortfall is logged rather than treated as an error, which leaves fewer items than
        // requested on crowded boards.
        if (numReplacedTiles != 0) {
          Debug.Log("Failed to generate " + numReplacedTiles + "/" + numTilesToReplaceWithItem + " litter items in " 
            + tileReplacementSanityLimit + " tries (" + iterationsLeft + " left)");
        }
      }
    }

    /// <summary>
    /// Stores the new grid in sectionTileGrid as a side effect and applies it to the background
    /// layer, so backgroundLayer must already exist.
    /// </summary>
    TileGrid GenerateTileGrid(int x, int y, int w, int h, List<int> randomTileSequence = null) {
      sectionTileGrid = new TileGrid(x, y, w, h, sectionController.matchLogic.gamePrefs, this);
      sectionTileGrid.Initialize(sectionData, randomTileSequence);
      backgroundLayer.ApplyTileGrid(sectionTileGrid);
      return sectionTileGrid;
    }

    /// <summary>
    /// A plain, non-pooled sprite. The caller owns the returned object and must destroy it, because
    /// no pool tracks it.
    /// </summary>
    public SpriteRenderer SpawnSprite(Sprite sprite, Vector3 localPosition, int sortingOrder = 0) {
      GameObject go = new GameObject();
      SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
      sr.sprite = sprite;
      sr.sortingOrder = sortingOrder;
      // Parented first and then positioned, so localPosition is interpreted in grid space and the
      // rotation matches the grid.
      go.transform.SetParent(gridTransform);
      go.transform.localPosition = localPosition;
      go.transform.rotation = gridTransform.rotation;
      return sr;
    }

    /// <summary>
    /// Delegates to the shared sprite pool on matchLogic. Objects from here must go back through
    /// DestroyPooledSprite.
    /// </summary>
    public PooledSprite SpawnPooledSprite(Sprite sprite, Vector3 localPosition, int sortingOrder = 0, Transform alternateParentTransform = null, Material overrideMaterial = null) {
      return sectionController.matchLogic.spritePool.SpawnSprite(sprite, localPosition, sortingOrder, alternateParentTransform, overrideMaterial);
    }

    public PooledObject SpawnPooledObject(GameObject obj, Vector3 localPosition, Transform alternateParentTransform = null) {
      return sectionController.matchLogic.objectPool.SpawnObject(obj, localPosition, alternateParentTransform, true);
    }

    /// <summary>
    /// Routes each pooled object back to the pool it came from, based on IsSprite. A null argument
    /// is ignored.
    /// </summary>
    public void DestroyPooledSprite(PooledObject sprite) {
      if (sprite != null) {
        if (sprite.IsSprite()) {
          sectionController.matchLogic.spritePool.DestroySprite((PooledSprite)sprite);
        } else {
          sectionController.matchLogic.objectPool.DestroyObject(sprite);
        }
      }
    }

    /// <summary>
    /// Turns a distance in tiles into a delay in seconds. Negative distances count as 0.
    /// SuperCleaner returns early with sqrt(d) times its delay, so item type does not matter there.
    /// Otherwise bombs use the bomb delay and everything else uses propagationDelay. Example: d = 4
    /// gives 2 × superCleanerDelay, 4 × bombDelay or 4 × propagationDelay.
    /// </summary>
    private float GetDelayForRootState(BgBlockType itemTypeAtRoot, int delay, 
        MatchInfo.MatchType matchType = MatchInfo.MatchType.Straight) {
      float propagationDelay = sectionController.matchLogic.propagationDelay;
      float propagationBombDelay = sectionController.matchLogic.propagationBombDelay;
      float propagationSuperCleanerDelay = sectionController.matchLogic.propagationSuperCleanerDelay;
      float finalDelay = Mathf.Max(0, delay);
      if (matchType == MatchInfo.MatchType.SuperCleaner) {
        return Mathf.Sqrt(finalDelay) * propagationSuperCleanerDelay;
      }
      switch (itemTypeAtRoot) {
        case BgBlockType.ItemBomb:
          // This order allows for independent tuning of different delays for bomb explosions
          finalDelay *= propagationBombDelay;
          break;
        default:
          finalDelay *= propagationDelay;
          break;
      }
      return finalDelay;
    }

    /// <summary>
    /// Builds a callback that returns the sprite to its pool and stops tracking it in
    /// sceneParticles.
    /// </summary>
    private Tweener.Callback GetKillSceneParticleCallback(PooledSprite spriteObj) {
      Tweener.Callback callback = delegate {
        DestroyPooledSprite(spriteObj);
        sceneParticles.Remove(spriteObj);
      };
      return callback;
    }

    /// <summary>
    /// Uses the bomb's own cell as the trigger, so the trigger distance computed in the full
    /// overload is 0.
    /// </summary>
    public void ExplodeBomb(int i, int j, int radius, List<MatchInfo> matchInfos) {
      ExplodeBomb(i, j, radius, new ParentTrigger(i,j), matchInfos);
    }

    /// <summary>
    /// Clears a (2r+1)-wide square or a circle of radius r around (i,j), clipped to the tile grid.
    /// It adds one Item MatchInfo rooted at the bomb's grid-local cell and registers it with the
    /// cleaner controller. Example: i = 5, j = 5, r = 1 gives the rect x 4..6, y 4..6.
    /// </summary>
    public void ExplodeBomb(int i, int j, int radius, ParentTrigger trigger, List<MatchInfo> matchInfos) {
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;

      // Gets the bomb explosion effect boundaries (the square bounded by corners i,j and i+radius, j+radius)
      TileRect explosionRect = new TileRect(i - radius, j - radius, (radius * 2) + 1, (radius * 2) + 1);
      // Gets the section grids boundaries
      TileGrid activeTileGrid = sectionTileGrid;
      // The tile grid's rect in level coordinates, used to clip the blast so indices stay inside
      // the grid.
      TileRect tileGridRect = new TileRect(activeTileGrid.offsetX, activeTileGrid.offsetY,
          activeTileGrid.width, activeTileGrid.height);

      // To explode the bomb all we need is the intersection between the explosion boundaries and the TileGrid boundaries
      TileRect rectIntersection = TileRect.Intersect(explosionRect, tileGridRect);

      // explodedTiles gathers grid-local indices of normal tiles. clearEffectIndexData gathers
      // background, edge and FX indices.
      HashSet<int> explodedTiles = new HashSet<int>();
      MatchInfo.ClearEffectIndexData clearEffectIndexData = new MatchInfo.ClearEffectIndexData();
      // The Manhattan distance from the trigger cell to the bomb is stored in the match root for
      // chained explosions. With a null trigger, distance and depth are both 0.
      int triggerDistance = trigger != null ? GameMath.GetManhattanDistance(trigger.x, trigger.y, i, j) : 0;
      int depth = trigger != null ? trigger.depth : 0;
      // When the blast lies entirely outside the grid, no MatchInfo is added at all.
      if (rectIntersection.w > 0 && rectIntersection.h > 0) {
        // Gets the lower left corner of the intersection inside the TileGrid, i.e the starting point of the clear effects
        int tileGridIntersectionX = rectIntersection.x - activeTileGrid.offsetX;
        int tileGridIntersectionY = rectIntersection.y - activeTileGrid.offsetY;

        // Unknown shapes fall through to the square case.
        switch (gamePrefs.bombRadiusShape) {
          default:
          case GamePrefs.ExplosionShape.Square:
            for (int row = tileGridIntersectionY; row < (tileGridIntersectionY + rectIntersection.h); row++) {
              for (int col = tileGridIntersectionX; col < (tileGridIntersectionX + rectIntersection.w); col++) {
                int tileIdx = col + row * activeTileGrid.width;
                ExplosionClearEffect(activeTileGrid, depth, tileIdx, explodedTiles, 
                    clearEffectIndexData);
              }
            }
            break;

          case GamePrefs.ExplosionShape.Circle:
            // Explosion bounds coordinates relative to the TileGrid
            int explosionRectRelativeX = explosionRect.x - activeTileGrid.offsetX;
            int explosionRectRelativeY = explosionRect.y - activeTileGrid.offsetY;
            // The circle centre is the bomb cell in grid-local coordinates. Cells pass when dx² +
            // dy² ≤ r². For r = 1 the corners have 2 > 1, so only the plus-shaped five cells
            // clear.
            float circleCenterX = explosionRectRelativeX + radius;
            float circleCenterY = explosionRectRelativeY + radius;
            float explosionRadius = radius;
            float explosionRadiusSqr = explosionRadius * explosionRadius;
            for (int row = tileGridIntersectionY; row < (tileGridIntersectionY + rectIntersection.h); row++) {
              for (int col = tileGridIntersectionX; col < (tileGridIntersectionX + rectIntersection.w); col++) {
                int tileIdx = col + row * activeTileGrid.width;
                // Do an euclidean test to check if the tile is inside the explosion circle
                float euclidTestX = col - circleCenterX;
                float euclidTestY = row - circleCenterY;
                // We could check the sqrt instead, but we're trying to be optimal
                if (euclidTestX * euclidTestX + euclidTestY * euclidTestY <= explosionRadiusSqr) {
                  ExplosionClearEffect(activeTileGrid, depth, tileIdx, explodedTiles, 
                    clearEffectIndexData);
                }
              }
            }
            break;
        }
        // The root is stored in grid-local coordinates. PostClearAnimation measures distances from
        // it against local indices.
        MatchInfo itemClearInfo = new MatchInfo(
          MatchInfo.MatchType.Item,
          new ParentTrigger(i - activeTileGrid.offsetX, j - activeTileGrid.offsetY,
            depth, triggerDistance),
          explodedTiles,
          clearEffectIndexData,
          sectionTileGrid,
          true);
        matchInfos.Add(itemClearInfo);
        // The cleaner controller sees the match as soon as it is built, before any animation runs.
        cleanerController.RegisterCleanerMatch(itemClearInfo);
      }
    }


    /// <summary>
    /// Uses the line item's own cell as the trigger, giving a trigger distance of 0.
    /// </summary>
    public void ExplodeLine(int i, int j, bool horizontal, 
        List<MatchInfo> matchInfos, bool superCleaner = false) {
      ExplodeLine(i, j, horizontal, new ParentTrigger(i,j), matchInfos, superCleaner);
    }

    /// <summary>
    /// Clears the origin cell and then walks outward both ways along the row or column. Each
    /// direction stops at the first cell where BlocksPath reports a wall between the previous cell
    /// and this one, or where BlocksExplosion is true, and that cell is not cleared. Example: width
    /// 6, origin x = 2, blocker at x = 4 clears 0 to 3.
    /// </summary>
    public void ExplodeLine(int i, int j, bool horizontal, 
        ParentTrigger trigger, List<MatchInfo> matchInfos, bool superCleaner = false) {
      HashSet<int> explodedTiles = new HashSet<int>();
      MatchInfo.ClearEffectIndexData clearEffectIndexData = new MatchInfo.ClearEffectIndexData();
      int triggerDistance = trigger != null ? GameMath.GetManhattanDistance(trigger.x, trigger.y, i, j) : 0;
      int depth = trigger != null ? trigger.depth : 0;
      // GetTileGridAt returns the section grid only if (i,j) lies inside it.
      TileGrid tileGrid = GetTileGridAt(i, j);
      if (tileGrid != null) {
        int tileGridX = i - tileGrid.offsetX;
        int tileGridY = j - tileGrid.offsetY;
        // The origin is cleared unconditionally, even if it would block an explosion itself.
        ExplosionClearEffect(tileGrid, depth, tileGridX + (tileGridY * tileGrid.width), explodedTiles, 
            clearEffectIndexData);
        if (horizontal) {
          int offsetIndex = tileGridY * tileGrid.width;
          if (tileGridX > 0) {
            // Walks left: t = 1 is the cell at x - 1, and the last step is x = 0.
            for (int t = 1; t <= tileGridX; t++) {
              // Offset by one tile so we can check obstructions (tiles that clear effect can't explode);
              int finalWorldTileGridX = tileGridX - t + 1;
              int currentWorldTileGridX = tileGridX - t;
              int currentTileIndex = currentWorldTileGridX + offsetIndex;
              if (!backgroundLayer.BlocksPath(x0: tileGrid.offsetX + finalWorldTileGridX, 
                    y0: j, x1: tileGrid.offsetX + currentWorldTileGridX, y1: j)
                  && !BlocksExplosion(tileGrid, currentTileIndex)) {
                ExplosionClearEffect(tileGrid, depth, currentTileIndex, explodedTiles, 
                    clearEffectIndexData);
              } else {
                break;
              }
            }
          }
          int remainingTiles = tileGrid.width - tileGridX;
          if (remainingTiles > 0) {
            // Walks right: t < remaining keeps the last index at width - 1. For width 6 and x = 2,
            // t runs 1..3, giving cells 3..5.
            for (int t = 1; t < remainingTiles; t++) {
              // Offset by one tile so we can check obstructions (tiles that clear effect can't explode);
              int finalWorldTileGridX = tileGridX + t - 1;
              int currentWorldTileGridX = tileGridX + t;
              int currentTileIndex = currentWorldTileGridX + offsetIndex;
              if (!backgroundLayer.BlocksPath(x0: tileGrid.offsetX + finalWorldTileGridX, 
                    y0: j, x1: tileGrid.offsetX + currentWorldTileGridX, y1: j)
                  && !BlocksExplosion(tileGrid, currentTileIndex)) {
                ExplosionClearEffect(tileGrid, depth, currentTileIndex, explodedTiles, 
                  clearEffectIndexData);
              } else {
                break;
              }
            }
          }
        }
        else {
          // The same rule along the column: upward first, then downward.
          if (tileGridY > 0) {
            for (int t = 1; t <= tileGridY; t++) {
              // Offset by one tile so we can check obstructions (tiles that clear effect can't explode);
              int finalWorldTileGridY = tileGridY - t + 1;
              int currentWorldTileGridY = tileGridY - t;
              int currentTileIndex = tileGridX + (currentWorldTileGridY * tileGrid.width);
              if (!backgroundLayer.BlocksPath(x0: i, y0: tileGrid.offsetY + finalWorldTileGridY, 
                    x1: i, y1: tileGrid.offsetY + currentWorldTileGridY)
                  && !BlocksExplosion(tileGrid, currentTileIndex)) {
                ExplosionClearEffect(tileGrid, depth, currentTileIndex, explodedTiles, 
                  clearEffectIndexData);
              } else {
                break;
              }
            }
          }
          int remainingTiles = tileGrid.height - tileGridY;
          if (remainingTiles > 0) {
            for (int t = 1; t < remainingTiles; t++) {
              // Offset by one tile so we can check obstructions (tiles that clear effect can't explode);
              int finalWorldTileGridY = tileGridY + t - 1;
              int currentWorldTileGridY = tileGridY + t;
              int currentTileIndex = tileGridX + (currentWorldTileGridY * tileGrid.width);
              if (!backgroundLayer.BlocksPath(x0: i, y0: tileGrid.offsetY + finalWorldTileGridY, 
                    x1: i, y1: tileGrid.offsetY + currentWorldTileGridY)
                  && !BlocksExplosion(tileGrid, currentTileIndex)) {
                ExplosionClearEffect(tileGrid, depth, currentTileIndex, explodedTiles, 
                  clearEffectIndexData);
              } else {
                break;
              }
            }
          }
        }
      }
      // The superCleaner flag changes only the match type. That type selects square-root timing in
      // GetDelayForRootState and the SuperCleaner effects in PostClearAnimation.
      var matchType = MatchInfo.MatchType.Item;
      if (superCleaner) {
        matchType = MatchInfo.MatchType.SuperCleaner;
      }
      // The root is again in grid-local coordinates, with depth and trigger distance taken from
      // the trigger.
      MatchInfo itemClearInfo = new MatchInfo(
          matchType,
          new ParentTrigger(i - tileGrid.offsetX, j - tileGrid.offsetY, depth, triggerDistance),
          explodedTiles,
          clearEffectIndexData, 
          sectionTileGrid,
          true
        );
      matchInfos.Add(itemClearInfo);
      cleanerController.RegisterCleanerMatch(itemClearInfo);
    }


    /// <summary>
    /// A cell stops a line clear if any overlay block there has blockExplosions set and its
    /// Durability component is not already pending destruction. It also stops one if the tile value
    /// is 16 or more, that tile type's blockProperties blocks explosions, and its special block is
    /// not pending destruction. Pending-destruction blockers are passed, so a line can travel
    /// through a blocker that is already breaking.
    /// </summary>
    bool BlocksExplosion(TileGrid tg, int tileIdx) {
      int tileType = tg.GetTileAtIdx(tileIdx);
      bool checkForcedClear = false;
      int localTileIdx = tileIdx;
      // EmptyBlockingSquare is excluded, and any other overlay block flagged blockExplosions is
      // cast to DurabilityComponent. Such blocks must therefore carry a Durability component.
      foreach (OverlayTileLayer overlayLayer in tg.levelSection.backgroundLayer.overlays) {
        BgBlock bgBlock = overlayLayer.GetBlockAt(tg, localTileIdx);
        bool isBlockingSquare = bgBlock != null && 
          bgBlock.blockInfo.blockType != BgBlockType.EmptyBlockingSquare;
        bool blocksExplosion = isBlockingSquare 
          && bgBlock.blockInfo.blockExplosions
          && !((DurabilityComponent)bgBlock.GetBlockComponent(Tiles.Components.BlockComponentType.Durability)).IsPendingDestruction();
        if (blocksExplosion) {
          checkForcedClear = true;
          break;
        }
      }
      bool blocksExplosionIdx = false;
      
      // Values below 16 are ordinary tiles throughout this class, so only higher values are looked
      // up in blockProperties.
      if (tileType >= 16) {
        // Specials can block line effects, we need to force a check 
        if (TileGridResources.blockProperties[tileType].blocksExplosions) {
          blocksExplosionIdx = true;

          SpecialBlock specialBlock = tg.GetSpecialBlock(localTileIdx);
          if (specialBlock != null) {
            DurabilityComponent durabilityComponent = (DurabilityComponent)specialBlock.GetBlockComponent(BlockComponentType.Durability);
            if (durabilityComponent.IsPendingDestruction()) {
              blocksExplosionIdx = false;
            }
          }
        }
      }
      // Either source alone is enough to block.
      if (blocksExplosionIdx || checkForcedClear) { return true; }
      return false;
    }


    /// <summary>
    /// Records everything a blast hits at one grid-local cell. Background and edge effects are
    /// added for every cell visited. A FX index is added when the tile is genuine and is either
    /// below 16 or equal to 24. The cell goes into clearedTiles only when it is a normal tile not
    /// yet cleared. Returns true for any normal tile; the callers here ignore the result.
    /// </summary>
    bool ExplosionClearEffect(TileGrid tg, int triggerDepth, int localTileIdx, HashSet<int> clearedTiles, 
        MatchInfo.ClearEffectIndexData clearEffectIndexData) {
      int tileType = tg.GetTileAtIdx(localTileIdx);
      bool isNormalTile = tg.GetTileAtIdx(localTileIdx) < 16;
      // Add clear effect blocks (i.e: bg stars, edges)
      TileMatcher.AddMatchedBgBlocksToClearEffectIndices(tg, localTileIdx, triggerDepth, clearEffectIndexData);
      // Background and edge effects are added before the tile-type test, so they also apply to
      // cells holding specials or nothing.
      TileMatcher.AddMatchedEdgeBlocksToClearEffectIndices(tg, localTileIdx, triggerDepth, clearEffectIndexData);

      // Check if it's clearing a real tile, the clear effects must play even on tiles that are shown at the top
      if (isNormalTile 
          || tg.GetTileAtIdx(localTileIdx) == 24) {
        // Only genuine tiles get the bubble FX index that PostClearAnimation turns into clear
        // effects.
        if (tg.IsTileGenuine(localTileIdx)) {
          clearEffectIndexData.tileIndices.Add(localTileIdx);
        }
      }

      // Both branches return true. Already-cleared tiles are simply not added a second time.
      if (isNormalTile) {
        if (!tg.IsTileCleared(localTileIdx)) {
          clearedTiles.Add(localTileIdx);
          return true;
        } else { 
          return true; 
        }
      }

      return false;
    }

    /// <summary>
    /// Moves the train one step in snake fashion: the head takes the move cell and each piece takes
    /// its predecessor's old cell. Example: pieces at (3,3),(2,3),(1,3) with move (4,3) end at
    /// (4,3),(3,3),(2,3). Returns the tweens for the caller to run; the coordinates change
    /// immediately, before any tween plays.
    /// </summary>
    public List<Tweener> AnimateSingleTrainMove(Train train, int[] move, bool lastAnim, 
      float baseDelay = 0.1f, bool isSpawn = false) {
      float baseSpriteMovementDelay = baseDelay;
      List<Tweener> trainMoveTweens = new List<Tweener>();

      // Walk through train pieces and assign them to the one in front of them
      int[] follow = new int[] { move[0], move[1] };

      // OnTrainPreSlide runs on the blocks under the piece's old cell, before the piece's
      // coordinates are overwritten.
      for (int i = 0; i < train.trainPieces.Count; i++) {
        TrainPiece trainPiece = train.trainPieces[i];

        // Call OnTrainPreSlide so the tiles can perform arbitrary reconfiguration
        // to adapt to new position before train slides onto them.
        if (!trainPiece.ethereal) {
          foreach (BgBlock bgBlock in backgroundLayer.GetInteractiveBlocksAt(trainPiece.x, trainPiece.y)) {
            bgBlock.OnTrainPreSlide(trainPiece);
          }
        }

        // follow carries the old cell back to the next piece, which produces the snake shift.
        int prevX = trainPiece.x;
        int prevY = trainPiece.y;
        trainPiece.x = follow[0];
        trainPiece.y = follow[1];
        follow[0] = prevX;
        follow[1] = prevY;

        CharacterLogic.WalkDirection walkDirection =
          CharacterLogic.GetWalkDirection(prevX, prevY, trainPiece.x, trainPiece.y);

        Vector3 pieceLocalPosition = WorldPositionForTrainPiece(trainPiece);

        // An ethereal piece becomes solid only on LanePath or LaneStartPoint cells. It then snaps
        // into place and gets a scale tween from 0 to 1, and no touch or slide callbacks are
        // attached.
        if (trainPiece.ethereal) {
          BgBlock block = backgroundLayer.bgTiles.GetBlockAt(trainPiece.x, trainPiece.y);
          if (block.blockInfo.blockType == BgBlockType.LanePath
              || block.blockInfo.blockType == BgBlockType.LaneStartPoint) {
            // Piece becomes visible but doesn't touch any tiles below (yet)
            trainPiece.ethereal = false;
            // No clear matches occur since he didn't actually touch any tiles
            trainPiece.spriteObj.transform.position = pieceLocalPosition;
            // Play a fun animation too
            trainMoveTweens.Add(
              new FloatTweener(0f, 1f, GetTrainPieceScaleSetter(trainPiece)).SetDuration(baseSpriteMovementDelay));
          }
        } else {

          // Check and save whether a train piece has just left and covered an overlay tile
          TileGrid tilegrid = GetTileGridAt(trainPiece.x, trainPiece.y);
          // coveredTile records the tile value under the piece, or -1 when the piece is off the
          // grid.
          if (tilegrid != null) { trainPiece.coveredTile = tilegrid.GetTileAtLevelCoord(trainPiece.x, trainPiece.y); } 
          else { trainPiece.coveredTile = -1; }

          // The move is a linear slide lasting baseDelay seconds.
          var spriteMoveTween = new PositionTweener(trainPiece.spriteObj.transform, pieceLocalPosition)
            .SetEasingCurve(Tweener.EasingCurve.LINEAR).SetDuration(baseSpriteMovementDelay);

          var callbackTween = new WaitForFinishTweener();
          // Only the head fires OnTrainTouch, at its destination cell.
          if (i == 0) {
            spriteMoveTween.SetOnFinish(GetTrainTouchCallback(trainPiece, trainPiece.x, trainPiece.y));
          }
          Tweener.Callback postSlideCallback = GetTrainPostSlideCallback(trainPiece, trainPiece.x, trainPiece.y);
          // onFinish is chained with += so the order is touch, then post-slide, then idle on the
          // last move. Replacing the delegate instead would drop the earlier callbacks.
          if (spriteMoveTween.onFinish != null) {
            spriteMoveTween.onFinish += postSlideCallback;
          }
          else {
            spriteMoveTween.SetOnFinish(postSlideCallback);
          }
        
          // Idle is set only on the final move, so characters keep their walking state between
          // steps.
          if (lastAnim) {
            Tweener.Callback idleCallback = GetTrainPieceAnimationSetter(trainPiece, CharacterLogic.ActionType.Idle);
            if (spriteMoveTween.onFinish != null) {
              spriteMoveTween.onFinish += idleCallback;
            } else {
              spriteMoveTween.SetOnFinish(idleCallback);
            }
          }
          trainMoveTweens.Add(spriteMoveTween);
        }
      }

      return trainMoveTweens;
    }

    /// <summary>
    /// Captures x and y when the tween is built, so the callback uses that cell even if the piece
    /// has moved again before the tween ends.
    /// </summary>
    private Tweener.Callback GetTrainTouchCallback(TrainPiece firstPiece, int x, int y) {
      Tweener.Callback callback = delegate () {
        foreach (BgBlock bgBlock in backgroundLayer.GetInteractiveBlocksAt(x, y)) {
          bgBlock.OnTrainTouch(firstPiece);
        }
      };
      return callback;
    }

    /// <summary>
    /// Captures the destination in the same way as the touch callback. It runs for every
    /// non-ethereal piece, not only the head.
    /// </summary>
    private Tweener.Callback GetTrainPostSlideCallback(TrainPiece trainPiece, int x, int y) {
      Tweener.Callback callback = delegate () {
        foreach (BgBlock bgBlock in backgroundLayer.GetInteractiveBlocksAt(x, y)) {
          bgBlock.OnTrainPostSlide(trainPiece);
        }
      };
      return callback;
    }

    private Tweener.Callback GetTrainPieceAnimationSetter(TrainPiece trainPiece, CharacterLogic.ActionType actionType) {
      Tweener.Callback tweenerCB = () => {
        trainPiece.characterLogic.CurrentAction = actionType;
      };
      return tweenerCB;
    }

    /// <summary>
    /// Maps a 0–1 tween value onto TrainPiece.baseScale. For example, 0.5 gives half size.
    /// </summary>
    private FloatTweener.FloatSetterCallback GetTrainPieceScaleSetter(TrainPiece trainPiece) {
      FloatTweener.FloatSetterCallback floatSetterCallback = (float val) => {
        SetTrainPieceScale(trainPiece, val);
      };
      return floatSetterCallback;
    }

    private void SetTrainPieceScale(TrainPiece trainPiece, float val) {
      trainPiece.spriteObj.transform.SetUniformLocalScale(val * TrainPiece.baseScale);
    }

    /// <summary>
    /// Checks the full background bounds, not the tile grid, so a valid position may still have no
    /// tile grid under it.
    /// </summary>
    public bool IsValidBoardPosition(int i, int j) {
      return i >= 0 && i < backgroundLayer.width && j >= 0 && j < backgroundLayer.height;
    }

    /// <summary>
    /// Returns the first modifier block at the cell, or null when none is there.
    /// </summary>
    public BgBlock GetFirstModifierAt(int i, int j) {
      foreach (BgBlock modifierBlock in backgroundLayer.GetModifierBlocksAt(i, j)) {
        return modifierBlock;
      }
      return null;
    }

    /// <summary>
    /// Level index in row-major order. With width 10, (3,2) gives 23. This differs from tile-grid
    /// local indices, which use tg.width and subtract the grid offset.
    /// </summary>
    public int GetTileIndex(int i, int j) {
      return i + (j * backgroundLayer.width);
    }

    private int GetLevelTileIdx(TrainPiece trainPiece) {
      return trainPiece.x + (trainPiece.y * backgroundLayer.width);
    }

    /// <summary>
    /// The section has a single tile grid. It is returned only when (i,j) falls inside its rect.
    /// Example: offset (2,1) and size 5x4 covers x 2..6 and y 1..4.
    /// </summary>
    public TileGrid GetTileGridAt(int i, int j) {
      TileGrid tg = sectionTileGrid;
      TileRect rect = new TileRect(tg.offsetX, tg.offsetY, tg.width, tg.height);
      if (i >= rect.x && i < (rect.x + rect.w) && j >= rect.y && j < (rect.y + rect.h)) {
        return tg;
      }
      return null;
    }

    /// <summary>
    /// Splits a level index back into x and y using the background width. With width 10, 23 gives
    /// (3,2).
    /// </summary>
    public TileGrid GetTileGridAt(int idx) {
      int i = idx % backgroundLayer.width;
      int j = idx / backgroundLayer.width;
      return GetTileGridAt(i, j);
    }

    public TileGrid GetTileGrid() {
        return sectionTileGrid;
    }

    public bool IsTileGridSquare(int i, int j) {
      return IsBgTileOfType(i, j, BgBlockType.TileGridSquare);
    }

    public bool IsBgTileOfType(int i, int j, BgBlockType blockType) {
      BgBlock bgBlock = backgroundLayer.bgTiles.GetBlockAt(i, j);
      return bgBlock != null ? bgBlock.blockInfo.blockType == blockType : false;
    }

    public BgBlock GetBgBlockAt(int i, int j) {
      return backgroundLayer.bgTiles.GetBlockAt(i, j);
    }

    /// <summary>
    /// Yields the sprite of every overlay layer at the cell, in layer order, skipping layers that
    /// have no sprite there.
    /// </summary>
    public IEnumerable<PooledObject> GetOverlaySpritesAt(int i, int j) {
      int idx = i + (j * backgroundLayer.width);
      foreach (OverlayTileLayer overlay in backgroundLayer.overlays) {
        PooledObject spr = overlay.tiles[idx].spriteObj;
        if (spr != null) {
          yield return spr;
        }
      }
    }

    public IEnumerable<PooledObject> GetOverlaySpritesAt(int idx) {
      foreach (OverlayTileLayer overlay in backgroundLayer.overlays) {
        PooledObject spr = overlay.tiles[idx].spriteObj;
        if (spr != null) {
          yield return spr;
        }
      }
    }

    /// <summary>
    /// A cell counts as hidden only while it is in clearedTilesWithOverlays. That set is emptied at
    /// the end of each PostClearAnimation.
    /// </summary>
    public bool HasHiddenOverlayTileAt(int i, int j) {
      return HasHiddenOverlayTileAt(i + (j * backgroundLayer.width));
    }

    public bool HasHiddenOverlayTileAt(int idx) {
      return clearedTilesWithOverlays.Contains(idx);
    }

    public bool IsBgObstructed(int i, int j) {
      return backgroundLayer.IsObstructed(i, j);
    }

    /// <summary>
    /// Returns null for empty item squares, so callers can test for an item with a null check
    /// alone.
    /// </summary>
    public BgBlock GetBlockFromItemOverlay(int i, int j) {
      BgBlock itemBlock =
          backgroundLayer.overlays[backgroundLayer.GetOverlayIndexForLayerType(OverlayTileLayerType.Item)].
          tiles[i + (j * backgroundLayer.width)];
      return itemBlock != null && itemBlock.blockInfo.blockType != BgBlockType.EmptySquare ?
          itemBlock : null;
    }

    /// <summary>
    /// True when the cell is not an item-spawn blocker and its item square is empty. TrySpawnItemAt
    /// applies the same test, so a true result here means a spawn there succeeds.
    /// </summary>
    public bool CanSpawnItemAt(int i, int j) {
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      int tile = sectionTileGrid.GetTileAtLevelCoord(i, j);
      if (!backgroundLayer.IsItemSpawnBlocker(i, j)) {
        OverlayTileLayer itemLayer = backgroundLayer.overlays[backgroundLayer.GetOverlayIndexForLayerType(OverlayTileLayerType.Item)];
        if (itemLayer.GetBlockAt(i, j).blockInfo.blockType == BgBlockType.EmptySquare) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// On success the item block is created and given a sprite. On failure bgBlock stays null and
    /// nothing changes.
    /// </summary>
    public bool TrySpawnItemAt(int i, int j, BgBlockType blockType, out BgBlock bgBlock) {
      bgBlock = null;
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      int tile = sectionTileGrid.GetTileAtLevelCoord(i, j);
      if (!backgroundLayer.IsItemSpawnBlocker(i, j)) {
        OverlayTileLayer itemLayer = backgroundLayer.overlays[backgroundLayer.GetOverlayIndexForLayerType(OverlayTileLayerType.Item)];
        if (itemLayer.GetBlockAt(i, j).blockInfo.blockType == BgBlockType.EmptySquare) {
          bgBlock = itemLayer.SpawnItem(i, j, blockType);
          itemLayer.SpawnSpriteFor(i, j);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The weighted random type is drawn before the cell is tested, so a failed spawn discards that
    /// draw.
    /// </summary>
    public bool TrySpawnRandomItemAt(int i, int j, out BgBlock bgBlock) {
      BgBlockType itemType = TileGridResources.bgBlockWeightedList.GetRandomItem();
      return TrySpawnItemAt(i, j, itemType, out bgBlock);
    }

    /// <summary>
    /// Plays the end-of-turn item reward, stepped alongside the kill animation by AnimateLaneGame.
    /// When an item spawns, the glowing objects arc to it while the train shrinks. Otherwise the
    /// train and glowing objects shrink and fade, and powerUpTrain is cleaned up and emptied. Each
    /// tween is pumped by hand: yield first, then Update.
    /// </summary>
    private IEnumerator AnimateItemSpawning(Train train, bool wholeTrainMatched) {
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      // The spawn decision depends on whether the whole train matched.
      bool shouldSpawnItem = sectionController.matchLogic.ShouldSpawnItem(wholeTrainMatched);

      Tweener spawnAnimation = null;
      if (shouldSpawnItem) {
        switch (gamePrefs.itemSpawningMode) {
          case GamePrefs.ItemSpawningMode.AtMatchSite:
            BgBlock generatedBlock;
            if (TrySpawnItemUnderTrain(train, out generatedBlock)) {
              spawnAnimation = GetFallingStarAnimation(generatedBlock.spriteObj, generatedBlock.spriteObj.transform.localPosition);
            } else {
              Debug.Log("Couldn't spawn random item under train.");
            }
            break;
          // Tries under the leader first and falls back to a random cell in the configured area
          // around the train.
          case GamePrefs.ItemSpawningMode.AtMatchLeaderPos:
            if (TrySpawnItemUnderTrain(train, out generatedBlock, true)) {
              spawnAnimation = GetFallingStarAnimation(generatedBlock.spriteObj, generatedBlock.spriteObj.transform.localPosition);
            } else if (TrySpawnItemNearTrain(train, out generatedBlock, gamePrefs.randomDropAreaSize, gamePrefs.randomDropInCircle)) {
              spawnAnimation = GetFallingStarAnimation(generatedBlock.spriteObj, generatedBlock.spriteObj.transform.localPosition);
            } else {
              Debug.Log("Couldn't spawn random item under train's leader.");
            }
            break;
          // RandomDrops uses the default area of -1, which means anywhere on the tile grid.
          case GamePrefs.ItemSpawningMode.RandomDrops:
            if (TrySpawnItemNearTrain(train, out generatedBlock)) {
              spawnAnimation = GetFallingStarAnimation(generatedBlock.spriteObj, generatedBlock.spriteObj.transform.localPosition);
            } else {
              Debug.Log("Couldn't spawn random item near train.");
            }
            break;
          case GamePrefs.ItemSpawningMode.RandomDropsAroundLeaderArea:
            if (TrySpawnItemNearTrain(train, out generatedBlock, gamePrefs.randomDropAreaSize, gamePrefs.randomDropInCircle)) {
              spawnAnimation = GetFallingStarAnimation(generatedBlock.spriteObj, generatedBlock.spriteObj.transform.localPosition);
            } else {
              Debug.Log("Couldn't spawn random item near train.");
            }
            break;
        }

        // We should have an animation
        if (spawnAnimation != null) {
          // Shrinks every train piece and moves it toward the first glowing object while the
          // falling-star animation plays.
          Tweener trainAlphaTweener = new FloatTweener(1, 0, (val) => {
            foreach (TrainPiece trainpiece in train.trainPieces) {
              SetTrainPieceScale(trainpiece, val);

              trainpiece.spriteObj.transform.position =
              Vector3.Lerp(trainpiece.spriteObj.transform.position, powerUpTrain[0].transform.position, val);
            }
          }
            ).SetDuration(0.2f);

          // Both tweens run together, and the loop ends when both are done.
          Tweener allAnimations = new MultiTweener(trainAlphaTweener, spawnAnimation);

          if (allAnimations != null) {
            while (!allAnimations.IsDone) {
              yield return null;
              allAnimations.Update();
            }
          }
        }
      }

      // Also runs when a spawn was attempted but failed, so the glowing objects are cleaned up on
      // that path as well. On the success path, the falling-star callback empties powerUpTrain
      // instead.
      if (!shouldSpawnItem || spawnAnimation == null) {
        Tweener trainAlphaTweener =
          new FloatTweener(1, 0, (val) => {
            foreach (TrainPiece trainpiece in train.trainPieces) {
              SetTrainPieceScale(trainpiece, val);
            }

            foreach (GameObject gameObject in powerUpTrain) {
              gameObject.GetComponent<SpriteRenderer>().SetAlpha(val);
            }
          }
          ).SetDuration(0.2f);

        // Only once the fade ends are the move controllers' leftovers removed and the list
        // emptied, followed by stopping the glowing-tiles sound.
        trainAlphaTweener.SetOnFinish(delegate {
          foreach (GameObject gameObject in powerUpTrain) {
            if (gameObject.GetComponent<MergeMoveController>()) {
              gameObject.GetComponent<MergeMoveController>().CleanLeftovers();
            }
            if (gameObject.GetComponent<ArcMoveController>()) {
              gameObject.GetComponent<ArcMoveController>().CleanLeftovers();
            }
          }
          powerUpTrain.Clear();

          StaticGameData.FMODManager.RemoveStaticEvent("event:/In_Game_FX/Glowing_Tiles", 3);
        });

        if (trainAlphaTweener != null) {
          while (!trainAlphaTweener.IsDone) {
            yield return null;
            trainAlphaTweener.Update();
          }
        }
      }
    }

    /// <summary>
    /// Picks pieces at random without replacement and tries each cell until one spawn succeeds.
    /// With the leader flag, only the first piece is a candidate. Shape-based mode needs at least
    /// two pieces. If the type mode is neither of the two handled values, nothing spawns and the
    /// loop ends when the candidates run out.
    /// </summary>
    private bool TrySpawnItemUnderTrain(Train train, out BgBlock bgBlock, bool spawnUnderTrainLeader = false) {
      bgBlock = null;
      bool isSpawned = false;
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      GamePrefs.ItemTypeSpawningMode itemTypeSpawningMode = gamePrefs.itemTypeSpawningMode;
      if (itemTypeSpawningMode == GamePrefs.ItemTypeSpawningMode.TrainMatchShapeBased && train.trainPieces.Count <= 1) {
        return false;
      }
      if (train.trainPieces.Count > 0) {
        List<TrainPiece> piecesForSpawn = new List<TrainPiece>();
        foreach (TrainPiece piece in train.trainPieces) {
            piecesForSpawn.Add(piece);
            if (spawnUnderTrainLeader) {
                break;
            }
        }
        // Example: three candidates where the first pick fails. Two remain and another is drawn,
        // and the loop stops at the first success or when the list is empty.
        do {
          int index = UnityEngine.Random.Range(0, piecesForSpawn.Count);
          TrainPiece trainPieceForSpawn = piecesForSpawn[index];
          piecesForSpawn.RemoveAt(index);
          if (itemTypeSpawningMode == GamePrefs.ItemTypeSpawningMode.RandomItemTypes) {
            isSpawned = TrySpawnRandomItemAt(trainPieceForSpawn.x, trainPieceForSpawn.y, out bgBlock);
          } else if (itemTypeSpawningMode == GamePrefs.ItemTypeSpawningMode.TrainMatchShapeBased) {
            isSpawned = TrySpawnItemAt(trainPieceForSpawn.x, trainPieceForSpawn.y, GetItemTypeForTrainShape(train), out bgBlock);
          }
        } while (!isSpawned && piecesForSpawn.Count > 0);
      }
      return isSpawned;
    }

    /// <summary>
    /// Makes up to 100 random attempts around a train piece, accepting only TileGridSquare cells.
    /// The attempts run only when a piece's grid differs from the last one used; with the single
    /// section grid, only the first piece on the grid serves as the centre.
    /// </summary>
    private bool TrySpawnItemNearTrain(Train train, out BgBlock bgBlock, int areaSize = -1, bool spawnInCircle = false) {
      bgBlock = null;
      bool isSpawned = false;
      TileGrid tileGrid = null;
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      GamePrefs.ItemTypeSpawningMode itemTypeSpawningMode = gamePrefs.itemTypeSpawningMode;
      if (itemTypeSpawningMode == GamePrefs.ItemTypeSpawningMode.TrainMatchShapeBased && train.trainPieces.Count <= 1) {
        return false;
      }
      foreach (TrainPiece piece in train.trainPieces) {
        TileGrid tmpTileGrid = GetTileGridAt(piece.x, piece.y);
        if (tmpTileGrid != null && tmpTileGrid != tileGrid) {
          tileGrid = tmpTileGrid;
          int numTries = 0;
          int maxTries = 100;
          do {
            int x = 0;
            int y = 0;
            // An area size of zero or less means anywhere inside the tile grid.
            if (areaSize <= -1 || areaSize == 0) {
              x = tileGrid.offsetX + UnityEngine.Random.Range(0, tileGrid.width);
              y = tileGrid.offsetY + UnityEngine.Random.Range(0, tileGrid.height);
            } else if (!spawnInCircle) {
              // A square of side areaSize centred on the piece. Integer halving gives 5 → offsets
              // -2..2, and 4 → -2..2 as well.
              int halfAreaSize = areaSize / 2;
              x = piece.x + UnityEngine.Random.Range(-halfAreaSize, halfAreaSize + 1);
              y = piece.y + UnityEngine.Random.Range(-halfAreaSize, halfAreaSize + 1);
            } else {
              // A point on a circle of radius areaSize/2 pulled 0.4 tiles inward, then rounded.
              // Example: areaSize 4 gives radius 2 and then 1.6, so the cell lands one or two
              // tiles from the piece.
              var halfAreaSize = areaSize / 2f;
              var originRadius = new Vector3(0, 1, 0);
              var vecRadius = (Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f),new Vector3(0, 0, 1)) * originRadius) * halfAreaSize;
              vecRadius -= vecRadius.normalized * 0.4f;
              x = piece.x + Mathf.RoundToInt(vecRadius.x);
              y = piece.y + Mathf.RoundToInt(vecRadius.y);
            }
            if (IsTileGridSquare(x, y)) {
              if (itemTypeSpawningMode == GamePrefs.ItemTypeSpawningMode.RandomItemTypes) {
                isSpawned = TrySpawnRandomItemAt(x, y, out bgBlock);
              } else if (itemTypeSpawningMode == GamePrefs.ItemTypeSpawningMode.TrainMatchShapeBased) {
                isSpawned = TrySpawnItemAt(x, y, GetItemTypeForTrainShape(train), out bgBlock);
              }
            }
            ++numTries;
          } while (numTries < maxTries && !isSpawned);
        }
      }
      return isSpawned;
    }

    /// <summary>
    /// All pieces on one row gives ItemHBomb, all on one column gives ItemVBomb, anything else
    /// gives ItemBomb. A single piece satisfies both tests and gets ItemHBomb. Example:
    /// (1,2),(2,2),(3,2) gives ItemHBomb.
    /// </summary>
    private BgBlockType GetItemTypeForTrainShape(Train train) {
      bool horizontalShape = true;
      bool verticalShape = true;
      TrainPiece prevPiece = null;
      foreach (TrainPiece piece in train.trainPieces) {
        if (prevPiece != null) {
          if (piece.y != prevPiece.y) {
            horizontalShape = false;
          }
          if (piece.x != prevPiece.x) {
            verticalShape = false;
          }
        }
        prevPiece = piece;
      }

      // The horizontal test wins over the vertical one.
      if (horizontalShape) {
        return BgBlockType.ItemHBomb;
      } else if (verticalShape) {
        return BgBlockType.ItemVBomb;
      } else {
        return BgBlockType.ItemBomb;
      }
    }

    /// <summary>
    /// Flies a glowing object along an arc to the item, then reveals the item. The source is
    /// powerUpTrain[0] when it comes from the train, otherwise a freshly spawned glow at the item.
    /// The returned sequence waits for the arc's finish callback, plays the appear sound, empties
    /// powerUpTrain if that was the source, and after 0.25 s scales the item from 0 to 1 over 0.1
    /// s.
    /// </summary>
    private Tweener GetFallingStarAnimation(PooledObject itemSprite, Vector3 gridLocalPosition, bool sourceIsPowerupTrain = true)
    {
        GameObject glowinGuy;
        float xMobility;
        Vector3 frontOfTrainFromBomb;
        if (sourceIsPowerupTrain) {
            glowinGuy = powerUpTrain[0];
            // The arc control point sits halfway across in x and 20 units above the item. Example:
            // item x = 10 and glow x = 4 give a control x of 7.
            xMobility = (gridLocalPosition.x - glowinGuy.transform.localPosition.x) / 2;
            frontOfTrainFromBomb = new Vector3(glowinGuy.transform.localPosition.x + xMobility, gridLocalPosition.y + 20, gridLocalPosition.z);
        } else {
            glowinGuy = FXManager.Get().SpawnGlowingGuy(null, 0, 0);
            glowinGuy.transform.position = itemSprite.transform.position;
            frontOfTrainFromBomb = new Vector3(glowinGuy.transform.localPosition.x, glowinGuy.transform.localPosition.y + 10, gridLocalPosition.z);
        }
        glowinGuy.GetComponent<ArcMoveController>().Trigger(gridLocalPosition, frontOfTrainFromBomb);
        // The item stays hidden until the scale-in step. If the arc never reports finishing, the
        // sequence never completes.
        itemSprite.gameObject.SetActive(false);

        WaitForFinishTweener waitForAnimationEnd = new WaitForFinishTweener();
        glowinGuy.GetComponent<ArcMoveController>().SetOnFinish(new SpawnableFX.Callback(delegate {
            waitForAnimationEnd.Finish();
        }));

        return new SequenceTweener(
        new MultiTweener(new FMODTweener("event:/In_Game_FX/Item_Spawn"), waitForAnimationEnd),
        new MultiTweener(
         new FMODTweener("event:/In_Game_FX/Item_Appear"),
         new WaitTweener(0).SetOnFinish(new Tweener.Callback(delegate {
           if (sourceIsPowerupTrain) {
            powerUpTrain.Clear();
            StaticGameData.FMODManager.RemoveStaticEvent("event:/In_Game_FX/Glowing_Tiles", 3);
           }
         })),
         new SequenceTweener(new WaitTweener(0.25f),
         new FloatTweener(0, 1, delegate (float val) {
          itemSprite.gameObject.SetActive(true);
          itemSprite.gameObject.transform.localScale = new Vector3(val, val, val);
        })
      .SetDuration(0.1f))));
    }

    /// <summary>
    /// Adapts a float tween to a sprite's alpha.
    /// </summary>
    private FloatTweener.FloatSetterCallback SpriteOpacitySetter(SpriteRenderer spr) {
      FloatTweener.FloatSetterCallback floatCb = (bleh) => {
        spr.SetAlpha(bleh);
      };
      return floatCb;
    }

    /// <summary>
    /// Appends, without clearing, every solid piece that has no special properties.
    /// </summary>
    private void FindTrainPiecesWithNoPowerups(Train train, List<TrainPiece> eligibleTrainPieces) {
      foreach (TrainPiece piece in train.trainPieces) {
        if (!piece.ethereal
            && piece.specialProperties == TrainPiece.SpecialProperties.None) {
          eligibleTrainPieces.Add(piece);
        }
      }
    }

    /// <summary>
    /// Swaps the item blocks at the two level indices, including their x and y, and moves any
    /// activation marks with them. Example: an activated item at 12 moved to 15 ends with the mark
    /// at 15, and a mark that was at 15 moves to 12. Only the moved block's sprite is repositioned,
    /// and only when asked.
    /// </summary>
    public void ChangeItemLocation(BgBlock block, int new_i, int new_j, bool updatePosition = false) {
      OverlayTileLayer itemLayer = backgroundLayer.overlays[backgroundLayer.GetOverlayIndexForLayerType(OverlayTileLayerType.Item)];
      var old_idx = block.x + (block.y * backgroundLayer.width);
      var new_idx = new_i + (new_j * backgroundLayer.width);
      BgBlock tmp_block = itemLayer.tiles[new_idx];
      itemLayer.tiles[new_idx] = block;
      itemLayer.tiles[old_idx] = tmp_block;
      tmp_block.x = block.x;
      tmp_block.y = block.y;
      block.x = new_i;
      block.y = new_j;

      // Both marks are removed before either is re-added. Otherwise AddActivatedItem would log its
      // duplicate error when both cells were marked.
      bool oldIdxHasActivatedItem = false;
      bool newIdxHasActivatedItem = false;
      if (activatedItems.ContainsKey(old_idx)) {
        activatedItems.Remove(old_idx);
        oldIdxHasActivatedItem = true;
      }
      if (activatedItems.ContainsKey(new_idx)) {
        activatedItems.Remove(new_idx);
        newIdxHasActivatedItem = true;
      }
      if (oldIdxHasActivatedItem) {
        AddActivatedItem(block.x, block.y, itemLayer);
      }
      if (newIdxHasActivatedItem) {
        AddActivatedItem(tmp_block.x, tmp_block.y, itemLayer);
      }

      if (updatePosition && block.spriteObj != null) {
        block.spriteObj.transform.localPosition = TileGridResources.LocalPositionForTile(new_i, new_j);
      }
    }

    /// <summary>
    /// A second activation at the same index is rejected with an error, and the first one stays.
    /// </summary>
    public void AddActivatedItem(int i, int j, OverlayTileLayer overlayLayer) {
      var idx = i + (j * backgroundLayer.width);
      if (!activatedItems.ContainsKey(idx)) {
        activatedItems.Add(idx, new ActivatedItemInfo(i, j, overlayLayer));
      } else {
        Debug.LogError("Tried to activate two items in the same area -- this should be impossible.");
      }
    }

    /// <summary>
    /// Copies and empties the dictionary before triggering, so OnTrigger can mark new items for the
    /// next round without changing the collection being iterated. Returns true when at least one
    /// stored position still holds an item; callers repeat until it returns false.
    /// </summary>
    public bool TriggerActivatedItems() {
      bool activatedItemsFound = false;
      if (activatedItems.Count > 0) {
        List<ActivatedItemInfo> activatedItemInfos = activatedItems.Values.ToList();
        activatedItems.Clear();
        foreach (ActivatedItemInfo itemInfo in activatedItemInfos) {
          BgBlock item = itemInfo.overlayLayer.GetBlockAt(itemInfo.x, itemInfo.y);
          if (item != null) {
            activatedItemsFound = true;
            item.OnTrigger();
          }
        }
      }
      return activatedItemsFound;
    }

    public void OnSpawnTrainPiece(TrainPiece trainPiece) {
    }

    /// <summary>
    /// Tells every block under each solid piece that the train is starting to move.
    /// </summary>
    void PerformTrainStartMoveOperations(Train train) {
      foreach (TrainPiece piece in train.trainPieces) {
        if (!piece.ethereal) {
          foreach (BgBlock bgBlock in backgroundLayer.GetInteractiveBlocksAt(piece.x, piece.y)) {
            bgBlock.OnTrainStartMove(piece);
          }
        }
      }
    }

    /// <summary>
    /// Run once the whole path animation has finished, at the end of AnimateTrainMovement.
    /// </summary>
    void PerformTrainEndMoveOperations(Train train) {
      foreach (TrainPiece piece in train.trainPieces) {
        if (!piece.ethereal) {
          foreach (BgBlock bgBlock in backgroundLayer.GetInteractiveBlocksAt(piece.x, piece.y)) {
            bgBlock.OnTrainEndMove(piece);
          }
        }
      }
    }

    void PerformTrainPostSlideOperations(Train train) {
    }
    

    /// <summary>
    /// Runs at the start of every lane-game iteration, before any match check.
    /// </summary>
    void OnPreTurn() {
      moldTileController.OnPreTurn();
    }

    /// <summary>
    /// Grid space to world space: rotated by the grid rotation and offset by its position. The grid
    /// scale is not applied.
    /// </summary>
    public Vector3 WorldPositionForTile(int i, int j, bool centered = false) {
      Vector3 result = TileGridResources.LocalPositionForTile(i, j, centered);
      return gridTransform.position + (gridTransform.rotation * result);
    }

    public Vector3 WorldPositionForGridPoint(Vector3 gridPosition) {
      return gridTransform.position + (gridTransform.rotation * gridPosition);
    }

    public Vector3 LocalPositionForTrainPiece(TrainPiece trainPiece) {
      return TileGridResources.LocalPositionForTile(
          trainPiece.x, trainPiece.y) + trainPiece.centerOffset;
    }

    public Vector3 GetWorldPositionOnGrid(Vector2 screenPosition) {
      return gridTransform.position + (gridTransform.rotation * GetLocalPositionOnGrid(screenPosition));
    }

    /// <summary>
    /// Converts the screen point into the grid's normalized area and scales it to world units:
    /// width × tileSize by height × tileSize. y stays negative going down because the pivot is at
    /// the top left.
    /// </summary>
    public Vector3 GetLocalPositionOnGrid(Vector2 screenPosition) {
      Vector2 positionInClickableArea = GetPositionInClickableArea(screenPosition, false);
      positionInClickableArea.x *= backgroundLayer.width * TileGridResources.tileSize;
      positionInClickableArea.y *= backgroundLayer.height * TileGridResources.tileSize;
      return (Vector3)positionInClickableArea;
    }

    /// <summary>
    /// Clamps the touch point into tile (i,j) using the current camera transform.
    /// </summary>
    public Vector3 GetClosestPointWithinTileAtScreenPosition(int i, int j, Vector3 screenPosition) {
      Vector3 localPositionOnGrid = GetLocalPositionOnGrid(screenPosition);
      return GetClosestPointWithinTile(i, j, localPositionOnGrid);
    }

    /// <summary>
    /// Returns the point unchanged when it is inside the tile. Otherwise it scales the offset from
    /// the tile centre until its dominant axis reaches the tile edge. The dominant axis is x when
    /// the angle to the x-axis is under 45°. Example: half = 0.5 and offset (2,1) give (0.5, 0.25);
    /// offset (1,-2) gives (0.25, -0.5); offset (-2,1) gives (-0.5, 0.25).
    /// </summary>
    public Vector3 GetClosestPointWithinTile(int i, int j, Vector3 localPosition) {
      Vector3 tileLocalPosition = TileGridResources.LocalPositionForTile(i, j, true);
      Vector3 dirVec = localPosition - tileLocalPosition;
      var halfTileSize = TileGridResources.tileSize / 2;
      if (Mathf.Abs(dirVec.x) > halfTileSize || Mathf.Abs(dirVec.y) > halfTileSize) {
        Vector3 unitDirVec = dirVec.normalized;
        float comp = Vector2.Dot(new Vector2(1, 0), unitDirVec);
        float superComp = Mathf.Cos(Mathf.PI * 0.25f);
        // The sign factor makes the scale positive, so the result stays on the same side of the
        // centre as the input.
        if (Mathf.Abs(comp) > superComp) {
          return tileLocalPosition + dirVec * (halfTileSize / dirVec.x) * Mathf.Sign(comp); 
        } else {
          return tileLocalPosition + dirVec * (halfTileSize / dirVec.y) * Mathf.Sign(dirVec.y); 
        }
      } else {
        return localPosition;
      }
    }

    /// <summary>
    /// Projects a screen point onto the grid RectTransform and divides by sizeDelta. With the flag
    /// set, the camera is swapped to its base transform for the conversion and restored afterwards,
    /// so camera animation does not shift the result.
    /// </summary>
    private Vector2 GetPositionInClickableArea(Vector2 screenPosition, bool useBaseCameraTransform = true) {
      CameraController cameraController = sectionController.matchLogic.cameraController;
      if (useBaseCameraTransform) {
        cameraController.PushCameraTransform();
        cameraController.SetBaseTransform();
      }
      Vector2 localPosition;
      RectTransformUtility.ScreenPointToLocalPointInRectangle(gridTransform, screenPosition, cameraController.camera, out localPosition);
      if (useBaseCameraTransform) {
        cameraController.PopCameraTransform();
      }
      Vector2 rectSize = gridTransform.sizeDelta;
      localPosition.x /= rectSize.x;
      localPosition.y /= rectSize.y;
      return localPosition;
    }

    /// <summary>
    /// Relative y is negated because the grid hangs downward from its top-left pivot. Example:
    /// relative (0.25, -0.5) on an 8x6 board gives tile (2,3).
    /// </summary>
    void GetTilePositionAtCursor(Vector2 relativePosition, out int i, out int j) {
      i = Mathf.FloorToInt(relativePosition.x * backgroundLayer.width);
      j = Mathf.FloorToInt((-relativePosition.y) * backgroundLayer.height);
    }

    int[] GetTilePositionAtRelativePos(Vector2 relativePosition) {
      int i, j;
      GetTilePositionAtCursor(relativePosition, out i, out j);
      return new int[2] { i, j };
    }

    /// <summary>
    /// Can return coordinates outside the board. GetClampedTilePosition pulls them back into range.
    /// </summary>
    public int[] GetTilePositionAtScreenPos(Vector2 screenPosition) {
      return GetTilePositionAtRelativePos(GetPositionInClickableArea(screenPosition, false));
    }

    int[] GetClampedTilePosition(int[] tilePosition) {
      return new int[] {
        Mathf.Clamp(tilePosition[0], 0, backgroundLayer.width - 1),
        Mathf.Clamp(tilePosition[1], 0, backgroundLayer.height - 1)
      };
    }

    /// <summary>
    /// Rotates the view point about the screen centre by the camera's orientation rotation, then
    /// projects it onto the grid plane in world space. The optional camera push and pop work as in
    /// GetPositionInClickableArea.
    /// </summary>
    public Vector3 GetViewPointInClickArea( Vector3 viewPoint, bool useBaseCameraTransform = true) {
      CameraController cameraController = sectionController.matchLogic.cameraController;
      if (useBaseCameraTransform) {
        cameraController.PushCameraTransform();
        cameraController.SetBaseTransform();
      }
      Camera camera = cameraController.camera;

      // Shifting to the screen centre before rotating and back afterwards makes the rotation pivot
      // on the centre rather than on the bottom-left corner.
      Vector2 screenTransformOffset = new Vector2(-Screen.width * 0.5f, -Screen.height * 0.5f);
      viewPoint.x += screenTransformOffset.x;
      viewPoint.y += screenTransformOffset.y;
      viewPoint = cameraController.screenOrientationRotation * viewPoint;
      viewPoint.x -= screenTransformOffset.x;
      viewPoint.y -= screenTransformOffset.y;

      Vector3 worldSpacePosition;
      RectTransformUtility.ScreenPointToWorldPointInRectangle(
          gridTransform, viewPoint, cameraController.camera, out worldSpacePosition);
      if (useBaseCameraTransform) {
        cameraController.PopCameraTransform();
      }
      return worldSpacePosition;    
    }

    public Vector3 WorldPositionForTileCenter(int i, int j) { 
      var result = TileGridResources.LocalPositionForTile(i, j, true);
      return gridTransform.position + (gridTransform.rotation * result);
    }

    /// <summary>
    /// The same as the local version, then mapped through the grid rotation and position.
    /// </summary>
    public Vector3 WorldPositionForTrainPiece(TrainPiece trainPiece) {
      Vector3 result = TileGridResources.LocalPositionForTile(
          trainPiece.x, trainPiece.y) + trainPiece.centerOffset;
      return gridTransform.position + (gridTransform.rotation * result);
    }

    public Vector3 WorldPositionForTrainPiece(int x, int y, Vector3 offset) {
      Vector3 result = TileGridResources.LocalPositionForTile(x, y) + offset;
      return gridTransform.position + (gridTransform.rotation * result);
    }

    /// <summary>
    /// The per-frame driver. It steps the lane-game coroutine, then the particle juggler, the
    /// preview, the lanes, the keyboard shortcuts and finally OnUpdate listeners.
    /// </summary>
    public void Update() {
      if (mainAnimationTrack != null) {
        mainAnimationTrack.MoveNext();
      }
      particleJuggler.Update();
      
      if (matchPreview != null){
        matchPreview.OnUpdate();
      }

      laneController.Update();

      // DEBUG CHEATS
      // W = force win
      if (Input.GetKeyUp(KeyCode.W)) {
        // W forces a win, L signals a loss, O sets moves to zero, and each of the last two
        // installs AnimateEndgame in place of the running track. M toggles time scale between 1
        // and 0.33.
        DEBUGFakeWin();
      }

      // L = force loss
      if (Input.GetKeyUp(KeyCode.L)) {
        sectionController.matchLogic.scoreController.SignalEndgame(false, "Looser!");
        mainAnimationTrack = AnimateEndgame();
      }

      // O = end round (like #moves = 0)
      if (Input.GetKeyUp(KeyCode.O)) {
        sectionController.matchLogic.trainMovesLeft = 0;
        mainAnimationTrack = AnimateEndgame();
      }

      // M = game speed toggle
      if (Input.GetKeyDown(KeyCode.M)) {
        if (Time.timeScale == 1) {
          Time.timeScale = 0.33f;
        } else {
          Time.timeScale = 1f;
        }
      }

      if (OnUpdate != null) {
        OnUpdate();
      }
    }

    /// <summary>
    /// Pairs each matched train piece with its match. Each one is marked cleared, counted in its
    /// MatchInfo's numTrainMatches, and added to the level-index map. Piece centres are summed for
    /// averaging. Returns true when every piece in the train was matched; a null train gives empty
    /// outputs and false.
    /// </summary>
    private bool ProcessClearedTrainMatchInfo(Train train, out float[] trainCenter, 
      out int numTrainCenterCoords, out Dictionary<int, TrainPiece> clearedTrainPiecesByIndex) {
      trainCenter = new float[2];
      numTrainCenterCoords = 0;
      clearedTrainPiecesByIndex = new Dictionary<int, TrainPiece>();
      Dictionary<TrainPiece, MatchInfo> trainPieceToMatchInfo = null;

      HashSet<TrainPiece> clearedTrainPieces = new HashSet<TrainPiece>();

      bool wholeTrainMatched = false;
      if (train != null) {
        trainPieceToMatchInfo = GetClearedTrainMatchInfo(train);
        // Reconcile matches found by TileMatcher to free-standing train tiles
        foreach (KeyValuePair<TrainPiece, MatchInfo> matching in trainPieceToMatchInfo) {
          // Centres use +0.5 so the sum averages to the middle of the tiles.
          TrainPiece trainPiece = matching.Key;
          trainCenter[0] += trainPiece.x + 0.5f;
          trainCenter[1] += trainPiece.y + 0.5f;
          ++numTrainCenterCoords;

          clearedTrainPieces.Add(trainPiece);
          trainPiece.cleared = true;

          // numTrainMatches on the MatchInfo is what sends its clear count to direct rather than
          // indirect matches later.
          ++matching.Value.numTrainMatches;
          // !!! this requires immediate GetLevelTileIdx() 
          // otherwise it will use the wrong trainPiece.x and trainPiece.y 
          clearedTrainPiecesByIndex.Add(GetTileIndex(trainPiece.x, trainPiece.y), trainPiece);
        }
        // Uses the count of matched pieces, so a whole train means every piece found a match in
        // this pass.
        if (clearedTrainPieces.Count == train.trainPieces.Count) {
          wholeTrainMatched = true;
        }
      }
      return wholeTrainMatched;
    }

    /// <summary>
    /// idx is a tile-grid local index, compared against the grid's current matchInfoList.
    /// </summary>
    public bool CheckIndexInTheMatchOfType(int idx, MatchInfo.MatchType type) {
      foreach (MatchInfo matchInfo in sectionTileGrid.matchInfoList) {
        if (matchInfo.matchIndices.Contains(idx) &&  matchInfo.type == type) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// x and y are grid-local root coordinates, as stored by ExplodeBomb and ExplodeLine.
    /// </summary>
    public bool CheckMatchWithRootOfType(int x, int y, MatchInfo.MatchType type) {
      foreach (MatchInfo matchInfo in sectionTileGrid.matchInfoList) {
        if (matchInfo.matchRoot.x == x && matchInfo.matchRoot.y == y &&  matchInfo.type == type) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Plays one clear pass over sectionTileGrid.matchInfoList. It triggers items on cleared cells,
    /// then builds a WaitTweener with a callback for every effect, grouped by chain depth. Each
    /// depth group plays together, groups play one after another with a gap, and then the board
    /// regenerates. Train may be null for passes caused only by items.
    /// </summary>
    public IEnumerator PostClearAnimation(Train train) {
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      ScoringPrefs scoringPrefs = sectionController.matchLogic.scoringPrefs;
      Sprite splotchSprite = sectionController.matchLogic.splotchSprite;
      Sprite bubbleSprite = sectionController.matchLogic.bubbleSprite;
      Sprite tileDebrisSprite = sectionController.matchLogic.tileDebrisSprite;
      float propagationDelay = sectionController.matchLogic.propagationDelay;
      float propagationBombDelay = sectionController.matchLogic.propagationBombDelay;
      float propagationGapDelay = sectionController.matchLogic.propagationGapDelay;

      float[] trainCenter = new float[2];
      int numTrainCenterCoords = 0;
      bool wholeTrainMatched = false;
      Dictionary<int, TrainPiece> clearedTrainPiecesByIndex = new Dictionary<int, TrainPiece>();
      // A fresh ClearResult for this pass, read through the public clearResults field.
      clearResults = new ClearResult();
      wholeTrainMatched = ProcessClearedTrainMatchInfo(train, out trainCenter, out numTrainCenterCoords,
        out clearedTrainPiecesByIndex);

      // Create match effects for bg items
      TileGrid tg = sectionTileGrid;
      {
        // Cleared cells are gathered first in level coordinates, so the item callbacks below
        // cannot affect which cells are visited.
        List<Vector2> bgTilesToClear = new List<Vector2>();

        // gather all the BG items that we want to clear
        for (int j = 0; j < tg.height; j++) {
          for (int i = 0; i < tg.width; i++) {
            if (tg.IsTileClearedLocal(i, j)) {
              int k = tg.offsetX + i;
              int l = tg.offsetY + j;

              bgTilesToClear.Add(new Vector2(k, l));
            }
          }
        }

        // go through the BG items and process them
        foreach (Vector2 bgTile in bgTilesToClear) {

          int k = (int)bgTile.x;
          int l = (int)bgTile.y;

          BgBlock item = backgroundLayer.GetClearableItemBlockAt(k, l);

          // itemsClearedThisWave.Add returning false skips items already triggered. With chain
          // reactions disabled, no item on a cleared cell is triggered at all.
          if (item != null && !itemChainReactionsDisabled &&
              itemsClearedThisWave.Add((k + (l * backgroundLayer.width)))) {
            TrainPiece trainPiece;
            // An item under a cleared train piece gets OnTrainClear. Otherwise OnClear runs unless
            // the cell lies inside a SuperCleaner match, whose own effects handle it.
            if (clearedTrainPiecesByIndex.TryGetValue(k + (l * backgroundLayer.width),
              out trainPiece)) {
              item.OnTrainClear(trainPiece);
            } else if (!CheckIndexInTheMatchOfType(k - tg.offsetX + (l - tg.offsetY)*tg.width, MatchInfo.MatchType.SuperCleaner)) {
              item.OnClear();
            }

            // sprinkle some element pickup around
            trainCenter[0] += k + 0.5f;
            trainCenter[1] += l + 0.5f;
            ++numTrainCenterCoords;
          }
        }
      }


      // The match wave is closed and reset before timing starts, so the counts from this pass do
      // not carry into the next one.
      matchWaveController.EndMatchWave();
      matchWaveController.Reset();

      if (gamePrefs.debugMatchInfos) {
        DebugDumpMatchInfos();
      }

      // Example: sums (9, 5) over 2 coordinates give a centre of (4.5, 2.5). With no coordinates,
      // the centre falls back to the first piece of the train.
      if (numTrainCenterCoords > 0) {
        trainCenter[0] = trainCenter[0] / numTrainCenterCoords;
        trainCenter[1] = trainCenter[1] / numTrainCenterCoords;
      } else if (train != null && train.trainPieces.Count > 0){
        trainCenter[0] = train.trainPieces[0].x + 0.5f;
        trainCenter[1] = train.trainPieces[0].y + 0.5f;
      }

      List<Tweener> debrisTweens = new List<Tweener>(1024);
      int numTileClears = 0;

      // save operations on this list in order to sequence different bg clear effects. 

      // top key is the clearIndex forming a depth "wave". Children are the tile action tweens to be sequenced
      var tilesClearSteps = new Dictionary<int, List<Tweener>>();
      // Built from tilesClearSteps in the order the dictionary enumerates its depth keys.
      var listSequencedTilesClear = new List<Tweener>();
      tg = sectionTileGrid;

      // Score popups from a previous pass are discarded before this pass adds new ones.
      accumulatedScores.Clear();

      // Each match contributes tweens to its depth bucket. Blob matches also fill three local
      // lists that are chained into one sequence at the end of the match.
      foreach (MatchInfo matchInfo in tg.matchInfoList) {
        List<Tweener> listNonBlobTileClear = new List<Tweener>();
        List<Tweener> listProximityClear = new List<Tweener>();
        List<Tweener> listBlobTileWaveClear = new List<Tweener>();

        var itemTypeAtRoot = BgBlockType.EmptySquare;
        BgBlock item = 
          backgroundLayer.GetClearableItemBlockAt(matchInfo.matchRoot.x + tg.offsetX, matchInfo.matchRoot.y + tg.offsetY);

        // The bucket is created on first use, so only depths that actually occur become sequence
        // steps.
        if (!tilesClearSteps.ContainsKey(matchInfo.matchRoot.depth)) {
          tilesClearSteps.Add(matchInfo.matchRoot.depth, new List<Tweener>());
        }

        // tween the pooood!
        if (matchInfo.type == MatchInfo.MatchType.Item || matchInfo.type == MatchInfo.MatchType.SuperCleaner) {
          // A SuperCleaner match with a single index shows its explosion effect at the root after
          // 0.5 s. Larger SuperCleaner matches skip that effect.
          if (matchInfo.type == MatchInfo.MatchType.SuperCleaner) {
            if (matchInfo.matchIndices.Count == 1) {
              WaitTweener superCleanAnimation = new WaitTweener(0.5f);
              superCleanAnimation.SetOnFinish(GetSuperCleanerCallback(tg, matchInfo));
              tilesClearSteps[matchInfo.matchRoot.depth].Add(superCleanAnimation);
            }
          } else if (item != null) {
            // An item at the root plays its destroy animation at once, then empties its square 0.5
            // s later for a bomb or immediately for other items.
            itemTypeAtRoot = item.blockInfo.blockType;
            WaitTweener itemDestroyAnimation = new WaitTweener(0f);
            itemDestroyAnimation.SetOnFinish(GetItemDestroyCallback(item));
            // When a SuperCleaner match shares this root, the item's depth becomes at least 1, so
            // its removal falls in a later step than depth 0. The change is written into the
            // MatchInfo and applies to all of its later tweens.
            var superCleanerFound = CheckMatchWithRootOfType(matchInfo.matchRoot.x, matchInfo.matchRoot.y, MatchInfo.MatchType.SuperCleaner);
            if (superCleanerFound) {
              matchInfo.matchRoot.depth = Mathf.Max(matchInfo.matchRoot.depth, 1);
              if (!tilesClearSteps.ContainsKey(matchInfo.matchRoot.depth)) {
                tilesClearSteps.Add(matchInfo.matchRoot.depth, new List<Tweener>());
              }
            }
            tilesClearSteps[matchInfo.matchRoot.depth].Add(itemDestroyAnimation);
            var waitBeforeCleanerRightNow = (itemTypeAtRoot == BgBlockType.ItemBomb) ? 0.5f : 0f;
            WaitTweener itemCleanAnimation = new WaitTweener(waitBeforeCleanerRightNow);
            itemCleanAnimation.SetOnFinish(GetItemDissapearCallback(item));
            tilesClearSteps[matchInfo.matchRoot.depth].Add(itemCleanAnimation);
          }

          // Each FX index gets a bubble-clean effect delayed by its distance from the root, under
          // the same timing rules as the tiles.
          foreach (int tileIndex in matchInfo.clearEffectIndices.tileIndices) {
            int i = (tileIndex % tg.width) + tg.offsetX;
            int j = (tileIndex / tg.width) + tg.offsetY;
            int distanceToMatchTile = GameMath.GetManhattanDistance(
              matchInfo.matchRoot.x, matchInfo.matchRoot.y, tileIndex % tg.width, tileIndex / tg.width);

            // Example: distance 3 with propagationDelay 0.05 gives 0.15 s. For a bomb root the
            // bomb delay is used instead.
            var delay = GetDelayForRootState(itemTypeAtRoot, distanceToMatchTile, matchInfo.type);
            WaitTweener cleanEffectDelayAnimation = new WaitTweener(delay);
            cleanEffectDelayAnimation.SetOnFinish(GetBubbleCleanCallback(
                tg, i, j, distanceToMatchTile, itemTypeAtRoot, matchInfo));
            tilesClearSteps[matchInfo.matchRoot.depth].Add(cleanEffectDelayAnimation);
          }
        }

        // Blob proximity clears wait a fixed 0.5 s, then wobble the slime and show a wave. They go
        // into a list that runs only after the blob's wave finishes.
        if (matchInfo.type == MatchInfo.MatchType.Blob) {
          foreach (int index in matchInfo.ProximityIndices) {
            int i = index % backgroundLayer.width;
            int j = index / backgroundLayer.width;
            WaitTweener proximityDelayTween = new WaitTweener(0.5f);
            proximityDelayTween.SetOnFinish(
                GetProximityCleanCallback(tg, index, i, j, matchInfo));
            SequenceTweener proximityClearAndWobbleTween =
                new SequenceTweener(proximityDelayTween, new MultiTweener(GetWaveProximityAnimation(i, j), slimeBehavior.GetWobbleTween()));
            listProximityClear.Add(proximityClearAndWobbleTween);
          }
        } else {
          foreach (int index in matchInfo.ProximityIndices) {
            int i = index % backgroundLayer.width;
            int j = index / backgroundLayer.width;
            // Distance is computed from the source of the clear, rather from the tile that would have 
            // cleared these tiles in a non-bomb/chain context:
            int distanceToMatchTile = GameMath.GetManhattanDistance(
              matchInfo.matchRoot.x, matchInfo.matchRoot.y, i - tg.offsetX, j - tg.offsetY);
            
            // The tile that initiated the proximity clear has delay of 0:
            var delay = GetDelayForRootState(itemTypeAtRoot, distanceToMatchTile - 1, matchInfo.type);

            // Non-blob proximity uses distance - 1, so a cell next to the root fires at once.
            // Distance 3 gives two delay steps.
            WaitTweener proximityDelayTween = new WaitTweener(delay);
            proximityDelayTween.SetOnFinish(
                GetProximityCleanCallback(tg, index, i, j, matchInfo));
            SequenceTweener proximityClearAndWobbleTween =
                new SequenceTweener(proximityDelayTween, new MultiTweener(GetWaveProximityAnimation(i, j), slimeBehavior.GetWobbleTween()));
            tilesClearSteps[matchInfo.matchRoot.depth].Add(proximityClearAndWobbleTween);
          }
        }

        // Every matched tile gets a timed clear, a possible item activation and score.
        foreach (int tileIndex in matchInfo.matchIndices) {

          int i = tileIndex % tg.width + tg.offsetX;
          int j = tileIndex / tg.width + tg.offsetY;

          int tileIndexType = tg.GetTileAtIdx(tileIndex);
          Color tileColor = tileIndexType < TileGridResources.tileColors.Count ? TileGridResources.tileColors[tileIndexType] : Color.white;

          WaitTweener oneTileClearDelay = null;
          int distanceToMatchTile = 0;
          switch (matchInfo.type) {
            case MatchInfo.MatchType.Blob:
              // Blob tiles get the shimmer effect at distance × propagationDelay, then their real
              // clear at a flat 0.5 s within the post-wave group.
              distanceToMatchTile = GameMath.GetEuclidishDistance(
                matchInfo.matchRoot.x, matchInfo.matchRoot.y, tileIndex % tg.width, tileIndex / tg.width);
              oneTileClearDelay = new WaitTweener(distanceToMatchTile * propagationDelay);
              oneTileClearDelay.SetOnFinish(GetBillyJeanCallback(tg, i, j));
              listBlobTileWaveClear.Add(oneTileClearDelay);

              // Flood Star Render Pass
              WaitTweener floodStarStartClear = new WaitTweener(0.5f);
              floodStarStartClear.SetOnFinish(GetOneTileClearCallback(tg, slimeBehavior, tileIndex, matchInfo));
              listNonBlobTileClear.Add(floodStarStartClear);
              break;
            default:
              // Other match types clear each tile at a delay set by its Manhattan distance and the
              // root item type.
              distanceToMatchTile = GameMath.GetManhattanDistance(
                matchInfo.matchRoot.x, matchInfo.matchRoot.y, tileIndex % tg.width, tileIndex / tg.width);
              // Bomb clears tile at 0 distance at the same "time" as its own clear -- 
              // but it's a different sprite; the actual tiles around are 1 step behind.
              var delay = GetDelayForRootState(itemTypeAtRoot, distanceToMatchTile, matchInfo.type);

              oneTileClearDelay = new WaitTweener(delay);
              oneTileClearDelay.SetOnFinish(GetOneTileClearCallback(tg, slimeBehavior, tileIndex, matchInfo));
              tilesClearSteps[matchInfo.matchRoot.depth].Add(oneTileClearDelay);
              break;
          }

          // An item on a matched tile is made to look active at distance × propagationDelay. This
          // ignores the bomb or super-cleaner timing rules.
          BgBlock activatedItem = backgroundLayer.GetClearableItemBlockAt(i, j);

          if (activatedItem != null) {
            WaitTweener fallingStarAnimation = new WaitTweener(distanceToMatchTile * propagationDelay);
            fallingStarAnimation.SetOnFinish(GetItemActivateCallback(activatedItem));
            tilesClearSteps[matchInfo.matchRoot.depth].Add(fallingStarAnimation);
          }

          // Scoring!
          int scorePerTile = scoringPrefs.indirectMatchScore;
          // Train-piece cells score trainPieceMatchScore, Item matches score indirectMatchScore
          // and the rest score floodfillTileClearScore. Whole-train multipliers apply to train and
          // floodfill scores only.
          if (clearedTrainPiecesByIndex.ContainsKey(GetTileIndex(i, j))) {
            scorePerTile = scoringPrefs.trainPieceMatchScore;
            if (wholeTrainMatched) {
              scorePerTile = Mathf.RoundToInt(scorePerTile * scoringPrefs.wholeTrainMatchMultiplier);
            }
          } else if (matchInfo.type == MatchInfo.MatchType.Item) {
            scorePerTile = scoringPrefs.indirectMatchScore;
          } else {
            scorePerTile = scoringPrefs.floodfillTileClearScore;
            if (wholeTrainMatched) {
              scorePerTile = Mathf.RoundToInt(scorePerTile * scoringPrefs.wholeTrainMatchMultiplier);
            }
          }
          // Chain bonus: 1 + (m - 1) × depth. With m = 1.5 at depth 2, the factor is 2, so a
          // 15-point tile scores 30. A factor of zero or less becomes 1.
          float multiplier = 1 + (scoringPrefs.chainReactionMultiplier - 1) * (matchInfo.matchRoot.depth);
          multiplier = (multiplier <= 0) ? 1 : multiplier;
          int score = (int)(scorePerTile * multiplier);
          // The score is stored, not shown. It pops up when this tile's clear callback runs.
          AddScoreToTile(i, j, score, matchInfo.matchRoot.depth);
          
          ++numTileClears;
        }

        // Background-block and edge-block clear effects for the match go into the blob list or the
        // depth bucket.
        SetupDelayedBlockClearEffectCallbacks(itemTypeAtRoot, train, matchInfo, listNonBlobTileClear, tilesClearSteps);

        // slot in the blob avalanches if there are any
        if (matchInfo.type == MatchInfo.MatchType.Blob) {
          // tween to promote blob wave effects
          MultiTweener blobWaveTweens = new MultiTweener(listBlobTileWaveClear);

          // Blob order: the whole shimmer wave first, then the flood-star clears, background
          // clears and proximity clears together.
          MultiTweener bgClearCallbacks = new MultiTweener(listNonBlobTileClear);
          MultiTweener proximityClearTweens = new MultiTweener(listProximityClear);

          var sequenceBlobClearStuff = new SequenceTweener(blobWaveTweens, new MultiTweener(bgClearCallbacks, proximityClearTweens));
          tilesClearSteps[matchInfo.matchRoot.depth].Add(sequenceBlobClearStuff);
        }

        // A match with train pieces adds to the direct counter, otherwise to the indirect one.
        // waveTrainMatches decides whether AnimateLaneGame checks the train again.
        waveTrainMatches += matchInfo.numTrainMatches;
        if (matchInfo.numTrainMatches > 0) {
          waveDirectMatches += matchInfo.NumMatches;
        } else {
          waveIndirectMatches += matchInfo.NumMatches;
        }
      }

      // Each depth becomes one MultiTweener followed by a propagationGapDelay wait. Depth n + 1
      // starts only after every tween of depth n and the gap have finished; a gap also follows the
      // last group.
      foreach (var pair in tilesClearSteps) {
        MultiTweener sequenceStep = new MultiTweener(pair.Value);
        // add some time delay to the groups
        listSequencedTilesClear.Add(sequenceStep);
        listSequencedTilesClear.Add(new WaitTweener(propagationGapDelay));
      }

      SequenceTweener sequencedTilesClear = new SequenceTweener(listSequencedTilesClear);

      // Tile clears are reported to matchLogic before the animations play.
      sectionController.matchLogic.OnClearTiles(numTileClears);

      if (debrisTweens.Count > 0) {
        particleJuggler.AddTween(new MultiTweener(debrisTweens));
      }

      slimeBehavior.UpdateAllSlimeMeshes();


      // Every cleared piece spins and plays a sound at once, ahead of the clear sequence.
      if (clearedTrainPiecesByIndex != null) {
        foreach (TrainPiece trainPiece in clearedTrainPiecesByIndex.Values) {
          // Character animation..

          trainPiece.characterLogic.TriggerIdleBreaker(CharacterLogic.IdleBreaker.Spin);
          StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Minion_Spin");
        }
      }

      // After postClearAnimsDelay, the pre-clean callback turns the cleared pieces into glowing
      // objects, and then the depth sequence runs.
      SequenceTweener postClearAnims = new SequenceTweener(
        new WaitTweener(sectionController.matchLogic.postClearAnimsDelay)
          .SetOnFinish(GetPreCleanCallback(clearedTrainPiecesByIndex)),
        sequencedTilesClear);

      // Pumped by hand: yield first, then Update, until the sequence reports done.
      while (!postClearAnims.IsDone) {
        yield return null;
        postClearAnims.Update();
      }
      // Queued per-cell actions belong to this pass only, so they are dropped once every clear
      // callback has run.
      actionsOnClean.Clear();
      bool regenBoard = true;

      // After a win with leftover items still to explode, regeneration is skipped so the explosion
      // chain works on the board as it stands.
      if (sectionController.matchLogic.scoreController.gameWon && leftoverItemsToActivate != null) {
        if (leftoverItemsToActivate.Count > 0) {
          regenBoard = false;
        }
      }

      if (regenBoard) {
        IEnumerator regenAnim = PerformBoardRegen();
        while(regenAnim.MoveNext()){
          yield return null;
        }

        sectionController.matchLogic.OnBoardRegenComplete();
      }

      // Hidden-overlay marks last only until regeneration is over.
      ClearHiddenOverlayList();
    }

    /// <summary>
    /// Adds a delayed clear tween for every background-overlay block and edge block in the match's
    /// effect data. Blob matches put them into the list passed in, which plays after the blob wave;
    /// other matches put them into the depth bucket. A null clearEffectIndices adds nothing.
    /// </summary>
    private void SetupDelayedBlockClearEffectCallbacks(
        BgBlockType itemTypeAtRoot, Train train, MatchInfo matchInfo, 
        List<Tweener> listBlobTileClear, Dictionary<int, List<Tweener>> tilesClearSteps) {
      var baseDelay = sectionController.matchLogic.propagationDelay;
      ScoringPrefs scoringPrefs = sectionController.matchLogic.scoringPrefs;
      TileGrid tg = sectionTileGrid;
      if (matchInfo.clearEffectIndices == null) {
        return;
      }

      if (matchInfo.clearEffectIndices.bgBlockIndices != null) {
        foreach (KeyValuePair<OverlayTileLayerType, HashSet<int>> overlayBlockIndices 
            in matchInfo.clearEffectIndices.bgBlockIndices) {
          OverlayTileLayerType overlayLayerType = overlayBlockIndices.Key;
          HashSet<int> tileIndices = overlayBlockIndices.Value;
          foreach (int tileIdx in tileIndices) {
            // The overlay layer type travels with each index, so the callback can find the right
            // layer when it fires.
            switch (matchInfo.type) {
              case MatchInfo.MatchType.Blob:
                // The star is destroyed by the wave, so wait a bit so the avalanche can hit the star:
                Tweener oneTileClearBlobStarDelayTween =
                  GetDelayTweenerForTileMatch(tg, tileIdx, itemTypeAtRoot, matchInfo, GetBgBlockClearCallback(tg, tileIdx,
                      overlayLayerType, matchInfo));
                listBlobTileClear.Add(oneTileClearBlobStarDelayTween);
                break;
              default:
                Tweener oneTileClearDelayTween =
                  GetDelayTweenerForTileMatch(tg, tileIdx, itemTypeAtRoot, matchInfo, GetBgBlockClearCallback(tg, tileIdx,
                      overlayLayerType, matchInfo));
                tilesClearSteps[matchInfo.matchRoot.depth].Add(oneTileClearDelayTween);
                break;
            }
          }
        }
      }

      // One cell can hold several edge blocks, and each gets its own tween.
      if (matchInfo.clearEffectIndices.edgeBlockIndices != null) {
        Dictionary<int, HashSet<EdgeBlock>> edgeBlockIndices =
            matchInfo.clearEffectIndices.edgeBlockIndices;
        foreach (int tileIdx in edgeBlockIndices.Keys) {
          HashSet<EdgeBlock> edgeBlocks = edgeBlockIndices[tileIdx];
          foreach (EdgeBlock edgeBlock in edgeBlocks) {
            switch (matchInfo.type) {
              case MatchInfo.MatchType.Blob:
                Tweener oneTileClearBlobEdgeBlockDelayTween =
                  GetDelayTweenerForTileMatch(tg, tileIdx, itemTypeAtRoot, matchInfo, GetEdgeBlockClearCallback(
                      edgeBlock, tg, tileIdx, matchInfo));
                listBlobTileClear.Add(oneTileClearBlobEdgeBlockDelayTween);
                break;
              default:
                Tweener oneTileClearEdgeBlockDelayTween =
                  GetDelayTweenerForTileMatch(tg, tileIdx, itemTypeAtRoot, matchInfo, GetEdgeBlockClearCallback(
                      edgeBlock, tg, tileIdx, matchInfo));
                tilesClearSteps[matchInfo.matchRoot.depth].Add(oneTileClearEdgeBlockDelayTween);
                break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Blob tweens use a fixed 0.5 s. Other types use the distance from the root through
    /// GetDelayForRootState, so the background effects line up with the tile clears of the same
    /// match.
    /// </summary>
    Tweener GetDelayTweenerForTileMatch(TileGrid tg, int tileIdx, BgBlockType itemTypeAtRoot, 
        MatchInfo matchInfo, Tweener.Callback onFinish) {
      var baseDelay = sectionController.matchLogic.propagationDelay;
      Tweener tweener;
      switch (matchInfo.type) {
        case MatchInfo.MatchType.Blob:
          tweener = new WaitTweener(0.5f);
          break;
        default:
          int distanceToMatchTile = GameMath.GetManhattanDistance(
            matchInfo.matchRoot.x, matchInfo.matchRoot.y, tileIdx % tg.width, tileIdx / tg.width);
          float delay = GetDelayForRootState(itemTypeAtRoot, distanceToMatchTile, matchInfo.type);
          tweener = new WaitTweener(delay);
          break;
      }
      tweener.SetOnFinish(onFinish);
      return tweener;
    }

    /// <summary>
    /// Assigns each uncleared train piece to the first match in matchInfoList that contains its
    /// cell, so a piece is never counted by two matches. In TrainOnlySingle style, the piece's
    /// colour must equal the tile, unless the piece has MatchAnyColor. It returns early once every
    /// piece is assigned.
    /// </summary>
    public Dictionary<TrainPiece, MatchInfo> GetClearedTrainMatchInfo(Train train) {
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      // unmatched train pieces
      Dictionary<int, TrainPiece> activeTrainPieces = new Dictionary<int, TrainPiece>();
      // Already-cleared pieces are left out, so a repeat check in the same turn only reports new
      // matches.
      foreach (TrainPiece trainPiece in train.trainPieces.Where(t => !t.cleared)) {
        activeTrainPieces[GetLevelTileIdx(trainPiece)] = trainPiece;
      }

      // train piece result infos
      Dictionary<TrainPiece, MatchInfo> trainPieceToMatchInfo = new Dictionary<TrainPiece, MatchInfo>();
      HashSet<int> trainPiecesToRemove = new HashSet<int>();

      TileGrid tg = sectionTileGrid;
      // for every existing match...
      foreach (MatchInfo matchInfo in tg.matchInfoList) {
        // Assigned pieces are removed only after each match is scanned, because a Dictionary
        // cannot be changed while it is being enumerated.
        foreach (KeyValuePair<int, TrainPiece> idxToTrainPiece in activeTrainPieces) {
          TrainPiece trainPiece = idxToTrainPiece.Value;
          // The piece position is converted to the grid-local index that matchIndices stores.
          int matchInfoIdx = tg.GetTileIdxForLevelCoord(trainPiece.x, trainPiece.y);
          // didn't match this train piece
          if (!matchInfo.matchIndices.Contains(matchInfoIdx)) {
            continue;
          }

          bool isValidMatch = true;
          switch (gamePrefs.matchStyle) {
            case GamePrefs.MatchStyle.TrainOnlySingle:
              // if we require train-only matches and the current tile index doesn't match the train piece, this isn't a match.
              isValidMatch = (trainPiece.tile == tg.GetTileAtIdx(matchInfoIdx)) 
                || trainPiece.HasSpecialProperty(TrainPiece.SpecialProperties.MatchAnyColor);
              break;
          }
          if (!isValidMatch) {
            continue;
          }

          // The first qualifying match wins for each piece.
          trainPieceToMatchInfo.Add(trainPiece, matchInfo);
          trainPiecesToRemove.Add(idxToTrainPiece.Key);
        }
        if (trainPiecesToRemove.Count > 0) {
          foreach (int trainPieceIdx in trainPiecesToRemove) {
            activeTrainPieces.Remove(trainPieceIdx);
          }
          trainPiecesToRemove.Clear();
        }

        // That's it -- no remaining in the train; the rest was just other clears we don't need to deal with 
        if (activeTrainPieces.Count == 0) {
          return trainPieceToMatchInfo;
        }
      }
      return trainPieceToMatchInfo;
    }

    /// <summary>
    /// Builds a matcher from the uncleared pieces, runs it and stores its matchInfoList on the
    /// grid, replacing whatever was there. When no matcher is returned, the old list stays and the
    /// result is false.
    /// </summary>
    public bool PerformTrainMatchCheck(Train train, bool preview = false) {
      bool trainMatch = false;

      int numTrainMatches = 0;

      TileGrid tileGrid = sectionTileGrid;

      TileMatcher tileMatcher = tileGrid.SetUpMatcher(
          train.trainPieces.Where(t => !t.cleared).ToList(), preview);

      if (tileMatcher != null) {
        trainMatch |= tileMatcher.PerformTrainMatchCheck();

        // The grid keeps the list after the matcher is discarded, so PostClearAnimation can read
        // it.
        tileGrid.matchInfoList = tileMatcher.matchInfoList;
        tileGrid.DiscardMatcher();
      }

      return trainMatch;
    }

    /// <summary>
    /// Kills every piece that was not cleared this turn, without the scoot animation.
    /// </summary>
    private IEnumerator KillUnmatchedTrainPieces(Train train) {
      HashSet<int> killIndices = new HashSet<int>();

      for (int i = 0; i < train.trainPieces.Count; i++) {
        if (!train.trainPieces[i].cleared) {
          killIndices.Add(i);
        }
      }
      IEnumerator killAnim = KillTrainPieces(train, killIndices, false);
      while(killAnim.MoveNext()){
        yield return null;
      }
    }

    /// <summary>
    /// Kills the pieces at the given indices: each spins three turns, shrinks to zero and flies up
    /// in an arc over 0.5 s, and the deaths are staggered by 0.1 s. When animateScoot is set,
    /// survivors after a killed piece are animated forward. Once the animation ends, the killed
    /// pieces lose their sprites and are removed from the train.
    /// </summary>
    private IEnumerator KillTrainPieces(Train train, HashSet<int> killedPieceIndices, bool animateScoot) {
      if (killedPieceIndices.Count == 0) {
        yield break;
      }
      float deathTime = 0.5f;
      float scootTime = 0.2f;
      List<TrainPiece[]> coordReplaceList = new List<TrainPiece[]>();

      List<Tweener> deathTweens = new List<Tweener>();
      List<Tweener> scootTweens = new List<Tweener>();
      int numKilled = 0;
      for (int i = 0; i < train.trainPieces.Count; i++) {
        TrainPiece tp = train.trainPieces[i];
        if (killedPieceIndices.Contains(i)) {
          numKilled++;
          float tileSize = TileGridResources.tileSize;
          // Initial velocity is 20 tiles up plus 5 tiles right, with gravity of 20 tiles down
          // along the grid axes.
          Vector3 initVelocity = gridTransform.up * tileSize * 20 + gridTransform.right * tileSize * 5;

          Tweener deathTween = new MultiTweener(
            new FMODTweener("event:/In_Game_FX/Minion_Death"),
            new AngleAxisTweener(tp.spriteObj.transform, 360.0f * 3, gridTransform.forward)
            .SetEasingCurve(Tweener.EasingCurve.LINEAR)
            .SetDuration(deathTime),
          new UniformLocalScaleTweener(tp.spriteObj.transform, 0)
            .SetEasingCurve(Tweener.EasingCurve.LINEAR)
            .SetDuration(deathTime),
          new AccelTweener(tp.spriteObj.transform, initVelocity, -gridTransform.up * 20 * tileSize)
            .SetEasingCurve(Tweener.EasingCurve.LINEAR).SetDuration(deathTime));

          deathTweens.Add(deathTween);

          TrainPiece.KillShadowForTrainPiece(tp);

        } else if (animateScoot && numKilled > 0) {
          // A survivor at index i with k pieces killed before it gets a chain of moves to the
          // positions of pieces i, i-1, … i-k+1. It later takes the coordinates and coveredTile of
          // the last of those.
          List<Tweener> scootsInTrain = new List<Tweener>();
          TrainPiece wp = null;
          for (int k = 0; k < numKilled; k++) {
            TrainPiece nextP = train.trainPieces[i - k];
            wp = nextP;
            Vector3 worldPosition = WorldPositionForTrainPiece(nextP);
            scootsInTrain.Add(
              (Tweener)new PositionTweener(tp.spriteObj.transform, worldPosition)
                .SetDuration(scootTime)
                .SetEasingCurve(Tweener.EasingCurve.LINEAR)
            );
          }

          scootTweens.Add(new SequenceTweener(scootsInTrain));
          coordReplaceList.Add(new[] { tp, wp });
        }
      }

      // Coordinates are replaced only after the scoot targets are computed from the old positions.
      foreach (TrainPiece[] replaceCoord in coordReplaceList) {
        replaceCoord[0].x = replaceCoord[1].x;
        replaceCoord[0].y = replaceCoord[1].y;
        replaceCoord[0].coveredTile = replaceCoord[1].coveredTile;
      }

      if (deathTweens.Count > 0) {
        Tweener resultAnim = null;
        // When scoots exist, they start 0.2 s after the staggered deaths begin.
        StaggeredMultiTweener deathsStaggered = new StaggeredMultiTweener(deathTweens, 0.1f);
        if (scootTweens.Count > 0) {
          MultiTweener scootsMulti = new MultiTweener(scootTweens);
            resultAnim = new StaggeredMultiTweener(
              new List<Tweener>() { deathsStaggered, scootsMulti }, 0.2f);
        } else {
            resultAnim = deathsStaggered;
        }

        while (!resultAnim.IsDone) {
          yield return null;
          resultAnim.Update();
        }
      }

      // Each listed index has its sprites cleared and is removed from the train, after the
      // animation has finished.
      List<int> sortedIndices = killedPieceIndices.ToList();

      for (int i = sortedIndices.Count - 1; i >= 0; i--) {
        int idx = sortedIndices[i];
        train.trainPieces[idx].ClearSprites();
        train.trainPieces.RemoveAt(idx);
      }

    }

    /// <summary>
    /// Resolves the board after a clear according to boardRegenMode. None only restores overlays.
    /// GravityButNoRegen drops tiles without refilling. Gravity also refills unless refillDisabled
    /// is set. In the gravity modes, the coroutine waits until the slime animations and
    /// falling-tile dropouts have both finished.
    /// </summary>
    private IEnumerator PerformBoardRegen() {
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      CameraController cameraController = sectionController.matchLogic.cameraController;
      switch (gamePrefs.boardRegenMode) {
        case GamePrefs.BoardRegenMode.None:
          RestoreAllClearedOverlays();
          break;
        case GamePrefs.BoardRegenMode.GravityButNoRegen:
          {
            List<Tweener> gravityTweens = new List<Tweener>();
            bool boardHadGravityEffect = false;
            TileGrid tg = sectionTileGrid;

              // gravityResult is a field, so SyncTileDropsWithSlime can read it while the slime
              // animation runs.
              bool gridHadGravityEffect = tg.PerformGravity(out gravityResult);
              if (gridHadGravityEffect) {
                boardHadGravityEffect = true;
                if (gravityResult.allGravityTweeners != null) {
                  gravityTweens.Add(new MultiTweener(gravityResult.allGravityTweeners));
                }
              }

            MultiTweener gravityAnims = (gravityTweens.Count > 0) ? new MultiTweener(gravityTweens) : null;
            if (boardHadGravityEffect) {
              // The sync handler is attached only for the duration of DoAnimateFallingSlime. Only
              // events raised during that call reach it.
              slimeBehavior.OnUpdateAllSlimeMeshesFinished += SyncTileDropsWithSlime;

              slimeBehavior.DoAnimateFallingSlime(gravityAnims);
              slimeBehavior.OnUpdateAllSlimeMeshesFinished -= SyncTileDropsWithSlime;

              // Dropouts are stepped by hand each frame until nothing is pending.
              while (slimeBehavior.AnimationsInProgress || fallingTileController.HasPendingFTDropouts()) {
                fallingTileController.UpdateFTDropouts();
                yield return null;
              }
            }
            // Falling tiles that reached the bottom are checked before overlays come back.
            FallingTileController.CheckFTsBroughtDown(this);
            RestoreAllClearedOverlays();
          }
          break;
        case GamePrefs.BoardRegenMode.Gravity:
          {
            List<Tweener> gravityTweens = new List<Tweener>();
            bool boardHadGravityEffect = false;
            TileGrid tg = sectionTileGrid;

            bool gridHadGravityEffect = tg.PerformGravity(out gravityResult);
            Tweener refillAnim = null;
            // With refillDisabled, as during end-of-level explosions, the emptied cells stay
            // empty.
            if (!refillDisabled) { 
              refillAnim = tg.GravityRefill(); 
            }
            if (gridHadGravityEffect) {
              boardHadGravityEffect = true;
              if (gravityResult.allGravityTweeners != null) {
                gravityTweens.Add(new MultiTweener(gravityResult.allGravityTweeners));
              }
            }
            if (!refillDisabled && refillAnim != null) {
              gravityTweens.Add(refillAnim);
            }
            MultiTweener gravityAnims = (gravityTweens.Count > 0) ? new MultiTweener(gravityTweens) : null;
            if (boardHadGravityEffect) {
              slimeBehavior.OnUpdateAllSlimeMeshesFinished += SyncTileDropsWithSlime;
              
              slimeBehavior.DoAnimateFallingSlime(gravityAnims);
              slimeBehavior.OnUpdateAllSlimeMeshesFinished -= SyncTileDropsWithSlime;

              while (slimeBehavior.AnimationsInProgress || fallingTileController.HasPendingFTDropouts()) {
                fallingTileController.UpdateFTDropouts();
                yield return null;
              }
            }
            FallingTileController.CheckFTsBroughtDown(this);
            RestoreAllClearedOverlays();
          }
          break;
      }
    }

    /// <summary>
    /// Delays each tile's gravity tweens by a slime-computed time. Each tween in allGravityTweeners
    /// is replaced by a sequence of a wait followed by the tween, found by reference. Example:
    /// delay 0.2 for the tween at slot 3 makes slot 3 Sequence(Wait 0.2, tween).
    /// </summary>
    public void SyncTileDropsWithSlime() {
      foreach (var pair in gravityResult.tileIdxToGravityTweeners) {
        var tileIdx = pair.Key;
        var dropDelay = slimeBehavior.GetGravityDropDelayForTile(tileIdx, gravityResult.tileDropHeights[tileIdx]);
        foreach (var tweener in pair.Value) {
          var allGravityIdx = gravityResult.allGravityTweeners.FindIndex(t => t == tweener);
          if (allGravityIdx >= 0) {
            gravityResult.allGravityTweeners[allGravityIdx] = (Tweener)new SequenceTweener(new WaitTweener(dropDelay), tweener);
          }
        }
      }
    }

    /// <summary>
    /// Creates the list for a cell on its first action.
    /// </summary>
    private void AddToActionsOnClean(int idx, Tweener.Callback action) {
      if (!actionsOnClean.ContainsKey(idx)) {
        actionsOnClean.Add(idx, new List<Tweener.Callback>());
      }
      actionsOnClean[idx].Add(action);
    }

    /// <summary>
    /// Runs once before the clear sequence. Each cleared piece gets a glowing object: the first has
    /// no parent and starts the glowing sound, later ones are parented to it. The piece's material
    /// is swapped to glowing and its shadow removed. Then level statistics record the train match.
    /// </summary>
    private Tweener.Callback GetPreCleanCallback(Dictionary<int,TrainPiece> clearedTrainPiecesByIndex) {
      Tweener.Callback callback = delegate () {
        if (clearedTrainPiecesByIndex != null) {
          foreach (TrainPiece trainPiece in clearedTrainPiecesByIndex.Values) {
            int x = trainPiece.x;
            int y = trainPiece.y;
            // Character animation..

            if (powerUpTrain.Count == 0) {
              StaticGameData.FMODManager.TriggerStaticEvent("event:/In_Game_FX/Glowing_Tiles");
            }
            powerUpTrain.Add(FXManager.Get().SpawnGlowingGuy(powerUpTrain.Count == 0 ? null : powerUpTrain[0].transform, x, y));

            trainPiece.characterLogic.SwapMaterial(CharacterLogic.MaterialType.Glowing, trainPiece.characterLogic.GetCharacterColor());

            TrainPiece.KillShadowForTrainPiece(trainPiece);
          }
          sectionController.matchLogic.levelStatsController.OnTrainMatch(
              laneController.ActiveTrainFullyMatched());
        }
      };
      return callback;
    }

    /// <summary>
    /// Switches the item's look to active through the item overlay.
    /// </summary>
    private Tweener.Callback GetItemActivateCallback(BgBlock block) {
      Tweener.Callback callback = delegate () {
        int itemOverlayIdx = backgroundLayer.GetOverlayIndexForLayerType(OverlayTileLayerType.Item);
        backgroundLayer.overlays[itemOverlayIdx].MakeBlockLookActive(block);
      };
      return callback;
    }

    /// <summary>
    /// Spawns a shimmer effect tinted with the cell's tile colour. It queues, under the grid-local
    /// index, an action that later sends DIE to its animators and cues and releases the shimmer
    /// sound. GetOneTileClearCallback runs that action when the cell clears.
    /// </summary>
    private Tweener.Callback GetBillyJeanCallback(TileGrid tg, int i, int j) {
      Tweener.Callback callback = delegate () {
        // The level cell is turned back into the grid-local index used by both actionsOnClean and
        // the tile lookup.
        int idx = i - tg.offsetX + (j - tg.offsetY) * tg.width;
        int tileIdx = tg.GetTileAtIdx(idx);
        UnityEngine.Color tileColor = TileGridResources.tileColors[tileIdx];
        var fx = (GameObject)FXManager.Get().SpawnBillyJeanAt(i, j, tileColor);

        StaticGameData.FMODManager.TriggerStaticEvent("event:/In_Game_FX/Flood_Star_Shimmer");

        AddToActionsOnClean(idx, delegate {
          if (fx.GetComponent<FXSpawnController>()) {
            foreach (Animator fxAnimator in fx.GetComponentsInChildren<Animator>()) {
              fxAnimator.SetTrigger("DIE");
            }

            var evt = StaticGameData.FMODManager.GetStaticEvent("event:/In_Game_FX/Flood_Star_Shimmer");

            if (evt != null) evt.TriggerCue();

            StaticGameData.FMODManager.RemoveStaticEvent("event:/In_Game_FX/Flood_Star_Shimmer", 5);
          }
        });
      };
      return callback;
    }

    /// <summary>
    /// Empties the item's square in the item overlay.
    /// </summary>
    private Tweener.Callback GetItemDissapearCallback(BgBlock block) {
      Tweener.Callback callback = delegate () {
        int itemOverlayIdx = backgroundLayer.GetOverlayIndexForLayerType(
          OverlayTileLayerType.Item);
        backgroundLayer.overlays[itemOverlayIdx].MakeBlockEmpty(block);
      };
      return callback;
    }

    /// <summary>
    /// Plays the item's child Animation if it has one and shows the chain-reaction word. Bombs add
    /// a bubble-bomb effect, horizontal and vertical bombs a bubble-clean effect, and other types
    /// only the word.
    /// </summary>
    private Tweener.Callback GetItemDestroyCallback(BgBlock block) {
      Tweener.Callback callback = delegate () {
        Animation anim = block.spriteObj.transform.GetComponentInChildren<Animation>();

        if (anim != null) anim.Play();

        FXManager.Get().SpawnChainReactionWordFX(block.x, block.y);
        switch (block.blockInfo.blockType) {
          case BgBlockType.ItemBomb:
            FXManager.Get().SpawnBubbleBombAt(block.x, block.y, new Color(1, 1, 1));
            break;
          case BgBlockType.ItemHBomb:
            FXManager.Get().SpawnBubbleCleanAt(block.x, block.y, new Color(1, 1, 1));
            break;
          case BgBlockType.ItemVBomb:
            FXManager.Get().SpawnBubbleCleanAt(block.x, block.y, new Color(1, 1, 1));
            break;
        }
      };
      return callback;
    }

    /// <summary>
    /// The root is converted to level coordinates when the callback is built.
    /// </summary>
    private Tweener.Callback GetSuperCleanerCallback(TileGrid tg, MatchInfo matchInfo) {
      int i = matchInfo.matchRoot.x + tg.offsetX;
      int j = matchInfo.matchRoot.y + tg.offsetY;
      Tweener.Callback callback = delegate () {
        FXManager.Get().SpawnSuperCleanerExplosionAt(i, j, new Color(1, 1, 1));
      };
      return callback;
    }

    /// <summary>
    /// Distance 0 is the cleaner's own cell and reports an activation with its type. Any other
    /// distance reports a spread.
    /// </summary>
    private void NotifyCleanerController(int distanceToMatchTile, BgBlockType cleanerType, MatchInfo triggerTileMatchInfo) {
      if (distanceToMatchTile == 0) {
        cleanerController.OnCleanerActivation(cleanerType, triggerTileMatchInfo);
      } else {
        cleanerController.OnCleanerSpread(triggerTileMatchInfo);
      }
    }

    /// <summary>
    /// SuperCleaner effects grow with distance; other matches use the plain bubble clean. Every
    /// call also plays the cascade sound and notifies the cleaner controller.
    /// </summary>
    private Tweener.Callback GetBubbleCleanCallback(TileGrid tg, int i, int j, int distanceToMatchTile, BgBlockType cleanerType, MatchInfo triggerTileMatchInfo) {
      Tweener.Callback callback = delegate () {
        switch (triggerTileMatchInfo.type) {
          case MatchInfo.MatchType.SuperCleaner:
            FXManager.Get().SpawnIncreasingBubbleCleanAt(i, j, new Color(1, 1, 1), distanceToMatchTile);
            break;
          default:
            FXManager.Get().SpawnBubbleCleanAt(i, j, new Color(1, 1, 1));
            break;
        }
        int idx = i - tg.offsetX + (j - tg.offsetY) * tg.width;
        StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Cascade_Explosion", false);
        NotifyCleanerController(distanceToMatchTile, cleanerType, triggerTileMatchInfo);
      };
      return callback;
    }

    /// <summary>
    /// idx is a level index. Only TileGridSquare cells are affected: the special block receives the
    /// proximity clear at its grid-local index, and every non-empty overlay block at the level
    /// index. The clear result is promoted in its second slot whether or not a block was hit.
    /// </summary>
    private Tweener.Callback GetProximityCleanCallback(TileGrid tg, int idx, int i, int j, MatchInfo match) {
      Tweener.Callback callback = delegate () {
        BgBlock bgBlock = backgroundLayer.bgTiles.GetBlockAt(idx);
        if (bgBlock != null && bgBlock.blockInfo.blockType == BgBlockType.TileGridSquare) {
          tg = GetTileGridAt(idx);
          if (tg != null) {
            int tileTypeTmp = tg.GetTileAtLevelCoord(i, j);
            // Special blocks are stored per grid-local index, so the level index is converted
            // before the lookup.
            int localIdx = tg.WorldIdxToLocal(idx, tg.levelSection.backgroundLayer);
            SpecialBlock specialBlock = tg.GetSpecialBlock(localIdx);
            if (specialBlock != null) {
              specialBlock.OnApplyBlockProximityClear(localIdx, tg.levelSection);
            }
            foreach (OverlayTileLayer overlayLayer in tg.levelSection.backgroundLayer.overlays) {
              BgBlock overlayBgBlock = overlayLayer.GetBlockAt(idx);
              if (overlayBgBlock != null && overlayBgBlock.blockInfo.blockType != BgBlockType.EmptySquare) {
                overlayBgBlock.OnApplyBlockProximityClear(idx, tg.levelSection);
              }
            }
          }
        }
        
        match.PromoteMatchClearResults(-1, idx, -1);
      };
      return callback;
    }

    /// <summary>
    /// Spawns a bubble-bomb effect and notifies the cleaner controller in the same way as the
    /// bubble clean.
    /// </summary>
    private Tweener.Callback GetBubbleBombCallback(int i, int j, int distanceToMatchTile, BgBlockType cleanerType, MatchInfo triggerTileMatchInfo) {
      Tweener.Callback callback = delegate () {
        FXManager.Get().SpawnBubbleBombAt(i, j, new Color(1, 1, 1));
        NotifyCleanerController(distanceToMatchTile, cleanerType, triggerTileMatchInfo);
      };
      return callback;
    }

    /// <summary>
    /// idx is grid-local. When the cell has queued actions, they run and the first slot of the
    /// clear result is promoted at once. Otherwise a colour tile splashes, plays its sound (except
    /// for Item matches) and sends debris toward the ClearTiles goal, and the result is promoted
    /// when the debris lands. Then the score pops, the tile clears and the slime meshes update.
    /// </summary>
    private Tweener.Callback GetOneTileClearCallback(TileGrid tg, SlimeBehavior sb, int idx, MatchInfo match) {
      Tweener.Callback callback = delegate () {
        int i = idx % tg.width + tg.offsetX;
        int j = idx / tg.width + tg.offsetY;
        
        if (actionsOnClean.ContainsKey(idx)) {
          // Render pass for activated tiles
          foreach (Tweener.Callback cb in actionsOnClean[idx]) {
            cb();
          }
          // Also need to update clear results here!
          match.PromoteMatchClearResults(idx, -1, -1);
        } else {
          // Render pass for regular tiles
          int numColors = App.StaticGameData.CharacterColorPresetCfg.globalPerLevelColorPresetCount;
          // The tile value is read before PerformClear below. A value outside 0..numColors-1 with
          // no queued actions is cleared without a promotion from this callback.
          int tileIdx = tg.GetTileAtIdx(idx);
          if (tileIdx >= 0 && tileIdx < numColors) {
            Color tileColor = TileGridResources.tileColors[tileIdx];
            FXManager.Get().SpawnSlimeSplashAt(i, j, tileColor);
            if (match.type != MatchInfo.MatchType.Item) {
              StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Tile_Clear", false);
            }

            // Regular tiles animate flying to appropriate goal
            FXManager.Get().SpawnFlyingDebris(
              i, j, tileColor,
                sectionController.matchLogic.GetConvergenceCallbackForGoal(Goals.GoalType.ClearTiles, tileIdx),
                Goals.GoalType.ClearTiles).SetOnFinish(() => {
              match.PromoteMatchClearResults(idx, -1, -1);
            });
          }
        }

        // Shows the score accumulated for this cell by the scoring step of PostClearAnimation.
        PopupAccumulatedScoreLabel(i, j);

        tg.PerformClear(idx);
        sb.UpdateAllSlimeMeshes();
      };
      return callback;
    }


    /// <summary>
    /// Finds the first overlay of the given type and applies the clear to its non-empty block at
    /// this grid-local index. The third slot of the clear result is promoted unless the block is a
    /// Hider. A null block ends the search quietly.
    /// </summary>
    private Tweener.Callback GetBgBlockClearCallback(TileGrid tg, int idx, OverlayTileLayerType overlayLayerType, MatchInfo match) {
      Tweener.Callback callback = delegate () {
        int i = idx % tg.width + tg.offsetX;
        int j = idx / tg.width + tg.offsetY;
        foreach (OverlayTileLayer overlayLayer in tg.levelSection.backgroundLayer.overlays) {
          if (overlayLayer.OverlayLayerType == overlayLayerType) {
            BgBlock bgBlock = overlayLayer.GetBlockAt(tg, idx);
            if (bgBlock == null) {
              // None left -- probably blocked out on previous bubble anim
              break;
            }
            if (bgBlock.blockInfo.blockType != BgBlockType.EmptySquare) {
              bgBlock.OnApplyBlockClear(idx, tg.levelSection, match);
            }

            if (bgBlock.blockInfo.blockType != BgBlockType.Hider) {
              match.PromoteMatchClearResults(-1, -1, idx);
            }
            
            break;
          }
        }

        PopupAccumulatedScoreLabel(i, j);
      };
      return callback;
    }

    private Tweener.Callback GetEdgeBlockClearCallback(EdgeBlock edgeBlock, TileGrid tg, 
          int localTileIdx, MatchInfo matchInfo) {
      Tweener.Callback callback = delegate () {
        edgeBlock.OnApplyBlockClear(localTileIdx, tg.levelSection, matchInfo);
      };
      return callback;
    }

    /// <summary>
    /// Applies a proximity clear to clear-sensitive blocks at the cell, but only clearable items
    /// whose proximity behaviour is not Trigger.
    /// </summary>
    private Tweener.Callback GetBlockClearProximityCallback(int i, int j, float distanceAlpha) {
      Tweener.Callback callback = delegate () {
        foreach (BgBlock bgBlock in backgroundLayer.GetClearSensitiveBlocksAt(i, j)) {
          if (bgBlock.blockInfo.clearableItem 
              && bgBlock.blockInfo.itemProperties.OnClearProximity
              != ItemPrefs.ItemBehavior.Trigger) {
            bgBlock.OnClearProximity(distanceAlpha);
          }
        }
      };
      return callback;
    }

    /// <summary>
    /// The wave sprite is taken from the pool when the tween is built, at scale 0 and sort order
    /// 30, so it already exists during any wait placed in front of it. When played, the proximity
    /// callback fires at once, the sprite grows to full size and fades out over 0.3 s, and it is
    /// then returned to the pool.
    /// </summary>
    private Tweener GetWaveProximityAnimation(int i, int j) {
      Sprite waveSprite = sectionController.matchLogic.waveSprite;
      var spriteObj = SpawnPooledSprite(waveSprite, TileGridResources.LocalPositionForTile(i, j, true), 30, null, null);
      spriteObj.gameObject.name = "WaveProximity";
      var spriteTransform = spriteObj.transform;
      // Tracking in sceneParticles lets OnPhaseOut reclaim the sprite if the section ends before
      // the tween finishes.
      sceneParticles.Add(spriteObj);
      spriteTransform.localScale = Vector3.zero;
      float distanceAlpha = 1f;
      var idx = i + (j * backgroundLayer.width);

      var sequenceWaveTween = new SequenceTweener(
        new WaitTweener(0f).SetOnFinish(GetBlockClearProximityCallback(i, j, distanceAlpha)),
        new MultiTweener(
          new UniformLocalScaleTweener(spriteTransform, 1).SetDuration(0.3f).SetEasingCurve(Tweener.EasingCurve.IN_QUADRATIC),
          new FloatTweener(1, 0.0f, SpriteOpacitySetter(spriteObj.spriteRendererComponent)).SetDuration(0.3f)).SetEasingCurve(Tweener.EasingCurve.IN_QUADRATIC)
        );
      sequenceWaveTween.SetOnFinish(delegate {
        DestroyPooledSprite(spriteObj);
        sceneParticles.Remove(spriteObj);
      });

      return sequenceWaveTween;
    }

    /// <summary>
    /// Restores the scale of overlay sprites on tiles whose overlays were hidden during a clear.
    /// </summary>
    public void RestoreAllClearedOverlays() {
      // Resets the scale to one rather than respawning, so the sprites hidden by a clear keep
      // their pool entries.
      foreach (int idx in clearedTilesWithOverlays) {
        foreach (PooledObject obj in GetOverlaySpritesAt(idx)) {
          obj.transform.localScale = Vector3.one;
        }
      }
    }

    /// <summary>
    /// Should be called once a regen phase is over and overlays can be destroyed again.
    /// </summary>
    public void ClearHiddenOverlayList() {
      clearedTilesWithOverlays.Clear();
    }

    /// <summary>
    /// Removes overlay blocks at a specific tile
    /// </summary>
    public void ClearOverlayAt(int idx) {
      // Every non-empty overlay block at the level index has its sprite returned to the pool and
      // is replaced by a new EmptySquare block.
      foreach (OverlayTileLayer overlayLayer in backgroundLayer.overlays) {
        if (overlayLayer.tiles[idx].blockInfo.blockType != BgBlockType.EmptySquare) {
          BgBlock overlayBlock = overlayLayer.tiles[idx];
          if (overlayBlock.spriteObj != null) {
            DestroyPooledSprite(overlayBlock.spriteObj);
            overlayBlock.spriteObj = null;
          }
          overlayLayer.tiles[idx] = new BgBlock(
            sectionTileGrid, BgBlockType.EmptySquare);
        }
      }
    }

    /// <summary>
    /// Plays the queued touch moves as one linear MultiTweener and updates the path display every
    /// frame. When the train previewer is active, the path shown drops one trailing move per piece
    /// and its progress index is shifted back by the piece count. Afterwards it waits for the path
    /// display to finish, then runs the end-move block hooks.
    /// </summary>
    private IEnumerator AnimateTrainMovement(Train train, float moveDelay = 0.12f) {
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;

      // The controller builds every piece's movement tweens up front from the touch controller's
      // TrainMoves.
      CharacterAnimationController controller = new CharacterAnimationController(train, sectionTouchController.TrainMoves, this);
      MultiTweener finalAnim = new MultiTweener(controller.GetAnimationTweeners());
      finalAnim.SetEasingCurve(Tweener.EasingCurve.LINEAR);

      CharacterLogic.ClearCounter();
      var event_instance = StaticGameData.FMODManager.GetEvent("event:/In_Game_FX/Minion_Release");

      if (event_instance != null)
      {
        event_instance.SetParameter("OnTile", 0.5f)?.Start();
      }
      
      TrainMatchPreviewer.OnTrainMoveStart();
      while (!finalAnim.IsDone) {
        yield return null;
        finalAnim.Update();
        var currentMoveTweenIndex = controller.GetProgress();

        // The cast holds because OnPhaseIn assigns a PathLineDisplayModule to this field.
        bool previewerEnabled = ((PathLineDisplayModule)pathDotDisplayModule).TrainPreviewerActive;
        if (previewerEnabled) {
          // Example: six moves and three pieces show the first three moves, and progress index 5
          // becomes 2.
          var finalTrainMoves = new List<int[]>(sectionTouchController.TrainMoves);
          for (int i = 0; i < train.trainPieces.Count; i++) {
            if (finalTrainMoves.Count > 0) {
              finalTrainMoves.RemoveAt(finalTrainMoves.Count - 1);
            }
          }

          pathDotDisplayModule.OnTrainMovementUpdate(train, finalTrainMoves, Mathf.Max(0, currentMoveTweenIndex - train.trainPieces.Count));
          TrainMatchPreviewer.OnTrainMovementUpdate(train, sectionTouchController.TrainMoves, currentMoveTweenIndex);
        }
        else {
          pathDotDisplayModule.OnTrainMovementUpdate(train, sectionTouchController.TrainMoves, currentMoveTweenIndex);
        }
        pathDotDisplayModule.Update();
      }

      // After the train stops, the path display may still be animating. The coroutine waits for it
      // before the end-move hooks.
      pathDotDisplayModule.OnTrainMovementFinished();
      if (!pathDotDisplayModule.IsDone) {
        while (!pathDotDisplayModule.IsDone) {
          yield return null;
          pathDotDisplayModule.Update();
        }
      }

      PerformTrainEndMoveOperations(train);
    }

    /// <summary>
    /// The per-turn loop. On each turn it resolves the previous move's matches and item chains,
    /// removes unmatched pieces while an item may spawn, grows mold, resets the train, checks the
    /// key and win or loss, then waits for player input and animates the move. It ends only by
    /// yield break after a win or loss check passes; AnimateEndgame may install a new copy.
    /// </summary>
    private IEnumerator AnimateLaneGame() {
      MatchLogic matchLogic = sectionController.matchLogic;
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      bool gameFinished = false;
      bool firstRun = true;
      // Delays and flags are reset because HandleLevelCompletion changes them, and AnimateEndgame
      // can restart this loop after moves are bought.
      sectionController.matchLogic.ResetPropagationDelays();
      sectionController.matchLogic.ResetPostClearAnimsDelay();
      refillDisabled = false;
      itemChainReactionsDisabled = false;

      while (!gameFinished) {
        // The first turn waits one frame before refreshing the lane supply and move display.
        if (firstRun) {
          yield return null;
          matchLogic.UpdateLaneSupply();
          matchLogic.RefreshMovesDisplay();
        }
        bool wholeTrainMatched = true;
        OnPreTurn();

        if (laneController.ActiveTrain != null) {
          bool gotTrainMatches = false;
          bool gotActivatedItems = false;
          // The inner loop repeats the train check and clear pass while the last pass matched
          // train pieces. The outer loop then fires activated items, runs an item-only pass, and
          // goes back to the inner loop. Both stop when a round triggers nothing.
          do {
            do {
              // After items fired, gotActivatedItems forces one more pass even when no new train
              // match appears, so the items' matches get animated.
              if (PerformTrainMatchCheck(
                    laneController.ActiveTrain) || gotActivatedItems) {
                // One frame passes before the clear begins, and the wave counters and chain
                // counter start from zero.
                yield return null;
                waveTrainMatches = 0;
                waveDirectMatches = 0;
                waveIndirectMatches = 0;
                FXManager.Get().SetChainReactionCounter(0);
                IEnumerator pcAnim = PostClearAnimation(laneController.ActiveTrain);
                while(pcAnim.MoveNext()){
                  yield return null;
                }

                gotTrainMatches = (waveTrainMatches != 0);
              } else {
                gotTrainMatches = false;
              }
            } while (gotTrainMatches);
            gotActivatedItems = TriggerActivatedItems();
            if (gotActivatedItems) {
              IEnumerator pcAnim = PostClearAnimation(null);
              while(pcAnim.MoveNext()){
                  yield return null;
              }
            }
          } while (gotActivatedItems);

          // Read before the unmatched pieces are removed.
          wholeTrainMatched = laneController.ActiveTrainFullyMatched();

          IEnumerator killUnmatchedAnim = KillUnmatchedTrainPieces(laneController.ActiveTrain);
          IEnumerator itemSpawnAnim = AnimateItemSpawning(laneController.ActiveTrain, wholeTrainMatched);

          // Both coroutines advance once per frame until neither has work left. A finished
          // coroutine keeps returning false from MoveNext.
          bool killDone = false;
          bool spawnDone = false;
          do {
            killDone = killUnmatchedAnim.MoveNext();
            spawnDone = itemSpawnAnim.MoveNext();
            yield return null;
          } while (killDone || spawnDone);

          {
            IEnumerator moldSpawnAnim = moldTileController.AnimateMoldSpawning(slimeBehavior);
            while (moldSpawnAnim.MoveNext()) {
              yield return null;
            }
          }

          laneController.ResetActiveTrain();
        }

        // The lane cutoff is not resized on the first turn, since no move has been played yet.
        if (!firstRun) {
          laneController.UpdateLaneCutoffSize(wholeTrainMatched);
        }

        if (IsSecretMissionAccomplished()) {
          IEnumerator controlAnim = AnimateKeyAcquisition();
          while (controlAnim.MoveNext()) {
            yield return null;
          }
        }

        // A true result means the section completed or AnimateEndgame took over
        // mainAnimationTrack, so this coroutine stops.
        if (PerformWinLoseCheck()) {
          yield break;
        }

        // Boosters are allowed while the player has control and blocked while a move resolves.
        matchLogic.boosterController.isBusy = false;

        if (OnTrainLaneRefill != null) {
          OnTrainLaneRefill();
        }

        // Train control
        {
          IEnumerator controlAnim = AnimateTrainControl();
          while (controlAnim.MoveNext()) {
            yield return null;
          }
        }

        matchLogic.OnTrainMoveValidated();
        matchLogic.boosterController.isBusy = true;

        // Animation happens only when a train is active and at least one move is queued.
        if (laneController.ActiveTrain != null && sectionTouchController.TrainMoves != null && sectionTouchController.TrainMoves.Count > 0) {

          IEnumerator trainMoveAnim = AnimateTrainMovement(laneController.ActiveTrain);
          while (trainMoveAnim.MoveNext()) {
            yield return null;
          }
        }

        // The touch state and preview are cleared before the next turn starts.
        sectionTouchController.CleanUp();
        matchPreview.HidePreviewOverlay();
        matchLogic.OnTrainMoveFinished();
        
        firstRun = false;
      }
    }

    /// <summary>
    /// Scans rows top to bottom and returns the centre of the first LaneStartPoint cell, or
    /// Vector3.zero when there is none. Every background cell must hold a block, since each is
    /// dereferenced.
    /// </summary>
    public Vector3 GetLaneStartWorldPos() {
      for (int j = 0; j < backgroundLayer.height; j++) {
        for (int i = 0; i < backgroundLayer.width; i++) {
          BgBlock bgBlock = backgroundLayer.bgTiles.GetBlockAt(i, j);
          if (bgBlock.blockInfo.blockType == BgBlockType.LaneStartPoint) {
            return WorldPositionForTileCenter(i, j);
          }
        }
      }
      return Vector3.zero;
    }

    /// <summary>
    /// Sends an empty ClearResult with index -1 so the goal controller re-checks goals without new
    /// clears, then updates the secret-mission state.
    /// </summary>
    void PerformExtraCheckForKeys() {
      var goalController = sectionController.matchLogic.goalController;
      goalController.OnClearTiles(this, new ClearResult(), -1);
      goalController.UpdateSecretMissionState();
    }

    /// <summary>
    /// Both checks always run. Completed section goals notify the section controller. A win or loss
    /// condition re-checks the key and replaces mainAnimationTrack with AnimateEndgame. Returns
    /// true if either fired.
    /// </summary>
    public bool PerformWinLoseCheck() {
      bool proceed = false;

      if (GoalsCompleted) {
        sectionController.OnSectionCompleted();
        proceed = true;
      }

      if (sectionController.matchLogic.CheckWinLoseConditions()) {
        PerformExtraCheckForKeys();
        mainAnimationTrack = AnimateEndgame();
        proceed = true;
      }

      return proceed;
    }

    /// <summary>
    /// Only the tentative key state counts here. IsKeyAcquired also accepts the confirmed state.
    /// </summary>
    private bool IsSecretMissionAccomplished() {
      return sectionController.matchLogic.goalController.CurrentSecretMissionState == GoalController.SecretMissionState.KeyObtainedTentative;
    }

    private bool IsKeyAcquired() {
      var gC = sectionController.matchLogic.goalController;
      UnityEngine.Debug.Log("CurrentSecretMissionState: " + gC.CurrentSecretMissionState);
      return gC.CurrentSecretMissionState == GoalController.SecretMissionState.KeyObtained || gC.CurrentSecretMissionState == GoalController.SecretMissionState.KeyObtainedTentative;
    }

    /// <summary>
    /// If a level tutorial can start, it is configured to highlight the secret-mission widget, and
    /// onTutorialCompleted runs when the tutorial ends. Otherwise the callback runs at once.
    /// </summary>
    public void ShowKeyAcquisitionTutorial(UnityAction onTutorialCompleted) {
      MatchLogic matchLogic = sectionController.matchLogic;
      HudLogic hudLogic = sectionController.matchLogic.HudCanvasLogic;
      Game.Tutorial.TutorialController tutorialController = matchLogic.tutorialController;
      if (tutorialController.TryBeginLevelTutorial()) {
        tutorialController.onTapZoneClicked = delegate {};
        tutorialController.onTutorialCompleted = onTutorialCompleted;
        CanvasLogic tutorialUI = matchLogic.tutorialUI;

        TutorialCanvasLogic.TutorialCanvasModel tutorialCanvasModel = tutorialUI.GetCurrentCanvas().GetComponent<TutorialCanvasLogic>().Model;
        var tutorialLayer = hudLogic.gameObject.layer;
        Camera tutorialCamera = UIManager.Instance.FindUICameraForLayer(tutorialLayer);
        tutorialCanvasModel.tutorialMaskMat = matchLogic.secretMissionButtonVignetteMaskMat;
        tutorialCanvasModel.tutorialMaskTarget = hudLogic.GetSecretMissionTransform();
        tutorialCanvasModel.tutorialMaskRadius = 1.8f;
        tutorialCanvasModel.tutorialMaskTargetCamera = tutorialCamera;
        tutorialCanvasModel.tapZoneTarget = hudLogic.GetSecretMissionTransform();
        tutorialCanvasModel.tapZoneArea = 5f;
        tutorialCanvasModel.tapHandOffsetFromMask = 0.5f;
        tutorialCanvasModel.tapHandSize = 1.2f;

        tutorialUI.GetCurrentCanvas().GetComponent<TutorialCanvasLogic>().Initialize();

        tutorialUI.gameObject.SetActive(true);
      }
      else if (onTutorialCompleted != null) {
        onTutorialCompleted();
      }
    }

    /// <summary>
    /// Shows the key fireworks canvas once and waits for its onFinish, which also updates the HUD
    /// widget. On the level that has the key tutorial, it then waits for that tutorial to complete.
    /// </summary>
    private IEnumerator AnimateKeyAcquisition() {
      var hudCanvasLogic = sectionController.matchLogic.HudCanvasLogic;
      GoalController goalController = sectionController.matchLogic.goalController;

      if (fireworksAlreadySpawned)
        yield break;

      UnityEngine.Object prefab = sectionController.matchLogic.fireworksPrefab;
      bool proceed = false;
      UIManager uiManager = UIManager.Instance;

      var winKeyCanvas = uiManager.SpawnCanvasLogic(sectionController.matchLogic.fireworksPrefab, new WinKeyCanvasLogic.WinKeyCanvasModel()
      {
        onFinish = delegate
        {
          proceed = true;
          hudCanvasLogic.OnKeyObtained();
          hudCanvasLogic.UpdateSecretMissionWidget(false);
        }
      });
      // Busy-waits one frame at a time until the canvas reports it has finished.
      while (!proceed) { yield return null; }
      fireworksAlreadySpawned = true;
      uiManager.DestroyCanvas(winKeyCanvas);

      int levelIdxWithKeyTutorial = StaticGameData.levelIdxWithKeyTutorial;
      bool tutorialProceed = sectionController.matchLogic.globalLevelIdx != levelIdxWithKeyTutorial;
      if (!tutorialProceed) {
        ShowKeyAcquisitionTutorial(() => { tutorialProceed = true; });
      }
      while (!tutorialProceed) {
        yield return null;
      }
    }
    private IEnumerator Delay() {
      yield return new UnityEngine.WaitForSeconds(10);
    }

    /// <summary>
    /// Disables HUD input and waits for any configured tutorial to finish. A win plays the key
    /// animation if needed, runs HandleLevelCompletion and records the level end. A loss with goals
    /// unfinished offers more moves when the player is out of them, and either resumes play or
    /// posts results. When the game is not won but goals are completed, neither branch runs.
    /// </summary>
    private IEnumerator AnimateEndgame() {
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      ScoringPrefs scoringPrefs = sectionController.matchLogic.scoringPrefs;
      ScoreController scoreController = sectionController.matchLogic.scoreController;

      sectionController.matchLogic.HudCanvasLogic.SetActiveCanvasGroupsInteractable(false);

      Game.Tutorial.TutorialController tutorialCtrl = sectionController.matchLogic.tutorialController;
      if (tutorialCtrl != null && (int)sectionController.matchLogic.gamePrefs.tutorialType != (int)Game.Tutorial.TutorialType.None) {
        while (!tutorialCtrl.TutorialCompleted())
          yield return null;
      }

      if (scoreController.gameWon) {

        // Pass a dummy loss flag to OnKeyFinish for the result screen 
        // (bail out before the regular fireworks; we don't want them to pop up twice)
        if (IsSecretMissionAccomplished()) {
          IEnumerator controlAnim = AnimateKeyAcquisition();
          while (controlAnim.MoveNext()) {
            yield return null;
          }
          // The key tutorial level gets an extra 2 s before the completion sequence.
          if (sectionController.matchLogic.globalLevelIdx == StaticGameData.levelIdxWithKeyTutorial) {
            var extraDelay = new WaitTweener().SetDuration(2);
            while (!extraDelay.IsDone) {
              yield return null;
              extraDelay.Update();
            }
          }
        }
        IEnumerator anim = HandleLevelCompletion();
        while(anim.MoveNext()){
          yield return null;
        }
        PlayerStatsController.Get().OnLevelEnd(sectionController.matchLogic);
      } else if (!GoalsCompleted) {
        // "Out of moves" requires a move limit above 0 and exactly 0 moves left. Other losses go
        // straight to the results.
        bool outOfMoves = gamePrefs.maxMovesTotal > 0 && sectionController.matchLogic.trainMovesLeft == 0;
        if (outOfMoves) {
          // PLAYER STATS CONTROLLER: Level Out of moves
          PlayerStatsController.Get().OnOutOfMoves(sectionController.matchLogic);

          bool returnToGame = false;
          bool proceed = false;
          int numMovesToRestore = 0;
          int numDudesToRestore = 0;
          string levelGoalString = sectionController.GetCurrentLevelStatus();
          string sectionGoalString = sectionController.GetCurrentSectionStatus();
          
          UIManager uiManager = UIManager.Instance;
          
          CanvasLogic moreMovesDialog = uiManager.SpawnCanvasLogic(sectionController.matchLogic.buyMoreMovesLandscapePrefab, null);
          MoreMovesCanvasLogic movesMovesCanvasLogic = moreMovesDialog.GetComponent<MoreMovesCanvasLogic>();
          MoreMovesCanvasLogic.MoreMovesModel moreMovesModel = new MoreMovesCanvasLogic.MoreMovesModel();
          moreMovesModel.sectionController = sectionController;
          moreMovesModel.ranOutMessage = StringUtility.Translate("OutOfMovesRemaining");
          moreMovesModel.onClickClose = delegate () { proceed = true; };
          HudLogic hudLogic = sectionController.matchLogic.HudCanvasLogic;
          hudLogic.SetActiveCanvasGroupsInteractable(false);

          if (outOfMoves) {
            // The bought moves are capped at five and at the level's move limit. A limit of 3
            // offers 3.
            int restorable = Mathf.Min(gamePrefs.maxMovesTotal, 5);
            moreMovesModel.topPanelMessage = StringUtility.Translate("BuyMoreMovesTopMessageMoves");
            moreMovesModel.buttonText = GetMoreMovesString(restorable);
            moreMovesModel.onClickBuy = delegate () { 
              proceed = true;
              numMovesToRestore = restorable;
              returnToGame = true;
            };
            
            // With an active streak, a streak-loss panel is shown over the dialog and removes
            // itself when it finishes.
            if (StaticGameData.CurrentProgressData.currentStreakInfo != null) {
              GameObject prefab = uiManager.UIPrefabs[UIPrefabKey.StreakLose];
              CanvasLogic layout = uiManager.SpawnCanvasLogic(prefab);
              layout.SetModelAndInitialize(new StreakLoseCanvasLogic.StreakLoseModel()
              {
                onFinishCallback = delegate ()
                {
                  uiManager.DestroyCanvas(layout);
                }
              }
              );
            }
          }
          
          moreMovesDialog.SetModelAndInitialize(moreMovesModel);
          while (!proceed) {
            yield return null;
          }
          uiManager.DestroyCanvas(moreMovesDialog);
          hudLogic.SetActiveCanvasGroupsInteractable(true);
          // Moves come back one at a time over half a second in total. Five moves take 0.1 s each.
          if (returnToGame) {
            if (numMovesToRestore > 0) {
              float delay = (0.5f/numMovesToRestore);
              StaticGameData.FMODManager.TriggerEvent("event:/HUD/Moves_Restore", true);
              for (int i = 0; i < numMovesToRestore; i++) {
                ++sectionController.matchLogic.trainMovesLeft;
                sectionController.matchLogic.RefreshMovesDisplay();
                var waiter = new WaitTweener().SetDuration(delay);
                while (!waiter.IsDone) {
                  yield return null;
                  waiter.Update();
                }
              }
            } 

            if (numDudesToRestore > 0) {
              float delay = (0.5f/numDudesToRestore);
              StaticGameData.FMODManager.TriggerEvent("event:/HUD/Moves_Restore", true);
              for (int i = 0; i < numDudesToRestore; i++) {
                ++sectionController.matchLogic.laneSupplyLeft;
                sectionController.matchLogic.UpdateLaneSupply();
                var waiter = new WaitTweener().SetDuration(delay);
                while (!waiter.IsDone) {
                  yield return null;
                  waiter.Update();
                }
              }
            }
            // A fresh lane game replaces this endgame track, and yield break ends the endgame.
            mainAnimationTrack = AnimateLaneGame();
            yield break;
          }
      
          if(MusicController.Get() != null)
            MusicController.Get().Stop(MusicController.MusicType.Game); // Stop gameplay music
            
        }
        // Reached after closing the dialog, or directly for a loss that was not caused by running
        // out of moves.
        PostGameResults();
        sectionController.matchLogic.SpawnResultsDialog(false);
        // PLAYER STATS CONTROLLER: On Level End
        PlayerStatsController.Get().OnLevelEnd(sectionController.matchLogic);

      }
    }

    /// <summary>
    /// With later stages left in the sequence, it moves to the next stage and stops. Otherwise it
    /// runs the finale: the exclamation banner, leftover moves turned into items, explosion of
    /// every item, result posting, reward notifications, then the results dialog, or a direct exit
    /// on global level 0.
    /// </summary>
    private IEnumerator HandleLevelCompletion() {
      GameLevelSequence gameLevelSequence = sectionController.matchLogic.gameLevelSequence;
      // Example: three stage infos with the active ID at 1 move on; with the ID at 2 this is the
      // last stage.
      if (gameLevelSequence.gameLevelInfos.Count - 1 > gameLevelSequence.activeGameLevelID) {
        sectionController.matchLogic.TransitionToNextLevelStage();
        yield break;
      }

      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      ScoringPrefs scoringPrefs = sectionController.matchLogic.scoringPrefs;
      ScoreController scoreController = sectionController.matchLogic.scoreController;

      // End-game delays replace the normal propagation timing for the explosion phase.
      // AnimateLaneGame resets them if play resumes.
      sectionController.matchLogic.SetPropagationDelays(
        gamePrefs.gameEndItemExplosionSpreadDelay, 0, 0);
        sectionController.matchLogic.SetPostClearAnimsDelay(
        gamePrefs.gameEndDelayBetweenExplosions);

      // Refill is disabled so cleared cells stay empty, and chain reactions are disabled so
      // OnClear does not trigger items during the finale.
      refillDisabled = true;
      itemChainReactionsDisabled = true;
      
      // Stop music from game level
      if(MusicController.Get() != null)
        MusicController.Get().Stop(MusicController.MusicType.Game);

      // "EXCLAMATION POINT!"
      {
        MatchLogic matchLogic = sectionController.matchLogic;
        bool proceed = false;
        UIManager uiManager = UIManager.Instance;
        // Waits until the exclamation canvas calls onFinish.
        matchLogic.exclamationUI.gameObject.SetActive(true);
        matchLogic.exclamationUI.GetCurrentCanvas().GetComponent<ExclamationCanvasLogic>().ShowUp();
        matchLogic.exclamationUIModel.onFinish = () => proceed = true;
        while (!proceed) { yield return null; }

      }
      sectionController.matchLogic.exclamationUI.gameObject.SetActive(false);

      //"EXTRA MOVES"
      {
        IEnumerator anim = SpawnItemsForLeftoverMoves();
        while (anim.MoveNext()) {
          yield return null;
        }
      }

      // Trigger items
      {
        IEnumerator anim = ExplodeLeftoverItems();
        while (anim.MoveNext()) {
          yield return null;
        }
      }

      int movesLeft = gamePrefs.maxMovesTotal > 0 ? sectionController.matchLogic.trainMovesLeft : 0;
      PostGameResults();
      
      var rewardManager = Rewards.ADRewardManager.Get();
      var eventsToCheck = new List<Rewards.ADRewardEventType>();
      eventsToCheck.Add(Rewards.ADRewardEventType.StarGained);
      eventsToCheck.Add(Rewards.ADRewardEventType.KeyAcquired);
      eventsToCheck.Add(Rewards.ADRewardEventType.PropertyValueIncreased);
      
      {
        IEnumerator rewardNofication = rewardManager.CheckRewardNoficationEvents(eventsToCheck);
        while (rewardNofication.MoveNext()) {
          yield return null;
        }
      }  //show star gained
      
      if (sectionController.matchLogic.globalLevelIdx == 0) {
        sectionController.matchLogic.OnResultsScreenQuit(); // Don't show result screen on tutorial level, just exit
      }
      else {
        sectionController.matchLogic.SpawnResultsDialog(true);
      }
    }

    /// <summary>
    /// Turns each remaining move into a line bomb on a random free cell, capped at the number of
    /// free cells. Each spawn is delayed by its order times leftoverMoveItemSpawnDelay and revealed
    /// by its callback. The coroutine waits until every spawn animation has finished.
    /// </summary>
    private IEnumerator SpawnItemsForLeftoverMoves() {
      MatchLogic matchLogic = sectionController.matchLogic;
      GamePrefs gamePrefs = sectionController.matchLogic.gamePrefs;
      int itemsToSpawn = sectionController.matchLogic.trainMovesLeft;
      int itemsSpawned = 0;
      List<Tweener> allSpawnAnimations = new List<Tweener>();

      // Reservoir sample compatible Durstenfeld's with rejection for empty spot
      int maxItemsToSpawn = 0;
      List<Vector2> coordPairs = new List<Vector2>();
      for (int j = 0; j < sectionTileGrid.height; j++) {
        for (int i = 0; i < sectionTileGrid.width; i++) {
          if (CanSpawnItemAt(i + sectionTileGrid.offsetX, j + sectionTileGrid.offsetY)) {
            ++maxItemsToSpawn;
            coordPairs.Add(new Vector2(i + sectionTileGrid.offsetX, j + sectionTileGrid.offsetY));
          }
        }
      }
      // Example: seven moves with four free cells spawns four items.
      itemsToSpawn = Mathf.Min(itemsToSpawn, maxItemsToSpawn);
      while (itemsToSpawn > 0) {
        int index = UnityEngine.Random.Range(0, coordPairs.Count);
        Vector2 xyPos = coordPairs[index];
        int x = (int)xyPos.x;
        int y = (int)xyPos.y;
        // Even x gives a vertical bomb and odd x a horizontal one, unless a bomb rule overrides
        // it.
        BgBlockType itemType = BgBlockType.ItemHBomb;
        if (x % 2 == 0) {
          itemType = BgBlockType.ItemVBomb;
        }
        if (gamePrefs.bombSpawnBasedOnProbability) {
          float randomNumber = UnityEngine.Random.Range(0f, 1f);
          // A roll of exactly 0 never makes a bomb; any other roll at or below the probability
          // does.
          if (randomNumber != 0 && randomNumber <= gamePrefs.bombSpawnProbability) {
            itemType = BgBlockType.ItemBomb;
          }
        } else if (gamePrefs.bombSpawnIsPeriodic) {
          float spawnFrequency = gamePrefs.bombSpawnEveryNSpawn;
          // Periodic mode makes the Nth, 2Nth and later spawns bombs. With N = 3 these are spawn
          // counts 3 and 6, that is itemsSpawned 2 and 5.
          if ((itemsSpawned + 1) % spawnFrequency == 0) {
            itemType = BgBlockType.ItemBomb;
          }
        }

        BgBlock generatedBlock;
        // The result is not checked, because every cell in coordPairs passed CanSpawnItemAt, which
        // applies the same test.
        TrySpawnItemAt(x, y, itemType, out generatedBlock);

        WaitTweener delayTweener = new WaitTweener(itemsSpawned * matchLogic.leftoverMoveItemSpawnDelay);
        SequenceTweener spawnAnimation = new SequenceTweener(delayTweener);
        delayTweener.SetOnFinish(GetSpawnItemForLeftoverMoveCallback(generatedBlock, spawnAnimation));

        // The item is hidden until its falling-star animation reveals it.
        generatedBlock.spriteObj.gameObject.SetActive(false);

        allSpawnAnimations.Add(spawnAnimation);

        ++itemsSpawned;
        --itemsToSpawn;
        // Removing the used cell means the same cell is not drawn twice.
        coordPairs.RemoveAt(index);
      }
      if (itemsSpawned > 0) {
        MultiTweener allAnimationTweener = new MultiTweener(allSpawnAnimations);
        if (allAnimationTweener != null) {
          while (!allAnimationTweener.IsDone) {
            yield return null;
            allAnimationTweener.Update();
          }
        }
      }
    }

    /// <summary>
    /// When fired, it spends one move, shows the leftover-move points and appends a falling-star
    /// animation to the sequence that fired it. That animation plays only if SequenceTweener picks
    /// up entries added to its tweens list after it started.
    /// </summary>
    private Tweener.Callback GetSpawnItemForLeftoverMoveCallback(BgBlock generatedBlock, SequenceTweener spawnTweener) {
      Tweener.Callback callback = delegate () {
        MatchLogic matchLogic = sectionController.matchLogic;
        GamePrefs gamePrefs = matchLogic.gamePrefs;
        matchLogic.ForceMovesDecrease();
        matchLogic.scoreController.PopupScoreLabel(generatedBlock.x, generatedBlock.y,
            new ScoreInfo(gamePrefs.awardPointsForLeftoverMove, 0), Color.black);
        Tweener fallingStarAnimation = GetFallingStarAnimation(generatedBlock.spriteObj, generatedBlock.spriteObj.transform.localPosition, false);
        spawnTweener.tweens.Add(fallingStarAnimation);
      };
      return callback;
    } 

    /// <summary>
    /// Repeatedly picks one random clearable item and fires it, along with every chain it causes,
    /// until none remain. Then it regenerates the board once, sparkles the empty grid cells and
    /// waits out the end delay. The loop ends only when fired items leave the item overlay or stop
    /// being clearable.
    /// </summary>
    private IEnumerator ExplodeLeftoverItems() {
      OverlayTileLayer itemOverlay = backgroundLayer.overlays[
        backgroundLayer.GetOverlayIndexForLayerType(OverlayTileLayerType.Item)];
      bool foundItemsToActivate = false;
      bool firstRun = true;

      do {
        FXManager.Get().SetChainReactionCounter(-1);
        foundItemsToActivate = false;

        // Kept in a field so PostClearAnimation can see that items are pending and skip
        // regeneration during the chain.
        leftoverItemsToActivate = new List<int[]>(32);

        for (int j = 0; j < backgroundLayer.height; j++) {
          for (int i = 0; i < backgroundLayer.width; i++) {
            BgBlock itemBlock = itemOverlay.GetBlockAt(i, j);
            if (itemBlock != null && itemBlock.blockInfo.clearableItem) {
              leftoverItemsToActivate.Add(new int[2] {
                  i, j
                });
            }
          }
        }
        foundItemsToActivate = leftoverItemsToActivate.Count > 0;

        if (foundItemsToActivate) {
          if (firstRun == true) {
            firstRun = false;
            StaticGameData.FMODManager.TriggerEvent("event:/UI/Win_Explode_All_items", false);
          }

          // Only one item is activated per scan. Others go off through chains or later scans.
          int randItemIdx = UnityEngine.Random.Range(0, leftoverItemsToActivate.Count);
          int[] randItem = leftoverItemsToActivate[randItemIdx];
          AddActivatedItem(randItem[0], randItem[1], itemOverlay);

          bool gotActivatedItems = false;
          do {
            // Each round starts from an empty match list and reset checks, so matches from the
            // previous round are not replayed.
            sectionTileGrid.matchInfoList.Clear();
            sectionTileGrid.ResetCheckedTiles(true);
            waveTrainMatches = 0;
            waveDirectMatches = 0;
            waveIndirectMatches = 0;
            gotActivatedItems = TriggerActivatedItems();
            if (gotActivatedItems) {
              IEnumerator pcAnim = PostClearAnimation(null);
              while(pcAnim.MoveNext()){
                yield return null;
              }
            }
          } while (gotActivatedItems);
        }
      } while (foundItemsToActivate);

      // An empty list lets the next PostClearAnimation regenerate normally.
      leftoverItemsToActivate.Clear();

      // Check post explosions delay
      WaitTweener explosionsEndDelay = new WaitTweener(sectionController.matchLogic.gamePrefs.gameEndExplosionsEndDelay);

      {
        // The board is regenerated once after all explosions, with refill still disabled.
        IEnumerator regenAnim = PerformBoardRegen();
        while (regenAnim.MoveNext()) {
          yield return null;
        }
      }

      // Looks pointless but is used to activate end game clear sparkles
      for (int j = 0; j < sectionTileGrid.height; j++) {
        // Every grid cell that is now empty (-1) and is a TileGridSquare gets a sparkle.
        for (int i = 0; i < sectionTileGrid.width; i++) {
          int levelX = i + sectionTileGrid.offsetX;
          int levelY = j + sectionTileGrid.offsetY;

          if (sectionTileGrid.GetTileAt(i, j) == -1 && IsTileGridSquare(levelX, levelY)) {
            FXManager.Get().SpawnCleanTileSparkle(gridTransform, levelX, levelY);
          }
        }
      }
      
      // Finish explosion animations
      while (!explosionsEndDelay.IsDone) {
        // The end delay tween only counts from its first Update, so it starts timing after the
        // regeneration and sparkles.
        yield return null;
        explosionsEndDelay.Update();
      }
    }

    /// <summary>
    /// Runs only when a level progress key is set. It fills a result record, where the key needs
    /// both a win and an acquired key, and reports a newly unlocked key. A win starts a streak and
    /// a loss discards it. It then fetches the gift inventory and posts the result.
    /// </summary>
    private void PostGameResults() {
      // Enqueue current play event to request results.
      if (StaticGameData.currentLevelProgressKey != null) {
        ScoreController scoreController = sectionController.matchLogic.scoreController;
        GameResultData gameResultData = new GameResultData();
        gameResultData.gameWon = scoreController.gameWon;
        gameResultData.score = scoreController.score;
        gameResultData.stars = scoreController.numStars;
        gameResultData.key = scoreController.gameWon && IsKeyAcquired();
        Debug.Log("Victory: " + scoreController.gameWon + " Checking if player should recive the key: " + gameResultData.key);

        // SAVE STREAK? 
        var currentlevelProgressKey = StaticGameData.currentLevelProgressKey;
        if (currentlevelProgressKey != null && gameResultData.gameWon) {
          LevelProgressData levelProgress = StaticGameData.CurrentProgressData.levelProgress[currentlevelProgressKey];
          // The key is reported only when the stored progress has no key yet and this result
          // brings one.
          if (levelProgress != null && !levelProgress.key && gameResultData.key) { // if this level result included unlocking a key, report it
            PlayerStatsController.Get().OnKeyAcquired(sectionController.matchLogic);
          }
          int globalLevelIdx = sectionController.matchLogic.globalLevelIdx;
          StaticGameData.CurrentProgressData.TryInitiateStreak(globalLevelIdx);

        }

        // If no win, just discard current streak
        if (!gameResultData.gameWon)
          StaticGameData.CurrentProgressData.DiscardCurrentStreak();

        GiftingManager.Instance.FetchInventory();
        StaticGameData.PostGameResultData(gameResultData);
      }

    }

    /// <summary>
    /// Gives control to the player until a move is validated. Train mode yields each frame, raises
    /// drag or refill events, steps the path display and leaves once the move is validated and the
    /// path display is done. Booster mode runs the current booster each frame and falls back to
    /// Train when none is left.
    /// </summary>
    private IEnumerator AnimateTrainControl() {
      trainControlEnabled = true; // This is only when we can interact
      currentControlMode = ControlMode.Train;
      while (currentControlMode != ControlMode.None) {
        if (currentControlMode == ControlMode.Train) {
          yield return null;
          var draggedTrain = sectionTouchController.CurrentDragTarget;
          if (draggedTrain != null) {
            if (OnTrainDrag != null) { OnTrainDrag(); }
          } else {
            if (OnTrainLaneRefill != null) { OnTrainLaneRefill(); }
          }
          pathDotDisplayModule.Update();
          // Both conditions are needed, so the path display finishes before the move is animated.
          if (sectionTouchController.ValidateTrainMove && pathDotDisplayModule.IsDone) {
            break;
          }
        }

        // With no current booster, the mode reverts to Train at once.
        if (currentControlMode == ControlMode.Booster) {
          var boosterController = sectionController.matchLogic.boosterController;
          if (boosterController.CurrentBooster != null) {
            yield return null;
            boosterController.ExecuteCurrentBooster();
            if (boosterController.CurrentBooster == null) {
              currentControlMode = ControlMode.Train;
            }
          } else {
            currentControlMode = ControlMode.Train;
          }
        }
      }

      // Leaving through the Train branch activates the lane's train if none is active. If the mode
      // was set to None elsewhere, no train is activated.
      if (currentControlMode == ControlMode.Train && laneController.ActiveTrain == null) {
        laneController.ActivateCurrentLaneTrain();
      }

      // The mode and control flag are cleared so touch handling stops while the move resolves.
      currentControlMode = ControlMode.None;
      trainControlEnabled = false;
    }

    /// <summary>
    /// Logs one line per match with its total and train match counts.
    /// </summary>
    private void DebugDumpMatchInfos() {
      string debugStr = string.Empty;
      int numMatchInfos = 0;
      int i = 1;
      foreach (MatchInfo matchInfo in sectionTileGrid.matchInfoList) {
        debugStr += "Grid " + i + ": " + matchInfo.NumMatches + " matches (" +
          matchInfo.numTrainMatches + " train)\n";

        ++numMatchInfos;
      }
      Debug.Log(numMatchInfos + " match entries:\n" + debugStr);
    }

    /// <summary>
    /// False when the section has no goals, so an empty goal list never completes a section.
    /// Otherwise true only when every goal is achieved.
    /// </summary>
    public bool GoalsCompleted {
      get {
        if (SectionGoals.Count == 0) {
          return false;
        }
        foreach (Goal goal in SectionGoals) {
          if (!goal.Achieved) {
            return false;
          }
        }
        return true;
      }
    }

    /// <summary>
    /// Joins the non-null goal statuses with newlines and returns null when there are none.
    /// </summary>
    public string GetFriendlyStatusString() {
      string report = string.Empty;
      foreach (Goal goal in SectionGoals) {
        string idealGoalStatus = goal.GetFriendlyStatusString();
        if (idealGoalStatus != null) {
          if (report.Length > 0) {
            report += "\n";
          }
          report += idealGoalStatus;
        }
      }
      if (report.Length > 0) { 
        return report; 
      }
      return null;
    }

    /// <summary>
    /// Uses the singular wording for exactly one move. The key-loss warning is added while the key
    /// is only tentative.
    /// </summary>
    public string GetMoreMovesString(int amount) {
      var localizedText = StringUtility.Translate("BuyMoreMovesPlusMoves", amount, StringUtility.Translate(amount == 1 ? "BuyMoreMovesMoveSingular" : "BuyMoreMovesMovePlural"));

      if (sectionController.matchLogic.goalController.CurrentSecretMissionState == GoalController.SecretMissionState.KeyObtainedTentative) {
        return localizedText + " " + StringUtility.Translate("BuyMoreMovesMoveKeyLossWarning");
      }

      return localizedText;
    }

    // SCORING

    public class ScoreInfo {
      /// <summary>
      /// score accumulates across additions; scoreLevel holds the chain depth of the latest
      /// addition.
      /// </summary>
      public int score;
      public int scoreLevel;
      public ScoreInfo(int score, int scoreLevel) {
        this.score = score;
        this.scoreLevel = scoreLevel;
      }
    }

    /// <summary>
    /// Converts to the level index used by PopupAccumulatedScoreLabel.
    /// </summary>
    public void AddScoreToTile(int i, int j, int amount, int scoreLevel) {
      AddScoreToTile(i + j * backgroundLayer.width, amount, scoreLevel);
    }

    /// <summary>
    /// Zero amounts are ignored. Example: 10 at depth 0 then 20 at depth 1 leaves 30 at level 1.
    /// </summary>
    public void AddScoreToTile(int idx, int amount, int scoreLevel) {
      if (amount == 0) { return; }

      if (accumulatedScores.ContainsKey(idx)) {
        accumulatedScores[idx].score += amount;
        accumulatedScores[idx].scoreLevel = scoreLevel;
      } else {
        accumulatedScores.Add(idx, new ScoreInfo(amount, scoreLevel));
      }
    }

    /// <summary>
    /// Removes the entry after showing it, so each accumulation pops only once. Later clears of the
    /// same cell start a new total.
    /// </summary>
    public void PopupAccumulatedScoreLabel(int i, int j) {
      ScoreController scoreController = sectionController.matchLogic.scoreController;
      int idx = i + (j * backgroundLayer.width);
      if (accumulatedScores.ContainsKey(idx)) {
        scoreController.PopupScoreLabel(i, j, accumulatedScores[idx], Color.black);
        accumulatedScores.Remove(idx);
      }
    }

    public MatchPreview MatchPreview {
      get { return matchPreview; }
    }

    public PathDotDisplayModule PathDotDisplayModule {
      get { return pathDotDisplayModule; }
    }

    public TrainMatchPreviewer TrainMatchPreviewer {
      get { return trainMatchPreviewer; }
    }
    
    public bool TrainControlEnabled {
      get { return trainControlEnabled; }
    }

    /// <summary>
    /// Passes the pause state on to the lanes.
    /// </summary>
    public void NotifyPausedState(bool value) {
      laneController.NotifyPauseState(value);
    }

    /// <summary>
    /// Resolves the board after a booster outside the normal turn. It runs one pass on the current
    /// matchInfoList, then fires activated items in rounds, resetting the match list, checked tiles
    /// and wave counters after each round, and finally checks win or loss. A true result from that
    /// check has already swapped in AnimateEndgame.
    /// </summary>
    public IEnumerator AnimateResolveBoard(){

      // Check for a regular match in case we consumed a booster that can trigger a clear. 
      bool gotActivatedItems = false;
      {
        // The first pass runs even if the booster produced no match, and then it only regenerates
        // the board.
        IEnumerator pcAnim = PostClearAnimation(null);
        while(pcAnim.MoveNext()){
          yield return null;
        }
      }
      do
      {
        gotActivatedItems = TriggerActivatedItems();
        
        if (gotActivatedItems)
        {
          IEnumerator pcAnim = PostClearAnimation(null);
          while(pcAnim.MoveNext()){
            yield return null;
          }
        }

        sectionTileGrid.matchInfoList.Clear();
        sectionTileGrid.ResetCheckedTiles(true);
        waveTrainMatches = 0;
        waveDirectMatches = 0;
        waveIndirectMatches = 0;
      } while (gotActivatedItems);
      PerformWinLoseCheck();
    }

    /// <summary>
    /// Closes any tutorial, forces the secret mission, signals a win and installs the endgame
    /// track.
    /// </summary>
    public void DEBUGFakeWin() {
      var tutorialCtrl = sectionController.matchLogic.tutorialController;
      if (tutorialCtrl != null) tutorialCtrl.CloseTutorial();
      var goalController = sectionController.matchLogic.goalController;
      goalController.DEBUGForceSecretMissionCompletion();
      sectionController.matchLogic.scoreController.SignalEndgame(true, "Cheater!");
      mainAnimationTrack = AnimateEndgame();
    }
  }
}

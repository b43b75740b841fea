/*
 * Runs a configured tutorial as a sequence of nodes: each node sets up the tutorial canvas,
 * vignette, guiding hand, tile overlays, booster panel or narrator character, then either advances
 * by itself or waits for a tap, a train move, a booster or a gift. A tutorial starts through
 * TryBeginLevelTutorial or TriggerTutorial, which load a shared configuration prefab, pick the
 * sequence for the tutorial type and call BeginTutorial. ActivateNode dispatches on the node type,
 * and ActivateNextNode closes the tutorial once the sequence hands back the same node again. For
 * level tutorials, hand paths and focus overlays are parsed from per-player layers of the current
 * level section, and the match queries AllowTrainDragAt, ShouldCancelMinionRelease and the
 * colour-restriction methods to keep play on the scripted path. Update must run every frame to
 * drive the hand, the overlays and the delay, focus, vignette and tap-delay tweens.
 */
using System.Collections.Generic;
using System.Linq;
using App;
using App.UI;
using Game.Boosters;
using Game.Social;
using Game.Tiles;
using Game.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Util;
using Util.Tweens;

namespace Game.Tutorial
{
    public class TutorialController : MatchLogicComponent
    {
        /// <summary>
        /// Resources path of the prefab that holds the TutorialConfig component;
        /// LoadTutorialConfiguration instantiates it at most once while the static field is set.
        /// </summary>
        private const string tutorialConfigurationPrefabPath = "Prefabs/Tutorial/TutorialConfigs";

        /// <summary>
        /// Canvas the tutorial draws on; SetTutorialCanvas binds its continue and tap-zone
        /// callbacks, so assign it through that method rather than directly.
        /// </summary>
        public TutorialCanvasLogic tutorialCanvas;

        /// <summary>
        /// Static, so one instantiated configuration is shared by every controller; Cleanup
        /// destroys its GameObject.
        /// </summary>
        private static TutorialConfig tutorialConfig;
        private TutorialType activeTutorialType;
        private TutorialSequence activeSequence;
        /// <summary>
        /// tutorialStarted and tutorialCompleted together define TutorialInProgress: started and
        /// not yet completed.
        /// </summary>
        private bool tutorialStarted;
        private bool tutorialCompleted;

        private TutorialHandController tutorialHandCtrl;
        /// <summary>
        /// Keyed by player index 0 to 3: the world-space centres of that player's tutorial path,
        /// ordered from the lane start by walking adjacent tiles.
        /// </summary>
        private Dictionary<int, List<Vector3>> handPaths;
        /// <summary>
        /// Keyed by player index: the tile indices (x + y * width) of that player's path, in
        /// row-major scan order, used to validate drags and finished moves.
        /// </summary>
        private Dictionary<int, List<int>> handPathIndices;
        private Dictionary<int, TutorialHandOverlay> handPathOverlays;
        /// <summary>
        /// Per-player overlays built from the focus layer; node.focusElementID selects one of them
        /// in TileFocus and NumberOverlay nodes.
        /// </summary>
        private Dictionary<int, TutorialHandOverlay> focusOverlays;
        /// <summary>
        /// Single-tile overlay on the first lane start, created only when the sequence contains a
        /// BoosterHandActivation node.
        /// </summary>
        private TutorialHandOverlay boosterOverlay;
        private Tweener nextNodeDelayTween;
        /// <summary>
        /// Recreated on every node activation; while it runs, taps are ignored, and Update drops it
        /// to null once it is done.
        /// </summary>
        private Tweener infoBubbleTapDelayTweener;
        private Tweener uiFocusTween;
        private Tweener mainVignetteTween;

        private bool levelTutorial = false;
        private bool paused;
        
        private GameObject activeCharacter;
        private CharacterAnimationPreset activePreset;

        /// <summary>
        /// Counts every successful ActivateNode call, including nodes activated recursively by
        /// nodes that advance on their own.
        /// </summary>
        private int nodesActivated = 0;

        /// <summary>
        /// While true, text and animation nodes leave the main vignette focused on the grid instead
        /// of moving it to the character.
        /// </summary>
        private bool tileFocused;

        public UnityAction onTapZoneClicked;
        public UnityAction onTutorialCompleted;
        public UnityAction<TutorialNode> onNodeActivated;

        /// <summary>
        /// Set by an InfoTextNoTap node that cannot advance yet because the canvas main animation
        /// is running; Update consumes it and advances.
        /// </summary>
        private bool pendingNodeSwitch = false;
        /// <summary>
        /// Raised by a NumberOverlay node and lowered by NumberOverlayHide; only exposed here, not
        /// read by this controller.
        /// </summary>
        public bool firstCharacterAnimationLock = false;

        /// <summary>
        /// A non-null match logic marks this as a level tutorial, which enables the hand
        /// controller, the booster panel handling and the overlays.
        /// </summary>
        public TutorialController(MatchLogic matchLogic, TutorialCanvasLogic tutorialCanvas)
            : base(matchLogic)
        {
            levelTutorial = (matchLogic != null) ? true : false;

            SetTutorialCanvas(tutorialCanvas);
            // Starting as completed keeps TutorialInProgress false, and OnContinue inert, until a
            // tutorial actually begins.
            tutorialCompleted = true;
            this.firstCharacterAnimationLock = false;
        }

        /// <summary>
        /// Only level tutorials can start automatically; for others this returns false without
        /// checking anything.
        /// </summary>
        public bool TryBeginLevelTutorial()
        {
            if (levelTutorial)
            {
                return CheckForTutorialLevel();
            }
            return false;
        }

        /// <summary>
        /// Starts the given tutorial type on demand; nothing happens if the configuration prefab
        /// cannot be loaded, and a type with no matching sequence leaves activeSequence unchanged.
        /// </summary>
        public void TriggerTutorial(TutorialType tutorialType, bool initHandPaths = false)
        {
            if (LoadTutorialConfiguration())
            {
                activeTutorialType = tutorialType;
                if (initHandPaths)
                {
                    // Hand paths are only needed for nodes that use the grid; without them, hand
                    // and focus nodes have no dictionaries to read.
                    InitHandPaths();
                }
                tutorialCompleted = false;
                BeginTutorial();
            }
        }

        /// <summary>
        /// Rebinds the canvas callbacks to this controller and resets the vignette focus to the
        /// grid; used at construction and when a restarted level supplies a new canvas.
        /// </summary>
        private void SetTutorialCanvas(TutorialCanvasLogic tutorialCanvas)
        {
            this.tutorialCanvas = tutorialCanvas;
            this.tutorialCanvas.OnContinueClicked = OnTutorialCanvasContinueClick;
            this.tutorialCanvas.OnTapZoneClicked = OnTutorialTapZoneClick;

            this.tutorialCanvas.Model.mainVignetteFocusTarget = TutorialCanvasLogic.VignetteFocusTargetType.Grid;
        }

        /// <summary>
        /// Decides whether the current level runs its tutorial and, if so, starts it; the return
        /// value reflects the conditions only, even when the configuration fails to load.
        /// </summary>
        private bool CheckForTutorialLevel()
        {
            GamePrefs prefs = matchLogic.gamePrefs;

            string progressKey = StaticGameData.GetLevelProgressKey(matchLogic.globalLevelIdx);
            // A null progress key yields no progress data, which counts as a non-blank score
            // below.
            LevelProgressData currentProgressData = (progressKey != null) ? StaticGameData.GetLevelProgressData(progressKey) : null;

            bool isRegularTutorialLevel = matchLogic.gamePrefs.tutorialType != TutorialType.None;
            // Missing progress data makes this false, so a regular tutorial level without a record
            // only runs when progress is ignored or it is level 0.
            bool progressScoreIsBlank = (currentProgressData != null) ? currentProgressData.score <= 0 : false;
            bool ignoreProgressForTutorial = prefs.ignorePlayerProgressForTuto;

            bool initialGameLevel = IsLevelInitialGameTutorial(matchLogic.globalLevelIdx);
            // Example: tutorial type set and score 0 starts it; score 120 with the ignore flag off
            // does not; global level 0 always qualifies, whatever the type or score.
            bool tutorialConditionsAreMet = (isRegularTutorialLevel && (progressScoreIsBlank || ignoreProgressForTutorial)) || initialGameLevel;

            if (tutorialConditionsAreMet && LoadTutorialConfiguration())
            {
                activeTutorialType = matchLogic.gamePrefs.tutorialType;
                InitHandPaths();

                // Booster panel enters tutorial mode and booster applications are observed only
                // for automatically started level tutorials; CloseTutorial clears the mode again.
                matchLogic.HudCanvasLogic.BoosterPanelController.SetTutorialMode(true);
                matchLogic.boosterController.OnBoosterApplied += OnBoosterApplied;

                tutorialCompleted = false;
                BeginTutorial();
            }
            return tutorialConditionsAreMet;
        }

        /// <summary>
        /// Called with a fresh canvas, for example after a level restart, to rebind it and redraw
        /// the active node; the canvas is hidden when no tutorial is running.
        /// </summary>
        public void RefreshTutorialCanvas(TutorialCanvasLogic tutorialCanvas)
        {
            SetTutorialCanvas(tutorialCanvas);
            if (TutorialInProgress() && activeSequence != null)
            {
                tutorialCanvas.gameObject.SetActive(true);
                RefreshTutorialCanvasWithNode(activeSequence.GetActiveNode());
            }
            else
            {
                tutorialCanvas.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Loads and instantiates the configuration prefab once; returns false, with an error
        /// logged, when the prefab is missing or cannot be instantiated, and true when a
        /// configuration already exists.
        /// </summary>
        private bool LoadTutorialConfiguration()
        {
            if (tutorialConfig == null)
            {
                Object prefab = ResourcesUtility.Load(tutorialConfigurationPrefabPath, false);
                if (prefab != null)
                {
                    GameObject gameObject = (GameObject)Object.Instantiate(prefab);
                    if (gameObject != null)
                    {
                        tutorialConfig = gameObject.GetComponent<TutorialConfig>();
                    }
                    else
                    {
                        Debug.LogError("Could not instantiate Tutorial Config object.");
                        return false;
                    }
                }
                else
                {
                    Debug.LogError("Could not find Tutorial Config object prefab.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Releases the hand controller, the shared configuration object, the active sequence and
        /// every overlay; the overlay dictionaries are cleared but kept.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            if (tutorialHandCtrl != null)
            {
                tutorialHandCtrl.Cleanup();
            }
            if (tutorialConfig != null)
            {
                Object.Destroy(tutorialConfig.gameObject);
            }
            if (activeSequence != null)
            {
                activeSequence.Cleanup();
                activeSequence = null;
            }
            
            if (handPathOverlays != null)
            {
                foreach (int key in handPathOverlays.Keys)
                {
                    if (handPathOverlays.ContainsKey(key) && handPathOverlays[key] != null)
                    {
                        handPathOverlays[key].Cleanup();
                    }
                }
                handPathOverlays.Clear();
            }

            if (focusOverlays != null)
            {
                foreach (int key in focusOverlays.Keys)
                {
                    if (focusOverlays.ContainsKey(key) && focusOverlays[key] != null)
                    {
                        focusOverlays[key].Cleanup();
                    }
                }
                focusOverlays.Clear();
            }
            
            if (boosterOverlay != null)
            {
                boosterOverlay.Cleanup();
                boosterOverlay = null;
            }
        }

        /// <summary>
        /// Selects the first configured sequence whose type matches the active type, initializes it
        /// and activates its first node; the tutorial only counts as started if that node exists.
        /// </summary>
        public void BeginTutorial()
        {
            foreach (TutorialConfigPair configPair in tutorialConfig.tutorialConfigs)
            {
                if (configPair.tutorialType == activeTutorialType)
                {
                    activeSequence = configPair.tutorialSequence;
                    activeSequence.Initialize();
                    break;
                }
            }

            if (activeSequence != null)
            {
                if (levelTutorial)
                {
                    // The hand is bound to the current level section, so only level tutorials
                    // create it; hand and booster-hand nodes rely on it.
                    tutorialHandCtrl = new TutorialHandController(matchLogic.sectionController.currentSection);
                }

                Image vignette = tutorialCanvas.vignetteImage; 
                // The vignette starts fully transparent; text and animation nodes fade it in.
                ImageUtility.SetAlpha(vignette, 0f);
                
                tutorialStarted = ActivateNode(activeSequence.GetNextActiveNode());

                if (levelTutorial)
                {
                    // Built after the first node so the booster overlay exists before any
                    // BoosterHandActivation node can run.
                    InitBoosterPathOverlay();
                }
            }
        }

        /// <summary>
        /// Advances the sequence; when it hands back the same node as the active one, the sequence
        /// is treated as finished and the tutorial closes.
        /// </summary>
        private void ActivateNextNode()
        {
            TutorialNode currentNode = activeSequence.GetActiveNode();
            TutorialNode height = activeSequence.GetNextActiveNode();

            if (currentNode != height)
            {
                ActivateNode(height);
            }
            else
            {
                CloseTutorial();
            }
        }

        /// <summary>
        /// Marks the tutorial completed, so TutorialInProgress turns false and Update stops, then
        /// hides the canvas and, for level tutorials, restores the booster panel before notifying
        /// listeners.
        /// </summary>
        public void CloseTutorial()
        {
            tutorialCompleted = true;

            tutorialCanvas.CloseTutorial();

            if (levelTutorial)
            {
                matchLogic.HudCanvasLogic.BoosterPanelController.SetTutorialMode(false);
                BoosterPanelController bpCtrl = matchLogic.HudCanvasLogic.BoosterPanelController;
                bpCtrl.EnableButtons(true);
            }

            if(onTutorialCompleted != null)
            {
                onTutorialCompleted();
            }
        }

        /// <summary>
        /// For each of the 4 player layers, collects tiles with non-zero data into pathIndices and
        /// an overlay; when paths is non-null it also orders their world positions into a walk
        /// starting at a lane start tile.
        /// </summary>
        private void ParseTutorialOverlays(LevelSection levelSection, LevelLoaderLogic.Layer[] layer, 
            Dictionary<int, TutorialHandOverlay> overlays, Dictionary<int, List<Vector3>> paths, Dictionary<int, List<int>> pathIndices)
        {
            // Player indices 0 to 3 are always keys after this loop unless an empty layer stops it
            // early; the layer array must have at least 4 entries.
            for (int playerIdx = 0; playerIdx < 4; playerIdx++)
            {
                Dictionary<int, Vector3> tmpWorldPos = new Dictionary<int, Vector3>();
                if (paths != null)
                {
                    paths.Add(playerIdx, new List<Vector3>());
                }
                pathIndices.Add(playerIdx, new List<int>());

                List<int> playerPathData = layer[playerIdx].data;
                // An empty or missing layer stops parsing here, so this player and all later ones
                // get empty lists but no overlay entry.
                if (playerPathData == null || playerPathData.Count == 0)
                {
                    break;
                }

                for (int y = 0; y < levelSection.backgroundLayer.height; y++)
                {
                    for (int x = 0; x < levelSection.backgroundLayer.width; x++)
                    {
                        // Layers are row-major: with width 8, tile (3, 2) is index 3 + 2 * 8 = 19.
                        int tileIdx = x + y * levelSection.backgroundLayer.width;
                        int tileData = playerPathData[tileIdx];

                        if (tileData != 0)
                        {
                            Vector3 tileWorldPos = levelSection.WorldPositionForTileCenter(x, y);
                            tmpWorldPos.Add(tileIdx, tileWorldPos);
                            pathIndices[playerIdx].Add(tileIdx);
                        }
                    }
                }

                TutorialHandOverlay overlay = null;
                // No overlay is built for a player with no marked tiles; null is stored so lookups
                // by player index still succeed.
                if (pathIndices[playerIdx].Count > 0)
                {
                    overlay = new TutorialHandOverlay(pathIndices[playerIdx], matchLogic.sectionController.currentSection, this, paths != null);
                }
                overlays.Add(playerIdx, overlay);

                if (paths != null)
                {
                    int blockIdx = 0;
                    // The walk must begin on a lane start; when none of the marked tiles is one,
                    // the player keeps an empty world path.
                    blockIdx = FindLaneStartInTiles(tmpWorldPos.Keys.ToList());

                    if (blockIdx == -1)
                        continue;

                    paths[playerIdx].Add(tmpWorldPos[blockIdx]);
                    tmpWorldPos.Remove(blockIdx);

                    int worldWidth = levelSection.backgroundLayer.width;
                    int iterator = blockIdx;

                    // Greedy walk: from the current tile it takes the first remaining neighbour in
                    // the order up, down, left, right, and stops when none is left. Example with
                    // width 5, tiles {6, 7, 12} and lane start 6: path 6, then 7, then 12.
                    while (tmpWorldPos.Count > 0)
                    {
                        int[] neighbours = new int[]
                        {
                            iterator - worldWidth,
                            iterator + worldWidth,
                            iterator - 1,
                            iterator + 1,
                        };
                        int countBeforeStep = tmpWorldPos.Count;
                        foreach (int neighbour in neighbours)
                        {
                            if (tmpWorldPos.ContainsKey(neighbour))
                            {
                                paths[playerIdx].Add(tmpWorldPos[neighbour]);
                                tmpWorldPos.Remove(neighbour);
                                iterator = neighbour;
                                break;
                            }
                        }
                        // No neighbour was taken, so the remaining tiles are not connected to the
                        // walk and are dropped from the world path.
                        if (tmpWorldPos.Count == countBeforeStep)
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds all hand and focus data for the current section: the tutorial layer yields hand
        /// paths, indices and overlays, and the focus layer yields overlays only, since it is
        /// parsed without a world-path dictionary.
        /// </summary>
        private void InitHandPaths()
        {
            LevelSection levelSection = matchLogic.sectionController.currentSection;
            BgLayer bgLayer = levelSection.backgroundLayer;

            handPaths = new Dictionary<int, List<Vector3>>();
            handPathIndices = new Dictionary<int, List<int>>();
            handPathOverlays = new Dictionary<int, TutorialHandOverlay>();

            Dictionary<int, List<int>> focusElementIndices = new Dictionary<int, List<int>>();

            focusOverlays = new Dictionary<int, TutorialHandOverlay>();

            // 4-way path overlay preparation
            ParseTutorialOverlays(levelSection, levelSection.sectionData.tutorial, handPathOverlays, handPaths, handPathIndices);

            // 4-way focus element overlay preparation
            ParseTutorialOverlays(levelSection, levelSection.sectionData.tutorialFocus, focusOverlays, null, focusElementIndices);

        }

        /// <summary>
        /// Creates the booster overlay only if some node of the active sequence is a
        /// BoosterHandActivation node.
        /// </summary>
        private void InitBoosterPathOverlay()
        {
            if(activeSequence != null)
            {
                bool boosterOverlayRequired = false;
                foreach (TutorialNode node in activeSequence.tutorialNodes)
                {
                    if (node.tutorialNodeType == TutorialNodeType.BoosterHandActivation)
                    {
                        boosterOverlayRequired = true;
                        break;
                    }
                }
                if (boosterOverlayRequired)
                {
                    LevelSection levelSection = matchLogic.sectionController.currentSection;
                    int x, y;
                    BgBlock bgBlock = FindFirstLaneStartBlock(levelSection, out x, out y);
                    int tileIdx = 0;
                    if (bgBlock != null)
                    {
                        // The overlay covers the first lane start found in row-major order; with
                        // no lane start it falls back to tile index 0.
                        tileIdx = (levelSection.backgroundLayer.width * y) + x;
                    }

                    boosterOverlay = new TutorialHandOverlay(new List<int> { tileIdx }, levelSection, this, true);
                }
            }
        }

        /// <summary>
        /// Returns the first index in the given list, in list order, that holds a LaneStartPoint
        /// block, or -1 when none does; each candidate is checked by scanning the whole background
        /// layer.
        /// </summary>
        public int FindLaneStartInTiles(List<int> tileIdxes)
        {
            bool laneStartFound = false;
            int candidateBlockIdx = -1;

            LevelSection levelSection = matchLogic.sectionController.currentSection;
            BgLayer bgLayer = levelSection.backgroundLayer;

            foreach (int tileIdx in tileIdxes)
            {
                for (int j = 0; j < levelSection.backgroundLayer.height; j++)
                {
                    for (int i = 0; i < levelSection.backgroundLayer.width; i++)
                    {
                        BgBlock bgBlock = bgLayer.GetBgBlockOfType(i, j, BgBlockType.LaneStartPoint);
                        int candidateTileIdx = i + j * levelSection.backgroundLayer.width;
                        if (bgBlock != null && tileIdx == candidateTileIdx)
                        {
                            laneStartFound = true;
                            candidateBlockIdx = tileIdx;
                            break;
                        }
                    }
                    if (laneStartFound)
                    {
                        break;
                    }
                }
                if (laneStartFound)
                {
                    break;
                }
            }

            return candidateBlockIdx;
        }

        /// <summary>
        /// Shows a node: opens the canvas if needed, locks the booster buttons for level tutorials,
        /// runs the node-type handler, updates the character, starts the tap delay and notifies
        /// listeners; a null node returns false and changes nothing.
        /// </summary>
        private bool ActivateNode(TutorialNode node)
        {
            if(node != null)
            {
                GamePrefs prefs = StaticGameData.baseGamePrefs;
                if(!tutorialCanvas.gameObject.activeInHierarchy)
                {
                    tutorialCanvas.ActivateTutorial();
                }

                if(levelTutorial)
                {
                    BoosterPanelController bpCtrl = matchLogic.HudCanvasLogic.BoosterPanelController;
                    bpCtrl.EnableButtons(false);
                }

                // Several handlers (InfoTextNoTap, UIFocus, TileFocus, TileFocusHide, ShowBooster,
                // NumberOverlay, NumberOverlayHide) call ActivateNextNode themselves, so a run of
                // such nodes is activated recursively and the later node's listeners fire before
                // this one's.
                switch (node.tutorialNodeType)
                {
                    case TutorialNodeType.InfoText:
                    case TutorialNodeType.InfoTextNoTap:
                        {
                            ApplyTextNode(node);
                            break;
                        }
                    case TutorialNodeType.InfoAnimation:
                        {
                            ApplyInfoAnimNode(node);
                            break;
                        }
                    case TutorialNodeType.HandActivation:
                        {
                            ApplyHandNode(node);
                            break;
                        }
                    case TutorialNodeType.ShowBooster:
                        {
                            ApplyBoosterShowNode(node);
                            break;
                        }
                    case TutorialNodeType.BoosterHandActivation:
                        {
                            ApplyBoosterHandNode(node);
                            break;
                        }
                    case TutorialNodeType.Delay:
                        {
                            ApplyDelayNode(node);
                            break;
                        }
                    case TutorialNodeType.UIFocus:
                        {
                            ApplyUIFocusNode(node);
                            break;
                        }
                    case TutorialNodeType.UIFocusHide:
                        {
                            ApplyUIFocusHideNode(node);
                            break;
                        }
                    case TutorialNodeType.TapZoneNode:
                        {
                            ApplyTapZoneNode(node);
                            break;
                        }
                    case TutorialNodeType.TileFocus:
                        {
                            ApplyTileFocus(node);
                            break;
                        }
                    case TutorialNodeType.TileFocusHide:
                        {
                            ApplyTileFocusHide(node);
                            break;
                        }
                    case TutorialNodeType.NumberOverlay:
                        {
                            ApplyNumberOverlay(node);
                            break;
                        }
                    case TutorialNodeType.NumberOverlayHide:
                        {
                            ApplyNumberOverlayHide(node);
                            break;
                        }
                    case TutorialNodeType.GiftingNode:
                        {
                            ApplyGiftingNode(node);
                            break;
                        }
                }

                if (levelTutorial)
                {
                    // The narrator character is only swapped for level tutorials.
                    UpdateCharacter(node);
                }

                // Tap delay until node is activated => better readability (to let animations finish)
                infoBubbleTapDelayTweener = new WaitTweener(prefs.infoBubbleTapDelay);

                nodesActivated++;

                if (onNodeActivated != null)
                {
                    onNodeActivated(node);
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the translated text with the character and hides hand overlays; InfoTextNoTap
        /// advances at once, or later from Update if the canvas main animation is running.
        /// </summary>
        private void ApplyTextNode(TutorialNode node)
        {
            UpdateTapAreaState();

            tutorialCanvas.contentCtrl.infoText.text = StringUtility.Translate(node.infoText);
            tutorialCanvas.ShowTutorialCharacter();

            FadeOutActiveHandOverlays();
            if (node.tutorialNodeType == TutorialNodeType.InfoTextNoTap)
            {
                if (tutorialCanvas.mainAnimationInProgress)
                {
                    pendingNodeSwitch = true;
                }
                else
                {
                    ActivateNextNode();
                }
            }
            // Only tap-to-continue text moves the vignette focus and fades the vignette to opaque
            // over 0.3 seconds; an already opaque vignette gets no tween.
            if(node.tutorialNodeType != TutorialNodeType.InfoTextNoTap)
            {
                if (!tileFocused)
                {
                    tutorialCanvas.Model.mainVignetteFocusTarget = TutorialCanvasLogic.VignetteFocusTargetType.TutorialCharacter;
                }

                Image vignette = tutorialCanvas.vignetteImage;
                if (vignette.color.a < 1.0f)
                {
                    FloatTweener fadeTween = new FloatTweener(vignette.color.a, 1f, (float a) => ImageUtility.SetAlpha(vignette, a));
                    fadeTween.SetDuration(0.3f);
                    mainVignetteTween = fadeTween;
                }
            }
        }

        /// <summary>
        /// Like a tap text node, but also parents the sequence's animation object under the canvas
        /// animation anchor and plays the node's animation clip on it.
        /// </summary>
        private void ApplyInfoAnimNode(TutorialNode node)
        {
            UpdateTapAreaState();

            tutorialCanvas.contentCtrl.infoText.text = StringUtility.Translate(node.infoText);
            GameObject anim = activeSequence.GetActiveNodeAnimObject();
            anim.gameObject.SetActive(true);
            anim.transform.parent = tutorialCanvas.contentCtrl.infoAnimationAnchor;
            anim.GetComponent<Animator>().Play(node.infoAnimationName);
            // Slightly negative z keeps the animation just in front of the anchor; scale and
            // rotation are reset to match the anchor.
            anim.transform.localPosition = new Vector3(0, 0, -0.5f);
            anim.transform.localScale = Vector3.one;
            anim.transform.rotation = tutorialCanvas.contentCtrl.infoAnimationAnchor.rotation;
            // The object takes the anchor's layer so the camera that renders the canvas also
            // renders it.
            anim.SetLayerRecursively(anim.transform.parent.gameObject.layer);
            tutorialCanvas.ShowTutorialCharacter();

            FadeOutActiveHandOverlays();

            if (!tileFocused)
            {
                tutorialCanvas.Model.mainVignetteFocusTarget = TutorialCanvasLogic.VignetteFocusTargetType.TutorialCharacter;
            }

            Image vignette = tutorialCanvas.vignetteImage;
            if (vignette.color.a < 1.0f)
            {
                FloatTweener fadeTween = new FloatTweener(vignette.color.a, 1f, (float a) => ImageUtility.SetAlpha(vignette, a));
                fadeTween.SetDuration(0.3f);
                mainVignetteTween = fadeTween;
            }
        }

        /// <summary>
        /// Shows the in-world hand following the node's path and fades in its overlay; the node
        /// does not advance on tap but when OnTrainMoveFinished is called.
        /// </summary>
        private void ApplyHandNode(TutorialNode node)
        {
            tutorialCanvas.HideTutorialCharacter();

            UpdateTapAreaState();

            LevelSection section = matchLogic.sectionController.currentSection;
            TileGrid tileGrid = matchLogic.sectionController.currentSection.sectionTileGrid;

            // Offset relative to the slime transform: 3 units along its negative forward, half a
            // tile up and 0.4 of a tile to the left.
            Vector3 localHandOffset = ((-((Component)section.slimeBehavior).transform.forward) * 3f + ((Component)section.slimeBehavior).transform.up * TileGridResources.tileSize * 0.5f - ((Component)section.slimeBehavior).transform.right * TileGridResources.tileSize * 0.4f);
            tutorialHandCtrl.tutorialHand.ShowTutoBooster = false;
            tutorialHandCtrl.SetHandOffset(localHandOffset);
            tutorialHandCtrl.SetHandMode(HandMode.GameWorld);
            // Requires hand paths to have been built and the node's handpathToActivate to be one
            // of the parsed player indices.
            tutorialHandCtrl.ActivateHand(handPaths[node.handpathToActivate]);

            tutorialCanvas.Model.mainVignetteFocusTarget = TutorialCanvasLogic.VignetteFocusTargetType.Grid;

            FadeOutActiveHandOverlays();

            TutorialHandOverlay overlay = handPathOverlays[node.handpathToActivate];
            if (overlay != null)
            {
                overlay.FadeIn();
            }
        }

        /// <summary>
        /// Unlocks the booster buttons and points the UI hand at the booster slot; the booster
        /// callbacks replace any handlers set before, and OnBoosterCompleted advances the tutorial.
        /// </summary>
        private void ApplyBoosterHandNode(TutorialNode node)
        {
            BoosterPanelController bpCtrl = matchLogic.HudCanvasLogic.BoosterPanelController;
            bpCtrl.EnableButtons(true);

            tutorialCanvas.HideTutorialCharacter();

            UpdateTapAreaState();

            tutorialHandCtrl.SetHandMode(HandMode.UI);

            List<Vector3> boosterHandPathPoints = GetBoosterHandPathPoints();
            tutorialHandCtrl.ActivateHand(boosterHandPathPoints);

            matchLogic.boosterController.OnBoosterActivated = OnBoosterActivated;
            matchLogic.boosterController.OnBoosterCompleted = OnBoosterCompleted;
        }

        /// <summary>
        /// The node waits for the gifting manager; OnGiftingCompleted advances it. Each activation
        /// adds another subscription to the event.
        /// </summary>
        private void ApplyGiftingNode(TutorialNode node)
        {
            tutorialCanvas.HideTutorialCharacter();

            UpdateTapAreaState();

            GiftingManager giftingManager = GiftingManager.Instance;

            giftingManager.OnGiftGiven += OnGiftingCompleted;            
            // Do nothing - wait for gifting result callback to happen

        }

        /// <summary>
        /// The wait tween only progresses while Update runs, so a paused tutorial also holds the
        /// delay.
        /// </summary>
        private void ApplyDelayNode(TutorialNode node)
        {
            nextNodeDelayTween = new WaitTweener(node.delay);
            nextNodeDelayTween.SetOnFinish(new Tweener.Callback(() => {
                ActivateNextNode();
            }));
        }

        /// <summary>
        /// Cross-fades from the main vignette to the masked one over 0.3 seconds and advances
        /// immediately, without waiting for the fade to finish.
        /// </summary>
        private void ApplyUIFocusNode(TutorialNode node)
        {
            Image vignette = tutorialCanvas.vignetteImage;
            Image vignetteMasked = tutorialCanvas.maskedVignetteImage;

            vignetteMasked.gameObject.SetActive(true);
            ImageUtility.SetAlpha(vignetteMasked, 0);

            FloatTweener tween = new FloatTweener(0f, 1f, delegate (float a) {
                ImageUtility.SetAlpha(vignetteMasked, a);
                ImageUtility.SetAlpha(vignette, 1f - a);
            });
            tween.SetDuration(0.3f);
            uiFocusTween = tween;

            ActivateNextNode();
        }

        /// <summary>
        /// Reverses the UI focus fade and advances only when the fade finishes, so the next node
        /// appears after the masked vignette is gone.
        /// </summary>
        private void ApplyUIFocusHideNode(TutorialNode node)
        {
            Image vignette = tutorialCanvas.vignetteImage;
            Image vignetteMasked = tutorialCanvas.maskedVignetteImage;

            FloatTweener tween = new FloatTweener(1f, 0f, delegate (float a) {
                ImageUtility.SetAlpha(vignetteMasked, a);
                ImageUtility.SetAlpha(vignette, 1f - a);
            });
            tween.SetDuration(0.3f);
            tween.SetOnFinish(new Tweener.Callback(ActivateNextNode));
            uiFocusTween = tween;
        }

        /// <summary>
        /// The tap zone is the way forward; UpdateTapAreaState makes the vignette button
        /// non-interactable for this node type so taps elsewhere do nothing.
        /// </summary>
        private void ApplyTapZoneNode(TutorialNode node)
        {
            UpdateTapAreaState();

            tutorialCanvas.ActivateTapZone();
            tutorialCanvas.ShowTapZoneHand();
        }

        /// <summary>
        /// Replaces any visible hand and focus overlays with the focus overlay for
        /// node.focusElementID, keeps the vignette on the grid and advances at once.
        /// </summary>
        private void ApplyTileFocus(TutorialNode node)
        {
            UpdateTapAreaState();

            FadeOutActiveHandOverlays();
            FadeOutActiveFocusOverlays();

            this.tileFocused = true;

            // The focus element ID must be a key of focusOverlays, which only holds parsed player
            // indices.
            TutorialHandOverlay overlay = focusOverlays[node.focusElementID];
            if(overlay != null)
            {
                overlay.FadeIn();
            }

            Debug.Log("Main vignette set to grid");
            tutorialCanvas.Model.mainVignetteFocusTarget = TutorialCanvasLogic.VignetteFocusTargetType.Grid;

            ActivateNextNode();
        }

        /// <summary>
        /// Clears the tile focus, so later text nodes move the vignette back to the character, and
        /// advances at once.
        /// </summary>
        private void ApplyTileFocusHide(TutorialNode node)
        {
            UpdateTapAreaState();

            this.tileFocused = false;
            FadeOutActiveFocusOverlays();

            tutorialCanvas.Model.mainVignetteFocusTarget = TutorialCanvasLogic.VignetteFocusTargetType.TutorialCharacter;
            ActivateNextNode();
        }

        /// <summary>
        /// Like TileFocus, but also previews numbers on the overlay tiles and raises the character
        /// animation lock.
        /// </summary>
        private void ApplyNumberOverlay(TutorialNode node)
        {
            this.firstCharacterAnimationLock = true;

            UpdateTapAreaState();

            FadeOutActiveHandOverlays();
            FadeOutActiveFocusOverlays();

            this.tileFocused = true;

            TutorialHandOverlay overlay = focusOverlays[node.focusElementID];

            LevelSection levelSection = matchLogic.sectionController.currentSection;
            // A null overlay yields no tiles, so no numbers are previewed. This node expects a
            // focus overlay for focusElementID.
            HashSet<int> tiles = (overlay != null) ? overlay.GetOverlayPathTiles() : new HashSet<int>();
            int number = 1;
            int order = 0;
            foreach(int tileIdx in tiles)
            {
                int tileX, tileY;
                BgLayer bgLayer = levelSection.backgroundLayer;
                levelSection.sectionTileGrid.WorldIdxToXY(tileIdx, bgLayer, out tileX, out tileY);
                matchLogic.scoreController.PreviewNumberOnGrid(tileX, tileY, number, Color.white, order);
                number++;
                // Numbers count from 1 to half the tile count and then restart with a higher
                // order. Example with 6 tiles: 1, 2, 3 at order 0, then 1, 2, 3 at order 1; with 5
                // tiles: 1, 2 / 1, 2 / 1 at orders 0, 1 and 2.
                if (number > tiles.Count / 2)
                {
                    number = 1;
                    order++;
                }
            }
            if (overlay != null)
            {
                overlay.FadeIn();
            }

            Debug.Log("Main vignette set to grid");
            tutorialCanvas.Model.mainVignetteFocusTarget = TutorialCanvasLogic.VignetteFocusTargetType.Grid;

            ActivateNextNode();
        }

        /// <summary>
        /// Undoes NumberOverlay: lowers the lock, hides the focus overlays and previewed numbers,
        /// returns the vignette to the character and advances.
        /// </summary>
        private void ApplyNumberOverlayHide(TutorialNode node)
        {
            this.firstCharacterAnimationLock = false;

            UpdateTapAreaState();

            this.tileFocused = false;
            FadeOutActiveFocusOverlays();

            matchLogic.scoreController.HidePreviewedNumbers();

            tutorialCanvas.Model.mainVignetteFocusTarget = TutorialCanvasLogic.VignetteFocusTargetType.TutorialCharacter;
            ActivateNextNode();
        }

        /// <summary>
        /// Computes the point the UI hand should point at during a BoosterHandActivation node;
        /// Update calls it every frame so the hand follows the booster slot.
        /// </summary>
        private List<Vector3> GetBoosterHandPathPoints()
        {
            int uiLayer = LayerMask.NameToLayer(UIManager.UILayerNamePattern + 0);
            Camera cam = UIManager.Instance.FindUICameraForLayer(uiLayer);
            List<Vector3> points = new List<Vector3>();

            TutorialNode activeNode = activeSequence.GetActiveNode();
            int minionID = activeNode.boosterTargetMinnionID;
            Vector3 boosterWorldPos = matchLogic.HudCanvasLogic.BoosterPanelController.GetBoosterSlotAnchorPos(activeNode.boosterSlotToShow);

            Vector3 worldPos = Vector3.zero;
            {
                LevelSection levelSection = matchLogic.sectionController.currentSection;
                Train train = levelSection.laneController.trainLanes[0].draggableTrain;

                TrainPiece trainPiece = train.trainPieces[minionID];
                // A point beside the active node's target train piece is projected through the
                // main camera's near plane into the UI camera, meeting the plane through the
                // booster anchor.
                Vector3 prevPos = levelSection.WorldPositionForTile(trainPiece.x - 1, trainPiece.y - 3, true);
                worldPos = levelSection.WorldPositionForTile(trainPiece.x, trainPiece.y, true);
                worldPos -= ((worldPos - prevPos) * 0.3f);
                worldPos.y -= TileGridResources.tileSize * 2.0f;
            }
            Vector3 camPos = UnityEngine.Camera.main.WorldToScreenPoint(worldPos);
            Plane targetPlane = new Plane(UnityEngine.Camera.main.transform.forward, UnityEngine.Camera.main.transform.position + UnityEngine.Camera.main.transform.forward * UnityEngine.Camera.main.nearClipPlane);
            Ray ray = new Ray(worldPos, (UnityEngine.Camera.main.transform.position - worldPos).normalized);
            float distanceToGridPC = 0.0f;
            targetPlane.Raycast(ray, out distanceToGridPC);

            Vector3 gridPos2 = UnityEngine.Camera.main.WorldToViewportPoint(ray.GetPoint(distanceToGridPC));
            Vector3 rayInterpPointVP = gridPos2;
            rayInterpPointVP.z = cam.nearClipPlane;
            Ray ray2 = cam.ViewportPointToRay(rayInterpPointVP);
            Plane targetPlane2 = new Plane(cam.transform.forward, boosterWorldPos);
            targetPlane2.Raycast(ray2, out distanceToGridPC);
            Vector3 vector2 = ray2.GetPoint(distanceToGridPC);

            worldPos = vector2;
            Transform hudTransform = matchLogic.HudCanvasLogic.transform;
            UI.HudLogic hud = matchLogic.HudCanvasLogic;
            Vector3 verticalBoosterOffset = hudTransform.up * 0.7f;
            // The returned point is the booster slot anchor raised 0.7 along the HUD's up and
            // moved 0.5 toward the viewer; it is added twice, giving the hand a path that stays in
            // one place.
            boosterWorldPos += (-hudTransform.forward) * 0.5f + verticalBoosterOffset;

            points.Add(boosterWorldPos);
            points.Add(boosterWorldPos);
            return points;
        }

        /// <summary>
        /// Scans the background layer row by row and returns the first LaneStartPoint block with
        /// its coordinates; with none it returns null and sets both coordinates to -1.
        /// </summary>
        public static BgBlock FindFirstLaneStartBlock(LevelSection levelSection, out int worldX, out int worldY)
        {
            BgBlock laneStartBlock = null;
            worldX = -1;
            worldY = -1;
            bool laneStartFound = false;
            for (int j = 0; j < levelSection.backgroundLayer.height; j++)
            {
                for (int i = 0; i < levelSection.backgroundLayer.width; i++)
                {
                    BgBlock bgBlock = levelSection.backgroundLayer.GetBgBlockOfType(i, j, BgBlockType.LaneStartPoint);
                    if (bgBlock != null)
                    {
                        laneStartBlock = bgBlock;
                        worldX = i;
                        worldY = j;
                        laneStartFound = true;
                        break;
                    }
                }
                if (laneStartFound)
                {
                    break;
                }
            }

            return laneStartBlock;
        }

        /// <summary>
        /// Reveals and highlights the node's booster slot, moves the vignette focus onto it and
        /// advances at once.
        /// </summary>
        private void ApplyBoosterShowNode(TutorialNode node)
        {
            HudLogic hud = matchLogic.HudCanvasLogic;
            var bpCtrl = hud.BoosterPanelController;
            bpCtrl.ShowBoosterSlot(true, node.boosterSlotToShow);
            bpCtrl.HighlightSlot(node.boosterSlotToShow);

            FadeOutActiveHandOverlays();

            tutorialCanvas.Model.mainVignetteFocusTarget = TutorialCanvasLogic.VignetteFocusTargetType.BoosterSlot;
            tutorialCanvas.Model.mainVignetteFocusTargetID = node.boosterSlotToShow;
            ActivateNextNode();
        }

        /// <summary>
        /// Registered by ApplyBoosterHandNode: the booster overlay appears when a booster is
        /// activated.
        /// </summary>
        private void OnBoosterActivated()
        {
            if (boosterOverlay != null)
            {
                boosterOverlay.FadeIn();
            }
        }

        /// <summary>
        /// Registered by ApplyBoosterHandNode: the booster overlay is dismissed and the tutorial
        /// advances without a bubble update.
        /// </summary>
        private void OnBoosterCompleted(Booster booster)
        {
            UnityEngine.Debug.Log("OnBoosterCompleted!");
            if (boosterOverlay != null)
            {
                boosterOverlay.Dismiss();
            }
            OnContinue(false);
        }

        private void OnGiftingCompleted()
        {
            OnContinue(false);
        }
        
        /// <summary>
        /// Does nothing outside level tutorials; pass true to keep the booster overlay visible, as
        /// OnCorrectMinionPathChoice does.
        /// </summary>
        private void FadeOutActiveHandOverlays(bool ignoreBoosterOverlay = false)
        {
            if (!levelTutorial) return;

            foreach (int key in handPathOverlays.Keys)
            {
                TutorialHandOverlay overlay = handPathOverlays[key];
                if (overlay != null)
                {
                    overlay.FadeOut();
                }
            }
            if (!ignoreBoosterOverlay && boosterOverlay != null)
            {
                boosterOverlay.FadeOut();
            }
        }

        private void FadeOutActiveFocusOverlays()
        {
            foreach (int key in focusOverlays.Keys)
            {
                TutorialHandOverlay overlay = focusOverlays[key];
                if (overlay != null)
                {
                    overlay.FadeOut();
                }
            }
        }

        /// <summary>
        /// Redraws only what the active node shows (text, animation, vignette, booster slot),
        /// without replaying its setup; ShowBooster is reapplied in full, which also advances the
        /// sequence.
        /// </summary>
        private void RefreshTutorialCanvasWithNode(TutorialNode node)
        {
            UpdateTapAreaState();
            // Current node visible state refresh for level-restarts
            switch (node.tutorialNodeType)
            {
                case TutorialNodeType.InfoText:
                    {
                        tutorialCanvas.contentCtrl.infoText.text = StringUtility.Translate(node.infoText);
                        ImageUtility.SetAlpha(tutorialCanvas.vignetteImage, 1f);
                        tutorialCanvas.ForceInfoBubbleAppear();
                        break;
                    }
                case TutorialNodeType.InfoAnimation:
                    {
                        tutorialCanvas.contentCtrl.infoText.text = StringUtility.Translate(node.infoText);
                        GameObject anim = activeSequence.GetActiveNodeAnimObject();
                        anim.transform.parent = tutorialCanvas.contentCtrl.infoAnimationAnchor;
                        anim.transform.localPosition = Vector3.zero;
                        anim.transform.SetLayerRecursively(anim.transform.parent.gameObject.layer);
                        ImageUtility.SetAlpha(tutorialCanvas.vignetteImage, 1f);
                        tutorialCanvas.ForceInfoBubbleAppear();
                        break;
                    }
                case TutorialNodeType.HandActivation:
                    {
                        ImageUtility.SetAlpha(tutorialCanvas.vignetteImage, 1f);
                        tutorialCanvas.ForceInfoBubbleDisappear();
                        break;
                    }
                case TutorialNodeType.ShowBooster:
                    {
                        ApplyBoosterShowNode(activeSequence.GetActiveNode());
                        break;
                    }
                case TutorialNodeType.GiftingNode:
                    {
                        ImageUtility.SetAlpha(tutorialCanvas.vignetteImage, 0f);
                        break;
                    }
            }

            if (levelTutorial)
            {
                BoosterPanelController hud = matchLogic.HudCanvasLogic.BoosterPanelController;
                hud.Refresh();
            }

            // A new canvas has an empty character socket, so the current character and preset are
            // rebuilt on it.
            if (activeCharacter != null)
            {
                activeCharacter = SwapCharacters(activeCharacter);
            }
            if (activePreset != null)
            {
                activePreset = SwapAnimationPreset(activePreset);
            }
        }

        /// <summary>
        /// Player control is blocked for as long as a tutorial is in progress.
        /// </summary>
        public bool BlockControl()
        {
            return TutorialInProgress();
        }

        public bool TutorialInProgress()
        {
            return tutorialStarted && !tutorialCompleted;
        }

        public bool TutorialCompleted()
        {
            return tutorialCompleted;
        }

        /// <summary>
        /// Taps on the vignette during the tap delay are ignored; otherwise they advance with a
        /// bubble update.
        /// </summary>
        private void OnTutorialCanvasContinueClick()
        {
            if (infoBubbleTapDelayTweener != null && !infoBubbleTapDelayTweener.IsDone)
                return;
            OnContinue(true);
        }

        /// <summary>
        /// Tap-zone taps also respect the tap delay; listeners are notified after the tutorial
        /// advances.
        /// </summary>
        private void OnTutorialTapZoneClick()
        {
            if (infoBubbleTapDelayTweener != null && !infoBubbleTapDelayTweener.IsDone)
                return;
            OnContinue(false);
            if(onTapZoneClicked != null)
            {
                onTapZoneClicked();
            }
        }

        /// <summary>
        /// Shared advance path for taps, boosters and gifts; does nothing once the tutorial is
        /// completed.
        /// </summary>
        private void OnContinue(bool updateBubble)
        {
            if (tutorialCompleted)
            {
                return;
            }
            TutorialNode currentNode = activeSequence.GetActiveNode();

            if (updateBubble)
            {
                TutorialNode nextNode = GetActiveSequence().PeekNextNode();
                if (nextNode != null)
                {
                    // The bubble update animation plays only when the next node shows text or a
                    // booster, which are the nodes that reuse the info bubble.
                    if(nextNode.tutorialNodeType == TutorialNodeType.InfoText
                        || nextNode.tutorialNodeType == TutorialNodeType.InfoTextNoTap
                        || nextNode.tutorialNodeType == TutorialNodeType.InfoAnimation
                        || nextNode.tutorialNodeType == TutorialNodeType.ShowBooster)
                        {
                            tutorialCanvas.PlayBubbleUpdate();
                        }
                }
            }

            // Hand nodes ignore taps; they advance only through OnTrainMoveFinished.
            if (currentNode != null && currentNode.tutorialNodeType == TutorialNodeType.HandActivation)
            {
                return;
            }

            if (infoBubbleTapDelayTweener != null && !infoBubbleTapDelayTweener.IsDone)
                return;

            ActivateNextNode();
        }

        /// <summary>
        /// Skipped entirely when no tutorial is running or while paused, which also freezes the
        /// delay and focus tweens.
        /// </summary>
        public override void Update()
        {
            if (TutorialInProgress() == false || paused) return;

            // Consumes the switch that an InfoTextNoTap node deferred, under the condition written
            // here.
            if(this.tutorialCanvas.mainAnimationInProgress && pendingNodeSwitch)
            {
                pendingNodeSwitch = false;
                this.ActivateNextNode();
            }
                        
            if (levelTutorial)
            {
                if (tutorialHandCtrl != null)
                {
                    tutorialHandCtrl.Update();
                }

                foreach (int key in handPathOverlays.Keys)
                {
                    TutorialHandOverlay overlay = handPathOverlays[key];
                    if (overlay != null)
                    {
                        overlay.Update();
                    }
                }

                foreach (int key in focusOverlays.Keys)
                {
                    TutorialHandOverlay overlay = focusOverlays[key];
                    if (overlay != null)
                    {
                        overlay.Update();
                    }
                }
                
                if (boosterOverlay != null)
                {
                    boosterOverlay.Update();
                }
            }

            // Update booster pointer screen position
            if (activeSequence != null)
            {
                // While a booster-hand node is active, the hand path is recomputed every frame so
                // it tracks the booster slot.
                TutorialNode activeNode = activeSequence.GetActiveNode();
                if (activeNode != null)
                {
                    if(activeNode.tutorialNodeType == TutorialNodeType.BoosterHandActivation)
                    {
                        tutorialHandCtrl.UpdatePathPoints(GetBoosterHandPathPoints());
                    }
                }
            }

            if (nextNodeDelayTween != null && !nextNodeDelayTween.IsDone)
            {
                nextNodeDelayTween.Update();
            }
            if (uiFocusTween != null && !uiFocusTween.IsDone)
            {
                uiFocusTween.Update();
            }
            if (mainVignetteTween != null && !mainVignetteTween.IsDone)
            {
                mainVignetteTween.Update();

            }
            // The tap-delay tween is cleared once done, so the tap handlers see null and accept
            // taps.
            if (infoBubbleTapDelayTweener != null)
            {
                infoBubbleTapDelayTweener.Update();
                if(infoBubbleTapDelayTweener.IsDone)
                {
                    infoBubbleTapDelayTweener = null;
                }
            }
        }

        /// <summary>
        /// During a hand node only tiles on the active hand path can be dragged, and during a
        /// booster-hand node only the booster overlay tiles (every tile if that overlay is
        /// missing); every other state allows dragging anywhere.
        /// </summary>
        public bool AllowTrainDragAt(int i, int j)
        {
            if (activeSequence != null)
            {
                if (TutorialInProgress())
                {
                    var activeNode = activeSequence.GetActiveNode();
                    if (activeNode.tutorialNodeType == TutorialNodeType.HandActivation)
                    {
                        int tileIndex = i + j * matchLogic.sectionController.currentSection.backgroundLayer.width;
                        return handPathIndices[activeNode.handpathToActivate].Contains(tileIndex);
                    }
                    else if (activeNode.tutorialNodeType == TutorialNodeType.BoosterHandActivation)
                    {
                        if (boosterOverlay != null)
                        {
                            int tileIndex = i + j * matchLogic.sectionController.currentSection.backgroundLayer.width;
                            HashSet<int> paths = boosterOverlay.GetOverlayPathTiles();
                            return paths.Contains(tileIndex);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// During a hand node a release is cancelled unless the move count equals the path length
        /// and each move lands on a path tile; during a booster-hand node every release is
        /// cancelled; otherwise nothing is cancelled.
        /// </summary>
        public bool ShouldCancelMinionRelease(List<int[]> trainMoves)
        {
            if (activeSequence != null)
            {
                TutorialNode activeNode = activeSequence.GetActiveNode();
                if (activeNode != null)
                {
                    if (activeNode.tutorialNodeType == TutorialNodeType.HandActivation)
                    {
                        // Did player set the correct minion path?
                        if (trainMoves.Count != handPathIndices[activeNode.handpathToActivate].Count)
                        {
                            return true;    // Did not finish the path
                        }
                        // Example: a 4-tile path and 4 moves with one off the path gives 3 correct
                        // moves, so the release is cancelled. Each move is counted separately, so
                        // a repeated path tile counts each time.
                        int correctMoves = 0;
                        foreach (int[] trainPos in trainMoves)
                        {
                            int tileIndex = trainPos[0] + trainPos[1] * matchLogic.sectionController.currentSection.backgroundLayer.width;
                            if (handPathIndices[activeNode.handpathToActivate].Contains(tileIndex))
                            {
                                correctMoves++;
                            }
                        }

                        if (correctMoves == handPathIndices[activeNode.handpathToActivate].Count)
                        {
                            return false;
                        }

                        return true;
                    }
                    else if (activeNode.tutorialNodeType == TutorialNodeType.BoosterHandActivation)
                    {
                        // Cancel any attempt to release the minion! If tutorial
                        // is waiting for booster, don't allow train drag
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Hides the hand and its path overlays once the correct path is chosen, but leaves the
        /// booster overlay as it is.
        /// </summary>
        public void OnCorrectMinionPathChoice()
        {
            FadeOutActiveHandOverlays(true);

            tutorialHandCtrl.DisableHand();
        }

        /// <summary>
        /// Advances past a hand node after the train moves; the character is shown again only if a
        /// new node is active that is not itself a hand node.
        /// </summary>
        public void OnTrainMoveFinished()
        {
            TutorialNode activeNodeBeforeUpdate = activeSequence.GetActiveNode();
            ActivateNextNode();
            TutorialNode activeNode = activeSequence.GetActiveNode();
            if (activeNodeBeforeUpdate != activeNode
                && activeNode != null && activeNode.tutorialNodeType != TutorialNodeType.HandActivation)
            {
                tutorialCanvas.ShowTutorialCharacter();
            }
        }

        /// <summary>
        /// Loads the configuration if needed and returns the first sequence of the given type, or
        /// null when none is configured.
        /// </summary>
        public TutorialSequence GetFirstSequenceForTutoType(TutorialType tutorialType)
        {
            TutorialSequence sequence = null;
            if (tutorialConfig == null)
            {
                LoadTutorialConfiguration();
            }
            foreach (TutorialConfigPair configPair in tutorialConfig.tutorialConfigs)
            {
                if (configPair.tutorialType == tutorialType)
                {
                    sequence = configPair.tutorialSequence;
                    break;
                }
            }
            return sequence;
        }

        public TutorialType GetActiveTutorialType()
        {
            return activeTutorialType;
        }

        public TutorialSequence GetActiveSequence()
        {
            return activeSequence;
        }

        /// <summary>
        /// Returns the colour at trainPieceIdx from the first override for the current move count
        /// that has allowed colours and a long enough list, or -1. Example: move 2 with colours [3,
        /// 1] gives 3 for piece 0, 1 for piece 1 and -1 for piece 2.
        /// </summary>
        public int GetAllowedTrainColorForIdx(int trainPieceIdx)
        {
            int moveNumber = matchLogic.levelStatsController.MovesUsed;
            List<int> colorIndices = new List<int>();
            if (activeSequence != null && activeSequence.trainGenRestrictions != null)
            {
                foreach (TutotrialTrainGenOverrides overrides in activeSequence.trainGenRestrictions)
                {
                    if (overrides.moveNumber == moveNumber && overrides.allowedColors.Count > 0)
                    {
                        int wantedColorsCount = overrides.allowedColors.Count;
                        if (trainPieceIdx < overrides.allowedColors.Count)
                        {
                            return overrides.allowedColors[trainPieceIdx];
                        }
                    }
                }
            }

            // Return -1 (no matching rule/no restriction found)
            return -1;
        }

        /// <summary>
        /// Same lookup as GetAllowedTrainColorForIdx, but over the swapper colour lists of the
        /// overrides.
        /// </summary>
        public int GetAllowedSwapperColorForIdx(int trainPieceIdx)
        {
            int moveNumber = matchLogic.levelStatsController.MovesUsed;
            if (activeSequence != null && activeSequence.trainGenRestrictions != null)
            {
                foreach (TutotrialTrainGenOverrides overrides in activeSequence.trainGenRestrictions)
                {
                    if (overrides.moveNumber == moveNumber && overrides.allowedSwapperColors.Count > 0)
                    {
                        int wantedColorsCount = overrides.allowedSwapperColors.Count;
                        if (trainPieceIdx < overrides.allowedSwapperColors.Count)
                        {
                            return overrides.allowedSwapperColors[trainPieceIdx];
                        }
                    }
                }
            }

            // Return -1 (no matching rule/no restriction found)
            return -1;
        }

        /// <summary>
        /// True when any override for the current move count lists allowed train colours.
        /// </summary>
        public bool TrainColorsForCurrentTurnAreRestricted()
        {
            int moveNumber = matchLogic.levelStatsController.MovesUsed;
            if (activeSequence != null && activeSequence.trainGenRestrictions != null)
            {
                foreach (TutotrialTrainGenOverrides overrides in activeSequence.trainGenRestrictions)
                {
                    if (overrides.moveNumber == moveNumber && overrides.allowedColors.Count > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when any override for the current move count lists allowed swapper colours.
        /// </summary>
        public bool SwapperColorsForCurrentTrainAreRestricted()
        {
            int moveNumber = matchLogic.levelStatsController.MovesUsed;
            List<int> colorIndices = new List<int>();
            if (activeSequence != null && activeSequence.trainGenRestrictions != null)
            {
                foreach (TutotrialTrainGenOverrides overrides in activeSequence.trainGenRestrictions)
                {
                    if (overrides.moveNumber == moveNumber && overrides.allowedSwapperColors.Count > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts hand nodes from the sequence's active node onward and subtracts one at the active
        /// node. Example with [Text, Hand, Text, Hand]: active at either of the first two nodes
        /// gives -1 + 2 = 1; with no active node in the list it falls back to the total count.
        /// </summary>
        public int MovesLeftToCompleteTutorial(TutorialType tutorialType)
        {
            TutorialSequence firstSequence = GetFirstSequenceForTutoType(tutorialType);
            TutorialNode activeNode = firstSequence.GetActiveNode();
            bool activeNodeFound = false;
            int movesLeft = 0;
            foreach (TutorialNode node in firstSequence.tutorialNodes)
            {
                if (node == activeNode) {
                    activeNodeFound = true;
                    movesLeft--;
                }
                if (node.tutorialNodeType == TutorialNodeType.HandActivation && activeNodeFound)
                {
                    movesLeft++;
                }
            }
            if (!activeNodeFound)
            {
                movesLeft = MovesNeededToCompleteTutorial(tutorialType);
            }
            return movesLeft;
        }

        /// <summary>
        /// Number of HandActivation nodes in the sequence, that is, the train moves the tutorial
        /// scripts.
        /// </summary>
        public int MovesNeededToCompleteTutorial(TutorialType tutorialType)
        {
            TutorialSequence firstSequence = GetFirstSequenceForTutoType(tutorialType);
            int amountToReturn = 0;
            foreach (TutorialNode node in firstSequence.tutorialNodes)
            {
                if (node.tutorialNodeType == TutorialNodeType.HandActivation)
                {
                    amountToReturn++;
                }
            }
            return amountToReturn;
        }
        
        /// <summary>
        /// Sets the vignette's tap handling for the active node: it catches raycasts only for
        /// InfoText, InfoAnimation, ShowBooster and TapZoneNode, and its button is disabled only
        /// for TapZoneNode. Node types not listed leave the state as it was.
        /// </summary>
        private void UpdateTapAreaState()
        {
            TutorialNode currentNode = activeSequence.GetActiveNode();
            switch (currentNode.tutorialNodeType)
            {
                case TutorialNodeType.InfoText:
                    {
                        tutorialCanvas.vignetteImage.raycastTarget = true;
                        tutorialCanvas.vignetteImage.GetComponent<Button>().interactable = true;
                        break;
                    }
                case TutorialNodeType.InfoAnimation:
                    {
                        tutorialCanvas.vignetteImage.raycastTarget = true;
                        tutorialCanvas.vignetteImage.GetComponent<Button>().interactable = true;
                        break;
                    }
                case TutorialNodeType.HandActivation:
                    {
                        tutorialCanvas.vignetteImage.raycastTarget = false;
                        tutorialCanvas.vignetteImage.GetComponent<Button>().interactable = true;
                        break;
                    }
                case TutorialNodeType.ShowBooster:
                    {
                        tutorialCanvas.vignetteImage.raycastTarget = true;
                        tutorialCanvas.vignetteImage.GetComponent<Button>().interactable = true;
                        break;
                    }
                case TutorialNodeType.BoosterHandActivation:
                    {
                        tutorialCanvas.vignetteImage.raycastTarget = false;
                        tutorialCanvas.vignetteImage.GetComponent<Button>().interactable = true;
                        break;
                    }
                case TutorialNodeType.InfoTextNoTap:
                    {
                        tutorialCanvas.vignetteImage.raycastTarget = false;
                        tutorialCanvas.vignetteImage.GetComponent<Button>().interactable = true;
                        break;
                    }
                case TutorialNodeType.TapZoneNode:
                    {
                        tutorialCanvas.vignetteImage.raycastTarget = true;
                        tutorialCanvas.vignetteImage.GetComponent<Button>().interactable = false;
                        break;
                    }
                case TutorialNodeType.TileFocus:
                    {
                        tutorialCanvas.vignetteImage.raycastTarget = false;
                        tutorialCanvas.vignetteImage.GetComponent<Button>().interactable = true;
                        break;
                    }
                case TutorialNodeType.TileFocusHide:
                    {
                        tutorialCanvas.vignetteImage.raycastTarget = false;
                        tutorialCanvas.vignetteImage.GetComponent<Button>().interactable = true;
                        break;
                    }
                case TutorialNodeType.GiftingNode:
                    {
                        tutorialCanvas.vignetteImage.raycastTarget = false;
                        tutorialCanvas.vignetteImage.GetComponent<Button>().interactable = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Pausing stops the vignette from catching taps, freezes the active node's animator and
        /// notifies the hand; resuming restores the tap state for the active node.
        /// </summary>
        public void NotifyPausedState(bool paused)
        {
            this.paused = paused;
            if (paused)
            {
                tutorialCanvas.vignetteImage.raycastTarget = false;
            }
            else
            {
                UpdateTapAreaState();
            }

            if (activeSequence != null)
            {
                var activeNodeAnim = activeSequence.GetActiveNodeAnimObject();
                if (activeNodeAnim != null)
                {
                    var anim = activeNodeAnim.GetComponent<Animator>();
                    if (anim != null)
                    {
                        anim.enabled = !paused;
                    }
                }
            }

            if (tutorialHandCtrl != null)
            {
                tutorialHandCtrl.NotifyPausedState(paused);
            }
        }

        /// <summary>
        /// Subscribed only by CheckForTutorialLevel: when a booster is applied during a
        /// booster-hand node, its overlay fades, the hand is hidden and the vignette returns to the
        /// grid.
        /// </summary>
        private void OnBoosterApplied(int boosterType)
        {
            if (activeSequence != null)
            {
                var activeNode = activeSequence.GetActiveNode();
                if (activeNode != null && activeNode.tutorialNodeType == TutorialNodeType.BoosterHandActivation)
                {
                    if (boosterOverlay != null)
                    {
                        boosterOverlay.FadeOut();
                    }
                    tutorialHandCtrl.DisableHand();
                    tutorialCanvas.Model.mainVignetteFocusTarget = TutorialCanvasLogic.VignetteFocusTargetType.Grid;
                }
            }
        }

        /// <summary>
        /// The booster slot index of the active booster-hand node, or -1 in every other state.
        /// </summary>
        public int GetBoosterTutorialTargetID()
        {
            if(activeSequence != null)
            {
                TutorialNode activeNode = activeSequence.GetActiveNode();
                if(activeNode.tutorialNodeType == TutorialNodeType.BoosterHandActivation)
                {
                    return activeNode.boosterSlotToShow;
                }
            }
            return -1;
        }

        /// <summary>
        /// A node's character and preset replace the current ones; without them, the defaults are
        /// used only if nothing is shown yet, so earlier choices persist.
        /// </summary>
        private void UpdateCharacter(TutorialNode node)
        {
            if (node.characterPrefab != null)
            {
                activeCharacter = SwapCharacters(node.characterPrefab);
            }
            else if (activeCharacter == null)
            {
                activeCharacter = SwapCharacters(tutorialConfig.defaultCharacter);
            }

            if (node.characterAnimationPreset != null)
            {
                activePreset = SwapAnimationPreset(node.characterAnimationPreset.GetComponent<CharacterAnimationPreset>());
            }
            else if (activePreset == null)
            {
                activePreset = SwapAnimationPreset(tutorialConfig.defaultPreset.GetComponent<CharacterAnimationPreset>());
            }
        }

        /// <summary>
        /// Replaces everything under the character socket with a new instance of the prefab, turned
        /// 180 degrees about Y, scaled by 100 and moved onto the socket's layer.
        /// </summary>
        private GameObject SwapCharacters(GameObject charPrefab)
        {
            Animator activeEyesAnimator = tutorialCanvas.contentCtrl.charAnimationPreset.GetComponent<Animator>();
            foreach (Transform child in tutorialCanvas.contentCtrl.characterSocket.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
            GameObject character = GameObject.Instantiate<GameObject>(charPrefab);
            character.transform.parent = tutorialCanvas.contentCtrl.characterSocket.transform;
            character.transform.localPosition = Vector3.zero;
            character.transform.localRotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));
            character.transform.localScale = Vector3.one * 100f;
            FX.CharacterShadowController fx = character.GetComponent<FX.CharacterShadowController>();
            var tutorialCharacterShadowLayer = tutorialCanvas.contentCtrl.characterSocket.layer;
            character.ReplaceLayerRecursively(character.layer, tutorialCharacterShadowLayer);
            tutorialCanvas.contentCtrl.charAnimationPreset = character.GetComponent<CharacterAnimationPreset>();
            tutorialCanvas.contentCtrl.charAnimationPreset.bodyPrefix = "Tutorial00_";
            tutorialCanvas.contentCtrl.charAnimationPreset.eyesPrefix = "Tutorial00_";
            // The canvas preset now points at the new character's component and is driven by the
            // configuration's tutorial body and eyes animators.
            tutorialCanvas.contentCtrl.charAnimationPreset.ReplaceAnimator(tutorialConfig.tutorialAnimator.GetComponent<Animator>(), tutorialConfig.tutorialEyesAnimator.GetComponent<Animator>());
            ShadowProjector shadowProjector = fx.ingameShadowProjector;

            // The in-game shadow projector and its controller are turned off for the tutorial copy
            // of the character.
            if (shadowProjector != null)
            {
                fx.ingameShadowProjector.enabled = false;
                fx.ingameShadowProjector.gameObject.SetActive(false);
                fx.enabled = false;
            }
 
            return character;
        }

        /// <summary>
        /// Copies the clip tables, the reverse flag and the prefixes from the given preset into the
        /// canvas preset and returns the canvas preset, not the argument; Init runs before the
        /// prefixes are copied.
        /// </summary>
        private CharacterAnimationPreset SwapAnimationPreset(CharacterAnimationPreset newPreset, bool refresh = false)
        {
            tutorialCanvas.contentCtrl.charAnimationPreset.animationClips.Clear();
            tutorialCanvas.contentCtrl.charAnimationPreset.animationEyesClips.Clear();
            foreach (var pair in newPreset.gameObject.GetComponent<CharacterAnimationPreset>().animationClips)
            {
                tutorialCanvas.contentCtrl.charAnimationPreset.animationClips.Add(pair.Key, pair.Value);
            }
            foreach (var pair in newPreset.gameObject.GetComponent<CharacterAnimationPreset>().animationEyesClips)
            {
                tutorialCanvas.contentCtrl.charAnimationPreset.animationEyesClips.Add(pair.Key, pair.Value);
            }
            tutorialCanvas.contentCtrl.charAnimationPreset.reverseOutgoingForTutorial = newPreset.reverseOutgoingForTutorial;
            tutorialCanvas.contentCtrl.charAnimationPreset.Init();
            tutorialCanvas.contentCtrl.charAnimationPreset.bodyPrefix = newPreset.gameObject.GetComponent<CharacterAnimationPreset>().bodyPrefix;
            tutorialCanvas.contentCtrl.charAnimationPreset.eyesPrefix = newPreset.gameObject.GetComponent<CharacterAnimationPreset>().eyesPrefix;
            
            return tutorialCanvas.contentCtrl.charAnimationPreset;
        }

        /// <summary>
        /// Only global level index 0 counts as the initial game tutorial.
        /// </summary>
        public static bool IsLevelInitialGameTutorial(int globalLevelIdx)
        {
            bool initialLevel1 = globalLevelIdx == 0 ? true : false;
            return initialLevel1;
        }

    }
}

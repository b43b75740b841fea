using System;
using System.Collections.Generic;
using System.Linq;
using App;
using App.UI;
using Game;
using Game.UI;
using LevelSelect;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// Does the editor's part for the level-select map: the universe "Map" of room MapA (markers
    /// 4 units apart) and room MapB behind a gate at GateKeys keys, the UI manager prefab with the
    /// map's dialogs, and the objects of the scenes the map loads (LevelSelectMain with the map
    /// root, LevelSelectCommon with the path nodes and camera paths, one scene per room with its
    /// camera, camera boxes and padlock). Dispose puts the shipped prefs and rooms back.
    /// </summary>
    public class MapRig : IDisposable
    {
        public const int GateKeys = 1;
        public static readonly string[] Rooms = { "MapA", "MapB" };
        const int LevelsPerRoom = 13;
        /// <summary>
        /// 4 * 13 + 16 = 68, so a room's markers span 0..48 from its start, leaving 20 units before
        /// the next room: MapA runs 0..48 and MapB 68..116.
        /// </summary>
        const float RoomWidth = 4 * LevelsPerRoom + 16;

        /// <summary>
        /// The level scenes' part, for the levels the map launches.
        /// </summary>
        public readonly LevelRig level;
        /// <summary>
        /// This is set only when LevelSelectMain loads, so it is null before Enter.
        /// </summary>
        public LevelSelectLogic map;

        public MapRig()
        {
            TestWorld.Fresh();
            // The common scene is loaded once a run, as at the program's start.
            LevelSelectCommonController.loadInProgress = false;
            level = new LevelRig();
            // Level files cycle level1, level2, level3 across the 13 levels.
            string levels = "[" + string.Join(",", Enumerable.Range(0, LevelsPerRoom).Select(i => "\"level" + (1 + i % 3) + ".txt\"")) + "]";
            // Every level gets stars at 100, 200 and 300.
            string meta = "[" + string.Join(",", Enumerable.Repeat("{\"star1score\":100,\"star2score\":200,\"star3score\":300,\"secretMissionGoal\":\"Disabled\"}", LevelsPerRoom)) + "]";
            // Each level's single section is fixed at 100 points, equal to star1score.
            string sections = "[" + string.Join(",", Enumerable.Repeat("[{\"scoreFixedNumberOfPoints\":true,\"scoreFixedNumberOfPointsAmount\":100}]", LevelsPerRoom)) + "]";
            string scenes = "[" + string.Join(",", Enumerable.Repeat("\"LevelScene_Test\"", LevelsPerRoom)) + "]";
            foreach (string room in Rooms)
                Resources.Register("Rooms/" + room, new TextAsset("{\"name\":\"" + room + "\",\"levels\":" + levels + ",\"levelSceneNames\":" + scenes + ",\"levelMetaPrefs\":" + meta + ",\"levelSectionMetaPrefs\":" + sections + ",\"streaks\":[]}"));
            // Scene names are "LevelSelect_" plus the room name. OnSceneLoaded relies on this to
            // find the room's index.
            Resources.Register("Universes/Map", new TextAsset("[" + string.Join(",", Rooms.Select(r => "{\"levelSceneName\":\"LevelSelect_" + r + "\",\"roomName\":\"" + r + "\"}")) + "]"));
            // The first hard gate is GateKeys, so it decides when MapB opens. Change the two
            // together.
            Resources.Register("DefaultPrefs/gameprefs", new TextAsset("{\"presetName\":\"Default\",\"hardGatesThresholds\":[" + GateKeys + ",99],\"globalBoosterSlotLimits\":[1,1,1],\"tileDropBasePercentages\":[],\"tileDropOverridePercentages\":[]}"));
            // This must follow the registration above, since it reads the prefs registered there.
            StaticGameData.InitDefaultPrefs();
            StaticGameData.LoadRoomsFromUniverse("Map");

            Resources.Register("Prefabs/AmbientSoundEmitter/AmbientSounds", StreetRig.Asset("AmbientSounds"));
            GameObject goalIcons = LevelRig.Prefab("GoalIconsManager", typeof(GoalIconsManager));
            Resources.Register("Prefabs/Game/GoalIconsManager", goalIcons);
            UIManager ui = LevelRig.Prefab("UIManager", typeof(UIManager)).GetComponent<UIManager>();
            ui.UIPrefabs = UIPrefabs();
            ui.UIPrefabsCaps = new UIManager.UIPrefabsCapacityDictionary();
            Resources.Register("Prefabs/Game/UIManager", ui.gameObject);

            // This subscribes only after every resource is registered, so scenes that load later
            // find them.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        public void Dispose()
        {
            // Unsubscribe first, so no scene loaded during teardown is filled from a half-reset
            // rig.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            // With the registration cleared, InitDefaultPrefs reads the shipped prefs again, and a
            // null universe drops the rooms loaded above.
            Resources.Register("DefaultPrefs/gameprefs", null);
            StaticGameData.InitDefaultPrefs();
            StaticGameData.LoadRoomsFromUniverse(null);
        }

        static GameObject Dialog(string name, params Type[] logic)
        {
            return LevelRig.Prefab(name, new[] { typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster) }.Concat(logic).ToArray());
        }

        /// <summary>
        /// The level's dialogs of LevelRig, and the map's.
        /// </summary>
        static UIManager.UIPrefabsDictionary UIPrefabs()
        {
            // This adds to the dictionary of the UIManager that LevelRig built, so the level's
            // dialogs stay. It needs LevelRig to have been constructed first.
            UIManager.UIPrefabsDictionary prefabs = UIManager.Instance.UIPrefabs;
            prefabs[UIPrefabKey.LevelButtonHighlight] = LevelRig.Prefab("LevelButtonHighlight", typeof(CanvasGroup), typeof(MapAvatarPointerLogic));
            prefabs[UIPrefabKey.LevelButtonStats] = LevelRig.Prefab("LevelButtonStats", typeof(LevelMarkerStatsAnimation));
            prefabs[UIPrefabKey.SimpleVignette] = Dialog("SimpleVignette", typeof(SimpleVignetteCanvasLogic));
            prefabs[UIPrefabKey.SimpleVignette].GetComponent<SimpleVignetteCanvasLogic>().vignette.AddComponent<Image>();
            prefabs[UIPrefabKey.ConfirmationPrompt] = Dialog("ConfirmationPrompt", typeof(YesNoPromptCanvasLogic));
            prefabs[UIPrefabKey.RateYesNo] = Dialog("RateYesNo", typeof(RateYesNoPromptCanvasLogic));
            prefabs[UIPrefabKey.RatePrompt] = Dialog("RatePrompt", typeof(RateCanvasLogic));
            return prefabs;
        }

        /// <summary>
        /// The map's pre-level dialog: one slot per booster of the config.
        /// </summary>
        static GameObject BoosterSelect()
        {
            GameObject prefab = Dialog("BoosterSelectLandscape", typeof(BoosterSelectCanvasConfig), typeof(BoosterSelectCanvasLogic));
            BoosterSelectCanvasLogic dialog = prefab.GetComponent<BoosterSelectCanvasLogic>();
            dialog.objectivesListPrefab = LevelRig.Prefab("ObjectivesList", typeof(RectTransform), typeof(ObjectivesListLogic));
            dialog.rankingsListPrefab = LevelRig.Prefab("RankingsList", typeof(RectTransform), typeof(RankingsListLogic));
            dialog.yesNoPromptLandscapePrefab = Dialog("YesNoPrompt", typeof(YesNoPromptCanvasLogic));
            dialog.boosterPanelSlots = new List<BoosterSelectCanvasLogic.BoosterCanvasSlot>();
            // Slot order follows the config. orderInPanel is the count before adding, so 0, 1, 2
            // and so on.
            foreach (Game.Boosters.Booster.BoosterType type in StaticGameData.BoosterCfg.slots)
            {
                GameObject slot = LevelRig.Prefab("Slot" + type, typeof(RectTransform), typeof(Button), typeof(TMPro.TextMeshProUGUI));
                dialog.boosterPanelSlots.Add(new BoosterSelectCanvasLogic.BoosterCanvasSlot
                {
                    boosterType = type, orderInPanel = dialog.boosterPanelSlots.Count, boosterButton = slot.GetComponent<Button>(),
                    amountLabel = slot.GetComponent<TMPro.TextMeshProUGUI>(), lockObject = new GameObject("Lock"), lockObjectLabel = slot.GetComponent<TMPro.TextMeshProUGUI>()
                });
            }
            return prefab;
        }

        /// <summary>
        /// The map's top bar, with its dim panel and six hearts.
        /// </summary>
        static GameObject TopBar()
        {
            GameObject bar = StreetRig.Asset("LevelSelectUILandscape", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster));
            StreetRig.Deep(bar, 2, typeof(LevelSelectCanvasLogic));
            LevelSelectCanvasLogic logic = bar.GetComponent<LevelSelectCanvasLogic>();
            logic.dimPanelPrefab = StreetRig.Asset("DimPanel", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
            StreetRig.Part(bar, "Stars", typeof(RectTransform), typeof(StarIndicatorLogic));
            HeartWidgetsBar hearts = logic.energyIndicator.heartWidgetBar;
            // Each of the six hearts gets HeartFillSteps animated images and as many static ones,
            // in step order.
            for (int i = 0; i < 6; i++)
            {
                GameObject heart = StreetRig.Part(hearts.gameObject, "Heart");
                StreetRig.Deep(heart, 1, typeof(HeartWidget));
                HeartWidget widget = heart.GetComponent<HeartWidget>();
                for (int step = 0; step < HeartWidget.HeartFillSteps; step++)
                {
                    widget.heartSteps.Add(StreetRig.Part(heart, "Step" + step, typeof(Image)).GetComponent<Image>());
                    widget.heartStepsStatic.Add(StreetRig.Part(heart, "StaticStep" + step, typeof(Image)).GetComponent<Image>());
                }
                hearts.heartWidgets.Add(widget);
            }
            return bar;
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == "LoaderMenuScene") Build(scene, MenuLoader);
            else if (scene.name == "LevelSelectMain") Build(scene, MapRoot);
            else if (scene.name == "LevelSelectCommon") Build(scene, Common);
            else if (scene.name.StartsWith("LevelSelect_")) Build(scene, root => Room(root, Array.IndexOf(Rooms, scene.name.Substring("LevelSelect_".Length))));
        }

        /// <summary>
        /// A scene's root built inactive, as the scene file holds it, then woken in its scene.
        /// </summary>
        static void Build(Scene scene, Action<GameObject> fill)
        {
            GameObject root = new GameObject(scene.name);
            // Components added while the root is inactive don't Awake until it is activated. So
            // they wake with their fields filled and already in the target scene.
            root.SetActive(false);
            fill(root);
            SceneManager.MoveGameObjectToScene(root, scene);
            root.SetActive(true);
        }

        static GameObject Part(GameObject parent, string name, params Type[] components)
        {
            GameObject go = new GameObject(name, components);
            // Passing false keeps the local transform, so a position set later is the only
            // placement.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        static void MenuLoader(GameObject root)
        {
            Object[] loadingScreens = BootWorld.LoadingScreenPrefabs();
            MenuLoaderLogic loader = Part(root, "MenuLoader").AddComponent<MenuLoaderLogic>();
            // This expects at least two loading screens, landscape first, then portrait.
            loader.loadingScreenLandscapePrefab = loadingScreens[0];
            loader.loadingScreenPortraitPrefab = loadingScreens[1];
        }

        void MapRoot(GameObject root)
        {
            Part(root, "EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
            map = Part(root, "LevelSelect").AddComponent<LevelSelectLogic>();
            map.levelSelectCanvasLandscapePrefab = TopBar();
            map.boosterSelectCanvasLandscapePrefab = BoosterSelect();
            GameObject tutorial = StreetRig.Asset("TutorialUILandscape", typeof(RectTransform), typeof(Canvas));
            StreetRig.Deep(tutorial, 2, typeof(TutorialCanvasLogic));
            // The content comes from its own prefab when the canvas initializes.
            Object.DestroyImmediate(tutorial.GetComponent<TutorialCanvasLogic>().contentCtrl.gameObject);
            map.tutorialCanvasLandscapePrefab = tutorial;
            GameObject content = StreetRig.Asset("Tutorial3DContent", typeof(TutorialUIAnimEventForwarder));
            GameObject character = StreetRig.Part(content, "Character", typeof(Animator));
            StreetRig.Part(character, "Eyes", typeof(Animator));
            LevelRig.Wire(character.AddComponent<CharacterAnimationPreset>());
            content.AddComponent<Game.Tutorial.Tutorial3DContentController>().charAnimationPreset = character.GetComponent<CharacterAnimationPreset>();
            StreetRig.Deep(content, 1, typeof(Game.Tutorial.Tutorial3DContentController));
            map.tutorial3DContentPrefab = content;
            map.tutorialVignettePrefab = StreetRig.Asset("TutorialVignette", typeof(RectTransform), typeof(Image), typeof(Button));
            StreetRig.Part((GameObject)map.tutorialVignettePrefab, "Masked", typeof(RectTransform), typeof(Image));
            map.tutorialUITapHandPrefab = StreetRig.Asset("TapHand", typeof(RectTransform), typeof(Game.Tutorial.TapZoneNodeHandController));
            StreetRig.Part(map.tutorialUITapHandPrefab, "Hand", typeof(RectTransform), typeof(Image));
            map.tutorialUITapZonePrefab = StreetRig.Asset("TapZone", typeof(RectTransform), typeof(Image), typeof(Button));
            map.levelButtonVignetteMaskMat = new Material(Shader.Find("Standard"));
        }

        static void Common(GameObject root)
        {
            LevelSelectCommonController common = root.AddComponent<LevelSelectCommonController>();
            common.pathNodesRoots = new List<GameObject>();
            common.cameraPaths = new List<Util.CatmullRomTrackLogic>();
            GameObject cameraPaths = Part(root, "CameraPaths");
            for (int r = 0; r < Rooms.Length; r++)
            {
                GameObject room = Part(root, Rooms[r]);
                // The level path passes through the room's markers in level order.
                Vector3[] path = Enumerable.Range(0, LevelsPerRoom).Select(i => Marker(r, i)).ToArray();
                Track(room, "LevelPath", path);
                GameObject nodes = Part(room, "PathNodes");
                // Markers are created in level order, so child i is level i of the room.
                for (int i = 0; i < LevelsPerRoom; i++)
                {
                    GameObject marker = Part(nodes, "Level" + i, typeof(BoxCollider));
                    marker.transform.position = Marker(r, i);
                    marker.GetComponent<BoxCollider>().size = new Vector3(2, 2, 2);
                    LevelRig.Wire(marker.AddComponent<LevelMarkerLogic>(), 1);
                    LevelRig.Wire(Part(marker, "Stats").AddComponent<LevelMarkerStatsBase>(), 1);
                }
                common.pathNodesRoots.Add(nodes);
                // The camera path runs 8 units past the room's first and last markers: -8..56 for
                // MapA and 60..124 for MapB. The two paths don't overlap as long as RoomWidth
                // exceeds 4 * (LevelsPerRoom - 1) + 16.
                common.cameraPaths.Add(Track(cameraPaths, "CameraPath" + r, new[] { Marker(r, 0) - Vector3.right * 8, Marker(r, LevelsPerRoom - 1) + Vector3.right * 8 }));
            }
        }

        public static Vector3 Marker(int room, int level)
        {
            // For example, Marker(1, 2) is 1 * 68 + 2 * 4 = 76.
            return new Vector3(room * RoomWidth + level * 4, 0, 0);
        }

        static Util.CatmullRomTrackLogic Track(GameObject parent, string name, Vector3[] points)
        {
            Util.CatmullRomTrackLogic track = Part(parent, name, typeof(MeshFilter), typeof(MeshRenderer)).AddComponent<Util.CatmullRomTrackLogic>();
            track.positionList = points;
            return track;
        }

        static void Room(GameObject root, int id)
        {
            GameObject logic = Part(root, "SceneRoot");
            LevelSelectSceneRootLogic room = logic.AddComponent<LevelSelectSceneRootLogic>();
            room.sceneRootID = id;
            room.sharedObjects = Part(logic, "Shared");
            room.sceneCamera = Part(logic, "Camera", typeof(Camera)).GetComponent<Camera>();
            LevelSelectCameraConfig config = room.sceneCamera.gameObject.AddComponent<LevelSelectCameraConfig>();
            config.distanceToPath = config.distanceToPathLandscape = 20;
            config.panningMaxSpeedX = config.panningMaxSpeedXLandscape = 50;
            // This is the midpoint of the room's markers, 24 for MapA. Boxes RoomWidth - 8 = 60
            // wide then cover -6..54.
            Vector3 centre = (Marker(id, 0) + Marker(id, LevelsPerRoom - 1)) / 2;
            room.cameraBoxPortrait = Box(logic, "CameraBoxPortrait", centre, new Vector3(RoomWidth - 8, 4, 60));
            room.cameraBoxLandscape = Box(logic, "CameraBoxLandscape", centre, new Vector3(RoomWidth - 8, 4, 60));
            // The stopper sits 6 past the last marker, at 54 for MapA, inside the camera path's
            // end at 56.
            room.cameraPanStopper = Box(logic, "PanStopper", Marker(id, LevelsPerRoom - 1) + Vector3.right * 6, new Vector3(2, 4, 4));
            room.cameraFocalPoint = Part(logic, "FocalPoint").transform;
            room.cameraFocalPoint.position = centre;
            GameObject padlock = Part(logic, "Padlock", typeof(RectTransform), typeof(Canvas), typeof(FMODUnity.StudioEventEmitter));
            // The padlock stands at the stopper, at the end of the room it closes.
            padlock.transform.position = room.cameraPanStopper.transform.position;
            room.padlock = padlock.AddComponent<PadlockLogic>();
            StreetRig.Wire(room.padlock);
            // Only the key-acquired condition has an icon.
            room.padlock.icons = new PadlockLogic.RewardConditionIconDictionary { { Game.Rewards.ADRewardEventType.KeyAcquired, Part(padlock, "KeyIcon") } };
            padlock.AddComponent<PadlockAnimation>();
        }

        static BoxCollider Box(GameObject parent, string name, Vector3 position, Vector3 size)
        {
            BoxCollider box = Part(parent, name, typeof(BoxCollider)).GetComponent<BoxCollider>();
            box.transform.position = position;
            box.size = size;
            return box;
        }

        /// <summary>
        /// Loads the map's main scene and runs frames until its rooms are up and the dialogs of
        /// the return have run.
        /// </summary>
        public void Enter()
        {
            SceneManager.LoadScene("LevelSelectMain");
            // This is a fixed budget of 120 frames, not a wait on a condition. If scenes or
            // dialogs take longer to settle, raise it.
            RunFrames(120);
        }

        public void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++) PlayerLoop.RunFrame();
        }

        public LevelMarkerLogic MarkerOf(int globalLevelIdx)
        {
            // Only initialized markers count. First throws if no marker has that index.
            return Object.FindObjectsOfType<LevelMarkerLogic>().First(m => m.initialized && m.globalLevelIdx == globalLevelIdx);
        }

        /// <summary>
        /// A finger put down and lifted on a world point, through the map's camera.
        /// </summary>
        public void Tap(Vector3 world)
        {
            Vector2 position = Camera.main.WorldToScreenPoint(world);
            // The touch begins and ends on separate frames, so the tap takes a down and an up.
            Input.SetTouches(new Touch { fingerId = 0, position = position, phase = TouchPhase.Began });
            PlayerLoop.RunFrame();
            Input.SetTouches(new Touch { fingerId = 0, position = position, phase = TouchPhase.Ended });
            PlayerLoop.RunFrame();
            // This clears the touches and runs one more frame with no finger down.
            Input.SetTouches();
            PlayerLoop.RunFrame();
        }
    }

    /// <summary>
    /// Does the part of the padlock's animator controller asset that the gate waits on: once
    /// told to unlock, the padlock ends in its dead state.
    /// </summary>
    public class PadlockAnimation : MonoBehaviour
    {
        void LateUpdate()
        {
            Animator animator = GetComponent<LevelSelect.PadlockLogic>().animator;
            // This runs in LateUpdate, after the animator's update. The state check keeps
            // PadlockDead from being restarted every frame once Unlock is set.
            if (animator.GetBool("Unlock") && !animator.GetCurrentAnimatorStateInfo(0).IsName("PadlockDead")) animator.Play("PadlockDead", 0);
        }
    }
}

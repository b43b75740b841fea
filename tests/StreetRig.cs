/*
 * Builds for tests what the editor and the app's boot would provide: prefabs registered in
 * Resources, child objects, and components whose null public references are filled by reflection.
 * Asset registers a new object and then calls Add. Add calls Deep, which adds each component and
 * hands the game's own MonoBehaviours to Wire. Wire creates child Parts for missing references and
 * recurses through Deep with one less depth. Boot sets up the FMOD manager, the colour config, the
 * language database and the UI manager pools. Street and StreetScene compose all of these into an
 * inactive street scene that StreetScene finally activates for one frame. ClipEndEvents sends a
 * message when an Animator enters a listed state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App;
using App.UI;
using Game.UI;
using Street;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tests
{
    /// <summary>
    /// Does the editor's part for the street, the decorator and the settings screen: prefabs and
    /// scene objects with their Inspector fields set, and the boot's part (FMOD manager prefab,
    /// language database, UI manager prefab).
    /// </summary>
    public static class StreetRig
    {
        /// <summary>
        /// Keeps registration paths unique, so several assets with the same name, such as the
        /// RewardNotificationUI built by more than one helper, never share a path. It is static and
        /// never reset, so the numbers keep growing across tests.
        /// </summary>
        static int assetCount;

        /// <summary>
        /// A prefab asset: registered first, so building it sends no messages.
        /// </summary>
        public static GameObject Asset(string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            // The first Asset("Giftbox") made while the counter is 0 is registered as
            // "StreetTest/Giftbox_0", and the counter moves on to 1. Registration comes before any
            // component is added.
            Resources.Register("StreetTest/" + name + "_" + assetCount++, go);
            Add(go, components);
            return go;
        }

        public static GameObject Part(GameObject parent, string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            // worldPositionStays false keeps the child's local position, rotation and scale as
            // they are, relative to the parent.
            go.transform.SetParent(parent.transform, false);
            Add(go, components);
            return go;
        }

        public static void Add(GameObject go, params Type[] components)
        {
            // Depth 0 means references to the game's own components are left for the test to set.
            Deep(go, 0, components);
        }

        /// <summary>
        /// Adds components wired depth levels into the game's own referenced components too.
        /// </summary>
        public static void Deep(GameObject go, int depth, params Type[] components)
        {
            foreach (Type t in components)
            {
                // An existing component of the type is reused, so adding RectTransform or UIButton
                // to an object that already has one does not add a second.
                Component c = go.GetComponent(t) ?? go.AddComponent(t);
                // Only MonoBehaviours from the game's assembly are wired; engine components such
                // as MeshRenderer or Canvas keep whatever they were created with.
                if (c is MonoBehaviour && t.Assembly == typeof(StaticGameData).Assembly) Wire(c, depth);
            }
        }

        /// <summary>
        /// Fills the null Inspector references of a component to engine objects with child objects,
        /// as the editor's wiring would; references to the game's own components are the test's.
        /// </summary>
        public static void Wire(Component c, int depth = 0)
        {
            // Walks up the class chain to MonoBehaviour, so public fields declared on game base
            // classes are filled too. DeclaredOnly makes each field come up exactly once. Only
            // public instance fields are visited.
            for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    // TMP_Text is abstract, so fields of that type get the concrete
                    // TextMeshProUGUI.
                    Type ft = f.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : f.FieldType;
                    object v = f.GetValue(c);
                    bool own = ft.Assembly == typeof(StaticGameData).Assembly;
                    // A field is skipped if it already holds a live object, or any non-null value
                    // for plain types. Fields of the game's own types are also skipped at depth 0,
                    // and at any depth when they are not components. Dictionaries and data classes
                    // therefore stay as they are.
                    if ((v is UnityEngine.Object o ? o : v != null) || (own && (depth == 0 || !typeof(Component).IsAssignableFrom(ft)))) continue;
                    // GameObject and Transform fields get a new child named after the field.
                    if (ft == typeof(GameObject)) f.SetValue(c, Part(c.gameObject, f.Name));
                    else if (ft == typeof(Transform)) f.SetValue(c, Part(c.gameObject, f.Name).transform);
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
                    {
                        // For a game component field at depth 2 the child is wired at depth 1, and
                        // its own component fields at depth 0. In StreetScene,
                        // LevelSelectCanvasLogic at depth 2 gets energyIndicator, that indicator
                        // gets heartWidgetBar, and the bar's heartWidgets list is created empty.
                        // Engine components recurse too, but Deep does not wire them, so the
                        // recursion ends there.
                        GameObject part = Part(c.gameObject, f.Name);
                        Deep(part, depth - 1, ft);
                        f.SetValue(c, part.GetComponent(ft));
                    }
                    else if (ft == typeof(Material)) f.SetValue(c, new Material(Shader.Find("Standard")));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                }
            }
        }

        /// <summary>
        /// A dialog's dim plane is a quad with its own material.
        /// </summary>
        public static void Dim(PopUpDialogLogic dialog)
        {
            // dimPlane is a GameObject that Wire made as a plain child, so it gets a renderer and
            // material here.
            dialog.dimPlane.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
        }

        public static Sprite Sprite()
        {
            // A 10 by 10 texture used whole, with its pivot at the centre.
            return UnityEngine.Sprite.Create(new Texture2D(10, 10), new Rect(0, 0, 10, 10), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// What a tap on a button does.
        /// </summary>
        public static void Tap(Button button)
        {
            // Goes through Button's submit handler, which invokes onClick only while the button is
            // active and interactable.
            button.OnSubmit(null);
        }

        public static T Find<T>(Component root, string name) where T : Component
        {
            return DecoratorLogic.FindTransform(root.transform, name).GetComponent<T>();
        }

        /// <summary>
        /// The boot's part: the FMOD manager prefab with its event pools, the language database, and
        /// the UI manager prefab with the given UI prefabs.
        /// </summary>
        public static void Boot(Dictionary<UIPrefabKey, GameObject> uiPrefabs, params string[] soundEvents)
        {
            // Every pool setup has the VolumeControl snapshot with one instance; each listed sound
            // event gets two.
            FMODManager fmod = Asset("FMODManager", typeof(FMODManager)).GetComponent<FMODManager>();
            fmod.eventInstancePoolSetup = new FMODManager.EventInstancePoolSetup { { "snapshot:/VolumeControl", 1 } };
            // The indexer is used, so a sound event listed twice overwrites its entry instead of
            // throwing.
            foreach (string e in soundEvents) fmod.eventInstancePoolSetup[e] = 2;
            Resources.Register("Prefabs/Game/FMODManager", fmod.gameObject);

            // The colour config is a scene object, not a registered prefab; its preset lists are
            // left empty.
            Game.CharacterColorPresetConfig colors = new GameObject("Configs").AddComponent<Game.CharacterColorPresetConfig>();
            colors.globalPerLevelColorPresetCount = 6;
            colors.colorPresets = new List<Game.CharacterColorPresetConfig.CharacterColorPresetEntry>();
            colors.levelColorSchemes = new List<Game.CharacterColorPresetConfig.LevelColorSchemeEntry>();

            // The language database is loaded before the UI manager so that UI prefabs built later
            // can find strings.
            StaticGameData.languageDatabase = new LanguageStringDatabase();
            StaticGameData.languageDatabase.LoadCurrentLanguage();

            // Asset already registered this object under its test path; it is registered a second
            // time under the boot's path.
            Resources.Register("Prefabs/Game/GoalIconsManager", Asset("GoalIconsManager", typeof(Game.UI.GoalIconsManager)));
            UIManager ui = Asset("UIManager", typeof(UIManager)).GetComponent<UIManager>();
            // Both dictionaries are replaced, so the UI manager sees only the given prefabs and no
            // capacity entries.
            ui.UIPrefabs = new UIManager.UIPrefabsDictionary();
            ui.UIPrefabsCaps = new UIManager.UIPrefabsCapacityDictionary();
            foreach (KeyValuePair<UIPrefabKey, GameObject> entry in uiPrefabs) ui.UIPrefabs[entry.Key] = entry.Value;
            Resources.Register("Prefabs/Game/UIManager", ui.gameObject);
            // Pools are initialized last, once the prefab dictionary is filled and the UIManager
            // prefab is registered.
            UIManager.Instance.InitializeUIPools();
        }
    
        // The street scene ---------------------------------------------------------------------

        /// <summary>
        /// The catalog as the editor holds it, one entry per id (ids are list positions): starter
        /// parts 0..6, an owned door 7 and colour 8, a locked door 9 (earned by reward 1), two
        /// non-decorator fillers, and the door 12 sold as VM_Decorator_12.
        /// </summary>
        public static ADItemCatalog Catalog()
        {
            // Created as a scene object and not registered. Each entry's id equals its list
            // position, so the 13 types give ids 0 to 12, and id 12 is a HouseDoor with quantity
            // 2.
            ADItemCatalog catalog = new GameObject("ItemCatalog").AddComponent<ADItemCatalog>();
            catalog.starterItems = new List<int> { 0, 1, 2, 3, 4, 5, 6 };
            catalog.editableCatalog = new List<ADItemCatalog.ADItemData>();
            ADItemCatalog.ADItemType[] types = { ADItemCatalog.ADItemType.HouseDoor, ADItemCatalog.ADItemType.HouseWall, ADItemCatalog.ADItemType.HouseRoof,
                ADItemCatalog.ADItemType.HouseWindows, ADItemCatalog.ADItemType.HouseOrnament, ADItemCatalog.ADItemType.Flag, ADItemCatalog.ADItemType.HouseColor,
                ADItemCatalog.ADItemType.HouseDoor, ADItemCatalog.ADItemType.HouseColor, ADItemCatalog.ADItemType.HouseDoor,
                ADItemCatalog.ADItemType.Coins, ADItemCatalog.ADItemType.Coins, ADItemCatalog.ADItemType.HouseDoor };
            int[] numbers = { 0, 0, 0, 0, 0, 0, 0, 1, 1, 3, 0, 0, 2 };
            for (int i = 0; i < types.Length; i++)
            {
                // Only id 9 gets a lock property value, StaticGameData.InitialPropertyValue; every
                // other entry's lock value is 0, and no entry depends on another item.
                catalog.editableCatalog.Add(new ADItemCatalog.ADItemData
                {
                    id = i, type = types[i], quantity = numbers[i], decoratorMaterial = new Material(Shader.Find("Standard")),
                    lockCondition = new ADItemCatalog.ADItemLockCondition { propertyValue = i == 9 ? StaticGameData.InitialPropertyValue : 0, dependentItems = new List<int>() }
                });
            }
            return catalog;
        }

        static Game.Rewards.ADReward Reward(int id, Game.Rewards.ADRewardType type, int item, int propertyValue)
        {
            // Every reward built here fires on a PropertyValueIncreased event at the given
            // property value and grants one of the given item.
            return new Game.Rewards.ADReward
            {
                rewardID = id,
                rewardItem = new Game.Rewards.ADRewardItem { rewardType = type, itemCatalogID = item, amount = 1 },
                rewardCondition = new Game.Rewards.ADRewardConditions { rewardEvent = Game.Rewards.ADRewardEventType.PropertyValueIncreased, propertyValue = propertyValue }
            };
        }

        /// <summary>
        /// A house prefab: its boundaries, part groups with numbered variants, the door
        /// indicator and the property value sign.
        /// </summary>
        public static Transform House(string name)
        {
            // The two boundaries sit 4 units apart along z, at -2 and 2.
            GameObject house = Asset(name);
            Part(house, "BoundaryLeft").transform.localPosition = new Vector3(0, 0, -2);
            Part(house, "BoundaryRight").transform.localPosition = new Vector3(0, 0, 2);
            string[][] groups = { new[] { "Doors", "Door0", "Door1", "Door2", "Door3" }, new[] { "Windows", "Windows0" },
                new[] { "Ornaments", "Ornament0", "Wall0" }, new[] { "Roofs", "Roof0" }, new[] { "Flags", "Flag0" } };
            // The first name in each group array is the group object; the remaining names become
            // its children, each with a MeshRenderer and its own material.
            foreach (string[] g in groups)
            {
                GameObject group = Part(house, g[0]);
                for (int i = 1; i < g.Length; i++) Part(group, g[i], typeof(MeshRenderer)).GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            }
            Part(house, "DoorIndicator", typeof(Street.PlayerDoorIndicator));
            Part(house, "PropertyValue", typeof(PropertyValueDisplayController));
            return house.transform;
        }

        static GameObject Button(string path, bool color, params Type[] extra)
        {
            // Asset registers the button under a test path; it is registered again under the given
            // path at the end.
            GameObject button = Asset(path, typeof(RectTransform), typeof(MeshRenderer));
            GameObject icon = Part(button, "Icon", typeof(MeshRenderer));
            if (color) icon.AddComponent<ColorButtonBehavior>();
            // UIButton is added after the renderer and the Icon child exist. Wiring it creates
            // newItemRibbon as a child GameObject, which then gets a GlassBehaviour.
            Add(button, typeof(UIButton));
            Add(button, extra);
            button.GetComponent<UIButton>().newItemRibbon.AddComponent<GlassBehaviour>();
            Resources.Register(path, button);
            return button;
        }

        /// <summary>
        /// The street scene as the editor sets it up: configs, the neighbourhood with its house
        /// prefabs, and the decorator with its panels, tabs and button prefabs.
        /// </summary>
        public static DecoratorLogic Street(Dictionary<UIPrefabKey, GameObject> uiPrefabs)
        {
            // The caller's dictionary is filled in place, so the same prefabs reach Boot and stay
            // visible to the caller.
            uiPrefabs[UIPrefabKey.FacebookSign] = Asset("FacebookSign", typeof(BoxCollider), typeof(Game.UI.FacebookSignLogic));
            uiPrefabs[UIPrefabKey.Giftbox] = Asset("Giftbox");
            GameObject padlock = Asset("Padlock", typeof(RectTransform), typeof(Canvas), typeof(FMODUnity.StudioEventEmitter), typeof(LevelSelect.PadlockLogic));
            // The padlock shows an Icon child for the PropertyValueIncreased condition.
            padlock.GetComponent<LevelSelect.PadlockLogic>().icons = new LevelSelect.PadlockLogic.RewardConditionIconDictionary { { Game.Rewards.ADRewardEventType.PropertyValueIncreased, Part(padlock, "Icon") } };
            uiPrefabs[UIPrefabKey.Padlock] = padlock;
            GameObject notification = Asset("RewardNotificationUI", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster), typeof(Game.UI.RewardNotificationCanvasLogic));
            // rewardClaimScreenGO was created by Wire; the claim controller sits on its Claim
            // child.
            Part(notification.GetComponent<Game.UI.RewardNotificationCanvasLogic>().rewardClaimScreenGO, "Claim", typeof(Game.UI.RewardClaimScreenController));
            uiPrefabs[UIPrefabKey.RewardNotification] = notification;
            Boot(uiPrefabs, "event:/UI/Build_House_Door", "event:/UI/Build_House_Paint");
            Catalog();
            Game.Rewards.ADRewardCatalog rewards = Asset("ADRewardCatalog", typeof(Game.Rewards.ADRewardCatalog)).GetComponent<Game.Rewards.ADRewardCatalog>();
            // Reward 1 unlocks catalog item 9 at 200000, the entry Catalog locks.
            rewards.rewardCatalog.AddRange(new[] { Reward(1, Game.Rewards.ADRewardType.HouseItem, 9, 200000),
                Reward(2, Game.Rewards.ADRewardType.House, 96, 300000), Reward(3, Game.Rewards.ADRewardType.House, 97, 1000000) });
            Resources.Register("Prefabs/Rewards/ADRewardCatalog", rewards.gameObject);
            Game.Rewards.ADRewardManager.Get().Init();
            Resources.Register("Prefabs/Rewards/GiftingManager", Asset("GiftingManager", typeof(Game.Social.GiftingManager)));

            // Eight button prefabs in all. The PURCHASE variants carry a PriceLabel, and the
            // LOCKED variants get a PadlockAnchor child.
            Button("Prefabs/Street/Decorator_Button", false);
            Button("Prefabs/Street/Decorator_Button_MYSTERY", false);
            Button("Prefabs/Street/Decorator_Button_PURCHASE", false, typeof(Decorator.UI.PriceLabel));
            Part(Button("Prefabs/Street/Decorator_Button_LOCKED", false), "PadlockAnchor");
            Button("Prefabs/Street/Color_Button", true);
            Button("Prefabs/Street/Color_Button_MYSTERY", true);
            Button("Prefabs/Street/Color_Button_PURCHASE", true, typeof(Decorator.UI.PriceLabel));
            Part(Button("Prefabs/Street/Color_Button_LOCKED", true), "PadlockAnchor");

            GameObject scene = new GameObject("StreetScene");
            // The scene stays inactive while it is assembled, so no Awake or OnEnable runs on its
            // components until StreetScene activates it.
            scene.SetActive(false);
            PopulateNeighborhood street = Part(scene, "Neighborhood", typeof(PopulateNeighborhood)).GetComponent<PopulateNeighborhood>();
            street.Houses = new[] { House("House0"), House("House1"), House("House2") };
            street.EndStreet = House("Fence");
            street.CameraBounds = Part(scene, "CameraBounds");

            GameObject canvas = Part(scene, "DecoratorCanvas", typeof(RectTransform), typeof(Canvas));
            GameObject decorator = Part(canvas, "Decorator", typeof(DecoratorLogic), typeof(DecoratorPopulate));
            decorator.GetComponent<DecoratorPopulate>().populateNeighborhood = street;
            // Each tab is a Transform field that Wire filled when DecoratorPopulate was added; it
            // is read by reflection and given a renderer, a UITab and a UIButton.
            foreach (Transform tab in new[] { "Tab_Walls", "Tab_Doors", "Tab_Ornaments", "Tab_Windows", "Tab_Colors", "Tab_Flags" }.Select(n => (Transform)typeof(DecoratorPopulate).GetField(n).GetValue(decorator.GetComponent<DecoratorPopulate>())))
            {
                Add(tab.gameObject, typeof(MeshRenderer), typeof(UITab), typeof(UIButton));
            }
            DecoratorLogic logic = decorator.GetComponent<DecoratorLogic>();
            // Wire had filled orient with a new child; it is set back to null here.
            logic.orient = null;
            logic.DecoratorOptionsButton = Part(canvas, "Options", typeof(RectTransform), typeof(MeshRenderer), typeof(UIButton)).GetComponent<UIButton>();
            logic.DecoratorOptionsButton.bIsOptionsButton = true;
            return logic;
        }

        /// <summary>
        /// The street scene's camera rig, title screen and street logic, their Inspector fields
        /// set as in the editor, around the neighbourhood and decorator of Street, with the given
        /// UI prefabs besides; a later visit skips the title screen.
        /// </summary>
        public static StreetCameraLogic StreetScene(int levelsCompleted, Dictionary<UIPrefabKey, GameObject> uiPrefabs, bool laterVisit = false)
        {
            // The house data, title-screen flag and level loader data are static, so they are
            // reset before each scene is built.
            PopulateNeighborhood.myHouseData = null;
            // A later visit sets initialTitleScreenAccess to false, so the title screen is
            // skipped.
            TitleScreen.initialTitleScreenAccess = !laterVisit;
            StaticGameData.levelLoaderData = null;
            GameObject connect = Asset("FacebookConnectUILandscape", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster));
            // Depth 1 lets the connect canvas logic get its own referenced components, including
            // the vignette object, which then gets an Image.
            Deep(connect, 1, typeof(FacebookConnectCanvasLogic));
            connect.GetComponent<FacebookConnectCanvasLogic>().vignette.AddComponent<Image>();
            // The first levelsCompleted levels get score 100, and the total is set to match.
            for (int i = 0; i < levelsCompleted; i++) StaticGameData.GetLevelProgressData(i).score = 100;
            StaticGameData.CurrentProgressData.totalLevelsCompleted = levelsCompleted;
            // The street's first-visit tutorial: a text, then the tap zone over the door.
            LevelRig.Tutorial(Game.Tutorial.TutorialType.FirstTimeStreet,
                new Game.Tutorial.TutorialNode { tutorialNodeType = Game.Tutorial.TutorialNodeType.InfoText, infoText = "LoadingTip03" },
                new Game.Tutorial.TutorialNode { tutorialNodeType = Game.Tutorial.TutorialNodeType.TapZoneNode });
            // Added before Street, which passes the dictionary on to Boot.
            uiPrefabs[UIPrefabKey.FacebookConnect] = connect;
            DecoratorLogic decorator = Street(uiPrefabs);
            Resources.Register("Prefabs/AmbientSoundEmitter/AmbientSounds", Asset("AmbientSounds"));
            // The decorator's root is the StreetScene object that Street created.
            GameObject scene = decorator.transform.root.gameObject;
            Part(scene, "EventSystem", typeof(EventSystem));

            Camera camera = Part(scene, "Main Camera", typeof(Camera)).GetComponent<Camera>();
            // The MainCamera tag is what Camera.main looks for.
            camera.tag = "MainCamera";
            TMP_Street_CameraController cameraCtrl = Part(scene, "StreetCamera", typeof(TMP_Street_CameraController)).GetComponent<TMP_Street_CameraController>();
            cameraCtrl.mainCamera = camera;
            cameraCtrl.decorator = decorator.gameObject;

            GameObject levelSelectUI = Asset("LevelSelectUILandscape", typeof(RectTransform), typeof(Canvas));
            // Depth 2 reaches the heart widget bar through the energy indicator; the bar's list
            // starts empty and gets six hearts below.
            Deep(levelSelectUI, 2, typeof(LevelSelectCanvasLogic));
            levelSelectUI.GetComponent<LevelSelectCanvasLogic>().dimPanelPrefab = Asset("DimPanel", typeof(Image));
            HeartWidgetsBar hearts = levelSelectUI.GetComponent<LevelSelectCanvasLogic>().energyIndicator.heartWidgetBar;
            for (int i = 0; i < 6; i++) hearts.heartWidgets.Add(Heart(hearts.gameObject));
            GameObject tutorialUI = Asset("TutorialUILandscape", typeof(RectTransform), typeof(Canvas));
            Deep(tutorialUI, 2, typeof(TutorialCanvasLogic));
            // The content comes from its own prefab when the canvas initializes.
            UnityEngine.Object.DestroyImmediate(tutorialUI.GetComponent<TutorialCanvasLogic>().contentCtrl.gameObject);

            TitleScreen title = Part(scene, "TitleScreen", typeof(TitleScreen)).GetComponent<TitleScreen>();
            title.streetCameraCtrl = cameraCtrl;
            title.uiButtonFeedback = Part(scene, "Play", typeof(UIButtonFeedback)).GetComponent<UIButtonFeedback>();
            title.logoElements.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            title.skyRenderer.material = new Material(Shader.Find("Standard"));
            StreetCameraLogic street = Part(scene, "StreetLogic", typeof(StreetCameraLogic)).GetComponent<StreetCameraLogic>();
            title.streetCameraLogic = street;
            street.mainCamera = camera;
            street.streetCameraCtrl = cameraCtrl;
            street.titleScreen = title;
            street.levelSelectCanvasLandscapePrefab = levelSelectUI;
            street.tutorialCanvasPrefab = tutorialUI;
            street.tutorialUITapHandPrefab = LevelRig.TapHand();
            street.tutorialUITapZonePrefab = LevelRig.Prefab("TapZone", typeof(RectTransform), typeof(Image), typeof(Button));
            street.tutorial3DContentPrefab = LevelRig.TutorialContent();
            street.tutorialVignettePrefab = LevelRig.TutorialVignette();
            // Both colliders were created by Wire; they are placed on opposite sides at x = 5 and
            // x = -5.
            street.vendingMachineCollider.transform.position = new Vector3(5, 0, 0);
            street.optionsCollider.transform.position = new Vector3(-5, 0, 0);

            // Activating the scene and running one frame lets its components wake up and start
            // before the street logic is returned.
            scene.SetActive(true);
            PlayerLoop.RunFrame();
            return street;
        }

        static HeartWidget Heart(GameObject bar)
        {
            GameObject heart = Part(bar, "Heart");
            // Depth 1 wires the HeartWidget's own component references, but not theirs.
            Deep(heart, 1, typeof(HeartWidget));
            return heart.GetComponent<HeartWidget>();
        }

        /// <summary>
        /// A finger pressing and lifting on a decorator button.
        /// </summary>
        public static void Press(UIButton button)
        {
            // The event data is built with no EventSystem, and the same data is used for the down
            // and the up.
            UnityEngine.EventSystems.PointerEventData data = new UnityEngine.EventSystems.PointerEventData(null);
            button.OnPointerDown(data);
            button.OnPointerUp(data);
        }
    }

    /// <summary>
    /// Does the part of an animator controller asset's clips that the game waits on: the clip
    /// of each listed state ends with an event calling the listed method of the object, once
    /// each time the state is entered.
    /// </summary>
    public class ClipEndEvents : MonoBehaviour
    {
        /// <summary>
        /// Parallel arrays: the state at an index triggers the method at the same index.
        /// </summary>
        public string[] states;
        public string[] methods;
        /// <summary>
        /// The short name hash of the last state seen; it starts at 0.
        /// </summary>
        int state;

        void LateUpdate()
        {
            // Needs an Animator on the same object and reads only layer 0.
            AnimatorStateInfo info = GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            // Staying in one state sends nothing; a message goes out only in the first LateUpdate
            // after a different state becomes current, so leaving and re-entering a state sends it
            // again.
            if (info.shortNameHash == state) return;
            state = info.shortNameHash;
            for (int i = 0; i < states.Length; i++)
            {
                // Every listed state whose name matches sends its method, so one name listed twice
                // sends both methods.
                if (info.IsName(states[i])) gameObject.SendMessage(methods[i]);
            }
        }
    }
}

/*
 * Fresh copies the game's Resources into a new folder, makes that folder the current directory and
 * data path, records logged exceptions and registers a colour config; Restore puts the directory
 * and data path back. Ui makes an object with a RectTransform and the given components, Asset
 * registers an object under a unique resource path, and Live wires a component's fields while its
 * object is inactive, so Awake runs only after the wiring. DevMainMenu, InGameDevMenu and Designer
 * build full tool screens from these, and Press, Choose, Click, BottomButton and FileDialog act on
 * those screens from tests. All state is static, so tests using it must call Fresh first and
 * Restore after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DevMenu;
using LevelDesigner;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tests
{
    /// <summary>
    /// Builds, with AddComponent, the objects that the level designer and developer menu scenes and
    /// prefabs wire in the editor, and runs each test in a temporary project folder (the tools
    /// write under Assets/Resources/... of the current directory).
    /// </summary>
    public static class ToolsRig
    {
        /// <summary>
        /// Exception messages with their stack traces, logged since the last Fresh; tests assert it
        /// is empty.
        /// </summary>
        public static List<string> Exceptions;
        /// <summary>
        /// The temporary project root of the current test.
        /// </summary>
        public static string Dir;
        /// <summary>
        /// Counts every registered asset, so resource paths stay distinct even when names repeat.
        /// </summary>
        static int assetCount;
        /// <summary>
        /// The original directory and data path, held from the first Fresh until Restore; null
        /// means there is nothing to restore.
        /// </summary>
        static string savedDirectory, savedDataPath;

        /// Fresh world, a temp current directory holding the tools' folders, and a record of logged exceptions.
        public static string Fresh()
        {
            TestWorld.Fresh();
            // The shipped resources are the source; each file keeps its path relative to Resources
            // under the new Assets/Resources.
            string resources = Path.Combine(Application.dataPath, "Resources");
            Dir = Path.Combine(Path.GetTempPath(), "game-tests", "tools-" + Guid.NewGuid().ToString("N"));
            foreach (string f in Directory.GetFiles(resources, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(Dir, "Assets/Resources", Path.GetRelativePath(resources, f));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(f, copy);
            }
            // Folders the tools write into, made even when the copied resources have none of them.
            foreach (string d in new[] { "LevelSceneData/SPQuickPresets", "LevelSceneData/PLDQuickPresets", "Rooms", "Universes", "LevelFiles", "DefaultPrefs" })
            {
                Directory.CreateDirectory(Path.Combine(Dir, "Assets/Resources", d));
            }
            // ?? keeps the values from the first Fresh, so a second Fresh before Restore still
            // remembers the real directory and not an earlier temporary one.
            savedDirectory = savedDirectory ?? Directory.GetCurrentDirectory();
            // An unset data path is saved as an empty string, which Restore turns back into an
            // unset variable.
            savedDataPath = savedDataPath ?? Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? "";
            Directory.SetCurrentDirectory(Dir);
            // Points the data path at the new Assets folder, so Application.dataPath resolves
            // inside the temporary project.
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(Dir, "Assets"));
            Exceptions = new List<string>();
            // Only Exception-type logs are recorded; errors and warnings are not.
            Application.logMessageReceived += (condition, stack, type) =>
            {
                if (type == LogType.Exception) Exceptions.Add(condition + "\n" + stack);
            };
            // Every tool screen needs the camera and event system, so Fresh makes them up front.
            Scene();
            // The colour config prefab the game loads from Prefabs/Game: seven colours in the default scheme.
            Game.CharacterColorPresetConfig colors = Ui<Game.CharacterColorPresetConfig>("CharacterColorPresetConfig", null);
            colors.globalPerLevelColorPresetCount = 7;
            colors.colorPresets = new List<Game.CharacterColorPresetConfig.CharacterColorPresetEntry>();
            List<string> names = new List<string>();
            for (int i = 0; i < 7; i++)
            {
                // Hues 1/7 apart at full saturation and value: C0 is hue 0, C3 is hue 3/7, about
                // 0.43, and C6 is 6/7.
                colors.colorPresets.Add(new Game.CharacterColorPresetConfig.CharacterColorPresetEntry { colorName = "C" + i, color = Color.HSVToRGB(i / 7f, 1f, 1f) });
                names.Add("C" + i);
            }
            // One scheme, tagged as the default, lists all seven names, matching
            // globalPerLevelColorPresetCount.
            colors.levelColorSchemes = new List<Game.CharacterColorPresetConfig.LevelColorSchemeEntry>
            {
                new Game.CharacterColorPresetConfig.LevelColorSchemeEntry { levelName = Game.CharacterColorPresetConfig.defaultSchemeTag, colorPresetNames = names }
            };
            Resources.Register("Prefabs/Game/CharacterColorPresetConfig", colors.gameObject);
            return Dir;
        }

        /// The camera and event system a tool scene holds.
        public static void Scene()
        {
            // The MainCamera tag lets Camera.main find this camera.
            Ui<Camera>("Main Camera", null).tag = "MainCamera";
            Ui<EventSystem>("EventSystem", null);
        }

        /// The form row (a panel holding a "FieldName" label) with this label.
        public static Transform Field(Component root, string label)
        {
            // Inactive rows are searched too; the row is the label's parent, and with no exact
            // match the method throws rather than return null.
            foreach (Text t in root.GetComponentsInChildren<Text>(true))
            {
                if (t.name == "FieldName" && t.text == label) return t.transform.parent;
            }
            throw new InvalidOperationException("No field " + label);
        }

        /// Puts back the current directory and data path for the other tests.
        public static void Restore()
        {
            // Without a Fresh there is nothing saved, so this returns early.
            if (savedDirectory == null) return;
            Directory.SetCurrentDirectory(savedDirectory);
            // An empty saved value means the variable was unset at the start, so it is cleared
            // rather than set to an empty string.
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", savedDataPath.Length > 0 ? savedDataPath : null);
            // Clearing both lets the next Fresh record the real values again.
            savedDirectory = savedDataPath = null;
        }

        /// <summary>
        /// The RectTransform is added first, so the object is a UI element before it is parented;
        /// SetParent with false keeps its local position, rotation and scale rather than its world
        /// values.
        /// </summary>
        public static GameObject Ui(string name, Transform parent, params Type[] types)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<RectTransform>();
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Type t in types) go.AddComponent(t);
            return go;
        }

        /// <summary>
        /// Returns the one added component, for wiring fields directly.
        /// </summary>
        public static T Ui<T>(string name, Transform parent) where T : Component
        {
            return Ui(name, parent, typeof(T)).GetComponent<T>();
        }

        /// An editor-wired prefab: children named and typed as given, in order.
        public static GameObject Asset(string name, Type[] types, params (string, Type)[] children)
        {
            GameObject go = Ui(name, null, types);
            // Children are made in the order given, each with its one component, directly under
            // the root.
            foreach ((string childName, Type t) in children) Ui(childName, go.transform, t);
            return Asset(go);
        }

        public static GameObject Asset(GameObject go)
        {
            // The counter goes into the path, so two assets both named DevButton register under
            // two different TestAssets paths.
            Resources.Register("TestAssets/" + go.name + (assetCount++), go);
            return go;
        }

        /// <summary>
        /// Image plus Button, the component list shared by every clickable prefab built here.
        /// </summary>
        static readonly Type[] button = { typeof(Image), typeof(Button) };

        /// <summary>
        /// A list box with each field wired and its entry, icon, text, element-button and
        /// bottom-row prefabs registered as assets.
        /// </summary>
        public static ListBoxLogic ListBox(Transform parent)
        {
            ListBoxLogic lb = Ui<ListBoxLogic>("ListBox", parent);
            lb.listboxContentPane = Ui("Content", lb.transform);
            lb.listboxScrollRect = Ui<ScrollRect>("Scroll", lb.transform);
            lb.titleText = Ui<Text>("Title", lb.transform);
            lb.quitButton = Ui<Button>("Quit", lb.transform);
            lb.bottomRowPane = Ui("BottomRow", lb.transform);
            lb.entryPrefab = Asset("Entry", button);
            lb.iconElementPrefab = Asset("Icon", new[] { typeof(Image) });
            lb.textElementPrefab = Asset("Text", new[] { typeof(Text) });
            lb.buttonElementPrefab = Asset("ElementButton", button, ("Image", typeof(Image)));
            lb.bottomRowButtonPrefab = Asset("RowButton", button, ("Text", typeof(Text)));
            return lb;
        }

        public static void Click(ListBoxLogic lb, int idx)
        {
            // Invokes the Button on the entry object at idx, in the list box's own entry order.
            lb.GetEntryGameObject(idx).GetComponent<Button>().onClick.Invoke();
        }

        public static Button BottomButton(ListBoxLogic lb, string name)
        {
            // Looks only at direct children of the bottom row, by name, e.g. OKButton.
            return lb.bottomRowPane.transform.Find(name).GetComponent<Button>();
        }

        public static SelectorPanelLogic Selector(Transform parent, string name)
        {
            GameObject go = Ui(name, parent);
            // Inactive while its buttons and label are attached, so SelectorPanelLogic wakes with
            // them set.
            go.SetActive(false);
            SelectorPanelLogic s = go.AddComponent<SelectorPanelLogic>();
            s.minusButton = Ui("Minus", go.transform, button);
            s.plusButton = Ui("Plus", go.transform, button);
            s.textLabel = Ui("Label", go.transform, typeof(Text));
            go.SetActive(true);
            return s;
        }

        /// An object whose fields are wired before its Awake runs.
        public static T Live<T>(Action<T, Transform> wire) where T : Component
        {
            // The object is named after the component type; the wire callback gets the component
            // and its transform for adding children.
            GameObject go = Ui(typeof(T).Name, null);
            go.SetActive(false);
            T c = go.AddComponent<T>();
            wire(c, go.transform);
            // Activation runs Awake and OnEnable now, with every field the callback set.
            go.SetActive(true);
            return c;
        }

        /// <summary>
        /// A live, wired object registered as a prefab.
        /// </summary>
        static GameObject Prompt<T>(Action<T, Transform> wire) where T : Component
        {
            return Asset(Live(wire).gameObject);
        }

        /// Presses the button whose first child shows this label, under root.
        public static void Press(Component root, string label)
        {
            // Only active buttons are searched; the first whose first child's Text starts with the
            // label is pressed, so a short label can match a longer one such as IAP Mode:
            // AlwaysPass. With no match the method throws.
            foreach (Button b in root.GetComponentsInChildren<Button>())
            {
                Text text = b.transform.childCount > 0 ? b.transform.GetChild(0).GetComponent<Text>() : null;
                if (text != null && text.text.StartsWith(label))
                {
                    b.onClick.Invoke();
                    return;
                }
            }
            throw new InvalidOperationException("No button " + label);
        }

        /// The in-game developer menu prefabs, made live by the game's controller.
        public static InGameDevMenuCanvasLogic InGameDevMenu()
        {
            // The controller loads one menu per orientation from these resource paths; both are
            // built alike and stored inactive.
            foreach (string orientation in new[] { "Portrait", "Landscape" })
            {
                GameObject menu = Prompt<InGameDevMenuCanvasLogic>((m, t) =>
                {
                    m.orientator = Ui("Orientator", t);
                    // Three button columns.
                    m.buttonListContainers = new[] { Ui("Column0", t), Ui("Column1", t), Ui("Column2", t) };
                    m.devMenuButtonPrefab = Asset("DevButton", button, ("Text", typeof(Text)));
                    // Input row prefab with ConfirmButton and Input children; the button gets a
                    // Text child so tests and Press can read a label from it.
                    GameObject input = Asset("InputConfirm", new Type[0], ("ConfirmButton", typeof(Button)), ("Input", typeof(InputField)));
                    Ui<Text>("Text", input.transform.Find("ConfirmButton"));
                    m.devMenuInputConfirmPrefab = input;
                });
                menu.SetActive(false);
                Resources.Register("Prefabs/DevMenu/InGameDevMenu" + orientation, menu);
            }
            InGameDevMenuController controller = new GameObject("InGameDevMenuController").AddComponent<InGameDevMenuController>();
            controller.Initialize();
            // Inactive children are included, and the first menu the controller holds is returned.
            return controller.GetComponentsInChildren<InGameDevMenuCanvasLogic>(true)[0];
        }

        /// The developer main menu with its sub-menu prefabs.
        public static DevMainMenuCanvasLogic DevMainMenu()
        {
            GameObject prefsMenu = PrefsMenuAsset();
            // The room editor is built first because the room list prefab below takes it as a
            // field.
            GameObject roomEditor = Prompt<RoomEditorCanvasLogic>((e, t) =>
            {
                e.levelAdderPanelPrefab = Prompt<LevelAdderPanelLogic>((a, at) =>
                {
                    a.levelNameText = Ui<Text>("Name", at);
                    a.button = Ui<Button>("Button", at);
                });
                e.levelSequenceEntryPanelPrefab = Prompt<LevelSequenceEntryPanelLogic>((a, at) =>
                {
                    a.sequenceNumberText = Ui<Text>("Number", at);
                    a.levelNameText = Ui<Text>("Name", at);
                    a.button = Ui<Button>("Button", at);
                    a.backgroundImage = Ui<Image>("Background", at);
                    a.deleteButton = Ui<Button>("Delete", at);
                });
                e.levelFilterInputField = Ui<InputField>("Filter", t);
                e.roomNameInputField = Ui<InputField>("RoomName", t);
                e.levelListContentPanel = Ui("Levels", t);
                e.levelSequenceContentPanel = Ui("Sequence", t);
                e.backButton = Ui<Button>("Back", t);
                e.saveButton = Ui<Button>("Save", t);
                e.moveUpButton = Ui<Button>("Up", t);
                e.moveDownButton = Ui<Button>("Down", t);
                e.addRewardButton = Ui<Button>("AddReward", t);
                e.addStreakButton = Ui<Button>("AddStreak", t);
                // No tabs and no panels.
                e.menuTabs = new List<Button>();
                e.panels = new List<GameObject>();
                e.rewardListCanvasGroup = Ui<CanvasGroup>("Rewards", t);
                e.rewardListContainer = Ui("RewardList", t);
                e.streakListContainer = Ui("StreakList", t);
            });
            // The main menu is live rather than a prefab, so tests act on this instance.
            return Live<DevMainMenuCanvasLogic>((m, t) =>
            {
                m.titleText = Ui<Text>("Title", t);
                m.buttonListContainers = new[] { Ui("Column0", t), Ui("Column1", t) };
                m.devMenuButtonPrefab = Asset("DevButton", button, ("Text", typeof(Text)));
                m.gamePrefsMenuCanvasPrefab = prefsMenu;
                m.devRoomListCanvasPrefab = Prompt<DevRoomListCanvasLogic>((r, rt) =>
                {
                    r.roomListContentPanel = Ui("Rooms", rt);
                    r.backButton = Ui<Button>("Back", rt);
                    r.newRoomButton = Ui<Button>("New", rt);
                    r.roomEditorCanvasPrefab = roomEditor;
                    r.roomEntryPanelPrefab = Prompt<RoomEntryPanelLogic>((e, et) =>
                    {
                        e.button = Ui<Button>("Button", et);
                        e.editButton = Ui<Button>("Edit", et);
                        e.roomNameText = Ui<Text>("Name", et);
                    });
                });
            });
        }

        /// The prefs form of the dev menu and the designer's dialogs.
        public static GameObject PrefsMenuAsset()
        {
            GameObject go = Ui("GamePrefsMenu", null);
            GamePrefsMenuLogic m = go.AddComponent<GamePrefsMenuLogic>();
            m.prefsTitleField = Ui("Title", go.transform, typeof(Text));
            m.prefsControlContainer = Ui("Columns", go.transform);
            Ui("Column0", m.prefsControlContainer.transform);
            m.scrollRectComponent = Ui<ScrollRect>("Scroll", go.transform);
            // One input row prefab serves both the form's text fields and the list foldout's
            // element fields; its input field gets a LayoutElement and a Text child as its text
            // component.
            GameObject field = Asset("InputFieldPanel", new Type[0], ("FieldName", typeof(Text)), ("InputField", typeof(InputField)));
            field.transform.Find("InputField").gameObject.AddComponent<LayoutElement>();
            field.transform.Find("InputField").GetComponent<InputField>().textComponent = Ui<Text>("Text", field.transform.Find("InputField"));
            m.inputFieldPanelPrefab = field;
            m.checkboxPanelPrefab = Asset("CheckboxPanel", new Type[0], ("FieldName", typeof(Text)), ("Toggle", typeof(Toggle)));
            // The selector row is a FieldName label plus a selector, registered as one prefab.
            GameObject selectorPanel = Ui("SelectorPanel", null);
            Ui("FieldName", selectorPanel.transform, typeof(Text));
            Selector(selectorPanel.transform, "Selector");
            m.selectorPanelPrefab = Asset(selectorPanel);
            GameObject foldout = Ui("ListFoldout", null);
            // Inactive while its button, label and container are attached, then registered once
            // active.
            foldout.SetActive(false);
            ListFoldoutLogic lf = foldout.AddComponent<ListFoldoutLogic>();
            lf.expandButton = Ui("Expand", foldout.transform, button).GetComponent<Button>();
            Ui("Arrow", lf.expandButton.transform, typeof(Text));
            lf.listLabel = Ui<Text>("ListName", foldout.transform);
            lf.elementEditFieldPrefab = field;
            Ui("Container", foldout.transform);
            foldout.SetActive(true);
            m.listFoldoutPrefab = Asset(foldout);
            m.sectionTitleTextPrefab = Asset("SectionTitle", new[] { typeof(Image) }, ("Text", typeof(Text)));
            m.errorMessagePanelPrefab = Asset("ErrorMessage", new Type[0], ("Text", typeof(Text)));
            m.subContainerPanelPrefab = Asset("SubContainer", new Type[0]);
            m.buttonPrefab = Asset("Button", button, ("Text", typeof(Text)));
            GameObject qp = Ui("QuickPresetPanel", null);
            QuickPresetPanelLogic q = qp.AddComponent<QuickPresetPanelLogic>();
            q.selectorRow = Ui("SelectorRow", qp.transform);
            // The preset selector is built by Selector with no parent and then registered.
            q.selectorPrefab = Asset(Selector(null, "PresetSelector").gameObject);
            q.loadButton = Ui<Button>("Load", qp.transform);
            q.saveButton = Ui<Button>("Save", qp.transform);
            q.saveAsButton = Ui<Button>("SaveAs", qp.transform);
            q.deleteButton = Ui<Button>("Delete", qp.transform);
            q.simpleTextPromptCanvasPrefab = Prompt<SimpleTextPromptCanvasLogic>((p, t) =>
            {
                p.promptText = Ui<Text>("Prompt", t);
                p.inputField = Ui<InputField>("Input", t);
            });
            q.simpleYesNoPromptCanvasPrefab = Prompt<SimpleYesNoPromptCanvasLogic>((p, t) =>
            {
                p.canvasGroup = Ui<CanvasGroup>("Group", t);
                p.mainPanel = Ui("Main", t);
                p.contentPanel = Ui("Content", t);
                p.yesButtonPanel = Ui("YesPanel", t);
                p.noButtonPanel = Ui("NoPanel", t);
                p.bgButton = Ui<Button>("Bg", t);
                p.yesButton = Ui<Button>("Yes", t);
                p.noButton = Ui<Button>("No", t);
                p.promptText = Ui<Text>("Prompt", t);
            });
            q.errorOverlayPrefab = Prompt<ErrorOverlayLogic>((p, t) =>
            {
                p.messageText = Ui<Text>("Message", t);
                p.canvasGroupComponent = Ui<CanvasGroup>("Group", t);
            });
            m.quickPresetPanelPrefab = Asset(qp);
            return Asset(go);
        }

        /// <summary>
        /// Multi-choice prompt prefab with a button prefab whose Label child Choose reads.
        /// </summary>
        static GameObject MultiChoiceAsset()
        {
            return Prompt<MultiChoicePromptCanvasLogic>((p, t) =>
            {
                p.titleText = Ui<Text>("Title", t);
                p.promptText = Ui<Text>("Prompt", t);
                p.buttonsPanel = Ui("Buttons", t);
                p.buttonPrefab = Asset("ChoiceButton", button, ("Label", typeof(Text)));
            });
        }

        /// Presses the button with this label on the newest open prompt.
        public static void Choose(string label)
        {
            // One frame first, so a prompt opened by the last action exists; the last prompt in
            // the found array is used, and its buttons are matched exactly by their first child's
            // text, throwing if none matches.
            PlayerLoop.RunFrame();
            MultiChoicePromptCanvasLogic[] prompts = UnityEngine.Object.FindObjectsOfType<MultiChoicePromptCanvasLogic>();
            foreach (Transform b in prompts[prompts.Length - 1].buttonsPanel.transform)
            {
                if (b.GetChild(0).GetComponent<Text>().text == label)
                {
                    b.GetComponent<Button>().onClick.Invoke();
                    return;
                }
            }
            throw new InvalidOperationException("No button " + label);
        }

        static GameObject SectionViewAsset()
        {
            GameObject sv = Ui("SectionView", null);
            SectionViewLogic view = sv.AddComponent<SectionViewLogic>();
            Sprite blank = Resources.Load<Sprite>("Textures/Level Designer/blank");
            // Arrays of 8 and 7 sprites are left unfilled; the four tutorial helper and focus
            // sprites all reuse the blank texture.
            view.possibleTreasureIconSpritesheet = new Sprite[8];
            view.louverIcons = new Sprite[7];
            view.tutorialHelperSprites = new[] { blank, blank, blank, blank };
            view.tutorialFocusSprites = new[] { blank, blank, blank, blank };
            return Asset(sv);
        }

        /// The LevelDesigner scene: its root with every panel and prefab wired; Start has run.
        public static LevelDesignerRootLogic Designer()
        {
            GameObject root = Ui("LevelDesigner", null);
            // The root stays inactive while every panel is wired, so the designer's Awake and
            // Start see all fields set.
            root.SetActive(false);
            LevelDesignerRootLogic d = root.AddComponent<LevelDesignerRootLogic>();
            Transform t = root.transform;
            d.mainCanvasGroup = Ui<CanvasGroup>("Canvas", t);
            d.documentGrids = Ui("DocumentGrids", t);
            d.newButton = Ui<Button>("New", t);
            d.openButton = Ui<Button>("Open", t);
            d.saveButton = Ui<Button>("Save", t);
            d.saveAsButton = Ui<Button>("SaveAs", t);
            d.autocompleteButton = Ui<Button>("Autocomplete", t);
            d.debugOpenButton = Ui<Button>("Run", t);
            d.settingsButton = Ui<Button>("Settings", t);
            d.quitButton = Ui<Button>("Quit", t);
            d.debugButton = Ui<Button>("Debug", t);
            d.debugText = Ui<Text>("DebugText", t);
            d.noFileOpenedText = Ui("NoFileOpened", t);
            d.selectionDragRectangle = Ui("DragRectangle", t);
            d.lineGridPrefab = Asset("LineGrid", new[] { typeof(LineGridLogic) });
            d.selectionQuadPrefab = Asset("SelectionQuad", new[] { typeof(SpriteRenderer) });

            d.fileTabsLogic = Ui<FileTabsLogic>("FileTabs", t);
            d.fileTabsLogic.tabsContentPane = Ui("Tabs", d.fileTabsLogic.transform);
            d.fileTabsLogic.fileTabButtonPrefab = Asset("FileTab", button, ("TabText", typeof(Text)), ("Close", typeof(Button)));
            d.toolPaletteLogic = Ui<ToolPaletteLogic>("ToolPalette", t);
            d.toolPaletteLogic.contentPane = Ui("Content", d.toolPaletteLogic.transform);
            d.toolPaletteLogic.toolPaletteButtonPrefab = Asset("ToolButton", button, ("Icon", typeof(Image)));
            SectionListLogic sl = d.sectionListLogic = Ui<SectionListLogic>("SectionList", t);
            // Section, layer, history and both prefs dialogs each get their own full list box.
            sl.listBoxLogic = ListBox(sl.transform);
            sl.levelFileNameText = Ui<Text>("LevelName", sl.transform);
            sl.browseLevelButton = Ui<Button>("Browse", sl.transform);
            sl.pointFiveOffsetToggles = new[] { Ui<Toggle>("HalfX", sl.transform), Ui<Toggle>("HalfY", sl.transform) };
            sl.pointFiveOffsetXSlider = Ui<Slider>("AmountX", sl.transform);
            sl.pointFiveOffsetYSlider = Ui<Slider>("AmountY", sl.transform);
            LayerListLogic ll = d.layerListLogic = Ui<LayerListLogic>("LayerList", t);
            ll.listBoxLogic = ListBox(ll.transform);
            ll.activeLayerToggleGroup = Ui<ToggleGroup>("ActiveLayer", ll.transform);
            // One toggle per ActiveLayerState name, all under the active-layer group.
            foreach (string s in Enum.GetNames(typeof(ActiveLayerState))) Ui<Toggle>(s, ll.activeLayerToggleGroup.transform);
            d.historyDialogLogic = Ui<HistoryDialogLogic>("History", t);
            d.historyDialogLogic.listBoxLogic = ListBox(d.historyDialogLogic.transform);
            // One prefs menu prefab serves both the section and the level prefs dialogs.
            GameObject prefsMenu = PrefsMenuAsset();
            d.sectionPrefsDialogBoxLogic = Ui<SectionPrefsDialogBoxLogic>("SectionPrefs", t);
            d.sectionPrefsDialogBoxLogic.listBoxLogic = ListBox(d.sectionPrefsDialogBoxLogic.transform);
            d.sectionPrefsDialogBoxLogic.prefsMenuPrefab = prefsMenu;
            d.levelPrefsDialogBoxLogic = Ui<LevelPrefsDialogBoxLogic>("LevelPrefs", t);
            d.levelPrefsDialogBoxLogic.listBoxLogic = ListBox(d.levelPrefsDialogBoxLogic.transform);
            d.levelPrefsDialogBoxLogic.prefsMenuPrefab = prefsMenu;

            d.sectionViewPrefab = SectionViewAsset();
            ObjectPaletteLogic op = d.objectPaletteLogic = Ui<ObjectPaletteLogic>("ObjectPalette", t);
            op.paletteTabsContainer = Ui("Tabs", op.transform);
            op.paletteGrid = Ui("Grid", op.transform);
            op.tileButtonPrefab = Asset("TileButton", button, ("Icon", typeof(Image)), ("Caption", typeof(Text)));
            op.paletteTabPrefab = Asset("PaletteTab", button, ("Label", typeof(Text)));
            // The palette shares the designer's section view prefab.
            op.sectionViewPrefab = d.sectionViewPrefab;

            d.multiChoicePromptCanvasPrefab = MultiChoiceAsset();
            GameObject fileDialog = Ui("FileDialogCanvas", null);
            // The dialog sits one level below its canvas; the canvas is what gets registered, and
            // the dialog is inactive while it is wired.
            GameObject fd = Ui("FileDialog", fileDialog.transform);
            fd.SetActive(false);
            FileDialogLogic f = fd.AddComponent<FileDialogLogic>();
            f.listBoxLogic = ListBox(fd.transform);
            f.pathText = Ui<Text>("Path", fd.transform);
            f.filenameInputField = Ui<InputField>("FileName", fd.transform);
            f.okButton = Ui<Button>("OK", fd.transform);
            f.cancelButton = Ui<Button>("Cancel", fd.transform);
            // The file dialog shares the designer's multi-choice prompt prefab.
            f.multiChoiceCanvasPrefab = d.multiChoicePromptCanvasPrefab;
            fd.SetActive(true);
            d.fileDialogCanvasPrefab = Asset(fileDialog);
            d.errorPopupCanvasPrefab = Prompt<ErrorPopupMessageLogic>((p, tr) =>
            {
                p.canvasGroup = Ui<CanvasGroup>("Group", tr);
                p.errorText = Ui<Text>("Error", tr);
            });
            GameObject levelSelect = Ui("LevelFileSelect", null);
            // Inactive while its list box is attached, then registered as a prefab.
            levelSelect.SetActive(false);
            levelSelect.AddComponent<LevelFileSelectCanvasLogic>().listBoxLogic = ListBox(levelSelect.transform);
            levelSelect.SetActive(true);
            d.levelFileSelectCanvasPrefab = Asset(levelSelect);

            root.SetActive(true);
            // The frame runs Start, so the returned designer is ready to use.
            PlayerLoop.RunFrame();
            return d;
        }

        /// Types a file name in the open file dialog, then presses OK.
        public static void FileDialog(string fileName)
        {
            // One frame first, so a dialog opened by the last action exists; then the name is
            // typed and OK pressed.
            PlayerLoop.RunFrame();
            FileDialogLogic f = UnityEngine.Object.FindObjectOfType<FileDialogLogic>();
            f.filenameInputField.text = fileName;
            f.okButton.onClick.Invoke();
        }
    }
}

/*
 * Exercises the developer tools: the universe list editor, which creates, selects, fills, saves
 * and marks a universe as default; the script profiler, scene-load timer and level file reader;
 * and the immediate-mode scene crawler, room scanner and scene load tester. The first two tests
 * run in the temporary project folder from ToolsRig.Fresh, so the files the tools write land
 * there, and Dispose moves the process back out after each test. UI fields are wired on inactive
 * objects so that each component's Awake sees them already set.
 */
using System;
using System.IO;
using App;
using DevMenu;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and calls Dispose after it, so the current
    /// directory and data path are put back even when an assertion fails.
    /// </summary>
    public class ToolsDebugTests : IDisposable
    {
        public void Dispose()
        {
            ToolsRig.Restore();
        }

        /// <summary>
        /// Builds a component with its fields wired on its own object, then registers that object
        /// as a prefab the editor can instantiate.
        /// </summary>
        static GameObject Wired<T>(Action<T, Transform> wire) where T : Component
        {
            return ToolsRig.Asset(ToolsRig.Live(wire).gameObject);
        }

        [Fact]
        public void UniverseListCreatesSelectsSavesAndMakesDefault()
        {
            // dir is the temporary project root; relative paths such as Assets/Resources/Universes
            // resolve against it because Fresh made it the current directory.
            string dir = ToolsRig.Fresh();
            UniverseListCanvasLogic list = ToolsRig.Live<UniverseListCanvasLogic>((u, t) =>
            {
                u.mainListContentPanel = ToolsRig.Ui("Sections", t);
                u.mainListBackgroundButton = ToolsRig.Ui<Button>("Background", t);
                u.backButton = ToolsRig.Ui<Button>("Back", t);
                u.saveButton = ToolsRig.Ui<Button>("Save", t);
                u.universeNameText = ToolsRig.Ui<Text>("Name", t);
                u.universeSelectButton = ToolsRig.Ui<Button>("Select", t);
                u.newUniverseButton = ToolsRig.Ui<Button>("New", t);
                u.defaultUniverseText = ToolsRig.Ui<Text>("IsDefault", t);
                u.defaultUniverseButton = ToolsRig.Ui<Button>("MakeDefault", t);
                u.moveUpButton = ToolsRig.Ui<Button>("Up", t);
                u.moveDownButton = ToolsRig.Ui<Button>("Down", t);
                u.addSectionButton = ToolsRig.Ui<Button>("AddSection", t);
                // The universe picker is a list box inside a select canvas, built from ToolsRig's
                // full list box.
                u.selectListboxCanvasPrefab = Wired<SelectListboxCanvasLogic>((s, st) => s.listBoxLogic = ToolsRig.ListBox(st));
                u.simpleTextPromptCanvasPrefab = Wired<SimpleTextPromptCanvasLogic>((p, pt) =>
                {
                    p.promptText = ToolsRig.Ui<Text>("Prompt", pt);
                    p.inputField = ToolsRig.Ui<InputField>("Input", pt);
                });
                u.errorOverlayPrefab = Wired<ErrorOverlayLogic>((p, pt) =>
                {
                    p.messageText = ToolsRig.Ui<Text>("Message", pt);
                    p.canvasGroupComponent = ToolsRig.Ui<CanvasGroup>("Group", pt);
                });
                u.sectionEntryPrefab = Wired<UniverseSectionEntryLogic>((e, et) =>
                {
                    e.bgButton = ToolsRig.Ui<Button>("Bg", et);
                    e.bgImage = ToolsRig.Ui<Image>("BgImage", et);
                    e.sectionNumberText = ToolsRig.Ui<Text>("Number", et);
                    e.levelSceneText = ToolsRig.Ui<Text>("Scene", et);
                    e.levelSceneButton = ToolsRig.Ui<Button>("SceneButton", et);
                    e.roomSequenceText = ToolsRig.Ui<Text>("Room", et);
                    e.roomSequenceButton = ToolsRig.Ui<Button>("RoomButton", et);
                    e.deleteButton = ToolsRig.Ui<Button>("Delete", et);
                });
            });
            // The copied resources start the editor on universe Main, which holds a single
            // section.
            Assert.Equal("Main", list.universeNameText.text);
            Assert.Single(list.mainListContentPanel.GetComponentsInChildren<UniverseSectionEntryLogic>());

            // New opens a text prompt; the name is typed with spaces and an extension, yet the
            // file written is Second.json, with an empty section list.
            list.newUniverseButton.onClick.Invoke();
            SimpleTextPromptCanvasLogic prompt = UnityEngine.Object.FindObjectOfType<SimpleTextPromptCanvasLogic>();
            prompt.inputField.text = " Second.json ";
            prompt.OnOKPressed();
            string file = Path.Combine(dir, "Assets/Resources/Universes/Second.json");
            Assert.Empty(Universe.Deserialize(File.ReadAllText(file)).sections);

            // Select opens a list box after one frame; the entry is clicked at the index
            // Second.json has among Directory.GetFiles results, so the test relies on the list box
            // ordering files the same way.
            list.universeSelectButton.onClick.Invoke();
            PlayerLoop.RunFrame();
            SelectListboxCanvasLogic select = UnityEngine.Object.FindObjectOfType<SelectListboxCanvasLogic>();
            ToolsRig.Click(select.listBoxLogic, Array.IndexOf(Directory.GetFiles("Assets/Resources/Universes", "*.json"), "Assets/Resources/Universes/Second.json"));
            ToolsRig.BottomButton(select.listBoxLogic, "OKButton").onClick.Invoke();
            PlayerLoop.RunFrame();
            // Once chosen, the editor shows Second with no sections and offers the make-default
            // button, since Second is not yet the default.
            Assert.Equal("Second", list.universeNameText.text);
            Assert.Empty(list.mainListContentPanel.GetComponentsInChildren<UniverseSectionEntryLogic>());
            Assert.True(list.defaultUniverseButton.gameObject.activeSelf);

            // A new section's room button opens another select list; OK without a click accepts
            // its current choice, which the saved file shows is Room1.
            list.addSectionButton.onClick.Invoke();
            UniverseSectionEntryLogic entry = list.mainListContentPanel.GetComponentInChildren<UniverseSectionEntryLogic>();
            entry.roomSequenceButton.onClick.Invoke();
            PlayerLoop.RunFrame();
            select = UnityEngine.Object.FindObjectOfType<SelectListboxCanvasLogic>();
            ToolsRig.BottomButton(select.listBoxLogic, "OKButton").onClick.Invoke();
            // Save rewrites Second.json, which now holds exactly one section.
            list.saveButton.onClick.Invoke();
            UniverseSection section = Assert.Single(Universe.Deserialize(File.ReadAllText(file)).sections);
            Assert.Equal("Room1", section.roomName);

            // Making Second the default rewrites UniverseSettings.json and shows the default
            // marker text.
            list.defaultUniverseButton.onClick.Invoke();
            string settings = File.ReadAllText(Path.Combine(dir, "Assets/Resources/UniverseSettings.json"));
            Assert.Equal("Second", SerializablePrefs.Deserialize<UniverseSettings>(settings).defaultUniverseName);
            Assert.True(list.defaultUniverseText.gameObject.activeSelf);
            // Exceptions holds every exception logged since Fresh, from any tool touched above.
            Assert.Empty(ToolsRig.Exceptions);
        }
            [Fact]
        public void DebugToolsTimeMeasuresAndSceneLoadsAndReadLevelFiles()
        {
            // The profiler and debugger need the tools' world only; the returned folder is not
            // used.
            ToolsRig.Fresh();
            Util.ScriptProfiler profiler = Util.ScriptProfiler.Get();
            PlayerLoop.RunFrame();
            // Outer starts after one frame, then half a second passes before Inner starts.
            profiler.Measure("Outer");
            PlayerLoop.RunFrame(0.5f);
            profiler.Measure("Inner");
            PlayerLoop.RunFrame(0.25f);
            // Inner spans only the 0.25 frame; Outer spans both frames, 0.5 plus 0.25, giving
            // 0.75; both are compared to 3 decimal places.
            Assert.Equal(0.25f, profiler.StopMeasure("Inner"), 3);
            Assert.Equal(0.75f, profiler.StopMeasure("Outer"), 3);
            // Stopping Outer a second time returns 0, since its measure has already ended.
            Assert.Equal(0f, profiler.StopMeasure("Outer"));

            GameObject go = new GameObject("SceneLoadTimeDebugger");
            // The object is inactive while the debugger is added and switched on, so activated is
            // already true when its Awake and OnEnable run.
            go.SetActive(false);
            Util.SceneLoadTimeDebugger debugger = go.AddComponent<Util.SceneLoadTimeDebugger>();
            debugger.activated = true;
            go.SetActive(true);
            string loaded = null;
            float took = 0f;
            debugger.OnSceneLoadEstimationComplete += (scene, mode, time) => { loaded = scene; took = time; };
            // Timing starts here, half a second before the additive load, so the reported time is
            // at least 0.5.
            debugger.OnSceneLoadStart("LevelScene_Test");
            PlayerLoop.RunFrame(0.5f);
            SceneManager.LoadScene("LevelScene_Test", LoadSceneMode.Additive);
            PlayerLoop.RunFrame(0.5f);
            // The second frame lets the load complete and the completion event fire with the scene
            // name and time.
            PlayerLoop.RunFrame(0.5f);
            Assert.Equal("LevelScene_Test", loaded);
            Assert.True(took >= 0.5f);

            Tools.LevelInspector inspector = new GameObject("LevelInspector").AddComponent<Tools.LevelInspector>();
            // level1 parses to one section with 49 slime entries, 1 colour and 5 moves.
            Game.GameLevelInfo info = inspector.InitFromString(Resources.Load<TextAsset>("LevelFiles/level1").text);
            Game.LevelLoaderLogic.Section section = Assert.Single(info.levelLoaderSections);
            Assert.Equal(49, section.slime.data.Count);
            Assert.Equal(new[] { 1, 5 }, new[] { info.gamePrefs.numColors, info.gamePrefs.maxMovesTotal });
            // A JSON array that is not a level yields null rather than an exception, which the
            // empty Exceptions list also confirms.
            Assert.Null(inspector.InitFromString("[1]"));
            Assert.Empty(ToolsRig.Exceptions);
        }

        [Fact]
        public void ImmediateModeToolsCrawlLevelsScanRoomsAndTimeSceneLoads()
        {
            // This test runs in the normal world, not the tools' folder, so it resets with
            // TestWorld and reports through the level rig's errors.
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            Util.SceneCrawler crawler = Util.SceneCrawler.Get();
            crawler.ShowMenu(true);
            // Shows the crawler's menu and presses its LEVEL -> LEVEL mode; the following frame
            // lets the GUI code act on the press.
            GUI.Press("LEVEL -> LEVEL");
            PlayerLoop.RunFrame();
            rig.Launch("level1");
            // After its delay in the first level, the crawler jumps to the level at global index 2.
            Game.MatchLogic first = rig.match;
            // Waits, bounded at 900, for a MatchLogic other than the first with global index 2;
            // the loader's first name is then level3, so index 2 here is file level3.
            Assert.True(rig.RunUntil(() => UnityEngine.Object.FindObjectOfType<Game.MatchLogic>() is Game.MatchLogic m && m != first && m.globalLevelIdx == 2, 900));
            Assert.Equal("LevelFiles/level3", StaticGameData.levelLoaderData.levelNames[0]);
            GUI.Press("HIDE");
            PlayerLoop.RunFrame();

            // Four rooms, as the scan reads, each the shipped room's levels; the second level with
            // two blockers.
            string level2 = Resources.Load<TextAsset>("LevelFiles/level2").text;
            // Changes two cells of level2's layout text before the scan reads it; the scan then
            // reports level2 as having the most Blocker1, with 2.
            Resources.Register("LevelFiles/level2", new TextAsset(level2.Replace("0,0,15,15,15,15,0, 0,0,15,15,15,15,0, 0,0,0", "0,0,25,26,15,15,0, 0,0,15,15,15,15,0, 0,0,0")));
            StaticGameData.LoadRoomsFromUniverse();
            // Appends the first room three more times, giving four rooms that all list the same
            // levels.
            for (int i = 0; i < 3; i++) StaticGameData.roomMetadata.rooms.Add(StaticGameData.roomMetadata.rooms[0]);
            Tools.LevelInspector inspector = new GameObject("LevelInspector").AddComponent<Tools.LevelInspector>();
            // One frame so the inspector exists and draws its GUI before the scan button is
            // pressed.
            PlayerLoop.RunFrame();
            GUI.Press("Scan rooms");
            PlayerLoop.RunFrame();
            // maxBlockAmounts is private, so it is read by reflection as an IDictionary keyed by
            // block name.
            var max = (System.Collections.IDictionary)typeof(Tools.LevelInspector).GetField("maxBlockAmounts", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(inspector);
            Tools.LevelAmountPair blockers = (Tools.LevelAmountPair)max["Blocker1"];
            Assert.Equal(("level2", 2), (blockers.level, blockers.amount));

            Tools.SceneLoadTimeTester tester = new GameObject("SceneLoadTimeTester").AddComponent<Tools.SceneLoadTimeTester>();
            PlayerLoop.RunFrame();
            // The scene button loads AmbitiousStreet within the half second.
            GUI.Press("AmbitiousStreet");
            PlayerLoop.RunFor(0.5f);
            Assert.True(SceneManager.GetSceneByName("AmbitiousStreet").isLoaded);
            // Counted after the street load, so each following press is measured from this point.
            int scenes = SceneManager.sceneCount;
            GUI.Press("Load street async delay");
            PlayerLoop.RunFor(0.5f);
            // The delayed async load adds no scene within half a second.
            Assert.Equal(scenes, SceneManager.sceneCount);
            GUI.Press("Start integration");
            PlayerLoop.RunFor(0.5f);
            // Start integration adds exactly one scene in the same half second.
            Assert.Equal(scenes + 1, SceneManager.sceneCount);
            Assert.Empty(rig.errors);
        }
    }
}

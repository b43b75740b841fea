/*
 * These tests drive the level designer through ToolsRig. Each one starts from ToolsRig.Fresh,
 * which returns a folder that saved files, level lists and presets are read from and written to,
 * and most continue with a new document. Actions go through button onClick handlers, mouse drags
 * over grid cells and key presses, with PlayerLoop frames run between them. The asserts read the
 * document, its sections and grids, the undo history and the files on disk. All but the
 * failed-save test end by checking that ToolsRig recorded no exceptions. Because xUnit disposes
 * each test instance after its test, Restore runs after every test, including failed ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Facebook.MiniJSON;
using LevelDesigner;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ToolsDesignerTests : IDisposable
    {
        public void Dispose()
        {
            // Undoes what ToolsRig changed for the test, so the next test starts from its own
            // Fresh call.
            ToolsRig.Restore();
        }

        [Fact]
        public void DocumentsAreMadeSavedReopenedInTabsAndSavedOnQuit()
        {
            string dir = ToolsRig.Fresh();
            LevelDesignerRootLogic d = ToolsRig.Designer();

            d.newButton.onClick.Invoke();
            Document doc = d.CurrentDocument;
            // A new document starts as Untitled with a single section and no unsaved changes.
            Assert.Equal("Untitled", doc.fileName);
            Assert.Single(doc.sections);
            Assert.False(doc.Dirty);

            // The level picker's entries come from this list file. As the asserts show, entry 2
            // ends up as LevelScene_B, the second name in the file.
            File.WriteAllText(Path.Combine(dir, "Assets/Resources/LevelFileList.json"), "[\"LevelScene_A\",\"LevelScene_B\"]");
            d.sectionListLogic.browseLevelButton.onClick.Invoke();
            PlayerLoop.RunFrame();
            LevelFileSelectCanvasLogic levels = UnityEngine.Object.FindObjectOfType<LevelFileSelectCanvasLogic>();
            ToolsRig.Click(levels.listBoxLogic, 2);
            ToolsRig.BottomButton(levels.listBoxLogic, "OKButton").onClick.Invoke();
            ToolsRig.Ui("LevelRoot", null);   // what the level scene holds
            PlayerLoop.RunFor(0.5f, 0.1f);
            Assert.Equal("LevelScene_B", d.sectionListLogic.levelFileNameText.text);
            // Z undoes the level choice back to "None", which shows that choosing a level is
            // recorded as an undoable step. Y redoes it, and a few frames pass before the document
            // is read.
            Key(KeyCode.Z);
            Assert.Equal("None", d.sectionListLogic.levelFileNameText.text);
            Key(KeyCode.Y);
            PlayerLoop.RunFor(0.3f, 0.1f);
            Assert.Equal("LevelScene_B", doc.GetLevelSceneName());

            doc.CurrentSection.bgGrid.SetTile(1, 2, 7);
            d.saveButton.onClick.Invoke();
            // The name is typed without an extension, and the file is written as level1.txt in the
            // test folder. After saving, the document takes that name and is no longer dirty.
            ToolsRig.FileDialog("level1");
            string path = Path.Combine(dir, "level1.txt");
            Assert.True(File.Exists(path));
            Assert.Equal("level1.txt", doc.fileName);
            Assert.False(doc.Dirty);

            // Child 1 of a document's tab is pressed to close it, which leaves no current
            // document.
            d.fileTabsLogic.documentTabs[doc].transform.GetChild(1).GetComponent<Button>().onClick.Invoke();
            Assert.Null(d.CurrentDocument);
            d.openButton.onClick.Invoke();
            ToolsRig.FileDialog("level1.txt");
            ToolsRig.Ui("LevelRoot", null);   // the closed level's scene is loaded again
            PlayerLoop.RunFor(0.5f, 0.1f);
            // Reopening the file restores the tile set before the save and the chosen level,
            // leaves the document clean, and records the file's folder under LastOpenedFile.
            Assert.Equal(7, d.CurrentDocument.CurrentSection.bgGrid.GetTile(1, 2));
            Assert.Equal("LevelScene_B", d.CurrentDocument.GetLevelSceneName());
            Assert.False(d.CurrentDocument.Dirty);
            Assert.Equal(dir, Path.GetDirectoryName(PlayerPrefs.GetString("LastOpenedFile")));

            Document opened = d.CurrentDocument;
            d.newButton.onClick.Invoke();
            // A second new document adds a second tab alongside the reopened one.
            Assert.Equal(2, d.fileTabsLogic.documentTabs.Count);
            // Leaving a tab rebuilds its prefs column without changing the document.
            Assert.False(opened.Dirty);
            // A one-cell pencil stroke makes the new document dirty, so the quit button asks first
            // instead of quitting.
            Drag(d.CurrentDocument.CurrentSection, 0, (0, 0));
            d.quitButton.onClick.Invoke();
            Assert.False(PlayerLoop.QuitRequested);
            // Quitting goes ahead only after Yes is chosen and the save dialog has written
            // level2.txt.
            ToolsRig.Choose("Yes");
            ToolsRig.FileDialog("level2");
            Assert.True(File.Exists(Path.Combine(dir, "level2.txt")));
            Assert.True(PlayerLoop.QuitRequested);
            Assert.Empty(ToolsRig.Exceptions);
        }

        [Fact]
        public void ToolsEditTheGridsLayersSectionsAndClipboardWithUndo()
        {
            ToolsRig.Fresh();
            LevelDesignerRootLogic d = ToolsRig.Designer();
            d.newButton.onClick.Invoke();
            SectionViewLogic s = d.CurrentDocument.CurrentSection;

            // The pencil stroke over (2,2) and (3,2) sets slime tile 15 on both cells and also
            // puts background tile 2 under them, as shown at (3,2).
            Drag(s, 0, (2, 2), (3, 2));
            Assert.Equal(new[] { 15, 15, 2 }, new[] { s.slimeGrid.GetTile(2, 2), s.slimeGrid.GetTile(3, 2), s.bgGrid.GetTile(3, 2) });

            // The wand clicked on (2,2) also selects (3,2), the neighbouring slime cell painted in
            // the same stroke.
            d.toolPaletteLogic.SelectIcon("Wand");
            Drag(s, 0, (2, 2));
            Assert.Equal(1, s.selectionGrid.GetTile(3, 2));
            d.toolPaletteLogic.SelectIcon("Move");
            // Moving from (2,2) to (2,4) shifts the selection two rows down, and Escape drops it
            // there. That empties (2,2) and fills (2,4) and (3,4).
            Drag(s, 0, (2, 2), (2, 4));
            Key(KeyCode.Escape);
            Assert.Equal(new[] { 0, 15, 15 }, new[] { s.slimeGrid.GetTile(2, 2), s.slimeGrid.GetTile(2, 4), s.slimeGrid.GetTile(3, 4) });

            // A one-cell rectangle on (2,4) is copied and pasted, and the paste is dragged to
            // (2,6). (2,4) keeps its tile because C copies rather than cuts, and (3,6) stays empty
            // because only one cell was copied.
            d.toolPaletteLogic.SelectIcon("Selection Rectangle");
            Drag(s, 0, (2, 4), (2, 4));
            Key(KeyCode.C);
            Key(KeyCode.V);
            Drag(s, 0, (2, 4), (2, 6));
            Key(KeyCode.Escape);
            Assert.Equal(new[] { 15, 15, 0 }, new[] { s.slimeGrid.GetTile(2, 4), s.slimeGrid.GetTile(2, 6), s.slimeGrid.GetTile(3, 6) });

            // Undo removes the dropped paste at (2,6), and redo puts it back.
            Key(KeyCode.Z);
            Assert.Equal(0, s.slimeGrid.GetTile(2, 6));
            Key(KeyCode.Y);
            Assert.Equal(15, s.slimeGrid.GetTile(2, 6));

            // Child 0 of layer entry 1 is that layer's visibility button, and pressing it hides
            // the slime grid.
            d.layerListLogic.listBoxLogic.GetEntryGameObject(1).transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
            Assert.False(s.slimeGrid.Visible);

            // Palette tab 6 together with the pencil places a barrier edge. Clicking cell (5,5)
            // puts placeable index 1 at edge (5,6) with the flag set.
            d.objectPaletteLogic.paletteTabsContainer.transform.GetChild(6).GetComponent<Button>().onClick.Invoke();
            d.toolPaletteLogic.SelectIcon("Pencil");
            Drag(s, 0, (5, 5));
            Assert.Equal(1, s.edgeGrids[Game.EdgeBlockLayerType.Barrier].GetPlaceableIndex(5, 6, true));

            // A short louver facing left has no tile to its right in the last column, so it is not placed.
            d.objectPaletteLogic.paletteTabsContainer.transform.GetChild(7).GetComponent<Button>().onClick.Invoke();
            d.objectPaletteLogic.paletteGrid.GetComponentsInChildren<Button>()[3].onClick.Invoke();
            EdgeGridEditor louvers = s.edgeGrids[Game.EdgeBlockLayerType.Louver];
            Drag(s, 0, (louvers.width - 1, 5));
            Assert.Equal(-1, louvers.GetPlaceableIndex(0, 6, true));

            // A new section is added after the existing one and becomes the current section (index
            // 1).
            ToolsRig.BottomButton(d.sectionListLogic.listBoxLogic, "NewSectionButton").onClick.Invoke();
            Assert.Equal(2, d.CurrentDocument.sections.Count);
            Assert.Equal(1, d.CurrentDocument.currentSectionIdx);
            ToolsRig.Click(d.sectionListLogic.listBoxLogic, 0);
            // Deleting first asks for confirmation, so the section is removed only after Yes.
            ToolsRig.BottomButton(d.sectionListLogic.listBoxLogic, "DeleteSectionButton").onClick.Invoke();
            ToolsRig.Choose("Yes");
            Assert.Single(d.CurrentDocument.sections);
            Key(KeyCode.Z);
            // Undo brings back the deleted first section with its pasted tile at (2,6). Redo
            // deletes it again, leaving the blank new section first.
            Assert.Equal(2, d.CurrentDocument.sections.Count);
            Assert.Equal(15, d.CurrentDocument.sections[0].slimeGrid.GetTile(2, 6));
            Key(KeyCode.Y);
            Assert.Single(d.CurrentDocument.sections);
            Assert.Equal(0, d.CurrentDocument.sections[0].slimeGrid.GetTile(2, 6));
            Assert.Empty(ToolsRig.Exceptions);
        }

        [Fact]
        public void PrefsDialogsEditTheDocumentWithPresetsAndTestPlayReturnsToTheOpenFiles()
        {
            string dir = ToolsRig.Fresh();
            LevelDesignerRootLogic d = ToolsRig.Designer();
            d.newButton.onClick.Invoke();
            Document doc = d.CurrentDocument;

            ToolsRig.BottomButton(d.sectionListLogic.listBoxLogic, "PropertiesButton").onClick.Invoke();
            PlayerLoop.RunFrame();
            SectionPrefsDialogBoxLogic sectionDialog = d.sectionPrefsDialogBoxLogic;
            // The toggle writes straight into the current section's prefs, and Z undoes that like
            // any other edit.
            ToolsRig.Field(sectionDialog, "Clear fixed # of tiles to win").Find("Toggle").GetComponent<Toggle>().isOn = true;
            Assert.True(doc.CurrentSection.sectionPrefs.clearFixedNumberOfTiles);
            Key(KeyCode.Z);
            Assert.False(doc.CurrentSection.sectionPrefs.clearFixedNumberOfTiles);

            InputField amount = ToolsRig.Field(sectionDialog, "Amount for tile #0").Find("InputField").GetComponent<InputField>();
            amount.text = "7";
            DevMenu.QuickPresetPanelLogic presets = sectionDialog.GetComponentInChildren<DevMenu.QuickPresetPanelLogic>();
            // Save As prompts for a name. Entering goals writes goals.json to the quick preset
            // folder holding the amount typed at that moment (7).
            presets.OnClickSaveAs();
            DevMenu.SimpleTextPromptCanvasLogic name = UnityEngine.Object.FindObjectOfType<DevMenu.SimpleTextPromptCanvasLogic>();
            name.inputField.text = "goals";
            name.OnOKPressed();
            string preset = Path.Combine(dir, "Assets/Resources/LevelSceneData/SPQuickPresets/goals.json");
            Assert.Equal(7, App.SerializablePrefs.Deserialize<Game.SectionPrefs>(File.ReadAllText(preset)).clearFixedNumber0);
            amount.text = "9";
            // Typing 9 afterwards changes only the document, not the saved preset.
            Assert.Equal(9, doc.CurrentSection.sectionPrefs.clearFixedNumber0);
            PlayerLoop.RunFrame();
            // The preset panel is looked up again after each frame rather than reusing the earlier
            // reference. Plus steps the selector to the goals preset, and Load brings 7 back into
            // the section.
            presets = sectionDialog.GetComponentInChildren<DevMenu.QuickPresetPanelLogic>();
            presets.selectorRow.GetComponentInChildren<DevMenu.SelectorPanelLogic>().OnClickPlus();
            presets.OnClickLoad();
            Assert.Equal(7, doc.CurrentSection.sectionPrefs.clearFixedNumber0);
            PlayerLoop.RunFrame();
            presets = sectionDialog.GetComponentInChildren<DevMenu.QuickPresetPanelLogic>();
            presets.selectorRow.GetComponentInChildren<DevMenu.SelectorPanelLogic>().OnClickPlus();
            // Delete asks for a yes/no answer. The preset file is gone once Yes is chosen and some
            // time has passed.
            presets.OnClickDelete();
            UnityEngine.Object.FindObjectOfType<DevMenu.SimpleYesNoPromptCanvasLogic>().OnClickYes();
            PlayerLoop.RunFor(2f, 0.1f);
            Assert.False(File.Exists(preset));

            d.settingsButton.onClick.Invoke();
            PlayerLoop.RunFrame();
            ToolsRig.Field(d.levelPrefsDialogBoxLogic, "Star 1 score threshold").Find("InputField").GetComponent<InputField>().text = "123";
            Assert.Equal(123, doc.levelPrefs.star1score);

            // Test play before any save leaves goBackToLevelDesigner false. After saving as
            // play.txt, test play sets it and passes the saved path as both the designer file list
            // and the first level name.
            d.debugOpenButton.onClick.Invoke();
            Assert.False(App.StaticGameData.goBackToLevelDesigner);
            d.saveButton.onClick.Invoke();
            ToolsRig.FileDialog("play");
            d.debugOpenButton.onClick.Invoke();
            string path = Path.Combine(dir, "play.txt");
            Assert.True(App.StaticGameData.goBackToLevelDesigner);
            Assert.Equal(new[] { path }, App.StaticGameData.levelDesignerFileList);
            Assert.Equal(path, App.StaticGameData.levelLoaderData.levelNames[0]);

            // Reloading the designer scene and rebuilding the rig stands for coming back from
            // play. The new designer clears the flag and reopens play.txt with its level prefs.
            UnityEngine.SceneManagement.SceneManager.LoadScene("LevelDesigner");
            PlayerLoop.RunFrame();
            ToolsRig.Scene();
            d = ToolsRig.Designer();
            Assert.False(App.StaticGameData.goBackToLevelDesigner);
            Assert.Equal("play.txt", d.CurrentDocument.fileName);
            Assert.Equal(123, d.CurrentDocument.levelPrefs.star1score);
            Assert.Empty(ToolsRig.Exceptions);
        }

        [Fact]
        public void UndoRestoresAPencilStrokeAMovedSelectionAndAnOffsetToggleAndRedoReappliesThem()
        {
            ToolsRig.Fresh();
            LevelDesignerRootLogic d = ToolsRig.Designer();
            d.newButton.onClick.Invoke();
            SectionViewLogic s = d.CurrentDocument.CurrentSection;

            Drag(s, 0, (1, 1), (2, 1));
            // A two-cell drag is a single undo entry, and undoing it clears both the slime and the
            // background tiles it laid.
            Assert.Single(d.CurrentDocument.undoQueue.undoStack);
            Key(KeyCode.Z);
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { s.slimeGrid.GetTile(1, 1), s.slimeGrid.GetTile(2, 1), s.bgGrid.GetTile(1, 1), s.bgGrid.GetTile(2, 1) });
            Key(KeyCode.Y);
            Assert.Equal(new[] { 15, 15, 2, 2 }, new[] { s.slimeGrid.GetTile(1, 1), s.slimeGrid.GetTile(2, 1), s.bgGrid.GetTile(1, 1), s.bgGrid.GetTile(2, 1) });

            d.toolPaletteLogic.SelectIcon("Selection Rectangle");
            Drag(s, 0, (1, 1), (2, 1));
            d.toolPaletteLogic.SelectIcon("Move");
            Drag(s, 0, (1, 1), (1, 3));
            // GetTileWithModifier takes one flat index, x + y * 32, so cell (1,3) is 1 + 96 = 97.
            // The selection of (1,1) and (2,1) moved two rows down lands on (1,3) and (2,3).
            Assert.Equal(new[] { 0, 15 }, new[] { s.slimeGrid.GetTile(1, 1), s.slimeGrid.GetTileWithModifier(1 + 3 * 32) });
            Key(KeyCode.Z);
            // Undoing the move restores the tiles and the selection of (2,1) and drops the
            // floating selection buffer.
            Assert.Equal(new[] { 15, 15, 0, 1 }, new[] { s.slimeGrid.GetTile(1, 1), s.slimeGrid.GetTile(2, 1), s.slimeGrid.GetTileWithModifier(1 + 3 * 32), s.selectionGrid.GetTile(2, 1) });
            Assert.Null(s.currentSelectionBuffer);
            Key(KeyCode.Y);
            Assert.Equal(new[] { 0, 15, 15 }, new[] { s.slimeGrid.GetTile(1, 1), s.slimeGrid.GetTileWithModifier(1 + 3 * 32), s.slimeGrid.GetTileWithModifier(2 + 3 * 32) });

            // The toggle writes straight into the section's offset flag, and undo resets both the
            // flag and the toggle.
            d.sectionListLogic.pointFiveOffsetToggles[0].isOn = true;
            Assert.True(s.pointFiveOffset[0]);
            Key(KeyCode.Z);
            Assert.False(s.pointFiveOffset[0] || d.sectionListLogic.pointFiveOffsetToggles[0].isOn);

            // The history list: the offset toggle to redo, then the move, the rectangle and the stroke.
            DevMenu.ListBoxLogic history = d.historyDialogLogic.listBoxLogic;
            Assert.Equal(4, history.NumEntries);
            // Clicking entry 3, the stroke, rolls the history back to just after the stroke. The
            // rectangle selection and the move are undone, and the document stays dirty.
            ToolsRig.Click(history, 3);
            Assert.Equal(new[] { 15, 0, 0 }, new[] { s.slimeGrid.GetTile(1, 1), s.selectionGrid.GetTile(1, 1), s.slimeGrid.GetTileWithModifier(1 + 3 * 32) });
            Assert.True(d.CurrentDocument.Dirty);
            Assert.Empty(ToolsRig.Exceptions);
        }

        [Fact]
        public void DocumentRoundTripKeepsEveryLayerAndSkipsTutorialLayersOfPlainLevels()
        {
            string dir = ToolsRig.Fresh();
            LevelDesignerRootLogic d = ToolsRig.Designer();
            d.newButton.onClick.Invoke();
            Document doc = d.CurrentDocument;
            // A tutorial type is set so the tutorial layers are written. The plain-level save near
            // the end leaves them out.
            doc.levelPrefs.tutorialType = Game.Tutorial.TutorialType.BlockerTile;
            doc.levelPrefs.star2score = 222;
            SectionViewLogic s = doc.CurrentSection;
            int k = 1;
            foreach (SpriteGrid grid in s.AllSpriteGridsWithoutSelection)
            {
                // Arguments are evaluated left to right, so x takes k before the post-increment.
                // For k = 18 the value is 1 + 18 % 4 = 3, which is what tutorialFocusGrid4 holds
                // at (18,0).
                grid.SetTile(k, 0, 1 + k++ % 4);
            }
            s.edgeGrids[Game.EdgeBlockLayerType.Barrier].SetEdgeBlock(1, 1, false, 2);
            s.hiderGrid.Visible = false;
            s.pointFiveOffset[0] = true;
            s.pointFiveOffsetXAmount = 2;
            s.sectionPrefs.clearFixedNumberOfTiles = true;
            // A louver (ShortAt3 on cell 2,2) as a file holds it: edge data are read only from files.
            var file = (Dictionary<string, object>)Json.Deserialize(doc.GetSaveString());
            var grids = (Dictionary<string, object>)((Dictionary<string, object>)((List<object>)file["sections"])[0])["grids"];
            ((List<object>)((Dictionary<string, object>)grids["louverGrid"])["tileData"])[2 + 2 * 32] = 2;
            string saved = Json.Serialize(file);
            File.WriteAllText(Path.Combine(dir, "rt.txt"), saved);

            d.openButton.onClick.Invoke();
            ToolsRig.FileDialog("rt.txt");
            Document loaded = d.CurrentDocument;
            SectionViewLogic l = loaded.sections[0];
            // The reopened document writes exactly the text it was loaded from, edited louver data
            // included.
            Assert.Equal(saved, loaded.GetSaveString());
            Assert.Equal(3, l.tutorialFocusGrid4.GetTile(18, 0));
            Assert.Equal(2, l.edgeGrids[Game.EdgeBlockLayerType.Barrier].GetPlaceableIndex(1, 1, false));
            Assert.Equal(2, l.edgeGrids[Game.EdgeBlockLayerType.Louver].GetPlaceableIndex(2, 2, true));
            Assert.False(l.hiderGrid.Visible);
            Assert.Equal(222, loaded.levelPrefs.star2score);
            Assert.True(l.sectionPrefs.clearFixedNumberOfTiles && l.pointFiveOffset[0] && l.pointFiveOffsetXAmount == 2);

            // Switching the original document back to no tutorial drops the tutorial grids from
            // its save string but keeps the louver grid.
            doc.levelPrefs.tutorialType = Game.Tutorial.TutorialType.None;
            Assert.DoesNotContain("tutorialGrid1", doc.GetSaveString());
            Assert.Contains("louverGrid", doc.GetSaveString());
            // A JSON array is rejected, and InitFromString returns false.
            Assert.False(loaded.InitFromString("[1]"));
            Assert.Empty(ToolsRig.Exceptions);
        }

        /// <summary>A save that fails at the quit prompt keeps the changes unsaved and the editor open.</summary>
        [Fact]
        public void AFailedSaveAtQuitKeepsTheDocumentDirtyAndTheEditorOpen()
        {
            ToolsRig.Fresh();
            LevelDesignerRootLogic d = ToolsRig.Designer();
            d.newButton.onClick.Invoke();
            // A one-cell stroke makes the document dirty, so quitting prompts for a save.
            Drag(d.CurrentDocument.CurrentSection, 0, (0, 0));
            d.quitButton.onClick.Invoke();
            ToolsRig.Choose("Yes");
            // The save dialog is given a path under a folder that does not exist, and the
            // exception it raises is kept for the check below.
            Exception failed = Record.Exception(() => ToolsRig.FileDialog("missing/level2"));   // no such folder
            Assert.True(d.CurrentDocument.Dirty);
            Assert.False(PlayerLoop.QuitRequested);
            Assert.IsAssignableFrom<IOException>(failed);
        }

        /// <summary>Changing the level after picking a later palette tab rebuilds the palette, and level loads go on.</summary>
        [Fact]
        public void ChangingTheLevelAfterPickingAnotherPaletteTabRebuildsThePalette()
        {
            string dir = ToolsRig.Fresh();
            LevelDesignerRootLogic d = ToolsRig.Designer();
            d.newButton.onClick.Invoke();
            // Palette tab 6 is picked before the level changes so that the rebuild starts from a
            // tab other than the first.
            d.objectPaletteLogic.paletteTabsContainer.transform.GetChild(6).GetComponent<Button>().onClick.Invoke();
            File.WriteAllText(Path.Combine(dir, "Assets/Resources/LevelFileList.json"), "[\"LevelScene_A\",\"LevelScene_B\"]");
            // LevelScene_B (entry 2) and then LevelScene_A (entry 1) are chosen in turn, each
            // followed by frames while the level loads.
            foreach (int level in new[] { 2, 1 })
            {
                d.sectionListLogic.browseLevelButton.onClick.Invoke();
                PlayerLoop.RunFrame();
                LevelFileSelectCanvasLogic levels = UnityEngine.Object.FindObjectOfType<LevelFileSelectCanvasLogic>();
                ToolsRig.Click(levels.listBoxLogic, level);
                ToolsRig.BottomButton(levels.listBoxLogic, "OKButton").onClick.Invoke();
                ToolsRig.Ui("LevelRoot", null);   // what the level scene holds
                PlayerLoop.RunFor(0.5f, 0.1f);
            }
            Assert.Empty(ToolsRig.Exceptions);
            Assert.Equal("LevelScene_A", d.sectionListLogic.levelFileNameText.text);
            // After the rebuild the current placeable is a slime tile and no longer the tab 6
            // pick.
            Assert.Equal(Placeable.Type.SlimeTile, d.objectPaletteLogic.GetCurrentPlaceable().type);
        }

        /// Presses the mouse button on the first cell, moves over the others a frame each, releases.
        static void Drag(SectionViewLogic s, int button, params (int, int)[] cells)
        {
            // The button is held for one frame on each cell in turn, so with one cell it is
            // pressed and released on the same spot.
            foreach ((int i, int j) in cells)
            {
                Input.SetMouse(Cell(s, i, j), button, true);
                PlayerLoop.RunFrame();
            }
            // The release happens on the last cell, where the stroke or move ends.
            Input.SetMouse(Cell(s, cells[cells.Length - 1].Item1, cells[cells.Length - 1].Item2), button, false);
            PlayerLoop.RunFrame();
        }

        static Vector3 Cell(SectionViewLogic s, int i, int j)
        {
            // The cell centre in the background grid's local space is ((i + 0.5) * tileSize, -(j +
            // 0.5) * tileSize), with y negated because rows go down. Cell (0,0), for example, is
            // (0.5, -0.5) tile sizes. It is taken to world space through the grid's transform and
            // then to screen space by the main camera.
            Vector3 world = s.bgGrid.gameObject.transform.TransformPoint(new Vector3((i + 0.5f) * Game.TileGridResources.tileSize, -(j + 0.5f) * Game.TileGridResources.tileSize));
            return Camera.main.WorldToScreenPoint(world);
        }

        static void Key(KeyCode key)
        {
            // The key is held for one frame and released on the next, so handlers reading either
            // the press or the release see it once.
            Input.SetKey(key, true);
            PlayerLoop.RunFrame();
            Input.SetKey(key, false);
            PlayerLoop.RunFrame();
        }
    }
}

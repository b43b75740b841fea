/*
 * Drives the developer main menu inside the temporary project folder: it edits and saves game
 * prefs, builds a room sequence file, and unlocks and then erases level progress. A second test
 * opens the in-game developer menu inside a running level and checks its currency, lives, purchase
 * mode, FPS, property value, level skip and win buttons, then writes a small log file. Menus come
 * from ToolsRig, and Press finds their buttons by label text.
 */
using System;
using System.IO;
using App;
using DevMenu;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ToolsDevMenuTests : IDisposable
    {
        public void Dispose()
        {
            // Puts the current directory and data path back after each test, including a failed
            // one.
            ToolsRig.Restore();
        }

        [Fact]
        public void DevMainMenuWritesDefaultPrefsAndRoomsAndEditsProgress()
        {
            string dir = ToolsRig.Fresh();
            DevMainMenuCanvasLogic menu = ToolsRig.DevMainMenu();
            // Only the fixed prefix of the title is checked; the build text after it is not.
            Assert.StartsWith("Ambitious Dirt Pre-Alpha (Build ", menu.titleText.text);

            ToolsRig.Press(menu, "Edit Game Prefs");
            GamePrefsMenuLogic prefs = UnityEngine.Object.FindObjectOfType<GamePrefsMenuLogic>();
            // The form row is found by its label text, so the label must match exactly; the value
            // typed there is saved as maxDefaultLives.
            ToolsRig.Field(prefs, "Max default energy").Find("InputField").GetComponent<InputField>().text = "11";
            prefs.OnClickSave();
            string file = File.ReadAllText(Path.Combine(dir, "Assets/Resources/DefaultPrefs/gameprefs.json"));
            Assert.Equal(11, SerializablePrefs.Deserialize<Game.GamePrefs>(file).maxDefaultLives);
            // Saving the prefs leaves the main menu shown.
            Assert.True(menu.gameObject.activeSelf);

            ToolsRig.Press(menu, "Room Sequences");
            PlayerLoop.RunFrame();
            DevRoomListCanvasLogic rooms = UnityEngine.Object.FindObjectOfType<DevRoomListCanvasLogic>();
            rooms.newRoomButton.onClick.Invoke();
            PlayerLoop.RunFrame();
            RoomEditorCanvasLogic editor = UnityEngine.Object.FindObjectOfType<RoomEditorCanvasLogic>();
            // Clicking the adder labelled level2.txt appends that level to the new room's
            // sequence; other levels are left out.
            foreach (LevelAdderPanelLogic level in editor.levelListContentPanel.GetComponentsInChildren<LevelAdderPanelLogic>())
            {
                if (level.levelNameText.text == "level2.txt") level.button.onClick.Invoke();
            }
            editor.roomNameInputField.text = "Room2";
            editor.saveButton.onClick.Invoke();
            RoomSequence room = RoomSequence.Deserialize(File.ReadAllText(Path.Combine(dir, "Assets/Resources/Rooms/Room2.json")));
            // The room holds the one level, with LevelScene_Test as its scene and one prefs entry.
            Assert.Equal(new[] { "level2.txt" }, room.levels);
            Assert.Equal(new[] { "LevelScene_Test" }, room.levelSceneNames);
            Assert.Single(room.levelPrefsMeta);
            rooms.backButton.onClick.Invoke();
            // Back from the room list shows the main menu again.
            Assert.True(menu.gameObject.activeSelf);

            // Key for level2 at position 1 of Room1; each unlock is checked against this key, and
            // erase must clear both its key flag and score.
            string key = StaticGameData.GetLevelProgressKey("Room1", 1, "level2");
            ToolsRig.Press(menu, "Unlock All Levels");
            Assert.Equal(1, StaticGameData.GetLevelProgressData(key).score);
            ToolsRig.Press(menu, "Unlock All Keys");
            Assert.True(StaticGameData.GetLevelProgressData(key).key);
            ToolsRig.Press(menu, "Erase Save Data");
            Game.LevelProgressData erased = StaticGameData.GetLevelProgressData(key);
            Assert.False(erased.key || erased.score > 0);
            Assert.Empty(ToolsRig.Exceptions);
        }

        [Fact]
        public void InGameDevMenuChangesCurrencyLivesModesAndLevelsInsideALevel()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            rig.Launch("level1");
            InGameDevMenuCanvasLogic menu = ToolsRig.InGameDevMenu();
            menu.Show(true);
            Assert.True(menu.gameObject.activeSelf);
            PlayerProgressData progress = StaticGameData.CurrentProgressData;
            // Starting values, so the button effects are checked as differences.
            int coins = progress.GetSCAmount(), gems = progress.GetHCAmount(), lives = StaticGameData.EnergyTimeKeeper.CurrentLives;

            ToolsRig.Press(menu, "+Coins");
            ToolsRig.Press(menu, "+Gems");
            ToolsRig.Press(menu, "Remove life");
            // +Coins adds 100, +Gems adds 10 and Remove life takes one life.
            Assert.Equal(new[] { coins + 100, gems + 10, lives - 1 }, new[] { progress.GetSCAmount(), progress.GetHCAmount(), StaticGameData.EnergyTimeKeeper.CurrentLives });
            ToolsRig.Press(menu, "Unlock Levels All");
            Assert.Equal(1, StaticGameData.GetLevelProgressData(StaticGameData.GetLevelProgressKey("Room1", 2, "level3")).score);

            // > moves to the next page of buttons; one frame lets it be rebuilt.
            ToolsRig.Press(menu, ">");
            PlayerLoop.RunFrame();
            App.Purchases.IAPPurchasingMode mode = App.Purchases.IAPManager.purchasingMode;
            // Press matches by prefix, so IAP Mode: finds the toggle whatever mode its label
            // shows; two presses go to AlwaysPass and then Normal.
            ToolsRig.Press(menu, "IAP Mode: ");
            Assert.Equal(App.Purchases.IAPPurchasingMode.AlwaysPass, App.Purchases.IAPManager.purchasingMode);
            PlayerLoop.RunFrame();
            ToolsRig.Press(menu, "IAP Mode: AlwaysPass");
            Assert.Equal(App.Purchases.IAPPurchasingMode.Normal, App.Purchases.IAPManager.purchasingMode);
            // purchasingMode is static, so its earlier value is restored for later tests.
            App.Purchases.IAPManager.purchasingMode = mode;
            ToolsRig.Press(menu, "Toggle FPS");
            Assert.True(StaticGameData.FPSLabelVisible());
            int value = progress.PropertyValue;
            // The second input field on the page; its sibling ConfirmButton adds the entered 5 to
            // the property value.
            InputField input = menu.GetComponentsInChildren<InputField>()[1];
            input.text = "5";
            input.transform.parent.Find("ConfirmButton").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(value + 5, progress.PropertyValue);

            ToolsRig.Press(menu, "<");
            PlayerLoop.RunFrame();
            // The label names level 2; the level that loads runs with global index 1.
            ToolsRig.Press(menu, "Go to Next Level (2)");
            Assert.Equal("LevelFiles/level2", StaticGameData.levelLoaderData.levelNames[0]);
            Assert.True(rig.RunUntil(() => UnityEngine.Object.FindObjectOfType<Game.MatchLogic>()?.globalLevelIdx == 1, 300));
            Game.MatchLogic level2 = UnityEngine.Object.FindObjectOfType<Game.MatchLogic>();
            // Waits for train control in the new level, then builds a new menu there.
            rig.RunUntil(() => level2.sectionController?.currentSection?.TrainControlEnabled == true);
            menu = ToolsRig.InGameDevMenu();
            menu.Show(true);
            ToolsRig.Press(menu, "WIN");
            // WIN must raise the stored score for global level 1 above 1.
            Assert.True(rig.RunUntil(() => StaticGameData.GetLevelProgressData(StaticGameData.GetLevelProgressKey(1)).score > 1));

            LoggerLogic logger = new GameObject("Logger").AddComponent<LoggerLogic>();
            logger.Init();
            logger.AddColumns("Move", "Score");
            logger.NewRow();
            logger.SetValue("Move", 1);
            logger.AttachToEmail("dev@studio.example");
            string[] csv = File.ReadAllLines(Path.Combine(Application.persistentDataPath, "lastgame.csv"));
            // Past the first line, the file holds an empty line, the header joined by comma and
            // space, and one row in which the unset Score shows as ?.
            Assert.Equal(new[] { "", "Move, Score", "1, ?" }, csv[1..]);
            Assert.Empty(rig.errors);
        }
    }
}

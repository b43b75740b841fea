using App;
using Game;
using Game.Boosters;
using Game.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class LevelBoosterTests
    {
        /// <summary>
        /// Drags the HUD's booster button of a slot onto the head of the lane's train, as a finger
        /// does.
        /// </summary>
        static void DropBoosterOnTrain(LevelRig rig, int slot)
        {
            rig.RunUntil(() => rig.Section.TrainControlEnabled && rig.Section.laneController.TrainLanes[0].draggableTrain != null);
            BoosterButtonLogic button = rig.match.HudCanvasLogic.boosterAnchors[slot].GetComponentInChildren<BoosterButtonLogic>();
            TrainPiece head = rig.Section.laneController.TrainLanes[0].draggableTrain.trainPieces[0];
            PointerEventData finger = new PointerEventData(EventSystem.current) { position = rig.Screen(head.x, head.y) };
            button.OnBeginDragBoosterButton(finger);
            button.OnDragBoosterButton(finger);
            button.OnDropBoosterButton(finger);
            rig.RunUntil(() => false, 30);
        }

        [Fact]
        public void AJokerMakesEveryPieceMatchWhateverTileItLandsOn()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            StaticGameData.CurrentProgressData.AddBooster(Booster.BoosterType.Joker, 1, Game.Statistics.BoosterGainSource.Earned);
            rig.Launch("level2", "Room1", 1);

            DropBoosterOnTrain(rig, 1);
            Assert.Equal(0, StaticGameData.CurrentProgressData.boosterInventory[Booster.BoosterType.Joker]);
            rig.Move(LevelRig.Across(4));
            // Three pieces on three tiles, whatever their colours, doubled for the whole train.
            Assert.Equal(3 * 100 * 2, rig.match.scoreController.score);
            Assert.Empty(rig.errors);
        }

        [Fact]
        public void ASwapperRerollsTheTrainAndASuperPieceClearsItsRowAndColumn()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            StaticGameData.CurrentProgressData.AddBooster(Booster.BoosterType.TrainChanger, 1, Game.Statistics.BoosterGainSource.Earned);
            StaticGameData.CurrentProgressData.AddBooster(Booster.BoosterType.Super, 1, Game.Statistics.BoosterGainSource.Earned);
            rig.Launch("level2", "Room1", 1);

            DropBoosterOnTrain(rig, 0);
            Assert.Equal(0, StaticGameData.CurrentProgressData.boosterInventory[Booster.BoosterType.TrainChanger]);
            Assert.True(rig.RunUntil(() => rig.match.boosterController.CurrentBooster.IsDone));
            Train train = rig.Section.laneController.TrainLanes[0].draggableTrain;
            Assert.Equal(3, train.trainPieces.Count);

            // One booster a train: the lane takes no other until the train has moved.
            DropBoosterOnTrain(rig, 2);
            Assert.Equal(1, StaticGameData.CurrentProgressData.boosterInventory[Booster.BoosterType.Super]);
            rig.Move(LevelRig.Across(4));

            DropBoosterOnTrain(rig, 2);
            Assert.Equal(0, StaticGameData.CurrentProgressData.boosterInventory[Booster.BoosterType.Super]);
            TrainPiece head = rig.Section.laneController.TrainLanes[0].draggableTrain.trainPieces[0];
            Assert.True(head.HasSpecialProperty(TrainPiece.SpecialProperties.HorizontalLineBomb | TrainPiece.SpecialProperties.VerticalLineBomb | TrainPiece.SpecialProperties.MatchAnyColor));
            int cleared = rig.match.levelStatsController.TilesCleared;
            rig.Move(LevelRig.Across(4));
            // The super piece clears the tiles of its row and column, whatever their colours: more
            // than the three pieces' own matches could.
            Assert.InRange(rig.match.levelStatsController.TilesCleared - cleared, 7, 49);
            Assert.Empty(rig.errors);
        }

        /// <summary>
        /// The map's pre-level dialog, spawned and initialized as LevelSelectLogic.OpenBoosterSelect
        /// does for a level of a room.
        /// </summary>
        static BoosterSelectCanvasLogic PreLevel(int globalLevelIdx, UnityEngine.Events.UnityAction onPlay)
        {
            GameObject prefab = LevelRig.Prefab("BoosterSelectLandscape", typeof(Canvas), typeof(CanvasGroup), typeof(UnityEngine.UI.GraphicRaycaster), typeof(BoosterSelectCanvasConfig), typeof(BoosterSelectCanvasLogic));
            BoosterSelectCanvasLogic dialog = prefab.GetComponent<BoosterSelectCanvasLogic>();
            dialog.objectivesListPrefab = LevelRig.Prefab("ObjectivesList", typeof(RectTransform), typeof(ObjectivesListLogic));
            dialog.rankingsListPrefab = LevelRig.Prefab("RankingsList", typeof(RectTransform), typeof(RankingsListLogic));
            dialog.yesNoPromptLandscapePrefab = LevelRig.Prefab("YesNoPrompt", typeof(Canvas), typeof(CanvasGroup), typeof(UnityEngine.UI.GraphicRaycaster), typeof(YesNoPromptCanvasLogic));
            dialog.boosterPanelSlots = new System.Collections.Generic.List<BoosterSelectCanvasLogic.BoosterCanvasSlot>();
            foreach (Booster.BoosterType type in StaticGameData.BoosterCfg.slots)
            {
                GameObject slot = LevelRig.Prefab("Slot" + type, typeof(RectTransform), typeof(UnityEngine.UI.Button), typeof(TMPro.TextMeshProUGUI));
                dialog.boosterPanelSlots.Add(new BoosterSelectCanvasLogic.BoosterCanvasSlot
                {
                    boosterType = type, orderInPanel = dialog.boosterPanelSlots.Count, boosterButton = slot.GetComponent<UnityEngine.UI.Button>(),
                    amountLabel = slot.GetComponent<TMPro.TextMeshProUGUI>(), lockObject = new GameObject("Lock"), lockObjectLabel = slot.GetComponent<TMPro.TextMeshProUGUI>()
                });
            }
            App.UI.CanvasLogic ui = App.UI.UIManager.Instance.SpawnCanvasLogic(prefab);
            RoomSequence room;
            int levelIndex;
            string levelName;
            StaticGameData.TryGetLevelInfo(globalLevelIdx, out room, out levelIndex, out levelName);
            ui.SetModelAndInitialize(new BoosterSelectCanvasLogic.BoosterSelectCanvasModel
            {
                beforeXButtonCallback = delegate { }, onClickPlayButtonCallback = onPlay, onClickXButtonCallback = delegate { },
                globalLevelIndex = globalLevelIdx, levelMetaPrefs = room.levelPrefsMeta[levelIndex],
                sectionMetaPrefs = room.levelSectionMetaPrefs[levelIndex], levelSceneName = room.levelSceneNames[levelIndex]
            });
            return ui.GetCurrentCanvas().GetComponent<BoosterSelectCanvasLogic>();
        }

        [Fact]
        public void ABoosterBoughtBeforeALevelIsPaidInCoinsAndCounted()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            StaticGameData.CurrentProgressData.AddSCAmount(300, Game.Statistics.CoinGainSource.Earned);
            bool played = false;
            BoosterSelectCanvasLogic dialog = PreLevel(1, () => played = true);
            PlayerLoop.RunFor(1, 0.1f);
            Assert.Equal("x0", dialog.boosterPanelSlots[2].amountLabel.text);

            dialog.OnBoosterButtonClicked(2);
            YesNoPromptCanvasLogic prompt = Object.FindObjectOfType<YesNoPromptCanvasLogic>();
            prompt.yesButton.onClick.Invoke();
            PlayerLoop.RunFor(2, 0.1f);
            Assert.Equal(1, StaticGameData.CurrentProgressData.boosterInventory[Booster.BoosterType.Super]);
            Assert.Equal(50, StaticGameData.CurrentProgressData.GetSCAmount());
            Assert.Equal("x1", dialog.boosterPanelSlots[2].amountLabel.text);

            dialog.playButton.onClick.Invoke();
            PlayerLoop.RunFor(2, 0.1f);
            Assert.True(played);
            Assert.Empty(rig.errors);
        }

        [Fact]
        public void ABoosterNotInTheInventoryIsRefused()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            rig.Launch("level2", "Room1", 1);

            DropBoosterOnTrain(rig, 1);
            Assert.Null(rig.match.boosterController.CurrentBooster);
            foreach (TrainPiece piece in rig.Section.laneController.TrainLanes[0].draggableTrain.trainPieces)
                Assert.False(piece.HasSpecialProperty(TrainPiece.SpecialProperties.MatchAnyColor));
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        public void ABoosterStaysLockedUntilItsLevelIsReached(int highestLevelPlayed, bool locked)
        {
            TestWorld.Fresh();
            StaticGameData.BoosterCfg.progressLocks.Add(new BoosterConfig.BoosterLvlLockPair { boosterType = Booster.BoosterType.Super, levelProgressLock = 2 });
            for (int i = 0; i <= highestLevelPlayed; i++) StaticGameData.CurrentProgressData.levelProgress[StaticGameData.GetLevelProgressKey(i)].score = 100;
            int lockIdx;
            Assert.Equal(locked, BoosterController.IsBoosterLevelProgressLocked(Booster.BoosterType.Super, out lockIdx));
            Assert.Equal(2, lockIdx);
        }
    }
}

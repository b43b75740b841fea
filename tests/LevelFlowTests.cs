using System.Collections.Generic;
using App;
using Game;
using Game.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LevelFlowTests
    {
        static ResultsScreenCanvasLogic WinLevel3(LevelRig rig)
        {
            rig.Launch("level3", "Room1", 2);
            rig.Move(LevelRig.Across(4));
            rig.Move(LevelRig.Across(4));
            Assert.True(rig.RunUntil(() => App.UI.UIManager.Instance.FindCanvas("ResultsScreen") != null));
            return App.UI.UIManager.Instance.FindCanvas("ResultsScreen").GetCurrentCanvas().GetComponent<ResultsScreenCanvasLogic>();
        }

        [Fact]
        public void RestartCostsLivesAndStartsTheLevelAgain()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            ResultsScreenCanvasLogic results = WinLevel3(rig);
            int lives = StaticGameData.EnergyTimeKeeper.CurrentLives;

            results.retryButton.onClick.Invoke();
            Assert.True(rig.RunUntil(() => rig.match.scoreController.score == 0 && rig.Section.TrainControlEnabled));
            Assert.Equal(lives - StaticGameData.baseGamePrefs.costInLivesToEnterLevel, StaticGameData.EnergyTimeKeeper.CurrentLives);
            Assert.Equal(5, rig.match.trainMovesLeft);
            Assert.Empty(rig.errors);
        }

        [Fact]
        public void ThePauseMenusRestartOfTheFirstLevelCostsNoLife()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            rig.Launch("level1");
            HudLogic hud = rig.match.HudCanvasLogic;
            // The pause prefab as the editor wires it: prompt, objectives, dim plane and clip.
            Pause3DLogic pause = LevelRig.Prefab("Pause", typeof(Canvas), typeof(CanvasGroup), typeof(UnityEngine.UI.GraphicRaycaster), typeof(Pause3DLogic)).GetComponent<Pause3DLogic>();
            pause.yesNoPromptLandscape = LevelRig.Prefab("YesNoPrompt", typeof(Canvas), typeof(CanvasGroup), typeof(UnityEngine.UI.GraphicRaycaster), typeof(YesNoPromptCanvasLogic));
            pause.objectivesListPrefab = LevelRig.Prefab("ObjectivesList", typeof(RectTransform), typeof(ObjectivesListLogic));
            pause.dimPlane.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("TestMaterials/dim");
            pause.animationComponent.AddClip(new AnimationClip { length = 0.5f }, "Pause_Incoming");
            hud.pausePrefab = pause.gameObject;
            rig.Move(LevelRig.Across(4));
            int lives = StaticGameData.EnergyTimeKeeper.CurrentLives;

            hud.OnClickOptionsButton();
            PlayerLoop.RunFrame();
            Object.FindObjectOfType<Pause3DLogic>().restartButton.onClick.Invoke();
            Object.FindObjectOfType<YesNoPromptCanvasLogic>().yesButton.onClick.Invoke();
            Assert.True(rig.RunUntil(() => rig.match.trainMovesLeft == 5));
            Assert.Equal(lives, StaticGameData.EnergyTimeKeeper.CurrentLives);
            Assert.Empty(rig.errors);
        }

        [Theory]
        [InlineData(false, "AmbitiousStreet")]
        [InlineData(true, "LevelSelectMain")]
        public void QuitGoesBackToTheMapOnlyOnceTheFirstLevelsAreDone(bool earlierLevelsDone, string destination)
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            ResultsScreenCanvasLogic results = WinLevel3(rig);
            if (earlierLevelsDone)
                for (int i = 0; i < 2; i++) StaticGameData.CurrentProgressData.levelProgress[StaticGameData.GetLevelProgressKey(i)].score = 100;

            try
            {
                results.doorsButton.onClick.Invoke();
                Assert.True(rig.RunUntil(() => LoaderSceneManager.Get().currentLoaderScene == LoaderSceneType.LoaderMenuScene));
                Assert.Equal(destination, StaticGameData.menuLoaderSceneName);
                Assert.True(rig.match == null || rig.match.sectionController == null);
            }
            finally
            {
                // The map clears this once its rooms are up; the fresh world does not.
                StaticGameData.delayMenuLoaderFinish = false;
            }
        }

        [Fact]
        public void AMultiStageLevelGoesOnToItsNextStageKeepingTheScore()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            MultiStageLevelsConfig stages = new GameObject("Stages").AddComponent<MultiStageLevelsConfig>();
            Object.DontDestroyOnLoad(stages.gameObject);
            stages.multiStageLevelConfigs = new List<MultiStageLevelsConfig.MultiStageLevelEntry>
            {
                new MultiStageLevelsConfig.MultiStageLevelEntry { mainLevelPathName = "LevelFiles/level1", connectedLevelPathNames = new List<string> { "LevelFiles/level3" } }
            };
            rig.Launch("level1");
            rig.Move(LevelRig.Across(4));
            rig.Move(LevelRig.Across(4));
            int score = rig.match.scoreController.score;

            Assert.True(rig.RunUntil(() => rig.match.gameLevelSequence.activeGameLevelID == 1 && rig.Section.TrainControlEnabled));
            Assert.Equal(score, rig.match.scoreController.score);
            Assert.Equal(Game.GlobalPerLevelPrefs.SecretMissionGoal.ClearFixedNumberOfTiles, rig.match.gamePrefs.secretMissionGoal);
            Assert.False(rig.match.scoreController.gameWon);
        }

        [Fact]
        public void APausedGameTakesNoMove()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            rig.Launch("level1");
            rig.RunUntil(() => rig.Section.TrainControlEnabled && rig.Section.laneController.TrainLanes[0].draggableTrain != null);

            rig.match.Paused = true;
            rig.Drag(LevelRig.Across(4));
            rig.RunUntil(() => false, 60);
            Assert.Equal(5, rig.match.trainMovesLeft);

            rig.match.Paused = false;
            rig.Move(LevelRig.Across(4));
            Assert.Equal(4, rig.match.trainMovesLeft);
        }
    }
}

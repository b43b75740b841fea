using System.Linq;
using App;
using App.UI;
using Game;
using Game.Boosters;
using Game.Tutorial;
using Game.UI;
using LevelSelect;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The level map, with the pre-level boosters, the rate prompt and the map tutorial, on the map
    /// of MapRig.
    /// </summary>
    public class LevelMapTests
    {
        static bool LevelStarted(MapRig rig)
        {
            return rig.level.RunUntil(() => (rig.level.match = Object.FindObjectOfType<MatchLogic>()) != null && rig.level.Started);
        }

        [Fact]
        public void ATappedMarkerLaunchesItsLevelAndItsWinOpensTheGateAndAsksForARating()
        {
            using (MapRig rig = new MapRig())
            {
                PlayerProgressData progress = StaticGameData.CurrentProgressData;
                for (int i = 0; i < 11; i++)
                {
                    progress.levelProgress[StaticGameData.GetLevelProgressKey(i)].score = 100;
                    progress.levelProgress[StaticGameData.GetLevelProgressKey(i)].numStars = i == 1 ? 3 : 1;
                }
                progress.lastPlayedLevelIdx = 11;
                progress.AddSCAmount(300, Game.Statistics.CoinGainSource.Earned);
                rig.Enter();

                // The markers show the progress; the next room waits behind its padlock.
                LevelMarkerLogic played = rig.MarkerOf(1), open = rig.MarkerOf(11), closed = rig.MarkerOf(12);
                Assert.True(played.GetComponentInChildren<LevelMarkerStatsBase>().starObjs.All(star => star.gameObject.activeSelf && star.sprite == played.GetComponentInChildren<LevelMarkerStatsBase>().coloredStarSprite));
                Assert.True(open.normalSkin.activeSelf);
                Assert.True(closed.unavailableSkin.activeSelf);
                PadlockLogic padlock = Object.FindObjectOfType<PadlockLogic>();
                Assert.Equal(MapRig.GateKeys.ToString(), padlock.numberRequiredText.text);
                Assert.False(SceneManager.GetSceneByName("LevelSelect_MapB").isLoaded);

                // A tap on the open marker opens its pre-level dialog, where a booster is bought
                // in coins, counted and shown.
                rig.Tap(open.transform.position);
                BoosterSelectCanvasLogic dialog = Object.FindObjectOfType<BoosterSelectCanvasLogic>();
                PlayerLoop.RunFor(1, 0.1f);
                Assert.Equal("x0", dialog.boosterPanelSlots[2].amountLabel.text);
                dialog.OnBoosterButtonClicked(2);
                Object.FindObjectOfType<YesNoPromptCanvasLogic>().yesButton.onClick.Invoke();
                PlayerLoop.RunFor(2, 0.1f);
                Assert.Equal(1, progress.boosterInventory[Booster.BoosterType.Super]);
                Assert.Equal(50, progress.GetSCAmount());
                Assert.Equal("x1", dialog.boosterPanelSlots[2].amountLabel.text);

                // Play costs lives and launches the level.
                int lives = StaticGameData.EnergyTimeKeeper.CurrentLives;
                dialog.playButton.onClick.Invoke();
                Assert.True(LevelStarted(rig));
                Assert.Equal(lives - StaticGameData.baseGamePrefs.costInLivesToEnterLevel, StaticGameData.EnergyTimeKeeper.CurrentLives);
                Assert.Equal(11, rig.level.match.globalLevelIdx);

                // Won with its key, the twelfth level goes back to the map: the gate's unlock
                // plays, the next room opens, and the player is asked for a rating.
                rig.level.Move(LevelRig.Across(4));
                rig.level.Move(LevelRig.Across(4));
                Assert.True(rig.level.RunUntil(() => UIManager.Instance.FindCanvas("ResultsScreen") != null));
                UIManager.Instance.FindCanvas("ResultsScreen").GetCurrentCanvas().GetComponent<ResultsScreenCanvasLogic>().doorsButton.onClick.Invoke();
                Assert.True(rig.level.RunUntil(() => Object.FindObjectOfType<RateYesNoPromptCanvasLogic>() != null));
                Assert.True(rig.MarkerOf(11).GetComponentInChildren<LevelMarkerStatsBase>().keyObject.activeSelf);
                Assert.Equal(12, rig.map.ActivePointer.newLevelMarker.globalLevelIdx);
                Assert.True(SceneManager.GetSceneByName("LevelSelect_MapB").isLoaded);
                LevelSelectSceneRootLogic roomA = Object.FindObjectsOfType<LevelSelectSceneRootLogic>().Single(room => room.sceneRootID == 0);
                Assert.False(roomA.padlock.gameObject.activeSelf);
                Assert.False(roomA.cameraPanStopper.enabled);
                Assert.Equal(-1, StaticGameData.pendingGateUnlockID);

                // "No" leads to the feedback prompt; the answer is saved.
                rig.RunFrames(30);
                StreetRig.Tap(Object.FindObjectOfType<RateYesNoPromptCanvasLogic>().noButton);
                rig.RunFrames(30);
                StreetRig.Tap(Object.FindObjectsOfType<YesNoPromptCanvasLogic>().Single(prompt => !(prompt is RateYesNoPromptCanvasLogic)).noButton);
                rig.RunFrames(30);
                Assert.Null(StaticGameData.lastPlaySession);
                Assert.Empty(rig.level.errors);
                StaticGameData.ResetStaticData();
                Assert.Equal(12, StaticGameData.CurrentProgressData.lastLevelRateAsked);
            }
        }

        /// <summary>The pre-level dialog keeps its play buttons in place frame after frame.</summary>
        [Fact]
        public void ThePreLevelDialogsPlayButtonsStayInPlace()
        {
            using (MapRig rig = new MapRig())
            {
                StaticGameData.CurrentProgressData.levelProgress[StaticGameData.GetLevelProgressKey(0)].score = 100;
                StaticGameData.CurrentProgressData.lastPlayedLevelIdx = 1;
                rig.Enter();
                rig.Tap(rig.MarkerOf(1).transform.position);
                BoosterSelectCanvasConfig config = Object.FindObjectOfType<BoosterSelectCanvasConfig>();
                Vector3 before = config.playButtonTransforms[0].localPosition;
                PlayerLoop.RunFor(1, 0.1f);
                Assert.Equal(before, config.playButtonTransforms[0].localPosition);
            }
        }

        /// <summary>The intermediate scene opens the map with the shared scene still loaded, and the rooms load.</summary>
        [Fact]
        public void TheIntermediateSceneOpensTheMapAndKeepsTheSharedScene()
        {
            using (MapRig rig = new MapRig())
            {
                Scene intermediate = SceneManager.CreateScene("LevelSelectIntermediate");
                GameObject go = new GameObject("Intermediate");
                SceneManager.MoveGameObjectToScene(go, intermediate);
                go.AddComponent<LevelSelectIntermediate>();
                rig.RunFrames(120);
                Assert.True(SceneManager.GetSceneByName("LevelSelectCommon").isLoaded);
                Assert.True(SceneManager.GetSceneByName("LevelSelect_MapA").isLoaded);
                Assert.False(intermediate.isLoaded);
            }
        }

        [Fact]
        public void AfterTheFirstLevelTheMapTutorialPointsAtTheNextWhichItsTapLaunchesFree()
        {
            using (MapRig rig = new MapRig())
            {
                LevelRig.Tutorial(TutorialType.FirstTimeLevelSelect, new TutorialNode { tutorialNodeType = TutorialNodeType.TapZoneNode });
                PlayerProgressData progress = StaticGameData.CurrentProgressData;
                progress.levelProgress[StaticGameData.GetLevelProgressKey(0)].score = 100;
                progress.lastPlayedLevelIdx = 1;
                int lives = StaticGameData.EnergyTimeKeeper.CurrentLives;
                rig.Enter();

                TutorialCanvasLogic canvas = Object.FindObjectOfType<TutorialCanvasLogic>();
                Assert.Same(rig.MarkerOf(1).statesRoot, canvas.Model.tapZoneTarget);
                Button zone = canvas.GetComponentsInChildren<Button>().Single(button => button.name.StartsWith("TapZone"));
                StreetRig.Tap(zone);
                Assert.True(LevelStarted(rig));
                Assert.Equal(1, rig.level.match.globalLevelIdx);
                Assert.Equal(lives, StaticGameData.EnergyTimeKeeper.CurrentLives);
                Assert.Equal(1, PlayerPrefs.GetInt("LevelSelectFirstExpTutoComplete"));
                Assert.Empty(rig.level.errors);
            }
        }
    }
}

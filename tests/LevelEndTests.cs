using System.IO;
using App;
using Game;
using Game.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LevelEndTests
    {
        [Fact]
        public void AWinPostsScoreStarsAndKeyIntoProgress()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            rig.Launch("level3", "Room1", 2);
            rig.Move(LevelRig.Across(4));
            rig.Move(LevelRig.Across(4));
            Assert.True(rig.RunUntil(() => App.UI.UIManager.Instance.FindCanvas("ResultsScreen") != null));

            Assert.True(rig.match.scoreController.gameWon);
            LevelProgressData progress = StaticGameData.GetLevelProgressData(2);
            Assert.Equal(rig.match.scoreController.score, progress.score);
            Assert.Equal(3, progress.numStars);
            Assert.True(progress.key);
            Assert.Equal(Game.Statistics.LevelEndResult.FirstWin, Game.Statistics.PlayerStatsController.Get().lastLevelEndResult);
            Assert.Empty(rig.errors);
        }

        [Fact]
        public void AWinStartsTheRoomsStreakAndALossBreaksItWithANotice()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            string room = File.ReadAllText(Path.Combine(Application.dataPath, "Resources", "Rooms", "Room1.json"));
            Resources.Register("Rooms/Room1", new TextAsset(room.Replace("\"streaks\":[]", "\"streaks\":[{\"streakStart\":1,\"streakEnd\":2}]")));
            StaticGameData.LoadRoomsFromUniverse();
            try
            {
                rig.Launch("level1", "Room1", 0);
                rig.Move(LevelRig.Across(4));
                rig.Move(LevelRig.Across(4));
                PlayerProgressData player = StaticGameData.CurrentProgressData;
                Assert.True(rig.RunUntil(() => player.currentStreakInfo != null));
                Assert.Equal(1, player.currentStreakInfo.streakProgress);

                rig.Launch("level2", "Room1", 1);
                for (int i = 0; i < 3; i++) rig.Move(LevelRig.Across(4));
                Assert.True(rig.RunUntil(() => Object.FindObjectOfType<StreakLoseCanvasLogic>() != null));
                Assert.Equal("You lost your winning streak.", Object.FindObjectOfType<StreakLoseCanvasLogic>().infoText.text);
                App.UI.UIManager.Instance.FindCanvas("MoreMoves").GetCurrentCanvas().GetComponent<MoreMovesCanvasLogic>().closeButton.onClick.Invoke();
                Assert.True(rig.RunUntil(() => App.UI.UIManager.Instance.FindCanvas("ResultsScreen") != null));
                Assert.Null(player.currentStreakInfo);
                Assert.Empty(rig.errors);
            }
            finally
            {
                Resources.Register("Rooms/Room1", new TextAsset(room));
                StaticGameData.LoadRoomsFromUniverse();
            }
        }

        [Fact]
        public void OutOfMovesOffersMovesForCoinsOnlyWhenTheBalanceCoversThem()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            rig.Launch("level2", "Room1", 1);
            for (int i = 0; i < 3; i++) rig.Move(LevelRig.Across(4));
            Assert.True(rig.RunUntil(() => App.UI.UIManager.Instance.FindCanvas("MoreMoves") != null));
            MoreMovesCanvasLogic offer = App.UI.UIManager.Instance.FindCanvas("MoreMoves").GetCurrentCanvas().GetComponent<MoreMovesCanvasLogic>();
            Assert.False(rig.match.scoreController.gameWon);
            Assert.Equal(0, rig.match.trainMovesLeft);

            PlayerProgressData player = StaticGameData.CurrentProgressData;
            player.AddSCAmount(-player.GetSCAmount() + 100, Game.Statistics.CoinGainSource.Earned);
            offer.moreMovesButton.onClick.Invoke();
            rig.RunUntil(() => false, 60);
            Assert.Equal(100, player.GetSCAmount());
            Assert.Equal(0, rig.match.trainMovesLeft);

            player.AddSCAmount(1000, Game.Statistics.CoinGainSource.Earned);
            int price = offer.GetExtraMovesPrice();
            offer.moreMovesButton.onClick.Invoke();
            Assert.True(rig.RunUntil(() => rig.Section.TrainControlEnabled));
            Assert.Equal(1100 - price, player.GetSCAmount());
            Assert.Equal(3, rig.match.trainMovesLeft);
        }
    }
}

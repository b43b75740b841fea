using System;
using System.Collections.Generic;
using System.IO;
using App;
using Backend;
using Game;
using Game.Boosters;
using Game.Social;
using Xunit;

namespace Tests
{
    /// <summary>Progress saved to PlayFab user data, loaded back, and the merge of both sides.</summary>
    public class SocialCloudSaveTests : SocialWorld
    {
        static void LogIn()
        {
            ADConnectionManager.TryAutoLogin();
            Answers();
            Assert.True(BackEndController.LoggedIn);
        }

        [Fact]
        public void SavedProgressLoadsBackIntoFreshProgress()
        {
            LogIn();
            PlayerProgressData progress = StaticGameData.CurrentProgressData;
            SetLevels(progress, (1200, 3, true), (300, 1, false));
            progress.SetSCAmount(500);
            progress.SetHCAmount(7);
            progress.GiftTicketsAmount = 4;
            progress.PropertyValue = 123456;
            progress.boosterInventory = new Dictionary<Booster.BoosterType, int> { { Booster.BoosterType.Joker, 3 } };
            progress.unlockedBoosters = new Dictionary<Booster.BoosterType, bool> { { Booster.BoosterType.Joker, true } };
            progress.claimedRewards = new HashSet<int> { 4, 9 };
            progress.playerInventory = new List<int> { 1, 2 };
            progress.currentStreakInfo = new WinningStreakInfo { roomName = "Room1", streakIndex = 0, streakProgress = 2 };
            PopulateNeighborhood.myHouseData = new HouseData { level = 2, color = 3, door = 1, roof = 4, flag = 5 };

            progress.SaveDataToPlayFab();

            Dictionary<string, string> server = ServerData();
            Assert.Equal("500", server["softCurrency"]);
            Assert.Equal("Joker=3", server["boosters"]);
            Assert.Equal("4+9", server["claimedRewards"]);
            Assert.Equal("Room1+0+2", server["streakInfo"]);
            Assert.Equal("3", server["MyHouseColor"]);

            // The save was made before the last level was added, so it holds one level fewer.
            byte[] starsKeys = Convert.FromBase64String(server["starsKeys"]);
            byte[] scores = Convert.FromBase64String(server["highScores"]);
            PlayFab.PlayFabClientAPI.UpdateUserData(new PlayFab.ClientModels.UpdateUserDataRequest { Data = new Dictionary<string, string>
            {
                { "starsKeys", Convert.ToBase64String(starsKeys, 0, starsKeys.Length - 1) }, { "highScores", Convert.ToBase64String(scores, 0, scores.Length - 2) },
            } }, null, null);
            StaticGameData.ObliterateProgressData();
            PlayerProgressData.LoadDataFromPlayFab();
            Answers();

            PlayerProgressData loaded = StaticGameData.CurrentProgressData;
            Assert.Equal(1200, StaticGameData.GetLevelProgressData(0).score);
            Assert.Equal(3, StaticGameData.GetLevelProgressData(0).numStars);
            Assert.True(StaticGameData.GetLevelProgressData(0).key);
            Assert.Equal(2, loaded.totalLevelsCompleted);
            Assert.Equal(500, loaded.GetSCAmount());
            Assert.Equal(7, loaded.GetHCAmount());
            Assert.Equal(4, loaded.GiftTicketsAmount);
            Assert.Equal(123456, loaded.PropertyValue);
            Assert.Equal(3, loaded.boosterInventory[Booster.BoosterType.Joker]);
            Assert.True(loaded.unlockedBoosters[Booster.BoosterType.Joker]);
            Assert.Equal(new[] { 4, 9 }, loaded.claimedRewards);
            Assert.Equal(new List<int> { 1, 2 }, loaded.playerInventory);
            Assert.Equal(2, loaded.currentStreakInfo.streakProgress);
            Assert.Equal(3, FriendsManager.Instance.playerFbInfo.HouseInfo.color);
            Assert.Equal(5, FriendsManager.Instance.playerFbInfo.HouseInfo.flag);
            Assert.Equal(4, FriendsManager.Instance.playerFbInfo.HouseInfo.roof);

            // The local file is written again with what came from the server.
            string file = File.ReadAllText(Path.Combine(UnityEngine.Application.persistentDataPath, "PlayerProgress.json"));
            Assert.Equal(123456, PlayerProgressData.Deserialize(file).PropertyValue);
        }

        /// <summary>
        /// One byte per level: stars + 1, plus 16 for the key; two bytes per level: the score's low
        /// 16 bits. An unplayed level (-1 stars) packs to 0 and reads back as -1.
        /// </summary>
        [Theory]
        [InlineData(250, 0, false, 1, 250)]
        [InlineData(0, -1, false, 0, 0)]
        [InlineData(70000, 2, true, 19, 4464)]
        public void ScoresAndStarsArePackedPerLevelAndReadBack(int score, int stars, bool key, int starsByte, int scoreBack)
        {
            LogIn();
            PlayerProgressData progress = StaticGameData.CurrentProgressData;
            LevelProgressData level = StaticGameData.GetLevelProgressData(1);
            level.score = score;
            level.numStars = stars;
            level.key = key;

            progress.SaveDataToPlayFab();

            Dictionary<string, string> server = ServerData();
            byte[] starsKeys = Convert.FromBase64String(server["starsKeys"]);
            byte[] scores = Convert.FromBase64String(server["highScores"]);
            Assert.Equal(StaticGameData.roomMetadata.TotalLevels(), starsKeys.Length);
            Assert.Equal(starsByte, starsKeys[1]);
            Assert.Equal(scoreBack, BitConverter.ToUInt16(scores, 2));

            StaticGameData.ObliterateProgressData();
            PlayerProgressData.LoadDataFromPlayFab();
            Answers();
            level = StaticGameData.GetLevelProgressData(1);
            Assert.Equal(scoreBack, level.score);
            Assert.Equal(stars, level.numStars);
            Assert.Equal(key, level.key);
        }

        /// <summary>
        /// Levels completed decide first, then keys, then stars; the side that is ahead wins: the
        /// local progress is written to the server, or the server's progress replaces it.
        /// </summary>
        [Theory]
        [InlineData(false, 2, 1, true)]
        [InlineData(false, 1, 2, false)]
        [InlineData(false, 2, 2, true)]
        [InlineData(true, 1, 2, false)]
        [InlineData(true, 2, 1, true)]
        public void TheMergeKeepsTheProgressThatIsAhead(bool afterFacebookLogin, int localLevels, int remoteLevels, bool localWins)
        {
            LogIn();
            PlayerProgressData progress = StaticGameData.CurrentProgressData;
            SetLevels(progress, Levels(remoteLevels, 1));
            progress.SaveDataToPlayFab();
            // Same levels: the local side has one more star on each.
            SetLevels(progress, Levels(localLevels, 2));
            progress.lastLoginId = BackEndController.playFabId;
            BackEndController.isFacebookLinked = true;

            if (afterFacebookLogin) BackEndController.CompareProgressAndLoad();
            else BackEndController.CompareProgressAndSave();
            Answers();

            int winner = localWins ? localLevels : remoteLevels;
            Assert.Equal(winner, StaticGameData.CurrentProgressData.GetTotalLevelsCompleted());
            Assert.Equal(localWins ? 2 : 1, StaticGameData.GetLevelProgressData(0).numStars);
            if (!afterFacebookLogin)
            {
                Assert.Equal(winner.ToString(), ServerData()["totalLevelsCompleted"]);
            }
        }

        static (int, int, bool)[] Levels(int count, int stars)
        {
            var levels = new (int, int, bool)[count];
            for (int i = 0; i < count; i++) levels[i] = (100 * stars, stars, false);
            return levels;
        }
    }
}

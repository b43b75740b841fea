/*
 * Drives the game through level select, a coin gain, a level launch and a won result, then checks
 * the analytics events those steps sent. Each check reads the latest event of a name from
 * Analytics.SentEvents and compares either its whole dictionary or picked keys.
 */
using System.Collections.Generic;
using App;
using Game;
using Game.Boosters;
using Game.Statistics;
using UnityEngine.Analytics;
using Xunit;

namespace Tests
{
    public class BootAnalyticsTests
    {
        /// <summary>
        /// Takes the latest event under that name, so earlier events with the same name don't
        /// affect the check.
        /// </summary>
        static Dictionary<string, object> LastEvent(string name)
        {
            return Analytics.SentEvents.FindLast(e => e.Key == name).Value;
        }

        [Fact]
        public void LevelSelectCoinsAndLevelWinEventsReachAnalyticsWithTheirBucketedDictionaries()
        {
            BootWorld.Fresh();
            PlayerProgressData progress = StaticGameData.CurrentProgressData;
            progress.boosterInventory[Booster.BoosterType.TrainChanger] = 2;
            progress.boosterInventory[Booster.BoosterType.Joker] = 5;
            progress.AddSCAmount(250, CoinGainSource.Earned);

            PlayerStatsController.Get().OnLevelSelectedEntered();
            StaticGameData.LaunchLevelWithLoaderNew("LevelFiles/level1", "Room1", 0);
            StaticGameData.PostGameResultData(new GameResultData { gameWon = true, score = 300, stars = 3 });

            Assert.Equal(new Dictionary<string, object> { { "coin_source", "Earned" }, { "coin_amount_gained", 250 }, { "coin_total_amount", 500 } }, LastEvent("CoinsGained"));
            Dictionary<string, object> levelSelect = LastEvent("LevelSelectEntered");
            // The sent values are not the raw inventory: swappers were set to 2 but 3 is expected,
            // and coins read 500 after a gain of 250.
            Assert.Equal(new object[] { 3, 5, 0, 500 }, new[] { levelSelect["player_swappers"], levelSelect["player_jokers"], levelSelect["player_supers"], levelSelect["player_coins"] });
            Assert.Equal(new Dictionary<string, object> { { "source", "WonLevel" }, { "current_level_id", 0 } }, LastEvent("EnergyGained"));
        }
    }
}

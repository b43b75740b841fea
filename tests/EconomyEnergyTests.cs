using System;
using App;
using App.Purchases;
using Game;
using Game.Rewards;
using Game.Statistics;
using Game.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Energy and infinite hearts: lives spent on a level, recharged from the saved clock,
    /// refilled and capped; the golden heart filling up to the timed free mode.
    /// </summary>
    public class EconomyEnergyTests : EconomyWorld
    {
        static void SaveLives(int lives, int secondsSinceTick)
        {
            PlayerPrefs.SetInt("currentLives", lives);
            PlayerPrefs.SetString("lastLifeTickUTC", DateTimeUtility.ToUTCUnixTimestamp(DateTime.Now.AddSeconds(-secondsSinceTick)).ToString());
        }

        [Fact]
        public void LevelCostsLivesThatARefillAndAnExtraSlotRestoreUpToTheCap()
        {
            EnergyTimeKeeperLogic energy = StaticGameData.EnergyTimeKeeper;
            PlayerLoop.RunFrame();
            Assert.Equal(9, energy.CurrentLives);

            // As LevelSelectLogic.LaunchLevel: enter, then pay the cost.
            Assert.True(energy.PlayerCanEnterLevel());
            energy.AddLife(-StaticGameData.baseGamePrefs.costInLivesToEnterLevel, EnergyGainSource.None);
            Assert.Equal(6, energy.CurrentLives);
            energy.AddLife(-6, EnergyGainSource.None);
            PlayerLoop.RunFrame();
            Assert.Equal(0, PlayerPrefs.GetInt("currentLives"));
            Assert.False(energy.PlayerCanEnterLevel());
            Assert.InRange(energy.SecondsToNextLife, 299, 300);
            Assert.InRange(energy.SecondsToMaxLives, 8 * 300 + 299, 9 * 300);

            // The refill bought with coins as the energy menu does, the extra slot with gems as the
            // shop does.
            Progress.SetSCAmount(600);
            Progress.SetHCAmount(50);
            PurchaseController shop = new PurchaseController();
            Assert.Equal(PurchaseController.PurchaseStatus.Succeeded, shop.AttemptPurchase(EnergyMenuCanvasLogic.EnergyRechargeProductID));
            Assert.Equal(9, energy.CurrentLives);
            Assert.Equal(PurchaseController.PurchaseStatus.Succeeded, shop.AttemptPurchase("VM_EnergySlot"));
            PlayerLoop.RunFrame();
            Assert.Equal(12, energy.MaxLives);

            energy.AddLife(10, EnergyGainSource.PurchasedInShop);
            Assert.Equal(12, energy.CurrentLives);
            Assert.Equal(new[] { 0, 0 }, new[] { Progress.GetSCAmount(), Progress.GetHCAmount() });
        }

        [Theory]
        [InlineData(3 * 300 + 10, 2 + 3, 300)]    // three whole intervals passed while the game was closed
        [InlineData(100000, 9, -1)]               // a long absence stops at the cap
        [InlineData(-3600, 2, 3600 + 300)]        // the clock moved back: nothing is earned, the wait grows
        public void LivesRechargeFromTheSavedTickAcrossAClockChange(int secondsSinceTick, int lives, int secondsToNextLife)
        {
            SaveLives(2, secondsSinceTick);

            EnergyTimeKeeperLogic energy = StaticGameData.EnergyTimeKeeper;
            PlayerLoop.RunFrame();

            Assert.Equal(lives, energy.CurrentLives);
            Assert.Equal(lives, PlayerPrefs.GetInt("currentLives"));
            Assert.InRange(energy.SecondsToNextLife, secondsToNextLife - 1, secondsToNextLife);
        }

        [Fact]
        public void FullGoldenHeartMakesLevelsFreeUntilTheModeEnds()
        {
            EnergyTimeKeeperLogic energy = StaticGameData.EnergyTimeKeeper;
            PlayerLoop.RunFrame();
            energy.AddLife(-energy.CurrentLives, EnergyGainSource.None);
            InfiniteHeartsTimerController infiniteHearts = InfiniteHeartsTimerController.Get();
            ADRewardManager rewards = ADRewardManager.Get();
            ADReward energyReward = rewards.GetRewardsForRewardEvent(ADRewardEventType.GiftReceived)[0];

            // The package on the street shows the step the claim adds.
            GameObject packageObject = new GameObject("Package");
            packageObject.SetActive(false);
            GoldenHeartPackageController package = packageObject.AddComponent<GoldenHeartPackageController>();
            package.maskerTransform = new GameObject("Masker").transform;
            package.goldenHeartFill = new GameObject("Fill").AddComponent<SpriteRenderer>();
            package.fireworksFX = new GameObject("Fireworks").AddComponent<ParticleSystem>();
            Progress.GoldenHeartStepsFilled = 8;
            packageObject.SetActive(true);
            PlayerLoop.RunFor(2f, 0.05f);
            Assert.Equal(0f, package.maskerTransform.localScale.y, 3);
            Assert.True(package.goldenHeartFill.gameObject.activeSelf);

            rewards.ClaimReward(energyReward);
            Assert.True(infiniteHearts.InfiniteHeartsModeOn());
            Assert.InRange(infiniteHearts.GetRemainingInifiniteHeartsDuration(), 599, 600);
            Assert.Equal(0, Progress.GoldenHeartStepsFilled);
            Assert.True(energy.PlayerCanEnterLevel());

            // While the mode runs an energy reward adds no step.
            rewards.ClaimReward(energyReward);
            Assert.Equal(0, Progress.GoldenHeartStepsFilled);

            // The mode's duration passes.
            Progress.infiniteLivesTriggerTimeStamp -= StaticGameData.baseGamePrefs.infiniteLivesDuration;
            Assert.False(infiniteHearts.InfiniteHeartsModeOn());
            Assert.False(energy.PlayerCanEnterLevel());
        }
    }
}

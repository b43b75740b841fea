using System.Collections.Generic;
using App;
using Backend;
using Game.Social;
using PlayFab;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>J23: sending gifts through the server script, and the gifts fetched from and claimed on the server.</summary>
    public class SocialGiftingTests : SocialWorld
    {
        /// <summary>Logs in and leaves a gift in the player's inventory, as the GiftPlayer script would.</summary>
        static string LogInWithAGift(int levelsCompleted)
        {
            RegisterGiftingManager();
            ADConnectionManager.TryAutoLogin();
            StaticGameData.CurrentProgressData.totalLevelsCompleted = levelsCompleted;
            return PlayFabServerStandIn.GrantItem(BackEndController.playFabId, "GiftBox", "Gift", new Dictionary<string, string> { { "Giver", "friend-1" } });
        }

        [Fact]
        public void GiftCallsTheServerScriptAndReportsItSent()
        {
            LogInWithAGift(2);
            bool sent = false, failed = false;
            int given = 0;
            GiftingManager.Instance.OnGiftGiven += () => given++;

            GiftingManager.Instance.Gift("friend-1", () => sent = true, () => failed = true, true);

            // The script's answer (no such function) is not looked at: the gift counts as sent.
            Assert.True(sent);
            Assert.False(failed);
            Assert.Equal(1, given);
            Assert.Contains(UnityEngine.Analytics.Analytics.SentEvents, e => e.Key == "GiftSent");
        }

        /// <summary>The daily-gift check and the inventory fetch run once the manager starts, from 2 levels completed on.</summary>
        [Theory]
        [InlineData(1, 0)]
        [InlineData(2, 1)]
        public void GiftsInTheServerInventoryAreFetchedFromTwoLevelsCompleted(int levelsCompleted, int gifts)
        {
            LogInWithAGift(levelsCompleted);
            GiftingManager manager = GiftingManager.Instance;

            PlayerLoop.RunFrame();

            Assert.Equal(gifts, manager.AvailableGiftsCount);
        }

        [Fact]
        public void ClaimingAGiftTheServerNoLongerHoldsDropsTheGifts()
        {
            string gift = LogInWithAGift(2);
            GiftingManager manager = GiftingManager.Instance;
            PlayerLoop.RunFrame();
            // Claimed meanwhile on another device.
            PlayFabClientAPI.UnlockContainerInstance(new PlayFab.ClientModels.UnlockContainerInstanceRequest { ContainerItemInstanceId = gift }, null, null);
            bool finished = false;

            manager.ClaimGift(() => finished = true);

            Assert.True(finished);
            Assert.Equal(0, manager.AvailableGiftsCount);
        }
    }
}

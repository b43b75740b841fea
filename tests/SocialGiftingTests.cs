/*
 * Checks that a gift sent through the gifting manager reaches the friend's inventory, is counted
 * there, and opens a reward screen when it is claimed. It also checks when the inventory fetch
 * happens, and what a claim does once the server no longer holds the gift. Each test logs in,
 * registers the GiftingManager prefab in Resources, and then calls Answers(), whose frames deliver
 * the asynchronous PlayFab callbacks. Every assertion comes after such a call. The SocialWorld
 * base class gives each test a fresh world and reset backend statics.
 */
using System.Collections.Generic;
using App;
using App.UI;
using Backend;
using Game.Rewards;
using Game.Social;
using Game.UI;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>A gift sent through the server script to a friend, who fetches it from the inventory and claims it.</summary>
    public class SocialGiftingTests : SocialWorld
    {
        /// <summary>
        /// One reward id ties both halves together: the gifting manager maps gift content "CN" to
        /// it, and the reward catalog holds the GiftReceived entry under it, so claiming the gift
        /// resolves to that entry.
        /// </summary>
        const int GiftCoinsReward = 7;

        /// <summary>Another phone's player logs in (the stand-in keeps one session: the last login's).</summary>
        static string LogInOnAnotherPhone(string customId)
        {
            string id = null;
            // The id is set only from the success callback, which runs during Answers(); if the
            // login does not answer in those frames, null is returned. CreateAccount lets the
            // first call for a custom id create the account, so a later call with the same id logs
            // back into it.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { TitleId = "T", CustomId = customId, CreateAccount = true }, r => id = r.PlayFabId, null);
            Answers();
            return id;
        }

        /// <summary>The boot's UI with the reward notice, and the reward catalog's gift reward.</summary>
        static void RewardScreens()
        {
            // Built with Asset, so the prefab is registered under a unique test path and its
            // canvas logic is wired at depth zero.
            GameObject notification = StreetRig.Asset("RewardNotificationUI", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster), typeof(RewardNotificationCanvasLogic));
            RewardNotificationCanvasLogic notice = notification.GetComponent<RewardNotificationCanvasLogic>();
            // Wire never creates fields whose types belong to the game's own assembly unless they
            // are components, so these three dictionaries must be set by hand.
            notice.rewardsReasonScreens = new RewardNotificationCanvasLogic.RewardReasonScreensDict();
            notice.nextRewardMessages = new RewardNotificationCanvasLogic.NextRewardMessagesDict();
            notice.nextRewardMessageIcons = new RewardNotificationCanvasLogic.NextRewardMessagesDict();
            StreetRig.Dim(notice);
            // rewardClaimScreenGO is a child made by Wire. The controller added on its Claim child
            // is wired in turn, which creates purchaseRaysTransform, and the next line gives that
            // transform a Particles child.
            RewardClaimScreenController claim = StreetRig.Part(notice.rewardClaimScreenGO, "Claim", typeof(RewardClaimScreenController)).GetComponent<RewardClaimScreenController>();
            StreetRig.Part(claim.purchaseRaysTransform.gameObject, "Particles");
            // Only the reward notification goes into the UI manager's prefabs; Boot also sets up
            // FMOD, the language database and the UI pools.
            StreetRig.Boot(new Dictionary<UIPrefabKey, GameObject> { { UIPrefabKey.RewardNotification, notification } });
            ADRewardCatalog rewards = StreetRig.Asset("ADRewardCatalog", typeof(ADRewardCatalog)).GetComponent<ADRewardCatalog>();
            // The only catalog entry: a one-coin currency reward fired by the GiftReceived event
            // and keyed by GiftCoinsReward.
            rewards.rewardCatalog.Add(new ADReward
            {
                rewardID = GiftCoinsReward,
                rewardItem = new ADRewardItem { rewardType = ADRewardType.Currency, amount = 1, itemCatalogID = -1 },
                rewardCondition = new ADRewardConditions { rewardEvent = ADRewardEventType.GiftReceived }
            });
            rewards.rewardTypeDescriptions.Add(new ADRewardCatalog.ADRewardDescription { rewardType = ADRewardType.Currency, displayAmount = true, rewardName = "Coin", rewardNamePlural = "Coins", fallbackPackagePrefab = StreetRig.Asset("CoinsPackage") });
            // The catalog is registered under its Resources path before the reward manager's Init
            // runs.
            Resources.Register("Prefabs/Rewards/ADRewardCatalog", rewards.gameObject);
            ADRewardManager.Get().Init();
        }

        [Fact]
        public void AGiftSentToAFriendIsFetchedAndClaimedByTheFriend()
        {
            // The friend logs in first so that an account and a PlayFab id exist to send to; the
            // giver's auto-login below replaces this session.
            string friend = LogInOnAnotherPhone("friend-phone");
            RegisterGiftingManager(("CN", GiftCoinsReward));
            ADConnectionManager.TryAutoLogin();
            Answers();
            RewardScreens();
            // Read after the auto-login answers have arrived, so it holds the giver's id, which
            // the claim later records as the gift's giver.
            string giver = BackEndController.playFabId;
            bool sent = false, failed = false;
            int given = 0;
            GiftingManager.Instance.OnGiftGiven += () => given++;

            GiftingManager.Instance.Gift(friend, () => sent = true, () => failed = true, true);
            Answers();

            Assert.True(sent);
            Assert.False(failed);
            Assert.Equal(1, given);
            Assert.Contains(UnityEngine.Analytics.Analytics.SentEvents, e => e.Key == "GiftSent");

            // The friend's phone, two levels in: the gift is in the inventory with its giver.
            LogInOnAnotherPhone("friend-phone");
            // Two completed levels is the threshold from which the theory below shows gifts being
            // fetched.
            StaticGameData.CurrentProgressData.totalLevelsCompleted = 2;
            GiftingManager manager = GiftingManager.Instance;
            manager.FetchInventory();
            Answers();
            Assert.Equal(1, manager.AvailableGiftsCount);

            bool finished = false;
            // Claiming consumes the one fetched gift, so AvailableGiftsCount drops from 1 to 0
            // while the callback is still pending.
            manager.ClaimGift(() => finished = true);
            Answers();

            // The reward screen shows the gift box's coins and who gave them; the claim ends when it closes.
            Assert.Equal(0, manager.AvailableGiftsCount);
            Assert.Equal("50", Object.FindObjectOfType<RewardClaimScreenController>().upperText.text);
            // The claim writes the giver's PlayFab id into the annonation of the shared catalog
            // entry's condition.
            Assert.Equal(giver, ADRewardManager.Get().GetRewardForID(GiftCoinsReward).rewardCondition.annonation);
            Assert.False(finished);
        }

        /// <summary>Logs in and leaves a gift in the player's inventory, as the GiftPlayer script does.</summary>
        static string LogInWithAGift(int levelsCompleted)
        {
            // Registered with no content-to-reward entries, because these tests only count and
            // drop fetched gifts.
            RegisterGiftingManager();
            ADConnectionManager.TryAutoLogin();
            Answers();
            StaticGameData.CurrentProgressData.totalLevelsCompleted = levelsCompleted;
            // Returns the granted item's instance id, which the last test uses to open the
            // container directly.
            return PlayFabServerStandIn.GrantItem(BackEndController.playFabId, "GiftBox", "Gift", new Dictionary<string, string> { { "Giver", "friend-1" } });
        }

        /// <summary>The daily-gift check and the inventory fetch run once the manager starts, from 2 levels completed on.</summary>
        [Theory]
        [InlineData(1, 0)]
        [InlineData(2, 1)]
        public void GiftsInTheServerInventoryAreFetchedFromTwoLevelsCompleted(int levelsCompleted, int gifts)
        {
            // Cases: with 1 level completed no gift is counted; with 2 levels the single granted
            // gift is.
            LogInWithAGift(levelsCompleted);
            GiftingManager manager = GiftingManager.Instance;

            // Getting Instance and then running frames lets the manager start, and starting is
            // when the check and the fetch run.
            Answers();

            Assert.Equal(gifts, manager.AvailableGiftsCount);
        }

        [Fact]
        public void ClaimingAGiftTheServerNoLongerHoldsDropsTheGifts()
        {
            string gift = LogInWithAGift(2);
            GiftingManager manager = GiftingManager.Instance;
            Answers();
            // Claimed meanwhile on another device.
            PlayFabClientAPI.UnlockContainerInstance(new UnlockContainerInstanceRequest { ContainerItemInstanceId = gift }, null, null);
            bool finished = false;

            manager.ClaimGift(() => finished = true);
            Answers();

            // Unlike the first test, the callback runs within these frames, and the locally
            // fetched gift is dropped from the count.
            Assert.True(finished);
            Assert.Equal(0, manager.AvailableGiftsCount);
        }
    }
}

/*
 * Drives the reward, map-progress, rate-prompt and extra-asset code through the rooms and reward
 * catalog EconomyWorld builds, mostly by posting results with PostResult and then reading
 * PlayerProgressData and StaticGameData. Results only queue rewards; ClaimReward pays them, so the
 * tests post first and then claim or inspect pending ids. The asset-bundle tests boot the street
 * UI with an InfoDialog prefab and count spawned canvases to tell each retry prompt apart. They
 * run frames with RunUntil because web answers arrive on other threads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using App;
using App.UI;
using Game;
using Game.Boosters;
using Game.Rewards;
using Game.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rewards, map progress, the rate prompt and the extra-asset bundle, on the rooms of
    /// EconomyWorld.
    /// </summary>
    public class EconomyProgressTests : EconomyWorld
    {
        [Fact]
        public void LevelResultsQueueTheRewardsReachedAndClaimingPaysEachType()
        {
            ADRewardManager rewards = InitRewardManager();
            PostResult(0, true, stars: 2, key: true);
            PostResult(1, true, stars: 2);
            // Level 0 with two stars and a key meets reward 1 (two stars) and reward 3 (one key).
            // Level 1 brings the stars to four and the completed levels to two, adding rewards 2
            // and 4, in that order.
            Assert.Equal(new[] { 1, 3, 2, 4 }, Progress.pendingRewards);

            foreach (ADRewardEventType rewardEvent in new[] { ADRewardEventType.StarGained, ADRewardEventType.StarGained, ADRewardEventType.KeyAcquired, ADRewardEventType.LevelCompleted })
            {
                // StarGained is claimed twice because rewards 1 and 2 share that event and each
                // call takes only the first pending one.
                rewards.ClaimReward(rewards.GetFirstPendingRewardForEvent(rewardEvent));
            }
            Assert.Empty(Progress.pendingRewards);
            Assert.Equal(100, Progress.GetSCAmount());
            Assert.Equal(5, Progress.GetHCAmount());
            // Reward 3 grants one of item 20, a Joker entry with quantity 2 in the item catalog,
            // hence two jokers.
            Assert.Equal(2, Progress.GetBoosterAmount(Booster.BoosterType.Joker));
            Assert.Equal(2, Progress.GiftTicketsAmount);
            // Only reward 1 carries rewardPoints, 300, which its claim adds to the property value.
            Assert.Equal(StaticGameData.InitialPropertyValue + 300, Progress.PropertyValue);

            // Property value reaching a threshold queues its house item, the first one sends the
            // player to the street to see it.
            Progress.UpdatePropertyValue(200);
            // The 200 added above brings the value to InitialPropertyValue + 500, which is reward
            // 5's threshold.
            rewards.ClaimReward(rewards.GetFirstPendingRewardForEvent(ADRewardEventType.PropertyValueIncreased));
            Assert.Contains(40, Progress.playerInventory);
            Assert.True(StaticGameData.sendToStreetForItemDisplay);
            Assert.Equal(40, StaticGameData.streetItemToDisplayID);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Progress.claimedRewards.OrderBy(id => id));

            // A claimed reward that meets its condition again is dropped from pending by the notice.
            PostResult(2, true);
            // Level 2 is won without a key, so the key count is still one and reward 3's condition
            // holds again although that reward was already claimed.
            Assert.Contains(3, Progress.pendingRewards);
            System.Collections.IEnumerator notice = rewards.CheckRewardNoficationEvent(ADRewardEventType.KeyAcquired);
            // The coroutine is drained by hand, so the whole notice check runs at once without
            // frames.
            while (notice.MoveNext()) { }
            Assert.DoesNotContain(3, Progress.pendingRewards);
        }

        [Theory]
        [InlineData(false, true)]   // still at the reward's key count: queued again
        [InlineData(true, false)]   // past it: not queued
        public void KeyRewardIsQueuedOnlyAtItsExactKeyCount(bool secondKey, bool queued)
        {
            // This key makes the count one; pending is then cleared so only what level 1 queues is
            // checked.
            PostResult(0, true, key: true);
            Progress.pendingRewards.Clear();
            PostResult(1, true, key: secondKey);
            Assert.Equal(queued, Progress.pendingRewards.Contains(3));
        }

        [Fact]
        public void WinningALevelOpensTheNextAndMovesTheMapOn()
        {
            RoomMetadata rooms = StaticGameData.roomMetadata;
            rooms.UpdateLevelAvailabilities();
            Assert.Equal(0, rooms.GetLastAvailableLevelIndex());
            Assert.True(rooms.GetLevelAttributes(1).unavailable);

            PostResult(0, true);
            Assert.Equal(1, Progress.lastPlayedLevelIdx);
            Assert.Equal(1, rooms.GetLastAvailableLevelIndex());
            // The won level is recorded as the last one passed, and a map transition is flagged.
            Assert.Equal(0, StaticGameData.lastPlaySession.lastPassedLevel);
            Assert.True(StaticGameData.lastPlaySession.displayTransition);

            PostResult(1, false);
            Assert.Equal(1, Progress.lastPlayedLevelIdx);
            Assert.Equal(1, rooms.GetLastAvailableLevelIndex());
            // EcoA holds global levels 0 to 2, so global 3 is the first level of EcoB.
            Assert.Equal("EcoB", rooms.GetRoomForGlobalLevelIdx(3).name);
        }

        [Theory]
        [InlineData(1, 2, -1)]   // one key short: the next room stays closed behind its gate
        [InlineData(2, 3, 0)]    // the second key opens gate 0
        public void GateOpensAtItsKeyCount(int keys, int lastAvailableLevel, int pendingGate)
        {
            PostResult(0, true, key: true);
            PostResult(2, true);
            // The key from level 1 is posted last, after all three EcoA levels are won; with the
            // gate threshold of 2 it is the second key only when keys is 2.
            PostResult(1, true, key: keys == 2);

            Assert.Equal(keys - 1, StaticGameData.roomMetadata.GetGateProgressIndex());
            // With one key the frontier stops at 2, EcoA's last level. With two keys, EcoB's first
            // level, global 3, opens and gate 0 is left pending.
            Assert.Equal(lastAvailableLevel, StaticGameData.roomMetadata.GetLastAvailableLevelIndex());
            Assert.Equal(pendingGate, StaticGameData.pendingGateUnlockID);
        }

        /// <summary>An unbeaten level in an earlier room holds the frontier though later rooms have won levels.</summary>
        [Fact]
        public void AnUnbeatenLevelInAnEarlierRoomHoldsTheFrontier()
        {
            // Keys on levels 0 and 2 meet the 2-key gate, so EcoB's levels 3 to 5 can be won too.
            PostResult(0, true, key: true);
            PostResult(1, true);
            PostResult(2, true, key: true);
            PostResult(3, true);
            PostResult(4, true);
            PostResult(5, true);

            // An update replaces EcoA's second level with a new one the player has not beaten.
            Resources.Register("Rooms/EcoA", new TextAsset("{\"name\":\"EcoA\",\"levels\":[\"EcoA0.txt\",\"EcoA1b.txt\",\"EcoA2.txt\"],\"streaks\":[]}"));
            StaticGameData.LoadRoomsFromUniverse("Economy");
            RoomMetadata rooms = StaticGameData.roomMetadata;
            rooms.UpdateLevelAvailabilities();
            // Global 1 is now unbeaten, so the frontier falls back to it and global 2 closes,
            // although EcoB's levels were won.
            Assert.Equal(1, rooms.GetLastAvailableLevelIndex());
            Assert.True(rooms.GetLevelAttributes(2).unavailable);
        }

        [Theory]
        [InlineData(6, false, false, false)]
        [InlineData(7, false, false, true)]    // asked again after seven more runs
        [InlineData(7, true, false, false)]    // never after "don't ask again"
        [InlineData(7, false, true, false)]    // never after a rating
        public void RatePromptAsksAgainOnlyAfterEnoughRuns(int runsSinceAsked, bool dontAsk, bool rated, bool prompt)
        {
            // The prompt was last asked at run 2: six more runs give run 8 and no prompt, seven
            // give run 9 and a prompt when neither flag is set.
            Progress.lastGameRunRateAsked = 2;
            Progress.gameRunCount = 2 + runsSinceAsked;
            Progress.dontAskForRateFlag = dontAsk;
            Progress.gameRated = rated;
            Assert.Equal(prompt, new GameRatePrompter().ShouldPromptRating());
        }

        [Fact]
        public void ExtraAssetsAreReadyBelowEightKeysAndOtherwiseDownloadedWithARetry()
        {
            GameObject prompt = StreetRig.Asset("InfoDialog", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster), typeof(OKMessageCanvasLogic));
            StreetRig.Dim(prompt.GetComponent<OKMessageCanvasLogic>());
            StreetRig.Boot(new Dictionary<UIPrefabKey, GameObject> { { UIPrefabKey.InfoDialog, prompt } });
            int prompts = 0;
            UIManager.Instance.OnCanvasSpawnedCallback = canvas => prompts++;
            AssetBundleManager bundles = AssetBundleManager.Instance;
            bundles.CheckAssetBundleState();
            // With fewer than eight keys the bundle counts as ready without a download.
            Assert.True(bundles.BundleReady);

            foreach (LevelProgressData level in Progress.levelProgress.Values.Take(8))
            {
                level.key = true;
            }
            Backend.BackEndController.LoginUsingCustomID(null, null);
            // After login the server holds a hash for this platform, so the check tries a
            // download; it fails and spawns the first prompt.
            PlayFab.PlayFabServerStandIn.SetTitleData("extra_assets_hash_" + Application.platform, "0123456789abcdef0123456789abcdef");
            bundles.CheckAssetBundleState();
            RunUntil(() => prompts == 1);
            Assert.False(bundles.BundleReady);

            // The prompt's button starts the download again, which fails again.
            OKMessageCanvasLogic shown = Object.FindObjectOfType<OKMessageCanvasLogic>();
            RunUntil(() => shown.GetComponent<CanvasGroup>().interactable);
            StreetRig.Tap(shown.backButton);
            RunUntil(() => prompts == 2);
            Assert.False(bundles.BundleReady);

            // With the content served from this machine, the retry downloads the bundle.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener content = new HttpListener();
            content.Prefixes.Add("http://127.0.0.1:" + port + "/");
            content.Start();
            string served = null;
            content.GetContextAsync().ContinueWith(asked =>
            {
                served = asked.Result.Request.Url.AbsolutePath;
                asked.Result.Response.OutputStream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                asked.Result.Response.Close();
            });
            // The next retry downloads from the local listener named here.
            System.Environment.SetEnvironmentVariable("UNITY_WEB_HOST", "127.0.0.1:" + port);
            shown = Object.FindObjectOfType<OKMessageCanvasLogic>();
            RunUntil(() => shown.GetComponent<CanvasGroup>().interactable);
            StreetRig.Tap(shown.backButton);
            RunUntil(() => bundles.BundleReady);
            content.Stop();
            Assert.EndsWith("/AssetBundles/" + Application.platform + "/extra_assets", served);
            Assert.Equal("0123456789abcdef0123456789abcdef", PlayerPrefs.GetString("last_bundle_hash"));

            // Offline at a new start, the kept copy is loaded.
            PlayerLoop.SetInternetReachability(NetworkReachability.NotReachable);
            // Destroy takes effect at the end of the frame, so a frame runs before Instance
            // creates a new manager.
            Object.Destroy(bundles.gameObject);
            PlayerLoop.RunFrame();
            AssetBundleManager restarted = AssetBundleManager.Instance;
            restarted.CheckAssetBundleState();
            RunUntil(() => restarted.BundleReady);
        }

        /// <summary>With no bundle hash on the server for this platform, the extra-assets check offers a retry.</summary>
        [Fact]
        public void ExtraAssetsWithNoHashOnTheServerOfferARetry()
        {
            GameObject prompt = StreetRig.Asset("InfoDialog", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster), typeof(OKMessageCanvasLogic));
            StreetRig.Dim(prompt.GetComponent<OKMessageCanvasLogic>());
            StreetRig.Boot(new Dictionary<UIPrefabKey, GameObject> { { UIPrefabKey.InfoDialog, prompt } });
            int prompts = 0;
            UIManager.Instance.OnCanvasSpawnedCallback = canvas => prompts++;
            foreach (LevelProgressData level in Progress.levelProgress.Values.Take(8))
            {
                level.key = true;
            }
            Backend.BackEndController.LoginUsingCustomID(null, null);
            AssetBundleManager bundles = AssetBundleManager.Instance;
            // The setup matches the test above except that no title data is set, so no hash exists
            // for the platform and the check ends in the retry prompt.
            bundles.CheckAssetBundleState();
            RunUntil(() => prompts == 1);
            Assert.False(bundles.BundleReady);
        }
    }
}

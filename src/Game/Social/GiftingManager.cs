/*
 * Keeps the player's claimable gifts and drives claiming and sending them through PlayFab. One
 * instance is created on first access to Instance from a prefab and survives scene loads; Start
 * fetches the inventory and subscribes to refetch after each login. FetchInventory runs a
 * daily-gift cloud script, then fills availableGifts from inventory items of class Gift. ClaimGift
 * unlocks the first gift, tallies what it granted per reward id into lastGrantedItems and shows a
 * reward notification, which UpdateRewardAmount later reads; claimInProgress stays set until that
 * notification closes. Gift sends a gift to another player through a cloud script.
 */
using UnityEngine;
using System.Collections.Generic;
using Game.UI;
using Backend;
using PlayFab;
using PlayFab.ClientModels;

namespace Game.Social
{
    using Street;
    using Util;

    public class GiftingManager : MonoBehaviour
    {
        [System.Serializable]
        public class StringIntDictionary : SerializableDictionaryBase<string, int>{}

        [SerializeField]
        public StringIntDictionary giftContentAsReward;

        private bool facebookLinked = false;

        public UnityEngine.Events.UnityAction OnGiftsClaimed;
        public UnityEngine.Events.UnityAction OnClaimRequested;
        public UnityEngine.Events.UnityAction OnGiftsFetched;
        public UnityEngine.Events.UnityAction OnGiftGiven;

        /// <summary>
        /// Callback of the most recent ClaimGift call, invoked by OnRewardsClaimingClose.
        /// </summary>
        private UnityEngine.Events.UnityAction OnClaimFinished;

        /// <summary>
        /// Gifts waiting to be claimed; ClaimGift works only on the first entry.
        /// </summary>
        private List<GiftData> availableGifts = new List<GiftData>();
        /// <summary>
        /// Reward id to granted amount from the last successful claim; null until one succeeds, so
        /// UpdateRewardAmount needs a completed claim first.
        /// </summary>
        private Dictionary<int, int> lastGrantedItems;
        private GiftData lastGrantedGiftData;
        /// <summary>
        /// Set when a claim starts and cleared only by OnRewardsClaimingClose, so it spans both the
        /// server call and the reward notification.
        /// </summary>
        private bool claimInProgress = false;

        /// <summary>
        /// Data associated with claimable gifts
        /// </summary>
        public class GiftData
        {
            /// <summary>
            /// As filled by FetchInventory, instanceId holds the catalog ItemId and itemId holds
            /// the ItemInstanceId, which ClaimGift sends as the container instance.
            /// </summary>
            public string instanceId;
            public string itemId;
            public string giverId; //PlayfabId of who gave this gift

            public GiftData(string instanceId, string itemId, string giverId)
            {
                this.instanceId = instanceId;
                this.itemId = itemId;
                this.giverId = giverId;
            }
        }

        public int AvailableGiftsCount
        {
            get
            {
                return availableGifts.Count;
            }
        }

        private static GiftingManager instance;
        public static GiftingManager Instance
        {
            get
            {
                // Created lazily from the prefab and kept across scene loads.
                if (instance == null)
                {
                    GameObject gPrefab = (GameObject)ResourcesUtility.Load("Prefabs/Rewards/GiftingManager", false);

                    GameObject gifitngManager = GameObject.Instantiate(gPrefab);

                    instance = gifitngManager.GetComponent<GiftingManager>();
                    DontDestroyOnLoad(gifitngManager);

                    instance.ForceZeroOutGifts();   //Don't try to fetch gifts as this point. 'player' data will not be initialized yet.
                }
                return instance;
            }
        }

        public void Store()
        {
            var request = new UpdateUserDataRequest
            {
                Permission = UserDataPermission.Public,
            };
        }

        public void ForceZeroOutGifts()
        {
            availableGifts.Clear();
        }

        public void UpdateRewardAmount(ref Game.Rewards.ADReward reward)
        {
            // Only rewards granted by the last claim are changed; any other reward keeps its
            // amount and annotation.
            if (lastGrantedItems.ContainsKey(reward.rewardID))
            {
                int itemAmount = lastGrantedItems[reward.rewardID];

                // e.g. a claim that granted 30 of a currency mapped to reward 7 sets amount 30 on
                // reward 7.
                reward.rewardItem.amount = itemAmount;

                string giverId = lastGrantedGiftData.giverId;

                // The annotation is the neighbour's full name for a known neighbour, a fixed label
                // when the giver is the player, and otherwise the raw giver id.
                if (FriendsManager.Instance.neighbours.ContainsKey(giverId))
                {
                    App.FacebookUserInfo facebookUserInfo = FriendsManager.Instance.neighbours[giverId];
                    reward.rewardCondition.annonation = facebookUserInfo.FullName;
                } else if (giverId == FriendsManager.Instance.playerFbInfo.playfabId)
                {
                    reward.rewardCondition.annonation = "PrivoLin";
                }
                else
                {
                    reward.rewardCondition.annonation = giverId;
                }
            }
        }

        public void ClaimGift(UnityEngine.Events.UnityAction onClaimFinished)
        {
            // Stored before the checks, so the callback runs even when there is nothing to claim;
            // a call made while a claim runs still replaces the pending callback before returning.
            OnClaimFinished = onClaimFinished;
            if (availableGifts.Count <= 0)
            {
                OnRewardsClaimingClose();
                Debug.Log("GifitngManager: No more gifts");
                return;
            }
            if (claimInProgress)
            {
                return;
            }

            claimInProgress = true;

            if (OnClaimRequested != null)
            {
                OnClaimRequested();
            }

            UnlockContainerInstanceRequest request = new UnlockContainerInstanceRequest();
            request.ContainerItemInstanceId = availableGifts[0].itemId;
            lastGrantedGiftData = availableGifts[0];


            // A gift whose instanceId is "-1" ends the claim with no server call and stays at the
            // head of the list.
            if (availableGifts[0].instanceId == "-1")
            {
                OnRewardsClaimingClose();
                return;
            }

            PlayFabClientAPI.UnlockContainerInstance(request, (result) =>
            {
                // Tallies grants per reward id: each granted item instance counts 1 and each
                // currency adds its amount, e.g. two items mapped to reward 5 plus 30 of a
                // currency mapped to reward 7 give {5: 2, 7: 30}.
                lastGrantedItems = new Dictionary<int, int>();

                if (result.GrantedItems != null)
                {
                    foreach (ItemInstance itemInstance in result.GrantedItems)
                    {
                        int rewardId = giftContentAsReward[itemInstance.ItemId];
                        if (!lastGrantedItems.ContainsKey(rewardId))
                        {
                            lastGrantedItems.Add(rewardId, 1);
                        }
                        else
                        {
                            int tempValue = lastGrantedItems[rewardId];
                            lastGrantedItems[rewardId] = tempValue + 1;
                        }


                        // Each granted item instance is consumed once; a failure is only logged
                        // and does not affect the tally.
                        ConsumeItemRequest consumeRequest = new ConsumeItemRequest
                        {
                            ItemInstanceId = itemInstance.ItemInstanceId,
                            ConsumeCount = 1,
                        };

                        PlayFabClientAPI.ConsumeItem(consumeRequest, (res) =>
                        {
                        }, (error) =>
                        {
                            Debug.LogError("GifitngManager: Error consuming item from gift: " + error);
                        });
                    }
                }

                if (result.VirtualCurrency != null)
                {
                    foreach (System.Collections.Generic.KeyValuePair<string, uint> pair in result.VirtualCurrency)
                    {
                        int rewardId = giftContentAsReward[pair.Key];
                        if (!lastGrantedItems.ContainsKey(rewardId))
                        {
                            lastGrantedItems.Add(rewardId, (int)pair.Value);
                        }
                        else
                        {
                            int tempValue = lastGrantedItems[rewardId];
                            lastGrantedItems[rewardId] = tempValue + (int)pair.Value;
                        }

                        SubtractUserVirtualCurrencyRequest virtualCurrencyRequest = new SubtractUserVirtualCurrencyRequest();
                        virtualCurrencyRequest.VirtualCurrency = pair.Key;
                        virtualCurrencyRequest.Amount = (int)pair.Value;
                    }
                }

                // The notification lists the keys of lastGrantedItems, and claimInProgress stays
                // set until it closes.
                SpawnRewardsClaiming();

                // The head gift is removed only on success; the error path drops every gift
                // instead.
                availableGifts.RemoveAt(0);

                if (OnGiftsClaimed != null)
                {
                    OnGiftsClaimed();
                }
            }, (error) =>
            {
                Debug.LogError("GifitngManager: Error while claming gift: " + error);

                // Emptying the list makes AvailableGiftsCount read 0 until the next fetch.
                availableGifts.Clear();

                OnRewardsClaimingClose();
            });
        }

        /// <summary>
        /// Fetches player's available gifts
        /// </summary>
        public void FetchInventory()
        {
            // Does nothing when not logged in or with fewer than two levels completed, including
            // the call from Start.
            if (!PlayFabClientAPI.IsClientLoggedIn() || App.StaticGameData.CurrentProgressData.totalLevelsCompleted < 2)
            {
                return;
            }

            ExecuteCloudScriptRequest cloudScriptRequest = new ExecuteCloudScriptRequest();
            cloudScriptRequest.FunctionName = "CheckDailyGift";

            PlayFabClientAPI.ExecuteCloudScript(cloudScriptRequest, (result) =>
            {
                Debug.Log("GifitngManager: Daily gift checkin success");
                GetUserInventoryRequest request = new GetUserInventoryRequest();
                PlayFabClientAPI.GetUserInventory(request, (GetUserInventoryResult inventoryResult) =>
                {
                    Debug.Log("GifitngManager: Inventory fetching success");
                    // The list is rebuilt from the full inventory on each fetch rather than
                    // merged.
                    availableGifts.Clear();

                    foreach (ItemInstance itemInstance in inventoryResult.Inventory)
                    {
                        if (itemInstance.ItemClass == "Gift")
                        {
                            // Gift items must carry a Giver entry in CustomData, which becomes
                            // giverId; the indexer throws if it is absent.
                            availableGifts.Add(new GiftData(itemInstance.ItemId, itemInstance.ItemInstanceId, itemInstance.CustomData["Giver"]));
                        }
                    }

                    if (OnGiftsFetched != null)
                    {
                        OnGiftsFetched();
                    }

                }, (error) =>
                {
                    Debug.LogError("GifitngManager: Error while fethching the inventory: " + error);
                });
            }, (error) =>
            {
                Debug.LogError("GifitngManager: Error while executing daily gift checkin: " + error);
            });
        }

        public bool Gift(string recipientPlayfabId, UnityEngine.Events.UnityAction onSuccess, UnityEngine.Events.UnityAction onError, bool triggerAnalytics, string giverId = "")
        {
            // A recipient id containing "fake" gets the same callbacks as a success, at once and
            // with no server call.
            if (recipientPlayfabId.Contains("fake"))
            {
                Debug.Log("Gifting fake player, skipping server call");
                if (triggerAnalytics)
                {
                    Game.Analytics.AnalyticsManager.Event_GiftSent();
                }
                if (onSuccess != null)
                {
                    onSuccess();
                }
                if (OnGiftGiven != null)
                {
                    OnGiftGiven();
                }

                return true;
            }

            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
            request.FunctionName = "GiftPlayer";

            // Without a giverId the cloud script gets only the recipient; otherwise it gets both
            // ids.
            if (giverId.Equals(string.Empty))
            {
                request.FunctionParameter = new GiftPlayerParameters(recipientPlayfabId);
            }
            else
            {
                request.FunctionParameter = new ExecuteCloudScriptParametersWithGiver(recipientPlayfabId, giverId);
            }

            PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
            {
                if (triggerAnalytics)
                {
                    Game.Analytics.AnalyticsManager.Event_GiftSent();
                }
                Debug.Log("Player " + recipientPlayfabId + " successfully gifted");
                if (onSuccess != null)
                {
                    onSuccess();
                }
                if(OnGiftGiven != null)
                {
                    OnGiftGiven();
                }
            }, (error) =>
            {
                Debug.LogError("GifitngManager: Error while gifting: " + error);

                if (onError != null)
                {
                    onError();
                }
                // OnGiftGiven fires after failure as well as success; only onSuccess and onError
                // tell them apart.
                if (OnGiftGiven != null)
                {
                    OnGiftGiven();
                }
            });

            // True on every path; the outcome arrives only through the callbacks.
            return true;
        }

        void Start()
        {
            // Fetches now and again after every login through OnLoggedIn, reading the static
            // instance.
            instance.FetchInventory(); //make sure to load right after account info is loaded
            BackEndController.OnLoggedIn += instance.FetchInventory;
        }

        public void SpawnRewardsClaiming()
        {
            List<int> rewardsToIssue = new List<int>();
            foreach(var rewardKeyValuePair in lastGrantedItems)
            {
                rewardsToIssue.Add(rewardKeyValuePair.Key);
            }

            SpawnRewardsClaiming(rewardsToIssue);
        }

        public void SpawnRewardForGiverScreen()
        {
            List<int> rewardsToIssue = new List<int>();
            // Issues a single fixed reward id.
            rewardsToIssue.Add(74);

            SpawnRewardsClaiming(rewardsToIssue);
        }

        private void SpawnRewardsClaiming(List<int> rewardsToIssue)
        {
            App.UI.UIManager uiManager = App.UI.UIManager.Instance;
            GameObject uiPrefab = App.UI.UIManager.Instance.UIPrefabs[App.UI.UIPrefabKey.RewardNotification];
            App.UI.CanvasLogic giftsClaimingUI = uiManager.SpawnCanvasLogic(uiPrefab);

            RewardNotificationCanvasLogic.RewardNotificationModel model = new RewardNotificationCanvasLogic.RewardNotificationModel();

            model.dontClaim = true;
            model.rewardsToIssue = rewardsToIssue;
            // Ends the claim, running OnClaimFinished and clearing claimInProgress, then destroys
            // the notification canvas.
            model.onFinishCallback = () =>
            {
                OnRewardsClaimingClose();
                uiManager.DestroyCanvas(giftsClaimingUI);
            };

            giftsClaimingUI.SetModelAndInitialize(model);
        }

        private void OnRewardsClaimingClose()
        {
            if (OnClaimFinished != null)
            {
                OnClaimFinished();
            }
            // Cleared after the callback runs, so a ClaimGift call made from inside the callback
            // still sees a claim in progress and returns without claiming.
            claimInProgress = false;
        }

        /// <summary>
        /// Static, so it needs no Instance; the exit action destroys the dialog canvas before
        /// calling onClose, and context may be null.
        /// </summary>
        public static void SpawnGifitngDialog(UnityEngine.Events.UnityAction onClose, StreetCameraLogic context = null)
        {
            App.UI.UIManager uiManager = App.UI.UIManager.Instance;
            GameObject uiPrefab = App.UI.UIManager.Instance.UIPrefabs[App.UI.UIPrefabKey.GiftingDialog];
            App.UI.CanvasLogic giftingUI = uiManager.SpawnCanvasLogic(uiPrefab);

            GiftingDialogCanvasLogic.GiftingDialogModel model = new GiftingDialogCanvasLogic.GiftingDialogModel();
            model.onClickExitCallback = () =>
            {
                uiManager.DestroyCanvas(giftingUI);
                if(onClose != null)
                {
                    onClose();
                }
            };

            model.streetCameraLogic = context;

            giftingUI.SetModelAndInitialize(model);
        }
    }
}

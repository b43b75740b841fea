/*
 * Keeps the game's reward catalog, turns player progress into pending rewards, shows them in a
 * notification screen and grants them on claim. Get lazily creates one persistent manager and
 * loads the catalog. Init must follow before lookups by ID work, because it builds the ID
 * dictionary, prespawns hidden package visuals for the claim screen and subscribes to property
 * value changes. CheckRewardEvent picks a reward for a trigger and stores its ID as pending. The
 * notification coroutines later pull pending IDs, drop already claimed ones and wait for the
 * screen to close, and ClaimReward applies the item, updates the pending and claimed lists and
 * saves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Game.Analytics;
using Game.Boosters;
using Game.Statistics;
using Game.UI;

namespace Game.Rewards
{
	/// <summary>
	/// Lives on a hidden GameObject that survives scene loads; obtain it through Get, since the
	/// catalog is loaded only inside Get.
	/// </summary>
	public class ADRewardManager : MonoBehaviour
	{
		/// <summary>
		/// The single instance returned by Get; set only on the first call.
		/// </summary>
		static ADRewardManager instance;

		/// <summary>
		/// The catalog prefab from Resources and its ADRewardCatalog component; static, loaded once
		/// together with the instance, and the source for every scan over rewards below.
		/// </summary>
		static GameObject rewardCatalogPrefab;
		static ADRewardCatalog rewardCatalog;

		/// <summary>
		/// Maps rewardID to reward and is built by Init; it stays null until then, so
		/// GetRewardForID returns null and GetRewardConditionsForItem cannot run before Init.
		/// </summary>
		private Dictionary<int,ADReward> rewardDict;
		/// <summary>
		/// Maps each package prefab to the one hidden instance made from it, so a prefab shared by
		/// several descriptions or items is spawned once.
		/// </summary>
		private Dictionary<GameObject, GameObject> prespawnedRewardPackages;

		/// <summary>
		/// Set true when a notification screen is spawned and cleared by
		/// OnRewardNoficationFinished; CheckRewardNoficationEvents yields every frame while it is
		/// true.
		/// </summary>
		private bool rewardNoficationDisplayed = false;

		/// <summary>
		/// The first call builds the GameObject, marks it DontDestroyOnLoad and loads the catalog
		/// prefab; later calls just return the instance. It does not call Init.
		/// </summary>
		public static ADRewardManager Get()
		{
			if (instance == null)
			{
				GameObject gob = new GameObject("RewardManager");
				DontDestroyOnLoad(gob);
				instance = gob.AddComponent<ADRewardManager>();

				// The cast requires the resource to be a GameObject, and GetComponent then
				// requires the prefab to carry ADRewardCatalog.
				rewardCatalogPrefab = (GameObject)ResourcesUtility.Load("Prefabs/Rewards/ADRewardCatalog", false);
				rewardCatalog = rewardCatalogPrefab.GetComponent<ADRewardCatalog>();
			}

			return instance;
		}

		/// <summary>
		/// Both build steps are guarded by null checks, so repeat calls do not rebuild the
		/// dictionary or respawn packages.
		/// </summary>
		public void Init()
		{
			CreateRewardDict();
			PrespawnRewardPackages();

			// Event Subscriptions
			App.PlayerProgressData.OnPropertyValueChanged += OnPropertyValueChanged;
		}

		/// <summary>
		/// Copies the catalog list into rewardDict. Dictionary.Add throws on a repeated rewardID,
		/// so IDs in the catalog must be unique.
		/// </summary>
		private void CreateRewardDict()
		{
			if (rewardDict == null)
			{
				rewardDict = new Dictionary<int, ADReward>();
				for (int i = 0; i < rewardCatalog.rewardCatalog.Count; i++)
				{
					ADReward reward = rewardCatalog.rewardCatalog[i];
					rewardDict.Add(reward.rewardID, reward);
				}
			}
		}

		/// <summary>
		/// Builds the prefab-to-instance map from description fallback prefabs first, then from
		/// item package prefabs, skipping null prefabs. It then hands the map to the claim screen
		/// controller and parks every instance, inactive, under that screen's package container.
		/// </summary>
		private void PrespawnRewardPackages()
		{
			if(prespawnedRewardPackages == null)
			{
				prespawnedRewardPackages = new Dictionary<GameObject, GameObject>();

				//First the reward descriptions
				for(int i = 0; i< rewardCatalog.rewardTypeDescriptions.Count; i++)
				{
					ADRewardCatalog.ADRewardDescription desc = rewardCatalog.rewardTypeDescriptions[i];
					GameObject descRewardGO = desc.fallbackPackagePrefab;
					if(descRewardGO == null)
					{
						continue;
					}

					// The key is the prefab itself, so a prefab met a second time, in this pass or
					// in the item pass, reuses the first instance.
					if(!prespawnedRewardPackages.ContainsKey(descRewardGO))
					{
						GameObject pSpawnObject = GameObject.Instantiate(descRewardGO);
						prespawnedRewardPackages.Add(descRewardGO, pSpawnObject);
					}
				}

				//Now the items
				ADItemCatalog itemCat = App.StaticGameData.ItemCatalog;
				foreach(KeyValuePair<int, ADItemCatalog.ADItemData> kvp in itemCat.itemCatalogDictionary)
				{
					ADItemCatalog.ADItemData item = kvp.Value;

					if(item.packagePrefab == null)
					{
						continue;
					}
						
					if(!prespawnedRewardPackages.ContainsKey(item.packagePrefab))
					{
						GameObject pSpawnObject = GameObject.Instantiate(item.packagePrefab);
						prespawnedRewardPackages.Add(item.packagePrefab, pSpawnObject);
					}
				}

				//Deactivate them all
				App.UI.UIManager uiManager = App.UI.UIManager.Instance;
				// The UI pools are initialized first so that the RewardNotificationUI object can
				// be found. The claim screen controller is taken from the first child of its
				// rewardClaimScreenGO.
				uiManager.InitializeUIPools();
				GameObject rewardNoficationCanvas = uiManager.FindObjectInUIPool("RewardNotificationUI").gameObject;

				RewardNotificationCanvasLogic noficationLogic = rewardNoficationCanvas.GetComponent<RewardNotificationCanvasLogic>();
				RewardClaimScreenController rewardClaimScreenController = noficationLogic.rewardClaimScreenGO.transform.GetChild(0).GetComponent<RewardClaimScreenController>();
				rewardClaimScreenController.SetPrespawnedPackages(prespawnedRewardPackages);

				foreach(KeyValuePair<GameObject, GameObject> kvp in prespawnedRewardPackages)
				{
					GameObject obj = kvp.Value;

					// Local position and scale are reset after reparenting so each package sits at
					// the container origin at unit scale. The controller's layer is copied down
					// the whole hierarchy so the package matches the claim screen.
					obj.transform.SetParent(rewardClaimScreenController.rewardPackageContainer.transform);
					obj.transform.localPosition = Vector3.zero;
					obj.transform.localScale = Vector3.one;
					obj.SetActive(false);
					obj.SetLayerRecursively(rewardClaimScreenController.gameObject.layer);
				}
			}
		}

		/// <summary>
		/// A dictionary lookup that returns null when Init has not run or the ID is unknown.
		/// </summary>
		public ADReward GetRewardForID(int rewardID)
		{
			if(rewardDict == null)
			{
				return null;
			}

			ADReward foundReward;
			if(rewardDict.TryGetValue(rewardID, out foundReward))
			{
				return foundReward;
			}

			return null;
		}

		/// <summary>
		/// Only records a pending reward, through the Handle methods; nothing is granted here.
		/// Event types without a case, such as GiftReceived, do nothing.
		/// </summary>
		public void CheckRewardEvent( ADRewardEventType rewardEvent )
		{
			switch( rewardEvent )
			{
			case ADRewardEventType.StarGained:
				HandleStarCollectionRewardTrigger();
				break;
			case ADRewardEventType.KeyAcquired:
				HandleKeyCollectionRewardTrigger();
				break;
			case ADRewardEventType.StreakCompleted:
				HandleStreakRewardTrigger();
				break;
			case ADRewardEventType.LevelCompleted:
				HandleLevelCompletedTrigger();
				break;
			case ADRewardEventType.PropertyValueIncreased:
				HandlePropertyValueIncreaseTrigger();
				break;
			}
		}

		/// <summary>
		/// Wraps a single event in a list and drives CheckRewardNoficationEvents by hand, yielding
		/// null once per inner step. Values the inner enumerator yields are discarded, so the
		/// caller only sees a frame-by-frame wait until the screen closes.
		/// </summary>
		public IEnumerator CheckRewardNoficationEvent( ADRewardEventType rewardEvent )
		{
			List<ADRewardEventType> dummyList = new List<ADRewardEventType>();
			dummyList.Add(rewardEvent);
			IEnumerator eventChecker = CheckRewardNoficationEvents(dummyList);

			while(eventChecker.MoveNext())
			{
				yield return null;
			}
		}

		/// <summary>
		/// Builds the event list by casting 0 to count-1 onto ADRewardEventType. This covers every
		/// event only if the enum's values are exactly that range; for example, five members
		/// numbered 0 to 4 give five events.
		/// </summary>
		public IEnumerator CheckRewardNoficationForAllEvents()
		{
			List<ADRewardEventType> dummyList = new List<ADRewardEventType>();
			int eventCount = System.Enum.GetValues(typeof(ADRewardEventType)).Length;
			for(int i = 0; i < eventCount; i++)
			{
				dummyList.Add((ADRewardEventType)i);
			}
			
			IEnumerator eventChecker = CheckRewardNoficationEvents(dummyList);
			
			while(eventChecker.MoveNext())
			{
				yield return null;
			}
		}

		/// <summary>
		/// For each event it looks up the first pending reward of that event. If that ID is already
		/// claimed, it is removed from pendingRewards and the search repeats; otherwise the ID is
		/// queued and the search stops, so at most one reward per event is queued per call. The
		/// queued IDs go to one notification screen whose finish callback ends the wait loop. With
		/// nothing queued, the method only logs.
		/// </summary>
		public IEnumerator CheckRewardNoficationEvents( List<ADRewardEventType> rewardEvents )
		{
			List<int> rewardsToIssue = new List<int>();
			App.PlayerProgressData progressData = App.StaticGameData.CurrentProgressData;

			for(int i = 0; i < rewardEvents.Count; i++)
			{
				ADRewardEventType rewardEvent = rewardEvents[i];
				ADReward foundReward = GetFirstPendingRewardForEvent(rewardEvent);
				while(foundReward != null)
				{
					if( progressData.claimedRewards.Contains(foundReward.rewardID) )
					{
						// Removing the claimed ID lets the next GetFirstPendingRewardForEvent call
						// move past it; without this, the loop would keep finding the same reward.
						progressData.pendingRewards.Remove(foundReward.rewardID);
						foundReward = GetFirstPendingRewardForEvent(rewardEvent);
					}
					else
					{
						rewardsToIssue.Add(foundReward.rewardID);

						break;
					}
				}
			}

			if(rewardsToIssue.Count > 0)
			{
				RewardNotificationCanvasLogic.RewardNotificationModel model = new RewardNotificationCanvasLogic.RewardNotificationModel();

				App.UI.UIManager uiManager = App.UI.UIManager.Instance;

				model.rewardsToIssue = rewardsToIssue;
				// The callback clears rewardNoficationDisplayed, which releases the wait loop
				// below.
				model.onFinishCallback = OnRewardNoficationFinished;

				App.UI.CanvasLogic canvasObj = uiManager.SpawnCanvasLogic(App.UI.UIPrefabKey.RewardNotification, model);
				RewardNotificationCanvasLogic canvasLogic = canvasObj.GetCurrentCanvas().GetComponent<RewardNotificationCanvasLogic>();
				canvasLogic.dontDim = false;

				rewardNoficationDisplayed = true;


				// Yields once per frame until OnRewardNoficationFinished runs; if the screen never
				// invokes the callback, the coroutine never finishes.
				while(rewardNoficationDisplayed)
				{
					yield return null;
				}
			}
			else
			{
				Debug.Log("No reward to issue!");
			}
		}

		/// <summary>
		/// Grants the reward's item by type, then adds rewardPoints to the property value when they
		/// are positive and removes the ID from pending. Unless fakeClaim is set, it also records
		/// the ID as claimed and saves. A fake claim still grants the item and clears pending, but
		/// it is not recorded as claimed and nothing is saved. Unhandled types only log an error
		/// and still run the bookkeeping that follows.
		/// </summary>
		public void ClaimReward(ADReward reward, bool fakeClaim = false)
		{
			// Give this person their reward!
			ADRewardItem rewardItem = reward.rewardItem;
			App.PlayerProgressData playerData = App.StaticGameData.CurrentProgressData;

			// Gift rewards credit currency, gems and boosters with the gift gain sources; every
			// other event counts as earned.
			bool isGiftReward = reward.rewardCondition.rewardEvent == ADRewardEventType.GiftReceived;

			//Initial house item rewards need special treatment
			bool isInitialHouseItemReward = ((rewardItem.rewardType == ADRewardType.HouseItem || rewardItem.rewardType == ADRewardType.HouseColor) && !AnyInitialHouseItemRewardsReceived());

			bool houseUpgradeReward = (rewardItem.rewardType == ADRewardType.House);

			// isInitialHouseItemReward must be evaluated before this switch, because
			// AnyInitialHouseItemRewardsReceived looks in the inventory and could already report
			// true once a case below adds the item.
			switch (rewardItem.rewardType)
			{
				case ADRewardType.Currency:
					playerData.AddSCAmount(rewardItem.amount, isGiftReward ? CoinGainSource.ReceivedAsGift : CoinGainSource.Earned);
				break;
				case ADRewardType.Gems:
					playerData.AddHCAmount(rewardItem.amount, isGiftReward ? GemGainSource.ReceivedAsGift : GemGainSource.Earned);
				break;
				case ADRewardType.GiftTicket:
					playerData.AddGiftTicketsAmout(rewardItem.amount);
				break;
				case ADRewardType.Energy:
				{
					// While infinite hearts mode is on, an Energy reward grants nothing; otherwise
					// it adds one golden heart step.
					if (!InfiniteHeartsTimerController.Get().InfiniteHeartsModeOn())
					{
						App.StaticGameData.CurrentProgressData.GoldenHeartStepsFilled++;
					}
					break;
				}
				case ADRewardType.House:
					// A negative level from the item catalog grants nothing. Otherwise the level
					// is written to the neighborhood data and, when present, to the player's
					// social house info, and then the item is added to the inventory.
					int houseLevel = App.StaticGameData.ItemCatalog.GetHouseLevelFromItemNumber(rewardItem.itemCatalogID);

					if( houseLevel >= 0 )
					{
						PopulateNeighborhood.myHouseData.level = houseLevel;
						HouseData playerHouseInfo = Game.Social.FriendsManager.Instance.playerFbInfo.HouseInfo;
						if (playerHouseInfo != null)
						{
							playerHouseInfo.level = houseLevel;
						}

						App.StaticGameData.CurrentProgressData.InventoryAdd(rewardItem.itemCatalogID);
					}
				break;
				case ADRewardType.HouseItem:
				case ADRewardType.HouseColor:
					App.StaticGameData.CurrentProgressData.InventoryAdd(rewardItem.itemCatalogID);
				break;
				case ADRewardType.Booster:
					// The dictionary indexer throws if itemCatalogID is missing from the item
					// catalog. The booster kind and quantity come from that catalog entry, not
					// from rewardItem.amount.
					ADItemCatalog.ADItemData purchaseableInventoryItem = App.StaticGameData.ItemCatalog.itemCatalogDictionary[rewardItem.itemCatalogID];
					Booster.BoosterType type = BoosterController.ADItemTypeToBoosterType(purchaseableInventoryItem.type);
					App.StaticGameData.CurrentProgressData.AddBooster(type, purchaseableInventoryItem.quantity, isGiftReward ? BoosterGainSource.Gifted : BoosterGainSource.Earned);
				break;
				default:
					Debug.LogError("Unhandled reward type");
				break;
			}

			if(reward.rewardPoints > 0)
			{
				App.StaticGameData.CurrentProgressData.UpdatePropertyValue(reward.rewardPoints);
			}
			App.StaticGameData.CurrentProgressData.RemovePendingReward(reward.rewardID);

			// Because AddClaimedReward is skipped, a fake claim is not counted as claimed, either
			// by the notification check or by the streak analytics count.
			if( !fakeClaim )
			{
				App.StaticGameData.CurrentProgressData.AddClaimedReward(reward.rewardID);
				App.StaticGameData.SaveProgressDataToFile();
			}

			// Sets sendToStreetForItemDisplay and the item ID for house upgrades and for an
			// initial house item or color reward; other reward types leave both untouched.
			if( isInitialHouseItemReward || houseUpgradeReward )
			{
				App.StaticGameData.sendToStreetForItemDisplay = true;
				App.StaticGameData.streetItemToDisplayID = rewardItem.itemCatalogID;
			}

			// Runs last so that the reward, when not fake-claimed, is already in claimedRewards
			// and counts toward the total.
			CheckForStreakRewardAnalyticsEvent(reward);
		}

		/// <summary>
		/// For streak rewards only, counts the claimed rewards whose event is StreakCompleted and
		/// reports that count with this reward's streakIndex. For example, two earlier streak
		/// claims plus this one give 3.
		/// </summary>
		private void CheckForStreakRewardAnalyticsEvent(ADReward currentReward)
		{
			HashSet<int> claimedRewards = App.StaticGameData.CurrentProgressData.claimedRewards;
			int claimedStreakRewardCount = 0;

			if(currentReward.rewardCondition.rewardEvent == ADRewardEventType.StreakCompleted) // It's a streak reward
			{
				foreach(int rewardID in claimedRewards)
				{
					ADReward streakReward = GetRewardForID(rewardID);
					if(streakReward.rewardCondition.rewardEvent == ADRewardEventType.StreakCompleted)
					{
						++claimedStreakRewardCount;
					}
				}
				
				AnalyticsManager.Event_ClaimedStreakReward(claimedStreakRewardCount, currentReward.rewardCondition.streakIndex);
			}
		}

		/// <summary>
		/// Uses the stored current streak room and index. A match becomes pending and progress is
		/// saved; no match does nothing.
		/// </summary>
		private void HandleStreakRewardTrigger()
		{
			App.WinningStreakInfo streakInfo = App.StaticGameData.CurrentProgressData.currentStreakInfo;
			ADReward streakRewardUnlocked = GetStreakReward(streakInfo.roomName, streakInfo.streakIndex);
			
			if(streakRewardUnlocked != null)
			{
				App.StaticGameData.CurrentProgressData.AddPendingReward(streakRewardUnlocked.rewardID);
				App.StaticGameData.SaveProgressDataToFile();
			}
		}

		/// <summary>
		/// Returns the first catalog reward for StreakCompleted whose room name and streak index
		/// both match, or null.
		/// </summary>
		public ADReward GetStreakReward(string room, int streakIndex)
		{
			List<ADReward> rewardCatalogList = rewardCatalog.rewardCatalog;
			for(int i = 0; i < rewardCatalogList.Count; i++)
			{
				ADReward currReward = rewardCatalogList[i];
				ADRewardConditions rewardConditions = currReward.rewardCondition;
				if(rewardConditions.rewardEvent == ADRewardEventType.StreakCompleted
				   && rewardConditions.roomName == room
				   && rewardConditions.streakIndex == streakIndex)
				{
					return currReward;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Follows the same pattern as the other triggers: the matching reward becomes pending and
		/// progress is saved, or a log line is written when none matches.
		/// </summary>
		private void HandleKeyCollectionRewardTrigger()
		{
			ADReward keyReward = GetRewardForCurrentKeyAmount();
			
			if(keyReward != null)
			{
				App.StaticGameData.CurrentProgressData.AddPendingReward(keyReward.rewardID);
				App.StaticGameData.SaveProgressDataToFile();
			}
			else
			{
				Debug.Log("No key reward found!");
			}
		}
		
		/// <summary>
		/// Returns the key reward for the player's current key amount
		/// </summary>
		/// <returns>The reward for the key amount reached</returns>
		private ADReward GetRewardForCurrentKeyAmount()
		{
			List<ADReward> rewardCatalogList = rewardCatalog.rewardCatalog;
			int playerKeyAmount = App.StaticGameData.CurrentProgressData.GetTotalKeysEarned();

			for(int i = 0; i < rewardCatalogList.Count; i++)
			{
				ADReward currReward = rewardCatalogList[i];
				ADRewardConditions rewardConditions = currReward.rewardCondition;
				// Unlike the star, level and property value lookups, this needs an exact match.
				// With thresholds 3 and 6, a player at 6 keys gets the 6 reward and a player at 5
				// gets none.
				if(rewardConditions.rewardEvent == ADRewardEventType.KeyAcquired
				   && rewardConditions.keyCount == playerKeyAmount)
				{
					return currReward;
				}
			}
			return null;
		}

		private void HandleStarCollectionRewardTrigger()
		{
			ADReward rewardForCurAmt = GetRewardForCurrentStarAmount();

			if(rewardForCurAmt != null)
			{
				App.StaticGameData.CurrentProgressData.AddPendingReward(rewardForCurAmt.rewardID);
				App.StaticGameData.SaveProgressDataToFile();
			}
			else
			{
				Debug.Log("No star reward found!");
			}
		}

		/// <summary>
		/// Returns the highest star reward that the player has earned
		/// </summary>
		/// <returns>The reward for the star amount reached</returns>
		private ADReward GetRewardForCurrentStarAmount()
		{
			List<ADReward> rewardCatalogList = rewardCatalog.rewardCatalog;
			int playerStarAmount = App.StaticGameData.CurrentProgressData.GetTotalStarsEarned();
			int highestRewardIndex = -1;
			int highestRewardStarCount = int.MinValue;

			for(int i = 0; i < rewardCatalogList.Count; i++)
			{
				ADReward currReward = rewardCatalogList[i];
				ADRewardConditions rewardConditions = currReward.rewardCondition;

				bool isStarReward = rewardConditions.rewardEvent == ADRewardEventType.StarGained;
				
				// Keeps the reward with the largest starCount not above the player's total; for
				// example, thresholds 10, 20 and 30 with 25 stars give the 20 reward. On equal
				// thresholds the earlier catalog entry wins, because the comparison is strict.
				if(isStarReward  && playerStarAmount >= rewardConditions.starCount && rewardConditions.starCount > highestRewardStarCount) 
				{
					highestRewardIndex = i;
					highestRewardStarCount = rewardConditions.starCount;
				}
			}

			return (highestRewardIndex != -1) ? rewardCatalogList[highestRewardIndex] : null;
		}

		private void HandleLevelCompletedTrigger()
		{
			ADReward levelCompletedReward = GetRewardForCurrentAmountOfLevelsCompleted();
			if(levelCompletedReward != null)
			{
				App.StaticGameData.CurrentProgressData.AddPendingReward(levelCompletedReward.rewardID);
				App.StaticGameData.SaveProgressDataToFile();
			}
			else
			{
				Debug.Log("No levels completed reward found!");
			}
		}

		/// <summary>
		/// Applies the same highest-threshold rule as the star lookup, using levelCount and the
		/// total number of levels completed.
		/// </summary>
		private ADReward GetRewardForCurrentAmountOfLevelsCompleted()
		{
			List<ADReward> rewardCatalogList = rewardCatalog.rewardCatalog;
			int currentAmountOfLevelsCompleted = App.StaticGameData.CurrentProgressData.GetTotalLevelsCompleted();
			int highestRewardIndex = -1;
			int highestRewardLevelCount = int.MinValue;
			
			for(int i = 0; i < rewardCatalogList.Count; i++)
			{
				ADReward currReward = rewardCatalogList[i];
				ADRewardConditions rewardConditions = currReward.rewardCondition;
				
				if(rewardConditions.rewardEvent == ADRewardEventType.LevelCompleted
				   && currentAmountOfLevelsCompleted >= rewardConditions.levelCount
				   && rewardConditions.levelCount > highestRewardLevelCount) 
				{
					highestRewardIndex = i;
					highestRewardLevelCount = rewardConditions.levelCount;
				}
			}
			
			return (highestRewardIndex != -1) ? rewardCatalogList[highestRewardIndex] : null;
		}
		
		private void HandlePropertyValueIncreaseTrigger()
		{
			ADReward propertyIncreaseReward = GetRewardForCurrentPropertyValue();
			if(propertyIncreaseReward != null)
			{
				App.StaticGameData.CurrentProgressData.AddPendingReward(propertyIncreaseReward.rewardID);
				App.StaticGameData.SaveProgressDataToFile();
			}
			else
			{
				Debug.Log("No property value increase reward found!");
			}
		}
		
		/// <summary>
		/// Applies the same highest-threshold rule, using the condition's propertyValue and the
		/// player's current PropertyValue.
		/// </summary>
		private ADReward GetRewardForCurrentPropertyValue()
		{
			List<ADReward> rewardCatalogList = rewardCatalog.rewardCatalog;
			int propertyValue = App.StaticGameData.CurrentProgressData.PropertyValue;
			int highestRewardIndex = -1;
			int highestRewardPropertyValue = int.MinValue;
			
			for(int i = 0; i < rewardCatalogList.Count; i++)
			{
				ADReward currReward = rewardCatalogList[i];
				ADRewardConditions rewardConditions = currReward.rewardCondition;
				
				if(rewardConditions.rewardEvent == ADRewardEventType.PropertyValueIncreased
				   && propertyValue >= rewardConditions.propertyValue
				   && rewardConditions.propertyValue > highestRewardPropertyValue) 
				{
					highestRewardIndex = i;
					highestRewardPropertyValue = rewardConditions.propertyValue;
				}
			}
			
			return (highestRewardIndex != -1) ? rewardCatalogList[highestRewardIndex] : null;
		}

		/// <summary>
		/// Handles the property value event subscribed in Init. The passed value is ignored,
		/// because the lookup reads PropertyValue itself.
		/// </summary>
		private void OnPropertyValueChanged(int playerPropertyValue)
		{
			CheckRewardEvent(ADRewardEventType.PropertyValueIncreased);
		}

		/// <summary>
		/// Scans pendingRewards in order and returns the first known reward of the given event.
		/// Unknown IDs are skipped, and rewards of other events are only logged.
		/// </summary>
		public ADReward GetFirstPendingRewardForEvent(ADRewardEventType rewardEvent)
		{
			List<int> pendingRewards = App.StaticGameData.CurrentProgressData.pendingRewards;

			for(int i = 0; i < pendingRewards.Count; i++)
			{
				int rewardNumber = pendingRewards[i];
				ADReward reward = GetRewardForID(rewardNumber);
				if(reward == null)
				{
					continue;
				}

				if(reward.rewardCondition.rewardEvent == rewardEvent)
				{
					return reward;
				}
				else
				{
					Debug.Log("Reward " + reward.rewardID + " is not of event " + rewardEvent);
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a new list of every catalog reward for the event, in catalog order.
		/// </summary>
		public List<ADReward> GetRewardsForRewardEvent(ADRewardEventType rewardEventType)
		{
			List<ADReward> rewardsForEvent = new List<ADReward>();

			for(int i = 0; i < ADRewardManager.rewardCatalog.rewardCatalog.Count; i++)
			{
				ADReward reward = ADRewardManager.rewardCatalog.rewardCatalog[i];

				if(reward.rewardCondition.rewardEvent == rewardEventType)
				{
					rewardsForEvent.Add(reward);
				}
			}
			return rewardsForEvent;
		}

		/// <summary>
		/// Dispatches to the next-threshold search for the reward's event. StreakCompleted and any
		/// other unlisted event give null, while a gift reward returns itself.
		/// </summary>
		public ADReward GetNextRewardForReward(ADReward reward)
		{
			ADReward nextReward = null;
			switch(reward.rewardCondition.rewardEvent)
			{
			case ADRewardEventType.StarGained:
				nextReward = GetNextStarReward(reward);
				break;
			case ADRewardEventType.KeyAcquired:
				nextReward = GetNextKeyReward(reward);
				break;
			case ADRewardEventType.LevelCompleted:
				nextReward = GetNextLevelsCompletedReward(reward);
				break;
			case ADRewardEventType.PropertyValueIncreased:
				nextReward = GetNextPropertyValueIncreasedReward(reward);
				break;
			case ADRewardEventType.GiftReceived:
				nextReward = reward; // gift reward does not have "next" reward
				break;
			}

			return nextReward;
		}

		/// <summary>
		/// Returns the first description whose rewardType matches the reward's item type, or null.
		/// </summary>
		public ADRewardCatalog.ADRewardDescription GetRewardDescription(ADReward reward)
		{
			List<ADRewardCatalog.ADRewardDescription> allDescriptions = rewardCatalog.rewardTypeDescriptions;
			for(int i = 0; i < allDescriptions.Count; i++)
			{
				if(allDescriptions[i].rewardType == reward.rewardItem.rewardType)
				{
					return allDescriptions[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the smallest starCount strictly above the player's current total. For example,
		/// targets 10, 20 and 30 with 20 stars give the 30 reward, and at 30 or more stars the
		/// result is null.
		/// </summary>
		public ADReward GetNextStarReward()
		{
			int curStarCount = App.StaticGameData.GetTotalStarsEarned();
			int minStarValueGreaterThanCurrentCount = int.MaxValue;
			int nextRewardIndex = -1;

			List<ADReward> starRewards = GetRewardsForRewardEvent(ADRewardEventType.StarGained);
			for(int i = 0; i < starRewards.Count; i++)
			{
				int curStarCountTarget = starRewards[i].rewardCondition.starCount;
				if(curStarCountTarget > curStarCount && curStarCountTarget < minStarValueGreaterThanCurrentCount)
				{
					// new min!
					minStarValueGreaterThanCurrentCount = curStarCountTarget;
					nextRewardIndex = i;
				}
			}

			return nextRewardIndex != -1 ? starRewards[nextRewardIndex] : null;
		}

		/// <summary>
		/// Runs the same search as above, but starts from the given reward's starCount instead of
		/// the player's total, so with targets 10, 20 and 30 the 10 reward maps to 20.
		/// </summary>
		private ADReward GetNextStarReward(ADReward reward)
		{
			int curStarCount = reward.rewardCondition.starCount;
			int minStarValueGreaterThanCurrentCount = int.MaxValue;
			int nextRewardIndex = -1;
			
			List<ADReward> starRewards = GetRewardsForRewardEvent(reward.rewardCondition.rewardEvent);
			for(int i = 0; i < starRewards.Count; i++)
			{
				int curStarCountTarget = starRewards[i].rewardCondition.starCount;
				if(curStarCountTarget > curStarCount && curStarCountTarget < minStarValueGreaterThanCurrentCount)
				{
					// new min!
					minStarValueGreaterThanCurrentCount = curStarCountTarget;
					nextRewardIndex = i;
				}
			}
			
			return nextRewardIndex != -1 ? starRewards[nextRewardIndex] : null;
		}

		/// <summary>
		/// The key counterpart of GetNextStarReward: returns the smallest keyCount strictly above
		/// the player's total keys, or null.
		/// </summary>
		public ADReward GetNextKeyReward()
		{
			int curKeyCount = App.StaticGameData.GetTotalKeysEarned();
			int minKeyValueGreaterThanCurrentCount = int.MaxValue;
			int nextRewardIndex = -1;
			
			List<ADReward> keyRewards = GetRewardsForRewardEvent(ADRewardEventType.KeyAcquired);
			for(int i = 0; i < keyRewards.Count; i++)
			{
				int curKeyCountTarget = keyRewards[i].rewardCondition.keyCount;
				if(curKeyCountTarget > curKeyCount && curKeyCountTarget < minKeyValueGreaterThanCurrentCount)
				{
					// new min!
					minKeyValueGreaterThanCurrentCount = curKeyCountTarget;
					nextRewardIndex = i;
				}
			}
			
			return nextRewardIndex != -1 ? keyRewards[nextRewardIndex] : null;
		}
		
		/// <summary>
		/// Returns the key reward with the smallest keyCount strictly above the given reward's
		/// keyCount.
		/// </summary>
		private ADReward GetNextKeyReward(ADReward reward)
		{
			int curKeyCount = reward.rewardCondition.keyCount;
			int minKeyValueGreaterThanCurrentCount = int.MaxValue;
			int nextRewardIndex = -1;
			
			List<ADReward> keyRewards = GetRewardsForRewardEvent(reward.rewardCondition.rewardEvent);
			for(int i = 0; i < keyRewards.Count; i++)
			{
				int curKeyCountTarget = keyRewards[i].rewardCondition.keyCount;
				if(curKeyCountTarget > curKeyCount && curKeyCountTarget < minKeyValueGreaterThanCurrentCount)
				{
					// new min!
					minKeyValueGreaterThanCurrentCount = curKeyCountTarget;
					nextRewardIndex = i;
				}
			}
			
			return nextRewardIndex != -1 ? keyRewards[nextRewardIndex] : null;
		}
		
		/// <summary>
		/// Returns the reward with the smallest levelCount strictly above the given reward's, among
		/// rewards of the same event.
		/// </summary>
		private ADReward GetNextLevelsCompletedReward(ADReward reward)
		{
			int curLevelCount = reward.rewardCondition.levelCount;
			int minLevelCountGreaterThanCurrentCount = int.MaxValue;
			int nextRewardIndex = -1;
			
			List<ADReward> levelRewards = GetRewardsForRewardEvent(reward.rewardCondition.rewardEvent);
			for(int i = 0; i < levelRewards.Count; i++)
			{
				int curLevelsCountTarget = levelRewards[i].rewardCondition.levelCount;
				if(curLevelsCountTarget > curLevelCount && curLevelsCountTarget < minLevelCountGreaterThanCurrentCount)
				{
					// new min!
					minLevelCountGreaterThanCurrentCount = curLevelsCountTarget;
					nextRewardIndex = i;
				}
			}
			
			return nextRewardIndex != -1 ? levelRewards[nextRewardIndex] : null;
		}
		
		/// <summary>
		/// Returns the reward with the smallest propertyValue strictly above the given reward's; on
		/// ties the earliest catalog entry is kept, as in the other next-reward searches.
		/// </summary>
		private ADReward GetNextPropertyValueIncreasedReward(ADReward reward)
		{
			int curPropertyValue = reward.rewardCondition.propertyValue;
			int minPropertyValueGreaterThanCurrentCount = int.MaxValue;
			int nextRewardIndex = -1;
			
			List<ADReward> propertyValueRewards = GetRewardsForRewardEvent(reward.rewardCondition.rewardEvent);
			for(int i = 0; i < propertyValueRewards.Count; i++)
			{
				int curPropertyValueTarget = propertyValueRewards[i].rewardCondition.propertyValue;
				if(curPropertyValueTarget > curPropertyValue && curPropertyValueTarget < minPropertyValueGreaterThanCurrentCount)
				{
					// new min!
					minPropertyValueGreaterThanCurrentCount = curPropertyValueTarget;
					nextRewardIndex = i;
				}
			}
			
			return nextRewardIndex != -1 ? propertyValueRewards[nextRewardIndex] : null;
		}

		// This function is named because it checks ADItemCatalogID, it is not
		// a lookup from my reward id.
		public ADRewardConditions GetRewardConditionsForItem(int itemCatalogID)
		{
			// Walks rewardDict, so Init must have run first; it returns the first match in
			// dictionary enumeration order.
			foreach(KeyValuePair<int, ADReward> kvp in rewardDict)
			{
				ADReward reward = kvp.Value;

				// Entries with itemCatalogID -1 are skipped, so passing -1 always returns null.
				if(reward.rewardItem.itemCatalogID == -1)
				{
					continue;
				}

				if(reward.rewardItem.itemCatalogID == itemCatalogID)
				{
					return reward.rewardCondition;
				}
			}

			return null;
		}

		/// <summary>
		/// Matches a House reward whose itemCatalogID minus 95 equals level, scanning in catalog
		/// order; for example, level 2 matches item 97.
		/// </summary>
		public ADReward GetHouseRewardForLevel(int level)
		{
			List<ADReward> allRewards = rewardCatalog.rewardCatalog;
			for(int i = 0; i < allRewards.Count; i++)
			{
				ADReward reward = allRewards[i];

				if(reward.rewardItem.rewardType == ADRewardType.House && reward.rewardItem.itemCatalogID - 95 == level)
				{
					return reward;
				}
			}
			return null;
		}

		/// <summary>
		/// The callback passed to the notification model; it ends the wait in
		/// CheckRewardNoficationEvents.
		/// </summary>
		private void OnRewardNoficationFinished()
		{
			rewardNoficationDisplayed = false;
		}

		/// <summary>
		/// Among HouseItem and HouseColor rewards for the event, returns the one with the lowest
		/// threshold, reading the condition field that belongs to that event. On ties the earlier
		/// entry is kept.
		/// </summary>
		public ADReward GetFirstHouseItemRewardForEvent(ADRewardEventType rewardEvent)
		{
			List<ADReward> allRewards = rewardCatalog.rewardCatalog;
			int minAmountRequired = int.MaxValue;
			ADReward nextReward = null;
			for(int i = 0; i < allRewards.Count; i++)
			{
				ADReward reward = allRewards[i];

				ADRewardConditions conditions = reward.rewardCondition;
				bool houseItemReward = 	(reward.rewardItem.rewardType == ADRewardType.HouseItem || reward.rewardItem.rewardType == ADRewardType.HouseColor);

				if(conditions.rewardEvent == rewardEvent && houseItemReward)
				{
					// Events outside the four cases keep int.MaxValue, which never beats the
					// starting minimum, so for those events the method returns null.
					int difficultyForCondition = int.MaxValue;
					switch(conditions.rewardEvent)
					{
						case ADRewardEventType.StarGained:
						{
							difficultyForCondition = conditions.starCount;
							break;
						}

						case ADRewardEventType.KeyAcquired:
						{
							difficultyForCondition = conditions.keyCount;
							break;
						}

						case ADRewardEventType.LevelCompleted:
						{
							difficultyForCondition = conditions.levelCount;
							break;
						}

						case ADRewardEventType.PropertyValueIncreased:
						{
							difficultyForCondition = conditions.propertyValue;
							break;
						}
					}

					if(difficultyForCondition < minAmountRequired)
					{
						minAmountRequired = difficultyForCondition;
						nextReward = reward;
					}
				}
			}

			return nextReward;
		}

		/// <summary>
		/// For each of the four threshold events, checks whether the item of its lowest-threshold
		/// house item reward is already in the player inventory or the purchaseable inventory. Any
		/// hit returns true.
		/// </summary>
		public bool AnyInitialHouseItemRewardsReceived()
		{
			ADRewardEventType[] eventsToCheck = { 	ADRewardEventType.StarGained,
													ADRewardEventType.LevelCompleted, 
													ADRewardEventType.KeyAcquired, 
													ADRewardEventType.PropertyValueIncreased };

			for(int i = 0; i < eventsToCheck.Length; i++)
			{
				ADRewardEventType currentEvent = eventsToCheck[i];
				ADReward firstRewardForEvent = GetFirstHouseItemRewardForEvent(currentEvent);

				if(firstRewardForEvent != null)
				{
					List<int> inventory = App.StaticGameData.CurrentProgressData.playerInventory;
					List<int> purchasableInventory = App.StaticGameData.CurrentProgressData.purchaseableInventory;
					bool inInventory = inventory.Contains(firstRewardForEvent.rewardItem.itemCatalogID);
					bool inPurchaseable = purchasableInventory.Contains(firstRewardForEvent.rewardItem.itemCatalogID);
					if(inInventory || inPurchaseable) //Because it could be in the purchaseable inventory
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Releasing R spawns a notification screen for reward ID 0. No finish callback is set, so
		/// this does not touch rewardNoficationDisplayed.
		/// </summary>
		private void Update()
		{
			if (Input.GetKeyUp(KeyCode.R))
			{
				App.UI.UIManager uiManager = App.UI.UIManager.Instance;
				RewardNotificationCanvasLogic.RewardNotificationModel model = new RewardNotificationCanvasLogic.RewardNotificationModel();
				model.rewardsToIssue = new List<int>();
				model.rewardsToIssue.Add(0);
				App.UI.CanvasLogic canvasObj = uiManager.SpawnCanvasLogic(App.UI.UIPrefabKey.RewardNotification, model);
				RewardNotificationCanvasLogic canvasLogic = canvasObj.GetCurrentCanvas().GetComponent<RewardNotificationCanvasLogic>();

				canvasLogic.dontDim = false;
			}
		}

		/// <summary>
		/// Spawns the notification screen for one given reward ID, without queuing it as pending or
		/// waiting for the screen to close.
		/// </summary>
		public void DEVSpawnRewardScreen(int rewardToGive)
		{
			App.UI.UIManager uiManager = App.UI.UIManager.Instance;
			RewardNotificationCanvasLogic.RewardNotificationModel model = new RewardNotificationCanvasLogic.RewardNotificationModel();
			model.rewardsToIssue = new List<int>();
			model.rewardsToIssue.Add(rewardToGive);
			App.UI.CanvasLogic canvasObj = uiManager.SpawnCanvasLogic(App.UI.UIPrefabKey.RewardNotification, model);
			RewardNotificationCanvasLogic canvasLogic = canvasObj.GetCurrentCanvas().GetComponent<RewardNotificationCanvasLogic>();

			canvasLogic.dontDim = false;
		}
	}
}

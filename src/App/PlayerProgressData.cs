/*
 * Holds one player's saved progress: per-level results, attempts and hint triggers, booster counts
 * and unlocks, claimed and pending reward ids, local notifications, decorator item lists, soft and
 * hard currency with their earned/spent deltas, property value and the active winning streak.
 * Serialize writes the state to a JSON string and the static Deserialize rebuilds a fresh instance
 * from one, while SaveDataToPlayFab packs a subset into base64 arrays and "+"-joined strings for
 * the backend. UpdateLockedInventory and UpdatePurchaseableInventory rebuild two item lists from
 * the catalog and product config and route each listed id through AddItemToNewItemsIfQualifies.
 * Currency, streak and gift-ticket mutators persist through StaticGameData after changing state,
 * and several readers use StaticGameData.CurrentProgressData rather than this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Facebook.MiniJSON;
using Game;
using Game.Boosters;
using Game.Rewards;
using Game.Statistics;
using BoosterType = Game.Boosters.Booster.BoosterType;

namespace App
{
	/// <summary>
	/// Instances come from the field initializers or from Deserialize. OnPropertyValueChanged,
	/// OnGoldenHeartStepsFilledChange and dataIsLoaded are static, so they are shared by every
	/// instance.
	/// </summary>
	public class PlayerProgressData
	{
		/// <summary>
		/// Pairs a room name with a reward index; GetStringKey turns the pair into a single string
		/// key.
		/// </summary>
		[Serializable]
		public class RoomRewardInfo
		{
			public string roomName;
			public int rewardIndex;

			/// <summary>
			/// Serializes the object.
			/// </summary>
			/// <returns>The serialized dictionary version of this room reward info.</returns>
			public Dictionary<string, object> ToDict()
			{
				Dictionary<string, object> dict = new Dictionary<string, object>();
				dict["roomName"] = roomName;
	            dict["rewardIndex"] = rewardIndex;
				return dict;
			}

			/// <summary>
			/// Gets a string key from the room name and reward index
			/// </summary>
			/// <returns>The string key for this room reward info</returns>
			public string GetStringKey()
			{
				// For example, roomName "A" with rewardIndex 3 gives "A/3"; a null roomName gives
				// "/3", because string concatenation treats null as empty.
				return roomName + "/" + rewardIndex;
			}
		}

		// used to store and check the level progress
		public Dictionary<string, LevelProgressData> levelProgress = new Dictionary<string, LevelProgressData>();

		// used to store and check the level attempts
		public Dictionary<int, int> levelAttempts = new Dictionary<int, int>();

		// used to store and check the hint triggers
		public Dictionary<int, int> hintTriggers = new Dictionary<int, int>();

		/// <summary>
		/// Booster counts by type. A missing type reads as 0, because AddBooster and
		/// GetBoosterAmount insert a zero entry before using it.
		/// </summary>
		public Dictionary<BoosterType, int> boosterInventory = new Dictionary<BoosterType, int>();
		/// <summary>
		/// UnlockBooster grants its unlock bonus only while a type is absent here or stored as
		/// false.
		/// </summary>
		public Dictionary<BoosterType, bool> unlockedBoosters = new Dictionary<BoosterType, bool>();

		// used to represent the set of all rewards that have been claimed by the player
		public HashSet<int> claimedRewards = new HashSet<int>();

		// used to represent rewards that are earned (i.e. unlocked) but that haven't been claimed yet.
		public List<int> pendingRewards = new List<int>();
		
		/// <summary>
		/// AddLocalNotification skips any entry the list already Contains, so equal notifications
		/// are stored once.
		/// </summary>
		public List<NotificationsScheduler.LocalNotificationInfo> localNotifications = new List<NotificationsScheduler.LocalNotificationInfo>();

		// used to store the player's purchased categories of parts
		public List<int> playerInventory = new List<int>();
		
		/// <summary>
		/// Catalog items that the current property value reveals but the player does not own.
		/// UpdateLockedInventory replaces the whole list.
		/// </summary>
		public List<int> lockedInventory = new List<int>();
		/// <summary>
		/// Decorator products the player could buy now. UpdatePurchaseableInventory replaces the
		/// whole list on each call.
		/// </summary>
		public List<int> purchaseableInventory = new List<int>();
		/// <summary>
		/// Ids listed here never enter newItems. The list is persisted by both Serialize and
		/// SaveDataToPlayFab.
		/// </summary>
		public List<int> previewedItems = new List<int>();
		/// <summary>
		/// Filled only through AddItemToNewItemsIfQualifies, which keeps it free of duplicates.
		/// Neither Serialize nor SaveDataToPlayFab writes it.
		/// </summary>
		public List<int> newItems = new List<int>();

		//New house parts (added from llocked and purchaseable items)
		public List<int> newHouseParts = new List<int>();
		
		/// <summary>
		/// Serialize overwrites this with GetTotalLevelsCompleted before writing it out.
		/// </summary>
		public int totalLevelsCompleted;

		public int lastPlayedLevelIdx;
		public bool gameRated;
		public bool dontAskForRateFlag;
		/// <summary>
		/// With lastLevelRateAsked and gameRunCount, this stores the rating prompt state; all of
		/// these round-trip through Serialize and Deserialize.
		/// </summary>
		public int lastGameRunRateAsked;
		public int lastLevelRateAsked;
		public int gameRunCount;

		/// <summary>
		/// Copied as a string in both directions; Deserialize leaves it null when the key is
		/// missing or holds a non-string value.
		/// </summary>
		public string lastLoginId;
	    /// <summary>
	    /// LoadDataFromPlayFab sets this on the current progress data before requesting the backend
	    /// load.
	    /// </summary>
	    public bool recentlyReset = false;
	    private int extraEnergySlots;
	    private int giftTicketsAmount;
	    private int goldenHeartStepsFilled;
	    /// <summary>
	    /// Deserialize sets this only when the key exists and is non-null; otherwise it stays 0.
	    /// </summary>
	    public long infiniteLivesTriggerTimeStamp;
		/// <summary>
		/// Soft and hard currency balances. The four deltas below grow only through the Add/Remove
		/// methods, never through SetSCAmount or SetHCAmount.
		/// </summary>
		private int scAmount;
		private int hcAmount = 0;
	    private long scSpentDelta = 0;
	    private long scEarnedDelta = 0;
	    private long hcSpentDelta = 0;
	    private long hcEarnedDelta = 0;
	    /// <summary>
	    /// If the JSON has no "propertyValue" key, Deserialize keeps this initial value.
	    /// </summary>
	    private int propertyValue = StaticGameData.InitialPropertyValue;

		// Holds progress the player is making in a streak.
		public WinningStreakInfo currentStreakInfo;

	    /// <summary>
	    /// The setter raises OnExtraEnergyChanged after storing the value. Deserialize writes the
	    /// backing field directly, so loading raises no event.
	    /// </summary>
	    public int ExtraEnergySlots
	    {
	        get
	        {
	            return extraEnergySlots;
	        }
	        set
	        {
	            extraEnergySlots = value;

	            if (OnExtraEnergyChanged != null)
	                OnExtraEnergyChanged();
	        }
	    }
	    /// <summary>
	    /// A plain accessor. Only AddGiftTicketsAmout raises OnGiftTicketAcquired.
	    /// </summary>
	    public int GiftTicketsAmount
	    {
	        get
	        {
	            return giftTicketsAmount;
	        }

	        set
	        {
	            giftTicketsAmount = value;
	        }
	    }
	    public int GoldenHeartStepsFilled
	    {
	        get
	        {
	            return goldenHeartStepsFilled;
	        }

	        set
	        {
	            // The value is held to 0..goldenHeartFillSteps. For example, with 5 steps, 7
	            // stores 5 and -1 stores 0. Deserialize assigns the field directly, so loaded
	            // values skip this clamp and the event.
	            goldenHeartStepsFilled = Mathf.Clamp(value, 0, StaticGameData.baseGamePrefs.goldenHeartFillSteps);
	            
	            if (OnGoldenHeartStepsFilledChange != null)
	                OnGoldenHeartStepsFilledChange();
	        }
	    }

	    /// <summary>
	    /// Setting this raises no event; only UpdatePropertyValue notifies OnPropertyValueChanged.
	    /// </summary>
	    public int PropertyValue
	    {
	        get
	        {
	            return propertyValue;
	        }

	        set
	        {
				propertyValue = value;
			}
	    }

	    /// <summary>
	    /// Raised by AddBooster and RemoveBooster after each change.
	    /// </summary>
	    public UnityAction OnBoosterInventoryChanged;
		/// <summary>
		/// Static and therefore shared by every instance. UpdatePropertyValue invokes it with the
		/// new total.
		/// </summary>
		public static UnityEngine.Events.UnityAction<int> OnPropertyValueChanged;
		/// <summary>
		/// Receives the id from InventoryAdd, AddLockedItem and AddPurchaseableItem, but only when
		/// the item was actually added. A fresh instance from Deserialize has no subscribers, so
		/// loading the inventory fires nothing.
		/// </summary>
		public UnityAction<int> OnIventoryItemAdded;
		public UnityAction OnGiftTicketAcquired;
	    public UnityEngine.Events.UnityAction OnExtraEnergyChanged;
	    public static UnityEngine.Events.UnityAction OnGoldenHeartStepsFilledChange;
	    /// <summary>
	    /// Adds the id only if it is absent and raises the event only then. The removals from the
	    /// locked and purchasable lists run either way, so owning an item also takes it out of both
	    /// lists.
	    /// </summary>
	    public void InventoryAdd(int itemID)
		{
	        if( ! playerInventory.Contains(itemID))
	        {
	            playerInventory.Add(itemID);
	            if( OnIventoryItemAdded != null)
	            {
	                OnIventoryItemAdded(itemID);
	            }
	        }

	        if( lockedInventory.Contains(itemID))
	        {
	            lockedInventory.Remove(itemID);
	        }

	        if (purchaseableInventory.Contains(itemID))
	        {
	            purchaseableInventory.Remove(itemID);
	        }
	    }

	    /// <summary>
	    /// Rebuilds lockedInventory from the catalog items revealed at the current propertyValue.
	    /// Items that are owned, already purchasable, or have no reward conditions in
	    /// ADRewardManager are left out.
	    /// </summary>
	    public void UpdateLockedInventory()
	    {
			ADItemCatalog itemCatalog = StaticGameData.ItemCatalog;
	        List<ADItemCatalog.ADItemData> pvLockRevealItems = itemCatalog.GetPVLockRevealItems(propertyValue);

	        // Matches are gathered first and removed after the scan, so the indexed loop never
	        // shifts over entries it has not yet visited.
	        List<ADItemCatalog.ADItemData> itemsToRemove = new List<ADItemCatalog.ADItemData>();

	        for( int i = 0; i < pvLockRevealItems.Count; ++i)
	        {
	            ADItemCatalog.ADItemData data = pvLockRevealItems[i];
	            if (playerInventory.Contains(data.id) ||
	                purchaseableInventory.Contains(data.id) || ADRewardManager.Get().GetRewardConditionsForItem(data.id) == null)
	            {
	                itemsToRemove.Add(data);
	            }
	        }

	        for(int i = 0; i < itemsToRemove.Count; ++i)
	        {
	            pvLockRevealItems.Remove(itemsToRemove[i]);
	        }

	        // The previous list is discarded entirely, so locked entries that no longer qualify
	        // disappear.
	        lockedInventory.Clear();

	        for(int i = 0; i < pvLockRevealItems.Count; ++i)
	        {
	            int dataID = pvLockRevealItems[i].id;

	            // This call must come before the Add, or the item would already count as acquired
	            // and never qualify. Because the list was just cleared, an item that was locked on
	            // an earlier call does not count as acquired here; only starter status,
	            // previewedItems and newItems keep it out.
	            AddItemToNewItemsIfQualifies(dataID);
	            
	            lockedInventory.Add(dataID);
	        }
	    }

	    /// <summary>
	    /// Rebuilds purchaseableInventory from every DecoratorItem product, dropping products that
	    /// fail any check below. The survivors are then converted to catalog ids.
	    /// </summary>
	    public void UpdatePurchaseableInventory()
	    {
	        purchaseableInventory.Clear();
	        List<App.Purchases.ADProduct> purchaseableDecorators = StaticGameData.ADProductConfig.GetProductsOfType(App.Purchases.ADProductType.DecoratorItem);

	        // Walks backwards so that RemoveAt(i) only shifts entries that have already been
	        // checked.
	        for (int i = purchaseableDecorators.Count - 1; i >= 0; --i)
	        {
	            App.Purchases.ADProduct product = purchaseableDecorators[i];
	            string productId = product.uniqueProductID;
	            int catalogId = App.Purchases.ADProductConfig.UniqueProductIDToCatalogID(productId);

	            bool removeDueToPVLock = false;
	            bool removeDueToMissingReq = false;

	            // Products the player already owns, or that are currently listed as locked, are
	            // dropped.
	            bool inPlayerInv = playerInventory.Contains(catalogId) || lockedInventory.Contains(catalogId);
	            bool validCatalogID = false;

	            // A catalog id of -1 from UniqueProductIDToCatalogID means the product maps to no
	            // item; the product is dropped by the check below.
	            if (catalogId == -1)
	            {
	                validCatalogID = false;
	            }
	            else
	            {
	                // validCatalogID is set true when catalogId is at or past editableCatalog's
	                // count, and such products are dropped. For example, with 10 entries, id 12 is
	                // removed without any lock check.
	                if(StaticGameData.ItemCatalog.editableCatalog.Count <= catalogId)
	                {
	                    validCatalogID = true;
	                }
	                else
	                {
	                    ADItemCatalog.ADItemData content = StaticGameData.ItemCatalog.editableCatalog[catalogId];
	                    // A lock value above the current property value drops the product. For
	                    // example, a lock of 500 against a PropertyValue of 300 removes it.
	                    if (content.lockCondition.propertyValue > PropertyValue)
	                    {
	                        removeDueToPVLock = true;
	                    }

	                    List<int> requiredItems = content.lockCondition.dependentItems;

	                    // An empty dependentItems list imposes no requirement. Otherwise the first
	                    // dependent item the player does not own marks the product, and the loop
	                    // stops there.
	                    if (requiredItems.Count > 0)
	                    {
	                        for (int j = 0; j < requiredItems.Count; ++j)
	                        {
	                            int requiredItemID = requiredItems[j];
	                            if (!playerInventory.Contains(requiredItemID))
	                            {
	                                removeDueToMissingReq = true;
	                                break;
	                            }
	                        }
	                    }
	                }

	                
	            }

	            // Any one of these flags removes the product from the working list.
	            if (validCatalogID || removeDueToPVLock || removeDueToMissingReq || catalogId == -1 || inPlayerInv)
	            {
	                purchaseableDecorators.RemoveAt(i);
	            }
	        }

	        // Survivors are added in product-list order. The catalog id is converted again from
	        // the product id.
	        for (int i = 0; i < purchaseableDecorators.Count; ++i)
	        {
				int catalogID = App.Purchases.ADProductConfig.UniqueProductIDToCatalogID(purchaseableDecorators[i].uniqueProductID);

	            // This is called before the Add, and the list was cleared at the start, so only
	            // the other lists, starter items, previewedItems and newItems decide whether the
	            // item qualifies.
	            AddItemToNewItemsIfQualifies(catalogID);

	            purchaseableInventory.Add(catalogID);
	        }
	    }

	    /// <summary>
	    /// Appends the id to newItems only if it is not a starter item, is in none of the player,
	    /// purchasable or locked lists, has not been previewed, and is not already listed. A null
	    /// starterItems list counts as "not a starter item".
	    /// </summary>
	    public void AddItemToNewItemsIfQualifies(int itemID)
	    {
	        bool itemIsStarterItem = false;

	        List<int> starterItems = StaticGameData.ItemCatalog.starterItems; 
	        if (starterItems!= null)
	        {
	            itemIsStarterItem = starterItems.Contains(itemID);
	        }

	        bool itemIsAquired = false;

	        if(playerInventory.Contains(itemID) || purchaseableInventory.Contains(itemID) || lockedInventory.Contains(itemID))
	        {
	            itemIsAquired = true;
	        }

	        bool itemIsPreviewed = false;

	        if(previewedItems.Contains(itemID))
	        {
	            itemIsPreviewed = true;
	        }

	        if (!itemIsStarterItem && !itemIsAquired && !itemIsPreviewed && !newItems.Contains(itemID))
	        {
	            newItems.Add(itemID);
	        }
	    }

	    /// <summary>
	    /// Removes only the first matching entry. It leaves the locked and purchasable lists alone
	    /// and raises no event.
	    /// </summary>
	    public void InventoryRemove(int itemID)
		{
			playerInventory.Remove(itemID);
		}

		/// <summary>
		/// Clears the inventory so that players don't own any parts.
		/// </summary>
		public void InventoryClear()
		{
			playerInventory.Clear();
	        lockedInventory.Clear(); // should not need to be cleared, but if errors happen adding back to locked inventory, then clear this and lot it will re-fill itself.
		}

	    /// <summary>
	    /// Skips ids that are already locked or owned; it does not check purchaseableInventory. The
	    /// added-item event fires only when the id is actually added.
	    /// </summary>
	    public void AddLockedItem(int itemID)
	    {
	        if(! lockedInventory.Contains(itemID) && !playerInventory.Contains(itemID))
	        {
	            lockedInventory.Add(itemID);
	            if (OnIventoryItemAdded != null)
	            {
	                OnIventoryItemAdded(itemID);
	            }
	        }
	    }

	    /// <summary>
	    /// List.Remove removes at most one occurrence and does nothing when the id is absent.
	    /// </summary>
	    public void RemoveLockedItem(int itemID)
	    {
	        lockedInventory.Remove(itemID);
	    }

	    /// <summary>
	    /// Mirrors AddLockedItem for the purchasable list; it does not check lockedInventory.
	    /// </summary>
	    public void AddPurchaseableItem(int itemID)
	    {
	        if (! purchaseableInventory.Contains(itemID) && !playerInventory.Contains(itemID))
	        {
	            purchaseableInventory.Add(itemID);
	            if (OnIventoryItemAdded != null)
	            {
	                OnIventoryItemAdded(itemID);
	            }
	        }
	    }
	    /// <summary>
	    /// Each starter id goes through InventoryAdd. Already-owned ids are skipped there, and new
	    /// ones leave the locked and purchasable lists. Nothing happens when the catalog is null.
	    /// </summary>
	    public void AddStarterDocoratorItems()
	    {
			ADItemCatalog itemCatalog = StaticGameData.ItemCatalog;

	        if (itemCatalog != null)
	        {
	            List<int> starterItems = itemCatalog.starterItems;

	            for (int i = 0; i < starterItems.Count; ++i)
	            {
	                InventoryAdd(starterItems[i]);
	            }
	        }
	    }

		/// <summary>
		/// Saves Progress Data to backend
		/// </summary>
		public void SaveDataToPlayFab()
		{
			// Count total levels.
			int totalLevels = StaticGameData.roomMetadata.TotalLevels();

			// Allocate the score byte arrays
			byte[] scoresArray = new byte[totalLevels * 2];
			// scoresArray has two bytes per global level and starsArray one byte per level. Levels
			// with no progress entry stay 0 in both arrays.
			byte[] starsArray = new byte[totalLevels];

			

			foreach (var entry in levelProgress)
			{
				// The string progress key is converted to the global level index that positions
				// the level in both arrays.
				int globalIdx = StaticGameData.GetGlobalLevelIndexFromProgressKey(entry.Key);

				// Avoid problems with negative indices (these could conceivably be generated by a bug.)
				if (globalIdx >= 0 && globalIdx < totalLevels)
				{
					int score = entry.Value.score;

					byte[] scoreBytes = System.BitConverter.GetBytes(score);

					// Only the first two bytes from BitConverter are kept; on a little-endian
					// platform these are the low 16 bits. For example, score 1234 (0x04D2) stores
					// 0xD2 then 0x04 at 2i and 2i+1.
					scoresArray[globalIdx * 2] = scoreBytes[0];
					scoresArray[globalIdx * 2 + 1] = scoreBytes[1];

					// Pack the stars data chips into the lower 4 bits of the short.
					byte starBaseData = 0;
					
					// Add 1 to the star value to avoid 0/false problems on unbox if no data saved.
					starBaseData = (byte) (entry.Value.numStars + 1);

					// Density: 16
					// Only set this bit if the level has a key
					if (entry.Value.key)
	                {
						// Worked example: 3 stars with a key gives 3 + 1 + 16 = 20, and 0 stars
						// without a key gives 1. A byte of 0 therefore means no saved entry.
						starBaseData += 16;
					} 

					starsArray[globalIdx] = starBaseData;
				}
			}

			// Encode the arrays
			string scoresString = Convert.ToBase64String(scoresArray);
			// Base64 makes both byte arrays safe to send as text.
			string starsString = Convert.ToBase64String(starsArray);

			// Each entry becomes "Type=count" using the enum name, joined by "+", for example
			// "Joker=2+Super=0". The unlocked string below uses bool text, such as "Joker=True".
			string boosterInventoryString = string.Join("+", (boosterInventory.Select(kv => kv.Key + "=" + kv.Value)).ToArray());

			string unlockedBoosterString = string.Join("+", (unlockedBoosters.Select(kv => kv.Key + "=" + kv.Value)).ToArray());



			// Save the "hot" data immediately well off any local storage.
			Backend.BackEndController.SaveBasicGameData(scoresString, starsString, scAmount, hcAmount, boosterInventoryString, unlockedBoosterString, totalLevelsCompleted);

			// HashSet enumeration order is not defined, so the order of claimed ids in this string
			// can vary between saves.
			string claimedRewardString = string.Join("+", (claimedRewards.Select(x => x.ToString())).ToArray());

			string playerInventoryString = string.Join("+", (playerInventory.Select(x => x.ToString())).ToArray());

			string previewedItemsString = string.Join("+", (previewedItems.Select(x => x.ToString())).ToArray());

	        // When no streak is active, an empty string is sent in its place.
	        string streakString;

	        if (currentStreakInfo != null)
	        {
	            streakString = currentStreakInfo.Serialize();
	        }
	        else
	        {
	            streakString = string.Empty;
	        }

			Backend.BackEndController.SaveMetaGameData(claimedRewardString, playerInventoryString, previewedItemsString, propertyValue, streakString);
		}

		/// <summary>
		/// Calls the Backend to load basic data from PlayFab
		/// </summary>
		public static void LoadDataFromPlayFab()
	    {
	        // Static method: it flags StaticGameData.CurrentProgressData, not a chosen instance,
	        // before the backend load is requested.
	        StaticGameData.CurrentProgressData.recentlyReset = true;
	        Backend.BackEndController.LoadBasicGameData();
	    }

		/// <summary>
		/// Cheesy serialization that undoes what deserialize does.
		/// </summary>
		/// <returns>The serialized JSON.</returns>
		public string Serialize()
		{
			// Deserialize is the inverse of this method. Level progress is keyed by global index,
			// booster dictionaries are keyed by enum, and fixed-position lists are used for house
			// data.
			Dictionary<string, object> data = new Dictionary<string, object>();
			
			// Encode the level progress divctionary
			{
				// The ints are actually a global level index
				int globalGameIdx;
				
				Dictionary<string, object> levelProgressDict = new Dictionary<string, object>();
				
				foreach (KeyValuePair<string, LevelProgressData> pair in levelProgress)
				{
					globalGameIdx = StaticGameData.GetGlobalLevelIndexFromProgressKey(pair.Key);
					
					// Keys are written as global index strings and mapped back with
					// GetLevelProgressKey on load. Dictionary.Add throws if two progress keys
					// yield the same index.
					levelProgressDict.Add(globalGameIdx.ToString(), pair.Value.ToDict());
				}
				
				data["levelProgress"] = levelProgressDict;
			}

			// Encode the level attempts dictionary
			{
				// The copies put plain int-keyed dictionaries into the JSON tree. Deserialize
				// reads their keys back with int.Parse.
				Dictionary<int, int> levelAttemptsDict = new Dictionary<int, int>();
				
				foreach (KeyValuePair<int, int> pair in levelAttempts)
				{
					levelAttemptsDict.Add(pair.Key, pair.Value);
				}
				
				data["levelAttempts"] = levelAttemptsDict;
			}

			// Encode the hint triggers dictionary
			{
				Dictionary<int, int> hintTriggersDict = new Dictionary<int, int>();
				
				foreach (KeyValuePair<int, int> pair in hintTriggers)
				{
					hintTriggersDict.Add(pair.Key, pair.Value);
				}
				
				data["hintTriggers"] = hintTriggersDict;
			}
			

	        // Recomputing the count here also updates the field, so the saved value matches the
	        // current progress.
	        totalLevelsCompleted = GetTotalLevelsCompleted();
			data.Add("totalLevelsCompleted", totalLevelsCompleted);

	        data.Add("gameRated", gameRated);
	        data.Add("dontAskForRateFlag", dontAskForRateFlag);
	        data.Add("lastGameRunRateAsked", lastGameRunRateAsked);
	        data.Add("lastLevelRateAsked", lastLevelRateAsked);
	        data.Add("gameRunCount", gameRunCount);

			data.Add("lastPlayedLevelIdx", lastPlayedLevelIdx);
	        data.Add("extraEnergySlots", extraEnergySlots);
	        data.Add("goldenHeartStepsFilled", goldenHeartStepsFilled);

	        Debug.Log("Adding infiniteLivesTriggerTimeStamp: " + infiniteLivesTriggerTimeStamp);
	        data.Add("infiniteLivesTriggerTimeStamp", infiniteLivesTriggerTimeStamp);

	        data.Add("scAmount", scAmount);
	        data.Add("scEarnedDelta", scEarnedDelta);
	        data.Add("scSpentDelta", scSpentDelta);

	        data.Add("hcAmount", hcAmount);
	        data.Add("hcEarnedDelta", hcEarnedDelta);
	        data.Add("hcSpentDelta", hcSpentDelta);

	        // The JSON key "giftTickets" differs from the field name; Deserialize reads the same
	        // key.
	        data.Add("giftTickets", GiftTicketsAmount);

			{
				// Deserialize reads the booster keys back with Enum.Parse and the values with
				// int.Parse or bool.Parse.
				Dictionary<BoosterType, int> dict1 = new Dictionary<BoosterType, int>();
				foreach(KeyValuePair<BoosterType, int> pair in boosterInventory)
				{
					dict1.Add(pair.Key, pair.Value);
				}
				data["boosterInventory"] = dict1;
			}

			{
				Dictionary<BoosterType, bool> unlockedDict = new Dictionary<BoosterType, bool> ();
				foreach(KeyValuePair<BoosterType, bool> pair in unlockedBoosters)
				{
					unlockedDict.Add(pair.Key, pair.Value);
				}
				data["unlockedBoosters"] = unlockedDict;
			}

			List<int> pendingRewardList = new List<int>();
			foreach (int pendingReward in pendingRewards)
			{
				pendingRewardList.Add(pendingReward);
			}
			data.Add("pendingRewards", pendingRewardList);

	        if(currentStreakInfo != null)
	        {
	            // When there is no streak, the key is omitted, and Deserialize then leaves
	            // currentStreakInfo null.
	            data.Add("currentStreak", currentStreakInfo.ToDict());
	        }

			data.Add("claimedRewards", claimedRewards.ToList ());
			
			List<object> localNotificationList = new List<object>();
			// Each notification becomes its own dictionary; Deserialize reads timestamp,
			// notificationType, message and id from it.
			foreach (NotificationsScheduler.LocalNotificationInfo lni in localNotifications)
			{
				localNotificationList.Add(lni.ToDict());
			}
			data.Add("localNotifications", localNotificationList);

			// Record the list of purchased parts, converting to a simple list of ints (2 base table)
			data.Add("playerInventory", playerInventory);
			data.Add("previewedItems", previewedItems);

	        // Store the house data.
			List<int> houseData = new List<int>();

			// House fields are written in a fixed order (level, color, wall, ornament, door,
			// windows, roof, flag), and Deserialize reads them back by position. With no house
			// data, an empty list is written.
			if (PopulateNeighborhood.myHouseData != null)
			{
				houseData.Add(PopulateNeighborhood.myHouseData.level);
				houseData.Add(PopulateNeighborhood.myHouseData.color);
				houseData.Add(PopulateNeighborhood.myHouseData.wall);
				houseData.Add(PopulateNeighborhood.myHouseData.ornament);
				houseData.Add(PopulateNeighborhood.myHouseData.door);
				houseData.Add(PopulateNeighborhood.myHouseData.windows);
				houseData.Add(PopulateNeighborhood.myHouseData.roof);
				houseData.Add(PopulateNeighborhood.myHouseData.flag);
	        }

			data.Add("houseData", houseData);

			data.Add("propertyValue", propertyValue);
			data.Add("newHouseParts", newHouseParts);

			data.Add("lastLoginId", lastLoginId);

			// The whole tree goes through the MiniJSON serializer in one call.
			string serializeData = Json.Serialize(data);

			return serializeData;
		}

		/// <summary>
		/// Deserialize the specified jsonString into a usable progress data struct.
		/// </summary>
		/// <param name="jsonString">serialized progress data.</param>
		public static PlayerProgressData Deserialize (string jsonString)
		{
			// Load the rooms so we can use a method to generate the level keys from a number.
			StaticGameData.LoadRoomsFromUniverse(null);

			// Room data is loaded before this check, so even an empty input leaves rooms loaded.
			// Null or empty text yields an instance with every field at its default.
			if (jsonString == null || jsonString.Length == 0)
			{
				return new PlayerProgressData();
			}

			Dictionary<string, object> data = Json.Deserialize(jsonString) as Dictionary<string, object>;
			
			PlayerProgressData progData = new PlayerProgressData();


			if (data.ContainsKey("levelProgress"))
			{
				Dictionary<string, object> levelProgressDicts = data["levelProgress"] as Dictionary<string, object>;
	            
				foreach (KeyValuePair<string, object> levelDict in levelProgressDicts)
				{
	                var idstr = levelDict.Key;
	                // Keys are global level indices. Entries whose index maps to a null progress
	                // key are dropped.
	                int intId = System.Convert.ToInt32 (idstr);
	                string strKey = StaticGameData.GetLevelProgressKey(intId);
						
					if (strKey != null)
					{
						progData.levelProgress.Add(strKey, LevelProgressData.FromDict(levelDict.Value as Dictionary<string, object>));
					}
				}
	        }

			if (data.ContainsKey("levelAttempts"))
			{
				Dictionary<string, object> levelAttemptsDict = data["levelAttempts"] as Dictionary<string, object>;
	            
				foreach (KeyValuePair<string, object> levelDict in levelAttemptsDict)
				{
					// Keys and values are parsed from text, because the JSON parser returns object
					// keys as strings and numbers boxed.
					progData.levelAttempts.Add(int.Parse(levelDict.Key), int.Parse(levelDict.Value.ToString()));
				}
			}

			if (data.ContainsKey("hintTriggers"))
			{
				Dictionary<string, object> hintTriggersDict = data["hintTriggers"] as Dictionary<string, object>;
	            
				foreach (KeyValuePair<string, object> hintDict in hintTriggersDict)
				{
					progData.hintTriggers.Add(int.Parse(hintDict.Key), int.Parse(hintDict.Value.ToString()));
				}
			}

			
	        // Missing keys fall back to false or 0 through the helpers below.
	        progData.gameRated                  = GetBool(data, "gameRated");
	        progData.dontAskForRateFlag         = GetBool(data, "dontAskForRateFlag");
	        progData.lastGameRunRateAsked       = GetInt(data, "lastGameRunRateAsked");
	        progData.lastLevelRateAsked         = GetInt(data, "lastLevelRateAsked");
	        progData.gameRunCount               = GetInt(data, "gameRunCount");

			progData.totalLevelsCompleted = GetInt (data, "totalLevelsCompleted");
	        progData.lastPlayedLevelIdx = GetInt(data, "lastPlayedLevelIdx");
	        // Assigned to the backing fields, which bypasses the property setters' events and the
	        // golden heart clamp.
	        progData.extraEnergySlots = GetInt(data, "extraEnergySlots");
	        progData.goldenHeartStepsFilled = GetInt(data, "goldenHeartStepsFilled");

	        if (data.ContainsKey("infiniteLivesTriggerTimeStamp"))
	        {
	            System.Object infiniteLivesExpiry = data["infiniteLivesTriggerTimeStamp"];
	            if (infiniteLivesExpiry != null)
	                progData.infiniteLivesTriggerTimeStamp = long.Parse(infiniteLivesExpiry.ToString());
	        }

	        progData.scAmount = GetInt(data, "scAmount");
	        progData.scEarnedDelta = GetLong(data, "scEarnedDelta");
	        progData.scSpentDelta = GetLong(data, "scSpentDelta");

	        progData.hcAmount = GetInt(data, "hcAmount");
	        progData.hcEarnedDelta = GetLong(data, "hcEarnedDelta");
	        progData.hcSpentDelta = GetInt(data, "hcSpentDelta");
	        progData.GiftTicketsAmount = GetInt(data, "giftTickets");

			// Booster data is read only when both dictionaries exist. If either is missing, both
			// are rebuilt by ResetBoosterInventory.
			if (data.ContainsKey("boosterInventory") && data.ContainsKey("unlockedBoosters"))
			{
				Dictionary<string, object> boosterInventory = data["boosterInventory"] as Dictionary<string, object>;
				foreach (KeyValuePair<string, object> pair in boosterInventory)
				{
					progData.boosterInventory.Add((BoosterType)Enum.Parse(typeof(BoosterType), pair.Key), int.Parse(pair.Value.ToString()));
				}
				
				Dictionary<string, object> unlockedBoosters = data["unlockedBoosters"] as Dictionary<string, object>;
				foreach (KeyValuePair<string, object> pair in unlockedBoosters)
				{
					progData.unlockedBoosters.Add((BoosterType)Enum.Parse(typeof(BoosterType), pair.Key), bool.Parse(pair.Value.ToString()));
				}
			}
			else
			{
				// Error occurred when trying to give players the booster inventory, so they can't complete as they lock out the boosters.
				// Providing fix here in-case this happens.
				BoosterController.ResetBoosterInventory(progData);
			}

			if (data.ContainsKey("pendingRewards"))
			{
				List<object> pendingRewards = data["pendingRewards"] as List<object>;
				if (pendingRewards != null)
				{
					foreach (object pendingReward in pendingRewards)
					{
						int id = int.Parse(pendingReward.ToString());
						// AddPendingReward ignores duplicates, and AddClaimedReward below also
						// drops negative ids.
						progData.AddPendingReward(id);
					}
				}
			}

			if (data.ContainsKey("claimedRewards"))
			{
				List<object> claimedRewards = data["claimedRewards"] as List<object>;
				if (claimedRewards != null)
				{
					foreach (object claimedReward in claimedRewards)
					{
						int id = int.Parse(claimedReward.ToString());
						progData.AddClaimedReward(id);
					}
				}
			}

	        if (data.ContainsKey("currentStreak"))
	        {
	            System.Object streakObj = data["currentStreak"];
	            Dictionary<string, object> streakDict = streakObj as Dictionary<string, object>;

	            // Missing fields default to streakIndex -1, progress 0 and firstExperience false.
	            // roomName becomes null if the stored value is not a string.
	            progData.currentStreakInfo = new WinningStreakInfo
	            {
	                roomName = streakDict["roomName"] as string,
	                streakIndex = GetInt(streakDict, "streakIndex", -1),
	                streakProgress = GetInt(streakDict, "streakProgress", 0),
	                firstExperience = GetBool(streakDict, "firstExperience", false)
	            };
	        }

			if (data.ContainsKey("localNotifications"))
			{
				List<object> localNotifications = data["localNotifications"] as List<object>;
				if (localNotifications != null)
				{
					foreach (object lno in localNotifications)
					{
						Dictionary<string, object> lnoDict = lno as Dictionary<string, object>;
						// Timestamps are parsed from text with DateTime.Parse. A missing
						// notificationType becomes -1 before the cast.
						progData.AddLocalNotification(new NotificationsScheduler.LocalNotificationInfo
						{
							timestamp = DateTime.Parse(lnoDict["timestamp"] as string),
							notificationType = (NotificationsScheduler.LocalNotificationType)GetInt(lnoDict, "notificationType", -1),
							message = lnoDict["message"] as string,
							id = lnoDict["id"] as string
						});
					}
				}
			}

			if (data.ContainsKey ("playerInventory"))
			{
				List<object> purchasedItems = data["playerInventory"] as List<object>;
				if (purchasedItems != null)
				{
					foreach (object itemID in purchasedItems)
					{
						int intID = int.Parse(itemID.ToString());
						// InventoryAdd also strips the id from the locked and purchasable lists,
						// which are still empty at this point in loading.
						progData.InventoryAdd(intID);
					}
				}
			}

			if (data.ContainsKey("previewedItems"))
			{
				List<object> previewedItems = data["previewedItems"] as List<object>;
				if (previewedItems != null)
				{
					foreach (object itemID in previewedItems)
					{
						int intID = int.Parse(itemID.ToString());
						// Added directly, so duplicates in the stored list are kept.
						progData.previewedItems.Add(intID);
					}
				}
			}

	        // House data is written to the static PopulateNeighborhood.myHouseData, not to
	        // progData, and that object is created if null. The seven main fields need at least
	        // seven entries and the flag needs an eighth; shorter lists only create the object.
	        if (data.ContainsKey("houseData"))
	        {
	            List<object> houseData = data["houseData"] as List<object>;

	            if (houseData != null)
	            {

	                if(PopulateNeighborhood.myHouseData == null)
	                {
	                    PopulateNeighborhood.myHouseData = new HouseData();
	                }

	                if(houseData.Count >= 7)
	                {
	                    PopulateNeighborhood.myHouseData.level = int.Parse(houseData[0].ToString());
	                    PopulateNeighborhood.myHouseData.color = int.Parse(houseData[1].ToString());
	                    PopulateNeighborhood.myHouseData.wall = int.Parse(houseData[2].ToString());
	                    PopulateNeighborhood.myHouseData.ornament = int.Parse(houseData[3].ToString());
	                    PopulateNeighborhood.myHouseData.door = int.Parse(houseData[4].ToString());
	                    PopulateNeighborhood.myHouseData.windows = int.Parse(houseData[5].ToString());
	                    PopulateNeighborhood.myHouseData.roof = int.Parse(houseData[6].ToString());

						// When social player info exists, it is pointed at the same house object
						// after each update.
						if (Game.Social.FriendsManager.Instance.playerFbInfo != null)
						{
							Game.Social.FriendsManager.Instance.playerFbInfo.HouseInfo = PopulateNeighborhood.myHouseData;
						}
					}

					if(houseData.Count >= 8)
	                {
	                    PopulateNeighborhood.myHouseData.flag = int.Parse(houseData[7].ToString());

						if (Game.Social.FriendsManager.Instance.playerFbInfo != null)
						{
							Game.Social.FriendsManager.Instance.playerFbInfo.HouseInfo = PopulateNeighborhood.myHouseData;
						}
					}
	            }
	        }

			//PropertyValue
			if (data.ContainsKey("propertyValue"))
			{
				// Only overwritten when the key exists, so the initial property value survives
				// older data.
				progData.propertyValue = GetInt(data, "propertyValue");
			}

			if(data.ContainsKey("newHouseParts"))
			{
				List<object> newParts = data["newHouseParts"] as List<object>;
				if (newParts != null)
				{
					foreach (object item in newParts)
					{
						int intId = int.Parse(item.ToString());
						progData.newHouseParts.Add(intId);
					}
				}
			}

			if (data.ContainsKey("lastLoginId"))
			{
				progData.lastLoginId = data["lastLoginId"] as string;
			}

			return progData;
		}
		
		// Some convenience methods to unbox integer values from the JSON data.
		private static int GetInt(Dictionary<string, object> dict, string key, int defaultValue = 0)
		{
			object val = null;
			if (dict.TryGetValue(key, out val))
			{
				return int.Parse(val.ToString());
			}
			return defaultValue;
		}

		// Some convenience methods to unbox integer values from the JSON data.
		private static long GetLong(Dictionary<string, object> dict, string key, long defaultValue = 0)
		{
			object val = null;
			if (dict.TryGetValue(key, out val))
			{
				return long.Parse(val.ToString());
			}
			return defaultValue;
		}
		// Some convenience methods to unbox integer values from the JSON data.
		private static bool GetBool(Dictionary<string, object> dict, string key, bool defaultValue = false)
		{
			object val = null;
			if (dict.TryGetValue(key, out val))
			{
				return bool.Parse(val.ToString());
			}

			return defaultValue;
		}

		/// <summary>
		/// Static, so the flag is shared by every instance.
		/// </summary>
		public static bool dataIsLoaded = false;

		/// <summary>
		/// Keeps pendingRewards free of duplicates. The Contains check makes this a linear scan.
		/// </summary>
		public void AddPendingReward(int rewardID)
		{
			if (!pendingRewards.Contains(rewardID))
			{
				pendingRewards.Add(rewardID);
			}
		}
		
		/// <summary>
		/// Removes the reward if present; an absent id is ignored.
		/// </summary>
		public void RemovePendingReward(int rewardID)
		{
			if (pendingRewards.Contains(rewardID))
			{
				pendingRewards.Remove(rewardID);
			}
		}

		/// <summary>
		/// Uses the notification type's equality to detect an entry that is already stored.
		/// </summary>
		public void AddLocalNotification(NotificationsScheduler.LocalNotificationInfo localNotificationInfo)
		{
			if (!localNotifications.Contains(localNotificationInfo))
			{
				localNotifications.Add(localNotificationInfo);
			}
		}
		
		public void RemoveLocalNotification(NotificationsScheduler.LocalNotificationInfo localNotificationInfo)
		{
			if (localNotifications.Contains(localNotificationInfo))
			{
				localNotifications.Remove(localNotificationInfo);
			}
		}

	    /**
	     * Checks for breaks in the player's current streak based on the new level index.
	     * @return true if the player is still active in the streak.
	     * @return false if there is no active streak, or if the user does not align with anŷthing in the active streak
	     */
	    public bool CheckForStreakBreaks(int globalLvlIdx)
	    {
			RoomSequence room = StaticGameData.roomMetadata.GetRoomForGlobalLevelIdx(globalLvlIdx);
			RoomMetadata.LevelAttributes attr = StaticGameData.roomMetadata.GetLevelAttributes(globalLvlIdx);

			return CheckForStreakBreaks(room.name, attr.localIdx);
		}

		/**
		 * Checks for breaks in the player's current streak based on the new room name and level's local index.
		 * @return true if the player is still active in the streak.
		 * @return false if there is no active streak, or if the user does not align with anŷthing in the active streak
		 */
		public bool CheckForStreakBreaks(string roomName, int levelIndex)
		{
	        // roomMap throws for an unknown room name, even when no streak is active.
	        RoomSequence room = StaticGameData.roomMetadata.roomMap[roomName];
	        if (currentStreakInfo != null)
	        {
	            WinningStreakInfo winningStreak = currentStreakInfo;

	            Debug.Log("Current Streak Progress: " + winningStreak.streakProgress);
	            int streakIndex = currentStreakInfo.streakIndex;
	            WinningStreak streak = GetCurrentStreak();
	            Debug.Log("Start index on map: " + streak.GetStartIndexOnMap());
	            Debug.Log("Streak progress: " + winningStreak.streakProgress);
	            Debug.Log("Level index: " + levelIndex);

	            // Returns true when levelIndex is not the next level of the streak. For example,
	            // with a start of 4 and progress 2, the expected level is 6: level 6 returns false
	            // and level 7 returns true.
	            return (streak.GetStartIndexOnMap() + winningStreak.streakProgress != levelIndex);
	        }

	        // With no active streak, this returns false.
	        return false;
	    }

	    /**
	     * Looks to see if a winning streak can be initiated from this rooms level index
	     * @param roomName The name of the room to check
	     * @param levelIndex The index to look for a streak at
	     */
	    public bool TryInitiateStreak(int globalLvlIdx)
	    {
	        RoomSequence room = StaticGameData.roomMetadata.GetRoomForGlobalLevelIdx(globalLvlIdx);
			RoomMetadata.LevelAttributes attr = StaticGameData.roomMetadata.GetLevelAttributes(globalLvlIdx);
	        if (currentStreakInfo == null)
	        {
	            Debug.Log("No active streak");
	            for (int i = 0; i < room.streaks.Count; ++i)
	            {
	                WinningStreak events = room.streaks[i];

	                if (events.GetStartIndexOnMap() == attr.localIdx)
	                {
	                    WinningStreakInfo newStreak = new WinningStreakInfo()
	                    {
	                        roomName = room.name,
	                        streakIndex = i
	                    };
	                    ADReward streakReward = ADRewardManager.Get().GetStreakReward(newStreak.roomName, newStreak.streakIndex);
	                    bool rewardPendingOrEarned = false;

	                    // Ensure we can give this reward.
	                    if (streakReward != null)
	                    {
	                        rewardPendingOrEarned = RewardIsPendingOrEarned(streakReward.rewardID);
	                    }

	                    if (!rewardPendingOrEarned)
	                    {
	                        // The new streak is saved immediately, and the method returns on the
	                        // first usable match. A match whose reward is already earned lets the
	                        // scan continue to later streaks.
	                        currentStreakInfo = newStreak;
							StaticGameData.SaveProgressDataToFile();
	                        return true;
	                    }
	                }
	            }
	        }

	        return false;
	    }

	    /// <summary>
	    /// Clears the active streak and saves to file immediately.
	    /// </summary>
	    public void DiscardCurrentStreak()
	    {
	        currentStreakInfo = null;
			StaticGameData.SaveProgressDataToFile();
		}

	    public bool IsCurrentStreakCompleted()
	    {
	        if (currentStreakInfo == null)
	            return false;

	        RoomSequence room = StaticGameData.roomMetadata.roomMap[currentStreakInfo.roomName];
	        WinningStreak current = room.streaks[currentStreakInfo.streakIndex];

	        // Complete when progress reaches one past the end. For example, with a start of 3 and
	        // an end of 5, progress 3 gives 6 == 6.
	        return current.streakStart + currentStreakInfo.streakProgress == current.streakEnd + 1;
	    }

	    /// <summary>
	    /// Returns true when the streak's reward id is claimed or pending. A streak with no reward
	    /// also returns true, after logging.
	    /// </summary>
	    public bool IsStreakRewardEarned(string roomName, int streakIndex)
	    {
	        string key = WinningStreakInfo.GetStringKey(roomName, streakIndex);
	        ADReward reward = ADRewardManager.Get().GetStreakReward(roomName, streakIndex);
	        
	        if (reward != null)
	        {
	            int rewardId = reward.rewardID;
	            bool isClaimed = claimedRewards.Contains(rewardId);
	            bool isPending = pendingRewards.Contains(rewardId);
	            return isClaimed || isPending;
	        }
	        else
	        {
	            Debug.Log("Streak " + streakIndex + " for room " + roomName + " not found!");
	            return true;
	        }
	    }
	    public bool RewardIsPendingOrEarned(int rewardID)
	    {
	        return claimedRewards.Contains(rewardID) || pendingRewards.Contains(rewardID);
	    }

		/// <summary>
		/// Negative ids are ignored, and the Contains check keeps the set unchanged for repeat ids.
		/// </summary>
		public void AddClaimedReward(int rewardID)
		{
			if (rewardID < 0)
			{
				return;
			}

			if (! claimedRewards.Contains(rewardID))
			{
				claimedRewards.Add(rewardID);
			}
		}

		/// <summary>
		/// True while any reward is still waiting to be claimed.
		/// </summary>
		public bool HavePendingRewards
		{
			get { return pendingRewards.Count > 0; }
		}

	    /// <summary>
	    /// Requires currentStreakInfo to be non-null; CheckForStreakBreaks calls this only after
	    /// its null check.
	    /// </summary>
	    public WinningStreak GetCurrentStreak()
	    {
	        RoomSequence streakRoom = StaticGameData.roomMetadata.roomMap[currentStreakInfo.roomName];
	        WinningStreak streak = streakRoom.streaks[currentStreakInfo.streakIndex];
	        return streak;
	    }

	    /// <summary>
	    /// Adds amount with no lower bound, so a negative amount can push the count below zero. It
	    /// then raises the change event and reports the gain to stats with the same amount.
	    /// </summary>
	    public void AddBooster(BoosterType boosterType, int amount, BoosterGainSource source)
	    {
	        if( ! boosterInventory.ContainsKey(boosterType))
	        {
	            boosterInventory.Add(boosterType, 0);
	        }

	        boosterInventory[boosterType] += amount;

	        if(OnBoosterInventoryChanged != null)
	        {
	            OnBoosterInventoryChanged();
	        }

	        PlayerStatsController.Get().OnPPUGained(amount, boosterType, source);
	    }

	    /// <summary>
	    /// Reading has a side effect: a missing type gets a zero entry, which then appears in saved
	    /// booster data.
	    /// </summary>
	    public int GetBoosterAmount(BoosterType boosterType)
	    {
	        if (!boosterInventory.ContainsKey(boosterType))
	        {
	            boosterInventory.Add(boosterType, 0);
	        }

	        return boosterInventory[boosterType];
	    }

	    /// <summary>
	    /// Consumes one booster, with a floor of 0. TrainChanger, Joker and Super uses are reported
	    /// to stats even when the count was already 0.
	    /// </summary>
	    public void RemoveBooster(BoosterType boosterType)
	    {
	        if (boosterInventory.ContainsKey(boosterType))
	        {
	            int currrentVal = boosterInventory[boosterType];
	            int postVal = Mathf.Max(0, currrentVal - 1);
	            int change = postVal - currrentVal;



	            Dictionary<BoosterType, ConsumableUseType> typeMapping = new Dictionary<BoosterType, ConsumableUseType>();
	            typeMapping.Add(BoosterType.TrainChanger, ConsumableUseType.Swapper);
	            typeMapping.Add(BoosterType.Joker, ConsumableUseType.Joker);
	            typeMapping.Add(BoosterType.Super, ConsumableUseType.Super);

	            if(typeMapping.ContainsKey(boosterType))
	            {
	                PlayerStatsController.Get().OnConsumableUsed(typeMapping[boosterType], ConsumableUseContext.InLevel);
	            }

	            boosterInventory[boosterType] = postVal;

	        }

	        // The change event fires even when the type had no entry and nothing changed.
	        if (OnBoosterInventoryChanged != null)
	        {
	            OnBoosterInventoryChanged();
	        }
	    }

	    public void UnlockBooster(BoosterType boosterType)
	    {
	        // Unlock bonuses are given only on the first unlock, when the booster is absent or
	        // stored as false.
	        if(! unlockedBoosters.ContainsKey(boosterType) || ! unlockedBoosters[boosterType])
	        {
	            unlockedBoosters[boosterType] = true;

				// Each progress lock entry for this type grants its bonus, so two matching entries
				// give two grants.
				List<BoosterConfig.BoosterLvlLockPair> progressLocks = StaticGameData.BoosterCfg.progressLocks;
	            for(int i  = 0; i < progressLocks.Count; ++i)
	            {
	                BoosterConfig.BoosterLvlLockPair pair = progressLocks[i];
	                if(pair.boosterType == boosterType)
	                {
	                    AddBooster(boosterType, pair.amountToGiveAfterUnlock, BoosterGainSource.Earned);
	                }
	            }
	        }
	    }

	    /// <summary>
	    /// Sets the balance without touching the deltas and without saving.
	    /// </summary>
	    public void SetSCAmount(int amount)
	    {
	        scAmount = amount;
	    }

	    public int GetSCAmount()
	    {
	        return scAmount;
	    }

	    /// <summary>
	    /// Non-negative amounts count as earned and are reported to stats. Negative amounts lower
	    /// the balance without changing any delta. Both paths save.
	    /// </summary>
	    public void AddSCAmount(int amount, CoinGainSource source)
	    {
	        if(amount >= 0)
	        {
	            scAmount += amount;
	            scEarnedDelta += amount;
	            PlayerStatsController.Get().OnCoinsGained(amount, source);
	        }
	        else
	        {
	            scAmount += amount;
	        }
			StaticGameData.SaveProgressDataToFile();
		}

	    public void RemoveSCAmount(int amount)
	    {
	        // The amount is capped at the balance. For example, removing 80 from 50 spends 50,
	        // leaves 0 and adds 50 to scSpentDelta.
	        if(amount > scAmount)
	        {
	            amount = scAmount;
	        }
	        scSpentDelta += Mathf.Abs(amount);
	        scAmount = scAmount - amount;
			StaticGameData.SaveProgressDataToFile();
		}
		/// <summary>
		/// Checks and spends against StaticGameData.CurrentProgressData, not necessarily this
		/// instance.
		/// </summary>
		public bool TrySpendSC(int amount)
		{
			if (StaticGameData.CurrentProgressData.GetSCAmount() >= amount)
			{
				StaticGameData.CurrentProgressData.RemoveSCAmount(amount);
				return true;
			}
			return false;
		}

	    

	    /// <summary>
	    /// The parameter shadows the field. The result is the given base plus earned minus spent,
	    /// floored at 0: base 100 with earned 30 and spent 50 gives 80, and base 10 gives 0.
	    /// </summary>
	    public int ApplySCDeltas(int scAmount)
	    {
	        
	        return Mathf.Max(0, scAmount + (int)(scEarnedDelta - scSpentDelta));
	    }

	    public void SetHCAmount(int amount)
	    {
	        hcAmount = amount;
	    }

	    public int GetHCAmount()
	    {
	        return hcAmount;
	    }

	    /// <summary>
	    /// Same rules as AddSCAmount, applied to hard currency and reported as a gem gain.
	    /// </summary>
	    public void AddHCAmount(int amount, GemGainSource source)
	    {
	        if(amount >= 0)
	        {
	            hcAmount += amount;
	            hcEarnedDelta += amount;
	            PlayerStatsController.Get().OnGemsGained(amount, source);
	        }
	        else
	        {
	            hcAmount += amount;
	        }
			StaticGameData.SaveProgressDataToFile();
		}

	    /// <summary>
	    /// Same cap as RemoveSCAmount: spending more than the balance empties it and records only
	    /// what was held.
	    /// </summary>
	    public void RemoveHCAmount(int amount)
	    {
	        if(amount > hcAmount)
	        {
	            amount = hcAmount;
	        }
	        hcSpentDelta += Mathf.Abs(amount);
	        hcAmount = hcAmount - amount;
			StaticGameData.SaveProgressDataToFile();
		}

		/// <summary>
		/// Like TrySpendSC, this reads and spends on StaticGameData.CurrentProgressData.
		/// </summary>
		public bool TrySpendHC(int amount)
		{
			if (StaticGameData.CurrentProgressData.GetHCAmount() >= amount)
			{
				StaticGameData.CurrentProgressData.RemoveHCAmount(amount);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same formula as ApplySCDeltas, using the hard currency deltas.
		/// </summary>
		public int ApplyHCDeltas(int hcAmount)
	    {
	        return Mathf.Max(0, hcAmount + (int)(hcEarnedDelta - hcSpentDelta));
	    }

	    /// <summary>
	    /// Zeroes all four deltas, then saves through SaveProgressDataToFileONLY rather than
	    /// SaveProgressDataToFile.
	    /// </summary>
	    public void ResetCurrencyConsumptionDeltas()
	    {
	        scSpentDelta = 0;
	        scEarnedDelta = 0;
	        hcEarnedDelta = 0;
	        hcSpentDelta = 0;
			StaticGameData.SaveProgressDataToFileONLY();
		}

	    /// <summary>
	    /// Only non-negative amounts raise OnGiftTicketAcquired. Negative amounts just lower the
	    /// count. Both paths save.
	    /// </summary>
	    public void AddGiftTicketsAmout(int amount)
	    {
	        if (amount >= 0)
	        {
	            giftTicketsAmount += amount;
	            if(OnGiftTicketAcquired != null)
	            {
	                OnGiftTicketAcquired();
	            }
	        }
	        else
	        {
	            giftTicketsAmount += amount;
	        }
	        StaticGameData.SaveProgressDataToFile();
	    }
		/// <summary>
		/// Gets the total number of keys earned.
		/// </summary>
		/// <returns>The total keys.</returns>
		public int GetTotalKeysEarned()
		{
			// Counts the levels flagged with a key in StaticGameData.CurrentProgressData, not in
			// this instance.
			int keys = 0;

			// count  up the keys earned by traversing the level progress dictionary.
			Dictionary<string, LevelProgressData> lpd = StaticGameData.CurrentProgressData.levelProgress;

			foreach (var entry in lpd)
			{
				if (entry.Value.key)
				{
					keys++;
				}
			}

			return keys;
		}

		/// <summary>
		/// Gets the total number of stars earned.
		/// </summary>
		/// <returns>The total number of stars earned.</returns>
		public int GetTotalStarsEarned()
		{
			int stars = 0;

			// count  up the stars earned by traversing the level progress dictionary.
			Dictionary<string, LevelProgressData> lpd = StaticGameData.CurrentProgressData.levelProgress;
			
			foreach (var entry in lpd)
			{
				// Entries with zero or negative star counts add nothing.
				if (entry.Value.numStars > 0)
				{
					stars += entry.Value.numStars;
				}
			}
			
			return stars;
		}

		/// <summary>
		/// DEBUG helper that allows you to set the star count manually
		/// </summary>
		/// <param name="newStarCount">New star count.</param>
		public void DEBUGSetStarCount(int newStarCount)
		{
			Dictionary<string, LevelProgressData> lpd = StaticGameData.CurrentProgressData.levelProgress;

			int levelsCount = lpd.Count();

			// Index 0 is skipped, and each later level takes up to 3 stars from the budget. For
			// example, 7 gives levels 1 and 2 three stars each, level 3 one star, and the rest 0
			// with score 0.
			for (int i = 0; i < levelsCount; ++i)
			{
				if (i == 0)
					continue;

				string lvlKey = StaticGameData.GetLevelProgressKey(i);
				LevelProgressData lvlData = lpd[lvlKey];

				if (newStarCount <= 0)
				{
					lvlData.numStars = 0;
					lvlData.score = 0;
				}
				else
				{
					lvlData.numStars = newStarCount < 3 ? newStarCount : 3;
					lvlData.score = 1;
					newStarCount -= 3;
				}
			}
		}

	    /// <summary>
	    /// Counts from global index 0 upward while each level's score is positive, stopping at the
	    /// first level that is not. For example, scores 10, 5, 0, 8 give 2. The loop bound is the
	    /// dictionary's entry count.
	    /// </summary>
	    public int GetTotalLevelsCompleted()
	    {
	        int totalLevelsCompleted = 0;
	        Dictionary<string, LevelProgressData> lpd = StaticGameData.CurrentProgressData.levelProgress;
	        for(int i = 0; i < lpd.Count; ++i)
	        {
	            string key = StaticGameData.GetLevelProgressKey(i);

	            if (lpd[key].score > 0)
	            {
	                ++totalLevelsCompleted;
	            }
	            else 
	            {
	                break;
	            }
	        }
	        return totalLevelsCompleted;
	    }

	    /// <summary>
	    /// Adds the delta and notifies listeners with the new total; the locked and purchasable
	    /// lists are not refreshed here.
	    /// </summary>
	    public void UpdatePropertyValue(int delta)
	    {
	        propertyValue += delta;
			if (OnPropertyValueChanged != null)
			{
				OnPropertyValueChanged(propertyValue);
			}
		}

		/// <summary>
		/// Clears both reward collections, so every reward can be earned again.
		/// </summary>
		public void DEBUGResetAllRewards()
		{
			pendingRewards.Clear();
			claimedRewards.Clear();
		}

		public void DEBUGRemoveAllKeys()
		{
			// Clears the key flag on every level of this instance.
			foreach (var entry in levelProgress)
			{
				entry.Value.key = false;
			}
		}
	}
}

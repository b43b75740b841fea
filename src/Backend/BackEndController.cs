/*
 * Connects the game to PlayFab. It logs in by device ID or Facebook, stores progress, meta-game
 * and house data as public key/value user data, fetches friends' data through cloud script, reads
 * catalogs and stores, and validates in-app purchase receipts. A full load is a callback chain:
 * LoadBasicGameData, LoadBasicDataFromPlayfab, RequestMetaGameData,
 * OnMetaGameDataReceivedFromPlayfab, RequestHouseData, then OnHouseDataReceivedFromPlayfab, which
 * raises OnProgressDataLoaded. playFabId is set at login and is the target of every GetUserData
 * request for the player, so login must finish before any load or compare runs. Results go out
 * through static UnityAction fields that callers assign before making the request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Events;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;

using Game;
using Game.Analytics;
using Game.Boosters;
using Game.Social;
using App;

namespace Backend
{
	public static class BackEndController
	{
		/// <summary>
		/// Init copies this into PlayFabSettings.TitleId, and LoginUsingCustomID sends it directly
		/// in its request.
		/// </summary>
		private static string playFabTitleId = "YOUR_PLAYFAB_TITLE_ID";
		/// <summary>
		/// Stays empty until a login callback stores the id PlayFab returns; any request issued
		/// before then carries the empty string.
		/// </summary>
		public static string playFabId = String.Empty;

		/// <summary>
		/// For custom ID login this is raised as soon as the login answers. For Facebook login it
		/// is raised only after the progress comparison has finished.
		/// </summary>
		public static UnityAction OnLoggedIn;
		/// <summary>
		/// Raised when OnHouseDataReceivedFromPlayfab ends a load chain, and directly by
		/// CompareProgressAndLoadFromPlayfab when no reload is needed. LoginUsingFB overwrites it
		/// with a one-shot handler, which replaces any handler already stored here.
		/// </summary>
		public static UnityAction OnProgressDataLoaded;

		/// <summary>
		/// The field is public and the unlink handlers write it directly, so those writes do not
		/// raise OnFacebookLinked. Only writes through the property raise it.
		/// </summary>
		public static bool isFacebookLinked = false;
		public static bool IsFacebookLinked 
		{ 
			get { return isFacebookLinked; }

			// Raises OnFacebookLinked with the new value on every assignment, even when the value
			// has not changed.
			set 
			{
				isFacebookLinked = value;
				if(OnFacebookLinked != null)
				{
					OnFacebookLinked(value);
				}
			}
		}

		/// <summary>
		/// Only ever set to true in this class: by OnLoginCallback, by the Facebook one-shot
		/// handler and by OnProgressDataLoadedAfterCustomIdLogin.
		/// </summary>
		private static bool loggedIn = false;

		public static bool LoggedIn
		{
			get { return loggedIn; }
		}

		public static UnityAction<bool> OnFacebookLinked;
		/// <summary>
		/// OnUnlinkComplete passes true and OnUnlinkError passes false; Init drops any handler
		/// stored here.
		/// </summary>
		public static UnityAction<bool> OnFacebookUnlinked;

		public static UnityAction<List<PlayFab.ClientModels.CatalogItem>> OnGetCatalogItemsSucceeded;
		public static UnityAction OnGetCatalogItemsFailed;

		/// <summary>
		/// The first argument is the store id from the response, so a listener can tell apart
		/// answers to several GetStoreItems calls.
		/// </summary>
		public static UnityAction<string, List<PlayFab.ClientModels.StoreItem>> OnGetStoreItemsSucceeded;
		public static UnityAction OnGetStoreItemsFailed;

		public static UnityAction<Product> OnIAPReceiptValidated;
		/// <summary>
		/// Receives the product definition id, not the Product itself.
		/// </summary>
		public static UnityAction<string> OnIAPReceiptValidationFailed;

		/// <summary>
		/// Call this before any login. LoginUsingFB sends PlayFabSettings.TitleId, so it depends on
		/// the assignment made here.
		/// </summary>
		public static void Init()
		{
			PlayFabSettings.TitleId = playFabTitleId;
			OnFacebookUnlinked = null;
		}
			
		private static void TestDeserialization()
		{
			
			string JSON = "[{\"PlayFabId\":\"0A0A0A0A0A0A0A01\",\"HouseData\":{\"MyHouseLevel\": 0,\"MyHouseColor\": 0,\"MyHouseWall\": 0,\"MyHouseOrnament\": 0,\"MyHouseDoor\": 0,\"MyHouseWindows\": 0}},{\"PlayFabId\":\"0A0A0A0A0A0A0A02\",\"HouseData\":{\"MyHouseLevel\": 0,\"MyHouseColor\": 0,\"MyHouseWall\": 0,\"MyHouseOrnament\": 0,\"MyHouseDoor\": 0,\"MyHouseWindows\": 0}},{\"PlayFabId\":\"0A0A0A0A0A0A0A03\",\"HouseData\":{\"MyHouseLevel\": 0,\"MyHouseColor\": 2,\"MyHouseWall\": 0,\"MyHouseOrnament\": 0,\"MyHouseDoor\": 0,\"MyHouseWindows\": 0}},{\"PlayFabId\":\"0A0A0A0A0A0A0A04\",\"HouseData\":{}},{\"PlayFabId\":\"0A0A0A0A0A0A0A05\",\"HouseData\":{}}]";

			List<LoadHouseDataResultElem> HouseDatas = JsonWrapper.DeserializeObject<List<LoadHouseDataResultElem>>(JSON);
			foreach(LoadHouseDataResultElem LHDRE in HouseDatas)
			{
				Debug.LogError(LHDRE.PlayFabId + ": " + LHDRE.Data.color);
			}
		}

		/// <summary>
		/// Writes the eight MyHouse* keys from PopulateNeighborhood.myHouseData as decimal strings.
		/// OnHouseDataReceivedFromPlayfab reads them back with int.Parse, so each value must stay a
		/// plain integer.
		/// </summary>
		public static void SaveHouseData()
		{
			UpdateUserDataRequest SaveRequest = new UpdateUserDataRequest
			{
				Data = new Dictionary<string, string>
				{
					{"MyHouseLevel", PopulateNeighborhood.myHouseData.level.ToString()},
					{"MyHouseColor", PopulateNeighborhood.myHouseData.color.ToString()},
					{"MyHouseWall", PopulateNeighborhood.myHouseData.wall.ToString()},
					{"MyHouseOrnament", PopulateNeighborhood.myHouseData.ornament.ToString()},
					{"MyHouseDoor", PopulateNeighborhood.myHouseData.door.ToString()},
					{"MyHouseWindows", PopulateNeighborhood.myHouseData.windows.ToString()},
					{"MyHouseRoof", PopulateNeighborhood.myHouseData.roof.ToString()},
					{"MyHouseFlag", PopulateNeighborhood.myHouseData.flag.ToString()}
				}
			};
			// Public permission lets other players read these keys, which the neighbourhood
			// lookups through cloud script depend on.
			SaveRequest.Permission = UserDataPermission.Public;
			PlayFabClientAPI.UpdateUserData(SaveRequest, (UpdateUserDataResult result) => {
				Debug.Log("Successfully updated user data");
			}, (PlayFabError error) => {
			});
		}

		/// <summary>
		/// Runs the cloud script GetHouseDataForPlayers with the list of ids and turns its result
		/// into typed entries. A result that cannot be parsed and a failed request both call
		/// onError. Either callback may be null.
		/// </summary>
		public static void LoadHouseData(List<string> userIds,UnityAction<List<LoadHouseDataResultElem>> onSuccess,UnityAction onError)
		{
			ExecuteCloudScriptRequest GetHouseDataRequest = new ExecuteCloudScriptRequest()
			{
				FunctionName = "GetHouseDataForPlayers",
				FunctionParameter = userIds
			};
			PlayFabClientAPI.ExecuteCloudScript(GetHouseDataRequest, result =>
			{
				Debug.Log(JsonWrapper.SerializeObject(result.FunctionResult));
				// FunctionResult arrives as an untyped parsed object, so it is serialized back to
				// JSON and deserialized as the typed list. A null result from this step is treated
				// as a parse failure.
				List<LoadHouseDataResultElem> Results = JsonWrapper.DeserializeObject<List<LoadHouseDataResultElem>>(JsonWrapper.SerializeObject(result.FunctionResult));
				if(Results == null)
				{
					Debug.LogError("Error parsing backend data with regard to neighbours' houses");
					if(onError != null)
					{
						onError();
					}
					return;
				}
				if(onSuccess != null)
				{	
					onSuccess(Results);
				}
			}, error =>
			{
				if(onError != null)
				{
					onError();
				}
				Debug.LogError(error);
			});
		}

		/// <summary>
		/// Same cloud-script pattern as LoadHouseData. Each returned entry becomes a
		/// ScoreHighlight, keyed by its PlayFabId. A player with no highScores or starsKeys still
		/// gets an entry whose lists keep their defaults. A PlayFabId that appears twice makes
		/// Dictionary.Add throw inside the callback.
		/// </summary>
		public static void LoadBasicProgressData(List<string> userIds, UnityAction<Dictionary<string, FacebookUserInfo.ScoreHighlight>> onSuccess,UnityAction onError)
		{
			ExecuteCloudScriptRequest GetProgressDataRequest = new ExecuteCloudScriptRequest()
			{
				FunctionName = "GetBasicProgressDataForPlayers",

				FunctionParameter = userIds
			};
			PlayFabClientAPI.ExecuteCloudScript(GetProgressDataRequest, result =>
			{
				Debug.Log(JsonWrapper.SerializeObject(result.FunctionResult));
				List<LoudCustomDataResultElem> progressElements = JsonWrapper.DeserializeObject<List<LoudCustomDataResultElem>>(JsonWrapper.SerializeObject(result.FunctionResult));
				if (progressElements == null)
				{
					Debug.LogError("Error parsing backend data with regard to neighbours' high scores");
					if (onError != null)
					{
						onError();
					}
					return;
				}
				else
				{
					Dictionary<string, FacebookUserInfo.ScoreHighlight> retValue = new Dictionary<string, FacebookUserInfo.ScoreHighlight>(); 
					foreach(LoudCustomDataResultElem progressElem in  progressElements)
					{
						FacebookUserInfo.ScoreHighlight scoreHighlightData = new FacebookUserInfo.ScoreHighlight();
						if (progressElem.Data.ContainsKey("highScores"))
						{
							// Both keys hold base64 data and are decoded the same way by
							// parseLevelScore.
							scoreHighlightData.levelHighScores = parseLevelScore(progressElem.Data["highScores"]);
						}
						if (progressElem.Data.ContainsKey("starsKeys"))
						{
							scoreHighlightData.levelStars = parseLevelScore(progressElem.Data["starsKeys"]);
						}
						retValue.Add(progressElem.PlayFabId, scoreHighlightData);
					}
					if(onSuccess != null)
					{
						onSuccess(retValue);
					}
					return;
				}
			}, error =>
			{
				if (onError != null)
				{
					onError();
				}
				Debug.LogError(error);
			});
		}
		/// <summary>
		/// Decodes base64 and reads two bytes per level with BitConverter.ToUInt16, which uses the
		/// host byte order. It returns at most TotalLevels entries and stops early when the bytes
		/// run out. For example, with 5 bytes and 10 levels: entry 0 is bytes 0–1, entry 1 is bytes
		/// 2–3, entry 2 is the lone byte 4, and at i=3 the index 6 is past the end, so 3 entries
		/// come back. Invalid base64 throws FormatException.
		/// </summary>
		private static List<int> parseLevelScore(string levelScoreData)
		{
			int length = App.StaticGameData.roomMetadata.TotalLevels();
			byte[] rawNumericData = System.Convert.FromBase64String(levelScoreData);

			List<int> retValue = new List<int>();
			for(int i = 0; i < length; i ++)
			{
				if (i * 2 >= rawNumericData.Length) { break; }
				// A trailing odd byte cannot form a UInt16, so it is taken on its own as the
				// value.
				retValue.Add(i * 2 == rawNumericData.Length - 1 ? rawNumericData[i * 2] : (int)BitConverter.ToUInt16(rawNumericData, i * 2));
			}
			return retValue;
		}

		/// <summary>
		/// Builds a HouseData from whichever MyHouse* keys are present; absent keys keep the
		/// HouseData defaults. A value that is not an integer makes int.Parse throw.
		/// </summary>
		private static HouseData LoadHouseDataFromPlayfab(PlayFab.ClientModels.GetUserDataResult result)
		{
			HouseData retVal = new HouseData();
			if(result.Data.ContainsKey("MyHouseLevel"))
			{
				retVal.level = int.Parse(result.Data["MyHouseLevel"].Value);
			}
			if(result.Data.ContainsKey("MyHouseColor"))
			{
				retVal.color = int.Parse(result.Data["MyHouseColor"].Value);
			}
			if(result.Data.ContainsKey("MyHouseWall"))
			{
				retVal.wall = int.Parse(result.Data["MyHouseWall"].Value);
			}
			if(result.Data.ContainsKey("MyHouseOrnament"))
			{
				retVal.ornament = int.Parse(result.Data["MyHouseOrnament"].Value);
			}
			if(result.Data.ContainsKey("MyHouseDoor"))
			{
				retVal.door = int.Parse(result.Data["MyHouseDoor"].Value);
			}
			if(result.Data.ContainsKey("MyHouseWindows"))
			{
				retVal.windows = int.Parse(result.Data["MyHouseWindows"].Value);
			}
			if(result.Data.ContainsKey("MyHouseRoof"))
			{
				retVal.roof = int.Parse(result.Data["MyHouseRoof"].Value);
			}
			if(result.Data.ContainsKey("MyHouseFlag"))
			{
				retVal.flag = int.Parse(result.Data["MyHouseFlag"].Value);
			}
			else
			{
				Debug.Log("Item is not in House Data");
			}
			return retVal;
		}

		/// <summary>
		/// Saves ten keys. The last three come from CurrentProgressData, not from the parameters.
		/// The keys read back in LoadBasicDataFromPlayfab must keep these exact names and formats.
		/// </summary>
		public static void SaveBasicGameData(string base64Scores, string base64StarsKeys, int scAmount, int hcAmount, string boosterString, string unlockedBoosterString, int totalLevelsCompleted)
		{
			UpdateUserDataRequest SaveRequest = new UpdateUserDataRequest
			{
				Data = new Dictionary<string, string>
				{
					{"highScores", base64Scores},
					{"starsKeys", base64StarsKeys},
					{"softCurrency", scAmount.ToString()},
					{"hardCurrency", hcAmount.ToString()},
					{"boosters", boosterString},
					{"unlockedBoosters", unlockedBoosterString},
					{"totalLevelsCompleted", totalLevelsCompleted.ToString()},
					{"lastPlayedLevelIdx", App.StaticGameData.CurrentProgressData.lastPlayedLevelIdx.ToString()},
					{"extraEnergySlots", App.StaticGameData.CurrentProgressData.ExtraEnergySlots.ToString() },
					{"giftTickets", App.StaticGameData.CurrentProgressData.GiftTicketsAmount.ToString() }
				}
			};
			SaveRequest.Permission = UserDataPermission.Public;
			PlayFabClientAPI.UpdateUserData(SaveRequest, (UpdateUserDataResult result) => {
				Debug.Log("Successfully updated user data");
				// The currency deltas are reset only after the server accepted the write. A failed
				// save keeps them, so ApplyCurrencyConsumptionDeltas can still use them in a later
				// compare.
				OnBasicDataSavedToPlayfab();
			}, (PlayFabError error) => {
				Debug.Log("ERROR updating user data");
				Debug.Log(error.ErrorDetails);
			});
		}

		private static void OnBasicDataSavedToPlayfab ()
		{
			StaticGameData.CurrentProgressData.ResetCurrencyConsumptionDeltas();
		}

		/// <summary>
		/// Makes two requests at once: the user-data write, and a propertyValue statistic update.
		/// House keys are saved only after the meta write succeeds, because SaveHouseData is called
		/// from its success callback.
		/// </summary>
		public static void SaveMetaGameData(string claimedRewards, string playerInventory, string previewedItems, int propertyValue, string currentStreakInfo)
		{
			UpdateUserDataRequest SaveRequest = new UpdateUserDataRequest
			{
				Data = new Dictionary<string, string>
				{
					{"claimedRewards", claimedRewards},
					{"playerInventory", playerInventory},
					{"propertyValue", propertyValue.ToString()},
					{"streakInfo", currentStreakInfo},
					{"previewedItems", previewedItems}
				}
			};
			SaveRequest.Permission = UserDataPermission.Public;
			PlayFabClientAPI.UpdateUserData(SaveRequest, (UpdateUserDataResult result) => {
				SaveHouseData();
				Debug.Log("Successfully updated user data");
			}, (PlayFabError error) => {
				Debug.Log("ERROR updating user data");
				Debug.Log(error.ErrorDetails);
			});
			// This request is sent right away and does not wait for the user-data write, so the
			// two can finish in either order. Either one can fail independently.
			UpdatePlayerStatisticsRequest request2 = new UpdatePlayerStatisticsRequest();
			StatisticUpdate statistic = new StatisticUpdate();
			statistic.StatisticName = "propertyValue";
			statistic.Value = propertyValue;
			request2.Statistics = new List<StatisticUpdate>();
			request2.Statistics.Add(statistic);
			Debug.Log("saving statistics");
			PlayFabClientAPI.UpdatePlayerStatistics(request2, (UpdatePlayerStatisticsResult result) =>
				{
					Debug.Log("Successfully updated user's statistics");
					OnMetaGameDataSavedToPlayfab();
				}, (PlayFabError error) =>
				{
					Debug.LogError("ERROR updating user's statistics");
					Debug.LogError(error);
				});
		}

		private static void OnMetaGameDataSavedToPlayfab()
		{
		}

		/// <summary>
		/// Starts the load chain by asking for the nine basic keys of the current player. If the
		/// request fails, the chain stops after logging, and OnProgressDataLoaded is not raised.
		/// </summary>
		public static void LoadBasicGameData()
		{
			List<string> dataKeys = new List<string>
			{
				"highScores", "starsKeys", "softCurrency", "hardCurrency", "boosters",
				"unlockedBoosters", "totalLevelsCompleted", "lastPlayedLevelIdx", "giftTickets"
			};
			GetUserDataRequest req = new GetUserDataRequest()
			{
				PlayFabId = BackEndController.playFabId,
				Keys = dataKeys
			};
			PlayFabClientAPI.GetUserData(req, LoadBasicDataFromPlayfab, error =>
				{
					Debug.Log("ERROR getting user data");
					Debug.Log(error.ErrorDetails);
				},null, null);				
		}

		/// <summary>
		/// Every key is optional, and a missing key leaves the local value as it is. The chain
		/// always continues to RequestMetaGameData, whatever keys arrived.
		/// </summary>
		private static void LoadBasicDataFromPlayfab(GetUserDataResult result)
		{
			int totalLevels = App.StaticGameData.roomMetadata.TotalLevels();
			// Both keys are required because ParseStarsKeys reads starsKeys with the indexer,
			// which would throw if the key were absent.
			if (result.Data.ContainsKey("highScores") && result.Data.ContainsKey("starsKeys"))
			{
				Dictionary<string, Game.LevelProgressData > loadedProgress;
				int totalStars;
				int totalKeys;
				// The star and key totals are computed here but not used; only the per-level
				// dictionary is stored.
				ParseStarsKeys(result, totalLevels, out loadedProgress, out totalStars, out totalKeys);

				App.StaticGameData.CurrentProgressData.levelProgress = loadedProgress;
				if(IsFacebookLinked)
				{
					StaticGameData.ProcessFriendsHighScore ();
				}
			}

			if (result.Data.ContainsKey("softCurrency"))
			{
				int newSCAmount = int.Parse(result.Data["softCurrency"].Value);
				App.StaticGameData.CurrentProgressData.SetSCAmount(newSCAmount);
			}
			if (result.Data.ContainsKey("hardCurrency"))
			{
				int newHCAmount = int.Parse(result.Data["hardCurrency"].Value);
				App.StaticGameData.CurrentProgressData.SetHCAmount(newHCAmount);
			}

			// The format is '+'-separated name=amount pairs. For example, "Joker=3+Super=1" gives
			// {Joker:3, Super:1}. Entries without exactly one '=' and unknown names are skipped. A
			// non-numeric amount makes int.Parse throw, and a repeated name makes Add throw. An
			// empty string leaves the current inventory untouched.
			if (result.Data.ContainsKey("boosters"))
			{
				Dictionary<Booster.BoosterType, int> newInventory 
					= new Dictionary<Booster.BoosterType, int>();
				string serializedString = result.Data["boosters"].Value;
				if (serializedString != null && serializedString != String.Empty)
				{
					string[] boosters = serializedString.Split('+');
					for(int i = 0; i < boosters.Length; i++)
					{
						string[] bAndA = boosters[i].Split('=');
						if(bAndA.Length == 2)
						{
							int amount = int.Parse(bAndA[1]);
							if(bAndA[0] == "TrainChanger")
							{
								newInventory.Add(Booster.BoosterType.TrainChanger, amount);
							}
							else if (bAndA[0] == "Joker")
							{
								newInventory.Add(Booster.BoosterType.Joker, amount);
							}
							else if (bAndA[0] == "Super")
							{
								newInventory.Add(Booster.BoosterType.Super, amount);
							}
						}
					}
					// Replaces the whole inventory, so any booster not named in the string is gone
					// afterwards.
					App.StaticGameData.CurrentProgressData.boosterInventory = newInventory;
				}
			}
			// Same pair format as boosters, but each value goes through bool.Parse, which accepts
			// "True" or "False" in any letter case and throws on anything else.
			if (result.Data.ContainsKey("unlockedBoosters"))
			{
				string serializedString = result.Data["unlockedBoosters"].Value;
				if (serializedString != null && serializedString != String.Empty)
				{
					Dictionary<Booster.BoosterType, bool> newUnlockedBoosters
						= new Dictionary<Booster.BoosterType, bool>();
					string[] boosters = serializedString.Split('+');
					for(int i = 0; i < boosters.Length; i++)
					{
						string[] bAndU = boosters[i].Split('=');
						if(bAndU.Length == 2)
						{
							bool isUnlocked = bool.Parse(bAndU[1]);
							if(bAndU[0] == "TrainChanger")
							{
								newUnlockedBoosters.Add(Booster.BoosterType.TrainChanger, isUnlocked);
							}
							else if (bAndU[0] == "Joker")
							{
								newUnlockedBoosters.Add(Booster.BoosterType.Joker, isUnlocked);
							}
							else if (bAndU[0] == "Super")
							{
								newUnlockedBoosters.Add(Booster.BoosterType.Super, isUnlocked);
							}
						}
					}
					App.StaticGameData.CurrentProgressData.unlockedBoosters = newUnlockedBoosters;
				}
			}
			if (result.Data.ContainsKey("totalLevelsCompleted"))
			{
				App.StaticGameData.CurrentProgressData.totalLevelsCompleted = 
					int.Parse(result.Data["totalLevelsCompleted"].Value);
			}
			if (result.Data.ContainsKey("lastPlayedLevelIdx"))
			{
				App.StaticGameData.CurrentProgressData.lastPlayedLevelIdx =
					int.Parse(result.Data["lastPlayedLevelIdx"].Value);
			}
			if(result.Data.ContainsKey("giftTickets"))
			{
				int giftTickets = int.Parse(result.Data["giftTickets"].Value);
				App.StaticGameData.CurrentProgressData.GiftTicketsAmount = giftTickets;
			}
			// Runs after any mix of present and missing keys, so a partial record still loads its
			// meta data and house data.
			RequestMetaGameData();
		}

		/// <summary>
		/// starsKeys holds one byte per level and highScores holds two bytes per level. In each
		/// byte, a value of 16 or more sets the key, and the low four bits minus one give the
		/// stars. For example, byte 19 has the key and 19 % 16 − 1 = 2 stars. Byte 0 gives no key
		/// and −1 stars. Levels whose progress key is null are skipped.
		/// </summary>
		private static void ParseStarsKeys(
			GetUserDataResult result, int totalLevels,
			out Dictionary<string, Game.LevelProgressData > loadedProgress,
			out int totalStars, out int totalKeys)
		{
			string progressKey;
			UserDataRecord rawHighScores = null;
			byte[] highScoreArray = null;
			// highScores is optional here because the compare requests do not ask for it. Scores
			// are then left unread, while stars and keys are still counted.
			result.Data.TryGetValue("highScores", out rawHighScores);
			if(rawHighScores != null)
			{
				highScoreArray = Convert.FromBase64String(rawHighScores.Value);
			}
			string rawStarsKeys = result.Data["starsKeys"].Value;
			byte[] starsKeysValue = Convert.FromBase64String(rawStarsKeys);
			// Levels added after the save have no entry yet; only the saved ones are read.
			totalLevels = Math.Min(totalLevels, starsKeysValue.Length);

			totalKeys = 0;
			totalStars = 0;

			loadedProgress = new Dictionary<string, LevelProgressData>();

			// When the scores are too short for the levels being read, the method returns an empty
			// dictionary and zero totals. LoadBasicDataFromPlayfab then stores that empty
			// dictionary as levelProgress.
			if(highScoreArray != null && highScoreArray.Length < totalLevels * 2)
			{
				Debug.LogError("High scores array discrepencies");
				return;
			}

			if (starsKeysValue.Length >= totalLevels)
			{
				for (int i = 0; i < totalLevels; i ++)
				{
					progressKey = App.StaticGameData.GetLevelProgressKey(i);
					if (progressKey != null)
					{
						LevelProgressData lpd = new LevelProgressData();
						byte currentData = starsKeysValue[i];
						lpd.key = (currentData >= 1 << 4) ? true : false;
						lpd.numStars = (currentData % (1 << 4)) - 1;
						if(highScoreArray != null)
						{
							lpd.score = BitConverter.ToUInt16(highScoreArray, i * 2);
						}
						loadedProgress.Add(progressKey, lpd);
						// Level 0 is stored but left out of the key and star totals that
						// IsLocalProgressAhead compares.
						if (i == 0) { continue; }
						if(lpd.key == true) { totalKeys++; }
						totalStars += lpd.numStars;
					}
				}
			}
		}

		/// <summary>
		/// Second step of the load chain. It is also public, so calling it alone loads the meta and
		/// house data without the basic data.
		/// </summary>
		public static void RequestMetaGameData()
		{
			List<string> dataKeys = new List<string>
			{
				"claimedRewards", "playerInventory", "previewedItems", "propertyValue", "streakInfo"
			};
			GetUserDataRequest req = new GetUserDataRequest()
			{
				PlayFabId = BackEndController.playFabId,
				Keys = dataKeys
			};
			PlayFabClientAPI.GetUserData(req, OnMetaGameDataReceivedFromPlayfab, error =>
				{
					Debug.Log("ERROR getting user data");
					Debug.Log(error.ErrorDetails);
				},null, null);
		}

		/// <summary>
		/// Parses meta data that uses '+'-separated integers. claimedRewards goes into a HashSet,
		/// so duplicates collapse. The inventory and previewed lists keep order and duplicates:
		/// "3+7+3" gives the set {3,7} but the list [3,7,3]. A non-numeric entry makes int.Parse
		/// throw.
		/// </summary>
		private static void OnMetaGameDataReceivedFromPlayfab(GetUserDataResult result)
		{			
			int totalLevels = App.StaticGameData.roomMetadata.TotalLevels();

			if (result.Data.ContainsKey("propertyValue"))
			{
				int pv = int.Parse(result.Data["propertyValue"].Value);
				App.StaticGameData.CurrentProgressData.PropertyValue = pv;
			}
				
			if (result.Data.ContainsKey("claimedRewards"))
			{
				string rawObtainList = result.Data["claimedRewards"].Value;
				if (rawObtainList != null && rawObtainList != String.Empty)
				{
					string[] rawObtains = rawObtainList.Split('+');
					HashSet<int> obtains = new HashSet<int>();
					for (int i = 0; i < rawObtains.Length; i++)
					{
						obtains.Add(int.Parse(rawObtains[i]));
					}
					App.StaticGameData.CurrentProgressData.claimedRewards = obtains;
				}
			}
			if (result.Data.ContainsKey("playerInventory"))
			{
				string rawObtainList = result.Data["playerInventory"].Value;
				if (rawObtainList != null && rawObtainList != String.Empty)
				{
					string[] rawObtains = rawObtainList.Split('+');
					List<int> obtains = new List<int>();
					for (int i = 0; i < rawObtains.Length; i++)
					{
						obtains.Add(int.Parse(rawObtains[i]));
					}
					App.StaticGameData.CurrentProgressData.playerInventory = obtains;
				}
			}
			if (result.Data.ContainsKey("previewedItems"))
			{
				string rawObtainList = result.Data["previewedItems"].Value;
				if (rawObtainList != null && rawObtainList != String.Empty)
				{
					string[] rawObtains = rawObtainList.Split('+');
					List<int> obtains = new List<int>();
					for (int i = 0; i < rawObtains.Length; i++)
					{
						obtains.Add(int.Parse(rawObtains[i]));
					}
					App.StaticGameData.CurrentProgressData.previewedItems = obtains;
				}
			}

			// Cleared before parsing, so a missing or malformed streak leaves null behind rather
			// than the previous streak.
			App.StaticGameData.CurrentProgressData.currentStreakInfo = null;

			if (result.Data.ContainsKey("streakInfo"))
			{
				string rawStreakInfo = result.Data["streakInfo"].Value;

				// The format is room+index+progress, such as "roomA+2+5". Fields after the third
				// are ignored, and fewer than three leaves the streak null.
				if (rawStreakInfo != null && rawStreakInfo.Length > 1)
				{
					string[] rawItems = rawStreakInfo.Split('+');
					if (rawItems.Length >= 3)
					{
						WinningStreakInfo streakInfo = new WinningStreakInfo();
						streakInfo.roomName = rawItems[0];
						streakInfo.streakIndex = int.Parse(rawItems[1]);
						streakInfo.streakProgress = int.Parse(rawItems[2]);
						App.StaticGameData.CurrentProgressData.currentStreakInfo = streakInfo;
					}
				}
			}				
			// The house request is only started here. The local file save right after it runs
			// before the house data arrives, and OnHouseDataReceivedFromPlayfab saves the file
			// again once it does.
			RequestHouseData();
			StaticGameData.SaveProgressDataToFileONLY();
		}	
		public static void RequestHouseData()
		{
			List<string> dataKeys = new List<string> {
				"MyHouseLevel", "MyHouseColor", "MyHouseWall",
				"MyHouseOrnament", "MyHouseDoor", "MyHouseWindows","MyHouseRoof","MyHouseFlag"
			};
			GetUserDataRequest req = new GetUserDataRequest()
			{
				PlayFabId = BackEndController.playFabId,
				Keys = dataKeys
			};
			PlayFabClientAPI.GetUserData(req, OnHouseDataReceivedFromPlayfab, error =>
				{
					Debug.Log("ERROR getting user data");
					Debug.Log(error.ErrorDetails);
				},null, null);
		}


		/// <summary>
		/// Updates the player's existing HouseInfo in place, or a new HouseData when there is none,
		/// and applies only the keys present. It refreshes the neighbourhood view when one exists,
		/// then raises OnProgressDataLoaded to end the load chain.
		/// </summary>
		private static void OnHouseDataReceivedFromPlayfab(GetUserDataResult result)
		{
			HouseData playerHouse = FriendsManager.Instance.playerFbInfo.HouseInfo;
			if (playerHouse == null)
			{
				playerHouse = new HouseData();
			}
			if (result.Data.ContainsKey("MyHouseLevel"))
			{
				playerHouse.level = int.Parse(result.Data["MyHouseLevel"].Value);
			}
			if (result.Data.ContainsKey("MyHouseColor"))
			{
				playerHouse.color = int.Parse(result.Data["MyHouseColor"].Value);
			}
			if (result.Data.ContainsKey("MyHouseWall"))
			{
				playerHouse.wall = int.Parse(result.Data["MyHouseWall"].Value);
			}
			if (result.Data.ContainsKey("MyHouseOrnament"))
			{
				playerHouse.ornament = int.Parse(result.Data["MyHouseOrnament"].Value);
			}
			if (result.Data.ContainsKey("MyHouseDoor"))
			{
				playerHouse.door = int.Parse(result.Data["MyHouseDoor"].Value);
			}
			if (result.Data.ContainsKey("MyHouseWindows"))
			{
				playerHouse.windows = int.Parse(result.Data["MyHouseWindows"].Value);
			}
			if (result.Data.ContainsKey("MyHouseRoof"))
			{
				playerHouse.roof = int.Parse(result.Data["MyHouseRoof"].Value);
			}
			if (result.Data.ContainsKey("MyHouseFlag"))
			{
				playerHouse.flag = int.Parse(result.Data["MyHouseFlag"].Value);
			}
			FriendsManager.Instance.playerFbInfo.HouseInfo = playerHouse;
			if(PopulateNeighborhood.Instance != null) { PopulateNeighborhood.Instance.UpdateMyHouse(playerHouse); }
			if(OnProgressDataLoaded != null) { OnProgressDataLoaded(); }
			StaticGameData.SaveProgressDataToFileONLY();
		}

		/// <summary>
		/// Fetches a summary of the remote progress, including both currencies, so the save path
		/// can rebase local spending on the server's amounts.
		/// </summary>
		public static void CompareProgressAndSave()
		{
			List<string> dataKeys = new List<string>
			{
				"totalLevelsCompleted", "starsKeys", "propertyValue", "streakInfo",
				"softCurrency", "hardCurrency"
			};
			GetUserDataRequest req = new GetUserDataRequest()
			{
				PlayFabId = BackEndController.playFabId,
				Keys = dataKeys
			};
			PlayFabClientAPI.GetUserData(req, CompareProgressAndSaveToPlayfab, error =>
				{
					Debug.Log("ERROR getting user data");
					Debug.Log(error.ErrorDetails);
				},null, null);		
		}
		/// <summary>
		/// Does nothing unless Facebook is linked. With no remote totalLevelsCompleted, local data
		/// is saved outright. Otherwise, local data that is loaded and ahead is saved after the
		/// currency deltas are applied. In every other case, static data is reset and reloaded from
		/// PlayFab.
		/// </summary>
		private static void CompareProgressAndSaveToPlayfab(GetUserDataResult result)
		{
			string lastConnectionId = StaticGameData.CurrentProgressData.lastLoginId;
			if(!IsFacebookLinked) { return; }
			if (result.Data.ContainsKey("totalLevelsCompleted"))
			{
				bool localProgressIsAhead = App.PlayerProgressData.dataIsLoaded &&
					IsLocalProgressAhead(result);
				if(localProgressIsAhead)
				{
					ApplyCurrencyConsumptionDeltas(result);
					StaticGameData.CurrentProgressData.SaveDataToPlayFab();
				}
				else
				{
					StaticGameData.ResetStaticData();
					App.PlayerProgressData.LoadDataFromPlayFab();
				}
			}
			else 
			{
				StaticGameData.CurrentProgressData.SaveDataToPlayFab();
			}
		}
		/// <summary>
		/// A missing remote currency counts as 0 before the local deltas are applied to it. The
		/// results overwrite the local amounts.
		/// </summary>
		private static void ApplyCurrencyConsumptionDeltas(GetUserDataResult result)
		{
			int playFabSC = 0;
			int playFabHC = 0;
			if (result.Data.ContainsKey("softCurrency"))
			{
				playFabSC = int.Parse(result.Data["softCurrency"].Value);
			}
			if (result.Data.ContainsKey("hardCurrency"))
			{
				playFabHC = int.Parse(result.Data["hardCurrency"].Value);
			}
			int updatedSCValue = 
				StaticGameData.CurrentProgressData.ApplySCDeltas(playFabSC);
			int updatedHCValue = 
				StaticGameData.CurrentProgressData.ApplyHCDeltas(playFabHC);
			StaticGameData.CurrentProgressData.SetSCAmount(updatedSCValue);
			StaticGameData.CurrentProgressData.SetHCAmount(updatedHCValue);
		}
		/// <summary>
		/// Compares in order: levels completed, then keys, then stars, then property value. The
		/// first difference decides. When everything is equal the result is true because of &gt;=.
		/// For example, with 12 levels on both sides and 4 keys local against 3 remote, it returns
		/// true without looking at stars. The last step requires a propertyValue key, or the
		/// indexer throws.
		/// </summary>
		private static bool IsLocalProgressAhead(GetUserDataResult data)
		{
			int remoteLevelsCompleted = int.Parse(data.Data["totalLevelsCompleted"].Value);
			int localLevelsCompleted = App.StaticGameData.CurrentProgressData.GetTotalLevelsCompleted();
			if(localLevelsCompleted != remoteLevelsCompleted)
			{
				return localLevelsCompleted > remoteLevelsCompleted;
			}
			else
			{
				int remoteStars;
				int remoteKeys;
				Dictionary<string, LevelProgressData> remoteProgress;
				// The level counts are equal at this point, so the remote bytes are parsed only up
				// to that count.
				ParseStarsKeys(data, localLevelsCompleted, out remoteProgress, out remoteStars, out remoteKeys);
				int localKeys = App.StaticGameData.GetTotalKeysEarned();
				if( localKeys != remoteKeys ) 
				{
					return localKeys > remoteKeys;
				}
				else
				{
					int localStars = App.StaticGameData.GetTotalStarsEarned();
					if( localStars != remoteStars )
					{
						return localStars > remoteStars;
					}
					else
					{
						int remotePropertyValue = int.Parse(data.Data["propertyValue"].Value);
						return StaticGameData.CurrentProgressData.PropertyValue >= remotePropertyValue;
					}
				}
			}
		}
		/// <summary>
		/// Like CompareProgressAndSave but without the currencies. This is the compare that the
		/// Facebook login path runs.
		/// </summary>
		public static void CompareProgressAndLoad()
		{
			List<string> dataKeys = new List<string>
			{
				"totalLevelsCompleted", "starsKeys", "propertyValue", "streakInfo"
			};
			GetUserDataRequest req = new GetUserDataRequest()
			{
				PlayFabId = BackEndController.playFabId,
				Keys = dataKeys
			};
			PlayFabClientAPI.GetUserData(req, CompareProgressAndLoadFromPlayfab, error =>
				{
					Debug.Log("ERROR getting user data");
					Debug.Log(error.ErrorDetails);
				},null, null);		
		}
		/// <summary>
		/// When remote progress exists, it reloads from PlayFab in two cases: the local data is
		/// loaded, not ahead, and belongs to this account; or the last login id is a different
		/// account. Otherwise it raises OnProgressDataLoaded directly. For example, the same
		/// account with local progress ahead keeps the local data and raises the event.
		/// </summary>
		private static void CompareProgressAndLoadFromPlayfab(GetUserDataResult result)
		{
			string lastConnectionId = StaticGameData.CurrentProgressData.lastLoginId;
			if (result.Data.ContainsKey("totalLevelsCompleted"))
			{
				int remoteLevelsCompleted = int.Parse(result.Data["totalLevelsCompleted"].Value);
				int localLevelsCompleted = App.StaticGameData.CurrentProgressData.GetTotalLevelsCompleted();
				bool localDataInitialized = App.PlayerProgressData.dataIsLoaded;
				bool localProgressIsAhead = localDataInitialized && IsLocalProgressAhead(result);
				// A null lastConnectionId also counts as another account here whenever playFabId
				// is set. The no-record branch below excludes null explicitly.
				bool otherLoaded = lastConnectionId != playFabId;
				if((localDataInitialized && !localProgressIsAhead &&
					lastConnectionId == playFabId) || otherLoaded)
				{
					StaticGameData.ResetStaticData();
					App.PlayerProgressData.LoadDataFromPlayFab();
				}
				else if(OnProgressDataLoaded != null) 
				{ 
					OnProgressDataLoaded();
				}
			}
			else 
			{
				// With no remote record and local data from a different, known account, local data
				// is wiped and a fresh state is pushed to this account.
				if(lastConnectionId != playFabId && lastConnectionId != null)
				{
					ForceReloadStaticData();
					StaticGameData.CurrentProgressData.SaveDataToPlayFab();
				}
				if(OnProgressDataLoaded != null) 
				{ 
							OnProgressDataLoaded();
				}
			}

		}		
		/// <summary>
		/// Uses the device's unique identifier as the custom ID and creates an account when none
		/// exists. OnLoginCallback runs before onSuccess, so playFabId and loggedIn are already set
		/// when the caller's callback runs.
		/// </summary>
		public static void LoginUsingCustomID(UnityAction onSuccess, UnityAction onError)
		{
			Debug.Log("Login with Custom ID");

			LoginWithCustomIDRequest customIDRequest = new LoginWithCustomIDRequest
			{
				TitleId = playFabTitleId,
				CustomId = SystemInfo.deviceUniqueIdentifier,
				CreateAccount = true 
			};
			PlayFabClientAPI.LoginWithCustomID(customIDRequest, result =>
				{
					OnLoginCallback(result);
					if (onSuccess != null)
					{
						onSuccess();
					}
				}, 
				err => 
				{
					OnLoginFailedCallback(err);
					if (onError != null)
					{
						onError();
					}
				});
		}

		/// <summary>
		/// Returns at once when Facebook is already linked, without calling either callback. On
		/// success, the one-shot handler installed below does the work of a finished login: it sets
		/// the linked flag, calls onSuccess, sets loggedIn and raises OnLoggedIn. It then clears
		/// itself so that later loads do not repeat it.
		/// </summary>
		public static void LoginUsingFB(string token, UnityAction onSuccess, UnityAction onError)
		{
			if(IsFacebookLinked){ return; }
			PlayFabClientAPI.LoginWithFacebook(new LoginWithFacebookRequest()
			{
				AccessToken = token,
				TitleId = PlayFabSettings.TitleId,
				CreateAccount = true
			}, (LoginResult result) => {
				Debug.Log("Login with Facebook success");
				BackEndController.playFabId = result.PlayFabId;
				// Installed before CompareProgressAndLoad is called, so a direct raise from the
				// compare already finds this handler.
				OnProgressDataLoaded = () => { 
					IsFacebookLinked = true;
					if(onSuccess != null) { onSuccess(); }
					loggedIn = true;
					if(BackEndController.OnLoggedIn != null)
					{
						BackEndController.OnLoggedIn();
					}
					OnProgressDataLoaded = null;
				};

				CompareProgressAndLoad();

				AnalyticsManager.Event_FBConnected();
			}, (PlayFabError error) => {
				Debug.LogError("Login with Facebook failed: " + error.ErrorMessage);
				// Goes through the property, so OnFacebookLinked(false) is raised before onError
				// runs.
				IsFacebookLinked = false;
				if(onError != null)
				{
					onError();
				}
			});
		}

		private static void OnLoginCallback(LoginResult result)
		{
			playFabId = result.PlayFabId;
			loggedIn = true;
			if(OnLoggedIn != null)
			{
				OnLoggedIn();
			}
		}

		/// <summary>
		/// Follows the same one-shot pattern as the Facebook handler: it marks the player logged
		/// in, notifies listeners, then removes itself from OnProgressDataLoaded.
		/// </summary>
		private static void OnProgressDataLoadedAfterCustomIdLogin()
		{
			loggedIn = true;
			if(OnLoggedIn != null)
			{
				OnLoggedIn();
			}
			OnProgressDataLoaded = null;
		}

		private static void OnLoginFailedCallback(PlayFabError err)
		{
			OnApiCallError(err);
		}

		/// <summary>
		/// The argument is sent as the catalog version. Results arrive only through
		/// OnGetCatalogItemsSucceeded or OnGetCatalogItemsFailed.
		/// </summary>
		public static void GetCatalogItems(string catalogID)
		{
			GetCatalogItemsRequest request = new GetCatalogItemsRequest();
			request.CatalogVersion = catalogID;

			PlayFabClientAPI.GetCatalogItems(request, GetCatalogItemsRequestSucceededCallback, GetCatalogItemsRequestFailedCallback);
		}

		public static void GetStoreItems(string storeID)
		{
			GetStoreItemsRequest request = new GetStoreItemsRequest();
			request.StoreId = storeID;
			PlayFabClientAPI.GetStoreItems(request, GetStoreItemsRequestSucceededCallback, GetStoreItemsRequestFailedCallback);
		}

		private static void GetCatalogItemsRequestSucceededCallback(GetCatalogItemsResult result)
		{
			if(OnGetCatalogItemsSucceeded != null)
			{
				OnGetCatalogItemsSucceeded(result.Catalog);
			}
		}

		private static void GetCatalogItemsRequestFailedCallback(PlayFabError error)
		{
			if(OnGetCatalogItemsFailed != null)
			{
				OnGetCatalogItemsFailed();
			}
		}

		private static void GetStoreItemsRequestSucceededCallback(GetStoreItemsResult result)
		{
			if(OnGetStoreItemsSucceeded != null)
			{
				OnGetStoreItemsSucceeded(result.StoreId, result.Store);
			}
		}

		private static void GetStoreItemsRequestFailedCallback(PlayFabError error)
		{
			if(OnGetStoreItemsFailed != null)
			{
				OnGetStoreItemsFailed();
			}
		}

		/// <summary>
		/// On Android, the receipt is a JSON wrapper whose Payload string is itself JSON holding
		/// json and signature, and both are sent to Google Play validation. On iOS, the price goes
		/// in minor units. Other platforms fail at once. Each validation call passes the Product as
		/// custom data so the callbacks can recover it.
		/// </summary>
		public static void ValidateIAPReceipt(Product purchasedProduct, RuntimePlatform platform)
		{
			Debug.Log("Backend: ValidateIAPReceipt: " + purchasedProduct + " has receipt: " + purchasedProduct.hasReceipt);
			if (platform == RuntimePlatform.Android )
			{
				ValidateGooglePlayPurchaseRequest request = new ValidateGooglePlayPurchaseRequest();

				Debug.Log("ValidateIAPReceipt: Receipt: " + purchasedProduct.receipt);

				Dictionary<string, object> googleReceiptWrapper = Facebook.MiniJSON.Json.Deserialize(purchasedProduct.receipt) as Dictionary<string, object>;

				if(googleReceiptWrapper == null)
				{
					// A receipt that cannot be parsed is reported through the normal failure
					// handler, with the Product placed in CustomData so its id can still be
					// reported.
					IAPReceipValidationFailed(new PlayFabError() { CustomData = purchasedProduct });
					return;
				}

				string receiptJson = (string)googleReceiptWrapper["Payload"];
				Dictionary<string, object> googlePayload = Facebook.MiniJSON.Json.Deserialize(receiptJson) as Dictionary<string, object>;
				string json = (string)googlePayload["json"];
				string signature = (string)googlePayload["signature"];

				request.ReceiptJson = json;
				request.Signature = signature;
				PlayFabClientAPI.ValidateGooglePlayPurchase(request, GooglePlayReceiptValidationSucceeded, IAPReceipValidationFailed, purchasedProduct);
			}
			else if(platform == RuntimePlatform.IPhonePlayer)
			{
				// localizedPrice × 100 is truncated to an int, so 0.99 becomes 99 and 1.999
				// becomes 199.
				ValidateIOSReceiptRequest request = new ValidateIOSReceiptRequest()
				{
					ReceiptData = purchasedProduct.receipt,
					CurrencyCode = purchasedProduct.metadata.isoCurrencyCode,
					PurchasePrice = (int)(purchasedProduct.metadata.localizedPrice * 100)
				};
				PlayFabClientAPI.ValidateIOSReceipt(request, AppleStoreReceiptValidationSucceeded, IAPReceipValidationFailed, purchasedProduct);
			}
			else
			{
				Debug.LogError("Tried to validate IAP receipt of an unsupported platform.");
				if(OnIAPReceiptValidationFailed != null)
				{
					OnIAPReceiptValidationFailed(purchasedProduct.definition.id);
				}
			}
		}

		private static void GooglePlayReceiptValidationSucceeded(ValidateGooglePlayPurchaseResult result)
		{
			Product purchasedProduct = result.CustomData as Product;
			if (OnIAPReceiptValidated != null)
			{
				OnIAPReceiptValidated(purchasedProduct);
			}
		}

		private static void AppleStoreReceiptValidationSucceeded(ValidateIOSReceiptResult result)
		{
			Product purchasedProduct = result.CustomData as Product;
			if (OnIAPReceiptValidated != null)
			{
				OnIAPReceiptValidated(purchasedProduct);
			}
		}

		private static void IAPReceipValidationFailed(PlayFabError error)
		{
			// Recovers the Product attached as custom data by ValidateIAPReceipt, including the
			// hand-built error on the Android parse path.
			Product purchasedProduct = error.CustomData as Product;

			Debug.Log("IAPReceipValidationFailed: " + error.Error + " " + error.ErrorMessage + " " + error.ErrorDetails);
			if(OnIAPReceiptValidationFailed != null)
			{
				OnIAPReceiptValidationFailed(purchasedProduct.definition.id);
			}
		}

		/// <summary>
		/// Fetches friends including Facebook friends, then sends a separate GetUserData request,
		/// for all of their keys, for each friend.
		/// </summary>
		public static void GetFriendsList()
		{
			GetFriendsListRequest request = new GetFriendsListRequest();
			request.IncludeFacebookFriends = true;
			request.IncludeSteamFriends = false;

			PlayFabClientAPI.GetFriendsList(request, OnGetFriendsList, OnApiCallError);
		}

		/// <summary>
		/// Runs the NotifyFriends cloud script and asks for a PlayStream event. No callbacks are
		/// passed, so the outcome is not reported.
		/// </summary>
		public static void NotifyFriends()
		{
			Debug.Log("Notifying Facebook friends!");
			ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest()
			{
				FunctionName = "NotifyFriends",
				GeneratePlayStreamEvent = true
			};
			PlayFabClientAPI.ExecuteCloudScript(request,null,null);
		}

		private static void OnGetFriendsList(GetFriendsListResult result)
		{
			List<FriendInfo> friends = new List<FriendInfo>();
			friends = result.Friends;

			foreach (FriendInfo item in friends)
			{
				GetFriendsData(item.FriendPlayFabId);
			}
		}

		private static void GetFriendsData(string friendID)
		{
			GetUserDataRequest request = new GetUserDataRequest();
			request.PlayFabId = friendID;
			PlayFabClientAPI.GetUserData(request, PrintFriendData, error =>
				{
					Debug.Log("ERROR getting friend data");
					Debug.Log(error.ErrorDetails);
				},null, null);	
		}

		private static void PrintFriendData(GetUserDataResult result)
		{
			if (result.Data.ContainsKey("blehfoo"))
			{
				string tim = result.Data["blehfoo"].Value;
			}
		}

		private static string GetFirstName()
		{
			return FacebookController.UserInfo.firstName;
		}

		static private void NameReturned(Facebook.Unity.IResult result)
		{
			if (result.Error != null)
			{
			}
		}

		/// <summary>
		/// On success, raises OnFacebookUnlinked(true), clears the linked flag through the field so
		/// OnFacebookLinked is not raised, and logs in again by device ID. On failure, raises
		/// OnFacebookUnlinked(false) and also clears the flag.
		/// </summary>
		public static void UnlinkFB()
		{
			UnlinkFacebookAccountRequest request = new UnlinkFacebookAccountRequest();

			PlayFabClientAPI.UnlinkFacebookAccount(request, OnUnlinkComplete, OnUnlinkError);
		}

		private static void OnUnlinkComplete(UnlinkFacebookAccountResult result)
		{
			if (OnFacebookUnlinked != null)
			{
				OnFacebookUnlinked(true);
			}

			isFacebookLinked = false;
			LoginUsingCustomID(null,null);
		}

		private static void OnUnlinkError(PlayFabError err)
		{
			if (OnFacebookUnlinked != null)
			{
				OnFacebookUnlinked(false);
			}

			isFacebookLinked = false;
		}

		/// <summary>
		/// Deletes all PlayerPrefs and writes the deletion to disk, then resets, reinitializes and
		/// wipes the static progress data, in that order.
		/// </summary>
		private static void ForceReloadStaticData()
		{
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Save();
			App.StaticGameData.ResetStaticData();
			App.StaticGameData.InitializeGameDataOnce();
			App.StaticGameData.ObliterateProgressData ();
		}

		/// <summary>
		/// Links the current Facebook token to the logged-in account without forcing. The Facebook
		/// login follows on success, and also when the token is already linked or claimed. Any
		/// other error clears the linked flag and calls onError. The error code is logged in both
		/// error branches.
		/// </summary>
		public static void LinkAccountWithFB(UnityAction onSuccess, UnityAction onError)
		{
			LinkFacebookAccountRequest request = new LinkFacebookAccountRequest();
			request.AccessToken = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
			request.ForceLink = false;
			PlayFabClientAPI.LinkFacebookAccount(request, 
				(LinkFacebookAccountResult result) => {
					LoginUsingFB(Facebook.Unity.AccessToken.CurrentAccessToken.TokenString, onSuccess, onError);
				},
				(PlayFabError err) => {
					if (err.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed ||
						err.Error == PlayFabErrorCode.AccountAlreadyLinked) {

						LoginUsingFB(Facebook.Unity.AccessToken.CurrentAccessToken.TokenString, onSuccess, onError);
					} else { 
						IsFacebookLinked = false;
						if (onError != null) { onError(); }
					}
					Debug.LogError(err.Error);
				});
		}

		/// <summary>
		/// Builds one log entry from the HTTP code, the PlayFab error code and message, and each
		/// error-detail pair on its own line. When ErrorDetails is null, the details part is empty.
		/// </summary>
		private static void OnApiCallError(PlayFabError err)
		{
			string httpCodeErrorString = string.Format("HTTP:{0}", err.HttpCode);
			string playfabCodeErrorString = string.Format("ERROR:{0} -- {1}", err.Error, err.ErrorMessage);
			string playfabErrorDetails = string.Empty;

			if(err.ErrorDetails != null)
			{
				foreach (KeyValuePair<string, List<string>> kvp in err.ErrorDetails)
				{
					playfabErrorDetails += string.Format ("{0} \n", kvp.ToString());
				}
			}
			Debug.LogError(String.Format("{0}\n {1}\n {2}\n", 
				httpCodeErrorString, playfabCodeErrorString, playfabErrorDetails));
		}
	}
}

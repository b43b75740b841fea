// Stand-in for the PlayFab client SDK models (PlayFab.SharedModels, PlayFab.ClientModels): the requests and results the game sends and reads.
using System;
using System.Collections.Generic;
using PlayFab.SharedModels;

namespace PlayFab.SharedModels
{
    public class PlayFabRequestCommon { }

    public class PlayFabResultCommon
    {
        public object CustomData;
    }
}

namespace PlayFab.ClientModels
{
    public enum UserDataPermission { Private, Public }

    // ---- login and account ----
    public class LoginWithCustomIDRequest : PlayFabRequestCommon { public string TitleId; public string CustomId; public bool? CreateAccount; }
    public class LoginWithFacebookRequest : PlayFabRequestCommon { public string TitleId; public string AccessToken; public bool? CreateAccount; }
    public class LoginResult : PlayFabResultCommon { public string PlayFabId; }
    public class LinkFacebookAccountRequest : PlayFabRequestCommon { public string AccessToken; public bool? ForceLink; }
    public class LinkFacebookAccountResult : PlayFabResultCommon { }
    public class UnlinkFacebookAccountRequest : PlayFabRequestCommon { }
    public class UnlinkFacebookAccountResult : PlayFabResultCommon { }
    public class GetPlayFabIDsFromFacebookIDsRequest : PlayFabRequestCommon { public List<string> FacebookIDs; }
    public class GetPlayFabIDsFromFacebookIDsResult : PlayFabResultCommon { public List<FacebookPlayFabIdPair> Data; }
    public class FacebookPlayFabIdPair { public string FacebookId; public string PlayFabId; }
    public class GetFriendsListRequest : PlayFabRequestCommon { public bool? IncludeFacebookFriends; public bool? IncludeSteamFriends; }
    public class GetFriendsListResult : PlayFabResultCommon { public List<FriendInfo> Friends; }
    public class FriendInfo { public string FriendPlayFabId; }
    public class AndroidDevicePushNotificationRegistrationRequest : PlayFabRequestCommon { public string DeviceToken; public bool? SendPushNotificationConfirmation; public string ConfirmationMessage; }
    public class AndroidDevicePushNotificationRegistrationResult : PlayFabResultCommon { }

    // ---- user data, title data, statistics ----
    public class GetUserDataRequest : PlayFabRequestCommon { public string PlayFabId; public List<string> Keys; }
    public class GetUserDataResult : PlayFabResultCommon { public Dictionary<string, UserDataRecord> Data; }
    public class UserDataRecord { public string Value; public DateTime LastUpdated; public UserDataPermission? Permission; }
    public class UpdateUserDataRequest : PlayFabRequestCommon { public Dictionary<string, string> Data; public UserDataPermission? Permission; }
    public class UpdateUserDataResult : PlayFabResultCommon { }
    public class GetTitleDataRequest : PlayFabRequestCommon { public List<string> Keys; }
    public class GetTitleDataResult : PlayFabResultCommon { public Dictionary<string, string> Data; }
    public class GetContentDownloadUrlRequest : PlayFabRequestCommon { public string Key; }
    public class GetContentDownloadUrlResult : PlayFabResultCommon { public string URL; }
    public class StatisticUpdate { public string StatisticName; public int Value; }
    public class UpdatePlayerStatisticsRequest : PlayFabRequestCommon { public List<StatisticUpdate> Statistics; }
    public class UpdatePlayerStatisticsResult : PlayFabResultCommon { }

    // ---- cloud script ----
    public class ExecuteCloudScriptRequest : PlayFabRequestCommon { public string FunctionName; public object FunctionParameter; public bool? GeneratePlayStreamEvent; }
    public class ExecuteCloudScriptResult : PlayFabResultCommon { public object FunctionResult; public ScriptExecutionError Error; }
    public class ScriptExecutionError { public string Error; public string Message; }

    // ---- catalog, stores, inventory, receipts ----
    public class CatalogItem
    {
        public string ItemId;
        public string ItemClass;
        public string CatalogVersion;
        public string DisplayName;
        public string Description;
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public Dictionary<string, uint> RealCurrencyPrices;
        public CatalogItemConsumableInfo Consumable;
        public CatalogItemBundleInfo Bundle;
        public CatalogItemContainerInfo Container;
    }
    public class CatalogItemConsumableInfo { public uint? UsageCount; }
    public class CatalogItemBundleInfo { public List<string> BundledItems; public Dictionary<string, uint> BundledVirtualCurrencies; }
    public class CatalogItemContainerInfo { public List<string> ItemContents; public Dictionary<string, uint> VirtualCurrencyContents; }
    public class GetCatalogItemsRequest : PlayFabRequestCommon { public string CatalogVersion; }
    public class GetCatalogItemsResult : PlayFabResultCommon { public List<CatalogItem> Catalog; }
    public class StoreItem { public string ItemId; }
    public class GetStoreItemsRequest : PlayFabRequestCommon { public string StoreId; }
    public class GetStoreItemsResult : PlayFabResultCommon { public string StoreId; public List<StoreItem> Store; }
    public class ItemInstance
    {
        public string ItemId;
        public string ItemInstanceId;
        public string ItemClass;
        public int? RemainingUses;
        public Dictionary<string, string> CustomData;
    }
    public class GetUserInventoryRequest : PlayFabRequestCommon { }
    public class GetUserInventoryResult : PlayFabResultCommon { public List<ItemInstance> Inventory; }
    public class UnlockContainerInstanceRequest : PlayFabRequestCommon { public string ContainerItemInstanceId; }
    public class UnlockContainerInstanceResult : PlayFabResultCommon { public List<ItemInstance> GrantedItems; public Dictionary<string, uint> VirtualCurrency; }
    public class ConsumeItemRequest : PlayFabRequestCommon { public string ItemInstanceId; public int ConsumeCount; }
    public class ConsumeItemResult : PlayFabResultCommon { }
    public class SubtractUserVirtualCurrencyRequest : PlayFabRequestCommon { public string VirtualCurrency; public int Amount; }
    public class ValidateGooglePlayPurchaseRequest : PlayFabRequestCommon { public string ReceiptJson; public string Signature; }
    public class ValidateGooglePlayPurchaseResult : PlayFabResultCommon { }
    public class ValidateIOSReceiptRequest : PlayFabRequestCommon { public string ReceiptData; public string CurrencyCode; public int PurchasePrice; }
    public class ValidateIOSReceiptResult : PlayFabResultCommon { }
}

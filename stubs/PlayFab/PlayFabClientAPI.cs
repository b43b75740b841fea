// Stand-in for the PlayFab client API (PlayFab): an in-process game server with no network; players, user/title data, statistics, inventory, catalog and stores live in memory; a request is handled when it is made, and its callback fires on the next frame of the player loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;
using PlayFab.SharedModels;

namespace PlayFab
{
    /// <summary>
    /// Every method ignores extraHeaders, which the SDK adds to the HTTP request it sends.
    /// </summary>
    public static class PlayFabClientAPI
    {
        public static bool IsClientLoggedIn() { return PlayFabServerStandIn.session != null; }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, false, PlayFabServerStandIn.LoginWithCustomID); }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, false, PlayFabServerStandIn.LoginWithFacebook); }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.LinkFacebookAccount); }

        public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.UnlinkFacebookAccount); }

        public static void GetPlayFabIDsFromFacebookIDs(GetPlayFabIDsFromFacebookIDsRequest request, Action<GetPlayFabIDsFromFacebookIDsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.GetPlayFabIDsFromFacebookIDs); }

        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.GetFriendsList); }

        public static void AndroidDevicePushNotificationRegistration(AndroidDevicePushNotificationRegistrationRequest request, Action<AndroidDevicePushNotificationRegistrationResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.AndroidDevicePushNotificationRegistration); }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.GetUserData); }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.UpdateUserData); }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.GetTitleData); }

        public static void GetContentDownloadUrl(GetContentDownloadUrlRequest request, Action<GetContentDownloadUrlResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.GetContentDownloadUrl); }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.UpdatePlayerStatistics); }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.ExecuteCloudScript); }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.GetCatalogItems); }

        public static void GetStoreItems(GetStoreItemsRequest request, Action<GetStoreItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.GetStoreItems); }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.GetUserInventory); }

        public static void UnlockContainerInstance(UnlockContainerInstanceRequest request, Action<UnlockContainerInstanceResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.UnlockContainerInstance); }

        public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.ConsumeItem); }

        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.ValidateGooglePlayPurchase); }

        public static void ValidateIOSReceipt(ValidateIOSReceiptRequest request, Action<ValidateIOSReceiptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        { PlayFabServerStandIn.Call(request, resultCallback, errorCallback, customData, true, PlayFabServerStandIn.ValidateIOSReceipt); }
    }

    /// <summary>
    /// The server side of the stand-in. Public members are test/host-only entries: Reset (a fresh title
    /// with no players and no session), SetTitleData and GrantItem (what the title's admin tools or
    /// server scripts would do).
    /// </summary>
    public static class PlayFabServerStandIn
    {
        internal sealed class Player
        {
            public string Id, CustomId, FacebookId;
            public uint DataVersion;
            public readonly Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
            public readonly Dictionary<string, int> Statistics = new Dictionary<string, int>();
            public readonly List<ItemInstance> Inventory = new List<ItemInstance>();
            public readonly Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
        }

        sealed class StoreFile { public string StoreId; public List<StoreItem> Store; }

        sealed class ServerError : Exception
        {
            public readonly PlayFabErrorCode Code;
            public readonly int Http;
            public ServerError(PlayFabErrorCode code, int http, string message) : base(message) { Code = code; Http = http; }
        }

        static readonly List<Player> players = new List<Player>();
        static readonly Dictionary<string, string> titleData = new Dictionary<string, string>();
        static long nextId = 1;
        internal static Player session;

        public static void Reset()
        {
            players.Clear();
            titleData.Clear();
            session = null;
        }

        public static void SetTitleData(string key, string value)
        {
            if (value == null) titleData.Remove(key); else titleData[key] = value;
        }

        /// <summary>Puts an item of the catalog (or a plain one if the catalog lacks it) into a player's inventory; returns its instance id.</summary>
        public static string GrantItem(string playFabId, string itemId, string itemClass = null, Dictionary<string, string> customData = null)
        {
            Player player = players.Find(p => p.Id == playFabId);
            if (player == null) throw new ArgumentException("No player " + playFabId);
            ItemInstance item = Grant(player, itemId);
            if (itemClass != null) item.ItemClass = itemClass;
            if (customData != null) item.CustomData = new Dictionary<string, string>(customData);
            return item.ItemInstanceId;
        }

        internal static void Call<TRequest, TResult>(TRequest request, Action<TResult> onSuccess, Action<PlayFabError> onError, object customData, bool needsLogin, Func<TRequest, TResult> handler)
            where TRequest : PlayFabRequestCommon where TResult : PlayFabResultCommon
        {
            TResult result = null;
            PlayFabError error = null;
            try
            {
                if (request == null) throw new ServerError(PlayFabErrorCode.InvalidParams, 400, "The request is missing");
                // This is reported through the error callback on a later frame; the SDK instead
                // throws a PlayFabException at the call when no player is logged in.
                if (needsLogin && session == null) throw new ServerError(PlayFabErrorCode.NotAuthenticated, 401, "This API requires a logged-in player");
                result = handler(request);
            }
            catch (ServerError e)
            {
                error = new PlayFabError { HttpCode = e.Http, Error = e.Code, ErrorMessage = e.Message, CustomData = customData };
            }
            if (error != null)
            {
                if (onError != null) UnityEngine.PlayerLoop.Later(() => onError(error));
                return;
            }
            result.CustomData = customData;
            if (onSuccess != null) UnityEngine.PlayerLoop.Later(() => onSuccess(result));
        }

        static string NewId() { return (0x4A5F000000000000L + nextId++).ToString("X16"); }

        static Player Find(string id)
        {
            if (string.IsNullOrEmpty(id)) return session;
            Player p = players.Find(x => x.Id == id);
            if (p == null) throw new ServerError(PlayFabErrorCode.AccountNotFound, 400, "User not found");
            return p;
        }

        static LoginResult Login(string titleId, Func<Player, bool> match, bool create, Action<Player> init)
        {
            // The SDK throws at the call when neither the request nor PlayFabSettings has a title
            // id, instead of reporting InvalidTitleId through the callback.
            if (string.IsNullOrEmpty(titleId ?? PlayFabSettings.TitleId)) throw new ServerError(PlayFabErrorCode.InvalidTitleId, 400, "Invalid title id");
            Player player = players.Find(p => match(p));
            if (player == null)
            {
                if (!create) throw new ServerError(PlayFabErrorCode.AccountNotFound, 400, "User not found");
                player = new Player { Id = NewId() };
                init(player);
                players.Add(player);
            }
            session = player;
            // Only PlayFabId is set; the service also returns a SessionTicket and NewlyCreated,
            // which stay unset here.
            return new LoginResult { PlayFabId = player.Id };
        }

        internal static LoginResult LoginWithCustomID(LoginWithCustomIDRequest r)
        {
            if (string.IsNullOrEmpty(r.CustomId)) throw new ServerError(PlayFabErrorCode.InvalidParams, 400, "CustomId is required");
            return Login(r.TitleId, p => p.CustomId == r.CustomId, r.CreateAccount == true, p => p.CustomId = r.CustomId);
        }

        internal static LoginResult LoginWithFacebook(LoginWithFacebookRequest r)
        {
            string fbId = FacebookUser(r.AccessToken);
            return Login(r.TitleId, p => p.FacebookId == fbId, r.CreateAccount == true, p => p.FacebookId = fbId);
        }

        static string FacebookUser(string token)
        {
            string fbId = Facebook.Unity.FBStandIn.UserIdForToken(token);
            if (fbId == null) throw new ServerError(PlayFabErrorCode.FacebookAPIError, 400, "Invalid Facebook access token");
            return fbId;
        }

        internal static LinkFacebookAccountResult LinkFacebookAccount(LinkFacebookAccountRequest r)
        {
            string fbId = FacebookUser(r.AccessToken);
            if (session.FacebookId == fbId) return new LinkFacebookAccountResult();
            if (session.FacebookId != null) throw new ServerError(PlayFabErrorCode.AccountAlreadyLinked, 400, "This account is already linked to a Facebook account");
            Player other = players.Find(p => p.FacebookId == fbId);
            if (other != null)
            {
                if (r.ForceLink != true) throw new ServerError(PlayFabErrorCode.LinkedAccountAlreadyClaimed, 400, "This Facebook account is linked to another player");
                other.FacebookId = null;
            }
            session.FacebookId = fbId;
            return new LinkFacebookAccountResult();
        }

        internal static UnlinkFacebookAccountResult UnlinkFacebookAccount(UnlinkFacebookAccountRequest r)
        {
            if (session.FacebookId == null) throw new ServerError(PlayFabErrorCode.AccountNotLinked, 400, "No Facebook account is linked");
            session.FacebookId = null;
            return new UnlinkFacebookAccountResult();
        }

        internal static GetPlayFabIDsFromFacebookIDsResult GetPlayFabIDsFromFacebookIDs(GetPlayFabIDsFromFacebookIDsRequest r)
        {
            var data = new List<FacebookPlayFabIdPair>();
            foreach (string fbId in r.FacebookIDs ?? new List<string>())
            {
                Player p = players.Find(x => x.FacebookId == fbId);
                data.Add(new FacebookPlayFabIdPair { FacebookId = fbId, PlayFabId = p == null ? null : p.Id });
            }
            return new GetPlayFabIDsFromFacebookIDsResult { Data = data };
        }

        internal static GetFriendsListResult GetFriendsList(GetFriendsListRequest r)
        {
            var friends = new List<FriendInfo>();
            if (r.IncludeFacebookFriends == true && session.FacebookId != null)
                foreach (string fbId in Facebook.Unity.FBStandIn.FriendIdsOf(session.FacebookId))
                {
                    Player p = players.Find(x => x.FacebookId == fbId);
                    if (p != null) friends.Add(new FriendInfo { FriendPlayFabId = p.Id });
                }
            return new GetFriendsListResult { Friends = friends };
        }

        internal static AndroidDevicePushNotificationRegistrationResult AndroidDevicePushNotificationRegistration(AndroidDevicePushNotificationRegistrationRequest r)
        {
            if (string.IsNullOrEmpty(r.DeviceToken)) throw new ServerError(PlayFabErrorCode.InvalidParams, 400, "DeviceToken is required");
            // The token is not stored and no device is registered for push, as the service would
            // do.
            return new AndroidDevicePushNotificationRegistrationResult();
        }

        /// <summary>Another player's data shows only its Public records.</summary>
        internal static GetUserDataResult GetUserData(GetUserDataRequest r)
        {
            Player p = Find(r.PlayFabId);
            var data = new Dictionary<string, UserDataRecord>();
            foreach (KeyValuePair<string, UserDataRecord> kv in p.Data)
                if ((r.Keys == null || r.Keys.Count == 0 || r.Keys.Contains(kv.Key)) && (p == session || kv.Value.Permission == UserDataPermission.Public))
                    data[kv.Key] = new UserDataRecord { Value = kv.Value.Value, LastUpdated = kv.Value.LastUpdated, Permission = kv.Value.Permission };
            return new GetUserDataResult { Data = data };
        }

        /// <summary>A null value removes its key; the permission defaults to Private.</summary>
        internal static UpdateUserDataResult UpdateUserData(UpdateUserDataRequest r)
        {
            if (r.Data != null)
                foreach (KeyValuePair<string, string> kv in r.Data)
                {
                    if (kv.Value == null) session.Data.Remove(kv.Key);
                    else session.Data[kv.Key] = new UserDataRecord { Value = kv.Value, LastUpdated = DateTime.UtcNow, Permission = r.Permission ?? UserDataPermission.Private };
                }
            session.DataVersion++;
            // The incremented DataVersion is not returned; the service puts the new version in
            // this result.
            return new UpdateUserDataResult();
        }

        internal static GetTitleDataResult GetTitleData(GetTitleDataRequest r)
        {
            var data = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kv in titleData)
                if (r.Keys == null || r.Keys.Count == 0 || r.Keys.Contains(kv.Key)) data[kv.Key] = kv.Value;
            return new GetTitleDataResult { Data = data };
        }

        internal static GetContentDownloadUrlResult GetContentDownloadUrl(GetContentDownloadUrlRequest r)
        {
            if (string.IsNullOrEmpty(r.Key)) throw new ServerError(PlayFabErrorCode.InvalidParams, 400, "Key is required");
            // The .invalid host never resolves, so fetching this URL fails, unlike the service's
            // content links.
            return new GetContentDownloadUrlResult { URL = "https://content.playfab.invalid/" + Uri.EscapeDataString(PlayFabSettings.TitleId ?? "") + "/" + Uri.EscapeDataString(r.Key).Replace("%2F", "/") };
        }

        internal static UpdatePlayerStatisticsResult UpdatePlayerStatistics(UpdatePlayerStatisticsRequest r)
        {
            if (r.Statistics == null) throw new ServerError(PlayFabErrorCode.InvalidParams, 400, "Statistics is required");
            foreach (StatisticUpdate s in r.Statistics) session.Statistics[s.StatisticName] = s.Value;
            return new UpdatePlayerStatisticsResult();
        }

        /// <summary>
        /// The title's server functions that the game calls, answered from what the stand-in keeps; any
        /// other name answers as the service does for an unknown function. The parameter reaches the
        /// function as JSON, as it would on the server.
        /// </summary>
        internal static ExecuteCloudScriptResult ExecuteCloudScript(ExecuteCloudScriptRequest r)
        {
            if (string.IsNullOrEmpty(r.FunctionName)) throw new ServerError(PlayFabErrorCode.InvalidParams, 400, "FunctionName is required");
            object args = JsonWrapper.DeserializeObject(JsonWrapper.SerializeObject(r.FunctionParameter));
            var result = new ExecuteCloudScriptResult();
            switch (r.FunctionName)
            {
                case "GetHouseDataForPlayers":
                    result.FunctionResult = PlayersData(args, key => key.StartsWith("MyHouse", StringComparison.Ordinal));
                    break;
                case "GetBasicProgressDataForPlayers":
                    result.FunctionResult = PlayersData(args, key => key == "highScores" || key == "starsKeys");
                    break;
                case "GiftPlayer":
                    result.Error = GiftPlayer(args as Dictionary<string, object>);
                    break;
                case "CheckDailyGift":
                case "NotifyFriends":
                case "SendPushNote":
                    break;
                default:
                    result.Error = new ScriptExecutionError { Error = "CloudScriptNotFound", Message = "No function named " + r.FunctionName + " was found to execute" };
                    break;
            }
            return result;
        }

        /// <summary>For each known player of the id list: its id and the values of its saved user data whose keys are asked for.</summary>
        static List<object> PlayersData(object ids, Func<string, bool> keys)
        {
            var result = new List<object>();
            foreach (object id in ids as List<object> ?? new List<object>())
            {
                Player p = players.Find(x => x.Id == id as string);
                if (p == null) continue;
                var data = new Dictionary<string, object>();
                foreach (KeyValuePair<string, UserDataRecord> kv in p.Data)
                    if (keys(kv.Key)) data[kv.Key] = kv.Value.Value;
                result.Add(new Dictionary<string, object> { { "PlayFabId", p.Id }, { "Data", data } });
            }
            return result;
        }

        /// <summary>Puts the catalog's gift box, with its giver, into the recipient's inventory; a missing recipient fails the function.</summary>
        static ScriptExecutionError GiftPlayer(Dictionary<string, object> args)
        {
            object recipient = null, giver = null;
            if (args != null) { args.TryGetValue("recipientPlayfabId", out recipient); args.TryGetValue("giverId", out giver); }
            Player player = players.Find(p => p.Id == recipient as string);
            if (player == null)
                return new ScriptExecutionError { Error = "CloudScriptAPIRequestError", Message = "The script called a PlayFab API, which returned an error. Code: AccountNotFound. User not found" };
            CatalogItem box = Catalog().Find(c => c.ItemClass == "Gift");
            ItemInstance gift = Grant(player, box.ItemId);
            gift.CustomData = new Dictionary<string, string> { { "Giver", giver as string ?? session.Id } };
            return null;
        }

        internal static GetCatalogItemsResult GetCatalogItems(GetCatalogItemsRequest r)
        {
            return new GetCatalogItemsResult { Catalog = Catalog().FindAll(i => r.CatalogVersion == null || i.CatalogVersion == null || i.CatalogVersion == r.CatalogVersion) };
        }

        internal static GetStoreItemsResult GetStoreItems(GetStoreItemsRequest r)
        {
            string text = StandInResources.ReadText("Purchases/ADStores");
            List<StoreFile> stores = text == null ? new List<StoreFile>() : JsonWrapper.DeserializeObject<List<StoreFile>>(text) ?? new List<StoreFile>();
            StoreFile store = stores.Find(s => s.StoreId == r.StoreId);
            if (store == null) throw new ServerError(PlayFabErrorCode.StoreNotFound, 400, "Store not found: " + r.StoreId);
            return new GetStoreItemsResult { StoreId = store.StoreId, Store = store.Store ?? new List<StoreItem>() };
        }

        internal static GetUserInventoryResult GetUserInventory(GetUserInventoryRequest r)
        {
            // Currency balances are kept but left out; the service also fills VirtualCurrency in
            // this result.
            return new GetUserInventoryResult { Inventory = new List<ItemInstance>(session.Inventory) };
        }

        /// <summary>Opens a container item: it leaves the inventory and its catalog contents are granted.</summary>
        internal static UnlockContainerInstanceResult UnlockContainerInstance(UnlockContainerInstanceRequest r)
        {
            ItemInstance container = session.Inventory.Find(i => i.ItemInstanceId == r.ContainerItemInstanceId);
            if (container == null) throw new ServerError(PlayFabErrorCode.ContainerNotFound, 400, "Container not found in inventory");
            session.Inventory.Remove(container);
            CatalogItem def = Catalog().Find(c => c.ItemId == container.ItemId);
            var result = new UnlockContainerInstanceResult { GrantedItems = new List<ItemInstance>(), VirtualCurrency = new Dictionary<string, uint>() };
            // A container's key item is never asked for here; the service refuses to unlock a
            // keyed container without its key in the inventory.
            if (def != null && def.Container != null)
            {
                foreach (string itemId in def.Container.ItemContents ?? new List<string>()) result.GrantedItems.Add(Grant(session, itemId));
                foreach (KeyValuePair<string, uint> vc in def.Container.VirtualCurrencyContents ?? new Dictionary<string, uint>())
                {
                    int have;
                    session.VirtualCurrency.TryGetValue(vc.Key, out have);
                    session.VirtualCurrency[vc.Key] = have + (int)vc.Value;
                    result.VirtualCurrency[vc.Key] = vc.Value;
                }
            }
            return result;
        }

        internal static ConsumeItemResult ConsumeItem(ConsumeItemRequest r)
        {
            ItemInstance item = session.Inventory.Find(i => i.ItemInstanceId == r.ItemInstanceId);
            if (item == null) throw new ServerError(PlayFabErrorCode.ItemNotFound, 400, "Item not found in inventory");
            if (item.RemainingUses == null || item.RemainingUses < r.ConsumeCount || r.ConsumeCount < 1)
                throw new ServerError(PlayFabErrorCode.NoRemainingUses, 400, "The item does not have enough uses");
            item.RemainingUses -= r.ConsumeCount;
            if (item.RemainingUses == 0) session.Inventory.Remove(item);
            // The result carries neither ItemInstanceId nor RemainingUses, both of which the
            // service returns.
            return new ConsumeItemResult();
        }

        internal static ValidateGooglePlayPurchaseResult ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest r)
        {
            string productId = UnityEngine.Purchasing.BillingStandIn.PaidProductOf(r.ReceiptJson, r.Signature);
            if (productId == null) throw new ServerError(PlayFabErrorCode.InvalidReceipt, 400, "The receipt is not valid");
            Grant(session, productId);
            return new ValidateGooglePlayPurchaseResult();
        }

        internal static ValidateIOSReceiptResult ValidateIOSReceipt(ValidateIOSReceiptRequest r)
        {
            string productId = UnityEngine.Purchasing.BillingStandIn.PaidProductOf(r.ReceiptData);
            if (productId == null) throw new ServerError(PlayFabErrorCode.InvalidReceipt, 400, "The receipt is not valid");
            Grant(session, productId);
            return new ValidateIOSReceiptResult();
        }

        static ItemInstance Grant(Player player, string itemId)
        {
            CatalogItem def = Catalog().Find(c => c.ItemId == itemId);
            var item = new ItemInstance
            {
                ItemId = itemId,
                ItemInstanceId = NewId(),
                ItemClass = def == null ? null : def.ItemClass,
                RemainingUses = def != null && def.Consumable != null && def.Consumable.UsageCount != null ? (int?)def.Consumable.UsageCount : null
            };
            player.Inventory.Add(item);
            return item;
        }

        sealed class CatalogFile { public List<CatalogItem> Catalog; }

        static List<CatalogItem> Catalog()
        {
            string text = StandInResources.ReadText("Purchases/ADProductsPlayfab");
            CatalogFile file = text == null ? null : JsonWrapper.DeserializeObject<CatalogFile>(text);
            return file == null || file.Catalog == null ? new List<CatalogItem>() : file.Catalog;
        }
    }

    /// <summary>Reads the project's text data from Assets/Resources (the folder behind Application.dataPath).</summary>
    internal static class StandInResources
    {
        internal static string ReadText(string resourcePath)
        {
            string folder = Path.Combine(UnityEngine.Application.dataPath, "Resources", Path.GetDirectoryName(resourcePath));
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(resourcePath) + ".*").FirstOrDefault(f => !f.EndsWith(".meta")) : null;
            return file == null ? null : File.ReadAllText(file);
        }
    }
}

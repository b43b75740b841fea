// Stand-in for the Facebook SDK for Unity 7.x (Facebook.Unity): a sign-in service where nobody is signed in (logins answer cancelled) until a test's own call signs a user in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>
    /// Only GET and DELETE exist in this stub; the SDK's HttpMethod also has POST (value 1), so a
    /// Graph call that posts cannot be written against it.
    /// </summary>
    public enum HttpMethod { GET = 0, DELETE = 2 }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
    }
    public interface IGraphResult : IResult { Texture2D Texture { get; } }
    public interface ILoginResult : IResult { }
    public interface IAppRequestResult : IResult { IEnumerable<string> To { get; } }
    public interface IAppInviteResult : IResult { }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
        {
            TokenString = tokenString; UserId = userId; ExpirationTime = expirationTime; Permissions = permissions.ToList();
        }
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public DateTime ExpirationTime { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    public static class Utilities
    {
        public static string ToCommaSeparateList(this IEnumerable<string> list)
        {
            return list == null ? "" : string.Join(",", list);
        }
    }

    sealed class Result : IGraphResult, ILoginResult, IAppRequestResult, IAppInviteResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public string RawResult { get; set; }
        public Texture2D Texture { get; set; }
        /// <summary>
        /// This stub never sets To, so it is always null; in the SDK it lists the recipients of a
        /// sent request.
        /// </summary>
        public IEnumerable<string> To { get; }

        public static Result Of(Dictionary<string, object> data)
        {
            return new Result { ResultDictionary = data, RawResult = Json.Serialize(data) };
        }
        public static Result Failed(string message)
        {
            var data = new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", message }, { "type", "OAuthException" } } } };
            return new Result { Error = message, ResultDictionary = data, RawResult = Json.Serialize(data) };
        }
        public static Result Cancel()
        {
            return new Result { ResultDictionary = new Dictionary<string, object> { { "cancelled", true } }, RawResult = "{\"cancelled\":true}" };
        }
        public override string ToString() { return RawResult; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>
        /// Sets IsInitialized and calls onInitComplete at once, before Init returns, and ignores
        /// onHideUnity and authResponse; the SDK finishes initialising asynchronously before
        /// calling back.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        /// <summary>Succeeds only for the account a test signed in; otherwise the dialog is cancelled. Answers on the next frame, after the dialog.</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            PlayerLoop.Later(() =>
            {
                Result result;
                if (!IsInitialized) result = Result.Failed("FB.Init() has not been called");
                else if (FBStandIn.account == null) result = Result.Cancel();
                else
                {
                    FBStandIn.IssueToken(permissions ?? new string[0]);
                    AccessToken token = AccessToken.CurrentAccessToken;
                    result = Result.Of(new Dictionary<string, object>
                    {
                        { "access_token", token.TokenString }, { "user_id", token.UserId },
                        { "permissions", token.Permissions.ToCommaSeparateList() },
                        { "expiration_timestamp", new DateTimeOffset(token.ExpirationTime).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture) }
                    });
                }
                if (callback != null) callback(result);
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>Graph calls on the signed-in user's data: me, friends, pictures and app requests.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            // Calls back synchronously, before API returns, and ignores formData; the SDK sends a
            // real Graph request and calls back when the response arrives.
            Result result = IsLoggedIn ? FBStandIn.Graph(query, method) : Result.Failed("An active access token must be used to query information about the current user.");
            if (callback != null) callback(result);
        }

        /// <summary>The request dialog, where the user would pick the recipients: nobody picks here, so it is cancelled on the next frame.</summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            // Every argument except callback is ignored, so a signed-in user always gets a cancel
            // with no request id or recipients; in the SDK the result reflects what the user chose
            // in the dialog.
            Result result = IsLoggedIn ? Result.Cancel() : Result.Failed("An active access token must be used to send app requests.");
            if (callback != null) PlayerLoop.Later(() => callback(result));
        }

        public static class Mobile
        {
            /// <summary>The invite dialog has nobody to pick recipients: it is cancelled on the next frame.</summary>
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                if (callback != null) PlayerLoop.Later(() => callback(Result.Cancel()));
            }
        }
    }

    /// <summary>
    /// The sign-in service behind FB. Test-only entries: SignIn (the device's Facebook account, logged in,
    /// with its friends), SignOut, AddAppRequest (a request received by the signed-in user).
    /// </summary>
    public static class FBStandIn
    {
        public sealed class User
        {
            public User(string id, string firstName, string lastName) { Id = id; FirstName = firstName; LastName = lastName; }
            public string Id { get; private set; }
            public string FirstName { get; private set; }
            public string LastName { get; private set; }
        }

        public sealed class AppRequestRecord
        {
            public string Id, FromId, FromName, Message, Data;
        }

        internal static User account;
        static string accountToken;
        static List<User> friends = new List<User>();
        static readonly Dictionary<string, string> issuedTokens = new Dictionary<string, string>();
        static readonly List<AppRequestRecord> inbox = new List<AppRequestRecord>();

        public static void SignIn(string userId, string token, string firstName, string lastName, params User[] userFriends)
        {
            account = new User(userId, firstName, lastName);
            accountToken = token;
            friends = new List<User>(userFriends);
            inbox.Clear();
            IssueToken(new[] { "public_profile", "email", "user_friends" });
        }

        public static void SignOut()
        {
            account = null;
            AccessToken.CurrentAccessToken = null;
            friends = new List<User>();
            inbox.Clear();
            issuedTokens.Clear();
        }

        internal static void IssueToken(IEnumerable<string> permissions)
        {
            issuedTokens[accountToken] = account.Id;
            AccessToken.CurrentAccessToken = new AccessToken(accountToken, account.Id, DateTime.UtcNow.AddDays(60), permissions);
        }

        /// <summary>The Facebook user a token was issued to, or null (what a server asks Facebook).</summary>
        internal static string UserIdForToken(string token)
        {
            string id;
            return token != null && issuedTokens.TryGetValue(token, out id) ? id : null;
        }

        internal static IEnumerable<string> FriendIdsOf(string userId)
        {
            return account != null && account.Id == userId ? friends.Select(f => f.Id).ToList() : new List<string>();
        }

        static string Name(User u) { return u.FirstName + " " + u.LastName; }

        internal static Result Graph(string query, HttpMethod method)
        {
            string[] parts = (query ?? "").TrimStart('/').Split(new[] { '?' }, 2);
            string[] path = parts[0].Split('/');
            var args = new Dictionary<string, string>();
            if (parts.Length > 1)
                foreach (string pair in parts[1].Split('&'))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    args[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
                }
            string[] fields = args.ContainsKey("fields") ? args["fields"].Split(',') : new[] { "id", "name" };
            User user = path[0] == "me" || (account != null && path[0] == account.Id) ? account : friends.Find(f => f.Id == path[0]);

            if (method == HttpMethod.DELETE && path.Length == 1)
            {
                int removed = inbox.RemoveAll(r => r.Id == path[0]);
                return removed > 0 ? Result.Of(new Dictionary<string, object> { { "success", true } }) : Result.Failed("(#100) Unknown object " + path[0]);
            }
            if (method != HttpMethod.GET || user == null)
                return Result.Failed("(#803) Some of the aliases you requested do not exist: " + parts[0]);
            if (path.Length == 1) return Result.Of(Fields(user, fields));

            string edge = path[1];
            int limit = int.MaxValue;
            int dot = edge.IndexOf(".limit(", StringComparison.Ordinal);
            if (dot >= 0)
            {
                limit = int.Parse(edge.Substring(dot + 7).TrimEnd(')'), CultureInfo.InvariantCulture);
                edge = edge.Substring(0, dot);
            }
            if (edge == "picture")
            {
                int width = args.ContainsKey("width") ? int.Parse(args["width"], CultureInfo.InvariantCulture) : 50;
                int height = args.ContainsKey("height") ? int.Parse(args["height"], CultureInfo.InvariantCulture) : 50;
                return new Result { ResultDictionary = new Dictionary<string, object>(), RawResult = "", Texture = new Texture2D(width, height) };
            }
            if (edge == "friends" && user == account)
            {
                List<object> data = friends.Take(limit).Select(f => (object)Fields(f, fields)).ToList();
                return Result.Of(new Dictionary<string, object> { { "data", data }, { "summary", new Dictionary<string, object> { { "total_count", (long)friends.Count } } } });
            }
            if (edge == "apprequests" && user == account)
            {
                List<object> data = inbox.Take(limit).Select(r => (object)new Dictionary<string, object>
                {
                    { "id", r.Id }, { "message", r.Message }, { "data", r.Data },
                    { "from", new Dictionary<string, object> { { "id", r.FromId }, { "name", r.FromName } } }
                }).ToList();
                return Result.Of(new Dictionary<string, object> { { "data", data } });
            }
            return Result.Failed("(#100) Unknown path components: /" + edge);
        }

        static Dictionary<string, object> Fields(User u, string[] fields)
        {
            var all = new Dictionary<string, object> { { "id", u.Id }, { "name", Name(u) }, { "first_name", u.FirstName }, { "last_name", u.LastName } };
            var result = new Dictionary<string, object>();
            foreach (string f in fields)
                if (all.ContainsKey(f.Trim())) result[f.Trim()] = all[f.Trim()];
            if (!result.ContainsKey("id")) result["id"] = u.Id;
            return result;
        }
    }
}

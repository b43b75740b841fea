/*
 * Wraps the Facebook SDK behind static calls. Init, Login and FetchUserInfo share one flow that
 * ends by reading the signed-in user's id and names into userInfo. Other calls fetch friends,
 * profile pictures and app requests, or send invites and game requests. Each completion callback
 * waits in a single static field until the SDK answers, so a repeated call made before the answer
 * replaces the earlier callback. Login, user-info, friends-list and app-request failures are
 * stored in lastError, which Error exposes and which later successes do not clear.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
using Facebook.MiniJSON;
using Util;

namespace App
{
    public static class FacebookController
    {
        public delegate void Callback();
        public delegate void UserListCallback( List<FacebookUserInfo> list );
        public delegate void UserPictureCallback( Sprite picture );

        /// <summary>
        /// One slot per operation. The SDK response handlers read these fields instead of capturing
        /// the caller's delegate.
        /// </summary>
        static Callback onInitializeCallback = null;
        static Callback onGetUserInfoCallback = null;
        static Callback onLoginSuccessCallback = null;
        static Callback onLoginFailureCallback = null;

        static UserListCallback onReadFriendsListCallback = null;

        static FacebookUserInfo userInfo = null;
        static string lastError = null;

        public static bool GotUserInfo
        {
            get { return ( userInfo != null ); }
        }

        public static string Error
        {
            get { return lastError; }
        }

        public static FacebookUserInfo UserInfo
        {
            get { return userInfo; }
        }

        public static void Init( Callback onInitialized )
        {
            // The callback runs only after the login state is checked, so when a session already
            // exists, the user info has been requested and answered first.
            onInitializeCallback = onInitialized;
            // When the SDK is already initialised, OnFBInitFinished is called directly.
            if ( !FB.IsInitialized )
            {
                FB.Init( OnFBInitFinished, null );
            }
            else
            {
                OnFBInitFinished();
            }
        }

        public static void Login( Callback onLoginSuccess, Callback onLoginFailure )
        {

            onLoginSuccessCallback = onLoginSuccess;
            onLoginFailureCallback = onLoginFailure;
            var permissions = new List<string>() { "user_friends", "email", "public_profile" };
            FB.LogInWithReadPermissions( permissions, OnFBLoginResult );
        }

        public static void ReadFriendsList( UserListCallback onReadFriendsList, int limit = 0 )
        {
            onReadFriendsListCallback = onReadFriendsList;
            // A limit of 0 omits the modifier; a limit of 25 builds
            // "/me/friends.limit(25)?fields=id,first_name,last_name".
            FB.API( "/me/friends" + ( limit != 0 ? ".limit(" + limit + ")" : string.Empty ) + "?fields=id,first_name,last_name", HttpMethod.GET, OnGetFriendList, null );            
        }

        private const string app_link = "https://fb.me/YOUR_APP_LINK_ID";

        static void OnGetFriendList( IGraphResult result )
        {
            if ( result.Error != null )
            {
                lastError = result.Error;
                Debug.LogError( "GetFriendList error: " + result.Error );
                // Failure is reported as null, whereas a reply without a data key gives an empty
                // list.
                onReadFriendsListCallback( null );
                return;
            }

            var dictionary = Json.Deserialize( result.RawResult ) as Dictionary<string, object>;

            List<FacebookUserInfo> list = new List<FacebookUserInfo>();

            object dataOut;
            if ( dictionary.TryGetValue( "data", out dataOut ) )
            {
                var list2 = ( dataOut as List<object> );
                // Capacity is preset to the number of entries so that adding them does not grow
                // the list repeatedly.
                list.Capacity = list2.Count;

                for ( int i = 0; i < list2.Count; i++ )
                {
                    // Each entry goes through the object constructor, which reads its id,
                    // first_name and last_name keys.
                    FacebookUserInfo userRef = new FacebookUserInfo( list2[i] );
                    list.Add( userRef );
                }
            }

            onReadFriendsListCallback( list );
        }



        public static void Logout()
        {
            FB.LogOut();
            // Clearing userInfo makes GotUserInfo report false until the next fetch.
            userInfo = null;
        }

        public static void GetMyPicture( int width, int height, UserPictureCallback onGetPicture, Callback onGetPictureFail )
        {
            // The lambda binds this call's own callbacks, so overlapping picture requests do not
            // replace each other as the static slots do.
            FB.API( "me/picture?width=" + width + "&height=" + height, HttpMethod.GET, ( IGraphResult fbResult ) =>
            {
                OnGetPicture( fbResult, onGetPicture, onGetPictureFail );
            } );
        }

        public static void GetUserPicture( long id, int width, int height, UserPictureCallback onGetPicture, Callback onGetPictureFail )
        {
            FB.API( id.ToString() + "/picture?width=" + width + "&height=" + height, HttpMethod.GET, ( IGraphResult fbResult ) =>
            {
                OnGetPicture( fbResult, onGetPicture, onGetPictureFail );
            } );
        }

        static void OnFBInitFinished()
        {
            if ( FB.IsLoggedIn )
            {
                // With a restored session, the init callback waits until the user info request
                // completes.
                FetchUserInfo( onInitializeCallback );
            }
            else
            {
                onInitializeCallback();
            }
        }

        public static void FetchUserInfo( Callback onUserInfoReceived )
        {
            // Cleared first, so GotUserInfo is false while the request is pending and stays false
            // if it fails.
            userInfo = null;
            onGetUserInfoCallback = onUserInfoReceived;


            FB.API( "/me?fields=id,first_name,last_name", HttpMethod.GET, OnGetUserInfo, null );
        }

        static void OnGetUserInfo( IGraphResult result )
        {
            if ( result.Error == null )
            {
                var dictionary = Json.Deserialize( result.RawResult );
                // The cast to object selects the constructor that converts the parsed value to a
                // dictionary.
                userInfo = new FacebookUserInfo( ( object )dictionary );
            }
            else
            {
                lastError = result.Error;
            }

            // The stored callback runs on success and on error alike; callers tell the two apart
            // with GotUserInfo or Error.
            onGetUserInfoCallback();
        }


        static void OnFBLoginResult( ILoginResult result )
        {
            if ( result.Error == null )
            {
                // No error but no session still counts as failure, with a fixed message.
                if ( FB.IsLoggedIn )
                {
                    // onLoginSuccess is called once the user info request finishes, even if that
                    // request fails.
                    FetchUserInfo( onLoginSuccessCallback );
                }
                else
                {
                    lastError = "Facebook login failed or cancelled.";
                    onLoginFailureCallback();
                }
            }
            else
            {
                lastError = result.Error;
                Debug.LogError( result.Error );
                onLoginFailureCallback();
            }
        }

        static void OnGetPicture( IGraphResult result, UserPictureCallback onGetPictureCallback, Callback onFailCallback )
        {
            if ( result.Error == null )
            {
                // The downloaded texture is wrapped whole in a Sprite with its pivot at the centre
                // (0.5, 0.5).
                onGetPictureCallback( Sprite.Create( result.Texture, new Rect( 0, 0, result.Texture.width, result.Texture.height ), new Vector2( 0.5f, 0.5f ) ) );
            }
            else
            {
                Debug.LogError( "FB Error: " + result.Error );
                // The failure callback is optional.
                if ( onFailCallback != null )
                {
                    onFailCallback();
                }
            }
        }


        public static void AppIvite(UnityEngine.Events.UnityAction onFinish)
        {
            System.Uri appLinkUrl;
            appLinkUrl = new System.Uri(app_link);
            // onFinish runs after every result, including errors and cancellation; the result
            // itself is only logged.
            FB.Mobile.AppInvite(appLinkUrl, null, result =>
            {
                Debug.LogError(result);
                onFinish();
            });
        }

        /// <summary>
        /// Sends a game request to up to maxRecipients users with a fixed message, data string and
        /// title. onFinish receives the number of recipients chosen.
        /// </summary>
        public static void GameRequest(int maxRecipients, UnityEngine.Events.UnityAction<int> onFinish)
        {
          
            List<object> filters = new List<object>() { "app_non_users" };
            Debug.LogError("maxRecipients: " + maxRecipients);
            FB.AppRequest(
               message: "Such and such sent you a gift! Come join ambitious dirt to see what's inside this box",
               to: null,
               filters: null,
               excludeIds: null,
               maxRecipients: maxRecipients,
               data: "GIFT_GRANT Privolin",
               title: "You have a gift!",
               callback: result =>
                {
                    
                    Debug.LogError(result.RawResult);
                    // A null recipient list reports 0 recipients.
                    if (result.To == null)
                    {
                        if (onFinish != null)
                        {
                            onFinish(0);
                        }
                        return;
                    }
                    Debug.LogError(result.To.ToString());

                    // Recipients are counted by joining the ids with commas and splitting the
                    // string again: ids 1, 2 and 3 give "1,2,3" and a count of 3.
                    int numCount = Facebook.Unity.Utilities.ToCommaSeparateList(result.To).Split(',').Length;
                    if (onFinish != null)
                    {
                        if (numCount > 0)
                        {
                            onFinish(numCount);
                        }
                        else
                        {
                            onFinish(0);
                        }
                        
                    }
                }
            );
        }

        public static void HandleGameRequests(UnityEngine.Events.UnityAction<List<AppRequestInfo>> onGetResult)
        {
            // On error, only lastError is set; onGetResult is not called.
            FB.API("/me/apprequests", HttpMethod.GET, result =>
            {

                if (result.Error == null)
                {
                    List<AppRequestInfo> resultList = new List<AppRequestInfo>();
                    var dictionary = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
                    object dataOut;
                    if (dictionary.TryGetValue("data", out dataOut))
                    {
                        var list2 = (dataOut as List<object>);

                        for (int i = 0; i < list2.Count; i++)
                        {
                            AppRequestInfo requestDataRef = new AppRequestInfo(list2[i]);
                            resultList.Add(requestDataRef);

                            Debug.LogError(requestDataRef.id);
                            Debug.LogError(requestDataRef.fromName);
                            Debug.LogError(list2[i]);

                            // Each request is deleted after it is read, so the next call does not
                            // return it again. The DELETE runs asynchronously, so onGetResult can
                            // fire before the deletions finish, and their outcome is only logged.
                            FB.API("/" + requestDataRef.id, Facebook.Unity.HttpMethod.DELETE, deleteRes =>
                            {
                                Debug.LogError(deleteRes.Error);
                            }
                            );
                        }
                    }
                        
                    if (onGetResult != null)
                        onGetResult(resultList);
                }
                else
                {
                    lastError = result.Error;
                }
            });
        }

        static void OnGetAppRequests(IGraphResult result)
        {
            if (result.Error == null)
            {
                var dictionary = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
                Debug.LogError(dictionary["data"]);
                object dataOut;
                if (dictionary.TryGetValue("data", out dataOut))
                {
                    var list2 = (dataOut as List<object>);

                    for (int i = 0; i < list2.Count; i++)
                    {
                        AppRequestInfo requestDataRef = new AppRequestInfo(list2[i]);

                        Debug.LogError(requestDataRef.id);
                        Debug.LogError(requestDataRef.fromName);
                        Debug.LogError(list2[i]);
                    }
                }
            }
            else
            {
                lastError = result.Error;
            }
        }

       
    }
}

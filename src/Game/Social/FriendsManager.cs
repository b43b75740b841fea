/*
 * Holds the player's Facebook profile, friends and up to ten neighbours keyed by PlayFab ID, on a
 * singleton that persists across scenes. Initialize runs LoadNeighbours. When Facebook is linked,
 * it fetches the player's name and the friends list and maps the first friends to PlayFab IDs. It
 * then loads house data for the player and the neighbours and basic progress for the neighbours.
 * The coroutines wait on flags or counters that PlayFab and Facebook callbacks change, then report
 * through onFinish, OnInitialized and a "FriendsManagerLoaded" event. SwapNeighbours replaces one
 * neighbour with another using the same lookups.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using App;
using App.UI;
using Game.Social;
using PlayFab;
using PlayFab.ClientModels;
using Backend;
using FullInspector;
using Com.TheFallenGames.OSA.DataHelpers;
using Game.Analytics;

namespace Game.Social
{
    public class FriendsManager : MonoBehaviour
    {
        /// <summary>
        /// Only the first CAPACITY friends in sorted order are sent for PlayFab lookup; only those
        /// that get an ID become neighbours.
        /// </summary>
        public const int CAPACITY = 10;
        private const string globalStatisticName = "propertyValue";

        /// <summary>
        /// Replaced on each friends load and sorted by last name, then first name; it holds every
        /// friend, not only neighbours.
        /// </summary>
        public List<FacebookUserInfo> allFriends;
        /// <summary>
        /// Keyed by PlayFab ID; filled in LoadFriends and SwapNeighbours and cleared at the start
        /// of each LoadNeighbours.
        /// </summary>
        public Dictionary<string, FacebookUserInfo> neighbours;
        public FacebookUserInfo playerFbInfo;
        public Dictionary<string, FacebookUserInfo> neighboursByPlayfabID;
        /// <summary>
        /// Invoked at the end of every LoadNeighbours with the house-data result, whether or not an
        /// onFinish was given.
        /// </summary>
        public UnityAction<bool> OnInitialized;
        public bool initialized;

        /// <summary>
        /// Builds a new list on each read, leaving out entries whose ID is -1.
        /// </summary>
        public List<FacebookUserInfo> FriendsOnly
        {
            get {
                List<FacebookUserInfo> friends = new List<FacebookUserInfo>();

                foreach(FacebookUserInfo info in neighbours.Values)
                { if (info.ID != -1) friends.Add(info); }

                return friends;
            }
        }

        public static FriendsManager Instance
        {
            get {
                // Created on first access on a new GameObject and kept across scenes; later reads
                // return the same component.
                if (instance == null) {
                    GameObject gameObj = new GameObject("FriendsManager");
                    instance = gameObj.AddComponent<FriendsManager>();

                    DontDestroyOnLoad(instance);
                }
                return FriendsManager.instance;
            }
        }

        private App.UI.CanvasLogic loadingCanvas;
        private static FriendsManager instance;
        private static UnityAction us;

        public FriendsManager() {}

        public void Awake() {
            // Set up here so reads of neighbours before Initialize do not hit null.
            neighbours = new Dictionary<string, FacebookUserInfo>();
            initialized = false;
            playerFbInfo = new FacebookUserInfo();
        } 

        public void Initialize(UnityAction<bool> onFinish)
        {
            // A new dictionary replaces the old one, so code holding the previous dictionary keeps
            // the old entries.
            neighbours = new Dictionary<string, FacebookUserInfo>();
            initialized = false;
            StartCoroutine(LoadNeighbours(onFinish));
        }

        public void ResetData()
        {
            foreach(FacebookUserInfo info in neighbours.Values)
            {
                // Each entry is reset with Init(true) before the collections are emptied.
                info.Init(true);
            }
            neighbours.Clear();
            allFriends.Clear();
        }

        /// <summary>
        /// Waits on the done flag, which is set inside the PlayFab callbacks, or straight away if
        /// the friends list comes back null.
        /// </summary>
        private IEnumerator LoadFriends()
        {
            bool done = false;
            App.FacebookController.ReadFriendsList((List<FacebookUserInfo> result) =>
            {   
                allFriends = result ?? new List<FacebookUserInfo>();
                allFriends.Sort(delegate(FacebookUserInfo a, FacebookUserInfo b)
                { 
                    // Orders by last name, and by first name when last names are equal.
                    if(a.lastName.CompareTo(b.lastName) == 0)
                        return a.firstName.CompareTo(b.firstName);
                    else
                        return a.lastName.CompareTo(b.lastName);
                });

                GetPlayFabIDsFromFacebookIDsRequest idsRequest = new GetPlayFabIDsFromFacebookIDsRequest();
                idsRequest.FacebookIDs = new List<string>();
                int addedCount = 0;
                Dictionary<string, FacebookUserInfo> tempNeighbours = new Dictionary<string, FacebookUserInfo>();

                // A null list is kept as an empty one, so Sort and later reads still work, and
                // it ends the load here.
                if(result == null)
                {
                    Debug.Log ("LoadFriends: Friends list is empty");
                    done = true;
                    return;
                }
                else
                {
                    Debug.Log ("LoadFriends: Processing friends list");
                }

                foreach(FacebookUserInfo info in result)
                {
                    info.CacheProfilePic();

                    // With 14 friends, all 14 cache their picture but only the first 10 are marked
                    // favourite and sent for lookup.
                    if(addedCount < CAPACITY)
                    {
                        info.favourite = true;
                        idsRequest.FacebookIDs.Add(info.ID.ToString() );
                        // Add throws if the same Facebook ID appears twice among the first
                        // CAPACITY friends.
                        tempNeighbours.Add(info.ID.ToString(), info );
                        addedCount++;
                    }
                }
                PlayFabClientAPI.GetPlayFabIDsFromFacebookIDs(idsRequest, 
                    (GetPlayFabIDsFromFacebookIDsResult pfabResult) =>{

                        Debug.Log(PlayFab.Json.JsonWrapper.SerializeObject(pfabResult ));
                    for(int i = 0; i < pfabResult.Data.Count; ++i)
                        if(pfabResult.Data[i].PlayFabId != null)
                        { 
                            // Relies on the returned FacebookId matching a key added above.
                            tempNeighbours[pfabResult.Data[i].FacebookId].playfabId = pfabResult.Data[i].PlayFabId;


                            string id = pfabResult.Data[i].PlayFabId.ToString();
                            // A PlayFab ID already present keeps its first entry.
                            if(!neighbours.ContainsKey(id) )
                                neighbours.Add(id, tempNeighbours[pfabResult.Data[i].FacebookId]);
                        }
                    // done is set on success and on error, so the wait loop always ends once
                    // PlayFab answers.
                    done = true;
                },
                    (PlayFabError error) =>{

                        Debug.LogError(error);
                    done = true;
                });
            });
            while(!done) yield return null;
        }

        private IEnumerator GetDataFromFacebook()
        {
            bool done = false;
            string name;
            Facebook.Unity.FB.API("me?fields=name", Facebook.Unity.HttpMethod.GET, 
                (Facebook.Unity.IGraphResult result) => { 
                    if(result.Error == null)
                    {
                        // Runs only when the Graph call has no error; the player info is then
                        // rebuilt with the linked PlayFab ID.
                        name = result.ResultDictionary["name"].ToString();

                        FacebookUserInfo info = new FacebookUserInfo(FacebookController.UserInfo.ID, name, string.Empty);
                        playerFbInfo = info;
                        playerFbInfo.playfabId =BackEndController.playFabId;
                        playerFbInfo.CacheProfilePic(); 
                    }
                    else
                        Debug.LogError("GetDataFromFacebook: " + (result.Error == null ? string.Empty : result.Error) );
                    // Set on both outcomes, so a failed Graph call still lets LoadNeighbours
                    // continue with the old playerFbInfo.
                    done = true;
                });
            while(!done) yield return null;
        }

        // needed when the player hasn't linked with Facebook yet
        // since friends manager could not be initialized without Playfab ID
        private IEnumerator GetPlayFabIDFromFacebookID()
        {
            bool done = false;

            PlayFabClientAPI.GetPlayFabIDsFromFacebookIDs(
                new GetPlayFabIDsFromFacebookIDsRequest(){ FacebookIDs = new List<string>(){ FacebookController.UserInfo.ID.ToString() } } , 
                (GetPlayFabIDsFromFacebookIDsResult pfabResult) =>{

                    // If several results carry an ID, the last non-null one is kept.
                    for(int i = 0; i < pfabResult.Data.Count; ++i)
                        if(pfabResult.Data[i].PlayFabId != null)
                            BackEndController.playFabId = pfabResult.Data[i].PlayFabId;

                    done = true;
            }, 
                (PlayFabError error) =>{
                    Debug.LogError(error);
                    done = true; });
            while(!done) yield return null;
        }


        private IEnumerator LoadNeighbours(UnityAction<bool> onFinish)
        {
            initialized = false;
            neighbours.Clear();

            if(BackEndController.IsFacebookLinked)
            {
                IEnumerator facebookData = GetDataFromFacebook();
                while(facebookData.MoveNext()) yield return null;

                IEnumerator friends = LoadFriends();
                while(friends.MoveNext()) yield return null;
            }
            else
            {
                // Without a Facebook link the player gets a profile built from the PlayFab ID, and
                // neighbours stay empty.
                playerFbInfo = new FacebookUserInfo(BackEndController.playFabId, string.Empty, string.Empty);
            }

            bool houseDataSuccess = false;
            // One count each for the house load and the progress load. The unlinked path takes the
            // second count at once, so the wait ends after the house load alone.
            int taskToFinish = 2;

            List<string> userIds = new List<string>();

            if(Instance.playerFbInfo != null)
                userIds.Add(Instance.playerFbInfo.playfabId);

            foreach(string key in Instance.neighbours.Keys)
                userIds.Add(key);

            // Asks for the player and every neighbour, but only neighbour entries receive house
            // data.
            BackEndController.LoadHouseData(userIds,
                (List<LoadHouseDataResultElem> results) => {
                    foreach(LoadHouseDataResultElem elem in results)
                    {
                        if(neighbours.ContainsKey(elem.PlayFabId))
                        {
                            neighbours[elem.PlayFabId].HouseInfo = elem.Data;
                        }
                    }

                    houseDataSuccess = true;
                    --taskToFinish;
                },
                () => {
                    houseDataSuccess = false;
                    --taskToFinish;
                });

            userIds.Clear();
            // Progress is requested only for neighbours whose ID is not -1, and never for the
            // player.
            foreach(string key in neighbours.Keys)
            {
                if(neighbours[key].ID !=-1)
                    userIds.Add(key);
            }

            if(BackEndController.IsFacebookLinked)
            BackEndController.LoadBasicProgressData(userIds,
                (Dictionary<string, FacebookUserInfo.ScoreHighlight> results) => {
                    foreach(string key in results.Keys)
                    {
                        if(neighbours.ContainsKey(key))
                        {
							neighbours[key].basicProgress = results[key];
                        }
                    }

                    --taskToFinish;
                },
                () => {
                    --taskToFinish;
                });
            else
            --taskToFinish;

            while(taskToFinish > 0) yield return null;

            // initialized is set and friends' high scores processed only when a finish callback
            // was passed.
            if(onFinish != null)
            {
                if(BackEndController.IsFacebookLinked)
                    StaticGameData.ProcessFriendsHighScore();

                instance.initialized = true;
                onFinish(houseDataSuccess);
            }

            if(OnInitialized != null)
                OnInitialized(houseDataSuccess);

            // The event fires only when house data loaded.
            if(houseDataSuccess)
            {
                Util.SimpleEventManager.Instance.TriggerEvent("FriendsManagerLoaded");
            }

			// Each pending Facebook game request gives the player a gift tagged with the sender's
			// name, then refetches the inventory.
			App.FacebookController.HandleGameRequests((List<AppRequestInfo> result) =>{
				foreach (AppRequestInfo appRequest in result)
				{
					GiftingManager.Instance.Gift(playerFbInfo.playfabId,()=>{GiftingManager.Instance.FetchInventory();},null, true, appRequest.fromName);
				}});
        }

        /// <summary>
        /// taskToFinish starts at 2: house load and progress load each take one. If the house load
        /// fails it takes both; if the ID lookup fails it takes both as well.
        /// </summary>
        public IEnumerator SwapNeighbours(FacebookUserInfo userFrom, FacebookUserInfo userTo)
        {
            GetPlayFabIDsFromFacebookIDsRequest idsRequest = new GetPlayFabIDsFromFacebookIDsRequest();
            idsRequest.FacebookIDs = new List<string>() {userTo.ID.ToString()};
            int taskToFinish = 2;

            PlayFabClientAPI.GetPlayFabIDsFromFacebookIDs(idsRequest, 
                (GetPlayFabIDsFromFacebookIDsResult pfabResult) =>{                 
                    for(int i = 0; i < pfabResult.Data.Count; ++i)
                    { 
                        // With several results, the last PlayFab ID wins, and it may be null.
                        userTo.playfabId = pfabResult.Data[i].PlayFabId;
                    }

                    BackEndController.LoadHouseData(new List<string>(){userTo.playfabId},
                        (List<LoadHouseDataResultElem> houseResults) =>{
                            // The old neighbour is removed only after the new house data arrives.
                            // If that data comes back empty, the old one is removed and no
                            // replacement is added.
                            neighbours.Remove(userFrom.playfabId);
                            foreach(LoadHouseDataResultElem elem in houseResults)
                            {
                                userTo.HouseInfo = elem.Data;
                                // Add throws if userTo is already a neighbour under this ID.
                                neighbours.Add(userTo.playfabId, userTo );
                                if(PopulateNeighborhood.Instance)
                                    PopulateNeighborhood.Instance.SwapHouse(userFrom, userTo);
                            }
                            // Takes the house-load count before the progress request starts, so
                            // the wait still needs the progress callback.
                            --taskToFinish;

                            BackEndController.LoadBasicProgressData(new List<string>(){userTo.playfabId},
                                (Dictionary<string, FacebookUserInfo.ScoreHighlight>scoreResults) =>{
                                    foreach(string key in scoreResults.Keys)
                                        if(neighbours.ContainsKey(key))
                                    {
										neighbours[key].basicProgress = scoreResults[key];
                                    }

                                    StaticGameData.ProcessFriendsHighScore();
                                    --taskToFinish;
                                },
                                () =>{--taskToFinish;});
                        },
                        () =>{taskToFinish -= 2;}); 
                },
                (PlayFabError error) =>{
                    Debug.LogError(error);
                    taskToFinish -= 2;});
            while(taskToFinish > 0) yield return null;
        }

        public void Invite()
        {
            App.FacebookController.AppIvite(()=>{
                // The analytics event is sent from the invite callback, not when the dialog opens.
                AnalyticsManager.Event_FBFriendInvited();
            });
        }

        private void Update()
        {   
            // Holding left Control and releasing F forces a connection attempt; this check runs
            // every frame on the singleton.
            if(Input.GetKey(KeyCode.LeftControl) && Input.GetKeyUp(KeyCode.F))
            {
                Debug.Log("Forcing Playfab connection...");
                ADConnectionManager.Connect(null);
            }
        }
    }
}

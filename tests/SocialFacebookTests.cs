using System.Collections.Generic;
using System.Linq;
using App;
using App.UI;
using Backend;
using Facebook.Unity;
using Game.Social;
using Game.UI;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Facebook connect and disconnect, and the friends it brings as neighbours.</summary>
    public class SocialFacebookTests : SocialWorld
    {
        /// <summary>The phone has this Facebook account; the game is not connected to it yet.</summary>
        static void DeviceAccount(params FBStandIn.User[] friends)
        {
            // The account is signed in and then logged out, so Connect has to log in to Facebook
            // itself.
            FBStandIn.SignIn("100", "token-100", "Ann", "Lee", friends);
            FB.LogOut();
        }

        static GameObject Dialog<T>() where T : BaseDialogLogic
        {
            // Builds a dialog asset named after T for StreetRig.Boot. Pop-ups are also dimmed, and
            // the connect canvas gets an Image on its vignette.
            GameObject dialog = StreetRig.Asset(typeof(T).Name, typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster), typeof(T));
            if (dialog.GetComponent<T>() is PopUpDialogLogic popUp) StreetRig.Dim(popUp);
            if (dialog.GetComponent<T>() is FacebookConnectCanvasLogic connect) StreetRig.Add(connect.vignette, typeof(Image));
            return dialog;
        }

        [Fact]
        public void ConnectWithNobodySignedInShowsTheErrorAndKeepsTheDevicePlayer()
        {
            // No Facebook account is signed in here, and InfoDialog is registered so the error
            // message has a prefab to show.
            StreetRig.Boot(new Dictionary<UIPrefabKey, GameObject> { { UIPrefabKey.InfoDialog, Dialog<OKMessageCanvasLogic>() }, { UIPrefabKey.FacebookConnect, Dialog<FacebookConnectCanvasLogic>() } });
            ADConnectionManager.TryAutoLogin();
            Answers();
            string devicePlayer = BackEndController.playFabId;
            bool connected = false;

            ADConnectionManager.Connect(() => connected = true);
            // One second passes, and within it the callback must not run and the pending flag must
            // clear.
            PlayerLoop.RunFor(1);

            Assert.False(connected);
            Assert.False(BackEndController.IsFacebookLinked);
            Assert.False(ADConnectionManager.PendingConnection);
            Assert.Equal(devicePlayer, BackEndController.playFabId);
            Assert.NotNull(Object.FindObjectOfType<OKMessageCanvasLogic>());
        }

        [Fact]
        public void ConnectLinksTheFacebookPlayerAndLogoutReturnsToTheDevicePlayer()
        {
            RegisterGiftingManager();
            DeviceAccount();
            ADConnectionManager.TryAutoLogin();
            Answers();
            string devicePlayer = BackEndController.playFabId;
            var linked = new List<bool>();
            // Each link change is recorded in order, so the test expects true on connect and false
            // on logout.
            BackEndController.OnFacebookLinked = linked.Add;
            bool connected = false;

            ADConnectionManager.Connect(() => connected = true);
            RunUntil(() => connected);

            Assert.Equal(new[] { true }, linked);
            // Connecting moves the session to a different PlayFab player, and lastLoginId follows
            // it.
            Assert.NotEqual(devicePlayer, BackEndController.playFabId);
            Assert.Equal(BackEndController.playFabId, StaticGameData.CurrentProgressData.lastLoginId);
            Assert.Contains(UnityEngine.Analytics.Analytics.SentEvents, e => e.Key == "FBConnected");
            Assert.True(BackEndController.IsFacebookLinked);
            Assert.True(FB.IsLoggedIn);
            Assert.False(ADConnectionManager.PendingConnection);

            // The callback is null. Logout returns to the device player and empties the
            // neighbours.
            ADConnectionManager.LogoutFromFacebook(null);
            Answers();
            Assert.Equal(devicePlayer, BackEndController.playFabId);
            Assert.Equal(new[] { true, false }, linked);
            Assert.Empty(FriendsManager.Instance.neighbours);
        }

        /// <summary>When the Graph no longer answers the friends list, loading the neighbours still finishes.</summary>
        [Fact]
        public void LoadingNeighboursFinishesWhenTheFriendsListCannotBeRead()
        {
            DeviceAccount(new FBStandIn.User("202", "Cid", "Adams"));
            ADConnectionManager.TryAutoLogin();
            Answers();
            bool connected = false;
            ADConnectionManager.Connect(() => connected = true);
            RunUntil(() => connected);
            // Signing out after connecting makes the friends request fail.
            FBStandIn.SignOut();
            bool? loaded = null;

            // Initialize still calls back and marks itself initialized, with an empty friends
            // list.
            FriendsManager.Instance.Initialize(ok => loaded = ok);
            RunUntil(() => loaded != null);

            Assert.True(FriendsManager.Instance.initialized);
            Assert.Empty(FriendsManager.Instance.allFriends);
        }

        [Fact]
        public void FriendsWhoPlayBecomeNeighboursWithTheHousesAndStarsTheySaved()
        {
            // Bob already plays the game with his Facebook account; his phone saved his house and levels.
            FBStandIn.SignIn("201", "token-201", "Bob", "Young");
            // Bob's house and levels are saved under his own PlayFab player. His local data is
            // then wiped so Ann's session starts empty.
            string bobPlayer = null;
            PlayFabClientAPI.LoginWithFacebook(new LoginWithFacebookRequest { AccessToken = "token-201", TitleId = "T", CreateAccount = true }, r => bobPlayer = r.PlayFabId, null);
            Answers();
            PopulateNeighborhood.myHouseData = new HouseData { color = 4, roof = 2 };
            BackEndController.SaveHouseData();
            SetLevels(StaticGameData.CurrentProgressData, (900, 2, false), (300, 3, false), (500, 2, false));
            StaticGameData.CurrentProgressData.SaveDataToPlayFab();
            StaticGameData.ObliterateProgressData();
            PopulateNeighborhood.myHouseData = new HouseData();

            DeviceAccount(new FBStandIn.User("201", "Bob", "Young"), new FBStandIn.User("202", "Cid", "Adams"));
            ADConnectionManager.TryAutoLogin();
            Answers();
            bool? loaded = null;
            bool connected = false;
            // The handler is set before Connect because connecting starts the friends load.
            FriendsManager.Instance.OnInitialized = ok => loaded = ok;

            ADConnectionManager.Connect(() => connected = true);
            RunUntil(() => connected);

            FriendsManager friends = FriendsManager.Instance;
            Assert.True(loaded);
            Assert.True(BackEndController.IsFacebookLinked);
            // Friends are ordered by last name, so Adams comes first although Bob is listed first.
            Assert.Equal(new[] { "Adams", "Young" }, friends.allFriends.Select(f => f.lastName));
            // Cid has no PlayFab account, so only Bob becomes a neighbour.
            Assert.Equal(new[] { bobPlayer }, friends.neighbours.Keys);
            Assert.Equal("Bob Young", friends.neighbours[bobPlayer].FullName);
            Assert.Equal("Ann Lee", friends.playerFbInfo.firstName);
            Assert.Equal(BackEndController.playFabId, friends.playerFbInfo.playfabId);
            Assert.Equal((4, 2), (friends.neighbours[bobPlayer].HouseInfo.color, friends.neighbours[bobPlayer].HouseInfo.roof));
            // The rankings show his score and stars on each level he played.
            Game.LevelProgressData.RealScoreData bobOnFirst = Assert.Single(StaticGameData.GetLevelProgressData(0).realHighScores);
            Game.LevelProgressData.RealScoreData bobOnSecond = Assert.Single(StaticGameData.GetLevelProgressData(1).realHighScores);
            Game.LevelProgressData.RealScoreData bobOnThird = Assert.Single(StaticGameData.GetLevelProgressData(2).realHighScores);
            Assert.Equal((bobPlayer, 900, 2), (bobOnFirst.playfabID, bobOnFirst.score, bobOnFirst.stars));
            Assert.Equal((300, 3), (bobOnSecond.score, bobOnSecond.stars));
            Assert.Equal((500, 2), (bobOnThird.score, bobOnThird.stars));
            Assert.True(friends.initialized);
        }
    }
}

using App;
using Backend;
using PlayFab;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The network state machine and the automatic PlayFab login it starts.</summary>
    public class SocialLoginTests : SocialWorld
    {
        [Fact]
        public void GoingOnlineLogsInWithTheDeviceIdAndRaisesOnLoggedIn()
        {
            int raised = 0;
            // The event must be raised exactly once for a single login.
            BackEndController.OnLoggedIn += () => raised++;
            StaticGameData.InitializeNetworkManager();
            NetworkManagerLogic network = Object.FindObjectOfType<NetworkManagerLogic>();

            // Both conditions are awaited because the network state and the login complete
            // separately.
            RunUntil(() => network.CurrentState == NetworkManagerLogic.State.InternetConnectivity && BackEndController.LoggedIn);

            Assert.True(PlayFabClientAPI.IsClientLoggedIn());
            Assert.NotEqual(string.Empty, BackEndController.playFabId);
            Assert.Equal(1, raised);
            Assert.False(ADConnectionManager.PendingConnection);
        }

        [Fact]
        public void OfflineNothingLogsInAndLosingTheNetworkDropsTheState()
        {
            // Reachability is set before the manager starts, so its first state is NoConnection
            // and no login starts.
            PlayerLoop.SetInternetReachability(NetworkReachability.NotReachable);
            StaticGameData.InitializeNetworkManager();
            NetworkManagerLogic network = Object.FindObjectOfType<NetworkManagerLogic>();

            PlayerLoop.RunFor(1f);
            Assert.Equal(NetworkManagerLogic.State.NoConnection, network.CurrentState);
            Assert.False(BackEndController.LoggedIn);
            Assert.False(PlayFabClientAPI.IsClientLoggedIn());

            PlayerLoop.SetInternetReachability(NetworkReachability.ReachableViaCarrierDataNetwork);
            // Regaining the network is enough to start the automatic login without any other call.
            RunUntil(() => network.ConnectionGainedThisFrame);
            RunUntil(() => BackEndController.LoggedIn);

            PlayerLoop.SetInternetReachability(NetworkReachability.NotReachable);
            // One frame is enough for the state to drop, and ConnectionLostThisFrame is true on
            // that frame.
            PlayerLoop.RunFrame();
            Assert.Equal(NetworkManagerLogic.State.NoConnection, network.CurrentState);
            Assert.True(network.ConnectionLostThisFrame);
        }
    }
}

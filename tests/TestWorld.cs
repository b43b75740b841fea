using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// Puts the engine stand-in and the service stand-ins back to a fresh start, with an empty
    /// persistent-data folder of the test's own.
    /// </summary>
    public static class TestWorld
    {
        public static string Fresh()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
            Environment.SetEnvironmentVariable("UNITY_WEB_HOST", null);
            PlayerLoop.ResetWorld();
            PlayFab.PlayFabServerStandIn.Reset();
            Facebook.Unity.FBStandIn.SignOut();
            UnityEngine.Purchasing.BillingStandIn.Reset();
            FMOD.Studio.StudioStandIn.Reset();
            UnityEngine.Analytics.Analytics.SentEvents.Clear();
            App.StaticGameData.ResetStaticData();
            // The flags the scenes pass each other, the chosen universe, the rooms read and the
            // language database, as at the program's start.
            App.StaticGameData.delayMenuLoaderFinish = false;
            App.StaticGameData.goBackToLevelDesigner = false;
            App.StaticGameData.sendToStreetForItemDisplay = false;
            App.StaticGameData.menuLoaderSceneName = "AmbitiousStreet";
            App.StaticGameData.languageDatabase = null;
            typeof(App.StaticGameData).GetField("universeSettings", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // Nobody logged in to the backend, whose stand-in was just emptied.
            typeof(Backend.BackEndController).GetField("loggedIn", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            Backend.BackEndController.playFabId = string.Empty;
            typeof(App.StaticGameData).GetField("loadedRoomMetadata", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            return dir;
        }
    }
}

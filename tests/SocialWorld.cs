using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using App;
using Backend;
using Game.Social;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// World of the backend and social tests: a fresh engine world whose universe "Social" has one
    /// room of 3 levels, the boot's backend set-up, and the statics that the login, Facebook and
    /// notification code keep for the app's life put back. Dispose leaves nobody logged in and puts
    /// the shipped rooms back.
    /// </summary>
    public abstract class SocialWorld : IDisposable
    {
        protected SocialWorld()
        {
            TestWorld.Fresh();
            Resources.Register("Universes/Social", new TextAsset("[{\"roomName\":\"Social\"}]"));
            Resources.Register("Rooms/Social", new TextAsset("{\"name\":\"Social\",\"levels\":[\"s0.txt\",\"s1.txt\",\"s2.txt\"],\"streaks\":[]}"));
            StaticGameData.LoadRoomsFromUniverse("Social");
            ResetBackend();
        }

        public void Dispose()
        {
            ResetBackend();
            StaticGameData.LoadRoomsFromUniverse(null);
        }

        /// <summary>The boot's backend set-up, with nobody logged in or linked and no handlers left.</summary>
        static void ResetBackend()
        {
            BackEndController.Init();
            SetStatic(typeof(BackEndController), "loggedIn", false);
            BackEndController.playFabId = string.Empty;
            BackEndController.isFacebookLinked = false;
            BackEndController.OnLoggedIn = null;
            BackEndController.OnProgressDataLoaded = null;
            BackEndController.OnFacebookLinked = null;
            SetStatic(typeof(ADConnectionManager), "pendingConnection", false);
            SetStatic(typeof(ADConnectionManager), "loadingCanvas", null);
            SetStatic(typeof(ADConnectionManager), "onFacebookConnectionEstablished", null);
            SetStatic(typeof(FacebookController), "userInfo", null);
            NotificationsScheduler.pushToken = string.Empty;
            // The street makes the player's house before anything is saved.
            PopulateNeighborhood.myHouseData = new HouseData();
        }

        static void SetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
        }

        /// <summary>Runs frames (and lets the ping thread answer) until the condition holds.</summary>
        protected static void RunUntil(Func<bool> condition, float seconds = 5f)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("Condition not reached in " + seconds + " s");
                Thread.Sleep(5);
                PlayerLoop.RunFrame();
            }
        }

        /// <summary>Runs the frames on which the services' answers, and the calls that they chain, arrive.</summary>
        protected static void Answers()
        {
            PlayerLoop.RunFor(0.2f);
        }

        /// <summary>The logged-in player's user data on the server, once the pending answers arrived.</summary>
        protected static Dictionary<string, string> ServerData()
        {
            Answers();
            var data = new Dictionary<string, string>();
            PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => { foreach (var kv in r.Data) data[kv.Key] = kv.Value.Value; }, e => throw new Exception(e.ErrorMessage));
            PlayerLoop.RunFrame();
            return data;
        }

        /// <summary>The GiftingManager prefab as the editor wires it (Resources/Prefabs/Rewards/GiftingManager).</summary>
        protected static void RegisterGiftingManager(params (string content, int rewardId)[] rewards)
        {
            GameObject prefab = new GameObject("GiftingManager");
            GiftingManager manager = prefab.AddComponent<GiftingManager>();
            manager.giftContentAsReward = new GiftingManager.StringIntDictionary();
            foreach (var r in rewards) manager.giftContentAsReward.Add(r.content, r.rewardId);
            Resources.Register("Prefabs/Rewards/GiftingManager", prefab);
        }

        /// <summary>Progress with the first levels scored (stars, key), as played levels leave it.</summary>
        protected static void SetLevels(PlayerProgressData progress, params (int score, int stars, bool key)[] levels)
        {
            for (int i = 0; i < StaticGameData.roomMetadata.TotalLevels(); i++)
            {
                Game.LevelProgressData level = progress.levelProgress[StaticGameData.GetLevelProgressKey(i)];
                level.score = i < levels.Length ? levels[i].score : 0;
                level.numStars = i < levels.Length ? levels[i].stars : -1;
                level.key = i < levels.Length && levels[i].key;
            }
            progress.totalLevelsCompleted = progress.GetTotalLevelsCompleted();
        }
    }
}

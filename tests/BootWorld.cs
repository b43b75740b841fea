using System.Collections.Generic;
using App;
using App.UI;
using Game;
using Game.Rewards;
using Game.UI;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// The boot tests' world: a fresh one with the character colour config the scenes hold and the
    /// reward catalog prefab, and, when a test asks, the other editor's prefabs the boot loads by
    /// Resources path (FMOD manager with its pools, FX config, UI manager and goal icons with
    /// empty tables).
    /// </summary>
    public static class BootWorld
    {
        public static void Fresh()
        {
            TestWorld.Fresh();
            CharacterColorPresetConfig colors = new GameObject("Configs").AddComponent<CharacterColorPresetConfig>();
            Object.DontDestroyOnLoad(colors.gameObject);
            colors.globalPerLevelColorPresetCount = 7;
            colors.colorPresets = new List<CharacterColorPresetConfig.CharacterColorPresetEntry>();
            colors.levelColorSchemes = new List<CharacterColorPresetConfig.LevelColorSchemeEntry>();
            Resources.Register("Prefabs/Rewards/ADRewardCatalog", LevelRig.Prefab("ADRewardCatalog", typeof(Game.Rewards.ADRewardCatalog)));
        }

        /// <summary>
        /// A prefab at a Resources path: registered before its component is added, so it gets no
        /// messages.
        /// </summary>
        public static T Asset<T>(string path) where T : Component
        {
            GameObject go = new GameObject(System.IO.Path.GetFileName(path));
            Resources.Register(path, go);
            return go.AddComponent<T>();
        }

        public static void RegisterFMODManager(params string[] pooledEvents)
        {
            FMODManager manager = Asset<FMODManager>("Prefabs/Game/FMODManager");
            manager.eventInstancePoolSetup = new FMODManager.EventInstancePoolSetup();
            foreach (string path in pooledEvents)
            {
                manager.eventInstancePoolSetup.Add(path, 2);
            }
        }

        public static void RegisterBootPrefabs()
        {
            RegisterFMODManager("snapshot:/VolumeControl", "event:/UI/Loading_Scene");
            Resources.Register("Prefabs/Game/FXManagerConfig", LevelRig.Prefab("FXManagerConfig", typeof(FXManagerConfig)));
            GameObject notice = new GameObject("RewardNotificationUI");
            GameObject claimScreen = new GameObject("ClaimScreen");
            claimScreen.transform.SetParent(notice.transform);
            RewardClaimScreenController claim = new GameObject("Claim").AddComponent<RewardClaimScreenController>();
            claim.transform.SetParent(claimScreen.transform);
            claim.rewardPackageContainer = claim.transform;
            notice.AddComponent<RewardNotificationCanvasLogic>().rewardClaimScreenGO = claimScreen;
            Resources.Register("BootTest/RewardNotificationUI", notice);
            UIManager ui = Asset<UIManager>("Prefabs/Game/UIManager");
            ui.UIPrefabs = new UIManager.UIPrefabsDictionary { { UIPrefabKey.RewardNotification, notice } };
            ui.UIPrefabsCaps = new UIManager.UIPrefabsCapacityDictionary();
            Asset<GoalIconsManager>("Prefabs/Game/GoalIconsManager").backersPrefabs = new List<GoalIconsManager.RoomNameTileBackerPrefabPair>();
        }

        /// <summary>
        /// The landscape and portrait loading-screen canvases, wired as the editor does.
        /// </summary>
        public static Object[] LoadingScreenPrefabs()
        {
            return new Object[]
            {
                LevelRig.Prefab("LoadingScreenLandscape", typeof(Canvas), typeof(LoadingScreenCanvasLogic)),
                LevelRig.Prefab("LoadingScreenPortrait", typeof(Canvas), typeof(LoadingScreenCanvasLogic))
            };
        }

        public static List<string> Errors()
        {
            List<string> errors = new List<string>();
            Application.logMessageReceived += (message, stack, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception)
                {
                    errors.Add(message + "\n" + stack);
                }
            };
            return errors;
        }
    }
}

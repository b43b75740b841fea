using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using App;
using App.UI;
using Game;
using Game.Rewards;
using Game.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// World of the economy tests: a fresh engine world with the colour config the scenes hold and
    /// the shipped default prefs, whose universe "Economy" has room EcoA
    /// (3 levels) and room EcoB (10 levels) behind a gate at 2 keys, an
    /// item catalog and a reward catalog handed in as the editor's prefabs would, and a UI with no
    /// dialogs. Dispose puts the shipped prefs and rooms back for the other tests.
    /// </summary>
    public abstract class EconomyWorld : IDisposable
    {
        public const int GoldenHeartRewardID = 74;

        protected EconomyWorld()
        {
            TestWorld.Fresh();
            CharacterColorPresetConfig colors = new GameObject("Configs").AddComponent<CharacterColorPresetConfig>();
            colors.globalPerLevelColorPresetCount = 7;
            colors.colorPresets = new List<CharacterColorPresetConfig.CharacterColorPresetEntry>();
            colors.levelColorSchemes = new List<CharacterColorPresetConfig.LevelColorSchemeEntry>();
            StaticGameData.InitDefaultPrefs();
            Resources.Register("Universes/Economy", new TextAsset("[{\"roomName\":\"EcoA\"},{\"roomName\":\"EcoB\"}]"));
            Resources.Register("Rooms/EcoA", new TextAsset(Room("EcoA", 3)));
            Resources.Register("Rooms/EcoB", new TextAsset(Room("EcoB", 10)));
            StaticGameData.LoadRoomsFromUniverse("Economy");
            StaticGameData.baseGamePrefs.hardGatesThresholds = new List<int> { 2 };

            ADItemCatalog items = new GameObject("ADItemCatalog").AddComponent<ADItemCatalog>();
            items.starterItems = new List<int>();
            items.editableCatalog = new List<ADItemCatalog.ADItemData>
            {
                new ADItemCatalog.ADItemData { id = 20, type = ADItemCatalog.ADItemType.BoosterJoker, quantity = 2 },
                new ADItemCatalog.ADItemData { id = 40, type = ADItemCatalog.ADItemType.HouseDoor, quantity = 1 },
            };

            ADRewardCatalog rewards = new GameObject("ADRewardCatalog").AddComponent<ADRewardCatalog>();
            rewards.rewardTypeDescriptions = new List<ADRewardCatalog.ADRewardDescription>();
            rewards.rewardCatalog = new List<ADReward>
            {
                Reward(1, ADRewardType.Currency, 100, 0, new ADRewardConditions { rewardEvent = ADRewardEventType.StarGained, starCount = 2 }),
                Reward(2, ADRewardType.Gems, 5, 0, new ADRewardConditions { rewardEvent = ADRewardEventType.StarGained, starCount = 4 }),
                Reward(3, ADRewardType.Booster, 1, 20, new ADRewardConditions { rewardEvent = ADRewardEventType.KeyAcquired, keyCount = 1 }),
                Reward(4, ADRewardType.GiftTicket, 2, 0, new ADRewardConditions { rewardEvent = ADRewardEventType.LevelCompleted, levelCount = 2 }),
                Reward(5, ADRewardType.HouseItem, 1, 40, new ADRewardConditions { rewardEvent = ADRewardEventType.PropertyValueIncreased, propertyValue = StaticGameData.InitialPropertyValue + 500 }),
                Reward(GoldenHeartRewardID, ADRewardType.Energy, 1, 0, new ADRewardConditions { rewardEvent = ADRewardEventType.GiftReceived }),
            };
            rewards.rewardCatalog[0].rewardPoints = 300;
            Resources.Register("Prefabs/Rewards/ADRewardCatalog", rewards.gameObject);

            UIManager.Instance.UIPrefabs = new UIManager.UIPrefabsDictionary();
        }

        public void Dispose()
        {
            StaticGameData.InitDefaultPrefs();
            StaticGameData.LoadRoomsFromUniverse(null);
        }

        protected static PlayerProgressData Progress
        {
            get { return StaticGameData.CurrentProgressData; }
        }

        /// <summary>
        /// The UI the boot prepares (the UIManager prefab with the reward notice in its pools), then
        /// ADRewardManager.Init as the boot calls it.
        /// </summary>
        protected static ADRewardManager InitRewardManager()
        {
            GameObject notice = new GameObject("RewardNotificationUI");
            GameObject claimScreen = new GameObject("ClaimScreen");
            claimScreen.transform.SetParent(notice.transform);
            RewardClaimScreenController claim = new GameObject("Claim").AddComponent<RewardClaimScreenController>();
            claim.transform.SetParent(claimScreen.transform);
            claim.rewardPackageContainer = claim.transform;
            notice.AddComponent<RewardNotificationCanvasLogic>().rewardClaimScreenGO = claimScreen;

            UIManager uiPrefab = new GameObject("UIManager").AddComponent<UIManager>();
            uiPrefab.UIPrefabs = new UIManager.UIPrefabsDictionary { { UIPrefabKey.RewardNotification, notice } };
            uiPrefab.UIPrefabsCaps = new UIManager.UIPrefabsCapacityDictionary();
            GoalIconsManager goalIcons = new GameObject("GoalIconsManager").AddComponent<GoalIconsManager>();
            goalIcons.backersPrefabs = new List<GoalIconsManager.RoomNameTileBackerPrefabPair>();
            Resources.Register("Prefabs/Game/UIManager", uiPrefab.gameObject);
            Resources.Register("Prefabs/Game/GoalIconsManager", goalIcons.gameObject);
            Resources.Register("Prefabs/UI/RewardNotificationUI", notice);

            ADRewardManager manager = ADRewardManager.Get();
            manager.Init();
            return manager;
        }

        /// <summary>
        /// Runs frames (the web requests answer on other threads) until the condition holds.
        /// </summary>
        protected static void RunUntil(Func<bool> condition)
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(5); !condition(); Thread.Sleep(5))
            {
                Assert.True(DateTime.UtcNow < end, "condition not reached in 5 s");
                PlayerLoop.RunFrame();
            }
        }

        /// <summary>
        /// A level launched as the map launches it, and its result posted as the level's end posts
        /// it (the streak the level's end also keeps is played through LevelRig in LevelEndTests).
        /// </summary>
        protected static void PostResult(int globalLevelIdx, bool won, int stars = 1, bool key = false)
        {
            RoomSequence room;
            int localIdx;
            string levelFile;
            Assert.True(StaticGameData.TryGetLevelInfo(globalLevelIdx, out room, out localIdx, out levelFile));
            StaticGameData.LaunchLevelWithLoaderNew("LevelFiles/" + System.IO.Path.GetFileNameWithoutExtension(levelFile), room.name, localIdx);
            StaticGameData.PostGameResultData(new GameResultData { gameWon = won, score = won ? 100 * stars : 0, stars = won ? stars : 0, key = key });
        }

        static string Room(string name, int levelCount)
        {
            string levels = string.Join(",", Enumerable.Range(0, levelCount).Select(i => "\"" + name + i + ".txt\""));
            return "{\"name\":\"" + name + "\",\"levels\":[" + levels + "],\"streaks\":[]}";
        }

        static ADReward Reward(int id, ADRewardType type, int amount, int itemID, ADRewardConditions condition)
        {
            return new ADReward { rewardID = id, rewardItem = new ADRewardItem { rewardType = type, amount = amount, itemCatalogID = itemID }, rewardCondition = condition };
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using App.Audio;
using App.Purchases;
using Game;
using Game.Boosters;
using Game.Statistics;
using LevelSelect;

namespace App
{
    /// <summary>
    /// The state carried between scenes and the services the scenes share: the player's progress
    /// (kept in a local file and pushed to the backend), the room sequence of the universe, the
    /// default prefs, the config components and the flags one scene leaves for the next. The
    /// services are created on first use.
    /// </summary>
    public static class StaticGameData
    {
        /// <summary>
        /// What the level loader scene is to load: the level files, and the room and local index
        /// they were launched from (no room and -1 for a designer test play).
        /// </summary>
        public class LevelLoaderData
        {
            public List<string> levelNames = new List<string>();
            public string roomName;
            public int levelIndex = -1;
        }

        /// <summary>
        /// Property value of a player who has not earned anything yet.
        /// </summary>
        public const int InitialPropertyValue = 100000;

        const string progressFileName = "PlayerProgress.json";
        const string universeSettingsResourcePath = "UniverseSettings";
        const string universeSettingsFilePath = "Assets/Resources/UniverseSettings.json";
        const string configPrefabFolder = "Prefabs/Game/";
        const char progressKeySeparator = '/';

        // Scene flow ----------------------------------------------------------------------------

        /// <summary>
        /// Scene the menu loader scene loads next.
        /// </summary>
        public static string menuLoaderSceneName = "AmbitiousStreet";
        /// <summary>
        /// While set, the menu loader keeps its loading screen up after the scene has loaded.
        /// </summary>
        public static bool delayMenuLoaderFinish;
        /// <summary>
        /// Progress key of the level being played; null when the level has no place in the rooms.
        /// </summary>
        public static string currentLevelProgressKey;
        public static LevelLoaderData levelLoaderData;
        /// <summary>
        /// Called once, by SignalLevelLoadingDone, when the launched level has finished loading.
        /// </summary>
        public static UnityAction onLevelLoadingDone;
        /// <summary>
        /// Index of the gate (the room it closes) opened by the last level result and not yet
        /// shown on the map; -1 when none.
        /// </summary>
        public static int pendingGateUnlockID = -1;
        public static LastPlaySession lastPlaySession;
        public static LastOpenedDialog lastOpenedDialog = new LastOpenedDialog() { type = TrackedDialogType.None };
        public static bool sendToStreetForItemDisplay;
        public static int streetItemToDisplayID;
        public static bool goBackToLevelDesigner;
        /// <summary>
        /// Paths of the documents the level designer had open when it launched a test play.
        /// </summary>
        public static List<string> levelDesignerFileList;
        public static bool gameBootedThroughDevMenu;
        public static bool comingDirectlyFromStreet;
        public static bool shouldShowEnergyScreen;

        // Build switches ------------------------------------------------------------------------

        public static bool useScreenSizeCamConfigsForStandalone = false;
        public static bool displayTORVONIXLogo = true;
        public static bool displayCMFLogo = true;
        public static bool enableFxPro = true;

        // Services ------------------------------------------------------------------------------

        /// <summary>
        /// The boot sets these itself; the properties with the capitalised names create them on
        /// first use when nobody has.
        /// </summary>
        public static FMODManager fmodManager;
        public static LanguageStringDatabase languageDatabase;
        public static Game.FXManager fxManager;

        static PlayerProgressData currentProgressData;
        static bool gameDataInitialized;
        static RoomMetadata loadedRoomMetadata;
        static GamePrefs loadedGamePrefs;
        static ItemPrefs loadedItemPrefs;
        static ScoringPrefs loadedScoringPrefs;
        static bool defaultPrefsLoaded;
        static UniverseSettings universeSettings;

        static string preloadedUniverseName;
        static string preloadedUniverseText;
        static Universe preloadedUniverse;
        static Dictionary<string, string> preloadedRoomTexts = new Dictionary<string, string>();
        static string loadedRoomsSignature;

        static EnergyTimeKeeperLogic energyTimeKeeper;
        static NotificationsScheduler notifications;
        static AudioManagerLogic audioManager;
        static NetworkManagerLogic networkManager;
        static ADItemCatalog itemCatalog;
        static ADProductConfig productConfig;
        static ADStoreListings storeListing;
        static BoosterConfig boosterConfig;
        static CharacterColorPresetConfig characterColorPresetConfig;
        static VMShopConfig vmShopConfig;
        static CurrencyShopConfig currencyShopConfig;

        static Dictionary<int, Sprite> fbProfilePics = new Dictionary<int, Sprite>();
        static Dictionary<int, Sprite> fakeFBPics = new Dictionary<int, Sprite>();
        static FPSLabelLogic fpsLabel;

        static Thread mainThread;
        static bool loggingRedirected;

        /// <summary>
        /// The player's progress, read from the local file on first use.
        /// </summary>
        public static PlayerProgressData CurrentProgressData
        {
            get
            {
                if (currentProgressData == null)
                {
                    InitializeGameDataOnce();
                }
                return currentProgressData;
            }
        }

        /// <summary>
        /// Rooms of the default universe in map order, loaded on first use.
        /// </summary>
        public static RoomMetadata roomMetadata
        {
            get
            {
                if (loadedRoomMetadata == null)
                {
                    LoadRoomsFromUniverse(null);
                }
                return loadedRoomMetadata;
            }
        }

        /// <summary>
        /// Default prefs read from Resources/DefaultPrefs on first use (see InitDefaultPrefs).
        /// </summary>
        public static GamePrefs baseGamePrefs
        {
            get
            {
                EnsureDefaultPrefs();
                return loadedGamePrefs;
            }
        }

        public static ItemPrefs baseItemPrefs
        {
            get
            {
                EnsureDefaultPrefs();
                return loadedItemPrefs;
            }
        }

        public static ScoringPrefs baseScoringPrefs
        {
            get
            {
                EnsureDefaultPrefs();
                return loadedScoringPrefs;
            }
        }

        /// <summary>
        /// Names the universe played by default; read from Resources/UniverseSettings, and
        /// written back by WriteUniverseSettings.
        /// </summary>
        public static UniverseSettings UniverseSettings
        {
            get
            {
                if (universeSettings == null)
                {
                    string text = LoadResourceText(universeSettingsResourcePath);
                    universeSettings = string.IsNullOrEmpty(text) ? new UniverseSettings() : SerializablePrefs.Deserialize<UniverseSettings>(text);
                }
                return universeSettings;
            }
        }

        /// <summary>
        /// Same object as fmodManager; made from the Prefabs/Game/FMODManager prefab when the boot
        /// has not set one.
        /// </summary>
        public static FMODManager FMODManager
        {
            get
            {
                if (fmodManager == null)
                {
                    GameObject prefab = ResourcesUtility.Load("Prefabs/Game/FMODManager", false) as GameObject;
                    GameObject managerObject;
                    if (prefab != null)
                    {
                        managerObject = UnityEngine.Object.Instantiate(prefab);
                    }
                    else
                    {
                        Debug.LogWarning("FMODManager prefab not found; using a manager without event pools.");
                        managerObject = new GameObject("FMODManager");
                        managerObject.AddComponent<FMODManager>().eventInstancePoolSetup = new FMODManager.EventInstancePoolSetup();
                    }
                    UnityEngine.Object.DontDestroyOnLoad(managerObject);
                    // Set before Initialize, which already plays events through this property.
                    fmodManager = managerObject.GetComponent<FMODManager>();
                    fmodManager.Initialize();
                }
                return fmodManager;
            }
        }

        /// <summary>
        /// Same object as languageDatabase; made and loaded with the current language when the boot
        /// has not set one.
        /// </summary>
        public static LanguageStringDatabase LanguageDatabase
        {
            get
            {
                if (languageDatabase == null)
                {
                    languageDatabase = new LanguageStringDatabase();
                    languageDatabase.LoadCurrentLanguage();
                }
                return languageDatabase;
            }
        }

        /// <summary>
        /// Same object as fxManager; falls back to the last one built, then builds one from the
        /// FXManagerConfig prefab. Null when neither exists.
        /// </summary>
        public static Game.FXManager FXManager
        {
            get
            {
                if (fxManager == null)
                {
                    fxManager = Game.FXManager.Get();
                }
                if (fxManager == null && ResourcesUtility.Load("Prefabs/Game/FXManagerConfig", false) != null)
                {
                    fxManager = new Game.FXManager();
                }
                return fxManager;
            }
        }

        /// <summary>
        /// Lives and their recharge; the services below are made on first use and kept across
        /// scenes.
        /// </summary>
        public static EnergyTimeKeeperLogic EnergyTimeKeeper
        {
            get
            {
                if (energyTimeKeeper == null)
                {
                    energyTimeKeeper = CreateService<EnergyTimeKeeperLogic>("EnergyTimeKeeper");
                }
                return energyTimeKeeper;
            }
        }

        public static NotificationsScheduler Notifications
        {
            get
            {
                if (notifications == null)
                {
                    notifications = CreateService<NotificationsScheduler>("NotificationsScheduler");
                    notifications.Initialize();
                }
                return notifications;
            }
        }

        public static AudioManagerLogic AudioManager
        {
            get
            {
                if (audioManager == null)
                {
                    audioManager = CreateService<AudioManagerLogic>("AudioManager");
                    audioManager.Initialize();
                }
                return audioManager;
            }
        }

        /// <summary>
        /// Products, from the persistent copy or else Resources/Purchases/ADProductsPlayfab.
        /// </summary>
        public static ADProductConfig ADProductConfig
        {
            get
            {
                if (productConfig == null)
                {
                    productConfig = new ADProductConfig();
                    productConfig.Deserialize();
                }
                return productConfig;
            }
        }

        /// <summary>
        /// Store listings, from the persistent copy or else Resources/Purchases/ADStores.
        /// </summary>
        public static ADStoreListings ADStoreListing
        {
            get
            {
                if (storeListing == null)
                {
                    storeListing = new ADStoreListings();
                    storeListing.Deserialize();
                }
                return storeListing;
            }
        }

        /// <summary>
        /// The config components below come from the loaded scenes, else from the
        /// Prefabs/Game/&lt;type name&gt; prefab, else are empty (see FindConfig).
        /// </summary>
        public static ADItemCatalog ItemCatalog
        {
            get
            {
                if (itemCatalog == null)
                {
                    itemCatalog = FindConfig<ADItemCatalog>(catalog =>
                    {
                        catalog.starterItems = new List<int>();
                        catalog.editableCatalog = new List<ADItemCatalog.ADItemData>();
                    });
                    itemCatalog.Initialize();
                }
                return itemCatalog;
            }
        }

        public static BoosterConfig BoosterCfg
        {
            get
            {
                if (boosterConfig == null)
                {
                    boosterConfig = FindConfig<BoosterConfig>(config =>
                    {
                        config.slots = new List<Booster.BoosterType>();
                        config.progressLocks = new List<BoosterConfig.BoosterLvlLockPair>();
                    });
                }
                return boosterConfig;
            }
        }

        public static CharacterColorPresetConfig CharacterColorPresetCfg
        {
            get
            {
                if (characterColorPresetConfig == null)
                {
                    characterColorPresetConfig = FindConfig<CharacterColorPresetConfig>(config =>
                    {
                        config.colorPresets = new List<CharacterColorPresetConfig.CharacterColorPresetEntry>();
                        config.levelColorSchemes = new List<CharacterColorPresetConfig.LevelColorSchemeEntry>();
                    });
                    characterColorPresetConfig.Initialize();
                }
                return characterColorPresetConfig;
            }
        }

        public static VMShopConfig VMShopConfig
        {
            get
            {
                if (vmShopConfig == null)
                {
                    vmShopConfig = FindConfig<VMShopConfig>(config =>
                    {
                        config.shopItemConfigs = new List<VMShopItem>();
                        config.shopSlotConfigs = new List<VMShopSlot>();
                        config.stuckItemConfigs = new List<VMShopSlot>();
                    });
                }
                return vmShopConfig;
            }
        }

        public static CurrencyShopConfig CurrencyShopConfig
        {
            get
            {
                if (currencyShopConfig == null)
                {
                    currencyShopConfig = FindConfig<CurrencyShopConfig>(config =>
                    {
                        config.currencyShopConfigs = new List<CurrencyShopConfigEntry>();
                    });
                }
                return currencyShopConfig;
            }
        }

        /// <summary>
        /// Global index of the first level with a secret mission, where the key is introduced; -1
        /// when no level has one.
        /// </summary>
        public static int levelIdxWithKeyTutorial
        {
            get
            {
                int globalIdx = 0;
                foreach (RoomSequence room in roomMetadata.rooms)
                {
                    for (int i = 0; i < room.levels.Count; i++, globalIdx++)
                    {
                        if (i < room.levelPrefsMeta.Count && room.levelPrefsMeta[i] != null && room.levelPrefsMeta[i].HasSecretMission)
                        {
                            return globalIdx;
                        }
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// A finished level goes back to the player's rooms unless the level designer launched it.
        /// </summary>
        public static bool goBackToPlayerRoomView
        {
            get { return !goBackToLevelDesigner; }
        }

        // Start-up ------------------------------------------------------------------------------

        /// <summary>
        /// Sends what is written to the console (by libraries that don't know the engine) to the
        /// engine log, line by line. Runs once.
        /// </summary>
        public static void InitLoggingRedirect()
        {
            if (loggingRedirected)
            {
                return;
            }
            loggingRedirected = true;
            Console.SetOut(new ConsoleLogWriter(Console.Out, false));
            Console.SetError(new ConsoleLogWriter(Console.Error, true));
        }

        /// <summary>
        /// Records the engine's main thread, so work reported from other threads can be told
        /// apart. Runs once.
        /// </summary>
        public static void InitThreads()
        {
            if (mainThread != null)
            {
                return;
            }
            mainThread = Thread.CurrentThread;
            if (mainThread.Name == null)
            {
                mainThread.Name = "Main";
            }
        }

        /// <summary>
        /// (Re)reads the default game, item and scoring prefs from Resources/DefaultPrefs. A
        /// missing file leaves the class defaults.
        /// </summary>
        public static void InitDefaultPrefs()
        {
            loadedGamePrefs = LoadDefaultPrefs<GamePrefs>("DefaultPrefs/gameprefs");
            loadedItemPrefs = LoadDefaultPrefs<ItemPrefs>("DefaultPrefs/itemprefs");
            loadedScoringPrefs = LoadDefaultPrefs<ScoringPrefs>("DefaultPrefs/scoringprefs");
            defaultPrefsLoaded = true;
        }

        /// <summary>
        /// Loads the player's progress from the local file the first time it is called (and again
        /// after ResetStaticData). A missing or unreadable file gives fresh progress.
        /// </summary>
        public static void InitializeGameDataOnce()
        {
            if (gameDataInitialized)
            {
                return;
            }
            gameDataInitialized = true;

            PlayerProgressData progress = null;
            string json = ReadProgressFile();
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    progress = PlayerProgressData.Deserialize(json);
                }
                catch (Exception e)
                {
                    Debug.LogError("Progress file is corrupt, starting with fresh progress: " + e.Message);
                    progress = null;
                }
            }

            if (progress == null)
            {
                progress = CreateFreshProgressData();
            }

            currentProgressData = progress;
            SyncLevelProgressWithRooms(progress);
            PlayerProgressData.dataIsLoaded = true;
        }

        /// <summary>
        /// Starts the object that follows the network state. Runs once.
        /// </summary>
        public static void InitializeNetworkManager()
        {
            if (networkManager == null)
            {
                networkManager = CreateService<NetworkManagerLogic>("NetworkManager");
            }
        }

        // Progress ------------------------------------------------------------------------------

        /// <summary>
        /// Writes the progress to the local file, then to the backend when logged in.
        /// </summary>
        public static void SaveProgressDataToFile()
        {
            SaveProgressDataToFileONLY();
            if (Backend.BackEndController.LoggedIn)
            {
                CurrentProgressData.SaveDataToPlayFab();
            }
        }

        /// <summary>
        /// Writes the progress to the local file only.
        /// </summary>
        public static void SaveProgressDataToFileONLY()
        {
            PlayerProgressData progress = CurrentProgressData;
            SyncLevelProgressWithRooms(progress);
            try
            {
                File.WriteAllText(GetProgressFilePath(), progress.Serialize());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogError("Could not write the progress file: " + e.Message);
            }
        }

        /// <summary>
        /// Replaces the progress with fresh progress (the house included) and writes it to the
        /// local file.
        /// </summary>
        public static void ObliterateProgressData()
        {
            PopulateNeighborhood.myHouseData = new HouseData();
            currentProgressData = CreateFreshProgressData();
            gameDataInitialized = true;
            PlayerProgressData.dataIsLoaded = true;
            lastPlaySession = null;
            pendingGateUnlockID = -1;
            SaveProgressDataToFileONLY();
        }

        /// <summary>
        /// Drops the player's state held here: the progress is read again on next use, and the
        /// last session, pending gate and cached profile pictures are cleared. Services, rooms and
        /// prefs stay.
        /// </summary>
        public static void ResetStaticData()
        {
            currentProgressData = null;
            gameDataInitialized = false;
            PlayerProgressData.dataIsLoaded = false;
            lastPlaySession = null;
            pendingGateUnlockID = -1;
            fbProfilePics.Clear();
        }

        /// <summary>
        /// Enters a played level's result into the progress: best score and stars, the key, the
        /// winning streak, the energy reward, the completed level count, the rewards earned, the
        /// level the map moves on to and a newly opened gate. Then saves. Does nothing for a level
        /// with no progress key.
        /// </summary>
        public static void PostGameResultData(GameResultData gameResultData)
        {
            string progressKey = currentLevelProgressKey;
            int globalLevelIdx = GetGlobalLevelIndexFromProgressKey(progressKey);
            if (gameResultData == null || globalLevelIdx < 0)
            {
                Debug.LogWarning("Game result not posted: no level progress key.");
                return;
            }

            PlayerProgressData progress = CurrentProgressData;
            RoomMetadata rooms = roomMetadata;
            LevelProgressData levelProgress;
            if (!progress.levelProgress.TryGetValue(progressKey, out levelProgress) || levelProgress == null)
            {
                levelProgress = new LevelProgressData();
                progress.levelProgress[progressKey] = levelProgress;
            }

            int gateIdxBefore = rooms.GetGateProgressIndex();
            int previousStars = levelProgress.numStars;
            bool mapAdvanced = false;

            if (gameResultData.gameWon)
            {
                levelProgress.score = Mathf.Max(levelProgress.score, gameResultData.score);
                levelProgress.numStars = Mathf.Max(levelProgress.numStars, gameResultData.stars);
                levelProgress.key = levelProgress.key || gameResultData.key;

                // Winning the level the map stands on moves it to the next level.
                if (globalLevelIdx >= progress.lastPlayedLevelIdx)
                {
                    int nextIdx = Mathf.Min(globalLevelIdx + 1, rooms.TotalLevels() - 1);
                    mapAdvanced = nextIdx != progress.lastPlayedLevelIdx;
                    progress.lastPlayedLevelIdx = nextIdx;
                }

                AdvanceCurrentStreak(progress, globalLevelIdx);
                EnergyTimeKeeper.AddLife(GetEnergyRewardForStarCount(gameResultData.stars), EnergyGainSource.WonLevel);
                progress.totalLevelsCompleted = progress.GetTotalLevelsCompleted();

                // The rewards the level end and the map then notify are queued here.
                Game.Rewards.ADRewardManager rewardManager = Game.Rewards.ADRewardManager.Get();
                rewardManager.CheckRewardEvent(Game.Rewards.ADRewardEventType.StarGained);
                rewardManager.CheckRewardEvent(Game.Rewards.ADRewardEventType.KeyAcquired);
                rewardManager.CheckRewardEvent(Game.Rewards.ADRewardEventType.LevelCompleted);
            }

            int gateIdxAfter = rooms.GetGateProgressIndex();
            if (gateIdxAfter > gateIdxBefore)
            {
                pendingGateUnlockID = gateIdxBefore;
            }

            lastPlaySession = new LastPlaySession()
            {
                lastPassedLevel = gameResultData.gameWon ? globalLevelIdx : -1,
                stars = gameResultData.gameWon ? gameResultData.stars : 0,
                prevStars = previousStars,
                displayTransition = mapAdvanced
            };

            if (rooms.levelAttributes.Count > 0)
            {
                rooms.UpdateLevelAvailabilities();
            }
            SaveProgressDataToFile();
        }

        /// <summary>
        /// Stars of all levels of the current progress.
        /// </summary>
        public static int GetTotalStarsEarned()
        {
            return CurrentProgressData.GetTotalStarsEarned();
        }

        /// <summary>
        /// Keys of all levels of the current progress.
        /// </summary>
        public static int GetTotalKeysEarned()
        {
            return CurrentProgressData.GetTotalKeysEarned();
        }

        /// <summary>
        /// Three stars for every level of the rooms.
        /// </summary>
        public static int GetTotalEarnableStarCount()
        {
            return roomMetadata.TotalLevels() * 3;
        }

        /// <summary>
        /// Highest global index of a level with a score; -1 when none has one.
        /// </summary>
        public static int GetHighestGlobalLevelProgressIdx()
        {
            int highestIdx = -1;
            foreach (KeyValuePair<string, LevelProgressData> entry in CurrentProgressData.levelProgress)
            {
                if (entry.Value != null && entry.Value.score > 0)
                {
                    highestIdx = Mathf.Max(highestIdx, GetGlobalLevelIndexFromProgressKey(entry.Key));
                }
            }
            return highestIdx;
        }

        /// <summary>
        /// The upgradable number of lives once an energy slot was bought, else the default.
        /// </summary>
        public static int GetPlayerEnergyCap()
        {
            GamePrefs prefs = baseGamePrefs;
            return CurrentProgressData.ExtraEnergySlots > 0 ? prefs.maxUpgradableLives : prefs.maxDefaultLives;
        }

        /// <summary>
        /// Lives given for winning a level with the given stars.
        /// </summary>
        public static int GetEnergyRewardForStarCount(int stars)
        {
            GamePrefs prefs = baseGamePrefs;
            switch (stars)
            {
                case 1:
                    return prefs.energyFor1Star;
                case 2:
                    return prefs.energyFor2Stars;
                case 3:
                    return prefs.energyFor3Stars;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Fills every level's ranking with the scores of the friends (neighbours) the backend
        /// loaded.
        /// </summary>
        public static void ProcessFriendsHighScore()
        {
            PlayerProgressData progress = CurrentProgressData;
            foreach (LevelProgressData levelProgress in progress.levelProgress.Values)
            {
                if (levelProgress != null)
                {
                    levelProgress.realHighScores.Clear();
                }
            }

            Game.Social.FriendsManager friendsManager = Game.Social.FriendsManager.Instance;
            if (friendsManager.neighbours == null)
            {
                return;
            }

            string playerID = friendsManager.playerFbInfo != null ? friendsManager.playerFbInfo.playfabId : null;
            foreach (KeyValuePair<string, FacebookUserInfo> neighbour in friendsManager.neighbours)
            {
                FacebookUserInfo.ScoreHighlight highlight = neighbour.Value != null ? neighbour.Value.basicProgress : null;
                if (highlight == null || highlight.levelHighScores == null || neighbour.Key == playerID)
                {
                    continue;
                }

                for (int i = 0; i < highlight.levelHighScores.Count; i++)
                {
                    LevelProgressData levelProgress = GetLevelProgressData(i);
                    if (levelProgress == null || highlight.levelHighScores[i] <= 0)
                    {
                        continue;
                    }

                    // A stars byte holds numStars + 1 in its low four bits; each entry read holds
                    // two levels' bytes, the lower one first.
                    int stars = 0;
                    if (highlight.levelStars != null && i / 2 < highlight.levelStars.Count)
                    {
                        stars = Mathf.Clamp((highlight.levelStars[i / 2] >> (i % 2 * 8) & 0xFF) % 16 - 1, 0, 3);
                    }

                    levelProgress.realHighScores.Add(new LevelProgressData.RealScoreData()
                    {
                        playfabID = neighbour.Key,
                        score = highlight.levelHighScores[i],
                        stars = stars
                    });
                }
            }
        }

        // Levels and rooms ----------------------------------------------------------------------

        /// <summary>
        /// Key of a level in the progress: room name, index in the room and level file name
        /// (without extension), joined by '/'.
        /// </summary>
        public static string GetLevelProgressKey(string roomName, int localLevelIdx, string levelFileName)
        {
            return roomName + progressKeySeparator + localLevelIdx + progressKeySeparator + levelFileName;
        }

        /// <summary>
        /// Progress key of the level at a global index; null when the rooms have no such level.
        /// </summary>
        public static string GetLevelProgressKey(int globalLevelIdx)
        {
            RoomSequence room;
            int localIdx;
            if (!FindLevel(globalLevelIdx, out room, out localIdx))
            {
                return null;
            }
            return GetLevelProgressKey(room.name, localIdx, Path.GetFileNameWithoutExtension(room.levels[localIdx]));
        }

        /// <summary>
        /// Global index of the level a progress key names; -1 when the rooms no longer hold it.
        /// </summary>
        public static int GetGlobalLevelIndexFromProgressKey(string progressKey)
        {
            if (progressKey == null)
            {
                return -1;
            }

            string[] parts = progressKey.Split(progressKeySeparator);
            int localIdx;
            if (parts.Length != 3 || !int.TryParse(parts[1], out localIdx) || localIdx < 0)
            {
                return -1;
            }

            int firstLevelIdx = 0;
            foreach (RoomSequence room in roomMetadata.rooms)
            {
                if (room.name == parts[0])
                {
                    bool sameLevel = localIdx < room.levels.Count && Path.GetFileNameWithoutExtension(room.levels[localIdx]) == parts[2];
                    return sameLevel ? firstLevelIdx + localIdx : -1;
                }
                firstLevelIdx += room.levels.Count;
            }
            return -1;
        }

        /// <summary>
        /// The room of a global level index, the level's index in it and its file name.
        /// </summary>
        public static bool TryGetLevelInfo(int globalLevelIdx, out RoomSequence room, out int localLevelIdx, out string levelFileName)
        {
            levelFileName = null;
            if (!FindLevel(globalLevelIdx, out room, out localLevelIdx))
            {
                return false;
            }
            levelFileName = room.levels[localLevelIdx];
            return true;
        }

        /// <summary>
        /// Same as TryGetLevelInfo for the level after the given one; false after the last level.
        /// </summary>
        public static bool TryGetNextLevelInfo(int globalLevelIdx, out RoomSequence room, out int localLevelIdx, out string levelFileName)
        {
            return TryGetLevelInfo(globalLevelIdx + 1, out room, out localLevelIdx, out levelFileName);
        }

        /// <summary>
        /// The room after the given one on the map; null after the last room.
        /// </summary>
        public static RoomSequence GetNextRoom(RoomSequence room)
        {
            return room != null ? roomMetadata.GetNextRoom(room) : null;
        }

        /// <summary>
        /// The room before the given one on the map; null before the first room.
        /// </summary>
        public static RoomSequence GetPreviousRoom(RoomSequence room)
        {
            return room != null ? roomMetadata.GetPreviousRoom(room) : null;
        }

        /// <summary>
        /// A level's entry in the current progress, by progress key, global index, or room and
        /// local index; null for a level the rooms don't hold.
        /// </summary>
        public static LevelProgressData GetLevelProgressData(string progressKey)
        {
            LevelProgressData levelProgress = null;
            if (progressKey != null)
            {
                CurrentProgressData.levelProgress.TryGetValue(progressKey, out levelProgress);
            }
            return levelProgress;
        }

        public static LevelProgressData GetLevelProgressData(int globalLevelIdx)
        {
            return GetLevelProgressData(GetLevelProgressKey(globalLevelIdx));
        }

        public static LevelProgressData GetLevelProgressData(RoomSequence room, int localLevelIdx)
        {
            if (room == null || localLevelIdx < 0 || localLevelIdx >= room.levels.Count)
            {
                return null;
            }
            return GetLevelProgressData(GetLevelProgressKey(room.name, localLevelIdx, Path.GetFileNameWithoutExtension(room.levels[localLevelIdx])));
        }

        /// <summary>
        /// Reads the universe (the default one for null) and its rooms, and builds roomMetadata.
        /// </summary>
        public static void LoadRoomsFromUniverse(string universeName = null)
        {
            LoadRoomsFromUniverseAssets(universeName);
            LoadRoomsFromUniverseFromPreloadedAssets(universeName);
        }

        /// <summary>
        /// Reads the texts of the universe (the default one for null) and of its rooms from
        /// Resources, to be parsed later by LoadRoomsFromUniverseFromPreloadedAssets.
        /// </summary>
        public static void LoadRoomsFromUniverseAssets(string universeName = null)
        {
            universeName = universeName ?? UniverseSettings.defaultUniverseName;
            preloadedUniverseName = universeName;
            preloadedRoomTexts.Clear();

            preloadedUniverseText = LoadResourceText("Universes/" + universeName);
            preloadedUniverse = Universe.Deserialize(preloadedUniverseText);
            if (preloadedUniverse == null)
            {
                Debug.LogError("Could not read universe \"" + universeName + "\".");
                return;
            }

            foreach (UniverseSection section in preloadedUniverse.sections)
            {
                if (section.roomName != null && !preloadedRoomTexts.ContainsKey(section.roomName))
                {
                    preloadedRoomTexts[section.roomName] = LoadResourceText("Rooms/" + section.roomName);
                }
            }
        }

        /// <summary>
        /// Builds roomMetadata from the texts LoadRoomsFromUniverseAssets read, reading them first
        /// when they are missing or belong to another universe. Rooms keep the universe order.
        /// When the texts are the ones the current roomMetadata was built from, it is kept, so the
        /// RoomSequence objects the scenes hold stay valid.
        /// </summary>
        public static void LoadRoomsFromUniverseFromPreloadedAssets(string universeName = null)
        {
            universeName = universeName ?? UniverseSettings.defaultUniverseName;
            if (preloadedUniverse == null || preloadedUniverseName != universeName)
            {
                LoadRoomsFromUniverseAssets(universeName);
            }

            StringBuilder signature = new StringBuilder(universeName).Append('\n').Append(preloadedUniverseText);
            foreach (KeyValuePair<string, string> roomText in preloadedRoomTexts)
            {
                signature.Append('\n').Append(roomText.Key).Append('\n').Append(roomText.Value);
            }
            if (loadedRoomMetadata != null && loadedRoomsSignature == signature.ToString())
            {
                return;
            }
            loadedRoomsSignature = signature.ToString();

            RoomMetadata metadata = new RoomMetadata();
            if (preloadedUniverse != null)
            {
                foreach (UniverseSection section in preloadedUniverse.sections)
                {
                    string roomText;
                    if (section.roomName == null || !preloadedRoomTexts.TryGetValue(section.roomName, out roomText) || string.IsNullOrEmpty(roomText))
                    {
                        Debug.LogError("Could not read room \"" + section.roomName + "\" of universe \"" + universeName + "\".");
                        continue;
                    }

                    RoomSequence room = RoomSequence.Deserialize(roomText);
                    room.levelSelectSceneName = section.levelSceneName;
                    metadata.rooms.Add(room);
                    metadata.roomMap[room.name] = room;
                }
            }
            metadata.InitLevelAttributes();
            loadedRoomMetadata = metadata;

            if (currentProgressData != null)
            {
                SyncLevelProgressWithRooms(currentProgressData);
            }
        }

        /// <summary>
        /// Writes UniverseSettings to the project's Resources folder (or to the given file).
        /// </summary>
        public static void WriteUniverseSettings(string filePath = null)
        {
            filePath = filePath ?? universeSettingsFilePath;
            if (File.Exists(filePath))
            {
                EditorTools.CheckoutAsset(filePath);
            }
            string folder = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(filePath, UniverseSettings.Serialize());
            EditorTools.RefreshAssets();
        }

        /// <summary>
        /// Sets what the level loader scene is to load and the progress key of the level, and
        /// starts preloading the loader scene. The callers launch it once it is ready; a test play
        /// from the level designer, which has no loader flow of its own, is launched here.
        /// </summary>
        public static void LaunchLevelWithLoaderNew(string levelPath, string roomName, int localLevelIdx)
        {
            levelLoaderData = new LevelLoaderData();
            levelLoaderData.levelNames.Add(levelPath);
            // A multi-stage level loads its later stages with it, played in turn by the match.
            MultiStageLevelsConfig stagesConfig = UnityEngine.Object.FindObjectOfType<MultiStageLevelsConfig>();
            List<string> laterStages = stagesConfig != null ? stagesConfig.GetLevelsConnectedToLevel(levelPath) : null;
            if (laterStages != null) levelLoaderData.levelNames.AddRange(laterStages);
            levelLoaderData.roomName = roomName;
            levelLoaderData.levelIndex = localLevelIdx;

            currentLevelProgressKey = null;
            RoomSequence room;
            if (roomName != null && roomMetadata.roomMap.TryGetValue(roomName, out room) && localLevelIdx >= 0 && localLevelIdx < room.levels.Count)
            {
                currentLevelProgressKey = GetLevelProgressKey(roomName, localLevelIdx, Path.GetFileNameWithoutExtension(room.levels[localLevelIdx]));
            }

            LoaderSceneManager loaderSceneManager = LoaderSceneManager.Get();
            loaderSceneManager.StartLoaderScenePreload(LoaderSceneType.LoaderSceneNew);
            if (goBackToLevelDesigner)
            {
                loaderSceneManager.LaunchLoaderScene(LoaderSceneType.LoaderSceneNew, LoaderTrigger.Level);
            }
        }

        /// <summary>
        /// Calls onLevelLoadingDone once and clears it.
        /// </summary>
        public static void SignalLevelLoadingDone()
        {
            UnityAction onDone = onLevelLoadingDone;
            onLevelLoadingDone = null;
            if (onDone != null)
            {
                onDone();
            }
        }

        // Pictures and FPS label ----------------------------------------------------------------

        /// <summary>
        /// Placeholder picture of a generated user: a plain square whose colour follows the
        /// picture number and gender.
        /// </summary>
        public static Sprite GetFakeFBPic(int picID, int gender)
        {
            int cacheKey = picID * 2 + (gender != 0 ? 1 : 0);
            Sprite sprite;
            if (!fakeFBPics.TryGetValue(cacheKey, out sprite) || sprite == null)
            {
                const int size = 8;
                Color color = Color.HSVToRGB((picID % 16) / 16f, gender != 0 ? 0.35f : 0.6f, 0.9f);
                Texture2D texture = new Texture2D(size, size, TextureFormat.ARGB32, false);
                for (int y = 0; y < size; y++)
                {
                    for (int x = 0; x < size; x++)
                    {
                        texture.SetPixel(x, y, color);
                    }
                }
                texture.Apply();
                sprite = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
                fakeFBPics[cacheKey] = sprite;
            }
            return sprite;
        }

        /// <summary>
        /// Keeps a downloaded profile picture under a slot (0 is the player) for this session.
        /// </summary>
        public static void AddFBProfilePicSprite(int slot, Sprite sprite)
        {
            fbProfilePics[slot] = sprite;
        }

        /// <summary>
        /// The picture kept under a slot; false when none is.
        /// </summary>
        public static bool GetFBProfilePicSprite(int slot, out Sprite sprite)
        {
            return fbProfilePics.TryGetValue(slot, out sprite) && sprite != null;
        }

        /// <summary>
        /// Whether the frame-rate label is shown.
        /// </summary>
        public static bool FPSLabelVisible()
        {
            return fpsLabel != null && fpsLabel.gameObject.activeSelf;
        }

        /// <summary>
        /// Shows or hides the frame-rate label, creating it the first time it is shown.
        /// </summary>
        public static void ShowFPSLabel(bool visible)
        {
            if (fpsLabel == null)
            {
                if (!visible)
                {
                    return;
                }
                fpsLabel = CreateService<FPSLabelLogic>("FPSLabel");
            }
            fpsLabel.gameObject.SetActive(visible);
        }

        // Helpers -------------------------------------------------------------------------------

        static void EnsureDefaultPrefs()
        {
            if (!defaultPrefsLoaded)
            {
                InitDefaultPrefs();
            }
        }

        static T LoadDefaultPrefs<T>(string resourcePath) where T : SerializablePrefs, new()
        {
            string text = LoadResourceText(resourcePath);
            if (string.IsNullOrEmpty(text))
            {
                Debug.LogError("Default prefs not found at " + resourcePath + "; using built-in values.");
                return new T();
            }
            return SerializablePrefs.Deserialize<T>(text);
        }

        static string LoadResourceText(string resourcePath)
        {
            TextAsset asset = ResourcesUtility.Load<TextAsset>(resourcePath, false);
            return asset != null ? asset.text : null;
        }

        static string GetProgressFilePath()
        {
            return Path.Combine(Application.persistentDataPath, progressFileName);
        }

        static string ReadProgressFile()
        {
            string path = GetProgressFilePath();
            try
            {
                return File.Exists(path) ? File.ReadAllText(path) : null;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogError("Could not read the progress file: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// New progress: empty booster inventory for the configured slots and the starter items.
        /// </summary>
        static PlayerProgressData CreateFreshProgressData()
        {
            PlayerProgressData progress = new PlayerProgressData();
            BoosterController.ResetBoosterInventory(progress);
            progress.AddStarterDocoratorItems();
            return progress;
        }

        /// <summary>
        /// Gives the progress one entry per level of the rooms, in the rooms' keys, and drops
        /// entries of levels the rooms no longer hold.
        /// </summary>
        static void SyncLevelProgressWithRooms(PlayerProgressData progress)
        {
            RoomMetadata rooms = roomMetadata;
            HashSet<string> levelKeys = new HashSet<string>();
            foreach (RoomSequence room in rooms.rooms)
            {
                for (int i = 0; i < room.levels.Count; i++)
                {
                    string key = GetLevelProgressKey(room.name, i, Path.GetFileNameWithoutExtension(room.levels[i]));
                    levelKeys.Add(key);
                    if (!progress.levelProgress.ContainsKey(key) || progress.levelProgress[key] == null)
                    {
                        progress.levelProgress[key] = new LevelProgressData();
                    }
                }
            }

            List<string> staleKeys = new List<string>();
            foreach (string key in progress.levelProgress.Keys)
            {
                if (!levelKeys.Contains(key))
                {
                    staleKeys.Add(key);
                }
            }
            foreach (string key in staleKeys)
            {
                progress.levelProgress.Remove(key);
            }
        }

        static bool FindLevel(int globalLevelIdx, out RoomSequence room, out int localLevelIdx)
        {
            room = null;
            localLevelIdx = -1;
            if (globalLevelIdx < 0)
            {
                return false;
            }

            int firstLevelIdx = 0;
            foreach (RoomSequence candidate in roomMetadata.rooms)
            {
                if (globalLevelIdx < firstLevelIdx + candidate.levels.Count)
                {
                    room = candidate;
                    localLevelIdx = globalLevelIdx - firstLevelIdx;
                    return true;
                }
                firstLevelIdx += candidate.levels.Count;
            }
            return false;
        }

        /// <summary>
        /// A win on the level the current streak expects next moves the streak on by one.
        /// </summary>
        static void AdvanceCurrentStreak(PlayerProgressData progress, int globalLevelIdx)
        {
            WinningStreakInfo streakInfo = progress.currentStreakInfo;
            RoomSequence room;
            int localIdx;
            string levelFileName;
            if (streakInfo == null || !TryGetLevelInfo(globalLevelIdx, out room, out localIdx, out levelFileName) || room.name != streakInfo.roomName)
            {
                return;
            }
            if (streakInfo.streakIndex < 0 || streakInfo.streakIndex >= room.streaks.Count)
            {
                return;
            }

            WinningStreak streak = room.streaks[streakInfo.streakIndex];
            if (localIdx == streak.GetStartIndexOnMap() + streakInfo.streakProgress && localIdx <= streak.GetEndIndexOnMap())
            {
                streakInfo.streakProgress++;
            }
        }

        static T CreateService<T>(string objectName) where T : Component
        {
            GameObject serviceObject = new GameObject(objectName);
            UnityEngine.Object.DontDestroyOnLoad(serviceObject);
            return serviceObject.AddComponent<T>();
        }

        /// <summary>
        /// A config component: the one in the loaded scenes, else the one on the
        /// Prefabs/Game/&lt;type name&gt; prefab, else an empty one.
        /// </summary>
        static T FindConfig<T>(Action<T> makeEmpty) where T : Component
        {
            T config = UnityEngine.Object.FindObjectOfType<T>();
            if (config == null)
            {
                GameObject prefab = ResourcesUtility.Load(configPrefabFolder + typeof(T).Name, false) as GameObject;
                if (prefab != null)
                {
                    config = prefab.GetComponent<T>();
                }
            }
            if (config == null)
            {
                Debug.LogWarning(typeof(T).Name + " not found in the scenes or at " + configPrefabFolder + typeof(T).Name + "; using an empty one.");
                config = CreateService<T>(typeof(T).Name);
                makeEmpty(config);
            }
            return config;
        }

        /// <summary>
        /// Console writer that hands each line to the engine log. Text the engine log itself
        /// writes to the console while a line is handed on goes to the original writer.
        /// </summary>
        class ConsoleLogWriter : TextWriter
        {
            [ThreadStatic]
            static bool forwarding;

            readonly TextWriter original;
            readonly bool isError;
            readonly StringBuilder line = new StringBuilder();

            public ConsoleLogWriter(TextWriter original, bool isError)
            {
                this.original = original;
                this.isError = isError;
            }

            public override Encoding Encoding
            {
                get { return original.Encoding; }
            }

            public override void Write(string value)
            {
                if (forwarding)
                {
                    original.Write(value);
                    return;
                }
                if (value != null)
                {
                    foreach (char c in value)
                    {
                        Write(c);
                    }
                }
            }

            public override void Write(char value)
            {
                if (forwarding)
                {
                    original.Write(value);
                    return;
                }

                lock (line)
                {
                    if (value == '\n')
                    {
                        string text = line.ToString().TrimEnd('\r');
                        line.Length = 0;
                        Forward(text);
                    }
                    else
                    {
                        line.Append(value);
                    }
                }
            }

            void Forward(string text)
            {
                if (mainThread != null && Thread.CurrentThread != mainThread)
                {
                    text = "[" + (Thread.CurrentThread.Name ?? "thread " + Thread.CurrentThread.ManagedThreadId) + "] " + text;
                }

                forwarding = true;
                try
                {
                    if (isError)
                    {
                        Debug.LogError(text);
                    }
                    else
                    {
                        Debug.Log(text);
                    }
                }
                finally
                {
                    forwarding = false;
                }
            }
        }
    }
}

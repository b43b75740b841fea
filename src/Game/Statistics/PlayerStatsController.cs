/*
 * Turns gameplay and menu callbacks into analytics events through one lazily created shared
 * instance. Callers report transitions such as game enter and exit, street, level select, level,
 * vending machine store and settings screen, and the class keeps flags and timestamps between
 * those calls. Exit callbacks use them to report durations, per-visit spending and where the
 * player was. Level results flow in two steps: OnLevelEndSignalled records outcome, duration and
 * moves, then OnLevelEnd reads them, adds score, stars, key and booster counts, and sends the
 * level-end events. Several handlers also read or update saved player progress, such as the
 * attempt and hint counters.
 */
namespace Game.Statistics
{
    using System;
    using Game.Analytics;
    using Game.UI;
    using Game.Boosters;
    using UnityEngine;

    public class PlayerStatsController
    {
        /// <summary>
        /// Set only by Get and never cleared by this class, so all fields below keep their values
        /// across scenes for the life of the process.
        /// </summary>
        private static PlayerStatsController instance = null;

        /// <summary>
        /// Private so that Get is the only way to obtain an instance.
        /// </summary>
        private PlayerStatsController()
        {
        }

        /// <summary>
        /// Returns the shared instance, creating it on the first call.
        /// </summary>
        public static PlayerStatsController Get()
        {
            if (instance == null)
            {
                instance = new PlayerStatsController();
            }

            return instance;
        }

        /// <summary>
        /// Timestamps are whole seconds. Game enter and level select use Time.realtimeSinceStartup,
        /// while level start and store entry use Time.timeSinceLevelLoad, which restarts at each
        /// scene load. Each duration subtracts from the clock its timestamp was taken from.
        /// </summary>
        public int gameEnterTimeStamp = 0;
        public int levelStartTimeStamp = 0;
        public int levelSelectEnterTimeStamp = 0;
        public int vmStoreEnterTimeStamp = 0;

        /// <summary>
        /// Outcome of the most recent level. OnLevelEndSignalled fills these fields, and OnLevelEnd
        /// and OnKeyAcquired read them.
        /// </summary>
        public LevelEndResult lastLevelEndResult = LevelEndResult.Failed;
        public int lastLevelDuration;
        public int lastLevelMovesUsed;
        public int lastLevelMovesLeft;

        /// <summary>
        /// How the next level is started. Entering level select sets it to Progress, a level button
        /// press sets it to Selective and a restart trigger sets it to Restart.
        /// </summary>
        public LevelStartContext levelStartContext;

        // Do not reset on level start. Only set on game entered and exited.
        private bool gameEntered;

        // Level only state
        private bool levelEndSignalled = false;
        /// <summary>
        /// Lets OnLevelEnd report only once per level. OnLevelStarted clears it together with
        /// levelEndSignalled.
        /// </summary>
        private bool levelEndFinished = false;
        /// <summary>
        /// Read by GetGameExitContext. Set by OnLevelStarted and cleared by OnLevelEnd and by
        /// entering the street or level select.
        /// </summary>
        private bool inLevel = false;
        
        // Level Select only state
        private bool inLevelSelect = false;

        // Store only state
        private bool inVMShop = false;
        /// <summary>
        /// Totals for the current store visit. They are only added to while inVMShop is set, and
        /// every OnVendingMachineExited call resets them.
        /// </summary>
        private int coinsSpentInShop = 0;
        private int gemsSpentInShop = 0;
        private int purchasesInShop = 0;
        /// <summary>
        /// Counts store entries across the whole session. OnGameExited reports it and resets it to
        /// zero.
        /// </summary>
        private int globalStoreVisits = 0;

        // Settings only state
      
        private bool inSettings = false;
        /// <summary>
        /// Record whether credits or legal pages were opened during the current settings visit.
        /// Settings exit reports and clears them.
        /// </summary>
        private bool creditsTriggered = false;
        private bool legalTriggered = false;

        // Street Only state
        private bool inStreet = false;

        /// <summary>
        /// The product passed to the latest OnShopPurchaseSucceeded call, whether or not the store
        /// was open. Gain handlers read its price for purchase sources.
        /// </summary>
        private App.Purchases.ADProduct lastPurchase;

        //
        // Game enter / exit
        //
        public void OnGameEntered()
        {
            // The guard makes repeated calls report only one game-entered event until OnGameExited
            // clears the flag.
            if (!gameEntered)
            {
                gameEntered = true;
                this.gameEnterTimeStamp = (int)Time.realtimeSinceStartup;
                var reachability = Application.internetReachability;
                string connectionType = "";

                // LAN reachability is reported as Wifi, carrier data as MobileNetwork, and
                // NotReachable as None.
                switch (reachability)
                {
                    // Any reachability value not listed below is reported as None.
                    default:
                        connectionType = ConnectionType.None.ToString();
                        break;
                    case NetworkReachability.ReachableViaLocalAreaNetwork:
                        connectionType = ConnectionType.Wifi.ToString();
                        break;
                    case NetworkReachability.ReachableViaCarrierDataNetwork:
                        connectionType = ConnectionType.MobileNetwork.ToString();
                        break;
                    case NetworkReachability.NotReachable:
                        connectionType = ConnectionType.None.ToString();
                        break;
                }

                // Sends the connection type with the forced-language preference and the device
                // system language.
                AnalyticsManager.Event_GameEntered(connectionType, App.StaticGameData.baseGamePrefs.forceLanguage, Application.systemLanguage.ToString());
            }
        }

        public void OnGameExited()
        {
            // Reports only after a matching OnGameEntered, so a second exit call is ignored.
            if (gameEntered)
            {
                gameEntered = false;
                // Session length in whole seconds. For example, entering at 12 s and exiting at
                // 312.8 s gives 312 - 12 = 300.
                int sessionDuration = (int)Time.realtimeSinceStartup - gameEnterTimeStamp;
                int globalLevelIdx = -1;
                string globalLevelName = string.Empty;
                // Yields -1 when the last loaded level cannot be resolved.
                GetLastPlayedLevel(out globalLevelIdx, out globalLevelName);
                // Reads whichever screen flag is set at exit, in the priority order of
                // GetGameExitContext.
                GameExitContext gameExitContext = GetGameExitContext();
                Game.Analytics.EventType lastAnalyticsEvent = AnalyticsManager.GetLastEventType();
                // The visit count is copied before the reset, so the event carries this session's
                // total and the next session starts from zero.
                int visitCount = globalStoreVisits;
                globalStoreVisits = 0;
                AnalyticsManager.Event_GameExited(globalLevelIdx, gameExitContext.ToString(), sessionDuration, lastAnalyticsEvent.ToString(), visitCount);
            }
        }

        //
        // Level only
        //
        public void OnLevelStarted(int globalLevelIdx)
        {
            // Increments the saved attempt counter for this level; the first start stores 1.
            // Progress is written to file right away, before the level is played.
            App.PlayerProgressData progress = App.StaticGameData.CurrentProgressData;

            if (!progress.levelAttempts.ContainsKey(globalLevelIdx))
            {
                progress.levelAttempts.Add(globalLevelIdx, 1);
            }
            else
            {
                progress.levelAttempts[globalLevelIdx]++;
            }

            App.StaticGameData.SaveProgressDataToFile();

            // Uses the per-scene clock, which OnLevelEndSignalled subtracts from. Clearing both
            // end flags re-arms OnLevelEnd for this new level.
            levelStartTimeStamp = (int)Time.timeSinceLevelLoad;
            levelEndSignalled = false;
            levelEndFinished = false;
            inLevel = true;
        }

        public void OnLevelEndSignalled(MatchLogic matchLogic, bool won)
        {
            LevelProgressData levelProgressData = App.StaticGameData.GetLevelProgressData(matchLogic.globalLevelIdx);

            // Duration in whole seconds. For example, a start at 4 s and a signal at 95.6 s gives
            // 95 - 4 = 91.
            lastLevelDuration = (int)Time.timeSinceLevelLoad - levelStartTimeStamp;

                if (won)
                {
                // A missing record or no positive score means the level was never won before, so
                // the result is a first win.
                if (levelProgressData == null || levelProgressData.score <= 0)
                {
                    lastLevelEndResult = LevelEndResult.FirstWin;
                }
                else
                {
                    lastLevelEndResult = LevelEndResult.Won;
                }
            }
            else
            {
                // Any non-win is recorded as Failed, whatever the saved progress holds.
                lastLevelEndResult = LevelEndResult.Failed;
            }

            // Moves used come from the level's stats controller, and moves left from the match
            // logic's train move counter.
            lastLevelMovesUsed = matchLogic.levelStatsController.MovesUsed;
            lastLevelMovesLeft = matchLogic.trainMovesLeft;
            // Tells OnLevelEnd that the result is already recorded, so it will not replace it with
            // a failure.
            levelEndSignalled = true;
        }

        public void OnLevelEnd(MatchLogic matchLogic)
        {
            // A second OnLevelEnd for the same level sends nothing until OnLevelStarted clears
            // this flag.
            if (levelEndFinished)
            {
                return;
            }

            // When no end was signalled, the level is recorded as Failed here, which also fills
            // duration and moves before reporting.
            if (!levelEndSignalled)
            {
                OnLevelEndSignalled(matchLogic, false);
            }

            int score = matchLogic.scoreController.score;
            int numStars = matchLogic.scoreController.numStars;
            
            // Stays NoKey unless the level info is found and the level has a secret mission. In
            // that case it becomes Found when saved progress shows the key, otherwise NotFound.
            KeyStatus keyStatus = KeyStatus.NoKey;

            App.RoomSequence roomSequenceTolook;
            int levelIndexToLook = 0;
            string targetRoom = string.Empty;

            // Resolves the global level index to its room sequence and local index. The metadata
            // of that local index tells whether the level has a secret mission.
            bool success = App.StaticGameData.TryGetLevelInfo(matchLogic.globalLevelIdx, out roomSequenceTolook, out levelIndexToLook, out targetRoom);

            if (success)
            {
                bool hasSecretMission = roomSequenceTolook.levelPrefsMeta[levelIndexToLook].HasSecretMission;

                if (hasSecretMission)
                {
                    App.PlayerProgressData playerProgressData = App.StaticGameData.CurrentProgressData;
                    LevelProgressData levelProgressData = App.StaticGameData.GetLevelProgressData(matchLogic.globalLevelIdx);

                    if (levelProgressData != null && levelProgressData.key)
                    {
                        keyStatus = KeyStatus.Found;
                    }
                    else
                    {
                        keyStatus = KeyStatus.NotFound;
                    }
                }
            }

            // Booster use counts for this level, read from the level's stats controller.
            int trainChangerUses = matchLogic.levelStatsController.GetUsesOfBoosterType(Booster.BoosterType.TrainChanger);
            int jokerUses = matchLogic.levelStatsController.GetUsesOfBoosterType(Booster.BoosterType.Joker);
            int superUses = matchLogic.levelStatsController.GetUsesOfBoosterType(Booster.BoosterType.Super);

            // Three events share the result string and level index. Attempts come from the counter
            // raised in OnLevelStarted, so a first play reports 1.
            AnalyticsManager.Event_LevelEnd(lastLevelEndResult.ToString(), matchLogic.globalLevelIdx, GetLevelAttempts(matchLogic.globalLevelIdx), lastLevelDuration, score, lastLevelMovesUsed, numStars);
            AnalyticsManager.Event_LevelEndCleaners(lastLevelEndResult.ToString(), matchLogic.globalLevelIdx, GetLevelAttempts(matchLogic.globalLevelIdx), lastLevelMovesUsed, trainChangerUses,  jokerUses, superUses);
            AnalyticsManager.Event_LevelEndKey(lastLevelEndResult.ToString(), matchLogic.globalLevelIdx, keyStatus.ToString());

            // Failures send an extra dedicated event after the three level-end events.
            if (lastLevelEndResult == LevelEndResult.Failed)
            {
                AnalyticsManager.Event_LevelFailed(matchLogic.globalLevelIdx);
            }

            // Marks reporting done and leaves the level state, so GetGameExitContext no longer
            // reports Level.
            levelEndFinished = true;
            inLevel = false;
        }

        public void OnLevelRestartTriggered()
        {
            // Only tags the next start. Entering level select sets the context back to Progress.
            this.levelStartContext = LevelStartContext.Restart;            
        }

        //
        // Street only
        //
        public void OnStreetEntered()
        {
            // Entering a screen clears the other location flags, so GetGameExitContext sees one
            // location. Exiting clears only the screen's own flag.
            inStreet = true;
            inLevelSelect = false;
            inLevel = false;
        }

        public void OnStreetExited()
        {
            inStreet = false;
        }

        //
        // Level Select only
        //
        public void OnLevelSelectedEntered()
        {
            // Entering level select clears the street and level flags in the same way.
            inLevelSelect = true;
            inStreet = false;
            inLevel = false;
            levelSelectEnterTimeStamp = (int)Time.realtimeSinceStartup;
            // Reset on every level select entry, so a level started from here counts as Progress
            // unless a level button press changes it.
            levelStartContext = LevelStartContext.Progress;

            App.PlayerProgressData progress = App.StaticGameData.CurrentProgressData;
            int levelsAccessible = 0;
            int stars = 0;
            int keys = 0;

            // Counts only records that allow access to the next level, summing their stars and
            // keys. For example, records with 3 stars and a key, 2 stars and no key, and one
            // without access give 2 levels, 5 stars and 1 key.
            foreach (System.Collections.Generic.KeyValuePair<string, LevelProgressData> pair in progress.levelProgress)
            {
                LevelProgressData levelProgress = pair.Value;
                if (levelProgress.CanAccessNextLevel)
                {
                    levelsAccessible++;
                    stars += levelProgress.numStars;
                    keys += levelProgress.key ? 1 : 0;
                }
            }

            // A snapshot of lives, soft currency and booster stock at the moment of entry.
            int lives = App.StaticGameData.EnergyTimeKeeper.CurrentLives;

            int sc = progress.GetSCAmount();
            int joker = progress.GetBoosterAmount(Booster.BoosterType.Joker);
            int superBooster = progress.GetBoosterAmount(Booster.BoosterType.Super);
            int swapper = progress.GetBoosterAmount(Booster.BoosterType.TrainChanger);

            AnalyticsManager.Event_LevelSelectEntered(levelsAccessible, lives, sc, stars, keys, joker, superBooster, swapper);
        }

        public void OnLevelSelectExited()
        {
            // Time since the latest level select entry, in whole seconds on the realtime clock.
            int sessionDuration = (int)Time.realtimeSinceStartup - levelSelectEnterTimeStamp;

            AnalyticsManager.Event_LevelSelectExited(sessionDuration);

            inLevelSelect = false;
        }

        //
        // Store only
        //
        public void OnVendingMachineEntered()
        {
            this.inVMShop = true;
            // Timestamp on the per-scene clock, which OnVendingMachineExited subtracts from.
            this.vmStoreEnterTimeStamp = (int)Time.timeSinceLevelLoad;
            // Counts every entry, including repeats within one session.
            globalStoreVisits++;
        }

        public void OnVendingMachineExited()
        {
            // Reports only while a visit is open. The counters below are cleared either way, so
            // the next visit starts from zero.
            if (inVMShop) {
                inVMShop = false;
                int storeTimeElapsed = (int)Time.timeSinceLevelLoad - vmStoreEnterTimeStamp;
                Game.Analytics.AnalyticsManager.Event_StoreExited(storeTimeElapsed, purchasesInShop, coinsSpentInShop, gemsSpentInShop);               
            }

            coinsSpentInShop = 0;
            gemsSpentInShop = 0;
            purchasesInShop = 0;
        }

        public void OnShopPurchaseSucceeded(App.Purchases.ADProduct adProduct)
        {
            // Ignore purchases outside of shop.
            if (this.inVMShop)
            {
                // Negative prices are clamped to zero in the visit totals; for example, a price of
                // -1 adds 0.
                coinsSpentInShop += Mathf.Max(0, adProduct.price);
                gemsSpentInShop += Mathf.Max(0, adProduct.priceHC);
                purchasesInShop++;
            }

            // Stored even outside the store, so later gain handlers read the price of whatever
            // purchase came last.
            lastPurchase = adProduct;

            App.PlayerProgressData progress = App.StaticGameData.CurrentProgressData;

            // Spend events are sent whatever the store state, and only for positive amounts. A
            // product with both prices sends both events.
            if (adProduct.price > 0)
            {
                AnalyticsManager.Event_CoinsSpent(adProduct.price, adProduct.uniqueProductID);
            }

            if (adProduct.priceHC > 0)
            {
                AnalyticsManager.Event_GemsSpent(adProduct.priceHC, adProduct.uniqueProductID);
            }
        }

        public void OnConsumableUsed(ConsumableUseType consumableType, ConsumableUseContext context)
        {
            int globalLevelIdx = -1;
            string globalLevelName = string.Empty;
            // Consumable events are tagged with the last played level, or -1 when none resolves.
            this.GetLastPlayedLevel(out globalLevelIdx, out globalLevelName);

            // Consumable types not listed below send no event.
            switch (consumableType)
            {
                case ConsumableUseType.Joker:
                    AnalyticsManager.Event_UsedJoker(globalLevelIdx);
                    break;
                case ConsumableUseType.Swapper:
                    AnalyticsManager.Event_UsedSwapper(globalLevelIdx);
                    break;
                case ConsumableUseType.Super:
                    AnalyticsManager.Event_UsedSuper(globalLevelIdx);
                    break;
                case ConsumableUseType.ExtraEnergy:
                    AnalyticsManager.Event_UsedHeartRecharge(globalLevelIdx);
                    break;
                case ConsumableUseType.ExtraMoves:
                    AnalyticsManager.Event_UsedExtraMoves(globalLevelIdx);
                    break;
            }
        }

        public void OnCoinsGained(int amount, CoinGainSource source)
        {
            App.PlayerProgressData playerProgressData = App.StaticGameData.CurrentProgressData;
            
            // Sends the gained amount with the balance returned by GetSCAmount at call time.
            AnalyticsManager.Event_CoinsGained(source.ToString(), amount, playerProgressData.GetSCAmount());
        }

        public void OnGemsGained(int amount, GemGainSource source)
        {
            App.PlayerProgressData playerProgressData = App.StaticGameData.CurrentProgressData;
            
            // Sends the gained amount with the balance returned by GetHCAmount at call time.
            AnalyticsManager.Event_GemsGained(source.ToString(), amount, playerProgressData.GetHCAmount());
        }

        public void OnPPUGained(int amount, Booster.BoosterType boosterType, BoosterGainSource source)
        {
            App.PlayerProgressData playerProgressData = App.StaticGameData.CurrentProgressData;

            int total = 0;
            // The total is the current inventory count for that booster type, or 0 when the type
            // has no entry.
            if (playerProgressData.boosterInventory.ContainsKey(boosterType))
            {
                total = playerProgressData.boosterInventory[boosterType];
            }

            int purchaseCoin = 0;
            if (source == BoosterGainSource.PurchasedInLevel || source == BoosterGainSource.PurchasedInLevelSelect || source == BoosterGainSource.PurchasedInShop)
            {
                purchaseCoin = lastPurchase.price;
            }

            int globalLevelIdx = -1;
            string globalLevelName = string.Empty;
            this.GetLastPlayedLevel(out globalLevelIdx, out globalLevelName);

            // Tagged with the last played level, or -1 when none resolves.
            AnalyticsManager.Event_PPUGained(source.ToString(), boosterType.ToString(), amount, total, globalLevelIdx);
        }

        public void OnEnergyGained(int amount, EnergyGainSource source)
        {
            App.EnergyTimeKeeperLogic energyTimeKeeperLogic = App.StaticGameData.EnergyTimeKeeper;
            // The current lives value is read at call time.
            int total = energyTimeKeeperLogic.CurrentLives;

            ConsumableUseContext consumableUseContext = ConsumableUseContext.Other;

            int purchaseCoin = 0;
            if (source == EnergyGainSource.PurchasedInShop || source == EnergyGainSource.PurchasedFullRecharge)
            {
                purchaseCoin = lastPurchase.price;

                if (source == EnergyGainSource.PurchasedInShop)
                {
                    consumableUseContext = ConsumableUseContext.Store;
                }
                else if (inLevelSelect)
                {
                    consumableUseContext = ConsumableUseContext.LevelSelect;
                }
                else
                {
                    consumableUseContext = ConsumableUseContext.Street;
                }
            }
            else if (inLevel)
            {
                consumableUseContext = ConsumableUseContext.InLevel;
            }

            int globalLevelIdx = -1;
            string globalLevelName = string.Empty;
            this.GetLastPlayedLevel(out globalLevelIdx, out globalLevelName);

            App.PlayerProgressData data = App.StaticGameData.CurrentProgressData;
            int globalLevelIdxProgress = 0;
            
            foreach(System.Collections.Generic.KeyValuePair<string, LevelProgressData> kp in data.levelProgress)
            {
                LevelProgressData prog = kp.Value;
                if (prog.CanAccessNextLevel) {
                    globalLevelIdxProgress++;
                }
            }

            // Sends only the source and the last played level index.
            AnalyticsManager.Event_EnergyGained(source.ToString(), globalLevelIdx);
            
            // A full recharge purchase also counts as an ExtraEnergy consumable use, which sends
            // the heart-recharge event.
            if (source == EnergyGainSource.PurchasedFullRecharge)
            {
                Get().OnConsumableUsed(ConsumableUseType.ExtraEnergy, ConsumableUseContext.LevelSelect);
            }
        }

        //
        // Level select only
        //

        public void OnLevelButtonPressed()
        {
            // Overrides the Progress context set on level select entry.
            levelStartContext = LevelStartContext.Selective;
        }

        public void OnOutOfMoves(MatchLogic matchLogic)
        {
            App.PlayerProgressData progress = App.StaticGameData.CurrentProgressData;

            int sc = progress.GetSCAmount();
            int lives = App.StaticGameData.EnergyTimeKeeper.CurrentLives;

            // Sends the attempt count, the soft currency amount and the current lives for the
            // level where moves ran out.
            AnalyticsManager.Event_OutOfMoves(matchLogic.globalLevelIdx, GetLevelAttempts(matchLogic.globalLevelIdx), progress.GetSCAmount(), lives);
        }

        public void OnKeyAcquired(MatchLogic matchLogic)
        {
            GoalController.SecretMissionState secretMissionState = matchLogic.goalController.CurrentSecretMissionState;
            // True when the secret mission was already Unlocked or KeyObtained at the moment the
            // key is reported.
            bool wasUnlocked = secretMissionState == GoalController.SecretMissionState.Unlocked || secretMissionState == GoalController.SecretMissionState.KeyObtained;

            int trainChangerUses = matchLogic.levelStatsController.GetUsesOfBoosterType(Booster.BoosterType.TrainChanger);
            int jokerUses = matchLogic.levelStatsController.GetUsesOfBoosterType(Booster.BoosterType.Joker);
            int superUses = matchLogic.levelStatsController.GetUsesOfBoosterType(Booster.BoosterType.Super);
            // The moves value is the lastLevelMovesUsed field as last set by OnLevelEndSignalled.
            AnalyticsManager.Event_KeyAcquired(matchLogic.globalLevelIdx, wasUnlocked, GetLevelAttempts(matchLogic.globalLevelIdx), lastLevelMovesUsed, trainChangerUses, jokerUses, superUses);
        }

        public void OnSecretMissionHintButtonTriggered(MatchLogic matchLogic, BoosterSelectCanvasLogic.BoosterSelectCanvasModel boosterSelectCanvasModel)
        {
            int globalLevelIdx = 0;
            string context = SecretMissionHintTriggerContext.InLevel.ToString();

            // A null matchLogic means the hint came from the pre-level booster selection screen.
            // The level index then comes from its model and the context becomes PreLevel.
            if (matchLogic != null)
            {
                globalLevelIdx = matchLogic.globalLevelIdx;
            }
            else
            {
                globalLevelIdx = boosterSelectCanvasModel.globalLevelIndex;
                context = SecretMissionHintTriggerContext.PreLevel.ToString();
            }

            App.PlayerProgressData playerProgress = App.StaticGameData.CurrentProgressData;
            int attempts = playerProgress.hintTriggers.ContainsKey(globalLevelIdx) ? playerProgress.hintTriggers[globalLevelIdx] : 0;

            Game.Analytics.AnalyticsManager.Event_SecretMissionHintTriggered(globalLevelIdx, context);

            // Creates the counter at 0 before incrementing, so the first trigger for a level
            // stores 1.
            if (!playerProgress.hintTriggers.ContainsKey(globalLevelIdx))
            {
                playerProgress.hintTriggers.Add(globalLevelIdx, 0);
            }

            playerProgress.hintTriggers[globalLevelIdx]++;
        }

        public void OnExtraMovesPurchased(MatchLogic matchLogic, int movesAmount)
        {
            int currentLevel = matchLogic.globalLevelIdx;
            string currentLevelName = AnalyticsManager.GlobalLevelIdxToLevelName(currentLevel);

            int lastPlayedGlobalLevelIdx = -1;
            string lastPlayedGlobalLevelName = string.Empty;
            GetLastPlayedLevel(out lastPlayedGlobalLevelIdx, out lastPlayedGlobalLevelName);

            // Sends the purchase event first, then counts the purchase as an ExtraMoves consumable
            // use in the level.
            AnalyticsManager.Event_ExtraMovesPurchased(currentLevel, movesAmount);
            ConsumableUseContext context = ConsumableUseContext.InLevel;

            Get().OnConsumableUsed(ConsumableUseType.ExtraMoves, context);
        }

        //
        // Settings screen
        //
        public void OnSettingsScreenEntered()
        {
            inSettings = true;
        }

        public void OnSettingsCreditsTriggered()
        {
            creditsTriggered = true;
        }

        public void OnSettingsLegalTriggered()
        {
            legalTriggered = true;
        }

        public void OnSettingsScreenExited()
        {
            // Reports only when entry was recorded. The flags are cleared either way.
            if (inSettings)
            {
                // Volumes are scaled to whole percentages; for example, 0.755 becomes 75 after
                // truncation.
                int sfxVolume = (int)(App.StaticGameData.FMODManager.GetSFXVolume() * 100);
                int musicVolume = (int)(App.StaticGameData.FMODManager.GetMusicVolume() * 100);
                // Tilt counts as on for any non-zero stored int. GetInt returns 0 for a missing
                // key, so an unset preference counts as off.
                bool sensorEnabled = PlayerPrefs.GetInt(App.UI.Settings.TiltSwitchComponent.TiltOnPlayerPrefsKey) == 0 ? false : true;
                // Whether train match preview info is enabled, read at exit.
                bool trainMatchInfo = TrainMatchPreviewer.PreviewerEnabled();

                bool isADTEnabled = false;

                Game.Analytics.AnalyticsManager.Event_SettingsExited(musicVolume, sfxVolume, creditsTriggered, legalTriggered, isADTEnabled, sensorEnabled, trainMatchInfo);
            }

            // Clears the visit state, so the next settings visit starts with both triggers false.
            creditsTriggered = false;
            legalTriggered = false;
            inSettings = false;
        }

        public void OnGiftingScreenExited()
        {
        }

        //
        // Utility
        //

        public void GetLastPlayedLevel(out int globalLevelIdx, out string globalLevelName)
        {
            // The outputs start at -1 and empty. They keep those values when loader data, room
            // metadata, the room map, the room name or the room's sequence is missing.
            globalLevelIdx = -1;
            globalLevelName = string.Empty;

            if (App.StaticGameData.levelLoaderData != null)
            {
                int levelIdx = App.StaticGameData.levelLoaderData.levelIndex;
                string roomNameForLevelSequence = App.StaticGameData.levelLoaderData.roomName;

                if (App.StaticGameData.roomMetadata == null || App.StaticGameData.roomMetadata.roomMap == null || roomNameForLevelSequence == null)
                {
                    return;
                }

                App.RoomSequence roomSequenceTolook;
                App.StaticGameData.roomMetadata.roomMap.TryGetValue(roomNameForLevelSequence, out roomSequenceTolook);

                if (roomSequenceTolook == null)
                {
                    return;
                }

                // The loader's level index selects a path in the room sequence. Its file name
                // without extension is combined with the room name and index into a progress key,
                // which maps to the global index. For example, a path ending in "L05.asset" gives
                // "L05".
                string fullLevelPath = roomSequenceTolook.levels[levelIdx];

                string levelName = System.IO.Path.GetFileNameWithoutExtension(fullLevelPath);

                string progressKey = App.StaticGameData.GetLevelProgressKey(roomNameForLevelSequence, levelIdx, levelName);
                globalLevelIdx = App.StaticGameData.GetGlobalLevelIndexFromProgressKey(progressKey);
            }

            // The name is derived in every case, including the -1 fallback.
            globalLevelName = AnalyticsManager.GlobalLevelIdxToLevelName(globalLevelIdx);
        } 

        public int GetLevelAttempts(int globalLevelIdx)
        {
            App.PlayerProgressData progress = App.StaticGameData.CurrentProgressData;
            // Levels that were never started have no entry and report 0 attempts.
            if (progress.levelAttempts.ContainsKey(globalLevelIdx))
            {
                return progress.levelAttempts[globalLevelIdx];
            }

            // If not found, assume attempts 0
            return 0;
        }

        public GameExitContext GetGameExitContext()
        {
            // Flags are checked in the order store, street, level select, level, then Other. For
            // example, with both inVMShop and inLevel set, the result is Store.
            if (inVMShop)
            {
                return GameExitContext.Store;                
            }

            if (inStreet)
            {
                return GameExitContext.Street;
            }

            if (inLevelSelect)
            {
                return GameExitContext.LevelSelect;
            }

            if (inLevel)
            {
                return GameExitContext.Level;
            }

            return GameExitContext.Other;
        }
    }
}

/*
 * Reports gameplay, economy and menu events to Unity Analytics. Each Event_ method creates a new
 * event object, copies any arguments into its fields and passes it to Send. Send records the event
 * type, logs it, and calls Analytics.CustomEvent with the type's name and the dictionary returned
 * by the event's ToDict. The only shared state is lastEventType, a single static field that every
 * send overwrites, so GetLastEventType reflects whichever event went out most recently from any
 * caller. GlobalLevelIdxToLevelName is a standalone helper that turns a global level index into a
 * short level name through StaticGameData.
 */
using System.IO;
using App;
using UnityEngine;

namespace Game.Analytics
{
    /// <summary>
    /// Entry point for analytics: each Event_ method fills the matching event and sends its
    /// parameters to Unity Analytics under the EventType's name. The type of the last event sent
    /// is kept for the game-exited report.
    /// </summary>
    public static class AnalyticsManager
    {
        /// <summary>
        /// Holds the enum's default value until the first Send; after that it is the type of the
        /// latest event, including GameExited itself.
        /// </summary>
        private static EventType lastEventType;

        /// <summary>
        /// Read this before calling Event_GameExited if it is to be reported there, because that
        /// call's own Send replaces it with GameExited.
        /// </summary>
        public static EventType GetLastEventType()
        {
            return lastEventType;
        }

        /// <summary>
        /// The level's file name without extension, or an empty string for an unknown index.
        /// </summary>
        public static string GlobalLevelIdxToLevelName(int globalLevelIdx)
        {
            // Only the name output is used; the room and in-room index are filled by
            // TryGetLevelInfo and then dropped.
            RoomSequence room;
            int levelIndex;
            string levelName;
            // Both a successful lookup and a non-null name are required, so an entry without a
            // name yields an empty string rather than null.
            if (StaticGameData.TryGetLevelInfo(globalLevelIdx, out room, out levelIndex, out levelName) && levelName != null)
            {
                // The directory and the last extension are stripped: a stored name such as
                // "Levels/Room2/level_07.txt" becomes "level_07".
                return Path.GetFileNameWithoutExtension(levelName);
            }
            // A failed lookup and a nameless entry give the same empty result, so callers cannot
            // tell them apart.
            return string.Empty;
        }

        private static void Send(EventType type, AnalyticsEvent analyticsEvent)
        {
            // The type is recorded before logging and sending, so it is already updated even if
            // the send call throws.
            lastEventType = type;
            Debug.Log("Analytics event " + type + ": " + analyticsEvent);
            // ToDict runs here, at send time, so it picks up the fields the caller set just
            // before; the event name is the EventType member's name, not the method's name.
            UnityEngine.Analytics.Analytics.CustomEvent(type.ToString(), analyticsEvent.ToDict());
        }

        /// <summary>
        /// The run count is read before it is incremented for this boot, so 0 is the first launch.
        /// </summary>
        public static void Event_GameBooted(int gameRunCount)
        {
            GameBootedEvent e = new GameBootedEvent();
            // Each flag is 1 or 0: a count of 1 gives first 0, second 1, third 0, while a count of
            // 3 or more, or a negative count, sets none of them.
            e.first_launch = gameRunCount == 0 ? 1 : 0;
            e.second_launch = gameRunCount == 1 ? 1 : 0;
            e.third_launch = gameRunCount == 2 ? 1 : 0;
            Send(EventType.GameBooted, e);
        }

        public static void Event_GameEntered(string connectionType, string gameLanguage, string systemLanguage)
        {
            GameEnteredEvent e = new GameEnteredEvent();
            e.connection_type = connectionType;
            e.game_language = gameLanguage;
            e.system_language = systemLanguage;
            Send(EventType.GameEntered, e);
        }

        /// <summary>
        /// All values go out unchanged; lastAnalyticsEvent is a string, so an EventType taken from
        /// GetLastEventType has to be converted by the caller.
        /// </summary>
        public static void Event_GameExited(int currentLevelId, string context, int globalPlaytime, string lastAnalyticsEvent, int storeVisits)
        {
            GameExitedEvent e = new GameExitedEvent();
            e.current_level_id = currentLevelId;
            e.context = context;
            e.global_playtime = globalPlaytime;
            e.last_analytics_event = lastAnalyticsEvent;
            e.store_visits = storeVisits;
            Send(EventType.GameExited, e);
        }

        public static void Event_LevelStart(int levelId, string enterContext, int localAttempts, bool tutorial)
        {
            LevelStartEvent e = new LevelStartEvent();
            e.level_id = levelId;
            e.level_enter_context = enterContext;
            e.level_local_attempts = localAttempts;
            // The tutorial flag is stored as a bool, whereas GameBooted and DecoratorClosed encode
            // their flags as 1 or 0 integers.
            e.level_tutorial = tutorial;
            Send(EventType.LevelStart, e);
        }

        /// <summary>
        /// The result is a free-form string and none of the numbers are checked or clamped;
        /// everything is copied as given.
        /// </summary>
        public static void Event_LevelEnd(string result, int levelId, int localAttempts, int time, int score, int movesUsed, int stars)
        {
            LevelEndEvent e = new LevelEndEvent();
            e.level_result = result;
            e.level_id = levelId;
            e.level_local_attempts = localAttempts;
            e.level_time = time;
            e.level_score = score;
            e.level_moves_used = movesUsed;
            e.level_stars = stars;
            Send(EventType.LevelEnd, e);
        }

        /// <summary>
        /// Carries the same result, level and attempt data as Event_LevelEnd, plus a count of each
        /// kind of booster used, under a separate event type.
        /// </summary>
        public static void Event_LevelEndCleaners(string result, int levelId, int localAttempts, int movesUsed, int swappersUsed, int jokersUsed, int supersUsed)
        {
            LevelEndCleanersEvent e = new LevelEndCleanersEvent();
            e.level_result = result;
            e.level_id = levelId;
            e.level_local_attempts = localAttempts;
            e.level_moves_used = movesUsed;
            e.level_swappers_used = swappersUsed;
            e.level_jokers_used = jokersUsed;
            e.level_supers_used = supersUsed;
            Send(EventType.LevelEndCleaners, e);
        }

        public static void Event_LevelEndKey(string result, int levelId, string keyStatus)
        {
            LevelEndKeyEvent e = new LevelEndKeyEvent();
            e.level_result = result;
            e.level_id = levelId;
            e.key_status = keyStatus;
            Send(EventType.LevelEndKey, e);
        }

        public static void Event_LevelFailed(int levelId)
        {
            LevelFailedEvent e = new LevelFailedEvent();
            e.level_id = levelId;
            Send(EventType.LevelFailed, e);
        }

        public static void Event_LevelQuit(int levelId)
        {
            LevelQuitEvent e = new LevelQuitEvent();
            e.level_id = levelId;
            Send(EventType.LevelQuit, e);
        }

        public static void Event_LevelRestarted(int levelId)
        {
            // The method says Restarted but the class and EventType are LevelRestart, so the name
            // sent to Unity Analytics is LevelRestart.
            LevelRestartEvent e = new LevelRestartEvent();
            e.level_id = levelId;
            Send(EventType.LevelRestart, e);
        }

        /// <summary>
        /// The six revisit methods differ only in event class and EventType, chosen by star count
        /// and key ownership; the caller picks which one to call, and nothing here checks the stars
        /// or the key.
        /// </summary>
        public static void Event_LevelRevisited1StarNoKey(int levelId)
        {
            LevelRevisit1StarNoKey e = new LevelRevisit1StarNoKey();
            e.level_id = levelId;
            Send(EventType.LevelRevisit1StarNoKey, e);
        }

        public static void Event_LevelRevisited2StarsNoKey(int levelId)
        {
            LevelRevisit2StarsNoKey e = new LevelRevisit2StarsNoKey();
            e.level_id = levelId;
            Send(EventType.LevelRevisit2StarsNoKey, e);
        }

        public static void Event_LevelRevisited3StarsNoKey(int levelId)
        {
            LevelRevisit3StarsNoKey e = new LevelRevisit3StarsNoKey();
            e.level_id = levelId;
            Send(EventType.LevelRevisit3StarsNoKey, e);
        }

        public static void Event_LevelRevisited1StarHasKey(int levelId)
        {
            LevelRevisit1StarHasKey e = new LevelRevisit1StarHasKey();
            e.level_id = levelId;
            Send(EventType.LevelRevisit1StarHasKey, e);
        }

        public static void Event_LevelRevisited2StarsHasKey(int levelId)
        {
            LevelRevisit2StarsHasKey e = new LevelRevisit2StarsHasKey();
            e.level_id = levelId;
            Send(EventType.LevelRevisit2StarsHasKey, e);
        }

        public static void Event_LevelRevisited3StarsHasKey(int levelId)
        {
            LevelRevisit3StarsHasKey e = new LevelRevisit3StarsHasKey();
            e.level_id = levelId;
            Send(EventType.LevelRevisit3StarsHasKey, e);
        }

        /// <summary>
        /// Carries the same booster counts as Event_LevelEndCleaners, plus whether the level's hint
        /// had been unlocked.
        /// </summary>
        public static void Event_KeyAcquired(int levelId, bool hintUnlocked, int localAttempts, int movesUsed, int swappersUsed, int jokersUsed, int supersUsed)
        {
            KeyAcquiredEvent e = new KeyAcquiredEvent();
            e.level_id = levelId;
            e.level_hint_unlocked = hintUnlocked;
            e.level_local_attempts = localAttempts;
            e.level_moves_used = movesUsed;
            e.level_swappers_used = swappersUsed;
            e.level_jokers_used = jokersUsed;
            e.level_supers_used = supersUsed;
            Send(EventType.KeyAcquired, e);
        }

        public static void Event_OutOfMoves(int levelId, int localAttempts, int playerCoins, int playerEnergy)
        {
            OutOfMovesEvent e = new OutOfMovesEvent();
            e.level_id = levelId;
            e.level_local_attempts = localAttempts;
            e.player_coins = playerCoins;
            e.player_energy = playerEnergy;
            Send(EventType.OutOfMoves, e);
        }

        public static void Event_SecretMissionHintTriggered(int levelId, string context)
        {
            // Sent as HintTriggered; the secret mission wording appears only in the method name.
            HintTriggeredEvent e = new HintTriggeredEvent();
            e.level_id = levelId;
            e.context = context;
            Send(EventType.HintTriggered, e);
        }

        public static void Event_CoinsGained(string source, int amountGained, int totalAmount)
        {
            CoinsGainedEvent e = new CoinsGainedEvent();
            e.coin_source = source;
            e.coin_amount_gained = amountGained;
            e.coin_total_amount = totalAmount;
            Send(EventType.CoinsGained, e);
        }

        public static void Event_CoinsSpent(int amountSpent, string itemId)
        {
            // The spent events carry no total; only the gained events report a running total
            // alongside the amount.
            CoinsSpentEvent e = new CoinsSpentEvent();
            e.coin_amount_spent = amountSpent;
            e.item_id = itemId;
            Send(EventType.CoinsSpent, e);
        }

        public static void Event_GemsGained(string source, int amountGained, int totalAmount)
        {
            GemsGainedEvent e = new GemsGainedEvent();
            e.gem_source = source;
            e.gem_amount_gained = amountGained;
            e.gem_total_amount = totalAmount;
            Send(EventType.GemsGained, e);
        }

        public static void Event_GemsSpent(int amountSpent, string itemId)
        {
            GemsSpentEvent e = new GemsSpentEvent();
            // The field prefix here is gems_, unlike gem_ in Event_GemsGained, so match field
            // names carefully when editing either.
            e.gems_amount_spent = amountSpent;
            e.item_id = itemId;
            Send(EventType.GemsSpent, e);
        }

        public static void Event_PPUGained(string source, string ppuType, int amountGained, int totalAmount, int currentLevelId)
        {
            PPUGainedEvent e = new PPUGainedEvent();
            e.source = source;
            e.ppu_type = ppuType;
            e.ppu_amount_gained = amountGained;
            e.ppu_total_amount = totalAmount;
            // Unlike the coin and gem gained events, this one records a generic source, the
            // power-up type and the current level id.
            e.current_level_id = currentLevelId;
            Send(EventType.PPUGained, e);
        }

        public static void Event_EnergyGained(string source, int currentLevelId)
        {
            EnergyGainedEvent e = new EnergyGainedEvent();
            e.source = source;
            e.current_level_id = currentLevelId;
            Send(EventType.EnergyGained, e);
        }

        public static void Event_ExtraMovesPurchased(int levelId, int extraMovesAmount)
        {
            ExtraMovesPurchasedEvent e = new ExtraMovesPurchasedEvent();
            e.level_id = levelId;
            e.extra_moves_amount = extraMovesAmount;
            Send(EventType.ExtraMovesPurchased, e);
        }

        /// <summary>
        /// Parameter order is the caller's: jokers, supers, then swappers.
        /// </summary>
        public static void Event_LevelSelectEntered(int levelsCompleted, int energy, int coins, int stars, int keys, int jokers, int supers, int swappers)
        {
            // Arguments are copied one to one into fields in the order they are declared.
            LevelSelectEnteredEvent e = new LevelSelectEnteredEvent();
            e.player_levels_completed = levelsCompleted;
            e.player_energy = energy;
            e.player_coins = coins;
            e.player_stars = stars;
            e.player_keys = keys;
            e.player_jokers = jokers;
            e.player_supers = supers;
            e.player_swappers = swappers;
            Send(EventType.LevelSelectEntered, e);
        }

        public static void Event_LevelSelectExited(int timeSpent)
        {
            LevelSelectExitedEvent e = new LevelSelectExitedEvent();
            e.time_spent = timeSpent;
            Send(EventType.LevelSelectExited, e);
        }

        public static void Event_StoreExited(int timeSpent, int purchaseCount, int coinsSpent, int gemsSpent)
        {
            StoreExitedEvent e = new StoreExitedEvent();
            e.time_spent = timeSpent;
            e.purchase_count = purchaseCount;
            e.coins_spent = coinsSpent;
            e.gems_spent = gemsSpent;
            Send(EventType.StoreExited, e);
        }

        /// <summary>
        /// Volumes are sent as integers and the toggles as bools, exactly as passed.
        /// </summary>
        public static void Event_SettingsExited(int musicVolume, int sfxVolume, bool creditsTriggered, bool legalTriggered, bool pushNotificationOn, bool tiltOn, bool matchPreviewOn)
        {
            SettingsExitedEvent e = new SettingsExitedEvent();
            e.music_volume = musicVolume;
            e.sfx_volume = sfxVolume;
            e.credits_triggered = creditsTriggered;
            e.legal_triggered = legalTriggered;
            e.push_notification_on = pushNotificationOn;
            e.tilt_on = tiltOn;
            e.match_preview_on = matchPreviewOn;
            Send(EventType.SettingsExited, e);
        }

        public static void Event_DecoratorOpened()
        {
            // No fields are set, so the event carries only its name; a new instance is still
            // created on each call.
            Send(EventType.DecoratorOpened, new DecoratorOpenedEvent());
        }

        public static void Event_DecoratorClosed(bool houseChanged)
        {
            DecoratorClosedEvent e = new DecoratorClosedEvent();
            // The bool is turned into 1 or 0 before sending.
            e.house_changed = houseChanged ? 1 : 0;
            Send(EventType.DecoratorClosed, e);
        }

        public static void Event_FBConnected()
        {
            Send(EventType.FBConnected, new FBConnectEvent());
        }

        public static void Event_FBFriendInvited()
        {
            // Sent under EventType.FBFriendInvite, while the method and class use the Invited
            // form.
            Send(EventType.FBFriendInvite, new FBFriendInvitedEvent());
        }

        public static void Event_GiftSent()
        {
            Send(EventType.GiftSent, new GiftSentEvent());
        }

        /// <summary>
        /// Both counters are passed straight through; nothing here tracks or validates streaks.
        /// </summary>
        public static void Event_ClaimedStreakReward(int totalStreakRewards, int streakId)
        {
            ClaimedStreakRewardEvent e = new ClaimedStreakRewardEvent();
            e.total_streak_rewards = totalStreakRewards;
            e.streak_id = streakId;
            Send(EventType.ClaimedStreakReward, e);
        }

        public static void Event_VMItemPurchased(string itemId)
        {
            VMItemPurchasedEvent e = new VMItemPurchasedEvent();
            e.item_id = itemId;
            Send(EventType.VMItemPurchased, e);
        }

        /// <summary>
        /// The four Used methods each send only the level id, each under its own event type.
        /// </summary>
        public static void Event_UsedJoker(int levelId)
        {
            UsedJokerEvent e = new UsedJokerEvent();
            e.level_id = levelId;
            Send(EventType.UsedJoker, e);
        }

        public static void Event_UsedSwapper(int levelId)
        {
            UsedSwapperEvent e = new UsedSwapperEvent();
            e.level_id = levelId;
            Send(EventType.UsedSwapper, e);
        }

        public static void Event_UsedSuper(int levelId)
        {
            UsedSuperEvent e = new UsedSuperEvent();
            e.level_id = levelId;
            Send(EventType.UsedSuper, e);
        }

        public static void Event_UsedExtraMoves(int levelId)
        {
            UsedExtraMovesEvent e = new UsedExtraMovesEvent();
            e.level_id = levelId;
            Send(EventType.UsedExtraMoves, e);
        }

        public static void Event_UsedHeartRecharge(int lastPlayedLevelId)
        {
            UsedHeartRechargeEvent e = new UsedHeartRechargeEvent();
            // Takes the last played level id rather than a current one, stored in
            // last_played_level_id.
            e.last_played_level_id = lastPlayedLevelId;
            Send(EventType.UsedHeartRecharge, e);
        }
    }
}

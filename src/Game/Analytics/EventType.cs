/*
 * Declares the event kinds as an enumeration whose members carry explicit integers from 0 to 43,
 * with no gaps or repeats. Because every value is written out, a member keeps its number even if
 * the lines are reordered.
 */
namespace Game.Analytics
{
    public enum EventType
    {
        GameEntered              = 00,
        GameExited               = 01,
        LevelStart               = 02,
        LevelEnd                 = 03,
        LevelEndCleaners         = 04,
        LevelEndKey              = 05,
        LevelFailed              = 06,
        LevelQuit                = 07,
        /// <summary>
        /// The two-digit literals only align the column. A leading zero does not make a C# integer
        /// octal, so 08 and 09 are simply eight and nine.
        /// </summary>
        LevelRestart             = 08,
        KeyAcquired              = 09,
        OutOfMoves               = 10,
        HintTriggered            = 11,
        ConsumableUsed           = 12,
        CoinsGained              = 13,
        CoinsSpent               = 14,
        PPUGained                = 15,
        EnergyGained             = 16,
        ExtraMovesPurchased      = 17,
        LevelSelectEntered       = 18,
        LevelSelectExited        = 19,
        IAPPurchase              = 20,
        StoreExited              = 21,
        SettingsExited           = 22,
        GemsGained               = 23,
        FBConnected              = 24,
        FBFriendInvite           = 25,
        GiftSent                 = 26,
        DecoratorOpened          = 27,
        DecoratorClosed          = 28,
        ClaimedStreakReward      = 29,
        GemsSpent                = 30,
        VMItemPurchased          = 31,
        LevelRevisit1StarNoKey   = 32,
        LevelRevisit2StarsNoKey  = 33,
        LevelRevisit3StarsNoKey  = 34,
        LevelRevisit1StarHasKey  = 35,
        LevelRevisit2StarsHasKey = 36,
        LevelRevisit3StarsHasKey = 37,
        GameBooted               = 38,
        UsedJoker                = 39,
        UsedSwapper              = 40,
        UsedSuper                = 41,
        UsedExtraMoves           = 42,
        /// <summary>
        /// A new event kind would take 44, the next unused value. A repeated value would make two
        /// names compare equal.
        /// </summary>
        UsedHeartRecharge        = 43,
    }
}

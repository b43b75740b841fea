/*
 * Declares enumerations of gain sources, use contexts, exit contexts, key states, level results
 * and start contexts. None of them sets explicit values, so each member's integer is its position
 * counting from 0, and reordering a list changes the numbers.
 */
using PlayFab.ClientModels;

namespace Game.Statistics
{
    public enum BoosterGainSource
    {
        PurchasedInShop,
        PurchasedInLevelSelect,
        PurchasedInLevel,
        Earned,
        Gifted,
    }
    
    public enum CoinGainSource
    {
        Purchased,
        Earned,
        ReceivedAsGift,
        DevAdd
    }

    public enum ConnectionType
    {
        None,
        MobileNetwork,
        Wifi
    }

    public enum ConsumableUseContext
    {
        Street,
        LevelSelect,
        Store,
        InLevel,
        Other,
    }

    public enum ConsumableUseType
    {
        ExtraEnergy,
        ExtraMoves,
        Swapper,
        Joker,
        Super
    }

    public enum EnergyGainSource
    {
        /// <summary>
        /// Here None takes 0, so a default EnergyGainSource reads as None. In the coin, gem and
        /// booster source enums, the first real source gets 0 instead.
        /// </summary>
        None,
        PurchasedInShop,
        PurchasedFullRecharge,
        WonLevel,
        Waited,
        ReceivedAsGift,
        DevAdd
    }

    public enum GameExitContext
    {
        Street,
        LevelSelect,
        Store,
        Level,
        Other
    }

    public enum GemGainSource
    {
        Purchased,
        Earned,
        ReceivedAsGift,
        DevAdd
    }
    
    public enum KeyStatus
    {
        NoKey,
        NotFound,
        Found
    }

    public enum LevelEndResult
    {
        /// <summary>
        /// Failed is 0, so an unset LevelEndResult defaults to Failed.
        /// </summary>
        Failed,
        Won,
        FirstWin
    }

    public enum LevelStartContext
    {
        Progress,
        Selective,
        Restart
    }

    public enum SecretMissionHintTriggerContext
    {
        PreLevel,
        InLevel
    }
}

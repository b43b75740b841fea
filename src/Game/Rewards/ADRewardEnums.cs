/*
 * Declares two enumerations. Reward kinds have explicit values 0 through 8, while reward event
 * kinds are implicit, so their values follow declaration order from 0.
 */
namespace Game.Rewards
{
    public enum ADRewardType
    {
        Currency     = 00,
        Energy       = 01,
        Booster      = 02,
        HouseItem    = 03,
        Modifier     = 04,
        House        = 05,
        HouseColor   = 06,
        Gems         = 07,
        GiftTicket   = 08,
    }
    
    public enum ADRewardEventType
    {
        StarGained,
        KeyAcquired,
        LevelCompleted,
        StreakCompleted,
        FriendAdded,
        PropertyValueIncreased,
        DailyGameLaunch,
        GiftReceived,
        GiftDelivered,
    }
}

/*
 * Declares prompt and shop-confirm option enums with explicit values from 0. In the first two,
 * None is 0, so an unset field means no widget or extra info.
 */
using UnityEngine;

namespace Game.UI
{
    public enum MsgPromptWidgetType
    {
        None        = 00,
        CoinWidget  = 01,
        GemWidget   = 02
    }

    public enum YesNoExtraInfoType
    {
        None        = 00,
        LostEnergy  = 01
    }

    public enum VMShopConfirmButtonIcon
    {
        Coins = 00,
        Gems  = 01,
    }

    public enum VMShopConfirmLayout
    {
        PurchaseConfirm = 00,
        LockInfo        = 01
    }
}

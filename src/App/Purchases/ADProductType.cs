namespace App.Purchases
{
    /// <summary>
    /// Kind of a catalog product, read from the PlayFab item class (in the order of
    /// ADProductConfig.PFItemClassToADItemType); it decides how a purchase is fulfilled.
    /// </summary>
    public enum ADProductType
    {
        EnergySlot,
        Cleaner,
        Bundle,
        Coins,
        Gems,
        Energy,
        GiftTicket,
        DecoratorItem
    }
}

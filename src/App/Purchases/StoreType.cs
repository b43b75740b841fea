namespace App.Purchases
{
    /// <summary>
    /// The backend stores (StoreController.StoreIDs[0] and [1]). Coins and Gems are other names
    /// for the same two stores.
    /// </summary>
    public enum StoreType
    {
        CoinStore = 0,
        GemStore = 1,
        Coins = CoinStore,
        Gems = GemStore
    }
}

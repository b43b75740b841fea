namespace App.Purchases
{
    /// <summary>
    /// How IAPManager purchases: Editor fakes the store, Normal uses the platform store and
    /// AlwaysPass (a dev menu switch) lets every purchase succeed. OnlineOnly is the global
    /// counterpart of StoreMode.OnlineOnly that Store checks.
    /// </summary>
    public enum IAPPurchasingMode
    {
        Editor,
        Normal,
        AlwaysPass,
        OnlineOnly
    }
}

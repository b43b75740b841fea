namespace App.Purchases
{
    /// <summary>
    /// Availability rule of a Store. An OnlineOnly store counts as ready as soon as it is asked
    /// for its items and loses that state if the backend request fails; a Normal store is ready
    /// only once its items arrive.
    /// </summary>
    public enum StoreMode
    {
        Normal,
        OnlineOnly
    }
}

namespace App.Purchases
{
    /// <summary>
    /// Which currency a shop sells. CurrencyIndicatorLogic casts 0 and 1 to these values.
    /// </summary>
    public enum CurrencyShopType
    {
        SoftCurrency = 0,
        HardCurrency = 1
    }
}

/*
 * Plain data holder for one purchasable item, with every field set by the only constructor.
 */
namespace App.Purchases
{
	public class IAPItem
	{
        // member variables
        public string productID;
        public string description;
        /// <summary>
        /// The constructor always overwrites this default.
        /// </summary>
        public string priceString = "1.00";
        public int currencyAmount;
        public string sfxName;

        // constructor
        public IAPItem(string productID, string description, string priceString, int hc, string sfxName)
        {
            this.productID = productID;
            this.description = description;
            this.priceString = priceString;
            // The hc argument is stored as currencyAmount.
            this.currencyAmount = hc;
            this.sfxName = sfxName;
        }

    }
}

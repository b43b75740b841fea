/*
 * Loads a product catalog into ADProductConfig.ADProducts and answers lookups over it. Deserialize
 * prefers a JSON file in Application.persistentDataPath, which FromJSON parses with JsonUtility.
 * When that file is absent, it reads a catalog-shaped Resources text asset and FromPlayfabJSON
 * turns each catalog entry into an ADProduct, using private helpers to fill quantity, type, prices
 * and bundle contents. Serialize writes the current list back with JsonUtility, so once it has
 * run, later Deserialize calls read the persisted file instead of the Resources asset. Lookups
 * match on uniqueProductID, on productType, or on the number after the last underscore of
 * uniqueProductID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Facebook.MiniJSON;

namespace App.Purchases
{
    [Serializable]
    public class BundleProductItemEntry
    {
        /// <summary>
        /// Item identifier of one bundle member, taken from an entry of the bundle's BundledItems
        /// list.
        /// </summary>
        public string itemID;
        /// <summary>
        /// How many times itemID appears in BundledItems, so it is at least 1 when
        /// SetProductBundleFromPFDict builds the entry.
        /// </summary>
        public int amount;

        public BundleProductItemEntry(string itemID, int amount)
        {
            this.itemID = itemID;
            this.amount = amount;
        }
    }

    [Serializable]
    public class ADProduct
    {
        /// <summary>
        /// Set from ItemClass through PFItemClassToADItemType, and left at the enum default when
        /// ItemClass is null.
        /// </summary>
        public ADProductType productType;
        /// <summary>
        /// The catalog ItemId; lookups key on it, and UniqueProductIDToCatalogID reads the number
        /// after its last underscore.
        /// </summary>
        public string uniqueProductID;
        /// <summary>
        /// Filled with the same ItemClass string that decides productType, not with ItemId.
        /// </summary>
        public string itemID;
        public string title;
        public string description;
        /// <summary>
        /// price, priceHC and priceRM come from the CN, GG and RM entries of VirtualCurrencyPrices;
        /// a code that is missing leaves its field at 0.
        /// </summary>
        public int price;
        public int priceHC;
        public int priceRM;
        /// <summary>
        /// Starts at 1, is replaced by Consumable.UsageCount, and is then replaced by a bundled CN
        /// or GG amount if one is present.
        /// </summary>
        public int quantity;
        public int sale;

        /// <summary>
        /// Stays null when the bundle lists no items; otherwise it holds one entry per distinct
        /// item ID with its repeat count.
        /// </summary>
        public List<BundleProductItemEntry> bundleItems;
    }

    [Serializable]
    public class ADProductConfig
    {
        /// <summary>
        /// JsonUtility writes and reads only this list, because the private fileName field has no
        /// SerializeField and is not serialized.
        /// </summary>
        [SerializeField]
        public List<ADProduct> ADProducts;

        private string fileName = "ADProducts.json";

        /// <summary>
        /// Overwrites the persisted file with ToJSON output, which is the format FromJSON expects
        /// when Deserialize finds that file.
        /// </summary>
        public void Serialize()
        {
            System.IO.File.WriteAllText(GetPath(), ToJSON());
        }

        public void Deserialize()
        {
            string jsonStr = null;
            // Picks the parser: the Resources asset is catalog-shaped, while the persisted file is
            // in JsonUtility's shape.
            bool isFromPlayfab = false;

            //Read base ADProducts from the Resources folder.
            if (!System.IO.File.Exists(GetPath()))
            {
                Debug.Log("Could not find ADProducts in persistent path, loading base from Resources.");
                TextAsset ADProductData = ResourcesUtility.Load<TextAsset>("Purchases/ADProductsPlayfab", false);
                jsonStr = ADProductData.text;
                isFromPlayfab = true;
            }
            else //Read updated from persistent path (has more recent changes)
            {
                Debug.Log("Found ADProducts in persistent path.");
                jsonStr = System.IO.File.ReadAllText(GetPath());
            }

            //Update ADProducts from file.
            if (jsonStr != null)
            {
                if (isFromPlayfab)
                {
                    FromPlayfabJSON(jsonStr);
                }
                else
                {
                    FromJSON(jsonStr);
                }
            }
        }

        private string GetPath()
        {
            return Application.persistentDataPath + "/" + fileName;
        }

        /// <summary>
        /// Replaces ADProducts with one product per element of the top-level Catalog array, kept in
        /// catalog order.
        /// </summary>
        public void FromPlayfabJSON(string json)
        {
            Debug.Log("FromPlayfabJSON JSON: " + json);

            // MiniJSON yields dictionaries for objects and lists for arrays, and numbers arrive
            // boxed, so they are turned into ints with ToString and int.Parse; a fractional number
            // would make int.Parse throw.
            Dictionary<string, object> deserializedOBJ = Json.Deserialize(json) as Dictionary<string, object>;
            IEnumerable deserializedCatalog = deserializedOBJ["Catalog"] as IEnumerable;

            List<Dictionary<string, object>> deserializedList = new List<Dictionary<string, object>>();
            foreach (object entryObj in deserializedCatalog)
            {
                deserializedList.Add(entryObj as Dictionary<string, object>);
            }

            ADProducts = new List<ADProduct>();
            for (int i = 0; i < deserializedList.Count; ++i)
            {
                Dictionary<string, object> jsonPFProduct = deserializedList[i];
                ADProduct product = new ADProduct();

                // ItemId and ItemClass are read through the indexer, so every catalog entry must
                // contain both keys; Description and DisplayName fall back to empty strings when
                // null.
                product.uniqueProductID = jsonPFProduct["ItemId"].ToString();
                product.itemID = jsonPFProduct["ItemClass"].ToString();
                product.description = (jsonPFProduct["Description"] == null) ? string.Empty : jsonPFProduct["Description"].ToString();
                product.title = (jsonPFProduct["DisplayName"] == null) ? string.Empty : jsonPFProduct["DisplayName"].ToString();

                //CONSUMABLES:
                product.quantity = 1;
                // UsageCount replaces the starting quantity of 1; for example, UsageCount 5 gives
                // quantity 5.
                Dictionary<string, object> pfConsumableDict = jsonPFProduct["Consumable"] as Dictionary<string, object>;
                if (pfConsumableDict != null)
                {
                    object usageVal = pfConsumableDict["UsageCount"];
                    if (usageVal != null)
                    {
                        product.quantity = int.Parse(usageVal.ToString());
                    }
                }

                //BUNDLES:
                Dictionary<string, object> pfBundle = jsonPFProduct["Bundle"] as Dictionary<string, object>;
                // The bundled-currency step runs after the consumable step, so for an entry that
                // has both, the currency amount decides quantity.
                Dictionary<string, object> pfBundledCurrencies = null;
                if (pfBundle != null)
                {
                    pfBundledCurrencies = pfBundle["BundledVirtualCurrencies"] as Dictionary<string, object>;
                }
                if (pfBundledCurrencies != null)
                {
                    SetProductQuatityFromBundledCurrencies(product, pfBundledCurrencies);
                }

                //TYPE:
                object itemClassObj = jsonPFProduct["ItemClass"];
                if (itemClassObj != null)
                {
                    product.productType = PFItemClassToADItemType(itemClassObj.ToString());
                }

                //PRICE:
                SetProductPriceFromPFDict(product, jsonPFProduct["VirtualCurrencyPrices"] as Dictionary<string, object>);

                //BUNDLED ITEMS:
                if (pfBundle != null)
                {
                    // Runs only for bundles, so products that are not bundles keep bundleItems
                    // null.
                    SetProductBundleFromPFDict(product, pfBundle);
                }

                ADProducts.Add(product);
            }

            Debug.Log("Product count: " + ADProducts.Count);
        }

        public void FromJSON(string json)
        {
            Debug.Log("FromJSON JSON: " + json);

            ADProductConfig deserializedSelf = JsonUtility.FromJson<ADProductConfig>(json);
            ADProducts = deserializedSelf.ADProducts;
        }

        public string ToJSON()
        {
            string json = JsonUtility.ToJson(this);
            Debug.Log("ToJSON result: " + json);
            return json;
        }

        //STATIC:
        public static ADProductType PFItemClassToADItemType(string pfItemClass)
        {
            // The two arrays are parallel: index i of itemClassStrings maps to index i of
            // itemClassEnums, so entries must be added or removed in pairs. All three cleaner
            // classes map to Cleaner.
            string[] itemClassStrings = new string[]
            {
                "EnergySlot",
                "JokerCleaner",
                "SuperCleaner",
                "SwapperCleaner",
                "Bundle",
                "Coins",
                "Gems",
                "Energy",
                "GiftTicket",
                "DecoratorItem"
            };

            ADProductType[] itemClassEnums = new ADProductType[]
            {
                ADProductType.EnergySlot,
                ADProductType.Cleaner,
                ADProductType.Cleaner,
                ADProductType.Cleaner,
                ADProductType.Bundle,
                ADProductType.Coins,
                ADProductType.Gems,
                ADProductType.Energy,
                ADProductType.GiftTicket,
                ADProductType.DecoratorItem
            };

            // The comparison is exact and case-sensitive, and the first match wins; an unknown or
            // differently cased class falls through to Coins, so both "coins" and "Booster" return
            // Coins.
            for (int i = 0; i < itemClassStrings.Length; ++i)
            {
                if (itemClassStrings[i] == pfItemClass)
                {
                    return itemClassEnums[i];
                }
            }

            return ADProductType.Coins;
        }

        //PRIVATE:
        private void SetProductPriceFromPFDict(ADProduct product, Dictionary<string, object> pfPrices)
        {
            // Each currency code is optional, and a code that is absent leaves its field
            // unchanged; for example, {"CN":100,"GG":5} sets price to 100 and priceHC to 5, while
            // priceRM stays 0.
            if (pfPrices.ContainsKey("CN"))
            {
                product.price = int.Parse(pfPrices["CN"].ToString());
            }
            if (pfPrices.ContainsKey("GG"))
            {
                product.priceHC = int.Parse(pfPrices["GG"].ToString());
            }
            if (pfPrices.ContainsKey("RM"))
            {
                product.priceRM = int.Parse(pfPrices["RM"].ToString());
            }
        }

        private void SetProductQuatityFromBundledCurrencies(ADProduct product, Dictionary<string, object> currencies)
        {
            // GG is checked last, so when both codes are bundled the quantity ends as the GG
            // amount; CN 500 with GG 20 gives 20.
            if (currencies.ContainsKey("CN"))
            {
                product.quantity = int.Parse(currencies["CN"].ToString());
            }
            if (currencies.ContainsKey("GG"))
            {
                product.quantity = int.Parse(currencies["GG"].ToString());
            }
        }

        private void SetProductBundleFromPFDict(ADProduct product, Dictionary<string, object> pfBundle)
        {
            // A null or non-array BundledItems yields no IDs, which leaves bundleItems untouched.
            IEnumerable deserializedItems = pfBundle["BundledItems"] as IEnumerable;

            Dictionary<string, int> bundledCounts = new Dictionary<string, int>();

            List<string> rawBundleIDs = new List<string>();
            if (deserializedItems != null)
            {
                foreach (object pfItemID in deserializedItems)
                {
                    rawBundleIDs.Add(pfItemID.ToString());
                }
            }

            // Counts repeats: ["A","B","A"] becomes A with 2 and B with 1.
            for (int i = 0; i < rawBundleIDs.Count; ++i)
            {
                string itemID = rawBundleIDs[i];
                if (!bundledCounts.ContainsKey(itemID))
                {
                    bundledCounts.Add(itemID, 0);
                }

                bundledCounts[itemID]++;
            }

            if (bundledCounts != null && bundledCounts.Count > 0)
            {
                product.bundleItems = new List<BundleProductItemEntry>();
                // Entries follow the dictionary's enumeration order, which Dictionary does not
                // guarantee to match the order of first appearance.
                foreach (KeyValuePair<string, int> bundleItemPair in bundledCounts)
                {
                    product.bundleItems.Add(new BundleProductItemEntry(bundleItemPair.Key, bundleItemPair.Value));
                }
            }
        }

        //PUBLIC:
        public ADProduct GetADProductForProductID(string productID)
        {
            // A linear scan that returns the first product with this ID, or null; ADProducts must
            // already be filled by Deserialize or a From* call.
            foreach (ADProduct product in ADProducts)
            {
                if (product.uniqueProductID == productID)
                {
                    return product;
                }
            }

            return null;
        }

        public List<ADProduct> GetProductsOfType(ADProductType productType)
        {
            // Returns a new list in catalog order, so changing the list leaves ADProducts alone,
            // although the product objects are shared.
            List<ADProduct> products = new List<ADProduct>();
            for (int i = 0; i < ADProducts.Count; ++i)
            {
                ADProduct product = ADProducts[i];
                if (product.productType == productType)
                {
                    products.Add(product);
                }
            }

            return products;
        }

        public ADProduct FindADProductOfCatalogID(ADProductType productType, int itemCatalogID)
        {
            // Filters by type first, so a matching catalog number under another type is not found;
            // for example, type Coins with id 12 matches a Coins product whose uniqueProductID is
            // "coins_12".
            var products = GetProductsOfType(productType);
            for (int i = 0; i < products.Count; ++i)
            {
                ADProduct product = products[i];
                int itemPFCatalogID = UniqueProductIDToCatalogID(product.uniqueProductID);

                if (itemPFCatalogID == itemCatalogID)
                {
                    return product;
                }
            }

            return null;
        }

        public static int UniqueProductIDToCatalogID(string uniqueProductID)
        {
            // Returns -1 when there is no underscore; a suffix that is not an integer returns 0,
            // because int.TryParse writes 0 on failure.
            int itemCatalogID = -1;

            //Get the item's playfab catalog ID from the uniqueProductID
            int itemCatalogIDStartIndex = uniqueProductID.LastIndexOf('_');
            if (itemCatalogIDStartIndex < 0)
            {
                return itemCatalogID;
            }
            // For "coins_12", the last '_' is at index 5, so the suffix starts at 6 with length 2,
            // giving "12" and the result 12; "coins_" gives an empty suffix and so 0.
            itemCatalogIDStartIndex += 1;
            int itemCatalogIDLength = uniqueProductID.Length - itemCatalogIDStartIndex;
            string itemCatalogIDString = uniqueProductID.Substring(itemCatalogIDStartIndex, itemCatalogIDLength);
            int.TryParse(itemCatalogIDString, out itemCatalogID);

            return itemCatalogID;
        }
    }
}

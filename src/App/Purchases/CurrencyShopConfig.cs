/*
 * Holds an inspector-set list of currency shop entries, each pairing a CurrencyShopType with the
 * items it lists by unique product ID and icon; GetConfigForShopType picks one entry by type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.Purchases
{
    [Serializable]
    public class CurrencyShopConfigEntry
    {
        public CurrencyShopType shopType; //This will dictate the currency spent on the items.
        public List<CurrencyShopItem> itemConfigs;
    }

    [Serializable]
    public class CurrencyShopItem
    {
        public string uniqueProductID;
        public Sprite icon;
    }

    [Serializable]
    public class CurrencyShopConfig: MonoBehaviour
    {
        [SerializeField]
        public List<CurrencyShopConfigEntry> currencyShopConfigs;

        public CurrencyShopConfigEntry GetConfigForShopType(CurrencyShopType shopType)
        {
            // Returns the first entry with this shopType, or null; when a type is repeated, the
            // later entries are never returned.
            for (int i = 0; i < currencyShopConfigs.Count; ++i)
            {
                CurrencyShopConfigEntry config = currencyShopConfigs[i];
                if (config.shopType == shopType)
                {
                    return config;
                }
            }

            return null;
        }
    }
}

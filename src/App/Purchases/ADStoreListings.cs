/*
 * Keeps store listings in an array of PlayfabStoreListing and converts them to and from a MiniJSON
 * array of store objects. Deserialize reads the persisted ADStores.json when it exists and
 * otherwise a Resources text asset, then passes the text to FromJSON, which rebuilds
 * storeListingPF entry by entry. Serialize writes ToJSON output to the persisted path, so later
 * loads read that file. ToJSON emits the same keys FromJSON reads, which lets the two round-trip,
 * and GetStoreForID looks up a listing by StoreId.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using Facebook.MiniJSON;

namespace App.Purchases
{
    [Serializable]
    public class PlayfabItem
    {
        public string ItemId;
        /// <summary>
        /// Maps a currency code to an amount; FromJSON turns null amounts into 0.
        /// </summary>
        public Dictionary<string, int> VirtualCurrencyPrices;
        public string CustomData;
        public int DisplayPosition;

        /// <summary>
        /// The keys match those FromJSON reads for a store entry, so ToJSON output can be parsed
        /// back.
        /// </summary>
        public Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["ItemId"] = ItemId;
            dict["VirtualCurrencyPrices"] = VirtualCurrencyPrices;
            dict["CustomData"] = CustomData;
            dict["DisplayPosition"] = DisplayPosition;

            return dict;
        }
    }

    [Serializable]
    public class PlayfabMarketingData
    {
        public string DisplayName;
        public string Description;
        public string Metadata;

        public Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["DisplayName"] = DisplayName;
            dict["Description"] = Description;
            dict["Metadata"] = Metadata;

            return dict;
        }
    }

    [Serializable]
    public class PlayfabStoreListing
    {
        public string StoreId;
        /// <summary>
        /// Items of this store, in file order.
        /// </summary>
        public PlayfabItem[] Store;
        public string[] SegmentOverrides;
        public PlayfabMarketingData MarketingData;
    }

    [Serializable]
    public class ADStoreListings
    {
        /// <summary>
        /// FromJSON replaces the whole array, and the lookups and ToJSON index it directly, so it
        /// must be loaded before any of them is called.
        /// </summary>
        public PlayfabStoreListing[] storeListingPF;

        private string fileName = "ADStores.json";

        public PlayfabStoreListing GetStoreForID(string storeID)
        {
            // The first listing with an exact StoreId match wins, and null is returned when none
            // matches.
            for (int i = 0; i < storeListingPF.Length; i++)
            {
                PlayfabStoreListing storeListing = storeListingPF[i];
                if (storeListing.StoreId == storeID)
                {
                    return storeListing;
                }
            }

            return null;
        }

        public void Serialize()
        {
            System.IO.File.WriteAllText(GetPath(), ToJSON());
        }

        public void Deserialize()
        {
            Debug.Log("ADStoreLising deserialize!");
            string jsonStr = null;

            //Read base ADStores from the Resources folder.
            if (!System.IO.File.Exists(GetPath()))
            {
                Debug.Log("Could not find ADStores in persistent path, loading base from Resources.");
                // Unlike ADProductConfig, both sources here are parsed by the same FromJSON
                // format.
                TextAsset ADProductData = ResourcesUtility.Load<TextAsset>("Purchases/ADStores", false);
                jsonStr = ADProductData.text;
            }
            else //Read updated from persistent path (has more recent changes)
            {
                Debug.Log("Found ADStores in persistent path.");
                jsonStr = System.IO.File.ReadAllText(GetPath());
            }

            //Update ADStoreListings from file.
            if (jsonStr != null)
            {
                FromJSON(jsonStr);
            }
        }

        private string GetPath()
        {
            return Application.persistentDataPath + "/" + fileName;
        }

        public string ToJSON()
        {
            // Builds plain dictionaries for MiniJSON instead of using JsonUtility, which leaves
            // out Dictionary fields such as VirtualCurrencyPrices.
            Dictionary<string, object>[] EMPJSON = new Dictionary<string, object>[storeListingPF.Length];
            for (int i = 0; i < EMPJSON.Length; i++)
            {
                EMPJSON[i] = new Dictionary<string, object>();
                EMPJSON[i]["StoreId"] = storeListingPF[i].StoreId;

                List<Dictionary<string, object>> storeListing = new List<Dictionary<string, object>>();
                for (int j = 0; j < storeListingPF[i].Store.Length; j++)
                {
                    PlayfabItem pfItem = storeListingPF[i].Store[j];
                    storeListing.Add(pfItem.ToDict());
                }

                EMPJSON[i]["Store"] = storeListing;
                // The string array is written as a JSON array, which FromJSON reads back as a
                // list.
                EMPJSON[i]["SegmentOverrides"] = storeListingPF[i].SegmentOverrides;
                EMPJSON[i]["MarketingData"] = storeListingPF[i].MarketingData.ToDict();
            }

            return Json.Serialize(EMPJSON);
        }

        public void FromJSON(string json)
        {
            Debug.Log("JSON: " + json);

            // Expects a top-level JSON array in which each element is an object with StoreId,
            // Store, SegmentOverrides and MarketingData keys.
            IEnumerable deserializedEntries = Json.Deserialize(json) as IEnumerable;

            List<Dictionary<string, object>> deserializedList = new List<Dictionary<string, object>>();
            foreach (object entryObj in deserializedEntries)
            {
                Dictionary<string, object> jsonDictEntry = entryObj as Dictionary<string, object>;
                deserializedList.Add(jsonDictEntry);
            }

            // Sized from the parsed count so that indices line up with file order.
            storeListingPF = new PlayfabStoreListing[deserializedList.Count];

            for (int i = 0; i < deserializedList.Count; i++)
            {
                Dictionary<string, object> jsonDictEntry = deserializedList[i];

                storeListingPF[i] = new PlayfabStoreListing();
                storeListingPF[i].StoreId = jsonDictEntry["StoreId"].ToString();

                //Handle 'Store' prop
                IEnumerable deserializedStores = jsonDictEntry["Store"] as IEnumerable;

                List<Dictionary<string, object>> pfStoreEntriesJson = new List<Dictionary<string, object>>();
                foreach (object pfStoreEntryObj in deserializedStores)
                {
                    pfStoreEntriesJson.Add(pfStoreEntryObj as Dictionary<string, object>);
                }

                storeListingPF[i].Store = new PlayfabItem[pfStoreEntriesJson.Count];
                for (int j = 0; j < pfStoreEntriesJson.Count; j++)
                {
                    Dictionary<string, object> pfStoreEntryJson = pfStoreEntriesJson[j];

                    storeListingPF[i].Store[j] = new PlayfabItem();
                    // Each store entry must have ItemId and VirtualCurrencyPrices; CustomData and
                    // DisplayPosition fall back to an empty string and 0 when null.
                    storeListingPF[i].Store[j].ItemId = pfStoreEntryJson["ItemId"].ToString();

                    Dictionary<string, object> pfVirtualCurrencyPrices = pfStoreEntryJson["VirtualCurrencyPrices"] as Dictionary<string, object>;

                    Dictionary<string, int> pricesDict = new Dictionary<string, int>();
                    foreach (var kvp in pfVirtualCurrencyPrices)
                    {
                        // MiniJSON returns numbers boxed, so each one goes through ToString and
                        // int.Parse; for example, {"CN":50,"GG":null} becomes CN 50 and GG 0.
                        int value = (kvp.Value == null) ? 0 : int.Parse(kvp.Value.ToString());
                        pricesDict.Add(kvp.Key, value);
                    }
                    storeListingPF[i].Store[j].VirtualCurrencyPrices = pricesDict;

                    storeListingPF[i].Store[j].CustomData = (pfStoreEntryJson["CustomData"] == null) ? string.Empty : pfStoreEntryJson["CustomData"].ToString();
                    storeListingPF[i].Store[j].DisplayPosition = (pfStoreEntryJson["DisplayPosition"] == null) ? 0 : int.Parse(pfStoreEntryJson["DisplayPosition"].ToString());
                }

                //Handle 'SegmentOverrides' prop
                IEnumerable deserializedSegmentOverrides = jsonDictEntry["SegmentOverrides"] as IEnumerable;

                List<string> segmentOverridesJson = new List<string>();
                foreach (object seDictgcontainerObj in deserializedSegmentOverrides)
                {
                    // Elements that are not strings become null through the as cast.
                    segmentOverridesJson.Add(seDictgcontainerObj as string);
                }

                storeListingPF[i].SegmentOverrides = new string[segmentOverridesJson.Count];
                for (int j = 0; j < segmentOverridesJson.Count; ++j)
                {
                    storeListingPF[i].SegmentOverrides[j] = segmentOverridesJson[j];
                }

                //Handle 'MarketingData' prop
                Dictionary<string, object> jsonDictMarketingData = jsonDictEntry["MarketingData"] as Dictionary<string, object>;

                storeListingPF[i].MarketingData = new PlayfabMarketingData();
                // All three MarketingData values are read with ToString, so each key must be
                // present and not null.
                storeListingPF[i].MarketingData.DisplayName = jsonDictMarketingData["DisplayName"].ToString();
                storeListingPF[i].MarketingData.Description = jsonDictMarketingData["Description"].ToString();
                storeListingPF[i].MarketingData.Metadata = jsonDictMarketingData["Metadata"].ToString();
            }

            // Logs the listings serialized again, which shows what was actually parsed.
            Debug.Log("Result : " + ToJSON());
        }

        private PlayfabItem[] GetPFStoreForID(string StoreId)
        {
            // Returns the item array of the first listing with this StoreId, or null when none
            // matches.
            for (int i = 0; i < storeListingPF.Length; i++)
            {
                if (storeListingPF[i].StoreId == StoreId)
                {
                    return storeListingPF[i].Store;
                }
            }

            return null;
        }
    }
}

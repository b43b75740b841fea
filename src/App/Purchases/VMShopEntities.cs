/*
 * Serializable VM shop configuration: item entries with a prefab and prespawn count, and slot
 * entries whose amount is the stock AttemptVMPurchase checks and decrements.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace App.Purchases
{
    [Serializable]
    public class VMShopItem
    {
#pragma warning disable 0649
        public string uniqueProductID;
        public UnityEngine.Object packagePrefab;
        public int amountToPrespawn;
#pragma warning restore 0649
    }

    [Serializable]
    public class VMShopSlot
    {
#pragma warning disable 0649
        public string uniqueProductID;
        /// <summary>
        /// 0 means sold out; a negative value is never decremented and so acts as unlimited.
        /// </summary>
        public int amount;
#pragma warning restore 0649
    }

    [Serializable]
    public class VMShopConfig : MonoBehaviour
    {
        [SerializeField]
        public List<VMShopItem> shopItemConfigs;
        [SerializeField]
        public List<VMShopSlot> shopSlotConfigs;
        [SerializeField]
        public List<VMShopSlot> stuckItemConfigs;
    }
}

/*
 * Holds an inspector-edited list of item records and answers lookups against it: by id, by type
 * plus number, house level from an id, items whose property-value lock is met, and a random
 * purchasable item of a type. Most lookups scan editableCatalog in list order. Initialize copies
 * the list into a dictionary keyed by id. GetRandomPurchasableItemNumber joins the product config
 * in StaticGameData with this catalog by converting each product id to a catalog id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.Purchases;
using App;

public class ADItemCatalog : MonoBehaviour
{
    [Serializable]
    public class ADItemLockCondition
    {
        /// <summary>
        /// Threshold compared in GetPVLockRevealItems; a value of 0 keeps the item out of that
        /// result.
        /// </summary>
        public int                  propertyValue;
        public List<int>            dependentItems;
    }

    [Serializable]
    public class ADItemData
    {
        public int                  id;
        [SerializeField]
        public ADItemType           type;
        /// <summary>
        /// Read as the house level for HouseLevel items, as the item number in GetItemInCategory,
        /// and as the value returned by GetRandomPurchasableItemNumber.
        /// </summary>
        public int                  quantity;
        public Material             decoratorMaterial;
        public GameObject           itemPrefab;
        public GameObject           packagePrefab;
        public Material             packageMaterial;
        public Texture              packageTexture;
        public ADItemLockCondition  lockCondition;
    }

    [Serializable]
    public enum ADItemType
    {
        Coins = 0,
        Lives,
        BoosterSwapper,
        BoosterJoker,
        BoosterSuper,
        HouseWall,
        HouseDoor,
        HouseOrnament,
        HouseWindows,
        HouseColor,
        HouseLevel,
        Flag,
        HouseRoof,
    }

    public      List<int>              starterItems;
    public      List<ADItemData>       editableCatalog;         // exposed in inspector to edit the catalog of items in game
    public      Dictionary<int, ADItemData> itemCatalogDictionary;

    public void Initialize()
    {
        itemCatalogDictionary = new Dictionary<int, ADItemData>();
    
        for (int i = 0; i < editableCatalog.Count; ++i)
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so every id in
            // editableCatalog must be unique before Initialize runs.
            itemCatalogDictionary.Add(editableCatalog[i].id, editableCatalog[i]);
        }
    }

    // returns houseLevel for house level item number, returns -1 if not valid
    public int GetHouseLevelFromItemNumber( int itemNumber )
    {
        int houseLevel = -1;

        // The scan does not stop at a match, so if several entries match, the last one wins.
        // Example: id 12 of type HouseLevel with quantity 3 gives 3, while id 12 of any other type
        // gives -1.
        for ( int i = 0 ; i < editableCatalog.Count ; ++i )
        {
            if ( editableCatalog[i].id == itemNumber && editableCatalog[i].type == ADItemType.HouseLevel )
            {
                houseLevel = editableCatalog[i].quantity;
            }
        }

        return houseLevel;
    }

    // by type, item is "a number" i.e flag3, door5, wall2, etc
    public ADItemData GetItemInCategory(ADItemType type, int number)
    {
        for (int i = 0; i < editableCatalog.Count; ++i)
        {
            // Returns the first entry in list order whose type and quantity both match.
            if (editableCatalog[i].type == type && editableCatalog[i].quantity == number)
            {
                return editableCatalog[i];
            }
        }

        return null;
    }

    public List<ADItemData> GetPVLockRevealItems(int propertyValue)
    {
        List<ADItemData> dataList = new List<ADItemData>();

        for (int i = 0; i < editableCatalog.Count; ++i)
        {
            ADItemData currentData = editableCatalog[i];
            // A null lockCondition is skipped. Example: locks of 0, 5 and 10 checked against
            // propertyValue 7 return only the item locked at 5.
            if (currentData.lockCondition != null && currentData.lockCondition.propertyValue <= propertyValue 
                && currentData.lockCondition.propertyValue != 0)
            {
                dataList.Add(currentData);
            }
        }

        return dataList;
    }

    public ADItemData GetItemForCatalogItemID(int catalogItemID)
    {
        // List.Find returns the first match, or null when no id matches.
        ADItemData itemData = editableCatalog.Find((element) => {
            return element.id == catalogItemID;
        });

        return itemData;
    }

    public int GetRandomPurchasableItemNumber(ADItemType itemType)
    {
         // get all purchasable items.
        List<ADProduct> products = StaticGameData.ADProductConfig.GetProductsOfType(ADProductType.DecoratorItem);
        List<ADItemData> purchaseableItems = new List<ADItemData>();

        for (int i = 0; i < products.Count; ++i)
        {
            // do the same for wall, window, flag, door, roof, and then pick one at random from all
            int currentItemByType = ADProductConfig.UniqueProductIDToCatalogID(products[i].uniqueProductID);
            if (currentItemByType > -1)
            {
                ADItemData itemByType = GetItemForCatalogItemID(currentItemByType);
                if (itemByType != null && itemByType.type == itemType)
                {
                    purchaseableItems.Add(itemByType);
                }
            }
        }

        // The int overload of Random.Range excludes its maximum, so the index is in [0, Count).
        // With no candidates the result is 0.
        return purchaseableItems.Count > 0 ? purchaseableItems[UnityEngine.Random.Range( 0, purchaseableItems.Count )].quantity : 0;
    }
}

/*
 * Lazily created singleton that ties the backend product catalog, the coin and gem stores and
 * IAPManager together. Initialize requests the catalog, or defers the request until the backend
 * reports a login, and creates both stores; a non-empty catalog replaces the configured products,
 * marks the controller initialized and tries to set up IAPManager. That setup is retried whenever
 * a store reports itself initialized and only goes ahead once both stores hold items.
 * AttemptProductPurchase forwards IAPManager's results to caller callbacks, FullfillProduct grants
 * a product free through PurchaseController, and SpawnCurrencyShop opens the shop UI or an error
 * dialog.
 */
using System.Collections.Generic;
using PlayFab.ClientModels;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Backend;

namespace App.Purchases
{

    public class StoreController
    {
        // member variables
        private Dictionary<StoreType, Store> stores;
        /// <summary>
        /// Becomes true only when a non-empty catalog arrives; until then every Initialize call
        /// starts over.
        /// </summary>
        private bool initialized;
        private bool initInProgress;
        /// <summary>
        /// Set when the catalog was asked for while logged out; nothing here clears it, so after
        /// that each login event re-requests the catalog instead of calling Initialize.
        /// </summary>
        private bool pendingItemCatalogRequest;

        private static readonly string ProductCatalogID = "ADProducts";
        /// <summary>
        /// Index 0 is used for the coin store and index 1 for the gem store.
        /// </summary>
        private static readonly string[] StoreIDs = { "ADCoinStore", "ADGemStore" };

        private static StoreController instance;

        /// <summary>
        /// Each AttemptProductPurchase overwrites these, so only the latest caller hears the result
        /// of a purchase.
        /// </summary>
        private Action<string> PurchaseSucceededCallback;
        private Action<string> PurchaseFailedCallback;

        private ADStoreListings adStoreListing;



        // constructors
        private StoreController()
        {
            // The login handler stays subscribed for the singleton's lifetime; the catalog
            // handlers are removed after each answer and re-added by RequestItemCatalog.
            Backend.BackEndController.OnLoggedIn += OnLoggedIn;
            Backend.BackEndController.OnGetCatalogItemsSucceeded += OnItemCatalogRequestSucceeded;
            Backend.BackEndController.OnGetCatalogItemsFailed += OnItemCatalogRequestFailed;
        }

        public static StoreController Get()
        {
            if(instance == null)
            {
                instance = new StoreController();
            }
            
            return instance;
        }

        public static void TryInitialize()
        {
            StoreController.Get().Initialize();
        }

        /// <summary>
        /// Before the first catalog success each call requests the catalog again and builds two new
        /// stores; afterwards it only retries IAPManager setup if that has not happened yet.
        /// </summary>
        public void Initialize()
        {
            if(!initialized)
            {
                initialized = false;
                initInProgress = true;

                adStoreListing = StaticGameData.ADStoreListing;

                RequestItemCatalog();

                InitializeStores();
            }
            else
            {
                if(!IAPManager.Get().IsInitialized())
                {
                    InitializeIAPManager();
                }
            }
        }

        public bool IsInitialized()
        {
            return initialized;
        }

        private void InitializeStores()
        {
            stores = new Dictionary<StoreType, Store>();
            
            stores.Add(StoreType.CoinStore, new Store());
            stores.Add(StoreType.GemStore, new Store());

            // The mode is set before Initialize because Store.Initialize reads it to decide
            // whether the store counts as initialized at once.
            stores[StoreType.CoinStore].SetStoreMode(StoreMode.OnlineOnly);
            stores[StoreType.CoinStore].Initialize(StoreIDs[0]);
            stores[StoreType.CoinStore].OnStoreInitialized += OnStoreInitialized;

            stores[StoreType.GemStore].SetStoreMode(StoreMode.OnlineOnly);
            stores[StoreType.GemStore].Initialize(StoreIDs[1]);
            stores[StoreType.GemStore].OnStoreInitialized += OnStoreInitialized;
        }

        /// <summary>
        /// Gives up silently when either store has no items, leaving a later call to retry.
        /// Otherwise the products of both stores are joined, coin store first, and each becomes a
        /// consumable IAP product, e.g. 3 coin and 4 gem products give 7; duplicates are not
        /// removed.
        /// </summary>
        private void InitializeIAPManager()
        {
            if (!IAPManager.Get().IsInitialized())
            {
                // first retrieve the store items
                Store coinStore = stores[StoreType.CoinStore];
                // The stores dictionary must already exist, since it is indexed here without
                // checks.
                Store gemStore = stores[StoreType.GemStore];
                List<ADProduct> allStoreItems = new List<ADProduct>();

                List<ADProduct> coinStoreItems = coinStore.GetStoreItems();
                if(coinStoreItems == null || coinStoreItems.Count == 0)
                {
                    return;
                }

                allStoreItems.AddRange(coinStoreItems);

                List<ADProduct> gemStoreItems = gemStore.GetStoreItems();
                if(gemStoreItems == null || gemStoreItems.Count == 0)
                {
                    return;
                }

                allStoreItems.AddRange(gemStoreItems);

                // convert store items to iap products
                List<IAPProduct> iapProducts = new List<IAPProduct>();
                for(int i = 0; i < allStoreItems.Count; i++)
                {
                    var storeItem = allStoreItems[i];

                    var iapProduct = new IAPProduct();
                    iapProduct.productID = storeItem.uniqueProductID;
                    iapProduct.productType = UnityEngine.Purchasing.ProductType.Consumable;
                    iapProducts.Add(iapProduct);
                }

                // initialize iap manager with iap products
                IAPManager.Get().InitializeWithProducts(iapProducts);
            }
        }

        public bool StoreAvailable(StoreType storeType)
        {
            // False before InitializeStores has run or for a type without a store; otherwise the
            // store's own flag.
            if(stores == null
            || !stores.ContainsKey(storeType))
            {
                return false;
            }

            var iapStore = stores[storeType];
            return iapStore.IsInitialized();
        }

        public Store GetStore(StoreType storeType)
        {
            if (stores == null 
            || !stores.ContainsKey(storeType))
            {
                return null;
            }

            var iapStore = stores[storeType];
            return iapStore;
        }
        
        // purchase product with id
        public void AttemptProductPurchase(string productID, Action<string> onSucceeded, Action<string> onFailed)
        {
            // The handlers are assigned rather than added, replacing whatever IAPManager held
            // before.
            IAPManager.Get().OnPurchaseComplete = OnPurchaseComplete;
            IAPManager.Get().OnPurchaseFail     = OnPurchaseFail;

            PurchaseSucceededCallback = onSucceeded;
            PurchaseFailedCallback    = onFailed;

            IAPManager.Get().BuyProduct(productID);
        }

        private void RequestItemCatalog(bool forceCatalogRequest = false)
        {
            // Removing before adding keeps exactly one subscription per handler however often this
            // runs; forceCatalogRequest lets the login handler skip the LoggedIn check.
            if (BackEndController.LoggedIn || forceCatalogRequest)
            {
                BackEndController.OnGetCatalogItemsSucceeded -= OnItemCatalogRequestSucceeded;
                BackEndController.OnGetCatalogItemsFailed    -= OnItemCatalogRequestFailed;
                BackEndController.OnGetCatalogItemsSucceeded += OnItemCatalogRequestSucceeded;
                BackEndController.OnGetCatalogItemsFailed    += OnItemCatalogRequestFailed;

                Debug.Log("Requested item catalog!");
                BackEndController.GetCatalogItems(ProductCatalogID);
            }
            else
            {
                Debug.Log("Can't request item catalog - not logged in!");
                pendingItemCatalogRequest = true;
            }
        }

        // event callbacks
        private void OnLoggedIn()
        {
            // A deferred request is only re-sent here; the stores are not rebuilt on this path.
            if(pendingItemCatalogRequest)
            {
                RequestItemCatalog(forceCatalogRequest: true);
            }
            else if (!initialized)
            {
                Initialize();
            }
        }

        private void OnItemCatalogRequestSucceeded(List<CatalogItem> catalog)
        {
            BackEndController.OnGetCatalogItemsSucceeded -= OnItemCatalogRequestSucceeded;
            BackEndController.OnGetCatalogItemsFailed    -= OnItemCatalogRequestFailed;

            // An empty catalog is handled as a failure and leaves the configured products
            // untouched.
            if(catalog == null || catalog.Count == 0)
            {
                Debug.Log("Received item catalog, but empty.");
                OnItemCatalogRequestFailed();
                return;
            }

            Debug.Log("On item catalog received! Catalog size: " + catalog.Count);

            List<ADProduct> products = new List<ADProduct>();

            for(int i = 0; i < catalog.Count; i++)
            {
                var item = catalog[i];
                var product = PFCatalogItemToADProduct(item);
                products.Add(product);
            }

            // The whole configured product list is replaced by the catalog, so products missing
            // from it can no longer be found by id.
            StaticGameData.ADProductConfig.ADProducts = products;
            StaticGameData.ADProductConfig.Serialize();

            Debug.Log("Local product catalog updated with Playfab products.");

            initInProgress = false;
            // Marked initialized without checking the stores; IAPManager setup still waits for
            // both to hold items.
            initialized = true;

            InitializeIAPManager();
        }

        private ADProduct PFCatalogItemToADProduct(CatalogItem catalogItem)
        {
            // Maps one catalog entry; ItemClass serves both as itemID and as the source of the
            // product type.
            ADProduct product = new ADProduct();
            
            product.uniqueProductID = catalogItem.ItemId;
            product.title           = catalogItem.DisplayName;
            product.description     = catalogItem.Description;
            product.itemID          = catalogItem.ItemClass;
            product.productType     = ADProductConfig.PFItemClassToADItemType(catalogItem.ItemClass);
            // Quantity starts at 1, is replaced by a consumable's usage count, and for currency
            // bundles by the first non-zero bundled amount found.
            product.quantity        = 1;

            if (catalogItem.Consumable != null)
            {
                var catalogConsumableInfo = catalogItem.Consumable;
                if (catalogConsumableInfo.UsageCount != null)
                {
                    product.quantity = (int)catalogConsumableInfo.UsageCount;
                }
            }

            if (catalogItem.Bundle != null)
            {
                var catalogBundleInfo = catalogItem.Bundle;
                product.bundleItems = new List<BundleProductItemEntry>();

                // gem bundle
                if (catalogBundleInfo.BundledVirtualCurrencies != null)
                {
                    // Bundled items are only read when no bundled currencies are present, so a
                    // bundle with both keeps an empty item list.
                    foreach (KeyValuePair<string, uint> entry in catalogBundleInfo.BundledVirtualCurrencies)
                    {
                        string vcID          = entry.Key;
                        uint   vcAmt         = entry.Value;

                        if(vcAmt != 0)
                        {
                            product.quantity = (int)vcAmt;
                            break;
                        }
                    }
                }
                // power up and coin starter pack
                else if (catalogBundleInfo.BundledItems != null)
                {
                    // Repeated names are counted, e.g. bundled items A, A, B give the entries A
                    // with 2 and B with 1, which FulfillBundlePurchase grants that many times.
                    Dictionary<string, int> bundleItemCountNameLookup = new Dictionary<string, int>();
                    for (int i = 0; i < catalogBundleInfo.BundledItems.Count; i++)
                    {
                        var itemName = catalogBundleInfo.BundledItems[i];
                        if (!bundleItemCountNameLookup.ContainsKey(itemName))
                        {
                            bundleItemCountNameLookup.Add(itemName, 0);
                        }

                        bundleItemCountNameLookup[itemName]++;
                    }

                    foreach (KeyValuePair<string, int> pair in bundleItemCountNameLookup)
                    {
                        product.bundleItems.Add
                        (
                            new BundleProductItemEntry(pair.Key, pair.Value)
                        );
                    }
                }
            }

            if (catalogItem.RealCurrencyPrices != null)
            {
                // Real-money prices are only logged, not copied into the product.
                Debug.Log($"Item: {catalogItem.ItemId} has real money prices!");
            }

            if (catalogItem.VirtualCurrencyPrices != null)
            {
                // SC
                if (catalogItem.VirtualCurrencyPrices.ContainsKey("CN"))
                {
                    // CN fills the coin price, GG the gem price and RM priceRM; absent keys keep
                    // their defaults, and PurchaseController charges coins whenever the coin price
                    // is non-zero.
                    product.price = (int)catalogItem.VirtualCurrencyPrices["CN"];
                }

                // HC
                if (catalogItem.VirtualCurrencyPrices.ContainsKey("GG"))
                {
                    product.priceHC = (int)catalogItem.VirtualCurrencyPrices["GG"];
                }

                // RM
                if (catalogItem.VirtualCurrencyPrices.ContainsKey("RM"))
                {
                    product.priceRM = (int)catalogItem.VirtualCurrencyPrices["RM"];
                }
            }
            

            return product;
        }

        private void OnItemCatalogRequestFailed()
        {
            BackEndController.OnGetCatalogItemsSucceeded -= OnItemCatalogRequestSucceeded;
            BackEndController.OnGetCatalogItemsFailed    -= OnItemCatalogRequestFailed;

            Debug.Log("Item catalog request failed!");

            // initialized stays false, so the next Initialize call requests the catalog again.
            initInProgress = false;
        }

        public void FullfillProduct(string productId)
        {
            // Plays the purchase sound, then grants the product through a free AttemptPurchase, so
            // no currency is spent.
            StaticGameData.FMODManager.TriggerEvent("event:/UI/Buy_Coins_Purchase", false);

            PlayerProgressData playerProgress = StaticGameData.CurrentProgressData;        

            // buy product with the id
            PurchaseController purchaseController = new PurchaseController();

            PurchaseController.PurchaseStatus purchaseStatus = purchaseController.AttemptPurchase(productId, free: true);
        }

        private void OnPurchaseComplete(string productId)
        {
            if (PurchaseSucceededCallback != null)
            {
                PurchaseSucceededCallback(productId);
            }
        }

        private void OnPurchaseFail(string productId)
        {
            if (PurchaseFailedCallback != null)
            {
                PurchaseFailedCallback(productId);
            }
        }

        private void OnStoreInitialized()
        {
            Debug.Log("Store initialized!");
            // Each store's success retries IAPManager setup, which only goes ahead once both
            // stores hold items.
            InitializeIAPManager();
        }

        // Display To user 
        public static App.UI.CanvasLogic SpawnCurrencyShop(CurrencyShopType currencyShopType, GameObject parentDialog, UnityAction onClose)
        {
            App.UI.CanvasLogic dialog = null;

            // The parent dialog stops taking input while the shop is open and gets it back in the
            // close callback.
            if(parentDialog != null)
            {
                parentDialog.GetComponent<CanvasGroup>().interactable = false;
                parentDialog.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = false;
            }

            // SoftCurrency selects the coin store and every other type the gem store.
            StoreType storeType = (currencyShopType == CurrencyShopType.SoftCurrency ? StoreType.CoinStore : StoreType.GemStore);
            // The shop opens only when the chosen store and IAPManager are both initialized;
            // otherwise Initialize is retried, an error dialog is shown and null is returned.
            if (Get().StoreAvailable(storeType) && IAPManager.Get().IsInitialized())
            {
                var uiMgr = App.UI.UIManager.Instance;

                var canvasLogic = uiMgr.SpawnCanvasLogic(App.UI.UIPrefabKey.CurrencyShop, null);
                dialog = canvasLogic;
                canvasLogic.SetModelAndInitialize(new Game.UI.CurrencyShopCanvasLogic.CurrencyShopCanvasModel
                {
                    currencyShopType = currencyShopType,
                    onCloseCallback = () =>
                    {
                        if(parentDialog != null)
                        {
                            parentDialog.GetComponent<CanvasGroup>().interactable = true;
                            parentDialog.GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = true;
                        }

                        uiMgr.DestroyCanvas(canvasLogic);

                        if (onClose != null)
                        {
                            onClose();
                        }
                    }
                });
            }
            else
            {
                StoreController.Get().Initialize();

                // error
                var uiMgr = App.UI.UIManager.Instance;
                string descriptionLocalizeKey = currencyShopType == CurrencyShopType.SoftCurrency ? "ShopCoinShopNotAvailable" : "ShopGemShopNotAvailable";
                var obj = uiMgr.UIPrefabs[App.UI.UIPrefabKey.InfoDialog];
                Game.UI.OKMessageCanvasLogic.ShowMessage(obj, "ShopError", descriptionLocalizeKey, "ShopOk", parentDialog, "event:/UI/Prompt_Error", onClose);
            }

            return dialog;
        }

        public static string GetTMPTextIconTagForCurrency(CurrencyShopType currencyType)
        {
            string tmpTextIconCoin = "<sprite=\"TMPTextIcons\" index=6>";
            string tmpTextIconGem  = "<sprite=\"TMPTextIcons\" index=5>";

            // Any type other than HardCurrency, including unknown ones, gets the coin icon tag.
            if(currencyType == CurrencyShopType.SoftCurrency)
            {
                return tmpTextIconCoin;
            }
            else if(currencyType == CurrencyShopType.HardCurrency)
            {
                return tmpTextIconGem;
            }

            return tmpTextIconCoin;
        }
    }


}

/*
 * Keeps the list of products offered under one store id. Initialize fills the list from the local
 * store listing, resolving each entry through the product config, then subscribes to the backend
 * events and requests the store's items, at once if logged in or on the next login event. A
 * non-empty backend answer for this id replaces the list, marks the store initialized and raises
 * OnStoreInitialized; failure or an empty answer keeps the local list. Initialize reads storeMode,
 * so SetStoreMode has to come first.
 */
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace App.Purchases
{
    public class Store
    {
        // member variables
        private StoreType storeType;
        private StoreMode storeMode;

        private string storeID;

        private List<ADProduct> storeItems;
        
        private bool initialized;
        private bool initInProgress;

        private ADStoreListings adStoreListing;
        private ADProductConfig adProductCfg;

        /// <summary>
        /// Raised only after a backend answer for this store, not when Initialize sets the flag
        /// itself.
        /// </summary>
        public UnityAction OnStoreInitialized;

        // constructors
        public Store()
        {
        }

        public void Initialize(string storeID)
        {
            adStoreListing = StaticGameData.ADStoreListing;
            adProductCfg = StaticGameData.ADProductConfig;

            Debug.Log("Initializing store: " + storeID);

            this.storeID = storeID;

            storeItems = new List<ADProduct>();
            var storeListing = adStoreListing.GetStoreForID(storeID);
            if(storeListing != null)
            {
                // Listing entries whose ItemId has no product config are skipped, so the list may
                // be shorter than the listing.
                for(int i = 0; i < storeListing.Store.Length; i++)
                {
                    var listing = storeListing.Store[i];
                    var itemConfig = adProductCfg.GetADProductForProductID(listing.ItemId);
                    if (itemConfig != null)
                    {
                        storeItems.Add(itemConfig);
                    }
                }
            }

            initInProgress = true;
            Backend.BackEndController.OnGetStoreItemsSucceeded += OnGetStoreItemsSucceeded;
            Backend.BackEndController.OnGetStoreItemsFailed += OnGetStoreItemsFailed;
            Backend.BackEndController.OnLoggedIn += OnPlayfabLoggedIn;

            if (Backend.BackEndController.LoggedIn)
            {
                Backend.BackEndController.GetStoreItems(storeID);
            }
            else
            {
                initInProgress = false;
            }

            // In online-only mode the store counts as initialized straight away with the local
            // list, before any backend answer; StoreController sets this mode on both of its
            // stores.
            if(storeMode == StoreMode.OnlineOnly 
            || IAPManager.purchasingMode == IAPPurchasingMode.OnlineOnly)
            {
                initInProgress = false;
                initialized = true;
            }

            return;
        }

        private void OnPlayfabLoggedIn()
        {
            if (Backend.BackEndController.LoggedIn)
            {
                Backend.BackEndController.GetStoreItems(storeID);
            }

            // Only the first login event after Initialize triggers a request from here.
            Backend.BackEndController.OnLoggedIn -= OnPlayfabLoggedIn;
        }
        
        public bool IsInitialized()
        {
            Debug.Log("Store initialized? : " + initialized);
            return initialized;
        }

        public void SetStoreMode(StoreMode storeMode)
        {
            this.storeMode = storeMode;
        }

        // event callbacks
        private void OnGetStoreItemsSucceeded(string storeID, List<StoreItem> store)
        {
            // The success event is shared by every store, so answers for other ids are ignored and
            // this store stays subscribed until its own arrives.
            if(this.storeID != storeID)
            {
                return;
            }

            Backend.BackEndController.OnGetStoreItemsSucceeded -= OnGetStoreItemsSucceeded;
            Backend.BackEndController.OnGetStoreItemsFailed -= OnGetStoreItemsFailed;

            initInProgress = false;

            Debug.Log("Received store listing for store: " + storeID);

            if(store == null || store.Count == 0)
            {
                Debug.Log("Received null or empty store from Playfab.");
                OnGetStoreItemsFailed();
                return;
            }

            storeItems = new List<ADProduct>();
            for (int i = 0; i < store.Count; i++)
            {
                var storeItem = store[i];
                var itemConfig = adProductCfg.GetADProductForProductID(storeItem.ItemId);
                if (itemConfig != null)
                {
                    storeItems.Add(itemConfig);
                }
            }

            if(!initialized)
            {
                initialized = true;
            }

            OnStoreInitialized?.Invoke();

            return;
        }

        private void OnGetStoreItemsFailed()
        {
            Backend.BackEndController.OnGetStoreItemsSucceeded -= OnGetStoreItemsSucceeded;
            Backend.BackEndController.OnGetStoreItemsFailed -= OnGetStoreItemsFailed;

            Debug.Log("Store request failed!");

            initInProgress = false;

            // The failure event carries no store id, so every subscribed store runs this. The flag
            // Initialize set is withdrawn only for an online-only store while purchasing mode is
            // not online-only, which makes StoreAvailable report false.
            if (storeMode == StoreMode.OnlineOnly
            && IAPManager.purchasingMode != IAPPurchasingMode.OnlineOnly)
            {
                initialized = false;
            }

            return;
        }

        /// <summary>
        /// Returns the live list, either the local one from Initialize or the backend one, not a
        /// copy.
        /// </summary>
        public List<ADProduct> GetStoreItems()
        {
            return storeItems;
        }
    }
}

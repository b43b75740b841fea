using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

using System.Collections.Generic;

namespace App.Purchases
{
    public class IAPProduct
    {
        public string productID;
        public ProductType productType;
    }

    /// <summary>
    /// IAP manager to handle all things store related.
    /// </summary>
    public class IAPManager : IStoreListener
    {
        private static IStoreController storeController; //The Unity Purchasing system.
        private static IExtensionProvider storeExtensionProvider; //The store-specific Purchasing subsystems.
        
        /// <summary>
        /// Defaults to the simulated editor mode; the constructor switches it to Normal on mobile
        /// platforms, so builds on other platforms stay simulated unless this is set.
        /// </summary>
        public static IAPPurchasingMode purchasingMode = IAPPurchasingMode.Editor; //For testing purchasing in editor.

        private static IAPManager instance;
        /// <summary>
        /// Lazily created singleton that is not guarded against concurrent first calls; the
        /// constructor runs once and binds the backend validation callbacks.
        /// </summary>
        public static IAPManager Get()
        {
            if (instance == null)
            {
                instance = new IAPManager();
            }

            return instance;
        }

        private bool initialized = false;

        //Event handlers:
        public UnityAction OnIAPManagerInitialized;
        public UnityAction<string> OnPurchaseComplete;
        public UnityAction<string> OnPurchaseFail;
        public UnityAction<string> OnPurchasePostProcessStart;

        private bool postProcessPurchases = true;

        /// <summary>
        /// ===
        /// CONSTRUCTOR
        /// ===
        /// </summary>
        private IAPManager()
        {
            if (Application.isMobilePlatform)
            {
                purchasingMode = IAPPurchasingMode.Normal;
            }

            // These assignments replace any handlers already on the backend, so only this instance
            // receives the validation results.
            Backend.BackEndController.OnIAPReceiptValidated = OnIAPReceiptValidated;
            Backend.BackEndController.OnIAPReceiptValidationFailed = OnIAPReceiptValidationFailed;
        }

        /// <summary>
        /// ===
        /// INITIALIZE
        /// ===
        /// </summary>
        public void InitializeWithProducts(List<IAPProduct> products)
        {
            Debug.Log("IAP Manager Init: InitializeWithProducts");

            // A repeated call is ignored once initialized, so the product list from the first
            // successful initialization is kept.
            if (IsInitialized())
            {
                return;
            }

            Debug.Log("IAP Manager Init: purchasingMode: " + purchasingMode);

            if (purchasingMode == IAPPurchasingMode.Editor)
            {
                FakeInitialize();
            }
            else
            {
                //Initialize with platform Purchasing module
                var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

                // Product ids must match the ids configured in the platform store, otherwise they
                // are reported as unavailable when a purchase is attempted.
                for (int i = 0; i < products.Count; ++i)
                {
                    IAPProduct product = products[i];
                    builder.AddProduct(product.productID, product.productType);

                    Debug.Log("IAP Manager Init: added product: " + product.productID);
                }

                //NOTE: When the configuration builder has been set up with your products, call Purchasing.Initialize to kick off the Unity IAP initialization process.
                UnityPurchasing.Initialize(this, builder);
            }
        }

        /// <summary>
        /// Replicate of the IStoreListener's 'OnInitialized', but fakes it for use in development environment.
        /// </summary>
        private void FakeInitialize()
        {
            initialized = true;

            if (OnIAPManagerInitialized != null)
            {
                OnIAPManagerInitialized();
            }
        }

        public bool IsInitialized()
        {
            if (purchasingMode == IAPPurchasingMode.Editor)
            {
                return initialized;
            }

            // In Normal mode all three must be set, and they are set together only in
            // OnInitialized.
            return ((storeController != null) && (storeExtensionProvider != null) && initialized);
        }

        /// <summary>
        /// Asynchronously. NOTE: This triggers the internal 'Purchasing'. The internals will call 'ProcessPurchase' if successful
        /// </summary>
        public void BuyProduct(string productId)
        {
            Debug.Log("IAP Manager: BuyProduct: " + productId);

            if (IsInitialized())
            {
                if (purchasingMode == IAPPurchasingMode.Editor)
                {
                    Debug.Log("IAP Manager: BuyProduct: FAKE");
                    FakePurchase(productId);
                }
                else
                {
                    Product product = storeController.products.WithID(productId);

                    if ((product != null) && (product.availableToPurchase))
                    {
                        Debug.Log(string.Format("IAPManager.BuyProduct. Purchasing product asychronously: {0}", product.definition.id));
                        storeController.InitiatePurchase(product);
                    }
                    else
                    {
                        Debug.Log("IAPManager.BuyProductID: FAIL. ProductID: " + productId + ". Not purchasing product, either is not found or is not available for purchase");
                        
                        if (OnPurchaseFail != null)
                        {
                            OnPurchaseFail(productId);
                        }
                    }
                }
            }
            else
            {
                Debug.Log("IAPManager.BuyProductID: FAIL.ProductID: " + productId + ".Not initialized.");

                if (OnPurchaseFail != null)
                {
                    OnPurchaseFail(productId);
                }
            }
        }

        //Editor only
        private void FakePurchase(string productId)
        {
            // Simulated purchases fire the post-process event and then completion immediately,
            // skipping receipt validation.
            if (postProcessPurchases)
            {
                if (OnPurchasePostProcessStart != null)
                {
                    OnPurchasePostProcessStart(productId);
                }
            }

            if (OnPurchaseComplete != null)
            {
                OnPurchaseComplete(productId);
            }
        }

        //Sends receipts to be validated by your own server (before delivering content purchased);
        public void EnablePurchasePostProcessing(bool enable)
        {
            postProcessPurchases = enable;
        }

        public void RestorePurchases()
        {
        }

        /// <summary>
        /// Called by Unity if/once the IAPM's Purchasing has been successfully initialized.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("IAPManager.OnInitialized: PASS.");

            //The user will be able to buy products right away if this is called.
            initialized = true;
            storeController = controller;
            storeExtensionProvider = extensions;

            if (OnIAPManagerInitialized != null)
            {
                OnIAPManagerInitialized();
            }
        }

        public string GetLocalizedPriceStringForProductID(string productID)
        {
            string priceString = string.Empty;

            if (storeController != null)
            {
                // The loop continues after a match, so when ids repeat the last match wins; an
                // unknown id or uninitialized store yields an empty string.
                foreach (Product prod in storeController.products.all)
                {
                    if (prod.definition.id == productID)
                    {
                        priceString = prod.metadata.localizedPriceString;
                    }
                }
            }

            return priceString;
        }

        /// <summary>
        /// Initialization failure raises no event and leaves the manager uninitialized, so every
        /// later purchase attempt reports failure.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("IAPManager.OnInitializeFailed InitializationFailureReason:" + error);
        }

        /// <summary>
        /// Called by Unity once the user has completed a purchase.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            // Pending keeps the transaction open in the store until ConfirmPendingPurchase is
            // called, so it is offered again at next launch if validation never completes.
            if (postProcessPurchases)
            {
                Debug.Log(string.Format("IAPManagerProcess.ProcessPurchase: PASS. Product: {0}. Initiating post-procesing of purchase.", args.purchasedProduct.definition.id));

                //Send to the back end to validate, and Player account will give rewards and call FinalizePostProcessedPurchase.
                Backend.BackEndController.ValidateIAPReceipt(args.purchasedProduct, Application.platform);
                
                if (OnPurchasePostProcessStart != null)
                {
                    OnPurchasePostProcessStart(args.purchasedProduct.definition.id);
                }

                //Return a flag indicating whether this product has completely been received, or if the application needs 
                //to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
                //saving purchased products to the cloud, and when that save is delayed. 
                return PurchaseProcessingResult.Pending;
            }

            Debug.Log(string.Format("IAPManagerProcess.Purchase: PASS. Product: {0}. Purchase completed.", args.purchasedProduct.definition.id));

            if (OnPurchaseComplete != null)
            {
                OnPurchaseComplete(args.purchasedProduct.definition.id);
            }

            return PurchaseProcessingResult.Complete;
        }

        public void FinalizePostProcessedPurchase(Product product)
        {
            Debug.Log("IAP Manager: BuyProduct: FinalizePostProcessedPurchase " + product);

            if (OnPurchaseComplete != null)
            {
                OnPurchaseComplete(product.definition.id);
            }

            // Completion is raised before the confirmation; a handler that throws here leaves the
            // purchase pending.
            storeController.ConfirmPendingPurchase(product);
        }

        /// <summary>
        /// Called by Unity if the purchase process fails.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Debug.Log(string.Format("IAPManager.OnPurchaseFailed: FAIL. Product: {0}, PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

            if (OnPurchaseFail != null)
            {
                OnPurchaseFail(product.definition.id);
            }
        }

        public void OnIAPReceiptValidated(Product product)
        {
            Debug.Log("IAP Manager: BuyProduct: OnIAPReceiptValidated");
            FinalizePostProcessedPurchase(product);
        }

        /// <summary>
        /// The pending transaction is not confirmed here, so the store keeps it pending and may
        /// deliver it to ProcessPurchase again.
        /// </summary>
        public void OnIAPReceiptValidationFailed(string productID)
        {
            Debug.Log("IAP Manager: BuyProduct: OnIAPReceiptValidationFailed");
            if (OnPurchaseFail != null)
            {
                OnPurchaseFail(productID);
            }
        }
    }
}

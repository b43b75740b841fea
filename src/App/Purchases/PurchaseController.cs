/*
 * Spends in-game currency on configured products and grants what they contain. AttemptPurchase
 * looks a product up by id in the product config captured at construction. It charges coins when
 * the coin price is non-zero and gems otherwise, or nothing when called as free. It then raises
 * OnPurchaseSucceeded, reports to PlayerStatsController and hands the product to FulfillProduct,
 * which dispatches on product type to a grant method that changes the current progress data, while
 * bundles loop back into FulfillProduct per contained item. AttemptVMPurchase adds per-slot stock
 * on top of AttemptPurchase.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using Game.Statistics;
using Game.Boosters;
using Backend;

namespace App.Purchases
{
    public class PurchaseController
    {
        /// <summary>
        /// Raised with the bought product; on the paid path listeners run before the product is
        /// granted, on the free path after.
        /// </summary>
        public UnityAction<ADProduct> OnPurchaseSucceeded;

        /// <summary>
        /// FailedNotEnoughProductAmount comes only from AttemptVMPurchase; the coin and gem
        /// failures come only from the paid path of AttemptPurchase.
        /// </summary>
        public enum PurchaseStatus
        {
            Succeeded,
            FailedNotEnoughCoins,
            FailedNotEnoughGems,
            FailedNotEnoughProductAmount
        }
        
        // member variables
        VMShopConfig vmShopConfig;
        ADProductConfig adProductConfig;
        ADStoreListings adStoreListing;

        // constructors
        public PurchaseController()
        {
            vmShopConfig = StaticGameData.VMShopConfig;
            adProductConfig = StaticGameData.ADProductConfig;
            adStoreListing = StaticGameData.ADStoreListing;
        }

        /// <summary>
        /// Buys the product in a slot, taking it from stuckItemConfigs instead of shopSlotConfigs
        /// when stuckItem is set; stuck items are passed on as free, so no currency is charged for
        /// them.
        /// </summary>
        public PurchaseStatus AttemptVMPurchase(int slotIndex, bool stuckItem = false)
        {
            
            VMShopSlot shopItem = vmShopConfig.shopSlotConfigs[slotIndex];
            if (stuckItem)
            {
                shopItem = vmShopConfig.stuckItemConfigs[slotIndex];
            }
            
            // An amount of 0 means sold out; a negative amount passes this check and is never
            // decremented below, so it behaves as unlimited stock.
            if (shopItem.amount == 0)
            {
                return PurchaseStatus.FailedNotEnoughProductAmount;
            }

            PurchaseStatus purchaseStatus = AttemptPurchase(shopItem.uniqueProductID, stuckItem);

            if (purchaseStatus == PurchaseStatus.Succeeded)
            {
                // VMShopSlot is a class, so this decrement changes the entry held in the config
                // list, e.g. 3 becomes 2 after a success; nothing is saved here.
                if (shopItem.amount > 0)
                    shopItem.amount -= 1;
            }

            return purchaseStatus;
        }
        
        // attempts to buy a product -> if has enough gems/coins - spend the gems/coins and fulfill the purchase - else - do nothing
        public PurchaseStatus AttemptPurchase(string productID, bool free = false)
        {
            // The id must match a configured product, because the result is used below without a
            // null check.
            ADProduct productConfig = GetProductFromID(productID);

            if (free)
            {
                FulfillProduct(productConfig);
                OnPurchaseSucceeded?.Invoke(productConfig);

                Game.Statistics.PlayerStatsController.Get().OnShopPurchaseSucceeded(productConfig);
               
                return PurchaseStatus.Succeeded;
            }

            PlayerProgressData currentProgressData = StaticGameData.CurrentProgressData;

            // Coins win whenever a coin price is set: price 50 spends 50 coins and priceHC is
            // ignored, while price 0 with priceHC 20 tries to spend 20 gems.
            bool mustPayCoins = (productConfig.price != 0);            

            bool transactionSuccess = false;
            if (mustPayCoins)
            {
                transactionSuccess = currentProgressData.TrySpendSC(productConfig.price);
            }
            else
            {
                transactionSuccess = currentProgressData.TrySpendHC(productConfig.priceHC);
            }

            if (transactionSuccess)
            {
                OnPurchaseSucceeded?.Invoke(productConfig);
                
                Game.Statistics.PlayerStatsController.Get().OnShopPurchaseSucceeded(productConfig);

                FulfillProduct(productConfig);
                return PurchaseStatus.Succeeded;
            }

			// The failure reason follows the same coin-or-gem choice as the spend attempt.
			var reason = mustPayCoins ? PurchaseStatus.FailedNotEnoughCoins : PurchaseStatus.FailedNotEnoughGems;

            return reason;
        }

        /// <summary>
        /// Linear scan of the configured products; the first id match wins and null is returned
        /// when none matches.
        /// </summary>
        public ADProduct GetProductFromID(string productID)
        {
            for (int i = 0; i < adProductConfig.ADProducts.Count; i++)
            {
                var product = adProductConfig.ADProducts[i];
                if (product.uniqueProductID == productID)
                {
                    return product;
                }
            }

            return null;
        }

        /// <summary>
        /// Same first-match scan over the VM shop item configs, null when no entry has the id.
        /// </summary>
        public VMShopItem GetVMShopItemConfigFromID(string productID)
        {
            for (int i = 0; i < vmShopConfig.shopItemConfigs.Count; i++)
            {
                var shopItem = vmShopConfig.shopItemConfigs[i];
                if (shopItem.uniqueProductID == productID)
                {
                    return shopItem;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Product types without a case here grant nothing.
        /// </summary>
        private void FulfillProduct(ADProduct adProduct)
        {
            switch (adProduct.productType)
            {
                case ADProductType.Coins:
                    FulfillCoinsPurchase(adProduct);
                    break;
                case ADProductType.Gems:
                    FulfillGemsPurchase(adProduct);
                    break;
                case ADProductType.Cleaner:
                    FulfillCleanerPurchase(adProduct);
                    break;
                case ADProductType.Energy:
                    FulfillEnergyPurchase(adProduct);
                    break;
                case ADProductType.DecoratorItem:
                    FulfillDecoratorPurchase(adProduct);
                    break;
                case ADProductType.Bundle:
                    FulfillBundlePurchase(adProduct);
                    break;
                case ADProductType.EnergySlot:
                    FulfillEnergySlotPurchase(adProduct);
                    break;
                case ADProductType.GiftTicket:
                    FullfillGiftTicketPurchase(adProduct);
                    break;
            }
        }
        

        /// <summary>
        /// Adds the product's quantity as coins tagged as purchased, then saves progress.
        /// </summary>
        private void FulfillCoinsPurchase(ADProduct adProduct)
        {
            PlayerProgressData progressData = StaticGameData.CurrentProgressData;
            progressData.AddSCAmount(adProduct.quantity, CoinGainSource.Purchased);
            StaticGameData.SaveProgressDataToFile();
        }

        private void FulfillGemsPurchase(ADProduct adProduct)
        {
            PlayerProgressData progressData = StaticGameData.CurrentProgressData;
            progressData.AddHCAmount(adProduct.quantity, GemGainSource.Purchased);
            StaticGameData.SaveProgressDataToFile();
        }

        private void FulfillCleanerPurchase(ADProduct adProduct)
        {
            bool successful = false;
            // The booster type is mapped from the product's itemID; an unmapped id only logs
            // below, and nothing is granted or saved.
            Booster.BoosterType boosterType = BoosterController.CleanerItemIDToBoosterType(adProduct.itemID, out successful);

            if (successful)
            {
                PlayerProgressData progressData = StaticGameData.CurrentProgressData;
                BoosterGainSource src = BoosterGainSource.PurchasedInShop;
                // The gain source comes from substrings of the product id checked in order, so the
                // first match wins: "InGame_Cleaner" gives PurchasedInLevel, and an id with none
                // of the markers keeps PurchasedInShop.
                if (adProduct.uniqueProductID.Contains("PreLevel_"))
                {
                    src = BoosterGainSource.PurchasedInLevelSelect;
                }
                else if (adProduct.uniqueProductID.Contains("InGame_"))
                {
                    src = BoosterGainSource.PurchasedInLevel;
                }
                else if (adProduct.uniqueProductID.Contains("VM_"))
                {
                    src = BoosterGainSource.PurchasedInShop;
                }

                progressData.AddBooster(boosterType, adProduct.quantity, src);

                StaticGameData.SaveProgressDataToFile();
            }
            else
            {
                Debug.Log("Product fulfillment failed - tried to fulfill cleaner of unknown item id: " + adProduct.itemID);
            }
        }

        private void FulfillEnergyPurchase(ADProduct adProduct)
        {
            // The recharge product ignores quantity and tops lives up to the player cap, e.g. cap
            // 5 with 2 lives adds 3; any other energy product adds its quantity.
            if (adProduct.uniqueProductID == Game.UI.EnergyMenuCanvasLogic.EnergyRechargeProductID)
            {
                // refill to full
                int playerCap = StaticGameData.GetPlayerEnergyCap();
                int energyAmount = StaticGameData.EnergyTimeKeeper.CurrentLives;
                int lives = playerCap - energyAmount;
                StaticGameData.EnergyTimeKeeper.AddLife(lives, EnergyGainSource.PurchasedFullRecharge);
            }
            else
            {
                StaticGameData.EnergyTimeKeeper.AddLife(adProduct.quantity, EnergyGainSource.PurchasedInShop);
            }

            StaticGameData.SaveProgressDataToFile();
        }

        private void FulfillDecoratorPurchase(ADProduct adProduct)
        {
            // The catalog id is derived from the unique product id and one copy is added per
            // fulfillment; quantity is not used.
            int catalogID = ADProductConfig.UniqueProductIDToCatalogID(adProduct.uniqueProductID);
            StaticGameData.CurrentProgressData.InventoryAdd(catalogID);
            StaticGameData.SaveProgressDataToFile();
        }

        private void FulfillBundlePurchase(ADProduct adProduct)
        {
            // Each entry is granted amount times through a fresh lookup and FulfillProduct, so an
            // entry naming a 100-coin product with amount 3 grants 300 coins, saving after each
            // grant; entries that are bundles recurse the same way.
            for (int i = 0; i < adProduct.bundleItems.Count; ++i)
            {
                var bundleItemEntry = adProduct.bundleItems[i];
                string itemID    = bundleItemEntry.itemID;
                int itemQuantity = bundleItemEntry.amount;

                for (int j = 0; j < itemQuantity; ++j)
                {
                    FulfillProduct(GetProductFromID(itemID));
                }
            }
        }

        private void FulfillEnergySlotPurchase(ADProduct adProduct)
        {
            PlayerProgressData progressData = StaticGameData.CurrentProgressData;
            // The flag is set to 1 rather than increased, so buying this again gives no further
            // slot.
            progressData.ExtraEnergySlots = 1;
            StaticGameData.SaveProgressDataToFile();
        }

        private void FullfillGiftTicketPurchase(ADProduct adProduct)
        {
            PlayerProgressData progressData = StaticGameData.CurrentProgressData;
            // One ticket is added whatever the product quantity, and this method does not save
            // progress itself.
            progressData.AddGiftTicketsAmout(1);
        }
    }
}

/*
 * Checks currency balances, vending-machine stock, product delivery and real-money purchases
 * against the Purchases data loaded from Resources. Most tests use a PurchaseController over the
 * PlayerProgressData balances. The store tests start with OpenStores, which resets the
 * StoreController and IAPManager singletons and the BackEndController callbacks, initializes the
 * stores, logs in, and runs frames until IAP and the gem store are up. Bundled turns bundle
 * contents into strings so the local and server catalogs can be compared.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using App;
using App.Purchases;
using Backend;
using Game.Boosters;
using Game.Statistics;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Coins and gems, vending machine stock, the currency shop and real-money purchases, the
    /// catalog and store listings, on the shipped Purchases data.
    /// </summary>
    public class EconomyShopTests : EconomyWorld
    {
        /// <summary>
        /// The shop scenes' start: StoreController.Initialize before the login, the login, then
        /// the store and IAP set-up that follows. Store and IAP singletons of earlier tests go.
        /// </summary>
        static StoreController OpenStores()
        {
            // Clearing the private static instance fields makes Get build new controllers, and
            // nulling the static callbacks drops handlers added by earlier tests' controllers.
            typeof(StoreController).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(IAPManager).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            BackEndController.OnLoggedIn = null;
            BackEndController.OnGetCatalogItemsSucceeded = null;
            BackEndController.OnGetStoreItemsSucceeded = null;

            StoreController stores = StoreController.Get();
            stores.Initialize();
            BackEndController.LoginUsingCustomID(null, null);
            RunUntil(() => IAPManager.Get().IsInitialized() && stores.StoreAvailable(StoreType.GemStore));
            return stores;
        }

        static IEnumerable<string> Bundled(ADProduct product)
        {
            // A null bundle list yields no entries, so products without bundles compare equal;
            // each entry reads as id, "x", amount.
            return (product.bundleItems ?? new List<BundleProductItemEntry>()).Select(b => b.itemID + "x" + b.amount);
        }

        [Fact]
        public void CoinsAndGemsAreEarnedSpentRefusedWhenShortAndSaved()
        {
            Progress.AddSCAmount(500, CoinGainSource.Earned);
            Progress.AddHCAmount(20, GemGainSource.Purchased);
            Assert.True(Progress.TrySpendSC(200));
            // Spending 200 of the 500 coins leaves 300, so 301 is refused; 21 gems exceed the 20
            // held.
            Assert.False(Progress.TrySpendSC(301));
            Assert.False(Progress.TrySpendHC(21));
            Assert.True(Progress.TrySpendHC(20));

            // Reloading the static data shows that the balances were saved.
            StaticGameData.ResetStaticData();
            Assert.Equal(300, Progress.GetSCAmount());
            Assert.Equal(0, Progress.GetHCAmount());
        }

        [Fact]
        public void LocalEarningsAndSpendingsAreMergedWithTheServerBalance()
        {
            Progress.SetSCAmount(30);
            Progress.SetHCAmount(30);
            Progress.AddSCAmount(40, CoinGainSource.Earned);
            Progress.AddHCAmount(40, GemGainSource.Earned);
            Progress.RemoveSCAmount(70);
            // The Set calls count as no deltas; only the 40 earned and the 70 spent are applied,
            // so a server balance of 100 gives 100 + 40 - 70 = 70 for both currencies.
            Progress.RemoveHCAmount(200);   // more than the balance: only the 70 held are spent

            Assert.Equal(100 + 40 - 70, Progress.ApplySCDeltas(100));
            Assert.Equal(100 + 40 - 70, Progress.ApplyHCDeltas(100));
            // For a server balance of 20, 20 + 40 - 70 is -10, which comes back as 0.
            Assert.Equal(0, Progress.ApplyHCDeltas(20));
            Progress.ResetCurrencyConsumptionDeltas();
            Assert.Equal(100, Progress.ApplySCDeltas(100));
        }

        /// <summary>
        /// A slot bought through the machine is in StreetVendingMachineTests; here the stock rules.
        /// </summary>
        [Fact]
        public void VendingMachineRefusesASoldOutSlotAndNeverRunsDownAnUnlimitedOne()
        {
            VMShopConfig vm = new GameObject("VMShopConfig").AddComponent<VMShopConfig>();
            vm.shopItemConfigs = new List<VMShopItem>();
            // An amount of 0 marks a sold-out slot, and -1 marks an unlimited one.
            vm.shopSlotConfigs = new List<VMShopSlot>
            {
                new VMShopSlot { uniqueProductID = "VM_Gems_5", amount = 0 },
                new VMShopSlot { uniqueProductID = "VM_Coins_300", amount = -1 },
            };
            vm.stuckItemConfigs = new List<VMShopSlot>();
            Progress.SetSCAmount(600);
            Progress.SetHCAmount(5);
            PurchaseController shop = new PurchaseController();

            Assert.Equal(PurchaseController.PurchaseStatus.FailedNotEnoughProductAmount, shop.AttemptVMPurchase(0));
            Assert.Equal(PurchaseController.PurchaseStatus.Succeeded, shop.AttemptVMPurchase(1));
            Assert.Equal(-1, vm.shopSlotConfigs[1].amount);
            // Slot 1 took the 5 gems and gave 300 coins: 600 becomes 900 and 5 becomes 0.
            Assert.Equal((900, 0), (Progress.GetSCAmount(), Progress.GetHCAmount()));
        }

        [Fact]
        public void EachProductTypeIsDelivered()
        {
            EnergyTimeKeeperLogic energy = StaticGameData.EnergyTimeKeeper;
            PlayerLoop.RunFrame();
            // The first frame gives nine lives, as in EconomyEnergyTests, so five spent leaves
            // four; VM_Energy_1 brings this to the five checked below.
            energy.AddLife(-5, EnergyGainSource.None);
            Progress.SetHCAmount(1000);
            Progress.SetSCAmount(1000);
            PurchaseController shop = new PurchaseController();
            foreach (string id in new[] { "VM_StarterPack", "PreLevel_Super", "VM_Energy_1", "VM_Decorator_12" })
            {
                Assert.Equal(PurchaseController.PurchaseStatus.Succeeded, shop.AttemptPurchase(id));
            }

            // The only gems spent are 20, the starter pack's priceHC shown in the catalog test.
            Assert.Equal(1000 - 20, Progress.GetHCAmount());
            Assert.Equal(1000 + 300 - 250 - 150 - 400, Progress.GetSCAmount());
            Assert.Equal(2, Progress.GetBoosterAmount(Booster.BoosterType.Joker));
            Assert.Equal(1, Progress.GetBoosterAmount(Booster.BoosterType.Super));
            Assert.Equal(5, energy.CurrentLives);
            Assert.Contains(12, Progress.playerInventory);
        }

        [Fact]
        public void PaidGemPackIsValidatedThenGranted()
        {
            StoreController stores = OpenStores();
            Assert.Equal("$0.99", IAPManager.Get().GetLocalizedPriceStringForProductID("Gems_20"));

            string bought = null;
            // Marks the next purchase as paid; UnpaidPurchaseGrantsNothing leaves this out.
            BillingStandIn.PayNextPurchase();
            // As the currency shop's confirm button: the success callback fulfils the product.
            stores.AttemptProductPurchase("Gems_20", id => { bought = id; stores.FullfillProduct(id); }, id => Assert.Fail("purchase failed"));
            // Frames run until the success callback sets bought, since the answer arrives on
            // another thread.
            RunUntil(() => bought != null);

            Assert.Equal("Gems_20", bought);
            Assert.Equal(20, Progress.GetHCAmount());
        }

        [Fact]
        public void UnpaidPurchaseGrantsNothing()
        {
            StoreController stores = OpenStores();
            string failed = null;
            // The asserts follow without running frames, so the failure callback has already run
            // when AttemptProductPurchase returns.
            stores.AttemptProductPurchase("Coins_1000", id => stores.FullfillProduct(id), id => failed = id);

            Assert.Equal("Coins_1000", failed);
            Assert.Equal(0, Progress.GetSCAmount());
        }

        [Fact]
        public void CatalogAndStoresLoadFromResourcesAndAgreeWithTheServerCatalog()
        {
            ADProductConfig local = new ADProductConfig();
            local.Deserialize();
            ADStoreListings listings = new ADStoreListings();
            listings.Deserialize();
            Assert.Equal(new[] { "Gems_20", "Gems_120" }, listings.GetStoreForID("ADGemStore").Store.Select(item => item.ItemId));
            ADProduct pack = local.GetADProductForProductID("VM_StarterPack");
            Assert.Equal((ADProductType.Bundle, 20), (pack.productType, pack.priceHC));
            Assert.Equal(("PreLevel_Joker", 2), (pack.bundleItems[1].itemID, pack.bundleItems[1].amount));

            // The server's catalog replaces the local one and is kept in persistentDataPath.
            OpenStores();
            // The login in OpenStores fetches the server catalog and writes it to ADProducts.json;
            // a fresh Deserialize then reads that copy.
            string saved = Path.Combine(Application.persistentDataPath, "ADProducts.json");
            Assert.True(File.Exists(saved));
            ADProductConfig fromServer = new ADProductConfig();
            fromServer.Deserialize();
            Assert.Equal(local.ADProducts.Count, fromServer.ADProducts.Count);
            foreach (ADProduct product in local.ADProducts)
            {
                ADProduct other = fromServer.GetADProductForProductID(product.uniqueProductID);
                // Every compared field and each bundle list must match between the Resources copy
                // and the server copy.
                Assert.Equal((product.productType, product.itemID, product.title, product.quantity, product.price, product.priceHC, product.priceRM),
                             (other.productType, other.itemID, other.title, other.quantity, other.price, other.priceHC, other.priceRM));
                Assert.Equal(Bundled(product), Bundled(other));
            }
        }
    }
}

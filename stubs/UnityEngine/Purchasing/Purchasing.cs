// Stand-in for Unity IAP (UnityEngine.Purchasing): initialisation with the products the code adds; the billing side declines every purchase unless a test's own call pays for it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable = 0 }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable = 0, NoProductsAvailable = 1 }
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable = 0, ExistingPurchasePending = 1, ProductUnavailable = 2, PaymentDeclined = 5
    }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    /// <summary>The platform store module (Google Play here, as the stand-in is an Android phone).</summary>
    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// Both module arguments are ignored and a new empty builder is returned; in Unity the
        /// builder takes its store configuration from the modules.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (products.Find(p => p.id == id) == null) products.Add(new ProductDefinition(id, id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        /// <summary>
        /// The type argument is dropped in this stub, whereas Unity keeps it on the definition.
        /// </summary>
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; }
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice;
        }
        public string localizedPriceString { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }
    }

    public class Product
    {
        /// <summary>
        /// Every product is marked purchasable at once here; in Unity availableToPurchase comes
        /// from the store's answer for that product.
        /// </summary>
        internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; availableToPurchase = true; }
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; private set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
        public override string ToString() { return definition.id; }
    }

    public class ProductCollection
    {
        readonly Product[] products;
        internal ProductCollection(Product[] products) { this.products = products; }
        public Product[] all { get { return products; } }
        public Product WithID(string id) { return Array.Find(products, p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; private set; }
    }

    public static class UnityPurchasing
    {
        /// <summary>Calls back at once: OnInitialized with the products added, or NoProductsAvailable when none were.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var controller = new BillingStandIn.Controller(listener, builder.products.ConvertAll(BillingStandIn.MakeProduct).ToArray());
            listener.OnInitialized(controller, controller);
            controller.RedeliverPending();
        }
    }

    /// <summary>
    /// The billing side. PayNextPurchase is the test-only entry: the next purchase is paid, so it reaches
    /// ProcessPurchase with a signed receipt; every other purchase is declined. Reset forgets pending
    /// transactions and the paid flag.
    /// </summary>
    public static class BillingStandIn
    {
        sealed class Transaction { public string ProductId, Id, Receipt; }

        static readonly byte[] signingKey = RandomNumberGenerator.GetBytes(32);
        static readonly List<Transaction> pending = new List<Transaction>();
        static bool nextPurchasePaid;
        static int orderCount;

        public static void PayNextPurchase() { nextPurchasePaid = true; }

        public static void Reset() { pending.Clear(); nextPurchasePaid = false; }

        internal sealed class Controller : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;
            internal Controller(IStoreListener listener, Product[] products) { this.listener = listener; this.products = new ProductCollection(products); }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                if (product == null || Array.IndexOf(products.all, product) < 0) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable); return; }
                if (pending.Exists(t => t.ProductId == product.definition.id)) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending); return; }
                if (!nextPurchasePaid) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
                nextPurchasePaid = false;
                orderCount++;
                string orderId = "GPA.0000-0000-0000-" + orderCount.ToString("D5");
                string json = Facebook.MiniJSON.Json.Serialize(new Dictionary<string, object>
                {
                    { "orderId", orderId }, { "packageName", Application.identifier }, { "productId", product.definition.storeSpecificId },
                    { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "purchaseState", 0 }, { "paid", true }
                });
                string payload = Facebook.MiniJSON.Json.Serialize(new Dictionary<string, object> { { "json", json }, { "signature", Sign(json) } });
                var t = new Transaction { ProductId = product.definition.id, Id = orderId };
                t.Receipt = Facebook.MiniJSON.Json.Serialize(new Dictionary<string, object> { { "Store", "GooglePlay" }, { "TransactionID", orderId }, { "Payload", payload } });
                pending.Add(t);
                Deliver(product, t);
            }

            public void ConfirmPendingPurchase(Product product)
            {
                if (product != null) pending.RemoveAll(t => t.Id == product.transactionID);
            }

            /// <summary>An unconfirmed purchase comes back to ProcessPurchase after the next initialisation.</summary>
            internal void RedeliverPending()
            {
                foreach (Transaction t in pending.ToArray())
                {
                    Product product = products.WithID(t.ProductId);
                    if (product != null) Deliver(product, t);
                }
            }

            void Deliver(Product product, Transaction t)
            {
                product.transactionID = t.Id;
                product.receipt = t.Receipt;
                if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete) pending.Remove(t);
            }
        }

        /// <summary>
        /// Unity takes price, price text and currency from the store; here the price is the bundled
        /// catalog's RM value divided by 100, else 0.99, always in USD with a dollar sign, so an RM
        /// of 499 gives 4.99 and "$4.99".
        /// </summary>
        internal static Product MakeProduct(ProductDefinition definition)
        {
            decimal price = 0.99m;
            var catalog = Facebook.MiniJSON.Json.Deserialize(PlayFab.StandInResources.ReadText("Purchases/ADProductsPlayfab") ?? "") as Dictionary<string, object>;
            object items;
            if (catalog != null && catalog.TryGetValue("Catalog", out items) && items is List<object>)
                foreach (object o in (List<object>)items)
                {
                    var item = o as Dictionary<string, object>;
                    if (item == null || !Equals(item.GetValueOrDefault("ItemId"), definition.id)) continue;
                    var prices = item.GetValueOrDefault("VirtualCurrencyPrices") as Dictionary<string, object>;
                    if (prices != null && prices.GetValueOrDefault("RM") != null) price = Convert.ToDecimal(prices["RM"], CultureInfo.InvariantCulture) / 100m;
                }
            string priceString = "$" + price.ToString("0.00", CultureInfo.InvariantCulture);
            return new Product(definition, new ProductMetadata(priceString, "USD", price));
        }

        /// <summary>
        /// Signatures here are HMAC-SHA256 under a key drawn once per process, so they check only
        /// through PaidProductOf within one run, unlike Google Play's RSA signatures checked with
        /// the app's public key.
        /// </summary>
        static string Sign(string json)
        {
            using (var hmac = new HMACSHA256(signingKey))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(json)));
        }

        /// <summary>The product id of a Google purchase this billing side issued as paid and signed; otherwise null.</summary>
        internal static string PaidProductOf(string receiptJson, string signature)
        {
            if (string.IsNullOrEmpty(receiptJson) || signature != Sign(receiptJson)) return null;
            var data = Facebook.MiniJSON.Json.Deserialize(receiptJson) as Dictionary<string, object>;
            if (data == null || !Equals(data.GetValueOrDefault("paid"), true)) return null;
            return data.GetValueOrDefault("productId") as string;
        }

        /// <summary>The same check on a whole store receipt (Store, TransactionID, Payload).</summary>
        internal static string PaidProductOf(string unifiedReceipt)
        {
            var receipt = Facebook.MiniJSON.Json.Deserialize(unifiedReceipt ?? "") as Dictionary<string, object>;
            var payload = receipt == null ? null : Facebook.MiniJSON.Json.Deserialize(receipt.GetValueOrDefault("Payload") as string ?? "") as Dictionary<string, object>;
            return payload == null ? null : PaidProductOf(payload.GetValueOrDefault("json") as string, payload.GetValueOrDefault("signature") as string);
        }
    }
}

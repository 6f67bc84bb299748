// Stand-in for Unity IAP (UnityEngine.Purchasing): the store initialises at once with the products asked for, and answers every
// purchase as failed (unpaid, UserCancelled) unless a test's own call has set StandInStore.PayNextPurchase = true for one purchase.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public static class GooglePlay { public const string Name = "GooglePlay"; }
    public static class AppleAppStore { public const string Name = "AppleAppStore"; }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product, string payload);
        void InitiatePurchase(string productId, string payload);
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() => s_Instance;
    }

    // Store-specific ids of one product: store name -> id.
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> _ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (var store in stores) _ids[store] = id;
        }

        internal string For(string store) => _ids.TryGetValue(store, out string id) ? id : null;
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> _products = new List<ProductDefinition>();

        private ConfigurationBuilder() { }

        public IEnumerable<ProductDefinition> products => _products;
        /// <summary>
        /// Both module arguments are ignored in this stub. In Unity IAP they set up the stores that
        /// the builder's products are offered through.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type) => AddProduct(id, type, null);

        // The stand-in store is Google Play: its id is the product's store-specific id when given.
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            _products.RemoveAll(p => p.id == id);
            _products.Add(new ProductDefinition(id, storeIDs?.For(GooglePlay.Name) ?? id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; internal set; } = true;
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products) { all = products; }

        public Product[] all { get; }
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        // Initialises at once: the listener's OnInitialized gets a controller holding every product the builder asked for.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener, builder);
            StandInStore.Current = store;
            // The listener gets OnInitialized even when the builder holds no products, and
            // OnInitializeFailed is never called here. Unity IAP answers a configuration with no
            // available products with OnInitializeFailed(NoProductsAvailable).
            listener.OnInitialized(store, store);
        }
    }

    // The stand-in store (not a Unity name). Unpaid by default; nothing but a test's own call makes it pay.
    public class StandInStore : IStoreController, IExtensionProvider
    {
        // Set by a test to let the next purchase be paid; it goes back to false as that purchase starts.
        public static volatile bool PayNextPurchase;
        // The price of every product, in USD.
        public static decimal Price = 0.99m;
        // The store made by the last UnityPurchasing.Initialize.
        public static StandInStore Current { get; internal set; }

        private static int s_Transactions;
        private readonly IStoreListener _listener;
        private bool _purchasing;

        // Products handed to ProcessPurchase and not confirmed yet, and those confirmed (oldest first).
        public readonly List<Product> Pending = new List<Product>();
        public readonly List<Product> Confirmed = new List<Product>();

        internal StandInStore(IStoreListener listener, ConfigurationBuilder builder)
        {
            _listener = listener;
            var priceString = "$" + Price.ToString("0.00", CultureInfo.InvariantCulture);
            // Every product gets the same metadata here: the price in USD, its id as the title and
            // an empty description. Unity IAP reads these from the store's own listing.
            products = new ProductCollection(builder.products.Select(d => new Product(d, new ProductMetadata(priceString, d.id, "", "USD", Price))).ToArray());
        }

        public ProductCollection products { get; }
        public void InitiatePurchase(Product product) => InitiatePurchase(product, "");
        public void InitiatePurchase(string productId) => InitiatePurchase(productId, "");
        /// <summary>
        /// This stub always gives default(T), which is null for any interface or class. Unity IAP
        /// gives the extension that the running store registered for T.
        /// </summary>
        public T GetExtension<T>() where T : IStoreExtension => default(T);

        public void InitiatePurchase(string productId, string payload)
        {
            var product = products.WithID(productId);
            if (product == null) Debug.LogWarning("Unable to purchase unknown product with id: " + productId);
            else InitiatePurchase(product, payload);
        }

        public void InitiatePurchase(Product product, string payload)
        {
            if (product == null) { Debug.LogWarning("Trying to purchase null Product"); return; }
            if (_purchasing) { _listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending); return; }
            if (!product.availableToPurchase) { _listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable); return; }
            bool pay = PayNextPurchase;
            PayNextPurchase = false;
            if (!pay) { _listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled); return; }
            _purchasing = true;
            try
            {
                product.transactionID = "STANDIN." + Interlocked.Increment(ref s_Transactions).ToString(CultureInfo.InvariantCulture);
                product.receipt = Receipt(product, payload);
                if (!Pending.Contains(product)) Pending.Add(product);
                // ProcessPurchase runs here inside InitiatePurchase, before it returns. In Unity
                // IAP the listener is called later, once the store has answered.
                if (_listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete) ConfirmPendingPurchase(product);
            }
            finally { _purchasing = false; }
        }

        public void ConfirmPendingPurchase(Product product)
        {
            if (product != null && Pending.Remove(product)) Confirmed.Add(product);
        }

        // Unity IAP's unified receipt {"Store","TransactionID","Payload"}; the payload is a JSON string naming the product.
        private static string Receipt(Product product, string payload)
        {
            // A real Google Play receipt's Payload wraps the purchase data in json and signature
            // fields. Here the Payload is the purchase data itself and carries no signature.
            string inner = "{\"orderId\":" + Quote(product.transactionID) + ",\"productId\":" + Quote(product.definition.storeSpecificId)
                + ",\"developerPayload\":" + Quote(payload ?? "") + "}";
            return "{\"Store\":" + Quote(GooglePlay.Name) + ",\"TransactionID\":" + Quote(product.transactionID) + ",\"Payload\":" + Quote(inner) + "}";
        }

        private static string Quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}

// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that lists the configured products with no price and declines every payment.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable = 0,
        NonConsumable = 1,
        Subscription = 2
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable = 0,
        NoProductsAvailable = 1,
        AppNotKnown = 2
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable = 0,
        ExistingPurchasePending = 1,
        ProductUnavailable = 2,
        SignatureInvalid = 3,
        UserCancelled = 4,
        PaymentDeclined = 5,
        DuplicateTransaction = 6,
        Unknown = 7
    }

    public enum PurchaseProcessingResult
    {
        Complete = 0,
        Pending = 1
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId ?? id;
            this.type = type;
        }

        public ProductDefinition(string id, ProductType type) : this(id, null, type)
        {
        }

        public string id { get; }

        public string storeSpecificId { get; }

        public ProductType type { get; }
    }

    /// <summary>What the store says about a product: this store has no prices, titles or currency to tell.</summary>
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
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            // The metadata is empty strings and a price of 0, where Unity's is filled from the
            // store's product listing.
            metadata = new ProductMetadata(string.Empty, string.Empty, string.Empty, string.Empty, 0m);
        }

        public ProductDefinition definition { get; }

        public ProductMetadata metadata { get; }

        /// <summary>
        /// Every product reports itself purchasable, and none ever has a receipt or transaction id,
        /// since no purchase completes here.
        /// </summary>
        public bool availableToPurchase => true;

        public bool hasReceipt => false;

        public string receipt => null;

        public string transactionID => null;
    }

    public class ProductCollection
    {
        private readonly Product[] products;

        internal ProductCollection(IEnumerable<Product> products)
        {
            this.products = products.ToArray();
        }

        public Product[] all => (Product[])products.Clone();

        public HashSet<Product> set => new HashSet<Product>(products);

        public Product WithID(string id) => products.FirstOrDefault(p => p.definition.id == id);

        public Product WithStoreSpecificID(string id) => products.FirstOrDefault(p => p.definition.storeSpecificId == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    /// <summary>Store ids of a product per store name.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                ids[store] = id;
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => ids.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => ids.GetEnumerator();
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);

        void InitiatePurchase(string productId);

        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() => instance;
    }

    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        /// <summary>
        /// The modules are ignored and each call gives a new, empty builder, unlike Unity, whose
        /// builder takes its store setup from them.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public HashSet<ProductDefinition> products => new HashSet<ProductDefinition>(definitions);

        public ConfigurationBuilder AddProduct(string id, ProductType type) => AddProduct(id, type, null);

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            definitions.RemoveAll(p => p.id == id);
            // Only the first store id given is kept, whichever store it names, so every store sees
            // the same store-specific id, where Unity keeps one per store.
            definitions.Add(new ProductDefinition(id, storeIDs?.Select(kv => kv.Value).FirstOrDefault(), type));
            return this;
        }

        internal IEnumerable<ProductDefinition> Definitions => definitions;
    }

    /// <summary>
    /// Initialization succeeds a frame later with the configured products (no prices); every purchase is answered a frame
    /// later with OnPurchaseFailed(PaymentDeclined), so nothing is ever bought. With no products, initialization fails
    /// with NoProductsAvailable.
    /// </summary>
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new UnpaidStoreController(listener, builder.Definitions.Select(d => new Product(d)));
            Debug.Log("UnityIAP: initializing the store stand-in with " + controller.products.all.Length + " product(s)");
            PlatformCallbacks.Post(() =>
            {
                if (controller.products.all.Length == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                }
                else
                {
                    listener.OnInitialized(controller, controller);
                }
            });
        }

        private class UnpaidStoreController : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;

            public UnpaidStoreController(IStoreListener listener, IEnumerable<Product> products)
            {
                this.listener = listener;
                this.products = new ProductCollection(products);
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                Debug.Log("UnityIAP: purchase of " + (product?.definition.id ?? "(none)") + " declined: this store takes no payment");
                PlatformCallbacks.Post(() => listener.OnPurchaseFailed(product,
                    product == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined));
            }

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                if (product == null)
                {
                    PlatformCallbacks.Post(() => listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable));
                    return;
                }
                InitiatePurchase(product);
            }

            /// <summary>
            /// Does nothing, since no purchase is ever left pending here, where Unity's tells the
            /// store the transaction is finished.
            /// </summary>
            public void ConfirmPendingPurchase(Product product)
            {
            }

            /// <summary>
            /// Gives null for any extension, where Unity hands back the active store's extension
            /// object.
            /// </summary>
            public T GetExtension<T>() where T : IStoreExtension => default(T);
        }
    }
}

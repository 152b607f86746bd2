// Stand-in for Unity IAP (UnityEngine.Purchasing): this device has no store, so initialising
// answers OnInitializeFailed(PurchasingUnavailable) and nothing can be bought. UnityPurchasing.Store
// is the store that answers Initialize; tests may put their own there.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// UnityPurchasing.Initialize hands the listener and the ConfigurationBuilder, with the product
    /// definitions added to it, to whichever IPurchasingStore is in UnityPurchasing.Store, and that
    /// store alone decides which listener callback is called.
    /// </summary>
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ProductUnavailable,
        UserCancelled,
        Unknown
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = storeSpecificId = id;
            this.type = type;
        }

        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string localizedPriceString)
        {
            this.localizedPriceString = localizedPriceString;
        }

        public string localizedPriceString { get; }
    }

    public class Product
    {
        public Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase)
        {
            this.definition = definition;
            this.metadata = metadata;
            this.availableToPurchase = availableToPurchase;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; }
    }

    public class ProductCollection
    {
        private readonly List<Product> all;

        public ProductCollection(IEnumerable<Product> products)
        {
            all = new List<Product>(products);
        }

        public Product WithID(string id)
        {
            return all.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class ConfigurationBuilder
    {
        private ConfigurationBuilder()
        {
        }

        /// <summary>The products added, for the store that initialises.</summary>
        public List<ProductDefinition> products { get; } = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // Both module arguments are ignored here and each call returns a new, empty builder,
            // whereas Unity's builder is set up from the modules it is given.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    /// <summary>The store that answers UnityPurchasing.Initialize.</summary>
    public interface IPurchasingStore
    {
        void Initialize(IStoreListener listener, ConfigurationBuilder builder);
    }

    public static class UnityPurchasing
    {
        private sealed class NoStore : IPurchasingStore
        {
            public void Initialize(IStoreListener listener, ConfigurationBuilder builder)
            {
                listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
            }
        }

        /// <summary>The store that answers Initialize; by default none, which never initialises.</summary>
        public static IPurchasingStore Store = new NoStore();

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Store.Initialize(listener, builder);
        }
    }
}

// Stand-in for Unity IAP, the billing service: Initialize answers OnInitialized with the added
// products, no product ever has a receipt, and every InitiatePurchase is declined through
// OnPurchaseFailed. Only a test's own call to BillingStandIn.MarkBought gives a product a receipt.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public sealed class ProductDefinition
    {
        public string id { get; internal set; }
        public ProductType type { get; internal set; }
    }

    public sealed class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
    }

    public sealed class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        /// <summary>
        /// The receipt carries only Store and ProductId; Unity IAP receipts also hold TransactionID
        /// and Payload.
        /// </summary>
        public string receipt => BillingStandIn.IsBought(definition.id) ? "{\"Store\":\"stand-in\",\"ProductId\":\"" + definition.id + "\"}" : null;
        public bool hasReceipt => receipt != null;
    }

    public sealed class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public sealed class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; }
    }

    public sealed class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public sealed class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            definitions.Add(new ProductDefinition { id = id, type = type });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StoreController(listener);
            foreach (ProductDefinition d in builder.definitions)
                controller.products.all.Add(new Product { definition = d, metadata = new ProductMetadata { localizedPriceString = BillingStandIn.PriceOf(d.id) } });
            // OnInitialized runs synchronously inside Initialize, with every added product; Unity
            // IAP answers later, once the store has returned its products, and may call
            // OnInitializeFailed instead.
            listener.OnInitialized(controller, new Extensions());
        }

        sealed class Extensions : IExtensionProvider { }

        sealed class StoreController : IStoreController
        {
            readonly IStoreListener listener;
            public StoreController(IStoreListener listener) { this.listener = listener; }
            public ProductCollection products { get; } = new ProductCollection();

            public void InitiatePurchase(string productId)
            {
                // Every purchase is declined at once without calling ProcessPurchase; in Unity IAP
                // the store runs the purchase and answers through ProcessPurchase or
                // OnPurchaseFailed.
                Console.WriteLine("purchase: " + productId + " declined");
                listener.OnPurchaseFailed(products.WithID(productId), PurchaseFailureReason.PaymentDeclined);
            }
        }
    }

    /// <summary>The stand-in's product table; a product is bought only when a test says so.</summary>
    public static class BillingStandIn
    {
        static readonly Dictionary<string, string> prices = new Dictionary<string, string>
        {
            { "noads", "$2.99" }, { "yearly", "$19.99" }, { "monthly", "$3.99" }, { "weekly", "$1.49" }, { "ebook1", "$4.99" },
        };
        static readonly HashSet<string> bought = new HashSet<string>();

        internal static string PriceOf(string id) => prices.TryGetValue(id, out var p) ? p : "";
        internal static bool IsBought(string id) => bought.Contains(id);

        /// <summary>For tests only: gives the product a receipt.</summary>
        public static void MarkBought(string productId) => bought.Add(productId);
    }
}

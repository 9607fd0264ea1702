// Stand-in for the store controller of Unity IAP: purchases answer unpaid unless a test approved them, written from the game's calls.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    internal class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener listener;
        private readonly ProductCollection collection;
        private readonly List<Product> pendingProducts = new List<Product>();

        internal StoreController(IStoreListener listener, List<Product> products)
        {
            this.listener = listener;
            collection = new ProductCollection(products);
        }

        public ProductCollection products
        {
            get { return collection; }
        }

        public void InitiatePurchase(string productId)
        {
            Product product = collection.WithID(productId);
            if (product == null)
            {
                product = new Product(new ProductDefinition(productId, ProductType.Consumable), EmptyMetadata(productId));
                product.availableToPurchase = false;
            }
            InitiatePurchase(product);
        }

        public void InitiatePurchase(string productId, string payload)
        {
            // The payload is dropped here, while Unity IAP passes it on to the store.
            InitiatePurchase(productId);
        }

        public void InitiatePurchase(Product product)
        {
            StoreRunner.Enqueue(() => AnswerPurchase(product));
        }

        public void ConfirmPendingPurchase(Product product)
        {
            pendingProducts.Remove(product);
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T extension ? extension : default(T);
        }

        // The stand-in store keeps no purchase history, so a restore succeeds with nothing to replay.
        public void RestoreTransactions(Action<bool> callback)
        {
            StoreRunner.Enqueue(() => callback(true));
        }

        internal static ProductMetadata EmptyMetadata(string id)
        {
            return new ProductMetadata(string.Empty, string.Empty, 0m);
        }

        private void AnswerPurchase(Product product)
        {
            if (product == null || !product.availableToPurchase)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            // Unlike a real store, a purchase is declined unless a test approved this product id
            // first, and each approval is used up by one purchase.
            if (!PurchasingTestHook.TakeApproval(product.definition.id))
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }

            product.transactionID = Guid.NewGuid().ToString("N");
            product.receipt = BuildReceipt(product);
            if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
            {
                pendingProducts.Add(product);
            }
        }

        /// <summary>
        /// Builds a receipt shaped like a Google Play one but with an empty signature, unlike a
        /// real store's signed receipt.
        /// </summary>
        private static string BuildReceipt(Product product)
        {
            Dictionary<string, object> purchase = new Dictionary<string, object>
            {
                { "orderId", product.transactionID },
                { "productId", product.definition.storeSpecificId },
                { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                { "purchaseToken", product.transactionID }
            };
            Dictionary<string, object> payload = new Dictionary<string, object>
            {
                { "json", JsonConvert.SerializeObject(purchase) },
                { "signature", string.Empty }
            };
            Dictionary<string, object> receipt = new Dictionary<string, object>
            {
                { "Store", "GooglePlay" },
                { "TransactionID", product.transactionID },
                { "Payload", JsonConvert.SerializeObject(payload) }
            };
            return JsonConvert.SerializeObject(receipt);
        }
    }
}

// Stand-in for UnityEngine.Purchasing.UnityPurchasing (Unity IAP), written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in builder.products)
            {
                // Products get empty prices here, while Unity IAP fills their metadata from the
                // store.
                products.Add(new Product(definition, StoreController.EmptyMetadata(definition.id)));
            }

            StoreRunner.Enqueue(() =>
            {
                if (products.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                StoreController controller = new StoreController(listener, products);
                listener.OnInitialized(controller, controller);
            });
        }
    }
}

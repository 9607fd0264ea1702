// Stand-in for UnityEngine.Purchasing.IStoreController (Unity IAP), written from the game's calls.
namespace UnityEngine.Purchasing
{
    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);

        void InitiatePurchase(string productId);

        void InitiatePurchase(string productId, string payload);

        void ConfirmPendingPurchase(Product product);
    }
}

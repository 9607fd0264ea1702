using UnityEngine.Purchasing;

namespace TorvaRa
{
    /// <summary>
    /// Receives the store events of MKIAPManager; items are named by their friendlyID.
    /// </summary>
    public interface IPurchaseEventsListener
    {
        void OnPurchaseStart(string itemName);

        void OnPurchaseSuccess(string itemName);

        void OnPurchaseFailure(string itemName, PurchaseFailureReason error);

        void OnRestoreStart();

        void OnPurchasesRestored(bool success, int restoreCount);

        void OnPurchasesInitialized();
    }
}

// Stand-in hook of Unity IAP for tests only: the store answers every purchase unpaid unless a test approves it here.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class PurchasingTestHook
    {
        private static readonly List<string> approvedProductIds = new List<string>();

        public static void ApproveNextPurchase(string productId)
        {
            StoreRunner.Ensure();
            approvedProductIds.Add(productId);
        }

        internal static bool TakeApproval(string productId)
        {
            return approvedProductIds.Remove(productId);
        }

        internal static void Clear()
        {
            approvedProductIds.Clear();
        }
    }
}

/*
 * Drives one consumable purchase through Unity IAP and checks what receipt validation does with
 * it. The class is its own store listener: OnInitialized and ProcessPurchase fill the store and
 * purchase fields, which the test polls with Wait. The test expects the validation callback to
 * report false, while the backend has recorded exactly one receipt, equal to the product's own.
 */
using System.Linq;
using TorvaRa.Networking;
using UnityEngine.Purchasing;
using Xunit;

namespace TorvaRa.Tests
{
    public class ReceiptValidationTests : GameServerTest, IStoreListener
    {
        private const string FishBag = "com.torvara.fishbag";
        private IStoreController store;
        private PurchaseEventArgs purchase;

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions) { store = controller; }
        public void OnInitializeFailed(InitializationFailureReason error) { }
        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason) { }
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            purchase = e;
            return PurchaseProcessingResult.Pending;
        }

        [Fact]
        public void PaidReceiptIsSentButNeverVerified()
        {
            UnityPurchasing.Initialize(this, ConfigurationBuilder.Instance(StandardPurchasingModule.Instance()).AddProduct(FishBag, ProductType.Consumable));
            Wait(() => store != null);
            // Set before InitiatePurchase so the approval is in place for this purchase.
            PurchasingTestHook.ApproveNextPurchase(FishBag);
            store.InitiatePurchase(FishBag);
            Wait(() => purchase != null);
            bool? verified = null;

            MKReceiptValidation.VerifyReceipt(purchase, (ok, appsFlyer) => verified = ok);
            Wait(() => verified != null);

            Assert.False(verified.Value);
            Assert.Equal(purchase.purchasedProduct.receipt, (string)Backend.Receipts.Single()["receipt"]);
        }
    }
}

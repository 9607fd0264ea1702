/*
 * Sends a Unity IAP purchase's receipt and product details for server-side validation and reports
 * two flags to the caller. The first says whether the purchase counts as verified; the second says
 * whether the response asked for it to be passed to AppsFlyer. A request error gives false for
 * both and is logged at Info level under the IAPVerification setting. A parsed response counts as
 * verified unless it is null or its result is Unknown, Failure, FailureSandbox or
 * IncorrectProject.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Newtonsoft.Json;

using MKNet  = TorvaRa.Networking.MKNet;
using MKNetLog  = TorvaRa.Networking.MKNetLog;
using MKNetLogSettings  = TorvaRa.Networking.MKNetLogSettings;
using MKRequestBody  = TorvaRa.Networking.MKRequestBody;

namespace TorvaRa.Networking
{
    using IAPValidation;

    public static class MKReceiptValidation
    {
        public delegate void VerificationCallback(bool verified, bool validateWithAppsFlyer);

        public static void VerifyReceipt(PurchaseEventArgs purchase, VerificationCallback callback)
        {
            // Application.identifier supplies the app's bundle ID; the other fields come from the
            // purchased product's receipt, metadata, definition and transaction ID.
            MKRequestIAPValidate request = new MKRequestIAPValidate
            {
                receipt = purchase.purchasedProduct.receipt,
                bundleId = Application.identifier,
                isoCurrencyCode = purchase.purchasedProduct.metadata.isoCurrencyCode,
                localizedAmount = purchase.purchasedProduct.metadata.localizedPrice,
                productId = purchase.purchasedProduct.definition.id,
                unityTransactionId = purchase.purchasedProduct.transactionID
            };

            // Names ServerType.IAPVerification along with the validation route, unlike the other
            // modules' calls, which pass only a route.
            MKNet.SendPostRequest(ServerType.IAPVerification, "validation", null, request, response =>
            {
                if (response.IsError)
                {
                    MKNetLog.Info("Error verifying reciept: " + response.error, MKNetLogSettings.Instance.IAPVerification);
                    // Both flags are false on error, so an unreachable server reads as unverified
                    // and nothing is sent on to AppsFlyer.
                    callback(false, false);
                    return;
                }

                MKIAPValidationRepsonse responseObj = JsonConvert.DeserializeObject<MKIAPValidationRepsonse>(response.json);
                MKNetLog.Info("Verification result: " + (responseObj != null ? responseObj.result.ToString() : "null"), MKNetLogSettings.Instance.IAPVerification);

                // Verified unless the response is null or one of the failures. Any other result
                // value, including one added later, counts as verified.
                callback(responseObj != null && responseObj.result != VerificationResult.Unknown && responseObj.result != VerificationResult.Failure && responseObj.result != VerificationResult.FailureSandbox && responseObj.result != VerificationResult.IncorrectProject, responseObj != null && responseObj.sendToAppsFlyer);
            });
        }
    }
}

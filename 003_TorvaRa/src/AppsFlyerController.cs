/*
 * Configures the AppsFlyer SDK when the persistent singleton initializes, and reports Unity IAP
 * purchases to it. Initialize applies the key, debug and sandbox flags, an optional customer user
 * ID, the session gap and the app ID, registers the conversion-data and receipt-validation
 * callbacks, and only then calls init. OnProcessPurchase first sends a purchase event, then
 * unwraps the receipt JSON twice to reach the json and signature that it passes to
 * validateReceipt.
 */
using System;
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Purchasing;
using UnityEngine.Scripting;

/// <summary>
/// Singleton wrapper for AppsFlyer
/// </summary>
public class AppsFlyerController : PersistentSingleton<AppsFlyerController>
{
    private bool tokenSent;
    /// <summary>
    /// Stays empty unless set elsewhere; Initialize only logs a warning about it, and
    /// OnProcessPurchase passes it unchanged to validateReceipt.
    /// </summary>
    private string androidPublicKey = string.Empty;
    /// <summary>
    /// Callback target used for both the validation listener and init, so both send their results
    /// to the same GameObject.
    /// </summary>
    private string appsFlyerTrackerCallbacks = "AppsFlyerTrackerCallbacks"; //Gameobject name

    public bool EnableDebug;
    private static string appsFlyerKey = "YOUR_APPSFLYER_DEV_KEY";

    [SerializeField]
    [Tooltip(
        "Default minimum time has been moved from 5 seconds to be in line with the Unity standard minimum session time of 30 minutes (1800 Seconds)")]
    private int minimumTimeBetweenSessionsInSeconds = 1800; //Default minimum session length of 30 minutes

    protected override bool DestroyGameObject => true;

    protected override void Initialize()
    {
        AppsFlyer.setAppsFlyerKey(appsFlyerKey);
        // Both flags follow the build type, so development builds run in sandbox with debug on and
        // release builds turn both off.
        AppsFlyer.setIsDebug(Debug.isDebugBuild);
        AppsFlyer.setIsSandbox(Debug.isDebugBuild);
        
        var userId = TorvaRa.Networking.UserIdentification.MKUserID.GetCurrentOrCachedUserId();
        // The customer ID is set only when a current or cached user ID exists; otherwise AppsFlyer
        // runs without one.
        if (!string.IsNullOrEmpty(userId))
        {
            AppsFlyer.setCustomerUserID(userId);
        }
        
        AppsFlyer.setMinTimeBetweenSessions(minimumTimeBetweenSessionsInSeconds); // Overrides the default setting for minimum time between sessions

        if (androidPublicKey.Equals(string.Empty))
        {
            Log("[Android] No public key found, receipt validation won't work.");
        }

        AppsFlyer.setAppID(Application.identifier);
        AppsFlyer.loadConversionData("AppsFlyerController");
        AppsFlyer.createValidateInAppListener(appsFlyerTrackerCallbacks, "onInAppBillingSuccess",
            "onInAppBillingFailure");
        // init runs after every setter and listener registration, so the SDK starts with them
        // already in place.
        AppsFlyer.init(appsFlyerKey, appsFlyerTrackerCallbacks);
    }

    public void OnProcessPurchase(PurchaseEventArgs purchaseEventArgs)
    {
        // Revenue is the store's localized price string, not a parsed number.
        var localizedPrice = purchaseEventArgs.purchasedProduct.metadata.localizedPriceString;
        var isoCurrencyCode = purchaseEventArgs.purchasedProduct.metadata.isoCurrencyCode;
        var id = purchaseEventArgs.purchasedProduct.definition.storeSpecificId;
        // Holds the store ID, which is merged into the purchase event and also passed to
        // validateReceipt as extra data.
        var eventArgs = new Dictionary<string, string>();
        eventArgs.Add("store_specific_id", id);
        
        var configuration = new Dictionary<string, string>();
        configuration.Add(AFInAppEvents.CURRENCY, isoCurrencyCode);
        configuration.Add(AFInAppEvents.REVENUE, localizedPrice);
        configuration.Add(AFInAppEvents.QUANTITY, "1");
        configuration.AddCollection(eventArgs, false);
        
        AppsFlyer.trackRichEvent(AFInAppEvents.PURCHASE, configuration);
        
        // validateReceipt:publicKey:value:signature:developerPayload:
        var dict = (Dictionary<string, object>) UnityEngine.Purchasing.MiniJson.JsonDecode(purchaseEventArgs.purchasedProduct.receipt);
        // If the receipt is not JSON, the method stops here; the purchase event has already been
        // sent, but no validation happens.
        if (dict == null)
        {
            return;
        }

        var payload = (string) dict["Payload"];
        // On Android the Payload is itself a JSON string holding the purchase data and its
        // signature, so it is decoded a second time.
        var paydict = (Dictionary<string, object>) UnityEngine.Purchasing.MiniJson.JsonDecode(payload);
        if (paydict == null)
        {
            return;
        }

        var json = (string) paydict["json"];
        var signature = (string) paydict["signature"];

        Log("[Device: Android] Validating receipt... \nPayload: " + json + "\nSignature: " + signature);
        // The result comes back through onInAppBillingSuccess or onInAppBillingFailure on the
        // callback GameObject.
        AppsFlyer.validateReceipt(androidPublicKey, json, signature, localizedPrice, isoCurrencyCode, eventArgs);
    }

    private void Update()
    {
    }

    public void RegisterUninstallToken(string token)
    {
    }

    private void Log(object message)
    {
        // Messages are dropped unless EnableDebug is set.
        if (EnableDebug)
        {
            Debug.Log("[AppsFlyer] - " + message);
        }
    }
}

/*
 * Connects to Tenjin when the scene starts, applying the GDPR consent saved in earlier sessions
 * before Connect, and shows a GDPR panel if the prompt was never marked as shown. Consent is kept
 * in two ObservablePrefBool prefs; OptIn and OptOut set the pref, save prefs, then pass the choice
 * to Tenjin. The static OnProcessPurchase decodes a Unity IAP receipt, takes the json and
 * signature from its Payload, and reports a one-unit Android transaction. Tenjin is connected
 * again each time the app resumes from pause.
 */
using Facebook.Unity;
using TorvaRa;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class TenjinInitializer : MonoBehaviour {

    /// <summary>
    /// Assigned in Awake, so the last instance to wake becomes the shared one.
    /// </summary>
    public static TenjinInitializer Instance { get; private set; }

    public ObservablePrefBool GdprOptedIn { get { return gdprOptedIn; } }

    ObservablePrefBool gdprShown;
    const string gdprShownPref = "GDPR_Shown";

    ObservablePrefBool gdprOptedIn;
    const string gdprOptedInPref = "GDPR_OptedIn";

    BaseTenjin tenjinInstance;
    /// <summary>
    /// Used by every Tenjin.getInstance call in this file and in the analytics module.
    /// </summary>
    public static string TENJIN_API_KEY = "YOUR_TENJIN_API_KEY";

    void Awake()
    {
        Instance = this;
    }

    void Start() {

        gdprShown = new ObservablePrefBool(gdprShownPref, false);
        gdprOptedIn = new ObservablePrefBool(gdprOptedInPref, false);

        MKLog.Log("[Tenjin] Initializing Tenjin Manager.");

        tenjinInstance = Tenjin.getInstance(TENJIN_API_KEY);

        // On first run both prefs default to false, so the session starts opted out and the GDPR
        // panel is queued.
        if (gdprOptedIn)
            OptIn();
        else
            OptOut();

        tenjinInstance.Connect();//#GDPR #Preempt

        //  #GDPR Only present if not prompted yet
        if (!gdprShown)
            StartCoroutine(ShowGDPR());
    }

    IEnumerator ShowGDPR()
    {
        // The wait uses real time, so it still ends when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(.1f);
        PanelManager.Instance.ShowPanel(typeof(GDPRPanel), false);
    }

    /// <summary>
    /// Start must have run first, because gdprOptedIn and tenjinInstance are created there.
    /// </summary>
    public void OptIn()
    {
        gdprOptedIn.Value = true;
        MKPlayerPrefs.Save(true);
        tenjinInstance.OptIn();
        MKLog.Log("Tenjin's GDPR - User opted in", "orange");
    }

    public void OptOut()
    {
        gdprOptedIn.Value = false;
        MKPlayerPrefs.Save(true);
        tenjinInstance.OptOut();
        MKLog.Log("Tenjin's GDPR - User opted out", "orange");
    }

    /// <summary>
    /// Once this is true, later starts skip the GDPR panel.
    /// </summary>
    public void GdprPromptShown()
    {
        gdprShown.Value = true;
    }

    public static void OnProcessPurchase(PurchaseEventArgs purchaseEventArgs)
    {
        MKLog.Log("[Tenjin] OnProcessPurchase called in Tenjin Manager");

        string localizedPriceString = purchaseEventArgs.purchasedProduct.metadata.localizedPriceString; //#Transaction
        string isoCurrencyCode = purchaseEventArgs.purchasedProduct.metadata.isoCurrencyCode; //#Transaction
        string storeSpecificId = purchaseEventArgs.purchasedProduct.definition.storeSpecificId; //#Transaction
        var cpDetail = new Dictionary<string, string>();
        cpDetail.Add("store_specific_id", storeSpecificId);

        // The receipt must decode to a JSON object with a Payload string; if the decode yields
        // null, the error is logged and no transaction is sent.
        Dictionary<string, object> wrapper = (Dictionary<string, object>)MiniJson.JsonDecode(purchaseEventArgs.purchasedProduct.receipt);
        if (wrapper == null)
        {
            Debug.LogError("[Tenjin] Wrapper was null.");
            return;
        }
        string payload = (string)wrapper["Payload"];
        string productId = purchaseEventArgs.purchasedProduct.definition.id;
        double localPriceDouble = 0;
        // If parsing fails, the price stays 0; for example, "$0.99" fails with default number
        // styles because of the currency symbol, so UnitPrice 0 is reported.
        double.TryParse(localizedPriceString, out localPriceDouble);
        // Payload is itself JSON, and its json and signature fields become the Receipt and
        // Signature sent to Tenjin, with quantity 1.
        Dictionary<string, object> androidWrapper = (Dictionary<string, object>)MiniJson.JsonDecode(payload);
        string json = (string)androidWrapper["json"];
        string signature = (string)androidWrapper["signature"];
        MKLog.Log("[Tenjin] [Device: Android] Validating receipt... \nPayload: " + json + "\nSignature: " + signature);
        CompletedAndroidPurchase(productId, isoCurrencyCode, 1, localPriceDouble, json, signature);
    }

    private static void CompletedIosPurchase(string ProductId, string CurrencyCode, int Quantity, double UnitPrice, string TransactionId, string Receipt)
    {
        MKLog.Log("[Tenjin] CompletedIosPurchase. ProductId: " + ProductId + " Receipt: " + Receipt);
        Tenjin.getInstance(TENJIN_API_KEY).Transaction(ProductId, CurrencyCode, Quantity, UnitPrice, TransactionId, Receipt, null);
    }

    private static void CompletedAndroidPurchase(string ProductId, string CurrencyCode, int Quantity, double UnitPrice, string Receipt, string Signature)
    {
        MKLog.Log("[Tenjin] CompletedAndroidPurchase. ProductId: " + ProductId + " Receipt: " + Receipt + " Signature: " + Signature);
        Tenjin.getInstance(TENJIN_API_KEY).Transaction(ProductId, CurrencyCode, Quantity, UnitPrice, null, Receipt, Signature);
    }

    void OnApplicationPause(bool pauseStatus)
    { 
        // Reconnects only on resume (pauseStatus false), not when the app goes into pause.
        if (pauseStatus == false)
        {
            MKLog.Log("[Tenjin] Reconnecting after resume.");
            Tenjin.getInstance(TENJIN_API_KEY).Connect();//#Preempt
        }
    }
}

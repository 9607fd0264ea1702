/*
 * Bridges game code and Unity IAP through static state. IAPItems register with AddItem, and the
 * first ReadyAndProcessPendingPurchases call builds the store configuration from them and starts
 * UnityPurchasing with the nested StoreListener. Store callbacks come back through that listener:
 * it sets the controller, then either holds each purchase as pending or passes it to Deliver.
 * Deliver and Failed send each outcome first to the registered IPurchaseEventsListeners, then to
 * the per-item callbacks that PurchaseItem stored, and remove both callbacks of that item.
 * Non-consumable ownership goes to MKPlayerPrefs, and a restore counts the purchases delivered
 * between RestorePurchases and the store's restore callback.
 */
using System;
using System.Collections.Generic;
using TorvaRa.Networking;
using UnityEngine;
using UnityEngine.Purchasing;

namespace TorvaRa
{
    /// <summary>
    /// Game-side front of Unity IAP. The store is initialised with every loaded IAPItem once the
    /// game says it is ready; purchases reach the registered listeners by friendlyID, and each
    /// receipt is sent to the server for validation and attribution.
    /// </summary>
    public static class MKIAPManager
    {
        /// <summary>
        /// The item id is appended to this prefix, so for example "noads" is kept under
        /// MKIAP_Purchased_noads.
        /// </summary>
        private const string PurchasedPrefPrefix = "MKIAP_Purchased_";
        private const string UnknownPrice = "...";

        private static readonly List<IAPItem> items = new List<IAPItem>();
        private static readonly List<IPurchaseEventsListener> listeners = new List<IPurchaseEventsListener>();
        /// <summary>
        /// Holds purchases the store handed over while ProcessPurchase answered Pending;
        /// ReadyAndProcessPendingPurchases delivers and confirms them.
        /// </summary>
        private static readonly List<PurchaseEventArgs> pendingPurchases = new List<PurchaseEventArgs>();
        /// <summary>
        /// Keyed by item id, so a second PurchaseItem for the same id before an outcome replaces
        /// the earlier callbacks; Deliver and Failed remove both entries of an id together.
        /// </summary>
        private static readonly Dictionary<string, Action<string>> successCallbacks = new Dictionary<string, Action<string>>();
        private static readonly Dictionary<string, Action<string>> failureCallbacks = new Dictionary<string, Action<string>>();

        private static readonly StoreListener storeListener = new StoreListener();
        private static IStoreController controller;
        private static IExtensionProvider extensions;
        /// <summary>
        /// Set from Initialize until either store callback arrives, so repeated calls start
        /// UnityPurchasing only once; a failed initialisation clears it so a later call can try
        /// again.
        /// </summary>
        private static bool initializing;
        /// <summary>
        /// Becomes true once the game calls ReadyAndProcessPendingPurchases; until then
        /// ProcessPurchase holds every purchase.
        /// </summary>
        private static bool ready;
        /// <summary>
        /// True between RestorePurchases and Restored; while it is set, each Deliver adds one to
        /// restoreCount.
        /// </summary>
        private static bool restoring;
        private static int restoreCount;

        /// <summary>
        /// Back to a store that is not initialised, as on a fresh start of the player.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetState()
        {
            listeners.Clear();
            pendingPurchases.Clear();
            successCallbacks.Clear();
            failureCallbacks.Clear();
            // Registered items survive the reset, apart from null or destroyed entries; everything
            // tied to a store session is dropped.
            items.RemoveAll(item => item == null);
            controller = null;
            extensions = null;
            initializing = false;
            ready = false;
            restoring = false;
            restoreCount = 0;
        }

        internal static void AddItem(IAPItem item)
        {
            if (!items.Contains(item))
            {
                items.Add(item);
            }
        }

        public static void RegisterListener(IPurchaseEventsListener listener)
        {
            // A listener is registered once, however often this is called.
            if (!listeners.Contains(listener))
            {
                listeners.Add(listener);
            }
        }

        public static void UnregisterListener(IPurchaseEventsListener listener)
        {
            listeners.Remove(listener);
        }

        /// <summary>
        /// Purchases the store hands over before this call (replayed at start) are held until the
        /// listeners are in place, then granted. Initialises the store on the first call.
        /// </summary>
        public static void ReadyAndProcessPendingPurchases()
        {
            // Set before Initialize so that OnInitialized sees it and calls back in here to flush
            // what the store replayed during start.
            ready = true;

            if (controller == null)
            {
                Initialize();
                return;
            }

            // Copied and cleared first, so a purchase added to pendingPurchases while these are
            // delivered waits for the next call instead of changing the list being walked.
            List<PurchaseEventArgs> purchases = new List<PurchaseEventArgs>(pendingPurchases);
            pendingPurchases.Clear();
            foreach (PurchaseEventArgs purchase in purchases)
            {
                Deliver(purchase);
                // Confirmed only after Deliver has granted it, which ends the Pending state that
                // ProcessPurchase returned.
                controller.ConfirmPendingPurchase(purchase.purchasedProduct);
            }
        }

        /// <summary>
        /// onSuccess and onFailure run after the listeners; onFailure gets the failure reason.
        /// </summary>
        public static void PurchaseItem(string itemId, Action<string> onSuccess, Action<string> onFailure = null, string developerPayload = "", bool logPurchase = true)
        {
            if (logPurchase)
            {
                MKLog.Log("[MKIAPManager] Purchasing " + itemId);
            }

            // Listeners are walked over a copy so one may register or unregister during its
            // callback; the same holds in each listener loop below.
            foreach (IPurchaseEventsListener listener in listeners.ToArray())
            {
                listener.OnPurchaseStart(itemId);
            }

            if (controller == null)
            {
                // Without a store, the failure callback is stored only so that Failed can find,
                // call and remove it at once, with the reason PurchasingUnavailable.
                failureCallbacks[itemId] = onFailure;
                Failed(itemId, PurchaseFailureReason.PurchasingUnavailable);
                return;
            }

            successCallbacks[itemId] = onSuccess;
            failureCallbacks[itemId] = onFailure;

            if (string.IsNullOrEmpty(developerPayload))
            {
                controller.InitiatePurchase(itemId);
            }
            else
            {
                controller.InitiatePurchase(itemId, developerPayload);
            }
        }

        /// <summary>
        /// Only non-consumables are ever owned; their ownership is kept in the prefs.
        /// </summary>
        public static bool HasPurchasedItem(string itemId)
        {
            return MKPlayerPrefs.GetBool(PurchasedPrefPrefix + itemId, false);
        }

        /// <summary>
        /// The store's localised price; while it is not known, a placeholder or nothing.
        /// </summary>
        public static string GetPriceForItem(string itemId, bool showPlaceholder = true)
        {
            Product product = controller != null ? controller.products.WithID(itemId) : null;
            // Before initialisation or for an unknown id, the result is "..." or, with
            // showPlaceholder false, an empty string.
            if (product == null || product.metadata == null || string.IsNullOrEmpty(product.metadata.localizedPriceString))
            {
                return showPlaceholder ? UnknownPrice : string.Empty;
            }

            return product.metadata.localizedPriceString;
        }

        public static void RestorePurchases()
        {
            foreach (IPurchaseEventsListener listener in listeners.ToArray())
            {
                listener.OnRestoreStart();
            }

            // Restores go through the Apple extension only; where there is none, listeners hear at
            // once of a failed restore, with the current restoreCount.
            IAppleExtensions apple = extensions != null ? extensions.GetExtension<IAppleExtensions>() : null;
            if (apple == null)
            {
                Restored(false);
                return;
            }

            restoring = true;
            // Reset before the request so the count passed to Restored covers only purchases
            // delivered during this restore.
            restoreCount = 0;
            apple.RestoreTransactions(Restored);
        }

        private static void Initialize()
        {
            if (initializing)
            {
                return;
            }

            initializing = true;
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (IAPItem item in items)
            {
                // Items that are null or have no friendlyID are left out; friendlyID is the
                // product id that PurchaseItem and the listeners use.
                if (item != null && !string.IsNullOrEmpty(item.friendlyID))
                {
                    builder.AddProduct(item.friendlyID, item.ProductType);
                }
            }

            // This call is asynchronous: the outcome arrives in storeListener's OnInitialized or
            // OnInitializeFailed.
            UnityPurchasing.Initialize(storeListener, builder);
        }

        private static void Restored(bool success)
        {
            restoring = false;
            foreach (IPurchaseEventsListener listener in listeners.ToArray())
            {
                listener.OnPurchasesRestored(success, restoreCount);
            }
        }

        /// <summary>
        /// The grant does not wait for the server: validation only decides what is reported to
        /// Tenjin and AppsFlyer.
        /// </summary>
        private static void Deliver(PurchaseEventArgs purchase)
        {
            Product product = purchase.purchasedProduct;
            string itemId = product.definition.id;

            // Consumables leave no ownership flag; anything else is marked owned before the
            // receipt check has answered.
            if (product.definition.type != ProductType.Consumable)
            {
                MKPlayerPrefs.SetBool(PurchasedPrefPrefix + itemId, true);
            }

            if (restoring)
            {
                restoreCount++;
            }

            // The callback can run after Deliver returns; verified gates the Tenjin report and
            // validateWithAppsFlyer the AppsFlyer one, each on its own.
            MKReceiptValidation.VerifyReceipt(purchase, (verified, validateWithAppsFlyer) =>
            {
                MKLog.Log("[MKIAPManager] Receipt of " + itemId + (verified ? " verified" : " not verified"));
                if (verified)
                {
                    TenjinInitializer.OnProcessPurchase(purchase);
                }

                if (validateWithAppsFlyer && AppsFlyerController.Instance != null)
                {
                    AppsFlyerController.Instance.OnProcessPurchase(purchase);
                }
            });

            foreach (IPurchaseEventsListener listener in listeners.ToArray())
            {
                listener.OnPurchaseSuccess(itemId);
            }

            Action<string> onSuccess;
            // Only purchases started through PurchaseItem have a callback; replayed or restored
            // purchases reach just the listeners.
            if (successCallbacks.TryGetValue(itemId, out onSuccess))
            {
                successCallbacks.Remove(itemId);
                failureCallbacks.Remove(itemId);
                if (onSuccess != null)
                {
                    onSuccess(itemId);
                }
            }
        }

        private static void Failed(string itemId, PurchaseFailureReason reason)
        {
            foreach (IPurchaseEventsListener listener in listeners.ToArray())
            {
                listener.OnPurchaseFailure(itemId, reason);
            }

            Action<string> onFailure;
            // A null id comes from OnPurchaseFailed with no product; listeners still hear of the
            // failure, but no callback can match it.
            if (itemId != null && failureCallbacks.TryGetValue(itemId, out onFailure))
            {
                successCallbacks.Remove(itemId);
                failureCallbacks.Remove(itemId);
                if (onFailure != null)
                {
                    onFailure(reason.ToString());
                }
            }
        }

        private class StoreListener : IStoreListener
        {
            public void OnInitialized(IStoreController storeController, IExtensionProvider extensionProvider)
            {
                initializing = false;
                // controller is set before the listeners are told, so they can already read prices
                // in OnPurchasesInitialized.
                controller = storeController;
                extensions = extensionProvider;

                foreach (IPurchaseEventsListener listener in listeners.ToArray())
                {
                    listener.OnPurchasesInitialized();
                }

                if (ready)
                {
                    // If the game became ready while the store was starting, this second entry now
                    // finds a controller and delivers the held purchases.
                    ReadyAndProcessPendingPurchases();
                }
            }

            public void OnInitializeFailed(InitializationFailureReason error)
            {
                // controller stays null here, so a later ReadyAndProcessPendingPurchases call runs
                // Initialize again.
                initializing = false;
                MKLog.LogError("[MKIAPManager] Store initialisation failed: " + error);
            }

            /// <summary>
            /// Kept pending until the game is ready and listening, so nothing bought is lost.
            /// </summary>
            public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
            {
                // A purchase is also held when no listener is registered, so OnPurchaseSuccess is
                // never sent to an empty list.
                if (!ready || listeners.Count == 0)
                {
                    pendingPurchases.Add(e);
                    return PurchaseProcessingResult.Pending;
                }

                Deliver(e);
                return PurchaseProcessingResult.Complete;
            }

            public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
            {
                Failed(product != null ? product.definition.id : null, reason);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using UnityEngine;

namespace TorvaRa.Networking
{
    /// <summary>
    /// Gift cache in PlayerPrefs: the last fetched collection plus IDs removed locally, so removals
    /// hold even when the server still returns those gifts.
    /// </summary>
    public static class MKGifts
    {
        public delegate void GiftsDelegate(MKGiftCollection gifts);

        private const string CACHED_GIFTS_KEY = "MKNet_Gifts_Cache";
        private const string CACHED_REMOVAL_KEY = "MKNet_Gifts_Removal";

        /// <summary>
        /// Send a single gift to 1 or more users.
        /// </summary>
        /// <param name="gift">The gift to send.</param>
        /// <param name="onComplete">Delegate to call once request completes.</param>
        public static void SendGift(MKRequestSendGifts.Gift gift, SuccessFailDelegate onComplete = null)
        {
            SendGifts(new MKRequestSendGifts.Gift[] { gift }, onComplete);
        }

        /// <summary>
        /// Send one or more gifts to 1 or more users.
        /// </summary>
        /// <param name="gifts">The gifts to send.</param>
        /// <param name="onComplete">Delegate to call once request completes.</param>
        public static void SendGifts(MKRequestSendGifts.Gift[] gifts, SuccessFailDelegate onComplete = null)
        {
            // Validation fails the whole batch on the first bad gift, and no request is sent.
            if (gifts == null || gifts.Length == 0)
            {
                MKNetLog.Error("Must specify one or more gifts.", MKNetLogSettings.Instance.Gifts);
                if (onComplete != null) onComplete(false);
                return;
            }

            // Validate
            for (int i = 0; i < gifts.Length; i++)
            {
                if (String.IsNullOrEmpty(gifts[i].json))
                {
                    MKNetLog.Error("Cannot post gifts with null or empty json strings.", MKNetLogSettings.Instance.Gifts);
                    if (onComplete != null) onComplete(false);
                    return;
                }

                if (gifts[i].targetUser == null)
                {
                    MKNetLog.Error("Gift targetUser cannot be null.", MKNetLogSettings.Instance.Gifts);
                    if (onComplete != null) onComplete(false);
                    return;
                }
            }

            // Build request
            MKRequestSendGifts request = new MKRequestSendGifts();
            request.gifts = gifts;

            // Gifts share one endpoint for send, get and remove, told apart by the request type.
            MKNet.SendPostRequest("gift", null, request, result =>
            {
                if (result.IsError)
                {
                    MKNetLog.Error("Post Failed: " + result.error, MKNetLogSettings.Instance.Gifts);
                }

                if (onComplete != null) onComplete(!result.IsError);
            });
        }

        /// <summary>
        /// Retrieves the current gift collection for the current user.
        /// On failure, returns the last known gift collection cached on the device.
        /// </summary>
        /// <param name="deleteOnGet">If true, gifts will be deleted from server on get.</param>
        /// <param name="onComplete">Callback once gift collection returns.</param>
        public static void GetGifts(bool deleteOnGet, GiftsDelegate onComplete)
        {
            // With no current user this falls back to the cache. It runs before the null check on
            // onComplete, so a null callback is simply skipped here.
            if (TorvaRa.Networking.UserIdentification.MKUserID.CurrentUser == null)
            {
                MKNetLog.Error("Unable to request gifts when MKUserID.CurrentUser is null, using cached response if present.", MKNetLogSettings.Instance.Gifts);
                if (onComplete != null) onComplete(GetCachedGifts());
                return;
            }

            if (onComplete == null)
            {
                MKNetLog.Error("Must specify a gift delegate callback.", MKNetLogSettings.Instance.Gifts);
                return;
            }
            
            // Build request
            MKRequestGetGifts request = new MKRequestGetGifts();
            request.removeReceivedOnGet = deleteOnGet;

            MKNet.SendPostRequest("gift", null, request, result =>
            {
                if (result.IsError)
                {
                    MKNetLog.Error("Error: " + result.error, MKNetLogSettings.Instance.Gifts);
                    onComplete(GetCachedGifts());
                    return;
                }

                // An empty response body returns an empty collection and leaves the cache
                // untouched.
                MKGiftCollection gifts = new MKGiftCollection() { received = new List<MKGift>(), sent = new List<MKGift>() };
                if (!String.IsNullOrEmpty(result.json))
                {
                    gifts = JsonConvert.DeserializeObject<MKGiftCollection>(result.json);

                    // Check if there were any occasions where the server returned the gift before PlayerPrefs
                    // reported it as removed.  If so, remove it from the list of gifts before caching/returning
                    // it to the caller.
                    List<int> cachedRemovalIds = GetCachedRemovalIds();
                    // Drops every received gift whose ID is in the local removal list. For
                    // example, removals [4, 9] and received IDs [3, 4, 9] leave only [3].
                    foreach (int id in cachedRemovalIds)
                    {
                        for (int i = gifts.received.Count - 1; i >= 0; i--)
                        {
                            if (gifts.received[i].id == id) gifts.received.RemoveAt(i);
                        }
                    }

                    // Now that the cache removal IDs are checked and removed from the object, if any, delete
                    // the cache removal IDs.
                    if (deleteOnGet) PlayerPrefs.DeleteKey(CACHED_REMOVAL_KEY);

                    // Update the cached object
                    PlayerPrefs.SetString(CACHED_GIFTS_KEY, JsonConvert.SerializeObject(gifts));
                    // The cache is written only after filtering, so cached data never brings back
                    // removed gifts.
                    PlayerPrefs.Save();
                }

                onComplete(gifts);
            });
        }

        /// <summary>
        /// Removes a gift
        /// </summary>
        /// <param name="id">The ID of the gift.</param>
        /// <param name="onComplete">Method called once removal completes.</param>
        public static void RemoveGift(int id, SuccessFailDelegate onComplete = null)
        {
            RemoveGifts(new int[] { id }, onComplete);
        }

        /// <summary>
        /// Requests removal of gifts with the specified ID(s).
        /// </summary>
        /// <param name="ids">The IDs.</param>
        /// <param name="onComplete">The onComplete.</param>
        public static void RemoveGifts(int[] ids, SuccessFailDelegate onComplete = null)
        {
            if (ids == null || ids.Length == 0)
            {
                MKNetLog.Error("Must specify one or more id values.", MKNetLogSettings.Instance.Gifts);
                if (onComplete != null) onComplete(false);
                return;
            }

            // Remove from cache regardless of success/fail.
            AddIdToRemoveCache(ids);

            // Build request
            MKRequestRemoveGifts request = new MKRequestRemoveGifts();
            // The IDs are already in the removal cache before the request goes out, so a failed
            // request still hides these gifts locally until the server confirms removal.
            request.giftIds = new List<int>(ids);

            MKNet.SendPostRequest("gift", null, request, result =>
            {
                if (result.IsError)
                {
                    MKNetLog.Error("Delete Failed: " + result.error, MKNetLogSettings.Instance.Gifts);
                }

                // Runs even when IsError is set: IDs the server reports in the body are cleared
                // from the removal cache, and unconfirmed IDs stay in it.
                if (!String.IsNullOrEmpty(result.json))
                {
                    // Optionally can be used to update the cached removal IDs.
                    RemoveIdsFromRemovalCache(JsonConvert.DeserializeObject<int[]>(result.json));
                }

                if (onComplete != null) onComplete(!result.IsError);
            });
        }

        /// <summary>
        /// Add one or more ids to the MKNet_Gifts_Removal PlayerPrefs cache as a json
        /// serialized array of integers.
        /// </summary>
        /// <param name="ids">The id(s) to remove from cached gifts.</param>
        private static void AddIdToRemoveCache(int[] ids)
        {
            // Duplicates are skipped, so repeated removals of the same ID do not grow the list.
            if (ids == null || ids.Length == 0) return;

            List<int> cachedRemovalIds = GetCachedRemovalIds();
            MKGiftCollection cachedGifts = GetCachedGifts();

            bool saveChanges = false;
            foreach (int id in ids)
            {
                // Add id to cached removal json if it's not already present.
                if (!cachedRemovalIds.Contains(id))
                {
                    cachedRemovalIds.Add(id);
                    saveChanges = true;
                }

                // Remove id from the cached gift collection if present locally (on success it won't be)
                for (int c = cachedGifts.received.Count - 1; c >= 0; c--)
                {
                    if (cachedGifts.received[c].id == id)
                    {
                        cachedGifts.received.RemoveAt(c);
                        saveChanges = true;
                    }
                }
            }

            // If anything changed, update the cache
            if (saveChanges)
            {
                PlayerPrefs.SetString(CACHED_GIFTS_KEY, JsonConvert.SerializeObject(cachedGifts));
                PlayerPrefs.SetString(CACHED_REMOVAL_KEY, JsonConvert.SerializeObject(cachedRemovalIds));
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Remove the specified list of ids from the cache.
        /// </summary>
        /// <param name="ids">Array of ids to be removed</param>
        private static void RemoveIdsFromRemovalCache(int[] ids)
        {
            // IDs not present are ignored. List.Remove deletes one occurrence, which is enough
            // because adds never create duplicates.
            if (ids == null || ids.Length == 0) return;

            List<int> cachedRemovalIds = GetCachedRemovalIds();

            bool saveChanges = false;
            foreach (int id in ids)
            {
                if (cachedRemovalIds.Contains(id))
                {
                    cachedRemovalIds.Remove(id);
                    saveChanges = true;
                }
            }

            if (saveChanges)
            {
                PlayerPrefs.SetString(CACHED_REMOVAL_KEY, JsonConvert.SerializeObject(cachedRemovalIds));
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Returns the cached removal IDs from PlayerPrefs
        /// </summary>
        /// <returns></returns>
        private static List<int> GetCachedRemovalIds()
        {
            List<int> cachedRemovals = new List<int>();

            // Check for cached removals
            string cacheJson = PlayerPrefs.GetString(CACHED_REMOVAL_KEY, String.Empty);
            // A missing key gives an empty list. Stored JSON that cannot be parsed throws here.
            if (!String.IsNullOrEmpty(cacheJson))
            {
                cachedRemovals = JsonConvert.DeserializeObject<List<int>>(cacheJson);
            }

            return cachedRemovals;
        }

        /// <summary>
        /// Returns the last known cached gift collection, or an empty one if the player has no
        /// cached gift collection.
        /// </summary>
        /// <returns></returns>
        private static MKGiftCollection GetCachedGifts()
        {
            MKGiftCollection cachedGifts = new MKGiftCollection()
            {
                received = new List<MKGift>(), sent = new List<MKGift>()
            };

            string cacheJson = PlayerPrefs.GetString(CACHED_GIFTS_KEY, String.Empty);
            
            if (!String.IsNullOrEmpty(cacheJson))
            {
                // A stored literal null would give a null collection, and callers index into
                // received without checking.
                cachedGifts = JsonConvert.DeserializeObject<MKGiftCollection>(cacheJson);
            }

            return cachedGifts;
        }
    }
}

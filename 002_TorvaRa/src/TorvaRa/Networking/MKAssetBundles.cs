/*
 * Keeps a server manifest of asset bundles and loads bundles through tickets. Initialize first
 * loads any cached manifest from prefs, then requests a fresh one and caches it on success. It
 * reports success only if some manifest data exists, moving the state from Uninitialized through
 * Initializing to Ready. CreateBundleTicket needs the Ready state and returns a ticket wrapping
 * either an already loaded bundle or a web request for the versioned URL. Calling Load on the
 * ticket lets its onComplete pick a PostLoadAction, which either registers the bundle in the
 * shared loadedBundles dictionary or unloads it.
 */
using TorvaRa.Networking.AssetBundles;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;


namespace TorvaRa.Networking
{
	public static class MKAssetBundles
	{
		const string CACHED_MANIFEST_KEY = "MKNet_BundleManifest";
		/// <summary>
		/// Created lazily by the first Initialize, so UnloadBundle, UnloadAllBundles and
		/// IsBundleLoaded check it for null.
		/// </summary>
		static Dictionary<string, AssetBundle> loadedBundles;

		/// <summary>
		/// Data stays null until a manifest is read from prefs or cached from a server response.
		/// </summary>
		static JsonCachable<MKBundleManifest> manifest = new JsonCachable<MKBundleManifest>(CACHED_MANIFEST_KEY);
		static State currentState = State.Uninitialized;
		/// <summary>
		/// Only one pending callback is held; a later Initialize call replaces it, and
		/// CompleteInitialization clears it after calling it.
		/// </summary>
		static SuccessFailDelegate onInitializeComplete = null;
		
		public static State CurrentState { get { return currentState; } }
		public static AssetBundle[] LoadedBundles { get { return loadedBundles.Values.ToArray(); } }

		/// <summary>
		/// When already Ready and not forced, this completes at once from the existing manifest;
		/// while Initializing it only swaps in the new callback, which the request in flight will
		/// call.
		/// </summary>
		public static void Initialize(SuccessFailDelegate onInitializeComplete, bool forceReinit = false)
		{
			MKAssetBundles.onInitializeComplete = onInitializeComplete;

			if (currentState == State.Uninitialized || forceReinit)
			{
				currentState = State.Initializing;
				if (loadedBundles == null)
					loadedBundles = new Dictionary<string, AssetBundle>();

				// Loading the cached manifest first lets a failed request still fall back to it.
				manifest.TryLoadFromPrefs();

				MKNet.SendPostRequest(
					"assetbundle",
					null,
					new MKRequestBundleManifest(),
					(result) =>
					{
						if (result.IsError)
						{
							MKNetLog.Error("Failed to acquire manifest, will load cached if available.", MKNetLogSettings.Instance.AssetBundles);
						}
						else
						{
							MKNetLog.Info("Acquired Manifest.", MKNetLogSettings.Instance.AssetBundles);
							manifest.TryCacheToPrefs(result.json);
						}

						// Runs on both paths, so success depends only on whether fresh or cached
						// manifest data is present.
						CompleteInitialization();
					}
				);
			}
			else if (currentState != State.Initializing)
			{
				CompleteInitialization();
			}
		}

		private static void CompleteInitialization()
		{
			if (manifest.Data == null)
			{
				// Resetting to Uninitialized makes the next Initialize call retry the request.
				currentState = State.Uninitialized;
				onInitializeComplete(false);
			}
			else
			{
				currentState = State.Ready;
				onInitializeComplete(true);
			}
			onInitializeComplete = null;
		}

		/// <summary>
		/// Receives whether the bundle loaded and returns what Finalize should do with it.
		/// </summary>
		public delegate PostLoadAction PostLoadActionDelegate(bool loadSuccess);

		public static void UnloadBundle(string bundleName, bool includeAllObjects)
		{
			if(loadedBundles != null && loadedBundles.ContainsKey(bundleName))
			{
				// includeAllObjects is passed to AssetBundle.Unload; true also destroys objects
				// already loaded from the bundle.
				loadedBundles[bundleName].Unload(includeAllObjects);
				loadedBundles.Remove(bundleName);
			}
		}

		public static void UnloadAllBundles(bool includeAllObjects)
		{
			if (loadedBundles != null)
			{
				foreach (var k in loadedBundles.Keys)
				{
					loadedBundles[k].Unload(includeAllObjects);
				}
				loadedBundles.Clear();
			}
		}

		/// <summary>
		/// Works in one of two modes, wrapping either a pending UnityWebRequest or an already
		/// loaded bundle; onComplete must be set before Load to take effect.
		/// </summary>
		public class BundleTicket
		{
			public string BundleName { get; private set; }
			UnityWebRequest request;
			public AssetBundle Bundle { get; private set; }
			public PostLoadActionDelegate onComplete;

			/// <summary>
			/// Without a request, progress is 1 if a bundle is held and 0 otherwise.
			/// </summary>
			public float Progress { get { return request == null ? (Bundle == null ? 0.0f : 1.0f) : request.downloadProgress; } }
			public string Error { get { return request == null ? null : request.error; } }

			internal BundleTicket(string bundleName, UnityWebRequest request)
			{
				this.request = request;
				this.BundleName = bundleName;
			}

			internal BundleTicket(string bundleName, AssetBundle bundle)
			{
				this.Bundle = bundle;
				this.BundleName = bundleName;
			}

			void OnRequestComplete(UnityEngine.AsyncOperation asyncOp)
			{
				// On a network or HTTP error Bundle stays null, so onComplete receives false.
				if(!request.isNetworkError && !request.isHttpError)
				{
					Bundle = (request.downloadHandler as DownloadHandlerAssetBundle).assetBundle;
				}

				ProcessOnComplete();
			}

			public void Load()
			{
				if (request != null)
				{
					(request.SendWebRequest()).completed += OnRequestComplete;
				}
				else
				{
					// Tickets for already loaded bundles have no request, so the callback runs
					// synchronously inside Load.
					ProcessOnComplete();
				}
			}

			private void ProcessOnComplete()
			{
				if (onComplete != null)
				{
					Finalize(onComplete(Bundle != null));
				}
				else
				{
					// Without a callback, a loaded bundle is kept and registered.
					Finalize(PostLoadAction.KeepLoaded);
				}
			}

			public void Finalize(PostLoadAction action)
			{
				// Null if load unsuccessful before call
				if (Bundle != null)
				{
					switch (action)
					{
						case PostLoadAction.KeepLoaded:
							KeepBundleLoaded(BundleName, Bundle);
							break;

						case PostLoadAction.UnloadAllObjects:
						case PostLoadAction.Unload:
							// This also removes the name from loadedBundles, so unloading through
							// a ticket made for an already loaded bundle drops its registration
							// too.
							Bundle.Unload(action == PostLoadAction.UnloadAllObjects);
							loadedBundles.Remove(BundleName);
							Bundle = null;
							break;
					}
				}
				if (request != null)
				{
					// The request is disposed after every Finalize, failed loads included.
					request.Dispose();
				}
			}
		}

		public enum PostLoadAction
		{
			KeepLoaded,
			Unload,
			UnloadAllObjects
		}

		public enum State
		{
			Uninitialized,
			Initializing,
			Ready
		}

		private static void KeepBundleLoaded(string bundleName, AssetBundle bundle)
		{
			// A different bundle under the same name is unloaded with all its objects and
			// replaced; the same instance is left as is.
			if(loadedBundles.ContainsKey(bundleName))
			{
				if(loadedBundles[bundleName] != bundle)
				{
					loadedBundles[bundleName].Unload(true);
					loadedBundles[bundleName] = bundle;
				}
			}
			else
			{
				loadedBundles.Add(bundleName, bundle);
			}
		}

		public static bool IsBundleLoaded(string name)
		{
			return loadedBundles != null && loadedBundles.ContainsKey(name);
		}

		public static bool HasLatestVersionCached(string name)
		{
			if (manifest != null && manifest.Data.Contains(name))
				return HasLatestVersionCached(manifest.Data[name]);

			return false; // Not in manifest so no we don't
		}

		/// <summary>
		/// Names are appended to the given list without clearing it; entries count as out of date
		/// when Unity's cache lacks their manifest hash.
		/// </summary>
		public static List<string> GetAllBundlesToUpdate(List<string> fillList = null)
		{
			List<string> list = fillList == null ? new List<string>() : fillList;

			for (int i = 0; i < manifest.Data.Length; ++i)
			{
				if (!HasLatestVersionCached(manifest.Data[i]))
					list.Add(manifest.Data[i].bundle);
			}
			return list;
		}

		public static List<string> GetAllBundles(List<string> fillList = null)
		{
			List<string> list = fillList == null ? new List<string>() : fillList;

			for (int i = 0; i < manifest.Data.Length; ++i)
			{
				list.Add(manifest.Data[i].bundle);
			}
			return list;
		}

		public static System.DateTime GetBundleBuildDate(string bundle)
		{
			for (int i = 0; i < manifest.Data.Length; ++i)
			{
				if(manifest.Data[i].bundle == bundle)
				{
					return manifest.Data[i].buildTime;
				}
			}
			// MinValue signals a bundle name not found in the manifest.
			return System.DateTime.MinValue;
		}

		private static bool HasLatestVersionCached(MKBundleManifest.ManifestEntry manifestEntry)
		{
			return Caching.IsVersionCached(manifestEntry.bundle, Hash128.Parse(manifestEntry.hash));
		}

		private static string GetBundleURL(string bundleName)
		{
			// For example, server S, build version 7, platform P and bundle "ui" give
			// "S/v-7/P/ui".
			return $"{MKNetSettings.Instance.AssetBundleServer}/v-{manifest.Data.buildVersion}/{MKNetSettings.Instance.Platform}/{bundleName}";
		}

		private static BundleTicket LoadAssetBundle(MKBundleManifest.ManifestEntry manifestEntry)
		{
			if (string.IsNullOrEmpty(MKNetSettings.Instance.AssetBundleServer))
			{
				MKNetLog.Error("AssetBundleServer value not set on MKNetSettings.", MKNetLogSettings.Instance.AssetBundles);
				return null;
			}

			// An already loaded bundle is returned in a ticket without downloading again.
			if (loadedBundles.ContainsKey(manifestEntry.bundle))
			{
				MKNetLog.Info("Bundle already loaded.", MKNetLogSettings.Instance.AssetBundles);
				return new BundleTicket(manifestEntry.bundle, loadedBundles[manifestEntry.bundle]);
			}

			MKNetLog.Info($"Attempting bundle load from url: {GetBundleURL(manifestEntry.bundle)}", MKNetLogSettings.Instance.AssetBundles);

			// The manifest hash and crc let Unity reuse its bundle cache for that version and
			// check the downloaded data.
			return new BundleTicket(manifestEntry.bundle, UnityWebRequest.GetAssetBundle(GetBundleURL(manifestEntry.bundle), Hash128.Parse(manifestEntry.hash), manifestEntry.crc));
		}

		public static bool IsBundleTicketValid(BundleTicket ticket)
		{
			// Only the presence of a ticket and a name is checked, not whether it loaded.
			if (ticket == null || string.IsNullOrEmpty(ticket.BundleName))
				return false;
			
			return true;
		}

		public static BundleTicket CreateBundleTicket(string bundle)
		{
			if (currentState == State.Ready && manifest != null)
			{
				if (!manifest.Data.Contains(bundle))
				{
					MKNetLog.Error("Unable to locate bundle in manifest.", MKNetLogSettings.Instance.AssetBundles);
					return null;
				}
				else
				{
					// Requires Initialize to have reached Ready, otherwise the error below is
					// logged and null returned.
					return LoadAssetBundle(manifest.Data[bundle]);
				}
			}
			else
			{
				MKNetLog.Error("Cannot call LoadAssetBundle before manifest loaded, call Initialize first.", MKNetLogSettings.Instance.AssetBundles);
			}

			return null;
		}

		/// <summary>
		/// Preserve keeps this method from code stripping; its only effect is to reference the List
		/// of ManifestEntry type so that type stays in the build.
		/// </summary>
		[UnityEngine.Scripting.Preserve]
		private static void ForceListInclusion()
		{
			List<TorvaRa.Networking.AssetBundles.MKBundleManifest.ManifestEntry> j = new List<TorvaRa.Networking.AssetBundles.MKBundleManifest.ManifestEntry>();
		}
	}
}

/*
 * Holds string key/value settings sent by the server. The static constructor loads the cached
 * response from prefs and builds Config, so values are readable before any request. GetConfig
 * posts the cached version, then the callback caches new data, rebuilds Config and passes
 * trustworthyWindowMs to MKNetTime. Finally it calls the stored callback once and clears it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace TorvaRa.Networking
{
	public static class MKConfig
	{
		const string LOCAL_CACHE_KEY = "MKNet_Config_Data";

		static JsonCachable<MKConfigResponse> config;

		static ConfigResponseDelegate onConfigRequestComplete;

		public class ConfigData
		{
			Dictionary<string, string> data;

			public ConfigData(Dictionary<string, string> data)
			{
				this.data = data;
			}

			/// <summary>
			/// Converts with Convert.ChangeType: "250" read as int gives 250, while "abc" or a
			/// missing key gives the default.
			/// </summary>
			public T TryGetValue<T> (string key, T defaltValue)
				where T : System.IConvertible
			{
				if(data.ContainsKey(key))
				{
					try
					{
						return (T)System.Convert.ChangeType(data[key], typeof(T));
					}
					catch
					{
						return defaltValue;
					}
				}
				return defaltValue;
			}
		}


		public static ConfigData Config { get; private set; }

		static MKConfig()
		{
			config = new JsonCachable<MKConfigResponse>(LOCAL_CACHE_KEY);
			config.TryLoadFromPrefs();
			RefreshConfigData();
		}

		public delegate void ConfigResponseDelegate(ConfigData config);

		public delegate void OnConfigUpdated();

		public static void GetConfig(ConfigResponseDelegate onComplete)
		{
			onConfigRequestComplete = onComplete;
			// A cache saved under another app version is treated as absent by sending -1.
			int cacheVersion = config.CachedAppVersion == Application.version ? config.CachedVersion : -1;
			MKNet.SendPostRequest("/config", null, new MKRequestConfig(cacheVersion), ConfigRequestCallback);
		}

		private static void ConfigRequestCallback(MKNet.Response result)
		{
			if (result.IsError)
			{
				MKNetLog.Error("Error getting config: " + result.error, MKNetLogSettings.Instance.Config);
			}
			else
			{
				MKNetLog.Info("Recieved config response, attempting save if newer data.", MKNetLogSettings.Instance.Config);
				// A body equal to the cached version number as text is not stored; any other body
				// is cached and Config rebuilt.
				if (result.json != config.CachedVersion.ToString())
				{
					config.TryCacheToPrefs(result.json);
					RefreshConfigData();
				}

			}

			// -1 is the fallback when the key is missing or unparsable.
			MKNetTime.SetTrustworthyWindow(Config.TryGetValue("trustworthyWindowMs", -1));

			if (onConfigRequestComplete != null)
			{
				onConfigRequestComplete(Config);
				onConfigRequestComplete = null;
			}
		}

		private static void RefreshConfigData()
		{
			if (config != null && config.Data != null && !string.IsNullOrEmpty(config.Data.config))
				Config = new ConfigData(JsonConvert.DeserializeObject<Dictionary<string, string>>(config.Data.config));

			// Guarantees Config is never null, even with no cache and no server data.
			if (Config == null)
				Config = new ConfigData(new Dictionary<string, string>());
		}

	}
}

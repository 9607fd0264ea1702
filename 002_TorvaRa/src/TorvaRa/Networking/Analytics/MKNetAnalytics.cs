using TorvaRa.Networking.UserIdentification;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace TorvaRa.Networking.Analytics
{
	public static class MKNetAnalytics
	{
		public delegate void ReportCallback(MKAnalyticsResponseCode result);

		const string CACHE_KEY = "MKNet_Analytics_Cache";

		static MKNetAnalytics()
		{
			if (UnityEngine.PlayerPrefs.HasKey(CACHE_KEY))
			{
				UnityEngine.PlayerPrefs.DeleteKey(CACHE_KEY);
			}
		}

		static string UnitySessionId { get { return UnityEngine.PlayerPrefs.GetString("unity.player_sessionid", string.Empty); } }
		static string UnityUserId { get { return UnityEngine.PlayerPrefs.GetString("unity.cloud_userid", string.Empty); } }
		static string PlatformString
		{
			get
			{
				return
#if UNITY_ANDROID
				"Android";
#elif UNITY_IOS
				"iOS";
#else
				"Other";
#endif
			}
		}

		public static void ReportEvent(string eventName, Dictionary<string, object> eventDetails, ReportCallback onComplete)
		{
			Dictionary<string, object> customParams = new Dictionary<string, object>();
			foreach(var k in eventDetails.Keys)
			{
				customParams.Add(k, eventDetails[k]);
			}
			
#if UNITY_IOS
			UnityEngine.iOS.DeviceGeneration generation = UnityEngine.iOS.Device.generation;
			if(generation != UnityEngine.iOS.DeviceGeneration.Unknown)
				customParams.Add("generation", generation);
#endif

			UnstringifyCustomParam<Dictionary<string, object>>(customParams, "app_info");
			UnstringifyCustomParam<Dictionary<string, object>>(customParams, "player_info");
			
			eventName = eventName.ToLower();

			eventDetails = new Dictionary<string, object>()
			{
				{ "name", eventName },
				{ "sessionid", UnitySessionId },
				{ "userid", UnityUserId },
				{ "submit_time", MKNetTime.GetServerUTCNow() },
				{ "local_time", MKNetTime.SyncedLocalTime },
				{ "mknet_userid", MKUserID.GetCurrentOrCachedUserId() },
				{ "custom_params", customParams },
				{ "staging", MKNetSettings.Instance.ShouldTargetStaging },
				{ "platform", PlatformString },
				{ "type", "custom" }
			};
			
#if UNITY_ANDROID
			MKLocale.LocaleData locale = MKLocale.GetLocale();
			if(locale != null)
			{
				eventDetails.Add("country", locale.CountryCode);
			}
#endif

			var detailsString = JsonConvert.SerializeObject(eventDetails);
			var md5Hash = CalculateMD5Hash(detailsString);

			SendReport(new MKAnalyticsRequest() { Name = eventName, Data = detailsString, Hash = md5Hash }, onComplete, true);
		}

		private static void SendReport(MKAnalyticsRequest request, ReportCallback onComplete, bool tryCacheOnSuccess = true)
		{
			MKNet.SendPostRequest("analytics", null, request, (response) =>
			{
				if (response.IsError)
				{
					if (onComplete != null)
					{
						onComplete(MKAnalyticsResponseCode.Failed);
					}
				}
				else
				{
					var analyticsResponse = JsonConvert.DeserializeObject<MKAnalyticsResponse>(response.json);
					if (onComplete != null)
					{
						onComplete(analyticsResponse.ResponseCode);
					}
				}
			});
		}

		private static string CalculateMD5Hash(string input)
		{
			// step 1, calculate MD5 hash from input
			MD5 md5 = System.Security.Cryptography.MD5.Create();
			byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
			byte[] hash = md5.ComputeHash(inputBytes);

			// step 2, convert byte array to hex string
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("X2"));
			}

			return sb.ToString();
		}
		
		private static bool UnstringifyCustomParam<T>(Dictionary<string, object> customParams, string target)
		{
			if(customParams.ContainsKey(target) && customParams[target] is string)
			{
				try
				{
					var attempt = JsonConvert.DeserializeObject<T>(customParams[target] as string);
					if(attempt != null)
					{
						customParams[target] = attempt;
						return true;
					}
				}
				catch { }
			}
			return false;
		}
	}
}

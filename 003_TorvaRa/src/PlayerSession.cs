/*
 * Tracks the XP and currency earned during one play session and reports them as analytics events.
 * Awake sets up a single static instance and zeroes a counter for each XP source, and XPGained and
 * CurrencyGained add to those counters. When the app pauses, the totals are logged and sent as
 * session_end. On resume, the start time and counters are reset and session_start is sent.
 */
using TorvaRa;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerSession : MonoBehaviour
{
	public static PlayerSession Instance
	{
		get;
		private set;
	} // Instance

	DateTime sessionStartTime;

	Dictionary<string, int> xpGainedByType = new Dictionary<string, int>();
	Dictionary<string, int> currencyGainedByType = new Dictionary<string, int>();


	void Awake()
	{
		// A second copy returns here, so it neither replaces Instance nor fills its XP counters.
		if (Instance != null)
		{
			return;
		}

		Instance = this;

		sessionStartTime = DateTime.Now;

		// Every XP source gets a zero entry up front, so XPGained can use += without a missing-key
		// exception.
		foreach (PlayerLevel.XPSources source in Enum.GetValues(typeof(PlayerLevel.XPSources)))
		{
			xpGainedByType[source.ToString()] = 0;
		}
	} // Awake()


	public void XPGained(PlayerLevel.XPSources source, int amount)
	{
		xpGainedByType[source.ToString()] += amount;
	} // XPGained()


	public void CurrencyGained(string source, int amount)
	{
		if (!currencyGainedByType.ContainsKey(source))
		{
			currencyGainedByType.Add(source, 0);
		}

		currencyGainedByType[source] += amount;
	} // CurrencyGained()


	void ReportSessionGains()
	{
		// Duration is whole seconds since the last start or resume; for example, 90.6 s rounds to
		// 91.
		int sessionDuration = Mathf.RoundToInt((float)(DateTime.Now - sessionStartTime).TotalSeconds);
		int totalXPGained = 0;

		foreach(string source in xpGainedByType.Keys)
		{
			totalXPGained += xpGainedByType[source];
		}

		int totalCoinsGained = 0;
		int totalGemsGained = 0;
		foreach (string source in currencyGainedByType.Keys)
		{
			// A key matches by substring, so a name containing both _coins and _gems adds to both
			// totals, and other keys add to neither.
			if (source.Contains("_coins"))
			{
				totalCoinsGained += currencyGainedByType[source];
			}
			if (source.Contains("_gems"))
			{
				totalGemsGained += currencyGainedByType[source];
			}
		}

		Dictionary<string, object> parameters = new Dictionary<string, object>
		{
			{ "session_duration", sessionDuration.ToString() },
			{ "level_index", PlayerLevel.Instance.Level.Value },
			{ "session_xp", AnalyticsUtils.DictionaryToJsonString(xpGainedByType) },
			{ "total_xp", totalXPGained },
			{ "session_currency", AnalyticsUtils.DictionaryToJsonString(currencyGainedByType) },
			{ "total_coins", totalCoinsGained },
			{ "total_gems", totalGemsGained }
		};

		foreach (string key in parameters.Keys)
		{
			MKLog.Log(key + ": " + parameters[key].ToString(), "green");
		}

		MKAnalytics.ReportKittyEvent("session_end", parameters);
	}


	void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			ReportSessionGains();
		}
		else
		{
			sessionStartTime = DateTime.Now;
			foreach (PlayerLevel.XPSources source in Enum.GetValues(typeof(PlayerLevel.XPSources)))
			{
				xpGainedByType[source.ToString()] = 0;
			}
			currencyGainedByType.Clear();

			Dictionary<string, object> parameters = new Dictionary<string, object>
			{
				{ "level_index", PlayerLevel.Instance.Level.Value }
			};

			MKAnalytics.ReportKittyEvent("session_start", parameters);
		}
		
	} // OnApplicationPause()
} // PlayerSession

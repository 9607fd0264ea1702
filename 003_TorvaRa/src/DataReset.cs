/*
 * Wipes all user data while carrying chosen preference values across the wipe. ClearUserData loads
 * a key list asset, has StoreCurrentValues copy matching PlayerPrefs entries into a static
 * dictionary, deletes everything through MKUserData, then has RestorePreservedValues write each
 * saved value back through MKUserData. The static fields hold state only between those steps, so
 * the calls must run in that order.
 */
using System.Collections.Generic;
using System.Resources;
using TorvaRa;
using TorvaRa.Networking.UserData;
using UnityEngine;
using UnityEngine.Assertions;

public static class DataReset {
	private static DataResetPrefKeyCollection dataResetKeys;
	private static Dictionary<DataResetPrefKeyCollection.PrefKey, object> dataResetKeyValues;
	
	/// <summary>Clears all user data, preserving DataResetPrefKeyCollection-specified values</summary>
	public static void ClearUserData() 
	{
		MKLog.Log("[ClearUserData] Starting...", null);
	
		// Store values that we should preserve after deleting data
		MKLog.Log("[ClearUserData] Storing Key Values...", null);
		dataResetKeys = Resources.Load<DataResetPrefKeyCollection>("DataResetKeys");
		// Must run before the delete below, since the values are read from PlayerPrefs and would
		// be gone afterwards.
		StoreCurrentValues();

		// Delete All MKUserData
		MKLog.Log("[ClearUserData] Deleting Data...", null);
		MKUserData.DeleteAll(true);

		// Restore preserved pref entries
		MKLog.Log("[ClearUserData] Restoring Key Values...", null);
		RestorePreservedValues();

		Resources.UnloadAsset(dataResetKeys);
		dataResetKeys = null;
		
		MKLog.Log("[ClearUserData] Complete", null);
	}

	
	private static void StoreCurrentValues()
	{
		dataResetKeyValues = new Dictionary<DataResetPrefKeyCollection.PrefKey, object>();
		
		foreach(DataResetPrefKeyCollection.PrefKey keyData in dataResetKeys.Keys)
		{
			// Keys absent before the reset are skipped, so they stay absent after it instead of
			// being recreated.
			if (!PlayerPrefs.HasKey(keyData.key))
			{
				continue;
			}
			
			// Entries are keyed by the whole PrefKey struct, so duplicates with the same key and
			// type collapse into one; a type outside these three cases is not saved.
			switch(keyData.type)
			{
				case ValueTypes.Int:
					dataResetKeyValues[keyData] = PlayerPrefs.GetInt(keyData.key);
					break;
				case ValueTypes.Float:
					dataResetKeyValues[keyData] = PlayerPrefs.GetFloat(keyData.key);
					break;
				case ValueTypes.String:
					dataResetKeyValues[keyData] = PlayerPrefs.GetString(keyData.key);
					break;
			}
		}
	}

	private static void RestorePreservedValues()
	{
		if (dataResetKeyValues == null || dataResetKeyValues.Count < 1)
		{
			return;
		}

		foreach(KeyValuePair<DataResetPrefKeyCollection.PrefKey, object> keyValue in dataResetKeyValues)
		{
			// Each cast matches the type boxed for the same case in StoreCurrentValues.
			switch(keyValue.Key.type)
			{
				case ValueTypes.Int:
					MKUserData.SetInt(keyValue.Key.key, (int)keyValue.Value);
					break;
				case ValueTypes.Float:
					MKUserData.SetFloat(keyValue.Key.key, (float)keyValue.Value);
					break;
				case ValueTypes.String:
					MKUserData.SetString(keyValue.Key.key, (string)keyValue.Value);
					break;
				default:
					break;
			}
		}
	}
}

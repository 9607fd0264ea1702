/*
 * Builds analytics payloads. App and player metadata dictionaries are serialized to JSON with
 * Newtonsoft, and helpers estimate a dictionary's byte size, turn its values into strings, and
 * serialize int dictionaries. The player dictionary reads session, device, level, user-id and
 * language state when it is accessed, and adds only the keys whose sources are available. Every
 * property read rebuilds its dictionary, so the JSON always reflects current state.
 */
using Newtonsoft.Json;
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using System;
using TorvaRa.Networking.UserIdentification;
using TorvaRa;
using TorvaRa.Networking.Analytics;

public static class AnalyticsUtils {

    /// <summary>
    /// Each read serializes a newly built dictionary, so nothing is cached between calls.
    /// </summary>
    public static string AppInfoJsonString { get { return JsonConvert.SerializeObject(AppInfoDictionary); } }

    private static Dictionary<string, object> AppInfoDictionary
    {
        get
        {
            Dictionary<string, object> info = new Dictionary<string, object>();
            info.Add("app_version", Application.version);
            info.Add("install_mode", Application.installMode.ToString());
            info.Add("installer_name", Application.installerName);
            info.Add("sandbox_type", Application.sandboxType.ToString());
            return info;
        }
    }

    public static string PlayerInfoJsonString { get { return JsonConvert.SerializeObject(PlayerInfoDictionary); } }

    private static Dictionary<string, object> PlayerInfoDictionary
    {
        get
        {
            Dictionary<string, object> playerInfo = new Dictionary<string, object>();

            // When there is no session manager, the age, session_number and ra keys are left out
            // entirely rather than sent with defaults.
            if(MKAnalytics.SessionManager != null) {
                playerInfo.Add("age", MKAnalytics.SessionManager.DaysPlayed);
                playerInfo.Add("session_number", MKAnalytics.SessionManager.SessionCount);
                playerInfo.Add("ra", MKAnalytics.SessionManager.RealDaysSinceInstall.ToString());
            }

            string device = GetDevice();
            if (!string.IsNullOrEmpty(device))
            {
                playerInfo.Add("device_type", device);
            }

            // The level key is added only when the PlayerLevel singleton exists.
            if(PlayerLevel.Instance != null) {
                playerInfo.Add("level", PlayerLevel.Instance.Level.Value);
            }

            string userId = MKUserID.GetCurrentOrCachedUserId();
            if (!string.IsNullOrEmpty(userId))
            {
                playerInfo.Add("mknet_userid", userId);
            }

            playerInfo.Add("lang", LocalizationManager.CurrentLanguageCode);
            
            
            return playerInfo;
        }
    }


    static string GetDevice()
    {
        // Pixels divided by dots per inch gives inches, so the diagonal is the physical screen
        // size. For example, 1080x1920 at 400 dpi gives 2.7 x 4.8 inches, a diagonal of about 5.5,
        // which is reported as Phone.
        float width = (Screen.width / Screen.dpi);
        float height = (Screen.height / Screen.dpi);
        float screenSize = Mathf.Sqrt(Mathf.Pow(width, 2) + Mathf.Pow(height, 2));
        float tabletThreshold = 6.5f;

        return screenSize > tabletThreshold ? "Tablet" : "Phone";
    }

    /// <summary>
    /// Gives a rough size, not an exact byte count. Keys count one per character, ints count 4, and
    /// floats and doubles both count 4. Anything else counts the length of its ToString text. For
    /// example, {"lvl":3,"name":"cat"} gives 3+4+4+3 = 14. A null value throws when GetType is
    /// called.
    /// </summary>
    public static int GetDictionaryBytes(Dictionary<string,object> dict)
    {
        int bytes = 0;
        foreach(KeyValuePair<string,object> kvp in dict)
        {
            bytes += kvp.Key.Length;
            Type valueType = kvp.Value.GetType();
            if (valueType == typeof(int))
                bytes += sizeof(int);
            else if (valueType == typeof(float) || valueType == typeof(double))
                bytes += sizeof(float);
            else
                bytes += kvp.Value.ToString().Length;
        }
        return bytes;
    } 

    /// <summary>
    /// Keys are kept as they are and each value is replaced by its ToString text. The result is
    /// still typed as object values but holds only strings.
    /// </summary>
    public static Dictionary<string,object> ConvertDictValuesToStrings(Dictionary<string,object> dict)
    {
        Dictionary<string, object> dictOfStrings = new Dictionary<string, object>();
        foreach(KeyValuePair<string,object> kvp in dict)
        {
            dictOfStrings.Add(kvp.Key, kvp.Value.ToString());
        }
        return dictOfStrings;
    }

    /// <summary>
    /// The dictionary as a JSON object, for example {"Furniture":20,"Cat":5}.
    /// </summary>
    public static string DictionaryToJsonString(Dictionary<string, int> dict)
    {
        return JsonConvert.SerializeObject(dict);
    }

}

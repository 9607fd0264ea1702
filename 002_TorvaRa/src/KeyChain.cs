/*
 * Offers keychain get, set and delete calls that store nothing on this platform: each call only
 * logs a Unity warning, and a read returns the caller's defaultValue, which is null when omitted.
 */
using Newtonsoft.Json;

using UnityEngine;
using TorvaRa.Networking;

public class KeyChain
{
    public static string GetKeyChainValue(string key, string defaultValue = null)
    {
        Debug.LogWarning("KeyChain utility not supported on this platform, responding with default value.");
        return defaultValue;
    }
    public static void SetKeyChainValue(string key, string value)
    {
        Debug.LogWarning("KeyChain utility not supported on this platform.");
    }
    public static void DeleteKeyChainUser(string key)
    {
        Debug.LogWarning("KeyChain utility not supported on this platform.");
    }
}

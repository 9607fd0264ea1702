using System;
using TorvaRa;
using UnityEngine;

/// <summary>
/// Arrays as JSON in Unity's form, wrapped as {"Items":[...]}, and arrays kept in one preference.
/// </summary>
public static class JsonHelper
{
    [Serializable]
    private class Wrapper<T>
    {
        public T[] Items;
    }

    public static T[] FromJson<T>(string json)
    {
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
        return wrapper == null ? null : wrapper.Items;
    }

    public static string ToJson<T>(T[] array)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return JsonUtility.ToJson(wrapper);
    }

    /// <summary>
    /// defaultValue when the key is missing or its value does not parse.
    /// </summary>
    public static T[] FromMKNetJson<T>(string prefKey, T[] defaultValue = null)
    {
        if (!MKPlayerPrefs.HasKey(prefKey))
        {
            return defaultValue;
        }

        try
        {
            T[] items = FromJson<T>(MKPlayerPrefs.GetString(prefKey, string.Empty));
            return items ?? defaultValue;
        }
        catch (Exception e)
        {
            Debug.LogError("[JsonHelper] " + prefKey + " does not parse: " + e.Message);
            return defaultValue;
        }
    }

    public static void SaveMKNetJson<T>(string prefKey, T[] array)
    {
        MKPlayerPrefs.SetString(prefKey, ToJson(array));
    }
}

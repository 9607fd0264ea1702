/*
 * Reads the device's default country from Java's java.util.Locale through Unity's Android bridge.
 * It caches the result as a display name and a three-letter code. GetLocale queries only on its
 * first call, and later calls return the same cached object.
 */
using UnityEngine;
using Newtonsoft.Json;

public static class MKLocale
{
    public class LocaleData
    {
        [JsonProperty]
        public string CountryCode { get; private set; }
        [JsonProperty]
        public string CountryName { get; private set; }

        public LocaleData(string name, string code)
        {
            this.CountryName = name;
            this.CountryCode = code;
        }
    }

    private static LocaleData localeData;

    public static LocaleData GetLocale()
    {
        if(localeData == null)
        {
            RefreshLocale();
        }
        return localeData;
    }

    private static void RefreshLocale()
    {
        using (AndroidJavaClass localeClass = new AndroidJavaClass("java.util.Locale"))
        {
            using (AndroidJavaObject localeDefaultObj = localeClass.CallStatic<AndroidJavaObject>("getDefault"))
            {
                // getISO3Country returns a three-letter code, such as "USA" rather than "US", and
                // getDisplayCountry returns the name in the default locale's language.
                localeData = new LocaleData(localeDefaultObj.Call<string>("getDisplayCountry"), localeDefaultObj.Call<string>("getISO3Country"));
            }
        }
    }
}

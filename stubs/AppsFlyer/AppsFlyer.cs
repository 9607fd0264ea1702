// Stand-in for the static AppsFlyer API (AppsFlyer SDK v4), written from the game's calls.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key)
    {
    }

    public static void setIsDebug(bool isDebug)
    {
    }

    public static void setIsSandbox(bool isSandbox)
    {
    }

    public static void setCustomerUserID(string customerUserID)
    {
    }

    public static void setMinTimeBetweenSessions(int seconds)
    {
    }

    public static void setAppID(string appleAppId)
    {
    }

    public static void loadConversionData(string callbackObject)
    {
    }

    public static void createValidateInAppListener(string aObject, string callbackMethod, string callbackFailedMethod)
    {
    }

    public static void init(string devKey, string callbackObject)
    {
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
    }

    public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> extraParams)
    {
    }
}

// Stand-in for AFInAppEvents (AppsFlyer SDK v4), written from the game's calls.
public static class AFInAppEvents
{
    public const string PURCHASE = "af_purchase";
    public const string CURRENCY = "af_currency";
    public const string REVENUE = "af_revenue";
    public const string QUANTITY = "af_quantity";
}

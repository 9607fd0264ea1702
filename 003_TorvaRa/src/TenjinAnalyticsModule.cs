/*
 * Forwards selected analytics events to Tenjin and ignores the rest. Only the overload that takes
 * a details dictionary sends anything, and only for event names in the allow-list. Currency events
 * go out only for premium currency, with the currency name added to the event name and the amount
 * sent as the value. Other listed events are sent by name alone.
 */
using Parse;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using TorvaRa;

[CreateAssetMenu(fileName = "UnityModule", menuName = "TorvaRa/Analytics/Tenjin")]
public class TenjinAnalyticsModule : MKAnalyticsModule
{
    /// <summary>
    /// This is the allow-list: any other name passed to the detailed ReportEvent is dropped.
    /// </summary>
    List<string> customTenjinEvents = new List<string>
    {
        "tutorial_complete",
        "ad_complete",
        "currency_acquired",
        "level_up"
    };


    public override void InitSession() { }

    public override void ReportEvent(string eventName)
    {

    }

    public override void ReportEvent(string eventName, Dictionary<string, object> eventDetails)
    {
        if (customTenjinEvents.Contains(eventName))
        {
            switch (eventName)
            {
                case "currency_acquired":

                    // The details must contain type, currency_name and amount_acquired, with the
                    // amount boxed as an int; a missing key throws KeyNotFoundException and a
                    // value boxed as another type throws InvalidCastException.
                    string currencyType = (string)eventDetails["type"];
                    string currencyName = (string)eventDetails["currency_name"];
                    string amountAcquired = ((int)eventDetails["amount_acquired"]).ToString();

                    if (currencyType == "Premium")
                    {
                        // For example, currency_name "Gems" with amount 50 sends event
                        // "currency_acquired_Gems" with value "50"; any non-Premium type sends
                        // nothing.
                        ReportCustomTenjinEvent(eventName + "_" + currencyName, amountAcquired);
                    }

                    break;

                default:
                    ReportCustomTenjinEvent(eventName);
                    break;
            }
        }
    }

    void ReportCustomTenjinEvent(string eventName, string value = null)
    {
        MKLog.Log($"TENJIN REPORTING EVENT: {eventName}");

        // A null value selects the name-only SendEvent overload.
        if (value != null)
            Tenjin.getInstance(TenjinInitializer.TENJIN_API_KEY).SendEvent(eventName, value);

        else
            Tenjin.getInstance(TenjinInitializer.TENJIN_API_KEY).SendEvent(eventName);
    }
}

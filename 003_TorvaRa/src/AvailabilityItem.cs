using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// A window of dates in which a store item or cat is available. An empty start or end leaves that
/// side open. Dates are written as text (e.g. "2019-12-01 00:00:00"), read in the invariant
/// culture.
/// </summary>
[Serializable]
public class AvailabilityItem
{
    [SerializeField] private string startDate;
    [SerializeField] private string endDate;

    public AvailabilityItem()
    {
    }

    public AvailabilityItem(DateTime start, DateTime end)
    {
        startDate = start.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        endDate = end.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }

    public DateTime Start { get { return Parse(startDate, DateTime.MinValue); } }

    public DateTime End { get { return Parse(endDate, DateTime.MaxValue); } }

    public bool IsAvailableAt(DateTime dateTime)
    {
        return dateTime >= Start && dateTime <= End;
    }

    /// <summary>
    /// An item with no windows is always available; otherwise one window must hold the date.
    /// </summary>
    public static bool CheckAvailablitiesAt(List<AvailabilityItem> availabilityItems, DateTime dateTime)
    {
        if (availabilityItems == null || availabilityItems.Count == 0)
        {
            return true;
        }

        return availabilityItems.Any(item => item != null && item.IsAvailableAt(dateTime));
    }

    /// <summary>
    /// Adds the window unless the same window is already listed.
    /// </summary>
    public static bool AddAvailability(List<AvailabilityItem> availabilityItems, AvailabilityItem availabilityItem)
    {
        if (availabilityItems == null || availabilityItem == null)
        {
            return false;
        }

        if (availabilityItems.Any(item => item != null && item.Start == availabilityItem.Start && item.End == availabilityItem.End))
        {
            return false;
        }

        availabilityItems.Add(availabilityItem);
        return true;
    }

    private static DateTime Parse(string text, DateTime fallback)
    {
        DateTime date;
        if (!string.IsNullOrEmpty(text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
        {
            return date;
        }

        return fallback;
    }
}

/*
 * Fills a summary card with one save's level, coins, gems, cat count and last save time, and calls
 * back when the card is selected.
 */
using System;
using TorvaRa.Networking.UserData;
using TMPro;
using UnityEngine;

public class DataSummaryDisplay : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI typeText;
    [SerializeField] private TextMeshProUGUI levelText;
    [SerializeField] private TextMeshProUGUI coinsText;
    [SerializeField] private TextMeshProUGUI gemsText;
    [SerializeField] private TextMeshProUGUI catsText;
    [SerializeField] private TextMeshProUGUI lastSaveText;

    private Action onSelected;

    public void Display(bool isLocal, MKUserDataCollection data, Action onSelected)
    {
        this.onSelected = onSelected;
        
        typeText.text = Translation.Get($"MKNet/UserData/Title/{(isLocal ? "Local" : "Remote")}");

        // Missing keys fall back to level 1 and 0 for the counts, matching the defaults
        // AutoConflictResolver uses for level.
        levelText.text = $"{Translation.Get("Panels/Common/Term/Level")} {data.GetInt("PlayerManager_Level", 1)}";
        coinsText.text = data.GetInt("PlayerCurrency_Coins", 0).ToString();
        gemsText.text = data.GetInt("PlayerCurrency_Gems", 0).ToString();
        catsText.text = data.GetInt("PlayerKitties_CollectionCount", 0).ToString();
        // If the save time is missing or cannot be parsed, the card shows the current time. A
        // parsed time appears in a format such as "Mar 5, 14:03:09".
        var dt = GetLastSaveAsDateTime(data.GetString("MKUserData_LastSavedDateTime", string.Empty), DateTime.Now);
        lastSaveText.text = dt.ToString("MMM d, HH:mm:ss");
    }

    DateTime GetLastSaveAsDateTime(string dateString, DateTime defaultValue)
    {
        if (string.IsNullOrEmpty(dateString) || DateTime.TryParse(dateString, out var result) == false)
            return defaultValue;

        // ToLocalTime treats a time parsed without zone information as UTC before converting it to
        // local time.
        return result.ToLocalTime();
    }

    /// <summary>
    /// Does nothing until Display has supplied a callback.
    /// </summary>
    public void ButtonEvent_Selected()
    {
        onSelected?.Invoke();
    }
}

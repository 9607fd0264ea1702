/*
 * Keeps a count for each kind of hardware in a preference dictionary keyed by the item's ID, and
 * looks items up in the serialized list by material key, ID or asset name. Adding and spending
 * both go through SetHardware, which clamps at zero, so a count can never be stored below 0.
 * Spending first checks CanRemoveHardware and leaves the count untouched when that check fails.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The building materials ("hardware") the player holds, used to renovate rooms.
/// </summary>
public class HardwareManager : Singleton<HardwareManager>
{
    [SerializeField]
    private List<MaterialItem> allHardware = new List<MaterialItem>();

    private const string hardwareCountKey = "HardwareManager_Count_";
    /// <summary>
    /// Counts are stored under the item's ID, not its material key, so an item found by either
    /// lookup reads the same count. 0 is the default passed in for ids never set.
    /// </summary>
    private readonly ObservablePrefDictionary<ObservablePrefInt, int> hardwareCountDict = new ObservablePrefDictionary<ObservablePrefInt, int>(hardwareCountKey, 0);

    public List<MaterialItem> AllHardware => allHardware;

    /// <summary>
    /// Rewards name hardware by its material key; older data by its id.
    /// </summary>
    public MaterialItem GetHardwareItem(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }

        // A material-key match wins over an ID match; the ID search runs only when no key matches.
        return allHardware.FirstOrDefault(item => item != null && item.MaterialKey == key)
            ?? allHardware.FirstOrDefault(item => item != null && item.ID == key);
    }

    public MaterialItem GetHardwareItemWithName(string hardwareName)
    {
        if (string.IsNullOrEmpty(hardwareName))
        {
            return null;
        }

        // Matches the asset's object name, which is the form HardwareRequestQuest keeps in
        // hardwareName.
        return allHardware.FirstOrDefault(item => item != null && item.name == hardwareName);
    }

    public List<MaterialItem> GetHardwareWithCategory(MaterialItem.MaterialCategories category)
    {
        return allHardware.Where(item => item != null && item.Category == category).ToList();
    }

    public int GetHardwareCount(MaterialItem hardware)
    {
        if (hardware == null)
        {
            return 0;
        }

        return hardwareCountDict[hardware.ID].Value;
    }

    public void SetHardware(MaterialItem hardware, int amount)
    {
        if (hardware == null)
        {
            return;
        }

        // A negative amount is stored as 0, e.g. SetHardware(item, -3) leaves a count of 0.
        hardwareCountDict[hardware.ID].Value = Mathf.Max(0, amount);
    }

    public void AddHardware(MaterialItem hardware, int amount)
    {
        if (hardware == null || amount <= 0)
        {
            return;
        }

        // Non-positive amounts return early above, so adding never lowers the count.
        SetHardware(hardware, GetHardwareCount(hardware) + amount);
    }

    public bool CanRemoveHardware(MaterialItem hardware, int amount)
    {
        return hardware != null && GetHardwareCount(hardware) >= amount;
    }

    public bool SpendHardware(MaterialItem hardware, int amount)
    {
        if (!CanRemoveHardware(hardware, amount))
        {
            return false;
        }

        // Holding 5 and spending 3 leaves 2; asking for 6 returns false above and keeps 5.
        SetHardware(hardware, GetHardwareCount(hardware) - amount);
        return true;
    }

    public Dictionary<string, int> GetHardwareDictionary()
    {
        Dictionary<string, int> counts = new Dictionary<string, int>();
        foreach (MaterialItem hardware in allHardware)
        {
            if (hardware != null)
            {
                // Items that share an ID write the same key, so the result has one entry per
                // distinct ID.
                counts[hardware.ID] = GetHardwareCount(hardware);
            }
        }
        return counts;
    }
}

/*
 * Holds a list of T loaded from JSON under a preference key, and rewrites the whole array under
 * that key after each add and each successful remove. Until LoadItems sets a key, changes stay in
 * memory only.
 */
using System.Collections.Generic;

/// <summary>
/// A list of owned item ids, saved under the key it was loaded from.
/// </summary>
public class Inventory<T>
{
    private List<T> items = new List<T>();
    private string prefsKey;

    public List<T> LoadItems(string key)
    {
        prefsKey = key;
        T[] savedArray = JsonHelper.FromMKNetJson<T>(prefsKey);
        items = savedArray == null ? new List<T>() : new List<T>(savedArray);
        return items;
    }

    public List<T> GetItems()
    {
        return items;
    }

    public bool ContainsItem(T item)
    {
        return items.Contains(item);
    }

    public void AddItem(T item)
    {
        // Duplicates are allowed; RemoveItem drops only the first match.
        items.Add(item);
        SaveItems();
    }

    public void RemoveItem(T item)
    {
        if (items.Remove(item))
        {
            SaveItems();
        }
    }

    private void SaveItems()
    {
        if (string.IsNullOrEmpty(prefsKey))
        {
            return;
        }

        JsonHelper.SaveMKNetJson(prefsKey, items.ToArray());
    }
}

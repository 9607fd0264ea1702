using System.Collections.Generic;

/// <summary>
/// Picks from lists and arrays.
/// </summary>
public static class RandomItemExtensions
{
    /// <summary>
    /// A random element; the default value when there is none.
    /// </summary>
    public static T RandomItem<T>(this IList<T> items)
    {
        if (items == null || items.Count == 0)
        {
            return default(T);
        }

        return items[UnityEngine.Random.Range(0, items.Count)];
    }
}

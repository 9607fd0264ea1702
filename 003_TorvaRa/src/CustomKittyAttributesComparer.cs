using System.Collections.Generic;

/// <summary>
/// Two cat records are the same cat when their catIds match.
/// </summary>
public class CustomKittyAttributesComparer : IEqualityComparer<CustomKittyAttributes>
{
    public bool Equals(CustomKittyAttributes x, CustomKittyAttributes y)
    {
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        if (x == null || y == null)
        {
            return false;
        }

        return x.catId == y.catId;
    }

    public int GetHashCode(CustomKittyAttributes obj)
    {
        return obj == null || obj.catId == null ? 0 : obj.catId.GetHashCode();
    }
}

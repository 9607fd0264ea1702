using System.Collections.Generic;

/// <summary>
/// The visited friend's house, handed from FriendHouseLoader to the friend's scene.
/// </summary>
public static class FriendHouseData
{
    /// <summary>
    /// Furniture by room id.
    /// </summary>
    public static Dictionary<string, List<FurnitureAttributes>> FriendFurniture { get; set; }

    public static List<CustomKittyAttributes> FriendCatCollection { get; set; }
}

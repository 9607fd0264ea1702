using System;

/// <summary>
/// Inventory tuning.
/// </summary>
[Serializable]
public struct PlayerDataInventory
{
    public int BasePhotoCount;
}

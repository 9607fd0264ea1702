using System;

/// <summary>
/// Costs of the extra cat places in a room.
/// </summary>
[Serializable]
public struct PlayerDataAdditionalCats
{
    public int FirstCatCost;
    public int SecondCatCost;
    public int ThirdCatCost;
}

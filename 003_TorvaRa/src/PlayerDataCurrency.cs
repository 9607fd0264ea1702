using System;

/// <summary>
/// Coins and gems given by the first-play story moments.
/// </summary>
[Serializable]
public struct PlayerDataCurrency
{
    public int Coins;
    public int Gems;
}

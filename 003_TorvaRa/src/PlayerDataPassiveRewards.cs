using System;

/// <summary>
/// Passive reward tuning.
/// </summary>
[Serializable]
public struct PlayerDataPassiveRewards
{
    /// <summary>
    /// Hours away before the renovated rooms have coins to collect.
    /// </summary>
    public int CooldownHours;
    /// <summary>
    /// Coins each renovated room gives, both ends included.
    /// </summary>
    public int MinCoins;
    public int MaxCoins;
}

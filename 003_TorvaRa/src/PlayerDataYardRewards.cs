using System;

/// <summary>
/// Yard reward chances (fractions of 1) and amount ranges.
/// </summary>
[Serializable]
public struct PlayerDataYardRewards
{
    public float YardHardwareChance;
    public float YardCoinChance;
    public int YardCoinMinRange;
    public int YardCoinMaxRange;
    public int YardGemMinRange;
    public int YardGemMaxRange;
}

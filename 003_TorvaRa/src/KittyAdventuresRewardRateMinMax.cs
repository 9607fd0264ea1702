using System;

/// <summary>
/// Kitty Adventures reward rates: the ribbon chance (a fraction of 1).
/// </summary>
[Serializable]
public struct KittyAdventuresRewardRateMinMax
{
    public float RibbonChance;
}

using System;

/// <summary>
/// Candy tuning.
/// </summary>
[Serializable]
public struct PlayerDataCandy
{
    public int CoinConversionRate;
}

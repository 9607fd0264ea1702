using System;

/// <summary>
/// One day of the daily rewards calendar. A random cat reward has no identifier; the kitty is made
/// when it is collected.
/// </summary>
[Serializable]
public struct DailyReward
{
    public PlayerReward.Reward reward;
    public string identifier;
    public int amount;
    public bool isRandom;
}

using System;
using UnityEngine;

/// <summary>
/// Rewarded ad tuning; the cooldowns are in minutes.
/// </summary>
[Serializable]
public struct PlayerDataAds
{
    [Tooltip("Roll out of 100 below which the sliding drawer ad gives coins")]
    public int CoinsChance;
    public int CoinsReward;
    public int GemsReward;
    public int TreatRewardAmount;
    public int SlidingDrawerAdWatchCooldown;
    public int TreatPanelAdWatchCooldown;
}

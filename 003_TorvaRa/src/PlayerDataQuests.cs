using System;
using UnityEngine;

/// <summary>
/// Quest timers.
/// </summary>
[Serializable]
public struct PlayerDataQuests
{
    [Tooltip("Giveaway quest duration in hours")]
    public int GiveawayQuestDuration;
}

using System;
using UnityEngine;

/// <summary>
/// Ties a special event reward to what gives it: a location explored or a purchase.
/// </summary>
[Serializable]
public class SpecialEventRewardGiver
{
    [SerializeField]
    private SpecialEventManager.RewardGiverType type = SpecialEventManager.RewardGiverType.None;

    [SerializeField]
    private ScriptableObject rewardGiver;

    [SerializeField]
    private SpecialEventReward specialEventReward;

    public SpecialEventManager.RewardGiverType Type
    {
        get
        {
            return type;
        }
    }

    public ScriptableObject RewardGiver
    {
        get
        {
            return rewardGiver;
        }
    }

    public SpecialEventReward SpecialEventReward
    {
        get
        {
            return specialEventReward;
        }
    }

    /// <summary>
    /// A giver always holds a reward, so the event's reward lists never contain null.
    /// </summary>
    public void ConfigureReward()
    {
        if (specialEventReward == null)
        {
            specialEventReward = new SpecialEventReward();
        }
    }
}

using System;
using UnityEngine;

/// <summary>
/// A kitty, furniture or hat that a special event gives, with its chance of being found and its
/// price in the event's candy store.
/// </summary>
[Serializable]
public class SpecialEventReward
{
    [SerializeField]
    private ScriptableObject rewardItem;

    [SerializeField]
    [Range(0f, 1f)]
    private float chance;

    [SerializeField]
    private int candyAmount;

    public ScriptableObject RewardItem
    {
        get
        {
            return rewardItem;
        }
    }

    /// <summary>
    /// Chance from 0.0 to 1.0
    /// </summary>
    public float Chance
    {
        get
        {
            return chance;
        }
    }

    public int CandyAmount
    {
        get
        {
            return candyAmount;
        }
    }

    /// <summary>
    /// The reward type follows the item: kitties are cats, hats are hats and any other shop item is
    /// furniture.
    /// </summary>
    public PlayerReward.Reward GetEventRewardType()
    {
        if (rewardItem is KittyItem)
        {
            return PlayerReward.Reward.Cat;
        }

        if (rewardItem is ShopHatItem)
        {
            return PlayerReward.Reward.Hat;
        }

        return PlayerReward.Reward.Furniture;
    }

    public PlayerReward GetReward()
    {
        return new PlayerReward(GetEventRewardType(), 1, "SpecialEvent");
    }
}

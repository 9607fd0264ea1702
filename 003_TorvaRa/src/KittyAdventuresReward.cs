using System;
using UnityEngine;

/// <summary>
/// An item of the ribbon store: a kitty, furniture or hat and its price in ribbons.
/// </summary>
[Serializable]
public class KittyAdventuresReward
{
    [SerializeField]
    private ScriptableObject rewardItem;

    [SerializeField]
    private ShopItemCost rewardCost;

    public ScriptableObject RewardItem
    {
        get
        {
            return rewardItem;
        }
    }

    public ShopItemCost RewardCost
    {
        get
        {
            return rewardCost;
        }
    }
}

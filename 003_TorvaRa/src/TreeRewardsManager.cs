using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The yard trees grow a reward while the player is away: once cooldownHours have passed since the
/// last harvest, every tree drops a YardReward, which applies itself at once.
/// </summary>
public class TreeRewardsManager : BetterSingleton<TreeRewardsManager>
{
    private const string lastYardRewardsDatePrefsKey = "TreeRewardsManager_LastYardRewardsDate";

    [SerializeField]
    private List<Transform> trees;

    [SerializeField]
    private YardReward yardRewardPrefab;

    [SerializeField]
    private float cooldownHours = 24f;

    [SerializeField]
    private float rewardDisplayTime = 2f;

    private ObservablePrefDateTime lastYardRewardsDate;

    protected override void Initialize()
    {
        lastYardRewardsDate = new ObservablePrefDateTime(lastYardRewardsDatePrefsKey, DateTime.MinValue);
    }

    public bool CanPresentTreeRewards()
    {
        return trees != null && trees.Count > 0 && yardRewardPrefab != null &&
            (DateTime.Now - lastYardRewardsDate.Value).TotalHours >= cooldownHours;
    }

    public void GenerateYardRewards()
    {
        lastYardRewardsDate.Value = DateTime.Now;

        foreach (Transform tree in trees)
        {
            if (tree == null)
            {
                continue;
            }

            YardReward yardReward = Instantiate(yardRewardPrefab, tree.position, Quaternion.identity, tree);
            yardReward.ConfigureRewards(tree, OnYardRewardCollected);
        }
    }

    private void OnYardRewardCollected(Transform yardReward)
    {
        Destroy(yardReward.gameObject, rewardDisplayTime);
    }
}

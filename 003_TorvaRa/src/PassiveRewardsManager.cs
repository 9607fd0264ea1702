using System;
using System.Collections;
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;

/// <summary>
/// Coins the renovated rooms earn while the player is away. Once PlayerDataPassiveRewards
/// CooldownHours have passed since the last collection, each renovated room gives between MinCoins
/// and MaxCoins. The rewards are kept as pending until applied, so an interrupted collection is
/// finished by the pending rewards step.
/// </summary>
public class PassiveRewardsManager : BetterSingleton<PassiveRewardsManager>
{
    private const string collectionDatePrefsKey = "PassiveRewardsManager_CollectionDate";

    [SerializeField]
    private float collectionDelay = 0.5f;

    private ObservablePrefDateTime collectionDate;
    private readonly List<BaseReward> passiveRewardsCollection = new List<BaseReward>();

    /// <summary>
    /// The rewards still being collected; empty when nothing is being presented.
    /// </summary>
    public List<BaseReward> PassiveRewardsCollection => passiveRewardsCollection;

    protected override void Initialize()
    {
        // The first launch starts the clock, so a new player gets nothing for time never spent away.
        collectionDate = new ObservablePrefDateTime(collectionDatePrefsKey, DateTime.MinValue);
        if (!MKPlayerPrefs.HasKey(collectionDatePrefsKey))
        {
            collectionDate.Value = DateTime.Now;
        }
    }

    private bool CooldownExpired
    {
        get
        {
            return (DateTime.Now - collectionDate.Value).TotalHours >= PlayerDataManager.Instance.PassiveRewards.CooldownHours;
        }
    }

    public bool CanPresentPassiveRewards()
    {
        return passiveRewardsCollection.Count == 0 &&
            HouseController.Instance != null &&
            HouseController.Instance.RoomsRenovated.Count > 0 &&
            CooldownExpired;
    }

    /// <summary>
    /// When the cooldown has run out, makes one coin reward a renovated room, stores the new
    /// collection date and starts handing the rewards out.
    /// </summary>
    public void CheckPassiveRewardsCollectionDate()
    {
        if (passiveRewardsCollection.Count > 0 || !CooldownExpired)
        {
            return;
        }

        PlayerDataPassiveRewards data = PlayerDataManager.Instance.PassiveRewards;

        foreach (RoomManager room in HouseController.Instance.RoomsRenovated)
        {
            if (room == null)
            {
                continue;
            }

            int amount = UnityEngine.Random.Range(data.MinCoins, data.MaxCoins + 1);
            CoinReward reward = new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, amount, "PassiveReward"));
            reward.SetPendingRewardInfo("Coins", amount);
            HouseController.Instance.PendingManager.AddPendingItem(reward.UniqueIdentifier, reward.RewardIdentifier, reward.RewardAmount, PendingManager.PendingType.PassiveReward, reward.GetRewardType());

            passiveRewardsCollection.Add(reward);
        }

        collectionDate.Value = DateTime.Now;

        if (passiveRewardsCollection.Count > 0)
        {
            StartCoroutine(CollectPassiveRewards());
        }
    }

    private IEnumerator CollectPassiveRewards()
    {
        Vector3 centreScreenSpace = new Vector3(Screen.width >> 1, Screen.height >> 1);

        while (passiveRewardsCollection.Count > 0)
        {
            yield return new WaitForSecondsRealtime(collectionDelay);

            BaseReward reward = passiveRewardsCollection[0];
            reward.ApplyWithParticles(centreScreenSpace);
            passiveRewardsCollection.RemoveAt(0);
        }
    }
}

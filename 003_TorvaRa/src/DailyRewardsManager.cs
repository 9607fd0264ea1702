using System.Linq;
using TorvaRa;
using UnityEngine;

/// <summary>
/// Makes the daily rewards of the weeks past the configured calendar (PlayerDataDailyRewards):
/// coins, gems or treats on the weekdays and a random cat on the last day. The week is kept in
/// prefs so it stays the same until the next week starts.
/// </summary>
public class DailyRewardsManager : BetterSingleton<DailyRewardsManager>
{
    private const string prefsKey = "DailyRewardsManager_Rewards";

    /// <summary>
    /// Generates and stores a new week of the given number of days.
    /// </summary>
    public DailyReward[] UpdateDailyRewards(int days)
    {
        PlayerDataDailyRewards data = PlayerDataManager.Instance.DailyRewards;
        DailyReward[] dailyRewards = new DailyReward[days];

        for (int i = 0; i < days - 1; i++)
        {
            dailyRewards[i] = GenerateDailyReward(data);
        }

        if (days > 0)
        {
            dailyRewards[days - 1] = new DailyReward
            {
                reward = PlayerReward.Reward.Cat,
                identifier = string.Empty,
                amount = 1,
                isRandom = true
            };
        }

        JsonHelper.SaveMKNetJson<DailyReward>(prefsKey, dailyRewards);
        return dailyRewards;
    }

    /// <summary>
    /// The stored week, or a new one when none of that length is stored.
    /// </summary>
    public DailyReward[] LoadDailyRewards(int days)
    {
        if (MKPlayerPrefs.HasKey(prefsKey))
        {
            DailyReward[] dailyRewards = JsonHelper.FromMKNetJson<DailyReward>(prefsKey);
            if (dailyRewards != null && dailyRewards.Length == days)
            {
                return dailyRewards;
            }
        }

        return UpdateDailyRewards(days);
    }

    /// <summary>
    /// Coins, gems or treats, each as likely, with an amount from the configured range (both ends
    /// included). Treats fall back to coins when no treats are known.
    /// </summary>
    private DailyReward GenerateDailyReward(PlayerDataDailyRewards data)
    {
        switch (Random.Range(0, 3))
        {
            case 1:
                return new DailyReward
                {
                    reward = PlayerReward.Reward.Gems,
                    identifier = string.Empty,
                    amount = Random.Range(data.MinGems, data.MaxGems + 1)
                };
            case 2:
                if (TreatsManager.Instance != null && TreatsManager.Instance.Treats != null && TreatsManager.Instance.Treats.Any())
                {
                    return new DailyReward
                    {
                        reward = PlayerReward.Reward.Treat,
                        identifier = TreatsManager.Instance.Treats[Random.Range(0, TreatsManager.Instance.Treats.Count)].TreatId,
                        amount = Random.Range(data.MinTreats, data.MaxTreats + 1)
                    };
                }
                break;
        }

        return new DailyReward
        {
            reward = PlayerReward.Reward.Coins,
            identifier = string.Empty,
            amount = Random.Range(data.MinCoins, data.MaxCoins + 1)
        };
    }
}

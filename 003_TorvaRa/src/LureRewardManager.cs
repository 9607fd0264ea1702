using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Challenge item drop rates for exploration, banded small, medium or large by the lures the cat
/// went out with.
/// </summary>
public class LureRewardManager : BetterSingleton<LureRewardManager>
{
    [Header("Challenge item lures")]
    [SerializeField]
    private List<LuresManager.Lure> challengeItemLures;

    [Header("Challenge item amounts")]
    [SerializeField]
    private RewardRateMinMax challengeItemDropRates;

    /// <summary>
    /// The lure modifier is turned into a lure count as candy lures are (every 8% over 1x is one
    /// lure), clamped to the table. A roll below the small chance gives the small range, below
    /// small + medium the medium range, and anything else the large range.
    /// </summary>
    public MinMaxPair<int> GetChallengeItemDropRates(float luresChanceModifier)
    {
        if (challengeItemLures == null || challengeItemLures.Count == 0)
        {
            return challengeItemDropRates.SmallRewardRateRange;
        }

        int lureCount = Mathf.Clamp((int)((luresChanceModifier - 1.0f) * 100) / 8, 0, challengeItemLures.Count - 1);
        LuresManager.Lure lure = challengeItemLures[lureCount];

        float randomValue = UnityEngine.Random.Range(0.0f, 1.0f);
        if (randomValue < lure.smallLureChance)
        {
            return challengeItemDropRates.SmallRewardRateRange;
        }
        else if (randomValue < lure.smallLureChance + lure.mediumLureChance)
        {
            return challengeItemDropRates.MediumRewardRateRange;
        }

        return challengeItemDropRates.LargeRewardRateRange;
    }
}

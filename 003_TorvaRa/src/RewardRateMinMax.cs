/*
 * Serializable Inspector data holding min and max drop rates for small, medium and large rewards;
 * each property pairs them into a new MinMaxPair<int> on every read.
 */
using System;
using UnityEngine;

[Serializable]
public struct RewardRateMinMax
{
	public int MinSmallDropRate;
	public int MaxSmallDropRate;

	public int MinMediumDropRate;
	public int MaxMediumDropRate;

	public int MinLargeDropRate;
	public int MaxLargeDropRate;

	public MinMaxPair<int> SmallRewardRateRange =>  new MinMaxPair<int>(MinSmallDropRate, MaxSmallDropRate);
	public MinMaxPair<int> MediumRewardRateRange => new MinMaxPair<int>(MinMediumDropRate, MaxMediumDropRate);
	public MinMaxPair<int> LargeRewardRateRange => new MinMaxPair<int>(MinLargeDropRate, MaxLargeDropRate);
}

/*
 * Inspector-configured daily reward tables for six weeks plus coin, gem and treat ranges, with a
 * lookup that picks the table for a given day.
 */
using System;
using UnityEngine;

[Serializable]
public struct PlayerDataDailyRewards
{
	public int TotalDays;

	[Header("Rewards")]
	public DailyReward[] weekOneRewards;
	public DailyReward[] weekTwoRewards;
	public DailyReward[] weekThreeRewards;
	public DailyReward[] weekFourRewards;
	public DailyReward[] weekFiveRewards;
	public DailyReward[] weekSixRewards;
	
	[Header("Randomised rewards: min and max coin amounts")]
	public int MinCoins;
	public int MaxCoins;
	
	[Header("Randomised rewards: min and max gem amounts")]
	public int MinGems;
	public int MaxGems;

	[Header("Randomised rewards: min and max treat amounts")]
	public int MinTreats;
	public int MaxTreats;
	
	/// <summary>
	/// Below TotalDays the table is chosen by week, with day counted from 0: days 0 to 6 use week
	/// one, 7 to 13 week two, and 35 onward week six, so day 20 gives weekThreeRewards. From
	/// TotalDays on, it calls UpdateDailyRewards(7) when day is a multiple of 7 and
	/// LoadDailyRewards(7) otherwise.
	/// </summary>
	public DailyReward[] GetRewardsForDay( int day )
	{
		if( day >= TotalDays )
		{
			if( (day % 7) == 0 )
			{
				return DailyRewardsManager.Instance.UpdateDailyRewards( 7 );
			}
			return DailyRewardsManager.Instance.LoadDailyRewards( 7 );
		}

		int weeks = 7;

		if( day >= ( weeks * 5 ) )
		{
			return weekSixRewards;
		}

		if( day >= ( weeks * 4 ) )
		{
			return weekFiveRewards;
		}

		if( day >= ( weeks * 3 ) )
		{
			return weekFourRewards;
		}

		if( day >= ( weeks * 2 ) )
		{
			return weekThreeRewards;
		}

		if( day >= weeks )
		{
			return weekTwoRewards;
		}

		return weekOneRewards;
	}
}

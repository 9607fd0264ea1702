using System;
using UnityEngine;

[Serializable]
public struct PlayerDataLuckySpin
{
	/// <summary>
	/// Per-spin gem cost for the Lucky Wheel. Last member of array is 'one above the maximum spins'
	/// </summary>
	public int[] GemCost;	// (Obsolete) Gem spin cost based on free time-cooldown completion

	/// <summary>
	/// Controls how quickly the Lucky Wheel button is activated after cooldown (less time == quicker result)
	/// </summary>
	public int PanelDelay;  // How fast the button is being unlocked after cooldown (less time = quicker result)
	/// <summary>
	/// Spin cooldown duration in hours
	/// </summary>
	[Tooltip("Spin count cooldown duration in hours")]
	public int SpinCountCooldown;	// How many hours the user automatically gets for the Lucky Wheel
	/// <summary>
	/// Maximum visible spin count for the Lucky Wheel
	/// </summary>
	public int MaxSpinCount;	// How many times the user can spin before the cost goes up
	[Header("Level offsets")]
	/// <summary>
	/// Level offset for players between levels 1 and 11
	/// </summary>
	public int FurnitureLevelOffsetLevels1To11;	// 1 - 11
	/// <summary>
	/// Level offset for players between levels 12 and 21
	/// </summary>
	public int FurnitureLevelOffsetLevels12To21;	// 12 - 21
	/// <summary>
	/// Level offset for players between levels 22 and 31
	/// </summary>
	public int FurnitureLevelOffsetLevels22To31;	// 22 - 31
	/// <summary>
	/// Level offset for players between levels 32 and 41
	/// </summary>
	public int FurnitureLevelOffsetLevels32To41; // 32 - 41
	/// <summary>
	/// Level offset for players between levels 42 and 51
	/// </summary>
	public int FurnitureLevelOffsetLevels42To51;	// 42 - 51
	/// <summary>
	/// Level offset for players between levels 52 and 61
	/// </summary>
	public int FurnitureLevelOffsetLevels52To61;	// 52 - 61
	/// <summary>
	/// Level offset for players between levels 62 and 71
	/// </summary>
	public int FurnitureLevelOffsetLevels62To71;	// 62 - 71
	/// <summary>
	/// Level offset for players between levels 72 and 80
	/// </summary>
	public int FurnitureLevelOffsetLevels72To80;	// 72 - 80
	[Header("Weighted rewards")]
	/// <summary>
	/// Percentage chance to win special rewards
	/// </summary>
	[Range(0f, 100f)]
	public float ChanceSpecial;	// % chance to win special items
	/// <summary>
	/// Percentage chance to win normal rewards
	/// </summary>
	[Range(0f, 100f)]
	public float ChanceNormal;	// % chance to win normal items
	[Header("Min and max coin amounts")]
	/// <summary>
	/// Minimum coin reward
	/// </summary>
	public int MinCoins;			// Minimum currency to award if player wins currency
	/// <summary>
	/// Maximum coin reward
	/// </summary>
	public int MaxCoins;			// Maximum currency to award if player wins currency
	[Header("Min and max gem amounts")]
	/// <summary>
	/// Minimum gem reward
	/// </summary>
	public int MinGems;
	/// <summary>
	/// Maximum gem reward
	/// </summary>
	public int MaxGems;
	[Header("Min and max hardware amounts")]
	/// <summary>
	/// Minimum hardware reward
	/// </summary>
	public int MinHardware;		// Minimum hardware to award
	/// <summary>
	/// Maximum hardware reward
	/// </summary>
	public int MaxHardware;		// Maximum hardware to award
	[Header("Min and max treat amounts")]
	/// <summary>
	/// Minimum treat reward
	/// </summary>
	public int MinTreats;		// Minimum treats to award
	/// <summary>
	/// Maximum treat reward
	/// </summary>
	public int MaxTreats;		// Maximum treats to award
	
	/// <summary>
	/// With no costs configured the maximum is 999; otherwise it is the last array entry, the 'one
	/// above the maximum spins' price.
	/// </summary>
	private int MaxGemCost => !HasGemCosts ? 999 : GemCost[GemCost.Length - 1];
	private bool HasGemCosts => !(GemCost == null || GemCost.Length < 1);
	private bool gemCostOutOfBoundsErrorShown;
	
	/// <summary>
	/// Returns the gem price for the given spin index, falling back to the maximum cost when the
	/// array is empty, the index is out of range, or the spin count has reached MaxSpinCount.
	/// Because this is a struct, the error-shown flag only sticks on the copy being called.
	/// </summary>
	public int GetGemCost(int spinCount)
	{
		// Collects every failure case so that a single return path hands back MaxGemCost.
		bool shouldBail = false;

		// If we have any gem costs at all
		if( !HasGemCosts )
		{
			Debug.LogError( "GemCost Array Is Empty" );
			shouldBail = true;
		}

		// If we have enough gem costs to match the current spins available
		if( !shouldBail )
		{
			if( spinCount < 0 || spinCount >= GemCost.Length )
			{
				// The out-of-bounds error is logged once per run of bad calls, so an index
				// repeated every frame does not flood the console.
				if(!gemCostOutOfBoundsErrorShown)
				{
					Debug.LogError( "SpinCount parameter is out of bounds" );
					gemCostOutOfBoundsErrorShown = true;
				}
				shouldBail = true;
			}
		}

		// If we have enough gem costs to meet the maximum spins required, we're 'out of spins', charge the maximum amount
		if( shouldBail || spinCount >= MaxSpinCount )
		{
			return MaxGemCost;
		}

		// A valid lookup re-arms the out-of-bounds log so that the next bad index gets reported
		// again.
		gemCostOutOfBoundsErrorShown = false;

		// At this point, we have at least more gem costs than the maximum spins, and more gem costs than current spins,
		// and our spin count is within the maximum spins available to player, return gem costs based on current spin count
		return GemCost[ spinCount ];
	}

	/// <summary>
	/// Checks run from the highest band down, so each test only needs a lower bound. Levels above
	/// 80 fall into the top band, and zero or negative levels fall into the 1 to 11 band.
	/// </summary>
	public int GetFurnitureLevelOffset(int level)
	{
		// 72 - 80
		if( level > 71 )
		{
			return FurnitureLevelOffsetLevels72To80;
		}

		// 62 - 71
		if( level > 61 )
		{
			return FurnitureLevelOffsetLevels62To71;
		}

		// 52 - 61
		if( level > 51 )
		{
			return FurnitureLevelOffsetLevels52To61;
		}

		// 42 - 51
		if( level > 41 )
		{
			return FurnitureLevelOffsetLevels42To51;
		}

		// 32 - 41
		if( level > 31 )
		{
			return FurnitureLevelOffsetLevels32To41;
		}

		// 22 - 31
		if( level > 21 )
		{
			return FurnitureLevelOffsetLevels22To31;
		}

		// 12 - 21
		if( level > 11 )
		{
			return FurnitureLevelOffsetLevels12To21;
		}

		// 1 - 11
		return FurnitureLevelOffsetLevels1To11;
	}
}

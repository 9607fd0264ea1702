/*
 * Stores one gift tier's reward amounts as an editor-created asset, exposed read-only through
 * properties; the Has flags let a caller skip any reward whose amount is zero or negative.
 */
using UnityEngine;

/// <summary>
/// Rewards for Christmas Spec feature
/// </summary>
[CreateAssetMenu(fileName = "New GiftBoxReward.asset", menuName = "KittyKeeper/GiftBoxItems/GiftBoxReward")]
public class GiftBoxReward : ScriptableObject
{
	[SerializeField]
	private int candyCane;

	[SerializeField]
	private int coins;

	[SerializeField]
	private int gems;

	[SerializeField]
	private KittyItem[] kitty;

	public int CandyCane
	{
		get
		{
			return candyCane;
		}
	}

	public int Coins
	{
		get 
		{
			return coins;
		}
	}

	public int Gems
	{
		get 
		{
			return gems;
		}
	}

	public KittyItem[] Kitty
	{
		get
		{
			return kitty;
		}
	}

	public bool HasCandy
	{
		get
		{
			return candyCane > 0;
		}
	}

	public bool HasCoins
	{
		get
		{
			return coins > 0;
		}
	}

	public bool HasGems
	{
		get
		{
			return gems > 0;
		}
	}

	/// <summary>
	/// A null array and an empty array both count as no kitty reward, so an unassigned field means
	/// none.
	/// </summary>
	public bool HasKitties
	{
		get
		{
			return kitty != null && kitty.Length > 0;
		}
	}
}

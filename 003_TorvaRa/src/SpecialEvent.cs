/*
 * A ScriptableObject asset describing one timed special event: its theme, category, availability
 * window, unlock level, special offer and reward givers. Start and end dates come from server
 * values once UpdateWithServerDates fills them from config data keyed by the asset name. Until
 * then the date getters ask the SpecialEventManager singleton to request the dates and fall back
 * to parsing the serialized strings. Questions about whether the event is active, started or
 * complete, and how much time remains, are passed to static SpecialEventManager methods along with
 * this asset. OnEnable builds the playerRewards cache from specialRewardGivers and then calls
 * ConfigureReward on each giver.
 */
using TorvaRa.Networking;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The primary class describing a special event, holds information relating to the date which the
/// event should be available, as well as the rewards to be given to the player throughout the course
/// of the event. This class should also be used to store any important information pertaining specifically
/// to a certain event.
/// </summary>
[CreateAssetMenu(fileName = "New Special Event Category.asset", menuName = "KittyKeeper/SpecialEvents/SpecialEvent")]
public class SpecialEvent : ScriptableObject
{
	[SerializeField]
	private string themeName;

	[SerializeField]
	private string identifier;

	[SerializeField]
	private SpecialEventManager.EventCategory eventCategory = SpecialEventManager.EventCategory.None;

	/// <summary>
	/// The date is kept as text and read back with Convert.ToDateTime, so both writing and parsing
	/// use the current culture's format; the serialized value replaces this default.
	/// </summary>
	[SerializeField]
	private string startDate = DateTime.Now.ToString();

	[SerializeField]
	private string endDate = DateTime.Now.ToString();

	[SerializeField]
	[Header("Dates")]
	private bool editorDateTesting = false;

	/// <summary>
	/// Both stay null until UpdateWithServerDates runs, and null tells the date getters that no
	/// server value has arrived yet.
	/// </summary>
	private DateTime? serverStartDate = null;
	private DateTime? serverEndDate = null;

	[SerializeField]
	[Header("Minimum level unlock")]
	private int minimumLevel;

	[Header("Story moment trigger")]
	[SerializeField]
	private StoryMomentManager.AnytimeMomentTriggers anyTimeMomentTrigger = StoryMomentManager.AnytimeMomentTriggers.NONE;

	[SerializeField]
	[Header("Special Offer")]
	private KittyItem specialOfferPackageCat;

	[Header("IAP Item")]
	[SerializeField]
	private IAPItem specialOfferIAP;

	[Header("Rewards")]
	[SerializeField]
	private List<SpecialEventRewardGiver> specialRewardGivers;
	/// <summary>
	/// This is a runtime cache with no SerializeField attribute; it is rebuilt from
	/// specialRewardGivers.
	/// </summary>
	private List<SpecialEventReward> playerRewards = null;

	[SerializeField]
	private List<SpecialEventRewardGiver> forcedRewardsGivers = null;

	public string ThemeName
	{
		get
		{
			return themeName;
		}
	}

	public string Identifier
	{
		get
		{
			return identifier;
		}
	}

	public string Title
	{
		get
		{
			// The asset's object name is inserted into the translation key.
			return Translation.Get("SpecialEvents/{0}/Title", name);
		}
	}

	public SpecialEventManager.EventCategory EventCategory
	{
		get
		{
			return eventCategory;
		}
	}

	/// <summary>
	/// This getter returns false, so the serialized editorDateTesting flag, which EditorDate
	/// exposes, has no effect on StartDate or EndDate.
	/// </summary>
	bool EditorDateTesting
    {
		get
        {
			return false;
        }
    }

	public bool EditorDate
    {
		get
        {
			return editorDateTesting;
        }
		set
        {
			editorDateTesting = value;
        }
    }

	public DateTime StartDate
	{
		get
		{
			// Because EditorDateTesting is false, this branch runs both in the editor and on
			// devices.
			if(EditorDateTesting == false || Application.isEditor == false)
            {
				if(serverStartDate == null)
                {
					RequestServerDates();
                }

				// The field is checked again after the request. If it is still null, the
				// serialized string is parsed instead.
				if(serverStartDate != null)
                {
					return (DateTime)serverStartDate;
                }
			}

			// Convert.ToDateTime throws a FormatException on text it cannot parse and returns
			// DateTime.MinValue for a null string.
			return Convert.ToDateTime(startDate);
		}
	}

	public DateTime EndDate
	{
		get
		{
			if (EditorDateTesting == false || Application.isEditor == false)
			{
				if (serverEndDate == null)
				{
					RequestServerDates();
				}

				if (serverEndDate != null)
				{
					return (DateTime)serverEndDate;
				}
			}

			return Convert.ToDateTime(endDate);
		}
	}

	public int MinimumLevel
	{
		get
		{
			return minimumLevel;
		}
	}

	public StoryMomentManager.AnytimeMomentTriggers AnyTimeMomentTrigger
	{
		get
		{
			return anyTimeMomentTrigger;
		}
	}

	public KittyItem SpecialOfferPackageCat
    {
		get
        {
			return specialOfferPackageCat;
        }
    }

	public IAPItem SpecialOfferIAP
	{
		get
		{
			return specialOfferIAP;
		}
	}

	public List<SpecialEventRewardGiver> SpecialRewardGivers
	{
		get
		{
			return specialRewardGivers;
		}
	}

	public List<SpecialEventReward> PlayerRewards
	{
		get
		{
			// The cache is built on first access if OnEnable has not filled it yet.
			if (playerRewards == null)
			{
				PopulatePlayerRewards();
			}
			return playerRewards;
		}
	}

	/// <summary>
	/// Callers never get null from this property, even if the serialized list was never assigned.
	/// </summary>
	private List<SpecialEventRewardGiver> ForcedRewardsGivers
    {
		get
        {
			if(forcedRewardsGivers == null)
            {
				forcedRewardsGivers = new List<SpecialEventRewardGiver>();
            }

			return forcedRewardsGivers;
        }
    }

	public List<SpecialEventReward> GetForcedRewards(LocationItem location = null, bool onlyUnknowned = false)
    {
		List<SpecialEventReward> forcedRewards = new List<SpecialEventReward>();

		// If there are no forced givers, an empty list is returned rather than null.
		if (ForcedRewardsGivers.Count < 1)
			return forcedRewards;


		// FORCED REWARD GIVERS
		List<SpecialEventRewardGiver> newForcedRewardsGivers = ForcedRewardsGivers;

		// if we've supplied a location then only choose forced rewards from givers contained within the supplied location
		if (location != null)
		{
			// Givers are filtered to the Exploration giver type and to the given location.
			forcedRewards = SpecialEventManager.GetRewardsForGiver(newForcedRewardsGivers, SpecialEventManager.RewardGiverType.Exploration, location);
		}
		else
		{
			forcedRewards = SpecialEventManager.GetPlayerRewardsFromRewardGivers(newForcedRewardsGivers);
		}


		// only return reward items not owned (eg when exploring)
		if (onlyUnknowned)
        {
			// Rewards whose items the player already owns are dropped. Reward types that
			// RewardItemIsOwned does not handle count as not owned, so they stay in the list.
			forcedRewards = forcedRewards.Where(x => RewardItemIsOwned(x) == false).ToList();
		}

		return forcedRewards;
    }

	public static bool RewardItemIsOwned(SpecialEventReward rewardItem)
    {
		// Ownership is checked through the store class that matches the reward type. Any other
		// type is logged and reported as not owned.
		switch (rewardItem.GetEventRewardType())
		{
			case PlayerReward.Reward.Cat:
				return KittyItem.IsOwned(rewardItem.RewardItem as KittyItem);

			case PlayerReward.Reward.Furniture:
				return ShopFurnitureItem.IsOwned(rewardItem.RewardItem as ShopItem);

			case PlayerReward.Reward.Hat:
				return ShopHatItem.IsHatOwned(rewardItem.RewardItem as ShopHatItem);

			default:
				Debug.Log("Not Yet Implemented");
				break;
		}

		return false;
	}

	public bool IsActive()
	{
		return SpecialEventManager.EventIsActive(this);
	}

	public bool IsActiveAt(DateTime dateTime)
    {
		return SpecialEventManager.EventIsActive(this, dateTime);
    }

	public TimeSpan TimeRemaining()
	{
		return SpecialEventManager.SpecialEventTimeRemaining(this);
	}

	public TimeSpan TimeRemainingAt(DateTime dateTime)
	{
		return SpecialEventManager.SpecialEventTimeRemaining(this, dateTime);
	}

	private void OnEnable()
	{
		// The rewards are populated before the givers are configured.
		PopulatePlayerRewards();
		ConfigureGiversRewards();
	}

	void ConfigureGiversRewards()
    {
		for(int i = 0; i < specialRewardGivers.Count; i ++)
        {
			SpecialEventRewardGiver specialRewardGiver = specialRewardGivers[i];
			specialRewardGiver.ConfigureReward();
        }
    }

	void PopulatePlayerRewards()
    {
		playerRewards = SpecialEventManager.GetPlayerRewardsFromRewardGivers(specialRewardGivers);
    }

	private void OnValidate()
	{
		// Unity calls this after inspector edits, so the cached rewards follow changes to the
		// giver list.
		PopulatePlayerRewards();
	}

	public SpecialEventRewardGiver GetRewardGiver(SpecialEventReward specialEventReward)
    {
		// This returns the first matching giver, or null if no giver holds the reward.
		return specialRewardGivers.FirstOrDefault(x => x.SpecialEventReward == specialEventReward);
    }

	public List<SpecialEventRewardGiver> GetRewardGivers(SpecialEventReward specialEventReward)
    {
		return specialRewardGivers.Where(x => x.SpecialEventReward == specialEventReward).ToList();
    }

	public List<SpecialEventReward> GetRewardsOfType(PlayerReward.Reward type)
    {
		// This overload filters the cached playerRewards, while the next one searches the givers
		// so that it can also filter by giver type and giver object.
		return SpecialEventManager.GetRewardsOfType(playerRewards, type);
    }

	public List<SpecialEventReward> GetRewardsOfType(PlayerReward.Reward type, SpecialEventManager.RewardGiverType giverType = SpecialEventManager.RewardGiverType.None, ScriptableObject rewardGiver = null)
	{
		return SpecialEventManager.GetRewardsOfType(specialRewardGivers, type, giverType, rewardGiver);
	}

	public List<SpecialEventReward> GetRewardsForGiver(SpecialEventManager.RewardGiverType giverType = SpecialEventManager.RewardGiverType.None, ScriptableObject rewardGiver = null)
	{
		return SpecialEventManager.GetRewardsForGiver(specialRewardGivers, giverType, rewardGiver);
	}

	public bool HasRewardGiver(SpecialEventRewardGiver specialEventRewardGiver)
    {
        foreach (SpecialEventRewardGiver giver in specialRewardGivers)
        {
            if (giver == specialEventRewardGiver)
            {
                return true;
            }
        }
        return false;
    }

	public bool HasReward(SpecialEventReward specialEventReward)
    {
		// The result is true when at least one giver in specialRewardGivers holds the reward.
		return GetRewardGiver(specialEventReward) != null;
    }

	public bool IsComplete()
	{
		return SpecialEventManager.IsSpecialEventComplete(this);
	}

	public void Complete()
	{
		SpecialEventManager.CompleteSpecialEvent(this);
	}

	public bool IsStarted()
    {
		return SpecialEventManager.IsSpecialEventStarted(this);
    }


	void RequestServerDates()
    {
		// The manager handles the request; any results come back through UpdateWithServerDates.
		BetterSingleton<SpecialEventManager>.Instance.RequestServerDates();
    }

	public void UpdateWithServerDates(MKConfig.ConfigData configData)
    {
		// Keys are built from the asset name. For example, an asset named Winter reads
		// Winter_EventStartDate and Winter_EventEndDate, and the parsed serialized dates are
		// passed as the fallback values.
		serverStartDate = configData.TryGetValue<DateTime>(string.Format("{0}_EventStartDate", name), Convert.ToDateTime(startDate));
		serverEndDate = configData.TryGetValue<DateTime>(string.Format("{0}_EventEndDate", name), Convert.ToDateTime(endDate));
	}
}

/*
 * Defines the shared data and rules for shop item assets and their cost. Awake calls the subclass
 * SetCategory, which fills itemCategory when the asset loads, since that field is not serialized.
 * Lock state and quantity depend on the player's level, the minimum level and the daily-reward
 * flag. Store availability is checked against the availability list at server time. ShopItemCost
 * turns a cost type and amount into rich-text strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class ShopItem : ScriptableObject, iAvailabilityItemChecking
{
	[SerializeField]
	[Header("Properties")]
	protected string itemId;
	[SerializeField]
	protected string itemName;
	[SerializeField]
	protected ShopItemCost itemCost;

	[SerializeField]
	[Header("Coin Multiplier")]
	protected float coinMultiplier;

	[SerializeField]
	[Header("XP Multiplier")]
	protected float xpMultiplier;

	[SerializeField]
	[Header("Requirements")]
	protected int quantity = 1;

	// the location at which this item will be placed
	protected LocationItem location;

	/// <summary>
	/// Not serialized; each subclass sets it in SetCategory, which runs from Awake.
	/// </summary>
	protected ItemManager.ItemCategories itemCategory;

	[SerializeField]
	protected int minimumLevel;

	/// <summary>
	/// As a public field it is serialized with the asset; DailyRewardUnlocked sets it.
	/// </summary>
	public bool dailyRewardUnlocked = false;

	[SerializeField]
	protected bool priorityUnlock = false;

	[SerializeField]
	private bool specialEventItem;

	[SerializeField]
	private string specialEventId;

	[SerializeField]
	private bool kittyAdventuresItem;

	public string ItemId => itemId;
	/// <summary>
	/// Translates NameTerm; the base template becomes a full key only once a subclass fills its
	/// placeholders.
	/// </summary>
	public string ItemName => Translation.Get(NameTerm);
	public string ItemNameAsUniqueID => itemName;

	// "ShopItems/[category_name]/[unique_id[0 to 5]]/name"
	public virtual string NameTerm => "ShopItems/{0}/{1}/Name";
	public ShopItemCost ItemCost => itemCost;
	public float CoinMultiplier => coinMultiplier;
	public float XpMultiplier => xpMultiplier;

	public LocationItem Location
	{
		get
		{
			return location;
		}
		set
		{
			location = value;
		}
	}

	public virtual int Quantity
	{
		get
		{
			// hack: dailyRewardUnlocked flag keeps all items below their level quantity-limit
			if (BetterSingleton<PlayerLevel>.Instance.Level < minimumLevel && dailyRewardUnlocked)
			{
				// Example: with minimum level 8, player level 5 and the flag set, the quantity
				// reads 1 whatever the serialized value.
				return 1;
			}

			return quantity;
		}
	}

	public ItemManager.ItemCategories ItemCategory => itemCategory;
	public int MinimumLevel => minimumLevel;
	public bool IsNew { get; set; }

	// I hate this, but whatever. SpritePaths can be useful.
	public virtual string GetSpriteResourcePath(bool thumbnail = false)
	{
		// The full image path is ShopItemImages/<itemId> and the thumbnail is
		// ShopItemImages/Thumbs/<itemId>; subclasses may override the folder.
		return string.Format("ShopItemImages/{0}", (thumbnail ? "Thumbs/" : string.Empty) + itemId);
	}
	public virtual string SpriteThumbnailResourcePath => GetSpriteResourcePath(true);
	public virtual string SpriteResourcePath => GetSpriteResourcePath(false);
	


	[Header("Availability")]
    [SerializeField]
    private List<AvailabilityItem> availabilityItems;

    public List<AvailabilityItem> AvailabilityItems
    {
        get
        {
			// Created on first access so availability checks never see null.
			if (availabilityItems == null) {
				availabilityItems = new List<AvailabilityItem>();
			}
            return availabilityItems;
        }
    }

	public bool ItemLocked
	{
		get
		{
			// if we've level locked an item and its daily rewarded, but we haven't
			// placed it and we have at least one to place
			if (dailyRewardUnlocked && minimumLevel > (int)BetterSingleton<PlayerLevel>.Instance.Level
				&& ItemManager.Instance.GetItemPlacedCount(this) < ItemManager.Instance.GetItemOwnedCount(this))
			{
				// Example: with minimum 10, player level 6, the item daily-rewarded, 2 owned and 1
				// placed, the item is unlocked so the spare can be placed. Once both are placed it
				// locks again.
				return false;
			}

			// Otherwise the item is locked exactly while the player's level is below minimumLevel.
			return minimumLevel > (int)BetterSingleton<PlayerLevel>.Instance.Level;
		}
	}

	public bool PriorityUnlock => priorityUnlock;

	public bool IsSpecialEventItem => specialEventItem;
	public string SpecialEventId => specialEventId;
	public bool IsKittyAdventuresItem => kittyAdventuresItem;

	public void DailyRewardUnlocked()
	{
		dailyRewardUnlocked = true;
	}

	public int GetCount()
	{
		int ct = 0;

		// Counts placed copies across all rooms by matching ItemId on each loaded furniture item's
		// data; rooms without furniture data or items are skipped.
		foreach (RoomManager rm in HouseController.Instance.AllRooms())
		{
			if (rm.RoomFurniture == null)
			{
				continue;
			}
			if (rm.RoomFurniture.LoadedItems.Count == 0)
			{
				continue;
			}
			foreach (FurnitureItem fi in rm.RoomFurniture.LoadedItems)
			{
				if (fi.Data.ItemId == itemId)
				{
					ct++;
				}
			}
		}
		return ct;
	}

	public bool AvailableInStore()
	{
		// Uses server time rather than device time.
		DateTime now = Utils.Date.GetServerTime();
		return AvailabilityItem.CheckAvailablitiesAt(AvailabilityItems, now);
	}

	public bool AvailableInStoreAt(DateTime dateTime)
	{
		return AvailabilityItem.CheckAvailablitiesAt(AvailabilityItems, dateTime);
	}

	public bool AddAvailability(AvailabilityItem availabilityItem)
	{
		return AvailabilityItem.AddAvailability(AvailabilityItems, availabilityItem);
	}
	protected abstract void SetCategory();

	private void Awake()
	{
		// Runs when Unity creates or loads the asset.
		SetCategory();
	}
}

[System.Serializable]
public class ShopItemCost
{
	/// <summary>
	/// The format arguments are the sprite name, taken from the CostTypes name, and the formatted
	/// amount.
	/// </summary>
	public const string CostFormat = "<sprite name=\"{0}\"> {1}";
	public const string CostSizeFormat = "<size=+{0}><sprite name=\"{1}\"></size> {2}";

	public enum CostTypes
	{
		/// <summary>
		/// Enum names double as sprite names in the cost strings, so renaming a value changes the
		/// sprite that is looked up.
		/// </summary>
		Coin = 0,
		Gem,
		Candy,
		Ribbon
	}

	[SerializeField]
	private CostTypes costType;

	[SerializeField]
	private int costAmount;

	public CostTypes CostType => costType;
	public int CostAmount => costAmount;

	public string CostString
	{
		get
		{
			if (costAmount > 0)
			{
				// n0 groups thousands with no decimals using the current culture; for example, Gem
				// 1500 gives the Gem sprite and then 1,500 in an English culture. Zero or negative
				// amounts fall through to the translated Free label.
				return string.Format(CostFormat, costType.ToString(), costAmount.ToString("n0"));
			}

			return Translation.Get("Panels/Common/Status/Free");
		}
	}

	public string CostStringWithIconSize(int iconSize)
	{
		if (costAmount > 0)
		{
			// iconSize is a relative enlargement: 4 produces <size=+4> around the sprite.
			return string.Format(CostSizeFormat, iconSize, costType.ToString(), costAmount.ToString("n0"));
		}

		return Translation.Get("Panels/Common/Status/Free");
	}
}

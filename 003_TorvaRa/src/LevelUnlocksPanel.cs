/*
 * Previews what the player gets at the next level. It shows a description, the player's XP against
 * the current level's threshold, and two horizontal scroll lists of reward cells. FillItems builds
 * coin and gem rewards in one list, and furniture items, a room and a location for the next level
 * in the other. Each cell it creates starts a coroutine that scrolls its list back to the start
 * after the frame's layout. The cells are destroyed on hide.
 */
using TorvaRa;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelUnlocksPanel : Panel
{
	/// 
	/// Inspector
	/// 

	[SerializeField]
	private KittyButton closeButton;

	[SerializeField]
	private ResultCell currencyCellPrefab;

	[SerializeField]
	private ResultCell categoryCellPrefab;

	[SerializeField]
	private ScrollRect currencyScrollRect;

	[SerializeField]
	private Transform currencyContent;

	[SerializeField]
	private ScrollRect categoryScrollRect;

	[SerializeField]
	private Transform categoryContent;

	[SerializeField]
	private TextMeshProUGUI description;

	[SerializeField]
	[Header("Level progress")]
	private LevelBar levelProgress;

	[SerializeField]
	private TextMeshProUGUI levelProgressAmount;

	[SerializeField]
	private TextMeshProUGUI nextLevel;

	[SerializeField]
	private TextMeshProUGUI nextLevelStar;

	/// 
	/// Privates
	/// 

	private RoomManager room;

	private LocationItem location;

	private PlayerLevel.LevelData? nextLevelData;

	public int NextLevel
	{
		get
		{
			// Clamped: level 7 with a maximum of 50 gives 8, while a player at the maximum gets
			// the maximum itself.
			if ((int)PlayerLevel.Instance.Level >= PlayerLevel.Instance.MaxLevel)
			{
				return PlayerLevel.Instance.MaxLevel;
			}

			return (int)PlayerLevel.Instance.Level + 1;
		}
	}

	/// <summary>
	/// Read again on every access, at NextLevel - 1; for next level 8 this is DataForLevel(7).
	/// </summary>
	public PlayerLevel.LevelData? NextLevelData => PlayerLevel.Instance.DataForLevel(NextLevel-1);

	protected override void OnShow()
	{
		base.OnShow();

		if (description != null)
		{
			description.text = string.Format(Translation.Get("Panels/LevelUnlocksPanel/Description"), NextLevel);
		}

		UpdateLevelProgress();
		FillItems();
	}

	private void UpdateLevelProgress()
	{
		if (nextLevel != null)
		{
			nextLevel.text = $"{NextLevel}";
		}

		if (nextLevelStar != null)
		{
			nextLevelStar.text = $"{NextLevel}";
		}

		int playerCount = PlayerLevel.Instance.XP.Value;
		// The label shows total XP against the current level's pointsNeeded, with "n0" group
		// separators, such as "1,250 / 2,000".
		int levelXPMax = PlayerLevel.Instance.DataForLevel((int)PlayerLevel.Instance.Level).Value.pointsNeeded;

		if (levelProgressAmount != null)
		{
			levelProgressAmount.text = $"{playerCount.ToString("n0")} / {levelXPMax.ToString("n0")}";
		}

		// At the maximum level the bar is not animated.
		if ((PlayerLevel.Instance.Level.Value < PlayerLevel.Instance.MaxLevel) && levelProgress != null)
		{
			levelProgress.Animate(0, PlayerLevel.Instance.XP.Value);
		}
	}

	protected override void OnHide()
	{
		ClearItems();

		base.OnHide();
	}

	private void ClearItems()
	{
		foreach (Transform child in currencyContent)
		{
			if (child != null)
			{
				Destroy(child.gameObject);
			}
		}
		foreach (Transform child in categoryContent)
		{
			if (child != null)
			{
				Destroy(child.gameObject);
			}
		}
	}

	private List<BaseReward> CurrencyRewards(int level)
	{
		List<BaseReward> result = new List<BaseReward>();

		if (NextLevelData == null)
		{
			return result;
		}

		// Both coin and gem cells are added whatever their amounts, including zero.
		result.Add(new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, NextLevelData.Value.coinReward, "NextLevelUp")));
		result.Add(new GemReward(new PlayerReward(PlayerReward.Reward.Gems, NextLevelData.Value.gemReward, "NextLevelUp")));

		return result;
	}

	private List<BaseReward> CategoryRewards(int level)
	{
		List<BaseReward> result = new List<BaseReward>();

		var items = new List<ShopItem>();
		if (NextLevelData == null)
		{
			return result;
		}

		//insert priority unlock items first
		foreach (var item in ItemManager.Instance.AllItemsForMinimumLevel(level, true))
		{
			ShopFurnitureItem furnitureItem = item as ShopFurnitureItem;
			if (furnitureItem != null && furnitureItem.IsFindable)
			{
				continue;
			}

			if (!item.PriorityUnlock)
			{
				items.Add(item);
			}
			else
			{
				items.Insert(0, item);
			}
		}
		foreach (var item in items)
		{
			// Flags each previewed item as new on the item object itself.
			item.IsNew = true;
			result.Add(new FurnitureReward(new PlayerReward(PlayerReward.Reward.Furniture, 1, "NextLevelUp"), item, false));
		}

		// The room and location rewards are added only when the next level's data resolves to one.
		room = HouseController.Instance.GetRoom(NextLevelData.Value.roomUnlock);
		if (room != null)
		{
			result.Add(new RoomReward(new PlayerReward(PlayerReward.Reward.Room, 0, string.Empty), room));
		}

		location = NextLevelData.Value.exploreLocation;
		if (location != null)
		{
			result.Add(new LocationReward(new PlayerReward(PlayerReward.Reward.Location, 0, string.Empty), location));
		}

		return result;
	}

	private ResultCell CreateCell(ResultCell prefab, Transform parent, ScrollRect scrollRect, BaseReward reward, float delay = -1.0f)
	{
		if (reward == null)
		{
			return null;
		}

		ResultCell cell = Instantiate(prefab, parent);

		if (cell == null)
		{
			return null;
		}

		cell.ConfigureCell(reward, delay);

		if (scrollRect != null)
		{
			StartCoroutine(Reposition(scrollRect));
		}

		return cell;
	}

	IEnumerator Reposition(ScrollRect scrollRect)
	{
		// Waiting for the end of the frame lets layout size the new content before the position is
		// reset; 0 is the left edge.
		yield return new WaitForEndOfFrame();
		if (scrollRect != null)
		{
			scrollRect.horizontalNormalizedPosition = 0;
		}
	}

	private List<ShopItem> GetAllShopItemsWithLevel(int level)
	{
		return ItemManager
			.Instance
			.ShopItems.Where(item => (item != null && item.MinimumLevel == level))
			.ToList();
	}

	private void FillItems()
	{
		ClearItems();

		if (NextLevelData == null)
		{
			return;
		}

		// Every cell is given the same delay of 0.
		float delay = 0.0f;
		foreach (var reward in CurrencyRewards(NextLevel))
		{
			CreateCell(currencyCellPrefab, currencyContent, currencyScrollRect, reward, delay);
		}

		foreach (var reward in CategoryRewards(NextLevel))
		{
			CreateCell(categoryCellPrefab, categoryContent, categoryScrollRect, reward, delay);
		}
	}

	public override void OnBackPressed()
	{
		// Back works only while the close button exists and is interactable.
		if (closeButton != null && closeButton.Interactable)
		{
			Hide();
		}
	}
}

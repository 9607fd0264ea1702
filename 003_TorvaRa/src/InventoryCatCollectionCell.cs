/*
 * Shows one kitty in the collection grid with name, level, placement, exploring and lock badges,
 * stat multipliers and an XP bonus. The cat sprite is not loaded in Configure: CheckSprite loads
 * it only while the cell is visible to the UI camera and releases it when it leaves view, using
 * two flags that Configure resets for each new kitty. Update refreshes the giveaway countdown
 * every frame for kitties on visiting quests. Selection reports the cell's index to the delegate
 * given to Configure.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TorvaRa;

public class InventoryCatCollectionCell : InventoryShopPanelCell
{
	[SerializeField]
	private TextMeshProUGUI titleText;

	[SerializeField]
	private Image houseImage;

	[SerializeField]
	private Image exploreImage;

	[SerializeField]
	private Image levelImage;

	[SerializeField]
	private TextMeshProUGUI level;

	[SerializeField]
	private Image lockImage;

	[SerializeField]
	private MultipliersCell multipliers;

	[SerializeField]
	private Transform giveawayContainer;

	[SerializeField]
	private TextMeshProUGUI giveawayTimeRemaining;

	[SerializeField]
	private TextMeshProUGUI giveawayOnQuest;

	[SerializeField]
	private Image xpImage;

	[SerializeField]
	private TextMeshProUGUI xpMultiplier;

	public delegate void OnCellIndexSelectedDelegate(int index);
	private int index;
	private OnCellIndexSelectedDelegate cellIndexSelectedDelegate;
	private CustomKittyAttributes kitty;

	bool catSpriteSetSuccessfully = false;
	bool catSpriteSetSinceLastBecameVisible = false;

	public override void OnCellSelected()
	{
		if(cellSelectedDelegate != null)
			cellSelectedDelegate();
		if (cellIndexSelectedDelegate != null)
			cellIndexSelectedDelegate(index);
	}

	/// <summary>
	/// A cat counts as unavailable when the player does not own it, it cannot be purchased, and it
	/// is not away on a visiting quest.
	/// </summary>
	private bool IsCatUnavailable(CustomKittyAttributes kitty, bool purchasable)
	{
		return !BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(kitty.catId)
			&& !purchasable
			&& !BetterSingleton<PlayerKitties>.Instance.KittiesOnVisitingQuests.Contains(kitty);
	}

	private bool IsCatUnavailableCached(bool playerKittiesContainsKitty, bool purchasable, CustomKittyAttributes kitty)
	{
		return !playerKittiesContainsKitty
			&& !purchasable
			&& BetterSingleton<PlayerKitties>.Instance.KittiesOnVisitingQuests.Contains(kitty);
	}

	public void Configure(CustomKittyAttributes kitty, int index, OnCellIndexSelectedDelegate cellSelected = null)
	{
		this.kitty = kitty;
		itemImage.preserveAspect = true;

		cellIndexSelectedDelegate = cellSelected;
		this.index = index;

		SetItemImageAsTransparent();

		// A null kitty produces a locked empty slot and returns before the sprite flags are reset
		// or multipliers read.
		if (kitty == null)
		{			
			titleText.text = string.Empty;
			houseImage.gameObject.SetActive(false);
			exploreImage.gameObject.SetActive(false);
			lockImage.gameObject.SetActive(true);
			levelImage.gameObject.SetActive(false);
			level.text = string.Empty;
			SetItemImageColour(true);
			multipliers.ConfigureMultipliers(1.0f, 1.0f, 1.0f, false);
			backgroundImage.gameObject.SetActive(false);
			xpImage.gameObject.SetActive(false);
			xpMultiplier.text = string.Empty;
			ShowGiveawayTimer(false);

			return;
		}
				
		KittyItem kittyItem = KittyManager.Instance.GetKittyItem(kitty.catId);
		bool purchasable = (kittyItem != null && kittyItem.Purchasable);
		bool playerKittiesContainsKitty = BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(kitty.catId);

		// Tint is chosen from the live ownership and quest lookups, while the lock and level
		// badges below use the cached ownership result.
		SetItemImageColour(IsCatUnavailable(kitty, purchasable));
		// Clearing both flags makes the next CheckSprite load this kitty's sprite once the cell is
		// visible.
		catSpriteSetSuccessfully = false;
		catSpriteSetSinceLastBecameVisible = false;

		titleText.text = kitty.personalities;
		houseImage.gameObject.SetActive(kitty.owned && kitty.placed);
		exploreImage.gameObject.SetActive(kitty.exploring);
		lockImage.gameObject.SetActive(!playerKittiesContainsKitty);
		levelImage.gameObject.SetActive(playerKittiesContainsKitty);
		level.text = kitty.level.ToString();
		multipliers.ConfigureMultipliers(kitty.luckMultiplier, kitty.coinMultiplier, kitty.xpMultiplier, false);
		UpdateTimers();
		GetMultipliers();
	}

	private void Update()
	{
		UpdateTimers();
	}

	private void UpdateTimers()
	{
		if (BetterSingleton<PlayerKitties>.Instance.KittiesOnVisitingQuests.Contains(kitty))
		{
			ShowGiveawayTimer(true);
			GetGiveawayRemainingTime();
		}
		else
		{
			ShowGiveawayTimer(false);
		}
	}

	/// <summary>
	/// Shows the XP badge only for a base XP above 100 percent; e.g. 150 shows "150%", while 100 or
	/// less hides the badge.
	/// </summary>
	private void GetMultipliers()
	{
		int xpPercent = BetterSingleton<PlayerKitties>.Instance.CalculateBaseXP(kitty);
		if( xpPercent <= 100 )
		{
			xpImage.gameObject.SetActive(false);
		}
		else
		{
			xpImage.gameObject.SetActive(true);
			xpMultiplier.text = string.Format("{0}%", xpPercent);
		}
	}

	/// <summary>
	/// Called from outside as visibility may change; while visible it loads the sprite if none is
	/// held, and while hidden it releases any held sprite and allows a reload on the next visible
	/// check.
	/// </summary>
	public void CheckSprite()
	{
		//  check if the sprite is visible on the parent object, if so and we need to create the cat image, do it
		RectTransform thisRectTransform = (RectTransform)transform;
		bool visibleOnParent = thisRectTransform.IsVisibleFrom(MasterCamera.Instance.UiCam);
		if (kitty != null && visibleOnParent)
        {
			backgroundImage.gameObject.SetActive(true);

			if (catSpriteSetSuccessfully == false && catSpriteSetSinceLastBecameVisible == false)
			{
				// A failed load leaves both flags false, so the load is retried on the next call
				// while the cell stays visible.
				catSpriteSetSuccessfully = SetItemImage(ManagedSprite.GetParameterWrapper(kitty, true, SpriteManager.TransparentSprite));
				if (catSpriteSetSuccessfully == true)
					catSpriteSetSinceLastBecameVisible = true;
			}
		}
		else
		{
			backgroundImage.gameObject.SetActive(false);
			if (catSpriteSetSuccessfully == true)
			{
				SpriteCleanUp();
				catSpriteSetSuccessfully = false;
			}
			catSpriteSetSinceLastBecameVisible = false;
		}
	}

	protected override void SpriteCleanUp()
    {
		TorvaRa.MKLog.Log("CLEANING SPRITE FOR CAT: " + kitty.catId, "yellow");
		base.SpriteCleanUp();
    }

	private void ShowGiveawayTimer(bool show = true)
	{
		if (giveawayContainer != null)
			this.giveawayContainer.gameObject.SetActive(show);
		if (giveawayOnQuest != null)
			this.giveawayOnQuest.gameObject.SetActive(show);
	}

	/// <summary>
	/// DateTime.MaxValue marks a kitty whose giveaway has not started; adding hours to it would
	/// throw, so it is skipped. E.g. a start at 10:00 with a 24-hour duration expires at 10:00 the
	/// next day, compared against local time.
	/// </summary>
	private void GetGiveawayRemainingTime()
	{
		if (kitty.giveawayStart < DateTime.MaxValue && PlayerDataManager.Instance != null)
		{
			DateTime expireDate = kitty.giveawayStart.AddHours(PlayerDataManager.Instance.Quests.GiveawayQuestDuration);
			TimeSpan diff = (expireDate - DateTime.Now);
			giveawayTimeRemaining.text = Utils.Date.TimeFormat(diff);
		}
	}
}

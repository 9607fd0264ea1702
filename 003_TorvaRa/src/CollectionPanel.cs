/*
 * Shows the player's cat collection as one tab per rarity, with a scrolling list of cells for the
 * chosen rarity, and lets the player act on the selected cat by buying it, opening the map to
 * explore for it, placing it in a room for coins, or viewing it. A Configure method sets flags and
 * calls Show. OnShow works out the placing cost and builds the tabs, and selecting a tab fills the
 * cells. Each cell's selection callback stores the cat in cka, sets the purchasable and explorable
 * flags and sets the action button's text, which OnAction reads to decide what to do. OnHide
 * destroys the cells and tabs, and the FTU methods lock tabs and buttons for the tutorial.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TorvaRa;
using Utils;

public class CollectionPanel : Panel
{
	[Header("Scroll-view")]
	[SerializeField] CollectionCell collectionCellPrefab;
	[SerializeField] Transform collectionScrollParent;

	[SerializeField] CollectionTabButton collectionTabPrefab;
	[SerializeField] Transform collectionTabParent;

	[SerializeField] TextMeshProUGUI catName;
	[SerializeField] ManagedImage catImage;
	[SerializeField] TextMeshProUGUI purchase;
	/// <summary>
	/// Set by the cell selection callback for the selected cat and reset on each new selection;
	/// OnAction reads purchasable to decide whether to start a purchase, and
	/// BackToCollectionFromExplore reads explorable.
	/// </summary>
	bool purchasable;
	bool explorable;
	bool Purchasable { get { return purchasable; } }
	bool Explorable { get { return explorable; } }

	[SerializeField] KittyButton action;

	[SerializeField] TextMeshProUGUI placedAmount;
	[SerializeField] KittyButton closeButton;

	[SerializeField] Image multiplierImage;
	[SerializeField] TextMeshProUGUI multiplier;
	[SerializeField] RewardsBadge rewardsBadge;
	[SerializeField] Image mapImage;

	[SerializeField] TextMeshProUGUI homeCount;
	[SerializeField] TextMeshProUGUI collectionCount;
	[SerializeField] TextMeshProUGUI findableCount;

	List<CollectionCell> collectionCells;
	List<CollectionTabButton> collectionTabButtons;
	CollectionTabButton selectedTabButton;
	/// <summary>
	/// Attributes of the currently selected cell, set by the selection callback; OnAction,
	/// AddToHouse, CheckPlacement and OnInfoSelected all act on it, so a cell must have been
	/// selected before they run.
	/// </summary>
	CustomKittyAttributes cka;

	/// <summary>
	/// Static, so the last selected cell index is kept across hides and is shared by every
	/// instance; FillItems only reselects it when it is within the new tab's cell count.
	/// </summary>
	static int selectionIndex;
	/// <summary>
	/// Recomputed in OnShow; a cat new to the house costs the full amount, while an owned cat that
	/// is not placed costs half with integer division, so 101 becomes 50.
	/// </summary>
	int placeCatCost;
	CollectionPanelOpenedDelegate openedDelegate;
	CustomKittyAttributes focusOnOpen;
	bool shouldLockTabs;
	bool shouldLockAction;
	TutorialHand tutorialHand;
	bool ignoreRestoreOnClose;

	public bool explore;
	public bool clearItems;

	public delegate void CollectionPanelOpenedDelegate();

	public void Configure()
	{
		// Points the remembered selection at the last common cat; with no common cats this is -1,
		// which the range check in FillItems skips.
		selectionIndex = GetCatsWithRarity().Count - 1;

		clearItems = false;
		Show();
	}

	public void ConfigureItems()
	{
		// FillTabs passes clearItems on as clearSelection, so opening this way selects the first
		// cell after any remembered one.
		clearItems = true;
		Show();
	}

	public void Configure(CustomKittyAttributes focusOnCat)
    {
		// Read in OnShow to jump to this cat's tab and cell, and cleared again in OnHide.
		focusOnOpen = focusOnCat;
		clearItems = false;
		Show();
	}

	string PurchaseText(int amount)
	{
		return string.Format("<sprite name=\"Coin\">{0}", amount.ToString("n0"));
	}

	/// <summary>
	/// Common shows placed over collected common cats, so 3 of 5 placed gives "3/5"; any other
	/// rarity shows collected cats over every cat of that rarity that KittyManager knows about.
	/// </summary>
	string PlacedCount(KittyController.Rarity rarity = KittyController.Rarity.Common)
	{
		if (rarity != KittyController.Rarity.Common)
		{
			return string.Format("{0}/{1}", GetCatsWithRarity(rarity).Count, KittyManager.Instance.GetKittiesWithRarity(rarity).Count);
		}

		var catsWithRarity = GetCatsWithRarity(rarity);
		var placed = 0;
		foreach (var cat in catsWithRarity)
        {
			if (cat.placed)
				placed += 1;
        }

		return string.Format("{0}/{1}", placed, catsWithRarity.Count);
	}

	void ClearItems()
	{
		// Unity's Destroy takes effect at the end of the frame, so the children are still present
		// for the rest of this frame while the list is emptied at once.
		foreach (Transform child in collectionScrollParent)
		{
			Destroy(child.gameObject);
		}

		if (collectionCells != null && collectionCells.Count > 0)
			collectionCells.Clear();
	}

    void GetCounts
    (
	    KittyController.Rarity rarity)
    {
	    homeCount.text = $"{BetterSingleton<PlayerKitties>.Instance.GetHomeCount(rarity)}";
	    collectionCount.text = $"{BetterSingleton<PlayerKitties>.Instance.GetCollectionCount(rarity)}";
	    findableCount.text = $"{BetterSingleton<PlayerKitties>.Instance.GetFindableCount(rarity)}";
    }

    /// <summary>
    /// Updates the three count labels, then for any rarity other than Common merges in every known
    /// cat of that rarity. Union keeps the player's own entries first and drops later entries that
    /// the comparer treats as equal, so cats the player has not collected still get cells.
    /// </summary>
    List<CustomKittyAttributes> GetCatCollection(KittyController.Rarity rarity)
    {
		GetCounts(rarity);

		var catInCollection = GetCatsWithRarity(rarity);
		if (rarity != KittyController.Rarity.Common)
		{	
			catInCollection = catInCollection.Union(KittyManager.Instance.GetAttributesFromRarity(rarity), new CustomKittyAttributesComparer()).ToList();
        }

		return catInCollection;
    }

	/// <summary>
	/// Acts only after OnAction opened the map to explore for a cat and while this panel is the
	/// active one, bringing back the preview and clearing the explore flag.
	/// </summary>
	public void BackToCollectionFromExplore()
    {
		if (Explorable && explore && Singleton<PanelManager>.Instance.GetActivePanel() == this)
		{
			ShowPreviewUI(true);
			explore = false;
		}
	}

	void FillItemsWithRarity(KittyController.Rarity rarity)
	{
		if (collectionCells == null)
		{
			collectionCells = new List<CollectionCell>();
		}

		ClearItems();

		var collection = GetCatCollection(rarity);
		CollectionCell collectionCell;
		int i = 0;

		// Sort limited edition rarity
		if (rarity == KittyController.Rarity.LimitedEdition)
		{
			// Orders limited edition cats by their daily reward day; cats not found among those
			// rewards get -1 and sort first, and List.Sort does not keep the order of ties.
			collection.Sort((x, y) =>
			{
				var xIndex = GetDailyRewardCatIndex(x.catId);
				var yIndex = GetDailyRewardCatIndex(y.catId);
				var diff = 0;
				if (xIndex < yIndex)
				{ 
					diff = -1;
				} 
				else if (yIndex < xIndex)
                {
					diff = 1;
                }

				return diff;
			});
		}

		foreach (var cat in collection)
		{
			collectionCell = Instantiate(collectionCellPrefab, collectionScrollParent);
			if ((collectionCell != null))
			{
				// The running index becomes the cell's position; the cell hands it back as idx,
				// and the callback stores it in selectionIndex.
				collectionCell.Configure(cat, i++);

                // Builds the action button text in steps, and each later step can override an
                // earlier one: owned gives the half cost or View; not owned gives the full cost;
                // Special, unplaced and collected gives Add; exploring gives Find; not collected
                // gives View for Hero or Explore otherwise; a purchasable item gives Purchase; an
                // uncollected limited edition cat found in the rewards gives its day.
                collectionCell.SetSelectionDelegate((cka, idx) =>
				{
					purchasable = false;
					explorable = false;
					this.cka = cka;
					rewardsBadge.gameObject.SetActive(false);

					// Name
					catName.text = cka.Name;
                    if (catImage != null)
                    {
						// Image
						catImage.SetSpriteAsTransparent();
						catImage.SetSprite(ManagedSprite.GetParameterWrapper(cka));
					}					
					// Action text
					if (BetterSingleton<PlayerKitties>.Instance.IsOwned(cka))
					{
						var otherCat = HouseController.Instance.FindCatInRooms(cka.catId);
						// An owned cat that is neither found in a room nor marked as placed offers
						// placing at half cost; otherwise the button only views it.
						purchase.text = (otherCat == null && cka.placed == false) ?
										PurchaseText(placeCatCost / 2) : Translation.Get("Panels/Common/Term/View");
						if (!action.Interactable)
                        {
							action.Interactable = true;
                        }
                    }
					else
					{
						purchase.text = PurchaseText(placeCatCost);
						action.Interactable = true;
					}

					// special kitty switch
					if (cka.rarity == KittyController.Rarity.Special && cka.placed == false && BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(cka.catId))
                    {
						purchase.text = Translation.Get("Panels/Common/Term/Add");
					}

					if (BetterSingleton<PlayerKitties>.Instance.IsExploring(cka))
					{
						purchase.text = Translation.Get("Panels/Common/Term/Find");
					}

					// Purchasable
					var contains = BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(cka.catId);
					if (!contains)
					{
						// Uncollected Hero and limited edition cats disable the button here, but a
						// purchasable item enables it again just below.
						action.Interactable = (contains == false && cka.rarity != KittyController.Rarity.Hero && cka.rarity != KittyController.Rarity.LimitedEdition);
						if (cka.rarity == KittyController.Rarity.Hero)
						{
							purchase.text = Translation.Get("Panels/Common/Term/View");
						}
                        else
						{
							purchase.text = Translation.Get("Panels/Common/Term/Explore");
							explorable = true;
						}
                    }

					var item = KittyManager.Instance.GetKittyItem(cka.catId);

					if (!contains && item != null && item.Purchasable)
					{
						action.Interactable = true;
						purchase.text = Translation.Get("Panels/Common/Term/Purchase");
						purchasable = true;
					}

					if (!contains && cka.rarity == KittyController.Rarity.LimitedEdition)
                    {
						var index = GetDailyRewardCatIndex(cka.catId);
						if (index >= 0)
                        {
							// A cat matched as the seventh reward of the block starting at day 7
							// gets index 14, so the label reads the translated day word followed
							// by 14.
							purchase.text = string.Format("{0} {1}", Translation.Get("Time/Day"), index);
						}
                    }

					// Multiplier
					if (item != null && item.Purchasable)
                    {
						rewardsBadge.gameObject.SetActive(true);
						rewardsBadge.SetMultiplier(2);
					}



					selectionIndex = idx;
					UpdateProfileUI(cka);
				});
				collectionCells.Add(collectionCell);
			}
		}
	}

	/// <summary>
	/// Compares the identifier with the seventh reward of each seven-day block starting at days 0,
	/// 7, 14, 21, 28 and 35, and returns that block's last day, 7 to 42, or -1 when none match. A
	/// match in the block starting at day 14 returns 21. Indexing the seventh entry needs every
	/// list returned to hold at least seven rewards.
	/// </summary>
	public int GetDailyRewardCatIndex(string identifier)
    {
		var numberOfDays = 7;
		var currentRewards = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(0);
		if (identifier == currentRewards[numberOfDays - 1].identifier)
        {
			return numberOfDays;
		}

		currentRewards = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(7);
		if (identifier == currentRewards[numberOfDays - 1].identifier)
		{
			return numberOfDays * 2;
		}

		currentRewards = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(14);
		if (identifier == currentRewards[numberOfDays - 1].identifier)
		{
			return numberOfDays * 3;
		}

		currentRewards = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(21);
		if (identifier == currentRewards[numberOfDays - 1].identifier)
		{
			return numberOfDays * 4;
		}

		currentRewards = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(28);
		if (identifier == currentRewards[numberOfDays - 1].identifier)
		{
			return numberOfDays * 5;
		}

		currentRewards = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(35);
		if (identifier == currentRewards[numberOfDays - 1].identifier)
		{
			return numberOfDays * 6;
		}

		return -1;
	}

	void ShowPreviewUI(bool show = true)
	{
		catName.gameObject.SetActive(show);
		catImage.gameObject.SetActive(show);
		action.gameObject.SetActive(show);		
	}

	/// <summary>
	/// A multiplier of 25 shows "+25%"; zero or less hides both the image and the text.
	/// </summary>
	void ShowMultiplierUI(KittyItem kittyItem)
    {
		var show = kittyItem.Multiplier > 0;
		multiplierImage.gameObject.SetActive(show);
		multiplier.gameObject.SetActive(show);
		multiplier.text = show ? string.Format("+{0}%", kittyItem.Multiplier) : "0%";
	}

	/// <summary>
	/// The multiplier and map icons are hidden first so nothing is left over from the previous
	/// selection. A collected non-common cat with an item shows its multiplier, and an uncollected
	/// cat that is neither Common nor Hero shows the map icon.
	/// </summary>
	void UpdateProfileUI(CustomKittyAttributes kitty)
	{
		var contains = BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(kitty.catId);

		ShowPreviewUI(true);
		multiplierImage.gameObject.SetActive(false);
		multiplier.gameObject.SetActive(false);
		mapImage.gameObject.SetActive(false);
		if (contains && kitty.rarity != KittyController.Rarity.Common)
		{
			KittyItem item = KittyManager.Instance.GetKittyItem(kitty.catId);
			if (item != null)
			{
				ShowMultiplierUI(item);
			}
		}
		if (!contains)
		{
			mapImage.gameObject.SetActive(kitty.rarity != KittyController.Rarity.Common && kitty.rarity != KittyController.Rarity.Hero);
		}
	} 

	/// <summary>
	/// Returns the first location whose cat list holds this exact KittyItem instance, or null when
	/// the attributes, the item or a match is missing; OnAction passes the result straight to the
	/// map panel.
	/// </summary>
	LocationItem FindLocationForRareCat(CustomKittyAttributes attributes)
    {
		if (attributes == null)
        {
			return null;
        }

		KittyItem item = KittyManager.Instance.GetKittyItem(attributes.catId);
		if (item == null)
        {
			return null;
        }

		foreach (var location in LocationManager.Instance.Locations)
        {
            foreach (var cat in location.LocationKitties)
            {
                if (cat.KittyItem == item)
                {
					return location;
                }
            }
        }
		return null;
    }

    /// <summary>
    /// For any rarity other than Common, keeps only collection entries whose catId also appears in
    /// KittyManager's list for that rarity; Common returns every common entry in the collection.
    /// </summary>
    List<CustomKittyAttributes> GetCatsWithRarity(KittyController.Rarity rarity = KittyController.Rarity.Common)
    {
		if (rarity != KittyController.Rarity.Common)
        {
			var list = new List<CustomKittyAttributes>();
            foreach (var kitty in BetterSingleton<PlayerKitties>.Instance.CatCollection)
            {
                if (kitty.rarity == rarity)
                {
					if (KittyManager.Instance.GetAttributesFromRarity(rarity).FirstOrDefault(x => x.catId == kitty.catId) != null)
                    {
						list.Add(kitty);
					}
                }
            }
			return list;
		}
		return BetterSingleton<PlayerKitties>.Instance.CatCollection.Where(x => x.rarity == rarity).ToList();
    }

	/// <summary>
	/// Reselects the remembered cell, then lets clearSelection override it with the first cell,
	/// sets the placed count and scrolls to the top. The ScrollRect is expected two levels above
	/// the content parent.
	/// </summary>
	void FillItems(KittyController.Rarity rarity = KittyController.Rarity.Common, bool clearSelection = false)
	{
		FillItemsWithRarity(rarity);

		ShowPreviewUI(collectionCells.Count > 0);
		if (selectionIndex >= 0 && selectionIndex <= collectionCells.Count - 1)
			collectionCells[selectionIndex].OnSelection();

		if (clearSelection && collectionCells.Count > 0)
			collectionCells[0].OnSelection();

		placedAmount.text = PlacedCount(rarity);
		var scrollRect = collectionScrollParent.parent.parent.GetComponent<ScrollRect>();
		scrollRect.verticalNormalizedPosition = 1f;
	}

	void ClearTabs()
	{
		foreach (Transform child in collectionTabParent)
		{
			Destroy(child.gameObject);
		}

		if (collectionTabButtons != null && collectionTabButtons.Count > 0)
			collectionTabButtons.Clear();
	}

	void FillTabs()
	{
		if (collectionTabButtons == null)
		{
			collectionTabButtons = new List<CollectionTabButton>();
		}

		CollectionTabButton tab;

		// Makes one tab per enum value in declaration order and opens the first; TabButtonSelected
		// returns early for a coming-soon tab, in which case no cells are filled.
		foreach (KittyController.Rarity rarity in Enum.GetValues(typeof(KittyController.Rarity)))
		{
			tab = Instantiate(collectionTabPrefab, collectionTabParent);
			if ((tab != null))
			{
				tab.ConfigureTab(rarity);
				collectionTabButtons.Add(tab);
			}
		}

        if (collectionTabButtons.Count > 0)
		{
			TabButtonSelected(collectionTabButtons[0], clearItems);
		}
	}

	/// <summary>
	/// Opens the naming panel for the selected cat, and a confirmed name is shown straight away in
	/// the preview.
	/// </summary>
	public void OnInfoSelected()
	{
		var namePanel = Singleton<PanelManager>.Instance.GetPanel<NamePanel>();
		if (namePanel != null)
		{
			namePanel.Configure(cka);
			namePanel.SetConfirmDelegate(name =>
			{
				catName.text = name;
			});
		}
	}

	private void SelectRoom(CustomKittyAttributes kitty, RoomSelectorPanel.OnConfirmDelegate confirmDelegate)
	{
		var roomPanel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
		if (roomPanel != null)
		{
			roomPanel.Configure();
			roomPanel.ConfigureWithCollection(kitty);
			roomPanel.SetConfirmDelegate(confirmDelegate);
		}
	}

	/// <summary>
	/// Pans the camera, then asks for a room; coins are only spent when a room is confirmed, and
	/// Special cats are placed free. When the room turns out full after spending, the limit message
	/// is shown and the coins are added back when its delegate runs.
	/// </summary>
	void AddToHouse()
	{
		// Move camera first
		MasterCamera.Instance.ReturnToPan();

		SelectRoom(cka, (RoomManager room) =>
		{
			var spent = (cka.rarity == KittyController.Rarity.Special) ? true : BetterSingleton<PlayerCurrency>.Instance.SpendCoins(placeCatCost, PlayerCurrency.SpendTypes.PlaceCat);
			if (spent)
			{
				if (room.HasAvailableRoom)
				{
					cka.owned = true;
					cka.placed = true;
					BetterSingleton<PlayerKitties>.Instance.SaveCats();

					BetterSingleton<KittyQuestManager>.Instance.TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger.MovedCatIntoHouse);

					// Common cats are loaded straight into the room and offered a name, with the
					// camera following them once the frame ends; other rarities get their rig
					// added through their KittyItem.
					if (cka.rarity == KittyController.Rarity.Common)
					{
						var namePanel = Singleton<PanelManager>.Instance.GetPanel<NamePanel>();
						if (namePanel != null)
						{
							namePanel.Configure(cka);
						}
					}
					if (cka.rarity != KittyController.Rarity.Common)
					{
						var item = KittyManager.Instance.GetKittyItem(cka.catId);
						if (item != null)
						{
							item.AddKittyRig(room, false, null);
						}
					}
					else
					{
						GameObject kittyGo = HouseController.Instance.LoadKitty(cka, room, false, true);
						if (kittyGo != null)
						{
							MasterCamera.Instance.StartCoroutine(SetCamNode(kittyGo));
						}
					}

					StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.AddCollectionCatToHouse);

					Hide();
				}
				else
				{
					// Refund
					var nolimitPanel = MessagePanel.ShowMessage(MessagePanel.MessageType.CatLimitReached);
					nolimitPanel.SetMessageDelegate(() =>
					{
						BetterSingleton<PlayerCurrency>.Instance.AddCoins(placeCatCost, PlayerCurrency.CurrencyTypes.Soft, "PlaceCatCancelledRefund");
					});
				}
			}
		});
	}

	/// <summary>
	/// A cat already in a room is focused with the kitty camera; otherwise it is placed like
	/// AddToHouse but at half cost, with the same refund path and an analytics event.
	/// </summary>
	void CheckPlacement()
	{

		GameObject go = HouseController.Instance.FindCatInRooms(cka.catId);
		if (go != null)
		{
			MasterCamera.Instance.EnterKittyCam(go.GetComponentInChildren<KittyController>());
			Hide();
		}
		else
		{
			// Move camera first
			MasterCamera.Instance.ReturnToPan();

			SelectRoom(cka, (RoomManager room) =>
			{
				var spent = (cka.rarity == KittyController.Rarity.Special) ? true : BetterSingleton<PlayerCurrency>.Instance.SpendCoins(placeCatCost / 2, PlayerCurrency.SpendTypes.PlaceCat);
				if (spent)
				{
					if (room.HasAvailableRoom)
					{
						cka.placed = true;
						BetterSingleton<PlayerKitties>.Instance.SaveCats();

						BetterSingleton<KittyQuestManager>.Instance.TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger.MovedCatIntoHouse);

						if (cka.rarity != KittyController.Rarity.Common)
						{
							var item = KittyManager.Instance.GetKittyItem(cka.catId);
							if (item != null)
							{
								item.AddKittyRig(room, false);
							}
						}
						else
						{
							if (cka.rarity == KittyController.Rarity.Common)
							{
								var namePanel = Singleton<PanelManager>.Instance.GetPanel<NamePanel>();
								if (namePanel != null)
								{
									namePanel.Configure(cka);
								}
							}
							GameObject kittyGo = HouseController.Instance.LoadKitty(cka, room, false, true);
							if (kittyGo != null)
							{
								MasterCamera.Instance.StartCoroutine(SetCamNode(kittyGo));
							}
						}
						MKLog.Log("Added existing cat to house");
						// Age since the cat was created, measured both in days played and in
						// sessions, sent with the analytics event.
						var ageInDays = MKAnalytics.SessionManager.DaysPlayed - cka.playerAgeOnCreation;
						var ageInSessions = MKAnalytics.SessionManager.SessionCount - cka.playerSessionCountOnCreation;
						var props = new Dictionary<string, object>
						{
							{"cat_age_days", ageInDays},
							{"cat_age_sessions", ageInSessions}
						};
						MKAnalytics.ReportKittyEvent("added_cat_to_room", props);
						Hide();
					}
					else
					{
						// Refund
						var nolimitPanel = MessagePanel.ShowMessage(MessagePanel.MessageType.CatLimitReached);
						nolimitPanel.SetMessageDelegate(() =>
						{
							BetterSingleton<PlayerCurrency>.Instance.AddCoins(placeCatCost / 2, PlayerCurrency.CurrencyTypes.Soft, "PlaceCatCancelledRefund");
						});
					}
				}
			});
		}
	}

	/// <summary>
	/// Callback given to the in-app purchase; plays the coin sound, hides this panel and expires
	/// the special deal banner.
	/// </summary>
	void PlayCoinSound(string item)
    {
		MKAudioManager.Play("buy with coin", Utils.SoundLibraries.Sounds);
		Hide();
		Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().SpecialDealBanner.OfferExpired();
	}

    /// <summary>
    /// Finds the item by the cat's name and stops when there is none or it is not purchasable. Only
    /// the two names checked below start a purchase: each uses its special pack while an offer date
    /// is set and the offer has not yet been shown, and the plain cat product otherwise.
    /// </summary>
    void PurchaseKitty(CustomKittyAttributes kitty)
    {
        var kittyItem = KittyManager.Instance.GetKittyItemWithName(kitty.GeneratedOrUserDefinedName);
        if (kittyItem == null)
		{
			return;
		}
		if (!kittyItem.Purchasable)
		{
			return;
		}

		if (kitty.GeneratedOrUserDefinedName.Equals("Tipple"))
		{
			if (DataController.Instance.SpecialCatTippleOfferTargetDate != DateTime.MinValue && DataController.Instance.HasShownSpecialCatTippleOffer == false)
			{
				MKIAPManager.PurchaseItem(PurchaseManager.Instance.coinsGemsSpecialPack2.friendlyID, PlayCoinSound);
			}
			else
			{
				MKIAPManager.PurchaseItem(PurchaseManager.Instance.catTipple.friendlyID, PlayCoinSound);
			}
		}

		if (kitty.GeneratedOrUserDefinedName.Equals("Kola"))
		{
			if (DataController.Instance.SpecialCatKolaOfferTargetDate != DateTime.MinValue && DataController.Instance.HasShownSpecialCatKolaOffer == false)
			{
				MKIAPManager.PurchaseItem(PurchaseManager.Instance.coinsGemsSpecialPack3.friendlyID, PlayCoinSound);
			}
			else
			{
				MKIAPManager.PurchaseItem(PurchaseManager.Instance.catKola.friendlyID, PlayCoinSound);
			}
		}
	}

	/// <summary>
	/// Checks run in a fixed order: tutorial hand cleanup, then purchase, then the map for a cat
	/// being explored, then the map for an uncollected cat, which sets explore, then placing a
	/// collected cat that is not owned, and finally CheckPlacement for owned cats.
	/// </summary>
	public void OnAction()
	{
		if (tutorialHand != null)
        {
			PawManager.Instance.CleanupHand(tutorialHand);
			tutorialHand = null;
        }

		var contains = BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(cka.catId);

		if (!contains && Purchasable)
		{
			PurchaseKitty(cka);
			return;
		}
		if (BetterSingleton<PlayerKitties>.Instance.IsExploring(cka))
		{
			var mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
			if (mapPanel != null)
			{
				mapPanel.ShowWithLocation(cka.locationObject);
			}
			return;
        }
		if(!contains)
        {
			// Uncollected Hero and limited edition cats do nothing here; the explore flag only
			// changes for the other rarities.
			if (cka.rarity != KittyController.Rarity.Hero && cka.rarity != KittyController.Rarity.LimitedEdition)
			{
				var mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
				if (mapPanel != null)
				{
					mapPanel.ShowWithLocation(FindLocationForRareCat(cka));
					explore = true;
				}
				else
                {
					explore = false;
                }
			}
			return;
		}

		var owned = BetterSingleton<PlayerKitties>.Instance.IsOwned(cka);

		if (!owned)
		{
			if (cka.rarity == KittyController.Rarity.Special && cka.placed == false
				&& BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(cka.catId))
            {
				AddToHouse();
				return;
            }

			// Only checks affordability; the coins are actually spent later, in the room
			// confirmation inside AddToHouse.
			if (!BetterSingleton<PlayerCurrency>.Instance.CanSpendCoins(placeCatCost))
			{
				Currency.OnCannotAfford(ShopItemCost.CostTypes.Coin, placeCatCost);
			}
			else
			{
				AddToHouse();
			}
		}
		else
		{
			CheckPlacement();
		}
	}

    /// <summary>
    /// Does nothing for a null cat; otherwise waits for the end of the current frame before
    /// switching to the kitty camera. It is started on MasterCamera, so it runs independently of
    /// this panel.
    /// </summary>
    public IEnumerator SetCamNode(GameObject newKitty)
    {
        if (newKitty == null)
        {
			yield break; ;
		}      

        yield return new WaitForEndOfFrame();

        MasterCamera.Instance.EnterKittyCam(newKitty.GetComponentInChildren<KittyController>());
    }

    /// <summary>
    /// Coming-soon tabs are ignored; otherwise every tab is deselected before this one is selected,
    /// and its cells are rebuilt.
    /// </summary>
    public void TabButtonSelected(CollectionTabButton button, bool clearSelection = false)
	{
		if (button.IsComingSoon)
			return;

		foreach (var tabButton in collectionTabButtons)
		{
			tabButton.Deselect();
		}

		selectedTabButton = button;
		button.Select();

		FillItems(button.Rarity, clearSelection);		
	}

    /// <summary>
    /// The order matters: the cost must be set before FillTabs builds cells whose callbacks use it.
    /// The one-shot opened delegate then runs and is cleared, and locked tabs take priority over
    /// focusing on a given cat.
    /// </summary>
    protected override void OnShow()
	{
		base.OnShow();
		placeCatCost = Utils.Currency.AddCatToHouseCost();
        FillTabs();

        var scrollRect = collectionScrollParent.parent.parent.GetComponent<ScrollRect>();
        scrollRect.verticalNormalizedPosition = 1f;

        if (openedDelegate != null)
        {
	        openedDelegate();
			openedDelegate = null;
        }

        if (shouldLockTabs)
        {
	        foreach (var collectionTab in collectionTabButtons)
	        {
		        collectionTab.Interactable = false;
	        }
        }
        else if (focusOnOpen != null)
        {
	        // Selects the tab matching the focused cat's rarity, then the cell whose Attributes is
	        // that same instance.
	        for (var i = 0; i < collectionTabButtons.Count; i++)
	        {
		        if (collectionTabButtons[i].Rarity == focusOnOpen.rarity)
		        {
			        TabButtonSelected(collectionTabButtons[i]);

			        for (var y = 0; y < collectionCells.Count; y++)
			        {
				        if (collectionCells[y].Attributes == focusOnOpen)
				        {
					        collectionCells[y].OnSelection();
					        break;
				        }
			        }
		        }
	        }
        }
    }

    /// <summary>
    /// Clearing focusOnOpen stops a later plain open from jumping back to the same cat.
    /// </summary>
    protected override void OnHide()
	{
		ClearItems();
		ClearTabs();
		ClearCatImageSprite();
		focusOnOpen = null;
		base.OnHide();
	}

	public override void OnBackPressed()
	{
		CloseButtonPressed();
	}

    void ClearCatImageSprite()
	{
		if (catImage != null)
		{
			catImage.SetSpriteAsTransparent();
		}
	}

	public void CloseButtonPressed()
    {
        HideThenDo(RestoreMyStuffPanel);
	}

    /// <summary>
    /// Reopens MyStuffPanel unless IgnoreRestoreOnClose was called; the flag is reset on every
    /// close, so it skips the restore only once.
    /// </summary>
    void RestoreMyStuffPanel()
    {
        if (!ignoreRestoreOnClose)
        {
	        Singleton<PanelManager>.Instance.ShowPanel(typeof(MyStuffPanel), false);
        }

        ignoreRestoreOnClose = false;
    }

    public void IgnoreRestoreOnClose()
    {
        ignoreRestoreOnClose = true;
    }

	#region FTU

    /// <summary>
    /// Tab locking takes effect in OnShow, and the delegate runs once on the next show; the action
    /// and close buttons are disabled at once.
    /// </summary>
    public void ConfigureForFTUStageOne(CollectionPanelOpenedDelegate openedDelegate = null)
    {
        shouldLockTabs = true;
        shouldLockAction = true;
        this.openedDelegate = openedDelegate;

        action.Interactable = false;
        closeButton.Interactable = false;
    }

    /// <summary>
    /// Enables the action button with a pulse and a looping tap hand, which OnAction cleans up, and
    /// locks closing on the room and naming panels the placing flow opens.
    /// </summary>
    public void ConfigureForFTUStageTwo()
    {
        // Keep close button locked
        closeButton.Interactable = false;

        // Unlock action button
        action.Interactable = true;
        action.Pulsing = true;
        tutorialHand =
	        PawManager.Instance.PlayTapHandOnUI(action.transform as RectTransform, 0.3f, 1.0f);
        tutorialHand.LoopDelay = 1.5f;

        // Lock close button on RoomSelectorPanel window
        var roomPanel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
        roomPanel.LockClose(true);

        // Lock close button on NamePanel window
        var namePanel = Singleton<PanelManager>.Instance.GetPanel<NamePanel>();
        namePanel.LockClose(true);
    }

    #endregion

    public void ConfigureForFullHouse(CollectionPanelOpenedDelegate openedDelegate = null)
    {
        this.openedDelegate = openedDelegate;
    }

    /// <summary>
    /// Undoes the FTU locks on this panel and on the room and naming panels, and drops any pending
    /// opened delegate.
    /// </summary>
    public void ReturnToNormal()
    {
        shouldLockTabs = false;
        shouldLockAction = false;

        closeButton.Interactable = true;
        action.Pulsing = false;

        if (openedDelegate != null)
        {
	        openedDelegate = null;
        }

        // Unlock close button on RoomSelectorPanel window
        var roomPanel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
        roomPanel.LockClose(false);

        // Unlock close button on NamePanel window
        var namePanel = Singleton<PanelManager>.Instance.GetPanel<NamePanel>();
        namePanel.LockClose(false);
	}
}

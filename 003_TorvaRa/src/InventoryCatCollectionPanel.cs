/*
 * Drives a two-mode inventory panel for a cat's collection: it either browses collection counts or
 * assigns a kitty card to a selected cat. ConfigureWithType sets the mode before Show, and OnShow,
 * UpdateCard and FillItems read that mode and the stored kitty and card to build the card view,
 * the matching trait cell and the level progress. Hide and OnHide undo what OnShow set up and fire
 * a one-shot hide callback. AddToHouse and CheckPlacement open a room selector, charge coins, and
 * place the cat in the chosen room. PurchaseKitty starts an in-app purchase chosen by the cat's
 * identifier.
 */
using System.Collections;
using System.Collections.Generic;
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryCatCollectionPanel : InventoryShopBasePanel
{
	/// <summary>
	/// Mode read by OnShow, OnEnable, UpdateCard and FillItems; AssignCard shows the card panel,
	/// Collection shows the count container.
	/// </summary>
	public enum CollectionType
	{
		Collection,
		AssignCard
	}

	public delegate void HidePanelDelegate();

	[Header("Cat Collection Panel")]
	[SerializeField]
	private TextMeshProUGUI homeCount;

	[SerializeField]
	private TextMeshProUGUI collectionCount;

	[SerializeField]
	private TextMeshProUGUI findableCount;

	[SerializeField]
	private ParticleSystem particles;

	[SerializeField]
	private TextMeshProUGUI emptyMessage;

	private CustomKittyAttributes kitty;

	private int currIndex;

	private List<ProfileCell> profileCells;

	[SerializeField]
	private LevelProgress levelProgress;

	[Header("Assign Card Panel")]
	[SerializeField]
	private Transform cardPanel;

	[SerializeField]
	private Transform assignPanel;

	[SerializeField]
	private KittyButton assignButton;

	[SerializeField]
	private KittyButton assignAllButton;

	[SerializeField]
	private ProfileCell profilePrefab;

	[SerializeField]
	private Transform profileScrollParent;

	[SerializeField]
	private Image profileSeparator;

	[SerializeField]
	private TextMeshProUGUI catName;

	private InventoryShopPanelSubCategoryButton selectedButton;

	[SerializeField]
	private KittyCardCell kittyCardCell;

	[SerializeField]
	private ScrollViewPagination scrollViewPagination;

	[SerializeField]
	private ScrollRect scrollRect;

	[SerializeField]
	private Transform collectionCountContainer;

	private List<KittyCard> filteredCards;

	/// <summary>
	/// Card currently shown in the card panel; null shows a blank card and disables both assign
	/// buttons.
	/// </summary>
	private KittyCard? kittyCard;

	/// <summary>
	/// Set by OnAssignAll and only stored here; other code reads it through AssigningAll.
	/// </summary>
	private bool assigningAll;

	/// <summary>
	/// One-shot callback: OnHide invokes it once and then clears it, so it must be set again before
	/// each show.
	/// </summary>
	public HidePanelDelegate hidePanelDelegate;

	public ParticleSystem Particles
	{
		get
		{
			return particles;
		}
	}

	public TextMeshProUGUI EmptyMessage
	{
		get
		{
			return emptyMessage;
		}
	}

	public CustomKittyAttributes SelectedKitty
	{
		get
		{
			return kitty;
		}
	}

	public CollectionType Type { get; private set; }

	public bool FtuMode { get; set; }

	public LevelProgress LevelProgress
	{
		get
		{
			return levelProgress;
		}
	}

	public KittyButton AssignButton
	{
		get
		{
			return assignButton;
		}
	}

	public KittyButton AssignAllButton
	{
		get
		{
			return assignAllButton;
		}
	}

	public void RefreshInteractable(KittyCard? card, CustomKittyAttributes kitty)
	{
		// Both buttons are enabled only when a card is selected, a kitty is present and that kitty
		// reports it can level up; otherwise both are disabled.
		bool canAssign = card.HasValue && kitty != null && kitty.CanLevelUp();
		AssignButton.Interactable = canAssign;
		AssignAllButton.Interactable = canAssign;
	}

	public ScrollViewPagination ScrollViewPagination
	{
		get
		{
			return scrollViewPagination;
		}
	}

	public ScrollRect ScrollRect
	{
		get
		{
			return scrollRect;
		}
	}

	public KittyCard? SelectedKittyCard
	{
		get
		{
			return kittyCard;
		}
		set
		{
			// Assigning through the property, not the field, also rebuilds the card panel through
			// UpdateCard.
			kittyCard = value;
			UpdateCard(kittyCard);
		}
	}

	public bool AssigningAll
	{
		get
		{
			return assigningAll;
		}
		set
		{
			assigningAll = value;
		}
	}

	private List<PlayerKitties.CatTraits> KittyCardTraits
	{
		get
		{
			// Built anew on every read, passing a list that holds only the Gender trait.
			return PlayerKitties.Instance.GetCatTraits(new List<PlayerKitties.CatTraits> { PlayerKitties.CatTraits.Gender });
		}
	}

	public bool IsAssigningCards
	{
		get
		{
			return Type == CollectionType.AssignCard;
		}
	}

	public bool IsShowingCollection
	{
		get
		{
			return Type == CollectionType.Collection;
		}
	}

	protected override void OnShow()
	{
		base.OnShow();
		// The list is created lazily because FillItems can run before the first show.
		if (profileCells == null)
		{
			profileCells = new List<ProfileCell>();
		}
		ClearItems();
		// Pagination refreshes rebuild the panel and jump the scroll view back to the top; Hide
		// sets this to null again.
		scrollViewPagination.RefreshCellsDelegate = delegate
		{
			Refresh();
			ScrollRect.verticalNormalizedPosition = 1f;
		};
		PanelPreviewCell.MainButton.gameObject.SetActive(false);
		if (IsAssigningCards)
		{
			UpdateCard(SelectedKittyCard);
		}
		if (StoryMomentManager.Instance.HasCompletedMysteryIsland)
		{
			SetCloseToNormal();
		}
		if (currentInventoryCategoryContainer != null)
		{
			InventoryPanelCatCollectionContainer inventoryPanelCatCollectionContainer = currentInventoryCategoryContainer as InventoryPanelCatCollectionContainer;
			if (inventoryPanelCatCollectionContainer != null)
			{
				inventoryPanelCatCollectionContainer.StartCatImageCheck();
			}
		}
		collectionCountContainer.gameObject.SetActive(Type == CollectionType.Collection);
		if (kitty != null)
		{
			// Selection of the kitty's rarity button is deferred to the end of the frame by the
			// coroutine, using HouseController as the coroutine host.
			HouseController.Instance.StartCoroutine(ShowSubCategoryButtonWithRarity(kitty.rarity, delegate
			{
			}));
		}
		if (IsAssigningCards)
		{
			// In assign mode the first sub-category is pressed after a 0.2 s real-time delay, so
			// the delay still runs while time scale is zero.
			HouseController.Instance.StartCoroutine(DelayFirstSubCategorySelection());
		}
	}

	/// <summary>
	/// Uses WaitForSecondsRealtime, so the delay ignores Time.timeScale.
	/// </summary>
	private IEnumerator DelayFirstSubCategorySelection(float delay = 0.2f)
	{
		yield return new WaitForSecondsRealtime(delay);
		SelectFirstSubCategory();
	}

	/// <summary>
	/// Rebuilds the card view whenever the object is re-enabled in assign mode.
	/// </summary>
	private void OnEnable()
	{
		if (IsAssigningCards)
		{
			UpdateCard(SelectedKittyCard);
		}
	}

	public void ConfigureWithType(CollectionType type = CollectionType.Collection, KittyCard? kittyCard = default(KittyCard?), KittyController.Rarity? rarity = default(KittyController.Rarity?))
	{
		// Type is set before Show because OnShow reads it; the card is only stored in assign mode,
		// so in Collection mode the kittyCard argument is ignored.
		Type = type;
		if (IsAssigningCards)
		{
			SelectedKittyCard = kittyCard;
		}
		Show();
		if (rarity != null)
		{
			HouseController.Instance.StartCoroutine(ShowSubCategoryButtonWithRarity(rarity.Value));
		}
	}

	public void ConfigureForFtu()
	{
		FtuMode = true;
	}

	/// <summary>
	/// Leaves FTU mode by making every non-null sub-category button interactable again and
	/// restoring the normal close behaviour.
	/// </summary>
	public void ReturnToNormal()
	{
		FtuMode = false;
		foreach (InventoryShopPanelSubCategoryButton subCategoryButton in subCategoryButtons)
		{
			if (subCategoryButton != null)
			{
				subCategoryButton.Interactable = true;
			}
		}
		SetCloseToNormal();
	}

	/// <summary>
	/// Returns at once if there are no sub-category buttons; otherwise it waits until the end of
	/// the frame and presses each button whose rarity equals the given one.
	/// </summary>
	public IEnumerator ShowSubCategoryButtonWithRarity(KittyController.Rarity rarity, System.Action onSelect = null)
	{
		if (subCategoryButtons == null)
		{
			yield break;
		}
		yield return new WaitForEndOfFrame();
		foreach (InventoryShopPanelSubCategoryButton subCategoryButton in subCategoryButtons)
		{
			if (subCategoryButton == null)
			{
				continue;
			}
			if (subCategoryButton != null && subCategoryButton.Rarity == rarity)
			{
				subCategoryButton.ButtonPressed();
			}
			if (onSelect != null)
			{
				onSelect();
			}
		}
	}

	/// <summary>
	/// Called from UpdateCard while FtuMode is set.
	/// </summary>
	public void FtuLockdown()
	{
		LockClose();
	}

	public override void Hide()
	{
		if (currentInventoryCategoryContainer != null)
		{
			InventoryPanelCatCollectionContainer inventoryPanelCatCollectionContainer = currentInventoryCategoryContainer as InventoryPanelCatCollectionContainer;
			if (inventoryPanelCatCollectionContainer != null)
			{
				inventoryPanelCatCollectionContainer.CleanupCatImageCheck();
			}
		}
		// Clearing the delegate keeps pagination from calling Refresh on a hidden panel; OnShow
		// assigns it again.
		scrollViewPagination.RefreshCellsDelegate = null;
		base.Hide();
	}

	protected override void OnHide()
	{
		// Hiding the card panel also releases the card cell's managed images through
		// ShowCardPanel.
		ShowCardPanel(false);
		PanelManager.Instance.GetPanel<InventoryPanel>().Refresh();
		base.OnHide();
		if (hidePanelDelegate != null)
		{
			hidePanelDelegate();
		}
		hidePanelDelegate = null;
	}

	public override void OnBackPressed()
	{
		Hide();
	}

	/// <summary>
	/// A null kitty is ignored and the panel stays hidden; otherwise the kitty is stored before
	/// Show so that OnShow can select its rarity.
	/// </summary>
	public void ShowWithKitty(CustomKittyAttributes kitty = null)
	{
		if (kitty == null)
		{
			return;
		}
		this.kitty = kitty;
		Show();
	}

	public void ShowCardPanel(bool show = true)
	{
		if (cardPanel != null)
		{
			cardPanel.gameObject.SetActive(show);
		}
		// Images are cleared only when hiding, never when showing.
		if (!show && kittyCardCell != null)
		{
			kittyCardCell.ClearManagedImages();
		}
	}

	/// <summary>
	/// Moves to the next owned card after the selected one, matched by name. Example: with owned
	/// cards A, B, C and B selected, the loop stops at index 1 and C is selected. If no card has
	/// that name, nothing changes but the sound still plays.
	/// </summary>
	public void OnAssignCard()
	{
		int cardIndex = 0;
		if (IsAssigningCards)
		{
			SelectFirstSubCategory();
			filteredCards = KittyCardManager.Instance.GetCardList(KittyCardManager.KittyCardSort.None, KittyCard.Owned);
			foreach (KittyCard filteredCard in filteredCards)
			{
				if (kittyCard.Value.name == filteredCard.name)
				{
					ToggleCard(cardIndex);
					break;
				}
				cardIndex++;
			}
			PlayToggle();
		}
	}

	public void SelectFirstSubCategory()
	{
		if (subCategoryButtons != null && subCategoryButtons.Count != 0)
		{
			SubCategoryButtonPressed(subCategoryButtons[0]);
		}
	}

	private void PlayToggle()
	{
		// Random.Range with integer bounds excludes the upper bound, so it yields 0, 1 or 2, one
		// value for each slide sound.
		switch (Random.Range(0, 3))
		{
		case 0:
			MKAudioManager.Play("CardSlide1", "Sounds", false, 0.1f, -1f);
			break;
		case 1:
			MKAudioManager.Play("CardSlide2", "Sounds", false, 0.1f, -1f);
			break;
		case 2:
			MKAudioManager.Play("CardSlide3", "Sounds", false, 0.1f, -1f);
			break;
		}
	}

	/// <summary>
	/// Wraps around: with 3 cards, index 2 selects filteredCards[0], and index 0 selects
	/// filteredCards[1].
	/// </summary>
	private void ToggleCard(int index)
	{
		if (index == filteredCards.Count - 1)
		{
			SelectedKittyCard = filteredCards[0];
		}
		else
		{
			SelectedKittyCard = filteredCards[index + 1];
		}
	}

	/// <summary>
	/// Does nothing without a kitty; otherwise hides the assign-all button, plays the card panel's
	/// "Animate" trigger and plays the giving sound.
	/// </summary>
	public void OnAssign()
	{
		if (kitty != null)
		{
			AssignAllButton.gameObject.SetActive(false);
			if (cardPanel != null)
			{
				cardPanel.GetComponent<Animator>().SetTrigger("Animate");
			}
			MKAudioManager.Play("Giving Card To Cat", Utils.SoundLibraries.Sounds, false, 1f, -1f);
		}
	}

	public void OnAssignAll()
	{
		if (kitty != null)
		{
			// Same as OnAssign, except that it also raises the AssigningAll flag.
			AssigningAll = true;
			AssignAllButton.gameObject.SetActive(false);
			if (cardPanel != null)
			{
				cardPanel.GetComponent<Animator>().SetTrigger("Animate");
			}
			MKAudioManager.Play("Giving Card To Cat", Utils.SoundLibraries.Sounds, false, 1f, -1f);
		}
	}

	public void FillItems(CustomKittyAttributes kitty)
	{
		// The kitty is stored and old cells are cleared even when it is null, so a null call
		// leaves the list empty.
		this.kitty = kitty;
		ClearItems();
		if (kitty == null)
		{
			return;
		}
		if (profileCells == null)
		{
			profileCells = new List<ProfileCell>();
		}
		string categoryName = (SelectedKittyCard.HasValue ? System.Enum.GetName(typeof(KittyCardManager.KittyCardCategory), SelectedKittyCard.Value.category) : null);
		// At most one trait cell is added: the first trait whose enum name contains the card's
		// category name, which is then highlighted and makes the separator visible.
		if (IsAssigningCards && SelectedKittyCard.HasValue)
		{
			foreach (PlayerKitties.CatTraits kittyCardTrait in KittyCardTraits)
			{
				string traitName = System.Enum.GetName(typeof(PlayerKitties.CatTraits), kittyCardTrait);
				if (string.IsNullOrEmpty(categoryName) || string.IsNullOrEmpty(traitName) || !traitName.Contains(categoryName))
				{
					continue;
				}
				ProfileCell profileCell = Instantiate(profilePrefab, profileScrollParent);
				if (!(profileCell == null))
				{
					profileCell.Configure(Translation.Get("Cats/Trait/{0}/Title", traitName), PlayerKitties.Instance.GetBioDetails(kitty, kittyCardTrait));
					profileCells.Add(profileCell);
					profileCell.HighlightCell(true);
					if (profileSeparator != null)
					{
						profileSeparator.gameObject.SetActive(true);
					}
					break;
				}
			}
		}
		// The level bar is visible only for cats whose id appears in the player's kitties.
		levelProgress.gameObject.SetActive(PlayerKitties.Instance.ContainsKittyId(kitty.catId));
		// The kitty is passed by ref, so Configure may replace it; the callback captures this copy
		// to keep the original instance.
		CustomKittyAttributes localKitty = kitty;
		levelProgress.Configure(ref kitty, delegate
		{
			// Falls back to the last visited room when the kitty's room number finds no room. The
			// callback then closes the inventory, map and this panel before showing the level-up
			// panel.
			RoomManager roomManager = HouseController.Instance.GetRoom(localKitty.roomNumber) ?? HouseController.Instance.LastVisitedRoom;
			HouseController.Instance.NewCatRoom.ConfigureRoom(localKitty, true);
			PanelManager.Instance.HidePanel(typeof(InventoryPanel));
			MapPanel panel = PanelManager.Instance.GetPanel<MapPanel>();
			if (panel != null)
			{
				panel.HideMysteryIsland();
				panel.Hide();
			}
			Hide();
			CatLevelUpPanel catLevelUpPanel = PanelManager.Instance.GetPanel<CatLevelUpPanel>();
			if (catLevelUpPanel != null)
			{
				catLevelUpPanel.ShowWithKitty(localKitty, roomManager);
			}
		});
	}

	private void ClearItems()
	{
		// Destroys every child of the scroll parent, not only the cells tracked in profileCells;
		// Unity performs the destroy at the end of the frame.
		foreach (Transform item in profileScrollParent)
		{
			if (item != null)
			{
				Object.Destroy(item.gameObject);
			}
		}
		if (profileCells != null)
		{
			profileCells.Clear();
		}
		if (profileSeparator != null)
		{
			profileSeparator.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the card panel, sets the buttons' state, and configures the card cell, or blanks it
	/// when there is no card. The cell's callback refreshes its own UI and the panel, and in FTU
	/// mode the close is locked again after each update.
	/// </summary>
	private void UpdateCard(KittyCard? kittyCard)
	{
		ShowCardPanel();
		RefreshInteractable(kittyCard, SelectedKitty);
		if (kittyCard.HasValue)
		{
			kittyCardCell.Configure(kittyCard.Value, 0, true, delegate(int index, KittyCard card)
			{
				kittyCardCell.UpdateCardUI(card, true, false);
				Refresh();
			}, true, -1, FtuMode);
		}
		else
		{
			kittyCardCell.ConfigureBlank(null);
		}
		Refresh();
		if (FtuMode)
		{
			FtuLockdown();
		}
	}

	/// <summary>
	/// Writes the home, collection and findable counts for one rarity, skipping any label that is
	/// not assigned.
	/// </summary>
	public void GetCounts(KittyController.Rarity rarity)
	{
		if (homeCount != null)
		{
			homeCount.text = $"{PlayerKitties.Instance.GetHomeCount(rarity)}";
		}
		if (collectionCount != null)
		{
			collectionCount.text = $"{PlayerKitties.Instance.GetCollectionCount(rarity)}";
		}
		if (findableCount != null)
		{
			findableCount.text = $"{PlayerKitties.Instance.GetFindableCount(rarity)}";
		}
	}

	/// <summary>
	/// Checks weeks recursively from weekCount up to 6. Week w reads the rewards for day 7w-7 and
	/// compares the identifier with entry [6]. Example: a match in week 2 (day 7) returns 14; no
	/// match through week 6 returns -1.
	/// </summary>
	public int GetDailyRewardCatIndex(string identifier, int weekCount = 1)
	{
		int daysPerWeek = 7;
		int day = weekCount * daysPerWeek - daysPerWeek;
		if (weekCount >= 7)
		{
			return -1;
		}
		DailyReward[] rewardsForDay = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(day);
		if (identifier == rewardsForDay[daysPerWeek - 1].identifier)
		{
			return daysPerWeek * weekCount;
		}
		return GetDailyRewardCatIndex(identifier, weekCount + 1);
	}

	public LocationItem FindLocationForRareCat(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return null;
		}
		KittyItem kittyItem = KittyManager.Instance.GetKittyItem(kitty.catId);
		if (kittyItem == null)
		{
			return null;
		}
		// Returns the first location, in list order, whose location kitties include this cat's
		// item; null locations are skipped.
		foreach (LocationItem locationsWithoutMysteryIslandArea in LocationManager.Instance.LocationsWithoutMysteryIslandAreas)
		{
			if (locationsWithoutMysteryIslandArea == null)
			{
				continue;
			}
			foreach (CatReward locationKitty in locationsWithoutMysteryIslandArea.LocationKitties)
			{
				if (locationKitty.KittyItem == kittyItem)
				{
					return locationsWithoutMysteryIslandArea;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Configures the room selector for this kitty and hands it the callback that AddToHouse and
	/// CheckPlacement use with the chosen room.
	/// </summary>
	private void SelectRoom(CustomKittyAttributes kitty, RoomSelectorPanel.OnConfirmDelegate confirmDelegate)
	{
		RoomSelectorPanel panel = PanelManager.Instance.GetPanel<RoomSelectorPanel>();
		if (panel != null)
		{
			panel.Configure(false, false);
			panel.ConfigureWithCollection(kitty);
			panel.SetConfirmDelegate(confirmDelegate);
		}
	}

	/// <summary>
	/// Waits until the end of the frame, then enters the kitty camera on the KittyController found
	/// in the object's children.
	/// </summary>
	private IEnumerator SetCamNode(GameObject kittyGO)
	{
		if (kittyGO == null)
		{
			yield break;
		}
		yield return new WaitForEndOfFrame();
		MasterCamera.Instance.EnterKittyCam(kittyGO.GetComponentInChildren<KittyController>());
	}

	public void AddToHouse()
	{
		MasterCamera.Instance.ReturnToPan(false);
		SelectRoom(kitty, delegate(RoomManager room)
		{
			// Special-rarity cats are placed for free; other cats must pay the full placement
			// cost, and a failed SpendCoins skips placement.
			bool paid = kitty.rarity == KittyController.Rarity.Special || PlayerCurrency.Instance.SpendCoins(Utils.Currency.AddCatToHouseCost(), PlayerCurrency.SpendTypes.PlaceCat, string.Empty, string.Empty);
			if (paid)
			{
				if (room.HasAvailableRoom)
				{
					// Marks the cat as both owned and placed, then saves before loading it. Common
					// cats are loaded directly and opened in the name panel; other rarities get
					// their rig from the kitty item.
					kitty.owned = true;
					kitty.placed = true;
					PlayerKitties.Instance.SaveCats();
					KittyQuestManager.Instance.TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger.MovedCatIntoHouse);
					if (kitty.rarity == KittyController.Rarity.Common)
					{
						PanelManager.Instance.GetPanel<NamePanel>().Configure(kitty);
						GameObject kittyObject = HouseController.Instance.LoadKitty(kitty, room, false, true);
						if (kittyObject != null)
						{
							MasterCamera.Instance.StartCoroutine(SetCamNode(kittyObject));
						}
					}
					else
					{
						KittyItem kittyItem = KittyManager.Instance.GetKittyItem(kitty.catId);
						if (kittyItem != null)
						{
							if (KittyManager.Instance.IsAdventuresKitty(kitty.catId))
							{
								kittyItem.AddKittyRig(room, false, kitty);
							}
							else
							{
								kittyItem.AddKittyRig(room, false);
							}
						}
					}
					StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.AddCollectionCatToHouse);
					Hide();
				}
				else
				{
					MessagePanel messagePanel = MessagePanel.ShowMessage(MessagePanel.MessageType.CatLimitReached);
					messagePanel.SetMessageDelegate(delegate
					{
						// If the room is full, the full placement cost is refunded when the
						// message's delegate runs.
						PlayerCurrency.Instance.AddCoins(Utils.Currency.AddCatToHouseCost(), PlayerCurrency.CurrencyTypes.Soft, "PlaceCatCancelledRefund");
					});
				}
			}
		});
	}

	public void CheckPlacement()
	{
		// If the cat is already in a room, the camera jumps to it and the panel closes without
		// charging.
		GameObject catObject = HouseController.Instance.FindCatInRooms(kitty.catId);
		if (catObject != null)
		{
			MasterCamera.Instance.EnterKittyCam(catObject.GetComponentInChildren<KittyController>());
			Hide();
			return;
		}
		MasterCamera.Instance.ReturnToPan(false);
		SelectRoom(kitty, delegate(RoomManager room)
		{
			// Charges half the placement cost using integer division: a cost of 100 charges 50,
			// and 101 also charges 50. The refund below uses the same half.
			bool paid = kitty.rarity == KittyController.Rarity.Special || PlayerCurrency.Instance.SpendCoins(Utils.Currency.AddCatToHouseCost() / 2, PlayerCurrency.SpendTypes.PlaceCat, string.Empty, string.Empty);
			if (paid)
			{
				if (room.HasAvailableRoom)
				{
					// Unlike AddToHouse, only placed is set; owned is left as it was.
					kitty.placed = true;
					PlayerKitties.Instance.SaveCats();
					KittyQuestManager.Instance.TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger.MovedCatIntoHouse);
					if (kitty.rarity == KittyController.Rarity.Common)
					{
						PanelManager.Instance.GetPanel<NamePanel>().Configure(kitty);
						GameObject kittyObject = HouseController.Instance.LoadKitty(kitty, room, false, true);
						if (kittyObject != null)
						{
							MasterCamera.Instance.StartCoroutine(SetCamNode(kittyObject));
						}
					}
					else
					{
						KittyItem kittyItem = KittyManager.Instance.GetKittyItem(kitty.catId);
						if (kittyItem != null)
						{
							if (KittyManager.Instance.IsAdventuresKitty(kitty.catId))
							{
								kittyItem.AddKittyRig(room, false, kitty);
							}
							else
							{
								kittyItem.AddKittyRig(room, false);
							}
						}
					}
					MKLog.Log("Added existing cat to house");
					// The cat's age is measured in days played and in sessions since the cat was
					// created, and both are sent with the analytics event.
					int ageInDays = MKAnalytics.SessionManager.DaysPlayed - kitty.playerAgeOnCreation;
					int ageInSessions = MKAnalytics.SessionManager.SessionCount - kitty.playerSessionCountOnCreation;
					Dictionary<string, object> props = new Dictionary<string, object>
					{
						{ "cat_age_days", ageInDays },
						{ "cat_age_sessions", ageInSessions }
					};
					MKAnalytics.ReportKittyEvent("added_cat_to_room", props);
					Hide();
				}
				else
				{
					MessagePanel messagePanel = MessagePanel.ShowMessage(MessagePanel.MessageType.CatLimitReached);
					messagePanel.SetMessageDelegate(delegate
					{
						PlayerCurrency.Instance.AddCoins(Utils.Currency.AddCatToHouseCost() / 2, PlayerCurrency.CurrencyTypes.Soft, "PlaceCatCancelledRefund");
					});
				}
			}
		});
	}

	/// <summary>
	/// Used as the purchase completion callback: it plays the coin sound, closes the panel and
	/// marks the special-deal banner's offer as expired.
	/// </summary>
	private void PlayCoinSound(string item)
	{
		MKAudioManager.Play("buy with coin", Utils.SoundLibraries.Sounds, false, 1f, -1f);
		Hide();
		PanelManager.Instance.GetPanel<HUDPanel>().SpecialDealBanner.OfferExpired();
	}

	public void PurchaseKitty(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return;
		}
		KittyItem kittyItem = KittyManager.Instance.GetKittyItem(kitty.catId);
		// Does nothing unless the cat has an item marked purchasable; each of the three identifier
		// checks then runs on its own.
		if (!(kittyItem == null) && kittyItem.Purchasable)
		{
			if (kitty.catId == PlayerKitties.Instance.TippleIdentifier)
			{
				// The special pack is sold instead of the single cat while an offer target date is
				// set later than DateTime.MinValue and the offer has not yet been shown.
				if ((System.DateTime)DataController.Instance.SpecialCatTippleOfferTargetDate > System.DateTime.MinValue && !(bool)DataController.Instance.HasShownSpecialCatTippleOffer)
				{
					MKIAPManager.PurchaseItem(PurchaseManager.Instance.coinsGemsSpecialPack2.friendlyID, PlayCoinSound);
				}
				else
				{
					MKIAPManager.PurchaseItem(PurchaseManager.Instance.catTipple.friendlyID, PlayCoinSound);
				}
			}
			if (kitty.catId == PlayerKitties.Instance.KolaIdentifier)
			{
				if ((System.DateTime)DataController.Instance.SpecialCatKolaOfferTargetDate > System.DateTime.MinValue && !(bool)DataController.Instance.HasShownSpecialCatKolaOffer)
				{
					MKIAPManager.PurchaseItem(PurchaseManager.Instance.coinsGemsSpecialPack3.friendlyID, PlayCoinSound);
				}
				else
				{
					MKIAPManager.PurchaseItem(PurchaseManager.Instance.catKola.friendlyID, PlayCoinSound);
				}
			}
			// This cat can only be bought while a special event is active, and it is sold through
			// the Halloween pack.
			if (kitty.catId == PlayerKitties.Instance.NosfurratuIdentifier && SpecialEventManager.CurrentSpecialEvent != null)
			{
				MKIAPManager.PurchaseItem(PurchaseManager.Instance.halloweenPack.friendlyID, PlayCoinSound);
			}
		}
	}
}

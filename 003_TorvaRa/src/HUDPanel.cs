/*
 * Drives the main game HUD: it holds inspector-assigned buttons, badges, currency bars and popups,
 * exposes many of them through read-only properties, and turns button presses into panel openings
 * through PanelManager. Update refreshes the live parts about every 0.3 seconds: the visit timer,
 * the cards button, the map badge, the cancel-treats button, the candy bar, the adventures button
 * and the chest HUD. HideButtons and ShowButtons share the hidingButtons and hidePerminently
 * flags, and the showing methods check the permanent flag before they show anything. Confirming
 * furniture finalises placement, returns the camera and, half a real second later, reopens the
 * store or the inventory. Several panel openers do nothing while LockTutorialRoomButtons is set.
 */
using System.Collections;
using System.Collections.Generic;
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HUDPanel : Panel
{
	[SerializeField]
	[Header("Level bar")]
	private LevelBar levelBar;

	[SerializeField]
	[Header("Notifications")]
	private Image notificationShop;

	[SerializeField]
	private Image notificationFriends;

	[SerializeField]
	private Image notificationMap;

	[SerializeField]
	private TextMeshProUGUI notificationMapCount;

	[Header("Primary buttons")]
	[SerializeField]
	private List<KittyButton> buttons;

	[SerializeField]
	[Header("Furniture edit buttons")]
	private KittyButton furnitureCancelButton;

	[SerializeField]
	private KittyButton furnitureConfirmButton;

	[SerializeField]
	[Header("Other buttons")]
	private List<KittyButton> mainButtons;

	[SerializeField]
	private KittyButton cameraButton;

	[SerializeField]
	[Header("Collection")]
	private Transform mainButtonPanel;

	[SerializeField]
	private Transform furnitureButtonPanel;

	[SerializeField]
	private KittyButton settingsButton;

	[SerializeField]
	private TextMeshProUGUI randomKittyTime;

	[SerializeField]
	private TextMeshProUGUI xpProgress;

	[SerializeField]
	private Image overlay;

	[SerializeField]
	private Transform coinBar;

	[SerializeField]
	private KittyButton addCoinButton;

	[SerializeField]
	private Transform gemBar;

	[SerializeField]
	private KittyButton addGemButton;

    [SerializeField]
    private Transform ribbonBar;

	[SerializeField]
	private Image kittyVisitImage;

	[SerializeField]
	private InventoryButton inventoryButton;

	[SerializeField]
	private KittyButton miniCardsButton;

	[Header("Ads")]
	[SerializeField]
	private KittyButton hurryButton;

	[SerializeField]
	private TextMeshProUGUI hurryCost;

	[SerializeField]
	private KittyButton watchButton;

	private bool overrideTutorialLockOnSkipButtons;

	[SerializeField]
	[Header("Special Deal")]
	private SpecialDealBanner specialDealBanner;

	[SerializeField]
	private EventDealBanner eventDealBanner;

	[SerializeField]
	private GameObject specialDealContainer;

	[SerializeField]
	[Header("Treats")]
	private Image selectedTreatItem;

	[SerializeField]
	private Image selectedTreatImage;

	[SerializeField]
	private TextMeshProUGUI selectedTreatName;

	[SerializeField]
	private Transform cookieNode;

	[SerializeField]
	private Transform cupcakeNode;

	[SerializeField]
	private Transform jellyMiceNode;

	[SerializeField]
	private KittyButton furnitureShopButton;

	[SerializeField]
	private KittyButton cancelTreatsButton;

	[SerializeField]
	private SlidingDrawer slidingDrawer;

	[SerializeField]
	private FurniturePurchasePopup furniturePurchasePopup;

	[SerializeField]
	private Transform xpDoubler;

	[SerializeField]
	private ChestHud chestHud;

	[SerializeField]
	private ChestHudGroup chestHudGroup;

	private bool showAdButtons;

	/// <summary>
	/// Set by HideButtons and cleared by both ShowButtons overloads; other code reads it through
	/// HidingButtons.
	/// </summary>
	private bool hidingButtons;

	/// <summary>
	/// Set only by HideButtons(true) and cleared only by the parameterless ShowButtons. While it is
	/// set, ShowCameraButtons and ShowButtons(bool) show nothing unless their override argument is
	/// true.
	/// </summary>
	private bool hidePerminently;

	/// <summary>
	/// Works with the selected treat to decide the cancel button's visibility; see
	/// CheckSelectedTreat.
	/// </summary>
	private bool enableTreatCancelation;

	/// <summary>
	/// While true, the currency shop, photo, storage, cards, collection, assign-card, card reveal
	/// and store openers return without opening anything.
	/// </summary>
	public bool LockTutorialRoomButtons;
				
	[Header("Special Events")]
	[SerializeField] private Transform candyBar;

	[Header("Kitty Adventures")] 
	[SerializeField] private KittyButton kittyAdventuresButton;

	/// <summary>
	/// Counts seconds since the last throttled refresh in Update. Starting at 0.3 makes the very
	/// first Update refresh at once.
	/// </summary>
	private float uiUpdateDelay = 0.3f;

	public List<KittyButton> PrimaryHUDButtons => buttons;

	public KittyButton FurnitureCancelButton => furnitureCancelButton;

	public KittyButton FurnitureConfirmButton => furnitureConfirmButton;

	public KittyButton CameraButton => cameraButton;

	public Transform CoinBar => coinBar;

	public Transform GemBar => gemBar;
		
	public Transform RibbonBar => ribbonBar;

	public InventoryButton InventoryButton => inventoryButton;

	public KittyButton MiniCardsButton => miniCardsButton;

	public bool OverrideTutorialLockOnSkipButtons
	{
		get
		{
			return overrideTutorialLockOnSkipButtons;
		}
		set
		{
			overrideTutorialLockOnSkipButtons = value;
		}
	}

	public SpecialDealBanner SpecialDealBanner => specialDealBanner;

	public EventDealBanner EventDealBanner => eventDealBanner;

	public KittyButton FurnitureShopButton => furnitureShopButton;

	public KittyButton CancelTreatsButton => cancelTreatsButton;

	public SlidingDrawer SlidingDrawer => slidingDrawer;

	public FurniturePurchasePopup FurniturePurchasePopup => furniturePurchasePopup;

	public Transform XPDoubler => xpDoubler;

	public ChestHud ChestHud => chestHud;
		
	public ChestHudGroup ChestHudGroup => chestHudGroup;

	public bool HidingButtons => hidingButtons;

	public bool EnableTreatCancelation
	{
		get
		{
			return enableTreatCancelation;
		}
		set
		{
			enableTreatCancelation = value;
		}
	}

	public Transform CandyBar => candyBar;

	public KittyButton KittyAdventuresButton => kittyAdventuresButton;

	/// <summary>
	/// The static disabled flag is checked first, so Instance is read only when the feature is
	/// enabled.
	/// </summary>
	private bool KittyAdventuresUnlocked
	{
		get
		{
			if (KittyAdventuresManager.IsKittyAdventuresDisabled)
				return false;
			
			bool kittyAdventuresUnlocked = KittyAdventuresManager.Instance.KittyAdventuresUnlocked;
			return kittyAdventuresUnlocked;
		}
	}

	/// <summary>
	/// The button stays interactable in two cases: while a challenge is ready, or after one has
	/// been entered. ShowKittyAdventuresLeaderboardPanel handles each case.
	/// </summary>
	private bool IsKittyAdventuresButtonInteractable
	{
		get
		{
			if (KittyAdventuresManager.IsKittyAdventuresDisabled)
				return false;
			
			return KittyAdventuresManager.Instance.IsChallengeReadyAndAvailable || KittyAdventuresManager.Instance.ChallengeHasBeenEntered;
		}
	}

	/// <summary>
	/// ShowCameraButtons is called with override true, so the buttons appear here even if an
	/// earlier HideButtons(true) ran.
	/// </summary>
	private void Start()
	{
		// The level bar is primed only below max level, animating from 0 up to the current XP. At
		// max level it is left untouched.
		if (PlayerLevel.Instance.Level.Value < PlayerLevel.Instance.MaxLevel)
		{
			UpdateLevelBarProgress(0, PlayerLevel.Instance.XP.Value);
		}
		ShowCameraButtons(MasterCamera.Instance.CurrentCamType, true);

		ConfigureDebugFunctions();
        
		ConfigureKittyAdventuresUI();

		// The XP doubler marker is shown only when the doubler item's friendlyID is recorded as
		// purchased.
		xpDoubler.gameObject.SetActive(MKIAPManager.HasPurchasedItem(PurchaseManager.Instance.xpDoubler.friendlyID));
	}

	/// <summary>
	/// Registers debug menu entries as key, label and action. The collection and card reveal
	/// entries reuse the panel openers below, which close the debug menu themselves.
	/// </summary>
	private void ConfigureDebugFunctions()
	{
		DebugMenu.Instance.SetFunction("CatCollection", "New Cat Collection", ShowInventoryCatCollectionPanel);
		DebugMenu.Instance.SetFunction("CardReveal", "Card Reveal", ShowCardRevealPanel);
        DebugMenu.Instance.SetFunction("LevelUpAllCats", "Level Up All Cats", PlayerKitties.Instance.DebugLevelUpAllCats);
        // Both currency entries add to the current amount by reading Value and writing it back.
        DebugMenu.Instance.SetFunction("Add10000Candy", "Add 10,000 Candy", delegate {CandyManager.Instance.CandyAmount.Value = CandyManager.Instance.CandyAmount.Value + 10000;});
        DebugMenu.Instance.SetFunction("Add100Ribbons", "Add 100 Ribbons", delegate {KittyAdventuresManager.Instance.RibbonAmount.Value = KittyAdventuresManager.Instance.RibbonAmount.Value + 100;});
	}
	
	private void PlayIntroductionVideo()
	{
		var panel = PanelManager.Instance.GetPanel<VideoPlayerPanel>();
		if (panel != null)
		{
			panel.Show();
		}
	}

	public void OnShowNextLevelUnlocks()
	{
		// At max level there is no next level to preview, so nothing opens.
		if (PlayerLevel.Instance.Level >= PlayerLevel.Instance.MaxLevel)
		{
			return;
		}
		PanelManager.Instance.ShowPanel(typeof(LevelUnlocksPanel));
	}

	private void Update()
	{
		// At 60 fps deltaTime is about 0.0167, so roughly 18 frames pass between refreshes. The
		// counter resets to 0 instead of subtracting 0.3, so any time beyond the threshold is
		// dropped.
		uiUpdateDelay += Time.deltaTime;
		if (uiUpdateDelay < 0.3f)
		{
			return;
		}
		uiUpdateDelay = 0f;
		// While cat visits are locked the timer shows a localized paused label. Otherwise it shows
		// the formatted time span from the spawner.
		if (LockdownManager.Instance.LockCatVisits)
		{
			randomKittyTime.text = Translation.Get("Panels/Common/Term/Paused");
		}
		else
		{
			randomKittyTime.text = Utils.Date.TimeFormat(KittySpawner.Instance.SpawnTimeSpan());
		}
		if (miniCardsButton != null)
		{
			// Shown only when the card manager exists and the player owns cards; the null check
			// avoids touching a missing manager.
			miniCardsButton.gameObject.SetActive(KittyCardManager.Instance != null && KittyCardManager.Instance.PlayerHasCards);
		}
		ShowMapExplorationCount();
		CheckSelectedTreat();
		ConfigureCandyBar();
		ConfigureKittyAdventuresUI();
		ConfigureChestHud();
	}

	/// <summary>
	/// The group is hidden while the single chest HUD is active in the hierarchy. Otherwise the
	/// group appears only after the mystery island is completed.
	/// </summary>
	private void ConfigureChestHud()
	{
		if (chestHud.gameObject.activeInHierarchy)
		{
			chestHudGroup.gameObject.SetActive(false);
		}
		else
		{
			chestHudGroup.gameObject.SetActive(StoryMomentManager.Instance.HasCompletedMysteryIsland);
		}
	}

	/// <summary>
	/// Refreshes the group's contents only when the island is completed and the group is currently
	/// inactive. The next throttled Update then decides whether the group is visible.
	/// </summary>
	public void CloseChestHud()
	{
		if (!StoryMomentManager.Instance.HasCompletedMysteryIsland)
			return;
		if (chestHudGroup != null && !chestHudGroup.gameObject.activeInHierarchy)
		{
			chestHudGroup.UpdateHud();
		}
	}
	
	public void ConfigureCandyBar()
	{
		if (CandyBar != null)
		{
			CandyBar.gameObject.SetActive(SpecialEventManager.CanShowSpecialEventCurrency);
		}
	}

	private void CheckSelectedTreat()
	{
		if (cancelTreatsButton ==  null)
			return;
		
		// The cancel button needs both a selected treat and EnableTreatCancelation to be true.
		bool selectedTreat = PlayerTreats.Instance.SelectedTreat != null;
		cancelTreatsButton.gameObject.SetActive(selectedTreat && EnableTreatCancelation);
	}

	/// <summary>
	/// Hides the cat and room selector panels and tells TreatsManager about the cancel. Only when
	/// the camera is in Room mode does it also close the treat menus on the kitties that
	/// KittiesWithoutTreats returns for the current room.
	/// </summary>
	public void OnCancelTreats()
	{
		PanelManager.Instance.GetPanel<SelectCatPanel>().Hide();
		PanelManager.Instance.GetPanel<RoomSelectorPanel>().Hide();
		TreatsManager.Instance.OnCancelled();
		if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
		{
			return;
		}
		foreach (KittyController item in TreatsManager.Instance.KittiesWithoutTreats(HouseController.Instance.CurrentRoom))
		{
			if (item != null)
			{
				item.HideTreatsMenu();
			}
		}
	}

	/// <summary>
	/// The steps run in order: configure when an item is given, clear the image when hiding, then
	/// toggle the popup. The confirm button is forced visible only when the popup ends up active in
	/// purchase mode.
	/// </summary>
	public void ShowFurniturePurchasePopup(bool show = true, ShopItem shopItem = null, bool purchaseMode = false)
	{
		if (furniturePurchasePopup == null)
		{
			return;
		}
		if (shopItem != null)
		{
			furniturePurchasePopup.Configure(shopItem, purchaseMode);
		}
		if (!show)
		{
			furniturePurchasePopup.ClearFurnitureImage();
		}
		furniturePurchasePopup.gameObject.SetActive(show);
		if (furniturePurchasePopup.gameObject.activeSelf && purchaseMode)
		{
			// This still shows nothing unless the player is in free play or has completed FTU.
			SwitchCancelAndDoneButtons(false);
		}
	}

	/// <summary>
	/// The visit timer is part of the sliding drawer, so this toggles the whole drawer.
	/// </summary>
	public void ShowKittyVisitTimer(bool show = true)
	{
		if (slidingDrawer == null)
		{
			return;
		}
		slidingDrawer.gameObject.SetActive(show);
	}

	public void ShowOverlay(bool show = true)
	{
		if (overlay != null)
		{
			overlay.gameObject.SetActive(show);
		}
	}

	public void ShowSettingsPanel()
	{
		PanelManager.Instance.ShowPanel(typeof(SettingsPanel));
	}

	/// <summary>
	/// index chooses the tab on the currency shop. The shop badge is cleared through the HUDPanel
	/// instance held by PanelManager, even when the shop panel lookup returns null.
	/// </summary>
	public void ShowShopPanelCurrency(int index)
	{
		if (LockTutorialRoomButtons)
		{
			return;
		}
		var panel = PanelManager.Instance.GetPanel<ShopCurrencyPanel>();
		if (panel != null)
		{
			panel.SelectTab(index);
		}
		PanelManager.Instance.GetPanel<HUDPanel>().ToggleShopNotification(false);
	}

	public void ShowToyPanel()
	{
	}

	public void ShowPhotoPanel()
	{
		if (LockTutorialRoomButtons)
		{
			return;
		}
		PanelManager.Instance.ShowPanel(typeof(TakePhotoPanel));
	}

	public void EditFurniture()
	{
		ItemPlacement.Instance.EditAllFurnitureItems(HouseController.Instance.CurrentRoom);
	}

	public void ShowFriendsPanel()
	{
	}

	public void ShowCatCollectionPanel()
	{
	}
	
	/// <summary>
	/// All three conditions must hold: the FTU machine is in the mystery island state, the island
	/// is not yet completed, and the garden room with TerracedGardenFY02Identifier has been
	/// renovated.
	/// </summary>
	private bool IsReadyForMysteryIslandFTU()
	{
		if (HouseController.Instance.FtuStateMachine == null)
			return false;

		//need to have already been closer to the end of FTU to trigger it
		bool isFTUReady = HouseController.Instance.FtuStateMachine.IsState(typeof(FTUMysteryIslandState));
		bool hasntCompletedIsland = !StoryMomentManager.Instance.HasCompletedMysteryIsland;

		//need to have already renovated FTU room 2 to trigger it (also makes sure we only trigger it once)
		bool hasRenovatedRoom = HouseController.Instance.RoomsRenovated.Contains(HouseController.Instance.GetRoom(HouseController.Instance.TerracedGardenFY02Identifier));

		return (isFTUReady && hasntCompletedIsland && hasRenovatedRoom);
	}

	/// <summary>
	/// Normally this opens the map. The mystery island introduction replaces it only when the FTU
	/// is ready, the stored anytime group is not already MysteryIsland, and the current state
	/// really is FTUMysteryIslandState. If that cast yields null, the map opens instead.
	/// </summary>
	public void ShowMapPanel()
	{
		// Hide the new region unlocked arrow when the panel is open
		MapRegionUnlocked(false);
		if (IsReadyForMysteryIslandFTU())
		{
			//check the island hasn't already been entered
			if (MKPlayerPrefs.GetString("Story_Moment_Current_AnyTime_Group", string.Empty) != "MysteryIsland")
			{
				FTUMysteryIslandState ftu = HouseController.Instance.FtuStateMachine.GetCurrentState() as FTUMysteryIslandState;
				if (ftu != null)
				{
					ftu.TryIntroducingMysteryIsland();
					return;
				}
			}
		}
		PanelManager.Instance.ShowPanel(typeof(MapPanel));
	}

	public void ShowTreatsPanel()
	{
		var panel = PanelManager.Instance.GetPanel<InventoryPanel>();
		if (panel != null)
		{
			panel.ShowWithCategory(InventoryPanel.CategoryType.Treats);
		}
	}

	public void ShowStoragePanel()
	{
		if (LockTutorialRoomButtons)
		{
			return;
		}
		var panel = PanelManager.Instance.GetPanel<StorageInfoPanel>();
		if (panel != null)
		{
			panel.ShowWithType(StorageInfoPanel.StorageType.Hardware);
		}
	}

	/// <summary>
	/// Players who own cards land on the cat cards category; everyone else gets the default view.
	/// </summary>
	public void ShowInventoryPanel()
	{
		var panel = PanelManager.Instance.GetPanel<InventoryPanel>();
		if (panel != null)
		{
			if (KittyCardManager.Instance != null && KittyCardManager.Instance.PlayerHasCards)
			{
				panel.ShowWithCategory(InventoryPanel.CategoryType.CatCards);
			}
			else
			{
				panel.Show();
			}
		}
	}

	public void ShowCardCollection()
	{
		var panel = PanelManager.Instance.GetPanel<InventoryPanel>();
		if (panel != null)
		{
			panel.ShowWithCategory(InventoryPanel.CategoryType.CatCards);
		}
	}

	/// <summary>
	/// The debug menu is closed before the tutorial lock check, so these openers dismiss it even
	/// when they open nothing.
	/// </summary>
	public void ShowCardsPanel()
	{
		DebugMenu.Instance.Close();
		if (LockTutorialRoomButtons)
		{
			return;
		}
		PanelManager.Instance.ShowPanel(typeof(KittyCardsPanel));
	}

	public void ShowInventoryCatCollectionPanel()
	{
		DebugMenu.Instance.Close();
		if (LockTutorialRoomButtons)
		{
			return;
		}
		var panel = PanelManager.Instance.GetPanel<InventoryCatCollectionPanel>();
		if (panel != null)
		{
			panel.ConfigureWithType(InventoryCatCollectionPanel.CollectionType.Collection);
		}
	}

	public void ShowInventoryCatCollectionAssignCardPanel()
	{
		DebugMenu.Instance.Close();
		if (LockTutorialRoomButtons)
		{
			return;
		}
		var panel = PanelManager.Instance.GetPanel<InventoryCatCollectionPanel>();
		if (panel != null)
		{
			panel.ConfigureWithType(InventoryCatCollectionPanel.CollectionType.AssignCard);
		}
	}

	public void ShowCardRevealPanel()
	{
		DebugMenu.Instance.Close();
		if (LockTutorialRoomButtons)
		{
			return;
		}
		var panel = PanelManager.Instance.GetPanel<CardRevealPanel>();
		if (panel != null)
		{
			panel.ShowWithChestType(KittyChestsManager.KittyChestType.Large);
		}
	}
	
	public void ShowStorePanel()
	{
		DebugMenu.Instance.Close();
		if (LockTutorialRoomButtons)
		{
			return;
		}
		PanelManager.Instance.ShowPanel(typeof(StorePanel));
	}
	
	/// <summary>
	/// Opens only when the current edit mode is 0. It then triggers the candy anytime story moment
	/// after the panel is shown.
	/// </summary>
	public void ShowCandyStorePanel()
	{
		if (ItemPlacement.Instance.CurrentEditMode != 0)
		{
			return;
		}
		
		PanelManager.Instance.ShowPanel(typeof(CandyStorePanel));
		StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup(StoryMomentManager.AnytimeMomentTriggers.Candy);
	}

	/// <summary>
	/// There are three outcomes: a log and return when the feature is disabled, the leaderboard for
	/// the current challenge when one is ready, and a no-internet message when a challenge was
	/// entered but is not ready. In any other state nothing happens.
	/// </summary>
	public void ShowKittyAdventuresLeaderboardPanel()
	{
		if (KittyAdventuresManager.IsKittyAdventuresDisabled)
		{
			Debug.Log("Kitty Adventures Manager: Unavailable or Disabled");
			return;
		}

		if (KittyAdventuresManager.Instance.IsChallengeReadyAndAvailable)
		{
			var panel = PanelManager.Instance.GetPanel<KittyAdventuresLeaderboardPanel>();
			if (panel != null)
				panel.ShowWithAdventureEvent(KittyAdventuresManager.CurrentChallenge);
			else
				Debug.Log("Kitty Adventures Leaderboard Panel Unavailable");
		}
		else if (KittyAdventuresManager.Instance.ChallengeHasBeenEntered)
		{
			var panel = MessagePanel.ShowMessage(MessagePanel.MessageType.TitleAndMessage, Translation.Get("Panels/Common/Term/OhNo!"), Translation.Get("KittyAdventures/NoInternet/MessageBody"));
			panel.Show();
		}
	}

	/// <summary>
	/// The enum value is used directly as an index into buttons, so the inspector list must follow
	/// Buttons order. For example, Buttons.Map gives 2, which returns buttons[2].
	/// </summary>
	public RectTransform GetButtonRect(Buttons button)
	{
		return (RectTransform)buttons[(int)button].transform;
	}

	/// <summary>
	/// The count text is written only when at least one cat is exploring. At zero the badge is
	/// hidden and the old text stays.
	/// </summary>
	public void ShowMapExplorationCount()
	{
		int exploringCount = ExplorationManager.Instance.ExploringCats.Count;
		if (notificationMap != null)
		{
			notificationMap.gameObject.SetActive(exploringCount > 0);
		}
		if (exploringCount > 0 && notificationMapCount != null)
		{
			notificationMapCount.text = $"{exploringCount}";
		}
	}

	public void PulseVisitImage(bool pulse)
	{
		if (slidingDrawer == null)
		{
			return;
		}
		// Sets the "Pulse" bool on the Animator attached to the drawer's visit image.
		slidingDrawer.KittyVisitImage.GetComponent<Animator>().SetBool("Pulse", pulse);
	}

	public void CancelFurniturePressed()
	{
		ItemPlacement.Instance.CancelPurchase();
	}

	/// <summary>
	/// Placement is finalised before the camera returns and the popup is cleared. The follow-up
	/// coroutine runs on HouseController, so it does not depend on this panel's GameObject staying
	/// active.
	/// </summary>
	public void ConfirmFurniturePressed()
	{
		ItemPlacement.Instance.FinaliseItems(true, false, false, false, true);
		MasterCamera.Instance.ReturnToRoom(false);
		furniturePurchasePopup.Clear();
		ItemPlacement.Instance.DonePressed();
		HouseController.Instance.StartCoroutine(ShowStoreOrInventoryPanel());
	}

	/// <summary>
	/// Waits in real time, so the delay ignores Time.timeScale. PurchaseMode is read after the wait
	/// to choose between the store and the inventory.
	/// </summary>
	private IEnumerator ShowStoreOrInventoryPanel(float delay = 0.5f)
	{
		yield return new WaitForSecondsRealtime(delay);
		if (furniturePurchasePopup.PurchaseMode)
		{
			ShowStore();
		}
		else
		{
			ShowInventory();
		}
	}

	/// <summary>
	/// Cancels the purchase first, then runs the full confirm path, so the camera return and the
	/// follow-up panel still happen.
	/// </summary>
	public void CancelledFurniturePlacement()
	{
		ItemPlacement.Instance.CancelPurchase();
		ConfirmFurniturePressed();
	}

	private void ShowStore()
	{
		// The store reopens only after every tutorial group is completed.
		if (!StoryMomentManager.Instance.AllTutorialGroupsCompleted())
		{
			return;
		}
		var panel = PanelManager.Instance.GetPanel<StorePanel>();
		if (panel != null)
		{
			panel.ShowWithCategory(StorePanel.Categories.FurnitureNews);
		}
	}

	private void ShowInventory()
	{
		if (!StoryMomentManager.Instance.AllTutorialGroupsCompleted())
		{
			return;
		}
		var panel = PanelManager.Instance.GetPanel<InventoryPanel>();
		// The inventory reopens on furniture only when its current category container is the
		// furniture container and that container reports more furniture.
		if (panel != null && panel.CurrentInventoryCategoryContainer is InventoryPanelFurnitureContainer furnitureContainer && furnitureContainer.HasMoreFurniture())
		{
		    panel.ShowWithCategory(InventoryPanel.CategoryType.Furniture);
		}
	}

	public void MapRegionUnlocked(bool show = true)
	{
		// Index 2 is Buttons.Map. The highlight scale is reset to one whenever the highlight is
		// toggled, and pulsing follows show.
		var mapButton = buttons[2];
		if (mapButton != null)
		{
			mapButton.Highlight.gameObject.SetActive(show);
			mapButton.Highlight.transform.localScale = Vector3.one;
			mapButton.Pulsing = show;
		}
	}

	public void HighLightShop(bool show = true)
	{
		// Index 0 is Buttons.Shop; this works the same way as the map highlight.
		var storeButton = buttons[0];
		if (storeButton != null)
		{
			storeButton.Highlight.gameObject.SetActive(show);
			storeButton.Highlight.transform.localScale = Vector3.one;
			storeButton.Pulsing = show;
		}
	}

	public void HighlightMyStuff(bool highlight = true)
	{
		// Index 1 is Buttons.MyStuff. Only the highlight is toggled here; there is no scale reset
		// and no pulsing.
		var myStuffButton = buttons[1];
		if (myStuffButton != null)
		{
			myStuffButton.Highlight.gameObject.SetActive(highlight);
		}
	}

	public void HighlightTreat(bool highlight = true)
	{
		// Index 3 is Buttons.Treats. The button is also made interactable, even when highlight is
		// false, which undoes an earlier LockButtons on it.
		var treatButton = buttons[3];
		if (treatButton != null)
		{
			treatButton.Highlight.gameObject.SetActive(highlight);
			treatButton.Interactable = true;
		}
	}

	/// <summary>
	/// True if any of these holds: the feature is disabled, a nonzero edit mode is active, a room
	/// is being selected, or furniture editing is locked.
	/// </summary>
	private bool CanHideAdventuresUI => KittyAdventuresManager.IsKittyAdventuresDisabled || ItemPlacement.Instance.CurrentEditMode != 0 || RoomSelectionManager.Instance.IsSelectingRoom || ItemPlacement.Instance.LockFurnitureEditing;
	
	/// <summary>
	/// Called from both Start and Update. The button is hidden while CanHideAdventuresUI holds;
	/// otherwise its visibility follows the unlock state and its interactability follows
	/// IsKittyAdventuresButtonInteractable. The log fires only when a visible button is about to be
	/// hidden because the feature is locked.
	/// </summary>
	private void ConfigureKittyAdventuresUI()
	{
		if (kittyAdventuresButton == null)
			return;
		
		if (CanHideAdventuresUI)
		{
			kittyAdventuresButton.gameObject.SetActive(false);
			return;
		}

		if (!KittyAdventuresUnlocked && kittyAdventuresButton.gameObject.activeSelf)
			Debug.Log("==KA== Hiding Kitty Adventures UI");

		kittyAdventuresButton.gameObject.SetActive(KittyAdventuresUnlocked);
		kittyAdventuresButton.Interactable = IsKittyAdventuresButtonInteractable;
	}

	/// <summary>
	/// Shows text such as "1,250 / 3,000" and hides it two real seconds later. The coroutine starts
	/// only when the panel is active in the hierarchy, because Unity cannot start a coroutine on an
	/// inactive object; otherwise the text stays visible.
	/// </summary>
	public void ShowXP()
	{
		XPProgress total = CalculateXP();
		if (xpProgress != null)
		{
			xpProgress.text = total.GetProgress();
			xpProgress.gameObject.SetActive(true);
		}
		if (base.gameObject.activeInHierarchy)
		{
			StartCoroutine(ShowXPIE(2f));
		}
	}

	private IEnumerator ShowXPIE(float time)
	{
		if (xpProgress == null)
		{
			yield break;
		}
		yield return new WaitForSecondsRealtime(time);
		xpProgress.gameObject.SetActive(false);
	}

	/// <summary>
	/// XP counts only progress within the current level, set against the points that level needs.
	/// </summary>
	private XPProgress CalculateXP()
	{
		int currentXP = PlayerLevel.Instance.XP.Value;
		int pointsNeeded = PlayerLevel.Instance.DataForLevel(PlayerLevel.Instance.Level).Value.pointsNeeded;
		return new XPProgress
		{
			currentXP = currentXP,
			totalXP = pointsNeeded
		};
	}

	private XPProgress CalculateAccumulativeXP()
	{
		int accumulatedXP = 0;
		int accumulatedTarget = 0;
		for (int i = 1; i < PlayerLevel.Instance.Level.Value; i++)
		{
			PlayerLevel.LevelData levelData = PlayerLevel.Instance.DataForLevel(i).Value;
			accumulatedXP += levelData.pointsNeeded;
		}
		accumulatedTarget = accumulatedXP;
		accumulatedXP += PlayerLevel.Instance.XP.Value;
		accumulatedTarget += PlayerLevel.Instance.DataForLevel(PlayerLevel.Instance.Level).Value.pointsNeeded;
		return new XPProgress
		{
			currentXP = accumulatedXP,
			totalXP = accumulatedTarget
		};
	}

	public void ShowCameraButtons(CameraNode.CameraNodeTypes type, bool overrideHidePerminently = true)
	{
		if (!hidePerminently || overrideHidePerminently)
		{
			// This binds to the parameterless ShowButtons, because C# prefers the overload that
			// needs no default arguments, so it does not call back into ShowButtons(bool).
			ShowButtons();
		}
	}

	public void ShowPrimaryButtons(bool show = true)
	{
		foreach (KittyButton button in buttons)
		{
			if (button != null)
			{
				button.gameObject.SetActive(show);
			}
		}
	}

	public void ShowInventoryButton(bool show = true)
	{
		if (inventoryButton != null)
		{
			inventoryButton.gameObject.SetActive(show);
		}
	}

	public void SetCameraButtonInteractive(bool interactive)
	{
		if (cameraButton != null)
		{
			cameraButton.Interactable = interactive;
		}
	}

	public void ShowCameraButton(bool show = true)
	{
		if (cameraButton != null)
		{
			cameraButton.gameObject.SetActive(show);
		}
	}

	public void ShowFurnitureButtons(bool show = true)
	{
		if (furnitureCancelButton != null)
		{
			furnitureCancelButton.gameObject.SetActive(show);
		}
		if (furnitureConfirmButton != null)
		{
			furnitureConfirmButton.gameObject.SetActive(show);
		}
	}

	public void SwitchCancelAndDoneButtons(bool canConfirm = true)
	{
		if (!StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU())
		{
			return;
		}
		if (furnitureConfirmButton != null)
		{
			furnitureConfirmButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Toggles the hurry and watch buttons that belong to the sliding drawer, not this panel's own
	/// hurryButton and watchButton fields.
	/// </summary>
	private void ShowAdButtons(bool show = true)
	{
		if (slidingDrawer == null)
		{
			return;
		}
		if (slidingDrawer.HurryButton != null)
		{
			slidingDrawer.HurryButton.gameObject.SetActive(show);
		}
		if (slidingDrawer.WatchButton != null)
		{
			slidingDrawer.WatchButton.gameObject.SetActive(show);
		}
	}

	public void PulseHurryButton(bool pulse)
	{
		if (hurryButton != null)
		{
			hurryButton.Pulsing = pulse;
		}
	}

	/// <summary>
	/// Clears both hide flags and shows the primary, inventory and camera buttons and the deal
	/// container, while keeping the furniture buttons hidden.
	/// </summary>
	public void ShowButtons()
	{
		hidePerminently = false;
		hidingButtons = false;
		ShowPrimaryButtons();
		ShowFurnitureButtons(false);
		ShowInventoryButton();
		ShowCameraButton();
		if (specialDealContainer != null)
		{
			specialDealContainer.SetActive(true);
		}
		// The coroutine starts only while this object is activeSelf.
		if (base.gameObject.activeSelf)
		{
			StartCoroutine(ShowButtonsIE());
		}
	}

	private IEnumerator ShowButtonsIE()
	{
		if (mainButtonPanel == null)
		{
			yield break;
		}
		// Turning the layout group off and back on after the end of the frame makes it lay out the
		// reactivated buttons again.
		mainButtonPanel.GetComponent<HorizontalLayoutGroup>().enabled = false;
		yield return new WaitForEndOfFrame();
		mainButtonPanel.GetComponent<HorizontalLayoutGroup>().enabled = true;
	}

	/// <summary>
	/// With the default override true this always shows the buttons. It shows the main set through
	/// ShowCameraButtons and also brings the drawer's ad buttons back, which the parameterless
	/// overload leaves alone.
	/// </summary>
	public void ShowButtons(bool overrideHidePerminently = true)
	{
		if (!hidePerminently || overrideHidePerminently)
		{
			ShowCameraButtons(MasterCamera.Instance.CurrentCamType, true);
			hidingButtons = false;
			ShowAdButtons();
		}
	}

	/// <summary>
	/// Hides every button group, including the drawer's ad buttons. A permanent hide stays in force
	/// until the parameterless ShowButtons runs.
	/// </summary>
	public void HideButtons(bool perminent = false)
	{
		if (perminent)
		{
			hidePerminently = true;
		}
		hidingButtons = true;
		ShowPrimaryButtons(false);
		ShowFurnitureButtons(false);
		ShowInventoryButton(false);
		ShowCameraButton(false);
		ShowAdButtons(false);
		if (specialDealContainer != null)
		{
			specialDealContainer.SetActive(false);
		}
	}

	public void SetCurrencyButtonsEnabled(bool enabled)
	{
		if (addCoinButton != null)
		{
			addCoinButton.Interactable = enabled;
		}
		if (addGemButton != null)
		{
			addGemButton.Interactable = enabled;
		}
	}

	/// <summary>
	/// Lists all four primary buttons, so LockButtons(AllButtons()) locks every one of them.
	/// </summary>
	public List<Buttons> AllButtons()
	{
		List<Buttons> list = new List<Buttons>();
		list.Add(Buttons.Treats);
		list.Add(Buttons.Map);
		list.Add(Buttons.MyStuff);
		list.Add(Buttons.Shop);
		return list;
	}

	/// <summary>
	/// Each type's enum value indexes buttons. The inventory button is set to unlock whatever the
	/// list holds, even when the list is empty.
	/// </summary>
	private void ToggleButtons(List<Buttons> types, bool unlock = true)
	{
		foreach (Buttons type in types)
		{
			buttons[(int)type].Interactable = unlock;
		}
		if (inventoryButton != null)
		{
			inventoryButton.Interactable = unlock;
		}
	}

	public void LockButtons(List<Buttons> types)
	{
		ToggleButtons(types, false);
	}

	public void UnlockButtons(List<Buttons> types)
	{
		ToggleButtons(types);
	}

	public void ToggleButtonPanels(bool on)
	{
		if (furnitureButtonPanel != null)
		{
			furnitureButtonPanel.gameObject.SetActive(on);
		}
		if (mainButtonPanel != null)
		{
			mainButtonPanel.gameObject.SetActive(on);
		}
	}

	public void ToggleInventoryButton(bool interactable = true)
	{
		if (inventoryButton != null)
		{
			inventoryButton.Interactable = interactable;
		}
	}

	public void FtuToggles(bool interactable = true)
	{
		if (settingsButton != null)
		{
			settingsButton.Interactable = interactable;
		}
	}

	/// <summary>
	/// Hands the values straight to the level bar, which is optional; Start calls this with 0 and
	/// the current XP.
	/// </summary>
	public void UpdateLevelBarProgress(int current, int updated, bool overflow = false)
	{
		if (levelBar != null)
		{
			levelBar.Animate(current, updated, overflow);
		}
	}

	public void ToggleShopNotification(bool enable)
	{
		if (notificationShop != null)
		{
			notificationShop.gameObject.SetActive(enable);
		}
	}
	
	/// <summary>
	/// Format n0 prints whole numbers with the current culture's group separators.
	/// </summary>
	private struct XPProgress
	{
		public int currentXP;

		public int totalXP;

		public string GetProgress()
		{
			return $"{currentXP:n0} / {totalXP:n0}";
		}
	}
	
	/// <summary>
	/// The values are the positions in the inspector's buttons list, and GetButtonRect and
	/// ToggleButtons rely on that order.
	/// </summary>
	public enum Buttons
	{
		Shop = 0,
		MyStuff = 1,
		Map = 2,
		Treats = 3
	}
}

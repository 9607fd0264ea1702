/*
 * Drives the map screen's UI: it opens the map at a location, with a character intro or on the
 * mystery island view, and keeps the HUD pieces in sync while the panel is visible.
 * ShowWithLocation and ShowWithUnlockedCharacter store a location or an intro flag and then call
 * Show. OnShow reads that state to zoom, run dialogue and set up the chest, events and gift box
 * widgets. OnHide clears the state and hands control back to the house view. Update polls managers
 * each frame for exploring cats, chest resets, blinking chest lights and candy. The Force*,
 * LockAll and ReturnToNormal methods lock the controls to steer a tutorial step, then restore
 * them.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MapPanel : Panel
{
	/// <summary>
	/// Callback run once by OnMysteryIsland and then cleared, so each registration fires at most
	/// one time.
	/// </summary>
	public delegate void MysteryIslandDelegate();
	
	[SerializeField]
	private MapManager mapManager;
	[SerializeField]
	private KittyButton catButton;
	[SerializeField]
	private KittyButton homeButton;
	[SerializeField]
	private MapButton returningCatsButton;
	[SerializeField]
	[Header("Mystery Island")]
	private KittyButton mysteryIslandButton;
	[SerializeField]
	private Transform mysteryIslandNotification;
	[SerializeField]
	private TMPro.TextMeshProUGUI mysteryIslandNotificationCount;
	[SerializeField]
	private KittyButton returnToMapButton;
	[SerializeField]
	private KittyButton visitButton;
	[SerializeField]
	private Canvas canvas;
	[SerializeField]
	private MapVisitCatCell visitCatCell;
	[SerializeField]
	private Transform islandMap;
	[SerializeField]
	private TMPro.TextMeshProUGUI chestTime;
	[SerializeField]
	private ChestRewardsPopup chestRewardsPopup;
	[SerializeField]
	private Image chestRewardsBackground;
	[SerializeField]
	private Transform lightsGroup;
	[SerializeField]
	private EventsPanel eventsPanel;
	[SerializeField]
	private FindableItemsPanel findableItemsPanel;
	[Header("Location details")]
	[SerializeField]
	private Transform zoomedView;
	[Header("Special events")]
	[SerializeField]
	private GiftBoxProgressBar giftBoxProgressBar;
	[SerializeField]
	private CandyBar candyBar;
	[Header("Overlay")]
	[SerializeField]
	private Transform overlay;
	
	/// <summary>
	/// Set by ShowWithLocation and read by OnShow to zoom in. A non-null value also suppresses the
	/// gift box bar. OnHide resets it to null.
	/// </summary>
	private LocationItem location;
	/// <summary>
	/// One-shot request for the unlocked character's introduction dialogue. OnShow always clears it
	/// after checking it.
	/// </summary>
	private bool showCharacterIntro;
	
	/// <summary>
	/// Filled lazily with child MapLocation components, inactive ones included. Until OnShow or
	/// ForceTapLocation fills it, ForceZoomedView does nothing and ReturnToNormal skips the
	/// soft-rush reset.
	/// </summary>
	private MapLocation[] locations;
	/// <summary>
	/// Blink phase length. It alternates between lightOnTime and lightOffTime, starting at 0.5 so
	/// the first toggle comes after half a second.
	/// </summary>
	private float lightDisplayTime = 0.5f;
	private float lightOnTime = 1f;
	private float lightOffTime = 0.5f;
	/// <summary>
	/// Unscaled seconds since the last light toggle, reset to 0 at each toggle.
	/// </summary>
	private float lightTime;
	/// <summary>
	/// Last exploring-cat count shown. The notification is only touched when the count changes, so
	/// while it stays at the initial 0 the notification keeps its scene state.
	/// </summary>
	private int lastExploring;
	
	[Header("Exploration")]
	[SerializeField]
	private KittyButton explorationButton;
	/// <summary>
	/// The tutorial tap hand currently playing, if any. KillHand cleans it up before a new one is
	/// created.
	/// </summary>
	private TutorialHand tutorialHand;
	
	/// <summary>
	/// Last integer candy amount written to the candy bar, so the label is only rebuilt on change.
	/// </summary>
	private int lastCandy;
	
	/// <summary>
	/// Public one-shot flag consumed by OnEnable to force the zoomed view during the hats
	/// introduction.
	/// </summary>
	public bool FtuZoomedViewUpdate;

	private MysteryIslandDelegate mysteryIslandDelegate;
	
	
	public LocationItem Location => location;
	public MapManager MapManager => mapManager;
	public MapButton ReturningCatsButton => returningCatsButton;
	public KittyButton MysteryIslandButton => mysteryIslandButton;
	public Transform IslandMap => islandMap;
	public EventsPanel EventsPanel => eventsPanel;
	public FindableItemsPanel FindableItemsPanel => findableItemsPanel;
	public Transform ZoomedView => zoomedView;
	public GiftBoxProgressBar GiftBoxProgressBar => giftBoxProgressBar;
	public CandyBar CandyBar => candyBar;
	public Transform Overlay => overlay;
	
	/// <summary>
	/// Calling with no argument clears any pending callback.
	/// </summary>
	public void SetMysteryIslandDelegate(MysteryIslandDelegate mysteryIslandDelegate = null)
	{
		this.mysteryIslandDelegate = mysteryIslandDelegate;
	}
	
	/// <summary>
	/// Toggles the timer text, rewards popup and background together. With reset true it also asks
	/// KittyChestsManager to reset the chests.
	/// </summary>
	public void ShowChestHUD(bool show = true, bool reset = false)
	{
		chestTime.gameObject.SetActive(show);
		chestRewardsPopup.gameObject.SetActive(show);
		chestRewardsBackground.gameObject.SetActive(show);
		
		if(reset)
			KittyChestsManager.Instance.ResetChests();
	}

	private bool CanShowEventsPanel(SpecialEvent currentSpecialEvent)
	{
		// Needs an event, the manager not disabled and the event's minimum level met.
		return currentSpecialEvent != null && !SpecialEventManager.IsSpecialEventManagerDisabled && SpecialEventManager.SpecialEventHasReachedMinimumLevelRequirements(currentSpecialEvent);
	}

	public void ConfigureEventsPanel()
	{
		// Without a SpecialEventManager instance the events panel is left untouched.
		if (SpecialEventManager.Instance == null)
		{
			return;
		}
		SpecialEvent currentSpecialEvent = SpecialEventManager.CurrentSpecialEvent;
		bool showEventsPanel = CanShowEventsPanel(currentSpecialEvent);
		eventsPanel.gameObject.SetActive(showEventsPanel);
		if (showEventsPanel)
		{
			// The panel's action opens the candy store.
			eventsPanel.ConfigureWithEvent(currentSpecialEvent, delegate
			{
				PanelManager.Instance.ShowPanel(typeof(CandyStorePanel));
			});
		}
	}

	/// <summary>
	/// Decides whether the chest lights should blink. It returns false before the mystery island is
	/// completed, when every non-locked chest is found, or when the unfound non-locked chests equal
	/// the island locations holding exactly one kitty. Example: 6 chests, 1 locked and 2 found
	/// leaves 3 unfound. With 3 single-kitty locations it returns false; with 2 it returns true.
	/// </summary>
	private bool CanShowChestHUDLights()
	{
		if (!StoryMomentManager.Instance.HasCompletedMysteryIsland)
		{
			return false;
		}
		int lockedCount = 0;
		int foundCount = 0;
		foreach (KittyChestsManager.KittyChestItem foundChest in KittyChestsManager.Instance.FoundChests)
		{
			if (foundChest.foundState == KittyChestsManager.ChestFoundStates.Locked)
			{
				lockedCount++;
			}
			if (foundChest.foundState == KittyChestsManager.ChestFoundStates.Found)
			{
				foundCount++;
			}
		}
		// Chests in states other than Locked or Found count as not yet found here.
		if (foundCount == KittyChestsManager.Instance.FoundChests.Count - lockedCount)
		{
			return false;
		}
		int singleKittyLocationCount = 0;
		foreach (LocationItem item in LocationManager.Instance.IslandLocations)
		{
			// Locations with no map entry are skipped rather than counted.
			MapLocation mapLocationFromLocationItem = global::MapManager.Instance.GetMapLocationFromLocationItem(item);
			if (mapLocationFromLocationItem != null && mapLocationFromLocationItem.KittiesAtLocation.Count == 1)
			{
				singleKittyLocationCount++;
			}
		}
		if (singleKittyLocationCount == KittyChestsManager.Instance.FoundChests.Count - lockedCount - foundCount)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Uses unscaled time so the lights still blink when the game's time scale is 0. Inactive
	/// children are included so hidden lights can be turned back on. Each toggle flips every
	/// Image's active state, then swaps the phase length and restarts the timer.
	/// </summary>
	private void ToggleLights()
	{
		lightTime += Time.unscaledDeltaTime;
		Image[] componentsInChildren = lightsGroup.GetComponentsInChildren<Image>(true);
		if (componentsInChildren == null)
		{
			return;
		}
		foreach (Image image in componentsInChildren)
		{
			if (lightTime >= lightDisplayTime)
			{
				// activeInHierarchy is used, so if lightsGroup itself is inactive every child
				// reads as off and is switched on.
				image.gameObject.SetActive((!image.gameObject.activeInHierarchy));
			}
		}
		if (lightTime >= lightDisplayTime)
		{
			lightDisplayTime = ((lightDisplayTime == lightOnTime) ? lightOffTime : lightOnTime);
			lightTime = 0f;	
		}
	}

	/// <summary>
	/// Restores the HUD buttons and clears the explorer kitty. It then runs and clears the one-shot
	/// return-to-house callback before hiding, so the callback sees the map still open.
	/// </summary>
	public void CloseMap()
	{
		PanelManager.Instance.GetPanel<HUDPanel>().ShowButtons();
		MapManager.Instance.CurrentExplorerKitty = null;
		if (MapManager.Instance.returnToHouseDelegate != null)
		{
			MapManager.Instance.returnToHouseDelegate();
		}
		MapManager.Instance.returnToHouseDelegate = null;
		Hide();
	}

	/// <summary>
	/// Called every frame from Update. The early return keeps the count label from being
	/// reformatted when the number has not changed.
	/// </summary>
	public void ShowMapExplorationCount()
	{
		int exploringCount = ExplorationManager.Instance.ExploringMysteryIslandCats.Count;
		if (exploringCount == lastExploring)
		{
			return;
		}
		lastExploring = exploringCount;
		mysteryIslandNotification.gameObject.SetActive((exploringCount > 0));
		if (exploringCount > 0)
		{
			mysteryIslandNotificationCount.text = string.Format("{0}", exploringCount);
		}
	}
	
	
	public void ShowWithLocation(LocationItem location)
	{
		this.location = location;
		Show();
	}

	public void ShowWithUnlockedCharacter()
	{
		// The stored map-character date is set to the latest possible DateTime before showing.
		PlayerInventory.Instance.ShowMapCharacterDate.Value = DateTime.MaxValue;
		showCharacterIntro = true;
		Show();
	}

	public void ShowMysteryIsland()
	{
		// The panel is shown first so the island view opens on top of an already configured map.
		Show();
		OnMysteryIsland();
	}

	private void OnEnable()
	{
		// Runs only while the IntroduceHats group is active and the flag is set. The flag is
		// cleared even if no location with that Id exists or the location cache is still empty, so
		// this is attempted only once.
		if(StoryMomentManager.Instance.IsGroupStillActive("IntroduceHats") && FtuZoomedViewUpdate)
		{
			PanelManager.Instance.GetPanel<MapPanel>().ForceZoomedView(LocationManager.Instance.Locations.FirstOrDefault(x => x.Id == "Waverly Park"));
			
			FtuZoomedViewUpdate = false;
		}
	}

	private void Update()
	{
		ShowMapExplorationCount();
		// When the chest gather time has passed, chests are reset and the visible reward cells
		// refreshed in the same frame.
		if (KittyChestsManager.Instance.CanGatherChests())
		{
			KittyChestsManager.Instance.ResetChests();
			UpdateChestCells();
		}
		// The reset countdown is rebuilt every frame so it keeps ticking.
		chestTime.text = string.Format("{0} {1}", Translation.Get("Panels/MapPanel/ResetsInText"), KittyChestsManager.Instance.GatherDateTimeFormat());
		if (CanShowChestHUDLights())
		{
			ToggleLights();
		}
		SpecialEvent currentSpecialEvent = SpecialEventManager.CurrentSpecialEvent;
		if (currentSpecialEvent != null)
		{
			// The second argument tells the events panel whether the plain map, with no sub-view
			// open, is currently showing.
			eventsPanel.ConfigureForMapPanel(currentSpecialEvent, CanShowSpecialEventsPanel(currentSpecialEvent));
		}
		ConfigureCandyBar();
	}

	/// <summary>
	/// Skipped while the zoomed location view is visible. The bar's active state is only set when
	/// it differs. The amount is truncated to int and formatted with "n0", so 12345.7 becomes
	/// "12,345" under an English culture.
	/// </summary>
	public void ConfigureCandyBar()
	{
		if (zoomedView.gameObject.activeInHierarchy)
		{
			return;
		}
		if (candyBar != null)
		{
			bool canShowSpecialEventCurrency = SpecialEventManager.CanShowSpecialEventCurrency;
			if (candyBar.gameObject.activeSelf != canShowSpecialEventCurrency)
			{
				candyBar.gameObject.SetActive(canShowSpecialEventCurrency);
			}
			int candyAmount = (int)CandyManager.Instance.CandyAmount;
			if (candyAmount != lastCandy)
			{
				lastCandy = candyAmount;
				candyBar.CandyAmount.text = string.Format("{0}", candyAmount.ToString("n0"));
			}
		}
	}

	private bool CanShowSpecialEventsPanel(SpecialEvent specialEvent)
	{
		if (specialEvent == null)
		{
			return false;
		}
		// False if the findable items, island or zoomed view is visible, or if the player's level
		// is below the IAP special event minimum.
		return !findableItemsPanel.gameObject.activeInHierarchy && !islandMap.gameObject.activeInHierarchy && !zoomedView.gameObject.activeInHierarchy && !(PlayerLevel.Instance.Level.Value < PlayerDataManager.Instance.IAP.SpecialEventMinLevel);
	}

	/// <summary>
	/// The mystery island button is usable after the island story is completed, or while the saved
	/// current any-time story group is "MysteryIsland".
	/// </summary>
	private bool AllowMysteryIslandButtonInteraction()
	{
		if (StoryMomentManager.Instance.HasCompletedMysteryIsland)
		{
			return true;
		}
		if (TorvaRa.MKPlayerPrefs.GetString("Story_Moment_Current_AnyTime_Group", string.Empty) == "MysteryIsland")
		{
			return true;
		}
		return false;
	}

	protected override void OnShow()
	{
		base.OnShow();
		HouseController.Instance.UpdateQuestPanelSiblingIndex(this, true);
		mysteryIslandButton.Interactable = AllowMysteryIslandButtonInteraction();
		// Cached once; later shows reuse the same array.
		if (locations == null)
		{
			locations = GetComponentsInChildren<MapLocation>(true);
		}
		PanelManager.Instance.GetPanel<HUDPanel>().ShowKittyVisitTimer(false);
		PanelManager.Instance.GetPanel<HUDPanel>().ShowMapPanel();
		if (location != null)
		{
			// Zooms directly to the stored location, mapped to its MapLocation.
			MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(location), false, false, false);
		}
		if (showCharacterIntro)
		{
			LocationItem unlockedLocation = PlayerLevel.Instance.GetUnlockedLocation();
			if (unlockedLocation != null)
			{
				// Uses the first character of the unlocked location for both the dialogue term and
				// the speaker. The completion callback does nothing.
				UnlockItem(unlockedLocation.Characters[0].IntroductionTerm, delegate
				{
				}, unlockedLocation.Characters[0].DialogueCharacter);
			}
		}
		showCharacterIntro = false;
		catButton.gameObject.SetActive(false);
		StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KittyExplorationShown, false);
		if (MapManager.Instance.CurrentExplorerKitty != null)
		{
			visitCatCell.SetCat(MapManager.Instance.CurrentExplorerKitty);
			visitCatCell.gameObject.SetActive(true);
		}
		else
		{
			visitCatCell.gameObject.SetActive(false);
		}
		chestTime.text = string.Format("{0} {1}", Translation.Get("Panels/MapPanel/ResetsInText"), KittyChestsManager.Instance.GatherDateTimeFormat());
		if (chestRewardsPopup != null)
		{
			chestRewardsPopup.Configure(true);
		}
		// Removing before adding keeps a single subscription across repeated shows.
		PanelManager.Instance.onPanelShown -= OnPanelShown;
		PanelManager.Instance.onPanelShown += OnPanelShown;
		// The chest HUD appears only once the player reaches the FTU level for the mystery island
		// story moment.
		ShowChestHUD((int)PlayerLevel.Instance.Level >= PlayerDataManager.Instance.FTU.LevelToShowMysteryIslandStoryMoment);
		ConfigureEventsPanel();
		// Hidden first so it shows only for a general map visit, not one opened at a specific
		// location.
		giftBoxProgressBar.gameObject.SetActive(false);
		if (location == null && SpecialEventManager.CanShowGiftBoxProgressBar)
		{
			giftBoxProgressBar.gameObject.SetActive(true);
			giftBoxProgressBar.Configure();
		}
		if (!KittyManager.Instance.HideStCatrick)
		{
			TryIntroducingKitties();
		}
	}

	/// <summary>
	/// Introduces every queued kitty, but only when at least one is queued and the story is in free
	/// play or FTU is done. The introduction panel is looked up for each kitty and skipped if
	/// absent.
	/// </summary>
	private void TryIntroducingKitties()
	{
		if (KittyManager.Instance.KittiesToIntroduce.Count == 0)
		{
			return;
		}
		if (!StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU())
		{
			return;
		}
		foreach (KittyItem kittyItem in KittyManager.Instance.KittiesToIntroduce)
		{
			KittyIntroductionPanel panel = PanelManager.Instance.GetPanel<KittyIntroductionPanel>();
			if (panel != null)
			{
				panel.IntroduceKitty(kittyItem.Attributes);
			}
		}
	}

	public void HideFindableItemsPanel()
	{
		if (findableItemsPanel != null)
		{
			findableItemsPanel.gameObject.SetActive(false);
		}
		ConfigureEventsPanel();
	}

	public void ClearVisitCell()
	{
		if (visitCatCell != null)
		{
			visitCatCell.gameObject.SetActive(false);
		}
	}

	public void OnShowExplorationPanel()
	{
	}

	/// <summary>
	/// Opens the island sub-view and its return button, and fires the pending callback once. It
	/// triggers the lure intro story moment and hides the events panel and gift box bar, which
	/// belong to the plain map.
	/// </summary>
	public void OnMysteryIsland()
	{
		islandMap.gameObject.SetActive(true);
		returnToMapButton.gameObject.SetActive(true);
		if (mysteryIslandDelegate != null)
		{
			mysteryIslandDelegate();
		}
		mysteryIslandDelegate = null;
		StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.MI2_LureIntro, true);
		eventsPanel.gameObject.SetActive(false);
		giftBoxProgressBar.gameObject.SetActive(false);
	}

	/// <summary>
	/// Reverses OnMysteryIsland. The events panel and gift box bar come back under the same rules
	/// OnShow uses.
	/// </summary>
	public void HideMysteryIsland()
	{
		islandMap.gameObject.SetActive(false);
		returnToMapButton.gameObject.SetActive(false);
		ConfigureEventsPanel();
		if (location == null && SpecialEventManager.CanShowGiftBoxProgressBar)
		{
			giftBoxProgressBar.gameObject.SetActive(true);
			giftBoxProgressBar.Configure();
		}
	}

	/// <summary>
	/// Only refreshes the rewards popup while it is visible in the hierarchy.
	/// </summary>
	public void UpdateChestCells()
	{
		if (chestRewardsPopup != null && chestRewardsPopup.gameObject.activeInHierarchy)
		{
			chestRewardsPopup.Configure(true);
		}
	}

	/// <summary>
	/// Every location in LocationInventory is marked visited in the house. location is cleared
	/// before MapManager.HideLevel and the house room refresh. The quest popup is re-enabled and
	/// base.OnHide runs last.
	/// </summary>
	protected override void OnHide()
	{
		if (chestRewardsPopup != null)
		{
			chestRewardsPopup.Configure(false);
		}
		PanelManager.Instance.GetPanel<HUDPanel>().ShowKittyVisitTimer(true);
		MapManager.Instance.CurrentExplorerKitty = null;
		MapManager.Instance.ZoomedLocation.CurrentLocation = null;
		foreach (string id in LocationInventory.Instance.GetItems())
		{
			HouseController.Instance.SetLocationVisited(id, true);
		}
		location = null;
		MapManager.Instance.HideLevel();
		HouseController.Instance.UpdateRoomInfo();
		HouseController.Instance.UpdateQuestPanelSiblingIndex(null, false);
		QuestPopupPanel panel = PanelManager.Instance.GetPanel<QuestPopupPanel>();
		if (panel != null)
		{
			panel.gameObject.SetActive(true);
		}
		PanelManager.Instance.GetPanel<HUDPanel>().CloseChestHud();
		base.OnHide();
	}

	/// <summary>
	/// Builds a neutral-expression dialogue from a translation term and shows it for the given
	/// character.
	/// </summary>
	private void UnlockItem(string introductionTerm, DialoguePanel.DialogueCompleteDelegate completeDelegate, DialoguePanel.DialogueCharacters character = DialoguePanel.DialogueCharacters.RachelGoodall)
	{
		DialogueComponent dialogue = new DialogueComponent
		{
			text = Translation.Get(introductionTerm),
			term = introductionTerm,
			expression = DialoguePanel.Expressions.Neutral
		};
		PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(character, dialogue, completeDelegate, false);
	}

	public void CatButtonInteractivity(bool interactable = true)
	{
		catButton.Interactable = interactable;
	}

	/// <summary>
	/// excludeMysteryIsland is assigned directly, so true leaves only the mystery island button
	/// usable. Everything else is locked, including map locations and the zoomed view.
	/// </summary>
	public void LockAll(bool excludeMysteryIsland = false)
	{
		TorvaRa.MKLog.Log("================LOCK ALL");
		catButton.Interactable = false;
		homeButton.Interactable = false;
		visitButton.Interactable = false;
		mysteryIslandButton.Interactable = excludeMysteryIsland;
		returnToMapButton.Interactable = false;
		mapManager.ZoomedLocation.LockView = true;
		mapManager.LockLocations(true);
	}

	public void ForceTapLocation(LocationItem location = null)
	{
		// Falls back to index 0 when no location is given or it is not found in the cached array.
		int locationIndex = 0;
		if (location != null)
		{
			if (locations == null)
			{
				locations = GetComponentsInChildren<MapLocation>(true);
			}
			for (int i = 0; i < locations.Length; i++)
			{
				if (locations[i].LocationItem == location)
				{
					locationIndex = i;
					break;
				}
			}
		}
		TorvaRa.MKLog.Log("================FORCE TAP LOCATION");
		catButton.Interactable = false;
		homeButton.Interactable = false;
		visitButton.Interactable = false;
		mysteryIslandButton.Interactable = false;
		returnToMapButton.Interactable = false;
		mapManager.ZoomedLocation.LockView = true;
		mapManager.LockLocations(true);
		mapManager.UnlockLocation(locationIndex);
		mapManager.PulseLocation(locationIndex, true);
		mapManager.ShowFTUTapAtLocation(locationIndex);
	}

	/// <summary>
	/// Leaves only the visit button active and pulsing, keeps location 0 unlocked and pulsing, and
	/// replaces any tutorial hand with one looping over the visit button.
	/// </summary>
	public void ForceVisit()
	{
		TorvaRa.MKLog.Log("================FORCE VISIT");
		catButton.Interactable = false;
		homeButton.Interactable = false;
		mysteryIslandButton.Interactable = false;
		returnToMapButton.Interactable = false;
		visitButton.Interactable = true;
		visitButton.Pulsing = true;
		mapManager.LockLocations(true);
		mapManager.UnlockLocation(0);
		mapManager.PulseLocation(0, true);
		mapManager.ZoomedLocation.LockView = true;
		KillHand();
		tutorialHand = PawManager.Instance.PlayTapHandOnUI(visitButton.transform as RectTransform, 0.3f, 1f);
		tutorialHand.LoopDelay = 1.5f;
	}

	/// <summary>
	/// Locks all buttons and every location except index 0, which is pulsed, force-rushed and shown
	/// a tap hint.
	/// </summary>
	public void ForceRush()
	{
		TorvaRa.MKLog.Log("================FORCE RUSH");
		catButton.Interactable = false;
		homeButton.Interactable = false;
		visitButton.Interactable = false;
		mysteryIslandButton.Interactable = false;
		returnToMapButton.Interactable = false;
		mapManager.ZoomedLocation.LockView = true;
		mapManager.LockLocations(true);
		mapManager.UnlockLocation(0);
		mapManager.PulseLocation(0, true);
		mapManager.ForceRushAtLocation(0, true);
		mapManager.ShowFTUTapAtLocation(0);
	}

	/// <summary>
	/// Adds highlight, soft rush and tap hint at one location without locking any controls.
	/// </summary>
	public void SoftRush(LocationItem location)
	{
		mapManager.PulseLocation(location, true);
		mapManager.SoftRushAtLocation(location);
		mapManager.ShowFTUTapAtLocation(location);
	}

	/// <summary>
	/// Only the cat button stays usable. Its tutorial hand is removed by OnPanelShown once the cat
	/// selection panel opens.
	/// </summary>
	public void ForceCatSelect()
	{
		TorvaRa.MKLog.Log("================FORCE CAT SELECT");
		catButton.Interactable = true;
		homeButton.Interactable = false;
		visitButton.Interactable = false;
		mysteryIslandButton.Interactable = false;
		returnToMapButton.Interactable = false;
		catButton.Pulsing = true;
		mapManager.ZoomedLocation.LockView = true;
		KillHand();
		tutorialHand = PawManager.Instance.PlayTapHandOnUI(catButton.transform as RectTransform, 0.3f, 1f);
		tutorialHand.LoopDelay = 1.5f;
	}

	/// <summary>
	/// Re-enables and stops pulsing all buttons, unlocks the view and locations, and clears the
	/// pulse and force rush at index 0. Soft rush is cleared on every cached location.
	/// </summary>
	public void ReturnToNormal()
	{
		TorvaRa.MKLog.Log("================RETURN TO NORMAL");
		catButton.Interactable = true;
		homeButton.Interactable = true;
		visitButton.Interactable = true;
		visitButton.Pulsing = false;
		catButton.Pulsing = false;
		mysteryIslandButton.Interactable = true;
		mysteryIslandButton.Pulsing = false;
		returnToMapButton.Interactable = true;
		returnToMapButton.Pulsing = false;
		mapManager.ZoomedLocation.LockView = false;
		mapManager.PulseLocation(0, false);
		mapManager.ForceRushAtLocation(0, false);
		mapManager.LockLocations(false);
		if (locations != null)
		{
			for (int i = 0; i < locations.Length; i++)
			{
				locations[i].SoftRush(false);
			}
		}
	}

	/// <summary>
	/// Simulates a tap on the matching cached location. Island locations use IslandTapped and the
	/// others IconTapped. It does nothing if the cache or argument is null or there is no match.
	/// </summary>
	public void ForceZoomedView(LocationItem location)
	{
		if (locations == null || location == null)
		{
			return;
		}
		for (int i = 0; i < locations.Length; i++)
		{
			if (locations[i].LocationItem == location)
			{
				if (locations[i].LocationItem as IslandLocationItem != null)
				{
					locations[i].IslandTapped();
				}
				else
				{
					locations[i].IconTapped();
				}
				break;
			}
		}
	}

	/// <summary>
	/// Safe to call repeatedly: it acts only when a hand exists, then forgets it.
	/// </summary>
	private void KillHand()
	{
		if (tutorialHand != null)
		{
			PawManager.Instance.CleanupHand(tutorialHand, true);
			tutorialHand = null;
		}
	}

	private void OnPanelShown(Panel panel)
	{
		if (panel is CatSelectionPanel)
		{
			KillHand();
		}
	}
	
	/// <summary>
	/// Back presses are ignored while the map is open.
	/// </summary>
	public override void OnBackPressed()
	{
	}
}

/*
 * Walks the player through sending a cat exploring. It centres the camera on a garden room and
 * unlocks the map button, then reacts to panels in turn. When the dialogue panel hides, the HUD is
 * locked to the map button with a tap hand. When the map shows, a location with at most two
 * exploring cats is forced and the visit button stays locked until optional info dialogue ends.
 * When the lures panel shows, a visit is forced, and the lures explore delegate completes the
 * moment, which triggers the rush-exploration moment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

[CreateAssetMenu (fileName = "StoryMomentRoomRenovationSendExploring.asset", menuName = "KittyKeeper/StoryMoments/MomentRoomRenovationSendExploring")]
public class StoryMomentRoomRenovationSendExploring : StoryMoment
{
	[SerializeField] float infoDialogueDelay = 3;
	[SerializeField] DialogueComponent[] infoDialogue;
	[SerializeField] LocationItem[] forceLocationOptions;
	[SerializeField] StoryChain storyChain;
	[SerializeField] KittyItem skipIfCatOwned;
	[SerializeField] bool lockHardwarePurchase;
	[SerializeField] bool forceFreeExploring;
	LocationItem forcedLocation;

	int dialoguesComplete;

	TutorialHand tutorialHand;

	MapPanel mapPanel;

	MapPanel MapPanelRef
	{
		get
		{
			if (mapPanel == null)
				mapPanel = PanelManager.Instance.GetPanel<MapPanel>();
			return mapPanel;
		}
	}

	public override bool IsUIMoment ()
	{
		return false;
	}

	public override void PrepareMoment (bool firstMomentAfterRestart = false)
	{
		if (prepared)
			return;

		base.PrepareMoment ();

		RoomManager terracedGardenFY02 = HouseController.Instance.GetRoom (HouseController.Instance.TerracedGardenFY02Identifier);
		if (terracedGardenFY02 != null)
			StoryMomentManager.Instance.StartCoroutine (MasterCamera.Instance.CenterOnRoom (terracedGardenFY02));

		HUDPanelRef.UnlockButtons (new List<HUDPanel.Buttons>() { HUDPanel.Buttons.Map });
		PawManager.Instance.CleanupAllHands();

        if (lockHardwarePurchase)
        {
            RenovatePanel renovatePanel = Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>();
            if (renovatePanel != null)
                renovatePanel.LockHardwarePurchase(true);
        }

        // The explore delegate is set before the owned-cat check, so it is in place in both
        // branches.
        Singleton<PanelManager>.Instance.GetPanel<LuresPanel>().SetLurePanelExploreDelegate(delegate { TriggerComplete(); });
        if (forceFreeExploring)
            Singleton<PanelManager>.Instance.GetPanel<LuresPanel>().forceFreeExploringCost = true;

        // If skipIfCatOwned is already owned, every subscription below is skipped and
        // TriggerMoment is called at once.
        if (skipIfCatOwned != null && BetterSingleton<PlayerKitties>.Instance.GetKitty(skipIfCatOwned.Attributes.catId) != null)
        {
            TriggerMoment();
        }
        else
        {
            MapPanelRef.LockAll(false);

		
		// Each handler is removed before it is added, so preparing again does not register it
		// twice.
		PanelManager.Instance.onPanelShown -= OnPanelShown;
		PanelManager.Instance.onPanelShown += OnPanelShown;

		PanelManager.Instance.onPanelHidden -= OnPanelHidden;
		PanelManager.Instance.onPanelHidden += OnPanelHidden;

		ExplorationManager.Instance.onCatExplorationStart -= OnCatExplorationStart;
		ExplorationManager.Instance.onCatExplorationStart += OnCatExplorationStart;

		dialoguesComplete = 0;

		// The coroutine runs on the story chain controller, and StartStoryChain waits for that
		// controller to initialise.
		BetterSingleton<StoryChainController>.Instance.StartCoroutine(StartStoryChain());

		SetReminderText (string.Empty);
        }
		
		// On the first moment after a restart, with no story chain, a tap hand is placed on the
		// map button here.
		if (storyChain == null && firstMomentAfterRestart)
		{
			HUDPanel hudPanel = PanelManager.Instance.GetPanel<HUDPanel> ();
			if (hudPanel != null)
			{
				tutorialHand = PawManager.Instance.PlayTapHandOnUI (hudPanel.GetButtonRect(HUDPanel.Buttons.Map), 0.3f, 1);
				tutorialHand.LoopDelay = 1.5f;
			}
		}
	}

	IEnumerator StartStoryChain ()
	{
		if (storyChain != null)
		{
			// Waits one frame at a time until the controller exists and reports itself
			// initialised.
			while (BetterSingleton<StoryChainController>.Instance == null || BetterSingleton<StoryChainController>.Instance.Initialized == false)
			{
				yield return null;
			}

			if (BetterSingleton<StoryChainController>.Instance.StartChain (storyChain))
			{
                BetterSingleton<KittyQuestManager>.Instance.CancelWithoutSkipping();
			}
			else
				Debug.LogError ("Woooahh nelly! failed to start the story chain? why is this?");
		}
	}

	void PrepareHudForMapForce ()
	{
		HUDPanel hudPanel = PanelManager.Instance.GetPanel<HUDPanel>();
		if (hudPanel != null)
		{
			hudPanel.ShowOverlay (true);
			hudPanel.LockButtons (hudPanel.AllButtons());
			hudPanel.UnlockButtons (new List<HUDPanel.Buttons>() { HUDPanel.Buttons.Map });
			hudPanel.ShowButtons ();
			hudPanel.MapRegionUnlocked (true);

			tutorialHand = PawManager.Instance.PlayTapHandOnUI (hudPanel.GetButtonRect(HUDPanel.Buttons.Map), 0.3f, 1);
			tutorialHand.LoopDelay = 1.5f;

			LockQuestCells ();
		}
	}

	void OnPanelShown (Panel panel)
	{
		// Any tap hand is removed on every panel shown, including the map button hand once the map
		// opens.
		KillHand ();

		if (panel is MapPanel)
		{
			MapPanel mapPanel = panel as MapPanel;
			mapPanel.ReturnToNormal ();

			// Picks the first option with two or fewer exploring cats; if none qualifies,
			// forcedLocation keeps its earlier value.
			for (int i = 0; i < forceLocationOptions.Length; i++)
			{
				if (ExplorationManager.Instance.GetExploringCatsForLocation (forceLocationOptions[i]).Count <= 2)
				{
					forcedLocation = forceLocationOptions[i];
					mapPanel.ForceTapLocation (forcedLocation);
					break;
				}
			}

			HUDPanelRef.ShowOverlay (false);

			MapManager.Instance.ZoomedLocation.SetVisitButtonLocked (true);
			MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate (ZoomedViewShown);
		}
		else if (panel is LuresPanel)
		{
			(panel as LuresPanel).ForceVisit ();
			// Unsubscribing here stops later map openings from forcing the location again.
			PanelManager.Instance.onPanelShown -= OnPanelShown;
		}
	}

	void OnPanelHidden (Panel panel)
	{
		if (panel is DialoguePanel)
		{
			PrepareHudForMapForce ();
			// Handled once, so only the first dialogue panel closing sets up the forced HUD.
			PanelManager.Instance.onPanelHidden -= OnPanelHidden;
		}
	}

	public void ZoomedViewShown (bool shown)
	{
		if (shown)
		{
			MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate (null);

			// A missing or empty info dialogue unlocks the visit button at once; otherwise the
			// dialogue waits infoDialogueDelay realtime seconds first.
			if (infoDialogue == null || infoDialogue.Length == 0)
				InfoDialogueComplete ();
			else
				StoryMomentManager.Instance.StartCoroutine (DelayedInfo (infoDialogueDelay));
		}
	}

	IEnumerator DelayedInfo (float delay)
	{
		yield return new WaitForSecondsRealtime (delay);

		PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue (DialoguePanel.DialogueCharacters.RachelGoodall, infoDialogue, InfoDialogueComplete);
	}

	void InfoDialogueComplete ()
	{
		MapManager.Instance.ZoomedLocation.SetVisitButtonLocked (false);

		MapPanelRef.ForceVisit ();
		MapPanelRef.ForceZoomedView (forcedLocation);
	}

	void OnCatExplorationStart (CustomKittyAttributes kitty, LocationItem location)
	{
		ExplorationManager.Instance.onCatExplorationStart -= OnCatExplorationStart;
		// Records where the cat actually went, and unsubscribes so only the first exploration
		// start is handled.
		forcedLocation = location;
		MapPanelRef.ReturnToNormal ();
	}

	void KillHand ()
	{
		if (tutorialHand != null)
		{
			PawManager.Instance.CleanupHand (tutorialHand);
			tutorialHand = null;
		}
	}

	public override void TriggerMoment ()
	{
		base.TriggerMoment ();
	}

	protected override void TriggerComplete ()
	{
		UnlockQuestCells ();
		StoryMomentManager.Instance.CompleteMomentOnCurrentGroup (this);
		base.TriggerComplete ();

		StoryMomentManager.Instance.TriggerMomentOnCurrentGroup (StoryMomentManager.MomentTriggers.RR4_RushExploration);
	}
}

/*
 * Runs a UI tutorial moment that introduces adventures. After an opening dialogue, hiding the info
 * panel leads to name selection, then profile image selection, then a locked-down HUD with a tap
 * hand on the adventures button. Panel shown and hidden events drive each step, so both handlers
 * are subscribed in PrepareMoment and removed in TriggerComplete. Opening the leaderboard panel
 * unlocks the HUD, completes the moment and triggers the leaderboard moment that follows.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentAdventureIntroduction.asset", menuName = "KittyKeeper/StoryMoments/MomentAdventuresIntroduction")]
public class StoryMomentAdventuresIntroduction : StoryMoment
{
	[SerializeField]
	private DialogueComponent dialogueComponent;

	private TutorialHand tutorialHand;

	public override bool IsUIMoment()
	{
		return true;
	}

	public override void PrepareMoment(bool firstMomentAfterRestart = false)
	{
		// Returns at once if already prepared, so handlers and dialogue are not started twice.
		if (prepared)
		{
			return;
		}
		base.PrepareMoment();
		// Removing before adding keeps one subscription per handler.
		PanelManager.Instance.onPanelHidden -= OnPanelHidden;
		PanelManager.Instance.onPanelHidden += OnPanelHidden;
		PanelManager.Instance.onPanelShown -= OnPanelShown;
		PanelManager.Instance.onPanelShown += OnPanelShown;
		if (KittyAdventuresManager.CurrentChallenge != null)
		{
			KittyAdventuresManager.Instance.IntroduceEvent(true);
		}
		Introduction();
	}

	private void Introduction()
	{
		PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponent);
	}

	private void OnPanelShown(Panel panel)
	{
		// Undoes every lock from HighlightAdventuresButton before completing.
		if (panel is KittyAdventuresLeaderboardPanel)
		{
			KillTutorialHand();
			var hud = PanelManager.Instance.GetPanel<HUDPanel>();
			hud.ShowOverlay(false);
			UnlockQuestCells();
			hud.UnlockButtons(hud.AllButtons());
			hud.SlidingDrawer.SlideButton.Interactable = true;
			if (hud.SpecialDealBanner != null)
			{
				hud.SpecialDealBanner.LockForFtu = false;
			}
			hud.InventoryButton.Interactable = true;
			TriggerComplete();
		}
		if (panel is NameSelectionPanel)
		{
			// FTU mode set here is switched off again in TriggerComplete.
			NameSelectionPanel nameSelectionPanel = panel as NameSelectionPanel;
			nameSelectionPanel.FtuEnabled = true;
		}
	}

	/// <summary>
	/// Chains the panels: hiding the info panel shows name selection, hiding that shows profile
	/// image selection, and hiding that one locks the HUD for the highlight.
	/// </summary>
	private void OnPanelHidden(Panel panel)
	{
		if (panel is KittyAdventuresInfoPanel)
		{
			PanelManager.Instance.ShowPanel(typeof(NameSelectionPanel), false);
		}
		if (panel is NameSelectionPanel)
		{
			PanelManager.Instance.ShowPanel(typeof(ProfileImageSelectorPanel), false);
		}
		if (panel is ProfileImageSelectorPanel)
		{
			HighlightAdventuresButton();
		}
	}

	/// <summary>
	/// Locks all HUD buttons, the drawer and the inventory button, then points a tap hand at the
	/// adventures button.
	/// </summary>
	private void HighlightAdventuresButton()
	{
		var hud = PanelManager.Instance.GetPanel<HUDPanel>();
		hud.ShowOverlay(true);
		LockQuestCells();
		hud.LockButtons(hud.AllButtons());
		hud.SlidingDrawer.SlideButton.Interactable = false;
		if (hud.SpecialDealBanner != null)
		{
			hud.SpecialDealBanner.LockForFtu = true;
		}
		hud.InventoryButton.Interactable = false;
		tutorialHand = PawManager.Instance.PlayTapHandOnUI(hud.KittyAdventuresButton.transform as RectTransform);
		tutorialHand.LoopDelay = 1.5f;
	}

	public override void TriggerMoment()
	{
		base.TriggerMoment();
	}

	/// <summary>
	/// Clears the hand and FTU mode and unsubscribes first, then completes this moment before
	/// triggering KA2_Leaderboard on the current group.
	/// </summary>
	protected override void TriggerComplete()
	{
		KillTutorialHand();
		NameSelectionPanel nameSelectionPanel = PanelManager.Instance.GetPanel<NameSelectionPanel>();
		nameSelectionPanel.FtuEnabled = false;
		PanelManager.Instance.onPanelHidden -= OnPanelHidden;
		PanelManager.Instance.onPanelShown -= OnPanelShown;
		StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this);
		base.TriggerComplete();
		StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KA2_Leaderboard);
	}

	public override void SetReminder()
	{
	}

	/// <summary>
	/// Safe to call repeatedly, because the reference is nulled after cleanup.
	/// </summary>
	private void KillTutorialHand()
	{
		if (tutorialHand != null)
		{
			PawManager.Instance.CleanupHand(tutorialHand);
			tutorialHand = null;
		}
	}
}

/*
 * Shows an introduction dialogue, then dims the HUD and leaves only the shop button usable, with a
 * looping tap hand on it. When the store panel appears, the hand is removed, a store category is
 * selected, the HUD is restored and the moment completes. PrepareMoment subscribes to panel-shown
 * events, and the dialogue callback sets up the highlight. TriggerComplete unsubscribes and
 * reports completion to the anytime group.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu (fileName = "New StoryMomentAdventureEventEnded.asset", menuName = "KittyKeeper/StoryMoments/MomentAdventureEventEnded")]
public class StoryMomentAdventureEventEnded : StoryMoment 
{
    [Header ("Properties")]
    [SerializeField] DialogueComponent dialogueComponent;
	TutorialHand ftuPaw;

	public override bool IsUIMoment ()
	{
		return true;
	}

	public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment();

        // Removing the handler before adding it keeps a single subscription if the moment is
        // prepared again, so OnPanelShown does not run twice for one panel.
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelShown += OnPanelShown;

        Introduction();
    }

	void OnPanelShown (Panel panel)
	{
		if (panel is StorePanel)
		{
            KillFTUPaw();
            (panel as StorePanel).CategoryButtonPressed(3);
            HUDPanel hudPanel = (HUDPanel)Singleton<PanelManager>.Instance.GetPanel(typeof(HUDPanel));

			hudPanel.ShowOverlay (false);
			UnlockQuestCells();
			hudPanel.UnlockButtons (hudPanel.AllButtons());
			hudPanel.SlidingDrawer.SlideButton.Interactable = true;
			if (hudPanel.SpecialDealBanner != null)
				hudPanel.SpecialDealBanner.LockForFtu = false;

			hudPanel.InventoryButton.Interactable = true;

			TriggerComplete();
           
        }
	}

	void Introduction ()
    {
		Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue (DialoguePanel.DialogueCharacters.Jude, dialogueComponent, delegate
        {
			HighlightStoreButton ();
        }, true);
    }

	void HighlightStoreButton ()
    {
        HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();

        hudPanel.ShowOverlay(true);
        LockQuestCells();
        hudPanel.LockButtons(hudPanel.AllButtons());
        hudPanel.UnlockButtons(new List<HUDPanel.Buttons>() { HUDPanel.Buttons.Shop });
        hudPanel.ShowButtons();
		hudPanel.SlidingDrawer.SlideButton.Interactable = false;
		if (hudPanel.SpecialDealBanner != null)
			hudPanel.SpecialDealBanner.LockForFtu = true;

		hudPanel.InventoryButton.Interactable = false;

        // The hand keeps looping on the shop button until KillFTUPaw clears it when the store
        // opens.
        ftuPaw = PawManager.Instance.PlayTapHandOnUI(hudPanel.GetButtonRect(HUDPanel.Buttons.Shop), 0.3f, 1);
		ftuPaw.LoopDelay = 1.5f;
    }

	public override void TriggerMoment ()
	{
		base.TriggerMoment ();
	}

	protected override void TriggerComplete ()
	{
        // Unsubscribing first stops later store openings from running the restore and the
        // completion again.
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        StoryMomentManager.Instance.CompleteMomentOnAnytimeGroup(this);
        base.TriggerComplete();
    }

	public override void SetReminder ()
	{
	}

    void KillFTUPaw()
    {
        if (ftuPaw != null)
        {
            PawManager.Instance.CleanupHand(ftuPaw);
            ftuPaw = null;
        }
    }
}

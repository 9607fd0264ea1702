/*
 * A UI tutorial moment that walks the player through giving a treat. Preparation resolves the
 * target kitty, subscribes to panel shown and hidden events, and shows the introduction dialogue.
 * That dialogue's callback readies a treat, highlights and unlocks the HUD treat button and plays
 * a tap hand. Opening the inventory on its treats category locks it and shows the feed dialogue.
 * onTreatGiven tears the tutorial UI down, and onTreatAnimationComplete shows the info dialogue,
 * whose callback completes the moment. TriggerComplete removes every handler added here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TorvaRa;
using TorvaRa.Actions;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New MomentIntroduceTreats.asset", menuName = "KittyKeeper/StoryMoments/MomentIntroduceTreats")]
public class StoryMomentIntroduceTreats : StoryMoment
{
    [SerializeField, Header("Kitty")]
    private string kittyId;

    [SerializeField, Header("Dialogue components")]
    private DialogueComponent[] introductionDialogue;
    [SerializeField]
    private DialogueComponent[] feedDialogue;
    [SerializeField]
    private DialogueComponent[] infoDialogue;
    [SerializeField]
    private DialogueComponent[] rewardsDialogue;

    private DialoguePanel dialoguePanel;
    /// <summary>
    /// Looks the panel up on first use and caches it; a null result is looked up again on the next
    /// access.
    /// </summary>
    private DialoguePanel DialoguePanelRef {
        get {
            if(dialoguePanel == null) {
                dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
            }
            return dialoguePanel;
        }
    }

    private InventoryPanel inventoryPanel;
    public InventoryPanel InventoryPanelRef {
        get {
            if(inventoryPanel == null) {
                inventoryPanel = PanelManager.Instance.GetPanel<InventoryPanel>();
            }
            return inventoryPanel;
        }
    }

    /// <summary>
    /// The resolved kitty id used for the treat setup and the forced quest condition. Configure
    /// sets it before anything reads it.
    /// </summary>
    private string targetKittyId;
    private TutorialHand ftuPaw;

    public override bool IsUIMoment()
    {
        return true;
    }

    private void Configure() {

        // An empty kittyId, or one not found in CatCollection, falls back to JudeIdentifier. The
        // serialized kittyId field itself is overwritten with the fallback, so later preparations
        // start from it.
        if(String.IsNullOrEmpty(kittyId)) {
            kittyId = PlayerKitties.Instance.JudeIdentifier;
        }

		int cat = PlayerKitties.Instance.CatCollection.FindIndex(kitty => kitty.catId == kittyId);
		if(cat < 0) { // Missing cat! Adjust to use Jude instead.
			kittyId = PlayerKitties.Instance.JudeIdentifier;
		}

        targetKittyId = kittyId;

        // When a forced start quest exists, its cat condition is pointed at the resolved kitty.
        if(OnStateInitialise.forceKittyQuestOnStart != null) {
            OnStateInitialise.forceKittyQuestOnStart.AddOrReplaceCondition(KittyQuest.KittyQuestCondition.ConditionType.Cat, targetKittyId);
        }
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if(prepared)
            return;

        // Configure runs first, so targetKittyId is set before ConfigureTreat runs from the
        // introduction dialogue's callback.
        Configure();

        base.PrepareMoment();

        // Removing before adding leaves exactly one subscription even if preparation repeats;
        // TriggerComplete removes both.
        PanelManager.Instance.onPanelShown -= OnPanelShown;
        PanelManager.Instance.onPanelShown += OnPanelShown;

        PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        PanelManager.Instance.onPanelHidden += OnPanelHidden;

        Introduction();
    }

	void OnPanelHidden(Panel panel) {
		if(panel is InventoryPanel) {
			InventoryPanelRef.SetCloseToNormal();
		}
	}

    void OnPanelShown(Panel panel) {        
        if(panel is InventoryPanel) {
            // Each time the inventory opens during the moment it is locked to category index 2.
            // The feed dialogue is offered only when the current container is the treats
            // container.
            InventoryPanelRef.LockDown(categoryIndex: 2);

            // If we are ready to give treats, offer them
            if(InventoryPanelRef.CurrentInventoryCategoryContainer.GetType() == typeof(InventoryPanelTreatsContainer)) {
                InventoryPanelRef.LockClose();
                OfferTreat();
            }
        }
    }

    private void ConfigureTreat() {
        // Attempt to make the player play nicely
        // Essentially we wanna confirm that they have their treat in their inventory before we attempt to show them the inventory. It's a problem if we have four treats and only tap on one, having zero here.
        Treat t = PlayerTreats.Instance.GetTreat(TreatsManager.Instance.Treats[0].TreatId);
        // Only the first treat type in TreatsManager is checked. An amount of 0 becomes 1, and an
        // amount of 3 stays 3. Saving happens whenever the record exists, changed or not; a null
        // record skips this but the HUD is still set up.
        if(t != null) {
            if(t.amount == 0) {
                t.amount++;
            }
            PlayerTreats.Instance.SaveTreats();
        }

        HUDPanelRef.ShowButtons();
                
        HUDPanelRef.HighlightTreat();
        HUDPanelRef.UnlockButtons(new List<HUDPanel.Buttons>() {
            HUDPanel.Buttons.Treats
        });

		// Cancellation stays off until OnTreatGiven turns it back on.
		HUDPanelRef.EnableTreatCancelation = false;

        // The tap hand points at the HUD treat button and loops every 1.5 seconds; KillFtuPaw
        // removes it once the treat is given.
        ftuPaw = PawManager.Instance.PlayTapHandOnUI(HUDPanelRef.GetButtonRect(HUDPanel.Buttons.Treats), 0.3f);
        ftuPaw.LoopDelay = 1.5f;
        
        TreatsManager.Instance.ConfigureForFTU(targetKittyId);

		// Same remove-then-add guard. onTreatGiven unsubscribes itself on its first call, while
		// onTreatAnimationComplete stays subscribed until TriggerComplete.
		KittyController.onTreatGiven -= OnTreatGiven;
		KittyController.onTreatGiven += OnTreatGiven;

        KittyController.onTreatAnimationComplete -= OnTreatAnimationComplete;
        KittyController.onTreatAnimationComplete += OnTreatAnimationComplete;
    }

    /// <summary>
    /// Any kitty's treat animation advances the tutorial, because the kitty argument is not
    /// checked.
    /// </summary>
    void OnTreatAnimationComplete(KittyController kitty) {
        UnlockAllGestures(); // we lock these so that the treat animation cannot be interrupted
        GiveTreatToJude();
    }

    void OnTreatGiven(KittyController kitty) {
        // Undoes ConfigureTreat's HUD setup: the highlight is removed, all buttons are locked and
        // hidden, cancellation is re-enabled, the paw is cleared and TreatsManager returns to
        // normal.
        KillUITap();

		KittyController.onTreatGiven -= OnTreatGiven;
        HUDPanelRef.HighlightTreat(false);
        HUDPanelRef.LockButtons(HUDPanelRef.AllButtons());
        HUDPanelRef.HideButtons();
        HUDPanelRef.EnableTreatCancelation = true;
        KillFtuPaw();
        SetTick();
        TreatsManager.Instance.ReturnToNormal();
    }

    void Introduction() {
        DialoguePanelRef.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, introductionDialogue, () => {
            RunTreatQuest();
        }, true);
    }

    void RunTreatQuest() {
        ConfigureTreat();
    }

    void OfferTreat() {
        // The callback is empty, so progress waits for the treat events rather than for the end of
        // this dialogue.
        DialoguePanelRef.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, feedDialogue, () => {
        }, true);
    }

    void GiveTreatToJude() {
        TreatInformation();
    }

    void TreatInformation() {
        DialoguePanelRef.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, infoDialogue, () => {
            TriggerComplete();
        }, true);
    }

    void RewardAnimation() {
        RewardDetails();
    }

    void RewardDetails() {
        DialoguePanelRef.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, rewardsDialogue, () => {
            TriggerComplete();
        }, true);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
        // Removing a handler that was never added does nothing in C#, so this also holds when
        // ConfigureTreat never ran.
        PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        PanelManager.Instance.onPanelShown -= OnPanelShown;
		KittyController.onTreatGiven -= OnTreatGiven;
		KittyController.onTreatAnimationComplete -= OnTreatAnimationComplete;
    }

    public override void SetReminder() {
    }

    private void KillFtuPaw() {
        // Clearing the field means repeated calls clean the hand up only once.
        if(ftuPaw != null) {
            PawManager.Instance.CleanupHand(ftuPaw);
            ftuPaw = null;
        }
    }
}

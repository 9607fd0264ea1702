/*
 * Runs the first-kitty tutorial as a chain of stages: the player drags a cat onto furniture,
 * enters kitty cam on Jude, then adopts Jude through the choose and adopted panels before the
 * moment completes. TriggerMoment finds the TutorialRoom, waits one frame, attaches callback
 * delegates to the four tutorial cats and starts the drag stage. From then on the cats' callbacks
 * drive progress, and each one checks interactionStage so that input from the wrong stage is
 * ignored. Timed steps run as coroutines on scene singletons and are kept in fields so a later
 * callback can stop them. AllStagesComplete clears the delegates it set before completing the
 * moment.
 */
using MKGlowUI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentDragKitty")]
public class StoryMomentKittyInteraction : StoryMoment
{
    /// <summary>
    /// Stages advance in declaration order, and the callbacks compare against the current stage to
    /// decide whether an event belongs to the step in progress.
    /// </summary>
    private enum InteractionStage { Drag, EnterKittyCam, GiveTreat, ExitKittyCam};
    /// <summary>
    /// dialogueDrag is shown after the drag XP has been granted in DroppedOnFurnitureComplete.
    /// </summary>
    [SerializeField] private DialogueComponent[] dialogueDrag;
    [SerializeField] private DialogueComponent[] dialogueEnterKittyCam;
    [SerializeField] private DialogueComponent[] dialogueTreatGiven;

    private TutorialRoom tutorialRoom;
    private InteractionStage interactionStage;
    /// <summary>
    /// These hold coroutines started on StoryMomentManager, and they are stopped through that same
    /// manager, because a coroutine can only be stopped through the MonoBehaviour that started it.
    /// </summary>
    private Coroutine dropOnFurnitureCoroutine;
    private Coroutine enterKittyCamCoroutine;
    private TutorialHand tutorialHand;
    /// <summary>
    /// Id of the cat the player dropped on furniture during the drag stage; SetXPReward reads it
    /// once the drag delay ends.
    /// </summary>
    private string catId;

    public override bool IsUIMoment() { return false; }
 
    public override void SetReminder() { }

    public override void SetTick() {}

    public override void TriggerMoment() {
        base.TriggerMoment();
        tutorialRoom = FindObjectOfType<TutorialRoom>();

        // With no TutorialRoom in the scene there is nothing to run, so the moment completes at
        // once.
        if (tutorialRoom == null) {
            TriggerComplete();
            return;
        }

        // The setup coroutine is hosted on HouseController because this moment is a
        // CreateAssetMenu asset rather than a scene component.
        HouseController.Instance.StartCoroutine(StartTutorial());
    }

    IEnumerator StartTutorial() {
        yield return new WaitForEndOfFrame();
        SetJudeDelegates();
        SetBootsDelegates();
        SetCustardDelegates();
        SetTacoDelegates();
        SetReminderText(GetReminderText(0));
        RunDragTutorial();
    }

	#region kitty config
	/// <summary>
	/// Jude receives all seven callbacks, including the kitty cam and treat events. A missing Jude
	/// is skipped without error.
	/// </summary>
	private void SetJudeDelegates() {
		KittyControllerTutorial jude = tutorialRoom.Jude;
        if (jude == null) { return; }
		jude.pickedUpDelegate = PickedUp;
		jude.droppedOnFurnitureDelegate = DroppedOnFurniture;
		jude.droppedOnGroundDelegate = DroppedOnGround;
		jude.kittyCamEnterDelegate = EnteredKittyCam;
		jude.kittyCamExitDelegate = ExitedKittyCam;
		jude.kittyReceivedTreatDelegate = TreatGiven;
		jude.kittyTreatCompleteDelegate = TreatComplete;
	}

	/// <summary>
	/// Boots, Custard and Taco get only the pick-up and drop callbacks, so dropping any of them on
	/// furniture can complete the drag stage, but only Jude can advance the later stages.
	/// </summary>
	private void SetBootsDelegates() {
		KittyControllerTutorial kitty = tutorialRoom.Boots;
        if (kitty == null) { return; }
		kitty.pickedUpDelegate = PickedUp;
		kitty.droppedOnFurnitureDelegate = DroppedOnFurniture;
		kitty.droppedOnGroundDelegate = DroppedOnGround;
	}

	private void SetCustardDelegates() {
		KittyControllerTutorial kitty = tutorialRoom.Custard;
        if (kitty == null) { return; }
		kitty.pickedUpDelegate = PickedUp;
		kitty.droppedOnFurnitureDelegate = DroppedOnFurniture;
		kitty.droppedOnGroundDelegate = DroppedOnGround;
	}

	private void SetTacoDelegates() {
		KittyControllerTutorial kitty = tutorialRoom.Taco;
        if (kitty == null) { return; }
		kitty.pickedUpDelegate = PickedUp;
		kitty.droppedOnFurnitureDelegate = DroppedOnFurniture;
		kitty.droppedOnGroundDelegate = DroppedOnGround;
	}
	#endregion

	#region drag tutorial
	/// <summary>
	/// The stage must be Drag before the hand appears, so that the first drop on furniture is
	/// accepted.
	/// </summary>
	private void RunDragTutorial() {
        interactionStage = InteractionStage.Drag;
        tutorialRoom.DragFromJudeToFurniture();
    }
	#endregion

	#region kitty cam tutorial
	private void RunEnterKittyCamTutorial() {
        tutorialRoom.TapOnJude();
        SetReminderText(GetReminderText(1));
    }
    #endregion

    #region treat tutorial
    /// <summary>
    /// Builds a new list on each call of the HUD buttons that stay locked during the treat step.
    /// </summary>
    List<HUDPanel.Buttons> HUDButtonsToLock()
    {
        List<HUDPanel.Buttons> buttons = new List<HUDPanel.Buttons>();
        buttons.Add(HUDPanel.Buttons.Map);
        buttons.Add(HUDPanel.Buttons.MyStuff);
        buttons.Add(HUDPanel.Buttons.Shop);
        return buttons;
    }
    /// <summary>
    /// Sets up the treat step. It makes sure a treat is available, exposes the HUD with only the
    /// treats route usable, and hooks the inventory so that its first treat cell is pointed at.
    /// </summary>
    private void RunTreatTutorial() {

        Treat treat = PlayerTreats.Instance.GetTreat(TreatsManager.Instance.Treats[0].TreatId);
        if (treat != null)
        {
            // Only an empty stack is topped up: an amount of 0 becomes 1, while 3 stays 3. The
            // save runs whenever the treat exists.
            if (treat.amount < 1)
            {
                treat.amount++;
            }
            PlayerTreats.Instance.SaveTreats();
        }

        HUDPanelRef.ShowButtons(true);
        HUDPanelRef.LockButtons(HUDButtonsToLock());
        HUDPanelRef.HighlightTreat(true);
        // OnPanelShown removes this subscription when the inventory first appears.
        Singleton<PanelManager>.Instance.onPanelShown += OnPanelShown;
        ConfigureFTUPaw();
        // Treats are limited to Jude's cat id until ExitedKittyCam calls ReturnToNormal.
        TreatsManager.Instance.ConfigureForFTU(tutorialRoom.Jude.Attributes.catId);
        Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().onShowDelegate = InventoryPanelShown;
        SetReminderText(GetReminderText(2));
    }

    /// <summary>
    /// Loops a tap hand over the HUD treats button, pausing delay seconds between loops. The handle
    /// is kept so that OnPanelShown can remove it.
    /// </summary>
    private void ConfigureFTUPaw(float delay = 1.5f)
    {
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(HUDPanelRef.GetButtonRect(HUDPanel.Buttons.Treats), 0.3f, 1f);
        tutorialHand.LoopDelay = delay;
    }

    /// <summary>
    /// Runs when the inventory opens. It locks category switching and, when the treats container is
    /// showing, plays a tap on its first cell.
    /// </summary>
    private void InventoryPanelShown()
    {
        InventoryPanel panel = Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>();
        if (panel == null) { return; }

        panel.LockDown((int)UnitytilesShopPanel.LockType.Category, true);


        // This is an exact type comparison, so a subclass of InventoryPanelTreatsContainer would
        // not get the tap.
        if(panel.CurrentInventoryCategoryContainer.GetType() == typeof(InventoryPanelTreatsContainer))
        {
            InventoryShopPanelCell cell = ((InventoryPanelTreatsContainer)panel.CurrentInventoryCategoryContainer).GetCellAtIndex(0);
            if(cell != null)
            {
                panel.PlayTapOnCell(cell);
            }
        }
    }

    /// <summary>
    /// Called through Jude's kittyReceivedTreatDelegate. It ticks the reminder and removes the HUD
    /// highlight, the HUD buttons and every paw hand as soon as the treat lands.
    /// </summary>
    private void TreatGiven()
    {
        SetReminderTick();
        HUDPanelRef.HighlightTreat(false);
        HUDPanelRef.LockButtons(HUDPanelRef.AllButtons());
        HUDPanelRef.HideButtons();
        PawManager.Instance.CleanupAllHands();
    }

    /// <summary>
    /// Called through kittyTreatCompleteDelegate, and moves on to the exit stage.
    /// </summary>
    private void TreatComplete()
    {
        UnlockAllGestures();
        RunExitKittyCamTutorial();
    }


    #endregion

    #region exit kitty cam tutorial
    /// <summary>
    /// Setting this stage is what lets ExitedKittyCam act; any exit before this point returns
    /// early.
    /// </summary>
    private void RunExitKittyCamTutorial() {
        interactionStage = InteractionStage.ExitKittyCam;
        UnlockAllGestures();
        RunAdoptJudeTutorial();
    }

    /// <summary>
    /// Chains the panels: the choose panel's callback opens AdoptedKittyPanel for the same first
    /// adopted kitty. Closing that panel resets the camera, takes Jude out of kitty cam and
    /// finishes through ExitedKittyCam.
    /// </summary>
    private void RunAdoptJudeTutorial()
    {
        ChooseCatPanel panel = Singleton<PanelManager>.Instance.GetPanel<ChooseCatPanel>();
        panel.ConfigureWithCat(PlayerDataManager.Instance.ChooseCats.FirstAdoptedKitty, () => {
            AdoptedKittyPanel adoptedKittyPanel = Singleton<PanelManager>.Instance.GetPanel<AdoptedKittyPanel>();
            adoptedKittyPanel.ShowWithKitty(PlayerDataManager.Instance.ChooseCats.FirstAdoptedKitty, () =>
            {
                MasterCamera.Instance.ResetDefaultCamNodePosition();
                tutorialRoom.Jude.KittyCamExit();
                ExitedKittyCam();
            });
        }
            );
        CoroutineHelper.Instance.StartCoroutine(ShowChoosePanelFTUHand(panel));
    }

    /// <summary>
    /// Uses unscaled time, so the adopt-button hand still appears after 0.5 seconds when
    /// Time.timeScale is 0.
    /// </summary>
    IEnumerator ShowChoosePanelFTUHand(ChooseCatPanel panel, float delay = 0.5f)
    {
        yield return new WaitForSecondsRealtime(delay);
        panel.ShowFTUHandOnAdoptButton();
    }

    private void AdoptJudeComplete() {
        SetReminderText(GetReminderText(3));
    }
    #endregion

    #region kitty interaction callbacks
    /// <summary>
    /// Any pick-up interrupts the tutorial room's current hint.
    /// </summary>
    private void PickedUp() {
        tutorialRoom.Interrupt();
    }

    /// <summary>
    /// Only the first drop in the drag stage counts. DroppedOnFurnitureComplete switches the stage
    /// to EnterKittyCam on its first step, so later drops fall through.
    /// </summary>
    private void DroppedOnFurniture(string catId) {

        if (interactionStage == InteractionStage.Drag) {
            this.catId = catId;
            tutorialRoom.CancelDelayedHand();
            SetReminderTick();
            if (interactionStage == InteractionStage.Drag) {
                dropOnFurnitureCoroutine = StoryMomentManager.Instance.StartCoroutine(DroppedOnFurnitureComplete());
            }
        }
    }

	/// <summary>
	/// A drop on the floor during the drag stage locks tapping.
	/// </summary>
	private void DroppedOnGround() {
		if (interactionStage == InteractionStage.Drag) {
			LockTap();
		}
	}
    /// <summary>
    /// Compares the id with each of the four cat identifiers and forces the XP on the matching cat;
    /// an unknown id grants nothing.
    /// </summary>
    private void SetXPReward(string catId, int xp)
    {
        if (catId == PlayerKitties.Instance.JudeIdentifier) { 
        tutorialRoom.Jude.ForceXPReward(xp);
        }
        if (catId == PlayerKitties.Instance.BootsIdentifier) { 
            tutorialRoom.Boots.ForceXPReward(xp);
        }
        if (catId == PlayerKitties.Instance.CustardIdentifier) { 
            tutorialRoom.Custard.ForceXPReward(xp);
        }
        if (catId == PlayerKitties.Instance.TacoIdentifier) { 
            tutorialRoom.Taco.ForceXPReward(xp);
        }
    }

	/// <summary>
	/// The stage changes before the first wait, so further drops are ignored and an early kitty cam
	/// entry is accepted. The waits add up to 9.3 seconds of scaled time: 8 s, then 10 XP for the
	/// dropped cat, 1 s, the drag dialogue, and 0.3 s before the kitty cam prompt.
	/// </summary>
	private IEnumerator DroppedOnFurnitureComplete() {
        
        interactionStage = InteractionStage.EnterKittyCam;
        
        //Wait to add drag XP
        yield return new WaitForSeconds(8f);

        SetXPReward(catId, 10);

        // Wait a bit before showing dialogue
        yield return new WaitForSeconds(1f);

        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueDrag);

        // leave a bit of time to show the dialogue
        yield return new WaitForSeconds(0.3f);


		RunEnterKittyCamTutorial();
    }

    /// <summary>
    /// Entering kitty cam stops the drag coroutine. If the player gets here during its waits, the
    /// XP, the dialogue and the tap hint are skipped.
    /// </summary>
    private void EnteredKittyCam() {
        if (dropOnFurnitureCoroutine != null) {
            StoryMomentManager.Instance.StopCoroutine(dropOnFurnitureCoroutine);
            dropOnFurnitureCoroutine = null;
        }

		if (interactionStage == InteractionStage.EnterKittyCam) {
			SetReminderTick();
			tutorialRoom.Jude.ForceIdle(0);
			tutorialRoom.Jude.transform.LookAt(MasterCamera.Instance.WorldSpaceUICam.transform);
			// StartCoroutine runs up to the first yield at once, so the stage is already GiveTreat
			// when this returns, and a repeated entry does not start a second timer.
			enterKittyCamCoroutine = StoryMomentManager.Instance.StartCoroutine(EnterKittyCamComplete(5f));
			tutorialRoom.CancelDelayedHand();
			LockAllGestures();
		}
    }

    /// <summary>
    /// After delay seconds (5 by default) moves on to the exit stage. ExitedKittyCam stops this
    /// coroutine if the exit stage is reached by another route first.
    /// </summary>
    private IEnumerator EnterKittyCamComplete(float delay = 5f) {
		interactionStage = InteractionStage.GiveTreat;
		yield return new WaitForSeconds(delay);
        EnterKittyCamDialogueComplete();
    }

    private void EnterKittyCamDialogueComplete() {
        RunExitKittyCamTutorial();
    }

    /// <summary>
    /// Ignored until the exit stage. It then stops the pending kitty cam timer, completes all
    /// stages and restores normal treat handling.
    /// </summary>
    private void ExitedKittyCam() {

		if (interactionStage != InteractionStage.ExitKittyCam) { return; }

        if (enterKittyCamCoroutine != null) {
            StoryMomentManager.Instance.StopCoroutine(enterKittyCamCoroutine);
            enterKittyCamCoroutine = null;
        }
        LockAllGestures();

		SetReminderTick();
		AllStagesComplete();

        tutorialRoom.CancelDelayedHand();
        TreatsManager.Instance.ReturnToNormal();
    }
    #endregion

    /// <summary>
    /// Clears every delegate attached in the Set…Delegates methods, so the cats stop calling into
    /// this asset, then completes the moment.
    /// </summary>
    private void AllStagesComplete() {

		tutorialRoom.Jude.pickedUpDelegate = null;
		tutorialRoom.Jude.droppedOnFurnitureDelegate = null;
		tutorialRoom.Jude.droppedOnGroundDelegate = null;
		tutorialRoom.Jude.kittyCamEnterDelegate = null;
		tutorialRoom.Jude.kittyCamExitDelegate = null;
		tutorialRoom.Jude.kittyReceivedTreatDelegate = null;
		tutorialRoom.Jude.kittyTreatCompleteDelegate = null;

		tutorialRoom.Boots.pickedUpDelegate = null;
		tutorialRoom.Boots.droppedOnFurnitureDelegate = null;
		tutorialRoom.Boots.droppedOnGroundDelegate = null;

		tutorialRoom.Custard.pickedUpDelegate = null;
		tutorialRoom.Custard.droppedOnFurnitureDelegate = null;
		tutorialRoom.Custard.droppedOnGroundDelegate = null;

		tutorialRoom.Taco.pickedUpDelegate = null;
		tutorialRoom.Taco.droppedOnFurnitureDelegate = null;
		tutorialRoom.Taco.droppedOnGroundDelegate = null;

		tutorialRoom.CancelDelayedHand();
		LockAllGestures();
        TriggerComplete();
	}

    /// <summary>
    /// Fires for any panel that is shown. Only the inventory removes the treat paw hand and the UI
    /// tap, and the handler then unsubscribes so it acts only once.
    /// </summary>
    private void OnPanelShown(Panel panel)
    {
        if (panel is InventoryPanel)
        {
            if (tutorialHand != null)
            {
                PawManager.Instance.CleanupHand(tutorialHand);
                tutorialHand = null;
            }
            KillUITap();
            Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        }
    }
}

/*
 * A story moment that walks the player into the collection. Preparation unlocks and highlights the
 * MyStuff HUD button, shows the overlay and a looping tap hand over it, sets the first reminder
 * text and forces the MyStuff panel's collection button. Triggering removes the highlight and
 * overlay, restores the MyStuff panel and completes, which also clears the hand.
 * CollectionPanelOpened chains two Jude dialogues two seconds apart. It then switches to the
 * second reminder text and moves the camera and a world-space tap hand to the first living room.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentViewCatCollection")]
public class StoryMomentViewCatCollection : StoryMoment
{
    [SerializeField] private DialogueComponent[] firstDialogueComponent;
    [SerializeField] private DialogueComponent[] secondDialogueComponent;

    // BACKING FIELDS
    private TutorialHand tutorialHand;
    private Coroutine handCoroutine;


    // We don't want a reminder for this moment.
    public override void SetReminder()
    {
    }


    // We never want a tick for this moment.
    public override void SetTick()
    {
    }


    public override bool IsUIMoment()
    {
        return false;
    }


    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if(prepared)
        {
            return;
        }
        base.PrepareMoment(false);

        // Highlight MyStuff button
        HUDPanel hudPanel = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hudPanel.UnlockButtons(new List<HUDPanel.Buttons>() { HUDPanel.Buttons.MyStuff });
        hudPanel.HighlightMyStuff(true);
        hudPanel.ShowOverlay(true);

        // Kept in tutorialHand so KillHand can remove it. SecondDialogueClosed replaces it with a
        // world-space hand.
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(hudPanel.GetButtonRect(HUDPanel.Buttons.MyStuff), 0.3f);
        tutorialHand.LoopDelay = 1.5f;

        SetReminderText(GetReminderText(0));

        MyStuffPanel myStuffPanel = (MyStuffPanel)PanelManager.Instance.GetPanel(typeof(MyStuffPanel));
        myStuffPanel.ForceCollectionButton();
    }


    public override void TriggerMoment()
    {
        base.TriggerMoment();
        HUDPanel hudPanel = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hudPanel.UnlockButtons(new List<HUDPanel.Buttons>() { HUDPanel.Buttons.MyStuff });
        hudPanel.HighlightMyStuff(false);
        hudPanel.ShowOverlay(false);

        MyStuffPanel myStuffPanel = (MyStuffPanel)PanelManager.Instance.GetPanel(typeof(MyStuffPanel));
        myStuffPanel.ReturnToNormal();

        TriggerComplete();
        SetReminderTick(true);
    }


    private void CollectionPanelOpened()
    {
        DialoguePanel dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
        dialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, firstDialogueComponent, FirstDialogueClosed);
    }


    private void FirstDialogueClosed()
    {
        StoryMomentManager.Instance.StartCoroutine(DelaySecondDialogue());
    }


    private IEnumerator DelaySecondDialogue()
    {
        // Two seconds of real time between the dialogues, unaffected by the time scale.
        yield return new WaitForSecondsRealtime(2);
        DialoguePanel dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
        dialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, secondDialogueComponent, SecondDialogueClosed);
    }


    private void SecondDialogueClosed()
    {
        SetReminderText(GetReminderText(1));
        HUDPanel hudPanel = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hudPanel.ShowOverlay(false);

        RoomManager livingRoom01 = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);
        MasterCamera.Instance.SetPassiveCamPosition(livingRoom01.RoomCameraNode.cameraPosition.position, false);
        // The UI hand is removed before the world hand is made, so only one hand exists and the
        // old reference is not lost.
        KillHand();
        // Placed three units above the center of the living room's bounds.
        tutorialHand = PawManager.Instance.PlayTapHandInWorld(livingRoom01.GetBounds().center + new Vector3(0, 3, 0), 0, 1, false);
        tutorialHand.LoopDelay = 1.5f;
    }
    
    
    protected override void TriggerComplete()
    {
        KillHand();
        
        base.TriggerComplete();
    }


    private void KillHand()
    {
        // Null-checked and then cleared, so later calls such as the one in TriggerComplete do
        // nothing.
        if(tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }
}

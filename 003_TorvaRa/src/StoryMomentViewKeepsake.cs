/*
 * A story moment that points the player at the MyStuff button for a keepsake. Preparation unlocks
 * and highlights that HUD button and shows the overlay with a looping tap hand over it. It also
 * highlights the collectable info panel's close button and forces a selection on the collectable
 * panel. Triggering undoes the highlight, overlay and hand, completes the moment, and then returns
 * the collectable panel to normal and hides it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentViewKeepsake")]
public class StoryMomentViewKeepsake : StoryMoment
{
    private TutorialHand tutorialHand;
    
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
        HUDPanel hudPanel = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hudPanel.UnlockButtons(new List<HUDPanel.Buttons>() { HUDPanel.Buttons.MyStuff });
        hudPanel.HighlightMyStuff(true);
        hudPanel.ShowOverlay(true);

        tutorialHand = PawManager.Instance.PlayTapHandOnUI(hudPanel.GetButtonRect(HUDPanel.Buttons.MyStuff), 0.3f);
        tutorialHand.LoopDelay = 1.5f;

        CollectableInfoPanel infoPanel = PanelManager.Instance.GetPanel<CollectableInfoPanel>();
        infoPanel.HighlightClose();

        CollectablePanel panel = (CollectablePanel)PanelManager.Instance.GetPanel(typeof(CollectablePanel));
        panel.ForceSelection();
    }


    public override void TriggerMoment()
    {
        base.TriggerMoment();
        HUDPanel hudPanel = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hudPanel.UnlockButtons(new List<HUDPanel.Buttons>() { HUDPanel.Buttons.MyStuff });
        hudPanel.HighlightMyStuff(false);
        hudPanel.ShowOverlay(false);
        // Cleared after cleanup, so a repeated trigger does not clean up the same hand twice.
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
        TriggerComplete();
        CollectablePanel panel = (CollectablePanel)PanelManager.Instance.GetPanel(typeof(CollectablePanel));
        panel.ReturnToNormal();
        panel.Hide();
    }
}

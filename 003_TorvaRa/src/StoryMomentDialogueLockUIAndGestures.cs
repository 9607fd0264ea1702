/*
 * Dialogue moment that, when prepared, also locks all gestures and every HUD button. Its
 * completion adds nothing beyond the base.
 */
using UnityEngine;

public class StoryMomentDialogueLockUIAndGestures : StoryMomentDialogue
{
    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;
        base.PrepareMoment(false);

        LockAllGestures();

        HUDPanel hud = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hud.LockButtons(hud.AllButtons());
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}

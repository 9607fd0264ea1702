/*
 * Makes the player rush a cat visit. PrepareMoment shows the HUD overlay, pulses the hurry button
 * and puts the visiting panel into FTU mode. A coroutine then unlocks cat visits, moves the next
 * spawn an hour ahead and sets the last HUD ad watch to an hour ago. After two seconds it plays
 * the rush dialogue, whose end lets the skip buttons bypass the tutorial lock and sets the
 * reminder text. Completion reverses the HUD changes and locks cat visits again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Rush Visit.asset", menuName = "KittyKeeper/StoryMoments/MomentRushVisit")]
public class StoryMomentForceRushCatVisit : StoryMoment
{
    [SerializeField] private DialogueComponent[] dialogueRushVisit;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void SetReminder()
    {
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) return;
        base.PrepareMoment(false);

        HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        hudPanel.ShowOverlay(true);
        hudPanel.PulseHurryButton(true);

        VisitingPanel visitingPanel = (VisitingPanel)Singleton<PanelManager>.Instance.GetPanel(typeof(VisitingPanel));
        visitingPanel.PrepareForFTU();

        StoryMomentManager.Instance.StartCoroutine(WaitForUnlock());
    }

    private IEnumerator WaitForUnlock()
    {
        LockdownManager.Instance.LockCatVisits = false;
        yield return new WaitForEndOfFrame();

        // Both times come from local DateTime.Now, 60 minutes either side of the current time.
        KittySpawner.Instance.SetSpawnTimeExplicitly(System.DateTime.Now.AddMinutes(60));
        DataController.Instance.lastWatchAdHudDate.Value = System.DateTime.Now.AddMinutes(-60);

        yield return new WaitForSecondsRealtime(2f);
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueRushVisit, new DialoguePanel.DialogueCompleteDelegate(DialogueComplete), false);
    }

    public void DialogueComplete()
    {
        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().OverrideTutorialLockOnSkipButtons = true;
        SetReminderText(DefaultReminderText);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
        SetReminderTick(true);

        HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        hudPanel.ShowOverlay(false);
        hudPanel.PulseHurryButton(false);
        hudPanel.OverrideTutorialLockOnSkipButtons = false;

        LockdownManager.Instance.LockCatVisits = true;
    }
}

/*
 * Introduces cat visits. PrepareMoment opens the HUD drawer with an overlay and a pulsing visit
 * image. A coroutine on StoryMomentManager then unlocks cat visits, sets a spawn four seconds
 * ahead, and two real-time seconds later pauses the spawn timer and shows Jude's dialogue. When
 * that dialogue ends, DialogueComplete resumes the timer, unlocks kitty tapping and, two seconds
 * later, TriggerMoment restores the HUD, completes the moment and locks cat visits again.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Reveal Cat Visits.asset", menuName = "KittyKeeper/StoryMoments/MomentRevealCatVisits")]
public class StoryMomentRevealCatVisits : StoryMoment
{
    [SerializeField]
    DialogueComponent[] dialogueCatVisit;

    public override bool IsUIMoment() { return false; }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) return;

        base.PrepareMoment();

        StoryMomentManager.Instance.StartCoroutine(WaitForUnlock());

        HUDPanel hud = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        hud.ShowOverlay();
        hud.SlidingDrawer.SetSlideState(SlidingDrawer.SlideState.Open);
        hud.PulseVisitImage(true);
    }

    IEnumerator WaitForUnlock()
    {
        // The spawn time is set both before and after cat visits are unlocked, each one frame
        // apart.
        yield return new WaitForEndOfFrame();
        KittySpawner.Instance.SetSpawnTimeExplicitly(System.DateTime.Now.AddSeconds(4));
        yield return new WaitForEndOfFrame();
        LockdownManager.Instance.LockCatVisits = false;
        KittySpawner.Instance.SetSpawnTimeExplicitly(System.DateTime.Now.AddSeconds(4));

        // Real-time wait, so the two seconds pass even when Time.timeScale is changed.
        yield return new WaitForSecondsRealtime(2);
        // The timer is paused while the dialogue is on screen and resumed in DialogueComplete.
        KittySpawner.Instance.PauseSpawnTimer();
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueCatVisit, DialogueComplete, false);
    }

    public void DialogueComplete()
    {
        KittySpawner.Instance.ResumeSpawnTimer();
        MasterCamera.Instance.LockKittyTap = false;
        StoryMomentManager.Instance.StartCoroutine(Trigger());
    }

    IEnumerator Trigger()
    {
        yield return new WaitForSecondsRealtime(2);
        TriggerMoment();
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        HUDPanel hud = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        hud.ShowOverlay(false);
        hud.PulseVisitImage(false);
        hud.SlidingDrawer.SetSlideState(SlidingDrawer.SlideState.Close);

        TriggerComplete();

        // Cat visits are locked again only after the base completion has run.
        LockdownManager.Instance.LockCatVisits = true;
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}

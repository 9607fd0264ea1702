/*
 * A story moment that, on preparation, puts the visiting panel into its FTU mode and shows it.
 * Triggering waits half a second and then completes, returning the visiting panel to normal.
 * Reminders are turned off by an empty override.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentCatVisit")]
public class StoryMomentTapCatVisit : StoryMoment
{
    // COMPOSITION

    private RoomManager targetRoom;
    private KittyController targetCat;
    
    public override bool IsUIMoment()
    {
        return false;
    }


    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    { 
        if (prepared)
        {
            return;
        }
        base.PrepareMoment(false);

        VisitingPanel panel = (VisitingPanel)PanelManager.Instance.GetPanel(typeof(VisitingPanel));
        panel.PrepareForFTU();
        panel.Show();
    }


    public override void TriggerMoment()
    {
        base.TriggerMoment();
        // Hosted on the StoryMomentManager instance. The 0.5 s wait uses unscaled time, so it
        // still passes when the time scale is zero.
        StoryMomentManager.Instance.StartCoroutine(DelayCompleteIE());
    }


    protected override void TriggerComplete()
    {
        base.TriggerComplete();
        VisitingPanel panel = (VisitingPanel)PanelManager.Instance.GetPanel(typeof(VisitingPanel));
        panel.ReturnToNormal();
    }


    IEnumerator DelayCompleteIE()
    {
        yield return new WaitForSecondsRealtime(0.5f);
        TriggerComplete();
    }


    public override void SetReminder()
    {
        // WE DON'T WANT REMINDERS TO EXIST FOR CAT VISIT MOMENT
    }
}

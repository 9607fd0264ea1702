/*
 * A story moment that, on first preparation, opens the notifications panel and sets the
 * Notifications InfoShown value to true. Triggering completes the moment straight away. The
 * restart flag is ignored, and base preparation always receives false.
 */
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentShowNotifications")]
public class StoryMomentShowNotifications : StoryMoment
{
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
        ShowPanel();
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }

    private void ShowPanel()
    {
        MKLog.Log("======= SHOW THE NOTIFICATIONS PANEL");
        PanelManager.Instance.ShowPanel(typeof(NotificationsPanel));
        Notifications.Instance.InfoShown.Value = true;
    }
}

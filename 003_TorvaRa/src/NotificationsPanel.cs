/*
 * Offers to turn on notifications, records that the offer has been made, and reports each choice
 * to analytics.
 */
using TorvaRa;
using TorvaRa.Managers;
using Utils;
using UnityEngine;

public class NotificationsPanel : Panel
{
    private const string SHOWN_PREFS_KEY = "Notifications_Introduced";
        
    /// <summary>
    /// True once every tutorial group is done, or once OnShow has stored the flag, which happens
    /// the first time the panel shows.
    /// </summary>
    public static bool HaveNotificationsBeenIntroduced
    {
        get
        {
            if (StoryMomentManager.Instance.AllTutorialGroupsCompleted())
            {
                return true;
            }
            
            return MKPlayerPrefs.GetBool(SHOWN_PREFS_KEY, false);
        }
    }

    protected override void OnShow()
    {
        base.OnShow();
        
        MKPlayerPrefs.SetBool(SHOWN_PREFS_KEY, true);
        MKAnalytics.ReportKittyEvent("enable_notifications_offer");
    }
    
    /// <summary>
    /// The story trigger fires on every hide, whichever button closed the panel.
    /// </summary>
    protected override void OnHide()
    {
        base.OnHide();
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.NotificationsPanelShown);
    }

    public void OnLaterPressed()
    {
        MKAnalytics.ReportKittyEvent("enable_notifications_declined");
        Hide();
    }
    
    public void OnOkPressed()
    {
        MKAnalytics.ReportKittyEvent("enable_notifications_accepted");
        Notifications.Instance.ActivateNotifications();
        
        Hide();
    }
    
    public override void OnBackPressed() { }
}

using TorvaRa;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// <para>A MonoBehaviour that manages local notifications, scheduled through the UTNotifications manager.</para>
/// <para>Retention and daily notifications are assigned as NotificationItems in the inspector.</para>
/// </summary>
public class Notifications : MonoBehaviour
{
    /// <summary>
    /// Returns true if the notifications have successfully initialised.
    /// </summary>
    /// <returns>True if the notifications are initialised and schedule-able.</returns>
    private bool initialised = false;

    /// <summary>
    /// Returns true if notifications are active and if the notifications have initialised.
    /// </summary>
    public bool ActiveAndInitialised
    {
        get
        {
            return IsActive && Initialised;
        }
    }

    /// <summary>
    /// Keys used to store the user settings for whether notifications are active or not.
    /// </summary>
    private const string activePrefsKey = "Notifications_Active";
    /// <summary>
    /// Stored separately from the active flag so that having shown the info prompt does not by
    /// itself turn notifications on.
    /// </summary>
    private const string infoShownPrefsKey = "Notifications_Info_Shown";

    /// <summary>
    /// Returns an observable bool value for whether the notification info prompt has appeared.
    /// </summary>
    private Observable<bool> infoShown;
    public Observable<bool> InfoShown
    {
        get
        {
            if (infoShown == null)
            {
                infoShown = new ObservablePrefBool(infoShownPrefsKey, false);
            }
            return infoShown;
        }
    }

    [SerializeField, Header("Notifications")]
    private List<NotificationItem> retentionNotifications;
    [SerializeField]
    private List<NotificationItem> dailyNotifications;

    [SerializeField]
    private string gcmSenderId = string.Empty;

    /// <summary>
    /// The Notifications singleton instance.
    /// </summary>
    public static Notifications Instance
    {
        get; private set;
    }

    private UTNotifications.Manager utManager;

    /// <summary>
    /// Returns the Device Token.
    /// </summary>
    public string DeviceToken = string.Empty;

    /// <summary>
    /// Returns true if the notifications have successfully initialised.
    /// </summary>
    /// <returns>True if the notifications are initialised and schedule-able.</returns>
    public bool Initialised
    {
        get
        {
            return initialised;
        }
    }

    private string Title
    {
        get
        {
            return Translation.Get("Game/ShortTitle");
        }
    }

    private Observable<bool> active;

    /// <summary>
    /// Returns true if notifications are active.
    /// </summary>
    public bool IsActive
    {
        get
        {
            return Active.Value;
        }
    }

    private Observable<bool> Active
    {
        get
        {
            if (active == null)
            {
                active = new ObservablePrefBool(activePrefsKey, false);
            }
            return active;
        }
    }

    /// <summary>
    /// Notifications are initialised at startup only if the player opted in earlier; otherwise the
    /// plugin is left alone until ActivateNotifications.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        // Active is an Observable<bool> and is tested directly here, which relies on a conversion
        // to bool on that type.
        if (Active)
        {
            Initialise();
        }
    }

    private void Start()
    {
        if (Active)
        {
            SetNotifications();
        }
    }

    /// <summary>
    /// Pausing or losing focus rebuilds the whole schedule, so delays are counted from the moment
    /// the player leaves the app.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            if (Active)
            {
                SetNotifications();
            }
        }
    }

    private void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            if (Active)
            {
                SetNotifications();
            }
        }
    }

    /// <summary>
    /// Sets notifications to be active and sets the schedule. Should only be called once a user has explicitly said they'd like notifications.
    /// </summary>
    public void ActivateNotifications()
    {
        // The plugin must be initialised before the flag is set and the schedule built, because
        // SetNotifications returns early while uninitialised.
        Initialise();
        Active.Value = true;
        SetNotifications();
    }

    /// <summary>
    /// Cancels all notification and sets notifications to be inactive.
    /// </summary>
    public void DeactivateNotifications()
    {
        // The flag is cleared first; CancelAllNotifications still runs if the plugin is
        // initialised, removing anything already scheduled.
        Active.Value = false;
        CancelAllNotifications();
    }

    /// <summary>
    /// Initialises the notifications plugin. Should be called whenever your ready to "ask" for permission to send notifications to the player. Note: Initialisation can be called multiple times.
    /// </summary>
    public void Initialise()
    {
        // Returns early once initialised, but a failed Initialize leaves the flag false so a later
        // call tries again.
        if (initialised)
        {
            return;
        }
        utManager = UTNotifications.Manager.Instance;
        // Removing each handler before adding it keeps retries from registering the callbacks
        // twice.
        utManager.OnSendRegistrationId -= OnRegistrationID;
        utManager.OnSendRegistrationId += OnRegistrationID;
        utManager.OnNotificationClicked -= OnNotificationOpen;
        utManager.OnNotificationClicked += OnNotificationOpen;
        initialised = utManager.Initialize(true);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
    /// <summary>
    /// Schedules a notification push with an explicit date.
    /// </summary>
    /// <param name="dateTime">The date that the notification is scheduled for.</param>
    /// <param name="text">The text that will appear in the message of the notification.</param>
    /// <param name="id">The id of the notification.</param>
    /// <param name="userData">Additional data to send with the notification.</param>
    /// <param name="notificationProfile">The profile associated with the notification.</param>
    public void ScheduleNotification(DateTime dateTime, string text, NotificationID id, Dictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
    {
        // Calls made before a successful initialise are dropped silently; no notification is
        // queued for later.
        if (!initialised)
        {
            return;
        }

        utManager.ScheduleNotification(dateTime, Title, text, (int)id, userData, notificationProfile, badgeNumber);
        MKLog.Log("Scheduled notification: " + text + " for " + dateTime.ToString(), "green");
    }

    /// <summary>
    /// Schedules a notification according to the item's trigger type and duration, counted in days, hours or minutes from now.
    /// </summary>
    /// <param name="notification">The notification item.</param>
    public void ScheduleNotification(NotificationItem notification)
    {
        if (!initialised)
        {
            return;
        }
        if (notification == null)
        {
            MKLog.Log("Notification is null in ScheduleNotification()");
            return;
        }

        // Get the time now without the realtime since startup added, this will prevent notifications from drifting over time
        var timeNow = DateTime.Now.AddSeconds(-Time.realtimeSinceStartup).TimeOfDay;
        DateTime time = DateTime.Today;
        switch (notification.NotificationTriggerType)
        {
            case NotificationItem.TriggerType.Days:
                // Day-based items fire on that launch time of day, TriggerDuration days from
                // today; hour and minute items count from the current moment.
                time = DateTime.Today.Add(timeNow).AddDays(notification.TriggerDuration);
                break;
            case NotificationItem.TriggerType.Hours:
                time = DateTime.Now.AddHours(notification.TriggerDuration);
                break;
            case NotificationItem.TriggerType.Minutes:
                time = DateTime.Now.AddMinutes(notification.TriggerDuration);
                break;
        }
        ScheduleNotification(time, notification.Message, notification.ID);
    }

    void OnNotificationOpen(UTNotifications.ReceivedNotification notification)
    {

    }

    /// <summary>
    /// Cancels a notification with the specified id.
    /// </summary>
    /// <param name="id">The ID of the notification to cancel.</param>
    public void CancelNotification(NotificationID id)
    {
        if (!initialised)
        {
            return;
        }
        utManager.CancelNotification((int)id);
    }

    /// <summary>
    /// Cancels all scheduled notifications.
    /// </summary>
    public void CancelAllNotifications()
    {
        if (!initialised)
        {
            return;
        }
        utManager.CancelAllNotifications();
    }

    /// <summary>
    /// Cancels all scheduled retention notifications.
    /// </summary>
    private void CancelRetentionNotifications()
    {
        if (!initialised)
        {
            return;
        }
        if (retentionNotifications == null)
        {
            return;
        }
        foreach (NotificationItem retentionNotification in retentionNotifications)
        {
            if (retentionNotification != null)
            {
                CancelNotification(retentionNotification.ID);
            }
        }
    }

    /// <summary>
    /// Cancels all notifications and schedules them again for delivery.
    /// </summary>
    public void SetNotifications()
    {
        // Both checks are needed: the plugin may be initialised while the player has since
        // switched notifications off.
        if (!initialised)
        {
            return;
        }
        if (!Active)
        {
            return;
        }

        // Everything is cancelled before rescheduling, so each system below must add its own
        // notification again on every call.
        CancelAllNotifications();

        SetRetentionNotifications();
        SetDailyNotifications();
        // These managers and panels must exist whenever this runs, including from pause and focus
        // loss, as their Instance values are used without null checks.
        ExplorationManager.Instance.SetExplorationNotification();
        KittyChestsManager.Instance.SetKittyChestsNotification();
        PanelManager.Instance.GetPanel<DailyRewardsPanel>().SetDailyRewardsNotification();
        PanelManager.Instance.GetPanel<LuckySpinPanel>().SetLuckySpinNotification();
    }

    private void SetDailyNotifications()
    {
        if (dailyNotifications != null)
        {
            foreach (NotificationItem dailyNotification in dailyNotifications)
            {
                if (dailyNotification != null)
                {
                    ScheduleNotification(dailyNotification);
                }
            }
        }
    }

    private void SetRetentionNotifications()
    {
        if (retentionNotifications != null)
        {
            foreach (NotificationItem retentionNotification in retentionNotifications)
            {
                if (retentionNotification != null)
                {
                    ScheduleNotification(retentionNotification);
                }
            }
        }
    }

    /// <summary>
    /// The registration token is kept in DeviceToken and forwarded to AppsFlyerController for
    /// uninstall tracking when that controller is in the scene.
    /// </summary>
    private void OnRegistrationID(string providerName, string registrationID)
    {
        DeviceToken = registrationID;
        if (AppsFlyerController.Instance != null)
        {
            AppsFlyerController.Instance.RegisterUninstallToken(DeviceToken);
        }
        else
        {
            Debug.LogError("Unable to Access AppsFlyerController. Confirm AppsFlyerController has been added to the scene");
        }
    }
}

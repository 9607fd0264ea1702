using UnityEngine;

/// <summary>
/// Defines the properties of a notification to appear at the specified time.
/// </summary>
[CreateAssetMenu(fileName = "NewNotificationItem.asset", menuName = "KittyKeeper/Notifications/NotificationItem")]
public class NotificationItem : ScriptableObject
{
    /// <summary>
    /// Unused by the getters below; only the id drives the message text and scheduling.
    /// </summary>
    [SerializeField]
    private string internalName = null;
    [SerializeField]
    private NotificationID id = NotificationID.None;    

    [SerializeField]
    private string userProfile;

    public enum TriggerType
    {
        Days,
        Hours,
        Minutes
    }

    [SerializeField]
    private TriggerType triggerType;
    /// <summary>
    /// Number of units of triggerType from scheduling time; Notifications.ScheduleNotification
    /// reads it as days, hours or minutes.
    /// </summary>
    [SerializeField]
    private int triggerDuration;

    #region Getters
    /// <summary>
    /// Returns the localized message to display in the notification.
    /// </summary>
    /// <returns>The message to display in the notification.</returns>
    public string Message
    {
        get
        {
            // The id name fills the path placeholder, so each NotificationID needs a matching
            // Notifications/<id>/Text translation entry.
            string messagePath = "Notifications/{0}/Text";
            return Translation.Get(messagePath, id.ToString());
        }
    }

    public NotificationID ID
    {
        get
        {
            return id;
        }
    }

    public string UserProfile
    {
        get
        {
            return userProfile;
        }
    }

    public TriggerType NotificationTriggerType
    {
        get
        {
            return triggerType;
        }
    }

    public int TriggerDuration
    {
        get
        {
            return triggerDuration;
        }
    }
    #endregion
}

// Stand-in record of a notification the game scheduled through UTNotifications, kept so tests can read it back.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
    public class ScheduledNotification
    {
        internal ScheduledNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
        {
            TriggerDateTime = triggerDateTime;
            Title = title;
            Text = text;
            Id = id;
            UserData = userData;
            NotificationProfile = notificationProfile;
            BadgeNumber = badgeNumber;
        }

        public DateTime TriggerDateTime { get; private set; }

        public string Title { get; private set; }

        public string Text { get; private set; }

        public int Id { get; private set; }

        public IDictionary<string, string> UserData { get; private set; }

        public string NotificationProfile { get; private set; }

        public int BadgeNumber { get; private set; }
    }
}

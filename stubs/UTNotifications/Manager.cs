// Stand-in for UTNotifications.Manager (UTNotifications): keeps what is scheduled and cancelled, written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
    public class Manager : MonoBehaviour
    {
        public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);

        public delegate void OnNotificationClickedHandler(ReceivedNotification notification);

        private static Manager instance;

        /// <summary>
        /// Neither handler is ever invoked in this stub, since no notification arrives or is
        /// clicked.
        /// </summary>
        private OnSendRegistrationIdHandler sendRegistrationIdHandlers;
        private OnNotificationClickedHandler notificationClickedHandlers;

        private readonly List<ScheduledNotification> scheduledNotifications = new List<ScheduledNotification>();
        private readonly List<int> cancelledNotificationIds = new List<int>();

        public event OnSendRegistrationIdHandler OnSendRegistrationId
        {
            add { sendRegistrationIdHandlers += value; }
            remove { sendRegistrationIdHandlers -= value; }
        }

        public event OnNotificationClickedHandler OnNotificationClicked
        {
            add { notificationClickedHandlers += value; }
            remove { notificationClickedHandlers -= value; }
        }

        public static Manager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("UTNotificationsManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<Manager>();
                }
                return instance;
            }
        }

        public bool Initialized { get; private set; }

        public IList<ScheduledNotification> ScheduledNotifications
        {
            get { return scheduledNotifications.AsReadOnly(); }
        }

        public IList<int> CancelledNotificationIds
        {
            get { return cancelledNotificationIds.AsReadOnly(); }
        }

        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            // Always true here and ignores every argument, where UTNotifications sets up the
            // platform's notification service and can fail.
            Initialized = true;
            return true;
        }

        public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            // Only recorded in this list; nothing reaches the device, where UTNotifications
            // schedules it with the operating system.
            scheduledNotifications.RemoveAll(notification => notification.Id == id);
            scheduledNotifications.Add(new ScheduledNotification(triggerDateTime, title, text, id, userData, notificationProfile, badgeNumber));
        }

        public void CancelNotification(int id)
        {
            scheduledNotifications.RemoveAll(notification => notification.Id == id);
            cancelledNotificationIds.Add(id);
        }

        public void CancelAllNotifications()
        {
            foreach (ScheduledNotification notification in scheduledNotifications)
            {
                cancelledNotificationIds.Add(notification.Id);
            }
            scheduledNotifications.Clear();
        }
    }
}

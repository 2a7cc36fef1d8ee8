/*
 * Contract for local and push notifications: initialization, immediate or scheduled posting,
 * enable switches, cancel and hide, and the app badge. Initialize runs first, and Initialized
 * reports its state. The four delegate types declared here type the events raised on
 * initialization, on delivery of a provider registration id, on a click, and on a batch of
 * received notifications. Every posting call takes an int id, which CancelNotification and
 * HideNotification later use to target that notification.
 */
using System;
using System.Collections.Generic;

namespace Client.PushNotifications {
    public delegate void OnInitializedHandler();

    public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);

    public delegate void OnNotificationClickedHandler(IReceivedNotification notification);

    public delegate void OnNotificationsReceivedHandler(IList<IReceivedNotification> receivedNotifications);

    public interface INotificationsManager {
        bool Initialized { get; }

        /// <summary>
        /// startId defaults to 0 and incrementalId to false; the bool result reports how
        /// initialization went.
        /// </summary>
        bool Initialize(
            bool willHandleReceivedNotifications,
            int startId = 0,
            bool incrementalId = false
        );

        /// <summary>
        /// The optional arguments default to null, and badgeNumber to -1, both here and in every
        /// scheduling overload below.
        /// </summary>
        void PostLocalNotification(
            string title,
            string text,
            int id,
            IDictionary<string, string> userData = null,
            string notificationProfile = null,
            int badgeNumber = -1,
            ICollection<ButtonArgs> buttons = null
        );

        /// <summary>
        /// Schedules by a delay in seconds; the next overload takes an absolute DateTime instead.
        /// </summary>
        void ScheduleNotification(
            int triggerInSeconds,
            string title,
            string text,
            int id,
            IDictionary<string, string> userData = null,
            string notificationProfile = null,
            int badgeNumber = -1,
            ICollection<ButtonArgs> buttons = null
        );

        void ScheduleNotification(
            DateTime triggerDateTime,
            string title,
            string text,
            int id,
            IDictionary<string, string> userData = null,
            string notificationProfile = null,
            int badgeNumber = -1,
            ICollection<ButtonArgs> buttons = null
        );

        /// <summary>
        /// Repeating schedule: first trigger after a delay, then every intervalSeconds; the
        /// following overload starts at a DateTime.
        /// </summary>
        void ScheduleNotificationRepeating(
            int firstTriggerInSeconds,
            int intervalSeconds,
            string title,
            string text,
            int id,
            IDictionary<string, string> userData = null,
            string notificationProfile = null,
            int badgeNumber = -1,
            ICollection<ButtonArgs> buttons = null
        );

        void ScheduleNotificationRepeating(
            DateTime firstTriggerDateTime,
            int intervalSeconds,
            string title,
            string text,
            int id,
            IDictionary<string, string> userData = null,
            string notificationProfile = null,
            int badgeNumber = -1,
            ICollection<ButtonArgs> buttons = null
        );

        /// <summary>
        /// Two separate switches: NotificationsEnabled with its setter, and
        /// PushNotificationsEnabled, whose setter returns a bool.
        /// </summary>
        bool NotificationsEnabled();
        bool NotificationsAllowed();
        void SetNotificationsEnabled(bool enabled);
        bool PushNotificationsEnabled();
        bool SetPushNotificationsEnabled(bool enable);

        /// <summary>
        /// The Cancel and Hide calls act on one id, and their All variants act on all
        /// notifications.
        /// </summary>
        void CancelNotification(int id);
        void HideNotification(int id);
        void CancelAllNotifications();
        void HideAllNotifications();

        int GetBadge();
        void SetBadge(int bandgeNumber);

        event OnInitializedHandler OnInitialized;
        event OnSendRegistrationIdHandler OnSendRegistrationId;
        event OnNotificationClickedHandler OnNotificationClicked;
        event OnNotificationsReceivedHandler OnNotificationsReceived;
    }
}

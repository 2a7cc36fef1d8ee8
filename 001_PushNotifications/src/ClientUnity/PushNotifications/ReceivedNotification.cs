/*
 * Holds one received notification as read-only properties. They are filled either from explicit
 * values or by copying each field of a UTNotifications.ReceivedNotification, so client code
 * depends only on the IReceivedNotification interface.
 */
using System.Collections.Generic;

namespace ClientUnity.PushNotifications
{
    public class ReceivedNotification : Client.PushNotifications.IReceivedNotification
    {
        public ReceivedNotification(string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
        {
            Title = title;
            Text = text;
            Id = id;
            UserData = userData;
            NotificationProfile = notificationProfile;
            BadgeNumber = badgeNumber;
        }

        /// <summary>
        /// Copies the six fields one for one. UserData keeps the same dictionary reference as the
        /// library object, so a change made through one is seen through the other.
        /// </summary>
        public ReceivedNotification(UTNotifications.ReceivedNotification notification)
        {
            Title = notification.title;
            Text = notification.text;
            Id = notification.id;
            UserData = notification.userData;
            NotificationProfile = notification.notificationProfile;
            BadgeNumber = notification.badgeNumber;
        }

        public string Title { get; private set; }
        public string Text { get; private set; }
        public int Id { get; private set; }
        public IDictionary<string, string> UserData { get; private set; }
        public string NotificationProfile { get; private set; }
        public int BadgeNumber { get; private set; }
    }
}

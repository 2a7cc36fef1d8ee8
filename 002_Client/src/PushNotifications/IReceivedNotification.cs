/*
 * Read-only view of a received notification, carrying the same fields a post supplies: title,
 * text, id, user data, profile and badge number.
 */
using System.Collections.Generic;

namespace Client.PushNotifications {
    public interface IReceivedNotification {
        string                       Title { get; }
        string                       Text { get; }
        int                          Id { get; }
        IDictionary<string, string> UserData { get; }
        string                       NotificationProfile { get; }
        int                          BadgeNumber { get; }
    }
}

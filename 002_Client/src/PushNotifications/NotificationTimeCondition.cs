/*
 * Whether a notification time follows an action or is absolute.
 */
namespace Client.PushNotifications {
    public enum NotificationTimeCondition {
        TimeAfterAction,
        AbsoluteTime
    }
}

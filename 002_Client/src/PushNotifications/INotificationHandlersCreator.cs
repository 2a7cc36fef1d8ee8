/*
 * Builds notification handlers, either one from theme settings and an id, or many from overall
 * settings.
 */
namespace Client.PushNotifications {
    public interface INotificationHandlersCreator {
        NotificationHandler  BuildHandler(NotificationThemeSettings settings, int id);
        NotificationHandler[] BuildHandlers(NotificationsSettings settings);
    }
}

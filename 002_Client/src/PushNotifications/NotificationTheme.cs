/*
 * Notification themes, numbered from zero in declared order.
 */
namespace Client.PushNotifications {
    public enum NotificationTheme {
        TournamentFinished,
        DailyNotification,
        LevelUpReward,
        AdvertisementAvailable,
        SpecialOfferAvailable
    }
}

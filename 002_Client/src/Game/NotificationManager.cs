using Client.Game.HUD;

namespace Client.Game
{
    /// <summary>
    /// The game's notices on the HUD: the zone appearing, moving and settling, and the hint to
    /// look for the first chest (shown once the HUD is up, from the next Update).
    /// </summary>
    internal class NotificationManager
    {
        private const float ShowTime = 5f;

        private readonly GameManager gameManager;
        private bool firstChestMessagePending;

        internal NotificationManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        internal void ShowFirstChestMessage()
        {
            firstChestMessagePending = true;
        }

        internal void ZoneDetected()
        {
            Show(HUDView.NotificationType.ZoneDetected, "notificationZoneDetected");
        }

        internal void ZoneMoved()
        {
            Show(HUDView.NotificationType.ZoneMoved, "notificationZoneMoved");
        }

        internal void ZoneMoveComplete()
        {
            Show(HUDView.NotificationType.ZoneMoveComplete, "notificationZoneMoveComplete");
        }

        internal void Update()
        {
            if (firstChestMessagePending && gameManager.HUD != null)
            {
                firstChestMessagePending = false;
                Show(HUDView.NotificationType.Chest, "notificationFirstChest");
            }
        }

        private void Show(HUDView.NotificationType type, string key)
        {
            if (gameManager.HUD != null)
            {
                gameManager.HUD.ShowNotification(type, LocalizationManager.GetLocalizedValue(key), ShowTime);
            }
        }
    }
}

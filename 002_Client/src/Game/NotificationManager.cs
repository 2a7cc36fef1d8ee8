namespace Client.Game
{
    internal class NotificationManager
    {
    }
}

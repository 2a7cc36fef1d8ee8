// Stand-in for UTNotifications.ReceivedNotification (UTNotifications plugin): a notification that
// arrived or was clicked.
using System.Collections.Generic;

namespace UTNotifications
{
    public class ReceivedNotification
    {
        public string title;
        public string text;
        public int id;
        public IDictionary<string, string> userData;
        public string notificationProfile;
        public int badgeNumber;

        public ReceivedNotification(string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
        {
            this.title = title;
            this.text = text;
            this.id = id;
            this.userData = userData;
            this.notificationProfile = notificationProfile;
            this.badgeNumber = badgeNumber;
        }
    }
}

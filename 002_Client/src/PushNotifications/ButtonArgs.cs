/*
 * Notification button data: its text and a string-to-string user data map.
 */
using System.Collections.Generic;

namespace Client.PushNotifications {
    public struct ButtonArgs {
        public string text;
        public Dictionary<string, string> userData;
    }
}

// Part of the UTNotifications stand-in: a posted or scheduled local notification as the Manager
// keeps it.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
    public class Notification
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }

        /// <summary>When a scheduled notification (first) fires; null for a posted one.</summary>
        public DateTime? TriggerTime { get; set; }

        /// <summary>Seconds between repeats; 0 when it does not repeat.</summary>
        public int RepeatIntervalSeconds { get; set; }

        public IDictionary<string, string> UserData { get; set; }
        public string NotificationProfile { get; set; }
        public int BadgeNumber { get; set; }
        public IList<Button> Buttons { get; set; }

        public override string ToString()
        {
            return "#" + Id + " \"" + Title + "\" \"" + Text + "\""
                + (TriggerTime.HasValue ? " at " + TriggerTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : "")
                + (RepeatIntervalSeconds > 0 ? " every " + RepeatIntervalSeconds + "s" : "");
        }
    }
}

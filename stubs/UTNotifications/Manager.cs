// Stand-in for UTNotifications.Manager (UTNotifications plugin): keeps posted and scheduled local
// notifications in memory; nothing is shown and nothing fires by itself. Cancel removes scheduled
// ones, hide removes posted ones, the badge number is kept. There is no push service here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UTNotifications
{
    public class Manager
    {
        private readonly List<Notification> posted = new List<Notification>();
        private readonly List<Notification> scheduled = new List<Notification>();
        private int badge;
        private bool notificationsEnabled = true;
        private bool pushNotificationsEnabled;

        public static Manager Instance { get; private set; } = new Manager();

        public event Action OnInitialized;
        /// <summary>
        /// Nothing in this stub ever raises this event, so no handler runs; the plugin raises it
        /// when a push service hands the device a registration id.
        /// </summary>
        public event Action<string, string> OnSendRegistrationId;
        /// <summary>
        /// Nothing in this stub ever raises this event, not even Receive, so no handler runs; the
        /// plugin raises it when the user taps a notification.
        /// </summary>
        public event Action<ReceivedNotification> OnNotificationClicked;
        public event Action<IList<ReceivedNotification>> OnNotificationsReceived;

        public bool Initialized { get; private set; }

        /// <summary>The scheduled notifications not cancelled, in scheduling order (a copy).</summary>
        public IList<Notification> ScheduledNotifications
        {
            get { return scheduled.ToList(); }
        }

        /// <summary>For tests: a fresh Instance, with no notifications, no badge and no event handlers.</summary>
        public static void Reset()
        {
            Instance = new Manager();
        }

        public bool Initialize(bool willHandleReceivedNotifications, int startId, bool incrementalId)
        {
            Initialized = true;
            Console.WriteLine("[UTNotifications] Initialize");
            OnInitialized?.Invoke();
            return true;
        }

        public void PostLocalNotification(string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber, ICollection<Button> buttons)
        {
            if (!notificationsEnabled)
                return;
            posted.RemoveAll(n => n.Id == id);
            posted.Add(Make(title, text, id, null, 0, userData, notificationProfile, badgeNumber, buttons));
            if (badgeNumber >= 0)
                badge = badgeNumber;
            Console.WriteLine("[UTNotifications] Post " + posted[posted.Count - 1]);
        }

        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber, ICollection<Button> buttons)
        {
            Schedule(DateTime.Now.AddSeconds(triggerInSeconds), 0, title, text, id, userData, notificationProfile, badgeNumber, buttons);
        }

        public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber, ICollection<Button> buttons)
        {
            Schedule(triggerDateTime, 0, title, text, id, userData, notificationProfile, badgeNumber, buttons);
        }

        public void ScheduleNotificationRepeating(int firstTriggerInSeconds, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber, ICollection<Button> buttons)
        {
            Schedule(DateTime.Now.AddSeconds(firstTriggerInSeconds), intervalSeconds, title, text, id, userData, notificationProfile, badgeNumber, buttons);
        }

        public void ScheduleNotificationRepeating(DateTime firstTriggerDateTime, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber, ICollection<Button> buttons)
        {
            Schedule(firstTriggerDateTime, intervalSeconds, title, text, id, userData, notificationProfile, badgeNumber, buttons);
        }

        public void CancelNotification(int id)
        {
            scheduled.RemoveAll(n => n.Id == id);
        }

        public void CancelAllNotifications()
        {
            scheduled.Clear();
        }

        public void HideNotification(int id)
        {
            posted.RemoveAll(n => n.Id == id);
        }

        public void HideAllNotifications()
        {
            posted.Clear();
        }

        public int GetBadge()
        {
            return badge;
        }

        public void SetBadge(int bandgeNumber)
        {
            badge = bandgeNumber;
        }

        /// <summary>The system permission: nothing here forbids notifications.</summary>
        public bool NotificationsAllowed()
        {
            return true;
        }

        public bool NotificationsEnabled()
        {
            return notificationsEnabled;
        }

        /// <summary>While disabled, posting and scheduling are ignored.</summary>
        public void SetNotificationsEnabled(bool enabled)
        {
            notificationsEnabled = enabled;
        }

        public bool PushNotificationsEnabled()
        {
            return pushNotificationsEnabled;
        }

        /// <summary>Keeps the setting and answers it; no push service is contacted.</summary>
        public bool SetPushNotificationsEnabled(bool enable)
        {
            pushNotificationsEnabled = enable;
            return pushNotificationsEnabled;
        }

        /// <summary>For tests: raises OnNotificationsReceived with the given notifications.</summary>
        public void Receive(IList<ReceivedNotification> notifications)
        {
            OnNotificationsReceived?.Invoke(notifications);
        }

        private void Schedule(DateTime triggerTime, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber, ICollection<Button> buttons)
        {
            if (!notificationsEnabled)
                return;
            // Scheduling an id again replaces the pending notification.
            scheduled.RemoveAll(n => n.Id == id);
            scheduled.Add(Make(title, text, id, triggerTime, intervalSeconds, userData, notificationProfile, badgeNumber, buttons));
            Console.WriteLine("[UTNotifications] Schedule " + scheduled[scheduled.Count - 1]);
        }

        private static Notification Make(string title, string text, int id, DateTime? triggerTime, int intervalSeconds, IDictionary<string, string> userData, string notificationProfile, int badgeNumber, ICollection<Button> buttons)
        {
            return new Notification
            {
                Id = id,
                Title = title,
                Text = text,
                TriggerTime = triggerTime,
                RepeatIntervalSeconds = intervalSeconds,
                UserData = userData,
                NotificationProfile = notificationProfile,
                BadgeNumber = badgeNumber,
                Buttons = buttons == null ? new Button[0] : buttons.ToArray()
            };
        }
    }
}

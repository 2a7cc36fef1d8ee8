/*
 * Adapts the UTNotifications Manager singleton to the client's INotificationsManager interface.
 * Every call is forwarded to Manager.Instance, button arguments are converted to the library's
 * Button type, and library notifications are wrapped in ClientUnity ReceivedNotification objects.
 * Initialize must run before any of this class's events can fire, because that is where the class
 * attaches its handlers to the singleton's events. Those handlers translate each library callback
 * and re-raise it through the matching public event, so subscribers never touch UTNotifications
 * types.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UTNotifications;

using btn = Client.PushNotifications.ButtonArgs;

namespace ClientUnity.PushNotifications
{
    public class NotificationsManager : MonoBehaviour, Client.PushNotifications.INotificationsManager
    {
        /// <summary>
        /// Reads straight from the singleton, so it reflects the library's state, not whether
        /// Initialize was called on this instance.
        /// </summary>
        public bool Initialized => Manager.Instance.Initialized;

#pragma warning disable CS0067
        public event Client.PushNotifications.OnInitializedHandler OnInitialized;
        public event Client.PushNotifications.OnSendRegistrationIdHandler OnSendRegistrationId;
        public event Client.PushNotifications.OnNotificationClickedHandler OnNotificationClicked;
        public event Client.PushNotifications.OnNotificationsReceivedHandler OnNotificationsReceived;
#pragma warning restore CS0067

        /// <summary>
        /// Guards the one-time subscription in Initialize. Without it, a second Initialize call
        /// would attach the handlers again and every event would be raised twice.
        /// </summary>
        private bool handlersInited;

        public void CancelAllNotifications()
        {
            Manager.Instance.CancelAllNotifications();
        }

        public void CancelNotification(int id)
        {
            Manager.Instance.CancelNotification(id);
        }

        public int GetBadge()
        {
            return Manager.Instance.GetBadge();
        }

        public void HideAllNotifications()
        {
            Manager.Instance.HideAllNotifications();
        }

        public void HideNotification(int id)
        {
            Manager.Instance.HideNotification(id);
        }

        /// <summary>
        /// Handlers are attached before the library is initialized, so they are in place for its
        /// first callbacks. The boolean result comes straight from Manager.Instance.Initialize.
        /// </summary>
        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            if (!handlersInited)
            {
                Manager.Instance.OnInitialized += HandleInitialized;
                Manager.Instance.OnSendRegistrationId += HandleSendRegistrationId;
                Manager.Instance.OnNotificationClicked += HandleNotificationClicked;
                Manager.Instance.OnNotificationsReceived += HandleNotificationsReceived;
                handlersInited = true;
            }

            return Manager.Instance.Initialize(willHandleReceivedNotifications, startId, incrementalId);
        }

        public bool NotificationsAllowed()
        {
            return Manager.Instance.NotificationsAllowed();
        }

        public bool NotificationsEnabled()
        {
            return Manager.Instance.NotificationsEnabled();
        }

        /// <summary>
        /// The posting and scheduling methods share this shape: every argument passes through
        /// unchanged except buttons, which GetButtons turns into a Button array that is empty when
        /// none are given.
        /// </summary>
        public void PostLocalNotification(string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1, ICollection<btn> buttons = null)
        {
            Manager.Instance.PostLocalNotification(title, text, id, userData, notificationProfile, badgeNumber, GetButtons(buttons));
        }

        public bool PushNotificationsEnabled()
        {
            return Manager.Instance.PushNotificationsEnabled();
        }

        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1, ICollection<btn> buttons = null)
        {
            Manager.Instance.ScheduleNotification(triggerInSeconds, title, text, id, userData, notificationProfile, badgeNumber, GetButtons(buttons));
        }

        public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1, ICollection<btn> buttons = null)
        {
            Manager.Instance.ScheduleNotification(triggerDateTime, title, text, id, userData, notificationProfile, badgeNumber, GetButtons(buttons));
        }

        public void ScheduleNotificationRepeating(int firstTriggerInSeconds, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1, ICollection<btn> buttons = null)
        {
            Manager.Instance.ScheduleNotificationRepeating(firstTriggerInSeconds, intervalSeconds, title, text, id, userData, notificationProfile, badgeNumber, GetButtons(buttons));
        }

        public void ScheduleNotificationRepeating(DateTime firstTriggerDateTime, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1, ICollection<btn> buttons = null)
        {
            Manager.Instance.ScheduleNotificationRepeating(firstTriggerDateTime, intervalSeconds, title, text, id, userData, notificationProfile, badgeNumber, GetButtons(buttons));
        }

        public void SetBadge(int bandgeNumber)
        {
            Manager.Instance.SetBadge(bandgeNumber);
        }

        public void SetNotificationsEnabled(bool enabled)
        {
            Manager.Instance.SetNotificationsEnabled(enabled);
        }

        public bool SetPushNotificationsEnabled(bool enable)
        {
            return Manager.Instance.SetPushNotificationsEnabled(enable);
        }

        /// <summary>
        /// Converts button arguments in enumeration order, so two ButtonArgs give a two-element
        /// array with the first argument's text at index 0. A null collection becomes an empty
        /// array rather than null. The array is sized from Count, so the collection must enumerate
        /// exactly Count items.
        /// </summary>
        private Button[] GetButtons(ICollection<btn> buttonsArgs)
        {
            if (buttonsArgs == null)
            {
                return new Button[0];
            }

            var buttons = new Button[buttonsArgs.Count];
            int i = 0;
            foreach (var args in buttonsArgs)
            {
                buttons[i++] = new Button(args.text, args.userData);
            }

            return buttons;
        }

        private void HandleInitialized()
        {
            OnInitialized?.Invoke();
        }

        private void HandleSendRegistrationId(string providerName, string registrationId)
        {
            OnSendRegistrationId?.Invoke(providerName, registrationId);
        }

        /// <summary>
        /// Wraps the library notification in the client-side type before raising
        /// OnNotificationClicked. Nothing is raised when there are no subscribers.
        /// </summary>
        private void HandleNotificationClicked(UTNotifications.ReceivedNotification notification)
        {
            OnNotificationClicked?.Invoke(new ReceivedNotification(notification));
        }

        /// <summary>
        /// Copies the list position by position into an array of wrappers. An empty list still
        /// raises OnNotificationsReceived, with a zero-length array.
        /// </summary>
        private void HandleNotificationsReceived(IList<UTNotifications.ReceivedNotification> notifications)
        {
            var received = new ReceivedNotification[notifications.Count];
            for (int i = 0; i < notifications.Count; i++)
            {
                received[i] = new ReceivedNotification(notifications[i]);
            }
            OnNotificationsReceived?.Invoke(received);
        }
    }
}

/*
 * Checks that NotificationsManager carries initialization, scheduling and received notifications
 * between its callers and UTNotifications' Manager. Each test resets the engine loop and Manager,
 * adds the component to a new GameObject, and then reads Manager.Instance directly to see what
 * reached it.
 */
using System.Collections.Generic;
using System.Linq;
using Client.PushNotifications;
using ClientUnity.PushNotifications;
using UnityEngine;
using UTNotifications;
using Xunit;

namespace Client.Tests
{
    public class NotificationsManagerTests
    {
        /// <summary>
        /// Resetting both first means no scheduled notification or handler from an earlier test is
        /// left to show up in this one.
        /// </summary>
        private static NotificationsManager CreateManager()
        {
            EngineLoop.Reset();
            Manager.Reset();
            return new GameObject("Notifications").AddComponent<NotificationsManager>();
        }

        [Fact]
        public void InitializeRaisesOnInitializedAndAScheduledNotificationKeepsItsButtons()
        {
            var manager = CreateManager();
            var initialized = 0;
            manager.OnInitialized += () => initialized++;

            // OnInitialized has to fire once during this call.
            Assert.True(manager.Initialize(true, 5, false));
            // The ButtonArgs text is expected to come back as the title of the one button on the
            // only notification Manager holds.
            manager.ScheduleNotification(60, "Daily", "Come back", 1, buttons: new[] { new ButtonArgs { text = "Play", userData = null } });

            Assert.Equal(1, initialized);
            Assert.Equal("Play", Manager.Instance.ScheduledNotifications.Single().Buttons.Single().title);
        }

        [Fact]
        public void ReceivedNotificationsAreRaisedWrapped()
        {
            var manager = CreateManager();
            IList<IReceivedNotification> received = null;
            manager.OnNotificationsReceived += list => received = list;
            manager.Initialize(true);

            // Delivering through Manager.Instance should reach OnNotificationsReceived with each
            // entry wrapped as ClientUnity's ReceivedNotification: the constructor's 3 comes back
            // as Id and its 4 as BadgeNumber.
            Manager.Instance.Receive(new List<UTNotifications.ReceivedNotification>
            {
                new UTNotifications.ReceivedNotification("Title", "Text", 3, new Dictionary<string, string> { { "k", "v" } }, "profile", 4)
            });

            var notification = Assert.IsType<ClientUnity.PushNotifications.ReceivedNotification>(received.Single());
            Assert.Equal(3, notification.Id);
            Assert.Equal("Text", notification.Text);
            Assert.Equal("v", notification.UserData["k"]);
            Assert.Equal(4, notification.BadgeNumber);
        }
    }
}

/*
 * Notification that repeats every 24 hours, starting at the next preferred time of day.
 */
using System;
using System.Collections.Generic;

namespace Client.PushNotifications
{
	public class DailyNotificationHandler : NotificationHandler
	{
		public DailyNotificationHandler(NotificationThemeSettings settings, int id) : base(settings, id) {}

		public override NotificationTheme GetTheme() => NotificationTheme.DailyNotification;

		protected override DateTime GetStartDate()
		{
			return settings.GetStartDate(DateTime.Now);
		}

		/// <summary>
		/// Uses the repeating schedule instead of the base one-shot schedule, passing on the
		/// interval from GetInterval.
		/// </summary>
		protected override void ScheduleMessage(INotificationsManager manager, DateTime startDate, int intervalSeconds, NotificationText texts,
			int id, Dictionary<string, string> userData, string profileName, int badgeNum)
		{
			manager.ScheduleNotificationRepeating(startDate, intervalSeconds, texts.title, texts.text, 
				id, userData, profileName, badgeNum, null);
		}

		protected override int GetInterval()
		{
			var timespan = new TimeSpan(24, 0, 0);
			// 24 hours gives 86400 seconds.
			return (int)timespan.TotalSeconds;
		}
	}
}

/*
 * Base for per-theme notification handlers. Each handler cancels its notification when the app
 * starts or gains focus, and schedules it again on quit or loss of focus. Subclasses supply the
 * theme and start date and may override texts, interval or scheduling. The id links scheduling to
 * cancelling.
 */
using System;
using System.Collections.Generic;

namespace Client.PushNotifications
{
	public abstract class NotificationHandler
	{
		protected NotificationThemeSettings settings;
		private int id;

		public abstract NotificationTheme GetTheme();

		protected abstract DateTime GetStartDate();

		public NotificationHandler(NotificationThemeSettings settings, int id)
		{
			// The virtual GetTheme runs before any subclass constructor body, so overrides must
			// not rely on subclass fields. Settings for another theme throw.
			if(GetTheme() != settings.GetTheme())
				throw new System.ArgumentException("Invalid notification theme, " + GetTheme().ToString() + " is required!");
			this.settings = settings;
			this.id = id;
		}

		public virtual void HandleApplicationStart(INotificationsManager manager)
		{
			manager.CancelNotification(GetId());
		}

		public virtual void HandleApplicationQuit(INotificationsManager manager)
		{
			var texts = GetTexts();
			var id = GetId();
			var userData = GetUserData();
			var profileName = GetProfileName();
			// Start dates that go through settings.GetStartDate depend on the static day window
			// set by PushNotifications.
			var startDate = GetStartDate();
			var badgeNum = GetBadgeNum();
			var interval = GetInterval();

			ScheduleMessage(manager, startDate, interval, texts, id, userData, profileName, badgeNum);
		}

		public virtual void HandleApplicationFocus(INotificationsManager manager, bool active)
		{
			if(active)
				HandleApplicationStart(manager);
			else
				HandleApplicationQuit(manager);
		}

		public int GetId()
		{
			return id;
		}

		protected virtual NotificationText GetTexts()
		{
			return settings.GetTexts();
		}

		protected virtual Dictionary<string, string> GetUserData()
		{
			return settings.GetUserData();
		}

		protected virtual string GetProfileName()
		{
			return settings.GetProfileName();
		}

		protected virtual int GetBadgeNum()
		{
			return 0;
		}

		protected virtual int GetInterval()
		{
			// -1 means no repeat; the base ScheduleMessage ignores the interval.
			return -1;
		}

		protected virtual void ScheduleMessage(INotificationsManager manager, DateTime startDate, int intervalSeconds, NotificationText texts, 
			int id, Dictionary<string, string> userData, string profileName, int badgeNum)
		{
			// Schedules a one-shot notification; intervalSeconds is not used here.
			manager.ScheduleNotification(startDate, texts.title, texts.text, id, userData, profileName, badgeNum, null);
		}
	}
}

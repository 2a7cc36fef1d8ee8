/*
 * Notifies when the current weekly event ends, or right away at the preferred time when a past
 * event has a reward.
 */
using Client.Network;
using System;

namespace Client.PushNotifications
{
	public class TournamentNotificationHandler : NotificationHandler
	{
		private Profile localProfile;
		public TournamentNotificationHandler(Profile profile, NotificationThemeSettings settings, int id) : base(settings, id)
		{
			localProfile = profile;
		}

		public override NotificationTheme GetTheme() => NotificationTheme.TournamentFinished;

		public override void HandleApplicationQuit(INotificationsManager manager)
		{
			// Nothing is scheduled when there is no pending reward and no current event, which id
			// 0 marks.
			if(!localProfile.lastWeeklyEventInfo.reward && localProfile.curWeeklyEventInfo.id == 0)
				return;

			base.HandleApplicationQuit(manager);
		}

		protected override DateTime GetStartDate()
		{
			if(localProfile.lastWeeklyEventInfo.reward || settings.IsTest)
				return settings.GetStartDate(DateTime.Now);

			var utcNow = DateTime.UtcNow;
			var localNow = DateTime.Now;
			var utcToLocalOffset = localNow - utcNow;

			// endTime is read as Unix epoch milliseconds and shifted from UTC to local time. For
			// example, 86400000 gives 1970-01-02 00:00 before the shift.
			return new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds(localProfile.curWeeklyEventInfo.endTime) + utcToLocalOffset;
		}
	}
}

/*
 * Notifies about unclaimed level rewards and schedules only when the profile holds at least one.
 */
using Client.Network;
using System;

namespace Client.PushNotifications
{
	public class LevelRewardNotificationHandler : NotificationHandler
	{

		Profile profile;
		
		public LevelRewardNotificationHandler(Profile profile, NotificationThemeSettings settings, int id) : base(settings, id)
		{
			this.profile = profile;
		}

		public override NotificationTheme GetTheme() => NotificationTheme.LevelUpReward;

		public override void HandleApplicationQuit(INotificationsManager manager)
		{
			// A null profile or an empty reward list means there is nothing to claim, so nothing
			// is scheduled.
			if(profile == null || profile.levelInfo.availableLevelRewards == null 
				|| profile.levelInfo.availableLevelRewards.Length == 0)
				return;

			base.HandleApplicationQuit(manager);
		}

		protected override DateTime GetStartDate()
		{
			return settings.GetStartDate(DateTime.Now);
		}
	}
}

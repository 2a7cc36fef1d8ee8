/*
 * Maps each theme's settings to the matching handler subclass and hands over the profile or ad
 * manager that the handler needs. Handler ids are the settings indices, so an id stays the same as
 * long as the settings order does.
 */
using Client.Network;
using Client.MainMenu;
using Client.MainMenu.UI;
using System;

namespace Client.PushNotifications
{
	public class NotificationHandlersCreator : INotificationHandlersCreator
	{
		private Profile profile;
		/// <summary>
		/// One ad manager, shared by every advertisement handler built here, that reads the shop's
		/// ad availability time.
		/// </summary>
		private IAdvertisementManager adsManager = new AdsManager();

		public NotificationHandlersCreator(Profile profile)
		{
			this.profile = profile;
		}

		public NotificationHandler BuildHandler(NotificationThemeSettings settings, int id)
		{
			switch(settings.GetTheme())
			{
				case NotificationTheme.DailyNotification:
					return new DailyNotificationHandler(settings, id);
				case NotificationTheme.LevelUpReward:
					return new LevelRewardNotificationHandler(profile, settings, id);
				case NotificationTheme.TournamentFinished:
					return new TournamentNotificationHandler(profile, settings, id);
				case NotificationTheme.AdvertisementAvailable:
					return new AdvertisementNotificationHandler(adsManager, settings, id);
				case NotificationTheme.SpecialOfferAvailable:
					return new SpecialOfferNotificationHandler(settings, id);
			}
			// Reached for any theme without a case.
			throw new ArgumentException("Unsupported notification theme: " + settings.GetTheme());
		}

		public NotificationHandler[] BuildHandlers(NotificationsSettings settings)
		{
			// Builds one handler per settings entry, in order. An unsupported theme throws and
			// stops the whole build.
			var handlers = new NotificationHandler[settings.Count];
			for(int i = 0; i < settings.Count; ++i)
			{
				handlers[i] = BuildHandler(settings.GetThemeSettings(i), i);
			}
			return handlers;
		}

		private class AdsManager : IAdvertisementManager
		{
			public DateTime GetAdAvailableTimeUtc()
			{
				return Shop.GetAdAvailableTime();
			}
		}
	}
}

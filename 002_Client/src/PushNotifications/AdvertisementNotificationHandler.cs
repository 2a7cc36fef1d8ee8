/*
 * Schedules a notification for when the next ad becomes available, based on the UTC time reported
 * by an IAdvertisementManager.
 */
using UnityEngine;
using System;
using Client.MainMenu;

namespace Client.PushNotifications
{
	public class AdvertisementNotificationHandler : NotificationHandler
	{
		IAdvertisementManager advertisementManager;
		public AdvertisementNotificationHandler(IAdvertisementManager adsManager, NotificationThemeSettings settings, int id) : base(settings, id)
		{
			advertisementManager = adsManager;
		}

		public override NotificationTheme GetTheme() => NotificationTheme.AdvertisementAvailable;

		public override void HandleApplicationQuit(INotificationsManager manager)
		{
			// Skips scheduling when an ad is already available, unless the settings are in test
			// mode.
			if(!settings.IsTest && DateTime.UtcNow > advertisementManager.GetAdAvailableTimeUtc())
				return;

			base.HandleApplicationQuit(manager);
		}

		protected override DateTime GetStartDate()
		{
			DateTime utcNow = DateTime.UtcNow;
			DateTime localNow = DateTime.Now;
			// The local-minus-UTC offset converts the ad time into the local clock that
			// settings.GetStartDate works in. For example, UTC+3 adds three hours.
			TimeSpan utcToLocalOffset = localNow - utcNow;

			DateTime adAvailableTimeUtc = advertisementManager.GetAdAvailableTimeUtc();
			var adAvailableTimeLocal = adAvailableTimeUtc + utcToLocalOffset;
			return settings.GetStartDate(adAvailableTimeLocal);
		}
	}
}

/*
 * Reminds the player about the special offer during the last 72 hours of a 7-day window that
 * starts at player creation, and only while the offer is available and not yet bought.
 */
using Client.MainMenu;
using System;

namespace Client.PushNotifications
{
	public class SpecialOfferNotificationHandler : NotificationHandler
	{
		public SpecialOfferNotificationHandler(NotificationThemeSettings settings, int id) : base(settings, id) {}

		public override NotificationTheme GetTheme() => NotificationTheme.SpecialOfferAvailable;

		public override void HandleApplicationQuit(INotificationsManager manager)
		{
			if(!MainMenuManager.IsSpecialOfferAvailable)
				return;

			if(MainMenuManager.IsSpecialOfferPurchased)
				return;

			// Example: created 5 days ago leaves 48h, which passes. Created 3 days ago leaves 96h
			// and is skipped. An expired window is skipped outside test mode.
			var timeSpan = MainMenuManager.playerCreationTime + TimeSpan.FromDays(7) - DateTime.Now;
			
			if(!settings.IsTest && timeSpan.TotalHours <= 0)
				return;

			if(timeSpan.TotalHours > 72)
				return;

			base.HandleApplicationQuit(manager);

		}

		protected override NotificationText GetTexts()
		{
			var text = base.GetTexts();
			var timeSpan = MainMenuManager.playerCreationTime + TimeSpan.FromDays(7) - DateTime.Now;
			// With less than 24h left, the body switches to a separate localized text while the
			// title stays the same.
			if(timeSpan.TotalHours < 24)
				text.text = LocalizationManager.GetLocalizedValue("SpecialOfferNotificationText2");
			return text;
		}

		protected override DateTime GetStartDate()
		{
			return settings.GetStartDate(DateTime.Now);
		}
	}
}

/*
 * Unity component that wires the notification system together. Initialize builds the handlers from
 * the serialized settings and cancels their pending notifications. Application quit and focus
 * events then let each handler reschedule or cancel. Until Initialize runs, handlers is empty, so
 * those events do nothing.
 */
using UnityEngine;
using System;
using System.IO;

namespace Client.PushNotifications
{
	public class PushNotifications : MonoBehaviour
	{
		[SerializeField] private NotificationsSettings settings;

		private NotificationHandler[] handlers = new NotificationHandler[0];

		private INotificationsManager manager;
		private INotificationHandlersCreator handlersBuilder;

		public void Initialize(INotificationsManager manager, INotificationHandlersCreator handlersBuilder)
		{
			// Both dependencies are required; passing null throws before anything is initialized.
			this.manager = manager ?? throw new NullReferenceException("manager == null!");
			this.handlersBuilder = handlersBuilder ?? throw new NullReferenceException("handlersBuilder == null!");

			manager.Initialize(true, 0, false);
			// Clears cached notification images so they are regenerated from the current textures.
			if(Directory.Exists(NotificationThemeSettings.GetImagesFolderPath()))
				Directory.Delete(NotificationThemeSettings.GetImagesFolderPath(), true);

			handlers = handlersBuilder.BuildHandlers(settings);

			// The day window statics are set before any handler schedules, because GetStartDate
			// reads them.
			NotificationThemeSettings.StartOfTheDayTime = settings.GetStartOfTheDayTime();
			NotificationThemeSettings.EndOfTheDayTime = settings.GetEndOfTheDayTime();

			foreach(var handler in handlers)
				handler.HandleApplicationStart(manager);
		}

		public void ResetSettingsForTest()
		{
			settings.ResetSettingsForTest();
		}

		#region Events
		private void OnApplicationQuit()
		{
			foreach(var handler in handlers)
				handler.HandleApplicationQuit(manager);
		}

		private void OnApplicationFocus(bool active)
		{
			foreach(var handler in handlers)
				handler.HandleApplicationFocus(manager, active);
		}
		#endregion
	}
}

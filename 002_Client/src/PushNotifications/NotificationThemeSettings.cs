/*
 * Inspector-edited settings for one notification theme: profile name, image, candidate text keys
 * and preferred time. GetStartDate turns a base time into a send time inside the day window held
 * in the static StartOfTheDayTime and EndOfTheDayTime, which PushNotifications sets. GetUserData
 * writes the image as a PNG under persistent data and returns its file URL for the notification.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Client.PushNotifications
{
	[Serializable]
	public class NotificationThemeSettings
	{
		[SerializeField] private NotificationTheme theme;
		[Header("Edit->ProjectSettings->UTNotifications->NotificationProfiles")]
		[SerializeField] private string profileName;
		[Header("<= 450 px width, aspect ratio 2/1")]
		[SerializeField] private Texture2D image;
		[SerializeField] private NotificationText[] localizationKeys;
		[SerializeField] private Time preferredTime;
		[SerializeField] private int minsOffsetForTest;

		public bool IsTest { get; private set; }

		public static Time StartOfTheDayTime { get; set; }

		public static Time EndOfTheDayTime { get; set; }

		public NotificationTheme GetTheme()
		{
			return theme;
		}

		public string GetProfileName()
		{
			return profileName;
		}

		public DateTime GetStartDate(DateTime minAvailableDate)
		{
			var startDate = minAvailableDate;
			// Only hours and minutes take part in the comparisons; the results drop seconds.
			Time now = new Time { hour = minAvailableDate.Hour, minute = minAvailableDate.Minute };
			Time preferred = preferredTime;
			// With TimeAfterAction, the preferred time is an offset added to the base time and
			// then moved into the day window. Otherwise it is a clock time on the same day or the
			// next.
			if(preferred.condition == NotificationTimeCondition.TimeAfterAction)
			{
				startDate = startDate.AddHours(preferred.hour).AddMinutes(preferred.minute);
				now.hour = startDate.Hour;
				now.minute = startDate.Minute;

				// With a 09:00-21:00 window, 20:30 plus 2h gives 22:30, which is past the end, so
				// the result becomes 09:00 the next day. A result of 07:00 moves to 09:00 the same
				// day.
				if(now > EndOfTheDayTime)
				{
					startDate = startDate.AddDays(1d);
					startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, StartOfTheDayTime.hour, StartOfTheDayTime.minute, 0);
				}
				else if(now < StartOfTheDayTime)
				{
					startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, StartOfTheDayTime.hour, StartOfTheDayTime.minute, 0);
				}
				return startDate;
			}

			// An absolute time outside the window falls back to the start of the day.
			if(preferred < StartOfTheDayTime || preferred > EndOfTheDayTime)
				preferred = StartOfTheDayTime;

			// Example: at 18:00 a preferred time of 10:00 gives 10:00 tomorrow. An equal time
			// stays today, because > is strict.
			if(now > preferred)
				startDate = startDate.AddDays(1d);
			startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, preferred.hour, preferred.minute, 0);
			return startDate;
		}

		public NotificationText GetTexts()
		{
			NotificationText text;
			text = new NotificationText();

			// Without keys, both title and text keep their default values.
			if(localizationKeys == null || localizationKeys.Length == 0)
				return text;

			// Picks one text pair at random on each call. The int Range excludes its upper bound,
			// so every entry can be chosen.
			var key = localizationKeys[UnityEngine.Random.Range(0, localizationKeys.Length)];

			text.text = LocalizationManager.GetLocalizedValue(key.text);
			text.title = LocalizationManager.GetLocalizedValue(key.title);
			return text;
		}

		public Dictionary<string, string> GetUserData()
		{
			var data = new Dictionary<string, string>();
			if(TryPrepareImage(image))
				data.Add("image_url", GetImagePath(image, true));

			return data;
		}

		public static string GetImagesFolderPath()
		{
			return Application.persistentDataPath + "/PushNotifications/Images/";
		}

		/// <summary>
		/// For TimeAfterAction, the offset's hours and minutes become the preferred time; for
		/// example, 90 minutes gives 1:30. For AbsoluteTime, the preferred time becomes now plus
		/// that many minutes. TimeSpan.Hours drops whole days, so 1500 minutes gives 1:00.
		/// </summary>
		public void ResetValuesForTest()
		{
			IsTest = true;
			var condition = preferredTime.condition;
			if(condition == NotificationTimeCondition.TimeAfterAction)
			{
				var offset = TimeSpan.FromMinutes(minsOffsetForTest);
				preferredTime.hour = offset.Hours;
				preferredTime.minute = offset.Minutes;
			}
			else if(condition == NotificationTimeCondition.AbsoluteTime)
			{
				var time = DateTime.Now.AddMinutes(minsOffsetForTest);
				preferredTime.hour = time.Hour;
				preferredTime.minute = time.Minute;
			}
		}

		private bool TryPrepareImage(Texture2D texture)
		{
			if(!texture)
				return false;
			var path = GetImagePath(texture, false);
			var folder = GetImagesFolderPath();
			// The PNG is written only when missing. PushNotifications deletes the folder at
			// startup, so the files are recreated each session.
			if(!File.Exists(path))
			{
				var bytes = texture.EncodeToPNG();
				Directory.CreateDirectory(folder);
				File.WriteAllBytes(path, bytes);
			}
			return true;
		}

		private string GetImagePath(Texture2D texture, bool asFileUrl)
		{
			var urlPrefix = asFileUrl ? "file:///" : string.Empty;
			return string.Format("{0}{1}{2}.png", urlPrefix, GetImagesFolderPath(), texture.GetHashCode().ToString());
		}
	}
}

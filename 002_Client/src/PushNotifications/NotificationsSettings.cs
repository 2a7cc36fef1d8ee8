/*
 * Serializable root of the notification settings: the day window and one settings entry per theme.
 * Also defines the Time struct used for hour-and-minute comparison.
 */
using System;
using UnityEngine;

namespace Client.PushNotifications
{
	[Serializable]
	public class NotificationsSettings
	{
		[SerializeField] private Time startOfTheDayTime;
		[SerializeField] private Time endOfTheDayTime;

		[SerializeField] private NotificationThemeSettings[] themeSettings;

		public Time GetStartOfTheDayTime()
		{
			return startOfTheDayTime;
		}

		public Time GetEndOfTheDayTime()
		{
			// An end earlier than the start collapses the window to the start time.
			if(endOfTheDayTime < startOfTheDayTime)
				return startOfTheDayTime;
			return endOfTheDayTime;
		}

		public int Count
		{
			get { return themeSettings.Length; }
		}

		public NotificationThemeSettings GetThemeSettings(int index)
		{
			if(index < 0 || index >= themeSettings.Length)
			{
				Debug.LogWarning("Index out of range");
				// An out-of-range index logs a warning and returns fresh default settings instead
				// of throwing.
				return new NotificationThemeSettings();
			}
			return themeSettings[index];
		}

		public void ResetSettingsForTest()
		{
			for(int i = 0; i < themeSettings.Length; ++i)
				themeSettings[i].ResetValuesForTest();
		}
	}

	[Serializable]
	public struct Time
	{
		public NotificationTimeCondition condition;
		[Range(0, 23)] public int hour;
		[Range(0, 59)] public int minute; 

		/// <summary>
		/// Compares the hour, then the minute, and ignores condition. Equal times are neither less
		/// than nor greater than each other.
		/// </summary>
		public static bool operator >(Time time1, Time time2)
		{
			return time1.hour > time2.hour || (time1.hour == time2.hour && time1.minute > time2.minute);
		}

		public static bool operator <(Time time1, Time time2)
		{
			return time1.hour < time2.hour || (time1.hour == time2.hour && time1.minute < time2.minute);
		}
	}
}

/*
 * Runs Example.Program.Run for a whole launch inside a FreshStart and checks what it leaves
 * behind. That covers the launch counter in PlayerPrefs and Main, the session log, the error event
 * sent to DevToDev analytics, Main's state and the notifications scheduled on quit. A saved launch
 * count, an old log and an old level-reward notification are set up first, so the run's effect on
 * each can be seen.
 */
using System;
using System.IO;
using System.Linq;
using Client.UI;
using UnityEngine;
using UTNotifications;
using Xunit;
using DevToDevSdk = DevToDev.Analytics;

namespace Client.Tests
{
    public class StartTests
    {
        private const int DailyId = 0, LevelRewardId = 1;

        [Fact]
        public void TheStartCountsTheLaunchLogsTheSessionAndSchedulesOnQuit()
        {
            using (var start = new FreshStart())
            {
                PlayerPrefs.SetInt("CurrentAppLaunch", 4);
                PlayerPrefs.Save();
                string sessionLog = Path.Combine(start.Folder, "SessionLog.txt");
                // The run must replace this log rather than append to it.
                File.WriteAllText(sessionLog, "last session\r\n");
                // The start must cancel this notification, and it must not come back on quit.
                Manager.Instance.ScheduleNotification(3600, "old", "old", LevelRewardId, null, null, 0, null);

                // Taken before the run, so the daily trigger can be checked to fall within a day
                // after it.
                DateTime before = DateTime.Now;
                Example.Program.Run(5);

                Assert.Equal(5, Main.CurrentAppLaunch);
                Assert.Equal(5, PlayerPrefs.GetInt("CurrentAppLaunch"));

                // The loading screen's canvas is not here: the exception is logged, sent to the lobby's
                // analytics, and the error window pauses Main in LoadingMainMenu.
                string log = File.ReadAllText(sessionLog);
                Assert.DoesNotContain("last session", log);
                Assert.Contains("Exception ArgumentException: The Object you want to instantiate is null.", log);
                Assert.Contains("Warning Error window prefab not found", log);
                // Exactly one custom Error event is expected, and its stackTrace names where the
                // failure happened.
                var error = DevToDevSdk.LoggedEvents.Single(e => e.Kind == "CustomEvent" && e.Name == "Error");
                Assert.Contains("LoadingScreenManager.Show", (string)error.Values["stackTrace"]);
                Assert.True(ErrorWindow.Enabled);
                Assert.Equal(Main.State.LoadingMainMenu, Main.CurrentState);

                // Cancelled on start; the guest has no level reward, so nothing is scheduled again.
                var scheduled = Manager.Instance.ScheduledNotifications;
                Assert.DoesNotContain(scheduled, n => n.Id == LevelRewardId);
                var daily = scheduled.Single(n => n.Id == DailyId);
                Assert.Equal(LocalizationManager.GetLocalizedValue("push_daily_title"), daily.Title);
                Assert.Equal(86400, daily.RepeatIntervalSeconds);
                // The daily notification repeats every 86400 seconds at 19:00 local time, at its
                // next occurrence within a day.
                Assert.Equal(new TimeSpan(19, 0, 0), daily.TriggerTime.Value.TimeOfDay);
                Assert.InRange(daily.TriggerTime.Value - before, TimeSpan.Zero, TimeSpan.FromDays(1));
            }
        }
    }
}

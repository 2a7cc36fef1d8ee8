using System;
using System.Linq;
using Client.Lobby;
using Client.MainMenu;
using Client.Network;
using Client.PushNotifications;
using ClientUnity.PushNotifications;
using UnityEngine;
using UTNotifications;
using Xunit;

namespace Client.Tests
{
    public class PushNotificationsTests
    {
        private const int DailyId = 1, LevelId = 2, TournamentId = 3, AdsId = 4;

        // The themes as a scene would fill PushNotifications' settings: daily at 10:30, the level
        // reward 2 h after leaving, the tournament 1 h after, the ad at its own time.
        private const string SettingsJson = @"{ ""settings"": {
            ""startOfTheDayTime"": { ""hour"": 0, ""minute"": 0 },
            ""endOfTheDayTime"": { ""hour"": 23, ""minute"": 59 },
            ""themeSettings"": [
              { ""theme"": 1, ""profileName"": ""daily"", ""localizationKeys"": [ { ""title"": ""dailyTitle"", ""text"": ""dailyText"" } ],
                ""preferredTime"": { ""condition"": 1, ""hour"": 10, ""minute"": 30 } },
              { ""theme"": 2, ""preferredTime"": { ""condition"": 0, ""hour"": 2, ""minute"": 0 } },
              { ""theme"": 0, ""preferredTime"": { ""condition"": 0, ""hour"": 1, ""minute"": 0 } },
              { ""theme"": 3, ""preferredTime"": { ""condition"": 0, ""hour"": 0, ""minute"": 0 } }
            ] } }";

        private class AdsManager : IAdvertisementManager
        {
            public DateTime AvailableUtc;
            public DateTime GetAdAvailableTimeUtc() { return AvailableUtc; }
        }

        // Builds the handlers the program builds, one per theme, with ids in settings order.
        private class HandlersCreator : INotificationHandlersCreator
        {
            private readonly Profile profile;
            private readonly IAdvertisementManager ads;

            public HandlersCreator(Profile profile, IAdvertisementManager ads)
            {
                this.profile = profile;
                this.ads = ads;
            }

            public NotificationHandler BuildHandler(NotificationThemeSettings settings, int id)
            {
                switch (settings.GetTheme())
                {
                    case NotificationTheme.DailyNotification: return new DailyNotificationHandler(settings, id);
                    case NotificationTheme.LevelUpReward: return new LevelRewardNotificationHandler(profile, settings, id);
                    case NotificationTheme.TournamentFinished: return new TournamentNotificationHandler(profile, settings, id);
                    case NotificationTheme.AdvertisementAvailable: return new AdvertisementNotificationHandler(ads, settings, id);
                }
                return null;
            }

            public NotificationHandler[] BuildHandlers(NotificationsSettings settings)
            {
                return Enumerable.Range(0, settings.Count).Select(i => BuildHandler(settings.GetThemeSettings(i), i + 1)).ToArray();
            }
        }

        private static Profile ProfileWithRewards()
        {
            var profile = new Profile();
            profile.levelInfo.availableLevelRewards = new ushort[] { 2 };
            profile.lastWeeklyEventInfo.reward = true;
            return profile;
        }

        private static void Start(Profile profile, AdsManager ads)
        {
            EngineLoop.Reset();
            Manager.Reset();
            LocalizationManager.Init();
            var root = new GameObject("Main");
            var manager = root.AddComponent<NotificationsManager>();
            var push = root.AddComponent<Client.PushNotifications.PushNotifications>();
            JsonUtility.FromJsonOverwrite(SettingsJson, push);
            push.Initialize(manager, new HandlersCreator(profile, ads));
        }

        private static UTNotifications.Notification Scheduled(int id)
        {
            return Manager.Instance.ScheduledNotifications.SingleOrDefault(n => n.Id == id);
        }

        [Fact]
        public void StartCancelsAndQuitSchedulesEachThemeAtItsTime()
        {
            var ads = new AdsManager { AvailableUtc = DateTime.UtcNow.AddHours(3) };
            EngineLoop.Reset();
            Manager.Reset();
            Manager.Instance.ScheduleNotification(60, "old", "old", DailyId, null, null, 0, null);
            Start(ProfileWithRewards(), ads);
            Assert.Null(Scheduled(DailyId));

            DateTime before = DateTime.Now;
            EngineLoop.Quit();

            var daily = Scheduled(DailyId);
            Assert.Equal(86400, daily.RepeatIntervalSeconds);
            Assert.Equal("dailyTitle", daily.Title);
            Assert.Equal("daily", daily.NotificationProfile);
            Assert.Equal(10, daily.TriggerTime.Value.Hour);
            Assert.Equal(30, daily.TriggerTime.Value.Minute);
            Assert.InRange(daily.TriggerTime.Value - before, TimeSpan.Zero, TimeSpan.FromDays(1));

            Assert.InRange(Scheduled(LevelId).TriggerTime.Value - before, TimeSpan.FromMinutes(119), TimeSpan.FromMinutes(121));
            Assert.InRange(Scheduled(TournamentId).TriggerTime.Value - before, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(61));
            Assert.InRange(Scheduled(AdsId).TriggerTime.Value - before, TimeSpan.FromMinutes(179), TimeSpan.FromMinutes(181));
        }

        [Fact]
        public void FocusLossSchedulesAndFocusCancels()
        {
            Start(ProfileWithRewards(), new AdsManager { AvailableUtc = DateTime.UtcNow.AddHours(1) });

            EngineLoop.SetFocus(false);
            Assert.Equal(4, Manager.Instance.ScheduledNotifications.Count);

            EngineLoop.SetFocus(true);
            Assert.Empty(Manager.Instance.ScheduledNotifications);
        }

        [Fact]
        public void NothingPendingSchedulesOnlyTheDailyNotification()
        {
            // No level reward, no tournament, and the ad is already available.
            Start(new Profile(), new AdsManager { AvailableUtc = DateTime.UtcNow.AddHours(-1) });

            EngineLoop.Quit();

            Assert.Equal(DailyId, Manager.Instance.ScheduledNotifications.Single().Id);
        }

        [Fact]
        public void RunningTournamentIsScheduledAtItsEnd()
        {
            var profile = new Profile();
            DateTime endUtc = DateTime.UtcNow.AddHours(5);
            profile.curWeeklyEventInfo.id = 7;
            profile.curWeeklyEventInfo.endTime = (long)(endUtc - new DateTime(1970, 1, 1)).TotalMilliseconds;
            Start(profile, new AdsManager());

            EngineLoop.Quit();

            Assert.InRange(Scheduled(TournamentId).TriggerTime.Value - endUtc.ToLocalTime(), TimeSpan.FromSeconds(-1), TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void HandlerRefusesSettingsOfAnotherTheme()
        {
            var settings = JsonUtility.FromJson<NotificationThemeSettings>(@"{ ""theme"": 2 }");

            Assert.Throws<ArgumentException>(() => new DailyNotificationHandler(settings, 1));
        }
    }
}

/*
 * Runs PushNotifications with NotificationHandlersCreator against UTNotifications' Manager and
 * checks which notification each theme schedules, and when. Start fills the component from JSON
 * settings and wires the handlers for a given Profile. The ad's timing comes from PlayerPrefs, the
 * special offer from MainMenuManager's statics, and level and tournament rewards from the Profile.
 * Each test runs inside a FreshStart and triggers scheduling through EngineLoop.Quit or a focus
 * change. It then reads the outcome from Manager.Instance.ScheduledNotifications by theme id.
 */
using System;
using System.Linq;
using Client.MainMenu;
using Client.MainMenu.UI;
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
        // The program's NotificationHandlersCreator numbers the handlers by their place in the settings.
        private const int DailyId = 0, LevelId = 1, TournamentId = 2, AdsId = 3, OfferId = 4;

        // The themes as a scene would fill PushNotifications' settings: daily at 10:30, the level
        // reward 2 h after leaving, the tournament 1 h after, the ad at its own time, the special
        // offer 30 min after.
        private const string SettingsJson = @"{ ""settings"": {
            ""startOfTheDayTime"": { ""hour"": 0, ""minute"": 0 },
            ""endOfTheDayTime"": { ""hour"": 23, ""minute"": 59 },
            ""themeSettings"": [
              { ""theme"": 1, ""profileName"": ""daily"", ""localizationKeys"": [ { ""title"": ""dailyTitle"", ""text"": ""dailyText"" } ],
                ""preferredTime"": { ""condition"": 1, ""hour"": 10, ""minute"": 30 } },
              { ""theme"": 2, ""preferredTime"": { ""condition"": 0, ""hour"": 2, ""minute"": 0 } },
              { ""theme"": 0, ""preferredTime"": { ""condition"": 0, ""hour"": 1, ""minute"": 0 } },
              { ""theme"": 3, ""preferredTime"": { ""condition"": 0, ""hour"": 0, ""minute"": 0 } },
              { ""theme"": 4, ""preferredTime"": { ""condition"": 0, ""hour"": 0, ""minute"": 30 } }
            ] } }";

        private static Profile ProfileWithRewards()
        {
            var profile = new Profile();
            // A pending level reward and an unclaimed weekly event reward; without these the level
            // and tournament handlers schedule nothing, as the test where nothing is pending
            // shows.
            profile.levelInfo.availableLevelRewards = new ushort[] { 2 };
            profile.lastWeeklyEventInfo.reward = true;
            return profile;
        }

        /// <summary>
        /// The shop reads the last rewarded ad's time from PlayerPrefs; the next one is available
        /// AdvertisementReceiveDelay later.
        /// </summary>
        private static void AdAvailableIn(TimeSpan fromNow)
        {
            // The stored time is the availability time minus the delay, so the shop, adding the
            // delay back, arrives at now + fromNow. It is written as ToBinary text, the form the
            // shop reads.
            PlayerPrefs.SetString(Shop.AdvertisementLastReceiveDateTimeKey, (DateTime.UtcNow + fromNow - Shop.AdvertisementReceiveDelay).ToBinary().ToString());
        }

        /// <summary>
        /// The special offer lasts 7 days from the player's creation.
        /// </summary>
        private static void OfferEndsIn(TimeSpan fromNow)
        {
            MainMenuManager.IsSpecialOfferAvailable = true;
            MainMenuManager.IsSpecialOfferPurchased = false;
            // Creation plus 7 days lands at now + fromNow; for 48 h the player was created 5 days
            // ago. This uses local time, unlike the ad's UTC.
            MainMenuManager.playerCreationTime = DateTime.Now + fromNow - TimeSpan.FromDays(7);
        }

        private static void Start(string settingsJson, Profile profile)
        {
            LocalizationManager.Init();
            var root = new GameObject("Main");
            var manager = root.AddComponent<NotificationsManager>();
            var push = root.AddComponent<Client.PushNotifications.PushNotifications>();
            // Overwrites the serialized fields of the existing component, the way a scene's saved
            // values would fill them.
            JsonUtility.FromJsonOverwrite(settingsJson, push);
            push.Initialize(manager, new NotificationHandlersCreator(profile));
        }

        private static UTNotifications.Notification Scheduled(int id)
        {
            // Null when nothing has this id; throws if two notifications share it.
            return Manager.Instance.ScheduledNotifications.SingleOrDefault(n => n.Id == id);
        }

        [Fact]
        public void StartCancelsAndQuitSchedulesEachThemeAtItsTime()
        {
            using (new FreshStart())
            {
                AdAvailableIn(TimeSpan.FromHours(3));
                OfferEndsIn(TimeSpan.FromHours(48));
                foreach (int id in new[] { DailyId, LevelId, TournamentId, AdsId, OfferId })
                {
                    // One old notification per theme id; starting must cancel every one of them.
                    Manager.Instance.ScheduleNotification(60, "old", "old", id, null, null, 0, null);
                }
                Start(SettingsJson, ProfileWithRewards());
                Assert.Empty(Manager.Instance.ScheduledNotifications);

                // Taken before quitting, so each trigger is measured from a moment no later than
                // its scheduling; the one-minute margins absorb the difference.
                DateTime before = DateTime.Now;
                EngineLoop.Quit();

                var daily = Scheduled(DailyId);
                // 86400 seconds makes the daily notification repeat once a day.
                Assert.Equal(86400, daily.RepeatIntervalSeconds);
                Assert.Equal("dailyTitle", daily.Title);
                Assert.Equal("daily", daily.NotificationProfile);
                // The daily theme's preferred time, 10:30 local, at its next occurrence within one
                // day.
                Assert.Equal(new TimeSpan(10, 30, 0), daily.TriggerTime.Value.TimeOfDay);
                Assert.InRange(daily.TriggerTime.Value - before, TimeSpan.Zero, TimeSpan.FromDays(1));

                Assert.InRange(Scheduled(LevelId).TriggerTime.Value - before, TimeSpan.FromMinutes(119), TimeSpan.FromMinutes(121));
                Assert.InRange(Scheduled(TournamentId).TriggerTime.Value - before, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(61));
                // Three hours comes from the ad's availability set above, not from the 0:00 in its
                // settings; the offer fires at its 30 minutes although it ends in 48 h.
                Assert.InRange(Scheduled(AdsId).TriggerTime.Value - before, TimeSpan.FromMinutes(179), TimeSpan.FromMinutes(181));
                Assert.InRange(Scheduled(OfferId).TriggerTime.Value - before, TimeSpan.FromMinutes(29), TimeSpan.FromMinutes(31));
            }
        }

        [Fact]
        public void FocusLossSchedulesAndFocusCancels()
        {
            using (new FreshStart())
            {
                AdAvailableIn(TimeSpan.FromHours(1));
                OfferEndsIn(TimeSpan.FromHours(48));
                Start(SettingsJson, ProfileWithRewards());

                EngineLoop.SetFocus(false);
                // All five themes are pending here: both rewards, an ad an hour away and a running
                // offer.
                Assert.Equal(5, Manager.Instance.ScheduledNotifications.Count);

                EngineLoop.SetFocus(true);
                Assert.Empty(Manager.Instance.ScheduledNotifications);
            }
        }

        [Fact]
        public void NothingPendingSchedulesOnlyTheDailyNotification()
        {
            using (new FreshStart())
            {
                // No level reward, no tournament, the ad already available, no special offer.
                AdAvailableIn(TimeSpan.FromHours(-1));
                // With the offer off, an empty Profile and the ad already available, only the
                // daily theme has anything to say.
                MainMenuManager.IsSpecialOfferAvailable = false;
                Start(SettingsJson, new Profile());

                EngineLoop.Quit();

                Assert.Equal(DailyId, Manager.Instance.ScheduledNotifications.Single().Id);
            }
        }

        [Fact]
        public void RunningTournamentIsScheduledAtItsEnd()
        {
            using (new FreshStart())
            {
                var profile = new Profile();
                DateTime endUtc = DateTime.UtcNow.AddHours(5);
                profile.curWeeklyEventInfo.id = 7;
                // Milliseconds since the Unix epoch, as the profile's tournament end is read.
                profile.curWeeklyEventInfo.endTime = (long)(endUtc - new DateTime(1970, 1, 1)).TotalMilliseconds;
                Start(SettingsJson, profile);

                EngineLoop.Quit();

                // A running tournament fires at its end, converted to local time within a second,
                // instead of an hour after leaving.
                Assert.InRange(Scheduled(TournamentId).TriggerTime.Value - endUtc.ToLocalTime(), TimeSpan.FromSeconds(-1), TimeSpan.FromSeconds(1));
            }
        }

        [Fact]
        public void AnUnsupportedThemeIsRefused()
        {
            using (new FreshStart())
            {
                // Theme 9 has no handler, so building the handlers from these settings throws.
                Assert.Throws<ArgumentException>(() => Start(@"{ ""settings"": { ""themeSettings"": [ { ""theme"": 9 } ] } }", new Profile()));
            }
        }

        [Fact]
        public void HandlerRefusesSettingsOfAnotherTheme()
        {
            var settings = JsonUtility.FromJson<NotificationThemeSettings>(@"{ ""theme"": 2 }");

            // A daily handler given the tournament theme's settings (theme 2) refuses them.
            Assert.Throws<ArgumentException>(() => new DailyNotificationHandler(settings, 1));
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Client.MainMenu;
using Client.MainMenu.UI;
using Client.Network;
using Client.Network.Lobby;
using Client.UI;
using GameSparks.Api.Messages;
using GameSparks.Core;
using GooglePlayBilling;
using UnityEngine;
using Xunit;
using DevToDevSdk = DevToDev.Analytics;

namespace Client.Tests
{
    /// <summary>
    /// The menu's logic that needs no prefab: match search over the lobby, the shop's ad timing, Google Play
    /// purchases and the special offer badge. Each test runs with a fresh PlayerPrefs folder.
    /// </summary>
    public class MainMenuTests : IDisposable
    {
        private const string DataPathVariable = "UNITY_PERSISTENT_DATA_PATH";
        private readonly string savedDataPath = Environment.GetEnvironmentVariable(DataPathVariable);
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "MainMenuTests-" + Guid.NewGuid().ToString("N"));

        public MainMenuTests()
        {
            Environment.SetEnvironmentVariable(DataPathVariable, dataPath);
            EngineLoop.Reset();
            GS.Reset();
            DevToDevSdk.Reset();
            BillingClient.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            GS.Reset();
            DevToDevSdk.Reset();
            BillingClient.Reset();
            SetStatic(typeof(Shop), "adsAvailableDateInited", false);
            Environment.SetEnvironmentVariable(DataPathVariable, savedDataPath);
            if (Directory.Exists(dataPath))
                Directory.Delete(dataPath, true);
        }

        /// <summary>The scene's network object after a guest login, as Main has it when the menu loads.</summary>
        private static ILobbyNetwork GuestLobby()
        {
            var go = new GameObject("Networks");
            var lobby = go.AddComponent<GameSparksInitializer>().LobbyNetwork;
            lobby.LoginGuest(null);
            return lobby;
        }

        /// <summary>
        /// MainMenuManager's constructor builds every screen from prefabs that do not ship, so the menu's
        /// parts get an instance holding only what they read of it: the lobby, its manager and the audio.
        /// </summary>
        private static MainMenuManager Menu(ILobbyNetwork lobby)
        {
            return Unbuilt.Make<MainMenuManager>(
                "lobbyNetwork", lobby,
                "lobbyNetworkManager", new LobbyNetworkManager(lobby),
                "mainMenuAudioManager", new MainMenuAudioManager());
        }

        private static void SetStatic(Type type, string name, object value)
        {
            type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        /// <summary>The match type each search asks the lobby's backend for, seen on its answer.</summary>
        private static string SearchAndSeeMatchType(MatchMaking matchMaking)
        {
            string asked = null;
            var lobbyListener = MatchNotFoundMessage.Listener;
            MatchNotFoundMessage.Listener = message => { asked = message.MatchShortCode; lobbyListener(message); };
            try { matchMaking.Play(); }
            finally { MatchNotFoundMessage.Listener = lobbyListener; }
            return asked;
        }

        [Fact]
        public void PlaySearchesForATutorialMatchAndGoesBackToIdleWhenNoMatchIsFound()
        {
            var lobby = GuestLobby();
            var matchMaking = new MatchMaking(Menu(lobby));
            Assert.True(matchMaking.MatchMakingAllowed);

            string matchType = SearchAndSeeMatchType(matchMaking);

            Assert.Equal("TutorialMatch", matchType);
            Assert.Equal(MatchMaking.FakeState.Search, matchMaking.State);
            Assert.Contains(DevToDevSdk.LoggedEvents, e => e.Name == "MatchSearchingStarted");
            Assert.Equal(MatchMakingStatus.MatchNotFound, lobby.MatchMakingStatus);

            EngineLoop.RunFrame();
            matchMaking.Update();

            Assert.Equal(MatchMaking.FakeState.Idle, matchMaking.State);
            Assert.True(matchMaking.MatchMakingAllowed);
            Assert.False(MatchSearchingScreen.finishState);
        }

        [Fact]
        public void AfterThreePlayedMatchesPlaySearchesForADeathMatch()
        {
            // The lobby counts the matches found on this device in its saved settings.
            PlayerPrefs.SetInt("LobbyPlayedMatchCount", 3);
            var matchMaking = new MatchMaking(Menu(GuestLobby()));

            Assert.Equal("DeathMatch", SearchAndSeeMatchType(matchMaking));
        }

        [Fact]
        public void PlayWhileSearchingStartsNoSecondSearch()
        {
            var lobby = GuestLobby();
            var matchMaking = new MatchMaking(Menu(lobby));
            matchMaking.Play();

            Assert.Null(SearchAndSeeMatchType(matchMaking));
            Assert.Single(DevToDevSdk.LoggedEvents, e => e.Name == "MatchSearchingStarted");
        }

        /// <summary>The time the push notifications read at the start of a run, before any ad this run.</summary>
        private static DateTime AdAvailableTimeAtStart()
        {
            SetStatic(typeof(Shop), "adsAvailableDateInited", false);
            return Shop.GetAdAvailableTime();
        }

        [Fact]
        public void AnAdShownInAnEarlierRunMakesTheNextAvailableThreeHoursLater()
        {
            // Recorded as the shop does when an ad has been watched, and saved with the settings.
            DateTime shownAt = DateTime.UtcNow.AddMinutes(-30);
            PlayerPrefs.SetString(Shop.AdvertisementLastReceiveDateTimeKey, shownAt.ToBinary().ToString());
            PlayerPrefs.Save();
            EngineLoop.Reset();

            Assert.Equal(shownAt.AddHours(3), AdAvailableTimeAtStart());
        }

        [Fact]
        public void WithNoAdRecordedAnAdIsAvailableNow()
        {
            DateTime before = DateTime.UtcNow;

            DateTime available = AdAvailableTimeAtStart();

            Assert.InRange(available, before, DateTime.UtcNow);
        }

        private static GooglePurchaseManager PurchaseManager(ILobbyNetwork lobby)
        {
            BillingClient.AddProductForTest(new Product { id = "silver_pack_1", metadata = new ProductMetadata { localizedPrice = 1.99m, isoCurrencyCode = "USD" } });
            var manager = new GooglePurchaseManager(Menu(lobby));
            Assert.True(manager.IsInitialized);
            return manager;
        }

        [Fact]
        public void AnUnpaidPurchaseIsRefusedAndTheNextPurchaseMayStart()
        {
            var manager = PurchaseManager(GuestLobby());
            bool? result = null;

            manager.BuyProduct("silver_pack_1", 0, success => result = success);
            manager.BuyProduct("silver_pack_1", 0, success => { });

            Assert.False(result);
            Assert.Equal(new[] { "silver_pack_1", "silver_pack_1" }, BillingClient.PurchaseRequests);
            Assert.Empty(BillingClient.Consumed);
        }

        [Fact]
        public void APaidPurchaseWhoseReceiptTheLobbyRefusesStaysUnconsumedAndUncounted()
        {
            var manager = PurchaseManager(GuestLobby());
            BillingClient.SetPaidForTest("silver_pack_1");
            bool? result = null;

            manager.BuyProduct("silver_pack_1", 0, success => result = success);
            manager.BuyProduct("silver_pack_1", 0, success => { });

            Assert.False(result);
            Assert.Empty(BillingClient.Consumed);
            Assert.DoesNotContain(DevToDevSdk.LoggedEvents, e => e.Kind == "RealPayment");
            // The refusal ends the purchase: the next one goes to the store again.
            Assert.Equal(2, BillingClient.PurchaseRequests.Count);
        }

        [Fact]
        public void TheSpecialOfferBadgeCountsDownSevenDaysFromThePlayersCreationAndThenHides()
        {
            LocalizationManager.Init();
            var lobby = GuestLobby();
            var badge = new GameObject("SpecialOfferNotification");
            var time = new GameObject("Time");
            time.transform.SetParent(badge.transform, false);
            var text = time.AddComponent<TextMeshProUGUIAdapter>();
            var buttons = Unbuilt.Make<ButtonsGroup>("specialOfferNotification", badge, "specialOfferText", text);

            // From level 3 the menu passes the lobby's creation time of the player.
            buttons.Update(lobby.PlayerCreationTime);
            Assert.True(badge.activeSelf);
            Assert.Equal("6 d 23 h 59 min", text.Text);

            // Below level 3 it passes the epoch date, long past the seven days.
            buttons.Update(new DateTime(1970, 1, 1));
            Assert.False(badge.activeSelf);
        }
    }
}

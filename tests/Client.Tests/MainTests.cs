/*
 * Drives the client's startup through a simulated engine loop and checks how Main moves from Init
 * to LoadingMainMenu. It waits for the networks, Google Play and an ad provider, tries an
 * unrewarded ad on the third launch only, gives up on it after a timeout, and refuses loads its
 * state forbids. Each test runs inside a FreshStart, which resets the engine, the SDKs and the
 * project statics and restores them on disposal. BuildRoot then assembles the first scene's
 * object, EngineLoop steps frames, and ad outcomes are read back from the events DevToDev
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using Client.Advertisements;
using Client.Game;
using Client.MainMenu;
using Client.MainMenu.UI;
using Client.Network;
using Client.UI;
using GameSparks.Core;
using UTNotifications;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;
using DevToDevSdk = DevToDev.Analytics;
using FirebaseSdk = Firebase.Analytics.FirebaseAnalytics;

namespace Client.Tests
{
    public class MainTests
    {
        private static IList<IDictionary<string, object>> AdResults()
        {
            // Collects the value dictionaries of every DevToDev custom event named
            // AdvertisementShowResult, in the order logged; ToList snapshots them so later frames
            // don't change a list already taken, and an empty list means no ad result was sent.
            return DevToDevSdk.LoggedEvents.Where(e => e.Kind == "CustomEvent" && e.Name == "AdvertisementShowResult").Select(e => e.Values).ToList();
        }

        private static void SetPreviousLaunches(int launches)
        {
            // Main reads this count at startup and adds one for the current launch, so passing 1
            // makes this run launch 2.
            PlayerPrefs.SetInt("CurrentAppLaunch", launches);
            // Saved before the root is built, so startup finds the value.
            PlayerPrefs.Save();
        }

        [Fact]
        public void InitWaitsForTheNetworksGooglePlayAndTheAdProvider()
        {
            using (new FreshStart())
            {
                FreshStart.BuildRoot();

                // Ten frames let Google Play finish, yet with no ad provider Main stays in Init
                // and push notifications are not initialised.
                EngineLoop.RunFrames(10);

                Assert.True(GooglePlayApi.IsInit);
                Assert.Equal(Main.State.Init, Main.CurrentState);
                Assert.False(Manager.Instance.Initialized);

                // The provider is the last thing Init waits for; a single frame after handing it
                // over is enough to leave Init.
                Main.InitAdvertisementProvider(new AdvertisementProvider());
                EngineLoop.RunFrame();

                // Push notifications are initialised, then LoadMainMenu runs.
                Assert.True(Manager.Instance.Initialized);
                Assert.Equal(Main.State.LoadingMainMenu, Main.CurrentState);
            }
        }

        [Fact]
        public void LaunchesBeforeTheThirdNeverTryTheAd()
        {
            using (new FreshStart())
            {
                // The ad is made ready, so an empty result list shows Main never asked to show it
                // rather than that no ad was available.
                SetPreviousLaunches(1);
                Advertisement.MakeReady(AdvertisementProvider.UnrewardedPlacementId, ShowResult.Finished);
                FreshStart.BuildRoot();
                Main.InitAdvertisementProvider(new AdvertisementProvider());

                EngineLoop.RunFrame();

                Assert.Equal(2, Main.CurrentAppLaunch);
                Assert.Equal(Main.State.LoadingMainMenu, Main.CurrentState);
                // Still ready, because nothing consumed it.
                Assert.True(Advertisement.IsReady(AdvertisementProvider.UnrewardedPlacementId));
                Assert.Empty(AdResults());
            }
        }

        [Fact]
        public void ThirdLaunchGivesUpOnTheAdAfterTwoSeconds()
        {
            using (new FreshStart())
            {
                // No ad is made ready, so the third launch waits for one until it times out.
                SetPreviousLaunches(2);
                FreshStart.BuildRoot();
                Main.InitAdvertisementProvider(new AdvertisementProvider());

                // With the loop's default frame step, the cutoff falls between frame 58 and frame
                // 62, so both counts must move together if the step or the timeout changes.
                EngineLoop.RunFrames(58);

                Assert.Equal(Main.State.Init, Main.CurrentState);
                Assert.Empty(AdResults());

                EngineLoop.RunFrames(4);

                // Single throws if the timeout sent no result or sent more than one.
                var result = AdResults().Single();
                Assert.Equal("Unrewarded", result["Type"]);
                Assert.Equal("Unavailable", result["Result"]);
                // The ad is attempted while Main is still in its startup state, so the screen
                // reported is Init.
                Assert.Equal("Init", result["ScreenName"]);
                Assert.Equal(Main.State.LoadingMainMenu, Main.CurrentState);
            }
        }

        [Fact]
        public void ThirdLaunchShowsAnAvailableAdAndSendsItsResult()
        {
            using (new FreshStart())
            {
                SetPreviousLaunches(2);
                // A ready ad is shown at once, so two frames suffice and the Skipped result is the
                // one reported.
                Advertisement.MakeReady(AdvertisementProvider.UnrewardedPlacementId, ShowResult.Skipped);
                FreshStart.BuildRoot();
                Main.InitAdvertisementProvider(new AdvertisementProvider());

                EngineLoop.RunFrames(2);

                Assert.Equal("Skipped", AdResults().Single()["Result"]);
                Assert.Equal(Main.State.LoadingMainMenu, Main.CurrentState);
            }
        }

        [Fact]
        public void LoadGameAndLoadMainMenuRefuseWhatTheStateForbids()
        {
            using (new FreshStart())
            {
                FreshStart.BuildRoot();
                // No frame has run yet, so Main is still in Init when LoadGame is called.
                Main.InitAdvertisementProvider(new AdvertisementProvider());

                // A match starts from the main menu only.
                Assert.Throws<InvalidOperationException>(() => Main.LoadGame(Main.GameType.Multiplayer));

                EngineLoop.RunFrame();
                Assert.Equal(Main.State.LoadingMainMenu, Main.CurrentState);

                // A second load while the menu is loading is refused.
                var refused = Assert.Throws<Exception>(() => Main.LoadMainMenu(false, false));
                // Assert.Throws demands the exact type, so the refusal must be a plain Exception,
                // not a subclass, and the message check ties the test to its wording.
                Assert.Contains("LoadMainMenu allowed from", refused.Message);
                // A refused call leaves the state as it was.
                Assert.Equal(Main.State.LoadingMainMenu, Main.CurrentState);
            }
        }

        [Fact]
        public void AMatchStillWaitingForItsInitMessageIsKeptPastTenSeconds()
        {
            using (new FreshStart())
            {
                GameObject root = FreshStart.BuildRoot();
                // One frame wakes the components, so the initializer's networks exist before the
                // manager is built from them.
                EngineLoop.RunFrame();
                var networks = root.GetComponent<GameSparksInitializer>();
                var game = new MultiplayerGameManager(networks.LobbyNetwork, networks.GameNetwork, new MatchInfo { matchId = "match-1" });
                game.Load();
                game.Load();
                // Unbuilt.Set takes name/value pairs and writes them into Main, putting it
                // straight into a multiplayer game whose wait starts now, without going through
                // the menu.
                Unbuilt.Set(root.GetComponent<Main>(), "gameType", Main.GameType.Multiplayer, "gameManager", game,
                    "currentState", Main.State.Game, "startWaitTime", Time.time);
                // At half a second per frame, 30 frames move the clock 15 seconds, past the ten
                // seconds in the test's name.
                EngineLoop.FrameStep = 0.5f;

                EngineLoop.RunFrames(30);

                // The match never received its init message, yet it is neither ended nor marked by
                // validation.
                Assert.Equal(Main.State.Game, Main.CurrentState);
                Assert.Equal(Main.ValidatMatchStatus.Default, Main.MatchValidationStatus);
            }
        }
    }

    /// <summary>
    /// The state a fresh run of the program starts from: its own persistentDataPath (a new temp
    /// folder), Main's proxy addresses at this machine, the engine and the service stand-ins reset,
    /// and the project's statics that only a new process would clear (the error window's pause, the
    /// shop's cached ad time). Dispose destroys the objects (Main's OnDestroy clears its instance)
    /// and puts back what it changed.
    /// </summary>
    internal sealed class FreshStart : IDisposable
    {
        /// <summary>
        /// Pointing this at Folder gives each test its own persistent data path.
        /// </summary>
        private const string DataPathVariable = "UNITY_PERSISTENT_DATA_PATH";

        /// <summary>
        /// Field initializers run before the constructor body, so these hold the values from before
        /// this FreshStart overrides them, and Dispose writes them back.
        /// </summary>
        private readonly string oldDataPath = Environment.GetEnvironmentVariable(DataPathVariable);
        private readonly string oldProxyAddress = Environment.GetEnvironmentVariable(Example.Program.ProxyAddressVariable);
        private readonly IPAddress oldLobbyProxy = Main.currentLobbyProxyIp;
        private readonly IPAddress oldRealtimeProxy = Main.currentRealtimeProxyIp;
        private readonly string oldProxyListUrl = Main.proxyListCheckerUrl;
        private readonly string oldApplicationId = Main.ApplicationId;
        /// <summary>
        /// These four are not changed by the constructor but are restored on disposal, so a test
        /// that changes one does not leak it into the next.
        /// </summary>
        private readonly IPEndPoint oldAddressServer = ProxyAddress.addressServerEndPoint;
        private readonly DateTime oldPlayerCreationTime = MainMenuManager.playerCreationTime;
        private readonly bool oldOfferAvailable = MainMenuManager.IsSpecialOfferAvailable;
        private readonly bool oldOfferPurchased = MainMenuManager.IsSpecialOfferPurchased;

        /// <summary>
        /// A new GUID in N format (32 hex digits) under the temp folder, so repeated or parallel
        /// runs don't share data.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "ClientTests", Guid.NewGuid().ToString("N"));

        public FreshStart()
        {
            Environment.SetEnvironmentVariable(DataPathVariable, Folder);
            // Proxy lookups are aimed at this machine, like the loopback addresses Main gets
            // below.
            Environment.SetEnvironmentVariable(Example.Program.ProxyAddressVariable, "127.0.0.1");
            Main.currentLobbyProxyIp = IPAddress.Loopback;
            Main.currentRealtimeProxyIp = IPAddress.Loopback;
            Main.proxyListCheckerUrl = "http://127.0.0.1:9000/state/";
            Main.ApplicationId = "tests";
            // Runs after the overrides, so everything reset here starts under this run's settings.
            ClearStatics();
        }

        /// <summary>
        /// The first scene's root object as the start builds it, without the ad provider.
        /// </summary>
        public static GameObject BuildRoot()
        {
            var root = new GameObject("Main");
            root.AddComponent<GameSparksInitializer>();
            root.AddComponent<GooglePlayService>();
            root.AddComponent<ClientUnity.PushNotifications.NotificationsManager>();
            var push = root.AddComponent<PushNotifications.PushNotifications>();
            // The push component's serialized fields are filled from the settings file beside the
            // test binaries, and Main is added only after this, once the other components exist
            // and are configured.
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, Example.Program.SettingsFileName)), push);
            root.AddComponent<Main>();
            return root;
        }

        public void Dispose()
        {
            // Cleared again so SDK logs and engine objects from this test are not seen by the
            // next.
            ClearStatics();
            Environment.SetEnvironmentVariable(DataPathVariable, oldDataPath);
            Environment.SetEnvironmentVariable(Example.Program.ProxyAddressVariable, oldProxyAddress);
            Main.currentLobbyProxyIp = oldLobbyProxy;
            Main.currentRealtimeProxyIp = oldRealtimeProxy;
            Main.proxyListCheckerUrl = oldProxyListUrl;
            Main.ApplicationId = oldApplicationId;
            ProxyAddress.addressServerEndPoint = oldAddressServer;
            MainMenuManager.playerCreationTime = oldPlayerCreationTime;
            MainMenuManager.IsSpecialOfferAvailable = oldOfferAvailable;
            MainMenuManager.IsSpecialOfferPurchased = oldOfferPurchased;
            try
            {
                // Deletes the whole temp tree; an IOException, including the not-found case when
                // the folder was never created, is ignored so cleanup doesn't fail the test.
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        private static void ClearStatics()
        {
            EngineLoop.Reset();
            GS.Reset();
            Advertisement.Reset();
            Manager.Reset();
            FirebaseSdk.Reset();
            DevToDevSdk.Reset();
            // Both values are static, so they outlive the objects a test destroys and must be
            // reset by hand; setting the Shop field to false makes it not count as initialised.
            typeof(ErrorWindow).GetProperty(nameof(ErrorWindow.Enabled)).SetValue(null, false);
            typeof(Shop).GetField("adsAvailableDateInited", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }
    }

    /// <summary>
    /// Keeps the tests on this machine: Main's Update runs ExternalServiceAvailableChecker, which
    /// sends a request to an outside host; outside requests go to a proxy on 127.0.0.1 that is not
    /// there and fail at once, while requests to this machine go direct.
    /// </summary>
    internal static class LocalTrafficOnly
    {
        [ModuleInitializer]
        internal static void Init()
        {
            // A module initializer runs once when the test assembly loads, before any test; the
            // second argument bypasses the proxy for local addresses.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9", true);
        }
    }
}

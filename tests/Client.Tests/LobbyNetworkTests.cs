/*
 * Drives the lobby network through the GameSparks, Firebase and DevToDev test hooks and checks
 * what its public surface reports. Each test begins by building a fresh network object through
 * CreateNetworks, which clears all shared static state first. Many tests then log in as a guest,
 * seed the server's script data or virtual goods with GS.SetScriptDataForTest or
 * SetVirtualGoodForTest, and call the lobby request under test. The assertions come straight after
 * each call, so the tests rely on every callback and event firing before the request method
 * returns. The last two tests stand up real local UDP and HTTP servers to exercise the proxy
 * lookup and the state download.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Client.Analytics;
using Client.Game;
using Client.Game.Items;
using Client.MainMenu;
using Client.Network;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using Client.Network.Responses.Lobby;
using GameSparks.Api.Messages;
using GameSparks.Core;
using GameSparks.RT;
using GooglePlayBilling;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using DevToDevSdk = DevToDev.Analytics;
using FirebaseSdk = Firebase.Analytics.FirebaseAnalytics;

namespace Client.Tests
{
    public class LobbyNetworkTests
    {
        /// <summary>The scene's network object: its settings are filled before it wakes, as the engine does.</summary>
        internal static GameSparksInitializer CreateNetworks(string settingsJson = "{}")
        {
            // The engine loop, GS and both analytics SDKs keep static state, so each is cleared
            // here before anything else; otherwise sessions, logged events and listeners from an
            // earlier test would leak into the next.
            EngineLoop.Reset();
            GS.Reset();
            FirebaseSdk.Reset();
            DevToDevSdk.Reset();
            var go = new GameObject("Networks");
            go.SetActive(false);
            var initializer = go.AddComponent<GameSparksInitializer>();
            JsonUtility.FromJsonOverwrite(settingsJson, initializer);
            go.SetActive(true);
            return initializer;
        }

        private static ILobbyNetwork CreateLobby(string settingsJson = "{}")
        {
            // Most tests need only the lobby; tests that also need the game network or the
            // object's components call CreateNetworks directly.
            return CreateNetworks(settingsJson).LobbyNetwork;
        }

        [Fact]
        public void GuestLoginGivesAnAuthorisedStatusAndAProfileAndAProfileUpdateRaisesItsEvent()
        {
            var lobby = CreateLobby();
            LoginResponse login = null;
            // The session count is read before login so the assertion below can check that it
            // rises by exactly one, whatever value it started at.
            int sessions = lobby.SessionNum;

            // The assertions follow directly, so this test requires the guest login and its
            // profile request to finish and call back before LoginGuest returns.
            lobby.LoginGuest(response => login = response);

            Assert.Equal(LobbyNetworkStatus.Connected, lobby.NetworkStatus);
            Assert.False(login.HasError);
            Assert.True(lobby.IsAuthorized);
            Assert.True(lobby.ProfileReceived);
            Assert.Equal(RequestingProfileStatus.Success, lobby.RequestingProfileStatus);
            Assert.False(string.IsNullOrEmpty(lobby.LocalProfile.id));
            Assert.Equal(sessions + 1, lobby.SessionNum);

            int updates = 0;
            lobby.OnChestSlotsUpdated += () => updates++;
            // A second UpdateProfile after the login's own profile fetch must raise
            // OnChestSlotsUpdated once; the handler is attached only after login, so the login's
            // update is not counted.
            lobby.UpdateProfile();
            Assert.Equal(1, updates);
        }

        /// <summary>Script data as a server script would write it.</summary>
        private static GSData ScriptData(string json)
        {
            // Json.NET accepts single-quoted strings, which lets the tests write script data
            // inline without escaping; the parsed dictionary becomes the GSData a server script
            // would return.
            return new GSData(JsonConvert.DeserializeObject<Dictionary<string, object>>(json));
        }

        [Fact]
        public void TheProfilesPartsAreReadFromThePlayersScriptData()
        {
            var lobby = CreateLobby();
            lobby.LoginGuest(null);
            // SkillSystem must know the Medic skill before the profile is parsed, or the passive
            // slot holding 'skill_Medic' could not be resolved to a skill.
            SkillSystem.Init(new ItemData[] { new PassiveSkill { name = "Medic" } });
            // The false flag is the one used whenever the data is meant for UpdateProfile; the
            // answer-reading test uses true before each request whose response it reads.
            GS.SetScriptDataForTest(ScriptData(@"{'levelInfo':{'level':3,'experience':420,'version':2,'availableLevelRewards':[2]},
                'passiveSkillSet':[null,'skill_Medic'],
                'chestSlotsInfo':{'Slots':[{'SlotNum':0,'chest':{'name':'WoodenChest','crackingTime':60}}],'lastInvolvedSlotNum':0},
                'ratingSystemInfo':{'score':150,'ranksInfo':[{'leagues':[{'minPoints':0},{'minPoints':100}]}]}}"), false);
            int ratingUpdates = 0;
            lobby.OnRatingSystemInfoUpdated += () => ratingUpdates++;

            lobby.UpdateProfile();

            Profile profile = lobby.LocalProfile;
            Assert.Equal(3, profile.levelInfo.level);
            Assert.True(profile.levelInfo.IsRewardAvailable(2));
            Assert.Null(profile.passiveSkillSet.GetSkill(0));
            Assert.Equal("skill_Medic", profile.passiveSkillSet.GetSkill(1).Code);
            Assert.Equal("WoodenChest", profile.ChestSlotsInfo.GetLastOneInvolved().chest.name);
            // With a score of 150 and leagues starting at 0 and 100, the player is past the second
            // threshold, so the current league number is 1.
            Assert.Equal(1, profile.ratingSystemInfo.GetUserRatingDetails().currentLeagueNum);
            Assert.Equal(1, ratingUpdates);
        }

        [Fact]
        public void EachSkillsCountCostAndEquippedFlagComeFromTheProfile()
        {
            var lobby = CreateLobby();
            lobby.LoginGuest(null);
            // Items are registered by bare name, and the asserts show the skills are then keyed
            // with a 'skill_' prefix, such as 'Medic' becoming 'skill_Medic'.
            SkillSystem.Init(new ItemData[] {
                new PassiveSkill { name = "Medic" }, new PassiveSkill { name = "ExtraHealth" },
                new ConsumableItemData { name = "Turret", Skill = true } });
            // The owned count of 2 comes from this virtual good, while the cost of 150 comes from
            // the 'virtualGoods' list in the script data below.
            GS.SetVirtualGoodForTest("skill_Medic", 2);
            GS.SetScriptDataForTest(ScriptData(@"{'activeSkillSet':['skill_Turret'], 'passiveSkillSet':['skill_Medic'],
                'virtualGoods':[{'name':'skill_Medic','softCurrencyCost':150}]}"), false);

            lobby.UpdateProfile();

            Assert.Equal(SkillType.Active, lobby.LocalProfile.activeSkillSet.GetSkill(0).type);
            Skill medic = SkillSystem.skills["skill_Medic"];
            Assert.Equal(2, medic.count);
            Assert.Equal(150, medic.cost);
            Assert.True(medic.isEquipped);
            Assert.True(SkillSystem.skills["skill_Turret"].isEquipped);
            // ExtraHealth is registered but neither owned nor equipped, so the profile must leave
            // its count at 0 and its equipped flag false.
            Assert.Equal(0, SkillSystem.skills["skill_ExtraHealth"].count);
            Assert.False(SkillSystem.skills["skill_ExtraHealth"].isEquipped);
        }

        [Fact]
        public void AFreshGuestsProfilePartsAreEmptyAndNotNull()
        {
            var lobby = CreateLobby();
            lobby.LoginGuest(null);
            Profile profile = lobby.LocalProfile;

            // A fresh guest gets no script data, so every part checked here must fall back to a
            // non-null default: level 1, empty lists, empty slots and league minimum 0.
            Assert.Equal(1, profile.levelInfo.level);
            Assert.Empty(profile.levelInfo.availableLevelRewards);
            Assert.Equal(SkillSet.DefaultSlotsCount, profile.passiveSkillSet.EmptySlotsCount);
            Assert.Empty(profile.ChestSlotsInfo.Slots);
            Assert.Null(profile.charactersInfo.GetCharacterInfo(CharacterType.BigGuy));
            Assert.False(profile.customizationInfo.GetItem(CharacterType.BigGuy, Client.Lobby.CharCustomization.ItemType.Skin).initialized);
            Assert.Equal(0, profile.ratingSystemInfo.GetCurrentLeagueInfo(profile.ratingSystemInfo.GetUserRatingDetails()).minPoints);
            Assert.Equal(0, lobby.LevelsInfo.MaxLevel);
            Assert.Empty(lobby.GeneralNewsfeed);
        }

        [Fact]
        public void AnAnswersDataIsReadFromItsScriptData()
        {
            var lobby = CreateLobby();
            lobby.LoginGuest(null);
            LinkAccountResponse link = null;
            BuyVirtualGoodResponse purchase = null;

            // Each answer's script data is set just before its own request, because the second
            // call replaces the data the first request would read.
            GS.SetScriptDataForTest(ScriptData("{'result':3,'existsAccountName':'Hunter','existsAccountLevel':7,'login':'hunter','password':'pw'}"), true);
            lobby.LinkGooglePlayAccountRequest("code", LinkAccountMode.UseOther, response => link = response);
            GS.SetScriptDataForTest(ScriptData("{'rewardInfo':{'VGoods':[{'name':'WoodenChest','quantity':1}]}}"), true);
            lobby.BuyVirtualGood("chest_pack", response => purchase = response);

            Assert.False(link.HasError);
            // A result of 3 in the script data is expected to map to ReturnedOtherAccount.
            Assert.Equal(LinkAccountResponse.Result.ReturnedOtherAccount, link.result);
            Assert.Equal("Hunter", link.existsAccountName);
            Assert.Equal(7, link.existsAccountLevel);
            Assert.Equal("hunter", link.login);
            Assert.Equal("WoodenChest", purchase.rewardInfo.VGoods.Single().name);
        }

        [Fact]
        public void TheStoreProductsAreAskedForAgainOnceTheLobbyIsAuthorized()
        {
            var lobby = CreateLobby();
            BillingClient.Reset();
            // The purchase manager reaches the lobby only through the main menu manager's
            // "lobbyNetwork" field, which is the only field supplied here.
            var manager = new GooglePurchaseManager(Unbuilt.Make<MainMenuManager>("lobbyNetwork", lobby));
            var asked = new List<string>();
            // Every Unity log message is captured so the test can see which store requests were
            // made and how they were answered.
            Application.LogCallback log = (condition, stackTrace, type) => asked.Add(condition);
            Application.logMessageReceived += log;
            try
            {
                // Before login the manager is already initialized and has logged nothing, so any
                // store message seen later was caused by the login.
                Assert.True(manager.IsInitialized);
                Assert.Empty(asked);

                lobby.LoginGuest(null);
                Assert.True(manager.IsInitialized);
            }
            finally
            {
                // Removing the handler in finally keeps later tests from feeding this list, even
                // if an assertion above fails.
                Application.logMessageReceived -= log;
            }
            // The stand-in has no catalogue: the second asking is refused as not found, not as unauthorized.
            Assert.Contains(asked, message => message.StartsWith("Virtual goods of Silver") && message.Contains("NOT_FOUND"));
        }

        [Fact]
        public void ARequestTheServerRefusesReachesItsCallbackAsAFailure()
        {
            var lobby = CreateLobby();
            lobby.LoginGuest(null);
            OpenChestResponse chest = null;
            BuyVirtualGoodResponse purchase = null;

            // No script data is seeded for these requests, so the server refuses both; the chest
            // answer must then carry UnknownError and the purchase must still reach its callback
            // with an error.
            lobby.OpenChestRequest(0, false, response => chest = response);
            lobby.BuyVirtualGood("gold_pack", response => purchase = response);

            Assert.True(chest.HasError);
            Assert.Equal(OpenChestResponse.Status.UnknownError, chest.status);
            Assert.True(purchase.HasError);
        }

        [Fact]
        public void RefusedVkLoginLeavesThePlayerUnauthorised()
        {
            var lobby = CreateLobby();
            LoginResponse login = null;

            // The token from VkApi is refused by the server, so the lobby must not mark itself
            // authorized nor report a received profile.
            lobby.LoginVk(VkApi.AccessToken, response => login = response);

            Assert.True(login.HasError);
            Assert.False(lobby.IsAuthorized);
            Assert.False(lobby.ProfileReceived);
        }

        [Fact]
        public void AProfileRequestWithoutSignInFails()
        {
            var lobby = CreateLobby();

            // No login precedes this call, so the profile request must fail and say so through
            // RequestingProfileStatus rather than throwing.
            lobby.UpdateProfile();

            Assert.Equal(RequestingProfileStatus.Failed, lobby.RequestingProfileStatus);
            Assert.False(lobby.ProfileReceived);
        }

        [Fact]
        public void MatchmakingWithoutAPoolEndsNotFoundUntilReset()
        {
            var lobby = CreateLobby();
            lobby.LoginGuest(null);

            // The server has no matchmaking pool, so the search ends at once as MatchNotFound with
            // no match info, and the status stays there until ResetMatchMakingStatus.
            lobby.StartMatchMaking("DeathMatch");
            Assert.Equal(MatchMakingStatus.MatchNotFound, lobby.MatchMakingStatus);
            Assert.Null(lobby.MatchInfo);

            lobby.ResetMatchMakingStatus();
            Assert.Equal(MatchMakingStatus.Inactive, lobby.MatchMakingStatus);
        }

        [Fact]
        public void TheMatchFoundNamesEachPlayerOfTheMatchWithTheDataOfTheirSearch()
        {
            var networks = CreateNetworks();
            var lobby = networks.LobbyNetwork;
            lobby.LoginGuest(null);
            SkillSystem.Init(new ItemData[] { new PassiveSkill { name = "Medic" } });
            // The local profile is made a Scout with Medic equipped and a skin item, matching the
            // local participant's data in the match below.
            GS.SetScriptDataForTest(ScriptData(@"{'curCharacterType':2,'passiveSkillSet':['skill_Medic'],
                'customizationInfo':{'data':{'characters':[{},{},{'items':['ScoutDesertSkin']}]}}}"), false);
            lobby.UpdateProfile();
            // Participant 1 is the local guest; participant 2 has empty skill lists and must still
            // be read. The assertions show character type 2 as Scout and 3 as Bandit.
            var found = new MatchFoundMessage
            {
                MatchId = "m1", MatchShortCode = "DeathMatch", Host = "127.0.0.1", Port = 1, AccessToken = "token",
                Participants = new[]
                {
                    new MatchFoundMessage._Participant { PeerId = 1, DisplayName = "Guest", ParticipantData = ScriptData(
                        "{'characterType':2,'skin':'ScoutDesertSkin','level':1,'activeSkillSet':[null,null,null],'passiveSkillSet':['skill_Medic',null,null]}") },
                    new MatchFoundMessage._Participant { PeerId = 2, DisplayName = "Hunter", ParticipantData = ScriptData(
                        "{'characterType':3,'level':4,'activeSkillSet':[],'passiveSkillSet':[]}") }
                }
            };
            // A backend with a pool answers the search with the match found instead.
            MatchNotFoundMessage.Listener = notFound => MatchFoundMessage.Listener(found);

            // With the listener above, starting matchmaking delivers the match found, which fills
            // MatchInfo; connecting with it and running one frame opens the real-time session.
            lobby.StartMatchMaking("DeathMatch");
            networks.GameNetwork.Connect(lobby.MatchInfo);
            EngineLoop.RunFrame();
            // The RT component's private onPlayerConnect callback is invoked with peer 2 to
            // simulate the other player joining, since no real peer connects.
            var rt = networks.GetComponent<GameSparksRTUnity>();
            ((System.Action<int>)typeof(GameSparksRTUnity).GetField("onPlayerConnect", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(rt))(2);

            Assert.Equal(MatchMakingStatus.MatchFound, lobby.MatchMakingStatus);
            PlayerInfo local = networks.GameNetwork.MatchPlayers.Single(p => p.peerId == networks.GameNetwork.LocalPlayer);
            PlayerInfo other = networks.GameNetwork.MatchPlayers.Single(p => p.peerId == 2);
            Assert.Equal("Guest", local.name);
            Assert.Equal(CharacterType.Scout, local.characterType);
            Assert.Equal("ScoutDesertSkin", local.skin);
            Assert.Equal("skill_Medic", local.passiveSkillSet.GetSkill(0).Code);
            Assert.Equal("Hunter", other.name);
            Assert.Equal(CharacterType.Bandit, other.characterType);
        }

        [Fact]
        public void AnalyticsSentThroughTheLobbyReachFirebaseAndDevToDev()
        {
            var lobby = CreateLobby("{\"analyticsSettings\":{\"FirebaseAnalyticsEnabled\":true,\"DevToDevAppId\":\"app\",\"DevToDevSecretKey\":\"secret\"}}");
            // The Firebase dependency check completes on a continuation thread.
            Thread.Sleep(100);

            // The event carries a "tab" parameter so the DevToDev assertion can check that
            // parameter values arrive unchanged.
            lobby.SendAnalyticsEvent(new AnalyticsData("ShopOpened").AddParam("tab", "Gold"));
            lobby.StartAnalyticProgression(ProgressionLocation.Tutorial, new ProgressionEventParams());

            Assert.True(lobby.AnalyticProgressionStarted);
            Assert.Equal("Gold", DevToDevSdk.LoggedEvents.Single(e => e.Name == "ShopOpened").Values["tab"]);
            Assert.Contains(DevToDevSdk.LoggedEvents, e => e.Kind == "StartProgressionEvent");
            var firebase = FirebaseSdk.LoggedEvents.Select(e => e.Name).ToList();
            Assert.Contains("ShopOpened", firebase);
            Assert.Contains(FirebaseSdk.EventLevelStart, firebase);
        }

        [Fact]
        public void FirebaseStaysOutUnlessTheSettingsEnableIt()
        {
            var lobby = CreateLobby();
            // The same pause as in the enabled test is kept, so Firebase stays empty here because
            // of the settings and not because the check had not yet finished.
            Thread.Sleep(100);

            lobby.SendAnalyticsEvent(new AnalyticsData("ShopOpened"));

            Assert.Empty(FirebaseSdk.LoggedEvents);
            Assert.Contains(DevToDevSdk.LoggedEvents, e => e.Name == "ShopOpened");
        }

        [Fact]
        public void ProxyModeConnectsThroughTheRelayThatTheAddressServerGives()
        {
            var lobby = CreateLobby();
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // The thread answers exactly one datagram, then ends; the reply is the received
                // request with "/5678" appended.
                var serverThread = new Thread(() =>
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var request = Encoding.ASCII.GetString(server.Receive(ref from));
                    var reply = Encoding.ASCII.GetBytes(request + "/5678");
                    server.Send(reply, reply.Length, from);
                });
                serverThread.Start();
                // Port 0 above lets the OS choose a free port; the lobby is pointed at that
                // endpoint before proxy mode is enabled.
                ProxyAddress.addressServerEndPoint = (IPEndPoint)server.Client.LocalEndPoint;

                lobby.EnableProxyMode();

                // The two-second join bounds the wait if no request ever arrives; the assertion
                // then fails instead of the test hanging.
                serverThread.Join(2000);
                // The expected relay is loopback on port 5678, the number the server appended to
                // its reply.
                Assert.Equal(new IPEndPoint(IPAddress.Loopback, 5678), GS.Proxy);
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("<html><body>Bad Gateway</body></html>")]
        public void AStateAnswerThatIsNotJsonIsDroppedSoTheStateIsAskedForAgain(string body)
        {
            using (new FreshStart())
            using (var server = new HttpListener())
            {
                // Starting a TCP listener on port 0 and stopping it at once yields a port that was
                // just free, for the HTTP listener to bind.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                server.Prefixes.Add($"http://127.0.0.1:{port}/");
                server.Start();
                // The listener answers only the first request, writing the given body with the
                // default 200 status, so the request succeeds while its content is not JSON.
                server.GetContextAsync().ContinueWith(context =>
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Result.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Result.Response.Close();
                });
                GameObject root = FreshStart.BuildRoot();
                var networks = root.GetComponent<GameSparksInitializer>();
                JsonUtility.FromJsonOverwrite("{\"stateServerStack\":\"test\"}", networks);
                EngineLoop.RunFrame();
                var manager = new LobbyNetworkManager(networks.LobbyNetwork);
                // The received state is cleared first so the manager treats the download as its
                // pending state request.
                manager.ResetReceivedServerState();
                UnityWebRequestAsyncOperation operation = UnityWebRequest.Get($"http://127.0.0.1:{port}/test/state/").SendWebRequest();
                // The finished request is placed in the manager's private
                // "stateDownloadAsyncOperation" field, where Update looks for a state answer.
                Unbuilt.Set(manager, "stateDownloadAsyncOperation", operation);
                // The request runs on the engine's side, so the test spins for up to five seconds
                // until it is done instead of running frames.
                Assert.True(SpinWait.SpinUntil(() => operation.isDone, 5000));
                Assert.Equal(200, operation.webRequest.responseCode);

                manager.Update();

                // After Update the field is null: the non-JSON answer was dropped, which lets the
                // manager ask for the state again.
                Assert.Null(Unbuilt.Get<UnityWebRequestAsyncOperation>(manager, "stateDownloadAsyncOperation"));
            }
        }
    }
}

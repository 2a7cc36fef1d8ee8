/*
 * Checks two paths through the game network. First, packets are routed by kind to the handler
 * registered for that kind, and player connect and disconnect handlers fire until ClearHandlers.
 * Second, a multiplayer game's exit-match analytics reach both DevToDev and Firebase. The networks
 * come from LobbyNetworkTests.CreateNetworks plus one engine frame, and GameSparksRTUnity's test
 * hooks replay sent bytes as incoming ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Client.Game;
using Client.Network;
using Client.Network.Game;
using GameSparks.Core;
using GameSparks.RT;
using UnityEngine;
using Xunit;
using DevToDevSdk = DevToDev.Analytics;
using FirebaseSdk = Firebase.Analytics.FirebaseAnalytics;

namespace Client.Tests
{
    public class PacketHandlersAndAnalyticsSenderTests
    {
        /// <summary>The scene's network object, its analytics settings filled before it wakes, after its first frame.</summary>
        private static GameSparksInitializer CreateNetworks(string settingsJson)
        {
            var initializer = LobbyNetworkTests.CreateNetworks(settingsJson);
            // One frame after creation, so the components have woken and their networks exist
            // before a test uses them.
            EngineLoop.RunFrame();
            return initializer;
        }

        private static MatchInfo Match()
        {
            // A loopback host and port 1 keep the connection on this machine.
            return new MatchInfo { matchId = "match-1", host = "127.0.0.1", port = 1, accessToken = "token" };
        }

        [Fact]
        public void TheHandlerSetForAKindGetsWhatArrivesOfThatKindUntilTheHandlersAreCleared()
        {
            var initializer = CreateNetworks("{}");
            IGameNetwork network = initializer.GameNetwork;
            var rt = initializer.GetComponent<GameSparksRTUnity>();
            var connected = new List<int>();
            var disconnected = new List<int>();
            IIncomingPacket chestOpen = null;
            IIncomingPacket mine = null;
            // Handlers are registered before Connect, so the first player's arrival is caught.
            network.SetPlayersHandlers(player => connected.Add(player.peerId), disconnected.Add);
            network.SetHandler(PacketKind.ChestOpen, packet => chestOpen = packet);
            network.SetHandler(PacketKind.Mine, packet => mine = packet);

            network.Connect(Match());
            EngineLoop.RunFrame();
            // Connecting plus one frame reports peer 1 as connected.
            Assert.Equal(new[] { 1 }, connected);

            IOutgoingPacket sent = network.CreatePacket(PacketKind.ChestOpen, PacketDeliveryIntent.Reliable, new[] { 1 });
            sent.WriteInt(42);
            sent.WriteVector3(new Vector3(1, 2, 3));
            sent.Send();
            // The bytes the RT layer last sent are replayed as an incoming ChestOpen from peer 2,
            // a round trip through the packet encoding.
            byte[] bytes = rt.LastSentData;
            rt.DeliverPacketForTest((int)PacketKind.ChestOpen, 2, bytes, bytes.Length);

            Assert.Null(mine);
            Assert.Equal(2, chestOpen.Sender);
            // Reads must follow the write order: the int, then the Vector3.
            Assert.Equal(42, chestOpen.ReadInt());
            Assert.Equal(new Vector3(1, 2, 3), chestOpen.ReadVector3());

            network.Disconnect();
            Assert.Equal(new[] { 1 }, disconnected);

            // Once cleared, neither packets nor players reach the old handlers.
            network.Connect(Match());
            // This frame runs before ClearHandlers, so the connect handler still fires and
            // connected ends as {1, 1}.
            EngineLoop.RunFrame();
            network.ClearHandlers();
            chestOpen = null;
            rt.DeliverPacketForTest((int)PacketKind.ChestOpen, 2, bytes, bytes.Length);
            network.Disconnect();

            Assert.Null(chestOpen);
            // Disconnecting after the clear adds nothing, so only the first disconnect's 1
            // remains.
            Assert.Equal(new[] { 1 }, disconnected);
            Assert.Equal(new[] { 1, 1 }, connected);
        }

        [Fact]
        public void WhatTheGamesAnalyticsSenderGathersReachesTheLobbysAnalyticsWhenThePlayerLeaves()
        {
            // Enabling Firebase and giving DevToDev an app id and secret makes both SDKs record
            // events.
            var initializer = CreateNetworks("{\"analyticsSettings\":{\"FirebaseAnalyticsEnabled\":true,\"DevToDevAppId\":\"app\",\"DevToDevSecretKey\":\"secret\"}}");
            initializer.GameNetwork.Connect(Match());
            EngineLoop.RunFrame();
            // The Firebase dependency check completes on a continuation thread.
            Thread.Sleep(100);
            var game = new MultiplayerGameManager(initializer.LobbyNetwork, initializer.GameNetwork, Match());

            // The 2.5 seconds recorded here come back as disconnectTime in MatchFinished2.
            game.AddDisconnectTime(2.5f);
            game.SendAnalyticsExitMatch();

            var finished = DevToDevSdk.LoggedEvents.Single(e => e.Kind == "CustomEvent" && e.Name == "MatchFinished");
            Assert.Equal("ExitMenu", finished.Values["gameEnd"]);
            // The place reported is one more than alivePlayersCount.
            Assert.Equal(game.alivePlayersCount + 1, finished.Values["place"]);
            var finished2 = DevToDevSdk.LoggedEvents.Single(e => e.Kind == "CustomEvent" && e.Name == "MatchFinished2");
            Assert.Equal(2.5f, finished2.Values["disconnectTime"]);
            // Firebase receives the same two event names; these checks depend on the dependency
            // check having finished during the pause above.
            var firebase = FirebaseSdk.LoggedEvents.Select(e => e.Name).ToList();
            Assert.Contains("MatchFinished", firebase);
            Assert.Contains("MatchFinished2", firebase);
        }
    }
}

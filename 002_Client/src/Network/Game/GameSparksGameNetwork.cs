/*
 * Connect stores the match, empties the peer list and hands the real-time session four callbacks.
 * OnReady sets the connection status, OnPlayerConnect and OnPlayerDisconnect keep the players list
 * and notify the game, and OnPacket counts traffic and dispatches by PacketKind. Outgoing packets
 * are reused from a pool kept on GameSparksInitializer. Pings only go out while something outside
 * drives Update.
 */
using System;
using System.Collections.Generic;
using Client.Analytics;
using Client.Lobby;
using Client.Network.Lobby;
using GameSparks.RT;
using UnityEngine;

namespace Client.Network.Game {
    /// <summary>
    /// The in-match connection over a GameSparks real-time session. Packets come from and go back
    /// to GameSparksInitializer's packetQueue; arrivals are read by IncomingPacket and handed to
    /// the handler of their kind. A Ping goes out every second and its Pong sets Ping and
    /// LastReceivePongTime. Analytics, rating and match data come from the lobby.
    /// </summary>
    public class GameSparksGameNetwork : IGameNetwork {
        /// <summary>
        /// Seconds between pings, measured on Time.unscaledTime so a changed time scale does not
        /// slow them down.
        /// </summary>
        private const float PingInterval = 1f;

        private readonly GameSparksInitializer gs;
        private readonly GameSparksRTUnity rt;
        private readonly GameSparksLobbyNetwork lobby;

        /// <summary>
        /// One handler per kind: SetHandler overwrites any earlier one, and packets of a kind with
        /// no handler are dropped after counting.
        /// </summary>
        private readonly Dictionary<PacketKind, Action<IIncomingPacket>> handlers = new Dictionary<PacketKind, Action<IIncomingPacket>>();
        /// <summary>
        /// Peers currently connected, in arrival order; MatchPlayers hands out a new array each
        /// time, so callers cannot change this list.
        /// </summary>
        private readonly List<PlayerInfo> players = new List<PlayerInfo>();
        private Action<PlayerInfo> onPlayerConnect;
        private Action<int> onPlayerDisconnect;
        /// <summary>
        /// Unscaled time at which Update may send the next Ping; OnReady sets it to 0.
        /// </summary>
        private float nextPingTime;

        public GameNetworkStatus GameNetworkStatus {get; private set;}
        public int               Ping              {get; private set;}
        public float             LastReceivePongTime {get; private set;}

        public PlayerInfo[] MatchPlayers {
            get { return players.ToArray(); }
        }

        public int LocalPlayer {
            // PeerId is nullable and reads as 0 until the session assigns one.
            get { return rt.PeerId ?? 0; }
        }

        public MatchInfo MatchInfo {get; private set;}

        /// <summary>
        /// The result comes through the lobby, as its OnMatchResultReceived.
        /// </summary>
        public MatchResultInfo MatchResultInfo {
            get { return lobby.MatchResultInfo; }
        }

        public RatingSystemInfo PlayerRatingInfo {
            // Null when the lobby holds no profile.
            get { return lobby.LocalProfile != null ? lobby.LocalProfile.ratingSystemInfo : null; }
        }

        public bool IsRatingAccessed {
            get { return lobby.IsRatingAccessed; }
        }

        /// <summary>
        /// Subscriptions are stored on the lobby's own event, so adding here and removing through
        /// the lobby act on the same list.
        /// </summary>
        public event Action OnMatchResultReceived {
            add { lobby.OnMatchResultReceived += value; }
            remove { lobby.OnMatchResultReceived -= value; }
        }

        public GameSparksGameNetwork(GameSparksInitializer gs, GameSparksRTUnity rt, GameSparksLobbyNetwork lobby) {
            this.gs = gs;
            this.rt = rt;
            this.lobby = lobby;
        }

        public void Connect(MatchInfo data) {
            // Without a match nothing is configured and the status stays as it was.
            if (data == null) {
                Debug.LogError("GameSparksGameNetwork.Connect: no match to connect to");
                return;
            }

            MatchInfo = data;
            // Empties the list so peers of a previous match do not carry over.
            players.Clear();
            GameNetworkStatus = GameNetworkStatus.Connecting;
            // The callbacks are configured before the session starts, so every connect, ready and
            // packet event of this session reaches this object.
            rt.Configure(data.host, data.port, data.accessToken, OnPlayerConnect, OnPlayerDisconnect, OnReady, OnPacket);
            rt.Connect();
        }

        public void Disconnect() {
            rt.Disconnect();
            // The status becomes Disconnected at once, without waiting for OnReady.
            GameNetworkStatus = GameNetworkStatus.Disconnected;
        }

        public IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, bool sendAll = false) {
            // No target peers are given; sendAll decides whether the packet goes to every peer.
            return CreatePacket(kind, deliveryIntent, sendAll, null);
        }

        public IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, int[] targetPeers) {
            // Sends only to the listed peers, with sendAll off.
            return CreatePacket(kind, deliveryIntent, false, targetPeers);
        }

        public void SetHandler(PacketKind kind, Action<IIncomingPacket> handler) {
            handlers[kind] = handler;
        }

        public void SetPlayersHandlers(Action<PlayerInfo> onConnect, Action<int> onDisconnect) {
            onPlayerConnect = onConnect;
            onPlayerDisconnect = onDisconnect;
        }

        public void ClearHandlers() {
            // Afterwards arriving packets are still counted and Pongs still update Ping, but
            // nothing else is dispatched.
            handlers.Clear();
            onPlayerConnect = null;
            onPlayerDisconnect = null;
        }

        public void SendAnalyticsEvent(AnalyticsData gameEvent) {
            lobby.SendAnalyticsEvent(gameEvent);
        }

        public void SetAnalyticsUserData(Dictionary<string, object> data) {
            lobby.SetAnalyticsUserData(data);
        }

        public void IncAnalyticsUserData(Dictionary<string, object> data) {
            lobby.IncAnalyticsUserData(data);
        }

        /// <summary>
        /// Called every frame by GameSparksInitializer: sends the Ping while connected.
        /// </summary>
        internal void Update() {
            // Example: connected at unscaled time 10.2 with nextPingTime 0, a Ping goes out and
            // nextPingTime becomes 11.2; calls before 11.2 return here.
            if (GameNetworkStatus != GameNetworkStatus.Connected || Time.unscaledTime < nextPingTime) {
                return;
            }

            nextPingTime = Time.unscaledTime + PingInterval;
            IOutgoingPacket ping = CreatePacket(PacketKind.Ping, PacketDeliveryIntent.Unreliable);
            // The send time is the payload; OnPacket reads a float from each Pong and subtracts it
            // from the current time.
            ping.WriteFloat(Time.unscaledTime);
            ping.Send();
        }

        private IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, bool sendAll, int[] targetPeers) {
            // A pooled packet is reused when the queue has one, otherwise a new one is created;
            // either way it is reconfigured before use.
            OutgoingBufferPacket packet = gs.packetQueue.Count > 0 ? gs.packetQueue.Dequeue() : new OutgoingBufferPacket(gs);
            packet.Configure(kind, ToDeliveryIntent(deliveryIntent), rt, sendAll, targetPeers);
            return packet;
        }

        private static GameSparksRT.DeliveryIntent ToDeliveryIntent(PacketDeliveryIntent deliveryIntent) {
            // Reliable, and any value not listed here, map to RELIABLE.
            switch (deliveryIntent) {
                case PacketDeliveryIntent.Unreliable:
                    return GameSparksRT.DeliveryIntent.UNRELIABLE;
                case PacketDeliveryIntent.UnreliableSequenced:
                    return GameSparksRT.DeliveryIntent.UNRELIABLE_SEQUENCED;
                default:
                    return GameSparksRT.DeliveryIntent.RELIABLE;
            }
        }

        private void OnReady(bool ready) {
            GameNetworkStatus = ready ? GameNetworkStatus.Connected : GameNetworkStatus.Disconnected;
            // Zero is always in the past, so the first Update after becoming ready sends a Ping at
            // once.
            nextPingTime = 0;
        }

        private void OnPlayerConnect(int peerId) {
            // Details come from the matchmaking data stored by Connect; a peer missing from it
            // gets a bare PlayerInfo holding only its peerId.
            var player = MatchInfo.players.Find(p => p.peerId == peerId) ?? new PlayerInfo { peerId = peerId };
            // Removing before adding keeps a peer that connects twice in the list only once.
            players.RemoveAll(p => p.peerId == peerId);
            players.Add(player);
            if (onPlayerConnect != null) {
                onPlayerConnect(player);
            }
        }

        private void OnPlayerDisconnect(int peerId) {
            // The game's callback gets only the peer id, since the entry is already gone from the
            // list.
            players.RemoveAll(p => p.peerId == peerId);
            if (onPlayerDisconnect != null) {
                onPlayerDisconnect(peerId);
            }
        }

        private void OnPacket(RTPacket rtPacket) {
            var kind = (PacketKind)rtPacket.OpCode;
            // When profiling is on, per-kind counts also grow; TryGetValue leaves count at 0 for a
            // kind not seen yet.
            gs.bytesReceived += rtPacket.Length;
            if (gs.enableDeepNetworkProfiling) {
                int count;
                gs.packetReceiveInLastSecondInternal.TryGetValue(kind, out count);
                gs.packetReceiveInLastSecondInternal[kind] = count + 1;
            }

            var packet = new IncomingPacket(rtPacket.Data, rtPacket.Length, rtPacket.Sender);
            if (kind == PacketKind.Pong) {
                // Example: a Ping sent at 12.000 whose Pong arrives at 12.085 gives (0.085) × 1000
                // = 85 ms. Pongs are not passed to any handler.
                Ping = (int)((Time.unscaledTime - packet.ReadFloat()) * 1000);
                LastReceivePongTime = Time.unscaledTime;
                return;
            }

            Action<IIncomingPacket> handler;
            // Kinds without a handler are ignored.
            if (handlers.TryGetValue(kind, out handler)) {
                handler(packet);
            }
        }
    }
}

/*
 * Contract for the in-match network session. Connect takes a MatchInfo, and the session then
 * exposes status, ping, the match players and the local player. Senders build packets with
 * CreatePacket and write fields into them. Receivers register handlers by PacketKind through
 * SetHandler, along with player connect and disconnect callbacks, and ClearHandlers removes them.
 */
using System;
using System.Collections.Generic;
using Client.Analytics;
using UnityEngine;
using Client.Lobby;

namespace Client.Network.Game {
    public interface IGameNetwork {
        GameNetworkStatus GameNetworkStatus {get; }
        int               Ping              {get; }
        float             LastReceivePongTime {get;}
        PlayerInfo[]      MatchPlayers      {get; }
        int               LocalPlayer       {get; }

        void Connect(MatchInfo data);
        void Disconnect();

        /// <summary>
        /// Builds a packet of the given kind and delivery intent; sendAll is optional and false
        /// unless given.
        /// </summary>
        IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, bool sendAll = false);
        /// <summary>
        /// Overload that addresses the packet to the listed peer ids instead of using the sendAll
        /// flag.
        /// </summary>
        IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, int[] targetPeers);
        void            SetHandler(PacketKind kind, Action<IIncomingPacket> handler);
        void            SetPlayersHandlers(Action<PlayerInfo> onConnect, Action<int> onDisconnect);
        void            ClearHandlers();

        void SendAnalyticsEvent(AnalyticsData gameEvent);
        void SetAnalyticsUserData(Dictionary<string, object> data);
        void IncAnalyticsUserData(Dictionary<string, object> data);

        event Action OnMatchResultReceived;

        bool IsRatingAccessed { get; }

        MatchResultInfo       MatchResultInfo   { get; }
        RatingSystemInfo      PlayerRatingInfo  { get; }
        MatchInfo             MatchInfo         { get; }
    }
}

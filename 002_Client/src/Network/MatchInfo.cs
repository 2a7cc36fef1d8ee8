using System;
using System.Collections.Generic;

namespace Client.Network {
    /// <summary>
    /// The match that matchmaking found: its id, whether it is the tutorial match, where the
    /// game network connects for it, and its players as the match found names them.
    /// </summary>
    [Serializable]
    public class MatchInfo {
        public string matchId;
        public bool   isTutorial;
        /// <summary>
        /// Address, port and access token of the real-time session.
        /// </summary>
        public string host;
        public int    port;
        public string accessToken;
        public List<PlayerInfo> players = new List<PlayerInfo>();
    }
}
